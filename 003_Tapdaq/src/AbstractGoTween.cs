/*
 * What Go drives each frame: timing (delay, duration, iterations and loop type), state and the
 * completion handler, which fires once when the last iteration ends (not when the tween is
 * killed). GoTween is the kind that sets properties of a target.
 */
using System;

public abstract class AbstractGoTween
{
    protected Action<AbstractGoTween> mOnComplete;

    public GoTweenState state = GoTweenState.Running;
    public GoUpdateType updateType = GoUpdateType.Update;
    public float duration;
    public float delay;
    public int iterations = 1;                  // -1 repeats forever
    public GoLoopType loopType = GoLoopType.RestartFromBeginning;
    public float totalElapsedTime;

    public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
    {
        mOnComplete = onComplete;
    }

    /// <summary>
    /// Advances the tween; true when it is finished (completed or destroyed) and can be dropped.
    /// </summary>
    public abstract bool update(float deltaTime);

    public void destroy()
    {
        state = GoTweenState.Destroyed;
    }

    protected void complete()
    {
        state = GoTweenState.Complete;
        if (mOnComplete != null)
        {
            mOnComplete(this);
        }
    }
}
