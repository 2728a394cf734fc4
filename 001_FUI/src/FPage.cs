/*
 * Builds a centered dialog page: a full-screen collider, a dialog node with its own collider, a
 * sliced background, a title bar with a label, and a close button. LayoutPage sizes all of these
 * from the current screen size each time it runs. A press on the full-screen collider or on the
 * close button calls ClosePage, which plays a sound and transitions the dialog node out. When the
 * page is added to the stage it kills old tweens on the dialog, transitions it in and runs any
 * added-to-stage handler.
 */
using System;
using UnityEngine;

public class FPage : FUIPage
{
    // Background Collider
    protected FUICollider mWholeScreenCollider;
    protected FUICollider mDialogCollider;

    // Background Graphics
    protected FNode mDialog;
    protected FSlicedSprite mBackground;

    // Title
    protected FSprite mTitleBackground;
    protected FLabel mTitle;
    protected FUIButton mCloseButton;

    // Size of display
    protected Vector2 mDialogSize = Vector2.zero;
    protected Vector2 mTitleSize = Vector2.zero;
    protected Vector2 mContentSize = Vector2.zero;
    protected Vector2 mCloseButtonSize = Vector2.zero;
    protected float mBorderMargin = 8f;

    protected bool mPausesGame = true;

    /// <summary>
    /// Multicast handlers run from HandleAddedToStage and HandleRemovedFromStage.
    /// </summary>
    protected System.Action mAddedToStageEvent;
    protected System.Action mRemovedFromStageEvent;

    public FPage(string name) : base(name)
    {
        // Setup Tap Collider
        mWholeScreenCollider = new FUICollider(base.Name + ".WholeScreenCollider", false);
        mWholeScreenCollider.SetParent(this);
        mWholeScreenCollider.AddSignalPress(HandleScreenCollider);

        // Setup Dialog
        mDialog = new FNode(base.Name + ".Dialog");
        mDialog.SetParent(this);

        // Create Collider
        mDialogCollider = new FUICollider(base.Name + ".DialogCollider", false);
        mDialogCollider.SetParent(mDialog);
        mDialogCollider.ExpandToFill(mDialog);

        // Create Background
        mBackground = new FSlicedSprite(base.Name + ".DialogBackground", "Dialog002.png");
        mBackground.SetParent(mDialog);

        // Create the Title 
        mTitleBackground = new FSprite(base.Name + ".TitleBackground", "TitleBar.png");
        mTitleBackground.SetParent(mDialog);

        mTitle = new FLabel(base.Name + ".Title", "DefaultStyle", "[Title]", 72f, true);
        mTitle.Color = FColorNames.Get("UI.TextColor.Title");
        mTitle.SetParent(mDialog);
        mTitle.Justify(FNode.Sides.CenterX, FNode.Sides.Center);

        // Create the Close Button
        mCloseButton = new FUIButton(base.Name + ".CloseButton");
        mCloseButton.SetBackground("ButtonClose.png");
        mCloseButton.AddHandleRelease(HandleCloseButton);
        mCloseButton.SetParent(mDialog);

        // Every FPage defaults to scale transitions and to DarkenLower, so FHUD.SyncDarken darkens
        // all pages under it.
        TransitionStyle = FUIPage.TransitionStyles.Scale;
        DarkenLower = true;
    }

    /// <summary>
    /// Example on a 1920x1080 screen: the dialog is 1728x864, and the title is 1728 - 32 - 144 =
    /// 1552 wide and 80 high. That leaves room for a 72-wide close button on each side plus four
    /// margins. The content area is 1552 by 864 - 24 - 80 = 760.
    /// </summary>
    public override void LayoutPage()
    {
        base.LayoutPage();
        // Setup Sizes
        mDialogSize = new Vector2(Futile.Screen.Width * 0.9f, Futile.Screen.Height * 0.8f);
        mCloseButtonSize = new Vector2(72, 72);
        mTitleSize = new Vector2(mDialogSize.x - (mBorderMargin * 4) - (mCloseButtonSize.x * 2), 80f);
        mContentSize = new Vector2(mTitleSize.x, mDialogSize.y - (mBorderMargin * 3) - mTitleSize.y);

        // Tap Collider
        mWholeScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        // Myself
        mDialog.DockInside(this, InnerDock.Center, mDialogSize);

        // Background
        mBackground.DockInside(mDialog, InnerDock.Center, mDialogSize);

        // Title
        mTitleBackground.DockInside(mBackground, InnerDock.Top, mTitleSize, 0, -mBorderMargin);
        mTitle.DockInside(mTitleBackground, InnerDock.Center, mTitleSize);

        // Close button
        mCloseButton.DockOutside(mTitleBackground, OuterDock.BottomRight, mCloseButtonSize, mBorderMargin);

        MarkDirtyRecursive();
    }

    /// <summary>
    /// A press is ignored while the page is still transitioning in, so a tap during the opening
    /// animation does not close it.
    /// </summary>
    protected virtual void HandleScreenCollider(FUICollider collider, FTouch touch)
    {
        // Don't bother closing if it's quitting already
        if (!TransitionInInProgress)
        {
            ClosePage();
        }
    }

    /// <summary>
    /// Subclasses can override this. This version transitions mDialog out rather than the whole
    /// page node.
    /// </summary>
    public virtual void ClosePage()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        TransitionOut(mDialog);
    }

    #region FUIPageTransitions
    public override void TransitionIn()
    {
        TransitionIn(mDialog);
    }

    public override void TransitionOut()
    {
        TransitionOut(mDialog);
    }
    #endregion

    protected void HandleCloseButton(FUIButton button)
    {
        // Don't bother closing if it's quitting already
        if (!TransitionInInProgress)
        {
            ClosePage();
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Kills any tweens still running on mDialog before starting the transition in, so old and
        // new tweens do not drive the dialog at the same time; the added handler runs after the
        // transition starts.
        Go.killAllAbstractTweensWithTarget(mDialog);
        TransitionIn(mDialog);

        if (mAddedToStageEvent != null)
        {
            mAddedToStageEvent();
        }
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // No tween is left running on mDialog once the page leaves the stage.
        Go.killAllAbstractTweensWithTarget(mDialog);

        if (mRemovedFromStageEvent != null)
        {
            mRemovedFromStageEvent();
        }
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
    }

    public void AddHandleAddedToStage(System.Action handler)
    {
        // Removing the handler first means adding the same handler twice leaves a single
        // registration.
        mAddedToStageEvent -= handler;
        mAddedToStageEvent += handler;
    }

    public void RemoveHandleAddedToStage(System.Action handler)
    {
        mAddedToStageEvent -= handler;
    }

    public void ClearHandleAddedToStage()
    {
        // Drops every registered added-to-stage handler at once.
        mAddedToStageEvent = null;
    }

    public void AddHandleRemovedFromStage(System.Action handler)
    {
        // Same remove-then-add pattern, so no removed-from-stage handler is registered twice.
        mRemovedFromStageEvent -= handler;
        mRemovedFromStageEvent += handler;
    }

    public void RemoveHandleRemovedFromStage(System.Action handler)
    {
        mRemovedFromStageEvent -= handler;
    }

    public void ClearHandleremovedFromStage()
    {
        mRemovedFromStageEvent = null;
    }
}
