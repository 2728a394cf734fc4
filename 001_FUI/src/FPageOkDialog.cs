/*
 * Builds a modal dialog page in two phases. The constructor and the Setup methods create sprites,
 * labels and buttons, store sizes and record callbacks, but do not attach or place anything.
 * Layout, run through Finish, then parents each widget that exists to the dialog node and docks it
 * using the stored size and border margin. Button releases, Return and Escape keys, and touches on
 * the full-screen collider run the recorded actions and then transition the dialog node out. The
 * public add accessors remove a handler before adding it, so one delegate added twice through them
 * runs once.
 */
using System;
using UnityEngine;
using Framework;
public class FPageOkDialog : FUIPage
{
	public enum AndroidBackButtonType
	{
		None		= 0,
		Button0		= 1,
		Button1		= 2,
	}
	
	/// <summary>
	/// Name must be settled before the collider and dialog node are created, because their names
	/// are built from it.
	/// </summary>
	public FPageOkDialog(string name) : 
		base(name)
	{
		if (String.IsNullOrEmpty(this.Name)) {
			this.Name = "OkDialog";
		}
		this.Modal = true;
		this.SepiaUnder = true;
		this.PlaySounds = true;
		this.ClipContents = false;
		this.AndroidBackButton = AndroidBackButtonType.None;
		// The collider is sized to the whole screen in Layout; its release handler does nothing
		// unless SetupScreenCollider enabled input.
		mScreenCollider = new FUICollider(this.Name + ".ScreenCollider");
		mScreenCollider.SetParent(this);
		mScreenCollider.AddSignalRelease(HandleScreenColliderTouchRelease);
		mDialog = new FNode(this.Name + ".Dialog");
		mDialog.SetParent(this);
	}
	
	public bool PlaySounds { get; set; }
	public bool ClipContents { get; set; }
	public AndroidBackButtonType AndroidBackButton { get; set; }
	/// <summary>
	/// Defaults are an 800x600 dialog using Dialog002.png, no border sprite and a 32-unit margin.
	/// </summary>
	public void SetupBackground()
	{
		this.SetupBackground(new Vector2(800.0f, 600.0f), "Dialog002.png", String.Empty, 32);
	}
	public void SetupBackground(Vector2 size)
	{
		this.SetupBackground(size, "Dialog002.png", String.Empty, 32);
	}
	/// <summary>
	/// Size and margin are read by every later Layout calculation. A sprite is created only for a
	/// non-empty name, so a later call with an empty name keeps the sprite from an earlier call.
	/// </summary>
	public void SetupBackground(Vector2 size, string backgroundName, string borderName, int borderMargin)
	{
		mSize = size;
		mBorderMargin = borderMargin;
		if (!String.IsNullOrEmpty(backgroundName)) {
			mBackground = new FSlicedSprite(this.Name + ".Background", backgroundName);
		}
		if (!String.IsNullOrEmpty(borderName)) {
			mBackgroundBorder = new FSlicedSprite(this.Name + ".BackgroundBorder", borderName);
		}
	}
	
	/// <summary>
	/// The body size of (-1,-1) tells Layout to compute the body area itself, which also means the
	/// body offset and dock passed here are ignored.
	/// </summary>
	public void SetupText(string titleText, string bodyText)
	{
		this.SetupText(titleText,
					   72,
					   FColorNames.Get("UI.TextColor.Title"),
					   true,
					   bodyText,
					   36,
					   FColorNames.Get("UI.TextColor.Detail"),
					   true,
					   new Vector2(-1.0f, -1.0f),
					   new Vector2(-1.0f, -1.0f),
					   InnerDock.Top);
	}
	public void SetupText(string titleText, int titlePointSize, Color titleTextColor, bool titleTextMarkup,
												string bodyText, int bodyPointSize, Color bodyTextColor, bool bodyTextMarkup,
										 Vector2 bodySize, Vector2 bodyOffset, InnerDock bodyDock)
	{
		// Layout reserves a title strip of this point size plus 8 units, and subtracts it from the
		// automatic body area.
		mTitlePointSize = titlePointSize;
		mTitleLabel = new FLabel(this.Name + ".Title", "DefaultStyle", titleText, mTitlePointSize, true, titleTextMarkup);
		mTitleLabel.Color = titleTextColor;
		mBodyPointSize = bodyPointSize;
		mBodySize = bodySize;
		mBodyOffset = bodyOffset;
		mBodyDock = bodyDock;
		mBodyLabel = new FLabel(this.Name + ".Body", "DefaultStyle", bodyText, mBodyPointSize, true, bodyTextMarkup);
		mBodyLabel.Color = bodyTextColor;
		// The body wraps and clips to the extents Layout later gives it.
		mBodyLabel.ClipAndWrap(true);
	}
	
	/// <summary>
	/// This setter and the body setters do nothing until SetupText has created the labels.
	/// </summary>
	public void SetTitleText(string text)
	{
		if (mTitleLabel != null) {
			mTitleLabel.Text = text;
		}
	}
	
	public void SetBodyJustification(FNode.Sides justificationX, FNode.Sides justificationY)
	{
		if (mBodyLabel != null) {
			mBodyLabel.JustificationX = justificationX;
			mBodyLabel.JustificationY = justificationY;
		}
	}
	
	public void SetBodyText(string text)
	{
		if (mBodyLabel != null) {
			mBodyLabel.Text = text;
		}
	}
	
	/// <summary>
	/// The single press action also becomes the Return action, while Escape gets none, so Escape
	/// falls back to the AndroidBackButton choice.
	/// </summary>
	public void SetupSingleButton(string buttonText, Action press)
	{
		this.SetupSingleButton(buttonText, FColorNames.Get("UI.TextColor.Title"), "Button000.png", new Vector2(300.0f, 128.0f), press, press, null);
	}
	
	/// <summary>
	/// Actions are added to the event, not replaced, so each call adds one more handler that runs
	/// on every accepted touch release.
	/// </summary>
	public void SetupScreenCollider(bool acceptInput, Action press)
	{
		mColliderAcceptInput = acceptInput;
		if (press != null) {
			mScreenColliderPress += press;
		}
	}
	
	/// <summary>
	/// Button 0 is replaced, but earlier press handlers stay in the event because this adds with
	/// +=. The Return and Escape actions are overwritten, so a null argument clears any earlier
	/// one.
	/// </summary>
	public void SetupSingleButton(string buttonText,
								  Color buttonForegroundColor,
								  string buttonBackgroundName,
								  Vector2 buttonSize0,
								  Action press,
								  Action returnPress,
								  Action escapePress)
	{
		mButton0 = new FUIButton(this.Name + ".Button0");
		mButton0.SetBackground(buttonBackgroundName);
		mButton0.SetForegroundColor(buttonForegroundColor);
		mButton0.SetText(buttonText, "DefaultStyleStroke", 64.0f, 8.0f);
		mButton0.SetTextExtents(buttonSize0, new Vector2(0.0f, 6.0f));
		// A release goes through HandleButton0Release, which plays the sound and then runs
		// DoButton0Action.
		mButton0.AddHandleRelease(HandleButton0Release);
		mButton0Size = buttonSize0;
		if (press != null) {
			mButton0Press += press;
		}
		mReturnPress = returnPress;
		mEscapePress = escapePress;
	}
	
	/// <summary>
	/// Both buttons default to 300x128 with the ButtonBase text colour. They differ only in
	/// background, Button000.png for button 0 and Button003.png for button 1.
	/// </summary>
	public void SetupDoubleButton(string buttonText0, Action press0, string buttonText1, Action press1, Action returnPress, Action escapePress)
	{
		this.SetupDoubleButton(buttonText0, FColorNames.Get("UI.TextColor.ButtonBase"), "Button000.png", new Vector2(300.0f, 128.0f), press0,
							   buttonText1, FColorNames.Get("UI.TextColor.ButtonBase"), "Button003.png", new Vector2(300.0f, 128.0f), press1,
							   returnPress, escapePress);
	}
	
	public void SetupDoubleButton(string buttonText0,
								  Color buttonForegroundColor0,
								  string buttonBackgroundName0,
								  Vector2 buttonSize0,
								  Action press0,
								  string buttonText1,
								  Color buttonForegroundColor1,
								  string buttonBackgroundName1,
								  Vector2 buttonSize1,
 								  Action press1,
								  Action returnPress,
								  Action escapePress)
	{
		// Button 0
		mButton0 = new FUIButton(this.Name + ".Button0");
		mButton0.SetBackground(buttonBackgroundName0);
		mButton0.SetForegroundColor(buttonForegroundColor0);
		mButton0.SetText(buttonText0, "DefaultStyleStroke", 64.0f, 8.0f);
		mButton0.SetTextExtents(buttonSize0, new Vector2(0.0f, 6.0f));
		mButton0.AddHandleRelease(HandleButton0Release);
		mButton0Size = buttonSize0;
		if (press0 != null) {
			mButton0Press += press0;
		}
		// Button 1
		mButton1 = new FUIButton(this.Name + ".Button1");
		mButton1.SetBackground(buttonBackgroundName1);
		mButton1.SetForegroundColor(buttonForegroundColor1);
		mButton1.SetText(buttonText1, "DefaultStyleStroke", 64.0f, 8.0f);
		mButton1.SetTextExtents(buttonSize1, new Vector2(0.0f, 6.0f));
		mButton1.AddHandleRelease(HandleButton1Release);
		mButton1Size = buttonSize1;
		if (press1 != null) {
			mButton1Press += press1;
		}
		mReturnPress = returnPress;
		mEscapePress = escapePress;
	}
	
	public void SetButton0Text(string text)
	{
		if (mButton0 != null) {
			mButton0.SetText(text);
		}
	}
	
	/// <summary>
	/// An alignment overrides the default bottom docking in Layout. With two buttons, both
	/// alignments must be set, or both buttons fall back to the defaults.
	/// </summary>
	public void SetButton0Aligment(Vector2 size, Vector2 offset, InnerDock dock)
	{
		mButton0Alignment = new FNodeAlignment();
		mButton0Alignment.Size = size;
		mButton0Alignment.Offset = offset;
		mButton0Alignment.Dock = dock;
	}

	public void SetButton1Aligment(Vector2 size, Vector2 offset, InnerDock dock)
	{
		mButton1Alignment = new FNodeAlignment();
		mButton1Alignment.Size = size;
		mButton1Alignment.Offset = offset;
		mButton1Alignment.Dock = dock;
	}
	
	public void SetButton1Background(string background)
	{
		if (mButton1 != null) {
			mButton1.SetBackground(background);
		}
	}
	
	/// <summary>
	/// TurnOnSpinner reads this visibility when it picks the spinner's vertical offset.
	/// </summary>
	public void SetButton0Visible(bool visible)
	{
		if (mButton0 != null) {
			mButton0.Visible = visible;
			mButton0.Enable(visible, false);
		}
	}
	
	/// <summary>
	/// Layout docks this button outside the dialog's bottom-left corner, and a release reports a
	/// bug through FPluginRelay.
	/// </summary>
	public void SetupBugAndOptionButton()
	{
		mBugButton = new FUIButton("OkDialogBugButton");
		mBugButton.SetBackground("ButtonBug.png");
		mBugButton.AddHandleRelease(HandleBugButton);
	}
	
	/// <summary>
	/// Delegates are immutable, so this copies the current handler lists. Handlers added to
	/// Button0Press or Button1Press afterwards do not reach Return or Escape, and a null button 1
	/// list leaves Escape to the AndroidBackButton fallback.
	/// </summary>
	public void SetupDefaultKeyActions()
	{
		mReturnPress = mButton0Press;
		mEscapePress = mButton1Press;
	}
	
	/// <summary>
	/// The constructor always sets mDialog, so in practice this assignment always happens.
	/// </summary>
	public void SetupKeyActions(Action returnPress, Action escapePress)
	{
		if (mDialog != null) {
			mReturnPress = returnPress;
			mEscapePress = escapePress;
		}
	}
	
	public void SetupVisual(FNode visualNode, Vector2 visualSize, Vector2 visualOffset)
	{
		// A null node is ignored and keeps any visual set earlier.
		if (visualNode == null) { return; }
		mVisualNode = visualNode;
		mVisualSize = visualSize;
		mVisualOffset = visualOffset;
	}
	
	/// <summary>
	/// Layout recomputes everything from the stored fields, so it can run again after setters
	/// change them. Widgets never created by a Setup method are skipped.
	/// </summary>
	public void Layout()
	{
		// Fit the screen colliders
		mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);
		// Fit the dialog
		mDialog.DockInside(this, InnerDock.Center, mSize, 0.0f, 0.0f);
		// ClipContents is copied only here, so changing it later needs another Layout.
		mDialog.ClipToExtents = ClipContents;
		if (mBackground != null) {
			mBackground.SetParent(mDialog, false);
			mBackground.DockInside(mDialog, InnerDock.Top, new Vector2(mSize.x, mSize.y), 0.0f, 0.0f);
		}
		if (mVisualNode != null) {
			mVisualNode.SetParent(mDialog, false);
			mVisualNode.DockInside(mDialog, InnerDock.Center, mVisualSize, mVisualOffset.x, mVisualOffset.y);
		}
		// With a 32 margin and 72-point title in an 800-wide dialog, the title strip is 736x80 and
		// is docked 32 units below the top edge.
		var titleSize = new Vector2(mSize.x - mBorderMargin * 2, mTitlePointSize + 8);
		var titleOffset = -mBorderMargin;
		if (mTitleLabel != null) {
			mTitleLabel.SetParent(mDialog, false);
			mTitleLabel.DockInside(mDialog, InnerDock.Top, titleSize, 0, titleOffset);
		}
		// A controller icon is a square floor(button height * 0.66), inset 16 from the button's
		// left edge; a 128-high button gives floor(84.48) = 84.
		var scaleFactor = 0.66f;
		if (mButton0 != null && mButton1 != null) {
			mButton0.SetParent(mDialog, false);
			mButton1.SetParent(mDialog, false);
			Vector2 button0ControllerSize;
			Vector2 button1ControllerSize;
			// Check if alignment has been set.
			if (mButton0Alignment != null && mButton1Alignment != null) {
				mButton0.DockInside(mDialog, mButton0Alignment.Dock, mButton0Alignment.Size, 
									mButton0Alignment.Offset.x, mButton0Alignment.Offset.y);
				mButton1.DockInside(mDialog, mButton1Alignment.Dock, mButton1Alignment.Size,
									mButton1Alignment.Offset.x, mButton1Alignment.Offset.y);
				button0ControllerSize = new Vector2(Mathf.FloorToInt(mButton0Alignment.Size.y * scaleFactor), Mathf.FloorToInt(mButton0Alignment.Size.y * scaleFactor));
				button1ControllerSize = new Vector2(Mathf.FloorToInt(mButton1Alignment.Size.y * scaleFactor), Mathf.FloorToInt(mButton1Alignment.Size.y * scaleFactor));
			}else {
				// Without alignments, both buttons sit on the bottom edge, raised by the margin.
				// Their horizontal offsets mirror each other at margin plus half the width: for
				// 300-wide buttons and a 32 margin, +182 and -182.
				mButton0.DockInside(mDialog, InnerDock.Bottom,
									mButton0Size,
									mBorderMargin + (mButton0Size.x * 0.5f), mBorderMargin);
				mButton1.DockInside(mDialog, InnerDock.Bottom,
									mButton1Size,
									-mBorderMargin - (mButton1Size.x * 0.5f), mBorderMargin);
				button0ControllerSize = new Vector2(Mathf.FloorToInt(mButton0Size.y * scaleFactor), Mathf.FloorToInt(mButton0Size.y * scaleFactor));
				button1ControllerSize = new Vector2(Mathf.FloorToInt(mButton1Size.y * scaleFactor), Mathf.FloorToInt(mButton1Size.y * scaleFactor));
			}
			if (mButton0Controller != null) {
				mButton0Controller.DockInside(mButton0, InnerDock.Left,
											  button0ControllerSize,
											  16, 0);
			}
			if (mButton1Controller != null) {
				mButton1Controller.DockInside(mButton1, InnerDock.Left,
											  button1ControllerSize,
											  16, 0);
			}
		} else if (mButton0 != null) {
			mButton0.SetParent(mDialog, false);
			Vector2 button0ControllerSize;
			// Check if alignment has been set.
			if (mButton0Alignment != null) {
				mButton0.DockInside(mDialog, mButton0Alignment.Dock, mButton0Alignment.Size, 
									mButton0Alignment.Offset.x, mButton0Alignment.Offset.y);
				button0ControllerSize = new Vector2(Mathf.FloorToInt(mButton0Alignment.Size.y * scaleFactor), Mathf.FloorToInt(mButton0Alignment.Size.y * scaleFactor));
			}else {
				// A lone button without an alignment is centred horizontally on the bottom edge,
				// raised by the margin.
				mButton0.DockInside(mDialog, InnerDock.Bottom,
									mButton0Size,
									0, mBorderMargin);
				button0ControllerSize = new Vector2(Mathf.FloorToInt(mButton0Size.y * scaleFactor), Mathf.FloorToInt(mButton0Size.y * scaleFactor));
			}
			if (mButton0Controller != null) {
				mButton0Controller.DockInside(mButton0, InnerDock.Left,
											  button0ControllerSize,
											  16, 0);
			}
		}
		if (mBodyLabel != null) {
			mBodyLabel.SetParent(mDialog, false);
			// Check if the user has set an extents (not -1 and -1 as our reset).
			if (mBodySize.x < 0) {
				var size = new Vector2(mSize.x - (2 * mBorderMargin), mSize.y - (2 * mBorderMargin));
				var offset = -mBorderMargin;
				if (mTitleLabel != null) {
					size.y -= (mTitlePointSize + 8) + mBorderMargin;
					offset -= (mTitlePointSize + 8) + mBorderMargin;
				}
				if (mButton0 != null) {
					size.y -= mButton0Size.y + mBorderMargin;
				}
				mBodyLabel.DockInside(mDialog, InnerDock.Top, size, 0, offset);
			} else {
				mBodyLabel.DockInside(mDialog, mBodyDock, mBodySize, mBodyOffset.x, mBodyOffset.y);
			}
		}
		if (mBugButton != null) {
			mBugButton.SetParent(mDialog, false);
			// A 64x64 box hangs outside the dialog's bottom-left corner.
			mBugButton.DockOutside(mDialog, OuterDock.BottomLeft, new Vector2(64.0f, 64.0f), 8.0f, 0.0f);
		}
		if (mBackgroundBorder != null) {
			mBackgroundBorder.SetParent(mDialog, false);
			// The border is 16 units shorter than the dialog and is top-docked, so its bottom sits
			// 16 above the dialog's bottom.
			mBackgroundBorder.DockInside(mDialog, InnerDock.Top, new Vector2(mSize.x, mSize.y - 16), 0.0f, 0.0f);
		}
	}

	/// <summary>
	/// Call after all Setup methods, since Layout places only widgets that exist by then.
	/// </summary>
	public void Finish()
	{
		Layout();
		MarkDirtyRecursive();
		mFinalized = true;
	}
	
	public override void HandleAddedToStage()
	{
		// The dialog node animates in whenever the page is added to the stage.
		base.HandleAddedToStage();
		TransitionIn(mDialog);
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}
	
	protected void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch)
	{
		// With input off, a touch is ignored and the dialog stays open.
		if (mColliderAcceptInput) {
			if (mScreenColliderPress != null) {
				mScreenColliderPress();
			}
			TransitionOut(mDialog);
		}
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
	}

	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e) {}

	public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
	{
		if (e == null) { return; }
		
		// Return is tested before Escape, and each match returns early, so one event triggers at
		// most one action.
		if (e.ConsumeMatchingKeyEvent(this, KeyCode.Return)) {
			HandleReturnKeyPress();
			return;
		}
		
		if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape)) {
			HandleEscapeKeyPress();
			return;
		}
	}

	protected void HandleBugButton(FUIButton button)
	{
		FPluginRelay.ReportBug();
	}

	public void Close()
	{
		TransitionOut(mDialog);
	}
	
	protected void HandleButton0Release(FUIButton button)
	{
		if (PlaySounds) {
			FApp.SoundManager.PlaySoundSet("UIButton");
		}
		
		DoButton0Action();
	}

	/// <summary>
	/// Calling this directly runs button 0's handlers and closes the dialog without the click
	/// sound.
	/// </summary>
	public void DoButton0Action()
	{
		if (mButton0Press != null) {
			mButton0Press();
		}
		TransitionOut(mDialog);
	}
	
	/// <summary>
	/// The sound plays only when an action exists, but the dialog closes either way, so Return
	/// always dismisses it.
	/// </summary>
	protected void HandleReturnKeyPress()
	{
		if (mReturnPress != null) {
			if (PlaySounds) {
				FApp.SoundManager.PlaySoundSet("UIButton");
			}
			mReturnPress();
		}
		TransitionOut(mDialog);
	}

	protected void HandleButton1Release(FUIButton button)
	{
		if (PlaySounds) {
			FApp.SoundManager.PlaySoundSet("UIButton");
		}
		
		DoButton1Action();
	}

	public void DoButton1Action()
	{
		if (mButton1Press != null) {
			mButton1Press();
		}
		TransitionOut(mDialog);
	}
	
	/// <summary>
	/// An explicit Escape action wins. Otherwise AndroidBackButton picks the button 0 or button 1
	/// handlers, and with None the key only closes the dialog. In every case the dialog transitions
	/// out.
	/// </summary>
	protected void HandleEscapeKeyPress()
	{
		if (mEscapePress != null) {
			if (PlaySounds) {
				FApp.SoundManager.PlaySoundSet("UIButton");
			}
			mEscapePress();
		}
		else if (AndroidBackButton == AndroidBackButtonType.Button0) {
			if (PlaySounds) {
				FApp.SoundManager.PlaySoundSet("UIButton");
			}
			if (mButton0Press != null) {
				mButton0Press();
			}
		}
		else if (AndroidBackButton == AndroidBackButtonType.Button1) {
			if (PlaySounds) {
				FApp.SoundManager.PlaySoundSet("UIButton");
			}
			if (mButton1Press != null) {
				mButton1Press();
			}
		}
		TransitionOut(mDialog);
	}
	
	protected void HandleScreenPress(FUICollider collider, FTouch touch)
	{
		Flash();
	}
	
	protected void Flash()
	{
		// Button 0 flashes only while it is on stage; the page does nothing else here.
		if (mButton0 != null && mButton0.OnStage) {
			mButton0.Flash(1, 0.2f);
		}
	}
	
	public void TurnOnSpinner()
	{
		// Repeated calls leave an existing spinner alone; only TurnOffSpinner lets a new one be
		// built.
		if (mSpinner == null) {
			mSpinner = new FUISpinner();
			if (mSpinner != null) {
				mSpinner.InitializeSpinner(FColorNames.Get("UI.TextColor.Emphasis"));
				mSpinner.SetParent(mDialog, false);
				// The vertical centre is 192 below the top when button 0 is visible and 128
				// otherwise. The box spans from Top+32 to Top-32 around that value and sits at the
				// right edge, from -32 to +32: with a visible button, 224 and 160.
				var offset = mButton0 != null && mButton0.Visible ? 192 : 128;
				mSpinner.DockCustom(mDialog, HorizSide.Right, -32,
									mDialog, HorizSide.Right, 32,
									mDialog, VertSide.Top, offset + 32,
									mDialog, VertSide.Top, -32 + offset);
			}
		}
	}

	public void TurnOffSpinner()
	{
		// Nulling the field after cleanup lets TurnOnSpinner build a fresh spinner later.
		FNode.Cleanup(mSpinner);
		mSpinner = null;
	}
	
	public void ClearActions()
	{
		// This drops handlers added through the public events as well as through Setup methods.
		// The screen collider action is left in place.
		mButton0Press = null;
		mButton1Press = null;
		mReturnPress = null;
		mEscapePress = null;
	}

	// Event Signals
	
	protected event System.Action mScreenColliderPress;
	/// <summary>
	/// Removing first means adding the same delegate again through this accessor leaves a single
	/// copy; the Setup methods add to the private event directly and skip this step.
	/// </summary>
	public event System.Action ScreenColliderPress {
		add {
			mScreenColliderPress -= value;
			mScreenColliderPress += value;
		}
		remove {
			mScreenColliderPress -= value;
		}
	}
	
	protected event System.Action mButton0Press;
	public event System.Action Button0Press {
		add {
			mButton0Press -= value;
			mButton0Press += value;
		}
		remove {
			mButton0Press -= value;
		}
	}
	
	protected event System.Action mButton1Press;
	public event System.Action Button1Press {
		add {
			mButton1Press -= value;
			mButton1Press += value;
		}
		remove {
			mButton1Press -= value;
		}
	}
	
	/// <summary>
	/// These hold at most what was last assigned, because the Setup methods overwrite them rather
	/// than add to them.
	/// </summary>
	protected event System.Action mReturnPress;
	protected event System.Action mEscapePress;
	
	protected bool mFinalized;
	
	// Menu Widgets
	
	protected FUICollider mScreenCollider;
	protected bool mColliderAcceptInput;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FSlicedSprite mBackgroundBorder;
	protected FLabel mTitleLabel;
	protected FLabel mBodyLabel;
	
	protected FUISpinner mSpinner;

	// Dialog Visual Attachment.
	protected FNode mVisualNode;
	
	// Buttons
	
	protected FUIButton mBugButton;
	protected FUIButton mButton0;
	protected bool mButton0CustomSize;
	protected FNodeAlignment mButton0Alignment;
	protected FSprite mButton0Controller;
	protected FUIButton mButton1;
	protected bool mButton1CustomSize;
	protected FNodeAlignment mButton1Alignment;
	protected FSprite mButton1Controller;
	
	// Layout Parameters
	
	protected Vector2 mSize = Vector2.zero;
	protected int mBorderMargin = 32;
	protected int mTitlePointSize = 72;
	protected Vector2 mTitleSize = Vector2.zero;
	protected int mBodyPointSize = 48;
	/// <summary>
	/// The -1 width marks an unset body size and makes Layout compute the body area automatically.
	/// </summary>
	protected Vector2 mBodySize = new Vector2(-1.0f, -1.0f);
	protected Vector2 mBodyOffset = new Vector2(-1.0f, -1.0f);
	protected InnerDock mBodyDock = InnerDock.Center;
	
	// Dialog Visual Parameters.
	protected Vector2 mVisualSize = Vector2.zero;
	protected Vector2 mVisualOffset = Vector2.zero;
	
	protected Vector2 mButton0Size = Vector2.zero;
	protected Vector2 mButton1Size = Vector2.zero;
}
