/*
 * Owns the actions running on one entity, ticks them once per UpdateActions with unscaled frame
 * time, and stops or finishes them in bulk. Every pass over mActions is bracketed by
 * StartDeferringActionRemoval and StopDeferringActionRemoval, so a RemoveAction call made during a
 * pass only queues the action, and the queue is applied when the outermost pass ends. This keeps
 * the index loops from skipping or repeating entries while actions take themselves out. AddAction
 * also stops any tween of the same property name before the new one starts.
 */
using System;
using System.Collections.Generic;
using GameLib.Util;
using UnityEngine;
public class FEntityActionList
{
    private IEntity     mOwner;

    /// <summary>
    /// Actions whose removal is put off until all updates are over
    /// </summary>
    protected List<FEntityAction> mDeferredRemoveActions;

    /// <summary>
    /// Refcount used so we only actually remove when all updates are over
    /// </summary>
    protected int mDeferringActionsRefCount;

    protected List<FEntityAction> mActions = new List<FEntityAction>();

    public FEntityActionList( IEntity owner )
    {
        mOwner = owner;
    }

    public List<FEntityAction> Actions { get { return mActions; } }

    public int Count
    {
        get { return mActions.Count; }
    }

    protected virtual void StartDeferringActionRemoval()
    {
        // Counted so nested passes, for example StopAllActions called from an action's Update,
        // keep deferring until the outermost one ends.
        mDeferringActionsRefCount++;

        if( mDeferredRemoveActions == null )
        {
            mDeferredRemoveActions = new List<FEntityAction>();
        }
    }

    protected virtual void StopDeferringActionRemoval()
    {
        mDeferringActionsRefCount--;

        if( mDeferringActionsRefCount > 0 )
        {
            return;
        }

        if( mDeferredRemoveActions == null )
        {
            return;
        }

        List<FEntityAction> removeActions = mDeferredRemoveActions;
        // Cleared before the loop so each RemoveAction below takes the direct path instead of
        // queueing the action again.
        mDeferredRemoveActions = null;

        for( int i = 0; i < removeActions.Count; ++i )
        {
            RemoveAction( removeActions[i] );
        }
    }

    public virtual void UpdateActions()
    {
        //base this on unscaledDeltaTime so pausing of time timescale works properly
        Fix64 dt = (Fix64)Time.unscaledDeltaTime;

        StartDeferringActionRemoval();

        // Count is re-read on each iteration, so actions appended by AddAction during the pass are
        // also updated in it.
        for( int i = 0; i < mActions.Count; i++ )
        {
            mActions[i].Update( dt );
        }

        StopDeferringActionRemoval();
    }

    public virtual bool HasAction( FEntityAction action )
    {
        return mActions.Contains( action );
    }

    public virtual bool AddAction( FEntityAction action )
    {
        if( mActions.Contains( action ) )
        {
            return false;
        }

        FEntityActionTweenPropertyBase tweenPropertyAction = action as FEntityActionTweenPropertyBase;
        if( tweenPropertyAction != null )
        {
            // Done before the Add below so the new tween is not caught by its own name match.
            StopTweenActionsOfProperty( tweenPropertyAction.PropertyName );
        }

        action.SetTarget( mOwner );
        mActions.Add( action );
        action.Start();

        return true;
    }

    public virtual bool RemoveAction( FEntityAction action )
    {
        // A non-null queue marks a pass in progress; false tells the caller the removal is still
        // pending.
        if( mDeferredRemoveActions != null )
        {
            mDeferredRemoveActions.Add( action );

            return false;
        }

        mActions.Remove( action );

        return true;
    }

    public virtual void StopAllActions( bool fromDamage = false )
    {
        StartDeferringActionRemoval();

        for( int i = 0; i < mActions.Count; i++ )
        {
            // With fromDamage set, actions flagged IgnoreStopOnDamage keep running.
            if( !fromDamage || !mActions[i].IgnoreStopOnDamage )
            {
                mActions[i].Stop();
            }
        }

        StopDeferringActionRemoval();
    }

    public virtual void StopTweenActionsOfProperty( string propertyName )
    {
        StartDeferringActionRemoval();
        
        for( int i = 0; i < mActions.Count; i++ )
        {
            FEntityActionTweenPropertyBase tweenPropertyAction = mActions[i] as FEntityActionTweenPropertyBase;
            if( tweenPropertyAction == null )
            {
                continue;
            }

            if( tweenPropertyAction.PropertyName != propertyName )
            {
                continue;
            }

            tweenPropertyAction.Stop();
        }

        StopDeferringActionRemoval();
    }

    public virtual void FinishAllActions()
    {
        StartDeferringActionRemoval();

        for( int i = 0; i < mActions.Count; i++ )
        {
            mActions[i].Finish();
        }

        StopDeferringActionRemoval();
    }
}
