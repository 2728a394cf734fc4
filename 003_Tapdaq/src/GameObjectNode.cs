/*
 * Hosts a Unity GameObject, usually a cloned prefab, inside the 2D node tree. The model sits under
 * an anchor object, which sits under a holder object, and each redraw copies the node's screen
 * matrix onto the holder's position, scale and rotation. SetGameObject builds that hierarchy and
 * collects every descendant object and its materials, which the layer and material setters then
 * update in one pass. The holder stays inactive until the first redraw and is deactivated again on
 * removal from the stage. Animation calls go both to the base node and to the hosted model, and
 * timing queries return the longer of the two.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class GameObjectNode : FNode {
	
	/// <summary>
	/// The hosted model, null until SetGameObject receives a non-null object; the animation methods
	/// require it to be set.
	/// </summary>
	protected GameObject mGameObject;
	/// <summary>
	/// Root of the holder, anchor, model chain, created by every constructor; it is the only object
	/// the node moves, scales, rotates, activates and destroys.
	/// </summary>
	protected GameObject mHolderObject;
	/// <summary>
	/// Parent of the model; the model's local position under it is Anchor.
	/// </summary>
	protected GameObject mAnchorObject;
	
	/// <summary>
	/// Prefab the model was cloned from when loaded by name; the third constructor stores whatever
	/// it is given.
	/// </summary>
	protected GameObject mBasePrefab;

	// Render stuff

	protected FRenderLayerGameObjects mRenderLayer;

	/// <summary>
	/// Local offset of the model under the anchor object; it is kept even before a model exists and
	/// is applied when SetGameObject runs.
	/// </summary>
	protected Vector3 mAnchor = Vector3.zero;
	// Our original scale
	protected Vector3 mCanonicalSize = Vector3.one;
	/// <summary>
	/// Largest component of CanonicalSize, which SelfResizeExtents uses to turn extents into scale.
	/// </summary>
	protected float mCanonicalSizeMax = 1;
	/// <summary>
	/// Per-axis multipliers on CanonicalSize; Width and Height read and write them, and
	/// RedrawInternal multiplies them into the holder's scale.
	/// </summary>
	protected float mLocalScaleX = 1, mLocalScaleY = 1;
	

	// Anim Stuff
	protected FAnimDef mAnimDef;


	// Rendering stuff
	protected List<Material> mMaterials = new List<Material>();
	/// <summary>
	/// Every object in the model's subtree in depth-first order, parent before children, so layer
	/// changes reach all of them; mMaterials holds only the materials of objects not under an
	/// F3DTracker.
	/// </summary>
	protected List<GameObject> mObjects = new List<GameObject>();
	/// <summary>
	/// Last camera layer applied; SetCameraLayer skips the walk when asked for the same value.
	/// </summary>
	protected int mLayer;

	/// <summary>
	/// Copied onto the render layer each time RedrawInternal acquires one.
	/// </summary>
	public int HackDepthOffset;
	// Uber-shader stuff
	protected Color32 mMainColor = Color.white;
	/// <summary>
	/// Last render queue written to the materials; the setters compare against it, as they do
	/// against mMainColor and mTintColor, to skip unchanged writes.
	/// </summary>
	protected int mRenderQueue;

	// Our tint color
	protected Color32 mTintColor = Color.black;

	/// <summary>
	/// Creates only the holder; no model is attached until SetGameObject.
	/// </summary>
	public GameObjectNode () {
		// Create the holder

		mHolderObject = new GameObject("GameObjectNodeHolder");

	}

	/// <summary>
	/// Loads the prefab through FAssetBundleManager and hosts a clone of it, so the prefab asset
	/// itself is never reparented.
	/// </summary>
	public GameObjectNode(string prefabName) : this() {
		
		mBasePrefab = FAssetBundleManager.Get<GameObject>(prefabName);
		SetGameObject(mBasePrefab, true);


	}

	/// <summary>
	/// mBasePrefab is assigned after SetGameObject as a record only; whether gameObj is cloned
	/// depends only on clone.
	/// </summary>
	public GameObjectNode (GameObject gameObj, bool clone, GameObject basePrefab) : this() {
		SetGameObject(gameObj, clone);
		mBasePrefab = basePrefab;

		
	}

	public GameObject GameObject {
		get {
			return mGameObject;
		}
	}

	public GameObject HolderObject {
		get {
			return mHolderObject;
		}
	}

	/// <summary>
	/// The setter moves an existing model immediately; without a model the value waits for
	/// SetGameObject.
	/// </summary>
	public virtual Vector3 Anchor {
		get{return mAnchor;}
		set{
			mAnchor = value;
			
			if(this.mGameObject != null){
			    this.mGameObject.transform.localPosition = mAnchor;
			}
		}
	}
	/// <summary>
	/// Setting this marks the node and its children dirty so dependent sizes redraw; for example
	/// (2, 4, 1) gives mCanonicalSizeMax 4.
	/// </summary>
	public virtual Vector3 CanonicalSize {
		get{return mCanonicalSize;}
		set{
			float [] floats = new float[] { value.x, value.y, value.z};
			this.mCanonicalSize = value;
			this.mCanonicalSizeMax = Mathf.Max(floats);
			this.MarkDirtyRecursive ();
		}
	}
	/// <summary>
	/// Width is the canonical X size times the local X scale, so setting it solves for the scale:
	/// with CanonicalSize.x of 2, setting 6 stores 3 and reading returns 6 again. CanonicalSize.x
	/// must be nonzero for a finite scale.
	/// </summary>
	public override float Width {
		get{return CanonicalSize.x * mLocalScaleX;}
		set{mLocalScaleX = value/this.CanonicalSize.x;}
	}
	/// <summary>
	/// Same relation on the Y axis, using CanonicalSize.y and mLocalScaleY.
	/// </summary>
	public override float Height {
		get{return CanonicalSize.y * mLocalScaleY;}
		set{mLocalScaleY = value/this.CanonicalSize.y;}
	}

	public FAnimDef AnimDef {
		get {
			return mAnimDef;
		}
		set {
			mAnimDef = value;
		}
	}

	public GameObject GameObj {
		get {
			return this.mGameObject;
		}
	}

	public GameObject BasePrefab {
		get {
			return mBasePrefab;
		}
	}

	public GameObject AnchorObject {
		get{return mAnchorObject;}
	}
	
	~GameObjectNode(){
		Dispose (false);
	}
	/// <summary>
	/// A null gameObj leaves the node unchanged. Otherwise it builds the holder, anchor, model
	/// chain, applies Anchor, and recollects the objects and materials that the layer and material
	/// setters walk.
	/// </summary>
	public void SetGameObject(GameObject gameObj, bool clone){
		
		if (gameObj != null) {
			
			if (clone) {
				// Cloning leaves the source object untouched; without clone, the caller's own
				// object is reparented under the anchor.
				mGameObject = (GameObject)UnityEngine.Object.Instantiate (gameObj);
			} else {
				mGameObject = gameObj;
			}
			
			this.mAnchorObject = new GameObject ("anchor");
			this.mAnchorObject.transform.parent = mHolderObject.transform;
			this.mGameObject.transform.parent = mAnchorObject.transform;
			
			// Keeps the holder, and the model under it, alive when Unity loads another scene.
			GameObject.DontDestroyOnLoad(mHolderObject);
			
			// Hidden until RedrawInternal has placed it, so the model never shows at an unplaced
			// transform.
			mHolderObject.SetActive (false);
			
			this.mGameObject.transform.localPosition = this.mAnchor;
			
			
			// Add our materials and objects to the lists
			mMaterials.Clear();
			// Cleared first so a later call does not keep objects or materials from the previous
			// model.
			mObjects.Clear();
			
			GetObjectsAndMaterialsRecursive(this.mGameObject, ref mObjects, ref mMaterials);
			
			
			// Set the visual state
			
			for (int i = 0; i < mObjects.Count; i++) {
				mObjects [i].layer = mLayer;
			}
			for (int i = 0; i < mMaterials.Count; i++) {
				mMaterials [i].renderQueue = mRenderQueue;
				mMaterials [i].color = this.mMainColor;
				mMaterials [i].SetColor ("_AdditiveTintColor", this.mTintColor);
			}
			
			mHolderObject.SetupForUILighting();
		}
		
	}
	
	// Recursively get all objects and materials
	
	
	private static void GetObjectsAndMaterialsRecursive (GameObject obj, ref List<GameObject> outObjects, ref List<Material> outMaterials, bool manageMaterials = true)
	{
		// An F3DTracker turns material management off for its object and, because the flag is
		// passed down, for its whole subtree; those objects are still added to outObjects so layer
		// changes reach them.
		var trackerComponent = obj.GetComponent<F3DTracker>();
		if (trackerComponent != null) {
			manageMaterials = false;
		}
		
		outObjects.Add(obj);
		
		if (manageMaterials) {
			var renderer = obj.GetComponent<Renderer>();
			if (renderer != null)
			{
				// Renderer.materials hands back per-renderer material instances, so colour and
				// queue changes here affect only this model; each one is registered with
				// FMaterialCleanupHelper against its object.
				var objMaterials = renderer.materials;
				for (int i = 0; i < objMaterials.Length; i++)
				{
					FMaterialCleanupHelper.TrackMaterialForCleanup(obj, objMaterials[i]);
				}

				outMaterials.AddRange(objMaterials);
			}
		}
		// Children are visited after their parent, which gives outObjects a depth-first pre-order.
		int childCount = obj.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			var childObj = obj.transform.GetChild(i).gameObject;
			GetObjectsAndMaterialsRecursive(childObj, ref outObjects, ref outMaterials, manageMaterials);
		}
	}
	
	/// <summary>
	/// Concrete GameObjectNode implementation of interface
	/// </summary>
	public override bool CanCull() {
		// Returns false for every instance, whatever the node's bounds.
		return false;
	}

	// Update the node visually, if applicable
	public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty) {
		
		
		// Update the concatenated color for rendering
		Color _combinedColor = new Color(mConcatenatedColor.r, mConcatenatedColor.g, mConcatenatedColor.b, mConcatenatedColor.a * mConcatenatedAlpha);
		
		// Without a holder nothing is positioned or drawn, and the method returns early.
		if(mHolderObject == null){
			
			FNode node = this;
			
			string name = this.Name;
			
			while (node.Parent != null) {
				
				name = name + "." + node.Parent.Name;
				node = node.Parent;
			}
			
			return;
		}
		
		this.mHolderObject.SetActive(true);
		
		// Always just use 4000, the center since its a 3D object. Don't use the global Z due to floating point issues with the actual Z value
		float myZ = 4000;
		
		
		// The holder takes only the translation of the screen-concatenated matrix; Z stays fixed
		// as noted above.
		FMatrix localMat = this.ScreenConcatenatedMatrix;
		
		this.mHolderObject.transform.position = new Vector3(localMat.tx, localMat.ty, myZ);
		
		// The X scale is reused for Z so the model's depth grows with its width; for example,
		// local scales 2 and 1 under a matrix that scales by 3 give a holder scale of (6, 3, 6).
		float f = mLocalScaleX * localMat.GetScaleX();

		this.mHolderObject.transform.localScale = new Vector3(f, mLocalScaleY * localMat.GetScaleY(), f);
        float rotation = localMat.GetRotation();
		// The matrix rotation goes on the Z axis, combined with a fixed 180 degree turn around Y.
		this.mHolderObject.transform.rotation = Quaternion.Euler(0, 180, 57.29578f * rotation);

		// With root motion enabled, a render layer whose VirtualCloseFrame equals the current
		// render counter forces the node to rejoin a layer this frame, as a depth update would.
		if(FNode.RootMotionEnabled
            && this.mRenderLayer != null 
            && this.mRenderLayer.VirtualCloseFrame == Futile.RenderCounter
		)
        {
            shouldUpdateDepth = true;
        }
		
		// A fresh layer is fetched, and the node is re-added with its combined colour and additive
		// tint, whenever depth changes or no layer is held yet; otherwise the held layer is only
		// refreshed on the camera.
		if( shouldUpdateDepth || this.mRenderLayer == null){
			
			this.mStage.Renderer.GetRenderLayerGameObjects(out this.mRenderLayer);
			this.mRenderLayer.HackDepthOffset = this.HackDepthOffset;
			
			this.mRenderLayer.Add(this, _combinedColor, ConcatenatedAdditiveTintColor);
			
		}
		
		else if (mRenderLayer != null) {
			this.mStage.Renderer.HackUpdateCameraRenderLayer(this.mRenderLayer);

		}
		
	}

	/// <summary>
	/// Respond to being added to the stage
	/// </summary>
	public override void HandleAddedToStage() {
		// mOnStage is read before the base call sets it, so the stage hears of facet changes only
		// on a real off-to-on transition.
		bool b = mOnStage;
		// Set mOnStage flag to true
		base.HandleAddedToStage();

		if (!b && this.mStage != null) {
			Stage.HandleFacetsChanged();
		}
		
	}

	/// <summary>
	/// Respond to being removed from the stage
	/// </summary>
	public override void HandleRemovedFromStage() {
		bool b = mOnStage;
		// Set mOnStage flag to false
		base.HandleRemovedFromStage();

		// Hides the model at once; RedrawInternal reactivates the holder when the node is drawn
		// again.
		if (mHolderObject != null)
			this.mHolderObject.SetActive(false);
		
		if(b && this.mStage != null) {
			Stage.HandleFacetsChanged();
		}
		
	}
	/// <summary>
	/// Concrete GameObjectNode implementation of interface
	/// </summary>
	public override void SelfResizeExtents() {
		if (this.HasConstraints()) {
			if (this.CalculateExtents()) {
				Rect r = this.GetExtentsForSelfResizeOverload();
				this.Position = r.center;
				// Both scales divide by the largest canonical component rather than the per-axis
				// size; for example, canonical (2, 4, 1) with extents 8 by 4 gives scales 2 and 1.
				this.mLocalScaleX = r.width / this.mCanonicalSizeMax;
				this.mLocalScaleY = r.height / this.mCanonicalSizeMax;
			}
		}
	}

	public override void Dispose(bool disposing) {
		// Queues the holder for destruction, which in Unity also destroys the anchor and model
		// parented under it.
		FDelayedDestroyQueue.RequestDestroy(this.mHolderObject, false);
		base.Dispose(disposing);
	}

	public override float PlayAnim(string name, bool recursive) {
		float backAnimLength = base.PlayAnim(name, recursive);
		float localAnimLength = this.mGameObject.PlayAnim(name, 1);
		// Returns the longer of the base and model durations, so a caller waiting on the result
		// waits for both.
		return Mathf.Max(backAnimLength, localAnimLength);
	}

	public override float GetAnimLength(string name, bool recursive) {
		float backAnimLength = base.GetAnimLength(name, recursive);
		float localAnimLength = this.mGameObject.GetAnimLength(name, 1);
		return Mathf.Max(backAnimLength, localAnimLength);
	}

	/// <summary>
	/// Only the hosted model's speed is set here.
	/// </summary>
	public override void SetAnimSpeed(float speed, bool recursive) {
		this.mGameObject.SetAnimSpeed(speed);
	}

	public override FAnimState PlayAnimType(int animType, float animSpeed, bool recursive, IAnimTagResponder responder) {
		base.PlayAnimType(animType, animSpeed, recursive, responder);

		// When there is no AnimDef, the base call has already run before null is returned.
		if (this.mAnimDef == null) {
			return null;
		}

		var animator = this.mGameObject.GetComponent<FAnimRunner>();

		// The runner is added on first use and given AnimDef only then; a runner already on the
		// model keeps its own AnimDef.
		if (animator == null) {
			animator = this.mGameObject.AddComponent<FAnimRunner>();
			animator.AnimDef = this.mAnimDef;
		}

		animator.TagResponder = responder;

		return animator.PlayAnim(animType, -1, animSpeed, -1, true);
	}

	public override void SetAnimatorBool(string paramName, bool paramValue, bool recursive = true) {
		base.SetAnimatorBool(paramName, paramValue, recursive);
        // Every Animator in the model subtree, root included, gets the value.
        // GetComponentsInChildren without includeInactive skips inactive ones, so none are reached
        // while the holder is inactive.
        var animators = this.mGameObject.GetComponentsInChildren<Animator>();
        for (var i = 0; i < animators.Length; i++) {
            animators[i].SetBool(paramName, paramValue);
        }
	}

	public override void SetAnimatorFloat(string paramName, float paramValue, bool recursive = true) {
		base.SetAnimatorFloat(paramName, paramValue, recursive);
        var animators = this.mGameObject.GetComponentsInChildren<Animator>();
        for (var i = 0; i < animators.Length; i++) {
            animators[i].SetFloat(paramName, paramValue);
        }
	}

	public override void SetAnimatorInt(string paramName, int paramValue, bool recursive = true) {
		base.SetAnimatorInt(paramName, paramValue, recursive);

        var animators = this.mGameObject.GetComponentsInChildren<Animator>();
        for (var i = 0; i < animators.Length; i++) {
            animators[i].SetInteger(paramName, paramValue);
        }
	}

	public override string GetStringDetails() {
		return this.mGameObject != null ? this.mGameObject.name : string.Empty;
	}
	
	public int GetCurrentAnimTypeID() {
		
		var animator = this.mGameObject.GetComponent<FAnimRunner>();
		if(animator != null){
					return animator.CurrentAnimTypeID;
		}
		
		// -1 means the model has no FAnimRunner.
		return -1;
	}

	public void SetCameraLayer(int newLayer)
	{
		// A negative layer means keep the current one, which is how SetMaterialMisc's default of
		// -1 leaves layers alone. Null entries, which include destroyed Unity objects, are
		// skipped.
		if (newLayer >= 0 && newLayer != mLayer) {
			int objectCount = mObjects.Count;
			for (int i = 0; i < objectCount; i ++) {
				if (mObjects [i] == null)
					continue;
				mObjects [i].layer = newLayer;
			}
			
			mLayer = newLayer;
		}
	}

	public void SetMaterialMisc(int renderQueue, Color color, Color tintColor, int newLayer = -1)
	{
		SetCameraLayer(newLayer);
				
		int materialCount = mMaterials.Count;
		
		bool materialsChanged = false;
		
		bool renderQueueChanged = renderQueue != mRenderQueue;
		if (renderQueueChanged) {
			mRenderQueue = renderQueue;
			materialsChanged = true;
		}
		// Colours are compared as Color32, so a change smaller than one 8-bit step counts as no
		// change: 0.500 and 0.501 both round to 128. When a property does change, only that
		// property is written to every material, using the full-precision colour.
		Color32 color32 = color;
		bool mainColorChanged = !FUtil.Equal (color32, mMainColor);
		if (mainColorChanged) {
			mMainColor = color32;
			materialsChanged = true;
		}
		
		Color32 tintColor32 = tintColor;
		bool tintColorChanged = !FUtil.Equal(tintColor32, mTintColor);
		if (tintColorChanged) {
			mTintColor = tintColor32;
			materialsChanged = true;
		}
		
		
		if (materialsChanged) {
			for (int i = 0; i < materialCount; i++) {
				Material mat = mMaterials [i];
				if (renderQueueChanged) {
					mat.renderQueue = renderQueue;
				}
				if (mainColorChanged) {
					mat.color = color;
				}
				
				if (tintColorChanged) {
					mat.SetColor ("_AdditiveTintColor", tintColor);
				}
			}
		}
	}
	
	// Used for shared materials, this is different. Be careful!
	public void SetMaterialRenderQueue(int renderQueue, int newLayer = -1)
	{
		// Same layer rule as SetCameraLayer: a negative or unchanged layer leaves the objects
		// alone.
		if (newLayer >= 0 && newLayer != mLayer) {
			int objectCount = mObjects.Count;
			for (int i = 0; i < objectCount; i ++) {
				if (mObjects [i] == null)
					continue;
				mObjects [i].layer = newLayer;
			}
			
			mLayer = newLayer;
		}
		
		// Only the render queue is written here; colours are untouched.
		if (renderQueue != mRenderQueue) {
			mRenderQueue = renderQueue;
			int materialCount = mMaterials.Count;
			for (int i = 0; i < materialCount; i++) {
				Material mat = mMaterials [i];
				mat.renderQueue = renderQueue;
			}
		}
	}
	/// <summary>
	/// Returns false when there is no model or when FindBoneRecursive finds no bone by that name.
	/// </summary>
	public bool SetAnchorFromBonePosition(string boneName){
		if (this.mGameObject == null) {
			return false;
		}

		var bone = this.mGameObject.FindBoneRecursive (boneName);

		if (bone == null) {
			return false;
		}

		var myWorldPos = this.mGameObject.transform.position;
		var boneWorldPos = bone.position;
		// The world-space offset from model to bone is negated and used as the anchor; for
		// example, a model at (1, 0, 0) with its bone at (1, 2, 0) gives Anchor (0, -2, 0).
		var offset = boneWorldPos - myWorldPos;

		this.Anchor = -offset;
		return true;
	}
}
