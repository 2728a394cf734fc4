// Fixed-point math, binary and savegame formats, docking aliases, key events and parsing, through the
// program's own classes; none of these needs the booted game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// This class has no Collection attribute, so xUnit may run it in parallel with the Game
/// collection. It uses only stand-alone objects.
/// </summary>
public class CoreTests
{
    [Fact]
    public void Fix64ArithmeticSqrtAndTrigGiveTheKnownValues()
    {
        // These raw values fit a scale of 2^32 per unit. For example, sqrt(2) * 4294967296 =
        // 6074000999.95, which rounds to 6074001000. Sin(1) gives about 3614090360, tested with a
        // tolerance of 2.
        Assert.Equal(6074001000L, Fix64.Sqrt(2).RawValue);
        Assert.InRange(Fix64.Sin(1).RawValue, 3614090358L, 3614090362L);
        // acos(0.5) is about 1.0471976 * 2^32, roughly 4497679235.6; the range allows 4 raw units
        // either way.
        Assert.InRange(Fix64.Acos(Fix64.Half).RawValue, 4497679231L, 4497679239L);
        // cos(pi) must come within 2 raw units of -1.
        Assert.InRange(Fix64.Cos((Fix64)3.14159265358979).RawValue, -Fix64.One.RawValue - 2, -Fix64.One.RawValue + 2);
        // 0.1 * 2^32 = 429496729.6, and the expected 429496730 shows the double conversion rounds
        // rather than truncating.
        Assert.Equal(429496730L, ((Fix64)0.1).RawValue);
        Assert.Equal((Fix64)(-3.5), (Fix64)(-7) / 2);
        // Evaluated left to right: 3 / 4 = 0.75, then 0.75 * 2 = 1.5. Both values are exact in
        // binary.
        Assert.Equal((Fix64)1.5, (Fix64)3 / 4 * 2);
        Assert.Equal((Fix64)7.5, Fix64.Lerp(5, 10, Fix64.Half));
        // Addition past MaxValue stays at MaxValue instead of wrapping to a negative number.
        Assert.Equal(Fix64.MaxValue, Fix64.MaxValue + 1);
    }

    [Fact]
    public void Fix64AndFixVector3AndACollisionMeshSurviveFBinWriterAndFBinReader()
    {
        // The raw value -1431655765 is about -1/3 and has no exact decimal form. MinValue covers
        // the most negative raw value, so the round trip must be bit-exact.
        FixVector3 v = new FixVector3((Fix64)1.5, Fix64.FromRaw(-1431655765L), Fix64.MinValue);
        FFixAABBTreeMesh mesh = QuadMesh();

        FBinWriter writer = new FBinWriter();
        // The reader must open a chunk with the same name, and its reads must follow the order of
        // the writes below.
        writer.BeginChunk("CoreTest");
        writer.Write(Fix64.FromRaw(-5L));
        writer.Write(v);
        FTargetTags tags = new FTargetTags();
        // The string gives at least three tags, taken in order. Only the third is written, and it
        // reads back with the text "!(Alliance)2".
        Assert.True(tags.ParseTags("Units.Alliance.!2"));
        tags.Take();
        tags.Take();
        tags.Take().BinWrite(writer);
        mesh.BinWrite(writer);
        writer.EndChunk("CoreTest");

        FBinReader reader = new FBinReader(writer.GetBytes());
        Assert.True(reader.BeginChunk("CoreTest"));
        Assert.Equal(-5L, reader.ReadFix64().RawValue);
        Assert.Equal(v, reader.ReadFixVector3());
        FTargetTag tag = new FTargetTag();
        tag.BinRead(reader);
        Assert.Equal("!(Alliance)2", tag.ToString());
        // The mesh is rebuilt from the bytes that follow the tag, at the same point in the stream.
        FFixAABBTreeMesh loaded = FFixAABBTreeMesh.CreateFromBinReader(reader);
        // EndChunk returns true here, after the tag and the mesh have been read back.
        Assert.True(reader.EndChunk("CoreTest"));

        Assert.Equal(mesh.Vertices, loaded.Vertices);
        // The loaded mesh still hits the quad, so its query structure works after loading, not
        // only its vertex list.
        Assert.Equal(new FixVector3(11, 0, 1), RayDown(loaded, new FixVector3(11, 5, 1)));
    }

    [Fact]
    public void AnAABBTreeMeshAnswersRayAndOverlapQueries()
    {
        FFixAABBTreeMesh mesh = QuadMesh();

        // The quad spans x and z -1..1 in local space; placed at x=10 and scaled by 2 it covers 8..12.
        Assert.Equal(new FixVector3(11, 0, 1), RayDown(mesh, new FixVector3(11, 5, 1)));
        // x = 13 lies outside the quad's 8 to 12 span, so the ray misses and RayDown returns null.
        Assert.Null(RayDown(mesh, new FixVector3(13, 5, 0)));

        FFixAABB box = new FFixAABB(new FixVector3(0, 0, 0), new FixVector3(2, 2, 2));
        // The boxes share the cube from 1 to 2 on every axis.
        Assert.True(box.Intersects(new FFixAABB(new FixVector3(1, 1, 1), new FixVector3(3, 3, 3))));
        // On x the first box ends at 2 and the second starts at 3, so they do not intersect.
        Assert.False(box.Intersects(new FFixAABB(new FixVector3(3, 0, 0), new FixVector3(4, 1, 1))));
        // The shared cube has sides of 1, so its volume is 1 * 1 * 1 = 1.
        Assert.Equal((Fix64)1, box.GetOverlapVolume(new FFixAABB(new FixVector3(1, 1, 1), new FixVector3(3, 3, 3))));
    }

    [Fact]
    public void FRandomWithOneSeedDrawsOneSequenceAndContinuesItAfterSaveAndLoad()
    {
        FRandom a = new FRandom(1234);
        FRandom b = new FRandom(1234);
        Assert.Equal(Draw(a, 5), Draw(b, 5));

        FBinWriter writer = new FBinWriter();
        // State is saved after five draws. The expected values are the next five draws from a,
        // which the restored generator must repeat.
        a.Save(writer);
        List<string> expected = Draw(a, 5);

        // The seed 99 is overwritten by Load, so any seed would do here.
        FRandom restored = new FRandom(99);
        Assert.True(restored.Load(new FBinReader(writer.GetBytes())));
        Assert.Equal(expected, Draw(restored, 5));

        // This checks only that these two seeds differ within the first five draws.
        Assert.NotEqual(Draw(new FRandom(1), 5), Draw(new FRandom(2), 5));
    }

    [Theory]
    [InlineData(FNode.InnerDock.NW, FNode.InnerDock.TopLeft)]
    [InlineData(FNode.InnerDock.UpperMiddle, FNode.InnerDock.Top)]
    [InlineData(FNode.InnerDock.Middle, FNode.InnerDock.Center)]
    [InlineData(FNode.InnerDock.East, FNode.InnerDock.Right)]
    [InlineData(FNode.InnerDock.South, FNode.InnerDock.Bottom)]
    public void AnInnerDockAliasDocksWhereItsTwinDocks(FNode.InnerDock alias, FNode.InnerDock twin)
    {
        FNode box = Box();
        FNode a = new FNode("a");
        FNode b = new FNode("b");
        a.DockInside(box, alias, 20, 10);
        b.DockInside(box, twin, 20, 10);
        // The width check shows that docking really sized the node, so the equal Extents cannot
        // both be empty.
        Assert.Equal(20, a.Extents.width);
        Assert.Equal(b.Extents, a.Extents);
    }

    [Theory]
    [InlineData(OuterDock.LeftMiddle, OuterDock.Left)]
    [InlineData(OuterDock.RightMiddle, OuterDock.Right)]
    [InlineData(OuterDock.Below, OuterDock.Bottom)]
    public void AnOuterDockAliasDocksWhereItsTwinDocks(OuterDock alias, OuterDock twin)
    {
        FNode box = Box();
        FNode a = new FNode("a");
        FNode b = new FNode("b");
        a.DockOutside(box, alias, 20, 10);
        b.DockOutside(box, twin, 20, 10);
        Assert.Equal(20, a.Extents.width);
        Assert.Equal(b.Extents, a.Extents);
    }

    [Theory]
    [InlineData(FNodeStack.Modes.Vertical, FNodeStack.Modes.FromTop)]
    [InlineData(FNodeStack.Modes.Horizontal, FNodeStack.Modes.FromLeft)]
    [InlineData(FNodeStack.Modes.HCenter, FNodeStack.Modes.CenteredX)]
    [InlineData(FNodeStack.Modes.MiddleLayout, FNodeStack.Modes.CenteredY)]
    public void AStackModeAliasLaysOutLikeItsCanonicalMode(FNodeStack.Modes alias, FNodeStack.Modes canonical)
    {
        // Each layout returns both children's Extents, so the positions, sizes and order must all
        // match.
        Assert.Equal(StackLayout(canonical), StackLayout(alias));
    }

    [Fact]
    public void DeltaModifiersKeepTheirOperationThroughASavegameWrittenWithTheDefaultMode()
    {
        Assert.Equal(FSavegameCompressionMode.LZMA, FSavegameCompressionMode.Lzma);
        // The default enum value is 0, so LZMA is the value 0 and the Lzma alias is equal to it.
        Assert.Equal(FSavegameCompressionMode.LZMA, default(FSavegameCompressionMode));

        FDeltaFix64 delta = new FDeltaFix64(10);
        delta.AddAdd(5, 1);
        delta.AddMultiply(2, 2);
        // 10 plus 5 gives 15, then times 2 gives 30. So the Add entry is applied before the
        // Multiply entry.
        Assert.Equal((Fix64)30, delta.Value);

        FBinWriter output = new FBinWriter();
        using (FSavegameWriter writer = new FSavegameWriter(output, false, "CoreTest", default(FSavegameCompressionMode)))
        {
            // The writer is disposed at the end of the using block, before GetBytes is called.
            writer.WriteRef(delta);
        }
        FDeltaFix64 loaded;
        using (FSavegameReader reader = new FSavegameReader(new FBinReader(output.GetBytes()), true, "CoreTest"))
        {
            loaded = reader.ReadRef<FDeltaFix64>();
        }

        Assert.Equal((Fix64)30, loaded.Value);
        // Recomputing from the loaded entries uses their operations: without the Add, 10 * 2.
        loaded.RemoveEntriesForID(1);
        Assert.Equal((Fix64)20, loaded.Value);
    }

    [Theory]
    [InlineData(true, true, true)]
    [InlineData(true, false, false)]
    [InlineData(false, true, false)]
    public void ConsumeMatchingKeyEventTakesOnlyAnInitialKeyDown(bool down, bool initial, bool consumed)
    {
        FKeyEvent e = FKeyEvent.CreateMissingUnityKeyEvent(KeyCode.Escape, EventModifiers.None, down, initial);
        // Only a key-down that is also the initial press is consumed. The Consumed flag must agree
        // with the returned value.
        Assert.Equal(consumed, e.ConsumeMatchingKeyEvent(new FNode("handler"), KeyCode.Escape));
        Assert.Equal(consumed, e.Consumed);
    }

    [Fact]
    public void XmlAttributesReadBackWhatTheirWritersWrote()
    {
        XmlElement root = FCoreUtil.CreateXmlDoc("Root");
        // The raw value 1431655765 is about 1/3, and -429496730 in the vector is about -0.1.
        // Neither has a short decimal form, so the attribute text must keep every raw bit.
        Fix64 third = Fix64.FromRaw(1431655765L);
        FixVector3 v = new FixVector3((Fix64)1.5, Fix64.FromRaw(-429496730L), third);
        // A leap day plus 1234567 ticks, which is 0.1234567 seconds, checks that sub-millisecond
        // precision survives.
        DateTime when = new DateTime(2020, 2, 29, 23, 59, 58, DateTimeKind.Utc).AddTicks(1234567);
        root.AddAttribute("Fix", third);
        root.AddAttribute("Vec", v);
        root.AddAttribute("Point", new FPoint2(-3, 7));
        root.AddAttribute("Float", 0.1f);
        root.AddAttribute("When", when);
        root.AddAttribute("Flag", true);

        Assert.Equal(third, root.GetAttrib("Fix", Fix64.Zero));
        Assert.Equal(v, root.GetAttrib("Vec", FixVector3.zero));
        Assert.Equal(new FPoint2(-3, 7), root.GetAttrib("Point", new FPoint2(0, 0)));
        Assert.Equal(0.1f, root.GetAttrib("Float", 0f));
        Assert.Equal(when, root.GetAttrib("When", DateTime.MinValue));
        Assert.True(root.GetAttrib("Flag", false));
        // ParseFixVector3 must accept the text that FixVector3.ToString produces.
        Assert.Equal(new FixVector3((Fix64)1.5, -2, (Fix64)0.5), FParseCoreUtilTypes.ParseFixVector3(new FixVector3((Fix64)1.5, -2, (Fix64)0.5).ToString()));
        // A missing attribute gives back the supplied default.
        Assert.Equal(-1, root.GetAttrib("Missing", -1));
    }

    [Fact]
    public void FloatsAndDatesWrittenUnderACommaDecimalCultureReadBack()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE writes 0.1 as "0,1". Values written and read under this culture must still come
        // back equal, and the date must keep its Utc kind.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            XmlElement root = FCoreUtil.CreateXmlDoc("Root");
            root.AddAttribute("Float", 0.1f);
            root.AddChildDict("Dict", new Dictionary<string, float> { { "a", 1 / 3f } });
            Assert.Equal(0.1f, root.GetAttrib("Float", 0f));
            Assert.Equal(1 / 3f, ((XmlElement)root["Dict"].FirstChild).GetAttrib("Value", 0f));
            DateTime date = new DateTime(2026, 12, 18, 18, 1, 34, 567, DateTimeKind.Utc);
            root.AddChildDict("Dates", new Dictionary<string, DateTime> { { "a", date } });
            DateTime read = default(DateTime);
            Assert.True(((XmlElement)root["Dates"].FirstChild).GetAttrib("Value", ref read));
            Assert.Equal(date, read);
            Assert.Equal(DateTimeKind.Utc, read.Kind);
        }
        finally
        {
            // Restoring in finally means a failed assertion cannot leave the comma culture on this
            // thread for other tests.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void FCRC32GivesTheStandardCheckValue()
    {
        // 0xCBF43926 is the well-known CRC-32 check value for the ASCII text "123456789".
        Assert.Equal(0xCBF43926u, FCRC32.CalculateDigest("123456789"));
    }

    private static FFixAABBTreeMesh QuadMesh()
    {
        // A flat square in the y = 0 plane, corners from -1 to 1 on x and z, made of the triangles
        // (0,2,1) and (0,3,2).
        FixVector3[] vertices = { new FixVector3(-1, 0, -1), new FixVector3(1, 0, -1), new FixVector3(1, 0, 1), new FixVector3(-1, 0, 1) };
        return FFixAABBTreeMesh.Create(vertices, new int[] { 0, 2, 1, 0, 3, 2 }, 1, 8, false);
    }

    // Casts a ray straight down at the quad placed at x=10, scaled by 2; null when it misses.
    private static FixVector3? RayDown(FFixAABBTreeMesh mesh, FixVector3 origin)
    {
        FixVector3 hit = FixVector3.zero;
        bool ok = mesh.RayIntersect(new FixVector3(10, 0, 0), FixQuaternion.identity, new FixVector3(2, 1, 2), origin, FixVector3.down, ref hit);
        // The hit point is only used when RayIntersect returns true.
        return ok ? hit : (FixVector3?)null;
    }

    private static List<string> Draw(FRandom random, int count)
    {
        List<string> draws = new List<string>();
        for (int i = 0; i < count; i++)
        {
            // Each draw joins an int and a Fix64 raw value into one string, so list equality
            // compares both kinds of draw.
            draws.Add(random.RangeInt(0, 1000) + " " + random.RangeFix64(0, 10).RawValue);
        }
        return draws;
    }

    private static FNode Box()
    {
        FNode box = new FNode("box");
        // The box spans 200 by 100 from the origin and is the parent all docking tests measure
        // against.
        box.SetExtents(0, 0, 200, 100);
        return box;
    }

    private static List<Rect> StackLayout(FNodeStack.Modes mode)
    {
        FNodeStack stack = new FNodeStack("stack", mode, 10);
        stack.DockInside(Box(), FNode.InnerDock.Center, 200, 100);
        FNode first = new FNode("first");
        FNode second = new FNode("second");
        stack.StackChild(first, new Vector2(30, 20));
        stack.StackChild(second, new Vector2(40, 10));
        // The stack is docked to fill the box's width before its children are laid out.
        Assert.Equal(200, stack.Extents.width);
        return new List<Rect> { first.Extents, second.Extents };
    }
}
