/*
 * Keeps a TrailRenderer's start and end widths proportional to the object's world X scale. The
 * widths read in Awake are used as the scale-1 baseline. The helper walks an object hierarchy and
 * adds the scaler to each object that has a trail but no scaler yet.
 */
using UnityEngine;

public class FTrailScaler : MonoBehaviour
{
    protected float mInitialStartWidth;
    protected float mInitialEndWidth;
    protected float mLastScale = 1f;

    
    public void Awake()
    {
        TrailRenderer renderer = GetComponent<TrailRenderer>();
        if (renderer == null)
        {
            // Without a trail there is nothing to scale, so the component removes itself.
            Destroy(this);
            return;
        }

        mInitialStartWidth = renderer.startWidth;
        mInitialEndWidth = renderer.endWidth;

        // Applied at once, so a 0.4 start width on an object at scale 2 becomes 0.8.
        UpdateForScale(transform.lossyScale.x);
    }


    public void LateUpdate()
    {
        float scale = transform.lossyScale.x;
        // The renderer is only touched when the scale actually changes.
        if (scale != mLastScale)
        {
            UpdateForScale(scale);
        }
    }


    protected void UpdateForScale(float scale)
    {
        TrailRenderer renderer = GetComponent<TrailRenderer>();
        renderer.startWidth = mInitialStartWidth * scale;
        renderer.endWidth = mInitialEndWidth * scale;
        mLastScale = scale;
    }
}



public static class FTrailScalerHelper
{
    public static void AddTrailScalerRecursive(this GameObject obj)
    {
        obj.ApplyFunctionRecursive(delegate(GameObject gameObj)
        {
            // Objects without a trail, or that already have a scaler, are skipped, so repeated
            // calls add no duplicates.
            if (gameObj.GetComponent<TrailRenderer>() == null)
            {
                return;
            }

            if (gameObj.GetComponent<FTrailScaler>() != null)
            {
                return;
            }

            gameObj.AddComponent<FTrailScaler>();
        });
    }
}
