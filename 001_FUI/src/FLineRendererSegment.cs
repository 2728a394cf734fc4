/*
 * Pairs a point position with a start time that defaults to -1.
 */
using UnityEngine;

public class FLineRendererSegment 
{
	public Vector3 Position = Vector3.zero;
	public float StartTime = -1f;
}
