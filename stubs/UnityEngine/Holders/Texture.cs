// Stand-in for UnityEngine textures (Texture, Texture2D, RenderTexture, Sprite, ImageConversion): pixels kept in memory, PNG read and written for real.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        BGRA32 = 14
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public class Texture : Object
    {
        protected int mWidth;
        protected int mHeight;

        public virtual int width
        {
            get { return mWidth; }
            set { mWidth = value; }
        }

        public virtual int height
        {
            get { return mHeight; }
            set { mHeight = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>A texture whose pixels (rows bottom-up, as the engine keeps them) live in memory.</summary>
    public class Texture2D : Texture
    {
        private Color32[] mPixels;
        private TextureFormat mFormat;
        private bool mMipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            mWidth = width;
            mHeight = height;
            mFormat = textureFormat;
            mMipChain = mipChain;
            mPixels = new Color32[width * height];
        }

        /// <summary>
        /// The linear flag is ignored in this stub. In Unity it marks the texture as holding linear
        /// rather than sRGB colour data.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain)
        {
        }

        public TextureFormat format
        {
            get { return mFormat; }
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])mPixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, mPixels, Math.Min(colors.Length, mPixels.Length));
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int row = 0; row < blockHeight; row++)
            {
                for (int col = 0; col < blockWidth; col++)
                {
                    mPixels[(y + row) * mWidth + x + col] = colors[row * blockWidth + col];
                }
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < mWidth && y < mHeight)
            {
                mPixels[y * mWidth + x] = color;
            }
        }

        /// <summary>Uploads to the graphics card: there is none, the pixels stay as they are.</summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Both flags are ignored: no mip levels are built and the pixels stay readable. In Unity,
        /// makeNoLongerReadable set to true frees the CPU copy of the pixels, so later reads of the
        /// pixels fail.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>Reads from the screen: nothing is drawn, so the pixels read are clear.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int row = 0; row < (int)source.height; row++)
            {
                for (int col = 0; col < (int)source.width; col++)
                {
                    SetPixel(destX + col, destY + row, new Color(0f, 0f, 0f, 0f));
                }
            }
        }

        /// <summary>The pixels in the texture's format: ARGB32 is A,R,G,B; RGBA32 is R,G,B,A; RGB24 is R,G,B.</summary>
        public byte[] GetRawTextureData()
        {
            int bpp = BytesPerPixel(mFormat);
            // Only the top level is written, even when the texture was made with a mip chain.
            // Unity's raw data for such a texture also holds every smaller mip level after the top
            // one, so the arrays it returns are longer than this one.
            byte[] data = new byte[mPixels.Length * bpp];
            for (int i = 0; i < mPixels.Length; i++)
            {
                Color32 c = mPixels[i];
                int o = i * bpp;
                switch (mFormat)
                {
                    case TextureFormat.ARGB32:
                        data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b;
                        break;
                    case TextureFormat.BGRA32:
                        data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a;
                        break;
                    case TextureFormat.RGB24:
                        data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b;
                        break;
                    case TextureFormat.Alpha8:
                        data[o] = c.a;
                        break;
                    // ARGB4444 and RGB565 also come here and are written as four bytes, R,G,B,A.
                    // Unity packs those two formats into two bytes per pixel, so their raw data
                    // differs in both size and layout.
                    default:
                        data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a;
                        break;
                }
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel(mFormat);
            if (data.Length < mPixels.Length * bpp)
            {
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            for (int i = 0; i < mPixels.Length; i++)
            {
                int o = i * bpp;
                switch (mFormat)
                {
                    case TextureFormat.ARGB32:
                        mPixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]);
                        break;
                    case TextureFormat.BGRA32:
                        mPixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]);
                        break;
                    case TextureFormat.RGB24:
                        mPixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255);
                        break;
                    case TextureFormat.Alpha8:
                        mPixels[i] = new Color32(255, 255, 255, data[o]);
                        break;
                    default:
                        mPixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
                        break;
                }
            }
        }

        /// <summary>
        /// ARGB4444 and RGB565 count as four bytes here, while Unity uses two for each. The same
        /// choice sets the size check in LoadRawTextureData.
        /// </summary>
        private static int BytesPerPixel(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.RGB24:
                    return 3;
                case TextureFormat.Alpha8:
                    return 1;
                default:
                    return 4;
            }
        }

        /// <summary>Loads a PNG (decoded into ARGB32) or takes a JPG's size (RGB24, pixels grey: no JPG decoder here).</summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            // markNonReadable is ignored, so the pixels stay readable. Unity frees the CPU copy of
            // the pixels when it is true.
            int w;
            int h;
            Color32[] pixels = PngCodec.Decode(data, out w, out h);
            if (pixels != null)
            {
                mWidth = w;
                mHeight = h;
                mPixels = pixels;
                mFormat = TextureFormat.ARGB32;
                return true;
            }
            if (PngCodec.JpegSize(data, out w, out h))
            {
                mWidth = w;
                mHeight = h;
                mPixels = new Color32[w * h];
                for (int i = 0; i < mPixels.Length; i++)
                {
                    mPixels[i] = new Color32(128, 128, 128, 255);
                }
                mFormat = TextureFormat.RGB24;
                return true;
            }
            return false;
        }

        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        public byte[] EncodeToPNG()
        {
            return PngCodec.Encode(mPixels, mWidth, mHeight);
        }

        /// <summary>No JPG encoder here: the image is written as PNG.</summary>
        public byte[] EncodeToJPG(int quality)
        {
            return EncodeToPNG();
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            return tex.LoadImage(data, false);
        }
    }

    public class RenderTexture : Texture
    {
    }

    /// <summary>PNG reading (8-bit grey/RGB/palette/grey-alpha/RGBA, not interlaced) and writing (RGBA).</summary>
    internal static class PngCodec
    {
        private static readonly byte[] sSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static Color32[] Decode(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data == null || data.Length < 33)
            {
                return null;
            }
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != sSignature[i])
                {
                    return null;
                }
            }
            int bitDepth = 0;
            int colorType = 0;
            int interlace = 0;
            byte[] palette = null;
            byte[] paletteAlpha = null;
            MemoryStream idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int len = ReadInt(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (len < 0 || body + len > data.Length)
                {
                    return null;
                }
                if (type == "IHDR")
                {
                    width = ReadInt(data, body);
                    height = ReadInt(data, body + 4);
                    bitDepth = data[body + 8];
                    colorType = data[body + 9];
                    interlace = data[body + 12];
                }
                else if (type == "PLTE")
                {
                    palette = new byte[len];
                    Array.Copy(data, body, palette, 0, len);
                }
                else if (type == "tRNS")
                {
                    paletteAlpha = new byte[len];
                    Array.Copy(data, body, paletteAlpha, 0, len);
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, body, len);
                }
                else if (type == "IEND")
                {
                    break;
                }
                pos = body + len + 4;
            }
            // PNGs with 16-bit samples, a bit depth under 8, or interlacing give null here, so
            // LoadImage returns false for them. Unity's image loader decodes these PNG variants as
            // well.
            if (width <= 0 || height <= 0 || bitDepth != 8 || interlace != 0)
            {
                return null;
            }
            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return null;
            }
            int stride = width * channels;
            byte[] raw = new byte[(stride + 1) * height];
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0;
                while (read < raw.Length)
                {
                    int n = z.Read(raw, read, raw.Length - read);
                    if (n <= 0)
                    {
                        return null;
                    }
                    read += n;
                }
            }
            byte[] prev = new byte[stride];
            byte[] cur = new byte[stride];
            Color32[] pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                int rowStart = y * (stride + 1);
                int filter = raw[rowStart];
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= channels ? cur[x - channels] : 0;
                    int b = prev[x];
                    int c = x >= channels ? prev[x - channels] : 0;
                    int v = raw[rowStart + 1 + x];
                    switch (filter)
                    {
                        case 1: v += a; break;
                        case 2: v += b; break;
                        case 3: v += (a + b) / 2; break;
                        case 4: v += Paeth(a, b, c); break;
                    }
                    cur[x] = (byte)v;
                }
                // PNG rows run top-down; the engine's pixel rows run bottom-up.
                int dest = (height - 1 - y) * width;
                for (int x = 0; x < width; x++)
                {
                    int o = x * channels;
                    Color32 px;
                    switch (colorType)
                    {
                        case 0:
                            px = new Color32(cur[o], cur[o], cur[o], 255);
                            break;
                        case 2:
                            px = new Color32(cur[o], cur[o + 1], cur[o + 2], 255);
                            break;
                        case 3:
                            int idx = cur[o];
                            byte pa = paletteAlpha != null && idx < paletteAlpha.Length ? paletteAlpha[idx] : (byte)255;
                            px = palette != null && idx * 3 + 2 < palette.Length
                                ? new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], pa)
                                : new Color32(0, 0, 0, pa);
                            break;
                        case 4:
                            px = new Color32(cur[o], cur[o], cur[o], cur[o + 1]);
                            break;
                        default:
                            px = new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]);
                            break;
                    }
                    pixels[dest + x] = px;
                }
                byte[] t = prev;
                prev = cur;
                cur = t;
            }
            return pixels;
        }

        public static byte[] Encode(Color32[] pixels, int width, int height)
        {
            byte[] raw = new byte[(width * 4 + 1) * height];
            for (int y = 0; y < height; y++)
            {
                int o = y * (width * 4 + 1);
                raw[o++] = 0;
                int src = (height - 1 - y) * width;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[src + x];
                    raw[o++] = c.r;
                    raw[o++] = c.g;
                    raw[o++] = c.b;
                    raw[o++] = c.a;
                }
            }
            MemoryStream compressed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                z.Write(raw, 0, raw.Length);
            }
            MemoryStream png = new MemoryStream();
            png.Write(sSignature, 0, 8);
            byte[] ihdr = new byte[13];
            WriteInt(ihdr, 0, width);
            WriteInt(ihdr, 4, height);
            ihdr[8] = 8;
            ihdr[9] = 6;
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Width and height from a JPEG's start-of-frame marker.</summary>
        public static bool JpegSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data == null || data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            {
                return false;
            }
            int pos = 2;
            while (pos + 9 < data.Length)
            {
                if (data[pos] != 0xFF)
                {
                    return false;
                }
                int marker = data[pos + 1];
                int len = (data[pos + 2] << 8) | data[pos + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = (data[pos + 5] << 8) | data[pos + 6];
                    width = (data[pos + 7] << 8) | data[pos + 8];
                    return width > 0 && height > 0;
                }
                pos += 2 + len;
            }
            return false;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc)
            {
                return a;
            }
            return pb <= pc ? b : c;
        }

        private static int ReadInt(byte[] d, int o)
        {
            return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
        }

        private static void WriteInt(byte[] d, int o, int v)
        {
            d[o] = (byte)(v >> 24);
            d[o + 1] = (byte)(v >> 16);
            d[o + 2] = (byte)(v >> 8);
            d[o + 3] = (byte)v;
        }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] header = new byte[8];
            WriteInt(header, 0, body.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, header, 4);
            s.Write(header, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = Crc(header, 4, 4, 0xFFFFFFFFu);
            crc = Crc(body, 0, body.Length, crc) ^ 0xFFFFFFFFu;
            byte[] crcBytes = new byte[4];
            WriteInt(crcBytes, 0, (int)crc);
            s.Write(crcBytes, 0, 4);
        }

        private static uint Crc(byte[] d, int offset, int count, uint crc)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= d[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc;
        }
    }
}
