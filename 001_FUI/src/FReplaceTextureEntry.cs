/*
 * Names one texture swap under a root object, optionally tied to a skin; a null or empty Skin
 * counts as the default.
 */
using UnityEngine;

public class FReplaceTextureEntry
{
	public GameObject Root;
	public string OldTexture;
	public string NewTexture;
	public string Skin;

	public FReplaceTextureEntry(GameObject root, string oldTexture, string newTexture, string skin = null)
	{
		Root = root;
		OldTexture = oldTexture;
		NewTexture = newTexture;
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
	public FReplaceTextureEntry DeepCopy()
	{
		FReplaceTextureEntry rtn = new FReplaceTextureEntry(Root, OldTexture, NewTexture, Skin);
		return rtn;
	}
}
