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
}
