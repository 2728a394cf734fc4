/*
 * Builds a text tooltip and shows it beside an FUICollider. Each non-blank input string becomes an
 * FUITooltipLine; with TitleAndBody the first one gets title colour and a 28 pt size. The
 * FUITooltipNode that draws the lines is created on the first ShowTooltip and reused after that.
 * Show stacks labels top-down inside a sliced-sprite background and sizes the background to fit,
 * ShowTooltip docks the node outside the collider with a 20-unit nudge, and Hide fades it out over
 * 0.2 s before detaching it. The collider's per-frame update decides when show and hide are
 * called.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The FUITooltip is data and presentation that is meant to display alongside a parent UICollider.
/// </summary>
/// <remarks>This will only display on touch which stops at the parent UICollider for a sufficient time.</remarks>
public class FUITooltip
{
    /// <summary>
    /// The tooltip style.
    /// </summary>
    public enum TooltipStyle
    {
        TitleAndBody,
        /// <summary>
        /// With BodyOnly every line gets detail colour and 20 pt, including the first.
        /// </summary>
        BodyOnly
    }

    /// <summary>
    /// How long a press or hover must last before the tooltip shows.
    /// </summary>
    public const float cTooltipPressDuration = 0.5f;
    /// <summary>
    /// The threshold ShouldShowTooltip compares against; FUICollider passes its accumulated press
    /// duration here.
    /// </summary>
    public const float cTooltipHoverDuration = 0.5f;

    /// <summary>
    /// The parent. This is the collider that will control the tooltip.
    /// </summary>
    protected FUICollider mParent;

    /// <summary>
    /// The tooltip node. The actual presentation in 3D space.
    /// </summary>
    protected FUITooltipNode mNode;

    /// <summary>
    /// The Tooltip style.
    /// </summary>
    protected TooltipStyle mStyle;

    /// <summary>
    /// The text lines.
    /// </summary>
    protected List<FUITooltipLine> mLines = new List<FUITooltipLine>();

    /// <summary>
    /// The tooltip node docking side.
    /// </summary>
    protected OuterDock mDock = OuterDock.Top;

    /// <summary>
    /// The width of the tooltip.  Height is calculated.
    /// </summary>
    protected float mWidth = 400.0f;

    /// <summary>
    /// The x scale of the text.  Useful for hacking non-proportional scaling.
    /// </summary>
    protected float mScaleX = 1.0f;

    /// <summary>
    /// Line settings for free form alterations.
    /// </summary>
    public class FUITooltipLine
    {
        /// <summary>
        /// The text.
        /// </summary>
        private string mText;

        /// <summary>
        /// Whether or not this uses the font markup.
        /// </summary>
        private bool mUsesMarkup;

        /// <summary>
        /// Whether this wraps.
        /// </summary>
        private bool mWrap;

        /// <summary>
        /// The name of the font.
        /// </summary>
        private string mFontName;

        /// <summary>
        /// The point size.
        /// </summary>
        private float mPointSize;

        /// <summary>
        /// The text color.
        /// </summary>
        private Color mTextColor;

        /// <summary>
        /// How to horizontally justify the text.
        /// </summary>
        private HorizSide mJustifyX;

        /// <summary>
        /// tooltip Line constructor.
        /// </summary>
        public FUITooltipLine(string text, bool usesMarkup, bool wrap, string fontName, float pointSize, Color textColor, HorizSide justifyX)
        {
            // Make sure we have something and not a null.
            mText = text != null ? text : string.Empty;

            // Plain copies with no checks; only the text is defaulted, from null to an empty
            // string.
            mUsesMarkup = usesMarkup;
            mWrap = wrap;
            mFontName = fontName;
            mPointSize = pointSize;
            mTextColor = textColor;
            mJustifyX = justifyX;
        }

        /// <summary>
        /// Get the text.
        /// </summary>
        public string Text { get { return mText; } }

        /// <summary>
        /// Get whether or not this uses the font markup.
        /// </summary>
        public bool UsesMarkup { get { return mUsesMarkup; } }

        /// <summary>
        /// Get whether this wraps.
        /// </summary>
        public bool Wrap { get { return mWrap; } }

        /// <summary>
        /// Get the name of the font. Default is "DefaultStyle".
        /// </summary>
        public string FontName { get { return mFontName; } }

        /// <summary>
        /// Gets the point size. Default is a 20pt typeface, so we need to scale accordingly.
        /// </summary>
        public float PointSize { get { return mPointSize; } }

        /// <summary>
        /// Gets the text color. Default is white.
        /// </summary>
        public Color TextColor { get { return mTextColor; } }

        /// <summary>
        /// How to horizontally justify the text.
        /// </summary>
        public HorizSide JustifyX { get { return mJustifyX; } }
    }

    /// <summary>
    /// Tooltip node. The actual presentation.
    /// </summary>
    public class FUITooltipNode : FNode
    {
        /// <summary>
        /// The name of the default background sprite.
        /// </summary>
        private const string cBackgroundImage = "Dialog002.png";

        /// <summary>
        /// The default background sprite's margins.
        /// </summary>
        private readonly Vector2 cDefaultBackgroundMargin = new Vector2(16.0f, 16.0f);

        /// <summary>
        /// The Size of the tooltip determined(usually) by the amount of text present.
        /// </summary>
        private Vector2 mTooltipSize;

        /// <summary>
        /// The background graphic.
        /// </summary>
        private FSlicedSprite mBackground;

        /// <summary>
        /// The border graphic overlay, if present.
        /// </summary>
        private FSlicedSprite mBorder;

        /// <summary>
        /// The margin.
        /// </summary>
        private Vector2 mMargin;

        /// <summary>
        /// Whether this is showing or not.
        /// </summary>
        protected bool mIsShowing;

        /// <summary>
        /// Tooltip Node constructor.
        /// </summary>
        /// <param name="name">The name of this node.</param>
        public FUITooltipNode(string name)
            : base(name)
        {
            // The background will be instanziated for you.
            mBackground = new FSlicedSprite(name + ".Background", cBackgroundImage);
            // The default background is a child of the node itself, so it moves and fades with the
            // node.
            mBackground.SetParent(this, false);

            // ... And with that, we're set.
            mMargin = cDefaultBackgroundMargin;
            mDeferRedraw = true;
            mUseConcatenatedColor = false;
        }

        /// <summary>
        /// Tooltip Node constructor.
        /// </summary>
        /// <param name="name">The name of this node.</param>
        /// <param name="background">The graphic that represents the background of this sprite.</param>
        /// <param name="border">The graphic that represents the border.  Null to indicate no border.</param>
        /// <param name="margin">How much margin to use when putting text lines into the encompassing box.</param>
        public FUITooltipNode(string name, string background, string border, Vector2 margin)
            : base(name)
        {
            // The background will be instanziated for you.
            mBackground = new FSlicedSprite(background);
            // Unlike the one-argument constructor, this background sprite is created from the
            // given name alone, without a node-derived name.
            mBackground.SetParent(this, false);

            // Add in a border, if necessary.
            if (!string.IsNullOrEmpty(border))
            {
                mBorder = new FSlicedSprite(border);
                // The border is a child of the background, so Show's RemoveChildren on the
                // background detaches it, and Show must add it back each time.
                mBorder.SetParent(mBackground, false);
            }

            // ... And with that, we're set.
            mMargin = margin;
            mDeferRedraw = true;
            mUseConcatenatedColor = false;
        }

        /// <summary>
        /// The tooltip size.
        /// </summary>
        public Vector2 TooltipSize
        {
            get { return mTooltipSize; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is showing or not.
        /// </summary>
        public bool IsShowing
        {
            get { return mIsShowing; }
        }

        /// <summary>
        /// Update the tooltip node with the provided text/lines.
        /// </summary>
        /// <remarks>
        /// This call will really not do anything if we're already showing.
        /// </remarks>
        /// <param name="parent">The parent object that's requesting  a tooltip.</param>
        /// <param name="textWidth">The width of the tooltip.  Height is calculated.</param>
        /// <param name="textLines">The text lines to show.</param>
        public void Show(FNode parent, float textWidth, List<FUITooltipLine> textLines)
        {
            if (mIsShowing)
            {
                // Already visible means no relayout, so lines changed while showing appear only
                // after a Hide and a fresh Show.
                return;
            }

            mIsShowing = true;

            // Cancels a running fade from Hide, so its unparent callback never fires, and undoes
            // any partial fade.
            StopAllActions();
            Alpha = 1.0f;

            SetParent(parent, false);
            // Docks with a provisional 100-unit height; the final size is only known after the
            // text is laid out below.
            this.DockInside(this.Parent, InnerDock.Center, textWidth, 100.0f);

            // Crush the background.
            mBackground.SetParent(this, false);
            // TooltipSize here is still the previous show's size (zero on the first show); the
            // background is resized again at the end.
            mBackground.DockInside(this, InnerDock.Center, TooltipSize);

            // Clear the background and add the text.
            mBackground.RemoveChildren();

            // Add or remove the border, as applicable.
            if (mBorder != null)
            {
                mBorder.SetParent(mBackground, false);
                // Re-parented after RemoveChildren cleared it, then sized like the background.
                mBorder.DockInside(mBackground, InnerDock.Center, TooltipSize);
            }

            // Start laying out text.
            textWidth = Mathf.Max(textWidth, 0.0f);
            // Layout runs from the top margin downward; currentHeight is the running distance from
            // the background's top edge.
            float currentHeight = mMargin.y;

            if (textLines != null)
            {
                for (int i = 0; i < textLines.Count; i++)
                {
                    // Hit me again, boys.
                    FLabel label = new FLabel(textLines[i].FontName, textLines[i].Text, textLines[i].PointSize, false, textLines[i].UsesMarkup);
                    label.SetParent(mBackground, false);
                    label.Color = textLines[i].TextColor;
                    label.Wrap = textLines[i].Wrap;
                    label.Justify(GetSideFromHorizSide(textLines[i].JustifyX), Sides.CenterY);

                    // The first dock fixes the label's width so wrapping yields a TextHeight; the
                    // second docks it at that height, shifted down by the height used so far. A
                    // 30-high title at margin 16 puts the next label 46 below the top.
                    label.DockInside(mBackground, InnerDock.Top, textWidth, 100.0f);
                    label.DockInside(mBackground, InnerDock.Top, textWidth, label.TextHeight, 0, -currentHeight);

                    // Each label adds its own height with no extra gap between lines.
                    currentHeight += label.TextHeight;
                }
            }

            // Resize the width and height to accomodate margins and such. Since there was
            // no initial size to this at first, we need a little extra room in the background size.
            currentHeight += mMargin.y;
            // With the default 400 width and 16 margins, two labels 30 and 24 high give 16 + 30 +
            // 24 + 16 = 86, so the size is (432, 86).
            mTooltipSize = new Vector2(textWidth + 2.0f * mMargin.x, currentHeight);

            // Now poke the background sizes to take effect.
            mBackground.DockInside(this, InnerDock.Center, TooltipSize);
            if (mBorder != null)
            {
                mBorder.DockInside(mBackground, InnerDock.Center, TooltipSize);
            }

            MarkDirtyRecursive();
        }

        /// <summary>
        /// Animate a hide of this tooltip node.
        /// </summary>
        public void Hide()
        {
            if (!mIsShowing)
            {
                return;
            }

            // The flag drops at once, so a Show during the 0.2 s fade restarts cleanly instead of
            // returning early.
            mIsShowing = false;
            StopAllActions();

            // Fades Alpha to zero over 0.2 s, then detaches the node from its parent.
            AddAction(new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0.0f),
                new FEntityActionCallMethod(delegate ()
                {
                    Unparent();
                })
            ));
        }
    }

    /// <summary>
    /// Tooltip constructor.
    /// </summary>
    public FUITooltip(FUICollider parent, TooltipStyle style, OuterDock dock, params string[] lines)
    {
        mParent = parent;
        mStyle = style;
        mDock = dock;

        // Converts the strings right away, so HasContents is correct before any node exists.
        SetTooltipLines(lines);
    }

    #region internal methods

    /// <summary>
    /// The preferred text color of a line in the tooltip.
    /// </summary>
    /// <param name="style">The Tooltip style.</param>
    /// <param name="lineNumber">The line number being set.</param>
    /// <remarks>
    /// This method's return is based on heuristics.  It can override these to any color and the client can
    /// set colors for each line individually to their liking afterwards.
    /// </remarks>
    /// <returns>The Color of the text line.</returns>
    private Color GetLineColor(TooltipStyle style, int lineNumber)
    {
        // Title and Body has a slightly bigger font for the first entry - the title.
        if (style == TooltipStyle.TitleAndBody && lineNumber <= 0)
        {
            // lineNumber is the count of lines already kept, so blank strings are skipped: with
            // {"", "Title", "Body"}, "Title" still gets title colour.
            return FColorNames.Get("UI.TextColor.Title");
        }

        return FColorNames.Get("UI.TextColor.Detail");
    }

    /// <summary>
    /// The preferred text point size for a given line in a tooltip.
    /// </summary>
    /// <param name="style">The tooltip type</param>
    /// <param name="lineNumber">The line number being set.</param>
    /// <remarks>
    /// This method's return is based on heuristics.  It can override these to any point size you want and the client can
    /// set point sizes for each line individually to their liking afterwards.
    /// </remarks>
    /// <returns>The point size</returns>
    private float GetPointSize(TooltipStyle style, int lineNumber)
    {
        // Title and Body has a hefty size for the first entry - the title.
        if (style == TooltipStyle.TitleAndBody && lineNumber <= 0)
        {
            return 28.0f;
        }

        return 20.0f;
    }
    #endregion

    #region public methods and properties

    /// <summary>
    /// Gets whether this tooltip has contents or not.
    /// </summary>
    public bool HasContents
    {
        get
        {
            // Counts kept lines only, so a tooltip made only of blank or null strings reports no
            // contents and FUICollider never shows it.
            return mLines.Count > 0;
        }
    }

    /// <summary>
    /// Determine if the tooltip should show for a given hover duration.
    /// </summary>
    /// <param name="hoverDuration">How long something has been hovering over its parent.  0 if nothing's hovering.</param>
    /// <returns><c>true</c> if the tooltip should show in. <c>false</c> otherwise.</returns>
    public bool ShouldShowTooltip(float hoverDuration)
    {
        // Inclusive, so a duration of exactly 0.5 s already shows.
        return (hoverDuration >= cTooltipHoverDuration);
    }

    /// <summary>
    /// Assigns the provided text lines to this tooltip.
    /// </summary>
    /// <param name="lines">The text lines to assign to this tooltip.</param>
    public void SetTooltipLines(params string[] lines)
    {
        // Start from scratch.
        if (mLines.Count > 0)
        {
            // Replaces all lines instead of appending.
            mLines.Clear();
        }

        for (int i = 0; i < lines.Length; i++)
        {
            // Blank line, skip it.
            if (string.IsNullOrEmpty(lines[i]))
            {
                // Null and empty strings are dropped and do not advance the title index.
                continue;
            }

            // Make sure we have the text color correct here.
            Color textColor = GetLineColor(mStyle, mLines.Count);
            float pointSize = GetPointSize(mStyle, mLines.Count);

            // Every generated line uses markup, wrapping, the "DefaultStyle" font and left
            // justification.
            FUITooltipLine line = new FUITooltipLine(lines[i], true, true, "DefaultStyle", pointSize, textColor, HorizSide.Left);

            mLines.Add(line);
        }

        // If we already have a node, update it now.
        if (mNode != null)
        {
            // Only marks the node for redraw; a node that is already showing keeps its old labels,
            // because Show returns early.
            mNode.MarkDirtyRecursive();
        }
    }

    /// <summary>
    /// Sets this tooltip to visible.
    /// </summary>
    /// <param name="parent">The parent node which inititates the tooltip.</param>
    public void ShowTooltip(FUICollider parent)
    {
        // We don't really handle anything (yet.)
        if (parent == null)
        {
            return;
        }

        // Lazy allocate the UI node for now.
        if (mNode == null)
        {
            // Created once and named after the collider, e.g. "ColliderPlay.Tooltip".
            mNode = new FUITooltipNode(parent.Name + ".Tooltip");
        }
        
        // Passes the live line list and the 400-unit width; after the first call Show returns
        // early, while the docking and marking below repeat every frame the press is held.
        mNode.Show(parent, mWidth, mLines);
        
        // We have the rect, now position the tooltip node accordingly - relative to the parent.
        mNode.DockOutside(parent, mDock, mNode.TooltipSize, GetTooltipOffset());
        
        // And now do a recursive, deferred rendering mark on it and all representation to actually 
        // have Futile's internals act on this change and have the node be rendered.
        mNode.MarkDirtyRecursive();

        // Sync colliders to graphics.
        mNode.SelfResizeExtents();
    }

    /// <summary>
    /// Sets this tooltip to invisible.
    /// </summary>
    public void HideTooltip()
    {
        if (mNode != null)
        {
            mNode.Hide();
        }
    }

    /// <summary>
    /// Get the desired docking offset.
    /// </summary>
    /// <remarks>
    /// This method currently works on heuristics of docking sides. It will <i>not</i> 
    /// work on any docking outside of the default values set by 'OuterDock'.
    /// </remarks>
    public Vector2 GetTooltipOffset()
    {
        // A small nudge to make sure the tooltip doesn't butt up against the parent node.
        switch (mDock)
        {
            case OuterDock.Left:
            case OuterDock.LeftAlignTop:
            case OuterDock.LeftAlignBottom:
                // Side docks move 20 units along one axis only; left is negative x and bottom is
                // negative y.
                return new Vector2(-20.0f, 0.0f);

            case OuterDock.Right:
            case OuterDock.RightAlignTop:
            case OuterDock.RightAlignBottom:
                return new Vector2(20.0f, 0.0f);

            case OuterDock.Top:
            case OuterDock.TopAlignLeft:
            case OuterDock.TopAlignRight:
                return new Vector2(0.0f, 20.0f);

            case OuterDock.Bottom:
            case OuterDock.BottomAlignLeft:
            case OuterDock.BottomAlignRight:
                return new Vector2(0.0f, -20.0f);

            // Corner docks nudge along both axes, e.g. TopRight gives (20, 20).
            case OuterDock.TopLeft:
                return new Vector2(-20.0f, 20.0f);

            case OuterDock.TopRight:
                return new Vector2(20.0f, 20.0f);

            case OuterDock.BottomLeft:
                return new Vector2(-20.0f, -20.0f);

            case OuterDock.BottomRight:
                return new Vector2(20.0f, -20.0f);
        }

        // No matches for some fringe-case reason, so do a safe return.
        return Vector2.zero;
    }
    #endregion
}
