using UnityEngine;


// ============================================================================
// FBillboard

// This component forces an image to point at the current camera.
public class FBillboard : MonoBehaviour
{
	public enum RotationTypes
	{
		Full,
		RotateAroundWorldY
	};


	public RotationTypes RotationType = RotationTypes.RotateAroundWorldY;


	private void Update()
	{
		if (FApp.HookWorld == null)
		{
			return;
		}

		Camera cam = FApp.HookWorld.Camera;

		if (RotationType == RotationTypes.Full)
		{
			// This function sets our rotation to point at the camera.
			if (cam.orthographic)
			{
				transform.LookAt(transform.position - (cam.transform.forward), cam.transform.up);
			}
			else
			{
				transform.LookAt(cam.transform.position, cam.transform.up);
			}
		}
		else if (RotationType == RotationTypes.RotateAroundWorldY)
		{
			Vector3 forward;

			if (cam.orthographic)
			{
				forward = -cam.transform.forward;
			}
			else
			{
				forward = (cam.transform.position - transform.position);
			}
			forward.y = 0.0f;

			Vector3 ourForward = transform.forward;
			ourForward.y = 0.0f;

			float angleDiff = Vector3.Angle(forward, ourForward);
			// Sign is computed on how right/left of our forward we are:
			if (Vector3.Cross(ourForward, forward).y < 0)
			{
				angleDiff = - angleDiff;
			}
			transform.Rotate(Vector3.up, angleDiff, Space.Self);
		}
	}
}
