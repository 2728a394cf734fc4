/*
 * Runs a modal rating dialog as a short flow: the player picks one to five stars, then a rating of
 * five leads to a prompt to open the store page, while lower ratings lead to a feedback form that
 * is emailed to the support address. SetMode attaches only the nodes the current step shows,
 * resizes the dialog and loads its texts by a mode suffix, then calls LayoutPage to dock
 * everything. Both buttons save a session counter of 10 to player data; Submit also saves the
 * current major version.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class FPageRating : FUIPage {
	/// <summary>
	/// LoadAppStore opens this only when it is non-empty.
	/// </summary>
	public const string cAppStoreURL = "market://details?id=com.dordelin.salsa";
	
	/// <summary>
	/// SendFeedback uses this as the sender address when the player has no email saved.
	/// </summary>
	public const string cDefaultFromEmail = "<unknown>";
	public const string cDefaultSubjectName = "Hooky-Crook User Feedback";
	/// <summary>
	/// Always used as the sender name in feedback mail.
	/// </summary>
	public const string cDefaultPlayerName = "Hooky-Crook Player";

	/// <summary>
	/// Steps in dialog order. RATING is the entry step, and a Submit press moves it to APPSTORE or
	/// FEEDBACK.
	/// </summary>
	protected enum Modes {
		RATING,
		APPSTORE,
		FEEDBACK
	}

	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FLabel mTitle;
	protected FLabel mInstructionsLabel;
	protected FSlicedSprite mDialogBackground;
	protected FUIButton mOkayButton;
	protected FUIButton mCancelButton;
	protected FUIToggleButton[] mStarButtons;
	protected FNodeStack mStarStack;
	protected FSprite mFeedbackBG;
	protected FTextEntry mFeedbackEntry;
	protected int mRating; // 1-5
	protected Modes mMode;
	/// <summary>
	/// Width stays 768; SetMode changes the height for each step before layout.
	/// </summary>
	protected Vector2 mDialogSize = Vector2.zero;
	protected List<FNode> mTabNodes = new List<FNode>();
	
	//--------------------------------------------------------------------------
	
	public FPageRating (string name) : base(name) {
		TransitionStyle = TransitionStyles.Scale;
		Modal = true;
		SepiaUnder = true;
		
		// Sized and centred to the full screen in LayoutPage, behind the dialog.
		mBackground = new FUICollider("Debug");
		mBackground.SetParent(this);
		
		mDialog = new FNode("DialogOptionsDebug");
		mDialog.SetParent(this);
		
		mDialogBackground = new FSlicedSprite("Dialog002.png");
		mDialogBackground.ExpandToFill (mDialog);
		mDialogBackground.SetParent (mDialog);
		
		mTitle = new FLabel ("DefaultStyleStroke", string.Empty, 64.0f, true, true, false);
		mTitle.SetParent(mDialog);

		mInstructionsLabel = new FLabel ("DefaultStyleLight", string.Empty, 36.0f, true, true, false);
		mInstructionsLabel.Color = FColorNames.Get("UIBody");
		mInstructionsLabel.SetParent(mDialog);
		mInstructionsLabel.Wrap = true;

		// Lays the stars out in a horizontally centred row with 16 units between them.
		mStarStack = new FNodeStack(Name+".StarStack", FNodeStack.Modes.HCenter, 16.0f);
		mStarStack.SetParent(mDialog);

		mOkayButton = FUI.Buttons.AllocateStandardButton("Submit", "Submit", HandleOkayButton);
		mOkayButton.SetBackground ("Button002.png");
		mOkayButton.SetParent (mDialog);
		
		mCancelButton = FUI.Buttons.AllocateStandardButton("Cancel", "Cancel", HandleCancelButton);
		mCancelButton.SetBackground ("Button002.png");
		mCancelButton.SetParent (mDialog);
		
		// Five toggles, each parented to the dialog at creation and placed into the star row on
		// each layout.
		mStarButtons = GetToggleList("StarButton", 5, HandleStarButton);

		mFeedbackEntry = new FTextEntry (Name + ".FeedbackEntry",
		                                 "DefaultStyleLightStroke", 36.0f, HorizSide.Left, VertSide.Middle, 
		                                 512, true, false);
		mFeedbackBG = new FSprite (Name + ".FeedbackBG", "BlackSquare.png");
		// The black square is sized to cover the text entry behind it.
		mFeedbackBG.ExpandToFill(mFeedbackEntry);

		mDialogSize = new Vector2(768.0f, 512.0f);

		mTabNodes.Add (mFeedbackEntry);
		mTabNodes.Add (mOkayButton);
	}

	//--------------------------------------------------------------------------

	protected int GetTabIndex (FNode node) {
		for(int i = 0; i < mTabNodes.Count; i++) {
			if(mTabNodes[i] == node) {
				return i;
			}
		}
		return -1;
	}
	
	//--------------------------------------------------------------------------
	
	public override void LayoutPage () {
		base.LayoutPage();

		// Covers the whole screen so the backdrop tracks screen size changes on every layout.
		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);

		mDialog.DockInside(this, InnerDock.Center, mDialogSize);
		
		mTitle.DockInside(mDialog, InnerDock.Top, new Vector2(mDialogSize.x, 64.0f));
		mInstructionsLabel.DockOutside(mTitle, OuterDock.Bottom, 700.0f, 128.0f);
		mStarStack.DockOutside(mInstructionsLabel, OuterDock.Bottom, 760.0f, 96.0f);
		// Stars are restacked on every layout so they follow the row after it moves or the dialog
		// resizes.
		foreach(FUIToggleButton starButton in mStarButtons) {
			mStarStack.StackChild(starButton, new Vector2(96.0f, 96.0f));
		}
		if(mMode == Modes.RATING) {
			// In RATING mode every layout selects the last star, giving index 4 + 1 = 5. Because
			// SetMode(RATING) ends in a layout, each showing starts at five stars and any earlier
			// pick is replaced.
			mRating = ToggleAndReturnIndex(mStarButtons[mStarButtons.Length-1], mStarButtons) + 1;
		}
		// Sits below the star row, 64 narrower than the dialog and shifted down by 16.
		mFeedbackEntry.DockOutside(mStarStack, OuterDock.Bottom, mDialogSize.x - 64.0f, 256.0f, 0.0f, -16.0f);

		// Submit and Cancel share a size and bottom dock with mirrored x offsets of 175 and -175,
		// so they sit side by side.
		mOkayButton.DockInside(mDialog, InnerDock.Bottom, 300.0f, 96.0f, 175.0f, 40.0f);
		mCancelButton.DockInside(mDialog, InnerDock.Bottom, 300.0f, 96.0f, -175.0f, 40.0f);
		
		MarkDirtyRecursive();
	}
	
	//--------------------------------------------------------------------------

	public override void HandleAddedToStage() {
		base.HandleAddedToStage();
		
		// Every time the page is shown it restarts at the rating step; SetMode already lays out,
		// and the extra call here runs before the transition starts.
		SetMode(Modes.RATING);
		LayoutPage();
		
		TransitionIn(mDialog);
		MarkDirtyRecursive();
		
		// Submit gets initial focus rather than the stars.
		Futile.SetFocusNode(mOkayButton);
	}
	
	//--------------------------------------------------------------------------
	
	protected void HandleCancelButton(FUIButton button) {
		FApp.SoundManager.PlaySoundSet ("UIButton");

		switch(mMode) {
		case Modes.RATING:
			break;

		case Modes.APPSTORE:
			break;
			
		case Modes.FEEDBACK:
			break;
		}
		
		// Cancel in any step stores the same counter and saves before closing.
		FApp.PlayerData.RatingPageSquelchSessionCounter = 10;
		FApp.PlayerData.Save();
		TransitionOut(mDialog);
	}

	//--------------------------------------------------------------------------

	protected void HandleOkayButton(FUIButton button) {
		FApp.SoundManager.PlaySoundSet ("UIButton");

		FApp.PlayerData.RatingPageSquelchSessionCounter = 10;
		// Recorded on every Submit press, including the first one that only moves from rating to
		// the next step.
		FApp.PlayerData.LastRatedMajorVersion = FVersionInfo.MajorVersionNumber;
		FApp.PlayerData.Save();
		
		DoOkayButtonThing();
	}

	//--------------------------------------------------------------------------
	
	protected void DoOkayButtonThing() {
		switch(mMode) {
		case Modes.RATING:
			// Only a rating of 5 leads to the store prompt; for example 4 leads to feedback.
			if(mRating > 4) {
				SetMode(Modes.APPSTORE);
			}
			else {
				SetMode(Modes.FEEDBACK);
			}
			break;
			
		case Modes.APPSTORE:
			LoadAppStore();
			// Closing happens only after the store or feedback action, so the rating step never
			// closes the dialog from here.
			TransitionOut(mDialog);
			break;
			
		case Modes.FEEDBACK:
			SendFeedback();
			TransitionOut(mDialog);
			break;
		}
	}
	
	//--------------------------------------------------------------------------
	
	protected void SetMode(Modes mode) {
		mMode = mode;
		
		// All optional nodes are detached first so each case re-attaches exactly what its step
		// shows; APPSTORE shows neither stars nor the form.
		mFeedbackBG.Unparent();
		mFeedbackEntry.Unparent();
		mStarStack.Unparent();
		
		string suffix = string.Empty;
		
		switch(mMode) {
		case Modes.RATING:
			mDialogSize.y = 512.0f;
			mStarStack.SetParent(mDialog);
			foreach(FUIToggleButton button in mStarButtons) {
				button.Enable();
			}
			suffix = "Rate";
			break;
			
		case Modes.APPSTORE:
			mDialogSize.y = 400.0f;
			suffix = "GoToAppstore";
			break;
			
		case Modes.FEEDBACK:
			mDialogSize.y = 768.0f;
			mStarStack.SetParent (mDialog);
			foreach(FUIToggleButton button in mStarButtons) {
				// Stars stay visible with the chosen rating but are disabled; HandleStarButton
				// also ignores presses outside RATING.
				button.Enable(false, false);
			}
			mFeedbackBG.SetParent (mDialog);
			mFeedbackEntry.SetParent(mDialog);
			suffix = "LeaveFeedback";
			break;
		}
		
		// Keys are built from the suffix, for example "Rating.Title.LeaveFeedback" for the
		// feedback step.
		mOkayButton.SetText (FLoc.GetString("Rating.OkayButton."+suffix));
		mCancelButton.SetText (FLoc.GetString("Rating.CancelButton."+suffix));
		mInstructionsLabel.Text = FLoc.GetString("Rating.Instructions."+suffix);
		mTitle.Text = FLoc.GetString("Rating.Title."+suffix);
		
		// Layout runs after the height and texts change so the dialog and its children are docked
		// to the new size.
		LayoutPage();
	}
	
	//--------------------------------------------------------------------------
	
	protected void HandleStarButton(FUIButton button) {
		// Star presses only count during the rating step.
		if(mMode != Modes.RATING) {
			return;
		}
		FApp.SoundManager.PlaySoundSet ("UIButton");
		// Converts the zero-based star index to a 1 to 5 rating, for example the third star gives
		// 3.
		mRating = ToggleAndReturnIndex(button, mStarButtons) + 1;
	}

	//--------------------------------------------------------------------------

	protected int ToggleAndReturnIndex (FUIButton button, FUIToggleButton[] group) {
		// Walks the group from last to first. Once the pressed button is reached, it and every
		// lower index are checked and animated, and the higher ones are unchecked. For example,
		// pressing index 2 unchecks 4 and 3, then animates 2, 1 and 0 after delays of 0, 0.02 and
		// 0.04. A button not in the group leaves all unchecked and returns -1.
		int setIndex = -1;
		for(int i = group.Length-1; i > -1; i--) {
			FUIToggleButton b = group[i];
			// Clears earlier animations so quick repeated presses don't stack tweens.
			b.RemoveAllActions();
			if(b == button) {
				setIndex = i;
			}
			
			if(setIndex > -1) {
				// Stars further below the pressed one wait longer, so the scale pop to 1.2 and
				// back to 1.0 ripples toward the first star.
				FEntityActionSequence sequence = new FEntityActionSequence(new FEntityAction[] {
					new FEntityActionDelay (0.02f * (setIndex-i)),
						new FEntityActionSpawn (new FEntityAction[] {
							new FEntityActionTweenPropertyToFloat (0.1f, "Scale", 1.2f, GoEaseType.QuadOut)
						}),
						new FEntityActionSpawn (new FEntityAction[] {
							new FEntityActionTweenPropertyToFloat (0.2f, "Scale", 1.0f, GoEaseType.BackOut)
						})
				});
				
				b.AddAction(sequence);
				b.Checked = true;
			}
			else {
				b.Checked = false;
			}
		}
		
		return setIndex;
	}

	//--------------------------------------------------------------------------

	protected FUIToggleButton[] GetToggleList (string name, int number, System.Action<FUIButton> callback) {
		// Creates unchecked stars named name_0 to name_N-1. They share one release callback, which
		// tells them apart by comparing the button it is given.
		FUIToggleButton[] buttons = new FUIToggleButton[number];
		for(int i = 0; i < buttons.Length; i++) {
			FUIToggleButton button = new FUIToggleButton(name+"_"+i);
			button.SetBackground ("Star.Empty.png");
			button.SetForeground ("Star.png");
			button.Checked = false;
			button.AddHandleRelease (callback);
			button.SetParent (mDialog);
			buttons[i] = button;
		}
		return buttons;
	}

	//--------------------------------------------------------------------------
	
	protected void SendFeedback () {
		FPlayerData playerData = FApp.PlayerData;
		if(playerData == null) return;
		string message = mFeedbackEntry.Text;
		
		// An empty message sends nothing, but the dialog still closes afterwards.
		if(string.IsNullOrEmpty(message)) {
			return;
		}
		
		string emailAddress = playerData.EmailAddress;
		
		if(string.IsNullOrEmpty(emailAddress)) {
			emailAddress = cDefaultFromEmail;
		}
		// The subject ends in the rating as a fraction, for example "- Rating: 3 / 5".
		string subject = string.Format("{0} - Rating: {1} / 5",
		                               cDefaultSubjectName,
		                               mRating);
		
		string playerName = cDefaultPlayerName;
		
		StringBuilder body = new StringBuilder(256);
		body.AppendFormat("From: {0} ({1}) \n\n", playerName, emailAddress);
		body.AppendFormat("Rating: \n\n");
		body.AppendFormat("{0} / 5 \n\n", mRating);
		body.AppendFormat("Feedback: \n\n");
		body.AppendFormat("{0} \n\n", message);
		string bodyString = body.ToString();
		
		string toAndFrom = FConfig.SupportEmail;
		
		// The support address is used as both sender and recipient; the player's address travels
		// only in the body.
		FEmail.APISendBasic(playerName, toAndFrom, toAndFrom, subject, bodyString);
	}

	//--------------------------------------------------------------------------
	
	protected void LoadAppStore () {
		if(!string.IsNullOrEmpty(cAppStoreURL)) {
			Application.OpenURL (cAppStoreURL);	
		}
	}
	
	//--------------------------------------------------------------------------
	
}
