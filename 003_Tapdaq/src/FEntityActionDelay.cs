/*
 * A timed wait: OnUpdate returns true until Elapsed reaches the duration given in seconds, and
 * instances built with checkIfPaused freeze while the shared pause flag is set.
 */
using GameLib.Util;

public class FEntityActionDelay : FEntityAction
{
    /// <summary>
    /// Static, so one SetPaused call covers every instance built with checkIfPaused.
    /// </summary>
    protected static bool sPaused = false;
    protected bool mCheckIfPaused;

    public FEntityActionDelay( float delayTime, bool checkIfPaused = false )
    {
        mDuration = (Fix64)delayTime;
        mCheckIfPaused = checkIfPaused;
    }

    public static void SetPaused( bool which )
    {
        sPaused = which;
    }

    public override Fix64 Update( Fix64 deltaTime )
    {
        if( mCheckIfPaused && sPaused )
        {
            return deltaTime;
        }
        else
        {
            return base.Update( deltaTime );
        }
    }

    public override bool OnUpdate( Fix64 deltaTime )
    {
        if( Elapsed >= Duration )
        {
            return false;
        }
        return true;
    }
}
