/*
 * Keeps a tree of trackers for nodes drawn in 3D, each holding its render objects, atlas render
 * layers, child trackers and a recycle address. A top tracker collects registered Futile depths,
 * sorts them when needed and turns each into a render queue value that UpdateDepth writes into
 * every layer's material. On rebuild, PrepForRecycle marks every child for destruction, Recycling
 * spares the children that are reused, and CleanUnRecycled destroys the rest. Per-label font
 * trackers notice dynamic font texture rebuilds, and destroying a tracker destroys the render
 * layers down its tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class F3DTracker : MonoBehaviour
{
    public bool Recycle;
    public List<int> RegisteredDepths = new List<int>();
    public int FutileDepth;
    public List<F3DTracker> ChildTrackers = new List<F3DTracker>();
    public F3DTracker TopTracker;
    public int OffsetDepth;
    public int LocalDepth;
    public List<F3DTracker> ToRecycle = new List<F3DTracker>();
    public List<GameObject> RenderObjects = new List<GameObject>();
    public List<FRenderLayerSpriteAtlas> RenderLayers = new List<FRenderLayerSpriteAtlas>();
    public List<int> RecycleAddress = new List<int>();
    public List<int> LastRecycleAddress = new List<int>();

    /// <summary>
    /// Remembers, for each character tracking object of one font, the TextureRebuildCount seen at
    /// the last check.
    /// </summary>
    private class FontUpdateTracker
    {
        public FFont mFont;
        public int Size;
        public int LastVersion;
        public int LastGenericVersion;
        public int LastGlobalCounter;
        public Dictionary<FFont.UnityCharacterFontTracking, int> UpdateCounts = new Dictionary<FFont.UnityCharacterFontTracking, int>();

        /// <summary>
        /// Returns true when any of the font's trackers is new or its TextureRebuildCount differs
        /// from the stored one, then stores the current count. For example, stored 2 and now 3
        /// gives true and stores 3. Non-dynamic fonts are never dirty, and every tracker gets
        /// PerFrameRequestCharacters before it is compared.
        /// </summary>
        public bool CheckDirty(bool init = false)
        {
            var ret = false;
            if (!mFont.mIsDynamic) return false;
            for (int j = 0; j < mFont.mThisFontsTrackers.Count; j++)
            {
                int counter;
                var tracker = mFont.mThisFontsTrackers[j];
                mFont.PerFrameRequestCharacters(tracker);
                // A tracker not seen before counts as a change, so the first check of a dynamic
                // font with trackers always reports dirty.
                if (!UpdateCounts.TryGetValue(tracker, out counter))
                {
                    UpdateCounts[tracker] = tracker.TextureRebuildCount;
                    ret = true;
                }
                if (tracker.TextureRebuildCount != counter)
                {
                    UpdateCounts[tracker] = tracker.TextureRebuildCount;
                    ret = true;
                }
            }
            return ret;
        }

        public void RegisterCallbacksFor3DNodes()
        {
            for (int j = 0; j < mFont.mThisFontsTrackers.Count; j++)
            {
                var tracker = mFont.mThisFontsTrackers[j];
                tracker.RegisterCallbacksFor3DNodes();
            }


        }
    }

    /// <summary>
    /// One entry per registered label; emptied by PrepForRecycle so labels must register again on
    /// rebuild.
    /// </summary>
    List<FontUpdateTracker> FontTrackers = new List<FontUpdateTracker>();
    /// <summary>
    /// Starts a rebuild: depths and font trackers are dropped so that re-registration refills them.
    /// Every current child is queued for destruction until Recycling removes it.
    /// </summary>
    public void PrepForRecycle()
    {

       Recycle = true;
        RegisteredDepths.Clear();
        FontTrackers.Clear();
        ToRecycle.AddRange(ChildTrackers);
    }

    /// <summary>
    /// Takes a child off the destruction queue so that CleanUnRecycled keeps it.
    /// </summary>
    public void Recycling(F3DTracker tracker)
    {
        ToRecycle.Remove(tracker);
    }

    /// <summary>
    /// Removes every child still queued from ChildTrackers and destroys its GameObject, skipping
    /// the tracker itself. The finally block empties the queue even if Destroy throws.
    /// </summary>
    public void CleanUnRecycled()
    {
        try
        {
            for (int i = 0; i < ToRecycle.Count; i++)
            {
                var tracker = ToRecycle[i];
                if (tracker == this) continue;
                // Unity's == reports destroyed objects as null, so trackers already destroyed
                // elsewhere are only removed from the list.
                if (tracker == null || tracker.gameObject == null)
                {
                    var count = 1;
                    count.ToString();
                    ChildTrackers.Remove(tracker);

                }
                else
                {
                    ChildTrackers.Remove(tracker);
                    Destroy(tracker.gameObject);
                }
            }
        }
        finally
        {
            ToRecycle.Clear();
        }
    }

    // Use this for initialization
    public void Start()
    {
        // Depth is looked up in TopTracker's registered list, so a tracker without one skips this
        // step.
        if (TopTracker != null)
        {
            UpdateDepth();
        }
    }

    /// <summary>
    /// Returns the first child whose stored recycle address matches the node's signature. If that
    /// child has no render layers, the result is null and later children are not tried.
    /// </summary>
    public F3DTracker FindMatchingExistingTracker(FNode toMatch)
    {

        for (int i = 0; i < ChildTrackers.Count; i++)
        {
            var child = ChildTrackers[i];
            if (toMatch.HasSameRecycleSignature(child.RecycleAddress))
            {

                toMatch.HasSameRecycleSignature(child.RecycleAddress);
                

                if (child.RenderLayers.Count == 0) return null;
                return child;
            }
        }

        return null;
    }

    /// <summary>
    /// The address is copied, so later changes to the caller's list leave the stored one unchanged;
    /// the previous address is kept in LastRecycleAddress.
    /// </summary>
    public void SetRecycleAddress(List<int> address)
    {
        LastRecycleAddress = RecycleAddress;
        RecycleAddress = new List<int>(address);
    }

    bool RenderLayersDestroyed = false;

    void OnDestroy()
    {
        RecursiveClearRenderLayers(this);

    }
    /// <summary>
    /// Destroys a tracker's render layers, then recurses into its children, skipping a child that
    /// refers back to the same tracker.
    /// </summary>
    void RecursiveClearRenderLayers(F3DTracker tracker)
    {
        if (tracker == null) return;
        if (tracker.RenderLayersDestroyed) return;
        for (int i = 0; i < tracker.RenderLayers.Count; i++)
        {
            var child = tracker.RenderLayers[i];
            if (child != null)
            {
                child.Destroy();
            }
        }
        tracker.RenderLayersDestroyed = true;
        for (int i = 0; i < tracker.ChildTrackers.Count; i++)
        {
            var child = tracker.ChildTrackers[i];
            if (child != tracker)
            {
                RecursiveClearRenderLayers(child);
            }
        }
    }



    /// <summary>
    /// Updates this tracker and its direct children only; grandchildren are not visited. The 3000
    /// default is Unity's Transparent render queue.
    /// </summary>
    public void UpdateDepths(int baseOffset = 3000)
    {
        UpdateDepth(baseOffset);
        for (int i = 0; i < ChildTrackers.Count; i++)
        {
            var child = ChildTrackers[i];
            if (child != null)
            {
                child.UpdateDepth(baseOffset);
            }
        }
    }
    /// <summary>
    /// TopTracker must be set, including when this runs through UpdateDepths; the resulting depth
    /// becomes the renderQueue of every layer material.
    /// </summary>
    void UpdateDepth(int baseOffset = 3000)
    {
        LocalDepth = TopTracker.GetLocalDepth(FutileDepth, baseOffset);
        for (int i = 0; i < RenderLayers.Count; i++)
        {
            var layer = RenderLayers[i];
            if (layer != null)
            {
                var material = layer.GetUniqueMaterial();
                if (material != null)
                {
                    material.renderQueue = LocalDepth;
                }
            }
        }

    }

    /// <summary>
    /// Because of the short-circuit, once one tracker reports dirty the later ones are not checked
    /// in this pass, so their stored counts and character requests wait for the next call.
    /// </summary>
    public bool CheckForFontAtlasChanges3()
    {
        var ret = false;
        for (int i = 0; i < FontTrackers.Count; i++)
        {
            var updateTracker = FontTrackers[i];
            ret = ret || updateTracker.CheckDirty();
        }
        return ret;
    }

    /// <summary>
    /// An index past the end gives null, while a negative index makes the list indexer throw.
    /// </summary>
    public FRenderLayerSpriteAtlas GetFacetLayerByIndex(int index)
    {
        if (RenderLayers.Count > index)
        {
            return RenderLayers[index];
        }
        return null;
    }

    /// <summary>
    /// Adds the object and layer without duplicates, then parents the object under this tracker and
    /// places it at the world origin.
    /// </summary>
    public void AddRenderLayer(GameObject renderObject, FRenderLayerSpriteAtlas renderLayer)
    {
        if (!RenderObjects.Contains(renderObject)) RenderObjects.Add(renderObject);
        if (!RenderLayers.Contains(renderLayer)) RenderLayers.Add(renderLayer);
        renderObject.transform.parent = this.transform;
        renderObject.transform.position = Vector3.zero;
    }

    /// <summary>
    /// Set when a depth is added, so that GetLocalDepth sorts the list only once before its next
    /// lookup.
    /// </summary>
    bool mDirty;
    /// <summary>
    /// Zero is ignored; duplicate depths are kept and each takes a slot in the ordering.
    /// </summary>
    public void RegisterDepth(int futileDepth)
    {
        if (futileDepth == 0) return;
        RegisteredDepths.Add(futileDepth);
        mDirty = true;
    }

    public void RegisterTracker(F3DTracker tracker)
    {
        if (!ChildTrackers.Contains(tracker)) ChildTrackers.Add(tracker);
    }

    /// <summary>
    /// Records the font's versions for the label's point size, which is truncated to int. The
    /// CheckDirty call stores the current rebuild counts and its result is discarded, so later
    /// checks report only rebuilds that come after registration.
    /// </summary>
    public void RegisterLabel(FLabel label)
    {
        var updateTracker = new FontUpdateTracker();
        updateTracker.mFont = label.Font;
        updateTracker.LastGenericVersion = label.Font.CrossSizeAtlasVersion;
        updateTracker.LastVersion = label.Font.GetAlasVersion((int) label.PointSize);
        updateTracker.Size = (int) label.PointSize;
        var dirty = updateTracker.CheckDirty(true);
        updateTracker.RegisterCallbacksFor3DNodes();
        FontTrackers.Add(updateTracker);
    }

    /// <summary>
    /// Returns baseOffset + the index in the sorted list + OffsetDepth, or 100 if the depth was
    /// never registered. For example, {50, 10, 30} sorts to {10, 30, 50}, so depth 30 with base
    /// 3000 and offset 0 gives 3001. With duplicates the first match wins: in {10, 10, 30}, depth
    /// 30 gives 3002.
    /// </summary>
    public int GetLocalDepth(int futileDepth, int baseOffset)
    {
        if(mDirty)
        {
            mDirty = false;
            RegisteredDepths.Sort();
        }
        for (int i = 0; i < RegisteredDepths.Count; i++)
        {
            var depth = RegisteredDepths[i];
            if (depth == futileDepth)
            {
                return baseOffset + i + OffsetDepth;
            }
        }
        return 100;
    }

    /// <summary>
    /// Sets the float on each layer's material, then recurses through all descendants, skipping a
    /// child that is this tracker.
    /// </summary>
    public void SetShaderValueUnique(string key, float value)
    {
        for (int i = 0; i < RenderLayers.Count; i++)
        {
            var layer = RenderLayers[i];
            if (layer != null)
            {
                var material = layer.GetUniqueMaterial();
                if (material != null)
                {
                    material.SetFloat(key, value);
                }
            }
        }

        for (int i = 0; i < ChildTrackers.Count; i++)
        {
            var child = ChildTrackers[i];
            if (child != this && child != null)
            {
                child.SetShaderValueUnique(key, value);
            }
        }
    }
}
