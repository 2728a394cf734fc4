// Stand-in for UnityEngine.Font and CharacterInfo: a dynamic font that places requested characters as fixed-pitch cells in a blank texture.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    /// <summary>A glyph's metrics (pixels at the requested size) and its place in the font texture.</summary>
    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;

        public int advance { get; set; }
        public int glyphWidth { get; set; }
        public int glyphHeight { get; set; }
        public int bearing { get; set; }
        public int minX { get; set; }
        public int maxX { get; set; }
        public int minY { get; set; }
        public int maxY { get; set; }
        public Vector2 uvBottomLeft { get; set; }
        public Vector2 uvBottomRight { get; set; }
        public Vector2 uvTopLeft { get; set; }
        public Vector2 uvTopRight { get; set; }
    }

    /// <summary>
    /// A dynamic font: each character requested at a size and style gets a cell in a 1024x1024 texture
    /// (advance 0.6 x size, glyph 0.5 x size by 0.7 x size); the texture stays blank (nothing is drawn).
    /// When the texture is full it is cleared and textureRebuilt is raised, as the engine does.
    /// </summary>
    public sealed class Font : Object
    {
        private const int cTextureSize = 1024;

        private readonly Dictionary<(char, int, FontStyle), CharacterInfo> mGlyphs = new Dictionary<(char, int, FontStyle), CharacterInfo>();
        private int mCursorX;
        private int mCursorY;
        private int mRowHeight;

        public static event Action<Font> textureRebuilt;

        public Font() : this("Arial")
        {
        }

        public Font(string name)
        {
            this.name = name;
            material = new Material(Shader.Find("GUI/Text Shader"));
            material.mainTexture = new Texture2D(cTextureSize, cTextureSize, TextureFormat.Alpha8, false);
        }

        public Material material { get; set; }

        /// <summary>The size the font was imported at.</summary>
        public int fontSize { get; set; } = 16;

        public int lineHeight
        {
            get { return (int)Math.Ceiling(fontSize * 1.15f); }
        }

        /// <summary>Every character but control characters has a glyph.</summary>
        public bool HasCharacter(char c)
        {
            return !char.IsControl(c);
        }

        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
            if (size <= 0)
            {
                size = fontSize;
            }
            foreach (char c in characters)
            {
                if (!HasCharacter(c) || mGlyphs.ContainsKey((c, size, style)))
                {
                    continue;
                }
                int w = Math.Max(1, (int)Math.Round(size * 0.5f));
                int h = Math.Max(1, (int)Math.Round(size * 0.7f));
                if (mCursorX + w > cTextureSize)
                {
                    mCursorX = 0;
                    mCursorY += mRowHeight + 1;
                    mRowHeight = 0;
                }
                if (mCursorY + h > cTextureSize)
                {
                    Rebuild();
                }
                mGlyphs[(c, size, style)] = MakeGlyph(c, size, style, mCursorX, mCursorY, w, h);
                mCursorX += w + 1;
                mRowHeight = Math.Max(mRowHeight, h);
            }
        }

        private void Rebuild()
        {
            mGlyphs.Clear();
            mCursorX = 0;
            mCursorY = 0;
            mRowHeight = 0;
            Action<Font> handler = textureRebuilt;
            if (handler != null)
            {
                handler(this);
            }
        }

        private static CharacterInfo MakeGlyph(char c, int size, FontStyle style, int x, int y, int w, int h)
        {
            float u0 = (float)x / cTextureSize;
            float v0 = (float)y / cTextureSize;
            float u1 = (float)(x + w) / cTextureSize;
            float v1 = (float)(y + h) / cTextureSize;
            CharacterInfo info = new CharacterInfo();
            info.index = c;
            info.size = size;
            info.style = style;
            info.advance = c == ' ' ? (int)Math.Round(size * 0.3f) : (int)Math.Round(size * 0.6f);
            info.glyphWidth = c == ' ' ? 0 : w;
            info.glyphHeight = c == ' ' ? 0 : h;
            info.bearing = 0;
            info.minX = 0;
            info.maxX = info.glyphWidth;
            info.minY = 0;
            info.maxY = info.glyphHeight;
            info.uvBottomLeft = new Vector2(u0, v0);
            info.uvBottomRight = new Vector2(u1, v0);
            info.uvTopLeft = new Vector2(u0, v1);
            info.uvTopRight = new Vector2(u1, v1);
            return info;
        }

        /// <summary>The glyph of a character requested at this size and style; false if it has not been requested.</summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            if (size <= 0)
            {
                size = fontSize;
            }
            return mGlyphs.TryGetValue((ch, size, style), out info);
        }
    }
}
