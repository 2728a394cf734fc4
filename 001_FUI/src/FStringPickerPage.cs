using System;
using System.Collections.Generic;
using UnityEngine;

//This is a page that lets the user pick one entry out of a list of strings,
//while not being limited to the enum-like properties of the enums described in the FPageOptionPicker.
//Use this page when the page we want to provide doesn't match the options described in the FPageOptionPicker.
//You can also use this page in complement to FPageOptionPicker when the different option list are very long.

//Class that helps identify each choice in the page.
public class FPageStringPickerString
{
	public string Name;
	public string VisibleName;
	public string Details;
	public string Icon;
	public Vector2 DefaultIconSize;
	public bool Selectable;
	public bool IsNew;

	public FPageStringPickerString(string n, string v, string d, string icon, Vector2 defaultIconSize, bool selectable, bool isNew)
	{
		Name = n;
		VisibleName = v;
		Details = d;
		Icon = icon;
		DefaultIconSize = defaultIconSize;
		Selectable = selectable;
		IsNew = isNew;
	}
}

//FPageStringPicker is one of the core parts of the FNode structure that deals with how we present
//a list of strings to the user, inside our UI.
/*
 * To use this page, create one and call AddChoice() for each available option that should be presented
 * to the user.  Then, attach a select method with the following delegate signature to the page's
 * AddChoiceChangedEvent:
 * DelegateMethod(string optionName)		-- fired when someone picks something new.
 * 
 */
public class FPageStringPicker : FUIPage
{
	//Constructor & Inherited methods
	public FPageStringPicker(string name) : base(name)
	{
		//Page inherited variables.
		TransitionDialogInEaseType = GoEaseType.Linear;
		TransitionDialogOutEaseType = GoEaseType.Linear;
		TransitionDialogInTime = 0.25f;
		TransitionDialogOutTime = 0.15f;
		TransitionFadeInTime = 0.1f;
		TransitionFadeOutTime = 0.1f;
		TransitionStyle = TransitionStyles.None;
		Modal = true;
		DarkenLower = true;

		//Background blocker.
		mBackground = new FUICollider("StringPickerBackground", false);
		mBackground.SetParent(this, false);

		//Generic Dialog Start --------------------------------------------------------
		mDialog = new FNode("StringPickerDialog");
		mDialog.SetParent(this, false);

		//Background
		mDialogBackground = new FSlicedSprite("Dialog002.png");
		mDialogBackground.SetParent(mDialog, false);

		//Title
		mTitle = new FLabel("DefaultStyle", mTitleText, 72, true, true, false);
		mTitle.SetParent(mDialog, false);

		//Empty notifier
		mEmptyLabel = new FLabel("DefaultStyle", string.Empty, 48, true, true, false);
		mEmptyLabel.SetParent(mDialog, false);
        mEmptyLabel.ClipAndWrap(true);

		//Initialize the entry list, which will contain every entry within this state.
		mEntryList = new FUIScrollListGrid("StringPickerEntryList", FUIScrollListGrid.Orientations.Vertical, true);
		mEntryList.ItemMargin = new Vector2(0f, 32f);
		mEntryList.SetParent(mDialog, false);

		//Back Button
		mBackButton = new FUIButton("BackButton");
		mBackButton.SetParent(mDialog, false);
		mBackButton.AddHandleRelease(HandleBackButton);
		mBackButton.SetBackground("ButtonClose.png");
	}

	//Properties
	public Vector2 EntrySize
	{
		get { return mEntrySize; }
		set { mEntrySize = value; }
	}
	public Vector2 EntryMargin
	{
		get { return mEntryMargin; }
		set { mEntryMargin = value; }
	}
	public string TitleText
	{
		get { return mTitleText; }
		set
		{
			mTitleText = value;

			//Refresh the title text
			if (mTitle != null)
				mTitle.Text = value;
		}
	}
	public bool AddRandomChoice
	{
		get { return mAddRandomChoice; }
		set { mAddRandomChoice = value; }
	}
	public string DefaultChoice
	{
		get { return mDefaultChoice; }
		set { mDefaultChoice = value; }
	}
	public string CurrentChoice
	{
		get { return mCurrentChoice; }
		set { mCurrentChoice = value; }
	}

	//Repositions stuff
	public override void LayoutPage()
	{
		base.LayoutPage();

		//Background: we want to ALWAYS be as big as the base window
		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);

		//Size of the base dialog we're using
		mDialogSize = new Vector2(Futile.Screen.Width - 200f, Futile.Screen.Height - 372f);

		//Fill up this UI window with our dialog background
		mDialog.DockInside(this, InnerDock.Center, mDialogSize, 0f, 0f);
		mDialogBackground.DockInside(mDialog, InnerDock.Center, mDialogSize, 0f, 0f);

		//Title
		mTitle.Color = FColorNames.Get("UI.TextColor.Title");
		mTitle.DockInside(mDialog, InnerDock.Top, 960f / 2f, 80f, 0f, -16);
		mEmptyLabel.Color = FColorNames.Get("UI.TextColor.Title");
		mEmptyLabel.DockOutside(mTitle, OuterDock.Bottom, 480, 300, 0, -16);

		//Sizes for the FEntry supplied to this list.
		mEntryList.AddSignalDeselect(HandleDeselect, mEntrySize.x * 0.5f);

		//Sizing
		//Size of the list rect, which handles input and gets clipped.
		Vector2 listSize = new Vector2(mDialogSize.x - 32f, mDialogSize.y - 160f - 16f - 16f);
		mEntrySize = new Vector2(listSize.x - 48, 128);

		//Update the list sizes.
		mEntryList.UpdateSizes(listSize, mEntrySize, new Vector2(32f, listSize.y));
		mEntryList.DockInside(mDialog, InnerDock.Bottom, listSize, 0f, 16f);

		//Fully refresh the list after sizes are set.
		mEntryList.LayoutListContents(true);
		mEntryList.MarkDirtyRecursive();

		//Back Button top right
		mBackButton.DockInside(mDialog, InnerDock.TopRight, new Vector2(96f, 96f), -16f, -16f);
	}

	//Fill in the list when we get added.
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		//We were handling this in the constructor,  but for some reason this page is continually regenerated
		//thus invalidating the entry items and breaking the list.

		//Put stuff IN - call this once on addtostage
		FillEntries();
		if (mLayoutScrollIndex < 0)
			mEntryList.ScrollToTop();
		else
		{
			mEntryList.ScrollToIndex(mLayoutScrollIndex, false, true);
			mLayoutScrollIndex = -1;
		}

		//Transition in
		TransitionIn(mDialog);

		//Remove the label,  just in case.
		if (mEmptyLabel != null)
			mEmptyLabel.Unparent();
	}

	//Add entries to the options page
	protected void FillEntries()
	{
		//Entries
		mEntries.Clear();
		mEntryList.RemoveItems();
		FStringPickerEntry newEntry = null;

		//Add a "Random" entry in.
		if (mAddRandomChoice)
		{
			newEntry = new FStringPickerEntry(this, -1, "Random", FLoc.GetString("Map.Random.VisibleName"), FLoc.GetString("Map.Random.Details"),
											  string.Empty, new Vector2(128f, 128f), "Random" == mCurrentChoice, true, false);
			mEntryList.AddItem(newEntry);
			newEntry.DockInside(mEntryList, InnerDock.Center, mEntrySize, 0f, 0f);

			mEntries.Add(newEntry);
		}

		//Keep going, adding all the others.
		for (int i = 0; i < mChoices.Count; ++i)
		{
			newEntry = new FStringPickerEntry(this, i, mChoices[i].Name, mChoices[i].VisibleName, mChoices[i].Details, mChoices[i].Icon, mChoices[i].DefaultIconSize,
											  mChoices[i].Name == mCurrentChoice, mChoices[i].Selectable, mChoices[i].IsNew);
			mEntryList.AddItem(newEntry);
			newEntry.DockInside(mEntryList, InnerDock.Center, mEntrySize, 0f, 0f);

			mEntries.Add(newEntry);
		}

		//Fully refresh the list after sizes are set.
		mEntryList.LayoutListContents(true);
		mEntryList.MarkDirtyRecursive();
		mEntryList.ScrollToTop();
	}

	//Close Dialog
	protected void HandleBackButton(FUIButton button)
	{
		CloseDialog();
	}
	//Close the dialog
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}
	protected override void TransitionOut(FNode dialog)
	{
		if (TransitionStyle == TransitionStyles.None)
			OnCompleteTransitionOut();
		else
			TransitionOut(dialog, TransitionDialogOutTime, TransitionFadeOutTime, TransitionStyle);
	}

	protected void HandleDeselect()
	{
	}

	//Escape Key quits the page.
	public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
	{
		if (e == null)
			return;

		if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape))
		{
			CloseDialog();
			return;
		}
	}

	//Main interface to select confirm/change stuff
	public void SelectEntry(int slotIndex, bool scrollToEntry)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		//Fall back to the default choice unless a valid slot is picked;  bail if that slot isn't selectable.
		if (slotIndex >= 0 && slotIndex < mChoices.Count && !mChoices[slotIndex].Selectable)
			return;
		mCurrentChoice = mDefaultChoice;
		if (slotIndex >= 0 && slotIndex < mChoices.Count)
		{
			mCurrentChoice = mChoices[slotIndex].Name;
		}

		//Scroll to the entry when reloading fully after this is done.
		if (scrollToEntry)
			mLayoutScrollIndex = slotIndex;

		//Call the event so we know we got a change.
		if (mChoiceChangedEvent != null)
			mChoiceChangedEvent(mCurrentChoice);

		//Fade dialog out.
		TransitionOut(mDialog);
	}

	//Event methods
	public void AddChoiceChangedEvent(Action<string> d)
	{
		mChoiceChangedEvent -= d;
		mChoiceChangedEvent += d;
	}
	protected event Action<string> mChoiceChangedEvent;

	//Gets rid of choices
	public void ClearChoices()
	{
		mChoices.Clear();
	}

	//Adds a choice. Use this when the icon isn't meant to change sizes.
	public void AddChoice(string name, string visibleName, string details, string icon, bool selectable, bool isNew)
	{
		mChoices.Add(new FPageStringPickerString(name, visibleName, details, icon, new Vector2(128f, 128f), selectable, isNew));
	}

	//Adds a choice and gives it a defaultIconSize to allow for image scaling.
	public void AddChoice(string name, string visibleName, string details, string icon, Vector2 defaultIconSize, bool selectable, bool isNew)
	{
		mChoices.Add(new FPageStringPickerString(name, visibleName, details, icon, defaultIconSize, selectable, isNew));
	}

	//Adds a label when the list is empty (pretty much when every entry is locked).
	public void AddEmptyLabel(string text)
	{
		if (mEmptyLabel != null)
		{
			mEmptyLabel.Text = text;
			mEmptyLabel.SetParent(mDialog, false);
		}
	}

	//Variables
	protected FUICollider mBackground = null;
	protected FNode mDialog = null;
	protected FSlicedSprite mDialogBackground = null;
	protected FUIScrollListGrid mEntryList;
	protected Vector2 mDialogSize = Vector2.zero;
	protected List<FStringPickerEntry> mEntries = new List<FStringPickerEntry>();

	//Titles
	protected FLabel mTitle = null;
	protected FLabel mEmptyLabel = null;
	protected FUIButton mBackButton = null;
	protected string mTitleText = string.Empty;

	//Options the user can pick from
	protected string mDefaultChoice = "Random";
	protected bool mAddRandomChoice = true;
	protected string mCurrentChoice = string.Empty;
	protected List<FPageStringPickerString> mChoices = new List<FPageStringPickerString>();

	//Layout
	protected Vector2 mEntrySize = new Vector2(608f, 160f);
	protected Vector2 mEntryMargin = new Vector2(12f, 8f);
	protected int mLayoutScrollIndex = -1;
}
