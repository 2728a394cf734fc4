/*
 * Drives a Cloth component on the same object from the global wind each frame, turning wind speed
 * times direction into the cloth's external and random acceleration.
 */
using UnityEngine;

public class FWindClothController : MonoBehaviour
{
	public float ExternalAccelerationScale = 50.0f;
	public float RandomAccelerationScale = 5.0f;

	protected Cloth mCloth;

	public FWindClothController()
	{}

	public void Awake()
	{
		mCloth = GetComponent<Cloth>();
		// Removes itself when there is no Cloth to drive.
		if (mCloth == null)
			Destroy(this);
	}

	public void Update()
	{
		Vector3 force = FWindGenerator.CurrentWindSpeed * FWindGenerator.CurrentWindDirection;
		// At wind speed 0.3 with the default scales, external acceleration is 15 along the wind
		// direction and random acceleration is 1.5.
		mCloth.externalAcceleration = ExternalAccelerationScale * force;
		mCloth.randomAcceleration = RandomAccelerationScale * force;
	}
}
