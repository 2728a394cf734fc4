/*
 * Builds a modal debug dialog: a column of buttons for developer actions such as editing the user
 * config, forcing an exception and resetting achievements, purchases, options or saved data. The
 * constructor creates every node and registers the action buttons with one selection node.
 * LayoutPage then sizes the dialog, places the title and chains each button under the one before
 * it through mLastDockedButton. HandleAddedToStage lays the page out before transitioning the
 * dialog in. The back button and Escape both close it through CloseDialog, and the destructive
 * actions ask first through the HUD's yes/no dialog.
 */
using System;
using UnityEngine;


	public class FPageOptionsDebug : FUIPage
	{
		public bool IsPregame = false;
		
		protected FUICollider mBackground;

		protected FNode mDialog;
		protected FLabel mTitle;
		protected FSlicedSprite mDialogBackground;
		

		protected FUIButtonSelection mBackButton;
		protected FUIButtonSelection mFPSButton;
		protected FUIButtonSelection mConfigButton;
		protected FUIButtonSelection mCrashButton;
		protected FUIButtonSelection mAssertButton;
		protected FUIButtonSelection mResetAchievementsButton;
		protected FUIButtonSelection mResetPurchasesButton;
		protected FUIButtonSelection mResetOptionsButton;
		protected FUIButtonSelection mResetDataButton;
		/// <summary>
		/// Cursor for the chained docking in LayoutPage: it is null until LayoutPage seeds it with
		/// mFPSButton, and each DockNextButton call then advances it to the button it just placed.
		/// </summary>
		protected FUIButtonSelection mLastDockedButton;
		/// <summary>
		/// Holds the order in which buttons can be selected; it is parented to mBackground while
		/// the buttons sit under mDialog, so it sets the selection order and does not position
		/// anything.
		/// </summary>
		protected FUIButtonSelectionNode mButtons;

		public FPageOptionsDebug(string name) : base(name)
		{
			TransitionStyle = TransitionStyles.Fade;
			
			Modal = true;		
			SepiaUnder = true;


			mBackground = new FUICollider("Debug", false);
			mBackground.SetParent(this);
			
			mDialog = new FNode("DialogOptionsDebug");
			mDialog.SetParent(this);
			
			mDialogBackground = new FSlicedSprite("Dialog002.png");
			mDialogBackground.ExpandToFill(mDialog, 0);
			mDialogBackground.SetParent(mDialog);
			
			mTitle = new FLabel("DefaultStyle", FLoc.GetString("Debug.Title"), 72, true, true);
			mTitle.Color = FColorNames.Get("UI.TextColor.Title");
			mTitle.SetParent(mDialog);

			mButtons = new FUIButtonSelectionNode(Name + ".Button");
			mButtons.SetParent(mBackground);

			// The back button is never added to mButtons, so it cannot be reached by selection;
			// Escape in HandleKeyEvent takes the same close path.
			mBackButton = new FUIButtonSelection("BackButton");
			mBackButton.SetBackground("ButtonClose.png");
			mBackButton.AddHandleRelease(HandleBackButton);
			mBackButton.SetParent(mDialog);

			mFPSButton = AllocateButton(
				"ToggleFPS",
				HandleToggleFPSButton
			);
			mFPSButton.SetParent(mDialog);
			mButtons.AddSelectableNode(mFPSButton);

			mConfigButton = AllocateButton(
				"EditUserConfig",
				HandleEditConfigButton
			);
			mConfigButton.SetParent(mDialog);
			mButtons.AddSelectableNode(mConfigButton);

			mResetOptionsButton = AllocateButton(
				"ResetOptionsButton",
				HandleResetOptionsButton
			);
			mResetOptionsButton.SetParent(mDialog);
			mButtons.AddSelectableNode(mResetOptionsButton);

			mResetDataButton = AllocateButton(
				"ResetDataButton",
				HandleResetDataButton
			);
			mResetDataButton.SetParent(mDialog);
			mButtons.AddSelectableNode(mResetDataButton);

			// Crash and Assert share PromptForCrash, which tells them apart by comparing the
			// pressed button with mAssertButton.
			mCrashButton = AllocateButton(
				"Crash",
				PromptForCrash
			);
			mCrashButton.SetParent(mDialog);
			mButtons.AddSelectableNode(mCrashButton);

			mAssertButton = AllocateButton(
				"Assert",
				PromptForCrash
			);
			mAssertButton.SetParent(mDialog);
			mButtons.AddSelectableNode(mAssertButton);
		
			mResetAchievementsButton = AllocateButton(
				"ResetAchievements",
				HandleResetAchievementsButton
			);
			mResetAchievementsButton.SetParent(mDialog);
			mButtons.AddSelectableNode(mResetAchievementsButton);

			mResetPurchasesButton = AllocateButton(
				"ResetPurchases",
				HandleResetPurchasesButton
			);
			mResetPurchasesButton.SetParent(mDialog);
			mButtons.AddSelectableNode(mResetPurchasesButton);

			// Selection order follows the AddSelectableNode calls above (FPS, Config,
			// ResetOptions, ResetData, Crash, Assert, Achievements, Purchases), not the on-screen
			// order set in LayoutPage; index 0 is the FPS button.
			mButtons.SetSelectedButton(0);
		}

		public override void LayoutPage()
		{
			base.LayoutPage();

			mBackground.SetSize(Futile.Screen.Size);
			mBackground.DockInside(this, FNode.InnerDock.Center, Futile.Screen.Size);

			mDialog.DockInside(this, FNode.InnerDock.Center, new Vector2(700, 1300));
			// The title reuses the back button's y offset so the two sit on the same row at the
			// top of the 700 by 1300 dialog.
			mTitle.DockInside(mDialog, FNode.InnerDock.Top, new Vector2(568, 96), new Vector2(0, FUI.Buttons.BackButtonOffset.y));
			
			mBackButton.DockInside(mDialog, FNode.InnerDock.TopLeft, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);

			// The first button is 500 by 128 with a (0, -32) offset from the title; DockNextButton
			// places each later button with a (0, -8) offset from the previous one, so the rows
			// step by 136 units.
			mFPSButton.DockOutside(mTitle, OuterDock.Below, 500, 128, 0, -32);
			mLastDockedButton = mFPSButton;
			DockNextButton(mConfigButton);
			DockNextButton(mCrashButton);
			DockNextButton(mAssertButton);
			DockNextButton(mResetAchievementsButton);
			DockNextButton(mResetPurchasesButton);
			DockNextButton(mResetOptionsButton);
			DockNextButton(mResetDataButton);

			mButtons.SetSelectedButton(0);

			MarkDirtyRecursive();
		}

		/// <summary>
		/// Needs mLastDockedButton already seeded, which LayoutPage does before its first call;
		/// without it the button stays where it was and only a log line is written.
		/// </summary>
		protected void DockNextButton(FUIButtonSelection button)
		{
			if(mLastDockedButton == null)
			{
				Debug.Log("FPageOptionsDebug.DockNextButton: No last button! Cannot dock.");
				return;
			}
			
			button.DockOutside(mLastDockedButton, OuterDock.Below, 500, 128, 0, -8);	
			mLastDockedButton = button;		
		}
		
		public override void HandleAddedToStage()
		{
			base.HandleAddedToStage();
			
			// Layout runs before TransitionIn so the dialog animates from its final docked
			// positions.
			LayoutPage();
			TransitionIn(mDialog);

			MarkDirtyRecursive();
		}

		public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
		{
			if(e == null)
			{
				return;
			}


		}
		
		public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
		{
			if(e == null)
			{
				return;
			}

			// Escape with no modifiers is consumed here and closes the dialog the same way the
			// back button does.
			if(e.ConsumeMatchingKeyEvent(this, KeyCode.Escape, EventModifiers.None, true))
			{
				CloseDialog();
				return;
			}			
		}

		protected void HandleToggleFPSButton(FUIButton button)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
		}
		
		protected void HandleBackButton(FUIButton button)
		{
			CloseDialog();
		}

		protected void CloseDialog()
		{
			FApp.SoundManager.PlaySoundSet("UIButtonClose");
			// Only mDialog is transitioned out, the same node HandleAddedToStage transitions in.
			TransitionOut(mDialog);
		}

		protected void DoResetPlayerData()
		{
			FApp.PlayerData.ResetCampaignProgress();
		}

		protected void HandleEditConfigButton(FUIButton button)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");

			FDebugFileEditor.Show(FApp.UserConfigFilename, "FAppConfigSaved");
		}

		protected void ThrowInner()
		{
			throw new Exception("test inner");
		}

		/// <summary>
		/// The rethrown exception carries the caught one as its InnerException, so the "test inner"
		/// message travels with "outer" up the stack.
		/// </summary>
		protected void TestInnerException()
		{
			try
			{
				ThrowInner();
			}
			catch(Exception e)
			{
				throw new Exception("outer", e);
			}
		}

		protected void PromptForCrash(FUIButton button)
		{
			Debug.Log("Button name in PromptForCrash: " + button.Name);
			
			System.Action yesCallback = null;
			if(button == mAssertButton)
			{
				yesCallback = HandleAssertButton;
			}
			else
			{
				yesCallback = HandleCrashButton;
			}


			// The chosen action runs only from the Yes button; the No button and the remaining
			// callback slots get null.
			FApp.HUD.OpenYesNoDialog(
				FLoc.GetString("CrashWarning"),
				FLoc.GetString("CrashWarning.Desc"),
				FLoc.GetString("YesButton"),
				yesCallback,
				FLoc.GetString("NoButton"),
				null,
				null,
				null,
				FUIPage.TransitionStyles.Fade, // mode
				FPageOkDialog.AndroidBackButtonType.Button1);
		}

		protected void HandleResetAchievementsButton(FUIButton button)
		{
			FAchievement.Log("Pressing ResetAchievements Button.");
			FAchievementManager.ResetAchievements();
		}

		protected void HandleResetPurchasesButton(FUIButton button)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");

			FApp.PlayerData.NoAds = false;
			FApp.PlayerData.Save();
			// Clearing NoAds is saved first, and then the app's NoAds handler runs against the
			// cleared flag.
			FApp.HandleNoAdsPurchased();
		}

		protected void HandleResetOptionsButton(FUIButton button)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");

			// The same DoResetOptions(true, false) lambda is passed in the Yes slot and again in
			// the slot after No's.
			FApp.HUD.OpenYesNoDialog(
				FLoc.GetString("ResetOptionsTitle"),
				FLoc.GetString("ResetOptionsDescription"),
				FLoc.GetString("YesButton"),
				()=>{ FApp.DoResetOptions(true, false); },
				FLoc.GetString("NoButton"),
				null,
				()=>{ FApp.DoResetOptions(true, false); },
				null,
				FUIPage.TransitionStyles.Right, // mode
				FPageOkDialog.AndroidBackButtonType.Button1);
		}

		protected void HandleResetDataButton(FUIButton button)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");

			// Same dialog as HandleResetOptionsButton but with the arguments swapped to (false,
			// true).
			FApp.HUD.OpenYesNoDialog(
				FLoc.GetString("ResetDataTitle"),
				FLoc.GetString("ResetDataDescription"),
				FLoc.GetString("YesButton"),
				()=>{ FApp.DoResetOptions(false, true); },
				FLoc.GetString("NoButton"),
				null,
				()=>{ FApp.DoResetOptions(false, true); },
				null,
				FUIPage.TransitionStyles.Right, // mode
				FPageOkDialog.AndroidBackButtonType.Button1);
		}
		
		protected void HandleCrashButton()
		{
			FApp.SoundManager.PlaySoundSet("UIButton");

			// Nothing here catches the exception, so it leaves through the Yes callback of the
			// dialog that PromptForCrash opened.
			TestInnerException();
		}

		protected void HandleAssertButton()
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
		}
	}
