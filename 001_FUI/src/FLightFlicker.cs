/*
 * Makes a light flicker by repeatedly choosing a random target intensity and range and ramping
 * linearly toward each over a random duration, with separate timers for the two.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FLightFlicker : MonoBehaviour 
{
	public Light LightToControl;
	[Range(0, 20)]
	public float MinIntensity;
	[Range(0, 20)]
	public float MaxIntensity = 2;
	[Range(0.01f, 1)]
	public float MinIntensityTime = 0.05f;
	[Range(0.01f, 1)]
	public float MaxIntensityTime = 0.3f;
	[Range(0, 50)]
	public float MinRange;
	[Range(0, 50)]
	public float MaxRange = 2;
	[Range(0.01f, 1)]
	public float MinRangeTime = 0.05f;
	[Range(0.01f, 1)]
	public float MaxRangeTime = 0.3f;

	protected float TimeTilIntensityChange;
	protected float IntensityChangeRate;
	protected float TimeTilRangeChange;
	protected float RangeChangeRate;
	
	public void Update()
	{
		if(LightToControl == null)
		{
			return;
		}
		
		// The timers start at zero, so the first frame picks targets. On the frame a timer runs
		// out, the light is left unchanged and a rate is set that reaches the target when the new
		// duration ends. For example, going from intensity 1 to 2 over 0.25 s gives a rate of 4
		// per second.
		TimeTilIntensityChange -= Time.deltaTime;
		if(TimeTilIntensityChange < 0)
		{
			float targetIntensity = FRandom.Generic.RangeFloat(MinIntensity, MaxIntensity);
			TimeTilIntensityChange = FRandom.Generic.RangeFloat(MinIntensityTime, MaxIntensityTime);
			IntensityChangeRate = (targetIntensity - LightToControl.intensity) / TimeTilIntensityChange;
		}
		else
		{
			LightToControl.intensity += IntensityChangeRate * Time.deltaTime;
		}
		
		// Range follows the same steps on its own timer.
		TimeTilRangeChange -= Time.deltaTime;
		if(TimeTilRangeChange < 0)
		{
			float targetRange = FRandom.Generic.RangeFloat(MinRange, MaxRange);
			TimeTilRangeChange = FRandom.Generic.RangeFloat(MinRangeTime, MaxRangeTime);
			RangeChangeRate = (targetRange - LightToControl.range) / TimeTilRangeChange;
		}
		else
		{
			LightToControl.range += RangeChangeRate * Time.deltaTime;
		}
	}
}
