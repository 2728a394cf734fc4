/*
 * Polls conditionFunc on every OnUpdate and returns false on the first call where it holds, true
 * otherwise.
 */
using System;
using GameLib.Util;

public class FEntityActionDelayUntil : FEntityAction
{
    protected Func<bool> mConditionFunc;

    public FEntityActionDelayUntil( Func<bool> conditionFunc )
    {
        mConditionFunc = conditionFunc;
    }

    public override bool OnUpdate( Fix64 deltaTime )
    {
        if( mConditionFunc() )
        {
            return false;
        }

        return true;
    }
}
