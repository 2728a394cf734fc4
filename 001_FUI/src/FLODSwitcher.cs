/*
 * When it starts, activates one list of root GameObjects and deactivates the other, choosing
 * between two levels of detail. Start picks the set through a local flag, and SetActiveList skips
 * null entries in either list.
 */
using UnityEngine;


public class FLODSwitcher : MonoBehaviour 
{
	public System.Collections.Generic.List<GameObject> LOD0_Roots = new System.Collections.Generic.List<GameObject>();
	public System.Collections.Generic.List<GameObject> LOD1_Roots = new System.Collections.Generic.List<GameObject>();

	public void Start()
	{
		bool IPODORSIMULATOR = true;
		if(IPODORSIMULATOR)
		{
			SetLOD0();
		}
		else
		{	
			SetLOD1();
		}
	}

	private void SetLOD0()
	{
		SetActiveList(LOD0_Roots, true);
		SetActiveList(LOD1_Roots, false);
	}

	private void SetLOD1()
	{
		SetActiveList(LOD0_Roots, false);
		SetActiveList(LOD1_Roots, true);
	}

	private void SetActiveList(System.Collections.Generic.List<GameObject> list, bool active)
	{
		for(int i=0; i<list.Count; ++i)
		{
			GameObject go = list[i];
			if(go != null)
			{
				go.SetActive(active);
			}
		}
	}
}
