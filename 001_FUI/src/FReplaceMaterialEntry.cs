/*
 * Names one material swap under a root object, optionally tied to a skin; a null or empty Skin
 * counts as the default.
 */
using UnityEngine;

public class FReplaceMaterialEntry
{
	public GameObject Root;
	public string OldMaterial;
	public string NewMaterial;
	public string Skin;

	public FReplaceMaterialEntry(GameObject root, string oldMaterial, string newMaterial, string skin = null)
	{
		Root = root;
		OldMaterial = oldMaterial;
		NewMaterial = newMaterial;
		Skin = skin;
	}

	public bool IsSkinDefault
	{
		get
		{
			return string.IsNullOrEmpty(Skin);
		}
	}

	/// <summary>
	/// Copies field by field, so the copy shares the same Root object.
	/// </summary>
	public FReplaceMaterialEntry DeepCopy()
	{
		FReplaceMaterialEntry rtn = new FReplaceMaterialEntry(Root, OldMaterial, NewMaterial, Skin);
		return rtn;
	}
}
