/*
 * Vertical scroll list that stacks items top to bottom inside a scroll node and can add a
 * scrollbar on the right. Layout walks the items in order, adding each height and the vertical
 * margin. GetScrollToItemY repeats that same walk to find one item's vertical span and turns it
 * into a clamped scroll offset, which ScrollToIndex uses. Mouse wheel input and the scroll buttons
 * scroll only along Y.
 */
using UnityEngine;

public class FUIScrollListVertical : FUIScrollList
{
    private FUIScrollbar mScrollbar;

    /// <summary>
    /// The default item size takes the list's width and the given item height, so items without a
    /// custom size span the full list width.
    /// </summary>
    public FUIScrollListVertical(string name, Vector2 defaultListSize, float defaultItemHeight, bool allocateScrollBar = true) : base(name, defaultListSize, new Vector2(defaultListSize.x, defaultItemHeight))
    {
        ItemMargin = Vector2.zero;
        ClipToExtents = true;
        CanScrollX = false;
        CanScrollY = true;
        if (allocateScrollBar) {
            mScrollbar = new FUIScrollbar(name + ".scrollbar", FUIScrollbar.Orientations.Vertical, this);
            mScrollbar.SetParent(this);
            mScrollbar.DockCustom(this, HorizSide.Right, 0, this, HorizSide.Right, 0, this, VertSide.Top, 0, this, VertSide.Bottom);
        }
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        if (mScrollbar != null) {
            // The scrollbar stays visible unless it uses the mobile style; a mobile-style
            // scrollbar shows only while dragging or while vertical glide speed is above the
            // fade-out threshold.
            mScrollbar.ShouldBeVisible = !mScrollbar.MobileScrollbarStyle || mDragging || Mathf.Abs(mVelocity.y) > cBeginFadeoutMinGlideVelocity;
        }
        MarkDirtyRecursive();
    }

    public override void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e)
    {
        if(e == null) {
            return;
        }

        bool colliderIsTouchable = FInputManager.Instance.IsColliderTouchable(mCollider, false);
        // Each wheel notch moves the list a fixed 20 units and consumes the event so nothing else
        // handles it, but only while the list's collider is touchable.
        if(colliderIsTouchable && e.ConsumeMatchingScrollWheelEvent(this, FScrollWheelEvent.Dir.Up)) {
            ScrollUp( 20.0f, true );
        }
        else if(colliderIsTouchable && e.ConsumeMatchingScrollWheelEvent(this, FScrollWheelEvent.Dir.Down)) {
            ScrollDown( 20.0f, true );
        }
    }

    public override void UpdateSizes( Vector2 listSize, Vector2 defaultItemSize, Vector2 scrollbarSize )
    {
        base.UpdateSizes( listSize, defaultItemSize, scrollbarSize );
        if( mScrollbar != null ) {
            mScrollbar.UpdateSize( scrollbarSize );
        }
    }

    public override void LayoutListContents( bool layoutItems, bool layoutInColums = false )
    {
        mCollider.ExpandToFill( this );
        // The scroll node is reset to the origin before its children are re-docked, so item
        // offsets are measured from a fixed top.
        mNodeToScroll.Position = Vector2.zero;

        float currentItemTopY = 0;
        // Items are placed top down with the margin only between items. With three 40-high items
        // and a 5 margin, the tops are 0, 45 and 90, and the total height comes to 130.
        for( int i = 0; i < mListItems.Count; ++i ) {
            if( i > 0 ) {
                currentItemTopY += ItemMargin.y;
            }
            FUIScrollListItem item = mListItems[ i ];
            Vector2 itemSize = item.HasCustomItemSize ? item.ItemSize : mDefaultListItemSize;
            item.DockInside( mNodeToScroll, InnerDock.N, itemSize, 0.0f, -currentItemTopY );
            currentItemTopY += itemSize.y;
        }

		// The scroll node is at least the list's default height, so a short list still fills the
		// view; with the example above and a 200 list height, the node is 200 high.
		mNodeToScroll.DockInside(this, InnerDock.N, mDefaultListSize.x, Mathf.Max( mDefaultListSize.y, currentItemTopY), 0.0f, 0.0f);

        if( mScrollbar != null ) {
            mScrollbar.Layout();
            mScrollbar.DockInside( this, InnerDock.E, mScrollbarSize, 0.0f, 0.0f );
        }

        MarkDirtyRecursive();
    }

    public float GetScrollToItemY(int index, bool centerItem)
    {
        float itemTop = 0.0f;
        float itemBottom = 0.0f;
        float itemCenter = 0.0f;
        float itemScrollY = 0.0f;
        Vector2 itemSize = mDefaultListItemSize;
        FUIScrollListItem item = GetItem(index);
        if(item != null) {
            float currentNodeTopY = 0.0f;
            int itemsCount = mListItems.Count;
            // This walk must match LayoutListContents, with the same margins and the same custom
            // or default sizes, or the computed offset will not line up with where the item was
            // docked.
            if(index >= 0 && index < itemsCount) {
                for(int i = 0; i < itemsCount; ++i) {
                    if(i > 0) {
                        currentNodeTopY += ItemMargin.y;
                    }
                    FUIScrollListItem listItem = mListItems[i];
                    itemSize = listItem.HasCustomItemSize ? listItem.ItemSize : mDefaultListItemSize;
                    if(i == index) {
                        itemTop = currentNodeTopY;
                        itemBottom = currentNodeTopY + itemSize.y;
                        itemCenter = (itemTop + itemBottom) / 2.0f;
                        break;
                    }
                    else {
                        currentNodeTopY += itemSize.y;
                    }
                }
            }

            float scrollNodeHalfHeight = ScrollNodeHeight / 2.0f;
            // With 40-high items, no margin, index 2 and a 200 scroll node, the item spans 80 to
            // 120. Centering gives 100 - 100 = 0, and the non-centered case gives 120 - 100 = 20.
            if(centerItem) {
                itemScrollY = itemCenter - scrollNodeHalfHeight;
            }
            else {
                itemScrollY = itemBottom - scrollNodeHalfHeight;
            }
        }

        // The result is clamped to the scroll range; an index with no item leaves the offset at 0
        // before clamping.
        float itemScrollClampedY = Mathf.Clamp(itemScrollY, GetMinScrollY(), GetMaxScrollY());
        return itemScrollClampedY;
    }

    public override void ScrollToIndex( int index, bool center, bool centered )
    {
        FUIScrollListItem item = GetItem( index );
        if( item != null ) {
            float itemScrollClampedY = GetScrollToItemY( index, center );
            // The second boolean, centered, does not affect where this scrolls.
            SetScrollPosition( ScrollPosition.x, itemScrollClampedY );
            // Drag state, glide state and velocity history are cleared so no momentum left over
            // from earlier input is applied after the jump.
            mGliding = false;
            mDragging = false;
            mVelocityEntries.Clear();
            mVelocity.Set( 0.0f, 0.0f );
        }
    }

    public override void ScrollUpButton( bool animate )
    {
        // The up and down buttons move half of the default item height per press.
        ScrollUp( mDefaultListItemSize.y/2.0f, animate );
    }

    public override void ScrollDownButton( bool animate )
    {
        ScrollDown( mDefaultListItemSize.y/2.0f, animate );
    }

    public override void ScrollLeftButton( bool animate )
    {
        throw new System.NotImplementedException();
    }

    public override void ScrollRightButton( bool animate )
    {
        throw new System.NotImplementedException();
    }
}
