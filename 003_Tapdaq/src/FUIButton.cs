/*
 * A pressable UI node that stacks optional sliced sprites and a label over a child collider sized
 * to the node. The collider's press, move, release and cancel signals drive the touch handlers.
 * These tween ScaleVector towards ScalePressed or ScaleNormal and forward the touch to subscribers
 * through the Check* methods. The background, foreground, focus sprite and label are each created
 * on their first setter call and then reused. Enable and Disable gate every touch handler, and
 * focus changes swap the background sprite and attach or detach the focus sprite.
 */
using System;
using UnityEngine;

/// <summary>
/// This class pulls together a collidable and scale response node.
/// </summary>
public class FUIButton : FDimNode
{
    public delegate FNode GetTopHudPageDelegate();

    /// <summary>
    /// The constructor copies this into the collider's ReleaseActivationDistance.
    /// </summary>
    public const float cDefaultReleaseActivationDistance = 150.0f;

    public static GetTopHudPageDelegate TopHudPage = null;

    /// <summary>
    /// Alpha is zero because these colours are tween targets for AdditiveTintColor in the flash
    /// methods.
    /// </summary>
    public static readonly Color HintTint = new Color(0.5f, 0.7f, 0.5f, 0.0f);
	public static readonly Color NewlyActiveTint = new Color(0.7f, 0.9f, 0.7f, 0.0f);

	public static Vector2 DefaultSize = new Vector2(300.0f, 72.0f);

	protected FSlicedSprite mBackground;
	protected FSlicedSprite mForeground;
	protected FSlicedSprite mFocusSprite;
	protected FLabel mLabel;  // The label

	protected FUICollider mCollider;

    protected bool mEnabled;
    protected GameObjectNode mHighlightFX;
    protected GameObjectNode mPressFX;
	protected Vector2 mColliderScale = Vector2.one;

	public Color BackgroundColorNormal { get; set; }
	public Color BackgroundColorPressed { get; set; }
	public Color ForegroundColorNormal { get; set; }
	public Color ForegroundColorPressed { get; set; }
	public Vector2 ScaleNormal { get; set; }
	public Vector2 ScalePressed { get; set; }
	public float TweenTime { get; set; }
	public int Data { get; set; } // In case it is handy to have around, this is a place to hold an int.

	public FLabel Label => mLabel;

	public string Text => mLabel != null ? mLabel.Text : string.Empty;
	public bool Enabled => mEnabled;
	public Vector2 ColliderScale { get { return mColliderScale; } set { SetColliderScale(value); } }
	public FUICollider Collider => mCollider;
	public float HighlightFXScale { get; set; }

	public string FocusBackgroundSprite { get; set; }
	public string NonFocusBackgroundSprite { get; set; }

	public FUIButton(string name)
	{
		// For example, "Play" becomes "ButtonPlay". A null or empty name leaves Name as the base
		// class set it.
		if( !string.IsNullOrEmpty(name) )
			Name = "Button" + name;

		BackgroundColorNormal = Color.white;
		BackgroundColorPressed = new Color(0.8f, 0.8f, 0.8f);
		
		ForegroundColorNormal = Color.white;
		ForegroundColorPressed = Color.grey;
		
		ScaleNormal = Vector2.one;
		ScalePressed = Vector2.one * 0.95f;
		TweenTime = 0.05f;

		HighlightFXScale = 1.0f;

		// Need a collider
        mCollider = new FUICollider(Name, false);
		mCollider.AddSignalPress( this.HandleTouchBegin );
		mCollider.AddSignalMove( this.HandleTouchMove );
		mCollider.AddSignalRelease( this.HandleTouchRelease );
		mCollider.AddSignalCancel( this.HandleTouchCancel );
		mCollider.ReleaseActivationDistance = cDefaultReleaseActivationDistance;
        mCollider.SetParent(this, false);
        mCollider.ExpandToFill(this, 0.0f, 0.0f);

        // A default starting value.
		Data = -1;
		
        mEnabled = true;
	}

	protected event Action<FUIButton, Vector2> mHandleTap;
	protected event Action<FUIButton, Vector2> mHandleMove;
	protected event Action<FUIButton> mHandleRelease;
	protected event Action<FUIButton> mHandleCancel;
	

	#region Sprite API

	/// <summary>
	/// A null or empty name is ignored. Every call resets the colour to BackgroundColorNormal,
	/// including the sprite swaps done on focus changes.
	/// </summary>
	public virtual void SetBackground(string background)
	{
        if (!string.IsNullOrEmpty(background))
		{
			if (mBackground == null)
			{
				mBackground = new FSlicedSprite(Name + ".Background", background, -1.0f);
				mBackground.SetParent(this, false);
				mBackground.ExpandToFill(this, 0.0f, 0.0f);
			}
			else
			{
				mBackground.SetSprite(background);
			}

			mBackground.Color = BackgroundColorNormal;
		}
	}

	/// <summary>
	/// Running tweens on the sprite are killed so they cannot overwrite the new colour. Setting
	/// both the normal and pressed values makes later presses keep this colour.
	/// </summary>
	public void SetBackgroundColor(Color backgroundColor)
	{
		if (mBackground != null)
		{
			Go.killAllTweensWithTarget(mBackground);
			mBackground.Color = backgroundColor;
		}

		BackgroundColorNormal = backgroundColor;
		BackgroundColorPressed = backgroundColor;
	}

	public void SetBackgroundAlpha(float alpha)
	{
		if (mBackground != null)
		{
			Go.killAllTweensWithTarget(mBackground);
			mBackground.Alpha = alpha;
		}
    }

	public void SetForeground(string foreground)
	{
		if (!string.IsNullOrEmpty(foreground))
		{
			if (mForeground == null)
			{
				mForeground = new FSlicedSprite(Name + ".Foreground", foreground, -1.0f);
				mForeground.SetParent(this, false);
				mForeground.ExpandToFill(this, 0.0f, 0.0f);
			}
			else
			{
				mForeground.SetSprite(foreground);
			}

			mForeground.Color = ForegroundColorNormal;
		}
	}

	/// <summary>
	/// The label is recoloured along with the foreground sprite, and both stored colours are set to
	/// the same value.
	/// </summary>
	public void SetForegroundColor(Color foregroundColor)
	{
		if (mForeground != null)
		{
			Go.killAllTweensWithTarget(mForeground);
			mForeground.Color = foregroundColor;
		}

		if (mLabel != null)
		{
			Go.killAllTweensWithTarget(mLabel);
			mLabel.Color = foregroundColor;
		}

		ForegroundColorNormal = foregroundColor;
		ForegroundColorPressed = foregroundColor;
	}

	#endregion

	#region Label API
	// This is the open gl label for text on top of the button

	public void SetFocusSprite(string spriteName, Vector2 size)
	{
		// Later focus changes reparent or unparent this sprite, so after the first focus change it
		// shows only while the button has focus.
		if (!string.IsNullOrEmpty(spriteName))
		{
			if (mFocusSprite == null)
			{
				mFocusSprite = new FSlicedSprite(Name + ".FocusSprite", spriteName, -1.0f);
				mFocusSprite.SetParent(this, false);
				mFocusSprite.DockInside(this, InnerDock.Center, size, 0.0f, 0.0f);
			}
			else
			{
				mFocusSprite.SetSprite(spriteName);
				mFocusSprite.DockInside(this, InnerDock.Center, size, 0.0f, 0.0f);
			}
		}
	}
	
	public void SetFocusSpriteExtent(Vector2 size, Vector2 offset)
	{
		if (mFocusSprite != null)
		{
			mFocusSprite.DockInside(this, InnerDock.Center, size, offset);
		}
	}

	/// <summary>
	/// Marking the node dirty makes SelfResizeExtents re-dock the collider. For example, 300x72
	/// extents with scale (1.2, 1.5) give a centred 360x108 hit area.
	/// </summary>
	public void SetColliderScale(Vector2 scale)
	{
		mColliderScale = scale;
		MarkDirtyRecursive();
	}

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mCollider.DockInside(this, InnerDock.Center, Extents.width * mColliderScale.x, Extents.height * mColliderScale.y, 0.0f, 0.0f);
	}

	public void JustifyText( FNode.Sides jx, FNode.Sides jy = FNode.Sides.CenterY)
	{
		if ( mLabel != null )
		{
			mLabel.Justify( jx, jy);
		}
	}

	/// <summary>
	/// The font, point size and border apply only when the label is first created. Later calls only
	/// change the colour and text, so use SetFont to change the font. The one-argument SetText does
	/// nothing until this overload has created the label.
	/// </summary>
	public void SetText(string text, string font, float pointSize, float border = 8.0f)
	{
		if ( mLabel == null )
		{
			mLabel = new FLabel(Name + ".Label", font, text, pointSize, true, true, false);

			mLabel.SetParent(this, false);
            mLabel.ExpandToFill(this, -border, -border);
		}
        
        mLabel.Color = ForegroundColorNormal;
		mLabel.Text = text;
    }

	public void SetTextExtents(Vector2 size, Vector2 offset)
	{
		if ( mLabel != null )
		{
			mLabel.DockInside(this, InnerDock.Center, size, offset);
		}
	}
	
	public void SetTextWrap(bool v)
	{
		if ( mLabel != null )
		{	
			mLabel.Wrap = v;
		}
	}

	public void SetFont( string newFontName, float pointSize )
	{
		if ( mLabel != null )
		{
			mLabel.SetFont(newFontName, pointSize, true);
		}
	}

	public void SetText(string text)
	{
		if ( mLabel != null )
		{
			mLabel.Text = text;
		}
	}

	public void SetTextShrinkToFitContainer( bool v )
	{
		if ( mLabel != null )
		{
			mLabel.ShrinkToFitContainer( v );
		}
	}

	#endregion

	#region Signals

	// Forwards the signals that Futile sends.
	public void CheckHandleTap(FTouch touch)
	{
		if (mHandleTap != null)
		{
			// Subscribers receive coordinates relative to this button, not global screen
			// positions.
			Vector2 localTouch = GlobalToLocal(touch.Position);

			mHandleTap(this, localTouch);
		}
	}
	
	public void CheckHandleRelease()
	{
		if (mHandleRelease != null)
		{
			mHandleRelease(this);
		}
	}
	
	public void CheckHandleCancel()
	{
		if (mHandleCancel != null)
		{
			mHandleCancel(this);
		}
	}
	
	#endregion

	#region Button Behavior
	
	public virtual void HandleTouchBegin(FUICollider button, FTouch touch)
	{
		if (!mEnabled) return;

		// Stopping the current ScaleVector tween (for example a release tween still running) keeps
		// two tweens from driving the scale at once.
		StopTweenActionsOfProperty("ScaleVector");

		var scaleAction = new FEntityActionTweenPropertyToVector2(TweenTime, "ScaleVector", ScalePressed, GoEaseType.Linear);
		AddAction(scaleAction);

		CheckHandleTap(touch);
	}

	// Just for polishy effect, run a little touch action through.
	public void FakePress()
	{
		// This ignores mEnabled and raises no events. It plays the pressed scale and then the
		// normal scale back to back, two TweenTime segments in all.
		StopTweenActionsOfProperty("ScaleVector");

		var scaleSequence = new FEntityActionSequence(
			new FEntityActionTweenPropertyToVector2(TweenTime, "ScaleVector", ScalePressed, GoEaseType.Linear),
			new FEntityActionTweenPropertyToVector2(TweenTime, "ScaleVector", ScaleNormal, GoEaseType.Linear)
		);
		AddAction( scaleSequence );
	}

	public virtual void HandleTouchMove(FUICollider button, FTouch touch)
	{
		// While disabled, moves are not forwarded to subscribers.
		if (!mEnabled) return;

		// Give list item listener local space information so we know which item button is being used...
		if (mHandleMove != null)
		{
			Vector2 localTouch = GlobalToLocal(touch.Position);

			mHandleMove(this, localTouch);
		}
	}
	
	public virtual void HandleTouchRelease(FUICollider button, FTouch touch)
	{
        if (!mEnabled) return;

        // The scale is restored before subscribers run, so a handler that hides or reuses the
        // button sees the normal-scale tween already queued.
        TweenToNormal();
        CheckHandleRelease();
	}

	public virtual void HandleTouchCancel(FUICollider button, FTouch touch)
	{
		if (!mEnabled) return;
		
		TweenToNormal();
		CheckHandleCancel();
	}

	public virtual void Enable(bool v = true, bool force=false)
    {
        // Repeated calls with the current state do nothing unless force is set. Enabling tints the
        // node white and disabling tints it grey.
        if (!force && mEnabled == v) return;
        mEnabled = v;
		Color = mEnabled ? Color.white : Color.grey;
    }

	/// <summary>
	/// Unlike Enable(false), this can disable the button without changing its colour, and it never
	/// re-enables.
	/// </summary>
	public virtual void Disable(bool changeColor, bool force)
    {
        if(!force && !mEnabled) return;
        mEnabled = false;
        if(changeColor)
            Color = Color.grey;
    }

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// A press effect still attached to the button is detached when the button goes back on
		// stage.
		if (mPressFX != null && mPressFX.Parent == this) mPressFX.Unparent();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}

	public void ReturnToNormal(bool immediate)
	{
		if (immediate)
		{
			this.ScaleVector = ScaleNormal;
		}
		else
		{
			TweenToNormal();
		}
	}

	protected virtual void TweenToNormal()
	{
		StopTweenActionsOfProperty("ScaleVector");

		var scaleAction = new FEntityActionTweenPropertyToVector2(TweenTime, "ScaleVector", ScaleNormal, GoEaseType.Linear);
		AddAction(scaleAction);
    }

    public override bool CalculateExtents()
    {
        bool extentsDirty = base.CalculateExtents();
        if ( mLabel != null )
        {
			// The result is dirty if either the button's or the label's extents changed.
			extentsDirty |= mLabel.CalculateExtents();
        }
        return extentsDirty;
    }
    #endregion
    #region Hint System - could be abstracted
    public void Flash( int count = 1, float segmentDuration = 0.2f )
    {
        // This uses the default hint tint, for example one flash of 0.2 seconds up and 0.2 seconds
        // back.
        Flash(HintTint, count, segmentDuration);
    }

	public void FlashNewlyActive( bool useColor, bool useScale )
	{
		// Every Go tween on this node is killed first, including an earlier flash, so the tint and
		// scale start from a known state.
		Go.killAllTweensWithTarget( this );
		
		if( useColor )
		{
			AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			// Two ping-pong iterations tint towards NewlyActiveTint and back to zero, about 0.2
			// seconds in total.
			var t1 = new GoTween( this, 0.1f, new GoTweenConfig().colorProp("AdditiveTintColor", NewlyActiveTint, false).setIterations(2, GoLoopType.PingPong), null );
			Go.addTween( t1 );
		}
		
		if( useScale )
		{
			// The scale goes to 1.1 and back over about 0.3 seconds.
			var t2 = new GoTween( this, 0.15f, new GoTweenConfig().floatProp("Scale", 1.1f, false ).setIterations(2, GoLoopType.PingPong), null );
			Go.addTween( t2 );
		}
	}

    public void Flash(Color additiveColor, int count, float segmentDuration)
    {
		Go.killAllTweensWithTarget( this );

        AdditiveTintColor = new Color( 0.0f, 0.0f, 0.0f, 0.0f );
        // Each flash is an out and back pair, so count is doubled. For example, count 2 with
        // 0.2-second segments pulses twice over 0.8 seconds and ends at zero tint.
        var t = new GoTween( this, segmentDuration, new GoTweenConfig().colorProp("AdditiveTintColor", additiveColor, false ).setIterations( count * 2, GoLoopType.PingPong ), null );
        Go.addTween( t );
       
    }

	// Clears any additive tint, usually used to clean up lingering tints if we're delayed in removing the button.
	public void ClearFlash()
	{
		AdditiveTintColor = new Color( 0.0f, 0.0f, 0.0f, 0.0f );
	}

    #endregion

    #region Event API
    /// <summary>
    /// Removing the delegate before adding it keeps one subscription per delegate, however often it
    /// is added.
    /// </summary>
    public void AddHandleTap(Action<FUIButton, Vector2> d) { mHandleTap -= d; mHandleTap += d; }
	public void RemoveHandleTap(Action<FUIButton, Vector2> d) { mHandleTap -= d; }
	public void AddHandleMove(Action<FUIButton, Vector2> d) { mHandleMove -= d; mHandleMove += d; }
	public void RemoveHandleMove(Action<FUIButton, Vector2> d) { mHandleMove -= d; }
	public void ClearHandleRelease() { mHandleRelease = null; }
	public void AddHandleRelease(Action<FUIButton> d) { mHandleRelease -= d; mHandleRelease += d; }
	public void RemoveHandleRelease(Action<FUIButton> d) { mHandleRelease -= d; }
	public void AddHandleCancel(Action<FUIButton> d) { mHandleCancel -= d; mHandleCancel += d; }
	public void RemoveHandleCancel(Action<FUIButton> d) { mHandleCancel -= d; }
	#endregion

	#region Mouse over API
	public bool IsMouseOver()
	{
		// A disabled collider never reports the mouse as over the button.
		if ( mCollider.Enabled == false ) return false;

		return mCollider.ContainsPoint(Futile.GetMousePosition(), null);
	}

    #endregion

    #region Highlight system

    public void TurnOnHighlight()
    {
    }

    public void TurnOffHighlight()
    {
    }

    public void KillHighlight()
    {
    }

    #endregion

    #region Focus system
    public override void OnGetFocus()
    {
        base.OnGetFocus();
        
        // Switch the artwork out.
        if ( mBackground != null && !string.IsNullOrEmpty(FocusBackgroundSprite) )
        {
            SetBackground(FocusBackgroundSprite);
        }

		// For dpads for things with a border.
		if ( mFocusSprite != null )
		{
			mFocusSprite.SetParent(this, false);
		}
    }

    public override void OnLoseFocus()
    {
        // The non-focus artwork is restored before the base class handles the focus loss.
        if ( mBackground != null && !string.IsNullOrEmpty(NonFocusBackgroundSprite) )
        {
            SetBackground(NonFocusBackgroundSprite);
        }
		
		if ( mFocusSprite != null )
		{
			mFocusSprite.Unparent();
		}
        
        base.OnLoseFocus();
    }

	// For hud buttons only - set their background sprite to render without depth
	public void HackBackGround()
	{
	   if (mBackground != null) mBackground.SetShouldSortByZ(true);
	}

    public void SetBackgroundFlipX(bool flip)
    {
        if (mBackground != null)
        {
            // Mirroring sets ScaleX to exactly -1 or 1, replacing any other horizontal scale on
            // the background.
            mBackground.ScaleX = flip ? -1.0f : 1.0f;
        }
    }

    #endregion
}
