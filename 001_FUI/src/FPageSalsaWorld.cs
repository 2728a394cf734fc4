/// <summary>
/// Builds the in-game HUD layer for a play page. A container filling the page holds a full-size
/// touch collider and two button stacks: a left stack with a back button, and a right stack with
/// pause and retry buttons. LayoutPage docks the stacks to the top corners and fills them with the
/// buttons that are currently enabled. The phase methods StartPregame, StartGame and EndGame switch
/// buttons on or off and restack them. Button presses, the Escape key and world touches all end in
/// virtual hooks that do nothing here, so subclasses supply the behaviour.
/// </summary>
public class FPageSalsaWorld : FUIPage
{
    // *** HUD** *
    protected FNode mHUDContainer;
    protected FUICollider mWorldCollider;

    protected FNodeStack mLeftMenuStack;
    protected FNodeStack mRightMenuStack;

    protected FUIButton mPauseButton;
    protected FUIButton mBackButton;
    protected FUIButton mRetryButton;
    protected FUIButton mBugButton;

    protected System.Collections.Generic.List<FUIButton> mLeftMenuButtons = new System.Collections.Generic.List<FUIButton>();
    protected System.Collections.Generic.List<FUIButton> mRightMenuButtons = new System.Collections.Generic.List<FUIButton>();

    protected bool mFirstInit = true;

    // *** CONSTRUCTORS ***
    public FPageSalsaWorld(string name) : base(name)
    {
        // Every HUD element is parented under this container, so TurnOn and TurnOff can show or
        // hide the whole HUD with one flag.
        mHUDContainer = new FNode(Name + ".UIContainer");

        mHUDContainer.SetParent(this);
        mHUDContainer.ExpandToFill(this);
        mHUDContainer.DisableRenderLayerSharingRecursive();
        mHUDContainer.ExpandToFill(this);

        // The collider fills the container and catches touches that no button takes. Press, move,
        // release and cancel each go to a virtual handler a subclass can override.
        mWorldCollider = new FUICollider(Name + ".WorldCollider");
        mWorldCollider.SetParent(mHUDContainer);
        mWorldCollider.AddSignalPress(HandleWorldTap);
        mWorldCollider.AddSignalMove(HandleWorldMove);
        mWorldCollider.AddSignalRelease(HandleWorldRelease);
        mWorldCollider.AddSignalCancel(HandleWorldCancel);

        mWorldCollider.ExpandToFill(mHUDContainer);

        mLeftMenuStack = new FNodeStack(Name + ".LeftMenuStack");
        mLeftMenuStack.SetParent(mHUDContainer);

        mRightMenuStack = new FNodeStack(Name + ".RightMenuStack");
        mRightMenuStack.SetParent(mHUDContainer);

        mPauseButton = new FUIButton(Name + ".MenuButton");
        mPauseButton.AddHandleRelease(HandleMenuButton);
        mPauseButton.SetBackground("ButtonMenu.png");
        // On mobile the hit area is scaled by 1.25 on each axis, so it is a quarter larger than
        // the drawn button.
        if (FApp.OnMobile())
        {
            mPauseButton.ColliderScale = new UnityEngine.Vector2(1.25f, 1.25f);
        }
        // List order is stacking order: the right stack holds pause then retry, and the left stack
        // holds back.
        mRightMenuButtons.Add(mPauseButton);

        mBackButton = new FUIButton(Name + ".BackButton");
        mBackButton.AddHandleRelease(HandleBackButton);
        mBackButton.SetBackground("ButtonBack.png");
        if (FApp.OnMobile())
        {
            mBackButton.ColliderScale = new UnityEngine.Vector2(1.25f, 1.25f);
        }
        mLeftMenuButtons.Add(mBackButton);

        mRetryButton = new FUIButton(Name + ".RetryButton");
        mRetryButton.AddHandleRelease(HandleRetryButton);
        mRetryButton.SetBackground("ButtonRetry.png");
        if (FApp.OnMobile())
        {
            mRetryButton.ColliderScale = new UnityEngine.Vector2(1.25f, 1.25f);
        }
        mRightMenuButtons.Add(mRetryButton);
    }

    // *** PUBLIC PROPERTIES ***
    public FNode HUDContainer
    {
        get { return mHUDContainer; }
    }

    public bool IsUIOn
    {
        get { return true; }
    }

    // *** PUBLIC METHODS ***
    public override void LayoutPage()
    {
        base.LayoutPage();

        UnityEngine.Vector2 buttonSize = new UnityEngine.Vector2(128, 128);
        UnityEngine.Vector2 buttonSpacing = new UnityEngine.Vector2(0, 24);

        // Stack height counts every button in the list, enabled or not. For two right buttons it
        // is 2*128 + 1*24 = 280. The spacing is used only here; StackChild receives just the
        // button size.
        UnityEngine.Vector2 leftStackSize = new UnityEngine.Vector2(buttonSize.x, mLeftMenuButtons.Count * buttonSize.y + (mLeftMenuButtons.Count - 1) * buttonSpacing.y);
        UnityEngine.Vector2 rightStackSize = new UnityEngine.Vector2(buttonSize.x, mRightMenuButtons.Count * buttonSize.y + (mRightMenuButtons.Count - 1) * buttonSpacing.y);

        // Both stacks sit 24 units in from the top edge, plus the device corner offset on iPhone
        // X. The value is passed negated as the vertical offset to DockInside.
        float menuEdgeOffset = 24f;
        if (FApp.OnIPhoneX())
        {
            menuEdgeOffset += FApp.GetIPhoneXCornerOffset();
        }

        mLeftMenuStack.DockInside(mHUDContainer, InnerDock.TopLeft, leftStackSize, 0f, -menuEdgeOffset);
        StackLeftMenu();
        mRightMenuStack.DockInside(mHUDContainer, InnerDock.TopRight, rightStackSize, 0f, -menuEdgeOffset);
        // The stack is cleared first and then refilled, so a button disabled since the last layout
        // drops out and none is stacked twice.
        mRightMenuStack.ClearStack(false);
        for (int i = 0; i < mRightMenuButtons.Count; ++i)
        {
            if (mRightMenuButtons[i].Enabled == true)
            {
                mRightMenuStack.StackChild(mRightMenuButtons[i], buttonSize);
            }
        }

        mFirstInit = false;

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Rebuilds a stack from its list, in list order, with each enabled button at 128x128.
    /// StackLeftMenu and StackRightMenu go through here, and the phase methods call them after
    /// changing which buttons are enabled.
    /// </summary>
    protected virtual void StackMenu(FNodeStack stack, System.Collections.Generic.List<FUIButton> buttons)
    {
        UnityEngine.Vector2 buttonSize = new UnityEngine.Vector2(128, 128);
        stack.ClearStack(false);
        for (int i = 0; i < buttons.Count; ++i)
        {
            if (buttons[i].Enabled == true)
            {
                stack.StackChild(buttons[i], buttonSize);
            }
        }
    }

    protected virtual void StackLeftMenu()
    {
        StackMenu(mLeftMenuStack, mLeftMenuButtons);
    }

    protected virtual void StackRightMenu()
    {
        StackMenu(mRightMenuStack, mRightMenuButtons);
    }

    public virtual bool IsPregame()
    {
        return false;
    }

    public virtual bool IsPlaying()
    {
        return false;
    }

    public virtual bool IsPostgame()
    {
        return false;
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Puts the world collider first in its parent's child order, so the button stacks created
        // after it sit above it.
        mWorldCollider.MoveToBottom();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
    }

    /// <summary>
    /// Escape pressed with no modifiers is consumed. Both branches end in DoHandleMenuButton,
    /// because ToggleMenuButton only forwards to it.
    /// </summary>
    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
        {
            return;
        }
        
        if (e.ConsumeMatchingKeyEvent(this, UnityEngine.KeyCode.Escape, UnityEngine.EventModifiers.None, true, true) == true)
        {
            if (FApp.HookWorld != null && FApp.HookWorld.State == HookState.Active)
            {
                DoHandleMenuButton();
            }
            else
            {
                ToggleMenuButton();
            }

            return;
        }
    }

    /// <summary>
    /// The world touch hooks are empty here; subclasses override them to react to touches on the
    /// play area.
    /// </summary>
    public virtual void HandleWorldTap(FUICollider collider, FTouch touch)
    {
    }

    public virtual void HandleWorldMove(FUICollider collider, FTouch touch)
    {
    }

    public virtual void HandleWorldRelease(FUICollider collider, FTouch touch)
    {
    }

    public virtual void HandleWorldCancel(FUICollider collider, FTouch touch)
    {
    }

    public void ToggleMenuButton()
    {
        DoHandleMenuButton();
    }

    protected void HandleMenuButton(FUIButton button)
    {
        DoHandleMenuButton();
    }

    protected void HandleBackButton(FUIButton button)
    {
        DoHandleBackButton();
    }
    
    /// <summary>
    /// Back and menu actions are empty at this level. The button handlers and the Escape key all
    /// route into them.
    /// </summary>
    protected virtual void DoHandleBackButton()
    {
    }

    protected virtual void DoHandleMenuButton()
    {
    }

    public void DoPauseGameUI()
    {
    }

    public void DoResumeGameUI()
    {
    }

    protected void HandleBugButton(FUIButton button)
    {
        FPluginRelay.ReportBug();
    }

    protected virtual void HandleRetryButton(FUIButton button)
    {
    }

    /// <summary>
    /// Pregame shows back and hides retry; StartGame does the reverse. Both restack both sides so
    /// the change appears at once.
    /// </summary>
    public virtual void StartPregame()
    {
        mBackButton.Enable(true);
        mRetryButton.Enable(false);
        StackLeftMenu();
        StackRightMenu();
    }

    public virtual void StartGame()
    {
        mBackButton.Enable(false);
        mRetryButton.Enable(true);
        StackLeftMenu();
        StackRightMenu();
    }

    /// <summary>
    /// Unparent removes the whole right stack, pause included, from the HUD. Back is re-enabled and
    /// only the left side is restacked.
    /// </summary>
    public virtual void EndGame()
    {
        mRightMenuStack.Unparent();
        mBackButton.Enable(true);
        StackLeftMenu();
    }

    /// <summary>
    /// Detaches both stacks from the HUD container; nothing in this class parents them back.
    /// </summary>
    public void HideAllButtonStacks()
    {
        mRightMenuStack.Unparent();
        mLeftMenuStack.Unparent();
    }

    /// <summary>
    /// Visibility is set on the container only, and the world collider lives inside that same
    /// container.
    /// </summary>
    public void TurnOn()
    {
        mHUDContainer.Visible = true;
    }

    public void TurnOff()
    {
        mHUDContainer.Visible = false;
    }
}
