/*
 * Forwards this child's collisions to the parent gib, which must be set through SetParent first.
 */
using UnityEngine;


public class FBreakableGibChildHelper : MonoBehaviour
{
	protected FBreakableGib mParent = null;


	public void SetParent(FBreakableGib parent)
	{
		mParent = parent;
	}


	public void OnCollisionEnter(Collision collision)
	{
		mParent.OnCollisionEnter(collision);
	}
}
