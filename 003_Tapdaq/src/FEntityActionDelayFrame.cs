/*
 * Waits a set number of update calls: with numFramesToDelay 1 the first OnUpdate returns true and
 * the second false, and zero or less returns false at once.
 */
using GameLib.Util;

public class FEntityActionDelayFrame : FEntityAction
{
    protected int mCurrentFrame;
    protected int mFramesToDelay = 1;

    public FEntityActionDelayFrame( int numFramesToDelay )
    {
        mFramesToDelay = numFramesToDelay;

        mCurrentFrame = 0;
    }

    public override bool OnUpdate( Fix64 deltaTime )
    {
        if( mCurrentFrame >= mFramesToDelay )
        {
            return false;
        }

        mCurrentFrame++;

        return true;
    }

    public int FramesToDelay { get { return mFramesToDelay; } }

    public int CurrentFrame { get { return mCurrentFrame; } }
}
