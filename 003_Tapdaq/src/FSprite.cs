/*
 * Builds one textured, tinted quad per sprite from its atlas element, appends it to a render layer
 * that can hold several sprites, and keeps that layer in step when the sprite moves under root
 * motion. Each frame RedrawInternal collects dirty flags and decides between a full rebuild and a
 * cheaper update. A rebuild goes through PopulateRenderLayer, which picks a layer, and
 * PopulateRenderLayerInternal, which writes four vertices with their UVs and colours. Otherwise
 * only the layer's root position, scale and rotation are pushed. A drag node turns touch moves on
 * its collider into rotations of a Unity Transform, and an entity action samples curves on each
 * update to set a node's alpha, scale and position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FSprite : FFacetNode
{
	/// <summary>
	/// Four UVs in the same corner order as mLocalVertices; while null, the element's own corner
	/// UVs are drawn.
	/// </summary>
	protected Vector2[] mCustomUVs;
	/// <summary>
	/// Rectangle actually covered by the quad in local space, which can be smaller than the full
	/// source size; ContainsPoint tests against it.
	/// </summary>
	protected Rect mLocalRect;
	/// <summary>
	/// Full source size centred on the origin; Width and Height are measured as multiples of it.
	/// </summary>
	protected Rect mTextureRect;
	protected bool mMeshIsDirty;
	protected bool mLocalVerticesAreDirty;
	
	/// <summary>
	/// The second UV set is written only when this flag, SecondUVsList and mMaskElement are all
	/// set.
	/// </summary>
	protected bool SecondUVs;
	protected Vector2[] SecondUVsList;	
	
	protected FAtlasElement mMaskElement;
	
	protected Vector2 mLocalScale = Vector2.one;
	/// <summary>
	/// Each axis holds 1 or -1 and is multiplied into mLocalScale when the local matrix is built.
	/// </summary>
	protected Vector2 mFlipScale = Vector2.one;
	
	protected FMatrix mLocalConcatenatedMatrix = new FMatrix();
	/// <summary>
	/// Quad corners in the order top-left, top-right, bottom-right, bottom-left, which matches the
	/// UV order written in PopulateRenderLayerInternal.
	/// </summary>
	protected Vector2[] mLocalVertices = new Vector2[4];
		
	public FSprite ()
	{
	}
	
	public FSprite (string elementName)
	{
		SetSprite(elementName);
		
	}
	
	public FSprite(string name, string elementName)
		: base(name)
	{		
		SetSprite(elementName);
	}
	
	public virtual Rect TextureRect
	{
		get {return mTextureRect;}
	}
	
	public virtual Rect LocalRect
	{
		get {return mLocalRect;}
	}
	
	public Vector2[] CustomUVs
	{
		get { return mCustomUVs; }
	}
	
	public override float Width {
		get {return mLocalScale.x*mTextureRect.width; }
		// Width is stored as a scale factor on the texture width: for a 100-wide texture, setting
		// 50 gives a scale of 0.5. The matrix is only marked dirty when the scale actually
		// changes.
		set { float newLocalScaleX = value/mTextureRect.width; if(newLocalScaleX != mLocalScale.x) { mLocalScale.x = newLocalScaleX; MatrixIsDirty = true; }}
	}
	
	public override float Height {
		get {return mLocalScale.y*mTextureRect.height; }
		set { float newLocalScaleY = value/mTextureRect.height; if(newLocalScaleY != mLocalScale.y) { mLocalScale.y = newLocalScaleY; MatrixIsDirty = true; }}
	}
	
	public FMatrix zLocalConcatenatedMatrix { get { return mLocalConcatenatedMatrix; } }
	public Vector2 zLocalScale { get { return mLocalScale; } }
	public Vector2 zFlipScale { get { return mFlipScale; } }
		
	public void FlipSprite(bool x, bool y=false)
	{
		// Both axes are replaced on every call, so passing only x resets any earlier vertical
		// flip.
		mFlipScale.x = x ? -1.0f : 1.0f;
		mFlipScale.y = y ? -1.0f : 1.0f;
	}
	
	protected override void UpdateLocalMatrix ()
	{
		// The local and flip scales are applied on top of the concatenated matrix, so
		// mLocalVertices stay in unscaled texture pixels.
		mLocalConcatenatedMatrix.PreScale(mLocalScale.x*mFlipScale.x, mLocalScale.y*mFlipScale.y, mConcatenatedMatrix);
	}
	
    //Invoked in RedrawInternal. It is a hook so that any children of this instance can perform any special actions they need to when their element changes
    public override void HandleElementChanged()
    {
        base.HandleElementChanged();
        
        // The new element may have a different size or trim, so the corners are rebuilt further
        // down in RedrawInternal.
        mLocalVerticesAreDirty = true;
    }
	
    public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
    {
        if (this.DebugMe)
        {
            int zap = 1;
            zap.ToString();
        }

        if(mElement != null) 
        {
            // Expired dynamic UVs count as an element change even when Redraw reports nothing new.
            bool didElementRedraw = mElement.Redraw() || DynamicElementUVsExpired(); //also refresh when dynamic UVs have expired
            if(didElementRedraw) HandleElementChanged(); //called when the element changes
        }
        
        //if the parent matrix is dirty (or asked to be forced) we need to recalculate positions
        if(shouldForceDirty && wasMatrixDirty && UseRootMotion)
        {
        }
        
        else if(shouldForceDirty || wasAlphaDirty)
        {
            // Because this is an else branch, a forced, matrix-dirty redraw of a root-motion
            // sprite does not set the mesh dirty here; that case goes through the root position
            // path below.
            mMeshIsDirty = true;
        }

        if(wasMatrixDirty)
        {
            if(UseRootMotion)
            {
                // A root-motion sprite that moved only marks its root as dirty, so the layer can
                // be shifted instead of rebuilt.
                RootPositionDirty = true;
            }
            else
            {
                mMeshIsDirty = true;
            }
        }
        
        if(mLocalVerticesAreDirty)
        {
            UpdateLocalVertices();
        }

        //proper camera sorting is needed:
        if(this.UseRootMotion && this.mLastRenderLayer != null)
        {
            // A layer that tracks nothing, or that no longer binds this sprite, forces a rebuild
            // so the sprite is placed again for correct sorting.
            if(this.mLastRenderLayer.mRenderLayerTracking.Count == 0)
            {
                this.mMeshIsDirty = true;
            }
            else
            {
                if(!this.mLastRenderLayer.mBoundNodes.Contains(this))
                {
                    this.mMeshIsDirty = true;
                }
            }
        }

        Vector3 newRootPosition = CalcRootPosition();
        if(this.UseRootMotion && this.mLastRenderLayer != null)
        {
            int rc = Futile.RenderCounter;

            // When the layer holds more than one entry, was already used in this render pass and
            // has a different root position, a single shared root cannot serve both, so this
            // sprite is rebuilt.
            if((this.mLastRenderLayer.mRenderLayerTracking.Count > 1) && (this.RootPositionDirty) && (this.mLastRenderLayer.LastFrameAccessed == rc)
                && this.mLastRenderLayer.RootMotionPosition != newRootPosition)
            {
                this.mMeshIsDirty = true;
            }
            
            // Stamped so the next sprite that uses this layer in the same render pass can see it
            // was already accessed.
            mLastRenderLayer.LastFrameAccessed = rc;
        }

        mLastRootMotionPosition = newRootPosition;

        //if the render layer this sprite was drawn in has been closed, the whole sprite must be rerendered
        if(DetectRenderLayerClosed())
        {
            mMeshIsDirty = true;
        }

        // Compared with the alpha recorded at the last populate, so any inherited fade rebuilds
        // the vertex colours.
        if(mConcatenatedAlpha != mLastConcatAlpha)
        {
            mMeshIsDirty = true;
        }        
        
        if(this.mRenderLayerTracking != null && this.mRenderLayerTracking.Count == 0) { mRenderLayerDirty = true; }
        
        // A rebuild happens when the mesh or the layer binding is dirty, or when the last layer
        // itself asks to be rerendered.
        if (mMeshIsDirty||mRenderLayerDirty || ((mLastRenderLayer != null) && mLastRenderLayer.NeedsRerender()))
        {
            if (this.DebugMe)
            {
                int zap = 1;
                zap.ToString();
            }
            mRenderLayerDirty = false;
        
            if(this.UseRootMotion)
            {
                RootPositionDirty = true;
                // The root is recalculated with its dirty flag set, so the position pushed below
                // matches the rebuilt layer.
                newRootPosition = CalcRootPosition();
            }
            
            PopulateRenderLayer();
            RootInitialPosSet = true; //only true after a PopulateRenderLayer

            // Resetting to identity makes the translation and scale/rotation checks below differ
            // from any non-identity matrix, so a freshly populated layer gets its full root state.
            RootMotionUpdateFMatrix.Identity();
            if(this.UseRootMotion && this.mLastRenderLayer != null)
            {
                // The layer mesh is refreshed right away, so the moved quad is correct in this
                // frame.
                this.mLastRenderLayer.UpdateLayerMeshIfNeeded(); //don't wait for the renderer to allow movement and the rest to be instantly fixed
            }
            
        }
        else
        {
            // No rebuild was needed, but the camera layer is still passed to the renderer on every
            // redraw.
            mStage.Renderer.HackUpdateCameraRenderLayer(mLastRenderLayer); //It sucks to have to do this in the renderer but this is due to the inbetween-steps needed for proper z-sorting with camera-non-static sprites, lame
        }
        
        if(UseRootMotion && RootInitialPosSet && mLastRenderLayer != null)
            {
            // Only the parts of the matrix that changed since the last push are sent to the layer.
            FMatrix usemat = GetMatrixForRootMotion();
            bool dirty = false;
            
            if(!(RootMotionUpdateFMatrix.SameTranslation(usemat)))
            {
                mLastRenderLayer.SetRootPosition(newRootPosition);
                dirty = true;
            }
            
            if(!(RootMotionUpdateFMatrix.SameScaleRotation(usemat)))
            {
                Vector3 newRootScale = CalcRootScale();
                mLastRenderLayer.SetRootScale(newRootScale);
                
                float newRootRotation = CalcRootRotation();
                if(newRootRotation!=0) //converting some rad-to-deg causes anomalies, only calc if we need to
                {
                    // CalcRootRotation is in radians, and the value is converted to degrees before
                    // it is handed to the layer.
                    newRootRotation = (Mathf.Rad2Deg*newRootRotation);
                }
                
                mLastRenderLayer.SetRootRotation(newRootRotation);
                
                dirty = true;
            }
            
            if(dirty)
            {
                // The matrix is stored only after a push, so the next frame compares against what
                // the layer last received.
                RootMotionUpdateFMatrix = usemat.Clone();
            }
            
            // Cleared only on this path; when the branch is skipped, the flag carries into the
            // next redraw.
            RootPositionDirty = false;
        }
        
    }
    
	/// <summary>
	/// Builds a standalone GameObject for this sprite: it takes a 3D facet layer, rebuilds the
	/// corners, writes the quad, bakes the mesh, assigns it to a MeshFilter, activates the object
	/// and registers it with the tracker.
	/// </summary>
	protected override GameObject Make3DInternal (F3DTracker tracker)
	{
		if(mElement!=null) 
		{
			bool didElementRedraw = mElement.Redraw(); //redraw the element to ensure it is fresh
			
			if(didElementRedraw) HandleElementChanged(); //called when the element changes
		}

        // The counter is reset before the layer request that receives it.
        RecycleCounter = 0;
		
		FRenderLayerSpriteAtlas renderLayer;
		mStage.Renderer.Get3DFacetRenderLayer(out renderLayer, Element.Atlas, mShader, mNumberOfVerticesNeeded, SecondUVs, RecycleRef, RecycleCounter);
		
		UpdateLocalVertices();
		
		PopulateRenderLayerInternal(renderLayer); 
		
		GameObject renderLayerContainer = renderLayer.GetRenderGO();
		renderLayer.BakeMesh3D();
		
		var meshFilter = FUtil.GetOrCreateComponent<MeshFilter>(renderLayerContainer);
		meshFilter.mesh = renderLayer.GetMesh();
		renderLayerContainer.SetActive(true);
		
		tracker.AddRenderLayer(renderLayerContainer, renderLayer);
		
		return renderLayerContainer;
	}
	
	//This updates the local vertices based on the anchor & element size
	protected virtual void UpdateLocalVertices()
	{
		// Cleared first, so every caller, including SetSprite and Make3DInternal, leaves the
		// corners fresh.
		mLocalVerticesAreDirty = false;
		
		mTextureRect.width = mElement.SourceSize.x;
		mTextureRect.height = mElement.SourceSize.y;
		
		// Centres the full source rectangle on the origin: 100x80 gives x -50 and y -40.
		mTextureRect.x = -0.5f*mTextureRect.width;
		mTextureRect.y = -0.5f*mTextureRect.height;

		float elementWidth = mElement.SourceRect.width;
		float elementHeight = mElement.SourceRect.height;

		float xOffset = mTextureRect.x + mElement.SourceRect.x; 
		// SourceRect.y counts down from the top while local y points up, so it is flipped. With
		// source 100x80 and SourceRect (10,5,60,50), xOffset = -50+10 = -40 and yOffset =
		// -40+(80-5-50) = -15.
		float yOffset = mTextureRect.y + (mTextureRect.height - mElement.SourceRect.y - mElement.SourceRect.height);
		
		mLocalRect.x = xOffset;
		mLocalRect.y = yOffset;
		mLocalRect.width = elementWidth;
		mLocalRect.height = elementHeight;
		
		mLocalVertices[0].Set(xOffset, yOffset + elementHeight);
		mLocalVertices[1].Set(xOffset + elementWidth, yOffset + elementHeight);
		mLocalVertices[2].Set(xOffset + elementWidth, yOffset);
		mLocalVertices[3].Set(xOffset, yOffset);
	
        // Changed corners move every vertex, so the quad must be written again.
        mMeshIsDirty = true;
    }
    
    public override void PopulateRenderLayer ()
    {
        if(mElement == null) 
        {            
            // Before SetSprite there is no element, and no layer is requested.
            return; //we are not initted yet
        }

        FRenderLayer prevRenderLayer = mLastRenderLayer;

        FRenderLayerSpriteAtlas renderLayer;
        mStage.Renderer.GetRenderLayerSpriteAtlas(out renderLayer,this.NoRenderLayerSharing,mElement.Atlas,mShader,mNumberOfVerticesNeeded, SecondUVs,
                                                               this.mShouldSortByZ,
                                                               this.UseRootMotion,
                                                               this.mLastRootMotionPosition);


        // Both bookkeeping calls get the previous and the new layer; the second runs after
        // mLastRenderLayer has been switched to the new one.
        Bookkeeping1(prevRenderLayer, renderLayer);
        PopulateRenderLayerInternal(renderLayer);
        mLastRenderLayer = renderLayer; //even if we weren't populated, assume that we were with this layer. Just in case PopulateRenderLayer never gets called
        Bookkeeping(prevRenderLayer, renderLayer);
    }
	
	protected void PopulateRenderLayerInternal (FRenderLayerSpriteAtlas renderLayer)
    {
        //Only update when this is on a stage, directly or through its containers
        if (mOnStage)
        {
            // Off-stage sprites write nothing, but the base bookkeeping at the end still runs.
            FFutilePerfCounters.FSprite_PRLI++;

            mMeshIsDirty = false;

            Vector3 currentRootMotionPositionOffset = Vector3.zero;
            if(this.UseRootMotion)
            {
                // Under root motion the layer gives an offset that is added to every vertex, so
                // positions are expressed relative to its root.
                currentRootMotionPositionOffset = UpdateRenderLayerAndGetOffset(renderLayer);
            }
            
            // This quad's first vertex index is the current count, and both the tracking and
            // AddSimpleQuadList use it so that the triangles point at these four vertices.
            int compVertexCount = renderLayer.vertices.Count;
            
            int vertexIndexToUse = compVertexCount;
            
            int quadCount = 1;
            
            //Update the render layer counts to match (2 triangles and 4 vertices for each quad)
            NewRLTracking(renderLayer, vertexIndexToUse, renderLayer.indexCount, quadCount * 2, quadCount * 4);
            
            List<Vector3> vertices = renderLayer.vertices;
            List<Vector2> uvs = renderLayer.uvs;
            List<Color> colors = renderLayer.colors;
            List<Vector4> colors2 = renderLayer.colors2;

            //set the vertices
            vertices.Add(mLocalConcatenatedMatrix.GetVector3FromLocalVector2(mLocalVertices[0],0) + currentRootMotionPositionOffset);
            vertices.Add(mLocalConcatenatedMatrix.GetVector3FromLocalVector2(mLocalVertices[1],0) + currentRootMotionPositionOffset);
            vertices.Add(mLocalConcatenatedMatrix.GetVector3FromLocalVector2(mLocalVertices[2],0) + currentRootMotionPositionOffset);
            vertices.Add(mLocalConcatenatedMatrix.GetVector3FromLocalVector2(mLocalVertices[3],0) + currentRootMotionPositionOffset);
            
            // The mask channels are written for every vertex so uv2 grows in step with vertices;
            // uv3 and uv4 are filled with zeros so they also grow by four.
            if (SecondUVs && SecondUVsList != null && mMaskElement != null)
            {
                List<Vector2> uv2 = renderLayer.uv2;
                uv2.Add(SecondUVsList[0]);
                uv2.Add(SecondUVsList[1]);
                uv2.Add(SecondUVsList[2]);
                uv2.Add(SecondUVsList[3]);
                
                List<Vector2> uv3 = renderLayer.uv3;
                uv3.Add(Vector2.zero);
                uv3.Add(Vector2.zero);
                uv3.Add(Vector2.zero);
                uv3.Add(Vector2.zero);
                
                List<Vector4> uv4 = renderLayer.uv4;
                uv4.Add(Vector4.zero);
                uv4.Add(Vector4.zero);
                uv4.Add(Vector4.zero);
                uv4.Add(Vector4.zero);
    
                Material mtrl = renderLayer.GetSharedMaterial();
                // The mask atlas texture is bound on the layer's material, so it applies to
                // everything drawn with that material.
                mtrl.SetTexture("_MaskTex", mMaskElement.Atlas.Texture);
            }

            //set the uvs
            if (mCustomUVs == null)
            {
                uvs.Add(mElement.uvTopLeft);
                uvs.Add(mElement.uvTopRight);
                uvs.Add(mElement.uvBottomRight);
                uvs.Add(mElement.uvBottomLeft);
            }
            else
            {
                uvs.Add(mCustomUVs[0]);
                uvs.Add(mCustomUVs[1]);
                uvs.Add(mCustomUVs[2]);
                uvs.Add(mCustomUVs[3]);
            }
            
            // Alpha is multiplied into the tint, and all four corners get the same colour, so no
            // gradient is possible here.
            Color useColor = mConcatenatedColor.CloneWithMultipliedAlpha(mConcatenatedAlpha);

            colors.Add(useColor);
            colors.Add(useColor);
            colors.Add(useColor);
            colors.Add(useColor);

            // The second colour channel carries the inherited additive tint, one copy per vertex.
            Vector4 useAdditiveTintColor = (Vector4)(this.ConcatenatedAdditiveTintColor);
            colors2.Add(useAdditiveTintColor);
            colors2.Add(useAdditiveTintColor);
            colors2.Add(useAdditiveTintColor);
            colors2.Add(useAdditiveTintColor);

           
            // Recorded for the alpha comparison in RedrawInternal.
            mLastConcatAlpha = mConcatenatedAlpha;

            renderLayer.AddSimpleQuadList(compVertexCount);
            
            // Marks the layer so its Unity mesh is rebuilt from these lists.
            renderLayer.SetLayerMeshDirty();

        }
        


        //now do the bookkeeping for FContainers, until that is pulled off into an FContainer specific doer
        base.PopulateRenderLayer();
    }
	
	
	public void SetSprite (string elementName)
	{
		if (this is FMaskedSprite)
		{
			// Masked sprites drop the "Phase02/" path segment before the atlas lookup.
			var newElementName = elementName.Replace("Phase02/" , string.Empty);
			elementName = newElementName;
		}
		
		FAtlasElement newElement = Futile.AtlasManager.GetElementWithName(elementName, false);

		// Setting the same element again does nothing, so any custom Width and Height are kept.
		if (newElement != Element)
		{
			// The element is initialised with four vertices, one quad. The corners are then
			// rebuilt before Width and Height are reset from Extents.
			Init(newElement, 4);
			AlphaIsDirty = true;
			UpdateLocalVertices();
			
			Width = Extents.width;
			Height = Extents.height;
		}
	}
	
    //If the sprite's corners ever change we need to know about it
	public override void SelfResizeExtents()
	{
		// The node resizes only when it has constraints and CalculateExtents returns true; the new
		// position is the centre of the constrained rectangle.
		if(HasConstraints() && CalculateExtents())
		{
			Rect constrainedRect = GetExtentsForSelfResizeOverload();
			
			Position = constrainedRect.center;
			Width = constrainedRect.width;
			Height = constrainedRect.height;
		}
	}
	
	public void AllocateCustomUVs()
	{
		// Allocated once and left zeroed until SetCustomUVsByPercent fills it.
		if(mCustomUVs == null) mCustomUVs = new Vector2[4];
	}
	
	//use these to display only a piece of the sprite
	public void SetCustomUVsByPercent(Vector2 min, Vector2 max)
	{
		if(mCustomUVs == null) 
		{
			AllocateCustomUVs();
		}

		// Percentages interpolate between the element's corner UVs: with bottom-left (0,0), right
		// edge u=1 and top v=1, min (0,0) and max (0.5,1) show the left half.
		if(!mElement.IsRotated)
		{
			Vector2 adjustedMinUV = new Vector2(mElement.uvBottomLeft.x + (mElement.uvBottomRight.x - mElement.uvBottomLeft.x)*min.x, mElement.uvBottomLeft.y + (mElement.uvTopLeft.y-mElement.uvBottomLeft.y)*min.y);
			Vector2 adjustedMaxUV = new Vector2(mElement.uvBottomLeft.x + (mElement.uvBottomRight.x - mElement.uvBottomLeft.x)*max.x, mElement.uvBottomLeft.y + (mElement.uvTopLeft.y-mElement.uvBottomLeft.y)*max.y );

			mCustomUVs[0] = new Vector2(adjustedMinUV.x, adjustedMaxUV.y);
			mCustomUVs[1] = new Vector2(adjustedMaxUV.x, adjustedMaxUV.y);
			mCustomUVs[2] = new Vector2(adjustedMaxUV.x, adjustedMinUV.y);
			mCustomUVs[3] = new Vector2(adjustedMinUV.x, adjustedMinUV.y);
		}
		else //for rotated elements
		{
			// In rotated atlas entries the axes are swapped, so the x percentage runs along v and
			// the y percentage runs along u. The corners are then assigned in rotated order to
			// keep the same vertex mapping.
			Vector2 adjustedMinUV = new Vector2(mElement.uvBottomLeft.x + (mElement.uvTopLeft.x - mElement.uvBottomLeft.x)*min.y, mElement.uvBottomLeft.y + (mElement.uvBottomRight.y-mElement.uvBottomLeft.y)*max.x);
			Vector2 adjustedMaxUV = new Vector2(mElement.uvBottomLeft.x + (mElement.uvTopLeft.x - mElement.uvBottomLeft.x)*max.y, mElement.uvBottomLeft.y + (mElement.uvBottomRight.y-mElement.uvBottomLeft.y)*min.x);
			
			mCustomUVs[0] = new Vector2(adjustedMaxUV.x, adjustedMaxUV.y);
			mCustomUVs[1] = new Vector2(adjustedMaxUV.x, adjustedMinUV.y);
			mCustomUVs[2] = new Vector2(adjustedMinUV.x, adjustedMinUV.y);
			mCustomUVs[3] = new Vector2(adjustedMinUV.x, adjustedMaxUV.y);
		}
	}
	
	public override bool ContainsPoint (Vector2 point)
	{
		Vector2 localPos = GlobalToLocal(point);
		// The test uses the drawn rectangle in local space, so trimmed transparent borders outside
		// mLocalRect are never hit.
		return mLocalRect.Contains(localPos);
	}
}



/// <summary>
/// Rotates a controlled transform based on dragging.
/// </summary>
public class FUIDragRotateNode : FNode
{
	protected FUICollider mCollider;
	protected float mWidth;
	protected float mHeight; 
	protected FSingleTouchableInterface mTouchStartChildNode;
	protected Vector2 mLastDragUpdatePos;
	protected bool mTouchStarted;
	/// <summary>
	/// Default speed is horizontal only, so vertical drags do not rotate anything until
	/// RotationSpeed.y is set.
	/// </summary>
	protected Vector2 mRotationSpeed = new Vector2(0.25f, 0);

	public FUIDragRotateNode(string name)
        : base(name)
    {
        // Collider child that receives the touches; release and cancel both end the drag the same
        // way.
        mCollider = new FUICollider(this.Name + "Collider", true);
        mCollider.SetParent(this, false);
        mCollider.AddSignalPress(HandleTapStart);
        mCollider.AddSignalMove(HandleTapMove);
        mCollider.AddSignalRelease(HandleTapEnd);
        mCollider.AddSignalCancel(HandleTapEnd);
    }
	
	public override float Width
	{
		get {return mWidth;}
		// The size is only stored here; SelfResizeExtents sets it from constraints.
		set {mWidth = value;}
	}
	
	public override float Height
	{
		get {return mHeight;}
		set {mHeight = value;}
	} 
	
	public Vector2 RotationSpeed
	{
		get {return mRotationSpeed;}
		set {mRotationSpeed = value;}
	}
	
	public FUICollider Collider
	{
		get {return mCollider;}
	}
	
	public Transform ControlledTransform 
	{
		get;
		set;
	}
	
	public void  SetControlledGameObject (GameObject go)
	{
		// A null object is ignored and the previous transform stays under control.
		if (go != null)
		{
			ControlledTransform = go.transform;
		}
	}
	
	//If the node's corners ever change we need to know about it
	public override void SelfResizeExtents()
	{
		if(HasConstraints() && CalculateExtents()) 
		{
			Rect constrainedRect = GetExtentsForSelfResizeOverload();
			
			Position = constrainedRect.center;
			Width = constrainedRect.width;
			Height = constrainedRect.height;
		}
	}
	

	#region Collider Handlers

	protected virtual void HandleTapStart(FUICollider collider, FTouch touch)
	{
		mTouchStarted= true;
        mLastDragUpdatePos = touch.Position; // the starting point of the drag
    }
	
	protected virtual void HandleTapMove(FUICollider collider, FTouch touch)
	{
		
        // The delta is taken from the last event, not from the drag start, so each move adds only
        // its own increment.
        Vector2 deltaDrag = touch.Position - mLastDragUpdatePos; // the difference between the last dragged to position and the current position

        if (this.ControlledTransform != null)
        {
            // A horizontal drag spins around the up axis: with the default speed, 40 units to the
            // right give -10 degrees. A vertical drag turns around the right axis, scaled by
            // RotationSpeed.y.
            this.ControlledTransform.Rotate(Vector3.up, -deltaDrag.x * RotationSpeed.x);
            this.ControlledTransform.Rotate(Vector3.right, deltaDrag.y * RotationSpeed.y);
        }

        // Updated even without a controlled transform, so attaching one mid-drag does not cause a
        // jump.
        mLastDragUpdatePos = touch.Position;
	}
	
	protected virtual void HandleTapEnd(FUICollider collider, FTouch touch)
	{
		// The release position is applied as a final move before the drag is marked as ended.
		HandleTapMove(collider, touch);
		mTouchStarted = false;
	}
    #endregion
}



public class FEntityActionFNodeAnimation : FEntityAction
{
    protected FAnimToCurveHelper mHelper;
    protected UnityEngine.Vector2 mAnchorPosition;

    protected float mPlaybackSpeed = 1.0f;
    protected UnityEngine.Vector2 mPositionScale = UnityEngine.Vector2.one;

    public FEntityActionFNodeAnimation(FAnimToCurveHelper helper, float playbackSpeed, UnityEngine.Vector2 anchorPosition, UnityEngine.Vector2 positionScale)
    {
        // With a null helper the action keeps its defaults, and its duration is never set from a
        // curve length.
        if (helper == null) { return; }

        this.mHelper = helper;
        this.mPlaybackSpeed = playbackSpeed;

        // Duration is the curve length divided by the speed: a 2-second curve at speed 0.5 lasts 4
        // seconds.
        this.mDuration = (Fix64)(mHelper.Length / playbackSpeed);
        this.mPositionScale = positionScale;
        this.mAnchorPosition = anchorPosition;
    }

    public override bool OnUpdate(Fix64 deltaTime)
    {
        // Returning false once the duration has passed ends the action; the last applied sample
        // stays on the node.
        if (Elapsed >= mDuration) { return false; }

        FNode mTargetNode = mTarget as FNode;
        // A target that is not an FNode also ends the action.
        if (mTargetNode == null) { return false; }

        // Elapsed time is scaled back to curve time: at speed 2, an elapsed 1.5 samples the curves
        // at 3.
        float time = ((float)this.Elapsed) * mPlaybackSpeed;

        mTargetNode.Alpha = mHelper.ColorA.Evaluate(time);
        // Only the X scale curve is read, and it is applied as a uniform scale.
        mTargetNode.Scale = mHelper.ScaleX.Evaluate(time);

        UnityEngine.Vector2 newPosition = new UnityEngine.Vector2(mHelper.PositionX.Evaluate(time), mHelper.PositionY.Evaluate(time));
        newPosition.Scale(mPositionScale);
        // The curve position is scaled per axis and then offset by the anchor: curve (10,20),
        // scale (2,1) and anchor (5,5) give (25,25).
        newPosition += mAnchorPosition;

        mTargetNode.Position = newPosition;

        return true;
    }
}
