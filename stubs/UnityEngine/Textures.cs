// Stand-in for Unity's Texture, Texture2D, Texture2DArray, RenderTexture, Sprite and ScreenCapture: textures keep
// real pixel storage; nothing is rendered, so render textures and screenshots are blank but for the ID picture that
// picking reads back (the real engine is not available here).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, R16 = 9 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum FilterMode { Point = 0, Bilinear = 1 }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;
        public TextureFormat format { get; private set; }
        /// <summary>
        /// Always true; in Unity a texture imported without Read/Write enabled reports false.
        /// </summary>
        public bool isReadable => true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// The mipChain and linear flags are ignored and a single level is stored; Unity builds the
        /// extra mip levels when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Resize(width, height);
        }
        internal Texture2D() : this(1, 1) { }

        private void Resize(int w, int h) { width = w; height = h; _pixels = new Color[w * h]; }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge; Unity clamps or repeats them by
        /// the texture's wrap mode, whose default is repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        /// <summary>
        /// Out-of-range writes are dropped; Unity clamps or repeats them by the wrap mode instead.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color; }
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        /// <summary>
        /// The mip level is ignored and the full-size pixels come back; Unity returns that level's
        /// smaller array.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();
        /// <summary>
        /// A length mismatch copies what fits and leaves the rest; Unity reports an error for an
        /// array that doesn't match the texture size.
        /// </summary>
        public void SetPixels(Color[] colors) => Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public Color32[] GetPixels32() => Array.ConvertAll(_pixels, c => (Color32)c);
        public void SetPixels32(Color32[] colors) => SetPixels(Array.ConvertAll(colors, c => (Color)c));
        /// <summary>
        /// Does nothing, as pixels set above are read straight back, while Unity needs Apply to
        /// upload changes to the GPU.
        /// </summary>
        public void Apply() { }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }

        // Copies from RenderTexture.active (source counted from its top left): what a camera's ID picture shows there
        // (see IdPicture), else the clear colour, as nothing else is drawn.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, RenderTexture.active != null ? IdPicture.Read(RenderTexture.active, source.x + x, source.y + y) : Color.clear);
        }

        // PNG only (8-bit grey, grey+alpha, RGB, RGBA).
        public bool LoadImage(byte[] data)
        {
            var img = Png.Decode(data);
            if (img == null) return false;
            Resize(img.Value.w, img.Value.h);
            format = TextureFormat.RGBA32;
            SetPixels32(img.Value.pixels);
            return true;
        }
    }

    public sealed class Texture2DArray : Texture
    {
        private readonly Color32[][] _slices;
        public int depth { get; }
        public TextureFormat format { get; }
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; this.depth = depth; format = textureFormat;
            _slices = new Color32[depth][];
            for (int i = 0; i < depth; i++) _slices[i] = new Color32[width * height];
        }
        public void SetPixels32(Color32[] colors, int arrayElement) => Array.Copy(colors, _slices[arrayElement], Math.Min(colors.Length, _slices[arrayElement].Length));
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; }
        public bool enableRandomWrite { get; set; }
        internal Camera RenderedBy;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.format = format;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        // In pixels from the rect's bottom-left corner.
        public Vector2 pivot { get; private set; }
        internal Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size) };
    }

    public static class ScreenCapture
    {
        // Nothing is drawn, so the screenshot is a black screen-sized PNG.
        public static void CaptureScreenshot(string filename)
        {
            int w = Math.Max(1, Screen.width), h = Math.Max(1, Screen.height);
            var pixels = new Color32[w * h];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(0, 0, 0, 255);
            // The file is written at once; Unity takes the screenshot at the end of the frame.
            File.WriteAllBytes(filename, Png.Encode(w, h, pixels));
        }
    }

    // Minimal PNG codec (rows bottom-up like Unity textures).
    internal static class Png
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static byte[] Encode(int w, int h, Color32[] px)
        {
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++) { var c = px[y * w + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var o = new MemoryStream();
            o.Write(Signature);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, w); WriteBE(ihdr, 4, h); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(o, "IHDR", ihdr); Chunk(o, "IDAT", z.ToArray()); Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }

        public static (int w, int h, Color32[] pixels)? Decode(byte[] d)
        {
            if (d == null || d.Length < 8 || !d.AsSpan(0, 8).SequenceEqual(Signature)) return null;
            int w = 0, h = 0, depth = 0, type = 0, interlace = 0, p = 8;
            var idat = new MemoryStream();
            while (p + 8 <= d.Length)
            {
                int len = ReadBE(d, p); string t = System.Text.Encoding.ASCII.GetString(d, p + 4, 4); int s = p + 8;
                if (len < 0 || s + len > d.Length) return null;
                if (t == "IHDR") { w = ReadBE(d, s); h = ReadBE(d, s + 4); depth = d[s + 8]; type = d[s + 9]; interlace = d[s + 12]; }
                else if (t == "IDAT") idat.Write(d, s, len);
                else if (t == "IEND") break;
                p = s + len + 4;
            }
            int ch = type switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
            if (w <= 0 || h <= 0 || depth != 8 || ch == 0 || interlace != 0) return null;
            idat.Position = 0;
            var raw = new MemoryStream();
            try { using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw); } catch (InvalidDataException) { return null; }
            var b = raw.ToArray();
            int stride = w * ch;
            if (b.Length < (stride + 1) * h) return null;
            var prev = new byte[stride]; var cur = new byte[stride];
            var px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int f = b[y * (stride + 1)];
                Array.Copy(b, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= ch ? cur[i - ch] : 0, up = prev[i], c = i >= ch ? prev[i - ch] : 0;
                    cur[i] = (byte)(cur[i] + f switch { 1 => a, 2 => up, 3 => (a + up) / 2, 4 => Paeth(a, up, c), _ => 0 });
                }
                for (int x = 0; x < w; x++)
                {
                    int i = x * ch;
                    px[(h - 1 - y) * w + x] = ch switch
                    {
                        1 => new Color32(cur[i], cur[i], cur[i], 255),
                        2 => new Color32(cur[i], cur[i], cur[i], cur[i + 1]),
                        3 => new Color32(cur[i], cur[i + 1], cur[i + 2], 255),
                        _ => new Color32(cur[i], cur[i + 1], cur[i + 2], cur[i + 3]),
                    };
                }
                (prev, cur) = (cur, prev);
            }
            return (w, h, px);
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
        private static void Chunk(Stream o, string type, byte[] data)
        {
            var len = new byte[4]; WriteBE(len, 0, data.Length); o.Write(len);
            var td = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, td, 0); Array.Copy(data, 0, td, 4, data.Length);
            o.Write(td);
            var crc = new byte[4]; WriteBE(crc, 0, (int)Crc(td)); o.Write(crc);
        }
        internal static uint Crc(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (var x in data) { c ^= x; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
            return c ^ 0xFFFFFFFF;
        }
        private static void WriteBE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        private static int ReadBE(byte[] b, int o) => b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3];
    }
}
