/*
 * Builds a modal options dialog whose sliders, toggle and buttons are created once in the
 * constructor and then stacked into a single column again on every layout. Settings move in both
 * directions through FApp.PlayerData and FApp.SoundManager. The change handlers write new values
 * into both as soon as they happen, and SyncSettings copies the current values back into the
 * controls before layout and whenever the page is shown. Player data is saved only when the close
 * transition completes. mSelectables is refilled in the same order as the stack, and a per-frame
 * update attaches or detaches a notice pip on the more-games button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPagePregameOptions : FUIPage
{
	/// <summary>
	/// The toggle gets this fixed square size, while sliders and buttons take the full stack width.
	/// </summary>
	public static readonly Vector2 cToggleButtonSize = new Vector2( 128.0f, 128.0f );
    /// <summary>
    /// Passed to SetText as the offset for the toggle's label.
    /// </summary>
    public const float cToggleButtonTextOffset = -20.0f;

    /// <summary>
    /// A collider that covers the whole screen and parents the dialog, so the dialog and everything
    /// in it sit inside one screen-sized collider.
    /// </summary>
    protected FUICollider mCollider;
	protected FNode mDialog;

    protected FSlicedSprite mBackground;
    protected FNodeStack mStack;
    protected FLabel mCopyrightInfo;
    /// <summary>
    /// Holds the selectable controls in stack order. It is parented to the page, not the dialog,
    /// and is cleared and refilled on every layout.
    /// </summary>
    protected FUIButtonSelectionNode mSelectables;

	protected FUIButton mCloseButton;
    protected FUISliderBarSelection mFXVolumeSlider;
    protected FUISliderBarSelection mMusicVolumeSlider;
    protected FUIToggleButtonSelection mBatterySaverToggle;
	protected FUIButtonSelection mAboutButton;
	protected FUIButtonSelection mPrivacyPolicyButton;
	protected FUIButtonSelection mTOSButton;
    protected FUIButtonSelection mMoreGamesButton;
    protected FSprite mMoreGamesButtonPip;
    protected FUIButtonSelection mRestorePurchases;
    protected FUIButtonSelection mShowAchievementsButton;
	/// <summary>
	/// These three are optional: LayoutGameplayOptions stacks each of them and makes it selectable
	/// only when it is non-null.
	/// </summary>
	protected FUIButtonSelection mResetOptionsButton;
	protected FUIButtonSelection mResetDataButton;
	protected FUIButtonSelection mDebugButton;

    /// <summary>
    /// Assigned in LayoutPage before any entry is stacked, because slider and button entries read
    /// its width when they are stacked.
    /// </summary>
    protected Vector2 mStackSize = Vector2.zero;	

    public FPagePregameOptions(string name) : base(name)
    {
        Modal = true;
        TransitionStyle = TransitionStyles.Scale;

        mCollider = new FUICollider(Name + ".Collider", false);
        mCollider.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(mCollider);

        mBackground = new FSlicedSprite(Name + ".Background", "Dialog002.png");
        mBackground.SetParent(mDialog);

        mCloseButton = new FUIButton(Name + ".CloseButton");
        mCloseButton.SetBackground("ButtonClose.png");
        mCloseButton.AddHandleRelease(HandleCloseButton);
        mCloseButton.SetParent(mBackground);

        mCopyrightInfo = new FLabel(Name + ".CopyrightInfo", "DefaultStyle", FLoc.GetString("CopyrightInfo"), 48);
        mCopyrightInfo.Color = FColorNames.Get("UI.TextColor.Detail");
        mCopyrightInfo.SetParent(mBackground);

        mStack = new FNodeStack(Name + ".Stack", FNodeStack.Modes.Column, 16);
        mStack.SetParent(mBackground);

        mSelectables = new FUIButtonSelectionNode(Name + ".Selectables");
        mSelectables.SetParent(this);

        // The FX slider turns continuous updates off, while the music slider keeps the default of
        // on. The FX handler plays a sound every time it is called.
        mFXVolumeSlider = AllocateSlider("FXVolume", FApp.PlayerData.EffectVolume, HandleFXVolumeChanged, false);
        mMusicVolumeSlider = AllocateSlider("MusicVolume", FApp.PlayerData.MusicVolume, HandleMusicVolumeChanged);
        mBatterySaverToggle = AllocateToggle("BatterySaver", FApp.PlayerData.BatterySaver, HandleBatterySaverToggle);
        mAboutButton = AllocateButton("About", HandleAboutButton);
        mRestorePurchases = AllocateButton("RestorePurchases", HandleRestorePurchasesButton);
        mPrivacyPolicyButton = AllocateButton("PrivacyPolicyButton", HandlePrivacyPolicyButton);
        mTOSButton = AllocateButton("TOSButton", HandleTOSButton);
        mShowAchievementsButton = AllocateButton("ShowAchievements", HandleShowAchievementsButton);
        mMoreGamesButton = AllocateButton("MoreGamesButton", HandleMoreGamesButton);
        // The pip is docked to the button's upper-left corner but gets no parent here;
        // HandleUpdate attaches it only while player data asks for it.
        mMoreGamesButtonPip = new FSprite("MoreGamesButtonPip", "NewCountBackground.png");
        mMoreGamesButtonPip.DockInside(mMoreGamesButton, InnerDock.UpperLeft, 48.0f, 48.0f, -16.0f, 16.0f);
    }

    protected void HandleBatterySaverToggle(FUIButton button)
    {
        // Stores the toggle's Checked state as it stands when the release handler runs.
        FApp.PlayerData.BatterySaver = mBatterySaverToggle.Checked;
    }

    #region Layout

    public override void LayoutPage()
    {
        base.LayoutPage();
        
        mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        // The background is inset from the screen edges: a 1080 by 1920 screen gives an 880 by
        // 1370 background.
        Vector2 backgroundSize = new Vector2(Futile.Screen.Width - 200.0f, Futile.Screen.Height - 550.0f);
        mBackground.DockInside(mDialog, InnerDock.Center, backgroundSize);

        Vector2 closeButtonSize = new Vector2(96.0f, 96.0f);
        mCloseButton.DockInside(mBackground, InnerDock.UpperLeft, closeButtonSize, 16.0f, -18.0f);

        mCopyrightInfo.DockInside(mBackground, InnerDock.LowerMiddle, backgroundSize.x-64.0f, 54.0f, 0.0f, 32.0f);

        // Runs before the stack is rebuilt, so the controls already show the current values when
        // they are placed.
        SyncSettings();

        // The stack is 600 wide and 128 shorter than the background, which gives 1242 for a 1370
        // background. It is cleared before restacking, so a repeated layout does not add the
        // entries a second time.
        mStackSize = new Vector2(600.0f, backgroundSize.y - 128.0f);
        mStack.DockInside(mBackground, InnerDock.UpperMiddle, mStackSize, 0.0f, -32.0f);
        mStack.ClearStack(false);
		LayoutGameplayOptions();
    }

    protected void LayoutGameplayOptions()
    {
        // Cleared alongside the stack, so each layout gives one selectable per stacked control, in
        // the same top-to-bottom order.
        mSelectables.ClearSelectableNodes(true);

        LayoutAndStackSlider(mFXVolumeSlider, mStack);
        mSelectables.AddSelectableNode(mFXVolumeSlider);

        LayoutAndStackSlider(mMusicVolumeSlider, mStack);
        mSelectables.AddSelectableNode(mMusicVolumeSlider);

        LayoutAndStackToggle(mBatterySaverToggle, mStack);
        mSelectables.AddSelectableNode(mBatterySaverToggle);

        LayoutAndStackButton(mAboutButton, mStack);
        mSelectables.AddSelectableNode(mAboutButton);

        LayoutAndStackButton(mRestorePurchases, mStack);
        mSelectables.AddSelectableNode(mRestorePurchases);

        LayoutAndStackButton(mPrivacyPolicyButton, mStack);
        mSelectables.AddSelectableNode(mPrivacyPolicyButton);

        LayoutAndStackButton(mTOSButton, mStack);
        mSelectables.AddSelectableNode(mTOSButton);

        LayoutAndStackButton(mMoreGamesButton, mStack);
        mSelectables.AddSelectableNode(mMoreGamesButton);

        LayoutAndStackButton(mShowAchievementsButton, mStack);
        mSelectables.AddSelectableNode(mShowAchievementsButton);

        if (mDebugButton != null)
        {
            LayoutAndStackButton(mDebugButton, mStack);
            mSelectables.AddSelectableNode(mDebugButton);
        }

        if (mResetOptionsButton != null)
        {
            LayoutAndStackButton(mResetOptionsButton, mStack);
            mSelectables.AddSelectableNode(mResetOptionsButton);
        }

        if (mResetDataButton != null)
        {
            LayoutAndStackButton(mResetDataButton, mStack);
            mSelectables.AddSelectableNode(mResetDataButton);
        }

        // Index 0 is the FX volume slider, which is always stacked first, so gamepad focus starts
        // at the top.
        if (FInputManager.GamepadMode)
        {
			mSelectables.SetSelectedButton(0);
        }
    }

    #endregion

    #region Event Handling

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Refreshes the controls in case the volumes or battery saver changed while the page was
        // off stage.
        SyncSettings();

        TransitionIn(mDialog);
    }

    protected void HandleCloseButton(FUIButton button)
    {
        CloseDialog();
    }

    protected void CloseDialog()
    {
        // Shared by the close button and the Escape key. Saving happens later, in
        // OnCompleteTransitionOut.
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        TransitionOut(mDialog);
    }

    public override void TransitionOut()
    {
        TransitionOut(mDialog);
    }

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null) return;

        // Escape is consumed before the dialog closes, so the key event is not passed on.
        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape))
        {
            CloseDialog();
            return;
        }
	}

	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{

	}

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Checked every frame, but the pip is reparented only when its state differs from what
        // player data wants, so steady frames change nothing.
        bool shouldShowPip = FApp.PlayerData.ShouldShowMoreGamesPip();
        if (shouldShowPip && (mMoreGamesButtonPip.Parent != mMoreGamesButton))
        {
            mMoreGamesButtonPip.SetParent(mMoreGamesButton);
        }
        else if ((!shouldShowPip) && (mMoreGamesButtonPip.HasParent))
        {
            mMoreGamesButtonPip.Unparent();
        }
    }


    #endregion

    #region UI Elements

    /// <summary>
    /// Range, quantize step and initial value are all set before the handler is attached, so the
    /// initial SetSliderValue does not reach this handler. The label uses the localized string, or
    /// the raw id when the lookup gives null or empty. quantizeValue defaults to -1.
    /// </summary>
    public static FUISliderBarSelection AllocateSlider(string stringId, float initialValue, Action<FUISliderBar, float> handler, bool continuousUpdates = true, float minValue = 0.0f, float maxValue = 1.0f, float quantizeValue = -1.0f)
    {
		FUISliderBarSelection slider = new FUISliderBarSelection("Slider_" + stringId);
        slider.SliderBarColor = FColorNames.Get("UI.Color.Pink");
		slider.SetSliderButton("Button.Slider.png", 48.0f, 128.0f, new Vector2(2.5f, 1.0f));
		slider.MinValue = minValue;
		slider.MaxValue = maxValue;
		slider.QuantizeStep = quantizeValue;
		slider.ContinuousUpdates = continuousUpdates;
		slider.SetSliderValue(initialValue);
		slider.AddHandleSliderValueChanged(handler);

		string sliderText = FLoc.GetString(stringId);
		string sliderOutput = string.IsNullOrEmpty(sliderText) ? stringId : sliderText;
		FLabel buttonLabel = new FLabel("DefaultStyleStroke", sliderOutput, 64);
		buttonLabel.SetParent(slider);
		buttonLabel.Color = FColorNames.Get("UI.TextColor.ButtonBase");
		buttonLabel.ExpandToFill(slider);
		return slider;
	}

    public void LayoutAndStackSlider(FUISliderBar slider, FNodeStack stack)
    {
        // Each slider row is the full stack width and 128 high.
        stack.StackChild(slider, new Vector2(mStackSize.x, 128.0f));
    }

	public FUIToggleButtonSelection AllocateToggle(string stringId, bool initialValue, Action<FUIButton> handler)
	{
		FUIToggleButtonSelection button = new FUIToggleButtonSelection("Button_" + stringId);
		button.SetForeground("ButtonOn.png");
		button.SetForegroundUnchecked("ButtonOff.png");
		button.AddHandleRelease(handler);

		// Uses the same fallback as the slider labels: the raw id is shown when no localized text
		// is found.
		string buttonText = FLoc.GetString(stringId);
		string buttonOutput = string.IsNullOrEmpty(buttonText) ? stringId : buttonText;
		button.SetText(buttonOutput, "DefaultStyleStroke", 64, 400.0f, true, cToggleButtonTextOffset);
		button.Checked = initialValue;
		return button;
	}

	public void LayoutAndStackToggle(FUIToggleButton button, FNodeStack stack)
	{
        // Uses the fixed toggle size and passes an extra offset of 214 on x to the stack.
        stack.StackChild(button, cToggleButtonSize, new Vector2(214.0f, 0.0f));
    }

	public void LayoutAndStackButton(FUIButton button, FNodeStack stack)
	{
        // Each button row is the full stack width and 128 high, the same as a slider row.
        stack.StackChild(button, new Vector2(mStackSize.x, 128.0f));
    }

    #endregion

    #region UI Button Handlers

    protected void HandleAboutButton(FUIButton button)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
        // Pushes the about page on the HUD over this one.
        FApp.HUD.PushPage(FApp.HUD.PageAbout, true, false);
    }

	protected void HandleResetOptionsButton(FUIButton button)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Opens a localized yes/no dialog whose callbacks call FApp.DoResetOptions(true, false),
		// with a right-side transition.
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("ResetOptionsTitle"), FLoc.GetString("ResetOptionsDescription"),
			FLoc.GetString("YesButton"), () => FApp.DoResetOptions( true, false ), FLoc.GetString("NoButton"), null, () => FApp.DoResetOptions( true, false ), null, FUIPage.TransitionStyles.Right);
	}

	protected void HandleShowAchievementsButton(FUIButton button)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
        FAchievementManager.ShowAchievementsUI();
	}

	protected void HandleResetDataButton(FUIButton button)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Same pattern as reset options, but the callbacks call FApp.DoResetOptions(false, true)
		// and the default transition is used.
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("ResetDataTitle"), FLoc.GetString("ResetDataDescription"), 
			FLoc.GetString("YesButton"), () => FApp.DoResetOptions( false, true ), FLoc.GetString("NoButton"), null, () => FApp.DoResetOptions( false, true ));
	}

    protected void HandleRestorePurchasesButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // The purchaser may be null; the button then only plays its sound.
        if (FApp.UnityPurchaser != null)
        {
            FApp.UnityPurchaser.RestorePurchases();
        }
    }

    protected void HandlePrivacyPolicyButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        Application.OpenURL("https://publisher.example/privacy-policy/");
    }

	protected void HandleTOSButton(FUIButton button)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		Application.OpenURL("https://publisher.example/terms-of-service/");
	}

    protected void HandleMoreGamesButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        Application.OpenURL("https://play.google.com/store/apps/dev?id=YOUR_DEVELOPER_ID");
        // Opens the store page and then resets the more-games counters kept in player data.
        FApp.PlayerData.ResetMoreGamesCounters();
    }

    protected void HandleDebugButton(FUIButton button)
    {
    }

    #endregion

    #region Transitions

	protected override void OnCompleteTransitionOut(AbstractGoTween tween)
	{
		// Saves before the base completion handler runs, so all changes made on the page are
		// written once per close rather than on every slider move.
		FApp.PlayerData.Save();
		base.OnCompleteTransitionOut(tween);
	}

    #endregion

    #region Settings Button Handler Methods

    public void SyncSettings()
    {
        FPlayerData playerData = FApp.PlayerData;
        FSoundManager soundManager = FApp.SoundManager;

        // Volumes are read from the sound manager, but battery saver is read from player data. The
        // sliders are null-checked and the toggle is not, so this must not run before the
        // constructor has created the toggle.
        if (mFXVolumeSlider != null)
        {
            mFXVolumeSlider.SetSliderValue(soundManager.EffectVolume);
        }
        if (mMusicVolumeSlider != null)
        {
            mMusicVolumeSlider.SetSliderValue(soundManager.MusicVolume);
        }
		mBatterySaverToggle.Checked = playerData.BatterySaver;
    }

	public void HandleFXVolumeChanged(FUISliderBar sliderBar, float sliderValue)
	{
		// Writes to both player data and the sound manager, so the change is heard at once; saving
		// waits until the dialog closes.
		FApp.PlayerData.EffectVolume = sliderValue;
		FApp.SoundManager.EffectVolume = sliderValue;
        FApp.SoundManager.PlaySoundSet("UIButton");
    }

	public void HandleMusicVolumeChanged(FUISliderBar sliderBar, float sliderValue)
	{
		FApp.PlayerData.MusicVolume = sliderValue;
		FApp.SoundManager.MusicVolume = sliderValue;
    }

    #endregion
}
