/*
 * Shows a full-width "more levels coming soon" label that closes off the map grid.
 */
using UnityEngine;

public class FPageMapPickerMoreChaptersSoonItem : FUIScrollListItem {
    protected FLabel mLabel;

    //----------------------------------------------------
    public FPageMapPickerMoreChaptersSoonItem(FPageMapPicker mapPicker) {
        mLabel = new FLabel("PageMapPickerChapter.ChapterLabel", "BoldStyleStroke", FLoc.GetString("MapPicker.MoreLevelsComingSoon"), 96f, true);
        mLabel.SetParent(this, false);
        
        // Width comes from the whole picker page. LayoutPage's width loop resizes only chapter
        // headers, so this item keeps the page width.
        ItemSize = new Vector2(mapPicker.Extents.width, 200f);
    }
    
    /// <summary>
    /// Empty on purpose: there is no button to pass a collider to.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider) {
    }

    public override void Layout() {
        mLabel.ExpandToFill(this);
    }
}
