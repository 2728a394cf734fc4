/*
 * On wake, spawns a copy of the assigned prefab at this object's position and rotation and parents
 * it here.
 */
using UnityEngine;


// ============================================================================
// FAttachPrefab

public class FAttachPrefab : MonoBehaviour
{
	public GameObject Prefab = null;

	public FAttachPrefab()
	{
	}

	public void Awake()
	{
		if (Prefab != null)
		{
			GameObject attachedPrefab = Prefab.Clone(transform.position, transform.rotation);
			attachedPrefab.transform.parent = gameObject.transform;
		}
	}
}
