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
    public void ASecondStartFindsTheSavedPlayerData()
    {
        GameFixture.StepUntil(() => !FApp.PlayerData.NeedSave && Directory.GetFiles(Application.persistentDataPath, "PlayerData_Online.xml*").Length > 0);
        FPlayerData second = new FPlayerData();
        second.PreLoad(true);
        second.Load();
        Assert.Equal(FApp.PlayerData.PlayerGuid, second.PlayerGuid);
    }
}
