/*
 * Each physics step pushes the Rigidbody against its velocity with a force of Drag times speed
 * squared. Drag 0.1 at speed 10 gives a force of 10.
 */
using UnityEngine;

/// <summary>
/// A simple component that applies quadratic drag
/// </summary>
public class FQuadraticDrag : MonoBehaviour
{
	public float Drag;

	public FQuadraticDrag()
	{

	}

	public void FixedUpdate()
	{
		Rigidbody rb = GetComponent<Rigidbody>();
		float speedSqr = rb.velocity.sqrMagnitude;
		// Near-zero speed is skipped, so the direction never divides by zero.
		if (speedSqr<FUtil.Epsilon) { return; }
		Vector3 norm = -1f/Mathf.Sqrt(speedSqr)*rb.velocity;
		float magnitude = Drag * speedSqr;
		Vector3 force = magnitude*norm;
		rb.AddForce(force);
	}
}
