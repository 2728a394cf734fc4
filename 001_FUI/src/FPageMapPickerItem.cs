/*
 * Shows one map tile in the picker grid. It is a button whose background holds a round foreground
 * with the map number, stars, an optional collectible icon and a lock, plus a best-score label
 * below. The constructor reads the player's unlock, star, collectible and score data once to
 * choose sprites and which children stay attached. Layout sizes every child as a fraction of
 * ItemSize. Releasing the button sends the map name back to the owning picker.
 */
using UnityEngine;

public class FPageMapPickerItem : FUIScrollListItem {
    public const string cStarOn = "Star.png";
    public const string cStarOff = "Star.Empty.png";

    /// <summary>
    /// Every Percent vector is multiplied component by component with ItemSize in Layout. For
    /// example, a 469 tile gets a 351.75 foreground offset by 23.45.
    /// </summary>
    public static readonly Vector2 cForegroundSizePercent = new Vector2(0.75f, 0.75f);
    public static readonly Vector2 cForegroundOffsetPercent = new Vector2(0f, 0.05f);

    public static readonly Vector2 cLockSizePercent = new Vector2(0.5f, 0.5f);
    public static readonly Vector2 cLockOffsetPercent = new Vector2(0f, 0.05f);

    public static readonly Vector2 cMapNameLabelOffsetPercent = new Vector2(0f, 0.05f);

    public static readonly Vector2 cStarSizePercent = new Vector2(0.2f, 0.2f);
    /// <summary>
    /// The three stars run down the foreground's middle-left at y offsets 0.15, 0.05 and −0.05,
    /// with the middle one nudged 0.05 sideways.
    /// </summary>
    public static readonly Vector2 cStar1OffsetPercent = new Vector2(-0f, 0.15f);
    public static readonly Vector2 cStar2OffsetPercent = new Vector2(0.05f, 0.05f);
    public static readonly Vector2 cStar3OffsetPercent = new Vector2(-0f, -0.05f);

    public static readonly Vector2 cPointsLabelSizePercent = new Vector2(1f, 0.2f);
    public static readonly Vector2 cPointsLabelOffsetPercent = new Vector2(0f, 0.05f);


    protected FPageMapPicker mPageMapPicker;
    protected FUIButton mButton;
    protected FSlicedSprite mBackground;
    protected FSprite mForeground;
    protected FLabel mMapNameLabel;
    protected FLabel mPointsLabel;

    protected FSprite mLock;
    protected FSprite mStar1, mStar2, mStar3;
    /// <summary>
    /// The stars and collectible are created only for unlocked maps, and the collectible only when
    /// the map has collectibles; otherwise they stay null.
    /// </summary>
    protected FSprite mCollectible;

    //----------------------------------------------------
    public FPageMapPickerItem(FPageMapPicker mapPicker, FSalsaMap map, string chapterAndMapString) {
        Name = "FPageMapPickerItem:" + map.Name;

        mPageMapPicker = mapPicker;
        Map = map;
        ChapterAndMapString = chapterAndMapString;

        // Copied once here; Layout sizes everything from this value.
        ItemSize = mapPicker.ItemSize;

        mButton = new FUIButton("MapPicker.Button." + map.Name);
        mButton.AddHandleRelease(HandleRelease);
        mButton.SetParent(this, false);

        mBackground = new FSlicedSprite("ButtonBG.png");
        mBackground.SetParent(mButton, false);

        mForeground = new FSprite("RoundButton.png");
        mForeground.SetParent(mBackground, false);

        mMapNameLabel = new FLabel("MapPicker.Button.MapNameLabel", "DefaultStyleStroke", chapterAndMapString, 64f, true);
        mMapNameLabel.SetParent(mForeground, false);

        mPointsLabel = new FLabel("MapPicker.Button.MapPointsLabel", "DefaultStyleStroke", string.Empty, 48f, true);
        mPointsLabel.SetParent(mButton, false);
        
        // The lock is always created and attached, then detached below for unlocked maps.
        mLock = new FSprite("MapPicker.Button.Lock", "Lock.png");
        mLock.SetParent(mForeground, false);

        // Read once. A later change in the player data does not update this item until it is
        // rebuilt.
        Unlocked = FApp.PlayerData.GetSalsaMapUnlocked(map.Name);

        if (Unlocked) {
            mMapNameLabel.Text = chapterAndMapString;

            // Uses the filled icon when at least one collectible was collected and the empty icon
            // otherwise.
            if (map.NumberCollectibles > 0) {
                int collected = FApp.PlayerData.GetSalsaMapCollectiblesCollected(map.Name);
                if (collected > 0) {
                    mCollectible = new FSprite("MapPicker.Button.Collectible", "Collectible.png");
                } else {
                    mCollectible = new FSprite("MapPicker.Button.Collectible", "Collectible.Empty.png");
                }
                mCollectible.SetParent(mForeground, true);
            }

            int stars = FApp.PlayerData.GetSalsaMapStars(map.Name);

            // Stars fill from star 1 upward. With 2 stars, stars 1 and 2 use cStarOn and star 3
            // uses cStarOff.
            string star3File = (stars >= 3) ? cStarOn : cStarOff;
            mStar3 = new FSprite("MapPicker.Button.Star3", star3File);
            mStar3.SetParent(mForeground, true);

            string star2File = (stars >= 2) ? cStarOn : cStarOff;
            mStar2 = new FSprite("MapPicker.Button.Star2", star2File);
            mStar2.SetParent(mForeground, true);

            string star1File = (stars >= 1) ? cStarOn : cStarOff;
            mStar1 = new FSprite("MapPicker.Button.Star1", star1File);
            mStar1.SetParent(mForeground, true);

            mForeground.SetSprite("RoundButton.png");
            mLock.Unparent();

            // The points label is shown only for a positive best score, and is reattached first if
            // it was detached.
            int bestScore = FApp.PlayerData.GetSalsaMapBestScore(map.Name);
            if (bestScore > 0) {
                if (mPointsLabel.Parent != mButton) {
                    mPointsLabel.SetParent(mButton, false);
                }
                mPointsLabel.Text = FLoc.Format("MapPicker.Points", bestScore);
            } else {
                mPointsLabel.Unparent();
            }
        } else {
            // A locked tile hides the number and points and shows the lock; it never gets stars.
            mMapNameLabel.Text = string.Empty;
            mForeground.SetSprite("RoundButtonLocked.png");
            mLock.SetParent(mForeground, false);
            mPointsLabel.Unparent();
        }

        MarkDirtyRecursive();
    }

    public FSalsaMap Map { get; protected set; }

    public bool Unlocked { get; protected set; }

    public string ChapterAndMapString { get; protected set; }


    /// <summary>
    /// Changes the foreground sprite and attaches or detaches the lock. The picker's
    /// SetSelectedItem calls it only for unlocked items.
    /// </summary>
    public void SetButtonState(MapItemState state) {
        switch (state) {
            case MapItemState.cUnselected:
                mForeground.SetSprite("RoundButton.png");
                mLock.Unparent();
                break;
            case MapItemState.cSelected:
                mForeground.SetSprite("RoundButtonSelected.png");
                mLock.Unparent();
                break;
            case MapItemState.cLocked:
                mForeground.SetSprite("RoundButtonLocked.png");
                mLock.SetParent(mForeground, false);
                break;
        }
    }

    /// <summary>
    /// Passes the list's collider on to the button's own collider when both exist.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider) {
        if (mButton != null && mButton.Collider != null) {
            mButton.Collider.SetParentContainerCollider(parentCollider);
        }
    }

    public override void Layout() {
        mButton.DockInside(this, InnerDock.MiddleCenter, ItemSize);
        mBackground.ExpandToFill(mButton);

        Vector2 buttonSize = ItemSize * cForegroundSizePercent;
        Vector2 buttonOffset = ItemSize * cForegroundOffsetPercent;
        mForeground.DockInside(mBackground, InnerDock.MiddleCenter, buttonSize, buttonOffset);

        mLock.DockInside(mForeground, InnerDock.MiddleCenter, ItemSize * cLockSizePercent, ItemSize * cLockOffsetPercent);

        mMapNameLabel.DockInside(mForeground, InnerDock.MiddleCenter, buttonSize, ItemSize * cMapNameLabelOffsetPercent);

        Vector2 STAR_SIZE = ItemSize * cStarSizePercent;
        // All three stars exist only for unlocked tiles, so locked tiles skip this.
        if (mStar1 != null && mStar2 != null && mStar3 != null) {
            mStar1.DockInside(mForeground, InnerDock.MiddleLeft, STAR_SIZE, ItemSize * cStar1OffsetPercent);
            mStar2.DockInside(mForeground, InnerDock.MiddleLeft, STAR_SIZE, ItemSize * cStar2OffsetPercent);
            mStar3.DockInside(mForeground, InnerDock.MiddleLeft, STAR_SIZE, ItemSize * cStar3OffsetPercent);
        }

        if (mCollectible != null) {
            // Mirrors star 3's offset from the right side: −(0, −0.05 × size) gives (0, 23.45) on
            // a 469 tile.
            mCollectible.DockInside(mForeground, InnerDock.MiddleRight, STAR_SIZE, -ItemSize * cStar3OffsetPercent);
        }

        // Full tile width and 20% of its height, at the bottom of the button.
        mPointsLabel.DockInside(mButton, InnerDock.BottomCenter, ItemSize * cPointsLabelSizePercent, ItemSize * cPointsLabelOffsetPercent);
    }

    //----------------------------------------------------
    protected void HandleRelease(FUIButton button) {
        // Passes true, so one tap both selects the map and tries to start it.
        mPageMapPicker.SetSelectedItem(Map.Name, true);
    }

    public enum MapItemState {
        cUnselected = 0,
        cSelected,
        cLocked
    }
}
