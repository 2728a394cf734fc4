/*
 * Horizontal slider made of a progress bar that fills the node and an optional draggable button. A
 * value between MinValue and MaxValue is kept, and the button position and bar fill are rebuilt
 * from it. The value changes through touch drags, through gamepad stick steps in HandleUpdate, or
 * through the setters. Listeners are told through mHandleSliderValueChanged, either on every drag
 * move or once when the drag ends, as ContinuousUpdates decides.
 */
using UnityEngine;
using System;

public class FUISliderBar : FDimNode
{
	[Signal(typeof(FUISliderBar), typeof(float))]
	protected event Action<FUISliderBar, float> mHandleSliderValueChanged;

	public bool ContinuousUpdates = true;

	protected Color mSliderBarColor;

	protected FUIProgressBar mSliderBar;

	protected FUIButton mSliderButton;
	protected Color mSliderButtonColor;

	protected Vector2 mButtonDragOffset = new Vector2(0, 0);

	protected float mValue;

	public float MinValue;
	public float MaxValue = 1.0f;
	protected bool mDragging;

	/// <summary>
	/// A value of zero or less turns off quantizing; only the NormalizedValue setter applies it.
	/// </summary>
	public float QuantizeStep = -1.0f;

	// This is the ammount of seconds between message firings.
	protected const float cValueChangeInterval = 0.2f;
	protected DateTime mValueChangeCooldown = DateTime.MinValue;

	// For gamepad handling.
	protected Vector2 mNav = Vector2.zero;

	public FUISliderBar(string name) : base(name)
	{
		mSliderButtonColor = Color.white;
		mValue = 0;
		mSliderBarColor = Color.white;

		mSliderBar = new FUIProgressBar(Name + ".SliderBar", "BlackSquare.png", "WhiteSquare.png", false, false);
		mSliderBar.SetParent(this);
		mSliderBar.ExpandToFill(this);
	}

	public float NormalizedValue
	{
		get
		{
			// Maps the value into 0..1 and clamps it; MinValue and MaxValue must differ for this
			// to be meaningful.
			float normalized = (mValue - MinValue) / (MaxValue - MinValue);

			if (normalized < 0)
			{
				return 0;
			}
			else if (normalized > 1.0f)
			{
				return 1.0f;
			}

			return normalized;
		}

		set
		{
			float normalized;

			if (value < 0)
			{
				normalized = 0;
			}
			else if (value > 1.0f)
			{
				normalized = 1.0f;
			}
			else
			{
				normalized = value;
			}

			// The input is clamped to 0..1, then interpolated and rounded to the step. With Min 0,
			// Max 10 and step 2, an input of 0.37 gives 3.7, then Round(1.85) = 2, so the value
			// becomes 4. Rounding uses multiples of the step counted from zero, not from MinValue.
			mValue = Mathf.Lerp(MinValue, MaxValue, normalized);
			if (QuantizeStep > FMath.Epsilon)
			{
				mValue = Mathf.Round(mValue * 1.0f / QuantizeStep) * QuantizeStep;
			}

			UpdateSliderButtonPos();
		}
	}

	public float GetSliderValue()
	{
		return mValue;
	}

	public void SetSliderValue(float value)
	{
		// Clamps without quantizing and raises no event.
		mValue = Mathf.Clamp(value, MinValue, MaxValue);

		UpdateSliderButtonPos();
	}

	public Color SliderBarColor
	{
		get { return mSliderBarColor; }
		set
		{
			mSliderBarColor = value;
			if(mSliderBar != null) {
				mSliderBar.SetForegroundColor(value);
			}
		}
	}

	public Color SliderButtonColor
	{
		get { return mSliderButtonColor; }
		set
		{
			mSliderButtonColor = value;
			if (mSliderButton != null) {
				mSliderButton.Color = value;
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

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		if (FInputManager.GamepadMode)
		{
			// Outside the 0.25 radial deadzone, each cooldown period moves the value by 0.05 value
			// units (not normalized) toward the stick's x sign and notifies listeners. The
			// cooldown is then re-armed for 0.2 seconds whatever the sign.
			Vector2 radialFilter = FInputManager.RadialDeadzoneFilter(mNav, 0.25f);
			if (!FUtil.Approximately(radialFilter, Vector2.zero))
			{
				DateTime now = DateTime.Now;

				if (now >= mValueChangeCooldown)
				{
					if (radialFilter.x > 0)
					{
						SetSliderValue(GetSliderValue() + 0.05f);

						if(mHandleSliderValueChanged != null) {
							mHandleSliderValueChanged(this, mValue);
						}
					}
					else if (radialFilter.x < 0)
					{
						SetSliderValue(GetSliderValue() - 0.05f);

						if(mHandleSliderValueChanged != null) {
							mHandleSliderValueChanged(this, mValue);
						}
					}

					mValueChangeCooldown = now.AddSeconds(cValueChangeInterval);
				}
			}
		}
		// mNav is cleared after every update, so any value written into it counts for one frame
		// only.
		mNav = Vector2.zero;
	}

	public void SetSliderButton(string buttonBackground, float width, float height, Vector2 colliderScale)
	{
		if(!String.IsNullOrEmpty(buttonBackground)) {
			// The button and its touch handlers are created only once; later calls only restyle
			// it. A null or empty background leaves the slider without a button or unchanged.
			if (mSliderButton == null) {
				mSliderButton = new FUIButton(Name+"Button");
				mSliderButton.AddHandleTap(HandleButtonTap);
				mSliderButton.AddHandleMove(HandleButtonMove);
				mSliderButton.AddHandleRelease(HandleButtonRelease);
				mSliderButton.AddHandleCancel(HandleButtonCancel);
				mSliderButton.SetParent(this);
				mSliderButton.DockInside(this, InnerDock.C, width, height);
				// A pressed scale of one keeps the button the same size while held.
				mSliderButton.ScalePressed = Vector2.one;
			}
			mSliderButton.SetBackground(buttonBackground);
			mSliderButton.Color = mSliderButtonColor;
			mSliderButton.SetColliderScale(colliderScale);
			mSliderButton.DisableRenderLayerSharingRecursive();
		}
	}

	#endregion

	/**
		public methods
	*/

	#region Public

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		UpdateSliderButtonPos();
	}

	protected void UpdateSliderButtonPos()
	{
		float hitboxWidth = Width;
		if(mSliderBar == null) {
			return;
		}

		if(mSliderButton == null) {
			return;
		}

		// The button moves between ±(Width - button width)/2 around the center. With Width 200 and
		// a 40 button, the range is -80..80; a normalized value of 0.25 puts it at -40, and the
		// bar fill is -40/160 + 0.5 = 0.25.
		float right = (hitboxWidth - mSliderButton.Width)*0.5f;
		float left = right*-1;
		float buttonX = Mathf.Lerp(left, right, NormalizedValue);
		mSliderButton.Position = new Vector3(buttonX, 0);
		mSliderButton.MarkDirty();

		mSliderBar.SetPercentage((buttonX / (right - left))+0.5f, false, false);
	}

	protected void HandleButtonTap(FUIButton button, Vector2 localOffset)
	{
		if(mSliderButton == null) {
			return;
		}

		// The grab point inside the button is stored so the drag keeps that point under the finger
		// and does not snap the button's center to it.
		mButtonDragOffset = localOffset;
		mDragging = true;
	}

	protected void HandleButtonMove(FUIButton button, Vector2 localOffset)
	{
		if(mSliderBar == null) {
			return;
		}

		if(mSliderButton == null) {
			return;
		}

		if (mDragging)
		{
			// The touch point is turned from button-local into slider-local space, so moves are
			// measured against the fixed slider and not against the moving button.
			Vector2 floatingPoint = GlobalToLocal(button.LocalToGlobal(localOffset));

			Vector2 newPosition = floatingPoint - mButtonDragOffset;

			float hitboxHalfWidth = (Width - mSliderButton.Width)*0.5f;
			float left = hitboxHalfWidth*-1;

			newPosition.x = Mathf.Clamp(newPosition.x, left, hitboxHalfWidth);
			newPosition.y = 0;

			mSliderButton.Position = newPosition;
			// Skipped when the button is as wide as the slider, which would make the range zero.
			// Setting NormalizedValue quantizes and then places the button again, so the button
			// snaps to the step.
			if (Mathf.Abs(hitboxHalfWidth - left) > FMath.Epsilon)
			{
				NormalizedValue = (newPosition.x - left) / (hitboxHalfWidth - left);

				if(ContinuousUpdates && mHandleSliderValueChanged != null) {
					mHandleSliderValueChanged(this, mValue);
				}
			}
		}
	}

	protected void HandleButtonRelease(FUIButton button)
	{
		mDragging = false;

		// Without continuous updates, listeners hear the final value once when the drag ends or is
		// cancelled.
		if(!ContinuousUpdates && mHandleSliderValueChanged != null) {
			mHandleSliderValueChanged(this, mValue);
		}
	}

	protected void HandleButtonCancel(FUIButton button)
	{
		mDragging = false;

		if(!ContinuousUpdates && mHandleSliderValueChanged != null) {
			mHandleSliderValueChanged(this, mValue);
		}
	}

	public void AddHandleSliderValueChanged(Action<FUISliderBar, float> d)
	{
		// Removing before adding keeps a handler from being registered twice.
		mHandleSliderValueChanged -= d;
		mHandleSliderValueChanged += d;
	}

	public void RemoveHandleSliderValueChanged(Action<FUISliderBar, float> d)
	{
		mHandleSliderValueChanged -= d;
	}

	#endregion
}
