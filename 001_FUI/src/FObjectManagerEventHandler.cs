/*
 * Gives a GameObject two events, GetObject and ReleaseObject, which the pool manager raises
 * through OnGetObject and OnReleaseObject when the object leaves or returns to its pool.
 */
using UnityEngine;

public class FObjectManagerEventHandler : MonoBehaviour {
	public delegate void EventHandler();
	public event EventHandler GetObject;
	public event EventHandler ReleaseObject;

	//--------------------------------------------------------------------------

	public void OnGetObject() {
		// A raise with no subscribers is skipped, so calling this on a bare component does
		// nothing.
		if(GetObject != null) GetObject();
	}

	//--------------------------------------------------------------------------

	public void OnReleaseObject() {
		if(ReleaseObject != null) ReleaseObject();
	}

	//--------------------------------------------------------------------------

}
