/*
 * Freezes a 3D rigidbody by making it kinematic after saving its velocities and kinematic flag.
 * Resume restores them and wakes the body. A paused flag makes repeated Pause or Resume calls
 * harmless, and the body is looked up once in Awake.
 */
using UnityEngine;

public class FRigidBody3DPause : MonoBehaviour
{
	// *** PRIVATE MEMBERS ***
	private Rigidbody mRigidBody;
	private Vector3 mSavedVelocity;
	private Vector3 mSavedAngularVelocity;
	private bool mSavedIsKinematic;
	private bool mPaused;

	// *** UNITY METHODS ***
	private void Awake ()
	{
		mRigidBody = GetComponent<Rigidbody>();
	}

	// *** PUBLIC METHODS ***
	public void Pause ()
	{
		if (mPaused == false)
		{
			mSavedVelocity = mRigidBody.velocity;
			mSavedAngularVelocity = mRigidBody.angularVelocity;
			mSavedIsKinematic = mRigidBody.isKinematic;
			mRigidBody.isKinematic = true;
			mPaused = true;
		}
	}

	public void Resume ()
	{
		if (mPaused == true)
		{
			mRigidBody.isKinematic = mSavedIsKinematic;
			mRigidBody.velocity = mSavedVelocity;
			mRigidBody.angularVelocity = mSavedAngularVelocity;
			mRigidBody.WakeUp();
			mPaused = false;
		}
	}
}
