/*
 * Draws a bar that fills to a percentage, with an optional sliced background and a foreground
 * whose colour can depend on how full the bar is. The foreground sits in a clipper node that
 * SelfResizeExtents sizes to the percentage and attaches only while the percentage is above zero.
 * With clipping on, the full-size foreground is cut to the clipper; otherwise it stretches to fill
 * it. SetPercentage clamps the value, picks the colour from the sorted threshold points and marks
 * the node dirty, and the clipper takes its new size when the extents are resized again.
 */
using System.Collections.Generic;
using UnityEngine;

public class FUIProgressBarPoint
{
    public float Percentage;
    public Color Color;

    public FUIProgressBarPoint(float percentage, Color color)
    {
        this.Percentage = percentage;
        this.Color = color;
    }
}

public class FUIProgressBar : FNode
{
    public const float cForegroundAnimationLengthDown = 0.2f;
    public const float cForegroundAnimationLengthUp = 0.4f;
    public const float cMidgroundAnimationDelay = 0.1f;
    public const float cMidgroundAnimationLength = 0.1f;

    protected FSlicedSprite mBackground;
    protected FSlicedSprite mForeground;

    protected float mPercentage;
    /// <summary>
    /// Colour thresholds, kept in ascending percentage order by AddForegroundPoint.
    /// </summary>
    protected List<FUIProgressBarPoint> mForegroundPoints = new List<FUIProgressBarPoint>();
    protected float mInternalMargin;
    protected bool mVertical;

    protected FNode mForegroundClipper;
    protected bool mClipForeground;

    protected Color mDefaultForegroundColor = Color.white;

    public FUIProgressBar(string name, string background, string foreground, bool vertical, bool clipForeground) : base(name)
    {
        if (!string.IsNullOrEmpty(background))
        {
            this.mBackground = new FSlicedSprite(background);
            this.mBackground.SetParent(this, false);
            this.mBackground.ExpandToFill(this);
        }

        // Created without a parent; SelfResizeExtents attaches it once the percentage is above
        // zero.
        this.mForegroundClipper = new FNode(this.Name + ".ForegroundClipper");

        this.mClipForeground = clipForeground;
        if (this.mClipForeground)
        {
            this.mForegroundClipper.ClipToExtents = true;
        }

        this.mForeground = new FSlicedSprite(foreground);
        this.mForeground.Color = this.DefaultForegroundColor;
        this.mForeground.SetParent(this.mForegroundClipper, false);
        if (!this.mClipForeground)
        {
            this.mForeground.ExpandToFill(this.mForegroundClipper);
        }

        this.mVertical = vertical;

        this.MinimumPercentage = 0.0f;
        this.MaximumPercentage = 1.0f;
    }

    public FSlicedSprite Foreground
    {
        get { return this.mForeground; }
    }

    public float Percentage
    {
        get { return this.mPercentage; }
        set { this.SetPercentage(value); }
    }

    public Color DefaultForegroundColor
    {
        get { return this.mDefaultForegroundColor; }
        set { this.mDefaultForegroundColor = value; }
    }

    public bool ClipForeground
    {
        get { return this.mClipForeground; }
    }

    public float MinimumPercentage { get; set; }

    public float MaximumPercentage { get; set; }

    public override void SelfResizeExtents()
    {
        base.SelfResizeExtents();

        // At zero or below, the whole fill is detached and not drawn.
        if (this.mPercentage <= 0.0f)
        {
            if (this.mForegroundClipper.HasParent)
            {
                this.mForegroundClipper.Unparent();
            }
        }
        else
        {
            if (this.mForegroundClipper.Parent != this)
            {
                this.mForegroundClipper.SetParent(this, false);
            }

            Rect r = this.Extents;
            float w = r.width;
            float h = r.height;

            if (this.mVertical)
            {
                // Vertical fills grow from the south edge, with the same sizing as the horizontal
                // case but with the axes swapped.
                this.mForegroundClipper.DockInside(this, InnerDock.South, w - this.mInternalMargin * 2.0f, h * this.mPercentage - this.mInternalMargin * 4.0f, this.mInternalMargin);
                if (this.mClipForeground)
                {
                    this.mForeground.DockInside(this.mForegroundClipper, InnerDock.South, w - this.mInternalMargin * 2.0f, h - this.mInternalMargin * 4.0f, this.mInternalMargin);
                }
            }
            else
            {
                // The clipper's length is the filled share minus four margins, and its cross size
                // loses two. For a 200 x 20 horizontal bar at 0.5 with a margin of 2, the clipper
                // is 96 x 16, while a clipped foreground is 192 x 16, so only its west part shows.
                this.mForegroundClipper.DockInside(this, InnerDock.West, w * this.mPercentage - this.mInternalMargin * 4.0f, h - this.mInternalMargin * 2.0f, this.mInternalMargin);
                if (this.mClipForeground)
                {
                    this.mForeground.DockInside(this.mForegroundClipper, InnerDock.West, w - this.mInternalMargin * 4.0f, h - this.mInternalMargin * 2.0f, this.mInternalMargin);
                }
            }
        }
    }

    public void SetInternalMargin(float v)
    {
        this.mInternalMargin = v;
    }

    public void SetBackgroundColor(Color color)
    {
        if (this.mBackground != null)
        {
            this.mBackground.Color = color;
        }
    }

    public void AddForegroundPoint(float percentage, Color color)
    {
        // Inserts before the first point with a higher percentage, so the list stays ascending and
        // a point equal to an existing one goes after it.
        for (int i = 0; i < this.mForegroundPoints.Count; ++i)
        {
            if (this.mForegroundPoints[i].Percentage > percentage)
            {
                this.mForegroundPoints.Insert(i, new FUIProgressBarPoint(percentage, color));
                return;
            }
        }

        this.mForegroundPoints.Add(new FUIProgressBarPoint(percentage, color));
    }

    public Color GetForegroundColor(float percentage)
    {
        // Returns the colour of the first point at or above the value. With points at 0.25 red and
        // 0.5 yellow, 0.2 gives red, 0.3 gives yellow, and 0.6 falls through to the default
        // colour.
        for (int i = 0; i < this.mForegroundPoints.Count; ++i)
        {
            if (percentage <= this.mForegroundPoints[i].Percentage)
            {
                return this.mForegroundPoints[i].Color;
            }
        }

        return this.DefaultForegroundColor;
    }

    public void SetForegroundColor(Color color)
    {
        this.mDefaultForegroundColor = color;

        // Only when the colour differs, every threshold point is recoloured too, so the bar stays
        // this one colour at any percentage.
        if (this.mForeground.Color != color)
        {
            for (int i = 0; i < this.mForegroundPoints.Count; ++i)
            {
                this.mForegroundPoints[i].Color = color;
            }

            this.mForeground.Color = color;
        }
    }

    public void FlashForeground(Color color, float duration)
    {
        // Tweens to the flash colour over half the duration, then back to the colour the
        // foreground had when this was called.
        FEntityActionSequence seq = new FEntityActionSequence(
                new FEntityActionTweenPropertyToColor(
                duration / 2.0f,
                "Color",
                color,
                GoEaseType.Linear),
                new FEntityActionTweenPropertyToColor(
                duration / 2.0f,
                "Color",
                this.mForeground.Color,
                GoEaseType.Linear));
        this.mForeground.AddAction(seq);
    }

    public Vector2 GetForegroundSize()
    {
        // The size inside two margins on each axis, with only the width scaled by the percentage.
        float width = this.Extents.width - this.mInternalMargin * 2.0f;
        float height = this.Extents.height - this.mInternalMargin * 2.0f;

        return new Vector2(width * this.mPercentage, height);
    }

    public Vector2 GetFullForegroundSize()
    {
        float width = this.Extents.width - this.mInternalMargin * 2.0f;
        float height = this.Extents.height - this.mInternalMargin * 2.0f;

        return new Vector2(width, height);
    }

    public void SetPercentage(float v, bool force = false, bool skipTween = false)
    {
        // The value is first limited to MinimumPercentage..MaximumPercentage and then stored
        // clamped to 0..1; the colour uses the value before that second clamp.
        if (v < this.MinimumPercentage)
        {
            v = this.MinimumPercentage;
        }
        else if (v > this.MaximumPercentage)
        {
            v = this.MaximumPercentage;
        }

        // Changes smaller than FMath.Epsilon are ignored unless force is set, which also reapplies
        // the colour for an unchanged value.
        if (force || Mathf.Abs(this.mPercentage - v) >= FMath.Epsilon)
        {
            this.mPercentage = Mathf.Clamp01(v);

            Color color = this.GetForegroundColor(v);
            this.mForeground.Color = color;

            // The clipper is resized from this value only when SelfResizeExtents next runs.
            this.MarkDirtyRecursive();
        }
    }
}
