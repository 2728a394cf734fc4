/*
 * Runs a modal page that fades in and shows the Hook campaign's maps in a vertically scrolling
 * grid. Each chapter's maps sit under a chapter header, and a header row shows campaign star and
 * score totals plus a cancel button. When the page is added to the stage, it rebuilds the list
 * entries, lays out the page, and then fades the dialog in. When the fade-in finishes, the loading
 * page is removed. Selection is tracked by map name in mSelectedMapName. A tapped item calls
 * SetSelectedItem, which restyles the old and new items and then calls StartLevel, which checks
 * that the map is unlocked, closes the dialog and starts the game.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPageMapPicker : FUIPage {
    /// <summary>
    /// Inset from the background's edges used when docking the cancel button, the star icon and the
    /// list section.
    /// </summary>
    public const float cDialogOuterEdgeMargin = 20f;
    /// <summary>
    /// Gap between the cancel button and the top of the list section; it is also subtracted when
    /// sizing the score label.
    /// </summary>
    public const float cIntraSectionMargin = 40f;

    protected FUICollider mCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    public FUIButton mCancelButton;
    protected FNode mListSection;
    protected FUIScrollListGrid mMapList;

    public FLabel           mCampaignStarsLabel;
    public FSprite          mCampaignStarsIcon;
    public FLabel           mCampaignScoreLabel;
    public FSprite          mCampaignScoreIcon;

    /// <summary>
    /// An empty value means no selection yet, which lets FillMapPickerEntries pick the highest
    /// unlocked map. A name that is already set survives later rebuilds and is applied again to the
    /// new items.
    /// </summary>
    protected string mSelectedMapName = string.Empty;


    public static readonly Vector2 cItemMargin = new Vector2(0f, 0f);
    /// <summary>
    /// Only x is read: LayoutPage divides the list width by it, which gives four square columns.
    /// </summary>
    public static readonly Vector2 cItemCountPerScreen = new Vector2(4f, 4f);
    /// <summary>
    /// Also subtracted when computing the score label width in LayoutPage.
    /// </summary>
    public static readonly Vector2 cCancelButtonSize = new Vector2(128f, 128f);

    //----------------------------------------------------
    public FPageMapPicker(string name) : base(name) {
        Modal = true;
                
        TransitionStyle = TransitionStyles.Fade;

        // Builds the node tree collider, then dialog, then background. The cancel button, list
        // section, icons and labels all hang off the background, so LayoutPage can dock them
        // relative to it.
        mCollider = new FUICollider(Name + ".Collider");
        mCollider.SetParent(this, false);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(mCollider, false);

        mBackground = new FSlicedSprite(Name + ".Background", "Dialog003.png");
        mBackground.SetParent(mDialog, false);

        mCancelButton = new FUIButtonSelection("PageMapPicker.CancelButton");
        mCancelButton.SetBackground("ButtonBack.png");
        // Releasing the cancel button closes the dialog and puts the main menu back if it is
        // missing.
        mCancelButton.AddHandleRelease(HandleCancelButton);
        mCancelButton.SetParent(mBackground, false);

        mListSection = new FNode(Name + ".MapListSection");
        mListSection.SetParent(mBackground, false);

        mMapList = new FUIScrollListGrid(Name + ".MapList", FUIScrollListGrid.Orientations.Vertical);
        mMapList.ItemMargin = cItemMargin;
        mMapList.SetParent(mListSection, false);

        mCampaignStarsIcon = new FSprite("PageMapPicker.CampaignStarsIcon", "Star.png");
        mCampaignStarsIcon.SetParent(mBackground, false);

        // Right-justified so the star count ends next to the right edge of its label box.
        mCampaignStarsLabel = new FLabel("PageMapPicker.CampaignStars", "DefaultStyle", string.Empty, 72f, true);
        mCampaignStarsLabel.Justify(FNode.Sides.Right, FNode.Sides.Middle);
        mCampaignStarsLabel.SetParent(mBackground, false);

        mCampaignScoreIcon = new FSprite("PageMapPicker.CampaignScoreIcon", "Medal.png");
        mCampaignScoreIcon.SetParent(mBackground, false);

        // Left-justified inside a label that is docked to the left of the medal icon.
        mCampaignScoreLabel = new FLabel("PageMapPicker.CampaignScore", "DefaultStyle", string.Empty, 72f, true);
        mCampaignScoreLabel.Justify(FNode.Sides.Left, FNode.Sides.Middle);
        mCampaignScoreLabel.SetParent(mBackground, false);
    }

    /// <summary>
    /// Recomputed on each LayoutPage. FPageMapPickerItem copies it in its constructor, so new items
    /// take the value from the most recent layout.
    /// </summary>
    public Vector2 ItemSize { get; protected set; }

    /// <summary>
    /// Adds up the player's stars over the Hook campaign's map names and counts three possible
    /// stars per map. For example, maps with 3, 2, 0, 1 and 3 stars give stars 9 and maxStars 15.
    /// Both outputs stay 0 when the campaign or its name list is null.
    /// </summary>
    public void CalculateCampaignStars(out int stars, out int maxStars) {
        stars = 0;
        maxStars = 0;
        FSalsaCampaign campaign = FSalsaCampaignManager.GetCampaignOfType(FSalsaGameType.Hook);
        if (campaign == null) {
            return;
        }
        List<string> mapNames = campaign.GetMapNames();
        if (mapNames == null) {
            return;
        }
        for (int i = 0; i < mapNames.Count; i++) {
            stars += FApp.PlayerData.GetSalsaMapStars(mapNames[i]);
            maxStars += 3;
        }
    }

    /// <summary>
    /// Both items are looked up before mSelectedMapName is overwritten, so the previous item can be
    /// reset. Locked items are not restyled and keep their locked look. Passing startLevel false
    /// only changes visuals, which is how FillMapPickerEntries uses it.
    /// </summary>
    public void SetSelectedItem(string mapName, bool startLevel) {
        FPageMapPickerItem oldItem = FindItemForMapName(mSelectedMapName);
        FPageMapPickerItem newItem = FindItemForMapName(mapName);

        mSelectedMapName = mapName;

        if (oldItem != null && oldItem.Unlocked) {
            oldItem.SetButtonState(FPageMapPickerItem.MapItemState.cUnselected);
        }
        if (newItem != null && newItem.Unlocked) {
            newItem.SetButtonState(FPageMapPickerItem.MapItemState.cSelected);
        }

        if (startLevel) {
            HandleSelectedItemChanged();
        }
    }
    protected void HandleSelectedItemChanged() {
        StartLevel();
    }

    /// <summary>
    /// The collider, dialog and background all fill the screen. The top row gets the star count on
    /// the left and the score and cancel button on the right. The list takes the remaining space,
    /// then item sizes and the scroll position are set.
    /// </summary>
    public override void LayoutPage() {
        base.LayoutPage();

        float screenWidth = Futile.Screen.Width;
        float screenHeight = Futile.Screen.Height;

        mCollider.DockInside(this, InnerDock.MiddleCenter, screenWidth, screenHeight);
        mDialog.ExpandToFill(mCollider);
        mBackground.ExpandToFill(mDialog);

        // On iPhone X the notch width is added to the second offset of both top-corner docks, for
        // the cancel button and the star icon.
        float notchOffset = 0;
        if (FApp.OnIPhoneX()) {
            notchOffset = FApp.cIPhoneXNotchSize.x; 
        }
        
        // Align cancel button
        mCancelButton.DockInside(mBackground, InnerDock.TopRight, cCancelButtonSize,
                                 cDialogOuterEdgeMargin,
                                 -cDialogOuterEdgeMargin - notchOffset);

        // Align campaign star and medal sections
        Vector2 CampaignIconSize = new Vector2(96f, 96f);
        Vector2 labSize = new Vector2(300f, 96f);

        int stars, maxStars;
        CalculateCampaignStars(out stars, out maxStars);

        mCampaignStarsLabel.Text = FLoc.Format("MapPicker.CampaignStars", stars, maxStars);

        mCampaignStarsIcon.DockInside(mBackground, InnerDock.TopLeft, CampaignIconSize, -cDialogOuterEdgeMargin, -cDialogOuterEdgeMargin - notchOffset);
        mCampaignStarsLabel.DockOutside(mCampaignStarsIcon, OuterDock.RightMiddle, labSize, 0, 0);

        // The medal sits left of the cancel button and the score label sits left of the medal, so
        // the right side reads label, medal, cancel.
        mCampaignScoreIcon.DockOutside(mCancelButton, OuterDock.LeftMiddle, CampaignIconSize, 0, 0);

        // Width left for the score label is the screen width minus the cancel button (128), the
        // star label (300), two icons (192) and the margin (40). On a screen 1920 wide this gives
        // 1920 − 660 = 1260.
        Vector2 labelSize2 = new Vector2(screenWidth - cCancelButtonSize.x - labSize.x - CampaignIconSize.x*2 - cIntraSectionMargin, labSize.y);

        int campaignScore = FApp.PlayerData.GetSalsaMapTotalScores();

        // A total of zero or less leaves the label empty; the medal is still shown.
        mCampaignScoreLabel.Text = campaignScore > 0 ? FLoc.Format("MapPicker.CampaignScore", campaignScore) : string.Empty;

        mCampaignScoreLabel.DockOutside(mCampaignScoreIcon, OuterDock.LeftMiddle, labelSize2, 0, 0);


        // Align list container node to cover the rest of the menu
        mListSection.DockCustom(mBackground, HorizSide.Left, cDialogOuterEdgeMargin, mBackground,
                                             HorizSide.Right, -cDialogOuterEdgeMargin, 
                                             mCancelButton, VertSide.Bottom, -cIntraSectionMargin,
                                             mBackground, VertSide.Bottom, cDialogOuterEdgeMargin);

        // Figure out the size of the list inside the list container
        Rect listExtents = mListSection.Extents;
        // The list section is already docked between the background's inset left and right edges,
        // and from below the cancel button down to the inset bottom. Its extents are read only
        // after that docking.
        Vector2 listSize = new Vector2(listExtents.width, listExtents.height);

        // Calculate the size of the items in the grid based on the list extents
        float itemSize = Mathf.Floor(listSize.x / cItemCountPerScreen.x - 1);
        // The edge computed above is floor(width / 4 − 1), with the −1 applied after dividing. For
        // example, a list 1880 wide gives floor(469) = 469.
        ItemSize = new Vector2(itemSize, itemSize);

        mMapList.UpdateSizes(listSize, ItemSize);

        // Align list to fill the remaining space
        mMapList.ExpandToFill(mListSection);

        // Update chapter item widths
        for (int i = 0; i < mMapList.NumberItems; ++i) {
            // Chapter headers span the whole list width instead of one grid cell, and keep their
            // own 100 or 200 height.
            FPageMapPickerChapterItem chapterItem = mMapList.ListItems[i] as FPageMapPickerChapterItem;
            if (chapterItem == null) {
                continue;
            }
            chapterItem.ItemSize = new Vector2(listSize.x, chapterItem.ItemSize.y);
        }

        // Lay out the list
        mMapList.LayoutListContents(true, false);
        // The list is first reset to the top, then scrolled to the selected map or, failing that,
        // the highest unlocked one. If neither is found it stays at the top.
        mMapList.ScrollToTop();

        int selectedIndex = FindIndexForMapName(mSelectedMapName);
        if (selectedIndex < 0) {
            selectedIndex = FindIndexForHighestUnlocked();
        }
        if (selectedIndex >= 0) {
            mMapList.ScrollToIndex(selectedIndex, false, true);
        }

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Only the dialog node is animated out.
    /// </summary>
    public override void TransitionOut() {
        TransitionOut(mDialog);
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();

        // Entries are rebuilt before layout so this layout pass positions the new items; the
        // fade-in runs last.
        FillMapPickerEntries();
        LayoutPage();

        TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// Once the fade-in has finished, the loading page is removed if it is still on stage.
    /// </summary>
    protected override void OnCompleteTransitionIn(AbstractGoTween tween) {
        base.OnCompleteTransitionIn(tween);
        if (FApp.HUD.PageLoad.OnStage == true) {
            FApp.HUD.RemovePage(FApp.HUD.PageLoad);
        }
    }

    protected override void HandleUpdate() {
        base.HandleUpdate();
    }

    /// <summary>
    /// Indices count every list entry, chapter headers included, so the first map after the first
    /// header is index 1. Returns −1 when the player has no highest unlocked map name or no item
    /// matches it.
    /// </summary>
    public int FindIndexForHighestUnlocked() {
        string highestUnlockedMapName = FApp.PlayerData.GetHighestUnlockedSalsaMapName(FSalsaGameType.Hook);
        if (string.IsNullOrEmpty(highestUnlockedMapName) == true) {
            return -1;
        }
        for (int i = 0; i < mMapList.ListItems.Count; ++i) {
            FPageMapPickerItem listItem = mMapList.ListItems[i] as FPageMapPickerItem;
            if (listItem == null) {
                continue;
            }
            if (listItem.Map != null && listItem.Map.Name == highestUnlockedMapName) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Linear scan that skips entries which are not map items and returns the first matching index,
    /// or −1.
    /// </summary>
    public int FindIndexForMapName(string mapName) {
        for (int i = 0; i < mMapList.ListItems.Count; ++i) {
            FPageMapPickerItem listItem = mMapList.ListItems[i] as FPageMapPickerItem;
            if (listItem == null) {
                continue;
            }
            if (listItem.Map.Name == mapName) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Same scan as FindIndexForMapName, but it returns the item itself, or null.
    /// </summary>
    public FPageMapPickerItem FindItemForMapName(string mapName) {
        for (int i = 0; i < mMapList.ListItems.Count; ++i) {
            FPageMapPickerItem listItem = mMapList.ListItems[i] as FPageMapPickerItem;
            if (listItem == null) {
                continue;
            }
            if (listItem.Map.Name == mapName) {
                return listItem;
            }
        }
        return null;
    }


    /// <summary>
    /// Clears the grid and, for each chapter, adds a header followed by that chapter's maps,
    /// skipping test maps. Nothing is added when the Hook campaign is null. The trailing "more
    /// chapters soon" item is added only when every listed map is unlocked and has a best score
    /// above zero.
    /// </summary>
    protected void FillMapPickerEntries() {
        mMapList.RemoveItems(true);

        FSalsaCampaign campaign = FSalsaCampaignManager.GetCampaignOfType(FSalsaGameType.Hook);
        if (campaign == null) {
            return;
        }

        string highestUnlockedMapName = FApp.PlayerData.GetHighestUnlockedSalsaMapName(FSalsaGameType.Hook);

        bool anyMapIsLocked = false;
        bool anyMapIsUnplayed = false;

        int chapterIndex = 0;
        bool selectedMapFound = false;
        foreach (FSalsaChapter chapter in campaign.Chapters) {
            // The counter is incremented first, so the header gets chapterIndex − 1; the first
            // chapter gets 0 and therefore the shorter header row.
            ++chapterIndex;

            string chapterString = FLoc.GetString("Hook.Chapter.VisibleName." + chapter.Name, false);
            FPageMapPickerChapterItem chapterItem = new FPageMapPickerChapterItem(this, chapterString, (chapterIndex - 1));
            mMapList.AddItem(chapterItem);

            int mapIndex = 0;
            foreach (FSalsaMap map in chapter.Maps) {
                if (map.IsTest == true) {
                    continue;
                }

                ++mapIndex;
                // The label is the campaign index plus one. Because the expression is evaluated
                // left to right, the int sum is converted to text only after the addition: index 4
                // gives "5", not "41".
                string chapterAndMapString = map.CampaignMapIndex + 1 + "";

                FPageMapPickerItem mapItem = new FPageMapPickerItem(this, map, chapterAndMapString);
                mMapList.AddItem(mapItem);

                bool unlocked = FApp.PlayerData.GetSalsaMapUnlocked(map.Name);
                if (unlocked == false) {
                    anyMapIsLocked = true;
                }

                int bestScore = FApp.PlayerData.GetSalsaMapBestScore(map.Name);
                if (bestScore <= 0) {
                    anyMapIsUnplayed = true;
                }

                // Only when nothing was selected does the highest unlocked map become the
                // selection, without starting it. After that the name is no longer empty, so later
                // maps are not checked.
                if (string.IsNullOrEmpty(mSelectedMapName) == true) {
                    if (map.Name == highestUnlockedMapName) {
                        SetSelectedItem(map.Name, false);
                        selectedMapFound = true;
                    }
                }
            }
        }

        if (anyMapIsLocked == false && anyMapIsUnplayed == false) {
            FPageMapPickerMoreChaptersSoonItem comingSoon = new FPageMapPickerMoreChaptersSoonItem(this);
            mMapList.AddItem(comingSoon);
        }

        // A name kept from an earlier visit is applied once all items exist, so its new item gets
        // the selected sprite.
        if (string.IsNullOrEmpty(mSelectedMapName) == false && selectedMapFound == false) {
            SetSelectedItem(mSelectedMapName, false);
        }
    }

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e) {
        if (e == null) {
            return;
        }

        // Escape closes the dialog the same way the cancel button does.
        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape)) {
            CloseDialog(true);
            return;
        }
    }

    //----------------------------------------------------
    // Button event handlers
    protected void HandleCancelButton(FUIButton button) {
        CloseDialog(true);
    }

    /// <summary>
    /// After the click sound, it returns silently unless the selected name resolves to an item
    /// whose map has a non-empty name and is unlocked. Otherwise it closes the dialog without
    /// restoring the main menu, starts the Hook game, plays the success sound and takes the main
    /// menu off stage.
    /// </summary>
    protected void StartLevel() {

        FApp.SoundManager.PlaySoundSet("UIButton");

        FPageMapPickerItem item = FindItemForMapName(mSelectedMapName);
        if (item == null) {
            return;
        }

        FSalsaMap map = item.Map;
        if (map == null) {
            return;
        }

        string mapName = map.Name;
        if (string.IsNullOrEmpty(mapName)) {
            return;
        }

        bool unlocked = FApp.PlayerData.GetSalsaMapUnlocked(mapName);
        if (unlocked == false) {
            return;
        }

        CloseDialog(false);

        FApp.StartLocalGameHook(mapName);

        if (FApp.SoundManager != null) {
            FApp.SoundManager.PlaySoundSet("UISuccess");
        }

        if (FApp.HUD.PageMainMenu.OnStage == true) {
            FApp.HUD.RemovePage(FApp.HUD.PageMainMenu);
        }
    }


    /// <summary>
    /// With ensureMainMenu true and the main menu off stage, the main menu is pushed beneath this
    /// page before the dialog fades out. StartLevel passes false because a game follows.
    /// </summary>
    protected void CloseDialog(bool ensureMainMenu) {

        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        if (ensureMainMenu == true && FApp.HUD.PageMainMenu.OnStage == false) {
            FApp.HUD.PushPageUnder(FApp.HUD.PageMainMenu, this);
        }

        TransitionOut(mDialog);
    }
}
