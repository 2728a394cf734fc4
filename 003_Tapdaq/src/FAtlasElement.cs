/*
 * Describes one sub-image of an atlas: its UV corners, source and trimmed rectangles, borders and
 * a per-element use count. Calculate derives the trim margins from SourceRect and SourceSize and
 * must run again after either changes; Clone copies the set fields and then recalculates. Use
 * count changes update the element's own UseCount and pass through to its atlas.
 */
using System;
using UnityEngine;

public class FAtlasElement
{
    public string Name;
    public int IndexInAtlas;
    public int IndexInManager;
    public FAtlas Atlas;
    public int AtlasIndex;
    public Rect uvRect;
    public Vector2 uvTopLeft;
    public Vector2 uvTopRight;
    public Vector2 uvBottomRight;
    public Vector2 uvBottomLeft;
    public Rect SourceRect;
    public Vector2 SourceSize;
    public Vector4 BorderSize;
    public Vector4 BorderStretch;
    public bool IsTrimmed;
    public bool IsRotated;
    public bool ShowSlicedInterior = true;
    public object AtlasData;

    public int UseCount;

    public float mTrimLeft;
    public float mTrimRight;
    public float mTrimTop;
    public float mTrimBottom;
    public float mTrimLeftNormalized;
    public float mTrimBottomNormalized;
    public float mTrimWidthNormalized;
    public float mTrimHeightNormalized;

    public int Age = 0;

    /// <summary>
    /// The clone shares the Atlas and AtlasData references. UseCount is not copied, so the clone
    /// starts at zero.
    /// </summary>
    public FAtlasElement Clone()
    {
        var ret = new FAtlasElement();
        ret.Name = Name;
        ret.IndexInAtlas = IndexInAtlas;
        ret.IndexInManager = IndexInManager;
        ret.Atlas = Atlas;
        ret.AtlasIndex = AtlasIndex;

        ret.uvRect = uvRect;
        ret.uvTopLeft = uvTopLeft;
        ret.uvTopRight = uvTopRight;
        ret.uvBottomRight = uvBottomRight;
        ret.uvBottomLeft = uvBottomLeft;

        ret.SourceRect = SourceRect;     
        ret.SourceSize = SourceSize;

        ret.BorderSize = BorderSize;
        ret.BorderStretch = BorderStretch;
        ret.IsTrimmed = IsTrimmed;

        ret.IsRotated = IsRotated;
        ret.ShowSlicedInterior = ShowSlicedInterior;
        ret.AtlasData = AtlasData;
        ret.Age = Age;
        ret.Calculate();

        return ret;
    }

    public override string ToString()
    {
        return String.Format("{0} ({1} {2}x{3})", Name, Atlas.Name, SourceSize.x, SourceSize.y);
    }

    public bool Redraw()
    {
        return Atlas.Redraw(this);
    }

    /// <summary>
    /// For example, SourceSize 100x80 with SourceRect (10, 5, 60, 50) gives trims of left 10, right
    /// 30, top 5 and bottom 25. The normalized values are left 0.1, bottom 0.3125, width 0.6 and
    /// height 0.625. A zero SourceSize axis gives Infinity or NaN.
    /// </summary>
    public void Calculate()
    {
        mTrimLeft = SourceRect.x;
        mTrimRight = SourceSize.x - SourceRect.width - SourceRect.x;
        mTrimTop = SourceRect.y;
        mTrimBottom = SourceSize.y - SourceRect.y - SourceRect.height;
        mTrimLeftNormalized = mTrimLeft / SourceSize.x;
        mTrimBottomNormalized = mTrimBottom / SourceSize.y;
        mTrimWidthNormalized = SourceRect.width / SourceSize.x;
        mTrimHeightNormalized = SourceRect.height / SourceSize.y;
    }

    public bool IncrementUseCount(string nodeName)
    {
        UseCount++;
        return Atlas.IncrementUseCount(false);
    }

    /// <summary>
    /// The local count is clamped at zero, while the decrement is still passed to the atlas every
    /// time.
    /// </summary>
    public bool DecrementUseCount(string nodeName)
    {
        UseCount--;
        if (UseCount < 0) UseCount = 0;
        return Atlas.DecrementUseCount(false);
    }
}
