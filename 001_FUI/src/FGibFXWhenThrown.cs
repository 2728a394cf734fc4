/*
 * Keeps the listed effect objects hidden until Thrown is called, then shows them. If a prefab is
 * set, it also parents a copy to this object, placed at the renderer's bounds center, or at the
 * local origin when there is no renderer.
 */
using UnityEngine;
using System.Collections.Generic;

public class FGibFXWhenThrown: MonoBehaviour
{
	public List<GameObject> FXObjects;
	public GameObject SpawnPrefab;
	[Tooltip("Set this to prevent part from actually being thrown off, like for smoke fx on a building.")]
	public bool PartStaysInPlace;

	//--------------------------------
	public void Awake()
	{
		SetFXActive(false);
	}

	//--------------------------------
	public void Thrown()
	{
		SetFXActive(true);
		if(SpawnPrefab==null){return;}
		
		GameObject go=SpawnPrefab.Clone();
	    go.transform.parent=transform;
	    Renderer r=GetComponent<Renderer>();
	    if(r!=null)
	    {
	        go.transform.position=r.bounds.center;
	    }
	    else
	    {
	        go.transform.localPosition=UnityEngine.Vector3.zero;
	    }
	}

	//--------------------------------
	protected void SetFXActive(bool active)
	{
		// A null list means there are no effects to toggle.
		if(FXObjects==null){return;}

		for(int i=0;i<FXObjects.Count;i++)
		{
			FXObjects[i].SetActive(active);
		}
	}
}
