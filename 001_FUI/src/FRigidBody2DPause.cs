/*
 * Freezes a 2D rigidbody on the same GameObject and later restores its motion. The body is fetched
 * once in Awake, so it must already be present then. Pause saves velocity, spin, simulated and
 * kinematic state, then turns simulation off. Resume puts all four back and wakes the body. The
 * mPaused flag turns repeated calls into no-ops, so a second Pause never overwrites the saved
 * state.
 */
using UnityEngine;

public class FRigidBody2DPause : MonoBehaviour
{
	// *** PRIVATE MEMBERS ***
	private Rigidbody2D mRigidBody2D;
	private Vector3 mSavedVelocity;
	private float mSavedAngularVelocity;
	private bool mSavedSimulated;
	private bool mSavedIsKinematic;
	private bool mPaused;

	// *** UNITY METHODS ***
	private void Awake ()
	{
		mRigidBody2D = GetComponent<Rigidbody2D>();
	}

	// *** PUBLIC METHODS ***
	public void Pause ()
	{
		if (mPaused == false)
		{
			mSavedVelocity = mRigidBody2D.velocity;
			mSavedAngularVelocity = mRigidBody2D.angularVelocity;
			mSavedSimulated = mRigidBody2D.simulated;
			mSavedIsKinematic = mRigidBody2D.isKinematic;
			mRigidBody2D.isKinematic = true;
			mRigidBody2D.simulated = false;
			mPaused = true;
		}
	}

	public void Resume ()
	{
		if (mPaused == true)
		{
			mRigidBody2D.isKinematic = mSavedIsKinematic;
			mRigidBody2D.velocity = mSavedVelocity;
			mRigidBody2D.angularVelocity = mSavedAngularVelocity;
			mRigidBody2D.simulated = mSavedSimulated;
			// Wakes the body so it does not stay asleep with its restored velocity.
			mRigidBody2D.WakeUp();
			mPaused = false;
		}
	}
}
