/*
 * Provides text fonts of two kinds: bitmap fonts, whose glyph rectangles, UVs, line height and
 * kerning are parsed from a text config, and dynamic fonts, which wrap a Unity Font registered by
 * name in the static DynamicFonts table. Static helpers map style names onto their "Dynamic_" and
 * "DynamicMax_" variants, falling back to the default style when a variant is not registered. For
 * dynamic fonts, glyph requests go through UnityCharacterFontTracking objects that are shared per
 * font, size and style. Each tracker collects every character seen and re-requests the whole set
 * from Unity. When new characters appear, or Unity rebuilds the font texture, OnFontRebuilt
 * invalidates every live label held in mDFontLabels. Per-point-size overrides for line height and
 * offsets are looked up in PointSizeDataTable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A single type serves both kinds of font; mIsDynamic decides whether LineHeight, HasCharacter and
/// HasMissingChars read the parsed _charInfosByID table or query mUnityFont.
/// </summary>
public class FFont
{
    public const char ASCII_NEWLINE = '\n';
    public const char ASCII_SPACE = ' ';
    /// <summary>
    /// After parsing, the no-break space is mapped to the same FCharInfo object as the plain space,
    /// so it renders with identical metrics.
    /// </summary>
    public const char ASCII_NB_SPACE = '\u00A0';
    public const char ASCII_HYPHEN_MINUS = '-';
    public const char ASCII_LINEHEIGHT_REFERENCE = 'M';

    /// <summary>
    /// Set only by LoadDynamicFont; for fonts parsed from a config it stays null.
    /// </summary>
    public Font mUnityFont;
    public bool mIsDynamic;
    public FKerningPairs mDyanimcKerningPairs;
    private string _name;
    private FAtlasElement _element;
    private string _configPath;
    private FShader mShader = FShader.DefaultShader;
    /// <summary>
    /// Filled by LoadAndParseConfigFile and keyed by the config's char id; stays empty for dynamic
    /// fonts and for configs that are skipped.
    /// </summary>
    private Dictionary<char, FCharInfo> _charInfosByID = new Dictionary<char, FCharInfo>();
    /// <summary>
    /// Keys pack two character ids as (first &lt;&lt; 16) | second. The field stays null until a
    /// "kernings" line is parsed.
    /// </summary>
    private Dictionary<int, float> _kerningInfos;
    private float _lineHeight;
    private int _configWidth;
    private float mVerticalCenteringOffset;
    /// <summary>
    /// Converts config pixel units into element units. For example, with SourceSize.x 512,
    /// ResourceScale 1 and a config width of 1024, the ratio is 0.5, so every parsed coordinate is
    /// halved.
    /// </summary>
    private float _configRatio;
    private float _configScale;
    /// <summary>
    /// For parsed fonts this is the object passed to the constructor, and its PointSize is rescaled
    /// during parsing; for dynamic fonts it is a fresh FTextParams that carries only
    /// lineHeightOffset.
    /// </summary>
    private FTextParams _fontTextParams;
    public Vector4 ShadowColor;
    public Vector4 OutlineColor;
    public int[] mAvailablePointSizes;
    public float mLineHeightMult;
    private string mUnityFontName;

    /// <summary>
    /// DFHashCode and DFInstanceID are snapshots of the Unity font texture, taken each time
    /// RequestCharacters runs on a dynamic font.
    /// </summary>
    public int DFHashCode;
    public int DFInstanceID;
    /// <summary>
    /// Incremented once for every character that is new at any size in RequestCharacters, so it
    /// grows across all sizes.
    /// </summary>
    public int CrossSizeAtlasVersion;


    /// <summary>
    /// Holds overrides for one point size. ManualLineHeight counts only when it is greater than
    /// zero, and the two vector fields count only when their Has flags are set.
    /// </summary>
    public class PointSizeData
    {
        public int PointSize = -1;
        public float ManualLineHeight;
        public Vector4 VisualOffset = new Vector4(0, 0, 1, 1);
        public bool HasVisualOffset;
        public Vector3 TypesettingOffset = new Vector3(0, 0, 0);
        public bool HasTypesettingOffset;
    }


    /// <summary>
    /// A two-level cache: the outer key combines the font size and the request size, and the inner
    /// key is the Unity CharacterInfo.index.
    /// </summary>
    private Dictionary<int, Dictionary<int, FCharInfo>> DynamicCharacterInfo = new Dictionary<int, Dictionary<int, FCharInfo>>();
    /// <summary>
    /// The table keeps the last entry added for each point size, while the list keeps every entry,
    /// duplicates included.
    /// </summary>
    public Dictionary<int, PointSizeData> PointSizeDataTable = new Dictionary<int, PointSizeData>();
    public List<PointSizeData> PointSizeDataList = new List<PointSizeData>();
    /// <summary>
    /// A value of -1 marks the line height as not yet read; the first LineHeight access on a
    /// dynamic font fills it in.
    /// </summary>
    private float mCalculatedLineHeight = -1;
    private float mUnityFontBaseSize = -1;
    public Vector4 mDynamicOffsetAdjustment = Vector4.zero;
    public float mDynamicSpacingMult = 1;
    public float mDynamicPointScaleMult = 1;
    public float mOutlineMult = 1;
    /// <summary>
    /// Labels are held weakly so that tracking does not keep them alive. Dead entries are pruned by
    /// OnFontRebuilt and ClearOldLabelRefs.
    /// </summary>
    public List<WeakReference> mDFontLabels = new List<WeakReference>();
    /// <summary>
    /// SpriteFontsDisabled, when set, makes config parsing use a 2048 texture size and stop right
    /// after the "common" line, so no glyphs or kerning are loaded.
    /// </summary>
    public static readonly bool cConvertBitmapFontsToDynamicFontsWhenPossible = true;

    public static bool SpriteFontsDisabled = false;

    //dynamic font management
    public static Dictionary<string, FFont> DynamicFonts = new Dictionary<string, FFont>();
    public static Dictionary<string, FFont> DynamicFontsHybridList = new Dictionary<string, FFont>();
    public static string DefaultStyle = "DefaultStyle";
    public static string Plain = "Plain";
    public static string FixedWidthStroke = "FixedWidthStroke";
    public static string CardName = "CardName";
    public static string HUDNumbers = "HUDNumbers";
    public static string Dynamic_DefaultStyle = "Dynamic_" + DefaultStyle;
    public static string Dynamic_Plain = "Dynamic_" + Plain;
    public static string Dynamic_FixedWidthStroke = "Dynamic_" + FixedWidthStroke;
    public static string Dynamic_CardName = "Dynamic_" + CardName;
    public static string Dynamic_HUDNumbers = "Dynamic_" + HUDNumbers;
    public static string DynamicMax_DefaultStyle = "DynamicMax_" + DefaultStyle;
    /// <summary>
    /// Holds the same value as DynamicMax_DefaultStyle and DefaultDynamicMax.
    /// </summary>
    public static string DynamicMax_ = "DynamicMax_" + DefaultStyle;
    public static string DynamicMax_Plain = "DynamicMax_" + Plain;
    public static string DynamicMax_FixedWidthStroke = "DynamicMax_" + FixedWidthStroke;
    public static string DynamicMax_CardName = "DynamicMax_" + CardName;
    public static string DynamicMax_HUDNumbers = "DynamicMax_" + HUDNumbers;
    public static string DefaultDynamicMax = "DynamicMax_" + DefaultStyle;

    /// <summary>
    /// Shared by every FFont. Each tracker is keyed by the packed long built in GetTracking, so all
    /// fonts that use the same Unity Font, size and style share one tracker.
    /// </summary>
    private static Dictionary<long, UnityCharacterFontTracking> mFontTracking2 = new Dictionary<long, UnityCharacterFontTracking>();
    /// <summary>
    /// Gives each Unity Font a small integer, starting at 1, in the order the fonts are first seen;
    /// GetTracking packs this integer into its key.
    /// </summary>
    private static Dictionary<Font, int> sFontKeys = new Dictionary<Font, int>();
    /// <summary>
    /// Lists the trackers this font has used through WrappedRequestCharactersInTexture, each one
    /// once.
    /// </summary>
    public List<UnityCharacterFontTracking> mThisFontsTrackers = new List<UnityCharacterFontTracking>();
    /// <summary>
    /// Holds the trackers registered through RegisterCallbacksFor3DNodes; a non-chained
    /// MakeUnityRequest on any tracker re-requests all of them.
    /// </summary>
    private static List<UnityCharacterFontTracking> m3DBoundTrackers = new List<UnityCharacterFontTracking>();

    public enum BaseStyle
    {
        None,
        DefaultStyle,
        Plain,
        FixedWidthStroke,
        CardName,
        HUDNumbers,
    };

    /// <summary>
    /// Caches loaded Font assets by resource path, including failed loads, which are stored as null
    /// and so are not loaded again.
    /// </summary>
    static private Dictionary<string, Font> sUnityFonts = new Dictionary<string, Font>();

    /// <summary>
    /// For each size, the set of characters RequestCharacters has seen; AtlasVersion counts how
    /// many new characters arrived at that size.
    /// </summary>
    private Dictionary<int, Dictionary<char, bool>> RequestedCharHistory = new Dictionary<int, Dictionary<char, bool>>();
    private Dictionary<int, int> AtlasVersion = new Dictionary<int, int>();
    public static int DF_GlobalCounter = 0;


    /// <summary>
    /// Used by LoadDynamicFont; it skips config parsing, so the glyph table stays empty and the
    /// config fields stay at their defaults.
    /// </summary>
    protected FFont(string name, FAtlasElement element)
    {
        _name = name;
        _element = element;
    }

    public FFont(string name, FAtlasElement element, string configPath, FTextParams fontTextParams, float configScale)
    {
        _name = name;
        _element = element;
        _configPath = configPath;
        _fontTextParams = fontTextParams;

        _configScale = configScale;

        // Parsing must run after _configScale and _fontTextParams are assigned, because the
        // "common" line divides by the scale and rescales the point size.
        LoadAndParseConfigFile();
    }

    public FShader FontShader
    {
        get { return mShader; }
    }

    public string Name
    {
        get { return _name; }
    }
    public Dictionary<char, FCharInfo> CharInfosByID
    {
        get { return _charInfosByID; }
    }
    public Dictionary<int, float> KerningInfos
    {
        get { return _kerningInfos; }
    }
    public float PointSize
    {
        get { return _fontTextParams.PointSize; }
    }
    public float ScaledLineHeightOffset
    {
        get { return _fontTextParams.scaledLineHeightOffset; }
    }
    public float ScaledKerningOffset
    {
        get { return _fontTextParams.scaledKerningOffset; }
    }
    public float LineHeight
    {
        get
        {   // Do not confuse LineHeight with GetLineHeight.
            // LineHeight does not take into account point size.
            // GetLineHeight does take into account some point-size related stuff.
            if (mIsDynamic && mUnityFont != null)
            {
                // The line height is read from the Unity font once and then cached. Fonts that are
                // not dynamic, or that have no Unity font, return the parsed _lineHeight instead.
                if (mCalculatedLineHeight < 0)
                {
                    mCalculatedLineHeight = mUnityFont.lineHeight;
                }
                return mCalculatedLineHeight;
            }
            return _lineHeight;
        }
    }
    public float UnityFontBaseSize
    {
        get
        {
            // Filled lazily on first access, so mUnityFont must be set before this property is
            // first read.
            if (mUnityFontBaseSize < 0)
            {
                mUnityFontBaseSize = mUnityFont.fontSize;
            }
            return mUnityFontBaseSize;
        }
    }
    public float VerticalCenteringOffset { get { return mVerticalCenteringOffset; } }
    public FAtlasElement element { get { return _element; } }

    public void AddPointSizeData(PointSizeData data)
    {
        // A second entry with the same PointSize replaces the first in the table, but both stay in
        // the list.
        PointSizeDataTable[data.PointSize] = data;
        PointSizeDataList.Add(data);
    }

    /// <summary>
    /// Converts a Unity CharacterInfo into an FCharInfo. When FConfigCore.CacheFCharInfo is off, a
    /// new object is built on every call; otherwise cached objects are reused and refreshed only
    /// when Unity has moved the glyph in the texture.
    /// </summary>
    public FCharInfo GetCharInfo(CharacterInfo ci, int dynamicFontSize, int dynamicFontRequestSize)
    {
        FCharInfo charInfo;

        if (!FConfigCore.CacheFCharInfo)
        {
            charInfo = new FCharInfo();
            charInfo.Init(ci, this, dynamicFontSize, dynamicFontRequestSize);
        }
        else
        {
            Dictionary<int, FCharInfo> dfSizeCharacterInfo;
            // Combines both sizes into one key. For example, size 32 with request size 64 gives 32
            // + 640000 = 640032.
            int key = dynamicFontSize + 10000 * dynamicFontRequestSize;

            if (!DynamicCharacterInfo.TryGetValue(key, out dfSizeCharacterInfo))
            {
                dfSizeCharacterInfo = new Dictionary<int, FCharInfo>();
                DynamicCharacterInfo[key] = dfSizeCharacterInfo;
            }
            if (!dfSizeCharacterInfo.TryGetValue(ci.index, out charInfo))
            {
                charInfo = new FCharInfo();
                charInfo.Init(ci, this, dynamicFontSize, dynamicFontRequestSize);
                dfSizeCharacterInfo[ci.index] = charInfo;
            }
            else
            {
                // Make sure the char info hasn't been invalidated.
                // This can happen when unity has rebuilt the texture because the font didn't have space.

                Vector2 b1 = ci.uvBottomRight;
                Vector2 b2 = ci.uvBottomLeft;
                Vector2 b3 = ci.uvTopLeft;

                // Compares three UV corners with the cached ones. If any differ, the existing
                // object is re-initialised in place, so every holder of that reference sees the
                // new UVs.
                if (b1.x != charInfo.uvBottomRight.x || b1.y != charInfo.uvBottomRight.y ||
                    b2.x != charInfo.uvBottomLeft.x || b2.y != charInfo.uvBottomLeft.y ||
                    b3.x != charInfo.uvTopLeft.x || b3.y != charInfo.uvTopLeft.y)
                {
                    charInfo.Init(ci, this, dynamicFontSize, dynamicFontRequestSize);
                }
            }
        }

        return charInfo;
    }

    /// <summary>
    /// Strips either prefix and asks for the "Dynamic_" variant. For example, "DynamicMax_Plain"
    /// becomes "Plain" and then "Dynamic_Plain" if that name is registered; otherwise the result is
    /// "Dynamic_DefaultStyle".
    /// </summary>
    public static string ConvertToDynamicFont(string fontName)
    {
        fontName = fontName.Replace("Dynamic_", string.Empty);
        fontName = fontName.Replace("DynamicMax_", string.Empty);

        string dynamicName = "Dynamic_" + fontName;

        if (!DynamicFonts.ContainsKey(dynamicName))
        {
            string finalFallback = "Dynamic_" + DefaultStyle;
            return finalFallback;
        }

        return dynamicName;
    }

    /// <summary>
    /// Unlike ConvertToDynamicFont, a miss here returns the bare name with its prefix removed; for
    /// example, an unlisted "Dynamic_CardName" yields "CardName".
    /// </summary>
    public static string ConvertToDynamicFontHybridList(string fontName)
    {
        fontName = fontName.Replace("Dynamic_", string.Empty);
        fontName = fontName.Replace("DynamicMax_", string.Empty);

        string dynamicName = "Dynamic_" + fontName;

        if (!DynamicFontsHybridList.ContainsKey(dynamicName))
        {
            string badFont = fontName;
            return badFont;
        }
        else
        {
            return dynamicName;
        }
    }

    /// <summary>
    /// When FConfigCore.DynamicMaxFonts is off, the input comes back unchanged, prefix and all.
    /// Otherwise the result is "DynamicMax_" plus the bare name, or DefaultDynamicMax when that
    /// name is not registered.
    /// </summary>
    public static string GetMaxFallBackFont(string fontName)
    {
        if (!FConfigCore.DynamicMaxFonts)
            return fontName;

        fontName = fontName.Replace("Dynamic_", string.Empty);
        fontName = fontName.Replace("DynamicMax_", string.Empty);

        string dynamicName = "DynamicMax_" + fontName;

        if (!DynamicFonts.ContainsKey(dynamicName))
        {
            string finalFallback = DefaultDynamicMax;
            return finalFallback;
        }

        return dynamicName;
    }

    /// <summary>
    /// Removes only "Dynamic_", so a "DynamicMax_" name comes back unchanged.
    /// </summary>
    public static string ConvertToDynamicFontToSpriteFont(string fontName)
    {
        fontName = fontName.Replace("Dynamic_", string.Empty);
        return fontName;
    }

    /// <summary>
    /// Only a font that is not dynamic tries its "Dynamic_" variant, and that variant is chosen
    /// only when it has every character of failString. Every other path returns the max fallback
    /// with isMaxFallback set to true.
    /// </summary>
    public static string GetFallBackFont(FFont fontToConsider, string fontStyleName, string failString, out bool isMaxFallback)
    {
        isMaxFallback = false;
        if (!fontToConsider.mIsDynamic)
        {
            string dynamicName = ConvertToDynamicFont(fontStyleName);
            FFont potentialFallbackFont;
            if (DynamicFonts.TryGetValue(dynamicName, out potentialFallbackFont))
            {
                bool canFallback = !potentialFallbackFont.HasMissingChars(failString);
                if (canFallback)
                {
                    return dynamicName;
                }
                else
                {
                    isMaxFallback = true;
                    return GetMaxFallBackFont(fontStyleName);
                }
            }

        }

        isMaxFallback = true;
        return GetMaxFallBackFont(fontStyleName);
    }

    //------------

    public static void LoadAllDynamicFonts()
    {
    }

    /// <summary>
    /// Succeeds only when data exists for the exact size and its ManualLineHeight is positive;
    /// otherwise the output is 0.
    /// </summary>
    public bool TryGetManualLineHeight(int pointSize, out float manualLineHeight)
    {
        manualLineHeight = 0;
        PointSizeData pointSizeData;
        if (PointSizeDataTable.TryGetValue(pointSize, out pointSizeData))
        {
            if (pointSizeData.ManualLineHeight > 0)
            {
                manualLineHeight = pointSizeData.ManualLineHeight;
                return true;
            }
        }
        return false;
    }

    public bool TryGetTypesettingOffsetsBySize(int pointSize, out Vector3 typesettingOffset)
    {
        typesettingOffset = Vector3.zero;
        PointSizeData pointSizeData;
        if (PointSizeDataTable.TryGetValue(pointSize, out pointSizeData) && pointSizeData.HasTypesettingOffset)
        {
            typesettingOffset = pointSizeData.TypesettingOffset;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The float size is rounded before lookup, so 12.4 uses the entry for 12. On a miss, the
    /// output is Vector4.zero.
    /// </summary>
    public bool TryGetVisualAdjustmentsBySize(float pointSize, out Vector4 visualAdjustments)
    {
        visualAdjustments = Vector4.zero;
        PointSizeData pointSizeData;
        if (PointSizeDataTable.TryGetValue(Mathf.RoundToInt(pointSize), out pointSizeData) && pointSizeData.HasVisualOffset)
        {
            visualAdjustments = pointSizeData.VisualOffset;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Copies a registered "Dynamic_" font into the hybrid list. Dictionary.Add throws if the name
    /// is already in that list.
    /// </summary>
    private static void HybridListAlwaysDynamic(string baseFontStyle)
    {
        string dynamicName = "Dynamic_" + baseFontStyle;

        if (DynamicFonts.ContainsKey(dynamicName))
        {
            DynamicFontsHybridList.Add(dynamicName, DynamicFonts[dynamicName]);
        }
    }

    /// <summary>
    /// Takes the vertical centering offset from the sprite font with the same name minus its
    /// "Dynamic_" prefix, when that font exists.
    /// </summary>
    private void UpdateFromSpriteFont(string name)
    {
        string spriteName = name.Replace("Dynamic_", string.Empty);

        FFont sFont = Futile.AtlasManager.GetFontWithName(spriteName);

        if (sFont != null)
        {
            mVerticalCenteringOffset = sFont.mVerticalCenteringOffset;
        }

    }

    /// <summary>
    /// Keys are handed out in sequence, as Count + 1, and are never removed, so each Font keeps its
    /// number for the whole run.
    /// </summary>
    private static int UnityFontKey(Font f)
    {
        int key;
        if (!sFontKeys.TryGetValue(f, out key))
        {
            key = sFontKeys.Count + 1;
            sFontKeys[f] = key;
        }
        return key;
    }

    public static UnityCharacterFontTracking GetTracking(Font font, int size, FontStyle unityFontStyle, string trackingName)
    {
        // Packs the font key into the bits from 40 up, the size into bits 8 to 39 and the style
        // into the low byte. For example, font key 1, size 32 and FontStyle.Bold (1) give
        // 1099511627776 + 8192 + 1 = 1099511635969.
        long trackingkey = ((long)UnityFontKey(font) << 40) | ((long)(uint)size << 8) | (long)(byte)unityFontStyle;
        UnityCharacterFontTracking tracking;
        if (!mFontTracking2.TryGetValue(trackingkey, out tracking))
        {
            tracking = new UnityCharacterFontTracking();
            tracking.Init(font, size, unityFontStyle, trackingName);
            mFontTracking2[trackingkey] = tracking;
        }

        return tracking;
    }

    /// <summary>
    /// Keeps track of the characters requested from one Unity Font at one size and style. It
    /// re-requests the full set so that glyphs stay in the texture across rebuilds, and caches the
    /// CharacterInfo Unity returns for them.
    /// </summary>
    public class UnityCharacterFontTracking
    {
        public Font UnityFont;
        public int Size;
        public FontStyle Style;
        public int RequestCount;
        public bool UsedBy3DUI;
        public int DirtyEventCallBackCount;
        private bool EventRegistered;
        public int TextureRebuildCount;
        public Dictionary<char, bool> usedCharacters = new Dictionary<char, bool>();
        /// <summary>
        /// Starts as "?" and gains each new character in first-seen order, so a '?' goes out with
        /// every request.
        /// </summary>
        public string mMinimalRequestString = string.Empty;
        /// <summary>
        /// Filled only by MakeUnityRequest; TryGetCharInfo and HasGlyph read from here.
        /// </summary>
        public Dictionary<char, CharacterInfo> mUnityCharInfo = new Dictionary<char, CharacterInfo>();
        /// <summary>
        /// The Time.frameCount of the last direct request; it limits direct requests to one per
        /// frame.
        /// </summary>
        public int LastTrackedFrame;
        /// <summary>
        /// Set when Track adds characters and cleared by OnFontTextureRebuilt; while it is set, a
        /// rebuild of any font is counted as a rebuild of this one.
        /// </summary>
        private bool mExpectingTextureRebuild;

        public void Init(Font font, int size, FontStyle style, string trackingName)
        {
            UnityFont = font;
            Size = size;
            Style = style;
            mMinimalRequestString = "?";
        }

        /// <summary>
        /// Returns true if the text contains a character not seen since the last Reset; null text
        /// returns false and changes nothing. For example, "aba" on an empty tracker appends "ab",
        /// giving "?ab".
        /// </summary>
        public bool Track(string text)
        {
            if(text == null)
            {
                return false;
            }
            bool missingChars = false;
            for (int i = 0; i < text.Length; ++i)
            {
                if (!usedCharacters.ContainsKey(text[i]))
                {
                    usedCharacters[text[i]] = true;
                    missingChars = true;
                    mMinimalRequestString += text[i];
                }
            }
            if (missingChars)
            {
                mExpectingTextureRebuild = true; // That is, if any chars change.
            }
            return missingChars;

        }

        /// <summary>
        /// Starts over from just "?" and drops the cached glyph info; both counters still advance.
        /// </summary>
        public void Reset()
        {
            RequestCount++;
            TextureRebuildCount++;
            usedCharacters.Clear();
            mMinimalRequestString = "?";
            mUnityCharInfo.Clear();
        }

        /// <summary>
        /// Requests the whole character string and rebuilds mUnityCharInfo. It stops and returns
        /// false at the first character Unity cannot describe, which leaves the cache partly
        /// filled.
        /// </summary>
        public bool MakeUnityRequest(bool internalChained3DUpdate = false) // there is an internal update cycle...
        {

            RequestCount++;
            UnityFont.RequestCharactersInTexture(mMinimalRequestString, Size, Style);
            mUnityCharInfo.Clear();
            for (int i = 0; i < mMinimalRequestString.Length; ++i)
            {
                char c = mMinimalRequestString[i];
                // Control characters are still requested but are not looked up.
                if (c == '\r' || c == '\n' || c == '\t')
                {
                    continue;
                }
                CharacterInfo info;
                if (UnityFont.GetCharacterInfo(c, out info, Size, Style))
                {
                    mUnityCharInfo[c] = info;
                }
                else
                {
                    return false;
                }
            }

            // Trackers that are re-requested below pass true, which stops them from running this
            // loop again, so the chain goes only one level deep.
            if (!internalChained3DUpdate)
            {
                // We need to chain the update; first, 3D.
                // No other Ruis depend on 3d Ruis; but Ruis inside 3D Ruis can depend on their parent being updated.
                bool no3DBecauseNothingIsFailed = true;
                // Every 3D-bound tracker is re-requested, possibly including this one. Any failure
                // among them makes the whole call return false.
                for (int i = 0; i < m3DBoundTrackers.Count; ++i)
                {
                    UnityCharacterFontTracking track = m3DBoundTrackers[i];
                    if (track != null)
                    {
                        if (track.UsedBy3DUI)
                        {
                            bool result = track.MakeUnityRequest(true);
                            if (!result)
                            {
                                no3DBecauseNothingIsFailed = false;
                            }
                        }
                    }
                }

                if (!no3DBecauseNothingIsFailed)
                {
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Sends the request only; it does not update mUnityCharInfo or RequestCount.
        /// </summary>
        public void MakeUnityRequestDirect()
        {
            UnityFont.RequestCharactersInTexture(mMinimalRequestString, Size, Style);
        }

        public bool HasGlyph(char c)
        {
            if (mUnityCharInfo.ContainsKey(c))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives only what the last MakeUnityRequest cached; characters added by Track since then
        /// are missing until the next full request.
        /// </summary>
        public bool TryGetCharInfo(char c, out CharacterInfo info)
        {
            if (mUnityCharInfo.TryGetValue(c, out info))
            {
                return true; // We always need the actual texture-rect, which isn't stored on the unichar context.
            }
            return false;
        }

        /// <summary>
        /// Safe to call more than once: the list check and EventRegistered keep the tracker from
        /// being added twice or subscribing twice.
        /// </summary>
        public void RegisterCallbacksFor3DNodes()
        {
            if (!m3DBoundTrackers.Contains(this))
            {
                UsedBy3DUI = true;
                m3DBoundTrackers.Add(this);
                if (!EventRegistered)
                {
                    EventRegistered = true;
                    Font.textureRebuilt += OnFontTextureRebuilt;
                }
            }
        }

        private void OnFontTextureRebuilt(Font changedFont)
        {
            if (FConfigCore.TestDisable7330)
            {
                mExpectingTextureRebuild = false;
            }
            // Skips the event only when it comes from a different Font object with a different
            // name and no rebuild is expected. A match by object or by name, or a pending
            // expectation, increments TextureRebuildCount.
            if (changedFont != UnityFont && !mExpectingTextureRebuild && changedFont.name != UnityFont.name)
            {
                return;
            }

            TextureRebuildCount++;
            mExpectingTextureRebuild = false;
        }

    }

    /// <summary>
    /// Each frame, the first call for a tracker tracks the text and issues a cheap direct request;
    /// that call always returns true. Later calls in the same frame do a full MakeUnityRequest only
    /// when new characters appear, and return its result.
    /// </summary>
    public bool WrappedRequestCharactersInTexture(string text, int size, FontStyle unityFontStyle)
    {
        bool cRebuildResult = true;
        bool sendFailureOut = true;

        UnityCharacterFontTracking dfthisTracking = GetTracking(mUnityFont, size, unityFontStyle, mUnityFontName);
        int currentFrame = UnityEngine.Time.frameCount;

        if (dfthisTracking.LastTrackedFrame != currentFrame)
        {
            bool dfgreedyRequest = dfthisTracking.Track(text); // Track text.
            if (dfgreedyRequest)
            {
                // New characters can make Unity rebuild the texture, so active nodes are
                // re-rendered and this font's labels are invalidated before the request goes out.
                Futile.ForceRenderActiveNodes();
                OnFontRebuilt(mUnityFont);
            }
            dfthisTracking.MakeUnityRequestDirect();
            dfthisTracking.LastTrackedFrame = currentFrame;
        }
        else
        {

            bool dfgreedyRequest = dfthisTracking.Track(text); // Track text.
            if (dfgreedyRequest)
            {
                Futile.ForceRenderActiveNodes();
                OnFontRebuilt(mUnityFont);
                // Comparing with sendFailureOut (true) simply passes the request result through.
                cRebuildResult = dfthisTracking.MakeUnityRequest() == sendFailureOut;
            }

        }

        if (!mThisFontsTrackers.Contains(dfthisTracking))
        {
            mThisFontsTrackers.Add(dfthisTracking);
        }

        return cRebuildResult;
    }

    public bool WrappedGetCharacterInfo(char letter, out CharacterInfo dynCharInfo, int dynamicFontRequestSize, FontStyle dynamicFontStyle)
    {
        if (!mUnityFont.GetCharacterInfo(letter, out dynCharInfo, dynamicFontRequestSize, dynamicFontStyle))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Always checks the parsed glyph table, even for dynamic fonts. Newline, carriage return and
    /// tab are never reported, and each missing character appears once.
    /// </summary>
    public HashSet<char> GetMissingChars(string text)
    {
        HashSet<char> missingChars = new HashSet<char>();
        for (int i = 0; i < text.Length; i++)
        {
            char charId = text[i];
            FCharInfo charInfo = null;
            charInfo = _charInfosByID.Get(charId);
            if (charInfo == null && charId != '\n' && charId != '\r' && charId != '\t')
            {
                missingChars.Add(charId);
            }
        }
        return missingChars;
    }

    /// <summary>
    /// Null text counts as having nothing missing. Bitmap fonts ignore control characters, but
    /// dynamic fonts check every character, control characters included, and a dynamic font with no
    /// Unity font reports everything as missing.
    /// </summary>
    public bool HasMissingChars(string text)
    {
        if (text == null)
        {
            return false;
        }



        if (!mIsDynamic)
        {
            for (int i = 0; i < text.Length; i++)
            {
                char charId = text[i];
                FCharInfo charInfo = null;

                charInfo = _charInfosByID.Get(charId);

                if (charInfo == null && charId != '\r' && charId != '\n' && charId != '\t')
                {
                    return true;
                }
            }
        }
        else
        {
            if (mUnityFont == null)
            {
                return true;
            }
            for (int i = 0; i < text.Length; i++)
            {
                char charId = text[i];
                if (!mUnityFont.HasCharacter(charId))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool HasCharacter(char letter)
    {
        if (!mIsDynamic)
        {
            FCharInfo charInfo = null;

            charInfo = _charInfosByID.Get(letter);
            // Control characters count as present for bitmap fonts even without a glyph entry.
            if (charInfo == null && letter != '\r' && letter != '\n' && letter != '\t')
            {
                return false;
            }
            return true;
        }
        else
        {
            if (mUnityFont == null)
            {
                return false;
            }

            if (mUnityFont.HasCharacter(letter))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Sizes that RequestCharacters has never seen report version 0.
    /// </summary>
    public int GetAlasVersion(int size)
    {
        int atlasVersion = 0;
        if (AtlasVersion.TryGetValue(size, out atlasVersion))
        {
            return atlasVersion;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Records each character that is new at this size and bumps both the per-size and the
    /// cross-size versions once per new character. For example, "abca" on a fresh size 20 gives
    /// version 3 for that size. It does not itself request glyphs from Unity.
    /// </summary>
    public bool RequestCharacters(string text, int size)
    {
        Dictionary<char, bool> isCharacterInAtlas = null;

        if (!RequestedCharHistory.TryGetValue(size, out isCharacterInAtlas))
        {
            isCharacterInAtlas = new Dictionary<char, bool>();
            RequestedCharHistory[size] = isCharacterInAtlas;
            AtlasVersion[size] = 0;
        }

        int atlasVersion = AtlasVersion[size];

        for (int i = 0; i < text.Length; i++)
        {
            if (!isCharacterInAtlas.ContainsKey(text[i]))
            {
                CrossSizeAtlasVersion += 1;
                atlasVersion++;
                isCharacterInAtlas[text[i]] = true;
            }
        }

        AtlasVersion[size] = atlasVersion;


        if (mUnityFont != null)
        {
            // Takes a snapshot of the current texture identity, which changes when Unity replaces
            // the texture.
            int instanceid = mUnityFont.material.mainTexture.GetInstanceID();
            int hashcode = mUnityFont.material.mainTexture.GetHashCode();
            DFInstanceID = instanceid;
            DFHashCode = hashcode;
        }

        return false;
    }

    /// <summary>
    /// Issues at most one direct request per tracker per frame, so the tracked characters are
    /// re-requested every frame without a full refresh.
    /// </summary>
    public void PerFrameRequestCharacters(UnityCharacterFontTracking tracking)
    {
        int currentFrame = Time.frameCount;
        if (tracking.LastTrackedFrame != currentFrame)
        {
            tracking.MakeUnityRequestDirect();
            tracking.LastTrackedFrame = currentFrame;
        }
    }

    private void OnFontRebuilt(Font a)
    {
        int ObjectChecks = 0;
        // Walks backwards so that RemoveAt does not shift entries that have not been visited yet.
        for (int k = mDFontLabels.Count - 1; k >= 0; k--)
        {
            if (k < 0 || k >= mDFontLabels.Count)
            {
                break;
            }
            
            WeakReference refK = mDFontLabels[k];
            if (!refK.IsAlive)
            {
                mDFontLabels.RemoveAt(k);
            }
            else
            {
                FLabel affectedLabel = (refK.Target as FLabel);
                if (affectedLabel != null)
                {
                    // Labels whose parent is an FTextEntry get their UVs refreshed at once, in
                    // addition to the invalidation that every live label receives.
                    if ((affectedLabel.Parent != null) && (affectedLabel.Parent is FTextEntry))
                    {
                        affectedLabel.ForceUpdateUVs();
                    }
                    if (affectedLabel.DebugMe)
                    {
                        affectedLabel.DebugMeConditional();
                         ObjectChecks++;
                    }

                    affectedLabel.Invalidate();
                    // Stamps the label with the frame in which its texture went stale.
                    affectedLabel.mBadTextureFrame = Time.frameCount;
                }
            }
        }

    }

    /// <summary>
    /// Prunes dead label references from every registered dynamic font; fonts that are not in
    /// DynamicFonts are not touched.
    /// </summary>
    public static void ClearDFLabelTracking()
    {
        int numRemoved = 0;
        foreach (KeyValuePair<string, FFont> kvp in DynamicFonts)
        {
            numRemoved += kvp.Value.ClearOldLabelRefs();
        }
    }

    private int ClearOldLabelRefs()
    {
        int numRemoved = 0;
        for (int k = mDFontLabels.Count - 1; k >= 0; k--)
        {
            WeakReference refK = mDFontLabels[k];
            if (!refK.IsAlive)
            {
                // Remove. It's garbage collected, so don't care.
                mDFontLabels.RemoveAt(k);
                numRemoved++;
            }
        }
        return numRemoved;
    }

    /// <summary>
    /// Live references are compared with == against the node; dead references never match.
    /// </summary>
    public bool IsTracking(FLabel node)
    {
        for (int k = mDFontLabels.Count - 1; k >= 0; k--)
        {
            WeakReference refK = mDFontLabels[k];
            FLabel fLabel = refK.Target as FLabel;
            if (refK.IsAlive && fLabel == node)
            {
                return true;
            }
        }
        return false;
    }

    private void LoadAndParseConfigFile()
    {
        // Configs whose path contains "useDynamic" are not parsed, and neither are configs whose
        // asset is missing, so the font keeps an empty glyph table.
        if (_configPath.Contains("useDynamic")) return;

        TextAsset path = FAssetBundleManager.Get<TextAsset>(_configPath);

        if (path == null)
        {
            return;
        }

        string[] delim = new string[] { "\n" };
        string[] lines = path.text.Split(delim, StringSplitOptions.RemoveEmptyEntries);

        // If splitting on "\n" yields one line or none, "\r\n" is tried and then "\r". Files with
        // "\r\n" endings that split on "\n" keep a trailing "\r" token, which the char parser
        // skips.
        if (lines.Length <= 1)
        {
            delim = new string[] { "\r\n" };
            lines = path.text.Split(delim, StringSplitOptions.RemoveEmptyEntries);
        }
        if (lines.Length <= 1)
        {
            delim = new string[] { "\r" };
            lines = path.text.Split(delim, StringSplitOptions.RemoveEmptyEntries);
        }


        int partLength = 0;
        string line;

        int numberOfKerningPairs = 0;

        // Without an atlas, when sprite fonts are disabled, UVs are computed against an assumed
        // 2048 by 2048 texture.
        Vector2 elementUsesTextureSize = new Vector2(2048.0f, 2048.0f);
		if (!SpriteFontsDisabled)
			elementUsesTextureSize = _element.Atlas.TextureSize;

        int currentLineIndex = -1;
        for (int i = 0, l = lines.Length; i < l; i++)
        {
            line = lines[i];
            currentLineIndex++;
            string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts[0] == "common")
            {
                // Reads the value after '=' by position: the fourth token gives the config width
                // and the second gives the line height, so tokens in another order would be
                // misread.
                _configWidth = FParse.ParseInt(parts[3].Split(new char[] { '=' })[1]);
                if (!SpriteFontsDisabled)
                {
                    _configRatio = (_element.SourceSize.x * (Futile.ResourceScale) / _configWidth);
                }
                else
                {
                    _configRatio = 1.0f;
                }

                // Rescales the point size by ResourceScale / configScale; for example, 0.5 / 1
                // halves it.
                _fontTextParams.PointSize *= ((Futile.ResourceScale) / _configScale);

                _lineHeight = FParse.ParseInt(parts[1].Split(new char[] { '=' })[1]) * _configRatio;
                if (SpriteFontsDisabled)
                {
                    return;
                }
            }
            else if (parts[0] == "chars")
            {
            }
            else if (parts[0] == "char")
            {
                FCharInfo charInfo = new FCharInfo();

                partLength = parts.Length;

                // Starts at 1 to skip the "char" token; every other token is expected to be
                // key=value.
                for (int j = 1; j < partLength; j++)
                {
                    string[] pair = parts[j].Split(new char[] { '=' });
                    string typeWord = pair[0];

                    if (typeWord == "letter")
                    {
                        continue;
                    }
                    else if (typeWord == "\r")
                    {
                        continue;
                    }
                    else if (pair.Length < 2)
                    {
                        continue;
                    }

                    int typeValue = FParse.ParseInt(pair[1]);
                    if (typeWord == "id")
                    {
                        charInfo.charID = (char)typeValue;
                    }
                    else if (typeWord == "x")
                    {
                        // The x and y positions are scaled, then shifted by the element's source
                        // rect so they are relative to the element.
                        charInfo.x = (typeValue * _configRatio) - _element.SourceRect.x;
                    }
                    else if (typeWord == "y")
                    {
                        charInfo.y = (typeValue * _configRatio) - _element.SourceRect.y;
                    }
                    else if (typeWord == "width")
                    {
                        charInfo.width = typeValue * _configRatio;
                    }
                    else if (typeWord == "height")
                    {
                        charInfo.height = typeValue * _configRatio;
                    }
                    else if (typeWord == "xoffset")
                    {
                        charInfo.offsetX = typeValue * _configRatio;
                    }
                    else if (typeWord == "yoffset")
                    {
                        charInfo.offsetY = typeValue * _configRatio;
                    }
                    else if (typeWord == "xadvance")
                    {
                        charInfo.xadvance = typeValue * _configRatio;
                    }
                }

                // For a rotated element, the glyph's height runs along the texture's x axis and
                // its width along y, so the corners are assigned in rotated order.
                if (this.element.IsRotated)
                {
                    Rect uvRect = new Rect(_element.uvRect.x +
                        _element.uvRect.width - (
                            (charInfo.y + charInfo.height) / elementUsesTextureSize.x),
                        _element.uvRect.y + _element.uvRect.height -
                            (
                                ((charInfo.x + charInfo.width) / elementUsesTextureSize.y)
                            ),
                        charInfo.height / elementUsesTextureSize.x,
                        charInfo.width / elementUsesTextureSize.y);


                    charInfo.uvBottomLeft.Set(uvRect.xMin, uvRect.yMax);
                    charInfo.uvTopLeft.Set(uvRect.xMax, uvRect.yMax);
                    charInfo.uvTopRight.Set(uvRect.xMax, uvRect.yMin);
                    charInfo.uvBottomRight.Set(uvRect.xMin, uvRect.yMin);
                }
                else
                {
                    // Config y runs downward while UV y runs upward, so y is flipped. For example,
                    // with a 2048 texture, uvRect.x 0.25, yMax 1 and a glyph at x 100, y 200, size
                    // 20 by 40, uMin is about 0.2988 and vMin is 1808/2048, about 0.8828.
                    Rect uvRect = new Rect(
                        _element.uvRect.x + charInfo.x / elementUsesTextureSize.x,
                        (((elementUsesTextureSize.y - charInfo.y - charInfo.height) / elementUsesTextureSize.y) -
                            (1 - _element.uvRect.yMax)),
                        charInfo.width / elementUsesTextureSize.x,
                        charInfo.height / elementUsesTextureSize.y
                        );

                    charInfo.uvTopLeft.Set(uvRect.xMin, uvRect.yMax);
                    charInfo.uvTopRight.Set(uvRect.xMax, uvRect.yMax);
                    charInfo.uvBottomRight.Set(uvRect.xMax, uvRect.yMin);
                    charInfo.uvBottomLeft.Set(uvRect.xMin, uvRect.yMin);
                }

                // A later char line with the same id replaces the earlier one.
                _charInfosByID[charInfo.charID] = charInfo;
            }
            else if (parts[0] == "kernings")
            {
                int kerningsAmount = FParse.ParseInt(parts[1].Split(new char[] { '=' })[1]);
                // The declared count is only a capacity hint; kerning lines after it fill the
                // dictionary.
                _kerningInfos = new Dictionary<int, float>(kerningsAmount);
            }
            else if (parts[0] == "kerning")
            {
                int first = -1;
                int second = -1;
                float amount = 0;

                partLength = parts.Length;
                for (int j = 1; j < partLength; j++)
                {
                    string[] pair = parts[j].Split(new char[] { '=' });

                    if (pair.Length < 2) 
                    {
                        continue;
                    }

                    string typeWord = pair[0];
                    int typeValue = FParse.ParseInt(pair[1]);
                    if (typeWord == "first")
                    {
                        first = typeValue;
                    }
                    else if (typeWord == "second")
                    {
                        second = typeValue;
                    }
                    else if (typeWord == "amount")
                    {
                        amount = typeValue * _configRatio;
                    }
                }


                // Pairs missing either id are dropped. For example, first 65 and second 86 give
                // the key (65 << 16) | 86 = 4259926.
                if (first >= 0 && second >= 0)
                {
                    var key = (first << 16) | second;
                    _kerningInfos[key] = amount;
                }

                numberOfKerningPairs += 1;
            }
            else if (parts[0] == "centering")
            {
                mVerticalCenteringOffset = FParse.ParseFloat(parts[1].Split(new char[] { '=' })[1], 0f);
            }
        }

        // Zeroes the space's offsets and points the no-break space at the same object, so a change
        // to either one affects both.
        if (_charInfosByID.Get(' ') != null)
        {
            _charInfosByID[' '].offsetX = 0;
            _charInfosByID[' '].offsetY = 0;
            _charInfosByID['\u00A0'] = _charInfosByID[' '];
        }

    }

    public static void LoadDefaultFonts()
    {
        Debug.Log("Core Fonts: No default fonts...");
    }

    /// <summary>
    /// Returns the already registered font for fontName and ignores the other arguments. Otherwise
    /// it loads the Unity font, wraps its texture in an atlas, registers the new font and applies
    /// the given settings. It returns null when the font asset cannot be loaded.
    /// </summary>
    public static FFont LoadDynamicFont(string fontName, FShader shader, string fontResource, float lineHeightOffset, Vector4 offsetAdjustment, float spacingMult, Vector4 shadowColor, Vector4 outlineColor, float outlineMult = 1f, float scaleHack = 1f, List<PointSizeData> pointSizeDataList = null, int[] validSizes = null)
    {
        FFont font = null;
        if (DynamicFonts.TryGetValue(fontName, out font))
        {
            return font;
        }

        Font dynamicFont;
        if (!sUnityFonts.TryGetValue(fontResource, out dynamicFont))
        {
            dynamicFont = FAssetBundleManager.Get<Font>(fontResource);
            sUnityFonts[fontResource] = dynamicFont;
        }

        if (dynamicFont == null)
        {
            // Could not find font on disk
            return null;
        }

        FAtlas fAtlas = Futile.AtlasManager.LoadAtlasFromTexture(fontName, dynamicFont.material.mainTexture, FAtlas.eUnloadStrategy.UnloadAnytime);
        FAtlasElement fAtlasElement = Futile.AtlasManager.GetElementWithName(fontName);
        // The atlas is created with UnloadAnytime and then switched to NeverUnload, so the font
        // texture stays loaded.
        fAtlas.UnloadStrategy = FAtlas.eUnloadStrategy.NeverUnload;

        font = new FFont(fontName, fAtlasElement);
        font.mUnityFont = dynamicFont;
        font.mIsDynamic = true;
        font.mShader = shader;
        // The font is registered before the rest of its fields are set.
        DynamicFonts.Add(fontName, font);



        dynamicFont.material.mainTexture.filterMode = FilterMode.Trilinear;
        // Every loaded dynamic font subscribes to all texture rebuilds, so any font rebuild
        // invalidates this font's labels too.
        Font.textureRebuilt += (Font f) => { font.OnFontRebuilt(f); };

        font.mDynamicOffsetAdjustment = offsetAdjustment;
        font.mDynamicSpacingMult = spacingMult;
        font.mOutlineMult = outlineMult;
        font.ShadowColor = shadowColor;
        font.OutlineColor = outlineColor;

        // An optional kerning table is loaded from the asset named by fontResource plus "Kern";
        // without it, mDyanimcKerningPairs stays null.
        TextAsset textFile = FAssetBundleManager.Get<TextAsset>(fontResource + "Kern");

        if (textFile != null)
        {
            Stream stream = new MemoryStream(textFile.bytes);
            FKerningPairs kerningPairs = new FKerningPairs();
            kerningPairs.Read(stream);

            font.mDyanimcKerningPairs = kerningPairs;
        }

        // Quick hack for dynamic fonts with huge font sizes
        font.mDynamicPointScaleMult = scaleHack;

        // set the table of point size data
        if (pointSizeDataList != null)
        {
            for (int i = 0; i < pointSizeDataList.Count; ++i)
            {
                font.AddPointSizeData(pointSizeDataList[i]);
            }
        }

        // An empty array is ignored, which leaves mAvailablePointSizes null.
        if (validSizes != null && validSizes.Length > 0)
        {
            font.mAvailablePointSizes = validSizes;
        }



        // For example, "Fonts/Plain" becomes "Plain"; WrappedRequestCharactersInTexture passes
        // this as the tracking name.
        font.mUnityFontName = fontResource.Replace("Fonts/", string.Empty);




        font._fontTextParams = new FTextParams();
        font._fontTextParams.lineHeightOffset = lineHeightOffset;

        return font;
    }
}
