/*
 * Keeps the screen's size, orientation and scale current for the UI, in points, from the device's
 * pixel size and orientation. The constructor and SwitchOrientation run the same chain:
 * CalculatePixelSizes, then CalculateResolutionLevel, then CalculateDisplayScale. That chain
 * writes the global Futile scale and resource values. Update must be called every frame. It polls
 * the orientation and the window size, and it raises the orientation and resize signals. The
 * mDidJustResize flag makes the frame after a change only record the new size, so the same change
 * doesn't fire twice.
 */
using System;
using UnityEngine;

public class FScreen {
	protected event Action mSignalOrientationChange;

	protected event Action mSignalResize;

	/// <summary>
	/// The camera is moved only when the value really changes, so setting the same origin again
	/// costs nothing.
	/// </summary>
	public float OriginX {
		get {
			return this.mOriginX;
		}
		set {
			if (this.mOriginX != value) {
				this.mOriginX = value;
				Futile.Instance.UpdateCameraPosition();
			}
		}
	}

	public float OriginY {
		get {
			return this.mOriginY;
		}
		set {
			if (this.mOriginY != value) {
				this.mOriginY = value;
				Futile.Instance.UpdateCameraPosition();
			}
		}
	}

	public ScreenOrientation CurrentOrientation {
		get {
			return this.mCurrentOrientation;
		}
	}

	public bool IsLandscape {
		get {
			return this.mCurrentOrientation == ScreenOrientation.LandscapeLeft || this.mCurrentOrientation == ScreenOrientation.LandscapeRight;
		}
	}

	public bool IsPortrait {
		get {
			return !this.IsLandscape;
		}
	}

	/// <summary>
	/// For example, 1920x1080 gives 1.78 and counts as widescreen, while 1024x768 gives 1.33 and
	/// does not. The zero check covers a short side that hasn't been measured yet.
	/// </summary>
	public bool IsWidescreen {
		get {
			return this.mScreenShortLength > 0f && this.mScreenLongLength / this.mScreenShortLength >= 1.7f;
		}
	}

	public int IntWidth {
		get {
			return Mathf.FloorToInt(this.Width);
		}
	}

	public int IntHeight {
		get {
			return Mathf.FloorToInt(this.Height);
		}
	}

	public Vector2 Size {
		get {
			return new Vector2(this.Width, this.Height);
		}
	}

	/// <summary>
	/// Returns -1 instead of dividing by zero when the short side is 0.
	/// </summary>
	public float WidescreenRatio {
		get {
			return this.mScreenShortLength > 0f ? (this.mScreenLongLength / this.mScreenShortLength) : -1f;
		}
	}

	public Rect SafeArea {
		get { return this.mSafeArea; }
	}

	public FScreen(FutileParams futileParams) {
		this.mFutileParams = futileParams;

		// The order matters: IsPortrait reads mCurrentOrientation inside CalculatePixelSizes, the
		// resolution level needs mScreenShortLength, and the display scale needs mResLevel.
		ScreenOrientation newOrientation = GetScreenOrientationFromDevice(true);

		if(!IsOrientationSupported(newOrientation)) {
			newOrientation = mFutileParams.DefaultSupportedOrientation;
		}

		mCurrentOrientation = newOrientation;
		mLastSeenOrientation = newOrientation;

		CalculatePixelSizes();
		CalculateResolutionLevel();
		CalculateDisplayScale();

		mOriginX = mFutileParams.Origin.x;
		mOriginY = mFutileParams.Origin.y;

		mDidJustResize = true; // Set this so that things move correctly on the first frame
	}

	// Use this method if the device's orientation changes
	public ScreenOrientation GetScreenOrientationFromDevice(bool guessFromResolution) {

		// This should capture iOS devices that flip screens when rotated
		if(Input.deviceOrientation == DeviceOrientation.LandscapeRight) {
			return ScreenOrientation.LandscapeRight;
		} else if(Input.deviceOrientation == DeviceOrientation.LandscapeLeft) {
			return ScreenOrientation.LandscapeLeft;
		} else if(Input.deviceOrientation == DeviceOrientation.Portrait) {
			return ScreenOrientation.Portrait;
		} else if(Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown) {
			return ScreenOrientation.PortraitUpsideDown;
		}

		// All others are desktop builds and have no changing orientation, but we can guess from resolution!
		if(guessFromResolution) {
			// A window taller than it is wide counts as portrait. Screen.orientation only decides
			// which of the two portrait, or two landscape, variants is used.
			if (Screen.height > Screen.width) {
				return (Screen.orientation == ScreenOrientation.PortraitUpsideDown) ? ScreenOrientation.PortraitUpsideDown : ScreenOrientation.Portrait;
			} else {
				return (Screen.orientation == ScreenOrientation.LandscapeRight) ? ScreenOrientation.LandscapeRight : ScreenOrientation.LandscapeLeft;
			}
		} else {
			// AutoRotation fails IsOrientationSupported, so passing false here never leads to a
			// switch.
			return ScreenOrientation.AutoRotation;
		}
	}
	
	public void Update() {
		ScreenOrientation newOrientation = GetScreenOrientationFromDevice(true);
		// An unsupported orientation leaves mLastSeenOrientation unchanged, so SwitchOrientation
		// is tried and rejected again on every frame while the device stays that way.
		if (mLastSeenOrientation != newOrientation) {
			SwitchOrientation(newOrientation);
		}

		// In the first frame, use mdidJustResize to force an initial positioning of everything
		if(mDidJustResize) {
			mDidJustResize = false;
			mOldWidth = Screen.width;
			mOldHeight = Screen.height;
		// This is the normal non-platform mechanism to check for size changes
		} else if(mOldWidth != Screen.width || mOldHeight != Screen.height) {
			// The stored sizes are updated before the recalculation so the same size change isn't
			// handled again next frame.
			mOldWidth = Screen.width;
			mOldHeight = Screen.height;
			UpdateScreenDimensions();
			if(this.mSignalResize != null) {
				this.mSignalResize();
			}
		}
	}

	private bool IsOrientationSupported(ScreenOrientation orientation) {
		switch(orientation) {
		case ScreenOrientation.Portrait:
			return mFutileParams.SupportsPortrait;
		case ScreenOrientation.PortraitUpsideDown:
			return mFutileParams.SupportsPortraitUpsideDown;
		case ScreenOrientation.LandscapeRight:
			return mFutileParams.SupportsLandscapeRight;
		case ScreenOrientation.LandscapeLeft:
			return mFutileParams.SupportsLandscapeLeft;
		}

		return false;
	}

	// Use this method if the device's orientation has changed
	public void SwitchOrientation(ScreenOrientation newOrientation) {
		// An unsupported orientation is ignored entirely: no state changes and no signals are
		// raised.
		if(!IsOrientationSupported(newOrientation)) {
			return;
		}

		mLastSeenOrientation = newOrientation;
		mCurrentOrientation = newOrientation;

		// Dimensions are recomputed before the signals fire, so listeners already see the new
		// Width, Height and scale.
		UpdateScreenDimensions();

		if(this.mSignalOrientationChange != null) {
			this.mSignalOrientationChange();
		}

		if(this.mSignalResize != null) {
			this.mSignalResize();
		}

		this.mDidJustResize = true;
	}

	private void UpdateScreenDimensions() {
		CalculatePixelSizes();
		CalculateResolutionLevel();
		CalculateDisplayScale();
		Futile.Instance.UpdateCameraPosition();
	}

	// Called whenever the screen dimensions change
	protected void CalculatePixelSizes() {
		// Long and short sides are taken apart from orientation, then reassigned. For example,
		// 1920x1080 in Portrait gives PixelWidth 1080 and PixelHeight 1920.
		this.mScreenLongLength = Math.Max(Screen.height, Screen.width);
		this.mScreenShortLength = Math.Min(Screen.height, Screen.width);

		this.PixelWidth = IsPortrait ? mScreenShortLength : mScreenLongLength;
		this.PixelHeight = IsPortrait ? mScreenLongLength : mScreenShortLength;

		this.HalfPixelWidth = PixelWidth * 0.5f;
		this.HalfPixelHeight = PixelHeight * 0.5f;
		
	}
	// Called whenever the screen dimensions change
	protected void CalculateDisplayScale() {
		float displayScale = 1.0f;
		if(mFutileParams.ShouldLerpToNearestResolutionLevel) {
			// The reference aspect is 16:9, or 9:16 in portrait. A narrower screen is scaled by
			// its width, others by their height. For example, a landscape 1024x768 screen (ratio
			// 1.33 < 1.78) uses 1024 / 1.78 = 576 / MaxLength.
			float testRatio = 16.0f/9.0f;

			if (IsPortrait) {
				testRatio = 1.0f/testRatio;
			}

			float currentRatio = PixelWidth/PixelHeight;

			if(currentRatio < testRatio) {
				displayScale = PixelWidth / testRatio / mResLevel.MaxLength;
			} else {
				displayScale = PixelHeight / mResLevel.MaxLength;
			}
		}

		



		// With MaxLength 540 and a level DisplayScale of 1, a 1920x1080 screen gets scale 2, so
		// Width becomes 960 and Height 540 points.
		Futile.DisplayScale = mResLevel.DisplayScale * displayScale;
		Futile.DisplayScaleInverse = 1.0f/Futile.DisplayScale;

		this.Width  = PixelWidth * Futile.DisplayScaleInverse;
		this.Height = PixelHeight * Futile.DisplayScaleInverse;
		this.HalfWidth = this.Width * 0.5f;
		this.HalfHeight = this.Height * 0.5f;

		mSafeArea = Screen.safeArea.CloneAndMultiply(Futile.DisplayScaleInverse);
	}
	
	protected void CalculateResolutionLevel() {
		// The level is chosen from the short side, so rotating the device never changes it.
		this.mResLevel = this.mFutileParams.GetResolutionLevel(this.mScreenShortLength);
		Futile.ResourceSuffix = this.mResLevel.ResourceSuffix;
		Futile.ResourceScale = this.mResLevel.ResourceScale;
		
		Futile.ResourceScaleInverse = 1.0f/Futile.ResourceScale;
	}

	public void AddSignalOrientationChange(Action d) {
		// Removing first means one handler is never subscribed twice; removing an absent delegate
		// does nothing.
		this.mSignalOrientationChange -= d;
		this.mSignalOrientationChange += d;
	}

	public void RemoveSignalOrientationChange(Action d) {
		this.mSignalOrientationChange -= d;
	}

	public void AddSignalResize(Action d) {
		this.mSignalResize -= d;
		this.mSignalResize += d;
	}

	public void RemoveSignalResize(Action d) {
		this.mSignalResize -= d;
	}

	public void ForceResize() {
		// Raises resize without recomputing any dimensions.
		if(this.mSignalResize != null) {
			this.mSignalResize();
		}
	}
	
	// You can set an errorFactor to make the buffer larger or smaller
	public bool WithinScreen (float x, float y, float errorFactor) {
        // The margin grows with the screen size. For example, errorFactor 0.1 with Width 960
        // accepts x from -96 to 1056; a negative factor shrinks the accepted area.
        float marginLeft = Width * errorFactor;
        if (x < -marginLeft || x > Width + marginLeft)
		{
			return false;
		}
        float marginTop = Height * errorFactor;
        if (y < -marginTop || y > Height + marginTop)
		{
			return false;
		}
		return true;
	}

	private static float cWidescreenRatio = 1.7f;

	/// <summary>
	/// Width and Height are in points (pixels times DisplayScaleInverse), while the Pixel fields
	/// hold raw screen pixels.
	/// </summary>
	public float Width;
	public float Height;
	public float HalfWidth;
	public float HalfHeight;
	public float PixelWidth;
	public float PixelHeight;
	public float HalfPixelWidth;
	public float HalfPixelHeight;

	private float mOriginX;
	private float mOriginY;

	private ScreenOrientation mCurrentOrientation;
	private ScreenOrientation mLastSeenOrientation;
	
	// These are mutated when "CalculatePixelSizes" is called
	private float mScreenLongLength;
	private float mScreenShortLength;

	private bool mDidJustResize;
	private float mOldWidth;
	private float mOldHeight;
	
	private FResolutionLevel mResLevel;
	
	private FutileParams mFutileParams;

	protected Rect mSafeArea;
}
