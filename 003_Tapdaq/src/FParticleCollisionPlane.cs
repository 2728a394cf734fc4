/*
 * Detaches the Plane transform from this object on Awake, keeping it in world space, and destroys
 * its GameObject when this component is destroyed.
 */
using UnityEngine;

public class FParticleCollisionPlane : MonoBehaviour
{
	public Transform Plane;

	public FParticleCollisionPlane()
	{

	}

	public void Awake()
	{
		if (Plane != null)
		{
			Plane.parent = null;
		}
	}	

	public void OnDestroy()
	{
		if (Plane == null) { return; }

		if (Plane.gameObject != null)
		{
			Destroy(Plane.gameObject);
		}
		else
		{
			Destroy(Plane);
		}
	}
}
