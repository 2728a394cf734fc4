/*
 * Owns a debug host object for drawing collision volumes. Create builds a GameObject carrying this
 * component, keeps it across scene loads, parents it and starts it inactive. Enable and IsEnabled
 * set and read that object's own active flag. Items map a unit ID to a pooled volume object, and
 * Destroy destroys each item's object and then the host.
 */
using System.Collections.Generic;
using UnityEngine;

public class FDebugCollisionVolumeItem
{
    public int mUnitID = -1;
    public GameObject mUnitVolumeGO = null;
    public bool mUpdated = false;
}

/// <summary>
/// FDebugCollisionVolumeRenderer handles the debug render for collision volumes .
/// </summary>
public class FDebugCollisionVolumeRenderer : MonoBehaviour
{
    protected Dictionary<int, FDebugCollisionVolumeItem> mItems = null;
    protected GameObject mGO = null;

    private const float cSphereAlpha = 0.5f;

    public static FDebugCollisionVolumeRenderer Create(GameObject parent, string name)
    {
        GameObject gameObject = new GameObject(name, typeof(FDebugCollisionVolumeRenderer));

        DontDestroyOnLoad(gameObject);
        gameObject.transform.parent = parent.transform;

        FDebugCollisionVolumeRenderer fDebugCollisionVolumeRenderer = gameObject.GetComponent<FDebugCollisionVolumeRenderer>();
        if (fDebugCollisionVolumeRenderer != null)
        {
            fDebugCollisionVolumeRenderer.mGO = gameObject;
            fDebugCollisionVolumeRenderer.mItems = new Dictionary<int, FDebugCollisionVolumeItem>();
        }

        fDebugCollisionVolumeRenderer.Enable(false);

        return fDebugCollisionVolumeRenderer;
    }

    public void Destroy()
    {
        foreach (var item in mItems)
        {
            if (item.Value.mUnitVolumeGO != null)
            {
                GameObject.Destroy(item.Value.mUnitVolumeGO);
                item.Value.mUnitVolumeGO = null;
            }
        }

        mItems.Clear();
        mItems = null;

        if (mGO != null)
        {
            GameObject.Destroy(mGO);
        }
        mGO = null;
    }

    public bool IsEnabled()
    {
        if (mGO != null)
        {
            // Reads activeSelf, so a host under an inactive parent still reports as enabled.
            return mGO.activeSelf;
        }

        return false;
    }

    public void Enable(bool enable)
    {
        if (mGO != null)
        {
            mGO.SetActive(enable);
        }
    }

    public void Update()
    {
    }

    protected GameObject MakeSphereGameObject(Color color)
    {
        // Takes a sphere from the shared prefab pool by name. Reading .material gives this
        // renderer its own material instance, so the tint does not change other spheres that share
        // the original material.
        GameObject go = FApp.PrefabPool.GetObject("DebugCollisionVolumeSphere");

        var meshRenderer = go.GetComponent<MeshRenderer>();

        if (meshRenderer != null && meshRenderer.material != null)
        {
            meshRenderer.material.color = color;
        }

        return go;
    }
}
