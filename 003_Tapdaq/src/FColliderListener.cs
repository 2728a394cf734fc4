/*
 * Relays Unity's collision-enter and trigger-enter messages to C# events, so other code can react
 * without adding its own MonoBehaviour here.
 */
using UnityEngine;

// requires a collider and rigidbody component on same object

public class FColliderListener : MonoBehaviour
{
	public FColliderListener()
	{
	}
	
	public event System.Action<Collision> CollisionEnter;
	public event System.Action<Collider> TriggerEnter;
	
	public void OnCollisionEnter(Collision collision)
	{
		// The null check skips raising the event when nothing has subscribed.
		if (CollisionEnter != null)
		{
			CollisionEnter(collision);
		}
	}
	
	public void OnTriggerEnter(Collider collider)
	{
		if (TriggerEnter != null)
		{
			TriggerEnter(collider);
		}
	}
}
