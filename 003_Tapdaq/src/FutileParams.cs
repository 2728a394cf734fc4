/*
 * Gathers the startup settings for Futile: allowed orientations, quad pool sizes per layer,
 * origin, frame rate, background colour and a list of resolution levels. AddResolutionLevel keeps
 * that list sorted by ascending MaxLength, whatever order levels are added in. GetResolutionLevel
 * picks the first level whose MaxLength is at least the requested length and falls back to the
 * last one. Both methods also work on a caller-supplied list, so the same sorting and lookup can
 * serve other level sets.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// The FutileParams class gets passed to the Futile core on layout. It handles orientation support,
/// setting resolution scaling and sub-pixel rendering, and other core Futile operations.
/// </summary>
public class FutileParams
{
    /// <summary>
    /// Whether or not this supports landscape left.
    /// </summary>
    public bool SupportsLandscapeLeft;

    /// <summary>
    /// Whether or not this supports landscape right.
    /// </summary>
    public bool SupportsLandscapeRight;

    /// <summary>
    /// Whether or not this supports portrait.
    /// </summary>
    public bool SupportsPortrait;

    /// <summary>
    /// Whether or not this supports portrait upside down.
    /// </summary>
    public bool SupportsPortraitUpsideDown;

    /// <summary>
    /// The default supported orientation.
    /// </summary>
    public readonly ScreenOrientation DefaultSupportedOrientation = ScreenOrientation.LandscapeRight;

    /// <summary>
    /// In the event you want to Futile to match to the nearest resolution level, this
    /// allows you to do so. This will scale your screen as necessary. Your mileage may vary.
    /// </summary>
    public bool ShouldLerpToNearestResolutionLevel = true;

    /// <summary>
    /// A list of FResolutionLevel objects. Stored by ascending overall screen width.
    /// </summary>
    public List<FResolutionLevel> ResLevels = new List<FResolutionLevel>();

    /// <summary>
    /// The starting amount of quads for a layer.
    /// </summary>
    public int StartingQuadsPerLayer = 10;

    /// <summary>
    /// The amount to expand the layer by if we don't have enough room to hold everything.
    /// </summary>
    public int QuadsPerLayerExpansion = 10;

    /// <summary>
    /// The max number of empty quads per layer.  If a layer has this number of empty quads
    /// it is getting very fragmented internally and should be merged with another layer.
    /// </summary>
    public int MaxEmptyQuadsPerLayer = 60;

    /// <summary>
    /// The origin of the game. 0.5f, 0.5f is the center; 0.0f, 0.0f is the bottom left.
    /// </summary>
    public Vector2 Origin = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// The target frame rate.
    /// </summary>
    public int TargetFrameRate = 60;

    /// <summary>
    /// The background color of the game.
    /// </summary>
    public Color BackgroundColor = Color.black;

    /// <summary>
    /// FutileParams constructor.
    /// </summary>
    /// <param name="supportsLandscapeLeft">Whether or not this supports landscape left.</param>
    /// <param name="supportsLandscapeRight">Whether or not this supports landscape right.</param>
    /// <param name="supportsPortrait">Whether or not this supports portrait.</param>
    /// <param name="supportsPortraitUpsideDown">Whether or not this supports portrait upside down.</param>
    /// <param name="defaultSupportedOrientation">The default supported orientation.</param>
    public FutileParams(bool supportsLandscapeLeft, bool supportsLandscapeRight, bool supportsPortrait, bool supportsPortraitUpsideDown, ScreenOrientation defaultSupportedOrientation)
    {
        SupportsLandscapeLeft = supportsLandscapeLeft;
        SupportsLandscapeRight = supportsLandscapeRight;
        SupportsPortrait = supportsPortrait;
        SupportsPortraitUpsideDown = supportsPortraitUpsideDown;
        // The readonly field can be assigned only here, and this value replaces its LandscapeRight
        // initializer.
        DefaultSupportedOrientation = defaultSupportedOrientation;
    }

    /// <summary>
    /// Adds a resolution level. Resolution levels are used to identify proper texture levels and scaling. They should be added in ascending order.
    /// </summary>
    /// <param name="maxLength">The longest effective screenspace dimension this resolution 'works' to. Equivalent to displayWidth + displayHeight.</param>
    /// <param name="displayScale">The screen density this resolution level spoofs and conforms against. Useful for letterboxing.</param>
    /// <param name="resourceScale">How much to scale textures loaded using Unity's Resources load. Useful for reducing high res assets to easily fit into a low-res environment.</param>
    /// <param name="resourceSuffix">The suffix to append to assets if you wish to use this res level with Resources-based resources (i.e. no accompanying .fpack file). </param>
    /// <returns>The resolution level for data piping.</returns>
    public FResolutionLevel AddResolutionLevel(float maxLength, float displayScale, float resourceScale, string resourceSuffix)
    {
        // Same insertion as the list overload, applied to ResLevels.
        return AddResolutionLevel(ResLevels, maxLength, displayScale, resourceScale, resourceSuffix);
    }

    /// <summary>
    /// Adds a resolution level to a list you provide. Resolution levels are used to identify proper texture levels and scaling. They should be added in ascending order.
    /// </summary>
    /// <param name="levels">The list to add this resolution level to.</param>
    /// <param name="maxLength">The longest effective screenspace dimension this resolution 'works' to. Equivalent to displayWidth + displayHeight.</param>
    /// <param name="displayScale">The screen density this resolution level spoofs and conforms against. Useful for letterboxing.</param>
    /// <param name="resourceScale">How much to scale textures loaded using Unity's Resources load. Useful for reducing high res assets to easily fit into a low-res environment.</param>
    /// <param name="resourceSuffix">The suffix to append to assets if you wish to use this res level with Resources-based resources (i.e. no accompanying .fpack file). </param>
    /// <returns>The resolution level for data piping.</returns>
    public FResolutionLevel AddResolutionLevel(List<FResolutionLevel> levels, float maxLength, float displayScale, float resourceScale, string resourceSuffix)
    {
        FResolutionLevel level = new FResolutionLevel();
        level.MaxLength = maxLength;
        level.DisplayScale = displayScale;
        level.ResourceScale = resourceScale;
        level.ResourceSuffix = resourceSuffix;

        // Inserts before the first level with a strictly larger MaxLength, so the list stays
        // ascending whatever the call order. With 480 and 1024 present, adding 800 lands at index
        // 1.
        bool wasInserted = false;
        for (int i = 0; i < levels.Count; i++)
        {
            // Strict less-than places a new level after any existing level with the same
            // MaxLength.
            if (level.MaxLength < levels[i].MaxLength)
            {
                levels.Insert(i, level);
                wasInserted = true;
                break;
            }
        }

        if (!wasInserted)
        {
            // Appended when nothing is larger, including when the list is empty.
            levels.Add(level);
        }

        return level;
    }

    /// <summary>
    /// Gets the effective resolution level of a given resolution.
    /// </summary>
    /// <param name="length">The effectively screenspace length to work against.  This is generally a screen's width + height.</param>
    /// <returns>The resolution level you selected.</returns>
    public FResolutionLevel GetResolutionLevel(float length)
    {
        // Looks up against ResLevels, so levels must be added before this is called.
        return GetResolutionLevel(ResLevels, length);
    }

    /// <summary>
    /// Gets the effective resolution level of a given resolution.
    /// </summary>
    /// <param name="levels">The list of resolution levels you wish to query against.</param>
    /// <param name="length">The effectively screenspace length to work against.  This is generally a screen's width + height.</param>
    /// <returns>The resolution level you selected.</returns>
    public FResolutionLevel GetResolutionLevel(List<FResolutionLevel> levels, float length)
    {
        foreach (FResolutionLevel level in levels)
        {
            // Relies on ascending order: with levels 480, 800 and 1024, a length of 700 returns
            // the 800 level and exactly 800 also returns it.
            if (length <= level.MaxLength)
            {
                return level;
            }
        }

        // A length beyond every level, such as 2000 against the list above, gets the largest
        // level.
        FResolutionLevel lastLevel = levels.GetLastObject();
        return lastLevel;
    }
}
