/*
 * A list item that wraps a button. It forwards the list's container collider to the button's
 * collider, reports mouse-over from that collider, and on selection swaps the button background
 * and shows an optional selection sprite. The button, visual and background names are only read
 * here; they start null or empty.
 */
using System;
using UnityEngine;

public class FUIScrollListItemButton : FUIScrollListItem
{
    public static Vector2 cNewTextSize = new Vector2(72.0f, 40.0f);

    protected FUIButton mButton;
    protected FNode mVisual;
    protected Action<int, FTouch> mButtonAction;

    protected bool mSelected;
    protected FSprite mSelectionBackground;

    protected int mIndex = -1;
    protected Vector2 mVisualSize = Vector2.zero;
    protected Vector2 mMargin = Vector2.zero;

    protected string mBackground = string.Empty;
    protected string mSelectedBackground = string.Empty;

    public FUIScrollListItemButton(string name)
    {
        Name = name;
    }

    public int Index { get { return mIndex; } }
    /// <summary>
    /// Requires mButton to be set, since the getter reads its collider without a null check.
    /// </summary>
    public FUICollider Collider { get { return mButton.Collider; } }

    public override void SetParentContainerCollider(FUICollider parentCollider) {
        if (mButton != null && mButton.Collider != null) {
            mButton.Collider.SetParentContainerCollider(parentCollider);
        }
        return;
    }

    public override void Layout()
    {
        // Called when entire ScrollList is layed out.
        // Base class does nothing, derived class like FUIScrollListItemButton layout visual element.
    }

    public override void Select(bool v, bool force = false)
    {
        if (mButton == null)
        {
            return;
        }
        // A repeat call with the same state is ignored unless force is set. Deselecting, or
        // selecting with no selected background, falls back to the normal background when one is
        // set.
        if (v == mSelected && !force)
        {
            return;
        }
        if (v && !string.IsNullOrEmpty(mSelectedBackground))
        {
            mButton.SetBackground(mSelectedBackground);
        }
        else if (!string.IsNullOrEmpty(mBackground))
        {
            mButton.SetBackground(mBackground);
        }

        mSelected = v;

        if (mSelectionBackground != null)
        {
            mSelectionBackground.Visible = mSelected;
        }
        MarkDirtyRecursive();
    }

    public override bool IsMouseOver(Vector2 mousePos)
    {
        // Returns false when there is no button.
        if (mButton != null && mButton.Collider.ContainsPoint(mousePos))
        {
            return true;
        }
        return false;
    }
}
