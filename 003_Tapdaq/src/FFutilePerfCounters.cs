/*
 * Static per-frame counters for sprite, sliced-sprite and label work, plus the last label text and
 * sprite image seen. Log reads them with the current frame number and then resets the three counts
 * through Clear.
 */
using UnityEngine;

internal static class FFutilePerfCounters
{
    public static int FNode_Foo;
    
    public static int FSprite_PRLI;
    public static int FSlicedSprite_PRLI;
    public static int FLabel_PRLI;

    public static string LastLabelText = string.Empty;
    public static string LastSpriteImage = string.Empty;

    public static void Log()
    {
        var s = string.Format("Frame {0}: spr:{1} slspr:{2} lablel:{3}  {4}, {5}",
            Time.frameCount, FSprite_PRLI, FSlicedSprite_PRLI, FLabel_PRLI, LastLabelText, LastSpriteImage);

        Clear();
    }

    public static void Clear()
    {
        FSprite_PRLI = 0;
        FSlicedSprite_PRLI = 0;
        FLabel_PRLI = 0;
    }
}
