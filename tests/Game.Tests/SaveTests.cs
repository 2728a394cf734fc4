// Player data saves, the user config file, loot tables and the work queue, in the booted game; files go
// to subfolders of the test data folder and every global the tests touch is put back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// Each test that writes player data does so inside InSaveFolder, so the game's own save files are
/// not touched.
/// </summary>
[Collection("Game")]
public class SaveTests
{
    [Fact]
    public void PlayerDataKeepsProgressAndOptionsThroughASaveAndLoad()
    {
        // The first campaign map and the map after it come from the campaign manager rather than
        // fixed names.
        string map = FSalsaCampaignManager.GetCampaignFirstMapNames()[0];
        string nextMap = FSalsaCampaignManager.GetNextMap(map).Name;
        InSaveFolder(folder =>
        {
            FPlayerData saved = LoadPlayerData();
            saved.MusicVolume = 0.25f;
            saved.BatterySaver = true;
            // The first two values are checked below as best score 1234 and time 42.5 after the
            // reload.
            saved.IncrementSalsaMapWinCount(map, 1234, 42.5f, 3, 5, 2);
            saved.AddConsoleCommand("ConfigGet(AllowHook)");
            // The next map is still locked in memory before the save.
            Assert.False(saved.GetSalsaMapUnlocked(nextMap));
            saved.RealSave(null, true);

            FPlayerData loaded = LoadPlayerData();
            Assert.Equal(0.25f, loaded.MusicVolume);
            Assert.True(loaded.BatterySaver);
            // The player's GUID survives the round trip.
            Assert.Equal(saved.PlayerGuid, loaded.PlayerGuid);
            Assert.Equal(1234, loaded.GetSalsaMapBestScore(map));
            Assert.Equal(42.5f, loaded.GetSalsaMapTime(map));
            Assert.Equal(1, loaded.GetSalsaMapWinCount(map));
            Assert.Equal(new[] { "ConfigGet(AllowHook)" }, loaded.ConsoleCommands);
            // A won map unlocks the next one when progress is loaded.
            Assert.True(loaded.GetSalsaMapUnlocked(nextMap));
        });
    }

    [Fact]
    public void APlayerDataFileThatDoesNotMatchItsSignatureIsReported()
    {
        string map = FSalsaCampaignManager.GetCampaignFirstMapNames()[0];
        InSaveFolder(folder =>
        {
            FPlayerData player = LoadPlayerData();
            player.IncrementSalsaMapWinCount(map, 100, 10, 1, 1, 0);
            player.RealSave(null, true);
            // A clean save loads without raising the bad-signature flag.
            LoadPlayerData();
            Assert.False(FPluginRelay.Instance.BadHashHackFlag);

            // A second save with a higher score moves the earlier save into the backup files.
            player.IncrementSalsaMapWinCount(map, 999, 10, 1, 1, 0);
            player.RealSave(null, true);
            // The saves cycle through backups; put the older data in place of the newest, keeping the newest signature.
            string name = Path.Combine(folder, FPlayerData.cDefaultFilename);
            File.Copy(name + "_1.bin", name + "_2.bin", true);

            FPlayerData loaded = LoadPlayerData();
            Assert.True(FPluginRelay.Instance.BadHashHackFlag);
            // The load raises the flag but still returns the copied older content: best score 100,
            // not 999.
            Assert.Equal(100, loaded.GetSalsaMapBestScore(map));
        });
    }

    [Fact]
    public void SavesMadeInQuickSuccessionLeaveTheLastOneOnDisk()
    {
        InSaveFolder(folder =>
        {
            // Without the saves kept in order, an older save is written last in most runs of ten files.
            List<string> names = Enumerable.Range(0, 10).Select(n => "Quick" + n).ToList();
            foreach (string name in names)
            {
                // Ten saves per file are started back to back without waiting.
                FSaveFile file = new FSaveFile(name);
                for (int i = 0; i < 10; i++)
                    file.Save("save " + i);
            }
            // One 10-second deadline is shared by all ten files.
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            foreach (string name in names)
            {
                while (ReadSave(name) != "save 9" && DateTime.UtcNow < until)
                    System.Threading.Thread.Sleep(20);
            }
            // A further pause lets any write still queued after "save 9" land before the final
            // check.
            System.Threading.Thread.Sleep(200);
            Assert.All(names, name => Assert.Equal("save 9", ReadSave(name)));
        });
    }

    private static string ReadSave(string name)
    {
        FSaveFile file = new FSaveFile(name);
        // Returns null when Load fails, for example while a file is not yet written, so the
        // waiting loop keeps polling.
        return file.Load() ? file.DataAsUTF8String : null;
    }

    [Fact]
    public void TheUserConfigFileSetsConfigsOfEachType()
    {
        // Old values are kept in this order; the finally block casts them back by index, so both
        // lists must match.
        object[] old = { FConfig.FacilitatorPort, FConfig.MatchmakingWaitTime, FConfig.BowtiesAreCool, FConfig.MetaServerName,
            FConfig.AutoObjectDiffInterval, FConfig.KillCam, FConfig.AlwaysUseNAT, FConfig.EnsureDefeat, FConfig.BugReportEmail };
        // The file mixes a commented line, an unterminated quote, CRLF, no spaces around '=', a
        // repeated name, a bare name, a name after '-', a quoted value with spaces and an unknown
        // name.
        File.WriteAllText(FApp.UserConfigFilename,
            "// EnsureDefeat = true\n" +
            "MetaServerName = \"\n" +
            "FacilitatorPort = 7777\r\n" +
            "  MatchmakingWaitTime=12.5\n" +
            "BowtiesAreCool = true\n" +
            "MetaServerName = local\n" +
            "AutoObjectDiffInterval = 0.1\n" +
            "KillCam\n" +
            "- AlwaysUseNAT\n" +
            "BugReportEmail = \" someone@example.com \"\n" +
            "CoreTestsCustomSetting = hello\n");
        try
        {
            // Each flag starts opposite to what the file should give it, so the asserts show the
            // file changed it; EnsureDefeat stays false because its line is commented out.
            FConfig.KillCam = false;
            FConfig.AlwaysUseNAT = true;
            FConfig.EnsureDefeat = false;
            FApp.ParseLocalUserConfig();

            Assert.Equal(7777, FConfig.FacilitatorPort);
            Assert.Equal(12.5f, FConfig.MatchmakingWaitTime);
            Assert.True(FConfig.BowtiesAreCool);
            Assert.Equal("local", FConfig.MetaServerName);
            // The raw fixed-point value is checked exactly, and its string form reads back as
            // written.
            Assert.Equal(429496730L, FConfig.AutoObjectDiffInterval.RawValue);
            Assert.Equal("0.1", FConfigSystem.GetString("AutoObjectDiffInterval"));
            Assert.True(FConfig.KillCam);
            Assert.False(FConfig.AlwaysUseNAT);
            Assert.False(FConfig.EnsureDefeat);
            Assert.Equal(" someone@example.com ", FConfig.BugReportEmail);
            Assert.Equal("hello", FConfigSystem.GetString("CoreTestsCustomSetting"));
        }
        finally
        {
            File.Delete(FApp.UserConfigFilename);
            FConfig.FacilitatorPort = (int)old[0];
            FConfig.MatchmakingWaitTime = (float)old[1];
            FConfig.BowtiesAreCool = (bool)old[2];
            FConfig.MetaServerName = (string)old[3];
            FConfig.AutoObjectDiffInterval = (Fix64)old[4];
            FConfig.KillCam = (bool)old[5];
            FConfig.AlwaysUseNAT = (bool)old[6];
            FConfig.EnsureDefeat = (bool)old[7];
            FConfig.BugReportEmail = (string)old[8];
        }
    }

    [Fact]
    public void ALootTableRolledWithAFixedSeedGivesTheSameLoot()
    {
        // Or with Count 20 picks 20 times among weighted entries, Rock has weight 0, and Coin adds
        // between 2 and 4 entries.
        FVisLootTableManager manager = new FVisLootTableManager();
        Assert.True(manager.LoadXml(FCoreUtil.LoadXmlString(
            "<LootTables><LootTable Name=\"Chest\">" +
            "<Or Count=\"20\"><String Name=\"Gold\" Weight=\"3\"/><String Name=\"Gem\"/><String Name=\"Rock\" Weight=\"0\"/></Or>" +
            "<String Name=\"Coin\" MinCount=\"2\" MaxCount=\"4\"/>" +
            "</LootTable></LootTables>")));

        // The same seed, 7, rolled twice must give the same list.
        List<string> loot = Roll(manager, 7);
        Assert.Equal(loot, Roll(manager, 7));
        Assert.All(loot.Take(20), x => Assert.Contains(x, new[] { "Gold", "Gem" }));
        Assert.Contains("Gold", loot);
        Assert.Contains("Gem", loot);
        Assert.InRange(loot.Skip(20).Count(), 2, 4);
        Assert.All(loot.Skip(20), x => Assert.Equal("Coin", x));
    }

    [Fact]
    public void AWorkItemRunsOnAWorkerAndItsCompletionRunsOnTheNextUpdate()
    {
        int mainThread = Environment.CurrentManagedThreadId;
        int workThread = 0;
        int completionThread = 0;
        System.Threading.ManualResetEventSlim worked = new System.Threading.ManualResetEventSlim();
        FUnityServices.WorkQueue.DoWork(() => { workThread = Environment.CurrentManagedThreadId; worked.Set(); },
            () => completionThread = Environment.CurrentManagedThreadId);

        Assert.True(worked.Wait(5000));
        // The work finished on the worker, but its completion must wait for a frame to be stepped.
        Assert.Equal(0, completionThread);
        GameFixture.StepUntil(() => completionThread != 0, 300);
        Assert.Equal(mainThread, completionThread);
        Assert.NotEqual(mainThread, workThread);
    }

    [Fact]
    public void AWorkItemThatThrowsStillHasItsCompletionRun()
    {
        bool completed = false;
        // The work throws, yet the completion still runs within 300 frames.
        FUnityServices.WorkQueue.DoWork(() => { throw new InvalidOperationException("work item failure (expected by the test)"); },
            () => completed = true);
        GameFixture.StepUntil(() => completed, 300);
    }

    /// <summary>
    /// Reads from whatever folder FSaveFile.PersistentDataPath points at when called.
    /// </summary>
    private static FPlayerData LoadPlayerData()
    {
        FPlayerData player = new FPlayerData();
        player.PreLoad(true);
        player.Load();
        return player;
    }

    // Runs the body with FSaveFile writing into a fresh subfolder of the data folder, then puts back
    // the save folder, the bad-signature flag and the game's own player options.
    private static void InSaveFolder(Action<string> body)
    {
        string old = FSaveFile.PersistentDataPath;
        string folder = Path.Combine(GameFixture.DataPath, "SaveTests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        FSaveFile.PersistentDataPath = folder;
        // The flag is cleared before the body so its asserts see only this body's loads.
        FPluginRelay.Instance.BadHashHackFlag = false;
        try
        {
            body(folder);
        }
        finally
        {
            FSaveFile.PersistentDataPath = old;
            FPluginRelay.Instance.BadHashHackFlag = false;
            FApp.PlayerData.ForceOptions();
        }
    }

    private static List<string> Roll(FVisLootTableManager manager, int seed)
    {
        List<string> loot = new List<string>();
        // Evaluate appends the rolled names to loot, drawing from an FRandom seeded with the given
        // seed.
        manager.GetLootTable("Chest").Evaluate(null, loot, new FRandom(seed));
        return loot;
    }
}
