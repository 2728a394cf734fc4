/*
 * Switches particle systems, trails and FForceInArea components under this object on and off with
 * the global wind speed. Separate on and off thresholds, plus a minimum time in each state, keep
 * the effect from flickering when the wind hovers near a threshold.
 */
using UnityEngine;

public class FWindFXController : MonoBehaviour
{
	[Range(0.0f, 1.0f)]
	public float EnableAboveWindSpeed = 0.7f;

	[Range(0.0f, 1.0f)]
	public float DisableBelowWindSpeed = 0.5f;

	public float MinEnabledTime = 2.0f;
	public float MinDisabledTime = 2.0f;

	protected bool mIsActive;
	protected float mStateChangeLockTimer;


	public FWindFXController()
	{}

	private void Start()
	{
		if (FWindGenerator.CurrentWindSpeed >= EnableAboveWindSpeed)
			Activate();
		else
			Deactivate();
	}

	private void Update()
	{
		// After every switch, including the one in Start, no further change is checked until the
		// lock time runs out.
		if (mStateChangeLockTimer > 0.0f)
		{
			mStateChangeLockTimer -= Time.deltaTime;
			return;
		}

		// Between the thresholds, 0.5 and 0.7 by default, the current state is kept.
		if (!mIsActive && FWindGenerator.CurrentWindSpeed >= EnableAboveWindSpeed)
			Activate();
		else if (mIsActive && FWindGenerator.CurrentWindSpeed <= DisableBelowWindSpeed)
			Deactivate();
	}

	public void Deactivate()
	{
		gameObject.StopParticleSystemsAndTrailsRecursive();
		gameObject.ApplyFunctionRecursive(go =>
		{
			FForceInArea force = go.GetComponent<FForceInArea>();
			if (force != null)
				force.enabled = false;
		});

		mIsActive = false;
		mStateChangeLockTimer = MinDisabledTime;
	}

	public void Activate()
	{
		gameObject.PlayParticleSystemsAndTrailsRecursive();
		gameObject.ApplyFunctionRecursive(go =>
		{
			FForceInArea force = go.GetComponent<FForceInArea>();
			if (force != null)
				force.enabled = true;
		});

		mIsActive = true;
		mStateChangeLockTimer = MinEnabledTime;
	}
}
