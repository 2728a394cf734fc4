/*
 * Hands out render layers to the drawing pass and recycles them between frames. StartRender swaps
 * the live list into mPreviousLiveLayers. Each layer request then either extends the open top
 * layer or takes a layer from the old list, the previous live list or the cache, and otherwise
 * builds one, adding it to mLiveLayers. EndRender takes the previous-pass layers still left over
 * out of the world, caches game-object layers and closes the top layer. Released layers wait in a
 * capped old list for reuse, and DestroyOldLayers or Clear tear them down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FRenderer
{
    /// <summary>
    /// Layer currently receiving geometry. Requests whose batch and settings match it share it
    /// instead of getting another layer. StartRender, CloseCurrentLayer and CleanUnRenderedLayers
    /// set it to null.
    /// </summary>
    private FRenderLayer mTopLayer;
    private FStage mStage;

    /// <summary>
    /// Every layer made by CreateRenderLayerSpriteAtlas or CreateRenderLayerGameObjects;
    /// Get3DFacetRenderLayer's layers are never added. Entries flagged RemoveFromAllLayers are
    /// dropped in CleanUnRenderedLayers.
    /// </summary>
    private List<FRenderLayer> mAllLayers = new List<FRenderLayer>();

    private List<FRenderLayer> mLiveLayers = new List<FRenderLayer>(); // keeps track of all layers that will be rendered
    private List<FRenderLayer> mPreviousLiveLayers = new List<FRenderLayer>(); // layers that were live in the previous render pass
    private List<FRenderLayer> mCachedLayers = new List<FRenderLayer>(); // keeps track of all layers that won't be rendered
    private List<FRenderLayer> mOldLayers = new List<FRenderLayer>(); // Layers in this list are old and could/will be removed

    // something to help debugging what happened to remove unneeded renderlayers.
    public static int ReusedLayers = 0;
    /// <summary>
    /// Both counters are only incremented by Get3DFacetRenderLayer, for reused versus newly built
    /// layers, and are reset by ClearStats.
    /// </summary>
    public static int NewLayers = 0;

    public FRenderer(FStage stage)
    {
        mStage = stage;
    }

    /// <summary>
    /// Cap on mOldLayers. When ReleaseLiveLayer parks the 51st layer, the one at index 0 (the
    /// earliest parked) is destroyed, so the list works as a first-in first-out queue of at most 50
    /// layers.
    /// </summary>
    const int kMaxOldLayers = 50;

    /// <summary>
    /// Static, so every renderer shares it. Setting a different value marks it dirty, and
    /// NeedNewFacetTopLayer then refuses to share until GetRenderLayerSpriteAtlas creates a layer
    /// and clears the flag. Setting the same value changes nothing.
    /// </summary>
    public static int VirtualBatchIndex
    {
        get { return mVirtualBatchIndex; }
        set
        {
            if (mVirtualBatchIndex != value)
            {
                mVirtualBatchIndexDirty = true;
                mVirtualBatchIndex = value;
            }
        }
    }
    static bool mVirtualBatchIndexDirty = false;
    static int mVirtualBatchIndex;


    public void Clear()
    {
        // Destroys every layer not flagged RemoveFromAllLayers, since flagged layers were
        // destroyed when they were flagged, and then empties the lists.
        int allLayerCount = mAllLayers.Count;
        for (int i = 0; i < allLayerCount; ++i)
        {
            FRenderLayer renderLayer = mAllLayers[i];
            if (!renderLayer.RemoveFromAllLayers)
            {
                renderLayer.Destroy();
            }
        }

        mAllLayers.Clear();
        mLiveLayers.Clear();
        mPreviousLiveLayers.Clear();

        mCachedLayers.Clear();
        mOldLayers.Clear();
    }

    public void UpdateLayerTransforms()
    {
        // Skips flagged layers: they are already destroyed but stay in mAllLayers until
        // CleanUnRenderedLayers removes them.
        int allLayerCount = mAllLayers.Count;
        for (int i = 0; i < allLayerCount; ++i)
        {
            FRenderLayer renderLayer = mAllLayers[i];
            if (!renderLayer.RemoveFromAllLayers)
            {
                renderLayer.UpdateTransform();
            }
        }
    }

    public void UpdateLayerTextures()
    {
        int allLayerCount = mAllLayers.Count;
        for (int i = 0; i < allLayerCount; ++i)
        {
            FRenderLayer renderLayer = mAllLayers[i];
            if (!renderLayer.RemoveFromAllLayers)
            {
                renderLayer.UpdateTexture();
            }
        }
    }

    public void StartRender()
    {
        // Swaps the lists instead of allocating. Last pass's live layers become
        // mPreviousLiveLayers, which EndRender retires and CreateRenderLayerGameObjects reclaims
        // from. The list emptied by the last EndRender becomes the new live list.
        var temp = mLiveLayers;
        mLiveLayers = mPreviousLiveLayers;
        mPreviousLiveLayers = temp;

        // Forces the first request of the pass to open a fresh layer.
        mTopLayer = null;
    }

    public void EndRender()
    {
        // Whatever is still here was not reclaimed this pass. Layers flagged RemoveFromLiveLayer
        // were already handled by ReleaseLiveLayer. The rest are taken out of the world, and
        // game-object layers are parked in mCachedLayers for reuse.
        int liveLayerCount = mPreviousLiveLayers.Count;
        for (int i = 0; i < liveLayerCount; ++i)
        {
            FRenderLayer renderLayer = mPreviousLiveLayers[i];
            if (renderLayer.RemoveFromLiveLayer)
            {
                continue;
            }

            if (!renderLayer.Destroyed)
            {
                renderLayer.RemoveFromWorld();

                if (renderLayer is FRenderLayerGameObjects)
                {
                    mCachedLayers.Add(renderLayer);
                }
            }
        }
        // Leaves an empty list for StartRender to swap in as the next live list.
        mPreviousLiveLayers.Clear();

        if (mTopLayer != null)
        {
            // Closes the last top layer of the pass. mTopLayer itself stays set until StartRender
            // or another reset.
            mTopLayer.Close();
        }
    }

    public void ReleaseLiveLayer(FRenderLayer layer, bool destroy = false, bool delayLiveListRemove = false)
    {
        // A second release of an already destroyed layer does nothing.
        if(layer.Destroyed)
        {
            return;
        }

        layer.SetLayerDirty();
        layer.RemoveFromLiveLayer = true;
        // Keep path: the layer is parked in mOldLayers for CreateRenderLayerSpriteAtlas to reuse.
        // IsInOldList stops it from being added twice.
        if (!destroy)
        {
            if (!layer.IsInOldList)
            {
                layer.IsInOldList = true;
                mOldLayers.Add(layer);

                // Bumps mGeneration and clears tracking and bound nodes, the same reset
                // CreateRenderLayerSpriteAtlas applies when it hands a layer out again.
                layer.mGeneration++;
                layer.RemoveFromWorld();
                layer.ClearRLTracking();
                layer.mBoundNodes.Clear();
                Futile.RemoveCurrentCameraRenderLayer(layer);

                // Example: with 50 layers parked, the next release destroys mOldLayers[0] and
                // flags it, so CleanUnRenderedLayers later drops it from mAllLayers.
                if (mOldLayers.Count > kMaxOldLayers)
                {
                    FRenderLayer oldestLayer = mOldLayers[0];
                    mOldLayers.RemoveAt(0);
                    oldestLayer.RemoveFromAllLayers = true;
                    oldestLayer.Destroy();
                }
            }
        }
        else if (layer != null)
        {
            // Destroy path: the flag lets CleanUnRenderedLayers drop the layer from mAllLayers
            // later.
            layer.RemoveFromAllLayers = true;
            Futile.RemoveCurrentCameraRenderLayer(layer);
            layer.Destroy();
        }
    }

    public void DestroyOldLayers()
    {

        // Unlike the overflow path, parked layers are removed from mAllLayers directly here rather
        // than flagged.
        for (int i = 0; i < mOldLayers.Count; ++i)
        {
            FRenderLayer layer = mOldLayers[i];
            mAllLayers.Remove(layer);
            layer.Destroy();
        }
        mOldLayers.Clear();

        // Cached game-object layers are destroyed too. After this, game-object requests can only
        // reclaim from the previous live list or build new layers.
        for (int i = 0; i < mCachedLayers.Count; ++i)
        {
            FRenderLayer layer = mCachedLayers[i];
            mAllLayers.Remove(layer);
            layer.Destroy();
        }
        mCachedLayers.Clear();
    }


    protected FRenderLayerSpriteAtlas CreateRenderLayerSpriteAtlas(int batchIndex, FAtlas atlas, FShader shader, bool usingUV2_3_4)
    {
        // check to see if we have a matching rl in the old list. if so, take it out and re use it.
        for (int i = 0; i < mOldLayers.Count; i++)
        {
            // A parked layer matches only on batch index (atlas and shader packed together) and on
            // UV2/3/4 use. The first match found is taken.
            FRenderLayer rl = mOldLayers[i];
            FRenderLayerSpriteAtlas ral = rl as FRenderLayerSpriteAtlas;
            if (!(rl is FRenderLayerSpriteAtlas)
                || rl.BatchIndex != batchIndex)
            {
                continue;
            }
            if (ral == null || usingUV2_3_4 != ral.mUsingUV2_3_4)
            {
                continue;
            }
            // Returning right after RemoveAt means the index-based loop never runs on a shifted
            // list.
            rl.IsInOldList = false;
            mOldLayers.RemoveAt(i);
            mLiveLayers.Add(rl);
            rl.AddToWorld();

            rl.mGeneration++;
            rl.ClearRLTracking();
            rl.mBoundNodes.Clear();
            // depth -1 matches a freshly built layer, and the root position and baked root data
            // are cleared so nothing from the earlier use carries over.
            rl.depth = -1;

            rl.SetRootPosition(Vector3.zero);
            rl.ClearBakedRootInfo();
            rl.TempClearRootPosition();
            return rl as FRenderLayerSpriteAtlas;
        }

        // no existing layer could be reused. make a new one.
        FRenderLayerSpriteAtlas renderLayer = new FRenderLayerSpriteAtlas(mStage, atlas, shader, usingUV2_3_4);
        mLiveLayers.Add(renderLayer);
        mAllLayers.Add(renderLayer);
        renderLayer.AddToWorld();

        renderLayer.mGeneration++;
        renderLayer.ClearRLTracking();
        renderLayer.mBoundNodes.Clear();
        renderLayer.depth = -1;

        return renderLayer;
    }

    protected bool NeedNewFacetTopLayer(FRenderLayer renderLayer, int batchIndex, int numberOfVerticesNeeded, bool supportUV2_3_4, bool shouldSortByZ, bool useRootMotion = false, Vector3 rootMotionPos = default(Vector3))
    {
        // Returns true as soon as any check forbids sharing. The checks cover a null or non-atlas
        // layer, a closed layer and a different batch. They also cover a pending VirtualBatchIndex
        // change, different root-motion use or position, too little vertex room, different UV2/3/4
        // or Z-sort settings, and a destroyed or parked layer.
        FRenderLayerSpriteAtlas rl = renderLayer as FRenderLayerSpriteAtlas;
        if (rl == null)
        {
            return true;
        }

        if (!rl.IsOpen)
        {
            return true;
        }

        if (!rl.CanRLShare())
        {
            return true;
        }

        if (rl.BatchIndex != batchIndex)
        {
            return true;
        }

        if (mVirtualBatchIndexDirty)
        {
            return true;
        }

        if (rl.UseRootMotion != useRootMotion)
        {
            return true;
        }

        // Root-motion layers share only when the positions match under Unity's approximate Vector3
        // equality.
        if (rl.UseRootMotion && rl.RootMotionPosition != rootMotionPos)
        {
            return true;
        }

        if (!rl.CanFitVertices(numberOfVerticesNeeded))
        {
            return true;
        }

        if (supportUV2_3_4 != rl.mUsingUV2_3_4)
            return true;

        if (shouldSortByZ != rl.ShouldSortByZ)
            return true;

        if (rl.Destroyed)
            return true;

        if (rl.IsInOldList)
            return true;

        return false;
    }


    public bool GetRenderLayerSpriteAtlas(out FRenderLayerSpriteAtlas renderLayer, bool noRenderLayerSharing, FAtlas atlas, FShader shader, int numberOfFacetsNeeded, bool supportUV2_3_4, bool shouldSortByZ, bool useRootMotion = false, Vector3 rootMotionPos = default(Vector3))
    {
        bool isNew = false;
        // Packs atlas and shader into one key: atlas 3 with shader 7 gives 30007. Keys stay
        // distinct only while shader indices are below 10000.
        int batchIndex = atlas.Index * 10000 + shader.Index;

        // noRenderLayerSharing forces a new layer even when the top layer could be shared.
        if (NeedNewFacetTopLayer(mTopLayer, batchIndex, numberOfFacetsNeeded, supportUV2_3_4, shouldSortByZ, useRootMotion, rootMotionPos) || noRenderLayerSharing)
        { // need a new layer for this stuff
            if (mTopLayer != null && mTopLayer.IsOpen)
            {
                mTopLayer.Close();
            }
            // May hand back a parked layer from mOldLayers rather than a brand-new one.
            mTopLayer = CreateRenderLayerSpriteAtlas(batchIndex, atlas, shader, supportUV2_3_4);
            // Records the batch first and then clears the dirty flag that the setter may have
            // raised. Later requests for the same batch can then share this layer.
            VirtualBatchIndex = batchIndex;
            mVirtualBatchIndexDirty = false;

            mTopLayer.UseRootMotion = useRootMotion; //This has to be set before open or it won't take
            mTopLayer.ShouldSortByZ = shouldSortByZ;

            isNew = true;
            // A closed layer is opened here; one that is already open is only registered with the
            // current camera.
            if (!mTopLayer.IsOpen)
            {
                mTopLayer.Open();
            }
            else
            {
                Futile.AddCurrentCameraRenderLayer(mTopLayer);
            }

            int frameCount = Time.frameCount;
            mTopLayer.LastFrameEdited = frameCount;
        }
        else if (mTopLayer != null)
        {            
            // Sharing path: the top layer is put back in the world if it was removed, registered
            // with the camera again, stamped with this frame and reopened if needed.
            MakeSureLayerIsEnabled(mTopLayer);
            Futile.AddCurrentCameraRenderLayer(mTopLayer);

            int frameCount = Time.frameCount;
            if (mTopLayer.LastFrameEdited != frameCount)
            {
                mTopLayer.LastFrameEdited = frameCount;
            }

            if (!mTopLayer.IsOpen)
            {
                mTopLayer.Open();
            }
        }

        // Always an atlas layer: a null or other-type top layer makes NeedNewFacetTopLayer return
        // true, so one is created above. isNew is true only on that path.
        renderLayer = mTopLayer as FRenderLayerSpriteAtlas;
        return isNew;
    }


    public void HackUpdateCameraRenderLayer(FRenderLayer renderLayer)
    {
        // Does nothing when FStage.HackOldMode is set. Otherwise it puts a live layer back in the
        // world and registers it with the current camera.
        if (FStage.HackOldMode)
        {
            return;
        }

        if (renderLayer != null && !renderLayer.Destroyed)
        {
            MakeSureLayerIsEnabled(renderLayer);
            Futile.AddCurrentCameraRenderLayer(renderLayer);
        }
    }

    public static void MakeSureLayerIsEnabled(FRenderLayer renderLayer)
    {
        // Either branch adds an inactive layer back to the world and leaves an active one alone.
        if (renderLayer.mBoundNodes.Count == 0)
        {
            if (!renderLayer.IsActive())
            {
                renderLayer.AddToWorld();
            }
        }
        else
        {
            if (!renderLayer.IsActive())
            {
                renderLayer.AddToWorld();
            }
        }
    }

    public static void ClearStats()
    {
        NewLayers = 0;
        ReusedLayers = 0;
    }

    public static void PrintStats(string text)
    {
    }


    public void Get3DFacetRenderLayer(out FRenderLayerSpriteAtlas renderLayer, FAtlas atlas, FShader shader, int numberOfVerticesNeeded, bool usingUV2_3_4, F3DTracker recycleTracker, int recycleCounter)
    {
        // Check the tracker to see if we can reuse an old one eh?
        FRenderLayerSpriteAtlas reusableRenderLayer = null;
        // Reuse is by position: the tracker's layer at recycleCounter is reopened for 3D and kept
        // only if the vertices fit. Otherwise a new layer is built.
        if (recycleTracker != null)
        {
            reusableRenderLayer = recycleTracker.GetFacetLayerByIndex(recycleCounter);
            if (reusableRenderLayer != null)
            {
                reusableRenderLayer.AddToWorld();
                reusableRenderLayer.Open3D();
                if (reusableRenderLayer.CanFitVertices(numberOfVerticesNeeded))
                {
                    ReusedLayers++;
                }
                else
                {
                    reusableRenderLayer = null;
                }
            }
            else
            {
                reusableRenderLayer = null;
            }
        }

        if (reusableRenderLayer == null)
        {
            // whoops!
            NewLayers++;
            // These layers never enter mAllLayers or mLiveLayers, so Clear, CleanUnRenderedLayers
            // and DestroyOldLayers never touch them.
            FRenderLayerSpriteAtlas renderLayerToUse = new FRenderLayerSpriteAtlas(mStage, atlas, shader, usingUV2_3_4);
            renderLayerToUse.AddToWorld();
            renderLayerToUse.Open3D();
            reusableRenderLayer = renderLayerToUse;
        }
        renderLayer = reusableRenderLayer;
    }

    public FRenderLayerGameObjects CreateRenderLayerGameObjects()
    {
        // First choice is a game-object layer left over from the previous pass, which is still in
        // the world. Next comes one cached in mCachedLayers, which is added back to the world.
        // Otherwise a new one is built. Each loop returns right after RemoveAt, so the stale count
        // is never used.
        int liveLayerCount = mPreviousLiveLayers.Count;
        for (int i = 0; i < liveLayerCount; ++i)
        {
            FRenderLayer layer = mPreviousLiveLayers[i];

            if (layer is FRenderLayerGameObjects)
            {
                layer.Clear();
                mPreviousLiveLayers.RemoveAt(i);
                mLiveLayers.Add(layer);
                layer.depth = -1;

                return layer as FRenderLayerGameObjects;
            }
        }

        int cachedLayerCount = mCachedLayers.Count;
        for (int i = 0; i < cachedLayerCount; ++i)
        {
            FRenderLayer layer = mCachedLayers[i];

            if (layer is FRenderLayerGameObjects)
            {
                layer.Clear();
                mCachedLayers.RemoveAt(i);
                layer.AddToWorld();
                mLiveLayers.Add(layer);
                layer.depth = -1;

                return layer as FRenderLayerGameObjects;
            }
        }

        // New layers also go into mAllLayers so that Clear destroys them.
        FRenderLayerGameObjects renderLayer = new FRenderLayerGameObjects(mStage);
        mLiveLayers.Add(renderLayer);
        mAllLayers.Add(renderLayer);
        renderLayer.AddToWorld();
        return renderLayer;
    }

    public void GetRenderLayerGameObjects(out FRenderLayerGameObjects renderLayer)
    {
        if (mTopLayer == null)
        {
            mTopLayer = CreateRenderLayerGameObjects();
            mTopLayer.Open();
        }
        else if (!(mTopLayer is FRenderLayerGameObjects) || mTopLayer.VirtualCloseFrame == Futile.RenderCounter)
        {
            // A new game-object layer is started when the top layer is of another type or was
            // virtually closed this pass (VirtualCloseFrame equals Futile.RenderCounter).
            // Otherwise the current top layer is kept.
            mTopLayer.Close();
            mTopLayer = CreateRenderLayerGameObjects();
            mTopLayer.Open();
        }

        renderLayer = mTopLayer as FRenderLayerGameObjects;
    }

    public FShader GetDefaultShader()
    {
        return FShader.Normal;
    }

    public void Update()
    {
    }

    public void CloseCurrentLayer()
    {
        // Setting mTopLayer to null makes the next request open a fresh layer instead of sharing
        // one.
        if (mTopLayer != null && mTopLayer.IsOpen)
        {
            mTopLayer.Close();
        }
        mTopLayer = null;
    }

    public void UnlinkAtlases(List<FAtlas> unloaded)
    {
        // Passes the unloaded list to every atlas layer in mAllLayers, including parked layers and
        // flagged ones not yet dropped.
        for (int i = mAllLayers.Count - 1; i >= 0; --i)
        {
            FRenderLayer rl = mAllLayers[i];
            FRenderLayerSpriteAtlas spriteAtlasLayer = rl as FRenderLayerSpriteAtlas;
            if (spriteAtlasLayer != null)
            {
                spriteAtlasLayer.UnlinkAtlases(unloaded);
            }
        }
    }

    public void CleanUnRenderedLayers()
    {
        // Nulls the top layer first so nothing keeps sharing a layer that may be released below.
        mTopLayer = null;

        // Release sprite atlas layers that have not been rendered for more than 10 frames.
        int frameCount = Time.frameCount;

        // Walks backwards so RemoveAt never shifts entries still to be visited.
        for (int i = mAllLayers.Count - 1; i >= 0; --i)
        {
            FRenderLayer rl = mAllLayers[i];

            // Example: a layer last rendered at frame 100 is released at frame 111 or later (111 −
            // 100 = 11 > 10), if it is not already parked and nothing tracks it. It is parked in
            // the old list, not destroyed.
            if (rl is FRenderLayerSpriteAtlas && frameCount - rl.LastFrameRendered > 10 && !rl.IsInOldList
                && rl.mRenderLayerTracking.Count == 0)
            {
                rl.ClearRLTracking();
                ReleaseLiveLayer(rl, false, false);
            }

            // IF we're being removed...lets remove it from this list as well!
            if (rl.RemoveFromAllLayers)
            {
                // A layer flagged by an old-list overflow during this loop is dropped only if the
                // loop has not passed it yet; otherwise it is dropped on the next call.
                rl.RemoveFromAllLayers = false;
                mAllLayers.RemoveAt(i);
            }
        }
    }

    public void DumpRenderLayers()
    {
        // Dumps only the live layers of the current pass.
        for (int i = 0; i < mLiveLayers.Count; ++i)
        {
            FRenderLayer rl = mLiveLayers[i];

            rl.DumpInfo();
        }
    }

    private void DebugListNames(List<FRenderLayer> renderLayers, string debug)
    {
        // Renames layers not rendered in the last 3 frames with the label, their active state and
        // tracking count, for example "old_active_2".
        int frameCount = Time.frameCount;
        for (int i = 0; i < renderLayers.Count; ++i)
        {
            FRenderLayer rl = renderLayers[i];
            if (frameCount - rl.LastFrameRendered > 3)
            {
                if (rl.IsActive())
                {
                    rl.DebugSetObjectName(debug + "_active_" + rl.mRenderLayerTracking.Count.ToString());
                }
                else
                {
                    rl.DebugSetObjectName(debug + "_inactive_" + rl.mRenderLayerTracking.Count.ToString());
                }
            }
        }
    }
}
