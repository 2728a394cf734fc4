/*
 * Plays clips chosen from an FAnimDef on a child Animation or Animator component and turns
 * playback progress into tag callbacks. PlayAnim resets per-play state, picks an entry by index or
 * by weighted draw, starts it and returns a timing wrapper. Each Update measures the clip time and
 * fires the entry's tags between the last measured time and now. When the time wraps, it fires the
 * remaining tags up to the end, followed by a loop callback or an end callback. RunFinalTags
 * flushes the rest of the timeline when playback is cut short. A child Animator takes priority in
 * completion checks and updates.
 */
using UnityEngine;

/// <summary>
/// Wraps a legacy AnimationState. On the Animator path no state is attached, and Enabled then
/// reports false.
/// </summary>
public class FAnimStateAnimRunner : FAnimState
{
	public FAnimStateAnimRunner()
	{
	}
	
	public AnimationState AnimState{get;set;}

	public override float Duration
	{
		get
		{
			return AnimState.length;
		}
	}

	public override float CurrentTime
	{
		get
		{
			return AnimState.time;
		}
	}

	public override float Speed
	{
		get
		{
			return AnimState.speed;
		}
	}
	
	public override bool Enabled
	{
		get
		{
			if(AnimState == null)
			{
				Debug.LogError("AnimState is null why?");
				return false;
			}
			return AnimState.enabled;
		}
	}
}

public class FAnimRunner : MonoBehaviour
{
	public FAnimDef AnimDef;                  // This definition contains all the anim sets unit uses
	public IAnimTagResponder TagResponder;    // Response for the anim tags
	
	/// <summary>
	/// A tag responder may replace this by calling PlayAnim during a callback, and the update
	/// methods check for that.
	/// </summary>
	public FAnimEntry AnimEntry;
	/// <summary>
	/// Clip time in seconds at the previous update; the next tag window starts here.
	/// </summary>
	protected float mLastUpdateAnimTime;
	protected AnimationState mAnimationState;
	/// <summary>
	/// Set once an update measures the clip, so completion is not acted on before playback has been
	/// seen.
	/// </summary>
	protected bool mPlayed;
	/// <summary>
	/// Keeps FireEndTag to one call per play; PlayAnim clears it.
	/// </summary>
	protected bool mFiredEndTag;
	protected FAnimStateAnimRunner mNodeAnimState = new FAnimStateAnimRunner();
	protected int mCurrentAnimTypeID = -1;
	protected int mCurrentAnimActionID = -1;
	
	public int CurrentAnimTypeID
	{
		get
		{
			return GetCurrentAnimTypeID();
		}
	}
	
	/// <summary>
	/// With an Animator the stored type is returned as is. On the legacy path, -1 means nothing is
	/// playing, or the clip finished and its end tag went out.
	/// </summary>
	public int GetCurrentAnimTypeID()
	{
		Animator animatorComp = gameObject.GetComponentInChildren<Animator>();

		if(animatorComp != null)
		{
			return mCurrentAnimTypeID;
		}
		
		// if animation has been completed, return no anim
		if( mAnimationState == null || (AnimComplete() && mFiredEndTag) )
			return -1;
		
		if( AnimEntry == null )
			return -1;
			
		return mCurrentAnimTypeID;
	}
	
	/// <summary>
	/// On the Animator path, looping states never complete and other states complete once the end
	/// tag has fired. On the legacy path, Default, Loop and PingPong never complete, and Once
	/// completes after the end tag. Other modes complete when time reaches length.
	/// </summary>
	public bool AnimComplete()
	{
		Animator animatorComp = gameObject.GetComponentInChildren<Animator>();
		
		if(animatorComp != null)
		{
			if(animatorComp.GetCurrentAnimatorStateInfo(0).loop)
			{
				return false;   // loop state
			}

			return mFiredEndTag;
		}
		
		if( mAnimationState == null )
			return true;
		
		if (mAnimationState.wrapMode == WrapMode.Default ||
			mAnimationState.wrapMode == WrapMode.Loop || 
			mAnimationState.wrapMode == WrapMode.PingPong)
			return false;
		
		if( mAnimationState.wrapMode == WrapMode.Once && mFiredEndTag )
			return true;
		
		return mAnimationState.time >= mAnimationState.length;
	}
	
	public float GetAnimationTimeNormalized()
	{
		if( mAnimationState != null )
			return mAnimationState.normalizedTime;

		return mLastUpdateAnimTime;
	}
	
	public int GetCurrentAnimActionID()
	{
		return mCurrentAnimActionID;
	}
	
	public void SetCurrentAnimActionID( int actionID )
	{
		mCurrentAnimActionID = actionID;
	}
	
	/// <summary>
	/// Resets per-play state before anything can fail, so a failed call leaves the runner reporting
	/// no animation. An index of -1, or one out of range, falls back to a weighted pick with
	/// FRandom.Generic. Here an Animation component is preferred over an Animator, and the Animator
	/// crossfade is fixed at 0.2 seconds.
	/// </summary>
	public FAnimState PlayAnim( int animType, int optionalAnimEntryIndex, float animSpeed, int actionID, bool crossFade = true, float startAnimTimeNormalized = -1f )
	{
		mNodeAnimState.AnimState = null;
		mCurrentAnimTypeID = -1;
		mCurrentAnimActionID = -1;
		mPlayed = false;
		mFiredEndTag = false;
		// Clears one-shot tag state on the outgoing entry before it is replaced.
		if(AnimEntry != null)
		{
			AnimEntry.ResetTags();
		}

		if( AnimDef == null )
			return null;
		
		AnimEntry = null;

		if( optionalAnimEntryIndex != -1 )
		{
			FAnimSet animSet = AnimDef.GetAnimSet( animType );
			if( animSet != null )
			{
				AnimEntry = animSet.GetAnimEntryByIndex( optionalAnimEntryIndex );
			}
		}
			
		if( AnimEntry == null )
		{
			AnimEntry = AnimDef.SelectForType( animType, FRandom.Generic );
		}
		
		if( AnimEntry == null )
			return null;

		Animator animatorComp = gameObject.GetComponentInChildren<Animator>();
		Animation animationComp = gameObject.GetComponentInChildren<Animation>();
		
		if( animationComp == null && animatorComp == null)
			return null;
		
		if( animationComp != null)
		{
			animationComp.gameObject.PlayAnim( AnimEntry.Name, 1.0f, crossFade, startAnimTimeNormalized, AnimEntry.CrossfadeTime );
			animationComp.gameObject.SetAnimSpeed( animSpeed );
			
			animationComp.cullingType = AnimationCullingType.AlwaysAnimate;

			// The animation state is recycled here.
			mAnimationState = animationComp[ AnimEntry.Name ];
			if( mAnimationState == null )
				return null;
		}
		else if(animatorComp != null)
		{
			animatorComp.CrossFadeInFixedTime(AnimEntry.NameHash, 0.2f);
			animatorComp.gameObject.SetAnimSpeed( animSpeed );
		}

		// The first window then begins at 0, which is what lets tags at 0 percent fire.
		mLastUpdateAnimTime = 0;
		
		mCurrentAnimTypeID = animType;
		mCurrentAnimActionID = actionID;
		mNodeAnimState.AnimState = mAnimationState;
		return mNodeAnimState;
	}
	
	/// <summary>
	/// The path is chosen each frame, so adding or removing a child Animator switches tag tracking.
	/// </summary>
	public void Update()
	{
		Animator animatorComp = gameObject.GetComponentInChildren<Animator>();
		if(animatorComp != null)
		{
			UpdateAnimator(animatorComp);
		}
		else
		{
			UpdateAnimation();
		}

	}

	/// <summary>
	/// During a transition the target state is measured. If that state is not the entry's, the time
	/// reads as 0.
	/// </summary>
	public void UpdateAnimator(Animator animator)
	{
		if( TagResponder == null )
			return;
		
		if( AnimEntry == null )
			return;

		if(mFiredEndTag)
		{
			return;
		}
		
		if( AnimComplete() && mPlayed )
		{
			if( mPlayed )
			{
				if( mFiredEndTag == false )
				{
					mFiredEndTag = true;
					TagResponder.FireEndTag( mCurrentAnimActionID );
				}
				
				AnimEntry.ResetTags();
			}
		
			return;
		}
		AnimatorStateInfo stateInfo;
		if(animator.IsInTransition(0))
		{
			stateInfo = animator.GetNextAnimatorStateInfo (0);
		}
		else
		{
			stateInfo = animator.GetCurrentAnimatorStateInfo (0);
		}
		float animTime = 0;
		if(stateInfo.shortNameHash != AnimEntry.NameHash)
		{
			animTime = 0;
		}
		else
		{
			// Keeps only the current cycle; for example, normalizedTime 2.25 on a 4-second state
			// gives 1 second.
			animTime = (stateInfo.normalizedTime % 1) * stateInfo.length;
		}
		// Skips frames where the clip did not advance. The check is bypassed while the last time
		// is 0.
		if( animTime == mLastUpdateAnimTime && mLastUpdateAnimTime != 0)
			return;

		mPlayed = true;

		Fix64 duration = (Fix64)stateInfo.length;
		
		// A time that went backwards means a wrap or restart. The tags left before the end fire
		// first, then either a loop restarts the window at 0 or the play ends.
		if( animTime < mLastUpdateAnimTime )
		{
			AnimEntry.EvaluateTags( (Fix64)mLastUpdateAnimTime, duration, duration, mCurrentAnimActionID, TagResponder  );

			if(stateInfo.loop)
			{
				TagResponder.FireLoopTag( mCurrentAnimActionID );
				mLastUpdateAnimTime = 0;
			}
			else
			{
				if( mFiredEndTag == false )
				{
					mFiredEndTag = true;
					TagResponder.FireEndTag( mCurrentAnimActionID );
				}
				
				AnimEntry.ResetTags();
				return;
			}
			
			//If fire tag changed the animation, return from current update
			if(AnimEntry == null || stateInfo.shortNameHash != AnimEntry.NameHash)
			{
				return;
			}

		}
		
		// After a loop the window starts at 0, so tags early in the next cycle still fire.
		AnimEntry.EvaluateTags( (Fix64)mLastUpdateAnimTime, (Fix64)animTime, duration, mCurrentAnimActionID, TagResponder );
		mLastUpdateAnimTime = animTime;

	}
	/// <summary>
	/// Same flow as UpdateAnimator, reading time from the recorded legacy AnimationState.
	/// </summary>
	public void UpdateAnimation()
	{
		if( TagResponder == null )
			return;
		
		if( mAnimationState == null )
			return;

		if( AnimEntry == null )
			return;
			
		if(mFiredEndTag)
		{
			return;
		}
		

		
		if( AnimComplete() && mPlayed )
		{
			if( mPlayed )
			{
				if( mFiredEndTag == false )
				{
					mFiredEndTag = true;
					TagResponder.FireEndTag( mCurrentAnimActionID );
				}
				
				AnimEntry.ResetTags();
			}
		
			return;
		}
		
		// Wraps time by length; for example, 5.5 seconds on a 2-second clip gives 1.5.
		float animTime = mAnimationState.time % mAnimationState.length;
		if( animTime == mLastUpdateAnimTime && mLastUpdateAnimTime != 0 )
			return;
		
		mPlayed = true;
		
		// Captured so that a responder starting another clip during the wrap callbacks is detected
		// below.
		AnimationState startAnimState = mAnimationState;
				
		if( animTime < mLastUpdateAnimTime )
		{
			AnimEntry.EvaluateTags( (Fix64)mLastUpdateAnimTime, (Fix64)mAnimationState.length, (Fix64)mAnimationState.length, mCurrentAnimActionID, TagResponder  );

			
			// Only Loop and Default count as looping here; any other wrap mode ends the play at
			// the wrap.
			if( mAnimationState.wrapMode == WrapMode.Loop ||
				mAnimationState.wrapMode == WrapMode.Default)
			{
				TagResponder.FireLoopTag( mCurrentAnimActionID );
				mLastUpdateAnimTime = 0;
			}
			else
			{
				if( mFiredEndTag == false )
				{
					mFiredEndTag = true;
					TagResponder.FireEndTag( mCurrentAnimActionID );
				}
				
				AnimEntry.ResetTags();
				return;
			}
			
			// If animation state changed, just return.
			if( startAnimState != mAnimationState || AnimEntry == null )
			{
				return;
			}
		}
		
		AnimEntry.EvaluateTags( (Fix64)mLastUpdateAnimTime, (Fix64)animTime, (Fix64)mAnimationState.length, mCurrentAnimActionID, TagResponder );
		mLastUpdateAnimTime = animTime;
	}
	
	/// <summary>
	/// Fires the tags from the last measured time to the clip end, and sends the end tag if it has
	/// not gone out. The length comes from the legacy state, or else from the Animator's current or
	/// next state. Failing both, it is the last time itself, which leaves an empty window.
	/// </summary>
	public void RunFinalTags()
	{
		if( mFiredEndTag == false || mLastUpdateAnimTime == 0 )
		{
			if( AnimEntry != null )
			{
				float length = mLastUpdateAnimTime;
				if( mAnimationState != null )
				{
					length = mAnimationState.length;
				}
				else
				{
					Animator animatorComp = gameObject.GetComponentInChildren<Animator>();
					if( animatorComp != null )
						length = animatorComp.IsInTransition(0) ? animatorComp.GetNextAnimatorStateInfo(0).length : animatorComp.GetCurrentAnimatorStateInfo(0).length;
				}
				AnimEntry.EvaluateTags( (Fix64)mLastUpdateAnimTime, (Fix64)length, (Fix64)length, mCurrentAnimActionID, TagResponder  );
				mLastUpdateAnimTime = length; // So we don' exec the tags twice.
				if( mFiredEndTag == false )
				{
					mFiredEndTag = true;
					TagResponder.FireEndTag( mCurrentAnimActionID );
				}
			}
		}
	}
	
	/// <summary>
	/// Debug label built from the type ID, with "(completed)" added once the clip has finished and
	/// its end tag has fired.
	/// </summary>
	public string GetCurrentAnimNamePrintable()
	{
        string foundAnimName = FAnimDefManager.AnimTypeToStringByID(mCurrentAnimTypeID);
		if( AnimComplete() && mFiredEndTag )
			foundAnimName += "(completed)";
		return foundAnimName;
	}

}
