/*
 * Pushes every Rigidbody under this object along the global wind direction each physics step, with
 * a strength that wobbles over time through Perlin noise.
 */
using UnityEngine;

public class FWindForce : MonoBehaviour
{
	public float ForceMultiplier = 1.0f;
	public float ForceNoiseSpeed = 5.0f;
	public float ForceNoiseAmount = 1.0f;


	public FWindForce()
	{}

	private void Start()
	{}

	private void FixedUpdate()
	{
		float force = FWindGenerator.CurrentWindSpeed * ForceMultiplier;
		// Maps the noise to about -1..1, so with the default values and wind speed 0.5 the force
		// swings between roughly 0 and 1.
		float noiseAmount = Mathf.PerlinNoise(ForceNoiseSpeed * Time.time, 0.0f) * 2.0f - 1.0f;
		force += ForceNoiseAmount * FWindGenerator.CurrentWindSpeed * noiseAmount;

		// Bodies are looked up every step, so children added later are included.
		Rigidbody[] bodies = GetComponentsInChildren<Rigidbody>();
		for (int i = 0; i < bodies.Length; ++i)
			bodies[i].AddForce(force * FWindGenerator.CurrentWindDirection, ForceMode.Force);
	}
}
