/*
 * Builds stacked text lines from labels. FLineStackEntryLine wraps one FLabel docked in a fixed
 * box. FLineStackEntry gathers lines into an inner vertical stack, taking its width as the widest
 * line and its height as the sum of line heights. FLineStackNode is itself a stack: each AddLine
 * builds a one-line entry, lays it out, stacks it and grows the node's Size. ContainsLine searches
 * the entries for an exact text match.
 */
using UnityEngine;
using System.Collections.Generic;


public class FLineStackEntryLine : FNode
{

    protected Sides mJustify;
    protected Vector2 mSize = Vector2.zero;
    protected string mText = string.Empty;
    protected string mFont = "Plain";
    protected float mPointSize = 20;

    protected FLabel mLabel;

    public Vector2 Size
    {
        get { return mSize; }
    }

    public string Text
    {
        get { return mText; }
    }



    public FLineStackEntryLine(string text, string font, float pointSize, Sides justify, Vector2 size)
    {
        mText = text;
        mFont = font;
        mPointSize = pointSize;
        mJustify = justify;
        mSize = size;

        // The label is justified horizontally by justify, centered vertically, and parented at
        // once; only Layout gives it a position.
        mLabel = new FLabel(mFont, mText, mPointSize);
        mLabel.Justify(mJustify, FNode.Sides.Center);
        mLabel.SetParent(this, false);
    }

    public void Layout()
    {
        // Docks the label in the middle of the box passed at construction.
        mLabel.DockInside(this, FNode.InnerDock.Middle, mSize);
    }
}


public class FLineStackEntry : FNode
{

    protected FNodeStack mLineStack;
    protected Vector2 mSize = Vector2.zero;

    protected List<FLineStackEntryLine> mEntries = new List<FLineStackEntryLine>();

    public Vector2 Size
    {
        get { return mSize; }
    }



    public FLineStackEntry(string name) : base(name)
    {
        // Zero margin, so the lines sit directly against each other.
        mLineStack = new FNodeStack(name + ".LineStack", FNodeStack.Modes.Vertical, 0.0f);
        mLineStack.SetParent(this, false);
        mSize = Vector2.zero;
    }

    /// <summary>
    /// Only records the line: it is neither parented nor positioned until Layout. Lines of 100x20
    /// and 80x30 give a size of 100x50.
    /// </summary>
    public void AddLine(string text, string font, float pointSize, FNode.Sides justify, Vector2 size)
    {
        FLineStackEntryLine entry = new FLineStackEntryLine(text, font, pointSize, justify, size);
        mEntries.Add(entry);

        if (size.x > mSize.x)
        {
            mSize.x = size.x;
        }

        mSize.y += size.y;
    }

    public void Layout()
    {
        // Must follow every AddLine, since the stack is docked to the size accumulated so far;
        // lines are then stacked in the order they were added.
        mLineStack.DockInside(this, InnerDock.Middle, mSize);

        for (int i = 0; i < mEntries.Count; ++i)
        {
            mEntries[i].Layout();
            mLineStack.StackChild(mEntries[i], mEntries[i].Size);
        }
    }

    public bool ContainsLine(string text)
    {
        for (int i = 0; i < mEntries.Count; ++i)
        {
            // Exact, case-sensitive comparison.
            if (mEntries[i].Text == text)
            {
                return true;
            }
        }

        return false;
    }
}



public class FLineStackNode : FNodeStack
{

    protected Vector2 mSize = Vector2.zero;


    public Vector2 Size
    {
        get { return mSize; }
    }

    public string DefaultFont { get; set;  }
    public float DefaultPointSize { get; set; }
    public Sides DefaultJustify { get; set; }
    public Vector2 DefaultSize { get; set; }


    public FLineStackNode(string name, FNodeStack.Modes mode, float margin) : base(name, mode, margin)
    {
        DefaultFont = "Plain";
        DefaultPointSize = 20.0f;
        DefaultJustify = Sides.Left;
        DefaultSize = Vector2.zero;
        mSize = Vector2.zero;
    }

    public void AddLine(string text)
    {
        AddLine(text, DefaultFont, DefaultPointSize, DefaultJustify, DefaultSize);
    }

    /// <summary>
    /// Each call creates a separate single-line entry with the name Name+".Line", so entries share
    /// that name. The width grows to the entry's width, which equals size.x here because the entry
    /// holds one line, and the height adds the entry's height.
    /// </summary>
    public void AddLine(string text, string font, float pointSize, Sides justify, Vector2 size)
    {
        FLineStackEntry entry = new FLineStackEntry(Name + ".Line");
        entry.AddLine(text, font, pointSize, justify, size);
        entry.Layout();

        StackChild(entry, entry.Size);

        if (size.x > mSize.x)
        {
            mSize.x = entry.Size.x;
        }

        mSize.y += entry.Size.y;
    }

    public bool ContainsLine(string text)
    {
        for (int i = 0; i < this.mChildNodes.Count; ++i)
        {
            // Children that are not FLineStackEntry are skipped by the as cast.
            FLineStackEntry entry = mChildNodes[i] as FLineStackEntry;

            if (entry != null && entry.ContainsLine(text))
            {
                return true;
            }
        }

        return false;
    }
}
