/*
 * One beam vertex: a position, a color and a width that defaults to 1.
 */
using UnityEngine;

[System.Serializable]
public class FBeamPoint
{
	public Vector3 Position;
	public Color Color;
	public float Width = 1.0f;
	public FBeamPoint() {}
	public FBeamPoint(Vector3 position, Color color, float width)
	{
		Position = position;
		Color = color;
		Width = width;
	}
}
