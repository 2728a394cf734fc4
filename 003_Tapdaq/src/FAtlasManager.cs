/*
 * The registry of atlases, their elements (looked up by name across all atlases, the latest loaded
 * atlas winning on a clash), sprite fonts and font styles. Futile.Init creates it as
 * Futile.AtlasManager; FApp.Init loads the atlases and then the fonts.
 *
 * Fonts: LoadFonts reads the XML TextAsset Atlases/Fonts, whose root holds one element per style
 * in FFontStyle's form (<Style Name="DefaultStyle"><Font SpriteData="DefaultFont" PointSize="48"/></Style>).
 * A sprite font NAME is drawn from the atlas element "NAME.png" and laid out from the BMFont text
 * config Atlases/Fonts/NAME.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FAtlasManager
{
    public const string cFontStylesPath = "Atlases/Fonts";
    public const string cFontConfigFolder = "Atlases/Fonts/";

    public static bool AtlasUnloadingEnabled = false;
    public static bool CompressedAtlasesEnabled = false;

    protected List<FAtlas> mAtlases = new List<FAtlas>();
    protected Dictionary<string, FAtlas> mAtlasesByName = new Dictionary<string, FAtlas>();
    protected Dictionary<string, FAtlasElement> mElementsByName = new Dictionary<string, FAtlasElement>();
    protected int mElementCount;

    protected Dictionary<string, FFont> mFontsByName = new Dictionary<string, FFont>();
    protected Dictionary<string, FFontStyle> mFontStyles = new Dictionary<string, FFontStyle>();

    public FAtlasManager()
    {
    }

    /// <summary>
    /// Loads the atlas whose element list is the TextAsset at atlasPath (see FAtlas), or returns it
    /// if it is already loaded. Null when there is no such data.
    /// </summary>
    public FAtlas LoadAtlas(string atlasPath, FAtlas.eUnloadStrategy unloadStrategy)
    {
        FAtlas atlas;
        if (mAtlasesByName.TryGetValue(atlasPath, out atlas))
        {
            return atlas;
        }

        atlas = new FAtlas(atlasPath, null, mAtlases.Count, unloadStrategy);
        if (!atlas.LoadData(atlasPath))
        {
            Debug.LogError("FAtlasManager: no atlas data at " + atlasPath);
            return null;
        }

        bool firstLoad;
        atlas.GetOrLoadTexture(out firstLoad);

        AddAtlas(atlas);
        return atlas;
    }

    /// <summary>
    /// Loads a single image as an atlas whose one element is named like the image path.
    /// </summary>
    public FAtlas LoadImage(string imagePath)
    {
        FAtlas atlas;
        if (mAtlasesByName.TryGetValue(imagePath, out atlas))
        {
            return atlas;
        }

        atlas = new FAtlas(imagePath, null, mAtlases.Count, FAtlas.eUnloadStrategy.UnloadAnytime);
        if (!atlas.LoadData(imagePath))
        {
            Debug.LogError("FAtlasManager: no image data at " + imagePath);
            return null;
        }

        if (atlas.Elements.Count == 0)
        {
            atlas.AddWholeTextureElement();
        }

        AddAtlas(atlas);
        return atlas;
    }

    /// <summary>
    /// Wraps a texture made elsewhere (a dynamic font's) as an atlas with one element named atlasName.
    /// </summary>
    public FAtlas LoadAtlasFromTexture(string atlasName, Texture texture, FAtlas.eUnloadStrategy unloadStrategy)
    {
        FAtlas atlas;
        if (mAtlasesByName.TryGetValue(atlasName, out atlas))
        {
            return atlas;
        }

        atlas = new FAtlas(atlasName, texture, mAtlases.Count, unloadStrategy);
        atlas.AddWholeTextureElement();

        AddAtlas(atlas);
        return atlas;
    }

    protected void AddAtlas(FAtlas atlas)
    {
        mAtlases.Add(atlas);
        mAtlasesByName[atlas.Name] = atlas;

        List<FAtlasElement> elements = atlas.Elements;
        for (int i = 0; i < elements.Count; i++)
        {
            FAtlasElement element = elements[i];
            element.IndexInManager = mElementCount++;
            mElementsByName[element.Name] = element;
        }
    }

    public FAtlasElement GetElementWithName(string elementName)
    {
        return GetElementWithName(elementName, false);
    }

    /// <summary>
    /// The element of that name, or null; quiet says a missing element is expected and not reported.
    /// </summary>
    public FAtlasElement GetElementWithName(string elementName, bool quiet)
    {
        FAtlasElement element;
        if (elementName != null && mElementsByName.TryGetValue(elementName, out element))
        {
            return element;
        }

        if (!quiet)
        {
            Debug.LogWarning("FAtlasManager: no element named " + elementName);
        }
        return null;
    }

    /// <summary>
    /// Drops the textures that their strategy and use let go (only while AtlasUnloadingEnabled) and
    /// returns those atlases, or null when none was dropped.
    /// </summary>
    public List<FAtlas> UnloadUnusedAtlases()
    {
        if (!AtlasUnloadingEnabled)
        {
            return null;
        }

        List<FAtlas> unloaded = null;
        for (int i = 0; i < mAtlases.Count; i++)
        {
            FAtlas atlas = mAtlases[i];
            if (atlas.CanUnload() && atlas.UnloadTexture())
            {
                if (unloaded == null)
                {
                    unloaded = new List<FAtlas>();
                }
                unloaded.Add(atlas);
            }
        }

        return unloaded;
    }

    public void Flush()
    {
        for (int i = 0; i < mAtlases.Count; i++)
        {
            mAtlases[i].Flush();
        }
    }

    public void OnDestroy()
    {
        for (int i = 0; i < mAtlases.Count; i++)
        {
            mAtlases[i].OnDestroy();
        }

        mAtlases.Clear();
        mAtlasesByName.Clear();
        mElementsByName.Clear();
        mFontsByName.Clear();
        mFontStyles.Clear();
    }

    // FONTS

    public void LoadFonts()
    {
        XmlElement root = FUtil.LoadXmlAsset(cFontStylesPath);
        if (root == null)
        {
            Debug.LogError("FAtlasManager: no font styles at " + cFontStylesPath);
            return;
        }

        foreach (XmlNode node in root.ChildNodes)
        {
            XmlElement styleElement = node as XmlElement;
            if (styleElement == null)
            {
                continue;
            }

            FFontStyle style = new FFontStyle();
            if (style.LoadXML(styleElement) && style.Name != null)
            {
                mFontStyles[style.Name] = style;
            }
        }
    }

    public FFont GetFontWithName(string fontName)
    {
        FFont font;
        mFontsByName.TryGetValue(fontName, out font);
        return font;
    }

    public FFont GetOrLoadFontWithNameSize(string fontName, int pointSize)
    {
        FFont font = GetFontWithName(fontName);
        if (font != null)
        {
            return font;
        }

        FAtlasElement element = GetElementWithName(fontName + ".png");
        if (element == null)
        {
            return null;
        }

        FTextParams textParams = new FTextParams();
        textParams.PointSize = pointSize;

        font = new FFont(fontName, element, cFontConfigFolder + fontName, textParams, 1.0f);
        mFontsByName[fontName] = font;
        return font;
    }

    public FFontStyle GetFontStyle(string styleName)
    {
        FFontStyle style;
        mFontStyles.TryGetValue(styleName, out style);
        return style;
    }

    public FFont GetFontWithStyleAndSize(string styleName, int pointSize)
    {
        float scaleMultiplier;
        return GetBaseFontWithStyleAndSize(styleName, pointSize, out scaleMultiplier);
    }

    /// <summary>
    /// The style's font for that size (the largest not above it, else the smallest) and the ratio of
    /// the style entry's point size to that font's own.
    /// </summary>
    public FFont GetBaseFontWithStyleAndSize(string styleName, int pointSize, out float scaleMultiplier)
    {
        scaleMultiplier = 1.0f;

        FFontStyle style = GetFontStyle(styleName);
        if (style == null)
        {
            return null;
        }

        return style.GetFontBySize(pointSize, out scaleMultiplier);
    }

    public int GetNextLargerPointSize(string styleName, int pointSize)
    {
        FFontStyle style = GetFontStyle(styleName);
        return style != null ? style.GetNextLargerPointSize(pointSize) : -1;
    }

    public int GetNextSmallerPointSize(string styleName, int pointSize)
    {
        FFontStyle style = GetFontStyle(styleName);
        return style != null ? style.GetNextSmallerPointSize(pointSize) : -1;
    }
}
