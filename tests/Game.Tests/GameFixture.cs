// Boots the game once per test run the way the host does (FBootstrap to the main menu) and offers
// frame stepping and taps on the page on top of the HUD.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}

public class GameFixture
{
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    static bool sBooted;

    public GameFixture()
    {
        Boot();
    }

    public static void Boot()
    {
        if (sBooted) return;
        sBooted = true;
        Directory.CreateDirectory(DataPath);
        File.WriteAllText(Path.Combine(DataPath, "UserCommands.txt"), "ConfigSet(StartupCommand, ran)\n");
        EngineLoop.Init(FindRoot(), DataPath);
        HostProgram.BuildScene();
        StepUntil(() => FApp.InitComplete && FApp.HUD != null && FApp.HUD.TopPage == FApp.HUD.PageMainMenu, 5000);
    }

    public static string FindRoot()
    {
        for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
        {
            if (File.Exists(Path.Combine(d.FullName, "Game.csproj"))) return d.FullName;
        }
        throw new DirectoryNotFoundException("Game.csproj");
    }

    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++) EngineLoop.Step(1.0f / 60.0f);
    }

    public static void StepUntil(Func<bool> done, int maxFrames = 2000)
    {
        for (int i = 0; i < maxFrames && !done(); i++) Step();
        Assert.True(done(), "condition not reached in " + maxFrames + " frames");
    }

    public static FUIButton Button(FNode page, string name)
    {
        FUIButton b = HostProgram.FindButtons(page).FirstOrDefault(x => x.Name == name || x.Text == name);
        Assert.True(b != null, "no button " + name + " on " + page.Name);
        return b;
    }

    // Taps the button where the host says it is, through the stand-in mouse.
    public static void Tap(FUIButton button)
    {
        Vector2 c = button.LocalToScreen(Vector2.zero);
        HostProgram.Feed("{Click " + c.x + " " + c.y + "}");
        Step(2);
    }

    // Taps the text entry where it shows and types the line the way the host does; Return finishes the keyboard.
    public static void TypeInto(FTextEntry entry, string text)
    {
        Vector2 c = entry.LocalToScreen(Vector2.zero);
        HostProgram.Feed("{Click " + c.x + " " + c.y + "}");
        StepUntil(() => FApp.HUD.TopPage == FApp.HUD.PageKeyboard);
        HostProgram.Feed(text);
        StepUntil(() => FApp.HUD.TopPage != FApp.HUD.PageKeyboard);
        Step(10);
    }
}
