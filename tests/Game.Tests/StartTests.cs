/*
 * Checks the game that the shared "Game" fixture has already started: that it reached the main
 * menu, that Options opens and Escape backs out, that dragging the volume knobs sets both the
 * saved and the live volumes, and that a fresh load finds the saved player data. Input goes in as
 * host commands such as {Escape} and {Drag x1 y1 x2 y2} through HostProgram.Feed, with frames
 * stepped in between.
 */
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class StartTests
{
    [Fact]
    public void TheHostsFrameLoopRunsFromFBootstrapToTheMainMenu()
    {
        Assert.True(FApp.InitComplete);
        Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
        Assert.StartsWith("MainMenu", HostProgram.DescribeTopPage());
        Assert.Contains(HostProgram.FindButtons(FApp.HUD.TopPage), b => b.Text == "PLAY");
    }

    [Fact]
    public void OptionsOpensTheOptionsPageAndEscapeBacksOut()
    {
        GameFixture.Tap(GameFixture.Button(FApp.HUD.PageMainMenu, "ButtonMainMenu.OptionsButton"));
        GameFixture.StepUntil(() => FApp.HUD.TopPage == FApp.HUD.PagePregameOptions);
        HostProgram.Feed("{Escape}");
        GameFixture.StepUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMainMenu);
    }

    [Fact]
    public void DraggingTheOptionsVolumeKnobsToTheBarsEndsSetsTheVolumes()
    {
        FPlayerData data = FApp.PlayerData;
        float effects = data.EffectVolume, music = data.MusicVolume;
        GameFixture.Tap(GameFixture.Button(FApp.HUD.PageMainMenu, "ButtonMainMenu.OptionsButton"));
        GameFixture.StepUntil(() => FApp.HUD.TopPage == FApp.HUD.PagePregameOptions);
        GameFixture.Step(30);
        try
        {
            // Dragging to x 0 and to Screen.width pushes the knobs to the bars' ends, so the
            // volumes become 0 and 1 to three decimals.
            DragKnob("ButtonSlider_FXVolumeButton", 0);
            DragKnob("ButtonSlider_MusicVolumeButton", Screen.width);
            Assert.Equal(0.0f, data.EffectVolume, 3);
            Assert.Equal(0.0f, FApp.SoundManager.EffectVolume, 3);
            Assert.Equal(1.0f, data.MusicVolume, 3);
            Assert.Equal(1.0f, FApp.SoundManager.MusicVolume, 3);
        }
        finally
        {
            // Leaves options and puts both volumes back, in player data and in the sound manager.
            HostProgram.Feed("{Escape}");
            GameFixture.StepUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMainMenu);
            data.EffectVolume = FApp.SoundManager.EffectVolume = effects;
            data.MusicVolume = FApp.SoundManager.MusicVolume = music;
        }
    }

    // Drags the knob from where the page line shows it to x on its row, as the host's {Drag} does.
    static void DragKnob(string knob, float x)
    {
        // The knob's local origin in screen coordinates is where the drag starts, and the drag
        // keeps that same y.
        Vector2 c = GameFixture.Button(FApp.HUD.PagePregameOptions, knob).LocalToScreen(Vector2.zero);
        HostProgram.Feed("{Drag " + c.x + " " + c.y + " " + x + " " + c.y + "}");
        GameFixture.Step(2);
    }

    [Fact]
    public void ASecondStartFindsTheSavedPlayerData()
    {
        // Waits until no save is pending and a file matching PlayerData_Online.xml* exists, so the
        // fresh load reads the saved data.
        GameFixture.StepUntil(() => !FApp.PlayerData.NeedSave && Directory.GetFiles(Application.persistentDataPath, "PlayerData_Online.xml*").Length > 0);
        FPlayerData second = new FPlayerData();
        second.PreLoad(true);
        second.Load();
        Assert.Equal(FApp.PlayerData.PlayerGuid, second.PlayerGuid);
    }
}
