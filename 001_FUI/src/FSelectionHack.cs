using UnityEngine;

public class FSelectionHack : MonoBehaviour
{
	protected MeshCollider mMeshCollider;

	public void Awake ()
	{
		MeshCollider[] mcs = gameObject.GetComponentsInChildren<MeshCollider> ();
		if (mcs.Length >= 1) {
			mMeshCollider = gameObject.GetComponentsInChildren<MeshCollider> () [0];
		}
	}

	public void OnDrawGizmosSelected ()
	{

	}

	public void Update ()
	{ // hack to reset our mesh collider so that the visual editor sees it
		if(mMeshCollider != null)
		{
            Mesh hackMesh = mMeshCollider.sharedMesh;
			mMeshCollider.sharedMesh = null;
			mMeshCollider.sharedMesh = hackMesh;
		}
	}
}
