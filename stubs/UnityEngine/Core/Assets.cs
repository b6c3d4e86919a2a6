// Stand-in for Unity's asset types: TextAsset with real data; Sprite, Texture, AudioClip, Material, Shader, Font as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
        public string text
        {
            get
            {
                var b = m_Bytes;
                if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) return Encoding.UTF8.GetString(b, 3, b.Length - 3);
                return Encoding.UTF8.GetString(b);
            }
        }
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private Color[] m_Pixels;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// mipChain and linear are ignored and no mipmaps are kept. Unity uses both.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { format = textureFormat; Reinitialize(width, height); }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount > 1, linear) { }

        public bool Reinitialize(int width, int height) { m_Width = Math.Max(0, width); m_Height = Math.Max(0, height); m_Pixels = new Color[m_Width * m_Height]; return true; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color; }
        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) { Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public bool LoadRawTextureData(byte[] data)
        {
            int bpp = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 || format == TextureFormat.R8 ? 1 : 4;
            for (int i = 0; i < m_Pixels.Length && (i + 1) * bpp <= data.Length; i++)
            {
                int o = i * bpp;
                if (bpp == 4) m_Pixels[i] = format == TextureFormat.ARGB32 ? new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]) : format == TextureFormat.BGRA32 ? new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]) : new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
                else if (bpp == 3) m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255);
                else m_Pixels[i] = new Color32(255, 255, 255, data[o]);
            }
            return true;
        }
        /// <summary>
        /// These calls do nothing, because pixels live only in memory here. Unity uploads the
        /// changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            // The source rectangle is only used for its size, and the destination is filled with
            // black. Unity copies the pixels of the active render target.
            for (int j = 0; j < (int)source.height; j++) for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.black);
        }
        internal override Object CloneAsset() { var t = (Texture2D)base.CloneAsset(); t.m_Pixels = (Color[])m_Pixels.Clone(); return t; }

        internal byte[] EncodePng()
        {
            using (var raw = new MemoryStream())
            {
                for (int y = m_Height - 1; y >= 0; y--)
                {
                    raw.WriteByte(0);
                    for (int x = 0; x < m_Width; x++) { Color32 c = m_Pixels[y * m_Width + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
                }
                byte[] z;
                using (var ms = new MemoryStream())
                {
                    using (var zs = new ZLibStream(ms, CompressionLevel.Fastest, true)) { raw.Position = 0; raw.CopyTo(zs); }
                    z = ms.ToArray();
                }
                var o = new MemoryStream();
                o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                var ihdr = new byte[13];
                BE(ihdr, 0, (uint)m_Width); BE(ihdr, 4, (uint)m_Height); ihdr[8] = 8; ihdr[9] = 6;
                Chunk(o, "IHDR", ihdr); Chunk(o, "IDAT", z); Chunk(o, "IEND", new byte[0]);
                return o.ToArray();
            }
        }
        private static void BE(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        private static uint RBE(byte[] b, int at) => (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);
        private static void Chunk(Stream o, string type, byte[] data)
        {
            var len = new byte[4]; BE(len, 0, (uint)data.Length); o.Write(len, 0, 4);
            var td = new byte[4 + data.Length]; Encoding.ASCII.GetBytes(type).CopyTo(td, 0); data.CopyTo(td, 4);
            o.Write(td, 0, td.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var b in td) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            var c = new byte[4]; BE(c, 0, crc ^ 0xFFFFFFFF); o.Write(c, 0, 4);
        }

        internal bool DecodeImage(byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71)
            {
                int w = (int)RBE(data, 16), h = (int)RBE(data, 20), depth = data[24], ctype = data[25];
                Reinitialize(w, h);
                int bpp = ctype == 6 ? 4 : ctype == 2 ? 3 : ctype == 0 ? 1 : ctype == 4 ? 2 : 0;
                // For a bit depth other than 8, for palette colour type 3 and for interlaced
                // images, the texture is only resized and left blank (all pixels default Color),
                // yet true is returned. Unity decodes these images.
                if (depth != 8 || bpp == 0 || data[28] != 0) return true;
                var idat = new MemoryStream();
                for (int p = 8; p + 8 <= data.Length;)
                {
                    int len = (int)RBE(data, p); string type = Encoding.ASCII.GetString(data, p + 4, 4);
                    if (type == "IDAT") idat.Write(data, p + 8, len);
                    p += 12 + len;
                }
                byte[] raw;
                try { idat.Position = 0; using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) using (var ms = new MemoryStream()) { zs.CopyTo(ms); raw = ms.ToArray(); } }
                catch (Exception) { return true; }
                int stride = w * bpp; var prev = new byte[stride]; var cur = new byte[stride];
                for (int y = 0, at = 0; y < h && at + 1 + stride <= raw.Length; y++, at += 1 + stride)
                {
                    int f = raw[at];
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0, x = raw[at + 1 + i];
                        if (f == 1) x += a; else if (f == 2) x += b; else if (f == 3) x += (a + b) / 2;
                        else if (f == 4) { int pp = a + b - c, pa = Math.Abs(pp - a), pb = Math.Abs(pp - b), pc = Math.Abs(pp - c); x += pa <= pb && pa <= pc ? a : pb <= pc ? b : c; }
                        cur[i] = (byte)x;
                    }
                    for (int xx = 0; xx < w; xx++)
                    {
                        int o = xx * bpp; Color32 col;
                        if (bpp == 4) col = new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]);
                        else if (bpp == 3) col = new Color32(cur[o], cur[o + 1], cur[o + 2], 255);
                        else if (bpp == 2) col = new Color32(cur[o], cur[o], cur[o], cur[o + 1]);
                        else col = new Color32(cur[o], cur[o], cur[o], 255);
                        m_Pixels[(h - 1 - y) * w + xx] = col;
                    }
                    var sw = prev; prev = cur; cur = sw;
                }
                return true;
            }
            // For JPEG only the frame size is read from the first start-of-frame marker, and the
            // pixels stay blank. Unity decodes the full image.
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int p = 2; p + 9 < data.Length;)
                {
                    if (data[p] != 0xFF) { p++; continue; }
                    int marker = data[p + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        Reinitialize(data[p + 7] << 8 | data[p + 8], data[p + 5] << 8 | data[p + 6]);
                        return true;
                    }
                    p += 2 + (data[p + 2] << 8 | data[p + 3]);
                }
            }
            return false;
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodePng();
        /// <summary>
        /// This returns PNG bytes, and quality is ignored. Unity's EncodeToJPG returns JPEG data.
        /// </summary>
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.EncodePng();
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => tex.EncodePng();
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.DecodeImage(data);
        /// <summary>
        /// markNonReadable is ignored.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.DecodeImage(data);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));
        public Sprite() { texture = new Texture2D(4, 4); rect = new Rect(0, 0, 4, 4); pivot = new Vector2(2, 2); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) return null;
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 2;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public AudioClip() { }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        public Shader() { }
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Any name gives a shader here, made and cached on first request. Unity returns null
            // when no shader of that name exists.
            if (!s_Shaders.TryGetValue(name, out var s) || s == null) { s = new Shader { name = name }; s_Shaders[name] = s; }
            return s;
        }
        public static int PropertyToID(string name)
        {
            // IDs run 1, 2, 3 in the order names are first asked for. Unity's IDs are other
            // numbers, so no value should be relied on.
            if (!s_Ids.TryGetValue(name, out var id)) { id = s_Ids.Count + 1; s_Ids[name] = id; }
            return id;
        }
        internal static string NameOf(int id) { foreach (var kv in s_Ids) if (kv.Value == id) return kv.Key; return "#" + id; }
    }

    public class Material : Object
    {
        private Dictionary<string, object> m_Props = new Dictionary<string, object>();
        private HashSet<string> m_Keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        internal Material() : this((Shader)null) { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; name = source.name; renderQueue = source.renderQueue; }
        public void CopyPropertiesFromMaterial(Material mat) { m_Props = new Dictionary<string, object>(mat.m_Props); m_Keywords = new HashSet<string>(mat.m_Keywords); }
        internal override Object CloneAsset() { var m = (Material)base.CloneAsset(); m.m_Props = new Dictionary<string, object>(m_Props); m.m_Keywords = new HashSet<string>(m_Keywords); return m; }

        private T Get<T>(string n, T def) => m_Props.TryGetValue(n, out var v) && v is T t ? t : def;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        /// <summary>
        /// This is true only for properties set on this material. Unity checks the properties the
        /// shader declares, whether set or not.
        /// </summary>
        public bool HasProperty(string n) => m_Props.ContainsKey(n);
        public bool HasProperty(int id) => HasProperty(Shader.NameOf(id));
        public void SetFloat(string n, float v) => m_Props[n] = v;
        public void SetFloat(int id, float v) => SetFloat(Shader.NameOf(id), v);
        public float GetFloat(string n) => Get(n, 0f);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetInt(string n, int v) => m_Props[n] = (float)v;
        public void SetInt(int id, int v) => SetInt(Shader.NameOf(id), v);
        public int GetInt(string n) => (int)Get(n, 0f);
        public int GetInt(int id) => GetInt(Shader.NameOf(id));
        public void SetInteger(string n, int v) => SetInt(n, v);
        public int GetInteger(string n) => GetInt(n);
        public void SetColor(string n, Color v) => m_Props[n] = v;
        public void SetColor(int id, Color v) => SetColor(Shader.NameOf(id), v);
        /// <summary>
        /// Unset colours come back as white for _Color and _BaseColor and clear for all others.
        /// Unity returns the shader's default value.
        /// </summary>
        public Color GetColor(string n) => Get(n, n == "_Color" || n == "_BaseColor" ? Color.white : Color.clear);
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetVector(string n, Vector4 v) => m_Props[n] = v;
        public void SetVector(int id, Vector4 v) => SetVector(Shader.NameOf(id), v);
        public Vector4 GetVector(string n) => Get(n, Vector4.zero);
        public Vector4 GetVector(int id) => GetVector(Shader.NameOf(id));
        public void SetTexture(string n, Texture v) => m_Props[n] = v;
        public void SetTexture(int id, Texture v) => SetTexture(Shader.NameOf(id), v);
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public Texture GetTexture(int id) => GetTexture(Shader.NameOf(id));
        public void SetTextureOffset(string n, Vector2 v) => m_Props[n + "_ST_offset"] = v;
        public Vector2 GetTextureOffset(string n) => Get(n + "_ST_offset", Vector2.zero);
        public void SetTextureScale(string n, Vector2 v) => m_Props[n + "_ST_scale"] = v;
        public Vector2 GetTextureScale(string n) => Get(n + "_ST_scale", Vector2.one);
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        internal readonly System.Collections.Generic.List<Sprite> m_Sprites = new System.Collections.Generic.List<Sprite>();
        public void Add(Sprite sprite) => m_Sprites.Add(sprite);
    }
}
