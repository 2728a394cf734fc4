/*
 * Keeps count of referenced atlases, but only while FAtlasManager.AtlasUnloadingEnabled is set.
 * IncrementAtlas records every atlas it sees in a static set. If CurrentExternalAtlasTrackingItem
 * is set, each atlas is also reserved for that item once by raising its use count. Release on the
 * item lowers each reserved count once and empties its set. ResetAtlasUseCount3d clears the 3D
 * count of every recorded atlas and empties the shared set.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExternalAtlasTrackingItem
{
    public Dictionary<FAtlas, bool> mReservedAtlases;

    /// <summary>
    /// With unloading disabled this returns early, so the reservations stay in place and a later
    /// call can still release them.
    /// </summary>
    public void Release()
    {
        if(!FAtlasManager.AtlasUnloadingEnabled)
        {
            return;
        }

        if (mReservedAtlases != null)
        {
            foreach (var keyValue in mReservedAtlases)
            {
                keyValue.Key.DecrementUseCount(true);
            }
            mReservedAtlases.Clear();
        }
    }
}

public class F3DTrackerAtlasHelper {

    public static F3DTracker CurrentlyBakingTopNode = null;
    public static ExternalAtlasTrackingItem CurrentExternalAtlasTrackingItem = null;
    public static Dictionary<FAtlas, bool> mAllReferencedAtlases = new Dictionary<FAtlas, bool>();

    public static void IncrementAtlas(FAtlas atlas)
    {
        if (!FAtlasManager.AtlasUnloadingEnabled)
        {
            return;
        }

        mAllReferencedAtlases[atlas] = true;
        if (CurrentExternalAtlasTrackingItem != null)
        {
            if (CurrentExternalAtlasTrackingItem.mReservedAtlases == null)
            {
                CurrentExternalAtlasTrackingItem.mReservedAtlases = new Dictionary<FAtlas, bool>();
            }

            if (!CurrentExternalAtlasTrackingItem.mReservedAtlases.ContainsKey(atlas))
            {
                atlas.IncrementUseCount(true);
                CurrentExternalAtlasTrackingItem.mReservedAtlases[atlas] = true;   
            }
        }
    }

    public static void ResetAtlasUseCount3d()
    {
        foreach (var keyValue in mAllReferencedAtlases)
        {
            keyValue.Key.ClearUseCount3D();   
        }
        mAllReferencedAtlases.Clear();
    }
}
