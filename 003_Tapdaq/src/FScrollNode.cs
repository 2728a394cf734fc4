using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scroll node to use in Futile UI.
/// 
/// ----------------------
/// How to use at design time
/// 
/// Create a FScrollNode as the root of your scrolling object. It must also be size to
/// a subsection of your screen to act as a view-port. The child of your scroll node should
/// be the object you want to move around. If it is smaller than the view-port it will not 
/// scroll. Center your child around the origin (0, 0) to make it easier to to use other
/// functionality such as recentering this component. Put a FNode in this component above
/// (rendered after) node to apply masks or clipMasks to the scrolling area.
/// 
/// ----------------------
/// How to use at run time
/// 
/// The node subscribes to update calls when it is added to the stage and unsubscribes
/// when it is removed, so it does no work while it is not visible.
/// 
/// It does not expect to have content contained in setup and then added to this back post-hoc.
/// Build the content first and then pass it in sized to what you want and all cards the same sized.
/// 
/// ----------------------
/// Properties
/// 
/// Custom Size: Used for sizing a Futile node. At design time it sets the bounds of the
/// scroll view-port. The back is sized to this at runtime.
/// </summary>
public class FScrollNode : FNode
{
    /// <summary>
    /// The default drag distance (if not zoomed in or out of normal bounds) before we consider sending the taps
    /// as a scroll and not a Button press on our children. Similar to FDragger's DragThreshold.
    /// </summary>
    public const float cDefaultDragThreshold = 15.0f;

    /// <summary>
    /// Controls how quickly things stretch beyond their bounds. Lower is more, but still exp
    /// elastic. The higher the number, the faster it scales down. Expressed in ln.
    /// </summary>
    public const float cTensionExponent = 8.0f;

    /// <summary>
    /// Controls how quickly we return to normal bounds. The longer the drag away from normal bounds
    /// the faster (more-so in a exp way) we restore back to normal. Expressed in ln.
    /// </summary>
    public const float cRestoreExponent = 1.5f;

    /// <summary>
    /// Controls how fast we at least restore back to normal bounds when we've dragged away from them.
    /// </summary>
    public const float cMinRestoreFactor = 6.0f;

    /// <summary>
    /// Controls how quickly we stop gliding.
    /// </summary>
    public const float cGlideDrag = 3.5f;

    /// <summary>
    /// How fast we can glide, max.
    /// </summary>
    public const float cMaxGlideSpeed = 5000.0f;

    /// <summary>
    /// Controls how long we take samples for to figure of glide velocity
    /// </summary>
    public const float cGlideSetWindow = 0.25f;

    /// <summary>
    /// Minimum zoom distance, to prevent divide by zero errors.
    /// Ex: A space ship zooming in on a planet, we need min. non-zero distance that is factored in
    /// when the ship gets to the planet the "hard" way.
    /// </summary>
    public const float cMinZoomDistance = 5.0f;

    /// <summary>
    /// Controls how quickly things stretch beyond their bounds. Lower is more, but still exp
    /// elastic. The higher the number, the faster it scales down. Expressed in ln.
    /// </summary>
	public const float cZoomTensionExponent = 10.0f;

    /// <summary>
    /// Controls how quickly we return to zoomed in/out normal bounds. The longer the zoom away from normal bounds
    /// the faster (more-so in a exp way) we restore back to normal. Expressed in ln.
    /// </summary>
	public const float cZoomRestoreExponent = 5.5f;

    /// <summary>
    /// Controls how fast we at least restore back to normal bounds when we've dragged away from them.
    /// </summary>
	public const float cMinZoomRestoreFactor = 12.0f;

    /// <summary>
    /// Controls how quickly we return to zoomed in/out normal bounds.
    /// </summary>
	public const float cZoomTensionDistance = 2.0f;

    /// <summary>
    /// If we are within this amount of a width and height that represents our size
    /// (view port) then consider them to be matched sizes and therefore don't normally
    /// drag in that direction.
    /// </summary>
	public const float cMatchedSizeEpsilon = .75f;

    /// <summary>
    /// If we have a slow enough glide speed, just cut off glide instead of entering a gradual
    /// slow down.
    /// </summary>
	public const float cGlideCutoffSpeed = 30.0f;

    #region Protected and Public Members

    /// <summary>
    /// The width of the target scroll bounds.
    /// </summary>
    protected float mWidth;

    /// <summary>
    /// The height of the target scroll bounds.
    /// </summary>
    protected float mHeight;

    /// <summary>
    /// The collider was we create it.
    /// </summary>
    protected FUICollider mCollider;

    /// <summary>
    /// Current desire to allow dragging or not when scrolling.
    /// Should default to true.
    /// </summary>
    protected bool mAllowDragging = true;

    /// <summary>
    /// The child object that was hit at the start of the touch.
    /// </summary>
    protected FSingleTouchableInterface mTouchStartChildNode;

    /// <summary>
    /// This is the position we started the scroll when dragging.
    /// </summary>
    protected Vector2 mDragStartScrollPos;

    /// <summary>
    /// Records current touch state.
    /// </summary>
    protected bool mTouchStarted;

    /// <summary>
    /// Records current drag state.
    /// </summary>
    protected bool mDragging;

    /// <summary>
    /// True when the scroll position is outside the normal bounds.
    /// </summary>
    protected bool mOutOfBounds;

    /// <summary>
    /// The last update position for determining a drag velocity calculation for gliding.
    /// </summary>
    protected Vector2 mLastDragUpdatePos;

    /// <summary>
    /// The last time of a drag update for determining a drag velocity calculation for gliding.
    /// </summary>
    protected float mLastDragUpdateTime;

    /// <summary>
    /// Last time of non-touch scroll update for framerate independent calculations.
    /// </summary>
    protected float mLastUpdateTime;

    /// <summary>
    /// The game object to scroll. Expected to be the child.
    /// </summary>
    protected FNode mNodeToScroll;

    /// <summary>
    /// True when 2 fingers active for zooming.
    /// </summary>
    protected bool mSecondTouch;

    /// <summary>
    /// The position of the second touch on screen, not transformed into local.
    /// Saved here cause we access it in update.
    /// </summary>
    protected Vector2 mSecondTouchPos;

    /// <summary>
    /// The position of the second touch in local space in this scroll node.
    /// Saved here cause we access it in update.
    /// </summary>
    protected Vector2 mSecondTouchLocalPos;

    /// <summary>
    /// The position of the first touch in local space in this scroll node.
    /// Saved here cause we access it in update.
    /// </summary>
    protected Vector2 mFirstTouchLocalPos;

    /// <summary>
    /// The distance between the two fingers during the last update. Used for 2 finger pinch zoom.
    /// </summary>
    protected float mLastSecondTouchDistance;

    /// <summary>
    /// True when we are zoomed out of bounds and restoring.
    /// </summary>
    protected bool mZoomOutOfBounds;
    protected Vector2 mVelocity;
	protected bool mGliding;
	protected bool mWasZooming;

    /// <summary>
    /// Should our contained object be able to scroll in X when the object's width 
    /// is smaller than our size? Default: false.
    /// </summary>
    protected bool mCanScrollWhenWidthFits;

    /// <summary>
    /// Should our contained object be able to scroll in Y when the object's height 
    /// is smaller than our size? Default: false.
    /// </summary>
    protected bool mCanScrollWhenHeightFits;

    /// <summary>
    /// Should our contained object be able to scroll in X against tension when the object's width 
    /// is smaller than our size? Default: false.
    /// </summary>
    protected bool mCanScrollAgainstTensionWhenWidthFits;

    /// <summary>
    /// Should our contained object be able to scroll in Y against tension when the object's height 
    /// is smaller than our size? Default: false.
    /// </summary>
    protected bool mCanScrollAgainstTensionWhenHeightFits;

    /// <summary>
    /// Should our content scroll in X, default true.
    /// If false, will only lock bounds trying to scroll and 
    /// we will behave like it is not dragable at all in this direction and won't bounce.
    /// </summary>
    protected bool mCanScrollX = true;

    /// <summary>
    /// Should our contained object be able to scroll in Y, default true. If false, will
    /// only lock bounds trying to scroll and we won't process anything in that direction,
    /// the original drag will act normal and try to pass up the chain.
    /// </summary>
    protected bool mCanScrollY = true;

    /// <summary>
    /// The min. scale factor for the scroll node.
    /// </summary>
    protected float mMinZoomScale = 0.5f;

    /// <summary>
    /// The max. scale factor for the scroll node.
    /// </summary>
    protected float mMaxZoomScale = 2.0f;

    /// <summary>
    /// The hard scale min., not tensioned. Guarded by sign, -1 = unused/min value;
    /// </summary>
    protected float mHardMinZoomScale = -1;

    /// <summary>
    /// The hard scale max, not tensioned. Guarded by sign, -1 = unused/max value;
    /// </summary>
    protected float mHardMaxZoomScale = -1;

    /// <summary>
    /// True if the node can be zoomed-out or zoomed in on via two finger pinch. Default = true;
    /// </summary>
    public bool mCanZoom = true;

    /// <summary>
    /// Invoked every time the scroll position is set.
    /// </summary>
    public System.Action ScrolledEvent;
    #endregion


    #region Animation section
    /// <summary>
    /// Our animation start position.
    /// </summary>
    protected Vector2 mAnimationStartPosition = Vector2.zero;
    /// <summary>
    /// Our animation end position.
    /// </summary>
    protected Vector2 mAnimationEndPosition = Vector2.zero;
    /// <summary>
    /// Our animation velocity in unity units/s; Mostly interesting for tensioning checks.
    /// </summary>
    protected Vector2 mAnimationVelocity = Vector2.zero;
    /// <summary>
    /// Our animation overall duration in seconds.
    /// </summary>
    protected float mAnimationDuration;
    /// <summary>
    /// Whether we are animating or not;
    /// </summary>
    protected bool mIsAnimating;
    #endregion Animation section

    /// <summary>
    /// If true, the scrolled node's children get the scrolled node as their root motion parent
    /// whenever the scroll position is set or an animation stops.
    /// </summary>
    public bool ItemsUseScrollNodeAsRootMotionParent;

    /// <summary>
    /// If true, the scroll node will attempt to dynamically load in items above and below
    /// the visible ones and unload items that haven't been scrolled to for awhile. This is
    /// important to control memory usage and the number of loaded textures.
    /// </summary>
    private bool mCanAutoExpand = true;
    private bool mIsIdle;
    private int mIdleCount;
    private int mLastIconsLoaded;

    /// <summary>
	/// Used to calculate glide velocities for smooth natural drag ending.
    /// </summary>
	protected List<FVelocityEntry> mVelocityEntries = new List<FVelocityEntry>();

    /// <summary>
    /// Constructor for a FScrollNode.
    /// </summary>
    /// <param name="name">The node's name.</param>
    public FScrollNode(string name) : base(name)
    {
        mNodeToScroll = null;
        DragThreshold = cDefaultDragThreshold;

        // Setup object out to handle touches.
        mCollider = new FUICollider(Name + "Collider", true);
        mCollider.SetParent(this, false);
        mCollider.ExpandToFill(this, 0.0f, 0.0f);
        mCollider.AddSignalPress(HandleTapStart);
        mCollider.AddSignalAdditionalTouch(HandleAdditionalTouch);
        mCollider.AddSignalMove(HandleTapMove);
        mCollider.AddSignalRelease(HandleTapEnd);
        mCollider.AddSignalCancel(HandleTapEnd);
        DefaultAnimationSpeed = 3500;

    }

    /// <summary>
    /// Constructor for a FScrollNode with a particular node to scroll..
    /// </summary>
    /// <param name="name">The node's name</param>
    /// <param name="nodeToScroll">The node sized and located relative to scroll</param>
    public FScrollNode(string name, FNode nodeToScroll) : this(name)
    {
        mNodeToScroll = nodeToScroll;
        AddChild(mNodeToScroll);
    }

    /// <summary>
    /// Read only access.
    /// </summary>
    public FNode NodeToScroll
    {
        get { return mNodeToScroll; }
    }

    /// <summary>
    /// Read only access.
    /// </summary>
    public FUICollider Collider
    {
        get { return mCollider; }
    }

    /// <summary>
    /// Gets or sets the width of this FScrollNode, ignoring the target node.
    /// </summary>
    public override float Width
    {
        get
        {
            return mWidth;
        }

        set
        {
            mWidth = value;
        }
    }

    /// <summary>
    /// Gets or sets the height of this FScrollNode.
    /// </summary>
    public override float Height
    {
        get
        {
            return mHeight;
        }

        set
        {
            mHeight = value;
        }
    }

    /// <summary>
    /// Gets or sets the drag threshold.
    /// </summary>
    public float DragThreshold
    {
        get;
        set;
    }

    /// <summary>
    /// The last object we hit when tapped. Could be 'null', or an object that was shifted
    /// with our desired scroll. Keep in mind it might not still 'exist' in this scroller
    /// or game.
    /// </summary>
    public FNode TouchStartChildNode
    {
        get
        {
            return (mTouchStartChildNode != null ? mTouchStartChildNode.SingleTouchableNode : null);
        }
    }

    /// <summary>
    /// True if dragging in X is enabled. Note that changing this parameter may change
    /// certain bounds calculations.
    /// </summary>
    public bool CanScrollX
    {
        get { return mCanScrollX; }
        set { mCanScrollX = value; }
    }

    /// <summary>
    /// True if dragging in Y is enabled. Note that changing this parameter may change
    /// certain bounds calculations.
    /// </summary>
    public bool CanScrollY
    {
        get { return mCanScrollY; }
        set { mCanScrollY = value; }
    }

    /// <summary>
    /// Return true if the node to scroll can actually scroll in Y. This changes when the scroll node
    /// scale or the node material scale changes. Make sure to call this after those changes.
    /// </summary>
    public bool ScrollableInHeight
    {
        get
        {
            return mNodeToScroll.Height * mNodeToScroll.Scale > Height;
        }
    }


    /// <summary>
    /// Return true if the node to scroll can actually scroll in X. This changes when the scroll node
    /// scale or the node material scale changes. Make sure to call this after those changes.
    /// </summary>
    public bool ScrollableInWidth
    {
        get
        {
            return mNodeToScroll.Width * mNodeToScroll.Scale > Width;
        }
    }

    /// <summary>
    /// Returns the node to scroll height accounting for its scale.
    /// </summary>
    public float ScrollNodeHeight
    {
        get { return mNodeToScroll.Height * mNodeToScroll.Scale; }
    }

    /// <summary>
    /// Returns the node to scroll width accounting for its scale.
    /// </summary>
    public float ScrollNodeWidth
    {
        get { return mNodeToScroll.Width * mNodeToScroll.Scale; }
    }

    /// <summary>
    /// The lowest factor that the scroll node containing the scroll list can be zoomed out.
    /// Expressed in percent of whole, 1.0 = 100%;
    /// </summary>
    public float MinZoomScale
    {
        get { return mMinZoomScale; }
        set { mMinZoomScale = value; }
    }

    /// <summary>
    /// The highest factor that the scroll node containing the scroll list can be zoomed in.
    /// Expressed in percent of whole, 1.0 = 100%;
    /// </summary>
    public float MaxZoomScale
    {
        get { return mMaxZoomScale; }
        set { mMaxZoomScale = value; }
    }


    /// <summary>
    /// The minimum value for any kind of zoom.
    /// </summary>
    public float HardMinZoomScale
    {
        get
        {
            return mHardMinZoomScale;
        }

        set
        {
            mHardMinZoomScale = value;
        }
    }

    /// <summary>
    /// The maximum value for any kind of zoom.
    /// </summary>
    public float HardMaxZoomScale
    {
        get
        {
            return mHardMaxZoomScale;
        }
        set
        {
            mHardMaxZoomScale = value;
        }
    }

    /// <summary>
    /// True if the node can be zoomed-out, zoomed in on, or pinched via two finger.
    /// </summary>
    public bool CanZoom
    {
        get
        {
            return mCanZoom;
        }

        set
        {
            mCanZoom = value;
        }
    }

    /// <summary>
    /// True if the contained object may scroll in X even when its width fits inside our size.
    /// </summary>
    public bool CanScrollWhenWidthFits
    {
        get
        {
            return mCanScrollWhenWidthFits;
        }

        set
        {
            mCanScrollWhenWidthFits = value;
        }
    }

    /// <summary>
    /// True if the contained object may scroll in Y even when its height fits inside our size.
    /// </summary>
    public bool CanScrollWhenHeightFits
    {
        get
        {
            return mCanScrollWhenHeightFits;
        }

        set
        {
            mCanScrollWhenHeightFits = value;
        }
        
    }

    /// <summary>
    /// By default this is false to prevent scrolls in low-res runs that have widths instead
    /// of heights that don't make sense to scroll. Note that this is present from the start, but
    /// in practical terms you may not always want this for certain views so we expose it.
    /// </summary>
    public bool CanScrollAgainstTensionWhenWidthFits
    {
        get
        {
            return mCanScrollAgainstTensionWhenWidthFits;
        }

        set
        {
            mCanScrollAgainstTensionWhenWidthFits = value;
        }
    }

    /// <summary>
    /// By default this is false to prevent scrolls in low-res runs that have heights instead
    /// of widths that don't make sense to scroll. Note that this is present from the start, but
    /// in practical terms you may not always want this for certain views so we expose it.
    /// </summary>
    public bool CanScrollAgainstTensionWhenHeightFits
    {
        get
        {
            return mCanScrollAgainstTensionWhenHeightFits;
        }
        set
        {
            mCanScrollAgainstTensionWhenHeightFits = value;
        }
    }

    #region Scroll Position

    /// <summary>
    /// The current position of the node we are scrolling through.
    /// </summary>
    public Vector2 ScrollPosition
    {
        get { return (mNodeToScroll != null ? mNodeToScroll.Position : Vector2.zero); }
    }

    /// <summary>
    /// Returns the world size of the node being scrolled.
    /// </summary>
    public Vector2 NodeToScrollSize
    {
        get
        {
            if (mNodeToScroll == null)
            {
                return Vector2.one;
            }
            return new Vector2(mNodeToScroll.Width * mNodeToScroll.Scale, mNodeToScroll.Height * mNodeToScroll.Scale);
        }
    }

    /// <summary>
    /// The current scale of the node being scrolled.
    /// </summary>
    public float NodeToScrollScale
    {
        get { return (mNodeToScroll != null ? mNodeToScroll.Scale : 0.0f); }
    }

    /// <summary>
    /// Read-only.
    /// </summary>
    public float ZoomScale
    {
        get
        {
            return mNodeToScroll != null ? mNodeToScroll.Scale : 0.0f;
        }
    }

    /// <summary>
    /// True if dragging is allowed. Defaults to true.
    /// </summary>
    public bool AllowDragging
    {
        get
        {
            return mAllowDragging;
        }

        set
        {
            mAllowDragging = value;
        }
    }

    /// <summary>
    /// Action to execute when we have scrolled entirely to the give position (and not animating or dragging).
    /// </summary>
    public Action ScrollCompleteAction
    {
        get;
        set;
    }

    /// <summary>
    /// Sets the scroll complete action to include the desired one. Doesn't blow away previous ones.
    /// </summary>
    public void AddScrollCompleteAction(Action action)
    {
        ScrollCompleteAction -= action;
        ScrollCompleteAction += action;
    }

    /// <summary>
    /// Speed in units per second used by animations that are not given a duration, default = 3500.
    /// A negative speed makes such animations take one second.
    /// </summary>
    public float DefaultAnimationSpeed
    {
        get;
        set;
    }
    /// <summary>
    /// Are we currently animating.
    /// </summary>
    public bool IsAnimating
    {
        get { return mIsAnimating; }
    }

    /// <summary>
    /// Are we in drag mode?
    /// </summary>
    public bool IsDragging
    {
        get
        {
            return mDragging;
        }
    }
    #endregion Scroll Position

    /// <summary>
    /// Self-size us as a scroll view-port.
    /// </summary>
    public override void SelfResizeExtents()
    {
        if (HasConstraints())
        {
            if (CalculateExtents())
            {
                Rect tempRect = GetExtentsForSelfResizeOverload();
                Position = tempRect.center;
                Width = tempRect.width;
                Height = tempRect.height;
            }
        }
    }


    /// <summary>
    /// Scrolls the list hard to the start so new positions start from a known good spot.
    /// </summary>
    public void InitScrollPosition()
    {
        StopMovement();
        mNodeToScroll.Position = Vector2.zero;
    }

    public Vector2 LastPos
    {
        get { return mLastPos; }
    }

    private Vector2 mLastPos = Vector3.zero;
    /// <summary>
    /// Set the scroll position. If bound then we try to bring it in bounds either immediately
    /// or after dragging in a elastic way against the bounds.
    /// </summary>
    /// <param name="scrollPos"></param>
    protected void SetScrollPositionInternal(Vector2 scrollPos, bool bound)
    {
        if (mLastPos != scrollPos)
        {
            mLastPos = scrollPos;
            mIsIdle = false;
        }
        float minX = GetMinScrollX();
        float maxX = GetMaxScrollX();
        float minY = GetMinScrollY();
        float maxY = GetMaxScrollY();

        if (bound)
        {
            if (scrollPos.x < minX)
            {
                scrollPos.x = minX;
            }
            else if (scrollPos.x > maxX)
            {
                scrollPos.x = maxX;
            }

            if (scrollPos.y < minY)
            {
                scrollPos.y = minY;
            }
            else if (scrollPos.y > maxY)
            {
                scrollPos.y = maxY;
            }
            mOutOfBounds = false;
        }
        else
        {
            if ((scrollPos.x < minX) || (scrollPos.x > maxX) ||
                (scrollPos.y < minY) || (scrollPos.y > maxY))
            {
                mOutOfBounds = true;
            }
            else
            {
                mOutOfBounds = false;
            }           
        }

        if (ItemsUseScrollNodeAsRootMotionParent)
        {
            mNodeToScroll.SetRootMotionRecursive(mNodeToScroll);
        }
        mNodeToScroll.SetMatrixDirty();
        mNodeToScroll.Position = scrollPos;
        if (mNodeToScroll.UseRootMotion)
        {
            mNodeToScroll.SetRootMotionDirtyRecursive();
        }
        else
        {
            mNodeToScroll.MarkDirty();
            mNodeToScroll.SetMatrixDirtyRecursive();
        }
        if (ScrolledEvent != null)
        {
            ScrolledEvent();
        }
        mIsIdle = false;
    }

    /// <summary>
    /// Set the scroll position without bounding it.
    /// </summary>
    protected void SetScrollPositionInternal(float x, float y)
    {
        SetScrollPositionInternal(new Vector2(x, y), false);
    }

    /// <summary>
    /// Set a new scroll position.
    /// </summary>
    public void SetScrollPosition(Vector2 scrollPos)
    {
        SetScrollPositionInternal(scrollPos, false);
    }

    /// <summary>
    /// Set a new scroll position.
    /// </summary>
    public void SetScrollPosition(float x, float y)
    {
        SetScrollPositionInternal(new Vector2(x, y), false);
    }

    /// <summary>
    /// Returns the minimum scroll for X.
    /// </summary>
    public float GetMinScrollX()
    {
        float minScroll = 0.0f;
        if (CanScrollX && mNodeToScroll != null)
        {
            float targetWidth = mNodeToScroll.Width * mNodeToScroll.Scale;
            if (targetWidth > Width)
            {
                minScroll = 0.5f * (Width - targetWidth);
            }
            else if (CanScrollWhenWidthFits || CanScrollAgainstTensionWhenWidthFits)
            {
                minScroll = 0.5f * (targetWidth - Width);
            }
        }

        return minScroll;
    }

    /// <summary>
    /// Returns the maximum scroll for X.
    /// </summary>
    public float GetMaxScrollX()
    {
        float maxScroll = 0.0f;
        if (CanScrollX && mNodeToScroll != null)
        {
            float targetWidth = mNodeToScroll.Width * mNodeToScroll.Scale;
            if (targetWidth > Width)
            {
                maxScroll = 0.5f * (targetWidth - Width);
            }
            else if (CanScrollWhenWidthFits || CanScrollAgainstTensionWhenWidthFits)
            {
                maxScroll = 0.5f * (Width - targetWidth);
            }
        }

        return maxScroll;
    }

    /// <summary>
    /// Returns the minimum scroll for Y.
    /// </summary>
    public float GetMinScrollY()
    {
        float minScroll = 0.0f;
        if (CanScrollY && mNodeToScroll != null)
        {
            float targetHeight = mNodeToScroll.Height * mNodeToScroll.Scale;
            if (targetHeight > Height)
            {
                minScroll = 0.5f * (Height - targetHeight);
            }
            else if (CanScrollWhenHeightFits || CanScrollAgainstTensionWhenHeightFits)
            {
                minScroll = 0.5f * (targetHeight - Height);
            }
        }

        return minScroll;
    }

    /// <summary>
    /// Returns the maximum scroll for Y.
    /// </summary>
    public float GetMaxScrollY()
    {
        float maxScroll = 0.0f;
        if (CanScrollY && mNodeToScroll != null)
        {
            float targetHeight = mNodeToScroll.Height * mNodeToScroll.Scale;
            if (targetHeight > Height)
            {
                maxScroll = 0.5f * (targetHeight - Height);
            }
            else if (CanScrollWhenHeightFits || CanScrollAgainstTensionWhenHeightFits)
            {
                maxScroll = 0.5f * (Height - targetHeight);
            }
        }
        return maxScroll;
    }

    /// <summary>
    /// Returns true if the contained object is showing its top-most bit. This is important
    /// to understand when dragging up/down (NOT facing us) vs dragging left/right (normal).
    /// 
    /// We add 1.0 units to give a little wiggle room for the position setting equations.
    /// </summary>
    public bool IsAtTop()
    {
        return ScrollPosition.y - 1.0f < GetMinScrollY();
    }

    /// <summary>
    /// Returns true if the contained object is showing its bottom-most bit. This is important
    /// to understand when dragging up/down (NOT facing us) vs dragging left/right (normal).
    /// 
    /// We add 1.0 units to give a little wiggle room for the position setting equations.
    /// </summary>
    public bool IsAtBottom()
    {
        return ScrollPosition.y + 1.0f > GetMaxScrollY();
    }

    /// <summary>
    /// Returns true if the contained object is showing its left-most bit. This is important
    /// to understand when dragging right/left (NOT facing us) vs dragging up/down (normal).
    /// 
    /// We add 1.0 units to give a little wiggle room for the position setting equations.
    /// </summary>
    public bool IsAtLeft()
    {
        return ScrollPosition.x + 1.0f > GetMaxScrollX();
    }

    /// <summary>
    /// Returns true if the contained object is showing its right-most bit. This is important
    /// to understand when dragging right/left (NOT facing us) vs dragging up/down (normal).
    /// 
    /// We add 1.0 units to give a little wiggle room for the position setting equations.
    /// </summary>
    public bool IsAtRight()
    {
        return ScrollPosition.x - 1.0f < GetMinScrollX();
    }

    /// <summary>
    /// Scrolls directly through to the left-most bound (assuming normal configuration) of 
    /// our FNode to scroll.
    /// </summary>
    public void ScrollToLeft()
    {
        StopMovement();

        // Get at least some kind of bound, but let the system work through to the real
        // bounds quickly.
        mNodeToScroll.ResizeConstraintsInGraph();
        SetScrollPositionInternal(GetMaxScrollX(), GetMinScrollY());
        StopMovement();
    }

    /// <summary>
    /// Scrolls directly through to the right-most bound (assuming normal configuration) of 
    /// our FNode to scroll.
    /// </summary>
    public void ScrollToRight()
    {
        StopMovement();

        // Get at least some kind of bound, but let the system work through to the real
        // bounds quickly.
        mNodeToScroll.ResizeConstraintsInGraph();

        SetScrollPositionInternal(GetMinScrollX(), GetMinScrollY());
        StopMovement();
    }

    /// <summary>
    /// Scrolls directly through to the top-most bound (assuming normal configuration) of 
    /// our FNode to scroll.
    /// </summary>
    public void ScrollToTop()
    {
        StopMovement();

        // Get at least some kind of bound, but let the system work through to the real
        // bounds quickly.
        mNodeToScroll.ResizeConstraintsInGraph();
        SetScrollPositionInternal(GetMinScrollX(), GetMinScrollY());
        StopMovement();
    }

    /// <summary>
    /// Scrolls directly through to the bottom-most bound (assuming normal configuration) of 
    /// our FNode to scroll.
    /// </summary>
    public void ScrollToBottom()
    {
        StopMovement();

        // Get at least some kind of bound, but let the system work through to the real
        // bounds quickly.
        mNodeToScroll.ResizeConstraintsInGraph();
        SetScrollPositionInternal(GetMinScrollX(), GetMaxScrollY());
        StopMovement();
    }

    /// <summary>
    /// Scroll r units in Up direction. Any arbitrary amount, with or without animation, but not
    /// such an amount to excede exceeding current Vertical bounds. Permission safe.
    /// </summary>
    public void ScrollUp(float amount, bool animate)
    {
        if (mNodeToScroll == null)
        {
            return;
        }
        float newPosition = Mathf.Max(mNodeToScroll.Position.y - amount, GetMinScrollY());

        if (animate)
        {
            AnimateToScrollPosition(new Vector2(GetMinScrollX(), newPosition));
        }
        else
        {
            SetScrollPositionInternal(GetMinScrollX(), newPosition);
        }
    }

    /// <summary>
    /// Scroll r units in Down direction. Any arbitrary amount, with or without animation, 
    /// but not such an amount to excede current vertical bounds or permission safe.
    /// </summary>
    public void ScrollDown(float amount, bool animate)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        float newPosition = Mathf.Min(mNodeToScroll.Position.y + amount, GetMaxScrollY());

        if (animate)
        {
            AnimateToScrollPosition(new Vector2(GetMinScrollX(), newPosition));
        }
        else
        {
            SetScrollPositionInternal(GetMinScrollX(), newPosition);
        }
    }

    /// <summary>
    /// Scroll r units in Left direction. Any arbitrary amount, with or without animation,
    /// but not such an amount to excede current horizontal bounds, or permission safe.
    /// </summary>
    public void ScrollLeft(float amount, bool animate)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        float newPosition = Mathf.Min(mNodeToScroll.Position.x + amount, GetMaxScrollX());

        if (animate)
        {
            AnimateToScrollPosition(new Vector2(newPosition, GetMinScrollY()));
        }
        else
        {
            SetScrollPositionInternal(newPosition, GetMinScrollY());
        }
    }

    /// <summary>
    /// Scroll r units in Right direction. Any arbitrary amount, with or without animation,
    /// but not such an amount to excede current horizontal bounds, or permission safe.
    /// </summary>
    public void ScrollRight(float amount, bool animate)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        float newPosition = Mathf.Max(mNodeToScroll.Position.x - amount, GetMinScrollX());

        if (animate)
        {
            AnimateToScrollPosition(new Vector2(newPosition, GetMinScrollY()));
        }
        else
        {
            SetScrollPositionInternal(newPosition, GetMinScrollY());
        }
    }

    /// <summary>
    /// PageUp one Height amount, in Up direction, with or without animation, but not such an amount to excede exceeding 
    /// current Vertical bounds. Permission safe.
    /// </summary>
    public void PageUp(bool animate)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        float newPosition = Mathf.Max(mNodeToScroll.Position.y - Height, GetMinScrollY());

        if (animate)
        {
            AnimateToScrollPosition(new Vector2(GetMinScrollX(), newPosition));
        }
        else
        {
            SetScrollPositionInternal(GetMinScrollX(), newPosition);
        }
    }

    /// <summary>
    /// Page down one Height amount, in Down direction, with or without animation, but not such an amount to excede current 
    /// vertical bounds or permission safe.
    /// </summary>
    public void PageDown(bool animate)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        float newPosition = Mathf.Min(mNodeToScroll.Position.y + Height, GetMaxScrollY());

        if (animate)
        {
            AnimateToScrollPosition(new Vector2(GetMinScrollX(), newPosition));
        }
        else
        {
            SetScrollPositionInternal(GetMinScrollX(), newPosition);
        }
    }

    /// <summary>
    /// Page Left one Width amount, in Left direction, with or without animation, but not such an amount to excede current
    /// horizontal bounds, or permission safe.
    /// </summary>
    public void PageLeft(bool animate)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        float newPosition = Mathf.Min(mNodeToScroll.Position.x + Width, GetMaxScrollX());

        if (animate)
        {
            AnimateToScrollPosition(new Vector2(newPosition, GetMinScrollY()));
        }
        else
        {
            SetScrollPositionInternal(newPosition, GetMinScrollY());
        }
    }

    /// <summary>
    /// Page Right one Width amount, in Right direction, with or without animation, but not such an amount to excede current
    /// horizontal bounds, or permission safe.
    /// </summary>
    public void PageRight(bool animate)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        float newPosition = Mathf.Max(mNodeToScroll.Position.x - Width, GetMinScrollX());

        if (animate)
        {
            AnimateToScrollPosition(new Vector2(newPosition, GetMinScrollY()));
        }
        else
        {
            SetScrollPositionInternal(newPosition, GetMinScrollY());
        }
    }

    /// <summary>
    /// Used for things like a scroll bar, where a percentage is used to go to a particular part of the back.
    /// </summary>
    public void ScrollToPercentageX(float p)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        float minScroll = GetMinScrollX();
        float maxScroll = GetMaxScrollX();

        float diff = maxScroll - minScroll;

        float val = (diff * p) - (diff / 2.0f);

        val = -val;
        if (val < minScroll)
        {
            val = minScroll;
        }
        else if (val > maxScroll)
        {
            val = maxScroll;
        }

        SetScrollPositionInternal(val, mNodeToScroll.Position.y);
    }

    /// <summary>
    /// Used for things like a scroll bar, where a percentage is used to go to a particular part of the back.
    /// </summary>
    public void ScrollToPercentageY(float p)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        float minScroll = GetMinScrollY();
        float maxScroll = GetMaxScrollY();

        float diff = maxScroll - minScroll;

        float val = (diff * p) - (diff / 2.0f);

        if (val < minScroll)
        {
            val = minScroll;
        }
        else if (val > maxScroll)
        {
            val = maxScroll;
        }

        SetScrollPositionInternal(mNodeToScroll.Position.x, val);
    }

    /// <summary>
    /// Scroll so the coordinates are inside the view-port as much as is possible. Can be done with or without animation.
    /// If centered, the box is centered in the view-port.
    /// Scroll so that left-> right fits in X, bottom->top fits in Y.
    /// </summary>
    public void ScrollToBox(Vector2 leftBottom, Vector2 rightTop, bool animate, bool centered)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        // Calculate the size of the scroll view-port box we are manouevering to
        Vector2 boxSize = new Vector2(Width * 0.5f, Height * 0.5f);

        Vector2 rightTopScrollBox = mNodeToScroll.Position + boxSize;
        Vector2 leftBottomScrollBox = mNodeToScroll.Position - boxSize;

        // How we will possibly modify our current position.
        Vector2 scroll = mNodeToScroll.Position;

        // Check X bounds and alter if needed.
        if (CanScrollX)
        {
            if (centered)
            {
                scroll.x = (leftBottom.x + rightTop.x) / 2.0f;
            }
            else
            {
                if (leftBottom.x < leftBottomScrollBox.x)
                {
                    scroll.x = leftBottom.x + boxSize.x;
                }
                else if (rightTop.x > rightTopScrollBox.x)
                {
                    scroll.x = rightTop.x - boxSize.x;
                }
            }
        }

        // Check Y bounds and alter if needed.
        if (CanScrollY)
        {
            if (centered)
            {
                scroll.y = (leftBottom.y + rightTop.y) / 2.0f;
            }
            else
            {
                if (leftBottom.y < leftBottomScrollBox.y)
                {
                    scroll.y = leftBottom.y + boxSize.y;
                }
                else
                {
                    if (rightTop.y > rightTopScrollBox.y)
                    {
                        scroll.y = rightTop.y - boxSize.y;
                    }
                }
            }
        }

        // Flip us so we scroll in a correct fashion with the down-right moving UI scroll.
        scroll.x = -scroll.x;

        // Try to animate, if we are told to.
        if (animate)
        {
            AnimateToScrollPosition(scroll);
        }
        else
        {
            SetScrollPositionInternal(scroll, false);
        }
    }

    /// <summary>
    /// Returns the position required to scroll such that the point provided would be positioned in the center of the
    /// viewport
    /// </summary>
    /// <param name="pos">Position in local space to center on</param>
    /// <param name="allowOutOfBounds">If false, the position returned will be clamped to the scrollable area</param>
    /// <returns>The position required to scroll such that the point provided would be positioned in the center of
    ///          the viewport
    /// </returns>
    public Vector2 GetScrollPositionForCentering(Vector2 pos, bool allowOutOfBounds)
    {
        Vector2 result = Vector2.zero;
        if (mNodeToScroll != null)
        {
            result = -mNodeToScroll.Scale * pos;
            if(!allowOutOfBounds)
            {
                result = ClampScrollPos(result);
            }
        }

        return result;
    }

    #region Touch Processing
    /// <summary>
    /// Record the start of a tap. Trigger end of anything going on like scrolling or needing a retouch.
    /// </summary>
    protected virtual void HandleTapStart(FUICollider collider, FTouch touch)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        if (mAllowDragging)
        {
            // Stop any animation because the user is interacting.
            StopAnimating();

            mTouchStarted = true;
            mDragStartScrollPos = mNodeToScroll.Position;

            mLastDragUpdatePos = touch.Position;
            mLastDragUpdateTime = Time.realtimeSinceStartup;
            mVelocityEntries.Clear();

            // Stop any gliding that is going on
            if (mGliding)
            {
                // Touching a fast glide stops it without passing the touch to the children.
                if (mVelocity.sqrMagnitude > (cGlideCutoffSpeed * cGlideCutoffSpeed))
                {
                    mDragging = true;
                }

                mVelocity = Vector2.zero;
                mGliding = false;
            }


        } // CanScroll

        // Our drag normally doesn't block children touches until drag threshold exceeded,
        // but when gliding it does.
        if (!mDragging)
        {
            // Store what we actually hit so we can still send messages to the *touch* up without confusing
            // the game if we move the item around. Do our best to send a real down first.
            RecurseProcessTouch(touch, Futile.Root, ref mTouchStartChildNode, mCollider, this, false);
        }
    }

    private void RecurseProcessTouch(FTouch t, FNode n, ref FSingleTouchableInterface inProgressTouchable, FSingleTouchableInterface ignoreMe = null, FNode requiredAncestor = null, bool setSingleTouchable = true)
    {
        // Nothing left to do.
        if (n == null)
        {
            return;
        }

        // Nothing left to do.
        if (t == null)
        {
            return;
        }

        // If consumed abandon search.
        if (t.Consumed)
        {
            return;
        }

        int count = n.GetChildCount();
        for (int i = count - 1; i >= 0; i--)
        {
            RecurseProcessTouch(t, n.GetChildAt(i), ref inProgressTouchable, ignoreMe, requiredAncestor, setSingleTouchable);
            if (t.Consumed)
            {
                return;
            }
        }

        // If we are single touchable, check us too.
        FSingleTouchableInterface sti = n as FSingleTouchableInterface;
        if (n != null)
        {
            FInputManager.Instance.ProcessSingleTouch(t, sti, ref inProgressTouchable, ignoreMe, requiredAncestor, setSingleTouchable);
        }
    }

    /// <summary>
    /// Start with a desired delta, tension if needed.
    /// </summary>
    protected Vector2 ComputeTensionedNewPos(Vector2 delta)
    {
        if (mNodeToScroll == null)
        {
            return Vector2.zero;
        }

        Vector2 newPos = mNodeToScroll.Position + delta;
        float xOverFactor = 0.0f;
        float yOverFactor = 0.0f;

        float minX = GetMinScrollX();
        float maxX = GetMaxScrollX();
        if ((newPos.x < minX) && (delta.x < 0))
        {
            xOverFactor = (minX - newPos.x) / Width;
        }
        else if ((newPos.x > maxX) && (delta.x > 0))
        {
            xOverFactor = (newPos.x - maxX) / Width;
        }

        float minY = GetMinScrollY();
        float maxY = GetMaxScrollY();
        if ((newPos.y < minY) && (delta.y < 0))
        {
            yOverFactor = (minY - newPos.y) / Height;
        }
        else if ((newPos.y > maxY) && (delta.y > 0))
        {
            yOverFactor = (newPos.y - maxY) / Height;
        }

        // Tensioning equation.
        delta.x *= Mathf.Exp(-xOverFactor * cTensionExponent);
        delta.y *= Mathf.Exp(-yOverFactor * cTensionExponent);

        newPos = mNodeToScroll.Position + delta;

        return newPos;
    }

    /// <summary>
    /// Scroll the back around if we are dragging. Also decide if we should start dragging based
    /// on a drag threshold if we aren't already dragging.
    /// </summary>
    protected virtual void HandleTapMove(FUICollider collider, FTouch touch)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        // Can we scroll at all (flags internally)? If animating we disable touch, so that animating
        // isn't messed up.
        if (!mAllowDragging || mIsAnimating)
        {
            return;
        }

        // Prepare delta
        Vector2 delta = touch.Position - mLastDragUpdatePos;

        // Clamp off any dimensions we can't scroll in.
        if (!CanScrollX)
        {
            delta.x = 0.0f;
        }
        else if (!CanScrollWhenWidthFits && !CanScrollAgainstTensionWhenWidthFits)
        {
            // Don't unnecessarily drag exact width items side to side that will have to snap back.
            float targetWidth = mNodeToScroll.Width * mNodeToScroll.Scale;
            if ((targetWidth - Width) < cMatchedSizeEpsilon)
            {
                delta.x = 0.0f;
            }
        }

        if (!CanScrollY)
        {
            delta.y = 0.0f;
        }
        else if (!CanScrollWhenHeightFits && !CanScrollAgainstTensionWhenHeightFits)
        {
            // Don't unnecessarily drag exact height items up/down that will have to snap
            float targetHeight = mNodeToScroll.Height * mNodeToScroll.Scale;
            if ((targetHeight - Height) < cMatchedSizeEpsilon)
            {
                delta.y = 0.0f;
            }
        }

        // Check if a drag should start.
        if (!mDragging)
        {
            if (delta.magnitude < DragThreshold)
            {
                return;
            }


            // We assume our stored touch start child is valid here.
            // The touch has become a drag, so send a cancel to the child that got the touch start
            // so it doesn't act on the press.
            FTouch dragMoveTouch = touch;
            dragMoveTouch.Phase = TouchPhase.Canceled;

            // Let the child that got the touch start receive the cancel.
            FInputManager.Instance.TheSingleTouchable = mTouchStartChildNode;
            FSingleTouchableInterface stiDragMoveTouchStart = null;
            RecurseProcessTouch(dragMoveTouch, Futile.Root, ref stiDragMoveTouchStart, mCollider, this);

            // Back to normal
            FInputManager.Instance.TheSingleTouchable = mCollider;
            mDragging = true;
        }

        // We'll want to calculate velocity in pos/sec.
        float time = Time.realtimeSinceStartup;

        // If we are dragging due to a two-finger scene, the zoom goes through this space (and we don't want to drag)
        if (mSecondTouch)
        {
            ProcessZoom(touch.Position, true);
            mLastDragUpdatePos = touch.Position;
            mFirstTouchLocalPos = mNodeToScroll.LocalToLocal(this, mLastDragUpdatePos);
            mLastDragUpdateTime = time;
            return;
        }

        //	*********** Below are only true for single finger, non-zooming drags, normal use case ********
        // Update the position
        Vector2 newPos = ComputeTensionedNewPos(delta);

        SetScrollPositionInternal(newPos, false);

        // Update velocity entries
        float dt = time - mLastDragUpdateTime;
        if (dt > FMath.Epsilon)
        {
            FVelocityEntry entry = new FVelocityEntry();
            entry.Time = time;
            entry.Velocity = delta / dt;
            mVelocityEntries.Add(entry);
        }
        RemoveOldVelocityEntries();

        mLastDragUpdateTime = time;
        mLastDragUpdatePos = touch.Position;
    }

    /// <summary>
    /// Signal that we finished a touch. Start a glide scroll to continue dragging naturally if
    /// we were previously dragging. Stop motion based on normal bounds.
    /// </summary>
    protected virtual void HandleTapEnd(FUICollider collider, FTouch touch)
    {
        mSecondTouch = false;

        // Not dragging or touched, don't do anything. Exit.
        if (!mTouchStarted && mAllowDragging)
        {
            mWasZooming = false;
            return;
        }

        if (!mDragging)
        {
            // We never actually started a drag, send a new "up" to the child we hit before. They should be able to press properly,
            // up down still, but not a "drag".
            FInputManager.Instance.TheSingleTouchable = mTouchStartChildNode;
            FSingleTouchableInterface stiDragMoveTouchEnd = null;
            RecurseProcessTouch(touch, Futile.Root, ref stiDragMoveTouchEnd, mCollider, this);
        }
        else
        {
            // Compute the glide velocity from the recent drag samples.
            mVelocity = Vector2.zero;

            // For zoom don't take drag motions prior to zoom start or end.
            if (mWasZooming)
            {
                mVelocityEntries.Clear();
                mGliding = false;
            }
            else
            {
                HandleTapMove(collider, touch);
                mGliding = true;

                if (mVelocityEntries.Count > 0)
                {
                    float t = Time.realtimeSinceStartup;

                    // Weighted avg of velocity components.
                    float totalWeight = 0.0f;

                    for (int i = 0; i < mVelocityEntries.Count; ++i)
                    {
                        // Calculate weight
                        float w = 1.0f - (t - mVelocityEntries[i].Time) / cGlideSetWindow;
                        w *= w;
                        float fw = Mathf.Lerp(.1f, 1.0f, w);

                        // Update velocity and weights.
                        totalWeight += fw;
                        mVelocity += fw * mVelocityEntries[i].Velocity;
                    }

                    mVelocity /= totalWeight;
                }
            }
        }

        // Record the end of a drag and reset all state that isn't itself persistent (e.g. velocity is).
        // Make sure that we do this after we check our state for normal tap and drag ending behavior.
        mDragging = false;
        mTouchStarted = false;
		mWasZooming = false;

        mVelocityEntries.Clear();
    }
    #endregion Touch Processing

    #region Update subscribing
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }
    #endregion Update subscribing


    /// <summary>
    /// Continue updates for if we need to "Glide" or snap back because something is off bounds.
    /// </summary>
    protected override void HandleUpdate()
    {
        // Note, we always assume nothing is changing unless we prove otherwise this idle step. This will always get reset
        // if we find anything to changes.
        mIsIdle = true;

        // Prepare DT
        base.HandleUpdate();
        float newTime = Time.realtimeSinceStartup;
        float deltaTime = newTime - mLastUpdateTime;
        mLastUpdateTime = newTime;
        if (deltaTime > 0.1f)
        {
            deltaTime = 0.1f;
        }

        // We're using touch to drag manually.
        if (mDragging)
        {
            return;
        }

        // Nothing to do.
        if (mNodeToScroll == null)
        {
            return;
        }

        // Lock off asynchronous changes while we are animating.
        if (mIsAnimating)
        {
            UpdateAnimation(deltaTime);
        }

        if (mOutOfBounds && !mIsAnimating)
        {
            float xOverFactor = 0.0f;
            float yOverFactor = 0.0f;

            // Snap back to normal bounds from being dragged or glided to being out-of-bounds
            // Animate backwards to where we are too much.
            Vector2 scrollPos = mNodeToScroll.Position;
            Vector2 restoreFactor = Vector2.zero;
            float minX = GetMinScrollX();
            float maxX = GetMaxScrollX();
            if (scrollPos.x < minX)
            {
                restoreFactor.x = (minX - scrollPos.x);
            }
            else if (scrollPos.x > maxX)
            {
                restoreFactor.x = (maxX - scrollPos.x);
            }

            float minY = GetMinScrollY();
            float maxY = GetMaxScrollY();
            if (scrollPos.y < minY)
            {
                restoreFactor.y = (minY - scrollPos.y);
            }
            else if (scrollPos.y > maxY)
            {
                restoreFactor.y = (maxY - scrollPos.y);
            }

            xOverFactor = Mathf.Abs(restoreFactor.x) / Width;
            yOverFactor = Mathf.Abs(restoreFactor.y) / Height;

            xOverFactor = cMinRestoreFactor * Mathf.Exp(xOverFactor * cRestoreExponent);
            yOverFactor = cMinRestoreFactor * Mathf.Exp(yOverFactor * cRestoreExponent);

            if (xOverFactor < cMinRestoreFactor)
            {
                xOverFactor = cMinRestoreFactor;
            }

            if (yOverFactor < cMinRestoreFactor)
            {
                yOverFactor = cMinRestoreFactor;
            }

            restoreFactor.x *= deltaTime * xOverFactor;
            restoreFactor.y *= deltaTime * yOverFactor;

            // Maintain glide speed when restoring to bounds.
            if (mGliding)
            {
                Vector2 v = (1.0f / deltaTime) * restoreFactor;
                if (mVelocity.x < 0.0f && v.x > 0.0f)
                {
                    mVelocity.x += v.x;
                    if (mVelocity.x > 0.0f)
                    {
                        mVelocity.x = 0.0f;
                    }
                }
                else if (mVelocity.x > 0.0f && v.x < 0.0f)
                {
                    mVelocity.x += v.x;
                    if (mVelocity.x < 0.0f)
                    {
                        mVelocity.x = 0.0f;
                    }
                }
                else if (mVelocity.y < 0.0f && v.y > 0.0f)
                {
                    mVelocity.y += v.y;
                    if (mVelocity.y > 0.0f)
                    {
                        mVelocity.y = 0.0f;
                    }
                }
                else if (mVelocity.y > 0.0f && v.y < 0.0f)
                {
                    mVelocity.y += v.y;
                    if (mVelocity.y < 0.0f)
                    {
                        mVelocity.y = 0.0f;
                    }
                }
            }

            SetScrollPositionInternal(mNodeToScroll.Position + restoreFactor, false);
        }

        // Zoom bounds back to normal 
        // (Done after scroll so corners of the scroll can get bounded if needed).
        if (mZoomOutOfBounds && !mIsAnimating)
        {
            float xOverNormBoundsFactor = 0.0f;
            float curScale = mNodeToScroll.Scale;
            float zoomBoundsFactor = 0.0f;

            // Snap back to normal bounds from being zoomed to being out-of-bounds
            if (curScale < MinZoomScale)
            {
                zoomBoundsFactor = (MinZoomScale - curScale);
            }
            else if (curScale > MaxZoomScale)
            {
                zoomBoundsFactor = (MaxZoomScale - curScale);
            }


            xOverNormBoundsFactor = Mathf.Abs(zoomBoundsFactor) / cZoomTensionDistance;

            xOverNormBoundsFactor = 1.0f - Mathf.Exp(-xOverNormBoundsFactor * cZoomRestoreExponent);

            if (xOverNormBoundsFactor < cMinZoomRestoreFactor)
            {
                xOverNormBoundsFactor = cMinZoomRestoreFactor;
            }

            zoomBoundsFactor *= deltaTime * xOverNormBoundsFactor;

            SetZoomScale(mNodeToScroll.Scale + zoomBoundsFactor);
        }

        // Slow down glide motions. Precede normal bounds restricting too.
        if (mGliding && !mIsAnimating)
        {
            Vector2 newPos = mNodeToScroll.Position;
            newPos += deltaTime * mVelocity;

            // Drag reduces velocity in each axis.
            Vector2 drag = deltaTime * cGlideDrag * mVelocity;
            mVelocity -= drag;

            // Don't reverse the velocity
            if (drag.x > 0.0f && mVelocity.x < 0.0f)
            {
                mVelocity.x = 0.0f;
            }

            if (drag.x < 0.0f && mVelocity.x > 0.0f)
            {
                mVelocity.x = 0.0f;
            }

            if (drag.y > 0.0f && mVelocity.y < 0.0f)
            {
                mVelocity.y = 0.0f;
            }

            if (drag.y < 0.0f && mVelocity.y > 0.0f)
            {
                mVelocity.y = 0.0f;
            }


            // Cap velocity
            if (mVelocity.x > cMaxGlideSpeed)
            {
                mVelocity.x = cMaxGlideSpeed;
            }

            if (mVelocity.x < -cMaxGlideSpeed)
            {
                mVelocity.x = -cMaxGlideSpeed;
            }

            if (mVelocity.y > cMaxGlideSpeed)
            {
                mVelocity.y = cMaxGlideSpeed;
            }

            if (mVelocity.y < -cMaxGlideSpeed)
            {
                mVelocity.y = -cMaxGlideSpeed;
            }

            SetScrollPositionInternal(newPos, false);

            // Stop looping if so slow it doesn't matter.
            if (mVelocity.magnitude < 0.1f)
            {
                mGliding = false;
            }
        }

        // Force an update if the position has changed
        mNodeToScroll.UpdateMatrix();
        mSecondTouchLocalPos = mNodeToScroll.LocalToLocal(this, mSecondTouchPos);
        mFirstTouchLocalPos = mNodeToScroll.LocalToLocal(this, mLastDragUpdatePos);

        if (mCanAutoExpand)
        {
            if (FConfigCore.DeallocateListItems)
            {
                DoDeallocation(4);
            }

            if (Futile.AppInLowMemoryMode && FConfigCore.UnloadFrames > 0 && FDynamicAtlas.TotalSpritesLoaded > mLastIconsLoaded + FConfigCore.UnloadFrames + 30)
            {
                mLastIconsLoaded = FDynamicAtlas.TotalSpritesLoaded;
                CleanupUnityAPIGarbageFromDynamicIcons();
            }
        }

        // If Idle, then preload
        if (mIsIdle && mCanAutoExpand)
        {
            ++mIdleCount;

            if (mIdleCount > 10)
            {
                DoOnePreload();
            }
            if (mIdleCount > 10 && Futile.AppInLowMemoryMode && FConfigCore.UnloadFrames > 0 && 
                FDynamicAtlas.TotalSpritesLoaded > mLastIconsLoaded + FConfigCore.UnloadFrames)
            {
                mLastIconsLoaded = FDynamicAtlas.TotalSpritesLoaded;
                CleanupUnityAPIGarbageFromDynamicIcons();
            }
        }
        else
        {
            mIdleCount = 0;
        }
    }

    private void CleanupUnityAPIGarbageFromDynamicIcons()
    {
        FUtil.UnloadUnusedAssets();
        FUtil.GCCollect();
    }

    protected virtual void DoOnePreload()
    {
    }

    protected virtual void DoDeallocation(int count)
    {
    }

    /// <summary>
    /// Remove velocity entries that are too old.
    /// </summary>
    protected void RemoveOldVelocityEntries()
    {
        float time = Time.realtimeSinceStartup;

        for (int i = mVelocityEntries.Count - 1; i >= 0; --i)
        {
            if (time - mVelocityEntries[i].Time > cGlideSetWindow)
            {
                mVelocityEntries.RemoveAt(i);
            }
        }

    }

    #region Zooming

    /// <summary>
    /// Process multiple touch state for "pinching" to change the zoom level.
    /// </summary>
    protected void HandleAdditionalTouch(FUICollider collider, FTouch touch)
    {
        if (CanZoom && touch.FingerID == 1)
        {
            if (touch.Phase == TouchPhase.Began)
            {
                mSecondTouch = true;
                mDragging = true;
                mSecondTouchPos = touch.Position;
                mLastSecondTouchDistance = Vector2.Distance(mSecondTouchPos, mLastDragUpdatePos);
                if (mLastSecondTouchDistance < cMinZoomDistance)
                {
                    mLastSecondTouchDistance = cMinZoomDistance;
                }

                mNodeToScroll.UpdateMatrix();
                mFirstTouchLocalPos = mNodeToScroll.LocalToLocal(this, mLastDragUpdatePos);
                mSecondTouchLocalPos = mNodeToScroll.LocalToLocal(this, mSecondTouchPos);
            }
            else if (touch.Phase == TouchPhase.Moved)
            {
                ProcessZoom(touch.Position, false);
                mSecondTouchPos = touch.Position;
            }
            else if (touch.Phase == TouchPhase.Ended || touch.Phase == TouchPhase.Canceled)
            {
                mSecondTouch = false;
            }
        }
    }

    /// <summary>
    /// Used to zoom objects; includes the primary call for doing a screen-pinch, as well as re-entrant
    /// calls from the standard way to process movement to keep only this routine as the way
    /// zooming works.
    /// </summary>
    protected void ProcessZoom(Vector2 pos, bool firstFinger)
    {
        // Second finger animating two finger zoom, two finger zoom in/out if allowed.
        if (mSecondTouch && mCanZoom && mNodeToScroll != null)
        {
            mWasZooming = true;

            Vector2 localOppositePos = firstFinger ? mFirstTouchLocalPos : mSecondTouchLocalPos;
            float curDistance = firstFinger ? Mathf.Max(Vector2.Distance(pos, mSecondTouchPos), cMinZoomDistance) : Mathf.Max(Vector2.Distance(pos, mLastDragUpdatePos), cMinZoomDistance);

            // Always animate if we can tell we get two fingers and have a chance to compare.
            if (mLastSecondTouchDistance > 0.1f)
            {
                float factor = curDistance / mLastSecondTouchDistance;

                // e.g. factor 1.05 * 0.06 = 0.063
                float desiredScale = factor * mNodeToScroll.Scale;
                float delta = desiredScale - mNodeToScroll.Scale;

                // If we have exceeded normal zoom-out ratio tension it
                float xOverFactor = 0.0f;
                if (desiredScale < MinZoomScale)
                {
                    if (delta < 0.0f)
                    {
                        xOverFactor = (MinZoomScale - desiredScale) / 2.0f;
                    }
                }
                else if (desiredScale > MaxZoomScale)
                {
                    if (delta > 0.0f)
                    {
                        xOverFactor = (desiredScale - MaxZoomScale) / 2.0f;
                    }
                }


                // Tensioning equation.
                delta *= Mathf.Exp(-xOverFactor * cZoomTensionExponent);

                SetZoomScale(mNodeToScroll.Scale + delta);

                mNodeToScroll.UpdateMatrix();
            }

            Vector2 localPos = mNodeToScroll.LocalToLocal(this, pos);
            Vector2 deltaLocal = localPos - localOppositePos;
            Vector2 deltaWorld = mNodeToScroll.Scale * deltaLocal;

            // Make sure we don't leave our bounds
            Vector2 newPos = ComputeTensionedNewPos(deltaWorld);
            SetScrollPositionInternal(newPos, false);

            mNodeToScroll.UpdateMatrix();

            // Recalculate the first and second finger positions
            mFirstTouchLocalPos = firstFinger ? localPos : mNodeToScroll.LocalToLocal(this, mLastDragUpdatePos);
            mSecondTouchLocalPos = firstFinger ? mNodeToScroll.LocalToLocal(this, mSecondTouchPos) : localPos;

            // Record to compare same in later update.
            mLastSecondTouchDistance = curDistance;
        } // end 2 finger zooming.
    }

    /*
     * Set a "zoom" level for scaling the Scroll Nodes contained object. Flags if we are
     * now scaled out of the normal zoom bounds or scrolled out of the normal scroll bounds,
     * so later updates restore us back to them.
     */
    public void SetZoomScale(float scale)
    {
        if (mNodeToScroll != null)
        {
            // Clamp off by hard limits.
            if (mHardMinZoomScale > 0.0f)
            {
                scale = Mathf.Max(mHardMinZoomScale, scale);
            }
            if (mHardMaxZoomScale > 0.0f)
            {
                scale = Mathf.Min(mHardMaxZoomScale, scale);
            }

            // Set, flag out-of-bounds.
            mNodeToScroll.Scale = scale;
            mZoomOutOfBounds = scale < MinZoomScale || scale > MaxZoomScale;


            // Flag out-of-bounds if we zoom so far out we need to snap back to safe area.
            Vector2 pos = mNodeToScroll.Position;
            mOutOfBounds = (pos.x < GetMinScrollX()) || (pos.x > GetMaxScrollX()) ||
                            (pos.y < GetMinScrollY()) || (pos.y > GetMaxScrollY());
        }
    }

    #endregion Zooming

    /// <summary>
    /// Clamp a scroll position its effective bounds. Allow a complete default
    /// if we don't scroll in some direction, always 0.0f.
    /// </summary>
    public Vector2 ClampScrollPos(Vector2 scrollPos)
    {
        float minX = GetMinScrollX();
        float maxX = GetMaxScrollX();
        scrollPos.x = Mathf.Clamp(scrollPos.x, minX, maxX);

        float minY = GetMinScrollY();
        float maxY = GetMaxScrollY();
        scrollPos.y = Mathf.Clamp(scrollPos.y, minY, maxY);

        return scrollPos;
    }

    /// <summary>
    /// Make sure any glides stop.
    /// </summary>
    public void StopMovement()
    {
        mOutOfBounds = false;
        mGliding = false;
        mDragging = false;
        mVelocityEntries.Clear();
        mVelocity.Set(0.0f, 0.0f);
        StopAnimating();
    }

    /// <summary>
    /// Make sure the animation is stopped and not running.
    /// </summary>
    public void StopAnimating()
    {
        if (!mIsAnimating)
        {
            return;
        }

        mIsAnimating = false;
        mAnimationStartPosition = Vector2.zero;
        mAnimationEndPosition = Vector2.zero;
        mAnimationVelocity = Vector2.zero;
        mAnimationDuration = 0.0f;
        mNodeToScroll.MarkDirtyRecursive();

        if (ItemsUseScrollNodeAsRootMotionParent)
        {
            mNodeToScroll.SetRootMotionRecursive(mNodeToScroll);
        }
        mNodeToScroll.SetMatrixDirty();

        if (ScrollCompleteAction != null)
        {
            // We must stop animating first, or our next scroll to location thinks it will restart the animation.
            Action completeAction = ScrollCompleteAction;
            ScrollCompleteAction = null;
            completeAction();
        }
    }

    /// <summary>
    /// Start to animate to the given scroll position. Takes default speed and computes the path, but
    /// obeys (and snaps to) any bounds.
    /// </summary>
    protected bool AnimateToScrollPosition(Vector2 newPosition)
    {
        return AnimateToScrollPosition(newPosition, -1);
    }

    /// <summary>
    /// Start to animate to the given scroll position. Takes a given duration and creates a path for scrolling, but
    /// obeys (and snaps to) any bounds.
    /// </summary>
    protected bool AnimateToScrollPosition(Vector2 newPosition, float duration)
    {
        // Don't interrupt a drag or an animation.
        if (mDragging || mGliding)
        {
            return false;
        }

        // Finish a past animation and start again.
        if (mIsAnimating)
        {
            SetScrollPositionInternal(mAnimationEndPosition, true);
        }

        // Flag new animation
        mIsAnimating = true;

        // Get the current scroll location.
        mAnimationStartPosition = ScrollPosition;

        // Setup our in-progress end.
        mAnimationEndPosition = newPosition;

        // Normalize this to units/s.
        mAnimationVelocity = mAnimationEndPosition - mAnimationStartPosition;

        // Determine overall duration.
        if (duration < 0.0f)
        {
            if (DefaultAnimationSpeed < 0.0f)
            {
                duration = 1.0f;
            }
            else
            {
                // Seconds for any path.
                float pathDistance = mAnimationVelocity.magnitude;
                duration = pathDistance / DefaultAnimationSpeed;
            }
        }

        // Normalize
        mAnimationVelocity /= duration;

        // Setup overall timetable.
        mAnimationDuration = duration;

        return true;

    }

    /// <summary>
    /// Animates our movement to the ScrollToPosition or Bounds, even overriding the position for
    /// outside forces like touch.
    /// </summary>
    protected void UpdateAnimation(float deltaTime)
    {
        bool hitBounds = false;
        float smallDt = deltaTime;

        Vector2 newPosition = Vector2.zero;

        // Due to frame-independence, we often have to make the last step of a smaller dt than the usual.
        if (mAnimationDuration < deltaTime)
        {
            // Clamp off to final position time
            newPosition = mAnimationEndPosition;
            hitBounds = true;
        }
        else
        {
            // Get new position.
            mAnimationDuration -= deltaTime;
            Vector2 delta = mAnimationVelocity * smallDt;
            newPosition = ScrollPosition + delta;
        }

        // Clamp off if we would poke outside of bounds
        float minX = GetMinScrollX();
        float maxX = GetMaxScrollX();
        float minY = GetMinScrollY();
        float maxY = GetMaxScrollY();
        if (newPosition.x < minX)
        {
            newPosition.x = minX;
            hitBounds = true;
        }
        else if (newPosition.x > maxX)
        {
            newPosition.x = maxX;
            hitBounds = true;
        }

        if (newPosition.y < minY)
        {
            newPosition.y = minY;
            hitBounds = true;
        }
        else if (newPosition.y > maxY)
        {
            newPosition.y = maxY;
            hitBounds = true;
        }

        SetScrollPositionInternal(newPosition, true);

        // These checks should be redundant, but if somehow something goes wrong anyhow, stop it.
        if (hitBounds || mOutOfBounds)
        {
            StopAnimating();
        }
    }
}
