/*
 * Runs a delegate as an entity action: once at start, and again on stop only if
 * callMethodIfCanceled was set and State is Stopped; OnUpdate always returns false.
 */
using System;
using GameLib.Util;

public class FEntityActionCallMethod : FEntityAction
{
    protected Action mMethod;
    protected bool mCallMethodIfCanceled;

    public FEntityActionCallMethod( Action method, bool callMethodIfCanceled = false )
    {
        mMethod = method;
        mCallMethodIfCanceled = callMethodIfCanceled;
    }

    public override void OnStart()
    {
        mMethod();
    }

    public override void OnStop()
    {
        if( mCallMethodIfCanceled && State == FEntityActionState.Stopped )
        {
            mMethod();
        }
    }

    public override bool OnUpdate( Fix64 deltaTime )
    {
        return false;
    }
}
