/*
 * Tweens public properties of a target from their values when the tween starts (after its delay)
 * to the config's end values, along the config's ease. A PingPong loop plays every second
 * iteration backwards. A target that is a destroyed engine object ends the tween without
 * completing it.
 */
using System;
using System.Collections.Generic;

public class GoTween : AbstractGoTween
{
    protected object mTarget;
    protected Func<float, float, float, float, float> mEaseFunction;
    protected List<GoTweenProperty> mProperties;
    protected bool mStarted;

    public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
    {
        mTarget = target;
        this.duration = duration;
        delay = config.delay;
        iterations = config.iterations;
        loopType = config.loopType;
        mEaseFunction = GoTweenUtils.easeFunctionForType(config.easeType);
        mOnComplete = onComplete != null ? onComplete : config.onCompleteHandler;

        List<GoTweenProperty> templates = config.tweenProperties;
        mProperties = new List<GoTweenProperty>(templates.Count);
        for (int i = 0; i < templates.Count; i++)
        {
            mProperties.Add(templates[i].Clone());
        }
    }

    public object target
    {
        get { return mTarget; }
    }

    public bool containsTweenProperty(string propertyName)
    {
        for (int i = 0; i < mProperties.Count; i++)
        {
            if (mProperties[i].PropertyName == propertyName)
            {
                return true;
            }
        }
        return false;
    }

    public void removeTweenProperty(string propertyName)
    {
        for (int i = mProperties.Count - 1; i >= 0; i--)
        {
            if (mProperties[i].PropertyName == propertyName)
            {
                mProperties.RemoveAt(i);
            }
        }
    }

    public List<string> propertyNames()
    {
        List<string> names = new List<string>(mProperties.Count);
        for (int i = 0; i < mProperties.Count; i++)
        {
            names.Add(mProperties[i].PropertyName);
        }
        return names;
    }

    public bool isTargetDestroyed()
    {
        UnityEngine.Object engineObject = mTarget as UnityEngine.Object;
        // The cast to object checks that the reference itself is set, while the engine's own ==
        // null also holds for a destroyed object; a target that is not an engine object never
        // counts as destroyed here.
        return (object)engineObject != null && engineObject == null;
    }

    public override bool update(float deltaTime)
    {
        // True tells Go's update pass to drop this tween from its list.
        if (state == GoTweenState.Complete || state == GoTweenState.Destroyed)
        {
            return true;
        }

        if (state == GoTweenState.Paused)
        {
            return false;
        }

        if (isTargetDestroyed())
        {
            destroy();
            return true;
        }

        totalElapsedTime += deltaTime;
        // totalElapsedTime includes the delay, so subtracting it gives time since the tween began
        // to play; negative values mean it is still waiting.
        float runTime = totalElapsedTime - delay;
        if (runTime < 0.0f)
        {
            return false;
        }

        // Properties are bound on the first frame after the delay, so start values are read then,
        // not at construction; the reverse loop lets RemoveAt drop properties the target lacks
        // without skipping any.
        if (!mStarted)
        {
            mStarted = true;
            for (int i = mProperties.Count - 1; i >= 0; i--)
            {
                if (!mProperties[i].Prepare(mTarget))
                {
                    mProperties.RemoveAt(i);
                }
            }
        }

        // A duration of zero or less finishes on the first played frame; a negative iteration
        // count never finishes. For example, duration 2 and iterations 3 finish once runTime
        // reaches 6.
        bool finished = duration <= 0.0f || (iterations >= 0 && runTime >= duration * iterations);

        int iteration;
        float iterationTime;
        if (finished)
        {
            // On finishing, time is pinned to the end of the last iteration, so the final value is
            // exact rather than overshot by the frame's leftover time.
            iteration = Math.Max(iterations, 1) - 1;
            iterationTime = duration;
        }
        else
        {
            // For example, runTime 3.5 with duration 2 gives iteration 1 and iterationTime 1.5;
            // under PingPong that iteration is backwards, so the ease is evaluated at 0.5.
            iteration = (int)(runTime / duration);
            iterationTime = runTime - iteration * duration;
        }

        bool backwards = loopType == GoLoopType.PingPong && iteration % 2 == 1;
        float easedT;
        if (duration > 0.0f)
        {
            // Easing from 0 to 1 yields a fraction that each property scales by its own change;
            // Back eases can go below 0 or above 1.
            easedT = mEaseFunction(backwards ? duration - iterationTime : iterationTime, 0.0f, 1.0f, duration);
        }
        else
        {
            easedT = backwards ? 0.0f : 1.0f;
        }

        for (int i = 0; i < mProperties.Count; i++)
        {
            mProperties[i].SetValue(easedT);
        }

        if (finished)
        {
            complete();
            return true;
        }

        return false;
    }
}
