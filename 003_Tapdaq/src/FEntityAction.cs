/*
 * Builds timed behaviours for an IEntity out of composable actions that advance in Fix64 time.
 * Each action is NotStarted, Running or Stopped. Update adds time, clamps it to the action's
 * duration and returns the unused part, and an action stops when OnUpdate returns false.
 * Containers pass time on to their children: a repeat restarts one child, a sequence runs children
 * in order and hands leftover time to the next, and a spawn runs them all at once. SetTarget
 * pushes the target down the tree and containers compute their duration there, so children must be
 * added before the target is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class FEntityAction
{
    public static Fix64 DeltaTimeThreshhold = (Fix64)1e-6f;
    /// <summary>
    /// These are duration sentinels compared with ==. Indeterminate means the length is unknown and
    /// the action runs until OnUpdate ends it, while Infinite means it never runs out.
    /// </summary>
    public static Fix64 Indeterminate = Fix64.MinValue;
    public static Fix64 Infinite = Fix64.MaxValue;

    protected IEntity mTarget;
    protected FEntityAction mParent;
    /// <summary>
    /// Actions that never set a duration stay Indeterminate, so Update never clamps their time.
    /// </summary>
    protected Fix64 mDuration = Indeterminate;
    protected Fix64 mElapsed = Fix64.Zero;
    protected FEntityActionState mState;

    public IEntity Target
    {
        get { return mTarget; }
    }

    public FEntityAction Parent
    {
        get { return mParent; }
    }

    public Fix64 Duration
    {
        get { return mDuration; }
    }

    public bool InfiniteLength
    {
        get
        {
            return mDuration == Infinite;
        }
    }

    public bool IndeterminateLength
    {
        get
        {
            return mDuration == Indeterminate;
        }
    }

    public Fix64 Elapsed
    {
        get { return mElapsed; }
    }

    public FEntityActionState State
    {
        get { return mState; }
    }

    public bool IgnoreStopOnDamage { get; set; }

    public virtual void SetTarget(IEntity target)
    {
        mTarget = target;
        OnSetTarget();
    }

    public virtual void OnSetTarget()
    {

    }

    public virtual void SetParent(FEntityAction parent)
    {
        mParent = parent;
        OnSetParent();
    }

    public virtual void OnSetParent()
    {

    }

    /// <returns>Leftover delta time</returns>
    public virtual Fix64 Update(Fix64 deltaTime)
    {
        // Example: duration 1.0, elapsed 0.8, deltaTime 0.5. Elapsed becomes 1.3, giving a
        // leftover of 0.3, so elapsed is clamped to 1.0, OnUpdate sees 0.2 and 0.3 is returned.
        // Reaching the duration alone does not stop the action; only OnUpdate returning false
        // does. An action that is not Running returns the whole deltaTime.
        if (State != FEntityActionState.Running)
        {
            return deltaTime;
        }

        mElapsed += deltaTime;
        Fix64 leftover = Fix64.Zero;
        if (!IndeterminateLength && mElapsed > mDuration)
        {
            leftover = mElapsed - mDuration;
            mElapsed = mDuration;

            deltaTime -= leftover;
        }

        bool result = OnUpdate(deltaTime);
        if (!result)
        {
            Stop();
        }

        return leftover;
    }

    public abstract bool OnUpdate(Fix64 deltaTime);

    public virtual void Start()
    {
        // Start does nothing on a running action. On a stopped one it restarts with elapsed reset
        // to zero.
        if (State == FEntityActionState.Running)
        {
            return;
        }

        mState = FEntityActionState.Running;
        mElapsed = Fix64.Zero;

        OnStart();
    }

    public virtual void OnStart()
    {

    }

    public virtual void Stop()
    {
        if (State == FEntityActionState.Stopped)
        {
            return;
        }

        // OnStop runs while State still reads Running. Only a root action, one with no parent,
        // removes itself from its target, so the target must be set before Stop is called.
        OnStop();
        mState = FEntityActionState.Stopped;

        if (mParent == null)
        {
            mTarget.RemoveAction(this);
        }
    }

    public virtual void Finish()
    {
        if (State == FEntityActionState.Stopped)
        {
            return;
        }

        // Finish starts a NotStarted action and then feeds it its whole Duration in one Update.
        // That ends the action only if its OnUpdate returns false once elapsed reaches the
        // duration, as FEntityActionPlayRawAnim does.
        if (State == FEntityActionState.NotStarted)
        {
            Start();
        }

        Update(Duration);
    }

    public virtual void OnStop()
    {

    }
}

public abstract class FEntityActionSingleContainer : FEntityAction
{
    protected FEntityAction mChild;

    public FEntityActionSingleContainer(FEntityAction child)
    {
        mChild = child;
        // Because the child has a parent, its own Stop does not remove it from the target, and the
        // container drives it.
        child.SetParent(this);
    }

    public FEntityAction Child
    {
        get { return mChild; }
    }

    public override void OnSetTarget()
    {
        base.OnSetTarget();

        // The child receives the target before the subclass's OnSetTarget goes on to read the
        // child's Duration.
        mChild.SetTarget(mTarget);
    }
}

public abstract class FEntityActionContainer : FEntityAction, IEnumerable<FEntityAction>
{
    protected List<FEntityAction> mChildren = new List<FEntityAction>();

    public FEntityActionContainer()
    {
    }

    public FEntityActionContainer(params FEntityAction[] actions)
    {
        for (int i = 0; i < actions.Length; i++)
        {
            mChildren.Add(actions[i]);
            actions[i].SetParent(this);
        }
    }

    public List<FEntityAction> Children
    {
        get { return mChildren; }
    }

    public void AddAction(FEntityAction action)
    {
        mChildren.Add(action);
        action.SetParent(this);
    }

    public override void OnSetTarget()
    {
        base.OnSetTarget();

        for (int i = 0; i < mChildren.Count; i++)
        {
            mChildren[i].SetTarget(mTarget);
        }
    }

    /// <summary>
    /// Together with IEnumerable, this Add lets a container be filled with collection initializer
    /// syntax.
    /// </summary>
    public void Add(FEntityAction action)
    {
        AddAction(action);
    }

    #region IEnumerable implementation
    IEnumerator<FEntityAction> IEnumerable<FEntityAction>.GetEnumerator()
    {
        return mChildren.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return mChildren.GetEnumerator();
    }
    #endregion
}

public class FEntityActionRepeat : FEntityActionSingleContainer
{
    protected int mRepeatCount;
    protected int mIteration;

    public FEntityActionRepeat(int repeatCount, FEntityAction child) : base(child)
    {
        mRepeatCount = repeatCount;
    }

    public int RepeatCount
    {
        get { return mRepeatCount; }
    }

    public int Iteration
    {
        get { return mIteration; }
    }

    public override void OnSetTarget()
    {
        base.OnSetTarget();

        // Example: RepeatCount 3 with a 2.0 child gives 6.0. A count of 0 or less gives Infinite,
        // and an indeterminate child makes the repeat indeterminate.
        if (RepeatCount > 0)
        {
            if (mChild.IndeterminateLength)
            {
                mDuration = Indeterminate;
            }
            else
            {
                mDuration = mRepeatCount * mChild.Duration;
            }
        }
        else
        {
            mDuration = Infinite;
        }
    }


    public override bool OnUpdate(Fix64 deltaTime)
    {

        Fix64 leftover = mChild.Update(deltaTime);

        if (mChild.State == FEntityActionState.Stopped)
        {
            mIteration++;
            // A negative count restarts the child without end. The leftover from the finished run
            // goes to the restarted child, but the value its Update returns is not used, so at
            // most one restart happens per call.
            if (mRepeatCount < 0 || Iteration < mRepeatCount)
            {
                mChild.Start();
                mChild.Update(leftover);
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    public override void OnStart()
    {
        mIteration = 0;
        mChild.Start();
    }
}

public class FEntityActionSequence : FEntityActionContainer
{
    protected int mCurrentIndex;

    public FEntityActionSequence()
    {
    }

    public FEntityActionSequence(params FEntityAction[] actions) : base(actions)
    {

    }

    public override void OnSetTarget()
    {
        base.OnSetTarget();

        mDuration = Fix64.Zero;

        for (int i = 0; i < mChildren.Count; i++)
        {
            // Example: children of 1.0 and 2.0 give 3.0. Once one child is indeterminate the whole
            // sequence is, and the else branch adds nothing for the remaining children.
            if (mChildren[i].IndeterminateLength)
            {
                mDuration = Indeterminate;
            }
            else if (!IndeterminateLength)
            {
                mDuration += mChildren[i].Duration;
            }
        }
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {

        // A sequence with no children, or whose children have all run, stops on its next update.
        if (mCurrentIndex >= mChildren.Count)
        {
            return false;
        }

        Fix64 leftover = Fix64.Zero;

        // Leftover time moves on within one call. Take children of 1.0 and 2.0, with the first at
        // 0.9 and deltaTime 0.3, where the first child stops on reaching its duration. The first
        // child is clamped at 1.0, stops and returns 0.2, then the second starts, gets 0.2 and
        // returns 0, and the loop ends.
        do
        {
            leftover = mChildren[mCurrentIndex].Update(deltaTime);

            if (mChildren[mCurrentIndex].State == FEntityActionState.Stopped)
            {
                mCurrentIndex++;
                if (mCurrentIndex < mChildren.Count)
                {
                    mChildren[mCurrentIndex].Start();
                    deltaTime = leftover;
                }
                else
                {
                    return false;
                }
            }
        } while (leftover > Fix64.Zero && mCurrentIndex < mChildren.Count);

        return true;
    }

    public override void OnStart()
    {
        mCurrentIndex = 0;
        if (mChildren.Count > 0)
        {
            mChildren[0].Start();
        }
    }

    public override void OnStop()
    {
        // Children still NotStarted are started and updated with zero time, so their OnStart
        // effects still happen. The child already running is left as it is.
        for (int i = mCurrentIndex; i < mChildren.Count; i++)
        {
            if (mChildren[i].State == FEntityActionState.NotStarted)
            {
                mChildren[i].Start();
                mChildren[i].Update(Fix64.Zero);
            }
        }
    }

    public override void Finish()
    {
        // Each child is finished in order before the sequence stops itself.
        foreach (var action in Children)
        {
            action.Finish();
        }

        Stop();
    }
}

public class FEntityActionSpawn : FEntityActionContainer
{
    public FEntityActionSpawn(params FEntityAction[] actions) : base(actions)
    {
    }

    public override void OnSetTarget()
    {
        base.OnSetTarget();

        mDuration = Fix64.Zero;

        for (int i = 0; i < mChildren.Count; i++)
        {
            if (mChildren[i].IndeterminateLength)
            {
                mDuration = Indeterminate;
                break;
            }

            // Example: children of 1.0 and 3.0 give 3.0, and an indeterminate child makes the
            // whole spawn indeterminate.
            mDuration = Fix64.Max(mDuration, mChildren[i].Duration);
        }
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        bool allRunning = true;

        for (int i = 0; i < mChildren.Count; i++)
        {
            // Every child gets the full deltaTime and leftovers are ignored. Stopped children
            // return it unused.
            mChildren[i].Update(deltaTime);

            if (mChildren[i].State != FEntityActionState.Stopped)
            {
                allRunning = false;
            }
        }

        // allRunning stays true only when every child is Stopped, so the spawn ends once all of
        // its children have ended.
        return !allRunning;
    }

    public override void OnStart()
    {
        for (int i = 0; i < mChildren.Count; i++)
        {
            mChildren[i].Start();
        }
    }
}

public class FEntityActionPlayRawAnim : FEntityAction
{
    protected string mAnimName;
    protected bool mRecursive;
    protected bool mZeroDuration;

    public FEntityActionPlayRawAnim(string animName, bool recursive, bool zeroDuration = false)
    {
        mAnimName = animName;
        mRecursive = recursive;
        mZeroDuration = zeroDuration;
    }

    public string AnimName
    {
        get { return mAnimName; }
    }

    public bool Recursive
    {
        get { return mRecursive; }
    }

    public bool ZeroDuration
    {
        get { return mZeroDuration; }
    }

    public override void OnSetTarget()
    {
        base.OnSetTarget();
        // With zeroDuration the duration stays Indeterminate, so Update never clamps and OnUpdate
        // ends the action on its first update.
        if (!mZeroDuration)
            mDuration = (Fix64)mTarget.GetAnimLength(mAnimName, mRecursive);
    }

    public override void OnStart()
    {
        mTarget.PlayAnim(mAnimName, mRecursive);
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        if (mZeroDuration)
            return false;

        // Update clamps elapsed to the duration, so equality is reached on the update that uses up
        // the animation length.
        if (Elapsed >= Duration)
            return false;

        return true;
    }
}
