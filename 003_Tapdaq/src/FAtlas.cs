/*
 * One texture and its named elements. An atlas made from a data file owns its texture: it builds
 * it when first needed, and FAtlasManager.UnloadUnusedAtlases may drop it again depending on the
 * unload strategy and the use counts; dropping it bumps mGeneration so render layers rebind the
 * texture when it is loaded again. An atlas made from a given texture does not own it.
 *
 * Data file (a TextAsset, e.g. Atlases/UIAtlas.txt): the first line "size WIDTH HEIGHT" in pixels,
 * then one element per line: "NAME X Y WIDTH HEIGHT [BORDERLEFT BORDERTOP BORDERRIGHT BORDERBOTTOM]",
 * with X and Y the pixel position of the element's top-left corner in the texture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class FAtlas
{
    public enum eUnloadStrategy
    {
        UnloadAnytime,          // drop the texture as soon as nothing uses it
        NeverUnload,
        PersistentAlways,
        PersistentWhileAlive    // drop it once unused for longer than mKeepAliveTime seconds
    }

    protected string mName;
    protected int mIndex;
    protected Texture mTexture;
    protected Vector2 mTextureSize;
    protected bool mManageTextureAsset;

    protected List<FAtlasElement> mElements = new List<FAtlasElement>();
    protected Dictionary<string, FAtlasElement> mElementsByName = new Dictionary<string, FAtlasElement>();

    protected int mUseCount;
    protected int mUseCount3D;

    public eUnloadStrategy UnloadStrategy;
    public int mGeneration;
    public int mLastFrameUsed;
    public float mLastUseTime;
    public float mKeepAliveTime;

    public FAtlas(string name, Texture texture, int index, eUnloadStrategy unloadStrategy)
    {
        mName = name;
        mIndex = index;
        UnloadStrategy = unloadStrategy;
        mTexture = texture;
        mManageTextureAsset = false;

        if (texture != null)
        {
            mTextureSize = new Vector2(texture.width, texture.height);
        }
    }

    public string Name
    {
        get { return mName; }
    }

    public int Index
    {
        get { return mIndex; }
    }

    public List<FAtlasElement> Elements
    {
        get { return mElements; }
    }

    public Vector2 TextureSize
    {
        get { return mTextureSize; }
    }

    public bool IsLoaded
    {
        get { return mTexture != null; }
    }

    public Texture Texture
    {
        get
        {
            bool firstLoad;
            return GetOrLoadTexture(out firstLoad);
        }
    }

    public int UseCount
    {
        get { return mUseCount + mUseCount3D; }
    }

    /// <summary>
    /// Reads the element list of a data file (see the top of this file) and makes this atlas the
    /// owner of its texture. Returns false when there is no such file.
    /// </summary>
    public bool LoadData(string dataPath)
    {
        TextAsset data = Resources.Load<TextAsset>(dataPath);
        if (data == null)
        {
            return false;
        }

        string[] lines = data.text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        float res = Futile.ResourceScaleInverse;

        for (int i = 0; i < lines.Length; i++)
        {
            string[] parts = lines[i].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                continue;
            }

            if (parts[0] == "size")
            {
                mTextureSize = new Vector2(ParseFloat(parts[1]), ParseFloat(parts[2]));
                continue;
            }

            float x = ParseFloat(parts[1]);
            float y = ParseFloat(parts[2]);
            float width = ParseFloat(parts[3]);
            float height = ParseFloat(parts[4]);

            FAtlasElement element = new FAtlasElement();
            element.Name = parts[0];
            element.uvRect = new Rect(x / mTextureSize.x, 1.0f - (y + height) / mTextureSize.y, width / mTextureSize.x, height / mTextureSize.y);
            element.SourceSize = new Vector2(width * res, height * res);
            element.SourceRect = new Rect(0, 0, width * res, height * res);
            element.IsTrimmed = false;
            element.IsRotated = false;
            if (parts.Length >= 9)
            {
                element.BorderSize = new Vector4(ParseFloat(parts[5]), ParseFloat(parts[6]), ParseFloat(parts[7]), ParseFloat(parts[8]));
            }

            AddElement(element);
        }

        mManageTextureAsset = true;
        return true;
    }

    /// <summary>
    /// Adds one element covering the whole texture, named like the atlas.
    /// </summary>
    public void AddWholeTextureElement()
    {
        FAtlasElement element = new FAtlasElement();
        element.Name = mName;
        element.uvRect = new Rect(0, 0, 1, 1);
        element.SourceSize = mTextureSize * Futile.ResourceScaleInverse;
        element.SourceRect = new Rect(0, 0, element.SourceSize.x, element.SourceSize.y);

        AddElement(element);
    }

    protected void AddElement(FAtlasElement element)
    {
        element.Atlas = this;
        element.AtlasIndex = mIndex;
        element.IndexInAtlas = mElements.Count;

        element.uvTopLeft.Set(element.uvRect.xMin, element.uvRect.yMax);
        element.uvTopRight.Set(element.uvRect.xMax, element.uvRect.yMax);
        element.uvBottomRight.Set(element.uvRect.xMax, element.uvRect.yMin);
        element.uvBottomLeft.Set(element.uvRect.xMin, element.uvRect.yMin);
        element.Calculate();

        mElements.Add(element);
        mElementsByName[element.Name] = element;
    }

    private static float ParseFloat(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    public Texture GetOrLoadTexture(out bool firstLoad)
    {
        firstLoad = false;

        if (mTexture == null && mManageTextureAsset)
        {
            // the art is a blank placeholder of the atlas's size
            Texture2D texture = new Texture2D((int)mTextureSize.x, (int)mTextureSize.y);
            texture.name = mName;
            mTexture = texture;
            mLastUseTime = Time.realtimeSinceStartup;
            firstLoad = true;
        }

        return mTexture;
    }

    public virtual bool UnloadTexture()
    {
        if (mTexture == null || !mManageTextureAsset)
        {
            return false;
        }

        UnityEngine.Object.Destroy(mTexture);
        mTexture = null;
        mGeneration++;
        return true;
    }

    /// <summary>
    /// Returns true when this use made an unused atlas used.
    /// </summary>
    public bool IncrementUseCount(bool is3D)
    {
        bool wasUnused = UseCount == 0;

        if (is3D)
        {
            mUseCount3D++;
        }
        else
        {
            mUseCount++;
        }

        mLastUseTime = Time.realtimeSinceStartup;
        return wasUnused;
    }

    /// <summary>
    /// Returns true when this made the atlas unused.
    /// </summary>
    public bool DecrementUseCount(bool is3D)
    {
        if (is3D)
        {
            mUseCount3D = Math.Max(0, mUseCount3D - 1);
        }
        else
        {
            mUseCount = Math.Max(0, mUseCount - 1);
        }

        mLastUseTime = Time.realtimeSinceStartup;
        return UseCount == 0;
    }

    public void ClearUseCount3D()
    {
        mUseCount3D = 0;
    }

    /// <summary>
    /// Whether the strategy and the use allow dropping the texture now: nothing counts a use, it was
    /// not drawn this frame or the last one, and for PersistentWhileAlive the keep-alive time has
    /// passed since the last use.
    /// </summary>
    public bool CanUnload()
    {
        if (!IsLoaded || !mManageTextureAsset || UseCount > 0)
        {
            return false;
        }

        if (Time.frameCount - mLastFrameUsed <= 1)
        {
            return false;
        }

        switch (UnloadStrategy)
        {
            case eUnloadStrategy.UnloadAnytime:
                return true;
            case eUnloadStrategy.PersistentWhileAlive:
                return Time.realtimeSinceStartup - mLastUseTime > mKeepAliveTime;
            default:
                return false;
        }
    }

    /// <summary>
    /// Lets an element refresh its pixels before it is drawn; true when its uvs changed.
    /// </summary>
    public virtual bool Redraw(FAtlasElement element)
    {
        return false;
    }

    /// <summary>
    /// Uploads pending pixel changes, once per rendered frame.
    /// </summary>
    public virtual void Flush()
    {
    }

    public virtual void OnDestroy()
    {
        if (mTexture != null && mManageTextureAsset)
        {
            UnityEngine.Object.Destroy(mTexture);
        }
        mTexture = null;
    }
}
