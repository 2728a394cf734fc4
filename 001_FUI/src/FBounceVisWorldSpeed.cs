/*
 * Bobs this object by setting its local Y from a looping height curve. The curve is sampled at a
 * time that advances by deltaTime times TimeScale and wraps at the last key. Reset supplies a
 * default 0→1→0 curve over one second.
 */
using UnityEngine;


public class FBounceVisWorldSpeed : MonoBehaviour
{
	public float HeightOffset = 0.0f;
	public AnimationCurve HeightAnimCurve;
	public float TimeScale = 1.0f;
	public float HeightScale = 1.0f;
	public bool RandomizeStartTime = false;
	protected float mCurrentTime = 0.0f;


	public void Reset()
	{
		HeightAnimCurve = new AnimationCurve(
			new Keyframe(0.0f, 0.0f), 
			new Keyframe(0.5f, 1.0f), 
			new Keyframe(1.0f, 0.0f)
		);
		HeightAnimCurve.preWrapMode = WrapMode.Loop;
		HeightAnimCurve.postWrapMode = WrapMode.Loop;

		TimeScale = 1.0f;
		HeightScale = 1.0f;
		HeightOffset = 0.0f;

		RandomizeStartTime = false;
	}

	public void Start()
	{
		if (RandomizeStartTime)
		{
			if ((HeightAnimCurve != null) && (HeightAnimCurve.length > 0))
			{
				// Picks a random phase between zero and the last key's time, so several instances
				// do not bob in step.
				mCurrentTime = FRandom.Generic.RangeFloat(0.0f, HeightAnimCurve.keys[HeightAnimCurve.length - 1].time);
			}
		}
	}

	public void Update()
	{
		if ((HeightAnimCurve == null) || (HeightAnimCurve.length < 1))
		{
			return;
		}

		float duration = (Time.deltaTime * TimeScale);

		mCurrentTime += duration;

		float maxTime = HeightAnimCurve.keys[HeightAnimCurve.length - 1].time;
		// Wraps time at the last key. Example: a last key at 1.0 and a time of 1.3 give 0.3.
		mCurrentTime = mCurrentTime % maxTime;

		Vector3 localPosition = transform.localPosition;
		// Only Y is changed. Example: HeightScale 0.5, HeightOffset 1 and a curve value of 1 give
		// a local Y of 1.5.
		localPosition.y = (HeightScale * HeightAnimCurve.Evaluate(mCurrentTime)) + HeightOffset;
		transform.localPosition = localPosition;
	}
}
