// Engine stand-in for UnityEngine.Texture, Texture2D, RenderTexture and TextureFormat: plain RGBA pixel
// buffers (rows from the bottom, as Unity orders them). Texture2D reads pixels from the active render
// texture, encodes to PNG/JPEG and loads PNG/JPEG bytes with ImageCodec.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture : Object
    {
        /// <summary>Size of a blank placeholder texture (an asset the game names but that is not shipped).</summary>
        internal const int PlaceholderSize = 100;

        internal int texWidth, texHeight;
        internal Color32[] pixels;

        public int width { get { return texWidth; } }
        public int height { get { return texHeight; } }

        /// <summary>The size of one pixel in texture coordinates.</summary>
        public Vector2 texelSize { get { return new Vector2(texWidth == 0 ? 0f : 1f / texWidth, texHeight == 0 ? 0f : 1f / texHeight); } }

        internal void Allocate(int w, int h, Color32 fill)
        {
            texWidth = Math.Max(0, w);
            texHeight = Math.Max(0, h);
            pixels = new Color32[texWidth * texHeight];
            if (fill.r != 0 || fill.g != 0 || fill.b != 0 || fill.a != 0)
                for (int i = 0; i < pixels.Length; i++) pixels[i] = fill;
        }

        internal Color32 PixelAt(int x, int y)
        {
            if (pixels == null || texWidth == 0 || texHeight == 0) return new Color32(0, 0, 0, 0);
            x = Math.Max(0, Math.Min(texWidth - 1, x));
            y = Math.Max(0, Math.Min(texHeight - 1, y));
            return pixels[y * texWidth + x];
        }

        internal void Fill(int x, int y, int w, int h, Color color)
        {
            if (pixels == null) return;
            Color32 c = color;
            int x0 = Math.Max(0, x), y0 = Math.Max(0, y);
            int x1 = Math.Min(texWidth, x + w), y1 = Math.Min(texHeight, y + h);
            for (int yy = y0; yy < y1; yy++)
                for (int xx = x0; xx < x1; xx++) pixels[yy * texWidth + xx] = c;
        }
    }

    public class Texture2D : Texture
    {
        TextureFormat textureFormat = TextureFormat.RGBA32;

        // A blank placeholder (asset named by the game, not shipped): white.
        internal Texture2D()
        {
            Allocate(PlaceholderSize, PlaceholderSize, new Color32(255, 255, 255, 255));
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative");
            this.textureFormat = textureFormat;
            Allocate(width, height, new Color32(205, 205, 205, 255));
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        bool HasAlpha { get { return textureFormat != TextureFormat.RGB24; } }

        // Keeps what the format can hold (RGB24 drops alpha).
        Color32 Store(Color32 c)
        {
            if (!HasAlpha) c.a = 255;
            return c;
        }

        /// <summary>All pixels, row by row from the bottom.</summary>
        public Color[] GetPixels()
        {
            var result = new Color[pixels.Length];
            for (int i = 0; i < pixels.Length; i++) result[i] = pixels[i];
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]);
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]);
        }

        /// <summary>Nothing to upload: the buffer is the texture.</summary>
        public void Apply() { }

        /// <summary>Copies the source rectangle of the active render texture (or of the screen, which shows
        /// nothing: black) to (destX, destY); parts outside either are left as they were.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            int sx = Mathf.RoundToInt(source.x), sy = Mathf.RoundToInt(source.y);
            int sw = Mathf.RoundToInt(source.width), sh = Mathf.RoundToInt(source.height);
            int srcW = from != null ? from.width : Screen.width, srcH = from != null ? from.height : Screen.height;
            for (int j = 0; j < sh; j++)
            {
                int ty = destY + j, fy = sy + j;
                if (ty < 0 || ty >= texHeight || fy < 0 || fy >= srcH) continue;
                for (int i = 0; i < sw; i++)
                {
                    int tx = destX + i, fx = sx + i;
                    if (tx < 0 || tx >= texWidth || fx < 0 || fx >= srcW) continue;
                    var c = from != null ? from.PixelAt(fx, fy) : new Color32(0, 0, 0, 255);
                    pixels[ty * texWidth + tx] = Store(c);
                }
            }
        }

        public byte[] EncodeToPNG() { return ImageCodec.EncodePng(pixels, texWidth, texHeight, HasAlpha); }

        public byte[] EncodeToJPG() { return EncodeToJPG(75); }

        public byte[] EncodeToJPG(int quality) { return ImageCodec.EncodeJpeg(pixels, texWidth, texHeight, quality); }

        /// <summary>Replaces size and pixels with a decoded PNG or JPEG; false (and an 8x8 magenta error image) when the bytes are neither.</summary>
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int w, h;
            Color32[] decoded = ImageCodec.Decode(data, out w, out h);
            if (decoded == null)
            {
                Allocate(8, 8, new Color32(255, 0, 255, 255));
                return false;
            }
            texWidth = w;
            texHeight = h;
            pixels = decoded;
            textureFormat = ImageCodec.IsPng(data) ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        static RenderTexture activeTexture;

        static RenderTexture() { PlayerLoop.OnReset += () => activeTexture = null; }

        // A blank placeholder (an asset named by the game).
        internal RenderTexture() : this(Texture.PlaceholderSize, Texture.PlaceholderSize, 24) { }

        /// <summary>A render target of that size, cleared to transparent black (depth is not kept: nothing is drawn).</summary>
        public RenderTexture(int width, int height, int depth)
        {
            Allocate(width, height, new Color32(0, 0, 0, 0));
        }

        /// <summary>The render texture that ReadPixels reads from (null = the screen).</summary>
        public static RenderTexture active { get { return activeTexture == null ? null : activeTexture; } set { activeTexture = value; } }

        internal override void OnDestroyed()
        {
            if (ReferenceEquals(activeTexture, this)) activeTexture = null;
        }
    }
}
