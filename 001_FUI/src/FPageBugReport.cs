/*
 * Shows a modal bug report dialog with a name field, a multi-line details field, a submit button
 * and a close button, scaling in and out. On arriving, the page lays itself out, fills the name
 * from saved player data, clears the details, focuses the field that needs input and asks the game
 * world to pause. On leaving, it asks the world to resume unless the pause page is on stage, then
 * clears focus. Each update enables submit only while both fields hold text. Submitting saves a
 * changed name, sends both texts through FPluginRelay.ReportBug and closes. Every key and text
 * entry event reaching this page is consumed.
 */
using UnityEngine;

public class FPageBugReport : FUIPage
{
	protected FUICollider mCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FNode mTitleBar;
	protected FUIButton mCloseButton;
	protected FLabel mTitleLabel;
	
	protected FNodeStack mContents;

	protected FNode mNameNode;
	protected FLabel mNameLabel;
	protected FSlicedSprite mNameTextBackground;
	protected FTextEntry mNameTextEntry;
	
	protected FNode mDetailsNode;
	protected FLabel mDetailsLabel;
	protected FSlicedSprite mDetailsTextBackground;
	protected FTextEntry mDetailsTextEntry;
	
	protected FUIButton mSubmitButton;

	public FPageBugReport( string name )
		: base( name )
	{
		Modal = true;
		TransitionStyle = TransitionStyles.Scale;

		// Child names are built from the page name, so two pages with different names produce
		// distinct node names.
		mCollider = new FUICollider(Name + ".Collider", false);
		mCollider.SetParent(this, false);

		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this, false);

		mBackground = new FSlicedSprite(Name + ".Background", "Dialog002.png");
		mBackground.SetParent(mDialog, false);

		mTitleBar = new FNode(Name + ".TitleBar");
		mTitleBar.SetParent(mDialog, false);
		
		mCloseButton = new FUIButton( Name + ".TitleBar.CloseButton" );
		mCloseButton.SetParent( mTitleBar, false );
		mCloseButton.SetBackground( "ButtonClose.png" );
		mCloseButton.WantsFocus = true;
		mCloseButton.AddHandleRelease(HandleCloseButton);

		mTitleLabel = new FLabel(Name + ".TitleBar.TitleLabel", "DefaultStyle", string.Empty, 72.0f, true);
		mTitleLabel.SetParent(mTitleBar, false);
		mTitleLabel.Text = FLoc.GetString("PageBugReport.TitleLabel");
		mTitleLabel.Color = FColorNames.Get("UI.TextColor.Title");

		// The stack spaces its children 8 apart; the children are only stacked in LayoutPage.
		mContents = new FNodeStack(Name + ".Contents", FNodeStack.Modes.Vertical, 8.0f);
		mContents.SetParent(mDialog, false);
		
		// Name
		mNameNode = new FNode(Name + ".NameNode");
		
		// mNameNode has no parent yet; LayoutPage stacks it into mContents.
		mNameLabel = new FLabel(Name + ".NameNode.NameLabel", "DefaultStyle", string.Empty, 36.0f, true);
		mNameLabel.SetParent(mNameNode, false);
		mNameLabel.Justify(FNode.Sides.Left, FNode.Sides.Center);
		mNameLabel.Text = FLoc.GetString("PageBugReport.NameLabel");
		mNameLabel.Color = FColorNames.Get("UI.TextColor.Title");
		
		mNameTextBackground = new FSlicedSprite(Name + ".NameNode.NameTextBackground", "WhiteSquare.png");
		mNameTextBackground.Color = FColorNames.Get("DarkDarkGrey");
		mNameTextBackground.SetParent(mNameNode, false);
		
		// The name entry's maximum length is the one FPlayerData uses for the stored reporter
		// name.
		mNameTextEntry = new FTextEntry(Name + ".NameNode.TextEntry", "DefaultStyle", 48.0f, HorizSide.Left, VertSide.Center, FPlayerData.cBugReportNameMaxLength);
		mNameTextEntry.SetParent(mNameNode, false);
		
		// Details
		mDetailsNode = new FNode(Name + ".DetailsNode");
		
		mDetailsLabel = new FLabel(Name + ".DetailsNode.DetailsLabel", "DefaultStyle", string.Empty, 36.0f, true);
		mDetailsLabel.Justify(FNode.Sides.Left, FNode.Sides.Center);
		mDetailsLabel.SetParent(mDetailsNode, false);
		mDetailsLabel.Text = FLoc.GetString("PageBugReport.DetailsLabel");
		mDetailsLabel.Color = FColorNames.Get("UI.TextColor.Title");
		
		mDetailsTextBackground = new FSlicedSprite(Name + ".DetailsNode.DetailsTextBackground", "WhiteSquare.png");
		mDetailsTextBackground.Color = FColorNames.Get("DarkDarkGrey");
		mDetailsTextBackground.SetParent(mDetailsNode, false);
		
		// The details entry is top-aligned and limited to 512 characters.
		mDetailsTextEntry = new FTextEntry(Name + ".DetailsNode.TextEntry", "DefaultStyle", 48.0f, HorizSide.Left, VertSide.Top, 512, true);
		mDetailsTextEntry.SetParent(mDetailsNode, false);

		mSubmitButton = FUI.Buttons.AllocateStandardButton( "PageBugReport.SubmitButton", "PageBugReport.SubmitButton", HandleSubmitButton );
		mSubmitButton.SetParent(mDialog, false);
		
		// TabNext and TabPrev move through this order: name, details, submit, close.
		AddToTabOrder(mNameTextEntry);
		AddToTabOrder(mDetailsTextEntry);
		AddToTabOrder(mSubmitButton);
		AddToTabOrder(mCloseButton);
	}

	public override void LayoutPage()
	{
		int padding = 16;
	
		base.LayoutPage();
		
		// The dialog is 900x1200 in portrait and 1200x800 in landscape.
		Vector2 size = new Vector2(900.0f, 1200.0f);
		if(Futile.Screen.IsLandscape)
		{
			size = new Vector2(1200f, 800f);
		}
		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);

		mDialog.DockInside(this, InnerDock.Center, size, 0.0f, 0.0f);
		mBackground.DockInside(mDialog, InnerDock.Center, size, 0.0f, 0.0f);

		// Title
		Vector2 titleBarSize = new Vector2(size.x - padding*2, 96.0f);
		Vector2 closeButtonSize = new Vector2(96f, 96f);
		// This leaves a close-button width on each side plus padding, so in portrait 900 - 64 -
		// 192 = 644.
		Vector2 titleLabelSize = new Vector2(size.x - padding*4 - closeButtonSize.x*2f, 80f);
		mTitleBar.DockInside (mDialog, InnerDock.TM, titleBarSize, new Vector2(0.0f, -(float)padding));
		mCloseButton.DockInside (mTitleBar, InnerDock.ML, closeButtonSize, Vector2.zero);
		mTitleLabel.DockInside (mTitleBar, InnerDock.Center, titleLabelSize, Vector2.zero);
		
		// Contents
		Vector2 contentsSize = new Vector2(size.x - padding*4, size.y - (float)padding - titleBarSize.y - (float)padding - (float)padding - 48f);
		// The height is the dialog height less the top padding, the title bar, two paddings and
		// 48, so 1200 - 16 - 96 - 16 - 16 - 48 = 1008 in portrait and 608 in landscape. The width
		// is 900 - 64 = 836.
		mContents.DockInside(mDialog, InnerDock.BM, contentsSize, new Vector2(0.0f, padding));
		// The stack is emptied first so each layout pass restacks the three children from scratch
		// instead of appending to them.
		mContents.ClearStack(false);

		Vector2 nameNodeSize = new Vector2(contentsSize.x, 80f);
		Vector2 submitButtonSize = new Vector2(400f, 96);
		
		// Name Node
		mContents.StackChild(mNameNode, nameNodeSize);
		
		// The label takes 30% of the row and the entry takes the rest: 836 * 0.3 = 250.8, which
		// leaves 585.2.
		Vector2 nameLabelSize = new Vector2(nameNodeSize.x*0.3f, nameNodeSize.y);
		mNameLabel.DockInside (mNameNode, InnerDock.ML, nameLabelSize, Vector2.zero);
		
		Vector2 nameTextEntrySize = new Vector2(nameNodeSize.x - nameLabelSize.x, nameNodeSize.y);
		mNameTextBackground.DockInside (mNameNode, InnerDock.MR, nameTextEntrySize, Vector2.zero);
		mNameTextEntry.DockInside (mNameNode, InnerDock.MR, nameTextEntrySize, Vector2.zero);
		
		// Details Node
		Vector2 detailsNodeSize = new Vector2(contentsSize.x, contentsSize.y - nameNodeSize.y - (float)padding - submitButtonSize.y - (float)padding);
		// The details area gets whatever the name row, submit button and two gaps leave: 1008 - 80
		// - 16 - 96 - 16 = 800 in portrait.
		mContents.StackChild(mDetailsNode, detailsNodeSize);
		
		Vector2 detailsLabelSize = new Vector2(detailsNodeSize.x, 80f);
		mDetailsLabel.DockInside (mDetailsNode, InnerDock.TL, detailsLabelSize, Vector2.zero);
		
		// Below the 80-tall label, the entry and its background fill the remaining 720 in
		// portrait.
		Vector2 detailsSize = new Vector2(detailsNodeSize.x, detailsNodeSize.y - detailsLabelSize.y);
		mDetailsTextBackground.DockInside (mDetailsNode, InnerDock.BM, detailsSize, Vector2.zero);
		mDetailsTextEntry.DockInside (mDetailsNode, InnerDock.BM, detailsSize, Vector2.zero);
		
		// Submit Button
		mContents.StackChild(mSubmitButton, submitButtonSize);
		
		MarkDirtyRecursive();
	}
	
	public bool IsTextEntryOn()
	{
		// Returns true whenever the page is on stage, whichever field has focus.
		return OnStage;
	}
	
	public override void TransitionOut()
	{
		// The parameterless transition is routed to the dialog node, as the page's own transitions
		// are.
		TransitionOut( mDialog );
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		LayoutPage();
		
		TransitionIn( mDialog );
		
		if(mNameTextEntry != null && mDetailsTextEntry != null)
		{
			mNameTextEntry.SetText(FApp.PlayerData.BugReportName);
			mDetailsTextEntry.SetText(string.Empty);
			
			// With no saved name the cursor starts in the name field; otherwise it goes straight
			// to the details.
			if(string.IsNullOrEmpty(mNameTextEntry.Text))
			{
				Futile.SetFocusNode(mNameTextEntry);
			}
			else
			{
				Futile.SetFocusNode(mDetailsTextEntry);
			}
		}
		
		if(FApp.HookWorld != null)
		{
			FApp.HookWorld.RequestPauseGame(false);
		}
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		// The resume request is made only when the pause page exists and is off stage. Opening
		// from the pause menu therefore leaves the game paused.
		if(FApp.HUD.PagePause != null && !FApp.HUD.PagePause.OnStage && FApp.HookWorld != null)
		{
			FApp.HookWorld.RequestResumeGame();
		}
		
		Futile.ClearFocusNode();
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		if( mNameTextEntry != null && mDetailsTextEntry != null && mSubmitButton != null )
		{		
			// The button's state follows the text every frame, so clearing either field disables
			// it again at once.
			if(string.IsNullOrEmpty(mNameTextEntry.Text) || string.IsNullOrEmpty(mDetailsTextEntry.Text))
			{
				mSubmitButton.Disable(true, false);
			}
			else
			{
				mSubmitButton.Enable(true, false);
			}
		}
	}

	protected void HandleCloseButton( FUIButton button )
	{
		CloseDialog();
	}
	
	protected void HandleSubmitButton( FUIButton button )
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		// SubmitBug quietly skips sending if a field is empty, but the dialog closes either way.
		SubmitBug();
		CloseDialog();
	}

	public override void HandleTextEntryEvent( float deltaTime, FTextEntryEvent e  )
	{
		if(e == null)
			return;

		// Every text entry event is consumed so none passes beyond this page.
		e.Consume(this);
		return;
	}

	public override void HandleGamepadEvent( float deltaTime, FGamepadEvent e )
	{
		if(e == null)
			return;
	}

	public override void HandleKeyEvent( float deltaTime, FKeyEvent e )
	{
		if(e == null)
			return;

		if(e.ConsumeMatchingKeyEvent(this, KeyCode.Tab))
		{
			TabNext();
			return;
		}
		
		if(e.ConsumeMatchingKeyEvent(this, KeyCode.Tab, EventModifiers.Shift))
		{
			TabPrev();
			return;
		}
		
		// Return acts on the focused control. In the name field, an empty value reverts to the
		// saved name and otherwise the name is saved. On the close button it closes, and on the
		// submit button it submits and closes. With the details field focused, only the sound
		// plays.
		if(e.ConsumeMatchingKeyEvent(this, KeyCode.Return))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			
			if(Futile.IsFocusNode(mNameTextEntry))
			{
				if(string.IsNullOrEmpty(mNameTextEntry.Text))
				{
					mNameTextEntry.SetText(FApp.PlayerData.BugReportName);
				}
				else
				{
					SaveBugReporterName();
				}
			}
			else if(Futile.IsFocusNode(mCloseButton))
			{
				CloseDialog();
			}
			else if(Futile.IsFocusNode(mSubmitButton))
			{
				SubmitBug();
				CloseDialog();
			}
			
			return;
		}
		
		// Escape discards the edit in the focused field, without saving the name, before closing.
		if(e.ConsumeMatchingKeyEvent(this, KeyCode.Escape))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");

			if(Futile.IsFocusNode(mNameTextEntry))
			{
				mNameTextEntry.SetText(FApp.PlayerData.BugReportName);
			}
			else if(Futile.IsFocusNode(mDetailsTextEntry))
			{
				mDetailsTextEntry.SetText(string.Empty);
			}

			CloseDialog();
			
			return;
		}
		
		// Every other key is consumed too, so typing never reaches handlers past this page.
		e.Consume(this);
		return;
	}
	
	protected void SaveBugReporterName()
	{
		if(mNameTextEntry == null)
		{
			return;
		}
	
		// The name is saved only when it differs, which avoids writing player data on every
		// submit.
		if(mNameTextEntry.Text == FApp.PlayerData.BugReportName)
		{
			// no need to save since it hasn't changed
			return;
		}
		
		FApp.PlayerData.BugReportName = mNameTextEntry.Text;
		FApp.PlayerData.Save();
	}
	
	public void ScreenShotOn()
	{
		// These only toggle the dialog while the page is on stage; off stage, its visibility is
		// left as it is.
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
	
	protected void SubmitBug()
	{
		if(mNameTextEntry == null || mDetailsTextEntry == null)
		{
			return;
		}
		
		// The button state already guards this, but Return on the submit button reaches this check
		// directly.
		if(string.IsNullOrEmpty(mNameTextEntry.Text) || string.IsNullOrEmpty(mDetailsTextEntry.Text))
		{
			return;
		}
		
		SaveBugReporterName();
		
		FPluginRelay.ReportBug(mNameTextEntry.Text, mDetailsTextEntry.Text);
	}
	
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		
		TransitionOut( mDialog );
	}
}
