// The 2D UI core (atlases, fonts, stages, matrices) and the tweens that move its pages.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Exercises the 2D UI layer end to end: the atlases, fonts and stages loaded at boot, pages the
/// HUD opens and closes, node parenting, matrix concatenation and inversion, atlas loading and
/// unloading, and eases and tweens. Tests that drive the running game advance it with
/// GameFixture.Step, Tap and StepUntil rather than calling update code directly. The static helpers
/// at the end build node matrices, compare vectors to three decimals, and walk a node tree
/// depth-first. The shared "Game" collection keeps these tests from running in parallel, which
/// matters because some of them change static state such as FAtlasManager.AtlasUnloadingEnabled.
/// </summary>
[Collection("Game")]
public class UiTests
{
    [Fact]
    public void BootLoadsTheAtlasesFontsAndStages()
    {
        Assert.Equal("Atlases/UIAtlas", Futile.AtlasManager.GetElementWithName("WhiteSquare.png").Atlas.Name);
        Assert.Equal("Atlases/Pregame1Atlas", Futile.AtlasManager.GetElementWithName("Medal.png").Atlas.Name);
        Assert.NotNull(Futile.AtlasManager.GetFontStyle("DefaultStyle"));
        Assert.NotNull(Futile.GetStage("Debug"));
        Assert.Same(Futile.GetStage("UI"), FApp.HUD.UIStage);
    }

    [Fact]
    public void APageTheHudBuildsSitsUnderTheUIStageWithLabelsLaidOutFromTheFont()
    {
        FPageOkDialog dialog = FApp.HUD.OpenOkDialog("Title", "Body");
        GameFixture.Step(30);
        // The dialog is checked after thirty steps, once the HUD has had frames to attach it.
        Assert.Same(FApp.HUD.UIStage, dialog.Parent);

        FLabel title = Find<FLabel>(dialog).First(l => l.Name == "OkDialog.Title");
        FFont font = Futile.AtlasManager.GetFontWithName("DefaultFont");
        Assert.Same(font, title.Font);
        Assert.Equal(26.0f, font.CharInfosByID['T'].xadvance, 1); // Atlases/Fonts/DefaultFont: xadvance=26
        Assert.True(title.TextWidth > 0 && title.TextHeight > 0);

        GameFixture.Tap(HostProgram.FindButtons(dialog).First());
        // Tapping the dialog's first button should pop it, leaving the main menu on top and the
        // dialog detached.
        GameFixture.StepUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMainMenu && dialog.Parent == null, 300);
    }

    [Fact]
    public void ANodeAddedToAnotherParentLeavesTheOldOne()
    {
        FNode first = new FNode(), second = new FNode(), child = new FNode(), other = new FNode();
        first.AddChild(child);
        // Adding a child that already has a parent moves it, so the first parent no longer holds
        // it.
        second.AddChild(child);
        Assert.Same(second, child.Parent);
        first.AddChild(other);
        second.AddChildAtIndex(other, 0);
        Assert.Same(other, second.GetChildAt(0));
        Assert.Equal(0, first.GetChildCount());
    }

    [Fact]
    public void MatrixConcatenationAppliesTheChildThenTheParentAndInvertsBack()
    {
        FMatrix m = MatrixOf(new Vector2(10, 20), new Vector2(2, 3), 0);
        FMatrix p = MatrixOf(new Vector2(5, 0), Vector2.one, 90);
        FMatrix c = new FMatrix();
        // Traced with the point (1, 1): the child scales it to (2, 3) and moves it to (12, 23).
        // The parent's 90 degree rotation gives (23, -12), which matches a clockwise turn, and its
        // offset then gives (28, -12).
        c.ConcatAndCopyValues(m, p);
        AssertNear(new Vector2(28, -12), c.GetNewTransformedVector(new Vector2(1, 1)));

        FMatrix inverse = new FMatrix();
        // The inverse must map the result back to the original point.
        inverse.InvertAndCopyValues(c);
        AssertNear(new Vector2(1, 1), inverse.GetNewTransformedVector(new Vector2(28, -12)));
    }

    [Fact]
    public void AtlasManagerLoadsAnAtlasOnceAndLooksUpElementsQuietlyOrNot()
    {
        FAtlasManager manager = new FAtlasManager();
        FAtlas atlas = manager.LoadAtlas("Atlases/UIAtlas", FAtlas.eUnloadStrategy.UnloadAnytime);
        // A second load of the same path returns the cached atlas instead of a new one.
        Assert.Same(atlas, manager.LoadAtlas("Atlases/UIAtlas", FAtlas.eUnloadStrategy.UnloadAnytime));
        Assert.Null(manager.LoadAtlas("Atlases/NoSuchAtlas", FAtlas.eUnloadStrategy.UnloadAnytime));
        Assert.Same(atlas, manager.GetElementWithName("Dialog002.png").Atlas);

        List<string> warnings = new List<string>();
        Application.LogCallback log = (text, trace, type) => { if (text.Contains("NoSuch.png")) warnings.Add(text); };
        Application.logMessageReceived += log;
        try
        {
            // The second argument asks for a quiet lookup, so a missing element returns null
            // without a warning.
            Assert.Null(manager.GetElementWithName("NoSuch.png", true));
            GameFixture.Step();
            Assert.Empty(warnings);
            // The same lookup without the flag must log exactly one warning that mentions the
            // name.
            Assert.Null(manager.GetElementWithName("NoSuch.png"));
            GameFixture.Step();
            Assert.Single(warnings);
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
    }

    [Theory]
    [InlineData(FAtlas.eUnloadStrategy.UnloadAnytime, 0f, true)]
    [InlineData(FAtlas.eUnloadStrategy.NeverUnload, 0f, false)]
    [InlineData(FAtlas.eUnloadStrategy.PersistentAlways, 0f, false)]
    [InlineData(FAtlas.eUnloadStrategy.PersistentWhileAlive, 50f, true)]
    [InlineData(FAtlas.eUnloadStrategy.PersistentWhileAlive, 10f, false)]
    public void UnusedAtlasesUnloadByStrategyOnlyWhileUnloadingIsEnabled(FAtlas.eUnloadStrategy strategy, float unusedSeconds, bool unloads)
    {
        FAtlasManager manager = new FAtlasManager();
        FAtlas atlas = manager.LoadAtlas("Atlases/Pregame1Atlas", strategy);
        atlas.mKeepAliveTime = 40.0f;
        FAtlasElement element = atlas.Elements[0];
        int generation = atlas.mGeneration;
        try
        {
            // With unloading turned off, nothing is unloaded whatever the strategy.
            FAtlasManager.AtlasUnloadingEnabled = false;
            Assert.Null(manager.UnloadUnusedAtlases());

            FAtlasManager.AtlasUnloadingEnabled = true;
            // An element still in use keeps its atlas loaded.
            element.IncrementUseCount("node");
            Assert.Null(manager.UnloadUnusedAtlases());

            element.DecrementUseCount("node");
            // Setting the last-use time back fakes the idle period without waiting in real time.
            atlas.mLastUseTime = Time.realtimeSinceStartup - unusedSeconds;
            List<FAtlas> unloaded = manager.UnloadUnusedAtlases();
            Assert.Equal(unloads, unloaded != null && unloaded.Contains(atlas));
            Assert.Equal(!unloads, atlas.IsLoaded);
            Assert.Equal(unloads ? generation + 1 : generation, atlas.mGeneration); // render layers rebind
        }
        finally
        {
            // The flag is static and shared with other tests, so it is switched back off even when
            // an assertion fails.
            FAtlasManager.AtlasUnloadingEnabled = false;
        }
        Assert.NotNull(atlas.Texture); // loaded again when drawn
    }

    [Fact]
    public void APushedPageTransitionsInAndItsCompletionHandlerRuns()
    {
        FPageAbout page = FApp.HUD.PageAbout;
        Assert.True(FApp.HUD.PushPage(page));
        FNode dialog = Find<FNode>(page).First(n => n.Name == "AboutDialog");
        Assert.True(page.TransitionInInProgress);
        // Right after the push the dialog is still fading in, so its alpha is below full.
        Assert.True(dialog.Alpha < 1.0f);

        GameFixture.StepUntil(() => !page.TransitionInInProgress, 120);
        Assert.Equal(1.0f, dialog.Alpha);

        GameFixture.Tap(GameFixture.Button(page, "ButtonPageAboutCloseButton"));
        GameFixture.StepUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMainMenu && page.Parent == null, 120);
    }

    [Theory]
    [InlineData(GoEaseType.Linear, 0.5f)]
    [InlineData(GoEaseType.QuadIn, 0.25f)]
    [InlineData(GoEaseType.QuadOut, 0.75f)]
    [InlineData(GoEaseType.BackOut, 1.0877f)]
    public void EasesStartAtZeroPassTheirMiddleAndEndAtOne(GoEaseType type, float middle)
    {
        var ease = GoTweenUtils.easeFunctionForType(type);
        Assert.Equal(0.0f, ease(0.0f, 0.0f, 1.0f, 1.0f), 4);
        // At t = 0.5, QuadIn gives 0.5 squared, 0.25, and QuadOut gives 0.75. BackOut overshoots
        // past 1 before settling.
        Assert.Equal(middle, ease(0.5f, 0.0f, 1.0f, 1.0f), 4);
        Assert.Equal(1.0f, ease(1.0f, 0.0f, 1.0f, 1.0f), 4);
    }

    [Fact]
    public void OneConfigStartsTwoTweensWithoutChangingEitherStart()
    {
        GoTweenConfig config = new GoTweenConfig().floatProp("Alpha", 1.0f);
        FNode a = new FNode("A");
        FNode b = new FNode("B");
        a.Alpha = 0.0f;
        b.Alpha = 0.5f;
        // The config object is reused for both tweens. The assertions check that starting a second
        // tween does not disturb the first tween's start value or add a second property.
        Go.to(a, 1.0f, config);
        GameFixture.Step(2);
        Go.to(b, 1.0f, config);
        // By now a has run 30 steps and b 28. a's range near one half means about 60 steps per
        // second, so b is at 0.5 + 0.5 × 28/60 ≈ 0.73.
        GameFixture.Step(28);

        Assert.Single(config.tweenProperties);
        Assert.InRange(a.Alpha, 0.45f, 0.55f);   // 0 -> 1, half way
        Assert.InRange(b.Alpha, 0.70f, 0.77f);   // 0.5 -> 1, a little less than half way
        GameFixture.StepUntil(() => a.Alpha == 1.0f && b.Alpha == 1.0f, 60);
    }

    static FMatrix MatrixOf(Vector2 position, Vector2 scale, float rotation)
    {
        FNode node = new FNode();
        node.Position = position;
        node.ScaleX = scale.x;
        node.ScaleY = scale.y;
        node.Rotation = rotation;
        // The matrix is rebuilt explicitly so that it reflects the position, scale and rotation
        // just set.
        node.UpdateMatrix();
        return node.Matrix;
    }

    static void AssertNear(Vector2 expected, Vector2 actual)
    {
        Assert.Equal(expected.x, actual.x, 3);
        Assert.Equal(expected.y, actual.y, 3);
    }

    /// <summary>
    /// Depth-first, pre-order walk: each matching child is yielded before its own descendants. The
    /// starting node is never yielded itself.
    /// </summary>
    internal static IEnumerable<T> Find<T>(FNode node) where T : FNode
    {
        for (int i = 0; i < node.GetChildCount(); i++)
        {
            FNode child = node.GetChildAt(i);
            if (child is T) yield return (T)child;
            foreach (T found in Find<T>(child)) yield return found;
        }
    }
}
