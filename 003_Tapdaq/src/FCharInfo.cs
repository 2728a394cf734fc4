/*
 * One glyph of a font: its place in the atlas, its size and offsets in points and its four UV
 * corners. Sprite fonts fill it from their config lines; dynamic fonts fill it from the engine's
 * glyph metrics through Init. offsetY is measured downward from the line top to the glyph top.
 */
using UnityEngine;

public class FCharInfo
{
    public char charID;
    public float x;
    public float y;
    public float width;
    public float height;
    public float offsetX;
    public float offsetY;
    public float xadvance;
    public Vector2 uvTopLeft;
    public Vector2 uvTopRight;
    public Vector2 uvBottomRight;
    public Vector2 uvBottomLeft;

    /// <summary>
    /// 0 when not set; otherwise the ratio of the rendered to the requested dynamic font size.
    /// </summary>
    public float DynamicScaleMult;

    public FFont mFont;

    public FCharInfo()
    {
    }

    public void Init(CharacterInfo ci, FFont font, int dynamicFontSize, int dynamicFontRequestSize)
    {
        float scale = (float)dynamicFontSize / dynamicFontRequestSize;

        mFont = font;
        DynamicScaleMult = scale;
        charID = (char)ci.index;

        uvTopLeft = ci.uvTopLeft;
        uvTopRight = ci.uvTopRight;
        uvBottomRight = ci.uvBottomRight;
        uvBottomLeft = ci.uvBottomLeft;

        width = ci.glyphWidth * scale;
        height = ci.glyphHeight * scale;
        offsetX = ci.minX * scale;
        // the line top sits one requested size above the baseline
        offsetY = (dynamicFontRequestSize - ci.maxY) * scale;
        xadvance = ci.advance * scale;
    }
}
