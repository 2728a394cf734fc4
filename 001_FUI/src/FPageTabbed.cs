using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

//FPageTabbed encapsulates the normal functions needed for a 'tab' style layout where we support
//multiple modes,  buttons, and stuff going along with each mode.
//Each page has several nodes, which are the important ones to look at.
//  - WholeNode: The whole thing, which animates on input/output, but keeps transitioning between modes
//  - Contents: holds the button tabs and all other content derived classes want to provide
//		-ButtonTabNode: where the tabs containing how to pick what mode the player wants
//		-ButtonTabStack: the stack wherein all the mode tab buttons go.
//
//  Your base class needs to call AddMode(#) for each mode and also do stuff in AddTabs() as
//  per regular FPageShell.  Other than that, all activity should be perfect.

//Many pages use the same baseline structure,  where you have a background, which is a collider that is invisible,  then
//  they have a knob on top of the background which contains the foreground stuff for the dialog, 
//  then we fade that in on the Transition In.

//Since the Immediate tabbed pages use the same structure, we accomplish the same thing in this class.

//This means that when you model your page class,  based on this class,
//mDialog should be the root node of your displayed content.
public class FPageTabbed : FPageShell
{
	//Constructor
	public FPageTabbed(string name, bool fullScreen = false) : base(name)
	{
		//Let the base class do things first (FPageShell)
		Modal = true;	
		SetDefaultTransitionInFade();

		//Set up the node we're going to animate
		mWholeNode = new FNode(Name + ".WholeNode");
		mWholeNode.SetParent(mDialog, false);

		//Set up the content node
		mContents = new FNode(Name + ".Contents");
		mContents.SetParent(mWholeNode, false);

		//Set up the button tab node and its stack.
		mButtonTabNode = new FNode(Name + ".ButtonTabNode");
		mButtonTabNodeBackground = new FSlicedSprite(Name + ".ButtonTabNodeBackground", "Dialog002.png", -1);
		mButtonTabNodeBackground.SetParent(mButtonTabNode, false);
		mButtonTabNodeBackground.ExpandToFill(mButtonTabNode, 0f, 0f);
		mButtonTabStack = new FNodeStack(Name + ".ButtonTabStack", FNodeStack.Modes.HorizontalCenterHorizontalCenter, 32f);
		mButtonTabStack.SetParent(mButtonTabNode, false);
		mButtonTabStack.ExpandToFill(mButtonTabNode, 0f, 0f);

		//Factor in our full screen request here.
		mFullScreen = fullScreen;

		//Subclasses Override these to make their modes work.
		AddTabs();
	}

	//Properties
	public TransitionStyles TransitionInStyle
	{
		get { return mTransitionInStyle; }
		set { mTransitionInStyle = value; }
	}
	public TransitionStyles TransitionOutStyle
	{
		get { return mTransitionOutStyle; }
		set { mTransitionOutStyle = value; }
	}
	public int Mode
	{
		get { return mMode; }
	}

	//Position the page every time we get added to the stage.
	public override void LayoutPage()
	{
		//Let the page shell do things first
		base.LayoutPage();

		//We're trying to have a consistent UI design where the title is fixed somewhere up top of the screen and our UI boxes are
		//of a set width and the mask for the content and the stack for the tabs are of a fixed size/place.
		//We achieve this by 'following' the design we have set spec-wise along with our design.  We will update the design spec
		//if/when we get different button tab and content heights.
		mWholeNodeSize = new Vector2(Futile.Screen.Width - 16f, Futile.Screen.Height - 256f);
		if (FApp.OnIPhoneX())
			mWholeNodeSize.y -= FApp.cIPhoneXNotchSize.x;

		mWholeNode.DockInside(mDialog, InnerDock.Center, mWholeNodeSize, 0f, 0f);

		//Layout derived class-specific sizes outside the base class's scope (like for the tournament page)
		float contentsRightSize = 0f;		//This was for a column on the right hand side of the tournament page.
		SetContentSize();
		mContents.DockInside(mWholeNode, InnerDock.Bottom, mContentsSize, 0f, contentsRightSize);

		//Sets the size of the tab button stack
		FinishAddTabs();

		//Layout tabs (toggling them on/off for instance)
		LayoutTabs();

		//Lay out the modal content for the current mode.
		LayoutContent();

		//Mark the whole thing as dirty fully.
		MarkDirtyRecursive();
	}

	//Sets the size for the button tab nodes and the contents of each page.
	protected void SetContentSize()
	{
		float mContentsMarginH = 0f;
		float tabHeight = (mFullScreen) ? 0f : 0.12962963f * Futile.Screen.Height;
		float extraSpacing = 0f;
		mContentsSize = new Vector2(Mathf.Floor(mWholeNodeSize.x - mContentsMarginH * 2f), Mathf.Floor(mWholeNodeSize.y - tabHeight - extraSpacing));
	}

	//Lays out contents height width within our contents size.
	protected virtual void LayoutContent()
	{
	}

	//Gets tab index,  i.e. the raw number of the tab but not the mode.
	protected int GetTabIndex()
	{
		return mMode;
	}

	//Helper function you can call to allocate a UI button with the tab button style.
	public FUIButton AllocateTabButton(string stringID, int index, Action<FUIButton> onRelease)
	{
		FUIButton button = new FUIButton(Name + ".Button." + stringID);
		button.SetBackground("Button002.png");
		button.SetForegroundColor(FColorNames.Get("UI.TextColor.ButtonBase"));
		if (!String.IsNullOrEmpty(stringID))
			button.SetText(FLoc.GetString(stringID), "DefaultStyle", 36f, 0f);
		button.AddHandleRelease(onRelease);
		button.ScalePressed = new Vector2(0.95f, 0.95f);
		button.BackgroundColorPressed = Color.white;
		button.ForegroundColorPressed = Color.white;
		button.Data = index;
		return button;
	}

	//Override this to provide your tab buttons for each mode.
	//Call AddMode() once for each tab button you make.  AddMode() returns mode number
	//that you are meant to use where you are creating your controllers with SetController().
	protected virtual void AddTabs()
	{
	}

	//Do whatever uses AddTab information to finish things like setting size or whatever.
	//call this after you're done with adding tabs.
	protected virtual void FinishAddTabs()
	{
		//The size of each tab button
		Vector2 buttonTabSize = new Vector2(256f, 96f);
		float buttonTabGap = mButtonTabStack.BetweenItemDefaultMargin;

		//The full button tab node
		Vector2 buttonTabNodeSize = new Vector2(mContentsSize.x, 128f);

		//Short circuit if we have no tabs or if we want to show no tabs.
		if (mButtonTabs.Count <= 0 || !mShowTabs)
		{
			mButtonTabNode.Unparent();
			return;
		}

		//Put the tab button node into place if we have tabs and we want to show them.
		mButtonTabNode.DockInside(mContents, InnerDock.Bottom, buttonTabNodeSize, 0f, 36f);
		mButtonTabNode.SetParent(mContents, false);

		//Stack each tab button we have.
		for (int i = 0; i < mButtonTabs.Count; ++i)
			mButtonTabStack.StackChild(mButtonTabs[i], buttonTabSize);
	}

	//Show tabs
	public void ShowTabs(bool v)
	{
		mShowTabs = v;
		if (mShowTabs)
			mButtonTabNode.SetParent(mContents, false);
		else
			mButtonTabNode.Unparent();
	}

	//Checks to see if this page currently has things to look at
	protected virtual bool TabHasNewThing(int modeID)
	{
		return false;
	}

	//Gets count of things that are new in this page.
	protected virtual int GetTabNewThingCount(int modeID)
	{
		return 0;
	}

	//Lays out tab buttons based on which one is active
	protected void LayoutTabs()
	{
		//Short circuit if no tabs exist for some reason.
		if (mButtonTabs.Count <= 0)
			return;

		//Change what the highlighted color is:
		for (int i = 0; i < mButtonTabs.Count; ++i)
		{
			if (i == mMode)
			{
				mButtonTabs[i].SetBackground("Button000.png");
				mButtonTabs[i].SetForegroundColor(FColorNames.Get("White"));
			}
			else
			{
				mButtonTabs[i].SetBackground("Button002.png");
				mButtonTabs[i].SetForegroundColor(FColorNames.Get("UI.TextColor.ButtonBase"));
			}
		}

		//Show new things on 'sidelined' tabs.
		UpdateTabNewCounts();
	}

	//Shows which pages have new things.
	protected void UpdateTabNewCounts()
	{
		for (int i = 0; i < mButtonTabs.Count; ++i)
		{
			if (mButtonTabNewLabels.Count > i && mButtonTabNewLabels[i] != null)
			{
				//Check to see if we have new things -- those should display on the tabs.
				int newCount = GetTabNewThingCount(i);
				if (newCount > 0)
				{
					mButtonTabNewBackgrounds[i].SetParent(mButtonTabs[i], false);
					mButtonTabNewBackgrounds[i].DockInside(mButtonTabs[i], InnerDock.TopRight, 48f, 48f, 16f, 8f);
					mButtonTabNewLabels[i].Text = newCount.ToString();
				}
				else
					mButtonTabNewBackgrounds[i].Unparent();
			}
		}
	}

	//When we add ourselves,  we fix our tabs to the right arrangement in case we were previously added
	//and are just changing mode between stack adds.
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		//Lay out the page the first time we get added
		if (!mInitialLayout)
		{
			mInitialLayout = true;
			LayoutPage();
		}

		//Force a specific mode if our next added stage mode is set.
		if (mNextAddedToStageMode >= 0)
		{
			SetMode(mNextAddedToStageMode, false);
			mNextAddedToStageMode = -1;

			//Lay out the modal content for the current mode.
			LayoutContent();
		}
		//Force a specific mode if we don't have a current one
		else if (mMode < 0)
		{
			//Set modes based on default mode
			SetMode(mDefaultMode, false);

			//Lay out the modal content for the current mode.
			LayoutContent();
		}

		//Lay out tabs.
		LayoutTabs();

		//Transition ourselves in -- you can override this for a different call to transition dialog in.
		if (mDialog != null)
			TransitionIn(mDialog);
	}

	//Add a mode for this page
	public int AddMode(string modeName)
	{
		if (mModes.Contains(modeName))
			return -1;
		int id = mModes.Count;
		mModes.Add(modeName);
		return id;
	}

	//Get the name of a mode for easy debugging.
	public string GetModeName(int modeID)
	{
		if (modeID < 0 || modeID >= mModes.Count)
			return String.Empty;
		else
			return mModes[modeID];
	}

	//Mode utilities
	public virtual int GetModeID(string modeName)
	{
		for (int i = 0; i < mModes.Count; ++i)
		{
			if (mModes[i] == modeName)
				return i;
		}
		return -1;
	}
	public bool SetMode(string modeName, bool force)
	{
		return SetMode(modeName, true, force);
	}
	public bool SetMode(string modeName, bool immediate, bool force)
	{
		int id = GetModeID(modeName);
		if (id < 0)
			return false;

		//We are already in the mode we wanted.
		if (mMode == id && !force)
			return true;

		//Set the mode immediately if requested, otherwise on the next add to the stage.
		if (immediate)
			SetMode(id, force);
		else
			mNextAddedToStageMode = id;
		return true;
	}
	public void SetMode(int newMode, bool force)
	{
		//Has the mode changed?
		if (!force && newMode == mMode)
			return;

		//Set the new mode.
		int oldMode = mMode;
		mMode = newMode;

		//Indicate focus on the right button
		for (int i = 0; i < mButtonTabs.Count; ++i)
		{
			if (mButtonTabs[i].Data == mMode)
				mButtonTabs[i].OnGetFocus();
			else
				mButtonTabs[i].OnLoseFocus();
		}

		//Call the derived class to see what to do
		OnSetMode(oldMode, mMode);
		UpdateTabNewCounts();
	}

	//Know when we change mode
	protected virtual void OnSetMode(int oldMode, int currentMode)
	{
		//Derived classes should do stuff here to handle this.
		LayoutTabs();
		LayoutContent();
	}

	//Dialog utilities
	protected void ClearWaitDialog()
	{
		if (mWaitDialog != null)
		{
			mWaitDialog.Close();
			mWaitDialog = null;
		}
	}
	protected void EndWaitWithMessage(string message)
	{
		//END the wait properly
		if (mWaitDialog != null)
		{
			mWaitDialog.SetButton0Visible(true);
			mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));
			mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
			mWaitDialog.SetBodyText(message);
			mWaitDialog.TurnOffSpinner();
			mWaitDialog = null;		//relinquish ownership of this dialog.
		}
	}
	protected void ShowWaitDialog(string title, string body, Action cancelPress = null)
	{
		if (mWaitDialog == null)
			mWaitDialog = FApp.HUD.OpenWaitDialog(title, body, cancelPress, null, cancelPress, FUIPage.TransitionStyles.Fade, cancelPress != null, true);
	}

	//Update this page as we get stuff
	protected virtual void OnPlayerMetaStateReceived()
	{
		LayoutContent();
		MarkDirtyRecursive();
 	}

	//Transitioning overrides
    protected override void TransitionIn(FNode dialog)
	{
		//Force resize this node within the graph before we transition in,  so last-minute resizes and such don't mess
		//with our offsets.
		if (mWholeNode.Dirty)
			mWholeNode.ResizeConstraintsInGraph();

		//Initialize our positions first time we get to transition in.
		if (!mSetNodePositions)
		{
			mContentsPosition = mContents.Position;
			mWholeNodePosition = mWholeNode.Position;
			mSetNodePositions = true;
		}

		//Make sure we're starting from the right base and such
		mContents.Position = mContentsPosition;

		//Go through the transitions-in that we want.
		TransitionInInProgress = true;
		Vector2 offScreenPosition = mWholeNodePosition;
		switch (mTransitionInStyle)
		{
		case TransitionStyles.Top:		offScreenPosition = new Vector2(mWholeNodePosition.x, mWholeNodePosition.y + Futile.Screen.Height + 1f);	break;
		case TransitionStyles.Bottom:	offScreenPosition = new Vector2(mWholeNodePosition.x, mWholeNodePosition.y - Futile.Screen.Height - 1f);	break;
		default:						offScreenPosition = new Vector2(mWholeNodePosition.x - mWholeNode.Extents.width - 1f, mWholeNodePosition.y);	break;
		}
		mWholeNode.Position = offScreenPosition;
		float Duration = 0.2f;
		
		//Create the tween based on the previous
		//Destroy Tween & Set Last Dialog if we're finishing up
		GoTween transitionTween = Go.to(mWholeNode, Duration, new GoTweenConfig().setDelay(Duration).vector2Prop("Position", mWholeNodePosition, false)
			.setEaseType(GoEaseType.BackIn).onComplete(OnCompleteTransitionIn));

		FApp.SoundManager.PlaySoundSet("UI.PanelSlide");
		
		//Fix background stuff.
		if (mBackground != null)
		{
			mBackground.Visible = false;
			PelmeVioUtil.DelayExecute(Duration, () => { mBackground.Visible = true; } );
		}
	}

	//On complete transition in,  we end things
	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);
	}

	//Slide out the dialog
	protected override void TransitionOut(FNode dialog)
	{
		//Force resize this node within the graph before we transition out,  so last-minute resizes and such don't mess
		//with our offsets.
		if (mWholeNode.Dirty)
			mWholeNode.ResizeConstraintsInGraph();

		//Set fake button's visibility
		if (mBackground != null)
			mBackground.Visible = true;

		//Transition the window out.
		TransitionOutInProgress = true;
		float Duration = 0.2f;
		Vector2 offScreenPosition = mWholeNodePosition;
		switch (mTransitionOutStyle)
		{
		case TransitionStyles.Top:		offScreenPosition = new Vector2(mWholeNodePosition.x, mWholeNodePosition.y + Futile.Screen.Height + 1f);	break;
		case TransitionStyles.Bottom:	offScreenPosition = new Vector2(mWholeNodePosition.x, mWholeNodePosition.y - Futile.Screen.Height - 1f);	break;
		default:						offScreenPosition = new Vector2(mWholeNodePosition.x - mWholeNode.Extents.width - 1f, mWholeNodePosition.y);	break;
		}
		Go.to(mWholeNode, Duration, new GoTweenConfig().vector2Prop("Position", offScreenPosition, false)
			.setEaseType(GoEaseType.Linear).onComplete(OnCompleteTransitionOut));
	}

	//Variables
	protected const float cPageTransitionTotalTime = 0.4f;
	protected bool mInitialLayout = false;
	protected int mMode = -1;
	protected int mNextAddedToStageMode = -1;
	protected List<string> mModes = new List<string>();
	protected bool mShowTabs = true;

	//Nodes
	protected FNode mWholeNode = null;
	protected FNode mContents = null;

	//Layout
	protected Vector2 mWholeNodeSize = Vector2.zero;
	protected Vector2 mWholeNodePosition = Vector2.zero;
	protected Vector2 mContentsPosition = Vector2.zero;
	protected Vector2 mContentsSize = Vector2.zero;

	//Defaults
	public static float cGridScale = 0.728f;
	public static float cDefaultContentsHeight = 940f;

	//Default mode -- set by our subclasses.
	protected int mDefaultMode = 0;

	//Button Tab
	protected FNode mButtonTabNode = null;
	protected FSlicedSprite mButtonTabNodeBackground = null;
	protected FNodeStack mButtonTabStack = null;
	protected List<FUIButton> mButtonTabs = new List<FUIButton>();
	protected List<FSprite> mButtonTabNewBackgrounds = new List<FSprite>();
	protected List<FLabel> mButtonTabNewLabels = new List<FLabel>();

	//Page when waiting for information to return from the server/play server
	protected FPageOkDialog mWaitDialog = null;

	//Transition styles: you can have different transition in the structure you currently see,
	//  i.e. with a lower background left over and fading stuff in/out.  Default is to do that.
	protected bool mSetNodePositions = false;
	protected bool mFullScreen = false;
	protected TransitionStyles mTransitionInStyle = TransitionStyles.Left;
	protected TransitionStyles mTransitionOutStyle = TransitionStyles.Left;
}
