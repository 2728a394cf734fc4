/*
 * Makes an object follow another transform's x and y in each LateUpdate while keeping its own z.
 * The extension methods attach the component or reuse an existing one, then set its target.
 */
using UnityEngine;

public class FTrackXYOnly : MonoBehaviour
{
	public Transform	TransformToTrack;

	public void LateUpdate()
	{
		if (TransformToTrack == null)
			return;

		Vector3 pos = new Vector3(	TransformToTrack.position.x,
									TransformToTrack.position.y,
									transform.position.z				);

		transform.position = pos;
	}
}

public static class FTrackXYOnlyHelpers
{
	public static void TrackXYOnly(this GameObject go, GameObject goToTrack)
	{
		go.TrackXYOnly(goToTrack.transform);
	}

	public static void TrackXYOnly(this GameObject go, Transform transformToTrack)
	{
		FTrackXYOnly c = go.GetOrCreateComponent<FTrackXYOnly>();
		c.TransformToTrack = transformToTrack;
	}
}
