/*
 * Builds one entry of a scrolling list: a title label above a wrapped description label, with the
 * list reading the entry's height from ItemSize. The constructor sets both labels' text and then
 * calls RefreshItemSize. That method counts the title and its border only for a first paragraph,
 * and adds the gap between items only for a last paragraph, so the paragraphs of one message stack
 * with no gap between them.
 */
using UnityEngine;


/// <summary>
/// FAboutListItem is one item of information listed in the about page.  The first paragraph of a message is bolded as a 'Title'.
/// </summary>
public class FAboutListItem : FUIScrollListItem
{
	const float cTitleBorder = 15f;
    const float cTextBorder = 40f;
 	protected readonly float cTitleLabelWidth;
    protected readonly float cTextLabelWidth;
    
    protected const float cBetweenItemSpacing = 20f;

    protected readonly float cItemWidth;

    protected FLabel mTitleLabel;
    protected FLabel mDescriptionLabel;

    protected bool mIsFirstParagraph;
    protected bool mIsLastParagraph;

    public FAboutListItem(Vector2 size, string title, string description, bool isFirstParagraph, bool isLastParagraph)
    {
        cItemWidth = size.x;
        // Each border comes off both sides, so for size.x = 600 the title label is 570 wide and
        // the wrapped text is 520.
        cTitleLabelWidth  = size.x - cTitleBorder - cTitleBorder;
        cTextLabelWidth  = size.x - cTextBorder - cTextBorder;

        mTitleLabel = new FLabel("DefaultStyle", string.Empty, 48f);
        mTitleLabel.SetParent(this);
        mTitleLabel.Color = FColorNames.Get("UIEmphasis");
        mTitleLabel.JustificationX = FLabel.Sides.Left;
        mTitleLabel.JustificationY = FLabel.Sides.Top;
        mTitleLabel.Text = title;
		
        mDescriptionLabel = new FLabel("DefaultStyle", string.Empty, 36f);
        mDescriptionLabel.SetParent(this);
        mDescriptionLabel.Color = Color.white;
        mDescriptionLabel.JustificationX = FLabel.Sides.Left;
        mDescriptionLabel.JustificationY = FLabel.Sides.Top;
        mDescriptionLabel.Wrap = true;
        mDescriptionLabel.Text = description;

        mIsFirstParagraph = isFirstParagraph;
        mIsLastParagraph = isLastParagraph;
        RefreshItemSize();
    }

    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
    }

    /// <summary>
    /// Both labels are placed at their own text heights whatever the paragraph flags are; only
    /// ItemSize depends on the flags.
    /// </summary>
    public override void Layout()
    {
        mTitleLabel.DockInside(this, InnerDock.Top, cTitleLabelWidth, mTitleLabel.TextHeight, 0, -cTitleBorder);
        mDescriptionLabel.DockOutside(mTitleLabel, OuterDock.Bottom, cTextLabelWidth, mDescriptionLabel.TextHeight, 0, -cTitleBorder);
    }

    /// <summary>
    /// Example: a paragraph that is both first and last, with a 48-high title and a 100-high
    /// description, gives 48 + 15 + 100 + 20 = 183. A middle paragraph is just its description
    /// height.
    /// </summary>
    public void RefreshItemSize()
    {
        float titleLabelHeight = 0;
        if (mIsFirstParagraph && !string.IsNullOrEmpty(mTitleLabel.Text))
        {
            titleLabelHeight = mTitleLabel.TextHeight;
        }

        float descriptionLabelHeight = 0;
        if (!string.IsNullOrEmpty(mDescriptionLabel.Text))
        {
            descriptionLabelHeight = mDescriptionLabel.TextHeight;
        }
		
        float totalHeight = 0;
        if (mIsFirstParagraph)
        {
            totalHeight += titleLabelHeight + cTitleBorder;
        }

        totalHeight += descriptionLabelHeight;

        if (mIsLastParagraph)
        {
            totalHeight += cBetweenItemSpacing;
        }

        ItemSize = new Vector2(cItemWidth, totalHeight);
    }
}
