/*
 * Wraps a physics hit's distance and collider so that a list of hits can be sorted nearest first.
 */
using System;
using UnityEngine;


public class FRaycastResult : IComparable<FRaycastResult>
{
	public float Distance;
	public Collider Collider;
	public FRaycastResult(RaycastHit hit)
	{
		Distance = hit.distance;
		Collider = hit.collider;
	}

	public int CompareTo(FRaycastResult other)
	{
		return Distance.CompareTo(other.Distance);
	}
}
