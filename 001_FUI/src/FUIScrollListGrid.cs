/*
 * A concrete scroll list that lays items out in rows or columns, optionally split into pages the
 * size of the list. Orientation is set once in the constructor and decides which axis scrolls and
 * where the optional scrollbar docks. LayoutListContents must run after items are added and sizes
 * are set: it positions every item from its ItemSize, records per-item and per-page offsets,
 * assigns page numbers and sizes the scrolling container. ScrollToIndex, ScrollToPage and the
 * button and wheel handlers read those recorded offsets. Preload and deallocation use the current
 * page to allocate items near it and release items far from it. In paginated swipe mode, a drag
 * past DragThreshold changes one page per touch.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FUIScrollListGrid : FUIScrollList
{
    public enum Orientations
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Created only when the constructor is asked for it, and every use checks it for null.
    /// </summary>
    protected FUIScrollbar mScrollbar;
    /// <summary>
    /// Set on the first UpdateSizes call and never cleared here.
    /// </summary>
    protected bool mSizesSet = false;

    /// <summary>
    /// Top-left offset of each item from the last LayoutListContents, indexed like mListItems. Y
    /// becomes more negative moving down.
    /// </summary>
    protected List<Vector2> mLayoutOffsets = new List<Vector2>();
    /// <summary>
    /// Start offset of each page. Entry 0 is the initial offset, and layout adds more entries as it
    /// opens new pages.
    /// </summary>
    protected List<Vector2> mPageOffsets = new List<Vector2>();

    protected bool mPaginated;
    /// <summary>
    /// Starting offset of the first item and first page. Later pages start at exact multiples of
    /// the list size, so this offset affects only the first page.
    /// </summary>
    public Vector2 ItemInitPositionOffset = Vector2.zero;
    /// <summary>
    /// True only when pagination is on and SetPaginated asked for swipe page changes.
    /// </summary>
    protected bool mScrollToChangePage;
    /// <summary>
    /// Limits a single touch to at most one page change.
    /// </summary>
    protected bool mPageChangedThisTouch;
    protected Vector2 mTapStartPos = Vector2.zero;

    /// <summary>
    /// Indices of items after which layout starts a new row or column.
    /// </summary>
    protected List<int> mLineBreaks = new List<int>();

    public FUIScrollListGrid(string name, Orientations orientation, bool allocateScrollbar = false) : base(name, Vector2.zero, Vector2.zero)
    {
        Orientation = orientation;
        mPaginated = false;
        NumberPages = 0;
        CurrentPage = 0;
        PageSize = Vector2.zero;

        ClipToExtents = true;

        // Scrolling is limited to the orientation's axis. The scrollbar, when requested, uses the
        // matching orientation.
        if (Orientation == Orientations.Vertical)
        {
            CanScrollX = false;
            CanScrollY = true;
        }
        else
        {
            CanScrollX = true;
            CanScrollY = false;
        }
        if (allocateScrollbar)
        {
            if (Orientation == Orientations.Vertical)
            {
                mScrollbar = new FUIScrollbar(name + ".Scrollbar", FUIScrollbar.Orientations.Vertical, this);
                mScrollbar.SetParent(this, false);
            }
            else
            {
                mScrollbar = new FUIScrollbar(name + ".Scrollbar", FUIScrollbar.Orientations.Horizontal, this);
                mScrollbar.SetParent(this, false);
            }
        }
    }

    public Orientations Orientation { get; protected set; }

    public bool IsVertical { get { return Orientation == Orientations.Vertical; } }
    public bool IsHorizontal { get { return Orientation == Orientations.Horizontal; } }

    // Accessor to match accessor for containing list
    public FUIScrollbar Scrollbar { get { return mScrollbar; } }

    public System.Action ScrollUpAction { get; set; }
    public System.Action ScrollDownAction { get; set; }

    /// <summary>
    /// Setting Paginated through this property always turns swipe page changes off; only
    /// SetPaginated can turn them on.
    /// </summary>
    public bool Paginated { get { return mPaginated; } set { SetPaginated(value, false); } }
    public int NumberPages { get; protected set; }
    public int CurrentPage { get; protected set; }
    /// <summary>
    /// With NumberPages 0, as before any layout, CurrentPage 0 counts as both the first and the
    /// last page.
    /// </summary>
    public bool IsAtFirstPage { get { return CurrentPage <= 0; } }
    public bool IsAtLastPage { get { return CurrentPage >= NumberPages - 1; } }
    public Vector2 PageSize { get; protected set; }

    public bool SizesSet { get { return mSizesSet; } }

    public void AddLineBreak()
    {
        // Records the index of the most recently added item, so call it right after adding the
        // item that should end its row or column. With no items it records -1, which no item index
        // matches.
        mLineBreaks.Add(NumberItems - 1);
    }

    public void ClearLineBreaks()
    {
        mLineBreaks.Clear();
    }

    public void SetPaginated(bool v, bool scrollToChangePage = false)
    {
        mPaginated = v;
        // Dragging is turned off while paginated. Swipe page changes are enabled only when
        // pagination is also on.
        mAllowDragging = !mPaginated;
        mScrollToChangePage = mPaginated && scrollToChangePage;
    }

    // Sizes are not computed dynamically because scrollbar may or may not be allocated
    // Allow the client to set the dimension of the control.

    // Given a minimum visible bar, and min/max list size, figure out the total extents
    public Vector2 CreateSize(int numberRows, int numberColumns, Vector2 itemSize, Vector2 itemMargin)
    {
        // A non-positive row or column count yields a zero size.
        if (numberRows <= 0 || numberColumns <= 0)
        {
            return Vector2.zero;
        }

        Vector2 size = Vector2.zero;

        // Width is the items plus the gaps between them. For example, 3 columns of 100 with margin
        // 10 give 3*100 + 2*10 = 320. A vertical list then adds the scrollbar button width, and a
        // horizontal list adds its height.
        size.x = (numberColumns * itemSize.x) + ((numberColumns - 1) * itemMargin.x);
        size.y = (numberRows * itemSize.y) + ((numberRows - 1) * itemMargin.y);

        if (mScrollbar != null)
        {
            if (Orientation == Orientations.Vertical)
            {
                size.x += mScrollbar.ButtonSize.x;
            }
            else
            {
                size.y += mScrollbar.ButtonSize.y;
            }
        }

        return size;
    }

    // Given a maximum size and a minimum visible bar, figure out the # of cells that will fit
    public Vector2 CreateSize(Vector2 maximumSize, Vector2 itemSize, Vector2 itemMargin)
    {
        // The scrollbar's button thickness is taken out before fitting and added back at the end,
        // so the returned size includes it.
        if (mScrollbar != null)
        {
            if (Orientation == Orientations.Vertical)
            {
                maximumSize.x -= mScrollbar.ButtonSize.x;
            }
            else
            {
                maximumSize.y -= mScrollbar.ButtonSize.y;
            }
        }

        Vector2 defaultListSize = Vector2.zero;
        // Adds items while one more item still fits, comparing floored values. With maximum width
        // 330, items 100 and margin 10, the width goes 100, 210, 320, and the next test (420 >
        // 330) stops it. The margin is added only once the width is past zero, so there is one
        // fewer margin than items.
        while (Mathf.FloorToInt(defaultListSize.x + itemSize.x) <= Mathf.FloorToInt(maximumSize.x))
        {
            if (defaultListSize.x > Mathf.Epsilon)
            {
                defaultListSize.x += itemMargin.x;
            }
            defaultListSize.x += itemSize.x;
        }

        while (Mathf.FloorToInt(defaultListSize.y + itemSize.y) <= Mathf.FloorToInt(maximumSize.y))
        {
            if (defaultListSize.y > Mathf.Epsilon)
            {
                defaultListSize.y += itemMargin.y;
            }
            defaultListSize.y += itemSize.y;
        }

        if (mScrollbar != null)
        {
            if (Orientation == Orientations.Vertical)
            {
                defaultListSize.x += mScrollbar.ButtonSize.x;
            }
            else
            {
                defaultListSize.y += mScrollbar.ButtonSize.y;
            }
        }

        return defaultListSize;
    }

    /// <summary>
    /// Marks the sizes as set, then lets the base store them and re-dock the container before the
    /// scrollbar is resized.
    /// </summary>
    public override void UpdateSizes(Vector2 listSize, Vector2 defaultItemSize, Vector2 scrollbarSize)
    {
        mSizesSet = true;
        base.UpdateSizes(listSize, defaultItemSize, scrollbarSize);

        if (mScrollbar != null)
        {
            mScrollbar.UpdateSize(scrollbarSize);
        }
    }

    /// <summary>
    /// Rebuilds all layout state from scratch. Item and page offsets are cleared, page numbers are
    /// reassigned, NumberPages restarts at 1 and CurrentPage at 0, and at the end the container is
    /// docked at the computed extents.
    /// </summary>
    public override void LayoutListContents(bool layoutItems, bool layoutInColums = false)
    {
        mCollider.ExpandToFill(this);
        InitScrollPosition();

        // When layoutItems is true, each item lays out its own contents before being positioned.
        if (layoutItems)
        {
            for (int i = 0; i < mListItems.Count; i++)
            {
                mListItems[i].Layout();
            }
        }

        mLayoutOffsets.Clear();
        mPageOffsets.Clear();

        float rowHeight = 0.0f;
        float colWidth = 0.0f;

        // Offsets are in the container's top-left space: X grows to the right and Y goes negative
        // moving down.
        Vector2 layoutOffset = ItemInitPositionOffset;
        Vector2 extents = Vector2.zero;

        // The page size always equals the list size. CurrentPage is reset to 0 without scrolling
        // there.
        PageSize = mDefaultListSize;
        NumberPages = 1;
        CurrentPage = 0;

        // Position each item
        // Add an offset for each page
        // This should work for scroll up, scroll down, scroll left, scroll right, and paginated scroll up/down/left/right
        //  X | > | >> | >>> | V (has paragraphs)
        //  < | X | > | >> | >>>
        // << | < | X | >   | 
        //              >>  | 
        // >>> | << | <   | X |

        mPageOffsets.Add(layoutOffset);
        // Column mode stacks items downward and wraps to a new column. The other branch fills rows
        // left to right and wraps downward.
        if (layoutInColums)
        {
            for (int i = 0; i < mListItems.Count; i++)
            {
                var node = mListItems[i];
                var itemSize = node.ItemSize;

                // Do dynamic layout
                node.DockInside(mNodeToScroll, InnerDock.TopLeft, itemSize, layoutOffset);
                // Each item gets the page that is open when it is placed, so page numbers follow
                // list order.
                node.PageNumber = NumberPages - 1; // Assumes adding items in sequential order!
                mLayoutOffsets.Add(layoutOffset);

                // Calculate offset for next item
                layoutOffset.y -= itemSize.y;

                // Calculate extents
                if (layoutOffset.y > extents.y)
                {
                    extents.y = layoutOffset.y;
                }

                if (itemSize.x > colWidth)
                {
                    colWidth = itemSize.x;
                }

                if (layoutOffset.x + colWidth > extents.x)
                {
                    extents.x = layoutOffset.x + colWidth;
                }

                // Wrapping is decided by looking ahead at the next item's size; the last item
                // never wraps.
                if (i < mListItems.Count - 1)
                {
                    float nextItemWidth = mListItems[i + 1].ItemSize.x;
                    float nextItemHeight = mListItems[i + 1].ItemSize.y;

                    float pageOffsetX = mPageOffsets[NumberPages - 1].x;
                    float pageOffsetY = mPageOffsets[NumberPages - 1].y;

                    // The next item overflows when its bottom would fall below the page top minus
                    // the list height. For example, with page top 0, list height 300, current
                    // offset -220, margin 10 and next item 100, the test gives -220 - 10 - 100 =
                    // -330 < -300, so it wraps.
                    if (layoutOffset.y - ItemMargin.y - nextItemHeight < pageOffsetY - mDefaultListSize.y)
                    {
                        // Next item will go off the current page
                        if (Orientation == Orientations.Vertical)
                        {
                            // A vertical paginated list opens a new page when the next column
                            // would not fit in the list width. Pages stack downward at multiples
                            // of the list height, so with height 300, page 3 starts at y = -600.
                            if (Paginated && layoutOffset.x + itemSize.x + ItemMargin.x + nextItemWidth > mDefaultListSize.x)
                            {
                                // Next item will go outside of the paginated bounds to the right
                                NumberPages++;

                                layoutOffset.x = 0.0f;
                                layoutOffset.y = -mDefaultListSize.y * (NumberPages - 1);
                                mPageOffsets.Add(layoutOffset);
                                pageOffsetX = layoutOffset.x;

                                colWidth = 0;
                            }
                            else
                            {
                                // Bootstrap a new row, using the next item size
                                layoutOffset.x += colWidth; // Here is where item margin...
                                // Together with the line above, this starts a new column to the
                                // right of the widest item so far, back at the page top. No margin
                                // is added between these columns.
                                layoutOffset.y = pageOffsetY;
                                colWidth = 0.0f;
                            }
                        }
                        else
                        {
                            // For horizontal lists, pagination opens a new page at the next
                            // multiple of the list width, so with width 300, page 2 starts at x =
                            // 300. Otherwise a new column starts at y = 0.
                            if (Paginated)
                            {
                                if (layoutOffset.x + itemSize.x + ItemMargin.x + nextItemWidth > pageOffsetX + mDefaultListSize.x)
                                {
                                    NumberPages++;

                                    layoutOffset.x = mDefaultListSize.x * (NumberPages - 1);
                                    layoutOffset.y = 0.0f;
                                    mPageOffsets.Add(layoutOffset);
                                    pageOffsetX = layoutOffset.x;
                                    colWidth = 0;
                                }
                                else
                                {
                                    layoutOffset.x += colWidth;
                                    layoutOffset.y = 0.0f;
                                    colWidth = 0.0f;
                                }
                            }
                            else if (mLineBreaks.Contains(i))
                            {
                                layoutOffset.x += colWidth;
                                layoutOffset.y = 0.0f;
                                colWidth = 0.0f;
                            }
                            else
                            {
                                // Without pagination or a line break, the next column is offset by
                                // ItemMargin.x as well as the column width. The line-break branch
                                // above leaves that margin out.
                                layoutOffset.x += ItemMargin.x + colWidth;
                                layoutOffset.y = 0.0f;
                                colWidth = 0.0f;
                            }
                        }
                    }
                    else
                    {
                        // Still room to fit more rows
                        if (mLineBreaks.Contains(i))
                        {
                            // A line break ends the column early even though space remains, and
                            // returns to the page top.
                            layoutOffset.x += colWidth;
                            layoutOffset.y = pageOffsetY;
                            colWidth = 0.0f;
                        }
                        else
                        {
                            // Otherwise the next item goes one margin below the current one.
                            layoutOffset.y -= ItemMargin.y;
                        }
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < mListItems.Count; i++)
            {
                var node = mListItems[i];
                var itemSize = node.ItemSize;

                // Do dynamic layout
                node.DockInside(mNodeToScroll, InnerDock.TopLeft, itemSize, layoutOffset);
                node.PageNumber = NumberPages - 1; // Assumes adding items in sequential order!
                mLayoutOffsets.Add(layoutOffset);

                // Calculate offset for next item
                layoutOffset.x += itemSize.x;
                if (layoutOffset.x > extents.x)
                {
                    extents.x = layoutOffset.x;
                }

                if (itemSize.y > rowHeight)
                {
                    rowHeight = itemSize.y;
                }

                // extents.y tracks the lowest item bottom reached so far, as a negative value.
                if (layoutOffset.y - rowHeight < extents.y)
                {
                    extents.y = layoutOffset.y - rowHeight;
                }

                if (i < mListItems.Count - 1)
                {
                    float nextItemWidth = mListItems[i + 1].ItemSize.x;
                    float nextItemHeight = mListItems[i + 1].ItemSize.y;

                    float pageOffsetX = mPageOffsets[NumberPages - 1].x;
                    float pageOffsetY = mPageOffsets[NumberPages - 1].y;

                    // A row wraps when the next item's right edge plus margin would pass the
                    // page's right edge. For example, with the page at x 0, width 300, offset 210,
                    // margin 10 and next item 100, the test gives 320 > 300, so the row wraps.
                    if (layoutOffset.x + ItemMargin.x + nextItemWidth > pageOffsetX + mDefaultListSize.x)
                    {
                        // Next item will go off the current page
                        if (Orientation == Orientations.Vertical)
                        {
                            // Measures how far below the page top the next row's bottom would
                            // land. If the list is paginated and that passes the list height, a
                            // new page starts below. Otherwise a new row starts one margin plus
                            // the tallest item's height lower.
                            float next = layoutOffset.y - pageOffsetY;
                            next -= itemSize.y + ItemMargin.y + nextItemHeight;
                            if (Paginated && next < -mDefaultListSize.y)
                            {
                                // Next item will go outside of the paginated bounds to the right
                                NumberPages++;

                                layoutOffset.x = 0.0f;
                                layoutOffset.y = -mDefaultListSize.y * (NumberPages - 1);
                                mPageOffsets.Add(layoutOffset);
                                pageOffsetX = layoutOffset.x;
                                rowHeight = 0;
                            }
                            else
                            {
                                // Bootstrap a new row, using the next item size
                                layoutOffset.x = pageOffsetX; // Here is where item margin...
                                layoutOffset.y -= ItemMargin.y + rowHeight;
                                rowHeight = 0;
                            }

                        }
                        else
                        {
                            // set up for the next column
                            // check that item at this position dows not overlap any other items
                            if (Paginated)
                            {
                                // For horizontal paginated rows, a new page opens to the right at
                                // the next multiple of the list width when another row would not
                                // fit the list height. Otherwise the row wraps within the page.
                                if (layoutOffset.y - itemSize.y - ItemMargin.y - nextItemHeight < -mDefaultListSize.y)
                                {
                                    NumberPages++;

                                    layoutOffset.x = mDefaultListSize.x * (NumberPages - 1);
                                    layoutOffset.y = 0.0f;
                                    mPageOffsets.Add(layoutOffset);
                                    pageOffsetX = layoutOffset.x;

                                    rowHeight = 0;
                                }
                                else
                                {
                                    layoutOffset.x = pageOffsetX;
                                    layoutOffset.y -= ItemMargin.y + rowHeight;
                                    rowHeight = 0;
                                }
                            }
                            else if (mLineBreaks.Contains(i))
                            {
                                // A line break in a non-paginated horizontal list returns to x = 0
                                // rather than to the page offset.
                                layoutOffset.x = 0;
                                layoutOffset.y -= ItemMargin.y + rowHeight;
                                rowHeight = 0;
                            }
                            else
                            {
                                // Without a break the row keeps growing along X. Non-paginated
                                // horizontal rows therefore wrap only at line breaks.
                                layoutOffset.x += ItemMargin.x;
                            }
                        }
                    }
                    else
                    {
                        if (mLineBreaks.Contains(i))
                        {
                            layoutOffset.x = pageOffsetX;
                            layoutOffset.y -= ItemMargin.y + rowHeight;
                            rowHeight = 0;
                        }
                        else
                        {
                            layoutOffset.x += ItemMargin.x;
                        }
                    }
                }
            }
        }

        // Paginated lists size their extents to whole pages. Otherwise the measured content is
        // used, padded up to the list size when scrolling while the content fits is disabled or
        // allowed only against tension.
        if (Orientation == Orientations.Vertical)
        {
            if (Paginated)
            {
                extents.x = mDefaultListSize.x;
                // For example, 3 pages of height 300 with margin 10 give 3*300 + (10*3 - 1) = 929.
                extents.y = NumberPages * mDefaultListSize.y + ((ItemMargin.y * NumberPages) - 1.0f);
            }
            else
            {
                // Correct vertical extents from negative Y to positive height
                extents.y = -(layoutOffset.y - rowHeight);
                if (extents.x < mDefaultListSize.x)
                {
                    if (!CanScrollWhenWidthFits || CanScrollAgainstTensionWhenWidthFits)
                    {
                        extents.x = mDefaultListSize.x;
                    }
                }

                if (extents.y < mDefaultListSize.y)
                {
                    if (!CanScrollWhenHeightFits || CanScrollAgainstTensionWhenHeightFits)
                    {
                        extents.y = mDefaultListSize.y;
                    }
                }
            }
        }
        else
        {
            if (Paginated)
            {
                // For example, 2 pages of width 300 with margin 10 give 600 + 19 = 619.
                extents.x = NumberPages * mDefaultListSize.x + ((ItemMargin.x * NumberPages) - 1.0f);
                extents.y = mDefaultListSize.y;
            }
            else
            {
                if (extents.x < mDefaultListSize.x)
                {
                    if (!CanScrollWhenWidthFits || CanScrollAgainstTensionWhenWidthFits)
                    {
                        extents.x = mDefaultListSize.x;
                    }
                }

                if (extents.y < mDefaultListSize.y)
                {
                    if (!CanScrollWhenHeightFits || CanScrollAgainstTensionWhenHeightFits)
                    {
                        extents.y = mDefaultListSize.y;
                    }
                }
            }
        }

        // The container's size becomes the scrollable extents, docked at the list's top-left.
        mNodeToScroll.DockInside(this, InnerDock.TopLeft, extents);

        // The scrollbar docks on the right for vertical lists and at the bottom for horizontal
        // ones, at the size given to UpdateSizes.
        if (mScrollbar != null)
        {
            mScrollbar.Layout();
            if (IsVertical)
            {
                mScrollbar.DockInside(this, InnerDock.Right, mScrollbarSize);
            }
            else
            {
                mScrollbar.DockInside(this, InnerDock.Bottom, mScrollbarSize);
            }
        }

        MarkDirtyRecursive();
    }


    // Return -1 if not found
    public int GetFirstItemIndexOnPage(int pageNumber)
    {
        // Scans in list order. Page numbers come from the last layout, and items that were never
        // laid out keep -1.
        for (int i = 0; i < mListItems.Count; i++)
        {
            if (mListItems[i].PageNumber == pageNumber)
            {
                return i;
            }
        }

        return -1;
    }

    // Return false if invalid, true if found valid min/max
    protected bool GetMinMaxItemIndex(int index, out Vector2 min, out Vector2 max)
    {
        min = Vector2.zero;
        max = Vector2.zero;

        // Fails for indices not covered by both the item list and the recorded offsets, such as
        // items added after the last layout.
        if (index < 0 || index >= mLayoutOffsets.Count || index >= mListItems.Count)
        {
            return false;
        }

        // Do horizontal calculations
        min.x = mLayoutOffsets[index].x;
        max.x = min.x + mListItems[index].ItemSize.x;

        // Do vertical calculations
        // Swap these due to Futile using positives for Y rather than the negative layout we typically use
        min.y = mLayoutOffsets[index].y;
        // max.y lies below min.y. An item at y -200 with height 100 gives min.y -200 and max.y
        // -300.
        max.y = min.y - mListItems[index].ItemSize.y;

        return true;
    }

    public void ScrollIndexToLeft(int index)
    {
        StopMovement();
        // Need to resize since Reindex occurs on resize.
        mNodeToScroll.ResizeConstraintsInGraph();

        Vector2 min;
        Vector2 max;

        // An invalid index falls back to page 0, which does nothing unless the list is paginated.
        // Otherwise the view jumps, without animation, so the item's left edge sits at the start
        // of the scroll range and Y is at its minimum.
        if (GetItem(index) == null)
        {
            ScrollToPage(0, false);
            return;
        }

        if (!GetMinMaxItemIndex(index, out min, out max))
        {
            return;
        }

        // The scroll position is the negated sum of the minimum scroll X and the item's left
        // offset.
        float newX = GetMinScrollX() + min.x;
        SetScrollPositionInternal(-newX, GetMinScrollY());
        StopMovement();
    }

    public override void ScrollToIndex(int index, bool animate, bool centered)
    {
        if (mNodeToScroll == null)
        {
            return;
        }

        if (GetItem(index) == null)
        {
            ScrollToPage(0, animate);
            return;
        }

        // In a paginated list, any laid-out item scrolls to its whole page instead of to the
        // item's own box.
        if (Paginated && GetItem(index).PageNumber >= 0)
        {
            ScrollToPage(GetItem(index).PageNumber, animate);
            return;
        }

        Vector2 min;
        Vector2 max;

        if (!GetMinMaxItemIndex(index, out min, out max))
        {
            return;
        }

        // Need to invert the Y to match our top down display paradigm
        min.y = -min.y;
        max.y = -max.y;

        // Subtract half of size of list to get the "center point"
        var offset = new Vector2(mNodeToScroll.Width * 0.5f, mNodeToScroll.Height * 0.5f);
        // The item box is moved into the coordinates passed to ScrollToBox. With a container 600
        // wide, an item at x 400 with width 100 gives min.x 100 and max.x 200.
        min -= offset;
        max -= offset;

        ScrollToBox(min, max, animate, centered);
    }

    public void ScrollToPage(int pageNumber, bool animate)
    {
        // Ignored unless paginated, for out-of-range pages, and before the container exists.
        // CurrentPage is updated before scrolling.
        if (!Paginated)
        {
            return;
        }

        if (pageNumber < 0 || pageNumber >= NumberPages)
        {
            return;
        }

        if (mNodeToScroll == null)
        {
            return;
        }

        this.CurrentPage = pageNumber;

        var min = mPageOffsets[pageNumber];
        // The page box spans one page size from the page's start offset, going down in Y.
        var max = new Vector2(min.x + this.PageSize.x, min.y - this.PageSize.y);

        // Need to invert the Y to match our top down display paradigm
        min.y = -min.y;
        max.y = -max.y;

        // Subtract half of size of list to get the "center point"
        var offset = new Vector2(mNodeToScroll.Width * 0.5f, mNodeToScroll.Height * 0.5f);
        min -= offset;
        max -= offset;

        // Pre-load items on the newly visible page
        ScrollToBox(min, max, animate, false);
        // After scrolling, every unallocated item on the new page is allocated, laid out and
        // marked dirty. Its root-motion parent is chosen by ItemsUseScrollNodeAsRootMotionParent.
        for (int i = 0; i < mListItems.Count; i++)
        {
            if (mListItems[i].PageNumber != CurrentPage)
            {
                continue;
            }
            if (mListItems[i].IsAllocated)
            {
                continue;
            }
            mListItems[i].Allocate();
            mListItems[i].Layout();
            mListItems[i].MarkDirtyRecursive();
            if (ItemsUseScrollNodeAsRootMotionParent)
            {
                mListItems[i].SetRootMotionRecursive(mNodeToScroll);
            }
            else
            {
                mListItems[i].SetRootMotionRecursiveThisAsRoot();
            }

        }
        mNodeToScroll.SetMatrixDirty();

    }

    /// <summary>
    /// Allocates at most one item per call: the first unallocated item within one page of the
    /// current page. The current page itself is skipped, since ScrollToPage loads it. The base
    /// preload then runs.
    /// </summary>
    protected override void DoOnePreload()
    {
        int preloadRangeMax = 1;
        int rangeToCurrentPage = 0;
        // Pre-load items on the close visible pages
        for (int i = 0; i < mListItems.Count; i++)
        {
            if (mListItems[i].PageNumber == CurrentPage)
            {
                continue;
            }
            if (mListItems[i].IsAllocated)
            {
                continue;
            }
            rangeToCurrentPage = mListItems[i].PageNumber - CurrentPage;
            if (Mathf.Abs(rangeToCurrentPage) > preloadRangeMax)
            {
                continue;
            }
            mListItems[i].Allocate();
            mListItems[i].Layout();
            mListItems[i].MarkDirtyRecursive();
            mListItems[i].PrimeAtlasRecursive();
            break;
        }
        base.DoOnePreload();
    }

    /// <summary>
    /// Releases allocated items three or more pages from the current one, up to count of them in
    /// list order, then passes the same count to the base. With current page 1, items on pages 4
    /// and beyond are released while pages 0 to 3 stay. A count of zero or less still releases one
    /// item.
    /// </summary>
    protected override void DoDeallocation(int count)
    {
        int countBudget = count;
        int edgeRangeToDeallocate = 3;
        int rangeToCurrentPage = 0;
        // Release items on pages far from the current page
        for (int i = 0; i < mListItems.Count; i++)
        {
            if (!mListItems[i].IsAllocated)
            {
                continue;
            }

            rangeToCurrentPage = mListItems[i].PageNumber - CurrentPage;
            if (Mathf.Abs(rangeToCurrentPage) < edgeRangeToDeallocate)
            {
                continue;
            }
            mListItems[i].Deallocate();
            countBudget--;
            if (countBudget <= 0)
                break;
            continue;
        }
        base.DoDeallocation(count);
    }

    /// <summary>
    /// Does nothing on the first page. ScrollToPage also ignores the call when the list is not
    /// paginated.
    /// </summary>
    public void ScrollToPreviousPage(bool animate)
    {
        if (CurrentPage > 0)
        {
            ScrollToPage(CurrentPage - 1, animate);
        }
    }

    public void ScrollToNextPage(bool animate)
    {
        if (CurrentPage < NumberPages - 1)
        {
            ScrollToPage(CurrentPage + 1, animate);
        }
    }

    /// <summary>
    /// Paginated lists step a whole page. Other lists scroll by half the default item height, so 40
    /// for items 80 high.
    /// </summary>
    public override void ScrollUpButton(bool animate)
    {
        if (Paginated)
        {
            ScrollToPreviousPage(animate);
        }
        else
        {
            ScrollUp(mDefaultListItemSize.y / 2.0f, animate);
        }
    }

    public override void ScrollDownButton(bool animate)
    {
        if (Paginated)
        {
            ScrollToNextPage(animate);
        }
        else
        {
            ScrollDown(mDefaultListItemSize.y / 2.0f, animate);
        }
    }

    /// <summary>
    /// Same rule as the up and down buttons, but along X, using half the default item width.
    /// </summary>
    public override void ScrollLeftButton(bool animate)
    {
        if (Paginated)
        {
            ScrollToPreviousPage(animate);
        }
        else
        {
            ScrollLeft(mDefaultListItemSize.x / 2.0f, animate);
        }
    }
    public override void ScrollRightButton(bool animate)
    {
        if (Paginated)
        {
            ScrollToNextPage(animate);
        }
        else
        {
            ScrollRight(mDefaultListItemSize.x / 2.0f, animate);
        }
    }

    /// <summary>
    /// Remembers where the touch began so HandleTapMove can measure the swipe, and resets the
    /// per-touch page flag.
    /// </summary>
    protected override void HandleTapStart(FUICollider collider, FTouch touch)
    {
        base.HandleTapStart(collider, touch);
        if (!mScrollToChangePage)
        {
            return;
        }

        mPageChangedThisTouch = false;
        mTapStartPos = touch.Position;
    }

    protected override void HandleTapMove(FUICollider collider, FTouch touch)
    {
        if (mScrollToChangePage)
        {
            if (!mPageChangedThisTouch)
            {
                // A negative Y delta on vertical lists, or a positive X delta on horizontal lists,
                // goes to the previous page. Anything else, including zero, goes to the next page.
                // The base move handling still runs afterwards.
                Vector2 delta = touch.Position - mTapStartPos;
                if (delta.magnitude > DragThreshold)
                {
                    if ((IsVertical ? -delta.y : delta.x) > 0)
                    {
                        ScrollToPreviousPage(true);
                    }
                    else
                    {
                        ScrollToNextPage(true);
                    }
                    mPageChangedThisTouch = true;
                }
            }
        }
        base.HandleTapMove(collider, touch);
    }

    protected override void HandleTapEnd(FUICollider collider, FTouch touch)
    {
        // Once a swipe has changed the page, the base tap-end handling is skipped for that touch.
        if (mScrollToChangePage && mPageChangedThisTouch)
        {
            return;
        }
        base.HandleTapEnd(collider, touch);
    }

    public override void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e)
    {
        if (e == null)
        {
            return;
        }

        // Wheel events are consumed only while the collider is touchable. Up maps to up or left
        // and down maps to down or right, depending on orientation.
        var touchable = FInputManager.Instance.IsColliderTouchable(Collider, false);

        if (touchable && e.ConsumeMatchingScrollWheelEvent(this, FScrollWheelEvent.Dir.Up))
        {
            // The up and down actions are one-shot: each is cleared after it runs once.
            if (ScrollUpAction != null)
            {
                ScrollUpAction();
                ScrollUpAction = null;
            }
            if (Orientation == Orientations.Vertical)
            {
                ScrollUpButton(true);
            }
            else
            {
                ScrollLeftButton(true);
            }
            return;
        }
        else if (touchable && e.ConsumeMatchingScrollWheelEvent(this, FScrollWheelEvent.Dir.Down))
        {
            if (ScrollDownAction != null)
            {
                ScrollDownAction();
                ScrollDownAction = null;
            }
            if (Orientation == Orientations.Vertical)
            {
                ScrollDownButton(true);
            }
            else
            {
                ScrollRightButton(true);
            }
            return;
        }
    }


    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        if (mScrollbar != null)
        {
            // Scrollbars without the mobile style are always shown. Mobile-style ones show only
            // while dragging, or while the glide speed along the scroll axis is above 0.1.
            mScrollbar.ShouldBeVisible = !mScrollbar.MobileScrollbarStyle ||
                (mDragging || Mathf.Abs(IsVertical ? mVelocity.y : mVelocity.x) > cBeginFadeoutMinGlideVelocity);
        }
    }
}
