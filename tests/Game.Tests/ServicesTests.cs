// The services the game joins to its menus and its start: the No Ads purchase, ads on Restart, sign-in, analytics,
// bug and crash reports, URL downloads and asset bundles (against a small HTTP server on 127.0.0.1).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Runs in the xUnit "Game" collection, so these tests share one running game and never run in
/// parallel with other tests in that collection. Each test drives the game frame by frame through
/// GameFixture, taps named buttons and uses WithLog to capture Unity log lines that show which
/// services were called. Tests that change global state (config flags, player data, the sceneLoaded
/// hook, the bundle root URL) put it back in finally blocks, so the next test still finds the main
/// menu and the old settings. Download and bundle tests point the game at a TestServer on a
/// loopback port and count its hits per path to tell network fetches from cache hits. File checks
/// compare directory listings taken before and after an action, so reports left under DataPath by
/// earlier runs are never mistaken for new ones.
/// </summary>
[Collection("Game")]
public class ServicesTests
{
    // ---- No Ads ----

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RemoveAdsWithTheUnpaidStoreClosesTheWaitDialogKeepsAdsAndReportsTheFailureOnlyWithAnalyticsOn(bool analytics)
    {
        // WithAnalytics runs inside WithLog, so every line logged while the flag is set is
        // captured, and the flag is restored before the log handler is removed.
        List<string> log = WithLog(() => WithAnalytics(analytics, BuyNoAdsFromTheMainMenu));

        Assert.False(FApp.PlayerData.NoAds);
        // The confirm page and the wait dialog must both be gone, leaving the main menu on top
        // again.
        Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
        Assert.Contains(log, l => l.Contains("[IAP] purchase of noads_b failed"));
        // Assert.Equal checks both directions: with analytics on the decline must be logged, and
        // with it off no payment_failed line with reason PaymentDeclined may appear at all.
        Assert.Equal(analytics, log.Any(l => l.StartsWith("[Flurry] logEvent payment_failed") && l.Contains("failure_reason=PaymentDeclined")));
    }

    [Fact]
    public void RemoveAdsPaidSetsAndSavesNoAdsAndRestoreOnThisPlatformDeliversNothingAgain()
    {
        // The paid flag is static and global, so the finally clears it; otherwise tests that
        // expect a declined purchase would see a success.
        StandInStore.StandInPaid = true;
        try
        {
            List<string> log = WithLog(() => WithAnalytics(true, BuyNoAdsFromTheMainMenu));
            Assert.True(FApp.PlayerData.NoAds);
            // A successful purchase leaves a dialog with OK over the menu, and it has to be
            // dismissed before the menu's buttons are checked.
            Tap(FApp.HUD.TopPage, "OK");
            GameFixture.StepUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMainMenu);
            Assert.DoesNotContain(HostProgram.FindButtons(FApp.HUD.PageMainMenu), b => b.Name == "ButtonMainMenu.RemoveAdsButton");
            Assert.Contains(log, l => l.StartsWith("[Flurry] logEvent Flurry.purchase") && l.Contains("fl.ProductID=noads_b"));
            Assert.Contains(log, l => l.StartsWith("[Adjust] trackEvent") && l.Contains("transaction"));
            Assert.Contains(log, l => l.StartsWith("[Facebook] LogAppEvent fb_mobile_purchase"));
            // SavedPlayerData loads a fresh copy from storage, so this waits until the save has
            // actually written NoAds, not only the in-memory flag.
            WaitUntil(() => SavedPlayerData().NoAds);

            // The store now owns the product; a restore would deliver it again, but only on Apple players.
            FApp.PlayerData.NoAds = false;
            Tap(FApp.HUD.PageMainMenu, "ButtonMainMenu.OptionsButton");
            FUIPage options = FApp.HUD.TopPage;
            Tap(options, "ButtonButton_RestorePurchases");
            // Thirty frames give a restore time to deliver, so NoAds still being false shows that
            // nothing came back.
            GameFixture.Step(30);
            Assert.False(FApp.PlayerData.NoAds);
            CloseOptions();
        }
        finally
        {
            // Clearing the flag, saving it and then calling HandleNoAdsPurchased is the order the
            // assertion after the finally relies on to bring the Remove Ads button back.
            StandInStore.StandInPaid = false;
            FApp.PlayerData.NoAds = false;
            FApp.PlayerData.Save();
            FApp.HandleNoAdsPurchased();
            GameFixture.Step(30);
        }
        Assert.Contains(HostProgram.FindButtons(FApp.HUD.PageMainMenu), b => b.Name == "ButtonMainMenu.RemoveAdsButton");
    }

    // Remove Ads -> Yes; the purchase starts half a second after the wait dialog opens and the store's answer closes it.
    static void BuyNoAdsFromTheMainMenu()
    {
        Tap(FApp.HUD.PageMainMenu, "ButtonMainMenu.RemoveAdsButton");
        FUIPage dialog = FApp.HUD.TopPage;
        // The Remove Ads tap must have opened a confirmation page over the menu.
        Assert.NotSame(FApp.HUD.PageMainMenu, dialog);
        Tap(dialog, "Yes");
        // The wait dialog is read straight from the purchaser's field just after Yes, and it must
        // already be on stage.
        FPageOkDialog wait = FApp.UnityPurchaser.mWaitDialog;
        Assert.True(wait != null && wait.OnStage);
        // Allows up to 120 frames for the store's answer to close the dialog.
        GameFixture.StepUntil(() => !wait.OnStage, 120);
        // The purchaser must also clear its field when the dialog closes, not only take the dialog
        // off stage.
        Assert.Null(FApp.UnityPurchaser.mWaitDialog);
        // Extra frames let the closing transitions finish before callers inspect the top page.
        GameFixture.Step(30);
    }

    // ---- Ads on Restart ----

    [Fact]
    public void RestartWithAnAdDueShowsItAndItsCloseResetsTheCountersAndRestartsTheMap()
    {
        // BuildLevel is hooked before the map loads so the scene gets a camera, control unit and
        // hook; sceneLoaded is a static event, so the finally unhooks it to keep other tests'
        // scene loads untouched.
        SceneManager.sceneLoaded += BuildLevel;
        try
        {
            FHookWorld world = StartMap("Map001");
            // Five plays and ShouldShowAd make an ad due; checking InterstitialReady first means a
            // failure points at the restart path and not at a missing ad.
            FApp.PlayerData.PlaysSinceAd = 5;
            FApp.PlayerData.ShouldShowAd = true;
            Assert.True(FApp.TapDaq.InterstitialReady);

            // Restart sits on the pause page, which the world's menu button opens.
            Tap(FApp.PageHookWorld, "ButtonPageHookWorld.MenuButton");
            GameFixture.Step(30);
            List<string> log = WithLog(() => Tap(FApp.HUD.PagePause, "ButtonButton_PagePause.RestartButton"));

            Assert.Contains(log, l => l.StartsWith("[Tapdaq] showed INTERSTITIAL"));
            // Right after the tap the ad is no longer showing and both counters are reset, so its
            // close has already run.
            Assert.False(FApp.TapDaq.IsShowingAd);
            Assert.False(FApp.PlayerData.ShouldShowAd);
            Assert.Equal(0, FApp.PlayerData.PlaysSinceAd);
            FHookWorld restarted = WaitForPregame();
            // NotSame proves a new world was built rather than the old one reused, and MapName
            // shows that the same map was reloaded.
            Assert.NotSame(world, restarted);
            Assert.Equal("Map001", restarted.MapName);
        }
        finally
        {
            SceneManager.sceneLoaded -= BuildLevel;
            QuitToMainMenu();
        }
    }

    // ---- Sign-in, leaderboards, achievements ----

    [Fact]
    public void SignInAtStartShowsTheLeaderboardsButtonAndOptionsShowsTheAchievements()
    {
        // Sign-in is expected to have finished while the game started, before any test ran.
        Assert.True(FPlatformSocial.IsAuthenticated);
        Assert.Contains(HostProgram.FindButtons(FApp.HUD.PageMainMenu), b => b.Name == "ButtonMainMenu.LeaderboardsButton");

        List<string> log = WithLog(() =>
        {
            Tap(FApp.HUD.PageMainMenu, "ButtonMainMenu.LeaderboardsButton");
            Tap(FApp.HUD.PageMainMenu, "ButtonMainMenu.OptionsButton");
            // The achievements button lives on the options page, which the Options tap has just
            // put on top.
            Tap(FApp.HUD.TopPage, "ButtonButton_ShowAchievements");
        });
        // Closing options outside the logged block returns to the main menu for later tests.
        CloseOptions();
        Assert.Contains(log, l => l.StartsWith("[Social] leaderboards"));
        Assert.Contains(log, l => l.StartsWith("[Social] achievements"));
    }

    // ---- Analytics and attribution ----

    [Fact]
    public void TheInstallIsLoggedOnceAndLevelEventsReachTheAnalyticsStandInsWhenEnabled()
    {
        // The install flag must be set both in memory and in the saved file.
        Assert.True(FApp.PlayerData.HasLoggedInstall);
        Assert.True(SavedPlayerData().HasLoggedInstall);

        SceneManager.sceneLoaded += BuildLevel;
        List<string> log;
        try
        {
            // Analytics is on only while Map001 starts and quits.
            log = WithLog(() => WithAnalytics(true, () =>
            {
                StartMap("Map001");
                QuitToMainMenu();
            }));
        }
        finally
        {
            SceneManager.sceneLoaded -= BuildLevel;
            // QuitToMainMenu skips the quit when no world exists, so it can run here again after
            // the quit inside the block.
            QuitToMainMenu();
        }
        Assert.Contains(log, l => l.StartsWith("[Flurry] logEvent level_start") && l.Contains("level_name=Map001"));
        Assert.Contains(log, l => l.StartsWith("[Flurry] logEvent level_quit") && l.Contains("level_name=Map001"));
        Assert.Contains(log, l => l.Contains("[Analytics]") && l.Contains("Map001"));
    }

    // ---- Bug, assert and crash reports ----

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ABugReportZipsItsFilesAndGoesToTheMailOrTheForum(bool forum)
    {
        // The flag chooses between mail and forum for the report and is restored in the finally.
        bool old = FConfig.BugButtonOpensForum;
        FConfig.BugButtonOpensForum = forum;
        // Listings taken before the report let the new zip and message be found by set difference.
        string[] zipsBefore = Files("BugReport-*.zip");
        string[] mailBefore = Files("Outbox/Message-*.txt");
        List<string> log;
        try
        {
            log = WithLog(() =>
            {
                FPluginRelay.ReportBug("Tester", "The hook slips.");
                // The zip appears only after real time passes, so WaitUntil steps frames and
                // sleeps for up to ten seconds; five more frames follow before the log closes.
                WaitUntil(() => Files("BugReport-*.zip").Length > zipsBefore.Length);
                GameFixture.Step(5);
            });
        }
        finally
        {
            FConfig.BugButtonOpensForum = old;
        }

        // Single requires exactly one new zip from this report.
        string zip = Files("BugReport-*.zip").Except(zipsBefore).Single();
        string[] entries = ZipEntries(zip);
        Assert.Contains(entries, e => e.StartsWith("Screenshot ") && e.EndsWith(".jpg"));
        Assert.Contains(entries, e => e.StartsWith("PlayerData_export"));
        string[] mail = Files("Outbox/Message-*.txt").Except(mailBefore).ToArray();
        // Forum mode must write no outbox message and log an OpenURL line; mail mode must write
        // one message that names the zip as its attachment and carries the details text.
        if (forum)
        {
            Assert.Empty(mail);
            Assert.Contains(log, l => l.StartsWith("OpenURL "));
        }
        else
        {
            string text = File.ReadAllText(Assert.Single(mail));
            Assert.Contains("Attachment: " + Path.GetFileName(zip), text);
            Assert.Contains("The hook slips.", text);
            Assert.DoesNotContain(log, l => l.StartsWith("OpenURL "));
        }
    }

    // The bug report page, filled through taps on its entries and the on-screen keyboard, submits only with details.
    [Theory]
    [InlineData("The rope slips")]
    [InlineData(null)]
    public void TheBugReportPageIsFilledThroughTheOnScreenKeyboardAndSubmitsOnlyWithDetails(string details)
    {
        string[] zipsBefore = Files("BugReport-*.zip");
        string oldName = FApp.PlayerData.BugReportName;
        // The saved name is cleared so that the typed "Tester" is the entry's only text; the old
        // name is put back in the finally.
        FApp.PlayerData.BugReportName = string.Empty;
        FUIPage page = FApp.HUD.PageBugReport;
        FTextEntry name = null, detailsEntry = null;
        List<string> log;
        try
        {
            log = WithLog(() =>
            {
                FPluginRelay.ReportBug();
                WaitUntil(() => FApp.HUD.TopPage == page && !page.TransitionInInProgress);
                name = (FTextEntry)page.FindChildWithName("PageBugReport.NameNode.TextEntry", true);
                detailsEntry = (FTextEntry)page.FindChildWithName("PageBugReport.DetailsNode.TextEntry", true);
                GameFixture.TypeInto(name, "Tester");
                // With null details the details entry is left untouched.
                if (details != null) GameFixture.TypeInto(detailsEntry, details);
                Tap(page, "ButtonPageBugReport.SubmitButton");
                // Only a report with details produces a zip, so that is the only case that waits
                // for one.
                if (details != null) WaitUntil(() => Files("BugReport-*.zip").Length > zipsBefore.Length);
                GameFixture.Step(30);
            });
            Assert.Equal("Tester", name.Text);
            // An untouched entry holds an empty string, hence the ?? "".
            Assert.Equal(details ?? "", detailsEntry.Text);
        }
        finally
        {
            // Without details, submitting leaves the page open, so it is closed with the title bar
            // button; with details, submitting itself leads back to the main menu.
            if (details == null) Tap(page, "ButtonPageBugReport.TitleBar.CloseButton");
            GameFixture.StepUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMainMenu);
            FApp.PlayerData.BugReportName = oldName;
        }
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
        // Expects one new zip with details and none without.
        Assert.Equal(details == null ? 0 : 1, Files("BugReport-*.zip").Except(zipsBefore).Count());
    }

    [Fact]
    public void AnAssertReportIsZippedAndMailedAndACrashReportIsWritten()
    {
        bool old = FConfig.BugButtonOpensForum;
        // Mail is forced so that the message text can be read back from the outbox.
        FConfig.BugButtonOpensForum = false;
        string[] zipsBefore = Files("AssertReport-*.zip");
        string[] mailBefore = Files("Outbox/Message-*.txt");
        try
        {
            FApp.SendAssertExceptionReport("Assert: hook index out of range", "at FHook.Grab()", false);
        }
        finally
        {
            FConfig.BugButtonOpensForum = old;
        }
        string zip = Files("AssertReport-*.zip").Except(zipsBefore).Single();
        Assert.Contains(ZipEntries(zip), e => e.StartsWith("PlayerData_export"));
        string text = File.ReadAllText(Files("Outbox/Message-*.txt").Except(mailBefore).Single());
        Assert.Contains("Assert Report", text);
        Assert.Contains("Attachment: " + Path.GetFileName(zip), text);
        Assert.Contains("at FHook.Grab()", text);

        // The crash report goes to the file named by GetCrashReportFileName, with the outer
        // message after "Exception: " and the inner one after "Inner Exception: ".
        FApp.WriteCrashReport("Null reference", "at FHookWorld.Update()", "Inner trouble", "at Inner()");
        string crash = File.ReadAllText(FApp.GetCrashReportFileName());
        Assert.Contains("Exception: Null reference", crash);
        Assert.Contains("at FHookWorld.Update()", crash);
        Assert.Contains("Inner Exception: Inner trouble", crash);
    }

    // ---- Downloads ----

    [Fact]
    public void DownloadURLFetchesOnceThenServesFromTheCacheAndAMissingFileFails()
    {
        using (TestServer server = new TestServer())
        {
            server.Files["/file.txt"] = Encoding.UTF8.GetBytes("hello cache");
            string url = server.Root + "file.txt";
            // Removing the entry first keeps a cache left by an earlier run from making the first
            // download a cache hit.
            FDownloadManager.RemoveCacheEntry(url);

            // The returned getter stays null until the Succeeded or Failed callback has set an
            // outcome.
            FDownloadEntry first = Download(url, out Func<string> firstResult);
            WaitUntil(() => firstResult() != null);
            Assert.Equal("ok hello cache", firstResult());
            Assert.False(first.FromCache);
            Assert.Equal(url, first.URL);
            Assert.True(FDownloadManager.IsInCache(url));

            FDownloadEntry second = Download(url, out Func<string> secondResult);
            WaitUntil(() => secondResult() != null);
            Assert.Equal("ok hello cache", secondResult());
            Assert.True(second.FromCache);
            // A single hit proves that the second result came from the cache and not from the
            // server.
            Assert.Equal(1, server.Hits("/file.txt"));

            Download(server.Root + "missing.txt", out Func<string> missingResult);
            WaitUntil(() => missingResult() != null);
            // The Failed callback receives the server's 404 as its error.
            Assert.Equal("failed 404", missingResult());
            // A failed download must leave nothing in the cache.
            Assert.False(FDownloadManager.IsInCache(server.Root + "missing.txt"));
        }
    }

    [Fact]
    public void ADownloadRequestWritesItsFileOrReportsTheResponseCodeOfAnError()
    {
        using (TestServer server = new TestServer())
        {
            server.Files["/data.bin"] = new byte[] { 1, 2, 3, 4, 5 };
            // A fresh Guid gives each run its own destination file.
            string dest = Path.Combine(GameFixture.DataPath, "request-" + Guid.NewGuid().ToString("N") + ".bin");

            FDownloadRequest ok = new FDownloadRequest(server.Root + "data.bin", dest);
            ok.Start();
            WaitUntil(() => ok.IsDone);
            // Once IsDone is true, Update yields the final status.
            Assert.Equal(DownloadStatus.Success, ok.Update());
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(dest));

            FDownloadRequest missing = new FDownloadRequest(server.Root + "none.bin", dest + ".none");
            missing.Start();
            WaitUntil(() => missing.IsDone);
            Assert.Equal(DownloadStatus.Error, missing.Update());
            Assert.Equal(404, missing.RequestResponseCode);
            Assert.Equal(server.Root + "none.bin", missing.RequestURL);
        }
    }

    // ---- Asset bundles ----

    [Fact]
    public void AnAssetBundleListedForALaterPhaseIsDownloadedFromTheConfiguredRootCheckedAndLoaded()
    {
        // A random name keeps the cache file and the asset path from clashing with earlier runs.
        string name = "svc" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".bundle";
        byte[] bundle = MakeZip("assets/servicestest/" + name + "/greeting.txt", "hello from a bundle");
        // The list carries the upper-case hex SHA1 of the bundle bytes, their size and phase 1,
        // while the server path below uses the same hash in lower case.
        string sha1 = Convert.ToHexString(SHA1.HashData(bundle));
        TextAsset list = new TextAsset("<Root><AssetBundle Name=\"" + name + "\" SHA1=\"" + sha1 + "\" Size=\"" + bundle.Length
            + "\" Phase=\"1\"><File p=\"Assets/ServicesTest/" + name + "/greeting.txt\" /></AssetBundle></Root>");
        string oldRoot = FConfigCore.AssetBundleRootURL;
        using (TestServer server = new TestServer())
        {
            server.Files["/Android/" + sha1.ToLowerInvariant() + "/" + name] = bundle;
            // The root URL is swapped only while the bundle list is read and the download runs,
            // then restored in the finally.
            FConfigCore.AssetBundleRootURL = server.Root;
            try
            {
                FAssetPreloader.RegisterLoaded("Data/ServicesTestBundles", list, false);
                PelmeVioUtil.StartCoroutine(FAssetBundleManager.Init("Data/ServicesTestBundles"));
                // Waits for both the bundle to be loaded and all downloading to finish.
                WaitUntil(() => FAssetBundleManager.GetBundle(name) != null && FAssetBundleManager.IsFinishedDownloading);
            }
            finally
            {
                FConfigCore.AssetBundleRootURL = oldRoot;
            }
            // GC.KeepAlive keeps the list asset reachable until the bundle has been loaded.
            GC.KeepAlive(list);
            Assert.Equal(1, server.Hits("/Android/" + sha1.ToLowerInvariant() + "/" + name));
        }
        // The downloaded bytes must be stored unchanged as AssetBundleCache/<name> under DataPath.
        Assert.Equal(bundle, File.ReadAllBytes(Path.Combine(GameFixture.DataPath, "AssetBundleCache", name)));
        // The asset is asked for by its path without the Assets/ prefix or the .txt extension.
        TextAsset greeting = FAssetBundleManager.Get<TextAsset>("ServicesTest/" + name + "/greeting");
        Assert.Equal("hello from a bundle", greeting.text);
    }

    [Fact]
    public void AnAssetLoadedAsynchronouslyComesFromResourcesWhenNoBundleIsListed()
    {
        // A copy is taken before the map is cleared, and in the finally each saved entry is
        // written back by key.
        Dictionary<string, FAssetBundleEntry> listed = new Dictionary<string, FAssetBundleEntry>(FAssetBundleManager.mAssetPathToBundleEntry);
        bool jitPreload = FConfigCore.AssetJITPreload;
        FAssetBundleManager.mAssetPathToBundleEntry.Clear();
        FConfigCore.AssetJITPreload = false;
        try
        {
            FAssetLoadResultUnion load = FAssetBundleManager.GetAsync<TextAsset>("GameConfig");
            Assert.NotNull(load);
            // The async request's asset must match the synchronous Get, which shows that it came
            // from Resources.
            Assert.Equal(FAssetBundleManager.Get<TextAsset>("GameConfig").text, ((TextAsset)load.mResourceRequest.asset).text);
        }
        finally
        {
            FConfigCore.AssetJITPreload = jitPreload;
            foreach (KeyValuePair<string, FAssetBundleEntry> pair in listed)
                FAssetBundleManager.mAssetPathToBundleEntry[pair.Key] = pair.Value;
        }
    }

    [Fact]
    public void TheBundleCacheCleanerKeepsTheNewestFilesThatFitAndDeletesTheRest()
    {
        string dir = Path.Combine(GameFixture.DataPath, "AssetBundleCache");
        Directory.CreateDirectory(dir);
        string[] paths = new string[3];
        for (int i = 0; i < 3; i++)
        {
            paths[i] = Path.Combine(dir, "clean" + i + "-" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(paths[i], new byte[100]);
            // Three 100-byte files dated 10, 11 and 12 days ahead are the newest in the folder,
            // oldest first. With a limit of 250 the two newest (200 bytes) fit and a third would
            // make 300, so only paths[0] must go.
            File.SetLastWriteTimeUtc(paths[i], DateTime.UtcNow.AddDays(10 + i));
        }
        long oldLimit = FTemporaryDiskCacheCleaner.SBundleMaxCacheSize;
        FTemporaryDiskCacheCleaner.SBundleMaxCacheSize = 250;
        try
        {
            // ProcessFiles is an enumerator, so it is run to completion right here with MoveNext
            // instead of being started as a coroutine.
            System.Collections.IEnumerator run = FTemporaryDiskCacheCleaner.ProcessFiles();
            while (run.MoveNext())
            {
            }
        }
        finally
        {
            FTemporaryDiskCacheCleaner.SBundleMaxCacheSize = oldLimit;
        }
        Assert.True(FTemporaryDiskCacheCleaner.SDone);
        Assert.False(File.Exists(paths[0]));
        Assert.True(File.Exists(paths[1]) && File.Exists(paths[2]));
        // The counts use >= because other files already in the cache folder are processed too.
        Assert.True(FTemporaryDiskCacheCleaner.SFilesDeleted >= 1 && FTemporaryDiskCacheCleaner.SReleasedSpace >= 100);
        Assert.True(FTemporaryDiskCacheCleaner.SProcessedFiles >= 3);
        // The two surviving files are deleted so later runs start without them.
        File.Delete(paths[1]);
        File.Delete(paths[2]);
    }

    // ---- shared steps ----

    static void Tap(FNode page, string button)
    {
        GameFixture.Tap(GameFixture.Button(page, button));
    }

    static void CloseOptions()
    {
        // Leaves the options page and waits for the main menu plus 30 frames for its transition.
        Tap(FApp.HUD.TopPage, "ButtonPregameOptions.CloseButton");
        GameFixture.StepUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMainMenu);
        GameFixture.Step(30);
    }

    /// <summary>
    /// Only the message text is kept (stack and type are ignored), and the handler is removed even
    /// when the body throws.
    /// </summary>
    static List<string> WithLog(Action body)
    {
        List<string> lines = new List<string>();
        Application.LogCallback handler = (text, stack, type) => lines.Add(text);
        Application.logMessageReceived += handler;
        try
        {
            body();
        }
        finally
        {
            Application.logMessageReceived -= handler;
        }
        return lines;
    }

    /// <summary>
    /// Sets the analytics flag for the body only and restores the old value afterwards, even on
    /// failure.
    /// </summary>
    static void WithAnalytics(bool on, Action body)
    {
        bool old = FConfig.EnableAnalytics;
        FConfig.EnableAnalytics = on;
        try
        {
            body();
        }
        finally
        {
            FConfig.EnableAnalytics = old;
        }
    }

    // Steps frames while real time passes (downloads run on other threads), for at most ten seconds.
    static void WaitUntil(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done() && watch.Elapsed.TotalSeconds < 10)
        {
            GameFixture.Step();
            // The short sleep lets download threads make progress between frames.
            Thread.Sleep(2);
        }
        // The condition is checked once more after the loop, so one that turned true at the
        // deadline still passes.
        Assert.True(done(), "condition not reached in 10 s");
    }

    /// <summary>
    /// Builds a separate FPlayerData from storage, so it reflects only what has been saved, not
    /// FApp.PlayerData in memory.
    /// </summary>
    static FPlayerData SavedPlayerData()
    {
        FPlayerData saved = new FPlayerData();
        saved.PreLoad(true);
        saved.Load();
        return saved;
    }

    /// <summary>
    /// A pattern may carry a folder: "Outbox/Message-*.txt" searches DataPath/Outbox for
    /// "Message-*.txt", while "BugReport-*.zip" has an empty folder part and searches DataPath
    /// itself. A missing folder yields an empty array.
    /// </summary>
    static string[] Files(string pattern)
    {
        string dir = Path.Combine(GameFixture.DataPath, Path.GetDirectoryName(pattern));
        return Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(pattern)) : new string[0];
    }

    static string[] ZipEntries(string zip)
    {
        using (ZipArchive archive = ZipFile.OpenRead(zip))
        {
            return archive.Entries.Select(e => e.FullName).ToArray();
        }
    }

    static byte[] MakeZip(string entryName, string text)
    {
        MemoryStream ms = new MemoryStream();
        // leaveOpen is true so the MemoryStream outlives the archive, which has to be disposed
        // before ToArray so the zip is complete.
        using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            using (StreamWriter w = new StreamWriter(zip.CreateEntry(entryName).Open()))
            {
                w.Write(text);
            }
        }
        return ms.ToArray();
    }

    static FDownloadEntry Download(string url, out Func<string> result)
    {
        string outcome = null;
        FDownloadEntry entry = FDownloadManager.DownloadURL(url, true, true, 3600);
        entry.Succeeded += e =>
        {
            outcome = "ok " + Encoding.UTF8.GetString(e.Bytes);
            return true;
        };
        // Both callbacks write to the captured local that the getter below reads.
        entry.Failed += (e, error) => outcome = "failed " + error;
        result = () => outcome;
        return entry;
    }

    // A level built in code when a map's scene loads: a camera, the control unit and one hook.
    static void BuildLevel(Scene scene, LoadSceneMode mode)
    {
        // Only scenes whose names start with "Map" are built, so other scene loads are left alone.
        if (!scene.name.StartsWith("Map")) return;
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 0, -10);
        GameObject unit = new GameObject("CU");
        unit.AddComponent<BoxCollider2D>();
        unit.AddComponent<FHookControlUnit>();
        GameObject hook = new GameObject("Hook0");
        hook.transform.position = new Vector3(3, 3, 0);
        // One hook at (3, 3) with radius 6.
        hook.AddComponent<FHook>().Radius = 6;
    }

    static FHookWorld StartMap(string map)
    {
        FApp.StartLocalGameHook(map);
        return WaitForPregame();
    }

    static FHookWorld WaitForPregame()
    {
        // Waits until the world exists, its page is on top and it is in pregame, then steps 15
        // more frames.
        GameFixture.StepUntil(() => FApp.PageHookWorld != null && FApp.HUD.TopPage == FApp.PageHookWorld && FApp.HookWorld.IsPregame);
        GameFixture.Step(15);
        return FApp.HookWorld;
    }

    // Quits the way the game's pages do (to the map picker, which takes the load page away), then cancels the picker.
    static void QuitToMainMenu()
    {
        // With no world the quit is skipped and only the waits run.
        if (FApp.HookWorld != null)
        {
            FApp.QuitGame(FApp.HUD.PageMapPicker);
        }
        // Waits until the world is gone, the quit has finished and the load page is no longer on
        // top.
        GameFixture.StepUntil(() => FApp.HookWorld == null && !FApp.IsQuittingGame && FApp.HUD.TopPage != FApp.HUD.PageLoad);
        GameFixture.Step(30);
        // The map picker is cancelled only when it is actually on top.
        if (FApp.HUD.TopPage == FApp.HUD.PageMapPicker)
        {
            Tap(FApp.HUD.PageMapPicker, "ButtonPageMapPicker.CancelButton");
        }
        GameFixture.StepUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMainMenu);
        GameFixture.Step(30);
    }

    // Serves fixed files on 127.0.0.1 with a free port; anything else is 404. Counts the requests per path.
    sealed class TestServer : IDisposable
    {
        /// <summary>
        /// Paths are matched ignoring case against the request's absolute path, such as
        /// "/file.txt".
        /// </summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, int> mHits = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        readonly HttpListener mListener = new HttpListener();
        public readonly string Root;

        public TestServer()
        {
            // Port 0 lets the system pick a free port; the probe is then stopped and the
            // HttpListener takes that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Root = "http://127.0.0.1:" + port + "/";
            mListener.Prefixes.Add(Root);
            mListener.Start();
            // A background thread does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Hits(string path)
        {
            // Locks because the server thread writes the counts.
            lock (mHits)
            {
                return mHits.TryGetValue(path, out int n) ? n : 0;
            }
        }

        void Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = mListener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener, and that ends the
                    // thread.
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                lock (mHits)
                {
                    // Hits takes the same lock again, which is allowed because C# locks are
                    // reentrant on the same thread.
                    mHits[path] = Hits(path) + 1;
                }
                byte[] body;
                lock (Files)
                {
                    Files.TryGetValue(path, out body);
                }
                // Unknown paths get a 404 with a short "not found" body.
                context.Response.StatusCode = body != null ? 200 : 404;
                body = body ?? Encoding.UTF8.GetBytes("not found");
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            mListener.Close();
        }
    }
}
