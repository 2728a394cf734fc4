/*
 * Moves and turns the attached camera from its current pose to a target over a set time, one eased
 * step per frame. A StartLerp call captures the start pose and arms the state, and Update then
 * advances it until the time runs out. It either keeps turning toward a fixed look-at point or
 * blends to a given rotation.
 */
using UnityEngine;
using System;

public class FCameraLerp : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so a Camera must sit on this GameObject and Awake must have run before
    /// StartLerp or Update use it.
    /// </summary>
    protected Camera mCamera;

    protected Vector3 mTargetPosition;
    protected Vector3 mLookAtPosition;
    protected Quaternion mTargetRotation;
    protected bool mUseLookAt = false;

    protected float mDuration = 1.0f;
    protected float mTimeRemaining = 0.0f;

    protected bool mInterpolating = false;

    protected Vector3 mStartPosition;
    protected Quaternion mStartRotation;

    protected Func<float, float, float, float, float> mEaseFunction = GoEaseLinear.EaseNone;

	public bool IsInterpolating
	{
		get
		{
			return mInterpolating;
		}
	}

    public void Awake()
    {
        mCamera = GetComponent<Camera>();
    }

    public void Update()
    {
        if (!mInterpolating)
        {
            return;
        }

        // Time counts down. On the frame it drops below zero it is clamped, so the exact target
        // pose is still applied before interpolation stops.
        mTimeRemaining -= Time.deltaTime;
        if (mTimeRemaining < 0.0f)
        {
            mTimeRemaining = 0.0f;
            mInterpolating = false;
        }

        // t rises from 0 to 1 as the remaining time falls. Example with duration 2 and a linear
        // ease: 0.5 s left gives an eased 0.25, so t is 0.75.
        float t = 1.0f - mEaseFunction(mTimeRemaining, 0.0f, 1.0f, mDuration);

        mCamera.transform.position = Vector3.Lerp(mStartPosition, mTargetPosition, t);
        if (mUseLookAt)
        {
            Vector3 dir = mLookAtPosition - mCamera.transform.position;
            dir.Normalize();
            Quaternion lookRot = Quaternion.LookRotation(dir);
            // Slerps from the current rotation, not the start one, and aims from the already moved
            // position, so the turn compounds each frame rather than following t exactly.
            mCamera.transform.rotation = Quaternion.Slerp(mCamera.transform.rotation, lookRot, t);
        }
        else
        {
            mCamera.transform.rotation = Quaternion.Slerp(mStartRotation, mTargetRotation, t);
        }
    }

    public void StartLerp(Vector3 targetPos, Vector3 lookAtPos, float duration, GoEaseType easeType = GoEaseType.QuadInOut)
    {
        // Both overloads start from wherever the camera is now, so restarting mid-move continues
        // from the current pose.
        mStartPosition = mCamera.transform.position;
        mStartRotation = mCamera.transform.rotation;
        mTargetPosition = targetPos;
        mLookAtPosition = lookAtPos;
        mDuration = duration;
        mTimeRemaining = duration;
        mInterpolating = true;
        mUseLookAt = true;
        mEaseFunction = GoTweenUtils.easeFunctionForType(easeType);
    }

    public void StartLerp(Vector3 targetPos, Quaternion targetRotation, float duration, GoEaseType easeType = GoEaseType.QuadInOut)
    {
        mStartPosition = mCamera.transform.position;
        mStartRotation = mCamera.transform.rotation;
        mTargetPosition = targetPos;
        mTargetRotation = targetRotation;
        mDuration = duration;
        mTimeRemaining = duration;
        mInterpolating = true;
        mUseLookAt = false;
        mEaseFunction = GoTweenUtils.easeFunctionForType(easeType);
    }
}
