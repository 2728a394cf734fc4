/*
 * Abstract base for scrolling lists built on FScrollNode. It keeps the ordered list of items and
 * parents each added item under a container node that the constructor creates. Zoom is locked at
 * scale 1 and the collider is sized to fill the list. Sizes come in through the constructor or
 * UpdateSizes, which also re-dock the container centered at the list size and reset the deselect
 * distance to half the smaller side. During a drag, HandleTapMove compares how far the container
 * has moved since the drag began against that distance and raises the deselect callback once it is
 * passed. Layout and button or index scrolling are left to subclasses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class FUIScrollList : FScrollNode
{
    /// <summary>
    /// Items in display order. AddItem and InsertItem keep duplicates out, and each entry is also a
    /// child of mNodeToScroll.
    /// </summary>
    protected List<FUIScrollListItem> mListItems = new List<FUIScrollListItem>();
    protected Vector2 mDefaultListSize = Vector2.zero;
    protected Vector2 mDefaultListItemSize = Vector2.zero;
    protected Vector2 mScrollbarSize = Vector2.zero;

    public const float cBeginFadeoutMinGlideVelocity = 0.1f;

    public FUIScrollList(string name, Vector2 defaultListSize, Vector2 defaultListItemSize) : base(name)
    {
        CanZoom = false;
        MinZoomScale = 1.0f;
        MaxZoomScale = 1.0f;

        // Half the smaller side. For a 300x200 list this is 100, so the container must move more
        // than 100 units from its drag start before deselect fires.
        DeselectDistance = Mathf.Min(defaultListSize.x, defaultListSize.y) / 2.0f;

        mDefaultListSize = defaultListSize;
        mDefaultListItemSize = defaultListItemSize;

        mCollider.SetParent(this, false);
        mCollider.ExpandToFill(this);

        // The container holds every item and is what scrolling moves. It starts docked at the
        // center with the default list size.
        mNodeToScroll = new FDimNode(Name + "ListContainer");
        mNodeToScroll.SetParent(this, false);
        mNodeToScroll.DockInside(this, InnerDock.Center, defaultListSize);

        ButtonScrollIncrement = Vector2.zero;
        ItemMargin = Vector2.zero;
    }

    // Accessor for node to match accessor for containing list
    public List<FUIScrollListItem> ListItems { get { return mListItems; } }
    public int NumberItems { get { return mListItems.Count; } }

    public Vector2 DefaultListItemSize { get { return mDefaultListItemSize; } }
    public Vector2 ScrollbarSize { get { return mScrollbarSize; } }
    public Vector2 ItemMargin { get; set; }
    public Vector2 ButtonScrollIncrement { get; set; }

    // On mobile, may not scroll at all by the time we try to de-select
    // Press and hold (vs. drag) still selects item.
    public float DeselectDistance { get; set; }
    /// <summary>
    /// Deselect callback. HandleTapMove raises it while a touch is active once the drag distance
    /// passes DeselectDistance.
    /// </summary>
    protected event System.Action mSignalDeselect;

    public void UpdateSizes(Vector2 defaultListSize, Vector2 defaultListItemSize)
    {
        // Keeps the current scrollbar size when only the list and item sizes change.
        UpdateSizes(defaultListSize, defaultListItemSize, mScrollbarSize);
    }

    public virtual void UpdateSizes(Vector2 defaultListSize, Vector2 defaultListItemSize, Vector2 scrollbarSize)
    {
        DeselectDistance = Mathf.Min(defaultListSize.x, defaultListSize.y) / 2.0f;

        mDefaultListSize = defaultListSize;
        mDefaultListItemSize = defaultListItemSize;
        mScrollbarSize = scrollbarSize;

        // The null check keeps this callable even when no container has been created.
        if (mNodeToScroll != null)
        {
            mNodeToScroll.DockInside(this, InnerDock.Center, mDefaultListSize);
        }
    }

    protected override void HandleTapMove(FUICollider collider, FTouch touch)
    {
        base.HandleTapMove(collider, touch);

        if (mTouchStarted && mSignalDeselect != null)
        {
            // Squared distances are compared, so no square root is needed. With DeselectDistance
            // 100 the threshold is 10000, and a move of (80, 70) gives 6400 + 4900 = 11300, which
            // fires. It fires on every move event past the threshold, not only the first.
            var od = mNodeToScroll.Position - mDragStartScrollPos;
            float d = od.sqrMagnitude;
            float td = DeselectDistance * DeselectDistance;

            if (d > td)
            {
                mSignalDeselect();
            }
        }
    }

    /// <summary>
    /// Removing before adding keeps the same delegate from being registered twice, so repeated
    /// calls do not multiply invocations.
    /// </summary>
    public void AddSignalDeselect(System.Action d, float distance = 0.0f)
    {
        this.mSignalDeselect -= d;
        this.mSignalDeselect += d;

        // The distance always replaces DeselectDistance. With the default of zero, any nonzero
        // drag triggers deselect because the test is d > 0.
        DeselectDistance = distance;
    }

    // This ensures that the list can properly use both clipping and scrollbars
    public override void SelfResizeExtents()
    {
        // The scroll position is saved and restored around the base recomputation of extents, so
        // the view stays where it was.
        var sp = ScrollPosition;
        base.SelfResizeExtents();
        SetScrollPositionInternal(sp, false);
    }

    /// <summary>
    /// Out-of-range indices, negatives included, return null instead of throwing.
    /// </summary>
    public FUIScrollListItem GetItem(int index)
    {
        if (index >= 0 && index < mListItems.Count)
        {
            return mListItems[index];
        }
        return null;
    }

    public bool AddItem(FUIScrollListItem node)
    {
        // Fails without any change when the node is null, the container is missing, or the node is
        // already in the list.
        if (node == null || mNodeToScroll == null)
        {
            return false;
        }
        if (mListItems.Contains(node))
        {
            return false;
        }

        mListItems.Add(node);
        // The item is reparented under the scrolling container and told which list owns it.
        // GetItemSize uses that list to fall back to the default item size.
        node.SetParent(mNodeToScroll, false);
        node.List = this;
        node.MarkDirtyRecursive();
        // Unless items use the scroll node as their root-motion parent, each item becomes its own
        // root-motion root.
        if (!ItemsUseScrollNodeAsRootMotionParent)
        {
            node.SetRootMotionRecursiveThisAsRoot();
        }
        node.SetParentContainerCollider(Collider);
        return true;
    }

    public bool InsertItem(int index, FUIScrollListItem node)
    {
        if (node == null || mNodeToScroll == null)
        {
            return false;
        }
        if (mListItems.Contains(node))
        {
            return false;
        }
        // Unlike GetItem, there is no range check on index here. List.Insert throws
        // ArgumentOutOfRangeException for a negative index or one greater than the count.
        mListItems.Insert(index, node);
        node.SetParent(mNodeToScroll, false);
        node.List = this;
        node.MarkDirtyRecursive();
        if (!ItemsUseScrollNodeAsRootMotionParent)
        {
            node.SetRootMotionRecursiveThisAsRoot();
        }

        node.SetParentContainerCollider(Collider);
        return true;
    }

    /// <summary>
    /// Either fully cleans up each node, or only detaches it and removes its constraints. In both
    /// cases the list is emptied afterwards.
    /// </summary>
    public void RemoveItems(bool fullCleanUpNodes = true)
    {
        for (int i = 0; i < mListItems.Count; i++)
        {
            var node = mListItems[i] as FNode;
            if (fullCleanUpNodes)
            {
                FNode.Cleanup(node);
            }
            else
            {
                node.Unparent();
                node.RemoveConstraints();
            }
        }
        mListItems.Clear();
    }

    public FUIScrollListItem GetHoverItem()
    {
        // Returns the first item, in list order, whose IsMouseOver accepts the mouse position, and
        // only when the mouse is inside the list's collider. Otherwise it returns null.
        var mouse = Futile.GetMousePosition();
        FUIScrollListItem node = null;
        if (mCollider.ContainsPoint(mouse))
        {
            for (int i = 0; i < mListItems.Count; i++)
            {
                if (mListItems[i].IsMouseOver(mouse))
                {
                    node = mListItems[i];
                    break;
                }
            }
        }
        return node;
    }

    // All derived classes are required to implement these:
    public abstract void LayoutListContents(bool layoutItems, bool layoutInColums = false);

    public abstract void ScrollToIndex(int index, bool animate, bool centered);

    public abstract void ScrollUpButton(bool animate);
    public abstract void ScrollDownButton(bool animate);
    public abstract void ScrollLeftButton(bool animate);
    public abstract void ScrollRightButton(bool animate);
}
