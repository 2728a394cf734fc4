/*
 * Shows a chapter header: a bold label docked to the item's bottom, spanning the grid width, with
 * a shorter row for the first chapter.
 */
using UnityEngine;

public class FPageMapPickerChapterItem : FUIScrollListItem {
    protected FLabel mChapterLabel;

    //----------------------------------------------------
    public FPageMapPickerChapterItem(FPageMapPicker mapPicker, string chapterString, int index) {
        mChapterLabel = new FLabel("PageMapPickerChapter.ChapterLabel", "BoldStyleStroke", chapterString, 96f, false);
        mChapterLabel.SetParent(this, false);
        
        // Index 0 gets height 100 and later chapters get 200. Since the label is 100 tall and
        // docked at the bottom, the extra 100 becomes space above it.
        if (index <= 0) {
            ItemSize = new Vector2(900f, 100f);
            
        } else {
        ItemSize = new Vector2(900f, 200f);
        }
    }
    
    /// <summary>
    /// Empty on purpose: the header has no button to pass a collider to.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider) {
    }

    public override void Layout() {
        mChapterLabel.DockInside(this, InnerDock.BottomCenter, 900f, 100f);
    }
}
