/*
 * Binds the listed child parts to a root rigidbody with fixed joints until a hit breaks them
 * apart. Awake adds the rigidbody, a joint on each child, and a helper that forwards the child's
 * collisions here. A collision at or above SpeedThreshold, not from the source object or its
 * descendants, calls Break. Break removes the joints, spawns gibs and an optional impact effect,
 * and can destroy the object. mBroken keeps collisions from breaking it more than once.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;


// A breakable gib is a group of objects that act as one until they take a hit and then break off.
public class FBreakableGib : MonoBehaviour
{
	public List<GameObject> ChildParts = new List<GameObject>();
	public FGibInfo GibInfo = null;
	public float SpeedThreshold = 2.0f;
	public bool DisappearOnHit = false;

	public string ImpactEffectOnBreak = null;


	/// <summary>
	/// Set through SetSource; hits from this object or its descendants are ignored.
	/// </summary>
	protected GameObject mSource = null;

	protected bool mBroken = false;


	// ------------------------------------------------------------------------
	public void Awake()
	{
		// First, make sure we have a root rigidbody. Children with FixedJoints will connect to it.
		Rigidbody rb = gameObject.GetOrCreateComponent<Rigidbody>();

		foreach (GameObject child in ChildParts)
		{
			if (child == null)
			{
				continue;
			}

			FixedJoint joint = child.GetOrCreateComponent<FixedJoint>();
			joint.connectedBody = rb;

			FBreakableGibChildHelper childHelper = child.GetOrCreateComponent<FBreakableGibChildHelper>();
			childHelper.SetParent(this);
		}
	}


	// ------------------------------------------------------------------------
	public void SetSource(GameObject source)
	{
		mSource = source;
	}


	// ------------------------------------------------------------------------
	public void Break()
	{
		mBroken = true;

		foreach (GameObject child in ChildParts)
		{
			if (child == null)
			{
				continue;
			}

			// Removing the joint lets each child move on its own under physics.
			FixedJoint joint = child.GetOrCreateComponent<FixedJoint>();
			UnityEngine.Object.Destroy(joint);
		}

		GibInfo.SpawnGibs(gameObject, null, Vector3.forward, null, null);

		// A null result, such as when no effect matches the name, skips the effect.
		FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(ImpactEffectOnBreak);
		if (impactEffect != null)
		{
			impactEffect.SpawnAtPosition(transform.position, transform.rotation);
		}

		if (DisappearOnHit)
		{
			GameObject.Destroy(gameObject);
		}
	}


	// ------------------------------------------------------------------------
	public void OnCollisionEnter(Collision collision)
	{
		if (mBroken)
		{
			return;
		}

		// Example: with the default threshold of 2, a hit at relative speed 1.5 is ignored.
		float incomingRelativeSpeed = collision.relativeVelocity.magnitude;
		if (incomingRelativeSpeed < SpeedThreshold)
		{
			return;
		}

		// Reject collision if it's coming from my source.
		if (collision.gameObject.HasAncestor(mSource))
		{
			return;
		}

		Break();
	}


	// ------------------------------------------------------------------------
	private void OnDrawGizmosSelected()
	{
		if (GibInfo != null && GibInfo.HasGibs == true)
		{
			GibInfo.DrawSpawnGizmo(gameObject);
		}
	}
}
