/*
 * Abstract base for list items. An item reports the custom size set through ItemSize or
 * SetCustomItemSize; failing that, its owning list's default item size; or (1, 1) when it has no
 * list. The list assigns List when the item is added and PageNumber during layout, and PageNumber
 * stays -1 until then.
 */
using UnityEngine;

public abstract class FUIScrollListItem : FNode
{
    protected Vector2 mCustomItemSize;
    protected bool mHasCustomItemSize;

    public FUIScrollListItem()
    {
        List = null;
        mCustomItemSize = new Vector2(0.0f, 0.0f);
        mHasCustomItemSize = false;
        PageNumber = -1;
    }

    public bool HasCustomItemSize { get { return mHasCustomItemSize; } }
    public bool HasDefaultItemSize { get { return !mHasCustomItemSize; } }

    public FUIScrollList List { get; set; }
    public Vector2 ItemSize { get { return GetItemSize(); } set { SetCustomItemSize(value); } }

    public int PageNumber { get; set; }
    /// <summary>
    /// Defaults to true. Page preloading skips such items, and far-page deallocation only calls the
    /// empty default Deallocate on them.
    /// </summary>
    public virtual bool IsAllocated { get { return true; } }

    public Vector2 GetItemSize()
    {
        if (mHasCustomItemSize)
        {
            return mCustomItemSize;
        }

        if (List != null)
        {
            return List.DefaultListItemSize;
        }

        return Vector2.one;
    }

    public Vector2 GetDefaultItemSize()
    {
        if (List != null)
        {
            return List.DefaultListItemSize;
        }

        return Vector2.one;
    }

    public virtual void SetCustomItemSize(Vector2 v)
    {
        mCustomItemSize = v;
        mHasCustomItemSize = true;
    }

    public virtual void RemoveCustomItemSize()
    {
        // Only clears the flag. The old custom size is kept but ignored.
        mHasCustomItemSize = false;
    }

    public abstract void Layout();
    public virtual void Allocate() { }
    public virtual void Deallocate() { }

    public virtual void Select(bool v, bool force = false) { }
    public abstract void SetParentContainerCollider(FUICollider parentCollider);

    public virtual bool IsMouseOver() { return false; }
    public virtual bool IsMouseOver(Vector2 mousePos) { return false; }
}
