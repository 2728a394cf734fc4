/*
 * Simulates a single global wind whose speed alternates between calm and gust phases and whose
 * direction drifts around the vertical axis. The first instance to wake becomes the shared source
 * that the static properties read; with no instance they return zero speed and world right. Each
 * Update counts down the phase timer, then the variation timer, then eases the speed toward its
 * target. It finally publishes speed times direction as the _Wind shader global. ForceGust and
 * ForceNormal let other code start a phase early.
 */
using System;
using UnityEngine;

public class FWindGenerator : MonoBehaviour
{
	[Range(0.0f, 1.0f)]
	public float MinNormalSpeed = 0.1f;

	[Range(0.0f, 1.0f)]
	public float MaxNormalSpeed = 0.3f;


	[Range(0.0f, 1.0f)]
	public float MinGustSpeed = 0.7f;

	[Range(0.0f, 1.0f)]
	public float MaxGustSpeed = 1.0f;

	public float MinTimeBeforeVariation = 2.0f;
	public float MaxTimeBeforeVariation = 10.0f;

	public float MinTimeBeforeGust = 5.0f;
	public float MaxTimeBeforeGust = 20.0f;

	public float MinGustTime = 3.0f;
	public float MaxGustTime = 5.0f;

	public float TransitionTime = 1.0f;


	[NonSerialized]
	[ReadOnlyInspector]
	public float CurrentSpeed = 1.0f;
	[NonSerialized]
	[ReadOnlyInspector]
	public Vector3 CurrentDirection = Vector3.right;


	/// <summary>
	/// Time until a new speed is picked within the current phase.
	/// </summary>
	protected float mChangeTimer;
	/// <summary>
	/// Time left in the current phase: calm until the next gust, or gust until calm resumes.
	/// </summary>
	protected float mGustTimer;
	protected float mTransitionTimer;
	protected float mTransitionToSpeed;
	protected float mTransitionFromSpeed;
	protected bool mGust;

	protected static FWindGenerator mInstance;

	public static float CurrentWindSpeed
	{
		get
		{
			if (mInstance == null)
				return 0.0f;

			return mInstance.CurrentSpeed;
		}
	}

	public static Vector3 CurrentWindDirection
	{
		get
		{
			if (mInstance == null)
				return Vector3.right;

			return mInstance.CurrentDirection;
		}
	}

	public static FWindGenerator Instance
	{
		get { return mInstance; }
	}

	public void Awake()
	{
		// Later instances do not replace the first one.
		if (Instance != null)
			return;

		mInstance = this;
		CurrentSpeed = FRandom.Generic.RangeFloat(MinNormalSpeed, MaxNormalSpeed);
		mTransitionToSpeed = CurrentSpeed;
		
		mChangeTimer = FRandom.Generic.RangeFloat(MinTimeBeforeVariation, MaxTimeBeforeVariation);
		mGustTimer = FRandom.Generic.RangeFloat(MinTimeBeforeGust, MaxTimeBeforeGust);
	}

	public void OnDestroy()
	{
		if (mInstance == this)
			mInstance = null;
	}

	protected void TransitionToSpeed(float newSpeed)
	{
		mTransitionToSpeed = newSpeed;
		// Easing from the current speed avoids jumps when a new target is chosen mid-transition;
		// the variation timer restarts as well.
		mTransitionFromSpeed = CurrentSpeed;
		mChangeTimer = FRandom.Generic.RangeFloat(MinTimeBeforeVariation, MaxTimeBeforeVariation);
		mTransitionTimer = TransitionTime;
	}

	protected void PickNormalSpeed()
	{
		TransitionToSpeed(FRandom.Generic.RangeFloat(MinNormalSpeed, MaxNormalSpeed));
	}

	protected void PickGustSpeed()
	{
		TransitionToSpeed(FRandom.Generic.RangeFloat(MinGustSpeed, MaxGustSpeed));
	}

	protected void StartGust(float duration = -1, float speed = -1)
	{
		mGust = true;
		// Zero or negative arguments mean the speed and duration are picked at random from the
		// gust ranges.
		if (speed > 0.0f)
			TransitionToSpeed(speed);
		else
			PickGustSpeed();

		if (duration > 0.0f)
			mGustTimer = duration;
		else
			mGustTimer = FRandom.Generic.RangeFloat(MinGustTime, MaxGustTime);
	}

	protected void StartNormal(float duration = -1)
	{
		mGust = false;
		PickNormalSpeed();

		if (duration > 0.0f)
			mGustTimer = duration;
		else
			mGustTimer = FRandom.Generic.RangeFloat(MinTimeBeforeGust, MaxTimeBeforeGust);
	}

	public void Update()
	{
		mGustTimer -= Time.deltaTime;
		if (mGustTimer <= 0.0f)
		{
			// mGust starts false, so the first expiry after Awake begins a gust.
			if (mGust)
				StartNormal();
			else
				StartGust();
		}

		mChangeTimer -= Time.deltaTime;
		if (mChangeTimer <= 0.0f)
		{
			if (mGust)
				PickGustSpeed();
			else
				PickNormalSpeed();
		}

		if (mTransitionTimer > 0.0f)
		{
			mTransitionTimer -= Time.deltaTime;
			if (mTransitionTimer < 0.0f)
				mTransitionTimer = 0.0f;

			// Linear ease over TransitionTime: going from 0.2 to 0.8 with a 1 s transition and
			// 0.75 s left gives 0.35.
			CurrentSpeed = Mathf.Lerp(mTransitionFromSpeed, mTransitionToSpeed, 1.0f - mTransitionTimer / TransitionTime);
		}
		else
		{
			CurrentSpeed = mTransitionToSpeed;
		}

		// Perlin noise sampled slowly over time picks a heading between 0 and 360 degrees, which
		// rotates world right about the vertical axis.
		float angle = Mathf.Lerp(0.0f, 360.0f, Mathf.PerlinNoise(0.0f, 0.05f * Time.time));
		CurrentDirection = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.right;

		Shader.SetGlobalVector("_Wind", CurrentSpeed * CurrentDirection);
	}

	public static void ForceGust(float duration = -1, float speed = -1)
	{
		if (Instance == null)
			return;

		Instance.StartGust(duration, speed);
	}

	public static void ForceNormal(float duration = -1)
	{
		if (Instance == null)
			return;

		Instance.StartNormal(duration);
	}

	public void OnDrawGizmosSelected()
	{
		Gizmos.DrawRay(transform.position, CurrentDirection);
	}
}
