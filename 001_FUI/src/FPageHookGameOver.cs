/*
 * Builds a modal dialog once in the constructor. Each time it is added to the stage, it reads the
 * world's result, fills in the title, score and stars, lays out the dialog and scales it in. Won
 * is read live from the world's State, so text and layout follow whatever the world holds at that
 * moment. After a win, the rating page may be pushed once the transition and the star animation
 * have finished. The buttons restart a map through StartMap, which may show an interstitial first,
 * or quit to the map picker.
 */
using System.Collections.Generic;
using UnityEngine;

// The result of a map, pushed by the world on a win or a loss: the score counting up, the stars
// earned, and the way on (retry, the next map on a win, the map picker).
public class FPageHookGameOver : FUIPage
{
    protected const int cMaxStars = 3;
    protected const float cStarBarTime = 1.5f;
    protected const float cStarAnimationTime = 0.4f;

    protected FHookWorld mWorld;

    protected FUICollider mCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected FLabel mTitleText;
    protected FUIPinballText mScoreText;
    protected FUIStarDisplay mStarDisplay;
    protected FNodeStack mButtonStack;

    protected FUIButtonSelection mRetryButton;
    protected FUIButtonSelection mNextButton;
    protected FUIButtonSelection mMainMenuButton;

    protected bool mRatingPending;

    public FPageHookGameOver(string name, FHookWorld world) : base(name)
    {
        mWorld = world;

        Modal = true;
        TransitionStyle = TransitionStyles.Scale;

        mCollider = new FUICollider(Name + ".Collider", false);
        mCollider.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(mCollider);

        mBackground = new FSlicedSprite(Name + ".Background", "Dialog002.png");
        mBackground.SetParent(mDialog);

        mTitleText = new FLabel("DefaultStyle", string.Empty, 72, true, true);
        mTitleText.Color = FColorNames.Get("UI.TextColor.Title");
        mTitleText.SetParent(mBackground);

        mScoreText = new FUIPinballText(Name + ".Score", "DefaultStyleStroke", "0", 96);
        mScoreText.SetParent(mBackground);

        mStarDisplay = new FUIStarDisplay(Name + ".Stars", cMaxStars);
        mStarDisplay.SetParent(mBackground);

        mButtonStack = new FNodeStack(Name + ".Buttons", FNodeStack.Modes.Under, 16);
        mButtonStack.SetParent(mBackground);

        // These buttons are created once; LayoutPage decides on each layout which of them are
        // stacked.
        mNextButton = AllocateButton("PageHookGameOver.NextButton", HandleNextButton);
        mRetryButton = AllocateButton("PageHookGameOver.RetryButton", HandleRetryButton);
        mMainMenuButton = AllocateButton("PageHookGameOver.MainMenuButton", HandleMainMenuButton);
    }

    public bool Won
    {
        get { return mWorld.State == FHookWorld.eWorldState.GameOverWin; }
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        Vector2 dialogSize = new Vector2(800, 1100);
        Vector2 buttonSize = new Vector2(400, 128);
        float margin = 32;

        mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        mBackground.DockInside(mDialog, InnerDock.Center, dialogSize);

        mTitleText.DockInside(mBackground, InnerDock.Top, dialogSize.x - margin * 2, 96, 0, -margin);
        mScoreText.DockOutside(mTitleText, OuterDock.Bottom, dialogSize.x - margin * 2, 128, 0, -margin);
        mStarDisplay.DockOutside(mScoreText, OuterDock.Bottom, dialogSize.x - margin * 4, 96, 0, -margin);
        mStarDisplay.Layout(new Vector2(dialogSize.x - margin * 4, 96));

        // The stack is sized for three buttons with 16 between them: 3 × 128 + 2 × 16 = 416 high.
        mButtonStack.DockInside(mBackground, InnerDock.Bottom, buttonSize.x, 3 * buttonSize.y + 2 * 16, 0, margin);
        // The stack is rebuilt on each layout, so Next appears only after a win with an unlocked
        // next map.
        mButtonStack.ClearStack();
        if (Won && GetNextMap() != null)
        {
            mButtonStack.StackChild(mNextButton, buttonSize, new Vector2());
        }
        mButtonStack.StackChild(mRetryButton, buttonSize, new Vector2());
        mButtonStack.StackChild(mMainMenuButton, buttonSize, new Vector2());

        MarkDirtyRecursive();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // SyncResult runs before LayoutPage so the texts are filled before the dialog is laid out.
        SyncResult();
        LayoutPage();
        TransitionIn(mDialog);
    }

    protected void SyncResult()
    {
        bool won = Won;
        mTitleText.Text = GetText(won ? "PageHookGameOver.Win" : "PageHookGameOver.Lose");

        // Setting 0 with a time of 0 first makes the score count up from zero to the world's score
        // over cStarBarTime, the same time the star bar takes.
        mScoreText.SetNumber(0, 0, true);
        mScoreText.SetNumber(mWorld.Score, cStarBarTime, false, string.Empty);

        FSalsaMap map = FSalsaCampaignManager.GetMapWithName(mWorld.MapName, false);
        // Stars are shown only on a win and only when the map has exactly three star scores;
        // otherwise the display is never started.
        if (won && map != null && map.StarScores != null && map.StarScores.Count == cMaxStars)
        {
            // The third star score sets the scale. With star scores of 1000, 2000 and 4000 the
            // marks sit at 0.25, 0.5 and 1, and a score of 3000 fills the bar to 0.75.
            float maxScore = map.StarScores[cMaxStars - 1];
            List<float> starPercentages = new List<float>();
            for (int i = 0; i < cMaxStars; ++i)
            {
                starPercentages.Add(map.StarScores[i] / maxScore);
            }

            mStarDisplay.SetStarData(map.GetStarsForScore(mWorld.Score), starPercentages, Mathf.Clamp01(mWorld.Score / maxScore), cStarBarTime, cStarAnimationTime);
            mStarDisplay.Start();
        }

        mRatingPending = won && FApp.PlayerData.CanShowRatingPage();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Waits for the dialog's transition in and, if the stars were started, for their animation
        // to end. The flag is cleared first so the rating page is pushed only once.
        if (mRatingPending && !TransitionInInProgress && (!mStarDisplay.Started || mStarDisplay.Done))
        {
            mRatingPending = false;
            FApp.HUD.PushPage(new FPageRating("PageRating"), true, false);
        }
    }

    public override void TransitionOut()
    {
        TransitionOut(mDialog);
    }

    protected FSalsaMap GetNextMap()
    {
        FSalsaMap nextMap = FSalsaCampaignManager.GetNextMap(mWorld.MapName);
        // A next map that exists but is still locked counts as none.
        if (nextMap == null || !FApp.PlayerData.GetSalsaMapUnlocked(nextMap.Name))
        {
            return null;
        }
        return nextMap;
    }

    protected static string GetText(string stringId)
    {
        string loc = FLoc.GetString(stringId, false);
        // A missing translation shows the string id itself.
        return string.IsNullOrEmpty(loc) ? stringId : loc;
    }

    // Starts a map, after the interstitial when one is due (as the pause page's restart does).
    public static void StartMap(string mapName)
    {
        // The plain interstitial is preferred, and the video one is tried only when the plain one
        // isn't ready; either way the map starts from the ad's callback. With no ad due, or with
        // an ad already showing, the map starts at once.
        if (FApp.PlayerData.ShouldShowAd && FApp.TapDaq.InterstitialReady && !FApp.TapDaq.IsShowingAd)
        {
            FApp.TapDaq.ShowInterstitial(() => { FApp.StartLocalGameHook(mapName); });
        }
        else if (FApp.PlayerData.ShouldShowAd && FApp.TapDaq.VideoInterstitialReady && !FApp.TapDaq.IsShowingAd)
        {
            FApp.TapDaq.ShowVideoInterstitial(() => { FApp.StartLocalGameHook(mapName); });
        }
        else
        {
            FApp.StartLocalGameHook(mapName);
        }
    }

    protected void HandleRetryButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        StartMap(mWorld.MapName);
        // The page is removed at once, even when the map start waits for an ad callback.
        FApp.HUD.RemovePage(this);
    }

    protected void HandleNextButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FSalsaMap nextMap = GetNextMap();
        if (nextMap == null)
        {
            // Nothing happens if the next map is missing or locked when the button is pressed.
            return;
        }

        StartMap(nextMap.Name);
        FApp.HUD.RemovePage(this);
    }

    protected void HandleMainMenuButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.QuitGame(FApp.HUD.PageMapPicker);
    }
}
