/*
 * Drives whole play sessions through the booted game. Play hooks BuildLevel onto scene loads,
 * starts a map, hands the test the world once it is in pregame, and finally leaves the game on the
 * main menu so the next test in the shared "Game" collection starts from the same page. Tests feed
 * mouse presses and call the triggers' OnTriggerEnter2D directly with the unit's collider instead
 * of waiting for physics. They then step frames until the expected page tops the HUD. Several
 * tests save the player data, social platform or log hooks they change and put them back in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using Xunit;

// Plays a small level built in code when a map's scene loads (the level scenes are not written):
// a main camera, the control unit, two hooks, a win trigger and a lose trigger.
[Collection("Game")]
public class PlayTests
{
    /// <summary>
    /// Set by BuildLevel on every map scene load, so after Next, Retry or Restart these point at
    /// the triggers of the newest level, not the first one.
    /// </summary>
    FHookWinTrigger mWin;
    FHookLoseTrigger mLose;

    /// <summary>
    /// Runs for every scene load while Play is active; scenes whose name does not start with "Map",
    /// such as menu scenes, are left alone.
    /// </summary>
    void BuildLevel(Scene scene, LoadSceneMode mode)
    {
        if (!scene.name.StartsWith("Map")) return;
        // The MainCamera tag is what lets Camera.main find this camera; it sits at z -10 in front
        // of the level objects at z 0.
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 0, -10);

        // The unit's BoxCollider2D is the collider that UnitCollider later passes to the triggers.
        GameObject unit = new GameObject("CU");
        unit.AddComponent<BoxCollider2D>();
        unit.AddComponent<FHookControlUnit>();

        // Two hooks 5 units apart; the first test expects the first press to attach the unit to
        // Hooks[0].
        AddHook(0, new Vector3(3, 3, 0));
        AddHook(1, new Vector3(8, 3, 0));

        GameObject win = new GameObject("Win");
        win.AddComponent<BoxCollider2D>().isTrigger = true;
        mWin = win.AddComponent<FHookWinTrigger>();
        win.transform.position = new Vector3(12, 0, 0);

        GameObject lose = new GameObject("Lose");
        lose.AddComponent<BoxCollider2D>().isTrigger = true;
        mLose = lose.AddComponent<FHookLoseTrigger>();
        lose.transform.position = new Vector3(0, -10, 0);
    }

    /// <summary>
    /// Each hook gets its index and a radius of 6.
    /// </summary>
    static void AddHook(int index, Vector3 pos)
    {
        GameObject go = new GameObject("Hook" + index);
        go.transform.position = pos;
        FHook hook = go.AddComponent<FHook>();
        hook.Index = index;
        hook.Radius = 6;
    }

    // Waits for a loaded map's world page, in pregame.
    static FHookWorld WaitForPregame()
    {
        // All three conditions are needed: the world page must exist, be on top of the HUD and the
        // world must still be in pregame.
        GameFixture.StepUntil(() => FApp.PageHookWorld != null && FApp.HUD.TopPage == FApp.PageHookWorld && FApp.HookWorld.IsPregame);
        // A few extra frames let the page settle before the caller presses or taps.
        GameFixture.Step(15);
        return FApp.HookWorld;
    }

    // Presses the world where no button is, through the stand-in mouse; the release follows.
    static void Press(bool down)
    {
        // Each call steps 2 frames so the game sees this press or release before the next one is
        // fed.
        Input.FeedMouse(new Vector2(360, 640), down);
        GameFixture.Step(2);
    }

    /// <summary>
    /// Passing this collider to a trigger's OnTriggerEnter2D acts as the unit entering that
    /// trigger.
    /// </summary>
    static Collider2D UnitCollider(FHookWorld world)
    {
        return world.ControlUnit.GetComponent<Collider2D>();
    }

    // Plays the map (Map001 unless named) with the built level from its pregame, and leaves the game on the main menu.
    void Play(Action<FHookWorld> body, string map = "Map001")
    {
        // Subscribed before the map starts so its scene load builds the level, and kept through
        // the body so later Next, Retry and Restart loads rebuild it too.
        SceneManager.sceneLoaded += BuildLevel;
        try
        {
            FApp.StartLocalGameHook(map);
            body(WaitForPregame());
        }
        finally
        {
            // Unsubscribed even when the body fails; each test runs on a new PlayTests instance,
            // so a leftover handler would build a second level on later map loads.
            SceneManager.sceneLoaded -= BuildLevel;
            BackToMainMenu();
        }
    }

    // Leaves the map as the program's buttons do (to the map picker), then backs out to the main menu.
    static void BackToMainMenu()
    {
        // The world is already gone when the body itself quit to the map picker, as the game-over
        // and pause menu tests do.
        if (FApp.HookWorld != null)
        {
            FApp.QuitGame(FApp.HUD.PageMapPicker);
        }
        WaitForQuit();
        // Cancel on the map picker backs out to the main menu; if the game ended elsewhere this
        // tap is skipped.
        if (FApp.HUD.TopPage == FApp.HUD.PageMapPicker)
        {
            GameFixture.Tap(GameFixture.Button(FApp.HUD.PageMapPicker, "ButtonPageMapPicker.CancelButton"));
        }
        GameFixture.StepUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMainMenu);
        // Extra frames let the menu transition finish before the next test.
        GameFixture.Step(30);
    }

    static void WaitForQuit()
    {
        // Waits until the world is gone, quitting has finished and the load page is no longer on
        // top.
        GameFixture.StepUntil(() => FApp.HookWorld == null && !FApp.IsQuittingGame && FApp.HUD.TopPage != FApp.HUD.PageLoad);
        GameFixture.Step(30);
    }

    // The first grab starts the game; then let go.
    static void StartPlaying()
    {
        // A full press and release; the press both starts play and grabs a hook.
        Press(true);
        Press(false);
    }

    static FHookWorld WaitForGameOver(FHookWorld world)
    {
        // Waits for this world's game-over page, then gives it frames to finish showing before
        // buttons are tapped.
        GameFixture.StepUntil(() => FApp.HUD.TopPage == world.PageGameOver);
        GameFixture.Step(30);
        return world;
    }

    static void TapOn(FUIPage page, string button)
    {
        GameFixture.Tap(GameFixture.Button(page, button));
    }

    // The player's data as a fresh start would load it; the game writes it on a worker thread.
    static FPlayerData ReadSavedPlayerData(Func<FPlayerData, bool> written)
    {
        // Tries up to 100 times, 20 ms apart, about two seconds in all, each time loading fresh
        // data from disk. It returns the last load even if the predicate never held, so the
        // caller's asserts report the failure.
        FPlayerData data = null;
        for (int i = 0; i < 100 && (data == null || !written(data)); i++)
        {
            System.Threading.Thread.Sleep(20);
            data = new FPlayerData();
            data.PreLoad(true);
            data.Load();
        }
        return data;
    }

    [Fact]
    public void TheFirstGrabStartsTheGameAndTheWinTriggerWinsAndRecordsTheResult()
    {
        // Wraps the active Social platform so the test can read what the win reports; the inner
        // platform is put back in the finally block.
        RecordingSocial social = new RecordingSocial(Social.Active);
        Social.Active = social;
        try
        {
            Play(world =>
            {
                // Win count and best score are read first so the asserts compare changes, not
                // absolute values.
                FPlayerData data = FApp.PlayerData;
                int wins = data.GetSalsaMapWinCount("Map001");
                int oldBest = data.GetSalsaMapBestScore("Map001");
                // Map002's unlock and the FirstLevel achievement are cleared so the win has to set
                // them again.
                if (data.GetSalsaMapProgress("Map002") != null) data.GetSalsaMapProgress("Map002").Unlocked = false;
                FAchievementManager.GetByName("FirstLevel").Completed = false;

                Assert.True(world.IsPregame);
                // The first press in pregame switches the world to Playing and attaches the unit
                // to the first hook.
                Press(true);
                Assert.Equal(FHookWorld.eWorldState.Playing, world.State);
                Assert.Same(world.Hooks[0], world.ControlUnit.AttachedToHook);
                Transform unit = world.ControlUnit.transform, hook = world.Hooks[0].transform;
                Vector3 grabbedAt = unit.position;
                // Rope length at the moment of grabbing; after 30 frames the unit must have moved
                // but stay within it, with 0.001 allowed for rounding.
                float rope = Vector3.Distance(grabbedAt, hook.position);
                GameFixture.Step(30);
                Assert.NotEqual(grabbedAt, unit.position);
                Assert.True(Vector3.Distance(unit.position, hook.position) <= rope + 0.001f, "the rope holds the unit");
                Press(false);
                Assert.Null(world.ControlUnit.AttachedToHook);

                // The unit entering the win trigger ends the game as a win.
                mWin.OnTriggerEnter2D(UnitCollider(world));
                Assert.Equal(FHookWorld.eWorldState.GameOverWin, world.State);
                Assert.InRange(world.Score, 4000, 60999);
                Assert.Equal(3, data.GetSalsaMapStars("Map001"));
                Assert.Equal(wins + 1, data.GetSalsaMapWinCount("Map001"));
                // The stored best is the larger of the old best and this score, so a lower score
                // leaves it unchanged.
                Assert.Equal(Math.Max(oldBest, world.Score), data.GetSalsaMapBestScore("Map001"));
                Assert.True(data.GetSalsaMapUnlocked("Map002"));
                // The total-score board gets the sum from GetSalsaMapTotalScores; the stars board
                // gets at least the 3 stars of Map001.
                Assert.Equal(data.GetSalsaMapTotalScores(), social.Scores["LEADERBOARD_TOTAL_SCORE_ID"]);
                Assert.True(social.Scores["LEADERBOARD_TOTAL_STARS_ID"] >= 3);
                Assert.True(FAchievementManager.GetByName("FirstLevel").Completed);
                Assert.Equal(100.0, social.Progress["FirstLevel"]);
                WaitForGameOver(world);

                // The progress is on disk: a fresh load of the player's data sees the win.
                GameFixture.StepUntil(() => !data.NeedSave && !data.QueuedSave);
                FPlayerData reread = ReadSavedPlayerData(d => d.GetSalsaMapWinCount("Map001") == wins + 1);
                Assert.Equal(wins + 1, reread.GetSalsaMapWinCount("Map001"));
                Assert.True(reread.GetSalsaMapUnlocked("Map002"));
            });
        }
        finally
        {
            Social.Active = social.Inner;
        }
    }

    [Fact]
    public void OnlyTheControlUnitEnteringTheLoseTriggerLosesTheGame()
    {
        Play(world =>
        {
            int losses = FApp.PlayerData.GetSalsaMapLoseCount("Map001");
            StartPlaying();
            // The win trigger's own collider entering the lose trigger must leave the game
            // running.
            mLose.OnTriggerEnter2D(mWin.GetComponent<Collider2D>());
            Assert.Equal(FHookWorld.eWorldState.Playing, world.State);

            mLose.OnTriggerEnter2D(UnitCollider(world));
            Assert.Equal(FHookWorld.eWorldState.GameOverLose, world.State);
            Assert.Equal(losses + 1, FApp.PlayerData.GetSalsaMapLoseCount("Map001"));
            WaitForGameOver(world);
            // A lost game offers no Next button on its game-over page.
            Assert.DoesNotContain(HostProgram.FindButtons(world.PageGameOver), b => b.Name == "ButtonButton_PageHookGameOver.NextButton");
        });
    }

    [Fact]
    public void TheGameOverPagesNextRetryAndMainMenuButtonsDoTheirJobs()
    {
        Play(world =>
        {
            StartPlaying();
            mWin.OnTriggerEnter2D(UnitCollider(world));
            // Next after winning Map001 loads Map002 and rebuilds the level through BuildLevel.
            TapOn(WaitForGameOver(world).PageGameOver, "ButtonButton_PageHookGameOver.NextButton");
            FHookWorld next = WaitForPregame();
            Assert.Equal("Map002", next.MapName);

            StartPlaying();
            mLose.OnTriggerEnter2D(UnitCollider(next));
            TapOn(WaitForGameOver(next).PageGameOver, "ButtonButton_PageHookGameOver.RetryButton");
            FHookWorld retry = WaitForPregame();
            // Retry creates a new world for the same map rather than reusing the old one.
            Assert.NotSame(next, retry);
            Assert.Equal("Map002", retry.MapName);

            StartPlaying();
            mLose.OnTriggerEnter2D(UnitCollider(retry));
            TapOn(WaitForGameOver(retry).PageGameOver, "ButtonButton_PageHookGameOver.MainMenuButton");
            // The game-over page's main-menu button leaves the map to the map picker, as the
            // assert below shows.
            WaitForQuit();
            Assert.Same(FApp.HUD.PageMapPicker, FApp.HUD.TopPage);
        });
    }

    [Fact]
    public void ThePausePagesResumeRestartAndMainMenuButtonsDoTheirJobs()
    {
        Play(world =>
        {
            StartPlaying();
            // The world page's menu button pauses the world at once; the pause page is on top
            // after 30 frames.
            TapOn(FApp.PageHookWorld, "ButtonPageHookWorld.MenuButton");
            Assert.True(world.IsPaused);
            GameFixture.Step(30);
            Assert.Same(FApp.HUD.PagePause, FApp.HUD.TopPage);

            // Closing the pause page resumes play before the world page returns to the top.
            TapOn(FApp.HUD.PagePause, "ButtonCloseButton");
            Assert.Equal(FHookWorld.eWorldState.Playing, world.State);
            GameFixture.StepUntil(() => FApp.HUD.TopPage == FApp.PageHookWorld);

            TapOn(FApp.PageHookWorld, "ButtonPageHookWorld.MenuButton");
            GameFixture.Step(30);
            // Restart creates a new world on the same map, which starts again in pregame.
            TapOn(FApp.HUD.PagePause, "ButtonButton_PagePause.RestartButton");
            FHookWorld restarted = WaitForPregame();
            Assert.NotSame(world, restarted);
            Assert.Equal("Map001", restarted.MapName);

            TapOn(FApp.PageHookWorld, "ButtonPageHookWorld.MenuButton");
            GameFixture.Step(30);
            // As on the game-over page, the pause page's main-menu button ends on the map picker.
            TapOn(FApp.HUD.PagePause, "ButtonButton_PagePause.MainMenuButton");
            WaitForQuit();
            Assert.Same(FApp.HUD.PageMapPicker, FApp.HUD.TopPage);
        });
    }

    // The rating rule asks for a won sixth map (GetNthMap counts from one): a win on Map007 after it, for a player to
    // whom no ad is due, brings the rating page over the game-over page. Five stars and OK lead to the store page, whose
    // OK opens the store; fewer stars ask for a message, which OK mails to support. Either way the page squelches itself
    // for the session.
    [Theory]
    [InlineData(5)]
    [InlineData(2)]
    public void AWinOnTheSeventhMapBringsTheRatingPageWhoseOkButtonOpensTheStoreOrMailsFeedback(int stars)
    {
        // Every value the setup changes is read first so the finally block can put it back.
        FPlayerData data = FApp.PlayerData;
        bool adDue = data.ShouldShowAd, sixthOpen = data.GetSalsaMapUnlocked("Map006"), seventhOpen = data.GetSalsaMapUnlocked("Map007");
        int plays = data.PlaysSinceAd, rated = data.LastRatedMajorVersion;
        data.SetSalsaMapUnlocked("Map006");
        data.SetSalsaMapUnlocked("Map007");
        FPlayerData.FSalsaMapProgress sixth = data.GetSalsaMapProgress("Map006"), seventh = data.GetSalsaMapProgress("Map007");
        int sixthWins = sixth.WinCount, best = seventh.BestScore;
        // The sixth map must count as won at least once for the rating rule.
        sixth.WinCount = Math.Max(1, sixthWins);
        data.PlaysSinceAd = 0;
        data.ShouldShowAd = false;
        data.LastRatedMajorVersion = -1;
        // A counter of 0 lets the rating page show; after it shows it sets the counter to 10,
        // asserted at the end.
        data.RatingPageSquelchSessionCounter = 0;
        List<string> log = new List<string>();
        // The log captures the OpenURL line checked on the five-star path.
        Application.LogCallback onLog = (text, stackTrace, type) => log.Add(text);
        Application.logMessageReceived += onLog;
        string outbox = Path.Combine(Application.persistentDataPath, "Outbox");
        // Outbox files from before the test are noted so the mail this test sends is the only new
        // one.
        string[] sent = Directory.Exists(outbox) ? Directory.GetFiles(outbox) : new string[0];
        try
        {
            Play(world =>
            {
                StartPlaying();
                mWin.OnTriggerEnter2D(UnitCollider(world));
                WaitForGameOver(world);
                GameFixture.StepUntil(() => FApp.HUD.TopPage is FPageRating);
                GameFixture.Step(30);
                FUIPage rating = FApp.HUD.TopPage;
                Assert.Contains(UiTests.Find<FLabel>(rating), l => l.Text == "Enjoying the game?");
                // Star buttons count from zero: 5 stars taps StarButton_4, 2 stars taps
                // StarButton_1.
                TapOn(rating, "ButtonStarButton_" + (stars - 1));
                // With five stars this first Submit moves to the store page, whose own Submit
                // opens the store.
                TapOn(rating, "ButtonSubmit");
                if (stars == 5)
                {
                    TapOn(rating, "ButtonSubmit");
                    Assert.Contains("OpenURL " + FPageRating.cAppStoreURL, log);
                }
                else
                {
                    // The feedback entry is filled through the on-screen keyboard, as the host types a line.
                    GameFixture.TypeInto(rating.FindNodeOfType<FTextEntry>(), "Too hard");
                    TapOn(rating, "ButtonSubmit");
                    // Assert.Single makes sure exactly one new mail file was written.
                    string mail = File.ReadAllText(Assert.Single(Directory.GetFiles(outbox).Except(sent)));
                    Assert.Contains("To: " + FConfig.SupportEmail, mail);
                    Assert.Contains("Rating: 2 / 5", mail);
                    Assert.Contains("Too hard", mail);
                }
                // After submitting, the rating page closes and the game-over page is back on top.
                GameFixture.StepUntil(() => FApp.HUD.TopPage == world.PageGameOver);
                Assert.Equal(10, data.RatingPageSquelchSessionCounter);
            }, "Map007");
        }
        finally
        {
            Application.logMessageReceived -= onLog;
            // Map progress, ad state and rated version are put back even if the play fails.
            sixth.WinCount = sixthWins;
            sixth.Unlocked = sixthOpen;
            seventh.Unlocked = seventhOpen;
            seventh.BestScore = best;
            data.PlaysSinceAd = plays;
            data.ShouldShowAd = adDue;
            data.LastRatedMajorVersion = rated;
        }
    }

    [Fact]
    public void PlayOnTheMainMenuStartsLoadingTheFirstMapForANewPlayer()
    {
        // A new player has no score yet; scores are set aside and put back.
        Dictionary<FPlayerData.FSalsaMapProgress, int> best = new Dictionary<FPlayerData.FSalsaMapProgress, int>();
        // Best scores of the first three maps are cleared so the player looks new; maps with no
        // progress are skipped.
        foreach (string map in new[] { "Map001", "Map002", "Map003" })
        {
            FPlayerData.FSalsaMapProgress p = FApp.PlayerData.GetSalsaMapProgress(map);
            if (p == null) continue;
            best[p] = p.BestScore;
            p.BestScore = -1;
        }
        try
        {
            GameFixture.Tap(GameFixture.Button(FApp.HUD.PageMainMenu, "ButtonMainMenu.PlayHookButton"));
            // The load page is on top right after the tap, which stepped 2 frames.
            Assert.Same(FApp.HUD.PageLoad, FApp.HUD.TopPage);
            GameFixture.StepUntil(() => FApp.HookWorld != null && FApp.HUD.TopPage == FApp.PageHookWorld);
            Assert.Equal("Map001", FApp.HookWorld.MapName);
        }
        finally
        {
            // Scores are put back before BackToMainMenu leaves the loaded map.
            foreach (KeyValuePair<FPlayerData.FSalsaMapProgress, int> pair in best) pair.Key.BestScore = pair.Value;
            BackToMainMenu();
        }
    }

    // The Social platform in use, noting the scores and achievement progress the game reports.
    class RecordingSocial : ISocialPlatform
    {
        /// <summary>
        /// Every call is forwarded to this platform, so reporting behaves as without the wrapper.
        /// </summary>
        public readonly ISocialPlatform Inner;
        /// <summary>
        /// Each board and achievement keeps only the last value reported to it.
        /// </summary>
        public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
        public readonly Dictionary<string, double> Progress = new Dictionary<string, double>();

        public RecordingSocial(ISocialPlatform inner)
        {
            Inner = inner;
        }

        public ILocalUser localUser { get { return Inner.localUser; } }
        public void Authenticate(ILocalUser user, Action<bool> callback) { Inner.Authenticate(user, callback); }
        public void LoadAchievements(Action<IAchievement[]> callback) { Inner.LoadAchievements(callback); }
        public void ShowAchievementsUI() { Inner.ShowAchievementsUI(); }
        public void ShowLeaderboardUI() { Inner.ShowLeaderboardUI(); }

        /// <summary>
        /// The score is recorded before forwarding, so it is visible even if the inner platform's
        /// callback never runs.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Scores[board] = score;
            Inner.ReportScore(score, board, callback);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Progress[achievementID] = progress;
            Inner.ReportProgress(achievementID, progress, callback);
        }
    }
}
