/*
 * Builds the in-game pause menu: effect and music volume sliders and a column of buttons on a
 * dialog over a full-screen collider. The constructor only allocates the sliders and buttons. Each
 * LayoutPage call rebuilds the column and the selection list, choosing entries by gamepad mode and
 * by whether a world is loaded. Slider handlers push new volumes into both PlayerData and the
 * sound manager, and SyncSettings copies the sound manager's volumes back into the sliders.
 * Resume, the close button and Escape all hand control to the world page's ToggleMenuButton.
 * Restart may first show an ad and then restart the current map.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;


	public class FPagePause : FUIPage
	{
		// Main dialog contents.
		protected FUICollider mCollider;
		protected FNode mDialog;
		protected FSlicedSprite mBackground;
		protected FUIButton mButtonClose;
		protected FLabel mTitleText;

		protected FUIButtonSelectionNode mButtons;

		/// <summary>
		/// Lays the sliders and buttons out in a column; it is cleared and refilled on every
		/// LayoutPage, so only layout places these controls, not the constructor.
		/// </summary>
		protected FNodeStack mButtonStack;
		protected FUISliderBarSelection mFXVolumeSlider;
		protected FUISliderBarSelection mMusicVolumeSlider;
		
		protected FUIButtonSelection mMainMenuButton;

		protected FUIButtonSelection mConsoleButton;
		protected FUIButtonSelection mDebugButton;
		
		protected FUIButtonSelection mResumeButton;
		protected FUIButtonSelection mRestartButton;



		public FPagePause(string name) : base(name)
		{
			Modal = true;
			TransitionStyle = TransitionStyles.Scale;
			
			mCollider = new FUICollider("Pause", false);
			mCollider.SetParent(this);
			
			mDialog = new FNode("DialogPause");
			mDialog.SetParent(mCollider);
			
			mBackground = new FSlicedSprite(Name + ".Background", "Dialog002.png");
			mBackground.SetParent(mDialog);
			
			mButtonClose = new FUIButton("CloseButton");
			mButtonClose.SetBackground("ButtonClose.png");
			mButtonClose.AddHandleRelease(HandleResumeButton);
			mButtonClose.Data = -1;
			mButtonClose.SetParent(mBackground);
			
			mTitleText = new FLabel("DefaultStyle", FLoc.GetString("PagePause.Title"), 72, true, true);
			mTitleText.Color = FColorNames.Get("UI.TextColor.Title");
			mTitleText.SetParent(mBackground);
			
			mButtons = new FUIButtonSelectionNode(Name + ".Button");
			mButtons.SetParent(mBackground);

			mButtonStack = new FNodeStack(Name + ".Buttons", FNodeStack.Modes.Under, 16);
			mButtonStack.SetParent(mBackground);

			// The FX slider is created with continuous updates off while its handler plays a sound
			// on each change; the music slider below has continuous updates on.
			mFXVolumeSlider = AllocateSlider(
				"FXVolume",
				FApp.PlayerData.EffectVolume,
				HandleFXVolumeChanged,
				false,
				0,
				1,
				-1 // handle this using the quantize value
			);
			
			mMusicVolumeSlider = AllocateSlider(
				"MusicVolume",
				FApp.PlayerData.MusicVolume,
				HandleMusicVolumeChanged,
				true,
				0,
				1,
				-1 // handle this using the quantize value
			);
			
			// These buttons are not parented or placed here; LayoutPage decides which of them join
			// the stack.
			mMainMenuButton = AllocateButton(
				"PagePause.MainMenuButton",
				HandleMainMenuButton
			);

			mDebugButton = AllocateButton(
				"PagePause.BugButton",
				HandleDebugButton
			);
			mConsoleButton = AllocateButton(
				"PagePause.ConsoleButton",
				HandleConsoleButton
			);
			
			mResumeButton = AllocateButton(
				"PagePause.ResumeButton",
				HandleResumeButton
			);

			mRestartButton = AllocateButton(
				"PagePause.RestartButton",
				HandleRestartButton
			);
		}

		// Making this a helper static method so others can call into it to produce this same slider type.
		public static FUISliderBarSelection AllocateSlider(string stringId, float initialValue, System.Action<FUISliderBar, float> handler, bool continuousUpdates=true, float minValue=0, float maxValue=1, float quantizeValue=-1)
		{
			FUISliderBarSelection slider = new FUISliderBarSelection("Slider_" + stringId);
			slider.SliderBarColor = FColorNames.Get("UI.Color.Pink");
			slider.SetSliderButton("Button.Slider.png", 48, 128, new Vector2(2.5f, 1.0f));
			slider.MinValue = minValue;
			slider.MaxValue = maxValue;
			slider.QuantizeStep = quantizeValue;
			slider.ContinuousUpdates = continuousUpdates;
			// The initial value is applied before AddHandleSliderValueChanged, so the handler is
			// not yet attached when it is set.
			slider.SetSliderValue(initialValue);
			slider.AddHandleSliderValueChanged(handler);

			var stringValue = FLoc.GetString(stringId);
			// Falls back to the raw id when localization returns null or empty, so an id with no
			// entry shows as "FXVolume" itself.
			var sliderText = string.IsNullOrEmpty(stringValue) ? stringId : stringValue;
			var sliderLabel = new FLabel("DefaultStyleStroke", sliderText, 64, true, true);
			sliderLabel.SetParent(slider);
			sliderLabel.Color = FColorNames.Get("UI.TextColor.ButtonBase");
			sliderLabel.ExpandToFill(slider);

			return slider;
		}

		/// <summary>
		/// Reads the volumes from the sound manager, not from PlayerData; it is called at the end
		/// of LayoutPage and again from HandleAddedToStage.
		/// </summary>
		public void SyncSettings()
		{
			var playerData = FApp.PlayerData;
			var soundManager = FApp.SoundManager;

			if(mFXVolumeSlider != null)
			{
				mFXVolumeSlider.SetSliderValue(soundManager.EffectVolume);
			}
			
			if(mMusicVolumeSlider != null)
			{
				mMusicVolumeSlider.SetSliderValue(soundManager.MusicVolume);
			}
		}

		/// <summary>
		/// Keeps PlayerData and the sound manager in step, then plays the UI sound after the new
		/// volume is set.
		/// </summary>
		public void HandleFXVolumeChanged(FUISliderBar sliderBar, float sliderValue)
		{
			FApp.PlayerData.EffectVolume = sliderValue;
			FApp.SoundManager.EffectVolume = sliderValue;
			FApp.SoundManager.PlaySoundSet("UIButton");
		}

		public void HandleMusicVolumeChanged(FUISliderBar sliderBar, float sliderValue)
		{
			FApp.PlayerData.MusicVolume = sliderValue;
			FApp.SoundManager.MusicVolume = sliderValue;
		}		

		public override void LayoutPage()
		{
			base.LayoutPage();
			
			mCollider.DockInside(this, FNode.InnerDock.Center, Futile.Screen.Size);
			mDialog.DockInside(this, FNode.InnerDock.Center, Futile.Screen.Size);

			const bool doNewLayout = true;

			if(doNewLayout)
			{
				
				// Tweaks.
				base.SepiaUnder = true;
				var borderMargin = (int)16;
				
				// Gamepad mode adds 96 to the 1300 height; that is also the only mode that stacks
				// the extra Resume button.
				var dialogSize = new Vector2(800, 1300);
				if(FInputManager.GamepadMode)
				{
					dialogSize.y += 96;
				}

				var kButtonSize = new Vector2(400, 128);
				// Width is 800 − 16·4 = 736 minus twice the back button width, 80 high, which
				// leaves room for the close button docked to the title's right.
				var titleSize = new Vector2(dialogSize.x - (borderMargin*4) - FUI.Buttons.BackButtonSize.x*2, 80);
				
				// The background, dialog and collider are re-parented and moved to the bottom of
				// their parents' children on every layout, so each layout starts from a fixed
				// child order.
				mBackground.SetParent(mDialog);
				mBackground.MoveToBottom();
				mDialog.MoveToBottom();
				mCollider.MoveToBottom();

				mBackground.DockInside(mDialog, FNode.InnerDock.Center, dialogSize);
			
				if(FApp.HookWorld != null)
				{
					// With a world loaded, the title becomes the formatted chapter and map name;
					// otherwise it keeps its current text, which starts as the localized pause
					// title.
					mTitleText.Text = FLoc.Format("Level.MapName", FApp.HookWorld.GetChapterMapString(), FApp.HookWorld.VisibleMapName.ToUpper());
				}

				mTitleText.Unparent();
				mTitleText.SetParent(mBackground);
				mTitleText.DockInside(mBackground, FNode.InnerDock.Top, titleSize, new Vector2(0, -borderMargin*2));

				// --> Middle.
				// Controls:
				if(FInputManager.GamepadMode)
				{
					// In gamepad mode the close button is taken out of the tree, and a Resume
					// entry is stacked further down instead.
					mButtonClose.Unparent();
				}
				else
				{
					mButtonClose.SetParent(mBackground);
					mButtonClose.DockOutside(mTitleText, OuterDock.Right, FUI.Buttons.BackButtonSize, borderMargin);
				}

				// The selectable nodes are cleared before being re-added, so repeated layouts do
				// not register the same buttons twice.
				mButtons.ClearSelectableNodes(true);

				mButtons.SetParent(mBackground);

				// Height is 1300 − 16·5 − 80 = 1140, or 1396 − 160 = 1236 in gamepad mode, docked
				// bottom-centre with a 16 unit offset; the stack below uses the same area.
				mButtons.DockInside(mBackground, FNode.InnerDock.BottomCenter, dialogSize.x, dialogSize.y - (borderMargin*5) - titleSize.y, 0, borderMargin);

				mButtonStack.Unparent();

				mButtonStack.SetParent(mBackground);
				mButtonStack.BetweenItemDefaultMargin = 16;
				mButtonStack.DockInside(mBackground, FNode.InnerDock.BottomCenter, dialogSize.x, dialogSize.y - (borderMargin*5) - titleSize.y, 0, borderMargin);
				mButtonStack.ClearStack();

				// The sliders are stacked but never added to mButtons, so selection moves only
				// over the buttons.
				mButtonStack.StackChild(mFXVolumeSlider, kButtonSize, new Vector2());
				mButtonStack.StackChild(mMusicVolumeSlider, kButtonSize, new Vector2());

				if(FInputManager.GamepadMode)
				{
					mButtonStack.StackChild(mResumeButton, kButtonSize, new Vector2());
					mResumeButton.SetTextExtents(kButtonSize, new Vector2(0, 6));
					mButtons.AddSelectableNode(mResumeButton);
				}

				mButtonStack.StackChild(mMainMenuButton, kButtonSize, new Vector2());
				mMainMenuButton.SetTextExtents(kButtonSize, new Vector2(0, 6));
				mButtons.AddSelectableNode(mMainMenuButton);

				{
					// Restart is offered only with a world loaded, because its handler restarts
					// that world's map.
					if(FApp.HookWorld != null)
					{
						mButtonStack.StackChild(mRestartButton, kButtonSize, new Vector2());
						mRestartButton.SetTextExtents(kButtonSize, new Vector2(0, 6));
						mButtons.AddSelectableNode(mRestartButton);
					}
				}

				// Index 0 is Resume in gamepad mode and Main Menu otherwise.
				mButtons.SetSelectedButton(0);
			} 

			else 

			{
				
				// Old style.
				base.SepiaUnder = false;
				
				mBackground.Unparent();
			
				var kButtonSize = new Vector2(128, 64);

				var contents = new System.Collections.Generic.List<FNode>();
				
				mTitleText.Unparent();
				contents.Add(mTitleText);
				
				contents.Add(mMainMenuButton);
				contents.Add(mResumeButton);
				
				// With three 64-high entries this gives a 128 by 192 stack.
				var stackSize = new Vector2(kButtonSize.x, contents.Count * kButtonSize.y);
				
				mButtonStack.Unparent();
				mButtonStack.SetParent(mDialog);
				mButtonStack.BetweenItemDefaultMargin = 0;
				mButtonStack.DockInside(mDialog, FNode.InnerDock.BottomRight, stackSize);
				mButtonStack.ClearStack();
				
				mButtons.ClearSelectableNodes(true);

				for (int i = 0; i < contents.Count; i++) 
				{
					mButtonStack.StackChild(contents[i], kButtonSize, new Vector2(0, 0) );
					// Only entries that implement IButtonSelectionInterface join the selection
					// list; the title label does not.
					var sn = contents[i] as IButtonSelectionInterface;
					if(sn != null)
					{
						mButtons.AddSelectableNode(sn);
					}
				}
				
				mButtons.SetSelectedButton(0);
			}


			SyncSettings();

			MarkDirtyRecursive();
		}
		
		/// <summary>
		/// Redirects this page's transition out to mDialog, the same node TransitionIn animates.
		/// </summary>
		public override void TransitionOut()
		{
			TransitionOut(mDialog);
		}

		public override void HandleAddedToStage()
		{
			base.HandleAddedToStage();
			
			LayoutPage();
			SyncSettings();
			TransitionIn(mDialog);
		}
		
		protected override void HandleUpdate()
		{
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

			// Escape is consumed even when there is no PageHookWorld, and in that case nothing
			// else happens.
			if(e.ConsumeMatchingKeyEvent(this, KeyCode.Escape, EventModifiers.None, true))
			{
				if(FApp.PageHookWorld != null)
				{
					FApp.PageHookWorld.ToggleMenuButton();
				}
				return;
			}
		}

		/// <summary>
		/// Shared by the close button and the Resume entry; it toggles the menu through the world
		/// page instead of closing this page itself.
		/// </summary>
		protected void HandleResumeButton(FUIButton button)
		{
			if(FApp.PageHookWorld != null)
			{
				FApp.PageHookWorld.ToggleMenuButton();
			}
		}
		
		protected void HandleMainMenuButton(FUIButton button)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");

			string mapName = null;
			if(FApp.HookWorld != null)
			{
				mapName = FApp.HookWorld.MapName;
			}
			
			// QuitGame is given the HUD's map picker page.
			FApp.QuitGame(FApp.HUD.PageMapPicker);
		}
		
		protected void HandleConsoleButton(FUIButton button)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");

			FApp.HUD.PageDebug.ToggleConsole();
		}

		protected void HandleDebugButton(FUIButton button)
		{
			FPluginRelay.ReportBug();
		}

		/// <summary>
		/// Hides only mDialog while the page is on stage; the collider stays in place.
		/// </summary>
		public void ScreenShotOn()
		{
			if(OnStage)
			{
				mDialog.Visible = false;
			}
		}
		
		public void ScreenShotOff()
		{
			if(OnStage)
			{
				mDialog.Visible = true;
			}
		}

		protected void HandleRestartButton(FUIButton button)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");

			if(FApp.HookWorld != null)
			{
				// Tries the static interstitial first, then the video interstitial, and otherwise
				// restarts at once. When an ad plays, the restart runs from the callback handed to
				// the ad call, which reads FApp.HookWorld.MapName only when it runs.
				if(FApp.PlayerData.ShouldShowAd && FApp.TapDaq.InterstitialReady && !FApp.TapDaq.IsShowingAd)
				{
					FApp.TapDaq.ShowInterstitial(()=>{ FApp.StartLocalGameHook(FApp.HookWorld.MapName); });
				}
				else if(FApp.PlayerData.ShouldShowAd && FApp.TapDaq.VideoInterstitialReady && !FApp.TapDaq.IsShowingAd) 
				{
					FApp.TapDaq.ShowVideoInterstitial(()=>{ FApp.StartLocalGameHook(FApp.HookWorld.MapName); });
				}
				else
				{
					FApp.StartLocalGameHook(FApp.HookWorld.MapName);
				}
			}
			
			// The dialog transitions out on every path, including when no world is loaded and
			// nothing restarts.
			TransitionOut(mDialog);

		}
	}
