using UnityEngine;

// One grab point of the hook world. Registers with the world when the level wakes.
public class FHook : MonoBehaviour
{
    // Grab range
    public float Radius = 6.0f;

    // Order in the level; the world sorts and renumbers
    public int Index;

    // Shown while this is the hook the control unit would grab
    public GameObject ActiveVisual;

    public void Awake()
    {
        if (FApp.HookWorld != null)
        {
            FApp.HookWorld.RegisterHook(this);
        }
    }

    public bool IsOnScreen()
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return false;
        }

        Vector3 viewPos = cam.WorldToViewportPoint(transform.position);
        return viewPos.z > 0.0f && viewPos.x >= 0.0f && viewPos.x <= 1.0f && viewPos.y >= 0.0f && viewPos.y <= 1.0f;
    }

    public void SetActive(bool active)
    {
        if (ActiveVisual != null)
        {
            ActiveVisual.SetActive(active);
        }
    }

    public bool CheckDistance(Vector3 pos)
    {
        return Vector3.Distance(pos, transform.position) <= Radius;
    }
}
