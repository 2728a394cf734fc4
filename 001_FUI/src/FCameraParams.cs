using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class FCameraParams : MonoBehaviour
{
	public float DefaultHeight = 15.0f;
	public float SoftMinHeight = 6.0f;
	public float SoftMaxHeight = 36.0f;

	public float HardMinHeight = 6.0f;
	public float HardMaxHeight = 23.0f;
	public float HardMaxHeightNoConstraints = 150.0f;
	
	// These min/max zoom values look at a certain minigrid tile based on zoom level
	public Vector2 MinZoomLookAtMin = new Vector2(1, 0);
	public Vector2 MinZoomLookAtMax = new Vector2(9, 5);

	public Vector2 MaxZoomLookAtMin = new Vector2(3, 1);
	public Vector2 MaxZoomLookAtMax = new Vector2(7, 5);

	public Vector3 StartPosition = new Vector3(4.5f, 15.1f, -13.2f);
	public Vector3 StartPositionWidescreen = new Vector3(4.5f, 12.5f, -10.5f);
}
