/*
 * Shows a modal scrolling list with one entry for each resolution in Unity's Screen.resolutions,
 * in reverse order, and marks the entries that match the saved width and height. Releasing an
 * entry calls back into the page's SelectResolution, which raises mResolutionChangedEvent and
 * closes the dialog. While the page is on stage, ChangeResolution is subscribed to that event: it
 * stores the choice in player data, rebuilds the list so the current marker moves, and applies the
 * video mode. Entries read their item and background sizes from the page that owns them.
 */
using UnityEngine;
using System;

public class FResolutionPickerEntry : FUIScrollListItem
{
    protected FUICollider mCollider;
    protected FSlicedSprite mBackground;

    protected Resolution mResolution;
    protected FLabel mResolutionLabel;

    protected FPageResolutionPicker mPageResolutionPickerParent = null;
    /// <summary>
    /// Index into Screen.resolutions, which is handed back to the page on release.
    /// </summary>
    protected int mIndex = -1;

    public FResolutionPickerEntry(FPageResolutionPicker parent, int index, Resolution resolution, bool current)
        : base()
    {
        mPageResolutionPickerParent = parent;
        mIndex = index;
        mResolution = resolution;

        mCollider = new FUICollider("ResolutionPickerEntry", false);
        mCollider.SetParent(this);
        mCollider.AddSignalRelease(HandleRelease);
        mCollider.ExpandToFill(this);

        mBackground = new FSlicedSprite("Dialog002.png");
        mBackground.SetParent(this);

        mResolutionLabel = new FLabel("DefaultStyle", string.Empty, 36);
        mResolutionLabel.SetParent(this);
        // The current resolution is drawn in white with its own localized format; all other
        // entries use the emphasis colour.
        mResolutionLabel.Color = current ? Color.white : FColorNames.Get("UI.TextColor.Emphasis");
        if (current)
            mResolutionLabel.Text = FLoc.Format("Resolution.ResolutionCurrent", mResolution.width, mResolution.height, mResolution.refreshRate);
        else
            mResolutionLabel.Text = FLoc.Format("Resolution.Resolution", mResolution.width, mResolution.height, mResolution.refreshRate);

        // Dereferences parent here, so parent must not be null even though HandleRelease checks
        // for it.
        ItemSize = parent.EntrySize;
        MarkDirtyRecursive();
    }

    #region FUIScrollListItem Members
    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
        if (mCollider != null)
        {
            mCollider.SetParentContainerCollider(parentCollider);
        }
    }
    #endregion

    #region Layout

    public override void Layout()
    {
        // The background uses the page's size of 624 by 64, taken from the 640-wide scroll area.
        mBackground.DockInside(this, InnerDock.Center, mPageResolutionPickerParent.BackgroundSize);

        // The label is inset 120 from each side and spans 24 above and below the background's
        // centre, which makes it 48 tall.
        mResolutionLabel.DockCustom(this, HorizSide.Left, 120.0f, this, HorizSide.Right, -120.0f, mBackground, VertSide.Center, 24.0f, mBackground, VertSide.Center, -24.0f);
    }

    #endregion

    #region Event Handling

    protected void HandleRelease(FUICollider collider, FTouch touch)
    {
        if (mPageResolutionPickerParent != null)
            mPageResolutionPickerParent.SelectResolution(mIndex, mResolution);
    }
    #endregion
}

public class FPageResolutionPicker : FUIPage
{
    /// <summary>
    /// mScrollSize and mEntrySize are static, so every picker shares them. The entry size of 608 by
    /// 72 and the background size of 624 by 64 are derived once at initialization, so later changes
    /// to mScrollSize.y do not affect them.
    /// </summary>
    static protected Vector2 mScrollSize = new Vector2(640, 640);
    protected Vector2 mDialogSize = Vector2.zero;
    static protected Vector2 mEntrySize = new Vector2(mScrollSize.x - 32, 72);
    protected Vector2 mBackgroundSize = new Vector2(mScrollSize.x - 16, mEntrySize.y - 8);
    protected float mEntryBorderSize = 8;

    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FUIScrollListGrid mEntryList;
    protected FLabel mTitle;
    protected FUIButton mBackButton;

    protected int mTeamIndex = -1;

    public FPageResolutionPicker(string name)
        : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.BackOut;
        TransitionDialogOutEaseType = GoEaseType.QuadIn;

        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.15f;

        TransitionFadeInTime = 0.1f;
        TransitionFadeOutTime = 0.1f;

        TransitionStyle = TransitionStyles.ScalePosition;

        Modal = true;

        mBackground = new FUICollider("Background", false);
        mBackground.SetParent(this);

        mDialog = new FNode("Dialog");
        mDialog.SetParent(this);

        mDialogBackground = new FSlicedSprite("Dialog002.png");
        mDialogBackground.SetParent(mDialog);

        mTitle = new FLabel("DefaultStyle", FLoc.GetString("ResolutionPicker.Title"), 48);
        mTitle.SetParent(mDialog);

        mEntryList = new FUIScrollListGrid("ResolutionList", FUIScrollListGrid.Orientations.Vertical, true);
        // Gives the grid its viewport size, its item size, and a third size whose width is 32 and
        // whose height is the scroll height.
        mEntryList.UpdateSizes(mScrollSize, mEntrySize, new Vector2(32, mScrollSize.y));
        mEntryList.SetParent(mDialog);
        // The handler registered for deselect has an empty body.
        mEntryList.AddSignalDeselect(HandleDeselect, mEntrySize.x * 0.5f);
        mEntryList.ClipToExtents = true;

        mBackButton = new FUIButton("BackButton");
        mBackButton.SetParent(mDialog);
        mBackButton.SetBackground("ButtonClose.png");
        mBackButton.AddHandleRelease(HandleBackButton);

        // The list is built once here and rebuilt only when a resolution is chosen.
        AddResolutionEntriesToList();
    }

    public Vector2 EntrySize { get { return mEntrySize; } }
    public Vector2 BackgroundSize { get { return mBackgroundSize; } }
    public float EntryBorderSize { get { return mEntryBorderSize; } }

    public override void LayoutPage()
    {
        base.LayoutPage();

        mBackground.SetSize(Futile.Screen.Size);
        mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        // The dialog is 800 wide and 128 shorter than the screen, and the scroll area is 200
        // shorter still: a 1080-high screen gives a 952 dialog and a 752 list.
        mDialogSize = new Vector2(800.0f, Futile.Screen.Height - 128.0f);
        mDialog.DockInside(this, InnerDock.Center, mDialogSize);

        mScrollSize.y = mDialogSize.y - 200;

        mDialogBackground.Color = FColorNames.Get("UIEmphasis");
        mDialogBackground.DockInside(mDialog, InnerDock.Center, mDialogSize);

        mTitle.Color = Color.white;
        mTitle.DockInside(mDialog, InnerDock.UpperMiddle, 368.0f, 72.0f, 0.0f, -32.0f);

        mEntryList.DockInside(mDialog, InnerDock.Center, mScrollSize, 0, -36);  

        mBackButton.DockInside(mDialogBackground, InnerDock.UpperLeft, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);

        // Contents are laid out before the list scrolls to the top, so the scroll position is
        // computed from the new item positions.
        mEntryList.LayoutListContents(true);
        MarkDirtyRecursive();
        mEntryList.ScrollToTop();
    }

    protected event Action<Resolution,bool> mResolutionChangedEvent;

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        LayoutPage();

        // Subscribes while on stage. AddResolutionChangedEvent removes the handler before adding
        // it, so repeated additions leave one subscription.
        AddResolutionChangedEvent(ChangeResolution);
        mEntryList.ScrollToTop();
        TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        // Unsubscribes, so a picker that is off stage no longer applies resolution changes.
        RemoveResolutionChangedEvent(ChangeResolution);
    }

    #region ResolutionEntries
    protected void AddResolutionEntriesToList()
    {
        mEntryList.RemoveItems(true);

        // Walks the array backwards, so the list order is the reverse of Screen.resolutions.
        for (int i = Screen.resolutions.Length - 1; i >= 0; i--)
        {
            Resolution resolution = Screen.resolutions[i];

            // The refresh rate is not compared, so every refresh rate of the saved size is marked
            // as current.
            bool current = FApp.PlayerData.ResolutionWidth == resolution.width && FApp.PlayerData.ResolutionHeight == resolution.height;
            FResolutionPickerEntry entry = new FResolutionPickerEntry(this, i, resolution, current);
            mEntryList.AddItem(entry);
        }

        mEntryList.LayoutListContents(true);
        mEntryList.MarkDirtyRecursive();
        mEntryList.ScrollToTop();
    }
    #endregion

    #region Event Handling

    protected void HandleBackButton(FUIButton button)
    {
        CloseDialog();
    }

    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        TransitionOut(mDialog);
    }

    protected void HandleDeselect()
    {
    }

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null) return;

        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape))
        {
            CloseDialog();
            return;
        }
    }

    #endregion

    #region Utility Methods

    public void SelectResolution(int slotIndex, Resolution resolution)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (null != mResolutionChangedEvent)
        {
            // Keeps the full-screen flag already stored in player data; only the size and refresh
            // rate change.
            mResolutionChangedEvent(resolution, FApp.PlayerData.FullScreen);
        }
        // Closes the dialog whether or not any handler is subscribed.
        TransitionOut(mDialog);

    }

    private void ChangeResolution(Resolution r, bool fullScreen)
    {
        // Stores the choice first, so the rebuilt list marks the new current entry before the
        // video mode is applied.
        FApp.PlayerData.SetResolution(r.width, r.height, r.refreshRate, fullScreen);
        AddResolutionEntriesToList();
        FApp.UpdateVideoMode();
    }

    public void AddResolutionChangedEvent(Action<Resolution,bool> d)
    {
        // Removing before adding keeps at most one copy of the delegate in the event.
        mResolutionChangedEvent -= d;
        mResolutionChangedEvent += d;
    }

    public void RemoveResolutionChangedEvent(Action<Resolution,bool> d)
    {
        mResolutionChangedEvent -= d;
    }
    #endregion

}
