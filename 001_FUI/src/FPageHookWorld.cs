using UnityEngine;

// The hook world's in-game page: a tap anywhere grabs the hook in reach (the first tap starts
// the game), letting go releases it; the menu button pauses and resumes, the back button leaves
// for the map picker, retry restarts the map. Shows the time left and, before the start, the map's
// instructions.
public class FPageHookWorld : FPageSalsaWorld
{
    protected FHookWorld mWorld;

    protected FLabel mTimeLabel;
    protected FLabel mInstructionLabel;

    public FPageHookWorld(string name, FHookWorld world) : base(name)
    {
        mWorld = world;

        mTimeLabel = new FLabel("DefaultStyleStroke", string.Empty, 64, true, true);
        mTimeLabel.SetParent(mHUDContainer);

        mInstructionLabel = new FLabel("DefaultStyleStroke", mWorld.InstructionString ?? string.Empty, 48, true, true);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        mTimeLabel.DockInside(mHUDContainer, InnerDock.Top, 400, 96, 0, -24);
        mInstructionLabel.DockInside(mHUDContainer, InnerDock.Center, 1200, 128);

        MarkDirtyRecursive();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        mTimeLabel.Text = Mathf.CeilToInt(mWorld.RemainingSeconds).ToString();
    }

    public override void StartPregame()
    {
        base.StartPregame();

        if (!string.IsNullOrEmpty(mWorld.InstructionString))
        {
            mInstructionLabel.SetParent(mHUDContainer);
        }
    }

    public override void StartGame()
    {
        base.StartGame();

        mInstructionLabel.Unparent();
    }

    public override void HandleWorldTap(FUICollider collider, FTouch touch)
    {
        if (mWorld.IsPostgame || mWorld.IsPaused || mWorld.PausedWithUI)
        {
            return;
        }

        if (mWorld.IsPregame)
        {
            mWorld.StartGame();
        }

        mWorld.StartGrab(false);
    }

    public override void HandleWorldRelease(FUICollider collider, FTouch touch)
    {
        mWorld.StopGrab();
    }

    public override void HandleWorldCancel(FUICollider collider, FTouch touch)
    {
        mWorld.StopGrab();
    }

    protected override void DoHandleMenuButton()
    {
        if (mWorld.IsPostgame)
        {
            return;
        }

        if (mWorld.IsPaused || mWorld.PausedWithUI)
        {
            mWorld.RequestResumeGame();
        }
        else if (mWorld.IsPregame)
        {
            mWorld.DoPauseGameUI();
        }
        else
        {
            mWorld.RequestPauseGame(true);
        }
    }

    protected override void DoHandleBackButton()
    {
        FApp.QuitGame(FApp.HUD.PageMapPicker);
    }

    protected override void HandleRetryButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FPageHookGameOver.StartMap(mWorld.MapName);
    }
}
