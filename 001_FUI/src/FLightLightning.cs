/*
 * Simulates lightning with the light on the same object, alternating between a dark wait of random
 * length and a strike whose intensity follows a randomly built AnimationCurve. Update switches
 * state once Time.time reaches mNextStateTransitionTime, which StopStrike and BeginStrike both
 * set. BeginStrike also aims the light at a random angle and sometimes plays a thunder sound set.
 * Disabling the component ends any strike.
 */
using UnityEngine;

public class FLightLightning : MonoBehaviour 
{
	protected Light mLightToControl;
	
	[Range(0, 20)]
	public float MaxIntensity = 8;
	public float MinTimeBetweenStrikes = 1;
	public float MaxTimeBetweenStrikes = 3;
	public float MinLightRotationX = 20;
	public float MaxLightRotationX = 40;
	public float MinLightRotationY = 0;
	public float MaxLightRotationY = 360;
	
	protected bool mIsStriking;
	protected float mNextStateTransitionTime;
	protected AnimationCurve mIntensityCurve;
	
	public void Awake()
	{
		mLightToControl = GetComponent<Light>();
		StopStrike();
	}
	
	public void Update()
	{
		if(mLightToControl == null)
		{
			return;
		}
		
		if(Time.time >= mNextStateTransitionTime)
		{
			if(mIsStriking)
			{
				StopStrike();
			}
			else
			{
				BeginStrike();
			}
		}
		
		if(mIsStriking)
		{
			// The last key's time is the strike length, so subtracting the time still left gives
			// the elapsed time. For example, with a 0.8 s curve and 0.3 s left, the curve is read
			// at 0.5.
			float strikeTime = mIntensityCurve.keys[mIntensityCurve.keys.Length-1].time;
			float timeToEnd = mNextStateTransitionTime - Time.time;
			float timeInStrike = strikeTime - timeToEnd;
			mLightToControl.intensity = mIntensityCurve.Evaluate(timeInStrike);
		}
	}
	
	protected void StopStrike()
	{
		mIsStriking = false;
		mLightToControl.intensity = 0;
		mLightToControl.enabled = false;
		GetNextStrikeTime();
	}
	
	protected void BeginStrike()
	{
		mIsStriking = true;
		mLightToControl.enabled = true;
		
		//set a random angle on x and y
		var eulers = mLightToControl.transform.eulerAngles;
		eulers.x = FRandom.Generic.RangeFloat(MinLightRotationX, MaxLightRotationX);
		eulers.y = FRandom.Generic.RangeFloat(MinLightRotationY, MaxLightRotationY);
		mLightToControl.transform.eulerAngles = eulers;
		
		//generate curve. Pick a random number of strikes, create a keyframe for each from 0 to its number
		int numSubstrikes = FRandom.Generic.RangeInt(2, 4);
		// There is one key at time 0, three per substrike (start, flare, settle) and one closing
		// key at zero, so 3 substrikes give 11 keys at indices 0 to 10.
		int numFrames = 2 + 3 * numSubstrikes;
		Keyframe[] curveKeys = new Keyframe[numFrames];
		
		//Start at zero on
		float curveTime = 0.1f;
		float curveValue = 0;
		curveKeys[0] = new Keyframe(0, 0);
		for(int i = 0; i < numSubstrikes; ++i)
		{
			// The start key and the flare key share a time, so the intensity jumps straight to
			// MaxIntensity.
			curveKeys[i * 3 + 1] = new Keyframe(curveTime, curveValue);
			
			//Quick flare
			curveKeys[i * 3 + 2] = new Keyframe(curveTime, MaxIntensity);
			
			//Small or long pause?
			if(i == numSubstrikes-1)
			{
				curveTime += FRandom.Generic.RangeFloat(0.2f, 0.3f);
			}
			else
			{
				curveTime += FRandom.Generic.RangeFloat(0.05f, 0.15f);
			}
			
			//Back to zero?
			if(i == numSubstrikes-1)
			{
				curveValue = 0;
			}
			else
			{
				curveValue = FRandom.Generic.RangeFloat(0, 0.5f * MaxIntensity);
			}
			
			curveKeys[i * 3 + 3] = new Keyframe(curveTime, curveValue);
			curveTime += FRandom.Generic.RangeFloat(0, 0.1f);
		}
		curveKeys[numFrames - 1] = new Keyframe(curveTime, 0);
		
		//play sound
		if(FApp.SoundManager != null && FRandom.Generic.RangeFloat(0, 1) < 0.1f)
		{
			FApp.SoundManager.PlaySoundSet("Thunderclap");
		}
		
		mIntensityCurve = new AnimationCurve(curveKeys);
		// The strike ends at the last key's time, which matches the strike length that Update
		// reads from the curve.
		mNextStateTransitionTime = Time.time + curveTime;
	}
	
	protected void GetNextStrikeTime()
	{
		float timeTilNextStrike = FRandom.Generic.RangeFloat(MinTimeBetweenStrikes, MaxTimeBetweenStrikes);
		mNextStateTransitionTime = Time.time + timeTilNextStrike;
	}
	
	public void OnDisable()
	{
		StopStrike();
	}
}
