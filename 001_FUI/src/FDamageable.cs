/*
 * Drives an object's damage visuals from a hitpoint fraction. Each frame, Update reads the
 * fraction and acts only when it has changed: it switches on one damage-state child and damages or
 * repairs points until the damaged count matches the fraction. Start must run first, because it
 * sorts the states from highest to lowest threshold and puts every non-null point into the
 * undamaged pool. Points live in two pools, mUndamagedPoints and mDamagedPoints. GetPointToDamage
 * or GetPointToUndamage moves a point between them before Damage or Undamage is called on it, so
 * the pool sizes always track how many points are damaged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// FDamageable handles the logic for enabling/disabling parts or game objects attached to the same game object 
/// that this script is on, based on the damage state or hit points remaining for that game object.  
/// </summary>
public class FDamageable : MonoBehaviour 
{
    [Tooltip("Use this to indicate the visual center of this object")]
    public Transform VisualCenter;

    /// <summary>
    /// Chooses how GetPointToDamage picks among undamaged points. PreferCameraFacing falls back to
    /// a random pick when there is no world camera or no point faces it.
    /// </summary>
    public PointSelectionMode DamagePointSelectionMode;
    public enum PointSelectionMode
    {
        Random,
        PreferCameraFacing,
    };

    [Tooltip("Use this to specify different sub-gameobjects to switch between based on damage state")]
    public List<FDamageStateEntry> DamageStates = new List<FDamageStateEntry>();

    [Tooltip("Use this for points that can be damaged in any order")]
    public List<FDamageablePoint> DamageablePoints = new List<FDamageablePoint>();

    /// <summary>
    /// Starts at -1 so the first Update always sees a change and applies the initial states and
    /// points.
    /// </summary>
    protected float mCurrentHitpointPercentage = -1;

    /// <summary>
    /// After Start, this list and mUndamagedPoints together hold each non-null point exactly once.
    /// Order inside each list is not kept, because removals swap in the last element.
    /// </summary>
    protected List<FDamageablePoint> mDamagedPoints = new List<FDamageablePoint>();
    protected List<FDamageablePoint> mUndamagedPoints = new List<FDamageablePoint>();

    /// <summary>
    /// Start.
    /// </summary>
    public void Start()
    {
        if (DamageStates != null && DamageStates.Count > 0)
        {
            // Sort DamageStates based on percentage:
            DamageStates.Sort((a, b) =>
            {
                // Descending order puts higher thresholds first, so UpdateDamageStates meets the
                // healthiest state first.
                if (a.HealthPercentage > b.HealthPercentage)
                {
                    return -1;
                }
                else if (a.HealthPercentage < b.HealthPercentage)
                {
                    return 1;
                }
                return 0;
            });

            // Force the last damage state to always apply
            DamageStates[DamageStates.Count - 1].HealthPercentage = -1;
        }

        if (DamageablePoints != null)
        {
            for (int i = 0; i < DamageablePoints.Count; i++)
            {
                FDamageablePoint point = DamageablePoints[i];
                if (point == null)
                {
                    continue;
                }

                // Each point is activated and reset before pooling, so it begins in its undamaged
                // look whatever state the scene left it in.
                point.gameObject.SetActive(true);
                point.Undamage();
                mUndamagedPoints.Add(point);
            }
        }
    }

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    public void Update()
    {
        float newhp = GetCurrentHitpointPercentage();
        if (newhp == mCurrentHitpointPercentage)
        {
            return;
        }

        mCurrentHitpointPercentage = newhp;

        UpdateDamageStates(mCurrentHitpointPercentage);
        UpdateDamagePoints(mCurrentHitpointPercentage);
    }

    public float GetCurrentHitpointPercentage()
    {
        return 1.0f;
    }

    /// <summary>
    /// Enables the first state in sorted order whose threshold is at or below percentage, and
    /// disables all others. Example: thresholds 1.0, 0.5 and a last one forced to -1. At 0.6 the
    /// 1.0 state is off, the 0.5 state is on and the last is off. At 0.1 only the last is on, since
    /// -1 is below any non-negative percentage.
    /// </summary>
    protected void UpdateDamageStates(float percentage)
    {
        if (DamageStates == null)
        {
            return;
        }

        // Latches after the first match, so later states with lower thresholds are switched off
        // even though they would also match.
        bool enabled = false;
        for (int i = 0; i < DamageStates.Count; i++)
        {
            if (!enabled && percentage >= DamageStates[i].HealthPercentage)
            {
                if (DamageStates[i].GameObjectToEnable != null)
                {
                    DamageStates[i].GameObjectToEnable.SetActive(true);
                }
                enabled = true;
            }
            else if (DamageStates[i].GameObjectToEnable != null)
            {
                DamageStates[i].GameObjectToEnable.SetActive(false);
            }
        }
    }

    protected void UpdateDamagePoints(float percentage)
    {
        if (DamageablePoints == null)
        {
            return;
        }

        // The damaged count is the share of points not covered by the fraction. Example: 10 points
        // at 0.72 gives RoundToInt(7.2) = 7, so 3 points should be damaged; at 1.0 none are, and
        // at 0 all 10 are.
        int targetDamagedPointCount = DamageablePoints.Count - Mathf.RoundToInt(percentage * DamageablePoints.Count);

        if (targetDamagedPointCount == mDamagedPoints.Count)
        {
            return;
        }

        // Each GetPointToDamage call moves one point into mDamagedPoints, which is what advances
        // this loop. A null return means the undamaged pool is empty, so the method stops.
        while (mDamagedPoints.Count < targetDamagedPointCount)
        {
            FDamageablePoint pointToDamage = GetPointToDamage();

            if (pointToDamage == null)
            {
                return;
            }

            pointToDamage.Damage();        
        }

        // Mirrors the loop above: each GetPointToUndamage call moves one point back, and a null
        // return means nothing is left to repair.
        while (mDamagedPoints.Count > targetDamagedPointCount)
        {
            FDamageablePoint pointToUndamage = GetPointToUndamage();

            if (pointToUndamage == null)
            {
                return;
            }

            pointToUndamage.Undamage();
        }
    }

    /// <summary>
    /// Picks a random damaged point and moves it to the undamaged pool; the caller then calls
    /// Undamage on it. It is removed by overwriting its slot with the last element and dropping the
    /// last slot, which avoids shifting the list.
    /// </summary>
    protected FDamageablePoint GetPointToUndamage()
    {
        if (mDamagedPoints.Count < 1)
        {
            return null;
        }

        int indexToUndamage = FRandom.Generic.RangeInt(0, mDamagedPoints.Count - 1);

        FDamageablePoint pointToUndamage = mDamagedPoints[indexToUndamage];

        int lastDamagedPointIndex = mDamagedPoints.Count - 1;

        // When the chosen point is already last, RemoveAt alone removes it.
        if (indexToUndamage < lastDamagedPointIndex)
        {
            mDamagedPoints[indexToUndamage] = mDamagedPoints[lastDamagedPointIndex];
        }
        mDamagedPoints.RemoveAt(lastDamagedPointIndex);

        mUndamagedPoints.Add(pointToUndamage);

        return pointToUndamage;
    }

    protected FDamageablePoint GetPointToDamage() 
    {
        if (mUndamagedPoints.Count < 1)
        {
            return null;
        }

        int indexToDamage = -1;
        int lastUndamagedPointIndex = mUndamagedPoints.Count - 1;

        if (DamagePointSelectionMode == PointSelectionMode.PreferCameraFacing)
        {
            // Without a world camera the facing search is skipped and the random pick below is
            // used.
            Camera cam = FApp.GetWorldCamera();
            if (cam != null)
            {
                Vector3 center = transform.position;
                if (VisualCenter != null)
                {
                    center = VisualCenter.position;
                }

                // Starting at a random offset and wrapping round spreads picks among camera-facing
                // points, rather than always taking the first one in the list.
                int offset = FRandom.Generic.RangeInt(0, lastUndamagedPointIndex);
                int i = offset;
                do
                {
                    // This is the direction from the object's center to where the gibs launch. A
                    // dot product with the camera's forward at or below zero means it points back
                    // toward the camera or across its view.
                    Vector3 launchDir = mUndamagedPoints[i].LaunchFromPosition - center;    
                    launchDir.Normalize();

                    float dot = Vector3.Dot(launchDir, cam.transform.forward);

                    if (dot <= 0)
                    {
                        // This point will launch towards the camera - so use it:
                        indexToDamage = i;
                        break;
                    }

                    // Wraps to index 0. The loop ends when i returns to offset, after each
                    // undamaged point has been checked once.
                    i++;
                    if (i > lastUndamagedPointIndex)
                    {
                        i = 0;
                    }
                }
                while (i != offset);
            }
        }

        // Random selection:
        if (indexToDamage < 0)
        {
            indexToDamage = FRandom.Generic.RangeInt(0, mUndamagedPoints.Count - 1);
        }

        FDamageablePoint pointToDamage = mUndamagedPoints[indexToDamage];

        // Uses the same swap-and-drop removal as GetPointToUndamage.
        if (indexToDamage < lastUndamagedPointIndex)
        {
            mUndamagedPoints[indexToDamage] = mUndamagedPoints[lastUndamagedPointIndex];
        }
        mUndamagedPoints.RemoveAt(lastUndamagedPointIndex);

        mDamagedPoints.Add(pointToDamage);

        return pointToDamage;
    }
}
