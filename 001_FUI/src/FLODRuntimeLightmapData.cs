/*
 * At Start, copies each entry's stored lightmap index and scale-offset onto its MeshRenderer. Null
 * entries and entries without a renderer are skipped, and the list is read only once.
 */
using UnityEngine;
using System.Collections.Generic;

public class FLODRuntimeLightmapData : MonoBehaviour 
{
	[System.Serializable]
	public class Entry
	{
		public MeshRenderer Renderer;
		public int Index;
		public Vector4 ScaleOffset;

		public Entry()
		{
		}
	}

	public List<Entry> UpdateList = new List<Entry>();

	public void Start()
	{
		for(int i=0; i<UpdateList.Count; ++i)
		{
			Entry entry = UpdateList[i];
			if(entry != null && entry.Renderer != null)
			{
				entry.Renderer.lightmapIndex = entry.Index;
				entry.Renderer.lightmapScaleOffset = entry.ScaleOffset;
			}
		}
	}
}
