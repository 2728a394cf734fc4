/*
 * Draws an atlas element as a nine-slice sprite: the borders keep their source pixel size while
 * the middle stretches with the sprite's scale. UpdateLocalVertices builds a 4x4 grid of 16 local
 * vertices and matching UVs from the element's trim, the border sizes, anchor, scale and flip
 * flags. PopulateRenderLayerInternal transforms that grid by the local matrix and writes one quad
 * per cell, chosen by a static index list, into an FRenderLayerSpriteAtlas. RedrawInternal uses
 * dirty flags, scale changes and render layer state to decide each frame whether to rebuild
 * vertices, repopulate the layer, or, under root motion, only move, scale and rotate the layer
 * root. Width and Height are stored as scale relative to the texture rect that UpdateLocalVertices
 * fills, so SetSprite must have succeeded before sizing.
 */
using System;
using UnityEngine;

public class FSlicedSprite : FFacetNode
{
    /// <summary>
    /// Each group of four indices is one quad of the grid, where vertex index = column*4 + row,
    /// with columns left to right and rows bottom to top; these 36 entries give nine quads covering
    /// every cell.
    /// </summary>
    private static readonly int[] cIndexListFull=new[]{ 0,1,5, 4,1,2, 6,5,2, 3,7,6, 4,5,9, 8,5,6, 10,9,6, 7,11,10, 8,9,13, 12,9,10, 14,13,10, 11,15,14 };
    /// <summary>
    /// Same layout with the center quad 5,6,10,9 left out: 32 entries, eight border quads.
    /// </summary>
    private static readonly int[] cIndexListBorderOnly = new[] { 0, 1, 5, 4, 1, 2, 6, 5, 2, 3, 7, 6, 4, 5, 9, 8, 6, 7, 11, 10, 8, 9, 13, 12, 9, 10, 14, 13, 10, 11, 15, 14 };
    /// <summary>
    /// Only the middle cell, one quad.
    /// </summary>
    private static readonly int[] cIndexListCenterOnly = new[] { 5, 6, 10, 9 };
    /// <summary>
    /// Set when the vertex data differs from what was last written to the render layer; cleared in
    /// PopulateRenderLayerInternal.
    /// </summary>
    protected bool mIsMeshDirty;

    /// <summary>
    /// Bottom-left corner of the trimmed area plus the element's source rect size, filled by
    /// UpdateLocalVertices.
    /// </summary>
    protected Rect mLocalRect;
    /// <summary>
    /// Untrimmed source size placed around the anchor; Width and Height are measured against it.
    /// </summary>
    protected Rect mTextureRect;

    /// <summary>
    /// Border sizes in source pixels, measured from each edge of the untrimmed element.
    /// </summary>
    protected float mBorderLeft;
    protected float mBorderTop;
    protected float mBorderRight;
    protected float mBorderBottom;

    protected float mBorderStretchLeft;
    protected float mBorderStretchTop;
    protected float mBorderStretchRight;
    protected float mBorderStretchBottom;

    protected bool mFlipX;
    protected bool mFlipY;
    /// <summary>
    /// Applied through the local matrix; border and trim offsets are divided by it so they keep
    /// their pixel size after scaling.
    /// </summary>
    protected Vector2 mLocalScale = Vector2.one;
    /// <summary>
    /// Scale used by the last complete UpdateLocalVertices; RedrawInternal compares against it to
    /// rebuild after a resize.
    /// </summary>
    private Vector2 mLastLocalScale=Vector2.zero;

    protected FMatrix mLocalConcatenatedMatrix = new FMatrix();
    protected bool mAreLocalVerticesDirty = true;

    protected float mAnchorX=DefaultAnchorX;
    protected float mAnchorY=DefaultAnchorY;

    /// <summary>
    /// 4x4 grid indexed column*4 + row, in unscaled local space.
    /// </summary>
    protected Vector2[] mLocalVertices = new Vector2[16];

    protected Vector2[] mUVs = new Vector2[16];

    protected bool mShowInterior = true;
    protected bool mShowBorder = true;

    protected bool mSlicedUVs = true;

    /// <summary>
    /// Static scratch buffer shared by all instances, filled and read within one
    /// PopulateRenderLayerInternal call.
    /// </summary>
    protected static Vector3[] mTempTransformedVertices = new Vector3[16];

    public static float DefaultAnchorX = 0.5f;
    public static float DefaultAnchorY = 0.5f;

    protected FSlicedSprite()  
    {
        SetHack = false;
    }
    
    public FSlicedSprite(string elementName, float border=-1.0f) 
    {
        SetSprite(elementName,border, border, border, border);
    }

  
    public FSlicedSprite(string name, string elementName, float border = -1.0f) : base(name)
    {
        SetSprite(elementName, border,border,border,border);
    }

 
    public FSlicedSprite(string elementName, float borderLeft, float borderTop, float borderRight, float borderBottom)
    {
        SetSprite(elementName, borderLeft, borderTop, borderRight, borderBottom);
    }

    public FSlicedSprite(string name, string elementName, float borderLeft, float borderTop, float borderRight, float borderBottom) : base(name)
    {
        SetSprite(elementName, borderLeft, borderTop, borderRight, borderBottom);
    }

    public virtual Rect TextureRect
    {
        get { return mTextureRect; }
    }

    public virtual Rect LocalRect
    {
        get { return mLocalRect; }
    }

    public override float Width
    {
        get { return mLocalScale.x * mTextureRect.width; }
        set {
            // Kept as a scale of the source width, e.g. a 64-wide element set to Width 128 gives
            // scale 2; only a real change marks the matrix dirty.
            float newScale = value / mTextureRect.width;
			if (newScale != mLocalScale.x) {
				mLocalScale.x = newScale;
				MatrixIsDirty = true;
			}	
		}
    }

    public override float Height      
    {
        get { return mLocalScale.y * mTextureRect.height; }
        set {
			float newScale = value / mTextureRect.height;
			if (newScale != mLocalScale.y) {
				mLocalScale.y = newScale;
				MatrixIsDirty = true;
			}	
		}
    }

    public virtual float AnchorX
    {
        get { return mAnchorX; }
        set {
			if ( mAnchorX != value ) {
				mAnchorX = value;
				// The anchor sets the texture rect origin as -anchor*width, so anchor 0.5 on a
				// 100-wide element spans -50 to 50.
				mAreLocalVerticesDirty = true;
			}
		}
    }

    public virtual float AnchorY
    {
        get { return mAnchorY; }
        set {
			if ( mAnchorY != value ) {
				mAnchorY = value;
				mAreLocalVerticesDirty = true;
			}
		}
    }

    public bool ShowInterior
    {
        get { return mShowInterior; }
        // The vertex count and index list depend on this flag, so vertices are rebuilt.
        set { mShowInterior = value; mAreLocalVerticesDirty = true; }
    }

    public bool ShowBorder
    {
        get { return mShowBorder; }
        set { mShowBorder = value; mAreLocalVerticesDirty=true; }
    }

    public bool SetHack { get; set;} //when true, resizing to the extents does not set width / height

    public bool SlicedUVs
    {
        get { return mSlicedUVs; }
        set { mSlicedUVs = value; mAreLocalVerticesDirty=true; }
    }

    public void FlipSprite(bool x, bool y)
    {
        // Flipping mirrors both the border geometry and the UV order, so vertices are rebuilt.
        mFlipX = x;
        mFlipY = y;

        mAreLocalVerticesDirty = true;
    }

    protected override void UpdateLocalMatrix()
    {
        // Combines the sprite scale with the concatenated node matrix, so the unscaled local
        // vertices are scaled as part of the transform.
        mLocalConcatenatedMatrix.PreScale(mLocalScale.x, mLocalScale.y, mConcatenatedMatrix);
    }

    public override void HandleElementChanged()
    {
        // The element's UVs or size may have changed, so the grid is rebuilt.
        base.HandleElementChanged();
        
        mAreLocalVerticesDirty = true;
    }
    
    public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
    {
        if ( mElement != null )
		{
			// An element that redrew or whose dynamic UVs expired triggers a vertex rebuild
			// through HandleElementChanged.
			bool elementChanged = mElement.Redraw() || DynamicElementUVsExpired();
			if ( elementChanged )
				HandleElementChanged();
		}

        // Under root motion, a forced redraw caused by a matrix change does not mark the mesh
        // here; the move is handled through RootPositionDirty below.
        if ( shouldForceDirty && wasMatrixDirty && UseRootMotion )
        {
        }
        else if ( shouldForceDirty || wasAlphaDirty )
        {
            mIsMeshDirty = true;
        }

        // Under root motion a transform change only moves the layer root; otherwise the
        // transformed vertices must be rewritten.
        if (wasMatrixDirty)
        {
            if (UseRootMotion)
                RootPositionDirty = true;
            else
                mIsMeshDirty = true;
        }

        // Trim and border offsets are divided by scale, so a scale change needs new local vertices
        // even under root motion.
        if (mLastLocalScale != mLocalScale)
            UpdateLocalVertices();
        
        // Under root motion the matrix lives in the layer root, so only explicit vertex changes
        // rebuild; without it a matrix change also reruns UpdateLocalVertices, which marks the
        // mesh dirty.
        if (UseRootMotion)
        {
            if (mAreLocalVerticesDirty)
                UpdateLocalVertices();
        }
        else if ( mAreLocalVerticesDirty || wasMatrixDirty )
            UpdateLocalVertices();
        Vector3 rp = CalcRootPosition();
        // If the layer has no tracking entries or no longer lists this node as bound, its contents
        // are repopulated.
        if (UseRootMotion && mLastRenderLayer != null)
        {
            if (mLastRenderLayer.mRenderLayerTracking.Count == 0)
                mIsMeshDirty = true;
            else if (!mLastRenderLayer.mBoundNodes.Contains(this))
                mIsMeshDirty = true;
        }
        if (UseRootMotion && mLastRenderLayer != null)
        {
            int RenderFrameID = Futile.RenderCounter;
            // When the layer has several tracking entries, was already touched this frame and its
            // root position differs from this node's, it is repopulated.
            if (mLastRenderLayer.mRenderLayerTracking.Count > 1 && RootPositionDirty && mLastRenderLayer.LastFrameAccessed == RenderFrameID && mLastRenderLayer.RootMotionPosition != rp)
                mIsMeshDirty = true;
            // Recorded so a later node in the same frame can detect the shared access.
            mLastRenderLayer.LastFrameAccessed = RenderFrameID;
        }

        if (DetectRenderLayerClosed())
            mIsMeshDirty = true;

        // Colors are written per vertex with alpha multiplied in, so an alpha change needs a
        // repopulate.
        if (mConcatenatedAlpha != mLastConcatAlpha)
            mIsMeshDirty = true;
        
        // Detect whether node has been removed from its render layer(s)

        if (mRenderLayerTracking != null && mRenderLayerTracking.Count == 0)
			mRenderLayerDirty = true;

        // Stored before PopulateRenderLayer, which passes it to the renderer when picking a layer.
        mLastRootMotionPosition = rp;

        if ( mIsMeshDirty || mRenderLayerDirty || (mLastRenderLayer != null && mLastRenderLayer.NeedsRerender()))
        {
            mRenderLayerDirty = false;

            if (UseRootMotion)
                RootPositionDirty = true;
            
            PopulateRenderLayer();
            RootInitialPosSet = true;
            // Resetting the applied-matrix record to identity makes the root-motion block below
            // push translation, scale and rotation again after a repopulate, unless the matrix
            // itself is identity.
            RootMotionUpdateFMatrix.Identity();

            if (UseRootMotion && mLastRenderLayer != null)
                mLastRenderLayer.UpdateLayerMeshIfNeeded();
            // Recomputed because the layer may have changed during repopulation.
            rp=CalcRootPosition();
        }
        else
        {
            if (mLastRenderLayer != null && ((FRenderLayerSpriteAtlas)mLastRenderLayer).vertices.Count == 0)
            {
                DebugMeConditional();
            }
            // Without a rebuild the renderer is still given the current layer.
            mStage.Renderer.HackUpdateCameraRenderLayer(mLastRenderLayer);
        }

        // Pushes only the parts of the transform that changed since they were last applied to the
        // layer root.
        if (UseRootMotion && RootInitialPosSet && mLastRenderLayer != null)
        {
            FMatrix m = GetMatrixForRootMotion();
            bool updated = false;
            
            if (!RootMotionUpdateFMatrix.SameTranslation(m))
            {
                mLastRenderLayer.SetRootPosition(rp);
                updated = true;
            }
            if (!RootMotionUpdateFMatrix.SameScaleRotation(m))
            {
                Vector3 sc = CalcRootScale();
                mLastRenderLayer.SetRootScale(sc);

                float angle = CalcRootRotation();

                if (angle != 0)
                {
                    // Converts radians to degrees (180/π).
                    angle = 57.29578f * angle;
                }
                
                mLastRenderLayer.SetRootRotation(angle);
                updated = true;
            }

            if (updated)
                RootMotionUpdateFMatrix = m.Clone();
            RootPositionDirty = false;
        }

    }

    protected override GameObject Make3DInternal(F3DTracker tracker)
    {
        // Reset before being passed to the renderer when fetching the 3D layer.
        RecycleCounter = 0;

        FRenderLayerSpriteAtlas target;

        mStage.Renderer.Get3DFacetRenderLayer(out target, Element.Atlas, mShader, mNumberOfVerticesNeeded, false, RecycleRef, RecycleCounter);

        // Rebuilding first makes the baked mesh reflect current anchor, flip and scale.
        UpdateLocalVertices();
        PopulateRenderLayerInternal(target);

        GameObject go = target.GetRenderGO();

        target.BakeMesh3D();
        MeshFilter meshFilter = FUtil.GetOrCreateComponent<MeshFilter>(go);

        meshFilter.mesh = target.GetMesh();
        go.SetActive(true);

        tracker.AddRenderLayer(go, target);

        return go;
    }

    protected virtual void UpdateLocalVertices() //called by Redraw when mAreLocalVerticesDirty 
    {
        // Cleared up front so the early returns below do not leave it set; RedrawInternal still
        // retries while mLastLocalScale differs from the scale.
        mAreLocalVerticesDirty = false;

        // A zero scale would divide by zero in the offsets below.
        if (mLocalScale.x == 0 || mLocalScale.y == 0)
            return;

        if (mElement == null)
            return;

        int numberOfVerticesNeeded = 0;
        if (ShowInterior) ++numberOfVerticesNeeded;
        if (ShowBorder) numberOfVerticesNeeded += 8;

        // Four vertices per quad, one center quad plus eight border quads, e.g. both shown gives
        // 36, matching cIndexListFull.
        mNumberOfVerticesNeeded = numberOfVerticesNeeded*4;

        mTextureRect.width = mElement.SourceSize.x;
        mTextureRect.height = mElement.SourceSize.y;

        mTextureRect.x = -mAnchorX * mTextureRect.width;
        mTextureRect.y = -mAnchorY * mTextureRect.height;

        // Transparent margins cut from each side of the source image.
        float leftOffset = mElement.mTrimLeft;
        float rightOffset = mElement.mTrimRight;
        float topOffset = mElement.mTrimTop;
        float bottomOffset = mElement.mTrimBottom;

        float elementWidth = mElement.SourceRect.width;
        float elementHeight = mElement.SourceRect.height;

        float useScaleX = mLocalScale.x;
        float useScaleY = mLocalScale.y;

        bool hasWidth = true;
        bool hasHeight = true;
      

        // With no horizontal border the trim divisor is at least 1, so below scale 1 the trim
        // shrinks with the sprite: trim 10 at scale 0.5 ends 5 pixels wide, while at scale 2 it
        // stays 10.
        if (mBorderLeft < FMath.Epsilon && mBorderRight < FMath.Epsilon)
        {
            useScaleX = Mathf.Max(1.0f, mLocalScale.x);
            hasWidth = false;
        }

        if (mBorderTop < FMath.Epsilon && mBorderBottom < FMath.Epsilon)
        {
            useScaleY = Mathf.Max(1.0f, mLocalScale.y);
            hasHeight = false;
        }

        // Example: source width 100, anchor 0.5, trim 10, scale 2 gives -50 + 5 = -45, which the
        // matrix scales to -90, i.e. 10 pixels in from -100.
        float innerLeft = mTextureRect.x + leftOffset / useScaleX;
        float innerRight = mTextureRect.x + mTextureRect.width - rightOffset / useScaleX;

        float innerBottom = mTextureRect.y + bottomOffset / useScaleY;
        float innerTop = mTextureRect.y + mTextureRect.height - topOffset / useScaleY;

        mLocalRect.x = innerLeft;
        mLocalRect.y = innerBottom;
        mLocalRect.width = elementWidth;
        mLocalRect.height = elementHeight;

        // Borders count from the untrimmed edge, so the trimmed part is subtracted: border 20,
        // trim 8 gives 12.
        float stretchLeft = mBorderLeft + -leftOffset;
        float stretchRight = mBorderRight  + -rightOffset;
        float stretchTop = mBorderTop + -topOffset;
        float stretchBottom = mBorderBottom + -bottomOffset;

        if (!hasWidth)
        {
            stretchLeft = 0;
            stretchRight = 0;
        }

        if (!hasHeight)
        {
            stretchTop = 0;
            stretchBottom = 0;
        }

        // Pre-flip values are kept for the UVs, because UV flipping is done later by swapping.
        float undoLeft = stretchLeft;
        float undoRight = stretchRight;
        float undoTop = stretchTop;
        float undoBottom = stretchBottom;


        // Mirrors the geometry: the left border width is drawn on the right side.
        if (mFlipX)
        {
            FCoreUtil.Swap(ref stretchLeft, ref stretchRight);
        }

        if (mFlipY)
        {
            FCoreUtil.Swap(ref stretchTop, ref stretchBottom);
        }

                
        // Divided by scale so borders keep their size after scaling: inner -45, stretch 10, scale
        // 2 gives -40, which becomes -80, 10 pixels in from -90.
        float appearLeft = innerLeft + stretchLeft / mLocalScale.x;
        float appearRight = innerRight - stretchRight / mLocalScale.x;

        float appearBottom = innerBottom + stretchBottom / mLocalScale.y;
        float appearTop = innerTop - stretchTop / mLocalScale.y;

        // Column 0 at innerLeft, rows innerBottom, appearBottom, appearTop, innerTop; later
        // columns follow the same row order.
        mLocalVertices[0].Set(innerLeft, innerBottom);
        mLocalVertices[1].Set(innerLeft, appearBottom);
        mLocalVertices[2].Set(innerLeft, appearTop);
        mLocalVertices[3].Set(innerLeft, innerTop);

        mLocalVertices[4].Set(appearLeft, innerBottom);
        mLocalVertices[5].Set(appearLeft, appearBottom);
        mLocalVertices[6].Set(appearLeft, appearTop);
        mLocalVertices[7].Set(appearLeft, innerTop);

        mLocalVertices[8].Set(appearRight, innerBottom);
        mLocalVertices[9].Set(appearRight, appearBottom);
        mLocalVertices[10].Set(appearRight, appearTop);
        mLocalVertices[11].Set(appearRight, innerTop);

        mLocalVertices[12].Set(innerRight, innerBottom);
        mLocalVertices[13].Set(innerRight, appearBottom);
        mLocalVertices[14].Set(innerRight, appearTop);
        mLocalVertices[15].Set(innerRight, innerTop);


        //UVs
        // horizontal first

        Vector2 xAxis = mElement.uvTopLeft - mElement.uvBottomLeft;
        // xAxis runs from the bottom-left to the top-left UV, along the element's height; yAxis
        // runs along its width.
        Vector2 yAxis = mElement.uvBottomRight - mElement.uvBottomLeft;
        
        // Sliced UV calcs.
        if (mSlicedUVs)
        {

            float height = elementHeight;
            float width = elementWidth;

            mUVs[0] = mElement.uvBottomLeft;
            // Border cells map to the exact source border pixels, e.g. height 50 and undoBottom 10
            // place this UV one fifth of the way up.
            mUVs[1] = mElement.uvBottomLeft + undoBottom / height * xAxis;
            mUVs[2] = mElement.uvTopLeft - undoTop / height * xAxis;
            mUVs[3] = mElement.uvTopLeft;

            mUVs[4] = mElement.uvBottomLeft + undoLeft / width * yAxis;
            mUVs[5] = mElement.uvBottomLeft + undoLeft / width * yAxis + undoBottom / height * xAxis;
            mUVs[6] = mElement.uvTopLeft + undoLeft / width * yAxis - undoTop / height * xAxis;
            mUVs[7] = mElement.uvTopLeft + undoLeft / width * yAxis;

            mUVs[8] = mElement.uvBottomRight - undoRight / width * yAxis;
            mUVs[9] = mElement.uvBottomRight - undoRight / width * yAxis + undoBottom / height * xAxis;
            mUVs[10] = mElement.uvTopRight - undoRight / width * yAxis - undoTop / height * xAxis;
            mUVs[11] = mElement.uvTopRight - undoRight / width * yAxis;

            mUVs[12] = mElement.uvBottomRight;
            mUVs[13] = mElement.uvBottomRight + undoBottom / height * xAxis;
            mUVs[14] = mElement.uvTopRight - undoTop / height * xAxis;
            mUVs[15] = mElement.uvTopRight;
        }
        else
        {
            for (int i = 0; i < 16; i++)
            {
                // Spreads the texture linearly over the vertex positions, so borders stretch with
                // the rest of the image.
                float u = (mLocalVertices[i].x - innerLeft) / elementWidth;
                float v = (mLocalVertices[i].y - innerBottom) / elementHeight;

                mUVs[i] = mElement.uvBottomLeft + (u * yAxis) + (v * xAxis);
            }
        }

        //if we're flipping horizontally, switch the x UVs on every pair and the y UVs on every two pairs
        if (mFlipX)
        {
            if (!mElement.IsRotated)
            {
                // 15-a mirrors both column and row; for an unrotated element the UV x depends only
                // on the column, so swapping x mirrors horizontally, while rotated elements carry
                // that direction in y.
                for (int a = 0; a <= 7; ++a)
                {
                    FCoreUtil.Swap(ref mUVs[a].x, ref mUVs[15 - a].x);
                }
            }
            else
            {
                for (int a = 0; a <= 7; ++a)
                {
                    FCoreUtil.Swap(ref mUVs[a].y, ref mUVs[15 - a].y);
                }
            }
        }

        //if we're flipping vertically, switch the y UVs on every pair and the x UVs on every two pairs
        if (mFlipY)
        {
            if (!mElement.IsRotated)
            {
                // Within each column swaps rows 0 and 3 and rows 1 and 2.
                for (int a = 0; a < 4; ++a)
                {
                    int offset = a * 4;
                    FCoreUtil.Swap(ref mUVs[offset].y, ref mUVs[offset + 3].y);
                    FCoreUtil.Swap(ref mUVs[offset + 1].y, ref mUVs[offset + 2].y);
                }
            }
            else
            {
                for (int a = 0; a < 4; ++a)
                {
                    int offset = a * 4;
                    FCoreUtil.Swap(ref mUVs[offset].x, ref mUVs[offset + 3].x);
                    FCoreUtil.Swap(ref mUVs[offset + 1].x, ref mUVs[offset + 2].x);
                }
            }
        }

        mLastLocalScale = mLocalScale;
        // New geometry must be written to the render layer.
        mIsMeshDirty = true;
    }



    public override void PopulateRenderLayer()
    {
        FRenderLayer lastLayer = mLastRenderLayer;
        FRenderLayerSpriteAtlas layer;
        // Vertex count, atlas, shader, sorting and root-motion position decide which layer is
        // returned.
        mStage.Renderer.GetRenderLayerSpriteAtlas(out layer, NoRenderLayerSharing, mElement.Atlas, mShader, mNumberOfVerticesNeeded, false, mShouldSortByZ, UseRootMotion, mLastRootMotionPosition);
        Bookkeeping1(lastLayer, layer);
        PopulateRenderLayerInternal(layer);
        mLastRenderLayer = layer;
        Bookkeeping(lastLayer, layer);
        // Remembered so RedrawInternal can detect a later alpha change.
        mLastConcatAlpha = mConcatenatedAlpha;
    }

    protected void PopulateRenderLayerInternal(FRenderLayerSpriteAtlas renderLayer)
    {
        // Off-stage nodes write nothing, but the base populate still runs.
        if (mOnStage)
        {
            FFutilePerfCounters.FSlicedSprite_PRLI++;
            mIsMeshDirty = false;

            int[] indices = null;
            if (mShowInterior && mShowBorder)
            {
                indices = cIndexListFull;
            }
            else if (mShowInterior)
            {
                indices = cIndexListCenterOnly;
            }
            else if (mShowBorder)
            {
                indices = cIndexListBorderOnly;
            }

            Vector4 addCol = ConcatenatedAdditiveTintColor;

            // Alpha is multiplied into the tint color once for every emitted vertex.
            Color c = mConcatenatedColor.CloneWithMultipliedAlpha(mConcatenatedAlpha);

            if (indices != null)
            {

                // New vertices are appended after the existing ones; each index emits its own
                // vertex, four per quad.
                int vertexOffset = renderLayer.vertices.Count;
                int shift = vertexOffset;
                int quadCount = indices.Length / 4;

                NewRLTracking(renderLayer, shift, renderLayer.indexCount, quadCount*2, quadCount*4);

                var vl = renderLayer.vertices;
                var ul = renderLayer.uvs;
                var cl = renderLayer.colors;
                var cl0 = renderLayer.colors2;

                for (int i = 0; i < mLocalVertices.Length; i++)
                {
                    // All 16 are transformed even when only the center quad is used.
                    mLocalConcatenatedMatrix.ApplyVector3FromLocalVector2(out mTempTransformedVertices[i], mLocalVertices[i]);

                }

                Vector3 ofs = Vector3.zero;
                if (UseRootMotion)
                    ofs = UpdateRenderLayerAndGetOffset(renderLayer);

                for (int i = 0; i < indices.Length; i++)
                {
                    vl.Add(mTempTransformedVertices[indices[i]]+ofs);
                    ul.Add(mUVs[indices[i]]);
                    cl.Add(c);
                    cl0.Add(addCol);
                }

                renderLayer.AddSimpleQuadList(vertexOffset);

                renderLayer.SetLayerMeshDirty();
            }
        }

        base.PopulateRenderLayer();
    }

    public void SetSprite(string elementName)
    {
        SetSprite(elementName,-1.0f,-1.0f,-1.0f,-1.0f);
    }

    public void SetSprite(string elementName, float borderSize)
    {
        SetSprite(elementName,borderSize,borderSize,borderSize,borderSize);
    }
    
    public void SetSprite(string elementName, float borderLeft, float borderTop, float borderRight, float borderBottom)
    {
        FAtlasElement element = Futile.AtlasManager.GetElementWithName(elementName);
        if (element == null) return;

        SetSprite(element, borderLeft, borderTop, borderRight, borderBottom);
    }
    
    public void SetSprite(FAtlasElement element, float borderLeft, float borderTop, float borderRight, float borderBottom)
    {
        if (element == null) return;

        // 36 is the vertex count of the full nine-quad layout.
        Init(element, 36);
        
        //make sure new values are populated:
        mBorderLeft = borderLeft >= 0 ? borderLeft : mElement.BorderSize.x;
        mBorderTop = borderTop >= 0 ? borderTop : mElement.BorderSize.y;
        mBorderRight = borderRight >= 0 ? borderRight : mElement.BorderSize.z;
        mBorderBottom = borderBottom >= 0 ? borderBottom : mElement.BorderSize.w;

        mBorderStretchLeft = mElement.BorderStretch.x;
        mBorderStretchTop = mElement.BorderStretch.y;
        mBorderStretchRight = mElement.BorderStretch.z;
        mBorderStretchBottom = mElement.BorderStretch.w;

        // Border quads are drawn only when at least one border reaches epsilon.
        if (mBorderLeft < FMath.Epsilon && mBorderRight < FMath.Epsilon && mBorderTop < FMath.Epsilon && mBorderBottom < FMath.Epsilon)
        {
            ShowBorder = false;
        }
        else
        {
            ShowBorder = true;
        }

        ShowInterior = mElement.ShowSlicedInterior;
        
        AlphaIsDirty = true;
        
        // Rebuilding at once fills the texture rect, so Width and Height can be set right after
        // construction.
        UpdateLocalVertices();

        MarkDirtyRecursive();
    }

    public void SetSize(float size)
    {
        SetSize(size, size);
    }

    public void SetSize(Vector2 size)
    {
        SetSize(size.x, size.y);
    }

    public void SetSize(float xSize, float ySize)
    {
        Width = xSize;
        Height = ySize;
    }

    public override void SelfResizeExtents()
    {
        // Resizes only when constraints exist and the extents could be calculated.
        if (HasConstraints() && CalculateExtents())
        {
            Rect r = GetExtentsForSelfResizeOverload();
            // Centers the sprite on the extents rect.
            Position=r.center;
            if (!SetHack)
            {
                Width = r.width;
                Height = r.height;
            }
        }
    }

}
