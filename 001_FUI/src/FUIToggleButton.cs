/*
 * Button that flips a Checked state on each touch release and shows mForeground when checked or
 * mForegroundUnchecked when not. Touches on the text label are routed through a separate collider
 * into the same touch handlers, so tapping the label also toggles. Press and release tween color
 * and scale on the background and both foregrounds; TweenToNormal cancels earlier tweens first.
 */
using System;
using UnityEngine;

public class FUIToggleButton : FUIButton
{
    [Signal(typeof(FUIToggleButton))]
	protected event Action<FUIToggleButton> mHandleCheckedChanged;

    protected FSlicedSprite mForegroundUnchecked;
	protected bool mChecked;

	private bool mLabelOnLeft;
	private float mSetTextOffset;
	private FUICollider mLabelCollider;
	private float mSetTextWidth;

    public FUIToggleButton() : this(string.Empty)
    {
        InitLabelCollider();
    }

	public FUIToggleButton(string name) : base(name) 
	{
		// Buttons start checked, so an unchecked foreground shows only after Checked is set to
		// false.
		mChecked = true;

        InitLabelCollider();
	}

    protected void InitLabelCollider()
    {
        mLabelCollider = new FUICollider(Name + ".LabelCollider");
        mLabelCollider.AddSignalPress(HandleTouchBegin);
        mLabelCollider.AddSignalMove(HandleTouchMove);
        mLabelCollider.AddSignalRelease(HandleTouchRelease);
        mLabelCollider.AddSignalCancel(HandleTouchCancel);
        // The label collider is only parented into the label once SetText runs.
        mLabelCollider.ReleaseActivationDistance = 150.0f;
    }

	public bool Checked
	{
		get
		{
			return mChecked;
		}

		set
		{
			// Setting the same value does nothing, so the change event fires only on a real
			// change.
			if (mChecked == value)
			{
				return;
			}

			mChecked = value;
			SetToggleVisibility();

            if( mHandleCheckedChanged != null ) {
                mHandleCheckedChanged( this );
            }
		}
	}

	public void SetText(string text, string font, float pointSize, float width, bool labelOnLeft, float offset)
	{
		base.SetText(text, font, pointSize, 3.0f);
		mLabelOnLeft = labelOnLeft;
		mSetTextOffset = offset;
		mSetTextWidth = width;

		UpdateFormatting(mLabelOnLeft, mSetTextOffset, mSetTextWidth);

		if(mLabelCollider != null) {
			mLabelCollider.Unparent();
			// Re-parenting onto the label on each call keeps the collider covering the label's
			// current bounds.
			mLabelCollider.SetParent(mLabel);
			mLabelCollider.ExpandToFill(mLabel);
		}
	}

	private void UpdateFormatting(bool labelOnLeft, float offset, float width)
	{
		if (labelOnLeft)
		{
            // Both horizontal edges of the label are docked to the same side of the button, so the
            // label is width wide: on the left the offsets are -width + offset and offset, and on
            // the right offset and width + offset. Vertically it spans the button's full height.
            mLabel.DockCustom(this, HorizSide.Left, -width + offset, this, HorizSide.Left, offset, this, VertSide.Top, 0, this, VertSide.Bottom);
		}
		else
		{
            mLabel.DockCustom(this, HorizSide.Right, offset, this, HorizSide.Right, width + offset, this, VertSide.Top, 0, this, VertSide.Bottom);
		}
	}

    public void SetTextColor(Color col)
    {
        mLabel.Color = col;
    }

	public void SetForegroundUnchecked(string foreground)
	{
		if (!string.IsNullOrEmpty(foreground))
		{
			// The unchecked sprite is created and stretched only once; later calls only change its
			// image.
			if (mForegroundUnchecked == null)
			{
				mForegroundUnchecked = new FSlicedSprite(foreground);
                mForegroundUnchecked.SetParent(this);
                mForegroundUnchecked.ExpandToFill(this);
			}
			else
			{
				mForegroundUnchecked.SetSprite(foreground);
			}

            // Uses the normal foreground color so the unchecked image matches the checked one when
            // idle.
            mForegroundUnchecked.Color = ForegroundColorNormal;
			SetToggleVisibility();
		}
	}

	public void SetToggleVisibility()
	{
		if (mChecked)
		{
			if (mForeground != null)
			{
				mForeground.Visible = true;
			}

			if (mForegroundUnchecked != null)
			{
				mForegroundUnchecked.Visible = false;
			}
		}
		else
		{
			if (mForeground != null)
			{
				mForeground.Visible = false;
			}

			if (mForegroundUnchecked != null)
			{
				mForegroundUnchecked.Visible = true;
			}
		}
	}
		
	/**
		public Overridable methods
	*/

	#region Public Overridable methods

	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
	}

	#endregion

	/**
		Protected/Privates methods
	*/

	#region Protected/Private Methods

	public override void HandleTouchBegin(FUICollider button, FTouch touch)
	{
		if (!mEnabled)
		{
			return;
		}

		// One color tween config is shared by each sprite given pressed colors, and scale is
		// tweened per axis toward ScalePressed.
		GoTweenConfig backgroundColorTween = new GoTweenConfig().colorProp("Color", BackgroundColorPressed, false);
		if (mBackground != null)
		{
			Go.to(mBackground, TweenTime, backgroundColorTween);
			Go.to(mBackground, TweenTime, new GoTweenConfig().floatProp("ScaleX", ScalePressed.x));
			Go.to(mBackground, TweenTime, new GoTweenConfig().floatProp("ScaleY", ScalePressed.y));
		}

		GoTweenConfig foregroundColorTween = new GoTweenConfig().colorProp("Color", ForegroundColorPressed, false);
		if (mForeground != null)
		{
			Go.to(mForeground, TweenTime, foregroundColorTween);
			Go.to(mForeground, TweenTime, new GoTweenConfig().floatProp("ScaleX", ScalePressed.x));
			Go.to(mForeground, TweenTime, new GoTweenConfig().floatProp("ScaleY", ScalePressed.y));
		}

		if (mForegroundUnchecked != null)
		{
			Go.to(mForegroundUnchecked, TweenTime, foregroundColorTween);
			Go.to(mForegroundUnchecked, TweenTime, new GoTweenConfig().floatProp("ScaleX", ScalePressed.x));
			Go.to(mForegroundUnchecked, TweenTime, new GoTweenConfig().floatProp("ScaleY", ScalePressed.y));
		}

		CheckHandleTap(touch);
	}

	public override void HandleTouchRelease(FUICollider button, FTouch touch)
	{
		if (!mEnabled)
		{
			return;
		}

		// Setting Checked runs the change event before the release handlers of the base button are
		// notified.
		Checked = !Checked;
		SetToggleVisibility();
		TweenToNormal();

		CheckHandleRelease();
	}

	public override void HandleTouchCancel(FUICollider button, FTouch touch)
	{
		if (!mEnabled)
		{
			return;
		}

		TweenToNormal();
		CheckHandleCancel();
	}

	protected override void TweenToNormal()
	{
		GoTweenConfig backgroundColorTween = new GoTweenConfig().colorProp("Color", BackgroundColorNormal, false);
		if (mBackground != null)
		{
			// Running tweens are killed first so pressed tweens still in progress cannot fight the
			// return to normal colors and scale.
			Go.killAllTweensWithTarget(mBackground);
			Go.to(mBackground, TweenTime, backgroundColorTween);
			Go.to(mBackground, TweenTime, new GoTweenConfig().floatProp("ScaleX", ScaleNormal.x));
			Go.to(mBackground, TweenTime, new GoTweenConfig().floatProp("ScaleY", ScaleNormal.y));
		}

		GoTweenConfig foregroundColorTween = new GoTweenConfig().colorProp("Color", ForegroundColorNormal, false);
		if (mForeground != null)
		{
			Go.killAllTweensWithTarget(mForeground);
			Go.to(mForeground, TweenTime, foregroundColorTween);
			Go.to(mForeground, TweenTime, new GoTweenConfig().floatProp("ScaleX", ScaleNormal.x));
			Go.to(mForeground, TweenTime, new GoTweenConfig().floatProp("ScaleY", ScaleNormal.y));
		}

		if (mForegroundUnchecked != null)
		{
			Go.killAllTweensWithTarget(mForegroundUnchecked);
			Go.to(mForegroundUnchecked, TweenTime, foregroundColorTween);
			Go.to(mForegroundUnchecked, TweenTime, new GoTweenConfig().floatProp("ScaleX", ScaleNormal.x));
			Go.to(mForegroundUnchecked, TweenTime, new GoTweenConfig().floatProp("ScaleY", ScaleNormal.y));
		}
	}

	#endregion
}
