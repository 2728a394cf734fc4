/*
 * Tells whether a point is behind a camera by projecting it to screen space and comparing its
 * depth with the near clip plane.
 */
using UnityEngine;

/// <summary>
/// Camera extensions.
/// </summary>
public static class CameraExtensions
{
	public static bool IsScreenPosBehindCamera(this Camera camera, Vector3 screenPos)
	{
	    if (screenPos.z < camera.nearClipPlane)
	    {
			return true;
	    }
		
		return false;
	}
	
	public static bool IsBehindCamera(this Camera camera, Vector3 position)
	{
		Vector3 screenPos = camera.WorldToScreenPoint(position);
		
		return IsScreenPosBehindCamera(camera, screenPos);
	}
}
