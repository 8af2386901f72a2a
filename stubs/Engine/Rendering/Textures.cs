// Stand-in for Unity's Material, Shader, Texture, Texture2D (pixels kept, PNG encode/decode), Sprite, RenderTexture, Graphics and QualitySettings.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { Default = 7 }
    public enum RenderTextureReadWrite { Default = 0 }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
            return s;
        }

        /// <summary>
        /// Both setters discard their values; Unity stores global shader properties for every
        /// material to read.
        /// </summary>
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalVector(string name, Vector4 value) { }
    }

    public class Material : Object
    {
        Dictionary<string, object> _props = new Dictionary<string, object>();
        Shader _shader;
        Dictionary<string, object> Props => _props ??= new Dictionary<string, object>();

        Material() { }
        public Material(Shader shader) { _shader = shader; }
        public Material(string name) { this.name = name; }

        public Shader shader { get => _shader ??= Shader.Find("Standard"); set => _shader = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        T Get<T>(string name, T fallback) => Props.TryGetValue(name, out object o) && o is T t ? t : fallback;
        public void SetFloat(string name, float value) { Props[name] = value; }
        public void SetColor(string name, Color value) { Props[name] = value; }
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetTexture(string name, Texture value) { Props[name] = value; }
        public Texture GetTexture(string name) => Get<Texture>(name, null);

        protected internal override Object CloneAsset()
        {
            Material m = (Material)base.CloneAsset();
            m._props = new Dictionary<string, object>(Props);
            return m;
        }
    }

    public class Texture : Object
    {
        internal int w, h;
        public int width => w;
        public int height => h;
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;
        Color[] Pixels => _pixels ??= new Color[w * h];
        public TextureFormat format { get; private set; }

        Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height; format = textureFormat;
            _pixels = new Color[w * h];
        }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) Pixels[y * w + x] = color; }
        public void SetPixels(Color[] colors) { Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length)); }
        public void Apply() { }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            // Fills the destination area with black instead of copying from the active render
            // target or the screen as Unity does; pixels falling outside the texture are skipped.
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }

        public byte[] EncodeToPNG() => Png.Encode(w, h, Pixels);
        /// <summary>
        /// Ignores quality and returns PNG bytes; Unity encodes a JPEG.
        /// </summary>
        public byte[] EncodeToJPG(int quality) => EncodeToPNG();

        /// <summary>
        /// Accepts only 8-bit, non-interlaced PNG in RGB or RGBA; JPG, palette or greyscale data
        /// return false and leave the texture unchanged, while Unity's LoadImage also reads JPG.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (!Png.Decode(data, out int pw, out int ph, out Color[] px)) return false;
            w = pw; h = ph; _pixels = px;
            return true;
        }
    }

    public class Sprite : Object
    {
    }

    public class RenderTexture : Texture
    {
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public static RenderTexture active { get; set; }

        RenderTexture() : this(256, 256, 24) { }
        public RenderTexture(int width, int height, int depth) { w = width; h = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }

        /// <summary>
        /// Always allocates a new texture; Unity hands out pooled textures that ReleaseTemporary
        /// gives back.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
            => new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing };

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Both overloads copy nothing, so dest keeps its contents; Unity draws source into dest,
        /// through mat when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
    }

    static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        static uint Crc(byte[] data)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        static void WriteBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static uint ReadBE(byte[] d, int i) => (uint)(d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]);
        static byte ToByte(float f) => (byte)Mathf.Clamp(Mathf.RoundToInt(f * 255f), 0, 255);

        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteBE(s, (uint)data.Length);
            byte[] td = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, td, 0);
            data.CopyTo(td, 4);
            s.Write(td, 0, td.Length);
            WriteBE(s, Crc(td));
        }

        public static byte[] Encode(int w, int h, Color[] px)
        {
            byte[] raw = new byte[(w * 4 + 1) * h];
            int i = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[i++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color c = px[y * w + x];
                    raw[i++] = ToByte(c.r); raw[i++] = ToByte(c.g); raw[i++] = ToByte(c.b); raw[i++] = ToByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            var ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)w); WriteBE(ihdr, (uint)h);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            var o = new MemoryStream();
            o.Write(Signature, 0, 8);
            Chunk(o, "IHDR", ihdr.ToArray());
            Chunk(o, "IDAT", z.ToArray());
            Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }

        public static bool Decode(byte[] d, out int w, out int h, out Color[] px)
        {
            w = h = 0; px = null;
            if (d == null || d.Length < 33) return false;
            for (int k = 0; k < 8; k++) if (d[k] != Signature[k]) return false;
            int colorType = -1;
            var idat = new MemoryStream();
            for (int i = 8; i + 8 <= d.Length;)
            {
                int len = (int)ReadBE(d, i);
                string type = Encoding.ASCII.GetString(d, i + 4, 4);
                if (len < 0 || i + 12 + len > d.Length) return false;
                if (type == "IHDR")
                {
                    w = (int)ReadBE(d, i + 8); h = (int)ReadBE(d, i + 12);
                    if (d[i + 16] != 8 || d[i + 20] != 0) return false;
                    colorType = d[i + 17];
                }
                else if (type == "IDAT") idat.Write(d, i + 8, len);
                else if (type == "IEND") break;
                i += 12 + len;
            }
            int bpp = colorType == 6 ? 4 : colorType == 2 ? 3 : 0;
            if (bpp == 0 || w <= 0 || h <= 0) return false;
            int stride = w * bpp;
            byte[] raw = new byte[(stride + 1) * h];
            try
            {
                idat.Position = 0;
                using (var zs = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    int read = 0, n;
                    while (read < raw.Length && (n = zs.Read(raw, read, raw.Length - read)) > 0) read += n;
                    if (read < raw.Length) return false;
                }
            }
            catch (InvalidDataException) { return false; }
            byte[] prev = new byte[stride], cur = new byte[stride];
            px = new Color[w * h];
            for (int row = 0; row < h; row++)
            {
                int f = raw[row * (stride + 1)];
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= bpp ? cur[x - bpp] : 0, b = prev[x], c = x >= bpp ? prev[x - bpp] : 0, v = raw[row * (stride + 1) + 1 + x];
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    cur[x] = (byte)(f switch { 1 => v + a, 2 => v + b, 3 => v + (a + b) / 2, 4 => v + (pa <= pb && pa <= pc ? a : pb <= pc ? b : c), _ => v });
                }
                for (int x = 0; x < w; x++)
                    px[(h - 1 - row) * w + x] = new Color(cur[x * bpp] / 255f, cur[x * bpp + 1] / 255f, cur[x * bpp + 2] / 255f, bpp == 4 ? cur[x * bpp + 3] / 255f : 1f);
                (prev, cur) = (cur, prev);
            }
            return true;
        }
    }
}
