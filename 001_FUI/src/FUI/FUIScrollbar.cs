/*
 * Provides letterbox screen-size helpers and a scrollbar node that mirrors and drives an
 * FUIScrollList. The scrollbar polls the list each frame from HandleUpdate, which it registers
 * when it joins the stage and drops when it leaves. When the list's scroll position or content
 * size changes, or mUpdateButtons forces it, the scrollbar recolours the arrow buttons and resizes
 * and repositions the thumb inside the gutter. Input flows the other way: arrow buttons, gutter
 * presses and thumb drags call the list's scroll methods, and during a drag the per-frame thumb
 * placement stands aside so the drag handler alone positions the thumb. UpdateSize must run before
 * the sizes mean anything, since it derives the button, gutter and thumb sizes and then calls
 * Layout.
 */
using System;
using UnityEngine;

namespace FUI
{
    /// <summary>
    /// Fixed-height letterbox bars at the top and bottom of the Futile screen; both helpers read
    /// the current screen size on every access.
    /// </summary>
    static class Screens
    {
        public const float cLetterboxHeight = 150.0f;
        public static Vector2 LetterboxSize
        {
            get
            {
                return new Vector2(Futile.Screen.Width, cLetterboxHeight);
            }
        }

        public static float ScreenHeightMinusLetterboxes
        {
            get
            {
                // Subtracts one bar for the top and one for the bottom: on a screen 1080 high this
                // gives 1080 - 150 - 150 = 780.
                return Futile.Screen.Height - cLetterboxHeight - cLetterboxHeight;
            }
        }
    }
}

public class FUIScrollbar : FNode
{
    protected const float cValueChangeInterval = 0f;
    private static readonly Color cDefaultGutterColor = new Color(1f, 1f, 1f, 0.8f);

    public enum Orientations
    {
        Vertical,
        Horizontal
    };

    private const string cDefaultGutterSprite = "ScrollBarGutter.png";
    private const string cDefaultThumbSprite = "ScrollBarPip.png";
    private const string cDefaultButtonUpSprite = "ScrollArrowUp.png";
    private const string cDefaultButtonDownSprite = "ScrollArrowDown.png";
    private const string cDefaultButtonLeftSprite = "ScrollArrowLeft.png";
    private const string cDefaultButtonRightSprite = "ScrollArrowRight.png";
    /// <summary>
    /// These fade rates apply only in the mobile style. HandleUpdate steps alpha by unscaled frame
    /// time over these durations, so a full fade in takes a quarter second and a fade out one
    /// second, whatever the game's time scale.
    /// </summary>
    private const float cScrollBarFadeInDuration = 0.25f;
    private const float cScrollBarFadeOutDuration = 1.0f;

    protected FUIScrollList mList;

    protected FUICollider mGutterCollider;
    /// <summary>
    /// Forces the next HandleUpdate to refresh the button colours and the thumb even when the list
    /// has not moved; it is set on stage entry and after each arrow-button scroll.
    /// </summary>
    protected bool mUpdateButtons;

    protected FUIButton mButtonUp;
    protected FUIButton mButtonDown;
    protected FUIButton mThumb;
    protected FSlicedSprite mGutter;

    protected bool mDragging;
    /// <summary>
    /// Where on the thumb the press landed, recorded by HandleThumbTap and subtracted during drags
    /// so the thumb keeps its grab point instead of jumping under the pointer.
    /// </summary>
    protected Vector2 mDragOffset = new Vector2(0.0f, 0.0f);
    protected Color mButtonDisabledColor = new Color(0.3f, 0.3f, 0.3f);

    /// <summary>
    /// While one of these flags is set, HandleUpdate repeats that button's scroll step every frame
    /// until a release or cancel clears both.
    /// </summary>
    protected bool mScrollingUp;
    protected bool mScrollingDown;

    protected Vector2 mSize = Vector2.zero;

    /// <summary>
    /// Scroll position and content size seen at the last refresh; HandleUpdate compares against
    /// these to skip work when nothing changed.
    /// </summary>
    protected Vector2 mLastScrollPosition = Vector2.zero;
    protected Vector2 mLastScrollNodeSize = Vector2.zero;

    protected DateTime mValueChangeCooldown = DateTime.MinValue;

    /// <summary>
    /// Navigation input read by HandleUpdate in gamepad mode and zeroed every frame, so a value
    /// only acts for the frame in which it was set.
    /// </summary>
    protected Vector2 mNav = Vector2.zero;

    public FUIScrollbar(string name, Orientations orientation, FUIScrollList list) : base(name)
    {
        this.Orientation = orientation;
        this.mList = list;

        // Set before any children are built because the blocks below check it. With it true, no
        // gutter collider or arrow buttons are created and those fields stay null, so later code
        // null-checks them.
        this.MobileScrollbarStyle = true;

        this.mGutter = new FSlicedSprite(FUIScrollbar.cDefaultGutterSprite);
        this.mGutter.SetParent(this, false);
        this.mGutter.Color = FUIScrollbar.cDefaultGutterColor;

        if (!this.MobileScrollbarStyle)
        {
            this.mGutterCollider = new FUICollider("GutterCollider", false);
            this.mGutterCollider.SetParent(this.mGutter, false);
            this.mGutterCollider.AddSignalPress(HandleGutterPress);
            this.mGutterCollider.ExpandToFill(this.mGutter);
        }

        this.AnimateButtonScroll = true;

        // scrollbuttons; optional
        if (!this.MobileScrollbarStyle)
        {
            this.mButtonUp = new FUIButton(this.Name + "ButtonUp");
            this.mButtonUp.SetParent(this, false);
            if (this.IsVertical)
            {
                this.mButtonUp.SetBackground(FUIScrollbar.cDefaultButtonUpSprite);
            }
            else
            {
                this.mButtonUp.SetBackground(FUIScrollbar.cDefaultButtonLeftSprite);
            }
            this.mButtonUp.AddHandleTap(this.HandleButtonUp);

            this.mButtonDown = new FUIButton(this.Name + "ButtonDown");
            this.mButtonDown.SetParent(this, false);
            if (this.IsVertical)
            {
                this.mButtonDown.SetBackground(FUIScrollbar.cDefaultButtonDownSprite);
            }
            else
            {
                this.mButtonDown.SetBackground(FUIScrollbar.cDefaultButtonRightSprite);
            }
            this.mButtonDown.AddHandleTap(this.HandleButtonDown);

            this.mButtonUp.AddHandleRelease(this.HandleButtonRelease);
            this.mButtonUp.AddHandleCancel(this.HandleButtonCancel);
            this.mButtonDown.AddHandleRelease(this.HandleButtonRelease);
            this.mButtonDown.AddHandleCancel(this.HandleButtonCancel);
        }

        // thumb
        this.mThumb = new FUIButton(this.Name + "Thumb");
        // The thumb is a child of the gutter, not of the scrollbar, so its docking offsets are
        // measured in gutter space.
        this.mThumb.SetParent(this.mGutter, false);
        this.mThumb.SetBackground(FUIScrollbar.cDefaultThumbSprite);
        this.mThumb.AddHandleTap(this.HandleThumbTap);
        this.mThumb.AddHandleMove(this.HandleThumbMove);
        this.mThumb.AddHandleRelease(this.HandleThumbRelease);
        this.mThumb.AddHandleCancel(this.HandleThumbCancel);

        if (this.MobileScrollbarStyle)
        {
            // In the mobile style the thumb only shows the position; with its collider off, it
            // cannot be tapped or dragged.
            this.mThumb.Collider.Enabled = false;
        }

        this.mThumb.DisableRenderLayerSharingRecursive(true);
    }

    public Color ButtonDisabledColor
    {
        get { return this.mButtonDisabledColor; }
        set { this.mButtonDisabledColor = value; }
    }

    public Orientations Orientation { get; protected set; }

    public bool IsVertical
    {
        get { return this.Orientation == Orientations.Vertical; }
    }

    public bool IsHorizontal
    {
        get { return this.Orientation == Orientations.Horizontal; }
    }

    public bool MobileScrollbarStyle { get; protected set; }

    public FUIScrollList List
    {
        get { return this.mList; }
    }

    public Vector2 ButtonSize { get; protected set; }

    public Vector2 GutterSize { get; protected set; }

    public Vector2 ThumbSize { get; protected set; }

    public bool AnimateButtonScroll { get; set; }
    public bool ShouldBeVisible { get; set; }

    /// <summary>
    /// Derives the child sizes from the overall size. Mobile vertical with size (10, 400) gives a
    /// (10, 20) button and a gutter of the full (10, 400). Classic vertical with size (20, 400)
    /// gives square 20 x 20 buttons and a gutter 400 - 2 * 20 = 360 tall, leaving room for an arrow
    /// at each end. The thumb starts at the button size, and HandleUpdate later stretches it along
    /// the scroll axis.
    /// </summary>
    public void UpdateSize(Vector2 size)
    {
        this.mSize = size;
        if (this.MobileScrollbarStyle)
        {
            if (this.IsVertical)
            {
                this.ButtonSize = new Vector2(this.mSize.x, this.mSize.x * 2.0f);
            }
            else
            {
                this.ButtonSize = new Vector2(this.mSize.y, this.mSize.y);
            }
            this.GutterSize = new Vector2(this.mSize.x, this.mSize.y);
            // Mobile bars start hidden; HandleUpdate fades alpha toward whatever ShouldBeVisible
            // holds, so a caller shows the bar by setting it to true.
            this.ShouldBeVisible = false;
        }
        else
        {
            if (this.IsVertical)
            {
                this.ButtonSize = new Vector2(this.mSize.x, this.mSize.x);
                this.GutterSize = new Vector2(this.mSize.x, this.mSize.y - this.ButtonSize.y * 2.0f);
            }
            else
            {
                this.ButtonSize = new Vector2(this.mSize.y, this.mSize.y);
                this.GutterSize = new Vector2(this.mSize.x - this.ButtonSize.x * 2.0f, this.mSize.y);
            }
            this.ShouldBeVisible = true;
        }

        this.ThumbSize = this.ButtonSize;
        this.Layout();
    }

    /// <summary>
    /// Docks the gutter in the centre, the arrows at the two ends of the scroll axis (north/south
    /// or west/east) and the thumb centred in the gutter. The thumb's real position along the
    /// gutter is set later by HandleUpdate or by a drag.
    /// </summary>
    public void Layout()
    {
        if (this.mGutter != null)
        {
            this.mGutter.DockInside(this, InnerDock.Center, this.GutterSize);
        }

        // Layout the buttons and the thumb.
        if (this.IsVertical)
        {
            if (this.mButtonUp != null)
            {
                this.mButtonUp.DockInside(this, InnerDock.North, this.ButtonSize);
            }

            if (this.mButtonDown != null)
            {
                this.mButtonDown.DockInside(this, InnerDock.South, this.ButtonSize);
            }
        }
        else
        {
            if (this.mButtonUp != null)
            {
                this.mButtonUp.DockInside(this, InnerDock.West, this.ButtonSize);
            }

            if (this.mButtonDown != null)
            {
                this.mButtonDown.DockInside(this, InnerDock.East, this.ButtonSize);
            }
        }

        if (this.mThumb != null)
        {
            this.mThumb.DockInside(this.mGutter, InnerDock.Center, this.ThumbSize);
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Removing first keeps the handler from being registered twice if this runs again while it
        // is still registered.
        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
        Futile.Instance.AddSignalUpdate(this.HandleUpdate);

        // Forces a full refresh on the first update after joining the stage.
        this.mUpdateButtons = true;
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (this.mList == null)
        {
            return;
        }

        float dt = Time.deltaTime;

        if (this.MobileScrollbarStyle)
        {
            // Alpha moves toward its target by a fixed amount per unscaled second and is clamped
            // to 0..1; at 60 fps, each frame of a fade in adds about 0.067.
            if (this.ShouldBeVisible && this.Alpha < 1f)
            {
                float progress = Mathf.Min(this.Alpha + Time.unscaledDeltaTime / FUIScrollbar.cScrollBarFadeInDuration, 1f);
                this.Alpha = progress;
            }
            else if (!this.ShouldBeVisible && this.Alpha > 0f)
            {
                float progress = Mathf.Max(this.Alpha - Time.unscaledDeltaTime / FUIScrollbar.cScrollBarFadeOutDuration, 0f);
                this.Alpha = progress;
            }            
        }

        if (FInputManager.GamepadMode)
        {
            // Stick values inside a radius of 0.25 are filtered out. After that only the sign on
            // the scroll axis matters: positive means up (or left) and negative means down (or
            // right).
            Vector2 dPadSimulatedNav = FInputManager.RadialDeadzoneFilter(this.mNav, 0.25f);
            if (!FUtil.Approximately(dPadSimulatedNav, Vector2.zero))
            {
                bool up = this.IsVertical ? dPadSimulatedNav.y > 0.0f : dPadSimulatedNav.x > 0.0f;
                bool down = this.IsVertical ? dPadSimulatedNav.y < 0.0f : dPadSimulatedNav.x < 0.0f;

                if (up)
                {
                    this.DoHandleButtonUp();
                }
                else if (down)
                {
                    this.DoHandleButtonDown();
                }
            }
        }

        this.mNav = Vector2.zero;

        if (this.mScrollingUp)
        {
            this.DoHandleButtonUp();
        }
        else if (this.mScrollingDown)
        {
            this.DoHandleButtonDown();
        }

        // Unless a refresh is forced, stop here when neither the scroll position nor the content
        // size has changed along this bar's axis since the last refresh.
        if (!this.mUpdateButtons)
        {
            if (this.IsVertical)
            {
                if (Mathf.Abs(this.mLastScrollPosition.y - this.mList.ScrollPosition.y) < Mathf.Epsilon &&
                    Mathf.Abs(this.mLastScrollNodeSize.y - this.mList.ScrollNodeHeight) < Mathf.Epsilon)
                {
                    return;
                }
            }
            else
            {
                if (Mathf.Abs(this.mLastScrollPosition.x - this.mList.ScrollPosition.x) < Mathf.Epsilon &&
                    Mathf.Abs(this.mLastScrollNodeSize.x - this.mList.ScrollNodeWidth) < Mathf.Epsilon)
                {
                    return;
                }
            }
        }

        this.mLastScrollPosition = this.mList.ScrollPosition;
        this.mLastScrollNodeSize.x = this.mList.ScrollNodeWidth;
        this.mLastScrollNodeSize.y = this.mList.ScrollNodeHeight;

        this.mUpdateButtons = false;

        // Each arrow is greyed with ButtonDisabledColor once the list reaches the matching end,
        // and set back to white otherwise.
        if (this.mButtonUp != null)
        {
            if (this.IsVertical && this.mList.IsAtTop())
            {
                this.mButtonUp.Color = this.mButtonDisabledColor;
            }
            else if (this.IsHorizontal && this.mList.IsAtLeft())
            {
                this.mButtonUp.Color = this.mButtonDisabledColor;
            }
            else
            {
                this.mButtonUp.Color = Color.white;
            }
        }

        if (this.mButtonDown != null)
        {
            if (this.IsVertical && this.mList.IsAtBottom())
            {
                this.mButtonDown.Color = this.mButtonDisabledColor;
            }
            else if (this.IsHorizontal && this.mList.IsAtRight())
            {
                this.mButtonDown.Color = this.mButtonDisabledColor;
            }
            else
            {
                this.mButtonDown.Color = Color.white;
            }
        }

        if (this.IsVertical)
        {
            // Skipped during a drag so the drag handler owns the thumb's position, and when the
            // content height is zero so it is never divided by.
            if (this.mThumb != null && this.mList.ScrollNodeHeight > 0.0f && !this.mDragging)
            {
                // Fraction of the content that fits in the list's view, e.g. 200 / 800 = 0.25.
                float parentContentPercentageShown = this.mList.Height / this.mList.ScrollNodeHeight;
                if (parentContentPercentageShown >= 1.0f)
                {
                    // We're showing all content; no need to show scroll bar.
                    this.ThumbSize = new Vector2(this.ThumbSize.x, this.GutterSize.y);

                    // Detaching the thumb hides it along with the whole bar; the branch below
                    // reattaches it to the gutter once the content overflows again.
                    this.mThumb.Unparent();
                    this.mThumb.DockInside(this.mGutter, InnerDock.Center, this.ThumbSize);
                    this.Visible = false;
                }
                else
                {
                    this.Visible = true;
                    // The thumb's length is the visible fraction of the gutter, but never shorter
                    // than the gutter's width: 0.25 * 400 = 100.
                    this.ThumbSize = new Vector2(this.ThumbSize.x, Mathf.Max(parentContentPercentageShown * this.GutterSize.y, this.GutterSize.x));

                    // Converts the clamped scroll position to a fraction of the content height
                    // measured from the top. With content 800 and view 200 the offset is -300, so
                    // a scroll Y of -300 maps to 0 and a scroll Y of 300 maps to 600 / 800 = 0.75.
                    // On a 400 gutter that gives an offset of 0 or 300, and a thumb 100 long
                    // placed 300 below the north edge ends exactly at the gutter's south edge.
                    float ySanitizeOffset = -(this.mList.ScrollNodeHeight - this.mList.Height) / 2.0f;
                    float clampedPosition = (Mathf.Clamp(this.mList.ScrollPosition.y, this.mList.GetMinScrollY(), this.mList.GetMaxScrollY()) - ySanitizeOffset) / this.mList.ScrollNodeHeight;

                    float offset = clampedPosition * this.GutterSize.y;

                    // Reattaches the thumb in case the all-content branch detached it on an
                    // earlier frame, then places it at an offset from the gutter's north edge.
                    this.mThumb.SetParent(this.mGutter, false);
                    this.mThumb.DockInside(this.mGutter, InnerDock.North, this.ThumbSize, 0, -offset);
                }
            }
        }
        else
        {
            // The same as the vertical case but along x: the thumb's length is the visible width
            // fraction, with the gutter height as its minimum, and its position is measured from
            // the gutter's east edge.
            if (this.mThumb != null && this.mList.ScrollNodeWidth > 0.0f && !this.mDragging)
            {
                float parentContentPercentageShown = this.mList.Width / this.mList.ScrollNodeWidth;
                if (parentContentPercentageShown >= 1.0f)
                {
                    // We're showing all content; no need to show scroll bar.
                    this.ThumbSize = new Vector2(this.GutterSize.x, this.ThumbSize.y);

                    this.mThumb.Unparent();
                    this.mThumb.DockInside(this.mGutter, InnerDock.Center, this.ThumbSize);
                    this.Visible = false;
                }
                else
                {
                    this.Visible = true;
                    this.ThumbSize = new Vector2(Mathf.Max(parentContentPercentageShown * this.GutterSize.x, this.GutterSize.y), this.ThumbSize.y);

                    float xSanitizeOffset = -(this.mList.ScrollNodeWidth - this.mList.Width) / 2.0f;
                    float clampedPosition = (Mathf.Clamp(this.mList.ScrollPosition.x, this.mList.GetMinScrollX(), this.mList.GetMaxScrollX()) - xSanitizeOffset) / this.mList.ScrollNodeWidth;

                    float offset = clampedPosition * this.GutterSize.x;

                    this.mThumb.SetParent(this.mGutter, false);
                    this.mThumb.DockInside(this.mGutter, InnerDock.East, this.ThumbSize, -offset, 0);
                }
            }
        }

        this.MarkDirtyRecursive();
    }

    /// <summary>
    /// Pressing an arrow scrolls once at once and sets the held flag, so HandleUpdate keeps
    /// scrolling each frame until release or cancel.
    /// </summary>
    protected void HandleButtonUp(FUIButton button, Vector2 localOffset)
    {
        this.mScrollingUp = true;
        this.DoHandleButtonUp();
    }

    /// <summary>
    /// Shared by arrow taps, held arrows and gamepad navigation. It does nothing at the top (or
    /// left) end, so no click sound plays there; otherwise it scrolls one button step and forces a
    /// refresh so the arrow colours and the thumb follow.
    /// </summary>
    protected void DoHandleButtonUp()
    {
        if (this.IsVertical)
        {
            if (this.mList != null && !this.mList.IsAtTop())
            {
                FApp.SoundManager.PlaySoundSet("UIButton");
                this.mList.ScrollUpButton(this.AnimateButtonScroll);
                this.mUpdateButtons = true;
            }
        }
        else
        {
            if (this.mList != null && !this.mList.IsAtLeft())
            {
                FApp.SoundManager.PlaySoundSet("UIButton");
                this.mList.ScrollLeftButton(this.AnimateButtonScroll);
                this.mUpdateButtons = true;
            }
        }
    }

    protected void HandleButtonDown(FUIButton button, Vector2 localOffset)
    {
        this.mScrollingDown = true;
        this.DoHandleButtonDown();
    }

    /// <summary>
    /// Mirrors DoHandleButtonUp toward the bottom or right end, with the same sound, scroll step
    /// and forced refresh.
    /// </summary>
    protected void DoHandleButtonDown()
    {
        if (this.IsVertical)
        {
            if (this.mList != null && !this.mList.IsAtBottom())
            {
                FApp.SoundManager.PlaySoundSet("UIButton");
                this.mList.ScrollDownButton(this.AnimateButtonScroll);
                this.mUpdateButtons = true;
            }
        }
        else
        {
            if (this.mList != null && !this.mList.IsAtRight())
            {
                FApp.SoundManager.PlaySoundSet("UIButton");
                this.mList.ScrollRightButton(this.AnimateButtonScroll);
                this.mUpdateButtons = true;
            }
        }
    }

    /// <summary>
    /// Release and cancel clear both held flags, whichever arrow started the hold.
    /// </summary>
    protected void HandleButtonRelease(FUIButton button)
    {
        this.mScrollingUp = false;
        this.mScrollingDown = false;
    }

    protected void HandleButtonCancel(FUIButton button)
    {
        this.mScrollingUp = false;
        this.mScrollingDown = false;
    }

    /// <summary>
    /// Starts a thumb drag; HandleThumbMove ignores movement until this has run.
    /// </summary>
    protected void HandleThumbTap(FUIButton button, Vector2 localOffset)
    {
        if (this.mList == null || this.mThumb == null)
        {
            return;
        }

        this.mDragOffset = localOffset;
        this.mDragging = true;
    }

    /// <summary>
    /// Each page method scrolls by one full view width or height, and does nothing when the list is
    /// already at that end.
    /// </summary>
    public void PageRight()
    {
        if (this.mList != null && !this.mList.IsAtRight())
        {
            this.mList.ScrollRight(this.mList.Width, this.AnimateButtonScroll);
        }
    }

    public void PageLeft()
    {
        if (this.mList != null && !this.mList.IsAtLeft())
        {
            this.mList.ScrollLeft(this.mList.Width, this.AnimateButtonScroll);
        }
    }

    public void PageUp()
    {
        if (this.mList != null && !this.mList.IsAtTop())
        {
            this.mList.ScrollUp(this.mList.Height, this.AnimateButtonScroll);
        }
    }

    public void PageDown()
    {
        if (this.mList != null && !this.mList.IsAtBottom())
        {
            this.mList.ScrollDown(this.mList.Height, this.AnimateButtonScroll);
        }
    }

    protected void HandleGutterPress(FUICollider collider, FTouch touch)
    {
        if (this.mThumb != null)
        {
            // Compares the press, in this node's space, with the thumb's extents; a press between
            // the thumb's two edges does nothing. Vertically, a press above the thumb pages up and
            // one below pages down; horizontally, a press to the right pages right and one to the
            // left pages left.
            Vector2 localPos = this.GlobalToLocal(touch.Position);
            if (this.IsVertical)
            {
                if (localPos.y > this.mThumb.Extents.yMax)
                {
                    this.PageUp();
                }
                else if (localPos.y < this.mThumb.Extents.yMin)
                {
                    this.PageDown();
                }
            }
            else
            {
                if (localPos.x > this.mThumb.Extents.xMax)
                {
                    this.PageRight();
                }
                else if (localPos.x < this.mThumb.Extents.xMin)
                {
                    this.PageLeft();
                }
            }
        }
    }

    protected void HandleThumbMove(FUIButton button, Vector2 localOffset)
    {
        if (this.mList == null || this.mThumb == null)
        {
            return;
        }

        if (!this.mDragging)
        {
            return;
        }

        if (this.IsVertical)
        {
            if (this.GutterSize.y < Mathf.Epsilon)
            {
                return;
            }

            // A minimum scroll of exactly zero is treated as nothing to scroll, so the drag ends
            // instead of moving the list.
            if (this.mList.GetMinScrollY() == 0.0f)
            {
                this.mDragging = false;
                return;
            }
        }
        else
        {
            if (this.GutterSize.x < Mathf.Epsilon)
            {
                return;
            }

            if (this.mList.GetMinScrollX() == 0.0f)
            {
                this.mDragging = false;
                return;
            }
        }

        // Takes the pointer from the thumb's local space to global space and then into this node's
        // space, minus the grab offset, giving where the thumb should sit.
        Vector2 pos = this.GlobalToLocal(button.LocalToGlobal(localOffset));
        Vector2 finalPos = pos - this.mDragOffset;

        if (this.IsVertical)
        {
            // Limits for the thumb's centre within the gutter: with a gutter of 400 and a thumb of
            // 100, they are 150 and -150.
            float realGutterHeight = this.GutterSize.y / 2.0f - this.ThumbSize.y / 2.0f;
            float retardedGutterHeight = -this.GutterSize.y / 2.0f + this.ThumbSize.y / 2.0f;

            finalPos.x = 0;
            finalPos.y = Mathf.Clamp(finalPos.y, retardedGutterHeight, realGutterHeight);

            // The top maps to 0 and the bottom to 1 because y grows upward: a position of 150
            // gives 1 - 300 / 300 = 0, -150 gives 1, and 0 gives 0.5.
            float percentY = 1.0f - ((finalPos.y - retardedGutterHeight) / (realGutterHeight - retardedGutterHeight));
            this.mList.ScrollToPercentageY(percentY);

            // Measured down from the north edge: 0 at the top limit and -300 at the bottom limit
            // in the example above.
            float visualOffset = finalPos.y - realGutterHeight;
            this.mThumb.DockInside(this.mGutter, InnerDock.North, this.ThumbSize, 0, visualOffset);
        }
        else
        {
            float realGutterWidth = this.GutterSize.x / 2.0f - this.ThumbSize.x / 2.0f;
            float retardedGutterWidth = -this.GutterSize.x / 2.0f + this.ThumbSize.x / 2.0f;

            finalPos.x = Mathf.Clamp(finalPos.x, retardedGutterWidth, realGutterWidth);
            finalPos.y = 0;

            // The left maps to 0 and the right to 1: with the same limits of -150 and 150, x =
            // -150 gives 0 and x = 0 gives 0.5.
            float percentX = ((finalPos.x - retardedGutterWidth) / (realGutterWidth - retardedGutterWidth));
            this.mList.ScrollToPercentageX(percentX);

            // Distance from the west edge: 0 at the left limit and 300 at the right limit.
            float visualOffset = finalPos.x - retardedGutterWidth;
            this.mThumb.DockInside(this.mGutter, InnerDock.West, this.ThumbSize, visualOffset, 0);
        }
    }

    /// <summary>
    /// Release and cancel both end the drag, letting HandleUpdate place the thumb from the list's
    /// scroll position again.
    /// </summary>
    protected void HandleThumbRelease(FUIButton button)
    {
        this.mDragging = false;
    }

    protected void HandleThumbCancel(FUIButton button)
    {
        this.mDragging = false;
    }

    /// <summary>
    /// The root-motion overrides have empty bodies, so none of the base versions run for this node.
    /// </summary>
    public override void SetRootMotionRecursive()
    {
    }

    public override void SetRootMotionRecursive(FNode refMotion)
    {
    }

    public override void SetRootMotionRecursiveThisAsRoot()
    {
    }
}
