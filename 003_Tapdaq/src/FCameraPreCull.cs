using UnityEngine;

public class FCameraPreCull : MonoBehaviour
{
    public void OnPreCull()
    {
		// apply the camera offsets, then redraw any beams that are in view of the camera
		FAttachPositionOnly.ApplyCameraOffsets(GetComponent<Camera>());
		FBeamRenderer.BillboardInstances(GetComponent<Camera>());
	}
}
