/*
 * Builds the title screen: title art or localized title text, a throbbing play button, corner
 * buttons for options, removing ads, more games and leaderboards, and optional campaign score and
 * star labels. LayoutPage rebuilds the centre button stack and the gamepad selection list, then
 * docks the left column under more games and the right column under options. While on stage, the
 * page follows input-mode events to swap button art and selection. Each update syncs the
 * more-games pip, the leaderboards button with the social sign-in state, and any pending
 * purchase-success dialog.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FPageMainMenu : FUIPage
{
	protected FNode mUIContainer;

	protected FUICollider mBGCollider;

	protected FSprite mTitleSprite;
	protected FLabel mTitleText;

	protected FNodeStack mButtonStack;
	/// <summary>
	/// Exists only when FConfig.AllowHook is set; every use checks it for null.
	/// </summary>
	protected FUIButtonSelection mPlayHookButton;

	/// <summary>
	/// Layout and both recalculation methods skip these labels while they are null.
	/// </summary>
	protected FLabel mHookCampaignScore;
	protected FLabel mHookCampaignStars;

	protected FUIButton mOptionsButton;
    /// <summary>
    /// When null, the more-games button takes the top-left corner itself.
    /// </summary>
    protected FUIButton mQuitButton;

	protected FUIButtonSelectionNode mSelectionNode;

	protected FUIButton mRemoveAdsButton;
	protected FUIButton mMoreGamesButton;
	protected FUIButton mLeaderboardsButton;

	protected FSprite mMoreGamesButtonPip;

	public FPageMainMenu(string name)
		: base(name)
	{
		mUIContainer = new FNode("UIContainer");
		mUIContainer.SetParent(this, false);
		mUIContainer.ExpandToFill(this);

		mBGCollider = new FUICollider(Name + ".BGCollider", true);
		mBGCollider.ExpandToFill(this);
		mBGCollider.SetParent(mUIContainer, false);

		// English gets a title image, and any other UI language gets the localized two-line label,
		// so exactly one of mTitleSprite and mTitleText is created.
		if (FLoc.UILanguageShort == "en")
		{
			mTitleSprite = new FSprite(Name + ".TitleSprite", "HookyCrookEnglishTitle.png");
			mTitleSprite.SetParent(mUIContainer, false);
		}
		else
		{
			mTitleText = new FLabel(Name + ".TitleText", "BoldStyleStroke", FLoc.GetString("Game.Title.Uppercase.TwoLines"), 192.0f);
			mTitleText.Color = FColorNames.Get("UI.TextColor.MainMenuTitle");
			mTitleText.SetParent(mUIContainer, false);
		}

		mButtonStack = new FNodeStack("LeftStack", FNodeStack.Modes.MiddleLayout, 8.0f);
		mButtonStack.SetParent(mUIContainer, false);

		mSelectionNode = new FUIButtonSelectionNode(Name + ".SelectionNode");
		mSelectionNode.SetParent(mUIContainer, false);

		if (FConfig.AllowHook)
		{
			// Created here but not parented; LayoutPage stacks it into mButtonStack.
			mPlayHookButton = new FUIButtonSelection(Name + ".PlayHookButton");
			mPlayHookButton.SetBackground("Button002.512x128.png");
			mPlayHookButton.SetForegroundColor(FColorNames.Get("UI.TextColor.Emphasis"));
			mPlayHookButton.AddHandleRelease(HandlePlayHookButton);
			mPlayHookButton.SetText(FLoc.GetString("PlayButtonUppercase"), "BoldStyleStroke", 96.0f);
		}

		mOptionsButton = new FUIButton(Name + ".OptionsButton");
		mOptionsButton.SetParent(mUIContainer, false);
		mOptionsButton.SetBackground("ButtonMenu.png");
		mOptionsButton.AddHandleRelease(HandleOptionsButton);

		mRemoveAdsButton = new FUIButton(Name + ".RemoveAdsButton");
		mRemoveAdsButton.SetParent(mUIContainer, false);
		mRemoveAdsButton.SetBackground("Button002.png");
		mRemoveAdsButton.AddHandleRelease(HandleRemoveAdsButton);
		mRemoveAdsButton.SetText(FLoc.GetString("NoAdsButton"), "BoldStyleStroke", 64.0f);

		mMoreGamesButton = new FUIButton(Name + ".MoreGamesButton");
		mMoreGamesButton.SetParent(mUIContainer, false);
		mMoreGamesButton.SetBackground("Button002.png");
		mMoreGamesButton.AddHandleRelease(HandleMoreGamesButton);
		mMoreGamesButton.SetText(FLoc.GetString("MoreGamesButton.TwoLines"), "BoldStyleStroke", 64.0f);

		mLeaderboardsButton = new FUIButton(Name + ".LeaderboardsButton");
		mLeaderboardsButton.SetParent(mUIContainer, false);
		mLeaderboardsButton.SetBackground("ButtonLeaderboard.png");
		mLeaderboardsButton.AddHandleRelease(HandleLeaderboardsButton);

		// Docked to the more-games button's top-left corner but left without a parent;
		// HandleUpdate attaches and detaches it.
		mMoreGamesButtonPip = new FSprite("MoreGamesButtonPip", "NewCountBackground.png");
		mMoreGamesButtonPip.DockInside(mMoreGamesButton, InnerDock.TopLeft, 48.0f, 48.0f, -8.0f, 8.0f);

		// Started once, in the constructor; it returns at once when there is no play button.
		StartPlayButtonThrob();
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		// The title and corner buttons are inset by 8 units, or by the platform-reported corner
		// offset on iPhone X screens.
		float cCornerOffset = 8.0f;

		if (FApp.OnIPhoneX())
		{
			cCornerOffset = FApp.GetIPhoneXCornerOffset();
		}

		Vector2 cButtonSize = new Vector2(512.0f, 160.0f);

		// The stack is centred 424 units below the container centre, with buttons 512x160.
		mButtonStack.DockInside(mUIContainer, InnerDock.Center, cButtonSize.x, cButtonSize.y, 0.0f, -424.0f);
		// Clearing the stack and the selectable list first keeps repeated layouts from adding the
		// play button twice.
		mButtonStack.ClearStack(false);

		mSelectionNode.ClearSelectableNodes(true);
		mSelectionNode.SetParent(mUIContainer, false);

		if (mPlayHookButton != null)
		{
			mPlayHookButton.SetTextExtents(cButtonSize, new Vector2(0.0f, -2.0f));
			mButtonStack.StackChild(mPlayHookButton, cButtonSize);
			mSelectionNode.AddSelectableNode(mPlayHookButton);
		}
		if (mHookCampaignScore != null && mHookCampaignStars != null)
		{
			// The score label sits 32 below the stack, and the stars label sits directly under the
			// score.
			mHookCampaignScore.DockOutside(mButtonStack, OuterDock.Bottom, 768.0f, 104.0f, 0.0f, -32.0f);
			mHookCampaignStars.DockOutside(mHookCampaignScore, OuterDock.Bottom, 768.0f, 104.0f, 0.0f, 0.0f);
		}

		if (mTitleText != null)
		{
			mTitleText.DockInside(mUIContainer, InnerDock.Top, 780.0f, 512.0f, 0.0f, -cCornerOffset);
		}
		if (mTitleSprite != null)
		{
			mTitleSprite.DockInside(mUIContainer, InnerDock.Top, 850.0f, 512.0f, 0.0f, -cCornerOffset);
		}

		if (mQuitButton != null)
		{
			mQuitButton.DockInside(mUIContainer, InnerDock.TopLeft, 128.0f, 128.0f, cCornerOffset, -cCornerOffset);
			mMoreGamesButton.DockOutside(mQuitButton, OuterDock.Bottom, 128.0f, 128.0f, 0.0f, -24.0f);
        }
        else
        {
            mMoreGamesButton.DockInside(mUIContainer, InnerDock.TopLeft, 128.0f, 128.0f, cCornerOffset, -cCornerOffset);
        }

		// Reattached on every layout because the NoAds branch below detaches it; after a purchase,
		// the next layout removes it again.
		mRemoveAdsButton.SetParent(mUIContainer, false);
		mRemoveAdsButton.DockOutside(mMoreGamesButton, OuterDock.Bottom, 128.0f, 128.0f, 0.0f, -24.0f);

        mOptionsButton.DockInside(mUIContainer, InnerDock.TopRight, 128.0f, 128.0f, -cCornerOffset, -cCornerOffset);

        if (FApp.PlayerData.NoAds)
        {
            mRemoveAdsButton.Unparent();
            mLeaderboardsButton.DockOutside(mOptionsButton, OuterDock.Bottom, 128.0f, 128.0f, 0.0f, -24.0f);
        }
        else
        {
            mLeaderboardsButton.DockOutside(mOptionsButton, OuterDock.Bottom, 128.0f, 128.0f, 0.0f, -24.0f);
        }
	}

	public override void HandleAddedToStage()
	{
        base.HandleAddedToStage();
		// Music starts only when none is already playing, so returning to the menu does not
		// restart the track.
		if (FApp.SoundManager != null && !FApp.SoundManager.IsMusicPlaying())
		{
			FApp.SoundManager.PlayMusic("HCMusic", 0.25f, 0.25f, true);
		}

		// Subscribed here and unsubscribed in HandleRemovedFromStage, so each stay on stage holds
		// exactly one pair of handlers.
		FInputManager.OnInputModeChanged += OnInputModeChanged;
		FInputManager.OnPromptArtChanged += OnPromptArtChanged;

		// Called once directly to match the current input mode before any change event arrives.
		OnInputModeChanged(FInputManager.GamepadMode);
		OnPromptArtChanged();

		// Recalculated before LayoutPage so the labels hold current text when they are docked.
		RecalculateCampaignScore();
		RecalculateCampaignStars();

		LayoutPage();
	}

	public void StartPlayButtonThrob()
	{
		if (mPlayHookButton == null)
		{
			return;
		}
		FUIButtonSelection target = mPlayHookButton;

		int repeatCount = -1;
		// Each cycle holds two pulses to 1.08 scale (0.2 s up, 0.1 s back) and then a 0.5 s rest,
		// 1.1 s in all.
		FEntityActionSequence scaleSequence = new FEntityActionSequence();
		scaleSequence.Add(new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1.08f, GoEaseType.SineInOut));
		scaleSequence.Add(new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1.00f, GoEaseType.SineInOut));

		scaleSequence.Add(new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1.08f, GoEaseType.SineInOut));
		scaleSequence.Add(new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1.00f, GoEaseType.SineInOut));

		scaleSequence.Add(new FEntityActionDelay(0.5f));

		target.AddAction(new FEntityActionRepeat(repeatCount, scaleSequence));
	}

	protected void OnInputModeChanged(bool gamepad)
	{
		if (gamepad)
		{
			// Index 0 is the play button, the only node LayoutPage adds to the selection list.
			mSelectionNode.SetSelectedButton(0);
		}
		else
		{
			mSelectionNode.ClearSelectedButton();
		}
		// The options art is refreshed on every mode change, since GetOptionsButtonBG depends on
		// the gamepad type.
		mOptionsButton.SetBackground(GetOptionsButtonBG());
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		FInputManager.OnInputModeChanged -= OnInputModeChanged;
		FInputManager.OnPromptArtChanged -= OnPromptArtChanged;
	}

	protected void OnPromptArtChanged()
	{
	}

	protected string GetOptionsButtonBG()
	{
		// Touch input uses plain art, an Xbox pad uses the Xbox variant, and any other gamepad
		// uses the PS4 variant.
		if (!FInputManager.GamepadMode)
		{
			return "ButtonMenu.png";
		}
		if (FInputManager.Xbox)
		{
			return "ButtonMenuXbox.png";
		}
		return "ButtonMenuPS4.png";
	}

	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
	}

	protected void StartHookMap(string mapName)
	{
		FApp.StartLocalGameHook(mapName);
		if (FApp.SoundManager != null)
		{
			FApp.SoundManager.PlaySoundSet("UISuccess");
		}
		// The menu removes itself after starting the game and playing the success sound.
		FApp.HUD.RemovePage(this);
	}

	protected void HandlePlayHookButton(FUIButton button)
	{
        if (FApp.SoundManager != null)
        {
            FApp.SoundManager.PlaySoundSet("PlayButton");
        }

        OpenMapPicker(string.Empty);
	}

	protected void HandleRemoveAdsButton(FUIButton button)
	{
        // The purchase starts only when Yes is chosen and a purchaser exists; HandleUpdate later
        // reports success through ShouldShowSuccessDialog.
        System.Action okAction = () =>
        {
            if (FApp.UnityPurchaser != null)
            {
                FApp.UnityPurchaser.BuyNonConsumable();
            }
            return;
        };

        string title = FLoc.GetString("RemoveAds.Title");
        string body = FLoc.GetString("RemoveAds.Description");
        string buttonOne = FLoc.GetString("YesButton");
        string buttonTwo = FLoc.GetString("NoButton");

        FApp.HUD.OpenYesNoDialog(title, body, buttonOne, okAction, buttonTwo, null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
	}

	public void OpenMapPicker(string lookAtMapName)
	{
		// Returns without action when there is no Hook campaign or it has no maps.
		FSalsaCampaign campaign = FSalsaCampaignManager.GetCampaignOfType(FSalsaGameType.Hook);
		if (campaign == null)
		{
			return;
		}
		List<string> mapNames = campaign.GetMapNames();
		if (mapNames.Count == 0)
		{
			return;
		}
		int totalScore = FApp.PlayerData.GetSalsaMapTotalScores();
		// A player whose summed map scores are zero or less goes straight into the first map and
		// skips the picker.
		if (totalScore <= 0)
		{
			StartHookMap(mapNames[0]);
			return;
		}
		FApp.HUD.PushPage(FApp.HUD.PageMapPicker, true);
	}

	protected void HandleOptionsButton(FUIButton button)
	{
		DoHandleOptionsButton();
	}

	protected void DoHandleOptionsButton()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Acts as a toggle: if the options page is already on stage it transitions out, and
		// otherwise it is pushed.
		if (FApp.HUD.PagePregameOptions.OnStage)
		{
			FApp.HUD.PagePregameOptions.TransitionOut();
		}
		else
		{
			FApp.HUD.PushPage(FApp.HUD.PagePregameOptions, true);
		}
	}

	protected void HandleBugButton(FUIButton button)
	{
		FPluginRelay.ReportBug();
	}

	protected void HandleQuitButton(FUIButton button)
	{
		Application.Quit();
	}

	public void ShowMenuButton(bool show)
	{
		if (show)
		{
			// Checks OnStage first so the button is never parented or detached twice.
			if (!mOptionsButton.OnStage)
			{
				mOptionsButton.SetParent(mUIContainer, false);
			}
		}
		else
		{
			if (mOptionsButton.OnStage)
			{
				mOptionsButton.Unparent();
			}
		}
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		bool showMoreGamesPip = FApp.PlayerData.ShouldShowMoreGamesPip();
		// The pip is reattached only when it is not already under the more-games button, and
		// detached only when it has a parent.
		if (showMoreGamesPip && mMoreGamesButtonPip.Parent != mMoreGamesButton)
		{
			mMoreGamesButtonPip.SetParent(mMoreGamesButton, false);
		}
		else if (!showMoreGamesPip && mMoreGamesButtonPip.HasParent)
		{
			mMoreGamesButtonPip.Unparent();
		}

        // Hide leaderboards button if not authenticated
        if (mLeaderboardsButton != null && mLeaderboardsButton.OnStage == true && !FPlatformSocial.IsAuthenticated)
        {
            mLeaderboardsButton.Unparent();
        }
        else if (mLeaderboardsButton != null && mLeaderboardsButton.OnStage == false && FPlatformSocial.IsAuthenticated)
        {
            mLeaderboardsButton.SetParent(mUIContainer, false);
        }

        if (FApp.UnityPurchaser != null && FApp.UnityPurchaser.ShouldShowSuccessDialog == true)
        {
            // The flag is cleared before the dialog opens, so each purchase success shows exactly
            // one dialog.
            FApp.UnityPurchaser.ShouldShowSuccessDialog = false;
            FApp.HUD.OpenOkDialog(FLoc.GetString("IAP.Success.Title"), FLoc.GetString("IAP.Success.Body"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
        }
	}

	protected void HandleMoreGamesButton(FUIButton button)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		Application.OpenURL("https://play.google.com/store/apps/dev?id=1234567890123456789");
		// Resets the more-games counters after opening the store listing.
		FApp.PlayerData.ResetMoreGamesCounters();
	}

    protected void HandleLeaderboardsButton(FUIButton button)
    {
        FPlatformSocial.ShowLeaderboardUI();
    }

    public void RecalculateCampaignScore()
	{
		if (mHookCampaignScore != null)
		{
			int campaignScore = FApp.PlayerData.GetSalsaMapTotalScores();
			// A total of zero or less leaves the label blank instead of showing a zero score.
			if (campaignScore <= 0)
			{
				mHookCampaignScore.Text = string.Empty;
			}
			else
			{
				mHookCampaignScore.Text = FLoc.Format("Hook.MainMenu.CampaignScore", new object[]{ campaignScore });
			}
		}
	}

	public void RecalculateCampaignStars()
	{
		if (mHookCampaignStars == null)
		{
			return;
		}
		FSalsaCampaign campaign = FSalsaCampaignManager.GetCampaignOfType(FSalsaGameType.Hook);
		if (campaign == null)
		{
			return;
		}
		List<string> mapNames = campaign.GetMapNames();
		if (mapNames == null)
		{
			return;
		}
		int starCount = 0;
		int maxStarCount = 0;
		// Each map adds its earned stars and a maximum of 3; four maps with 2, 3, 0 and 1 stars
		// give 6 out of 12.
		for (int i = 0; i < mapNames.Count; i++)
		{
			starCount += FApp.PlayerData.GetSalsaMapStars(mapNames[i]);
			maxStarCount += 3;
		}
		// With no stars earned, the label is blank.
		if (starCount <= 0)
		{
			mHookCampaignStars.Text = string.Empty;
		}
		else
		{
			mHookCampaignStars.Text = FLoc.Format("Hook.MainMenu.CampaignStars", new object[]{ starCount, maxStarCount });
		}
	}
}
