// The console: opened from the host's keyboard, its commands, its tokenizer and its history.
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel with each other. These tests share the
/// static FConsoleCore listeners and history, FConfig, and the running game, so they must not
/// overlap.
/// </summary>
[Collection("Game")]
public class ConsoleTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this list and mErrors start empty every time.
    /// They hold only the lines printed during that one test.
    /// </summary>
    readonly List<string> mOutput = new List<string>();
    readonly List<string> mErrors = new List<string>();

    public ConsoleTests()
    {
        // Dispose removes new delegates made from the same method and list. In .NET, delegates
        // with the same target and method compare equal.
        FConsoleCore.AddOutputEventListener(mOutput.Add);
        FConsoleCore.AddErrorEventListener(mErrors.Add);
    }

    public void Dispose()
    {
        FConsoleCore.RemoveOutputEventListener(mOutput.Add);
        FConsoleCore.RemoveErrorEventListener(mErrors.Add);
        // Several tests set AllowHook to false. Restoring it here lets ConfigGetPrintsTheValue and
        // ConfigToggleFlipsABoolean rely on it starting as True.
        FConfig.AllowHook = true;
    }

    [Fact]
    public void BackQuoteOpensTheConsoleOnTheDebugStageAndATypedLineRuns()
    {
        FPageDebug debug = FApp.HUD.PageDebug;
        Assert.Same(Futile.GetStage("Debug"), debug.Parent);
        // The console starts hidden, so the first back-quote must open it rather than close it.
        Assert.False(debug.Console.OnStage);

        // The braced name is fed as a back-quote key press. Type then steps frames so the console
        // can react before the next line.
        Type("{BackQuote}");
        Assert.True(debug.Console.OnStage);
        Type("ConfigSet(Typed, yes)");
        Assert.Equal("yes", FConfigSystem.GetString("Typed"));
        // Last is used because earlier tests may have left their own entries in the shared
        // history.
        Assert.Equal(FConsoleHistoryType.Command, FConsoleCore.History.Last(e => e.Text == "ConfigSet(Typed, yes)").TextType);

        Type("{BackQuote}");
        Assert.False(debug.Console.OnStage);
    }

    [Fact]
    public void ConfigGetPrintsTheValue()
    {
        FConsoleCore.Execute("ConfigGet(AllowHook)");
        // Exactly one line must be printed, and it shows the default value True.
        Assert.Equal(new[] { "AllowHook = True" }, mOutput);
    }

    [Fact]
    public void ConfigSetSetsTheValue()
    {
        FConsoleCore.Execute("ConfigSet(AllowHook, false)");
        Assert.False(FConfig.AllowHook);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void ConfigToggleFlipsABoolean()
    {
        FConsoleCore.Execute("ConfigToggle(AllowHook)");
        // The value flips from True to False. The message reports the new value, not the old one.
        Assert.False(FConfig.AllowHook);
        Assert.Equal(new[] { "AllowHook is now: False" }, mOutput);
    }

    [Fact]
    public void ConfigRunsAConfigStatement()
    {
        // Start from false so the quoted statement's effect can be seen.
        FConfig.AllowHook = false;
        FConsoleCore.Execute("Config(\"AllowHook = true\")");
        Assert.True(FConfig.AllowHook);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void LoadStartsLoadingTheMap()
    {
        FConsoleCore.Execute("Load(Map001)");
        Assert.Empty(mErrors);
        // Load reports no error straight away, but the map arrives only after stepping. StepUntil
        // is given a limit of 600.
        GameFixture.StepUntil(() => FApp.HookWorld != null && FApp.HookWorld.MapName == "Map001", 600);

        // Quit back to the main menu with no world, so later tests in the collection start from
        // the same state.
        FApp.QuitGame();
        GameFixture.StepUntil(() => FApp.HookWorld == null && !FApp.IsQuittingGame && FApp.HUD.TopPage == FApp.HUD.PageMainMenu, 600);
    }

    [Fact]
    public void AnUnknownCommandIsAnErrorLine()
    {
        FConsoleCore.Execute("NoSuchCommand(1)");
        Assert.Single(mErrors);
        Assert.Contains("NoSuchCommand", mErrors[0]);
        Assert.Equal(FConsoleHistoryType.CommandError, FConsoleCore.History.Last().TextType);
    }

    [Fact]
    public void AQuotedArgumentKeepsItsCommaAndAnUnterminatedQuoteIsAnError()
    {
        // Inside quotes the comma is not an argument separator, so the value is the whole text "a,
        // b".
        FConsoleCore.Execute("ConfigSet(Motd, \"a, b\")");
        Assert.Equal("a, b", FConfigSystem.GetString("Motd"));
        Assert.Empty(mErrors);

        // A line with an unterminated quote is rejected as a whole. The earlier value stays and
        // one error is printed.
        FConsoleCore.Execute("ConfigSet(Motd, \"c)");
        Assert.Equal("a, b", FConfigSystem.GetString("Motd"));
        Assert.Single(mErrors);
        Assert.Contains("Unterminated quote", mErrors[0]);
    }

    [Fact]
    public void TheHistoryKeepsTheNewestEntriesWhenItOverflows()
    {
        int lines = FConsole.cDefaultHistorySize + 10;
        FConsoleCore.Execute(string.Join("\n", Enumerable.Range(0, lines).Select(i => "ConfigSet(HistoryLine, " + i + ")")));

        List<FConsoleHistoryEntry> history = FConsoleCore.History.ToList();
        Assert.Equal(FConsole.cDefaultHistorySize, history.Count);
        Assert.Equal("ConfigSet(HistoryLine, " + (lines - 1) + ")", history.Last().Text);
        Assert.Equal("ConfigSet(HistoryLine, 10)", history.First().Text);
    }

    // As the host does: a line, then frames until the next one.
    static void Type(string line)
    {
        HostProgram.Feed(line);
        // Feeds one line as the host does, then advances 20 frames so the line is handled before
        // the next call.
        GameFixture.Step(20);
    }

    [Fact]
    public void UserCommandsRunAtStart()
    {
        // No test here sets StartupCommand. It reads "ran" only if commands run at startup set it
        // before this test.
        Assert.Equal("ran", FConfigSystem.GetString("StartupCommand"));
    }
}
