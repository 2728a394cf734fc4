using UnityEngine;

// Eases the camera's framing screen X toward TargetScreenX every frame until StopSmoothing,
// after which the world sets the framing itself (win and lose).
public class FCameraScreenXSmoother : MonoBehaviour
{
    public float TargetScreenX = 0.5f;
    public float SmoothTime = 1.0f;

    protected bool mSmoothing = true;

    public void LateUpdate()
    {
        if (!mSmoothing)
        {
            return;
        }

        Cinemachine.CinemachineVirtualCamera vCam = GetComponent<Cinemachine.CinemachineVirtualCamera>();
        if (vCam == null)
        {
            return;
        }

        Cinemachine.CinemachineFramingTransposer ft = vCam.GetCinemachineComponent<Cinemachine.CinemachineFramingTransposer>();
        if (ft == null)
        {
            return;
        }

        ft.m_ScreenX = Mathf.Lerp(ft.m_ScreenX, TargetScreenX, Time.deltaTime / SmoothTime);
    }

    public void StopSmoothing()
    {
        mSmoothing = false;
    }
}
