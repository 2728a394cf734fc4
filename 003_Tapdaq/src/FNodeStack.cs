/*
 * Keeps an ordered list of child nodes, each with a requested size and offset, and places them
 * relative to the container whenever SelfResizeExtents runs. SetMode picks one layout routine and
 * stores it in a delegate. StackChild, the update methods and ClearStack change the list and call
 * MarkDirtyRecursive so that the next resize pass runs that routine again. Linear modes chain each
 * node to the one before it, centered modes first compute half the run length so the run straddles
 * the center, and fanned modes place nodes along a rotated arc. List order is stacking order and
 * must match the actual children.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-child layout record that is read on every layout pass. Because it is a class, the update
/// methods change the stored entry in place through the list reference. Alignment is copied from
/// the stack's Alignment when the child is added.
/// </summary>
public class FStackEntry
{
    public FNode Node;
    public FNode.Sides Alignment;
    public Vector2 Size;
    public Vector2 Offset;

    public FStackEntry (FNode node, FNode.Sides alignment, Vector2 size, Vector2 offset)
    {
        Node = node;
        Alignment = alignment;
        Size = size;
        Offset = offset;
    }
}

/// <summary>
/// Because things are so dynamic inside of a stack, it doesn't make sense to have offsets; they're certain to be overwritten
/// </summary>
public class FNodeStack : FDimNode
{
    /// <summary>
    /// Index 0 is the top or left end of the stack, while the modes that walk in reverse put the
    /// last entry against the bottom or right edge.
    /// </summary>
    protected List<FStackEntry> mStackEntries = new List<FStackEntry>();
    protected Modes mMode = Modes.FromTop;
    protected FNode.Sides mAlignment = FNode.Sides.CenterX;

    /// <summary>
    /// Set only by SetModeValues. SelfResizeExtents invokes it after any self-resize, so children
    /// are placed against the current size.
    /// </summary>
    private Action LayoutStackedNodesFunc;

    public FNodeStack (string name, Modes mode = Modes.FromTop, float betweenItemDefaultMargin = 24.0f) : base(name)
    {
        BetweenItemDefaultMargin = betweenItemDefaultMargin;

        // SetMode also picks the layout delegate, so any defined mode leaves the stack with a
        // routine to run.
        SetMode(mode);
    }

    public float BetweenItemDefaultMargin { get; set; }
    // Vars:  Fanned
    public Vector2 FanDimensions { get; set; }
    public float FanEndRotation { get; set; }
    public float FanRadius { get; set; }
    public float FanExtraWidth { get; set; }

    public Modes Mode { get { return mMode; } }
    public Sides Alignment { get { return mAlignment; } }
    public List<FStackEntry> StackEntries { get { return mStackEntries; } }

    public void SetMode (Modes mode)
    {
        mMode = mode;
        SetModeValues();
    }

    /// <summary>
    /// Vertical modes set Alignment to CenterX, and horizontal and fanned modes set it to CenterY.
    /// A value outside the enum leaves both the alignment and the delegate as they were. Nothing is
    /// marked dirty here, so a new mode takes effect the next time SelfResizeExtents runs.
    /// </summary>
    protected void SetModeValues ()
    {

        switch (mMode)
        {
        case Modes.FromTop:
            mAlignment = Sides.CenterX;
            LayoutStackedNodesFunc = LayoutFromTop;
            break;
        case Modes.FromBottom:
            mAlignment = Sides.CenterX;
            LayoutStackedNodesFunc = LayoutFromBottom;
            break;
        case Modes.CenteredY:
            mAlignment = Sides.CenterX;
            LayoutStackedNodesFunc = LayoutCenteredY;
            break;
        case Modes.FromLeft:
            mAlignment = Sides.CenterY;
            LayoutStackedNodesFunc = LayoutFromLeft;
            break;
        case Modes.FromRight:
            mAlignment = Sides.CenterY;
            LayoutStackedNodesFunc = LayoutFromRight;
            break;
        case Modes.CenteredX:
            mAlignment = Sides.CenterY;
            LayoutStackedNodesFunc = LayoutCenteredX;
            break;
        case Modes.FannedX:
            mAlignment = Sides.CenterY;
            LayoutStackedNodesFunc = LayoutFannedX;
            break;
        case Modes.FannedXInverted:
            mAlignment = Sides.CenterY;
            LayoutStackedNodesFunc = LayoutFannedXInverted;
            break;
        }
    }

    /// <summary>
    /// Walks the list from the end. With cleanup, each node goes through FNode.Cleanup; otherwise
    /// it is only unparented. Null nodes are skipped. The list is emptied either way and a relayout
    /// is requested.
    /// </summary>
    public virtual void ClearStack (bool cleanup = false)
    {
        for (int i = mStackEntries.Count - 1; i >= 0; i--)
        {
            FNode node = mStackEntries[i].Node;
            if (node != null)
            {
                if (cleanup)
                {
                    FNode.Cleanup(node);
                }
                else
                {
                    node.Unparent();
                }
            }
        }
        mStackEntries.Clear();
        MarkDirtyRecursive();
    }

    /// <summary>
    /// Always appends, so a node already in this stack moves to the end instead of being listed
    /// twice. A node with another parent is detached first, and a null node is ignored. Its
    /// position is cleared because the layout will overwrite it.
    /// </summary>
    public void StackChild (FNode node, Vector2 size, Vector2 offset = new Vector2())
    {
        if (node != null)
        {
            if (node.Parent != null)
            {
                if (node.Parent != this)
                {
                    node.Unparent();
                }
                else
                {
                    RemoveStackEntry(node);
                }
            }
            mStackEntries.Add(new FStackEntry(node, Alignment, size, offset));
            node.SetParent(this, false);
            node.ClearPosition();
            MarkDirtyRecursive();
        }
    }

    /// <summary>
    /// Changes only the first matching entry. If the node is not stacked, nothing happens and no
    /// relayout is requested.
    /// </summary>
    public void UpdateChildOffset (FNode node, Vector2 offset)
    {
        for (int i = 0; i < mStackEntries.Count; i++)
        {
            FStackEntry stackEntry = mStackEntries[i];
            if (stackEntry.Node == node)
            {
                stackEntry.Offset = offset;
                MarkDirtyRecursive();
                return;
            }
        }
    }

    /// <summary>
    /// Uses the same lookup as UpdateChildOffset: only the first match changes, and there is no
    /// effect when the node is absent.
    /// </summary>
    public void UpdateChildSize (FNode node, Vector2 size)
    {
        for (int i = 0; i < mStackEntries.Count; i++)
        {
            FStackEntry stackEntry = mStackEntries[i];
            if (stackEntry.Node == node)
            {
                stackEntry.Size = size;
                MarkDirtyRecursive();
                return;
            }
        }
    }

    public override void RemoveChild (FNode node)
    {
        if (node != null)
        {
            RemoveStackEntry(node);

            // child removal after stackEntries removal important here:  triggers layout
            base.RemoveChild(node);
        }
    }

    /// <summary>
    /// Drops only the list entry and leaves parenting untouched, which lets StackChild re-append a
    /// node that is already a child without detaching it.
    /// </summary>
    protected void RemoveStackEntry (FNode node)
    {
        for (int i = 0; i < mStackEntries.Count; i++)
        {
            FStackEntry stackEntry = mStackEntries[i];
            if (stackEntry.Node == node)
            {
                mStackEntries.Remove(stackEntry);
                return;
            }
        }
    }

    public void RemoveAll ()
    {
        RemoveChildren();
        mStackEntries.Clear();
    }

    /// <summary>
    /// Walks from the last entry, so it sits inside the bottom edge. Each earlier entry then docks
    /// on top of the node placed before it, with BetweenItemDefaultMargin added to its y offset.
    /// </summary>
    protected void LayoutFromBottom ()
    {
        if (mStackEntries.Count > 0)
        {
            FNode attachToNode = this;
            for (int i = mStackEntries.Count - 1; i >= 0; i--)
            {
                FStackEntry stackEntry = mStackEntries[i];
                FNode node = stackEntry.Node;
                if (attachToNode == this)
                {
                    node.DockInside(attachToNode, InnerDock.Bottom, stackEntry.Size, stackEntry.Offset);
                }
                else
                {
                    node.DockOutside(attachToNode, OuterDock.Top, stackEntry.Size, stackEntry.Offset.x, stackEntry.Offset.y + BetweenItemDefaultMargin);
                }
                attachToNode = node;
            }
        }
    }

    /// <summary>
    /// Entry 0 docks inside the top edge. Each later entry docks below its predecessor with the
    /// margin subtracted from y, so a positive margin pushes it down.
    /// </summary>
    protected void LayoutFromTop ()
    {
        if (mStackEntries.Count > 0)
        {
            FNode attachToNode = this;
            for (int i = 0; i < mStackEntries.Count; i++)
            {
                FStackEntry stackEntry = mStackEntries[i];
                FNode node = stackEntry.Node;
                if (attachToNode == this)
                {
                    node.DockInside(attachToNode, InnerDock.Top, stackEntry.Size, stackEntry.Offset);
                }
                else
                {
                    node.DockOutside(attachToNode, OuterDock.Bottom, stackEntry.Size, stackEntry.Offset.x, stackEntry.Offset.y - BetweenItemDefaultMargin);
                }
                attachToNode = node;
            }
        }
    }

    /// <summary>
    /// The last entry docks inside the right edge and earlier entries chain leftward, with the
    /// margin subtracted from the x offset.
    /// </summary>
    protected void LayoutFromRight ()
    {
        if (mStackEntries.Count > 0)
        {
            FNode attachToNode = this;
            for (int i = mStackEntries.Count - 1; i >= 0; i--)
            {
                FStackEntry stackEntry = mStackEntries[i];
                FNode node = stackEntry.Node;
                if (attachToNode == this)
                {
                    node.DockInside(attachToNode, InnerDock.Right, stackEntry.Size, stackEntry.Offset);
                }
                else
                {
                    node.DockOutside(attachToNode, OuterDock.Left, stackEntry.Size, stackEntry.Offset.x - BetweenItemDefaultMargin, stackEntry.Offset.y);
                }
                attachToNode = node;
            }
        }
    }

    /// <summary>
    /// Entry 0 docks inside the left edge and each later entry docks to the right of its
    /// predecessor, with the margin added to the x offset.
    /// </summary>
    protected void LayoutFromLeft ()
    {
        if (mStackEntries.Count > 0)
        {
            FNode attachToNode = this;

            for (int i = 0; i < mStackEntries.Count; i++)
            {
                FStackEntry stackEntry = mStackEntries[i];
                FNode node = stackEntry.Node;
                if (attachToNode == this)
                {
                    node.DockInside(attachToNode, InnerDock.Left, stackEntry.Size, stackEntry.Offset);
                }
                else
                {
                    node.DockOutside(attachToNode, OuterDock.Right, stackEntry.Size, stackEntry.Offset.x + BetweenItemDefaultMargin, stackEntry.Offset.y);
                }
                attachToNode = node;
            }
        }
    }

    protected void LayoutCenteredY ()
    {
        if (mStackEntries.Count > 0)
        {
            FNode attachToNench = this;
            VertSide attachToVert = VertSide.CenterY;
            // Half of the run height (margins plus heights and y offsets), measured up from the
            // center. Example: heights 40 and 60, margin 10 and zero offsets give 5 + 50 = 55, so
            // entry 0 spans 55 to 15 and entry 1 spans 5 to -55.
            float initialSum = 0.5f * BetweenItemDefaultMargin * (mStackEntries.Count - 1);
            for (int i = 0; i < mStackEntries.Count; i++)
            {
                initialSum += 0.5f * (mStackEntries[i].Size.y + mStackEntries[i].Offset.y);
            }
            for (int i = 0; i < mStackEntries.Count; i++)
            {
                FStackEntry stackEntry = mStackEntries[i];
                // Entry 0 is measured from the container's CenterY. Every later entry is measured
                // from the bottom of its predecessor, so a negative offset moves it downward.
                float localOffset = i == 0 ? initialSum + stackEntry.Offset.y : -BetweenItemDefaultMargin - stackEntry.Offset.y;

                FNode node = stackEntry.Node;
                float halfNodeWidth = 0.5f * stackEntry.Size.x;
                // Horizontally, each node is centered on the container and shifted by its own x
                // offset, with no chaining.
                node.DockCustom(this, HorizSide.CenterX, -halfNodeWidth + stackEntry.Offset.x,
                                this, HorizSide.CenterX, halfNodeWidth + stackEntry.Offset.x,
                                attachToNench, attachToVert, localOffset,
                                attachToNench, attachToVert, localOffset - stackEntry.Size.y);
                attachToNench = node;
                attachToVert = VertSide.Bottom;
            }
        }
    }

    protected void LayoutCenteredX ()
    {
        if (mStackEntries.Count > 0)
        {
            FNode attachToNench = this;
            HorizSide attachToHoriz = HorizSide.CenterX;
            // Negative half of the run width, so the run starts left of center. Example: widths 40
            // and 60, margin 10 and zero offsets give -55. Entry 0 spans -55 to -15, and entry 1
            // spans -5 to 55.
            float initialSum = -0.5f * BetweenItemDefaultMargin * (mStackEntries.Count - 1);
            for (int i = 0; i < mStackEntries.Count; i++)
            {
                initialSum += -0.5f * (mStackEntries[i].Size.x + mStackEntries[i].Offset.x);
            }
            for (int i = 0; i < mStackEntries.Count; i++)
            {
                FStackEntry stackEntry = mStackEntries[i];

                // After the first entry, each left edge is measured from the previous node's right
                // side.
                float localOffset = i == 0 ? initialSum + stackEntry.Offset.x : BetweenItemDefaultMargin + stackEntry.Offset.x;

                FNode node = stackEntry.Node;
                float halfNodeHeight = 0.5f * stackEntry.Size.y;
                // Vertically, each node is centered on the container's CenterY plus its y offset.
                node.DockCustom(attachToNench, attachToHoriz, localOffset,
                                attachToNench, attachToHoriz, localOffset + stackEntry.Size.x,
                                this, VertSide.CenterY, stackEntry.Offset.y + halfNodeHeight,
                                this, VertSide.CenterY, stackEntry.Offset.y - halfNodeHeight);
                attachToNench = node;
                attachToHoriz = HorizSide.Right;
            }
        }
    }

    protected void LayoutFannedX ()
    {
        LayoutFannedXBase(false);
    }

    protected void LayoutFannedXInverted ()
    {
        LayoutFannedXBase(true);
    }

    protected void LayoutFannedXBase (bool isInverted)
    {
        if (mStackEntries.Count > 0)
        {
            float nwTotal = BetweenItemDefaultMargin * (mStackEntries.Count - 1);
            for (int i = 0; i < mStackEntries.Count; i++)
            {
                nwTotal += mStackEntries[i].Size.x + mStackEntries[i].Offset.x;
            }

            // With fewer than five entries, the allowed width shrinks in proportion: three entries
            // against a FanDimensions.x of 1000 allow 600.
            float clampWidth = FanDimensions.x;
            if (mStackEntries.Count < 5)
            {
                clampWidth = (mStackEntries.Count / 5.0f) * FanDimensions.x;
            }

            float resizeScale = 1.0f;
            // Only the step between nodes is scaled, not the node widths, so nodes overlap.
            // Example: ten entries of width 100 with margin 10 and a limit of 800 give nwTotal
            // 1090, resizeScale about 0.734 and a step of about 73.
            if (nwTotal > clampWidth)
            {
                resizeScale = clampWidth / nwTotal;
                nwTotal = clampWidth;
            }

            float rotInc = 0f;
            if (mStackEntries.Count > 1)
            {
                // Rotations are spread evenly from -FanEndRotation to +FanEndRotation. With three
                // entries and FanEndRotation 10 they are -10, 0 and 10. A single entry stays at
                // -FanEndRotation.
                rotInc = (FanEndRotation * 2f) / (mStackEntries.Count - 1);
            }

            // Arc height at the outermost angle. It is subtracted below so that the outer entries
            // sit at a vertical offset of zero.
            float lastFn = FanRadius * Mathf.Sin((90f - FanEndRotation) * Mathf.Deg2Rad);
            float rotCur = -FanEndRotation;
            float leftTarget = -nwTotal / 2f;
            float fXTmp = 0f;
            float extraWidth = FanExtraWidth;
            bool doUseExpansionOffset = mStackEntries.Count > 1;
            bool tmp = extraWidth > float.Epsilon && doUseExpansionOffset;
            float invertMultiplier = isInverted ? -1f : 1f;
            for (int i = 0; i < mStackEntries.Count; i++)
            {
                // sin(90 - r) is cos r, so the lift is 3 * FanRadius * (cos r - cos
                // FanEndRotation). With FanRadius 1000 and FanEndRotation 10, the middle entry
                // rises about 45.6 and the ends stay at 0. Inverted mode flips the lift downward.
                fXTmp = FanRadius * Mathf.Sin((90f - rotCur) * Mathf.Deg2Rad);
                fXTmp -= lastFn;
                fXTmp *= 3f;
                FStackEntry stackEntry = mStackEntries[i];
                FNode node = stackEntry.Node;
                // When FanExtraWidth is positive and there is more than one entry, each node is
                // shifted left by half of its widened width.
                float halfNodeWid = tmp ? 0.5f * (stackEntry.Size.x + extraWidth) : 0f;
                // The docked width includes FanExtraWidth but is not scaled by resizeScale.
                float horizOffset = stackEntry.Size.x + extraWidth;
                float height = stackEntry.Size.y;
                float halfNodeHeight = height / 2f;
                float localHorizOffset = leftTarget + stackEntry.Offset.x - halfNodeWid;
                float verticalOffset = invertMultiplier * fXTmp + stackEntry.Offset.y;
                node.DockCustom(this, HorizSide.CenterX, localHorizOffset,
                                this, HorizSide.CenterX, horizOffset + localHorizOffset,
                                this, VertSide.CenterY, halfNodeHeight + verticalOffset,
                                this, VertSide.CenterY, -halfNodeHeight + verticalOffset);
                // A lone entry keeps its current rotation. HackFinalRotation always gets the
                // unflipped angle, even in inverted mode.
                if (doUseExpansionOffset)
                {
                    node.SetRotation(invertMultiplier * rotCur);
                }
                node.HackFinalRotation = rotCur;
                node.HackFinalY = invertMultiplier * fXTmp + stackEntry.Offset.y;

                rotCur += rotInc;
                // Moves the left edge forward by the widened width times resizeScale.
                leftTarget += (stackEntry.Size.x + extraWidth) * resizeScale;
            }
        }
    }

    /// <summary>
    /// Resizes to the computed extents only when constraints exist and CalculateExtents succeeds.
    /// The layout delegate runs afterwards in every case, so children use the updated Position,
    /// Width and Height.
    /// </summary>
    public override void SelfResizeExtents ()
    {
        if (HasConstraints() && CalculateExtents())
        {
            Rect rectNear = GetExtentsForSelfResizeOverload();
            Position = rectNear.center;
            Width = rectNear.width;
            Height = rectNear.height;
        }

        if (LayoutStackedNodesFunc != null)
        {
            LayoutStackedNodesFunc();
        }
    }

    public enum Modes
    {
        FromBottom,
        FromTop,
        CenteredY,
        FromLeft,
        FromRight,
        CenteredX,
        FannedX,
        FannedXInverted,
        Vertical = FromTop, Column = FromTop, Under = FromTop, Horizontal = FromLeft,
        HCenter = CenteredX, HorizontalCenterHorizontalCenter = CenteredX, MiddleLayout = CenteredY,
    }
}
