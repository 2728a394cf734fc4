/*
 * Pairs a transform index and colour with a root object.
 */
using UnityEngine;

public class FTransformColorEntry
{
	public int TransformIndex;
	public Color TransformColor;
	public GameObject Root;

	public FTransformColorEntry(int transformIndex, Color transformColor, GameObject root)
	{
		TransformIndex = transformIndex;
		TransformColor = transformColor;
		Root = root;
	}
}
