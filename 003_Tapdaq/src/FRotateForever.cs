/*
 * Each frame, rotates the transform by RotationSpeed times the frame time, giving Euler degrees
 * per second.
 */
using UnityEngine;

public class FRotateForever : MonoBehaviour
{
	public Vector3 RotationSpeed;

	public FRotateForever()
	{

	}

	void Update()
	{
		transform.Rotate(RotationSpeed * Time.deltaTime);
	}
}
