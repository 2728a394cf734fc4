/*
 * On Awake, collects every Rigidbody in this object and its children, except those listed in
 * IgnoreRigidBodies. It then sets all of them kinematic or not according to StartKinematic.
 */
using System.Collections.Generic;
using UnityEngine;

public class FRagdollHelper : MonoBehaviour
{
	public System.Collections.Generic.List<UnityEngine.Rigidbody> IgnoreRigidBodies;

	public bool StartKinematic = true;

	protected System.Collections.Generic.List<UnityEngine.Rigidbody> mRigidBodies = new System.Collections.Generic.List<Rigidbody>();

	public FRagdollHelper()
	{

	}

	public void Awake()
	{
		Rigidbody[] rigidBodies = gameObject.GetComponentsInChildren<Rigidbody>();
		if (rigidBodies == null) { return; }

		for (int i = 0; i < rigidBodies.Length; i++)
		{
			Rigidbody rb = rigidBodies[i];
			// IgnoreRigidBodies must be non-null here, because Contains is called on it directly.
			if (IgnoreRigidBodies.Contains(rb))
			{
				continue;
			}

			mRigidBodies.Add(rb);
		}

		SetKinematic(StartKinematic);
	}

	/// <summary>
	/// Affects only the bodies collected in Awake. Rigidbodies added afterwards are not included.
	/// </summary>
	public void SetKinematic(bool kinematic)
	{
		for (int i = 0; i < mRigidBodies.Count; i++)
		{
			mRigidBodies[i].isKinematic = kinematic;
		}
	}
}
