/*
 * Turns a rectangular, anchored hit area into a touch target for FInputManager's single-touch
 * dispatch, and raises press, move, release, cancel and additional-touch callbacks for each touch
 * phase. HandleTouchEvent offers this collider to FInputManager.ProcessSingleTouch, and the
 * FSingleTouchableInterface handlers below receive the touch phases: Began sets mPressed, and
 * Ended or Canceled clear it. While the node is on stage, HandleTooltipUpdate runs every frame and
 * turns how long mPressed has held into show or hide calls on the optional FUITooltip. SetSize and
 * Anchor together place the rect relative to the node origin, and an optional parent container
 * collider limits when hit tests succeed.
 */
using System;

using UnityEngine;
/// <summary>
/// The Futile UI collider. A UI object that will respond to touch events.
/// </summary>
public class FUICollider : FNode, FSingleTouchableInterface
{
    /// <summary>
    /// The collider rect.
    /// </summary>
    protected Rect mCollider;

    /// <summary>
    /// The collider anchor. 
    /// </summary>
    protected Vector2 mAnchor;

    /// <summary>
    /// Whether or not this collider wants additional touches.
    /// </summary>
    protected bool mWantAdditionalTouches;

    /// <summary>
    /// The parent collider if this collider is a child of another collider.
    /// </summary>
    protected FUICollider mParentContainerCollider;

    /// <summary>
    /// The tooltip, can be null.
    /// </summary>
    protected FUITooltip mTooltip;

    // UICollider signals.
    protected event Action<FUICollider, FTouch> mSignalPress;
    protected event Action<FUICollider, FTouch> mSignalMove;
    protected event Action<FUICollider, FTouch> mSignalRelease;
    protected event Action<FUICollider, FTouch> mSignalCancel;
    protected event Action<FUICollider, FTouch> mSignalAdditionalTouch;

    /// <summary>
    /// Set when a touch begins inside the rect and cleared on end or cancel; HandleTooltipUpdate
    /// reads it every frame to time the press.
    /// </summary>
    protected bool mPressed;
    /// <summary>
    /// Seconds of unscaled time the current press has lasted; it drops back to zero on any frame
    /// where mPressed is false.
    /// </summary>
    protected float mPressDuration;

    /// <summary>
    /// Threshold that separates a release from a cancel, compared against the distance from the
    /// release point to the rect. At float.MaxValue every release counts as a release until
    /// AddSignalRelease lowers it to 150.
    /// </summary>
    protected float mReleaseActivationDistance = float.MaxValue;

    #region public methods and properties

    /// <summary>
    /// The UI collider constructor.
    /// </summary>
    public FUICollider(string name = "", bool wantAdditionalTouches = false)
    {
        // The prefix is applied only when a name is given, so "Play" becomes "ColliderPlay" and an
        // empty name leaves Name untouched.
        if (!string.IsNullOrEmpty(name))
        {
            Name = "Collider" + name;
        }
        // Integer literals pick the int overload, giving a zero-size rect centred on the anchor;
        // Rect.Contains needs x < xMax, so nothing is hit until a real size is set.
        SetSize(0, 0);

        mWantAdditionalTouches = wantAdditionalTouches;

        Data = -1;

        Enabled = true;
        PassThrough = false;
    }

    /// <summary>
    /// Gets the collider rect. We use a property as to not have Unity draw a Rect in Unity Inspector.
    /// </summary>
    public Rect ColliderRect
    {
        get { return mCollider; }
    }

    /// <summary>
    /// Gets or sets the collider's anchor.
    /// </summary>
    public Vector2 Anchor
    {
        get { return mAnchor; }
        // The rect offset is recomputed at once; SetSize resets the anchor to centre, so set
        // Anchor after SetSize, not before.
        set { mAnchor = value; UpdatePosition(); }
    }

    /// <summary>
    /// Gets a value indicating whether or not this collider wants additional touches.
    /// </summary>
    public bool WantAdditionalTouches
    {
        get { return mWantAdditionalTouches; }
    }

    /// <summary>
    /// Gets or sets the data as an int if you need it.
    /// </summary>
    public int Data
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets whether or not this is enabled.  Colliders are by default.
    /// </summary>

    public bool Enabled
    {
        get;
        set;
    }

    public float ReleaseActivationDistance
    {
        get { return mReleaseActivationDistance; }
        set { mReleaseActivationDistance = value; }
    }

    #region FSingleTouchableInterface

    /// <summary>
    /// Gets the FNode represented by the touchable.  For UI, it is itself.
    /// </summary>
    public virtual FNode SingleTouchableNode
    {
        get { return this; }
    }

    #endregion

    /// <summary>
    /// Gets the a name for this UI collider.
    /// </summary>
    public string LogName
    {
        get { return "UICollider" + Name; }
    }

    /// <summary>
    /// Gets or sets whether this collider passes its processed 
    /// touch onto the next touchable if available.
    /// </summary>
    public bool PassThrough
    {
        get;
        set;
    }

    /// <summary>
    /// Allocate a tooltip for this collider.
    /// </summary>
    public void AllocateTooltip(FUITooltip.TooltipStyle style, OuterDock dock, params string[] lines)
    {
        mTooltip = new FUITooltip(this, style, dock, lines);
    }

    /// <summary>
    /// Destroy the tooltip for this collider.
    /// </summary>
    public void DestroyTooltip()
    {
        if (mTooltip != null)
        {
            mTooltip = null;
        }
    }

    /// <summary>
    /// Handle tooltip update. This is signaled to be called through SignalUpdate. 
    /// This method is a NOP if there's no UIToolTip set for this.
    /// </summary>
    protected void HandleTooltipUpdate()
    {
        if (mTooltip == null)
        {
            return;
        }

        if (!mTooltip.HasContents)
        {
            return;
        }

        bool show1 = false;

        // Adds unscaled frame time while pressed, so a timeScale of zero still lets the tooltip
        // appear. At 60 fps about 30 held frames reach the 0.5 s threshold, and one unpressed
        // frame restarts the count.
        mPressDuration = (this.mPressed) ? (mPressDuration += Time.unscaledDeltaTime) : 0.0f;
        show1 = mTooltip.ShouldShowTooltip(mPressDuration);

        // Runs every frame on both paths: ShowTooltip redocks the node beside the collider each
        // time, and HideTooltip does nothing once the node is already hidden.
        if (show1)
        {
            mTooltip.ShowTooltip(this);
        }
        else
        {
            mTooltip.HideTooltip();
        }
    }

    /// <summary>
    /// Get the collider's parent container collider.
    /// </summary>
    public FUICollider GetParentContainerCollider()
    {
        return mParentContainerCollider;
    }

    /// <summary>
    /// Set the collider's parent container collider. This will NOP and will not allow any assignment that would lead to an infinite loop. 
    /// This call doesn't change the actual transform hierarchy in any way. You'll want to call the method as well as set the parent node.
    /// </summary>
    /// <param name = "parentContainerCollider">The parent UI collider that's to be checked and, if verified, will be assigned to this UI collider.
    /// You can set null to remove an already assigned parent container.</param>
    public void SetParentContainerCollider(FUICollider parentContainerCollider)
    {
        // This will NOP if the collider is already in the involved in the chain.
        for (FUICollider parent = parentContainerCollider; parent != null; parent = parent.GetParentContainerCollider())
        {
            // Walks upward from the candidate parent; if A is already B's parent, calling
            // A.SetParentContainerCollider(B) reaches A and returns, and passing this collider
            // itself is refused on the first step.
            if (parent == this)
            {
                return;
            }
        }

        // Null skips the loop and clears the parent container.
        mParentContainerCollider = parentContainerCollider;
    }

    /// <summary>
    /// Sets the button size by casting the input as an int.
    /// </summary>
    public virtual void SetSize(float sizeX, float sizeY)
    {
        // Floors rather than rounds, so 10.7 becomes 10 and -0.5 becomes -1.
        SetSize(Mathf.FloorToInt(sizeX), Mathf.FloorToInt(sizeY));
    }

    /// <summary>
    /// Sets the button size by using the vector's x and y.
    /// </summary>
    public virtual void SetSize(Vector2 size)
    {
        SetSize(size.x, size.y);
    }

    /// <summary>
    /// Sets the button size by casting the input as an int.
    /// </summary>
    public virtual void SetSize(int sizeX, int sizeY)
    {
        mCollider.width = sizeX;
        mCollider.height = sizeY;
        // Every size change puts the anchor back at the centre, discarding any custom anchor.
        mAnchor = new Vector2(0.5f, 0.5f); // default it to center, not great?
        UpdatePosition();
    }

    /// <summary>
    /// Returns true if the given point, which is in global space, is inside this UI collider.
    /// </summary>
    public bool ContainsPoint(Vector2 point, FSingleTouchableInterface ignoreTouchable = null)
    {
        // This will allow us to limit the hit rect to the collider.
        if (mParentContainerCollider != null && ignoreTouchable != mParentContainerCollider)
        {
            // A collider with a parent container only reports a hit when the point is also
            // inside that parent, unless the caller passes that parent as ignoreTouchable.
            if (!mParentContainerCollider.ContainsPoint(point, ignoreTouchable))
            {
                return false;
            }
        }

        // Rect.Contains includes the min edge and excludes the max edge: with a 100x40 centred
        // rect, local (-50, 0) hits and (50, 0) misses.
        Vector2 point_transformed = GlobalToLocal(point);
        bool result = mCollider.Contains(point_transformed);

        return result;
    }

    #endregion

    #region internal methods

    /// <summary>
    /// Updates the position internally (relative to the anchor.)
    /// </summary>
    protected virtual void UpdatePosition()
    {
        // Offsets the rect by the anchor fraction of its size: width 100, height 40 and anchor
        // (0.5, 0.5) give x = -50, y = -20, so the rect spans -50..50 by -20..20 around the node
        // origin; anchor (0, 0) starts it at the origin.
        mCollider.x = -mAnchor.x * mCollider.width;
        mCollider.y = -mAnchor.y * mCollider.height;
    }

    #endregion

    #region FNode Overrides

    /// <summary>
    /// Called when this or one of its parent nodes is added to the stage. Registers the tooltip update.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Registration here is paired with the removal in HandleRemovedFromStage, so the tooltip
        // timer only runs while the collider is on stage.
        Futile.Instance.AddSignalUpdate(HandleTooltipUpdate);
    }

    /// <summary>
    /// Called when this or one of its parent nodes is removed from the stage. Unregisters the tooltip update.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.Instance.RemoveSignalUpdate(HandleTooltipUpdate);
    }

    /// <summary>
    /// Handles touch events. This should be called from the InputManager's HandleTouchEvent. 
    /// This method is simply a pass through for passing the input handling to its handlers as well as 
    /// notifying its assigns to indicate something happened. We run this method dirty in order to squeeze the 
    /// collider into the pool of touchables that FInputManager can dispatch a signel single touch.
    /// </summary>
    /// <param name = "deltaTime">The time that's passed since the last touch event.</param>
    /// <param name = "t">The touch we're being passed by FInputManager.</param>
    public override void HandleTouchEvent(float deltaTime, FTouch t)
    {
        FSingleTouchableInterface foundTouchable = null;

        // This is where the magic happens; put the collider in the list of possible touchables and have FInputManager
        // figure out if we can actually have it.
        FInputManager.Instance.ProcessSingleTouch(t, this, ref foundTouchable, null, null, true);
        if (t.Consumed)
        {
            return;
        }
    }

    #endregion

    #region FInputManager Support

    #region FSingleTouchableInterface inherits

    /// <summary>
    /// Called when a touch begins.
    /// </summary>
    /// <returns><c>true</c>, if touch target handled the touch began, <c>false</c> otherwise.</returns>
    /// <param name = "touch">The touch just began.</param>
    /// <param name = "ignoreTouchable">A touchable to ignore if this target has the ability to pass through to 
    /// another touchable.</param>
    public virtual bool HandleSingleTouchBegan(FTouch touch, FSingleTouchableInterface ignoreTouchable = null)
    {
        // We don't handle a touch if the touch is not within the rect or this is not enabled.
        if (!Enabled || !ContainsPoint(touch.Position, ignoreTouchable))
        {
            // Disabled colliders never press, and a miss leaves mPressed untouched.
            return false;
        }

        // We have a button push, which is viable if the signal is there, i.e. not null.
        if (mSignalPress != null)
        {
            mSignalPress(this, touch);
        }

        // Set even for pass-through colliders, so their tooltip timer still runs.
        mPressed = true;

        // If we're passing through, we don't handle this touch.  Otherwise, we do.
        if (PassThrough)
        {
            // The press signal has already fired; returning false reports the touch as not
            // handled.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Called when a touch moves.
    /// </summary>
    public virtual void HandleSingleTouchMoved(FTouch touch)
    {
        if (mSignalMove != null)
        {
            // Fires for every move, with no bounds check, for as long as the touch is routed here.
            mSignalMove(this, touch);
        }
    }

    /// <summary>
    /// Called when a touch ends.
    /// </summary>
    /// <param name = "touch">The touch that just ended.</param>
    public virtual void HandleSingleTouchEnded(FTouch touch)
    {
        // Transform the touch's locational data from global space to local space to determine if the 
        // touch is release inside or outside of the collider's bounds.
        Vector2 point = GlobalToLocal(touch.Position);
        float distance = ColliderRect.DistanceToPoint(point);

        // Strict comparison: with the threshold at 150, a release exactly 150 away counts as a
        // cancel.
        if (distance < ReleaseActivationDistance)
        {
            if (mSignalRelease != null)
            {
                mSignalRelease(this, touch);
            }
        }
        else
        {
            if (mSignalCancel != null)
            {
                mSignalCancel(this, touch);
            }
        }

        // Cleared whichever signal fired, so the tooltip press timer resets on the next frame.
        mPressed = false;
    }

    /// <summary>
    /// Called when a touch cancels. A cancel usually means that something has occured that the touch shoudl be disregarded completely, 
    /// and the consequences of any prior activity carried by this touch should be undone.
    /// </summary>
    public virtual void HandleSingleTouchCanceled(FTouch touch)
    {
        if (mSignalCancel != null)
        {
            mSignalCancel(this, touch);
        }

        mPressed = false;
    }

    /// <summary>
    /// Recalculates its extents based on constraints assigned.  This implemenation assumes we do not have children.
    /// </summary>
    public override void SelfResizeExtents()
    {
        if (HasConstraints() == true && CalculateExtents() == true)
        {
            Rect extents = GetExtentsForSelfResizeOverload();
            // Constraint extents replace both size and offset, overriding the anchor-based x and y
            // until the next SetSize or Anchor change recomputes them.
            mCollider.Set(extents.xMin, extents.yMin, extents.width, extents.height);
        }
    }

    /// <summary>
    /// Called by FInputManager when a multi touch event is signaled and this collider
    /// wants additional touches.
    /// </summary>
    public void HandleAdditionalTouch(FTouch touch)
    {
        if (mSignalAdditionalTouch != null)
        {
            mSignalAdditionalTouch(this, touch);
        }
    }

    #endregion

    #endregion

    #region signals

    /// <summary>
    /// Adds a signal for when a press occurs over the handle. 
    /// </summary>
    /// <remarks>
    /// This signal fires when the touch hits, regardless of whether that touch was released inside or outside the button's bounds.
    /// </remarks>
    public void AddSignalPress(Action<FUICollider, FTouch> d)
    {
        // Removing before adding keeps one delegate from being registered twice; the other Add
        // methods follow the same pattern.
        mSignalPress -= d;
        mSignalPress += d;
    }

    /// <summary>
    /// Adds a signal for whenever there's a press and moves somewhere in space. 
    /// </summary>
    /// <remarks>
    /// If its handle is grabbed, this fires.
    /// </remarks>
    public void AddSignalMove(Action<FUICollider, FTouch> d)
    {
        mSignalMove -= d;
        mSignalMove += d;
    }

    /// <summary>
    /// Adds a signal for when a touch is released. 
    /// </summary>
    /// <remarks>
    /// The signal fires only when the touch is released within the release activation distance of the handle's bounds.
    /// </remarks>
    public void AddSignalRelease(Action<FUICollider, FTouch> d)
    {
        mSignalRelease -= d;
        mSignalRelease += d;

        // Adding any release handler resets the threshold to 150 and discards an earlier
        // ReleaseActivationDistance value, so set that property afterwards.
        mReleaseActivationDistance = 150.0f;
    }

    /// <summary>
    /// Adds a signal for when a touch is canceled. 
    /// </summary>
    /// <remarks>
    /// The signal also fires when the touch is released beyond the release activation distance.
    /// </remarks>
    public void AddSignalCancel(Action<FUICollider, FTouch> d)
    {
        // Cancel handlers run both on a real cancel and on a release beyond
        // ReleaseActivationDistance.
        mSignalCancel -= d;
        mSignalCancel += d;
    }

    /// <summary>
    /// Adds a signal for when an additional touch is received.
    /// </summary>
    public void AddSignalAdditionalTouch(Action<FUICollider, FTouch> d)
    {
        mSignalAdditionalTouch -= d;
        mSignalAdditionalTouch += d;
    }

    /// <summary>
    /// Removes the previously added for handle press signal. 
    /// </summary>
    public void RemoveSignalPress(Action<FUICollider, FTouch> d)
    {
        mSignalPress -= d;
    }

    /// <summary>
    /// Removes the previously added for handle move signal. 
    /// </summary>
    public void RemoveSignalMove(Action<FUICollider, FTouch> d)
    {
        mSignalMove -= d;
    }

    /// <summary>
    /// Removes the previously added for handle release signal. 
    /// </summary>
    public void RemoveSignalRelease(Action<FUICollider, FTouch> d)
    {
        // Removing the last release handler leaves the threshold at 150.
        mSignalRelease -= d;
    }

    /// <summary>
    /// Removes the previously added for handle cancel signal. 
    /// </summary>
    public void RemoveSignalCancel(Action<FUICollider, FTouch> d)
    {
        mSignalCancel -= d;
    }

    /// <summary>
    /// Removes the previously added for additional touch signal. 
    /// </summary>
    public void RemoveSignalAdditionalTouch(Action<FUICollider, FTouch> d)
    {
        mSignalAdditionalTouch -= d;
    }

    #endregion
}
