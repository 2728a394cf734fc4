using System;
#if UNITY_EDITOR_LEGACY
using UnityEngine;
#else
using UnityEngine;
#endif
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// A Futile display node
/// </summary>
#pragma warning disable 659
public partial class FNode : IDisposable, IDelayedDispose, IEntity, FInputHandlerInterface {

	protected Vector2 mPosition;
	protected Vector2 mScale; // will be 1.0f by default
	protected float mRotation; //an angle
	protected float mSkewX; // an angle, same as rotation above, displays a more distorted look
	protected float mSkewY; // an angle, same as rotation above, displays a more distorted look

	protected float mRotationSin;
	protected float mRotationCos;
	protected float mSkewXTan;
	protected float mSkewYTan;

	protected float mSortZ; // will be 0.0f by default

	protected FNode mParent;

	protected bool mMatrixIsDirty; //not publicly accessible
	protected FMatrix mMatrix;//recalculate when transform changes, otherwise used cached info
	public FMatrix mConcatenatedMatrix;//also will only recalculate when transform changes, otherwise used cached info

	protected FMatrix mInverseConcatenatedMatrix;
	protected FMatrix mScreenConcatenatedMatrix;//like mConcatenated matrix, but for screen-global calculations
	protected FMatrix mScreenInverseConcatenatedMatrix;//like mInverseConcatenatedMatrix, but for screen-global calculations

	protected bool mNeedSpecialMatrices;
	protected float mAlpha;//alpha set on this node -- between 0.0f and 1.0f
	protected float mConcatenatedAlpha;//alpha created by multiplying all of the parent nodes' alphas
	protected bool mAlphaIsDirty; //not publicly accessible

	protected Color mColor; //color set on this node
	protected Color mConcatenatedColor;

	protected bool mOnStage; //whether this node is currently on the stage
	protected int mDepth; // this node's depth in the hierarchy.  the stage will be 0, the stage's children 1, etc.
	protected FStage mStage; // the stage this node is registered in, null if none
	
	private FConstraint mLeftConstraint;
	private FConstraint mRightConstraint;
	private FConstraint mTopConstraint;
	private FConstraint mBottomConstraint;
	private bool InteralExtentsMode;
	public Rect _mExtentsDoNotCallDirectly; // do not call directly!

	private bool mChangedToInvis;//was changed to invisible the frame this was called in

	private bool CachedClippingInfo;
	private Vector2 CachedMinClip;
	private Vector2 CachedMaxClip;

	private bool mParentClippingCashed;
	
	public float HackFinalRotation;
	public float HackFinalY;

	private bool mDebugMe;
	
	public bool DebugMe2;

	protected int mOldChildNodesHash;
	protected bool mShouldSortByZ;

	protected List<FNode> mChildNodes = new List<FNode>();

	protected bool mUseChildExtents;

	public object mData;

	protected bool mVisible = true;
	public Color mAdditiveTintColor = new Color(0,0,0,0);//color set on this node -- can make things lighter.

	protected FEntityActionList mEntityActionList;

	public bool mDeferRedraw;

	protected bool mSnapPosition = true;//if true, the position will move to a whole number after being calculated
	protected bool mDirty = true;
	protected bool mUseConcatenatedColor = true;
	protected bool mUseConcatenatedAlpha = true;
	private bool mUserPosition;

	public const int cRecycleTop = -2;
	public int AutoRecycleID;
	public int RecycleCounter;
	public F3DTracker RecycleRef;
	protected FRenderLayer mLastRenderLayer;
	public bool mRenderLayerDirty;
	private bool mUseRootMotion;
	protected bool RootPositionDirty;
	protected bool RootInitialPosSet;
	public FNode mMotionParentRef;
	public bool NoRenderLayerSharing;
	public float ExtendClippingMarginTop;
	public float ExtendClippingMarginBottom;
	public float ExtendClippingMarginLeft;
	public float ExtendClippingMarginRight;
	public bool IsCurrentSelectionNodeItem;
	public int mInValidationCounter;
	public float RootMotionBakedRotation;
	public bool NestedClipping;
	private bool mClippingDepthUpdatedLastFrame;
	private bool mExtentsCalculatedLastFrame;
	private bool mClippingSteadyLastFrame;
	private int childGuid;

	public List<RLTracking> mRenderLayerTracking = new List<RLTracking>();
	protected Vector3 mLastRootMotionPosition = Vector3.zero;
	public int mBadTextureFrame = -1;
	protected float mLastConcatAlpha = 1f;
	public Vector3 RootMotionLastRenderCentering = Vector3.zero;
	public Vector2 RootMotionLastRenderScale = Vector2.one;
	public FMatrix RootMotionUpdateFMatrix = new FMatrix();
	private FNode[] mScratchNode4 = new FNode[4];

	public static bool RootMotionEnabled = false;

	public FNode () : this(string.Empty)
	{
	}

	public FNode (string name)
	{
		Name = name;

		mEntityActionList = new FEntityActionList(this);
		
		mDepth = 0;
		
		mPosition = new Vector2(0,0);

		ScaleX = 1.0f;
		ScaleY = 1.0f;

		SetRotation(0);
		SkewX = 0;
		SkewY = 0;

		mSortZ = 0;

		mAlpha = 1;
		mConcatenatedAlpha = 1;
		AlphaIsDirty = false;

		mColor = Color.white;
		mConcatenatedColor = Color.white;
		mAdditiveTintColor = FUtil.TransparentBlack;

		mMatrix = new FMatrix();
		mConcatenatedMatrix = new FMatrix();
		MatrixIsDirty = false;
	}

	public bool UseConcatenatedColor {
		get { return mUseConcatenatedColor; }
		set { mUseConcatenatedColor = value; }
	}

	public bool Modal { get; protected set; }

	public bool HasParent {
		get { return Parent != null; }
	}

	public virtual void HandleKeyEvent (float deltaTime, FKeyEvent e)
	{
	}

	public virtual void HandleScrollWheelEvent (float deltaTime, FScrollWheelEvent e)
	{
	}

	public virtual void HandleTextEntryEvent (float deltaTime, FTextEntryEvent e)
	{
	}

	public virtual void HandleTouchEvent(float deltaTime, FTouch t) {
	}

	public virtual void HandleGamepadEvent (float deltaTime, FGamepadEvent e)
	{
		
	}

	public List<FNode> ConstraintChildren {
		get { return mConstraintChildren; }
	}

	#region FInputHandlerInterface Properties
	public virtual string InputHandlerName {
		get {
			return this.Name != null ? this.Name : "UNNAMED-NODE";
		}
	}
	#pragma warning restore 659
	#endregion

	public Rect Extents {
		get {
			if (InteralExtentsMode) {
				return InternalExtents;
			} else {
				if (Dirty) {
					ResizeConstraintsInGraph();
				}
				return _mExtentsDoNotCallDirectly;
			}
		}
	}

	private Rect InternalExtents {
		get {
			if (Dirty) {
				SafeUpdateConstraints();
			}
			return _mExtentsDoNotCallDirectly;
		}
	}
	
	//override if you support these concepts
	public virtual float Width {
		set { }
        get { return 0; }
	}
	
	public virtual float Height {
		set { }
        get { return 0; }
	}

	public bool UseChildExtents {
		get { return mUseChildExtents; }
		set { mUseChildExtents = value; }
	}


	
	public string DebugName {
		get { return Name; }
	}

	public string Name { get; set; }
	
	public bool Visible {
		get { return mVisible; }
		set {
			if (mVisible != value) {
				mVisible = value;
				AlphaIsDirty = true;
				if (!mVisible) {
					mChangedToInvis = true;
				}
				if (mVisible) {
                     MatrixIsDirty = true;
				}
			}
		}
	}

	public void SetVisibleRecursive(bool value)
	{
		if (mVisible != value) {
			mVisible = value;
			AlphaIsDirty = true;
			if (!mVisible) {
				mChangedToInvis = true;
			}
		}

		int count = mChildNodes.Count;
		for(int i = 0; i < count; ++i) {
			mChildNodes[i].SetVisibleRecursive(value);
		}
	}

	public Vector2 Position {
		get { SafeUpdateConstraints(); return mPosition; }
		set {
			if (!InteralExtentsMode) {
				UserPosition = true;
			}
			if (mPosition != value) {
				mPosition = value;
				if (UseRootMotion) {
					MatrixIsDirty = true;
					RootPositionDirty = true;
				} else {
					MatrixIsDirty = true;
				}
			}
		}
	}
	
	public float x {
		get { SafeUpdateConstraints(); return mPosition.x; }
		set {
			if (!InteralExtentsMode) {
				UserPosition = true;
			}

			if (mPosition.x != value) {
				mPosition.x = value;
				MatrixIsDirty = true;
			}
		}
	}
	
	public float y {
		get { SafeUpdateConstraints(); return mPosition.y; }
		set {
			if (!InteralExtentsMode) {
				UserPosition = true;
			}

			if (mPosition.y != value) {
				mPosition.y = value;
				MatrixIsDirty = true;
			}
		}
	}

	public virtual float sortZ {
		get { return mSortZ; }
		set { mSortZ = value; }
	}
	
	public float ScaleX {
		get { return mScale.x; }
		set {
			if (mScale.x != value) {
				mScale.x = value;
				MatrixIsDirty = true;
			}
		}
	}
	
	public float ScaleY {
		get { return mScale.y; }
		set {
			if (mScale.y != value) {
				mScale.y = value;
				MatrixIsDirty = true;
			}
		}
	}
	
	public float Scale {
		get { return ScaleX; }
		set {
			if (mScale.x != value || mScale.y != value) {
				mScale.x = value;
				mScale.y = value;

				MatrixIsDirty = true;
			}
		}
	}
	
	public Vector2 ScaleVector {
		get { return mScale; }
		set {
			if (mScale != value) {
				mScale = value;

				MatrixIsDirty = true;
			}
		}
	}
	
	public float Rotation {
		get { return mRotation; }
		set { SetRotation(value); }
	}

	public void SetRotation(float value) {
		if(value > 360f) {
			value -= 360f;
		} if(value < -360f) {
			value += 360f;
		}
		if (mRotation != value) {
			MatrixIsDirty = true;
		}

		mRotation = value;
		mRotationSin = (float)Math.Sin(-value * 0.017453292f);
		mRotationCos = (float)Math.Cos(-value * 0.017453292f);
	}
	
	public float SkewX {
		get { return mSkewX; }
		set {
			if (mSkewX != value) {
				mSkewX = value;
				mSkewXTan = (float)Math.Tan(mSkewX * 0.017453292f);
				MatrixIsDirty = true;
			}
		}
	}
	
	public float SkewY {
		get { return mSkewY; }
		set {
			if (mSkewY != value) {
				mSkewY = value;
				mSkewYTan = (float)Math.Tan(mSkewY * 0.017453292f);
				MatrixIsDirty = true;
			}
		}
	}
	
	public bool MatrixIsDirty {
		get { return mMatrixIsDirty; }
		protected set {
			if (value) {
				DebugMeConditional ();
				mMatrixIsDirty = value;
			}
			mMatrixIsDirty = value;
		}
	}
	
	public bool AlphaIsDirty {
		get { return mAlphaIsDirty; }
		protected set { mAlphaIsDirty = value; }
	}
	
	public FNode Parent {
		get { return mParent; }
	}
	
	public int Depth {
		get { return mDepth; }
	}

	public bool OnStage {
		get { return mOnStage; }
	}
	
	public virtual FMatrix Matrix{
		get
		{
			return mMatrix;
		}
	}
	
	public virtual FMatrix ConcatenatedMatrix{
		get
		{
			return mConcatenatedMatrix;
		}
	}
	
	public virtual FMatrix InverseConcatenatedMatrix{
		get
		{
			if(!mNeedSpecialMatrices)
			{
				CreateSpecialMatrices();
			}
			
			return mInverseConcatenatedMatrix;
		}
	}


	public virtual FMatrix ScreenConcatenatedMatrix {
		get {
			if(!mNeedSpecialMatrices) {
				CreateSpecialMatrices();
			}
			
			return mScreenConcatenatedMatrix;
		}
	}
	
	public virtual FMatrix ScreenInverseConcatenatedMatrix{
		get
		{
			if(!mNeedSpecialMatrices)
			{
				CreateSpecialMatrices();
			}
			
			return mScreenInverseConcatenatedMatrix;
		}
	}
	
	public float Alpha {
		get { return mAlpha; }
		set { 
			float newValue = Math.Max(0, Math.Min(1, value));
			
			if (mAlpha != newValue) {
				mAlpha = newValue;
				AlphaIsDirty = true;
			}
		}
	}

	public float ConcatenatedAlpha {
		get { return mConcatenatedAlpha; }
	}

	public virtual Color Color {
		get { return mColor; }
		set {
			if (mColor != value) {
				mColor = value;
				AlphaIsDirty = true;
			}
		}
	}

	public Color ConcatenatedColor {
		get { return mConcatenatedColor; }
	}

	public FStage Stage {
		get { return mStage; }
		set { mStage = value; }
	}

	public bool ShouldSortByZ {
		get { return mShouldSortByZ; }
	}

	public virtual Color AdditiveTintColor {
		get { return mAdditiveTintColor; }
		set { if (mAdditiveTintColor != value) { mAdditiveTintColor = value; AlphaIsDirty = true; }}
	}

	public virtual Color ConcatenatedAdditiveTintColor {
		get {
			return mParent == null ? AdditiveTintColor : AdditiveTintColor + mParent.ConcatenatedAdditiveTintColor;
		}
	}

	public FEntityActionList EntityActionList {
		get {
			return mEntityActionList;
		}
	}

	public bool ClipToExtents { get; set; }

	public bool WantsFocus { get; set; }

	public List<FNode> TabOrder { get; set; }
	
	public void SetShouldSortByZ(bool value) {
        if (mShouldSortByZ != value) {
            mShouldSortByZ = value;
            if (mShouldSortByZ && mOnStage) {
                Futile.Instance.AddSignalUpdate(HandleUpdate);
            } else if (!mShouldSortByZ && mOnStage) {
                Futile.Instance.RemoveSignalUpdate(HandleUpdate);
            }
        }
    }

	public bool SnapPosition {
		get { return mSnapPosition; }
	}

	public bool Dirty {
		get { return mDirty; }
	}

	public bool DebugMe {
		get { return mDebugMe; }
		set { mDebugMe = value;}
	}

	private bool UserPosition {
		get { return mUserPosition; }
		set { mUserPosition = value; }
	}

	public bool SepiaUnder { get; set; }

	public bool UseRootMotion {
		get { return mUseRootMotion && !mMaking3D; }
		set { mUseRootMotion = value; }
	}

	public void SetSnapPosition(bool value) {
		if (mSnapPosition != value) {
			mSnapPosition = value;
			MatrixIsDirty = true;
		}
		if (!value) {
			int count = mChildNodes.Count;
			for(int i = 0; i < count; ++i) {
				mChildNodes[i].SetSnapPosition(false);
			}
		}
	}
	
	protected void CreateSpecialMatrices()
	{
		mNeedSpecialMatrices = true;
		mInverseConcatenatedMatrix = new FMatrix();
		mScreenConcatenatedMatrix = new FMatrix();
		mScreenInverseConcatenatedMatrix = new FMatrix();

		mInverseConcatenatedMatrix.InvertAndCopyValues(mConcatenatedMatrix);
		
		if(mStage == null)
		{
			mScreenConcatenatedMatrix.CopyValues(mConcatenatedMatrix);
		}
		else
		{
			mScreenConcatenatedMatrix.ConcatAndCopyValues(mConcatenatedMatrix, mStage.ScreenConcatenatedMatrix);
		}
		
		mScreenInverseConcatenatedMatrix.InvertAndCopyValues(mScreenConcatenatedMatrix);
	}
	
	public Vector2 ScreenToLocal(Vector2 screenVector)
	{
		float invScale = 1.0f / Futile.DisplayScale;

		float leftEdge = -Futile.Screen.OriginX * Futile.Screen.PixelWidth;
		float bottomEdge = -Futile.Screen.OriginY * Futile.Screen.PixelHeight;
		screenVector = new Vector2((screenVector.x + leftEdge) * invScale, (screenVector.y + bottomEdge) * invScale);

		return ScreenInverseConcatenatedMatrix.GetNewTransformedVector(screenVector);
	}

	public Vector2 LocalToStage(Vector2 localVector)
	{
		return mConcatenatedMatrix.GetNewTransformedVector(localVector);
	}

	public Vector2 StageToLocal(Vector2 globalVector)
	{
		return InverseConcatenatedMatrix.GetNewTransformedVector(globalVector);
	}
	
	public Vector2 LocalToGlobal(Vector2 localVector)
	{
		return ScreenConcatenatedMatrix.GetNewTransformedVector(localVector);
	}

	/// <summary>
	/// The box around this node's extents in the space of the clipping rects (screen points, origin bottom left, as
	/// Futile.StartRedraw takes them). Extents are in the parent's space, so the corners go through the parent's matrix.
	/// </summary>
	protected void CalculateExtentsInScreenSpace(out Vector2 min, out Vector2 max, bool clampToScreen)
	{
		Rect extents = Extents;
		min = new Vector2(float.MaxValue, float.MaxValue);
		max = new Vector2(float.MinValue, float.MinValue);
		for (int i = 0; i < 4; i++) {
			Vector2 corner = new Vector2((i & 1) == 0 ? extents.xMin : extents.xMax, (i & 2) == 0 ? extents.yMin : extents.yMax);
			if (mParent != null) {
				corner = mParent.LocalToGlobal(corner);
			}
			corner.x += Futile.Screen.OriginX * Futile.Screen.Width;
			corner.y += Futile.Screen.OriginY * Futile.Screen.Height;
			min = new Vector2(Math.Min(min.x, corner.x), Math.Min(min.y, corner.y));
			max = new Vector2(Math.Max(max.x, corner.x), Math.Max(max.y, corner.y));
		}
		if (clampToScreen) {
			min = new Vector2(Math.Min(Math.Max(min.x, 0f), Futile.Screen.Width), Math.Min(Math.Max(min.y, 0f), Futile.Screen.Height));
			max = new Vector2(Math.Min(Math.Max(max.x, 0f), Futile.Screen.Width), Math.Min(Math.Max(max.y, 0f), Futile.Screen.Height));
		}
	}

	public Vector2 LocalToScreen(Vector2 localVector)
	{
		Vector2 globalVector = LocalToGlobal(localVector);
		return Futile.GlobalPosToScreen(globalVector);
	}
	
	public Vector2 GlobalToLocal(Vector2 globalVector)
	{
		return ScreenInverseConcatenatedMatrix.GetNewTransformedVector(globalVector);
	}
	
	public Vector2 LocalToLocal(FNode otherNode, Vector2 otherVector)
	{
		return GlobalToLocal(otherNode.LocalToGlobal(otherVector));
	}

	public void DebugMeConditional() {
	}
	
	public void UpdateMatrix() {
		if (MatrixIsDirty) {
			MatrixIsDirty = false;
			
			mMatrix.SetScaleSkewRotateT(mPosition.x, mPosition.y, ScaleX, ScaleY, mSkewXTan, mSkewYTan, mRotationSin, mRotationCos);
			
			if(mParent != null) {
				mConcatenatedMatrix.ConcatAndCopyValues(mMatrix, mParent.ConcatenatedMatrix);
			} else {
				mConcatenatedMatrix.CopyValues(mMatrix);
			}
			
			if(mNeedSpecialMatrices) {
				mInverseConcatenatedMatrix.InvertAndCopyValues(mConcatenatedMatrix);
				if (mStage != null) {
					mScreenConcatenatedMatrix.ConcatAndCopyValues(mConcatenatedMatrix, mStage.ScreenConcatenatedMatrix);
				}
				
				mScreenInverseConcatenatedMatrix.InvertAndCopyValues(mScreenConcatenatedMatrix);
			}

			UpdateLocalMatrix();
		}
	}
	
	protected virtual void UpdateDepthMatrixAlpha(bool shouldForceDirty, bool shouldUpdateDepth)
	{
		if (shouldUpdateDepth) {
			if (mStage != null) {
				mDepth = mStage.NextNodeDepth++;
			} else {
				mDepth = 0;
			}
		}

		
		if(MatrixIsDirty || shouldForceDirty) { // update if child is being forced to update
			MatrixIsDirty = false;
			
			mMatrix.SetScaleSkewRotateT(mPosition.x, mPosition.y, ScaleX, ScaleY, mSkewXTan, mSkewYTan, mRotationSin, mRotationCos);
			
			if(mParent != null) {
				mConcatenatedMatrix.ConcatAndCopyValues(mMatrix, mParent.ConcatenatedMatrix);
			} else {
				mConcatenatedMatrix.CopyValues(mMatrix);
			}

			UpdateLocalMatrix();
		}
		
		if(mNeedSpecialMatrices) {
			mInverseConcatenatedMatrix.InvertAndCopyValues(mConcatenatedMatrix);
			
			if (mStage != null) {
				mScreenConcatenatedMatrix.ConcatAndCopyValues(mConcatenatedMatrix, mStage.ScreenConcatenatedMatrix);
			} else {
				mScreenConcatenatedMatrix.CopyValues(mConcatenatedMatrix);
			}
			mScreenInverseConcatenatedMatrix.InvertAndCopyValues(mScreenConcatenatedMatrix);
		}
		
		if(AlphaIsDirty || shouldForceDirty) {
			AlphaIsDirty = false;
			
			if (mUseConcatenatedAlpha) {
                mConcatenatedAlpha = mParent != null ? mParent.ConcatenatedAlpha * mAlpha : mAlpha;
			} else {
				mConcatenatedAlpha = mAlpha;
			}
			
			if (mUseConcatenatedColor) {
                mConcatenatedColor = mParent != null ? mParent.ConcatenatedColor * mColor : mColor;
			} else {
				mConcatenatedColor = mColor;
			}
		}
	}
	
	protected virtual void RecursiveUpdateDepthMatrixAlphaAndForceDirty(bool shouldForceDirty, bool shouldUpdateDepth) {
		UpdateDepthMatrixAlpha(shouldForceDirty, shouldUpdateDepth);
		MatrixIsDirty = true;
		AlphaIsDirty = true;
		int count = mChildNodes.Count;
		for (int i = 0; i < count; i++) {
			mChildNodes[i].RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty, shouldUpdateDepth);
		}
	}

	protected virtual void UpdateLocalMatrix() {
	}
	
	public virtual bool CanCull() {
		int count = mChildNodes.Count;
		for (int i = 0; i < count; ++i) {
			if (!mChildNodes[i].CanCull()) return false;
		}
		return true;
	}
	
	public virtual void DeferredRedraw(bool shouldForceDirty, bool parentMatrixDirty, bool shouldUpdateDepth) {
		RedrawInternal(shouldForceDirty, parentMatrixDirty, shouldUpdateDepth);
	}
	
	public virtual void Redraw(bool shouldForceDirty, bool parentMatrixDirty, bool shouldUpdateDepth) {
		if (mDeferRedraw) {
			mStage.DeferNodeRedraw(this);
			return;
		}
		
		RedrawInternal(shouldForceDirty, parentMatrixDirty, shouldUpdateDepth);
	}
	
	private void ClearTrackingRecursive() {
		ClearRenderLayerTracking();
        int count = mChildNodes.Count;
        for (int i = 0; i < count; ++i) {
            FNode child = mChildNodes[i];
            if (child != null) {
                child.ClearTrackingRecursive();
            }
        }
	}
	
	private void RedrawInternal(bool shouldForceDirty, bool parentMatrixDirty, bool shouldUpdateDepth)
	{
		bool isRooted = UseRootMotion;
		
		if (!Visible) {
			if (mChangedToInvis) {
				mChangedToInvis = false;
				ClearTrackingRecursive();
			}
			return;
		} else if (isRooted && FConfigCore.CullNodesX) {
			if(!MatrixIsDirty) {
				float width = Width;
				float x = ConcatenatedMatrix.tx;
				if (x + width < -2000 || x - width > 2000) {
					return;
				}
			}
		}

		int len = mChildNodes.Count;
		for (int i = 0; i < len; ++i) {
			if (mChildNodes[i].Dirty) {
				mChildNodes[i].ResizeConstraintsInGraph();
			}
		}

		Rect clippingRect;
		bool hasTopClipping = Futile.GetTopClippingRect(out clippingRect);

		bool isMatrixDirty = MatrixIsDirty || parentMatrixDirty;
		bool isAlphaDirty = AlphaIsDirty;
		RedrawPrep(shouldForceDirty, shouldUpdateDepth, isMatrixDirty, isAlphaDirty);

		//balance these checks differently depending on whether it's being rooted
		bool hadParentCulling = mParentClippingCashed;
		bool hadClippingCulling = CachedClippingInfo;

		bool checkForFacetChanges = true;
		if (FStage.HackOldMode) {
			checkForFacetChanges = false;
		}

		//a new matrix kills old caches below (as they depended on old matrix)
		if (parentMatrixDirty && !isRooted) {
			shouldForceDirty = true;
		}

        if (isMatrixDirty && isRooted) {
            RootPositionDirty = true;
        }

		bool matrixNeedingRootPositionUpdate = false;

		if (shouldForceDirty || isMatrixDirty || RootPositionDirty) {
			CachedClippingInfo = false;
			mParentClippingCashed = false;

			if (isMatrixDirty && checkForFacetChanges) {
				UpdateMatrix();
			} else if (isRooted && RootPositionDirty) {
				matrixNeedingRootPositionUpdate = true;
				MatrixIsDirty = true;
				UpdateMatrix();
			}
			
			mExtentsCalculatedLastFrame = false;
		} 

		if (isRooted && RootPositionDirty) {
			matrixNeedingRootPositionUpdate = true;
			MatrixIsDirty = true;
			UpdateMatrix();
		}

		if (isRooted && !RootInitialPosSet) {
			RootInitialPosSet = true;
		}

		if (isRooted && FConfigCore.CullNodesX) {
			float width = Width;
			float x = ConcatenatedMatrix.tx;
			if (x + width < -1000 || x - width > 1000) {
				return;
			}
		}
		
		bool sameClippingAsLastFrame = false;
		
		Vector2 min = new Vector2();
		Vector2 max = new Vector2();
		if (ClipToExtents || hasTopClipping) {
			if (hadClippingCulling && mExtentsCalculatedLastFrame) {
				sameClippingAsLastFrame = true;
			}
			
			if (!checkForFacetChanges || (!CachedClippingInfo && !sameClippingAsLastFrame && !mClippingSteadyLastFrame)) {
                if (isRooted && RootPositionDirty) {
                    MatrixIsDirty = true;
                    UpdateMatrix();
                }
                
                CalculateExtentsInScreenSpace(out min, out max, true);
                
                if (min == CachedMinClip && max == CachedMaxClip) {
                    mClippingSteadyLastFrame = true;
                }
                
                if (hasTopClipping && NestedClipping && FConfigCore.NestedClippingEnabled) {
                    Rect extentsRect = new Rect(min, (max - min));
                    Rect intersected = extentsRect.Intersect(clippingRect);
                    min = intersected.min;
                    max = intersected.max;
                }

                min.y += ExtendClippingMarginBottom;
                min.x += ExtendClippingMarginLeft;
                max.y += ExtendClippingMarginTop;
                max.x += ExtendClippingMarginRight;

                CachedClippingInfo = true;
                CachedMinClip = min;
                CachedMaxClip = max;
                
                mExtentsCalculatedLastFrame = true;
            } else {
                mClippingSteadyLastFrame = false; // must reset movement tracking for mClippingSteadyLastFrame as it will be recalculated
                
                min = CachedMinClip;
                max = CachedMaxClip;
                CachedClippingInfo = true;
                mExtentsCalculatedLastFrame = false;
            }
		}
		
		// if we got this far, we know that there is either no clipping or the node is on the screen

		if (hasTopClipping) {
			if (clippingRect.width < FMath.Epsilon || clippingRect.height < FMath.Epsilon) {
				if (!checkForFacetChanges || (!hadParentCulling && !mClippingDepthUpdatedLastFrame)) {
					RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty, shouldUpdateDepth);
					mParentClippingCashed = true;
					mClippingDepthUpdatedLastFrame = true;
				} else {
					mClippingDepthUpdatedLastFrame = false;
				}
				return;
			} else if (clippingRect.xMax < min.x || clippingRect.xMin > max.x || clippingRect.yMax < min.y || clippingRect.yMin > max.y) {
				if (!checkForFacetChanges || (!hadParentCulling && !mClippingDepthUpdatedLastFrame)) {
					RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty, shouldUpdateDepth);
					mParentClippingCashed = true;
					mClippingDepthUpdatedLastFrame = true;
				} else {
					mClippingDepthUpdatedLastFrame = false;
				}
				return;
			}
		}
		
		if (ClipToExtents) {
			Futile.StartRedraw(this, min.x, min.y, max.x, max.y);
		} else {
			Futile.StartRedraw(this);
		}
		
		if (isRooted) {
			if (RootMotionLastRenderScale.x == 0 || RootMotionLastRenderScale.y == 0) {
				Vector3 rootInitialScale = GetRootInitialScale();
				if (rootInitialScale.x > 0 && rootInitialScale.y > 0) {
					mRenderLayerDirty = true;
				}
			}
		}
		UpdateDepthMatrixAlpha(shouldForceDirty, shouldUpdateDepth);
		
		RedrawInternal(shouldForceDirty, shouldUpdateDepth, isMatrixDirty, isAlphaDirty);
		
		for (int i = 0; i < len; i++) {
			FNode child = mChildNodes[i];
			if (matrixNeedingRootPositionUpdate) {
				child.RootPositionDirty = true;
			}
			child.Redraw(shouldForceDirty || isAlphaDirty, isMatrixDirty, shouldUpdateDepth);
		}
		RootPositionDirty = false;
		
		Futile.StopRedraw(ClipToExtents);
	}

	public bool HasSameRecycleSignature(FNode other) {
		FNode list1 = this;
		FNode list2 = other;
		while((list1.AutoRecycleID == list2.AutoRecycleID) || ((list1.ManualRecycleID != -1) && (list1.ManualRecycleID == list2.ManualRecycleID))) {
			list1 = list1.Parent;
			list2 = list2.Parent;
			if ((list1 == null) && (list2 != null)) {
				return false;
			} else if ((list1 != null) && (list2 == null)) {
				return false;
			} else if ((list1 == null) && (list2 == null)) {
				return true;//all the way to the stage and its recycle signatures match 
			}
		}
		return false;
	}

	public bool HasSameRecycleSignature(List<int> recycleAddress) {
		UpdateRecycleAddress();
		if (RecycleAddress.Count != recycleAddress.Count) {
			return false;
		}
		for (int i = 0; i < RecycleAddress.Count; i++) {
			if (RecycleAddress[i] != recycleAddress[i]) {
				return false;
			}
		}
		return true;
	}

	private bool RecycleAddressDirty = true;
	public int ManualRecycleID = -1;
	public List<int> RecycleAddress = new List<int>();
	public void SetManualRecycleID(int id) {
		ManualRecycleID = id;
		RecycleAddressDirty = true;
		UpdateRecycleAddress();
	}

	public void UpdateRecycleAddress() {
		if (RecycleAddressDirty) {
			RecycleAddressDirty = false;
			RecycleAddress.Clear();
			FNode curNode = this;
			while (curNode != null) {
				if (curNode.ManualRecycleID == -2) {
					RecycleAddress.Add(1000);
					break;
				} else if (curNode.ManualRecycleID != -1) {
					RecycleAddress.Add(curNode.ManualRecycleID);
				} else {
					RecycleAddress.Add(curNode.AutoRecycleID);
				}
				curNode = curNode.Parent;
			}
		}
	}

	private static int mMake3DRenderOrder = 0;

	public GameObject Make3D (bool shouldForceDirty, bool shouldUpdateDepth, F3DTracker topMost = null, GameObject existingGO = null, bool checkForNullStage = false) {
		
		mMaking3D = true;
		
		if (mStage == null && checkForNullStage) {
			mMaking3D = false;
			return null;
		}
		
		UpdateDepthMatrixAlpha(true, true);
		if (topMost == null) {
			mMake3DRenderOrder = 0;
		}
		mMake3DRenderOrder += 1;
		mRenderOrder3D = mMake3DRenderOrder;

		GameObject containerGameObject = existingGO;
		if (containerGameObject == null) {
			containerGameObject = new GameObject("Make3D" + Name + (Visible ? "" : "_Invis"));
		}
		F3DTracker tracker = containerGameObject.GetOrCreateComponent<F3DTracker>();
		tracker.FutileDepth = mRenderOrder3D;
		if (topMost == null) {
			topMost = tracker;
		}
		tracker.TopTracker = topMost;
		topMost.RegisterDepth(mRenderOrder3D);
		topMost.RegisterTracker(tracker);

		UpdateRecycleAddress();
		tracker.SetRecycleAddress(RecycleAddress);

		if (this is FLabel) {
			topMost.RegisterLabel(this as FLabel);
		}

		int childCount = mChildNodes.Count;
		for (int i = 0; i < childCount; i++) {
			if (mChildNodes[i].Dirty) {
				mChildNodes[i].ResizeConstraintsInGraph();
			}
		}

		Rect clippingRect;
		bool hasTopClipping = Futile.GetTopClippingRect(out clippingRect);
		
		bool isMatrixDirty = MatrixIsDirty;
		bool isAlphaDirty = AlphaIsDirty;
		RedrawPrep(shouldForceDirty, shouldUpdateDepth, isMatrixDirty, isAlphaDirty);
		
		Vector2 min = new Vector2();
		Vector2 max = new Vector2();
		if (ClipToExtents || hasTopClipping) {
			CalculateExtentsInScreenSpace(out min, out max, true);
		}
		
		if (hasTopClipping) {
			if (clippingRect.width < FMath.Epsilon || clippingRect.height < FMath.Epsilon) {
				// clip width or height if they are close to zero (this can cause assert errors)
				RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty, shouldUpdateDepth);
				mMaking3D = false;
				return containerGameObject;
			} else if (clippingRect.xMax < min.x || clippingRect.xMin > max.x || clippingRect.yMax < min.y || clippingRect.yMin > max.y) {
				RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty, shouldUpdateDepth);
				mMaking3D = false;
				return containerGameObject;
			}
		}
		
		if (ClipToExtents) {
			Futile.StartRedraw(this, min.x, min.y, max.x, max.y);
		} else {
			Futile.StartRedraw(this);
		}
		
		RecycleRef = tracker;//needed for recycling to work
		Make3DInternal(tracker);
		
		for (int i = 0; i < childCount; i++) {
			FNode child = mChildNodes[i];//children are doing the recycling right now, not parents
			child.UpdateRecycleAddress();
			F3DTracker existingTracker = topMost.FindMatchingExistingTracker(child);
			GameObject existingChildObject = null;
			if (existingTracker != null) {
				existingChildObject = existingTracker.gameObject;
				topMost.Recycling(existingTracker);
			}
			GameObject childGO = child.Make3D(shouldForceDirty || isMatrixDirty || isAlphaDirty, shouldUpdateDepth, topMost, existingChildObject);
			if (childGO == null) {
				return null;
			}
			childGO.transform.parent = containerGameObject.transform;
			childGO.transform.position = Vector3.zero;
			childGO.transform.localScale = Vector3.one;
		}
		
		Futile.StopRedraw(ClipToExtents);
		
		if (!Visible) {
			containerGameObject.SetActive(false);
		}

		if (containerGameObject.transform.childCount == 0) {
			UnityEngine.Object.Destroy(containerGameObject); // No point wasting GO space
		}
		mMaking3D = false;
		return containerGameObject;
	}
	
	protected virtual GameObject Make3DInternal(F3DTracker tracker) {
		return null;
	}
	
	// this is the default redraw; sprites, buttons, etc. will be implemented differently
	public virtual void RedrawPrep(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty) {
	}
	public virtual void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty) {
	}

	public virtual void PopulateRenderLayer() {
	}

	public bool mMaking3D = false;

	public virtual void HandleAddedToStage () {
		if (!mOnStage) {
			mOnStage = true;
			if (Modal) {
				Futile.Instance.AddModalNode(this);
			}
			
			int length = mChildNodes.Count;
			for (int i = 0; i < length; i++) {
				FNode child = mChildNodes[i];
				child.Stage = mStage;
				child.HandleAddedToStage();
			}
			if (mShouldSortByZ && !mMaking3D) {
				Futile.Instance.AddSignalUpdate(HandleUpdate);
			}
			if (mEntityActionList.Count > 0 && !mMaking3D) {
				Futile.Instance.AddSignalUpdate(UpdateActions);
			}
			RecursiveUpdateDepthMatrixAlphaAndForceDirty(true, true);
		}
	}

	public virtual void HandleRemovedFromStage () {
		if (mOnStage) {
            mOnStage = false;
            int count = mChildNodes.Count;
            for (int i = 0; i < count; ++i) {
                FNode child = mChildNodes[i];
                child.HandleRemovedFromStage();
                child.Stage = null;
            }
            if (Modal) {
                Futile.Instance.RemoveModalNode(this);
            }
        }

        if (Futile.FocusNode == this) {
            Futile.ClearFocusNode();
		}
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.RemoveSignalUpdate(UpdateActions);
	}

	protected virtual void HandleUpdate () {
		if (SortByZ() && mStage != null) {
			mStage.HandleFacetsChanged();
		}
	}

    public virtual void HandleAddedToParent(FNode parent) {
		if (mParent != parent) {
			if (mParent != null) {
				mParent.RemoveChild(this);
			}
			mParent = parent;
			
			if (AnyParentHasSnapOff()) {
				SetSnapPosition(false);
			}
		}
	}
	
	public bool AnyParentHasSnapOff() {
		FNode tempNode = mParent;
		while (tempNode != null) {
			if (!tempNode.SnapPosition) {
				return true;
			}
			tempNode = tempNode.mParent;
		}
		
		return false;
	}

	public virtual void HandleRemovedFromParent() {
		mParent = null;
	}

	public virtual void AddToTabOrder(FNode node) {
		if (TabOrder == null) {
			TabOrder = new List<FNode>();
		}

		TabOrder.Add(node);
	}
	
	public virtual void ClearTabOrder() {
		if (TabOrder != null) {
			TabOrder.Clear();
		}
	}
	
	public virtual bool TabPrev() {
		if((TabOrder == null) || (TabOrder.Count == 0)) {
			return false;
		}

		if(Futile.FocusNode == null) {
			int currentIndex = TabOrder.Count - 1;
			Futile.SetFocusNode(TabOrder[currentIndex]);
			return true;
		}

		int minPossible = 0;
		int currentIndex2 = TabOrder.IndexOf(Futile.FocusNode);

		if(currentIndex2 <= minPossible) {
			Futile.ClearFocusNode();
			return true;
		}

		int newIndex = currentIndex2 - 1;
		
		Futile.SetFocusNode(TabOrder[newIndex]);
		
		return true;
	}
	
	public virtual bool TabNext() {
		if((TabOrder == null) || (TabOrder.Count == 0)) {
			return false;
		}

		if(Futile.FocusNode == null) {
			int currentIndex = 0;
			Futile.SetFocusNode(TabOrder[currentIndex]);
			return true;
		}

		int maxPossible = TabOrder.Count - 1;
		int currentIndex2 = TabOrder.IndexOf(Futile.FocusNode);
		
		if(currentIndex2 >= maxPossible) {
			Futile.ClearFocusNode();
			return true;
		}

		int newIndex = currentIndex2 + 1;
		
		Futile.SetFocusNode(TabOrder[newIndex]);
		return true;
	}
	
	public virtual void OnGetFocus() {
		Futile.Instance.AddSignalKeyInput(HandleKeyInput);
	}
	
	public virtual void OnLoseFocus() {
		Futile.Instance.RemoveSignalKeyInput(HandleKeyInput);
	}
	
	public virtual void HandleKeyInput(string input) {
		//final call from Futile to accept keyboard input while this node is the Futile.FocusNode
	}
	
	//removes this node from the stage, be it directly, or the parent of the stage, or a container on the stage, etc.
	public void RemoveFromStage () {
		if (mStage != null) {
			mStage.RemoveChild(this);
		}
	}
	
	public void Unparent () {
		if (mParent != null) {
			mParent.RemoveChild(this);
		}
	}

	/// <summary>
	/// Unparents immediately, not waiting for tween animation to complete.
	/// </summary>
	/// <param name="tween">Tween.</param>
	public void Unparent(AbstractGoTween tween) {
		if (mParent != null) {
			mParent.RemoveChild (this);
		}
	}
	
	public void MoveToTop () {
		if (mParent != null) {
			SetParent(mParent);
		}
	}
	
	public void MoveToBottom () {
		if (mParent != null) {
			mParent.AddChildAtIndex (this, 0);
		}
	}
	
	public void SetParent (FNode node, bool moveToBottom = false) {
		if (node != null && node != this) {
			node.AddChild(this);
			if (moveToBottom) {
				MoveToBottom();
			}
		}
	}
	
	public virtual void AddChild (FNode node) {
		if(node.mParent != null && node.mParent != this)
		{
			node.Unparent();
		}
		{
			int oldIndex = mChildNodes.IndexOf(node);
			
			if(oldIndex == -1)
			{
				node.HandleAddedToParent(this);
				mChildNodes.Add(node);

				if(mOnStage)
				{
					node.Stage = mStage;
					node.HandleAddedToStage();
				}
			}
			else if(oldIndex != mChildNodes.Count - 1)
			{
				mChildNodes.RemoveAt(oldIndex);
				mChildNodes.Add(node);

				if(mOnStage)
				{
					mStage.HandleFacetsChanged();
				}
			}

            //assign a local-only ID
            childGuid++;
            node.AutoRecycleID = childGuid;
		}
	}

    public bool AddChildBefore(FNode node, FNode referenceNode) {
        int newIndex = mChildNodes.IndexOf(referenceNode);
        if (newIndex < 0) {
            return false;
        }
        AddChildAtIndex(node, newIndex);
        return true;
    }

	public void AddChildAtIndex (FNode node, int newIndex) {
		if(node.mParent != null && node.mParent != this)
		{
			node.Unparent();
		}
		{
			int oldIndex = mChildNodes.IndexOf(node);
			
			if (newIndex > mChildNodes.Count) {
				newIndex = mChildNodes.Count;
			}
			
			if (oldIndex == newIndex) {
				return;
			}
			
			if(oldIndex == -1)
			{
				node.HandleAddedToParent(this);
				mChildNodes.Insert(newIndex, node);

				if(mOnStage)
				{
					node.Stage = mStage;
					node.HandleAddedToStage();
				}
			}
			else {
				mChildNodes.RemoveAt(oldIndex);
				if (oldIndex < newIndex) {
					mChildNodes.Insert(newIndex - 1, node);
				} else {
					mChildNodes.Insert(newIndex, node);
				}

				if(mOnStage)
				{
					mStage.HandleFacetsChanged();
				}
			}
			if (node.AutoRecycleID == -1) {
				node.AutoRecycleID = newIndex;
			}
		}
	}

    public virtual void RemoveChild(FNode node) {
        if ((node.mParent != null) && (node.mParent != this)) {
            return;
        }
        
        node.HandleRemovedFromParent();
        
        if (node.Stage != null) {
            node.Stage.mChildNodes.Remove(node);
        }
        
        if (mOnStage) {
            node.HandleRemovedFromStage();
            node.Stage = null;
            node.ClearTrackingRecursive();
        }
        
        mChildNodes.Remove(node);
    }


	public void RemoveChildren () {
		while (mChildNodes.Count > 0) {
			RemoveChild (mChildNodes [0]);
		}
	}

	public int GetChildCount () {
		return mChildNodes.Count;
	}

	public FNode GetChildAt (int childIndex) {
		return mChildNodes [childIndex];
	}

	protected static int ZComparison (FNode a, FNode b) {
		float val = a.sortZ - b.sortZ;
		return val < 0 ? -1 : val > 0 ? 1 : 0;
	}

	protected bool SortByZ () {
		mChildNodes.InsertionSort(ZComparison);
		
		int hashCode = 269;
		int len = mChildNodes.Count;
		for(int i = 0; i < len; i++) {
			hashCode = hashCode * 17 + mChildNodes[i].GetHashCode();
		}
		
		bool returnVal = (hashCode != mOldChildNodesHash);
		mOldChildNodesHash = hashCode;
		
		return returnVal;
	}
	
	public virtual void Invalidate() {
	}

	protected virtual bool HasConstraintError() {
		bool noConstraints = HasParent && !HasConstraints();
		if (noConstraints) {
			return true;
		}
		return false;
	}
	
	public virtual void MarkDirty() {
		mDirty = true;
	}
	
	public virtual void MarkDirtyRecursive() {
		// Multiple paths can cause similar subnodes to get marked dirty redundantly.
		// Lack of sophistication means it does this repeatedly and greatly hurts
		// performance. There are three basic solutions to try: 1) hashset per graph
		// processed. 2) keep a processed count (plus skip count) per node, and reset
		// it when incrementing it. 3) As recursion traverses up, flag all subnodes
		// with an "in progress" inverse flag. Option two seems like a major kludge.
		// Storing stacks as recursion goes down for processing on the way up is
		// redundant for many cases (i.e. multiple paths to the same node). Option 1
		// should be effective and not too hard to implement.
		MarkDirtyQueue.Clear();
		MarkDirtyVisited.Clear();
		MarkDirtyQueue.Enqueue(this);
		while (MarkDirtyQueue.Count > 0) {
			FNode node = MarkDirtyQueue.Dequeue();
			if (!MarkDirtyVisited.Add(node)) {
				continue;
			}
			if (node.HasConstraintChildren()) {
				List<FNode> nodes = node.ConstraintChildren;
				for (int i = 0; i < nodes.Count; ++i) {
					MarkDirtyQueue.Enqueue(nodes[i]);
				}
			}
			node.mDirty = true;
		}
	}

	public void ClearPosition() {
		mUserPosition = false;
		MarkDirty();
	}

	public virtual void ClearPositionRecursive() {
		mUserPosition = false;
		MarkDirty();
		int count = mChildNodes.Count;
		for(int i = 0; i < count; ++i) {
			if(mChildNodes[i] != null) {
				mChildNodes [i].ClearPositionRecursive ();
			}
		}
	}
	
	public virtual void ResizeConstraintsInGraph() {
        InternalUpdateConstraints();
	}
	
	protected void SafeUpdateConstraints() {
		InternalUpdateConstraints();
	}
	
	private void InternalUpdateConstraints() {
		if (mDirty) {
			Vector3 position = mPosition;
			mDirty = false;
			if (mLeftConstraint != null && mLeftConstraint.Constraint != null &&
			    mLeftConstraint.Constraint.mDirty) {
				mLeftConstraint.Constraint.InternalUpdateConstraints();
			}
			if (mRightConstraint != null && mRightConstraint.Constraint != null &&
			    mRightConstraint.Constraint.mDirty) {
				mRightConstraint.Constraint.InternalUpdateConstraints();
			}
			if (mTopConstraint != null && mTopConstraint.Constraint != null &&
			    mTopConstraint.Constraint.mDirty) {
				mTopConstraint.Constraint.InternalUpdateConstraints();
			}
			if (mBottomConstraint != null && mBottomConstraint.Constraint != null &&
			    mBottomConstraint.Constraint.mDirty) {
				mBottomConstraint.Constraint.InternalUpdateConstraints();
			}

			InteralExtentsMode = true;
			SelfResizeExtents();
			InteralExtentsMode = false;
			if (mUserPosition) {
				Position = position;
			}
		}
	}
	
	public virtual void SelfResizeExtents() {
		if (HasConstraints() && CalculateExtents()) {
			bool interalExtentsMode = InteralExtentsMode;
			Rect r1 = Extents;
			InteralExtentsMode = interalExtentsMode;
			Position = r1.center;
		}
	}

	protected Rect GetExtentsForSelfResizeOverload() {
		bool interalExtentsMode = InteralExtentsMode;
		Rect r1 = Extents;
		InteralExtentsMode = interalExtentsMode;
		return r1;
	}
	
	private static bool CheckNextNodeInConstraintGraphForCircularDependency(FNode node) {
		if (Ancestors.Contains(node)) {
			Ancestors.Push(node);
			return true;
		}
		
		int parentCount = 0;
		FNode[] parentNodes = node.mScratchNode4;
		System.Array.Clear(parentNodes, 0, parentNodes.Length);
		if(node.mLeftConstraint != null && node.mLeftConstraint.Constraint != null && !FastExists(parentNodes, node.mLeftConstraint.Constraint)) { parentNodes[parentCount++] = node.mLeftConstraint.Constraint; }
		if(node.mRightConstraint != null && node.mRightConstraint.Constraint != null && !FastExists(parentNodes, node.mRightConstraint.Constraint)) { parentNodes[parentCount++] = node.mRightConstraint.Constraint; }
		if(node.mTopConstraint != null && node.mTopConstraint.Constraint != null && !FastExists(parentNodes, node.mTopConstraint.Constraint)) { parentNodes[parentCount++] = node.mTopConstraint.Constraint; }
		if(node.mBottomConstraint != null && node.mBottomConstraint.Constraint != null && !FastExists(parentNodes, node.mBottomConstraint.Constraint)) { parentNodes[parentCount++] = node.mBottomConstraint.Constraint; }
		
		for(int i = 0; i < parentCount; i++) {
			Ancestors.Push (node);
			if (CheckNextNodeInConstraintGraphForCircularDependency (parentNodes[i])) return true;//even if this returns true, I still need to keep track of all the ancestors currently being cleared
			Ancestors.Pop ();
		}
		
		return false;
	}
	
	private static bool FastExists(FNode[] array, FNode node) {
		int len = array.Length;
		for(int i = 0; i < len; i++) {
			if(array[i] == node) return true;
		}
		return false;
	}

	public static bool DoesConstraintGraphHaveACircularDependency(FNode originalNodeBeingConstrained) {
		Ancestors.Clear();//Clear out any old junk
		bool result = CheckNextNodeInConstraintGraphForCircularDependency(originalNodeBeingConstrained);
		
		string circularGraph = string.Empty;
		if (result == true) {
			FNode[] list = Ancestors.ToArray();
			for(int i = 0; i < list.Length; i++) {
				if(i > 0) {
					circularGraph += " <- ";
				}
				circularGraph += list[i].Name;
			}
		}

		return result;
	}
	
	private static Queue<FNode> MarkDirtyQueue = new Queue<FNode>();
	private static HashSet<FNode> MarkDirtyVisited = new HashSet<FNode>();

	private void AddConstraintInternal(Constraint side, FNode refNode, Sides refSide, float offset = 0) {
		if (refNode != null) {
			
			Invalidate ();

			switch (side) {
			case Constraint.Left:
					if (mLeftConstraint != null) {
						FNode prevNode = mLeftConstraint.Constraint;
						mLeftConstraint.Constraint = refNode;
						mLeftConstraint.ConstraintSide = refSide;
						mLeftConstraint.ConstraintOffset = offset;


						if (prevNode != refNode) { 
							refNode.AddConstraintChild (this);

							//first check if there's no dependency
							if (!HasConstraint (prevNode)) {
								prevNode.ConstraintChildren.Remove (this);					
							}
						}

					} else {
						mLeftConstraint = new FConstraint (Sides.Left, refNode, refSide, offset);
						refNode.AddConstraintChild (this);
					}
				break;
				case Constraint.Right:
					if (mRightConstraint != null) {
						FNode prevNode = mRightConstraint.Constraint;
						mRightConstraint.Constraint = refNode;
						mRightConstraint.ConstraintSide = refSide;
						mRightConstraint.ConstraintOffset = offset;


						if (prevNode != refNode) { 
							refNode.AddConstraintChild (this);
							
							//first check if there's no dependency
							if (!HasConstraint (prevNode)) {
								prevNode.ConstraintChildren.Remove (this);					
							}
						}

					} else {
						mRightConstraint = new FConstraint (Sides.Right, refNode, refSide, offset);
						refNode.AddConstraintChild (this);
					}
							
				break;
				case Constraint.Top:
					if (mTopConstraint != null) {
						FNode prevNode = mTopConstraint.Constraint;
						mTopConstraint.Constraint = refNode;
						mTopConstraint.ConstraintSide = refSide;
						mTopConstraint.ConstraintOffset = offset;


						if (prevNode != refNode) { 
							refNode.AddConstraintChild (this);
							
							//first check if there's no dependency
							if (!HasConstraint (prevNode)) {
								prevNode.ConstraintChildren.Remove (this);					
							}
						}
					} else {
						mTopConstraint = new FConstraint (Sides.Top, refNode, refSide, offset);
						refNode.AddConstraintChild (this);
					}
				break;
				case Constraint.Bottom:
					if (mBottomConstraint != null) {
						FNode prevNode = mBottomConstraint.Constraint;
						mBottomConstraint.Constraint = refNode;
						mBottomConstraint.ConstraintSide = refSide;
						mBottomConstraint.ConstraintOffset = offset;


						if (prevNode != refNode) { 
							refNode.AddConstraintChild (this);
							
							//first check if there's no dependency
							if (!HasConstraint (prevNode)) {
								prevNode.ConstraintChildren.Remove (this);					
							}
						}
					} else {
						mBottomConstraint = new FConstraint (Sides.Bottom, refNode, refSide, offset);
						refNode.AddConstraintChild (this);
					}
				break;
			}


		}
	}
	
	//This node is going to fill through, or just be inside of, the node provided unless offsets are applied
	public void ExpandToFill(FNode nodeToFill, Vector2 additionalSize) {
		ExpandToFill(nodeToFill, additionalSize.x, additionalSize.y);
	}
	public void ExpandToFill (FNode nodeToFill, float additionalWidth = 0, float additionalHeight = 0) {
		AddConstraintInternal(Constraint.Left, nodeToFill, Sides.Left, -additionalWidth);
		AddConstraintInternal(Constraint.Right, nodeToFill, Sides.Right, additionalWidth);
		AddConstraintInternal(Constraint.Top, nodeToFill, Sides.Top, additionalHeight);
		AddConstraintInternal(Constraint.Bottom, nodeToFill, Sides.Bottom, -additionalHeight);
		
		DoesConstraintGraphHaveACircularDependency(this);
		
		MarkDirtyRecursive();
	}

	public void DockInside (FNode refNode, InnerDock type, Vector2 size, Vector2 offset) {
		DockInside(refNode, type, size.x, size.y, offset.x, offset.y);
	}
	public void DockInside (FNode refNode, InnerDock type, Vector2 size, float xOffset = 0, float yOffset = 0) {
		DockInside(refNode, type, size.x, size.y, xOffset, yOffset);
	}
	public void DockInside (FNode refNode, InnerDock type, float width, float height, Vector2 offset) {
		DockInside(refNode, type, width, height, offset.x, offset.y);
	}
	public void DockInside (FNode refNode, InnerDock type, float width, float height, float xOffset = 0, float yOffset = 0) {
		
		switch (type) {
			case InnerDock.TopLeft: //Inside, above left
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
			break;
			case InnerDock.Top: //Inside, above center
				AddConstraintInternal(Constraint.Left, refNode, Sides.CenterX, -width * 0.5f + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.CenterX, width * 0.5f + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
			break;
			case InnerDock.TopRight: //Inside, above right
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
			break;
			case InnerDock.Left: //Inside, center left
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height * 0.5f + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height * 0.5f + yOffset);
			break;
			case InnerDock.Center: //Inside, center
				AddConstraintInternal(Constraint.Left, refNode, Sides.CenterX, -width * 0.5f + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.CenterX, width * 0.5f + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height * 0.5f + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height * 0.5f + yOffset);
			break;
			case InnerDock.Right: //Inside, center right
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height * 0.5f + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height * 0.5f + yOffset);
			break;
			case InnerDock.BottomLeft: //Inside, below left
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
			break;
			case InnerDock.Bottom: //Inside, below center
				AddConstraintInternal(Constraint.Left, refNode, Sides.CenterX, -width * 0.5f + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.CenterX, width * 0.5f + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
			break;
			case InnerDock.BottomRight: //Inside, below right
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
			break;
		}
		
		DoesConstraintGraphHaveACircularDependency(this);
		
		MarkDirtyRecursive();
	}
	
	public void DockInsideVerticalExpandHorizontal (FNode refNode, InnerDock type, float height, float leftMargin, float rightMargin, float yOffset) {
		switch (type) {
			case InnerDock.TopLeft: //Inside, above expand horizontal
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
			break;
			case InnerDock.Top: //Inside, above expand
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
			break;
			case InnerDock.TopRight: //Inside, above expand horizontal
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
			break;
			case InnerDock.Left: //Inside, center expand horizontal
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height * 0.5f + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height * 0.5f + yOffset);
			break;
			case InnerDock.Center: //Inside, center expand
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height * 0.5f + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height * 0.5f + yOffset);
			break;
			case InnerDock.Right: //Inside, center expand horizontal
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height * 0.5f + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height * 0.5f + yOffset);
			break;
			case InnerDock.BottomLeft: //Inside, below expand horizontal
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
			break;
			case InnerDock.Bottom: //Inside, below expand
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
			break;
			case InnerDock.BottomRight: //Inside, below expand horizontal
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
			break;
		}
		
		AddConstraintInternal(Constraint.Left, refNode, Sides.Left, leftMargin);
		AddConstraintInternal(Constraint.Right, refNode, Sides.Right, -rightMargin);
	}
	
	public void DockOutside (FNode refNode, OuterDock type, Vector2 size, Vector2 offset) {
		DockOutside(refNode, type, size.x, size.y, offset.x, offset.y);
	}
	
	public void DockOutside (FNode refNode, OuterDock type, Vector2 size, float xOffset = 0, float yOffset = 0) {
		DockOutside(refNode, type, size.x, size.y, xOffset, yOffset);
	}
	
	public void DockOutside (FNode refNode, OuterDock type, float width, float height, Vector2 offset) {
		DockOutside(refNode, type, width, height, offset.x, offset.y);
	}
	
	public void DockOutside (FNode refNode, OuterDock type, float width, float height, float xOffset = 0, float yOffset = 0) {
		switch (type) {
			case OuterDock.TopLeft: //Outside, above left
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, height + yOffset);
			break;
			case OuterDock.Top: //Outside, above center
				AddConstraintInternal(Constraint.Left, refNode, Sides.CenterX, -width * 0.5f + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.CenterX, width * 0.5f + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, height + yOffset);
			break;
			case OuterDock.TopAlignLeft: //Outside, above left
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, height + yOffset);
			break;
			case OuterDock.TopAlignRight: //Outside, above right
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, height + yOffset);
			break;
			case OuterDock.TopRight: //Outside, above-right
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, height + yOffset);
			break;
			case OuterDock.Left: //Outside, center left
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height * 0.5f + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height * 0.5f + yOffset);
			break;
			case OuterDock.LeftAlignTop: //Outside, center left
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
			break;
			case OuterDock.LeftAlignBottom: //Outside, center left
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
			break;
			case OuterDock.Right: //Outside, center right
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.CenterY, -height * 0.5f + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.CenterY, height * 0.5f + yOffset);
			break;
			case OuterDock.RightAlignTop: //Outside, above-right
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Top, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Top, yOffset);
			break;
			case OuterDock.RightAlignBottom: //Outside, above-right
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, height + yOffset);
			break;
			case OuterDock.BottomLeft: //Outside, below left
				AddConstraintInternal(Constraint.Left, refNode, Sides.Left, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, yOffset);
			break;
			case OuterDock.Bottom: //Outside, bottom center
				AddConstraintInternal(Constraint.Left, refNode, Sides.CenterX, -width * 0.5f + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.CenterX, width * 0.5f + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, yOffset);
			break;
			case OuterDock.BottomAlignLeft: //Outside, bottom left
				AddConstraintInternal(Constraint.Left, refNode,  Sides.Left, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Left, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, yOffset);
			break;
			case OuterDock.BottomAlignRight: //Outside, above right
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, -width + xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, yOffset);
			break;
			case OuterDock.BottomRight: //Outside, below right
				AddConstraintInternal(Constraint.Left, refNode, Sides.Right, xOffset);
				AddConstraintInternal(Constraint.Right, refNode, Sides.Right, width + xOffset);
				AddConstraintInternal(Constraint.Bottom, refNode, Sides.Bottom, -height + yOffset);
				AddConstraintInternal(Constraint.Top, refNode, Sides.Bottom, yOffset);
			break;
			
		}
		
		DoesConstraintGraphHaveACircularDependency(this);
		
		MarkDirtyRecursive();
	}
	
	public Sides GetSideFromHorizSide(HorizSide hs) {
		if (hs == HorizSide.Left) {
			return Sides.Left;
		} else if (hs == HorizSide.Right) {
			return Sides.Right;
		} else if (hs == HorizSide.CenterX) {
			return Sides.CenterX;
		}
		return Sides.CenterX;
	}
	
	public Sides GetSideFromVertSide(VertSide vs) {
		if (vs == VertSide.Bottom) {
			return Sides.Bottom;
		} else if (vs == VertSide.Top) {
			return Sides.Top;
		} else if (vs == VertSide.CenterY) {
			return Sides.CenterY;
		}
		return Sides.CenterY;
	}
	
	public void DockCustom (FNode leftRefNode, HorizSide leftRefSide, FNode rightRefNode, HorizSide rightRefSide, FNode topRefNode, VertSide topRefSide, FNode bottomRefNode, VertSide bottomRefSide) {
		DockCustom (leftRefNode, leftRefSide, 0, rightRefNode, rightRefSide, 0, topRefNode, topRefSide, 0, bottomRefNode, bottomRefSide, 0);
	}
	
	public void DockCustom (FNode leftRefNode, HorizSide leftRefSide, float leftRefOffset, FNode rightRefNode, HorizSide rightRefSide, float rightRefOffset, FNode topRefNode, VertSide topRefSide, float topRefOffset, FNode bottomRefNode, VertSide bottomRefSide, float bottomRefOffset = 0) {
		Sides leftSide = GetSideFromHorizSide (leftRefSide);
		Sides rightSide = GetSideFromHorizSide (rightRefSide);
		Sides topSide = GetSideFromVertSide (topRefSide);
		Sides bottomSide = GetSideFromVertSide (bottomRefSide);
		
		AddConstraintInternal(Constraint.Left, leftRefNode, leftSide, leftRefOffset);
		AddConstraintInternal(Constraint.Right, rightRefNode, rightSide, rightRefOffset);
		AddConstraintInternal(Constraint.Top, topRefNode, topSide, topRefOffset);
		AddConstraintInternal(Constraint.Bottom, bottomRefNode, bottomSide, bottomRefOffset);
		
		DoesConstraintGraphHaveACircularDependency(this);
		
		MarkDirtyRecursive();
	}
	
	public bool HasConstraints() {
		return mLeftConstraint != null && mLeftConstraint.Constraint != null &&
		       mRightConstraint != null && mRightConstraint.Constraint != null &&
		       mTopConstraint != null && mTopConstraint.Constraint != null &&
		       mBottomConstraint != null && mBottomConstraint.Constraint != null;
	}

	public bool HasConstraint(FNode node) {
		if (mLeftConstraint != null && mLeftConstraint.Constraint == node) {
			return true;
		}

		if (mRightConstraint != null && mRightConstraint.Constraint == node) {
			return true;
		}

		if (mTopConstraint != null && mTopConstraint.Constraint == node) {
			return true;
		}

		if (mBottomConstraint != null && mBottomConstraint.Constraint == node) {
			return true;
		}

		return false;
	}

	protected List<FNode> mConstraintChildren = new List<FNode>();
	public bool HasConstraintChildren() {
		return mConstraintChildren.Count > 0;
	}

	public void AddConstraintChild(FNode child) {
		if(!mConstraintChildren.Contains(child))
			mConstraintChildren.Add(child);
	}
	
	public void RemoveConstraints() {
		if (mLeftConstraint != null && mLeftConstraint.Constraint != null) {
			mLeftConstraint.Constraint.ConstraintChildren.Remove (this);
		}

		if (mRightConstraint != null && mRightConstraint.Constraint != null) {
			mRightConstraint.Constraint.ConstraintChildren.Remove (this);
		}

		if (mTopConstraint != null && mTopConstraint.Constraint != null) {
			mTopConstraint.Constraint.ConstraintChildren.Remove (this);
		}

		if (mBottomConstraint != null && mBottomConstraint.Constraint != null) {
			mBottomConstraint.Constraint.ConstraintChildren.Remove (this);
		}

		mLeftConstraint = null;
		mRightConstraint = null;
		mTopConstraint = null;
		mBottomConstraint = null;
	}
	
	public float GetExtent(Sides side) {
		// NOTE: For now attaching to non constrained sides isn't a good idea.
		//       This could lead to circular constraints.
		Rect extents = Extents;
		switch (side) {
			case Sides.Left: {
				return extents.xMin;
			}
			case Sides.Right: {
				return extents.xMax;
			}
			case Sides.Top: {
				return extents.yMax;
			}
			case Sides.Bottom: {
				return extents.yMin;
			}
			case Sides.CenterX: {
				return extents.center.x;
			}
			case Sides.CenterY: {
				return extents.center.y;
			}
		}
		return 0;
	}
	
	public virtual bool CalculateExtents() {
		if (mLeftConstraint == null || mLeftConstraint.Constraint == null || mLeftConstraint.Side != Sides.Left) {
			return false;
		}
		
		if (mRightConstraint == null || mRightConstraint.Constraint == null || mRightConstraint.Side != Sides.Right) {
			return false;
		}
		if (mTopConstraint == null || mTopConstraint.Constraint == null || mTopConstraint.Side != Sides.Top) {
			return false;
		}
		
		if (mBottomConstraint == null || mBottomConstraint.Constraint == null || mBottomConstraint.Side != Sides.Bottom) {
			return false;
		}
		
		bool interalExtentsMode = mLeftConstraint.Constraint.InteralExtentsMode;
		if (InteralExtentsMode) {
			mLeftConstraint.Constraint.InteralExtentsMode = true;
		}
		float leftOffset = mLeftConstraint.Constraint.GetExtent(mLeftConstraint.ConstraintSide);
		if (mLeftConstraint.Constraint == mParent) {
			float pos = mLeftConstraint.Constraint.Position.x;
			leftOffset -= pos;
			if (!(mLeftConstraint.Constraint is FUICollider) || !(this is FUITooltip.FUITooltipNode)) {
				float posMine = mLeftConstraint.Constraint.GetExtent(Sides.CenterX);
				float posOffset = pos - posMine;
				leftOffset += posOffset;
			}
		}
		leftOffset += mLeftConstraint.ConstraintOffset;
		mLeftConstraint.Constraint.InteralExtentsMode = interalExtentsMode;
		
		interalExtentsMode = mRightConstraint.Constraint.InteralExtentsMode;
		if (InteralExtentsMode) {
			mRightConstraint.Constraint.InteralExtentsMode = true;
		}
		float rightOffset = mRightConstraint.Constraint.GetExtent(mRightConstraint.ConstraintSide);
		if (mRightConstraint.Constraint == mParent) {
			float pos = mRightConstraint.Constraint.Position.x;
			rightOffset -= pos;
			if (!(mRightConstraint.Constraint is FUICollider) || !(this is FUITooltip.FUITooltipNode)) {
				float posMine = mRightConstraint.Constraint.GetExtent(Sides.CenterX);
				float posOffset = pos - posMine;
				rightOffset += posOffset;
			}
		}
		rightOffset += mRightConstraint.ConstraintOffset;
		mRightConstraint.Constraint.InteralExtentsMode = interalExtentsMode;
		
		interalExtentsMode = mTopConstraint.Constraint.InteralExtentsMode;
		if (InteralExtentsMode) {
			mTopConstraint.Constraint.InteralExtentsMode = true;
		}
		float topOffset = mTopConstraint.Constraint.GetExtent(mTopConstraint.ConstraintSide);
		if (mTopConstraint.Constraint == mParent) {
			float pos = mTopConstraint.Constraint.Position.y;
			topOffset -= pos;
			if (!(mTopConstraint.Constraint is FUICollider) || !(this is FUITooltip.FUITooltipNode)) {
				float posMine = mTopConstraint.Constraint.GetExtent(Sides.CenterY);
				float posOffset = pos - posMine;
				topOffset += posOffset;
			}
		}
		topOffset += mTopConstraint.ConstraintOffset;
		mTopConstraint.Constraint.InteralExtentsMode = interalExtentsMode;
		
		interalExtentsMode = mBottomConstraint.Constraint.InteralExtentsMode;
		if (InteralExtentsMode) {
			mBottomConstraint.Constraint.InteralExtentsMode = true;
		}
		float bottomOffset = mBottomConstraint.Constraint.GetExtent(mBottomConstraint.ConstraintSide);
		if (mBottomConstraint.Constraint == mParent) {
			float pos = mBottomConstraint.Constraint.Position.y;
			bottomOffset -= pos;
			if (!(mBottomConstraint.Constraint is FUICollider) || !(this is FUITooltip.FUITooltipNode)) {
				float posMine = mBottomConstraint.Constraint.GetExtent(Sides.CenterY);
				float posOffset = pos - posMine;
				bottomOffset += posOffset;
			}
		}
		bottomOffset += mBottomConstraint.ConstraintOffset;
		mBottomConstraint.Constraint.InteralExtentsMode = interalExtentsMode;
		
		_mExtentsDoNotCallDirectly.Set(leftOffset, bottomOffset, rightOffset - leftOffset, topOffset - bottomOffset);

		return true;
	}

	public void SetExtentsToScreen() {
		_mExtentsDoNotCallDirectly.Set(-Futile.Screen.HalfWidth, -Futile.Screen.HalfHeight, Futile.Screen.Width, Futile.Screen.Height);
	}
	
	public void SetExtents(float left, float top, float width, float height) {
		_mExtentsDoNotCallDirectly.Set(left, top, width, height);
	}

	#region IDisposable Members
	~FNode() {
		Dispose(false);
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	public virtual void Dispose (bool disposing) {
		if (mChildNodes != null) {
			for(int i = 0; i < mChildNodes.Count; ++i) {
				FNode node = mChildNodes[i];
				if (node == null) {
					continue;
				}
				// Dispose children.
				mChildNodes[i].Dispose(disposing);
			}
		}
		// moved later execution
		FDelayedDestroyQueue.RequestDelayedDispose((IDelayedDispose)this, false);
	}
	
	/// <summary>
	/// We may decide to make more Dispose process here but now it is just remains not to call Dispose explicitly.
	/// </summary>
	public virtual void DelayedDispose() {
		Unparent();
		RemoveConstraints();
		if (mStage != null) {
			mStage.RemoveChild(this);
			mStage = null;
		}
		Go.killAllAbstractTweensWithTarget(this);
	}

	#endregion
	
	public virtual float PlayAnim(string name, bool recursive) {
		float anotherLen = 0;
		if (recursive) {
			int count = mChildNodes.Count;
			for (int i = 0; i < count; ++i) {
				float tempLen = mChildNodes[i].PlayAnim(name, recursive);
				anotherLen = Mathf.Max(tempLen, anotherLen);
			}
		}
		return anotherLen;
	}

	public virtual float GetAnimLength(string name, bool recursive) {
		float anotherLen = 0;
		if (recursive) {
			int count = mChildNodes.Count;
			for (int i = 0; i < count; ++i) {
				float tempLen = mChildNodes[i].GetAnimLength(name, recursive);
				anotherLen = Mathf.Max(tempLen, anotherLen);
			}
		}
		return anotherLen;
	}

	public virtual void SetAnimSpeed(float speed, bool recursive) {
		if (recursive) {
			int count = mChildNodes.Count;
			for (int i = 0; i < count; ++i) {
				mChildNodes[i].SetAnimSpeed(speed, recursive);
			}
		}
	}

	public virtual FAnimState PlayAnimType(int animType, float animSpeed, bool recursive, IAnimTagResponder responder) {
		FAnimState state = null;
		if (recursive) {
			int count = mChildNodes.Count;
			for (int i = 0; i < count; ++i) {
				FAnimState tempState = mChildNodes[i].PlayAnimType(animType, animSpeed, recursive, responder);
				if (tempState != null) {
					if (state == null || tempState.Duration > state.Duration) { //this is bad code, but it's an OK solution for now because we're only looking for the one that's taking the most to perform
						state = tempState;
					}
				}
			}
		}
		return state;
	}

	/// <summary>
	/// Redirects to Futile.Instance.StartCoroutine
	/// </summary>
	/// <returns>The routine.</returns>
	/// <param name="routine">Routine.</param>
	public UnityEngine.Coroutine StartCoroutine(System.Collections.IEnumerator routine) {
		return Futile.Instance.StartCoroutine(routine);
	}

	public void BeginLifespan(float timeInSeconds) {
		StartCoroutine(DoLifespan(timeInSeconds));
	}
	
	protected IEnumerator DoLifespan(float timeInSeconds) {
		yield return new WaitForSeconds(timeInSeconds);
		Dispose ();
	}


	#region IEntity Members
	public virtual void UpdateActions() {
		mEntityActionList.UpdateActions();
		if (mEntityActionList.Count <= 0) {
			Futile.Instance.RemoveSignalUpdate(UpdateActions);
		}
	}

	public bool HasAction(FEntityAction action) {
		if (mEntityActionList != null) {
			return mEntityActionList.HasAction(action);
		}
		return false;
	}

	public void AddAction(FEntityAction action) {
		bool firstActionAdded = mEntityActionList.Count == 0;
		bool successfullyAdded = mEntityActionList.AddAction(action);
		if (successfullyAdded && firstActionAdded && OnStage) {
			Futile.Instance.AddSignalUpdate(UpdateActions);
		}
	}

	public void RemoveAction(FEntityAction action) {
		mEntityActionList.RemoveAction(action);
		if (mEntityActionList.Count <= 0) {
			Futile.Instance.RemoveSignalUpdate(UpdateActions);
		}
	}

	/// <summary>
	/// Removes all actions immediately.
	/// </summary>
	public void RemoveAllActions() {
        int i = 0;
		while(i < mEntityActionList.Count) {
			if(!mEntityActionList.RemoveAction(mEntityActionList.Actions[i])) {
                i++;
            }
		}
		if (mEntityActionList.Count <= 0 && Futile.Instance != null) {
			Futile.Instance.RemoveSignalUpdate(UpdateActions);
		}
	}

	/// <summary>
	/// Removes all actions recursively immediately
	/// </summary>
	public void RemoveAllActionsRecursive(bool stopActions) {
		if (stopActions) {
			StopAllActions (false);
		}

		RemoveAllActions ();

		int len = mChildNodes.Count;
		for(int i = 0; i < len; i++) {
			FNode child = mChildNodes[i];
			child.RemoveAllActionsRecursive(stopActions);
		}
	}
	
	/// <summary>
	/// Stops all actions immediately.
	/// </summary>
	public void StopAllActions(bool fromDamage = false) {
		mEntityActionList.StopAllActions(fromDamage);
		if (mEntityActionList.Count <= 0) {
			Futile.Instance.RemoveSignalUpdate(UpdateActions);
		}
	}
	
	/// <summary>
	/// Immediately finishes all actions, applying there relevant actions.
	/// Useful for when you need to finish an action early or on the next frame.
	/// </summary>
	public void FinishAllActions() {
		mEntityActionList.FinishAllActions();
		RemoveAllActions();
	}
	
	/// <summary>
	/// Finds all taks with property id (Could be engineState or stateMachine on monsters) and stops tween/abstract tween actions.
	/// This is virtual read FAnimatable to see there special override
	/// </summary>
	/// <param name="propertyName">Property name.</param>
	public void StopTweenActionsOfProperty(string propertyName) {
		mEntityActionList.StopTweenActionsOfProperty(propertyName);
		if (mEntityActionList.Count <= 0) {
			Futile.Instance.RemoveSignalUpdate(UpdateActions);
		}
	}

	#endregion

	// Can be overloaded to pass in params to animator components attached to FNode gameObjects
    public virtual void SetAnimatorBool(string paramName, bool paramValue, bool recursive = true) {
        if (recursive) {
            int count = mChildNodes.Count;
            for (int i = 0; i < count; ++i) {
                mChildNodes[i].SetAnimatorBool(paramName, paramValue, recursive);
            }
        }
    }

	public virtual void SetAnimatorFloat(string paramName, float paramValue, bool recursive = true) {
		if (recursive) {
			int count = mChildNodes.Count;
			for (int i = 0; i < count; ++i) {
				mChildNodes[i].SetAnimatorFloat(paramName, paramValue, recursive);
			}
		}
	}

	public virtual void SetAnimatorInt(string paramName, int paramValue, bool recursive = true) {
		if (recursive) {
			int count = mChildNodes.Count;
			for (int i = 0; i < count; ++i) {
				mChildNodes[i].SetAnimatorInt(paramName, paramValue, recursive);
			}
		}
	}
	
	public static bool IsSideHorizontal(Sides side) {
		return side == Sides.Left || side == Sides.Right || side == Sides.CenterX;
	}
	
	public static bool IsSideVertical(Sides side) {
		return side == Sides.Top || side == Sides.Bottom || side == Sides.CenterY;
	}

	public override string ToString() {
		string details = GetStringDetails();
        string prefix;
        if (string.IsNullOrEmpty(Name)) {
            prefix = "(";
        } else {
            prefix = Name + " (";
        }
        string start;
        if (string.IsNullOrEmpty(details)) {
            start = prefix + GetType();
        } else {
            start = prefix + GetType() + ": " + details;
        }
        return start + " " + GetRecursiveChildCount() + ")";
	}
	
	public virtual string GetStringDetails() {
		return string.Empty;
	}

	public T FindNodeOfType<T>() where T : FNode {
		if (typeof (T).IsAssignableFrom (GetType ())) {
			return this as T;
		} else {
			int len  = mChildNodes.Count;
			for (int i = 0; i < len; i++) {
				FNode temp = (FNode)mChildNodes[i].FindNodeOfType<T>();
				if (temp != null) {
					return temp as T;
				}
			}
		}
		return null;
	}

	public virtual bool ContainsPoint(Vector2 point){//note: this is local-only now
		Vector2 local = GlobalToLocal(point);
		Rect extents = Extents;
		bool containsPoint = local.x >= extents.xMin && local.x <= extents.xMax && local.y >= extents.yMin && local.y <= extents.yMax;
		
		return containsPoint;
	}

	public FNode FindChildWithName (string name, bool recurse) {
		int len  = mChildNodes.Count;
		for (int i = 0; i < len; i++) {
			FNode node = mChildNodes[i];
			if (node.Name == name) {
				return node;
			}
			if (recurse) {
				FNode temp = node.FindChildWithName(name, recurse);
				if (temp != null) {
					return temp;
				}
			}
		}
		return null;
	}
	
	public int GetRecursiveChildCount () {
		int count = GetChildCount();
		int len = mChildNodes.Count;
		for (int i = 0; i < len; i++) {
			count += mChildNodes[i].GetRecursiveChildCount();
		}
		return count;
	}
	
	public bool HasParentInHierarchy(FNode parentToCheck) {
		FNode pdat = mParent;
		while (pdat != null) {
			if (pdat == parentToCheck) {
				return true;
			}
			pdat = pdat.mParent;
		}
		return false;
	}
	
	public bool HasChild (FNode node) {
		int len = mChildNodes.Count;
		for (int i = 0; i < len; i++) {
			FNode child = mChildNodes[i];
			if (child == node) {
				return true;
			} else if (child.HasChild(node)) {
				return true;
			}
		}
		return false;
	}
	
	public virtual void Refresh() {
	}

	public void KillTweens(bool recursive) {
		Go.killAllTweensWithTarget (this);		
		Go.killAllAbstractTweensWithTarget (this);

		if (recursive) {
			int len = mChildNodes.Count;
			for (int i = 0; i < len; i++) {
				mChildNodes [i].KillTweens (recursive);
			}
		}
	}

	public static void Cleanup (FNode node) {
		if (node != null) {
			node.Unparent ();
			node.RemoveConstraints ();
			node.Dispose ();
		}
	}

	public FNode GetSepiaUnderNode() {
		if (SepiaUnder) {
			return this;
		}
		
		if (FConfigCore.CullNodesX && !MatrixIsDirty) {
			float width = Width;
			float x = ConcatenatedMatrix.tx;
			if (x + width < -2000 || x - width > 2000) {
				return null;
			}
		}

		int count = mChildNodes.Count;
        for (int i = count - 1; i >= 0; --i) {
            if (!mChildNodes[i].Visible) continue;
            FNode result = mChildNodes[i].GetSepiaUnderNode();
            if (result != null) {
                return result;
            }
        }
		
		return null;
	}

	public void SetNestedClippingRecursive(bool enabled) {
		NestedClipping = enabled;
		int count = mChildNodes.Count;
		for (int i = 0; i < count; ++i) {
			mChildNodes[i].SetNestedClippingRecursive(enabled);
		}
	}

	#region Render Layers
	public class RLTracking {
		public FNode mNode;
		public FRenderLayer mLayer;
		public int mLayerGeneration;
		public int mNumVerts = 0;
		public int mStartingVert = -1;

		public int mNumTris = 1;
		public int mStartingIndex = -1;
	}
	protected void Bookkeeping1(FRenderLayer prevLayer, FRenderLayerSpriteAtlas renderLayer) {
		ClearRenderLayerTracking();
	}
	protected void Bookkeeping(FRenderLayer prevLayer, FRenderLayerSpriteAtlas renderLayer) {
		if(!renderLayer.mBoundNodes.Contains(this)) {
			renderLayer.mBoundNodes.Add (this);
		}
		
		if(prevLayer != null && prevLayer != renderLayer) {
			prevLayer.mBoundNodes.Remove (this);
			
			
			if(prevLayer.mBoundNodes.Count == 0) {
				mStage.Renderer.ReleaseLiveLayer(prevLayer);
			}
		}
	}
	
	public virtual void SetRootMotionRecursive() {
		if (!RootMotionEnabled) {
			return;
		}
		
		UseRootMotion = true;
		
		int len = mChildNodes.Count;
		for(int i = 0; i < len; i++) {
			FNode child = mChildNodes[i];
			child.SetRootMotionRecursive();
		}
	}

	public virtual void SetRootMotionRecursiveThisAsRoot() {
		if (!RootMotionEnabled) {
			return;
		}

		UseRootMotion = true;
		
		int len = mChildNodes.Count;
		for(int i = 0; i < len; i++) {
			FNode child = mChildNodes[i];
			child.SetRootMotionRecursive(this);
		}
	}
	
	public virtual void DisableRootMotionRecursive() {
		UseRootMotion = false;
		mMotionParentRef = null;
		int len = mChildNodes.Count;
		for(int i = 0; i < len; i++) {
			FNode child = mChildNodes[i];
			child.DisableRootMotionRecursive();
		}
	}

	public virtual void SetRootMotionRecursive(FNode refMotion) {//this is called by the code above, not directly, by instantiation code
		if (!RootMotionEnabled) {
			return;
		}
		
		UseRootMotion = true;
		if (mMotionParentRef == null) {//earlier iterations that fail to match up don't count, this one does, until someone beats us
			mMotionParentRef = refMotion;
		}
		
		int len = mChildNodes.Count;
		for(int i = 0; i < len; i++) {
			FNode child = mChildNodes[i];
			child.SetRootMotionRecursive(refMotion);
		}
	}
	
	public void SetRootMotionDirtyRecursive() {
		RootPositionDirty = true;
		int len = mChildNodes.Count;
		for(int i = 0; i < len; i++) {
			FNode child = mChildNodes[i];
			child.SetRootMotionDirtyRecursive();
		}
	}
	
	public void SetMatrixDirtyRecursive() {
		mMatrixIsDirty = true;
		int len = mChildNodes.Count;
		for(int i = 0; i < len; i++) {
			FNode child = mChildNodes[i];
			child.SetMatrixDirtyRecursive();
		}
	}
	
	public void SetMatrixDirty() {
		mMatrixIsDirty = true;
	}
	
	public void OnDestroy() {
		ClearRenderLayerTracking();

		if (mLastRenderLayer != null && mStage != null/*seen incoherence where mStage is null but renderlayer ptr is not*/ && mStage.Renderer != null) {
			mLastRenderLayer.mBoundNodes.Remove(this);
			
			if(mLastRenderLayer.mBoundNodes.Count == 0) {
				mStage.Renderer.ReleaseLiveLayer(mLastRenderLayer);
			}
		}
	}
	
	public FRenderLayer GetLastRenderLayer() {
		return mLastRenderLayer;
	}

	private void SetSiblingLayersSortingDirty() {
		if (mParent != null) {
			int count = mParent.mChildNodes.Count;
			for (int i = 0; i < count; ++i) {
				FNode sibling = mParent.mChildNodes[i];
				if (sibling != this) {
					FRenderLayer siblingsLayer = sibling.GetLastRenderLayer();
					if (siblingsLayer != null) {
						siblingsLayer.SetBoundNodeSortingDirty();
					}
				}
			}
		}
	}

	public void SetDebugMeRecursive(bool value){
		DebugMe = value;
		
		int count = mChildNodes.Count;
		for (int i = 0; i < count; ++i) {
			FNode child = mChildNodes[i];
			if (child != null) {
				child.SetDebugMeRecursive(value);
			}
		}
	}
	
	/// <summary>
	/// Do not call this method directly
	/// </summary>
	public virtual void RemoveFromOldRenderLayer(FRenderLayer prevLayer) {
	}

	public void NewRLTracking(FRenderLayer layer, int vertOffset, int indexOffset, int numTris, int numVerts) {
		RLTracking tracking = new RLTracking();
		tracking.mNode = this;
		tracking.mLayer = layer;
		tracking.mLayerGeneration = layer.mGeneration;
		tracking.mNumTris = numTris;
		tracking.mStartingVert = vertOffset;
		tracking.mNumVerts = numVerts;
		tracking.mStartingIndex = indexOffset;

		this.mRenderLayerTracking.Add(tracking);
		layer.mRenderLayerTracking.Add(tracking);
	}

	public void RemoveTrackingReference(RLTracking tracking) {
		if (mLastRenderLayer == tracking.mLayer) {
			mLastRenderLayer = null;
		}
		mRenderLayerTracking.Remove(tracking);
	}

	public void DebugNotifyTracked() {
		foreach(RLTracking tracking in mRenderLayerTracking) {
			if (tracking != null && tracking.mNode != null) {
				tracking.mNode.DebugMeConditional ();
			}
		}
	}

	public void ClearRenderLayerTracking(bool forceRenderLayerUpdate = false) {
		for (int i = 0; i < mRenderLayerTracking.Count; i++) {
			RLTracking tracking = mRenderLayerTracking[i];
			if (tracking != null && tracking.mLayer != null && tracking.mLayerGeneration == tracking.mLayer.mGeneration) {
				RemoveFromOldRenderLayer (tracking, forceRenderLayerUpdate);
			}
		}
		mRenderLayerTracking.Clear ();
	}
	
	// can be safely called multiple times (based on tracking either active or not)
	public void RemoveFromOldRenderLayer(RLTracking tracking, bool forceRenderLayerUpdate = false) {
		if (tracking.mLayer as FRenderLayerSpriteAtlas != null) {
			FRenderLayerSpriteAtlas renderLayer = tracking.mLayer as FRenderLayerSpriteAtlas;
			renderLayer.RemoveByTracking (tracking);
			if (forceRenderLayerUpdate) {
				renderLayer.UpdateLayerMeshIfNeeded ();
			}
		}
	}
	

	
	/// <summary>
	/// This prevents me from adding to other layers (if I'm included in a block layer, i will force it back to my own if I need to be moved on screen
	/// </summary>
	public void DisableRenderLayerSharingRecursive(bool value = true){
		
		NoRenderLayerSharing = value;
		
		int count = mChildNodes.Count;
		for (int i = 0; i < count; ++i) {
			FNode child = mChildNodes[i];
			child.DisableRenderLayerSharingRecursive(value);
		}
	}

	public int mRenderOrder3D = 0;

	public void PrimeAtlasRecursive() {
		PrimeAtlas ();
		int len = mChildNodes.Count;
		for(int i = 0; i < len; i++) {
			FNode child = mChildNodes[i];
			child.PrimeAtlasRecursive();
		}
	}
	
	protected virtual void PrimeAtlas() {
	}
	
	protected Vector3 GetRootCenteringOffset() {
		if (mMotionParentRef != null) {
			return new Vector3(-mMotionParentRef.mConcatenatedMatrix.tx, -mMotionParentRef.mConcatenatedMatrix.ty, 0);
		}
		return new Vector3(-mConcatenatedMatrix.tx, -mConcatenatedMatrix.ty, 0);
	}
	
	protected Vector3 GetRootInitialScale() {
		Vector2 scale = Vector2.one;
		
		if (mMotionParentRef != null) {
			scale = new Vector2(mMotionParentRef.mConcatenatedMatrix.GetScaleX(), mMotionParentRef.mConcatenatedMatrix.GetScaleY());
		} else {
			scale = new Vector2(mConcatenatedMatrix.GetScaleX(), mConcatenatedMatrix.GetScaleY());
		}
		
		return scale;
	}
	
	protected float GetRootInitialRotation() {
		float r = 0;
		
		if (mMotionParentRef != null) {
			r = mMotionParentRef.mConcatenatedMatrix.GetRotation();
		} else {
			r = mConcatenatedMatrix.GetRotation();
		}
		
		return r;
	}
	
	protected Vector3 UpdateRenderLayerAndGetOffset(FRenderLayer renderLayer) {
		
		Vector3 centeringOffset = Vector3.zero;
		
		//BEGIN ROOTMOTION, setup offset correction here, proceed to Make everything local in future part of code
		if (UseRootMotion) {
			
			centeringOffset = GetRootCenteringOffset();
			Vector2 initialScale = GetRootInitialScale();
			float initialRotation = GetRootInitialRotation();
			renderLayer.SetBakedOffsets(centeringOffset, initialScale, initialRotation);
			RootMotionLastRenderCentering = centeringOffset;
			RootMotionLastRenderScale = initialScale;
			RootMotionBakedRotation = initialRotation;
			
			
			renderLayer.TempClearRootPosition();//THIS IS THE NOT VIRTUAL CLEAR (as in the above won't get called, but this will!
		}
		
		return centeringOffset;
	}
	
	protected Vector3 CalcRootScale() {
		Vector3 thisFrameScale = Vector3.one;
		
		if (UseRootMotion) {
			Vector2 transformedInitialScale;
			if (mMotionParentRef != null) {
				transformedInitialScale = new Vector2(mMotionParentRef.mConcatenatedMatrix.GetScaleX(), mMotionParentRef.mConcatenatedMatrix.GetScaleY());
			} else {
				transformedInitialScale = new Vector2(mConcatenatedMatrix.GetScaleX(), mConcatenatedMatrix.GetScaleY());
			}
			float newScaleX = transformedInitialScale.x / RootMotionLastRenderScale.x;
			float newScaleY = transformedInitialScale.y / RootMotionLastRenderScale.y;
			if (RootMotionLastRenderScale.x == 0 || RootMotionLastRenderScale.y == 0) { 
				newScaleX = 0;
				newScaleY = 0;
			}
			thisFrameScale = new Vector3(newScaleX, newScaleY, 1);
		}
		
		return thisFrameScale;
	}
	
	protected float CalcRootRotation() {
		float rot = 0;
		
		if (UseRootMotion) {
			if (mMotionParentRef != null) {
				rot = mMotionParentRef.mConcatenatedMatrix.GetRotation();
			} else {
				rot = mConcatenatedMatrix.GetRotation();
			}
			rot -= RootMotionBakedRotation;
		}
		
		return rot;
	}
	
	protected FMatrix GetMatrixForRootMotion () {
		if (mMotionParentRef != null) {
			return mMotionParentRef.mConcatenatedMatrix;
		}
		return mConcatenatedMatrix;
	}
	
	protected Vector3 CalcRootPosition() {
		if (UseRootMotion) {
			if (mMotionParentRef != null) {
				return new Vector3(mMotionParentRef.mConcatenatedMatrix.tx, mMotionParentRef.mConcatenatedMatrix.ty, 0);
			} else {
				return new Vector3(mConcatenatedMatrix.tx, mConcatenatedMatrix.ty, 0);
			}
		}
		return Vector3.zero;
	}
	
	public virtual void ReComputeLabelFormatting() {
	}
	
	public bool DetectRenderLayerClosed() {
		bool detectedClosing = false;
		
		if (mLastRenderLayer != null && mLastRenderLayer.VirtualCloseFrame == Futile.RenderCounter) {
			detectedClosing = true;
		}
		
		return detectedClosing;
	}
	#endregion 

	#region Activity Tracking 
	private static Stack<FNode> Ancestors = new Stack<FNode>();
	#endregion Activity Tracking for Debugging

	public enum LayoutStyles {
		Landscape = 0,
		Portrait = 1,
		Horizontal = 2,
		Vertical = 3,
	}

	public enum Sides {
		Left = 0,
		Right = 1,
		Top = 2,
		Bottom = 3,
		CenterX = 4,
		CenterY = 5,
		Center = CenterY,
		Middle = CenterY,
	}
}
