// Stand-in for UnityEngine (core module): the asset types that scripts hand around (textures, render textures,
// sprites, materials, property blocks, shaders, fonts). Nothing is drawn: they keep their values. Texture2D keeps
// real pixels; EncodeToPNG writes a real PNG of them; LoadImage reads only the size from a PNG or JPEG header.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20, RFloat = 18, RGBAHalf = 17 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, DefaultHDR = 9 }

    public class Texture2D : Texture
    {
        private Color[] _pixels;
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
            _pixels = new Color[Math.Max(0, width * height)];
        }
        /// <summary>
        /// Each read builds a new 4x4 texture, whereas Unity returns one shared built-in texture;
        /// blackTexture below also builds a new one on each read.
        /// </summary>
        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); var p = new Color[16]; for (int i = 0; i < 16; i++) p[i] = Color.white; t.SetPixels(p); return t; } }
        public static Texture2D blackTexture => new Texture2D(4, 4);
        /// <summary>
        /// Out-of-range coordinates are always clamped, whatever wrapMode is set to, whereas Unity
        /// repeats them under Repeat, the default here. On a texture 4 pixels wide, x = 5 reads
        /// column 3 here and column 1 in Unity.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color; }
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public void SetPixels(Color[] colors) { if (colors.Length == _pixels.Length) _pixels = (Color[])colors.Clone(); }
        public Color32[] GetPixels32() => _pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels32(Color32[] colors) { if (colors.Length == _pixels.Length) _pixels = colors.Select(c => (Color)c).ToArray(); }
        public void Apply() => ApplyRaw();
        public void Apply(bool updateMipmaps) => ApplyRaw();
        /// <summary>
        /// makeNoLongerReadable is ignored and the pixels stay readable, whereas Unity frees the
        /// CPU copy so that later pixel reads fail.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => ApplyRaw();

        // GetRawTextureData hands out the texture's pixels as RGBA32 data; what a script writes there
        // reaches the pixels on Apply, as uploading does in Unity.
        private Array _raw;
        /// <summary>
        /// Unlike Unity, the data is always RGBA32 whatever the format, and only Color32, byte and
        /// Color elements are accepted. The array is a copy: writes reach GetPixel only after
        /// Apply, and a second call before Apply drops the earlier writes.
        /// </summary>
        public Unity.Collections.NativeArray<T> GetRawTextureData<T>() where T : struct
        {
            _raw = ToRaw(typeof(T), GetPixels32());
            return Unity.Collections.NativeArray<T>.View((T[])_raw);
        }
        /// <summary>
        /// mipLevel and sourceDataStartIndex are ignored, whereas Unity starts reading at that
        /// index; the data is used only if its length fits the pixel count in one of the RGBA32
        /// forms.
        /// </summary>
        public void SetPixelData<T>(Unity.Collections.NativeArray<T> data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        {
            _raw = data.ToArray();
            ApplyRaw();
        }
        private static Array ToRaw(Type type, Color32[] pixels)
        {
            if (type == typeof(Color32)) return pixels;
            if (type == typeof(byte)) return pixels.SelectMany(c => new[] { c.r, c.g, c.b, c.a }).ToArray();
            if (type == typeof(Color)) return pixels.Select(c => (Color)c).ToArray();
            throw new NotSupportedException("raw texture data of " + type.Name);
        }
        private void ApplyRaw()
        {
            switch (_raw)
            {
                case Color32[] c32 when c32.Length == _pixels.Length: SetPixels32(c32); _raw = c32; break;
                case Color[] c when c.Length == _pixels.Length: _pixels = (Color[])c.Clone(); break;
                case byte[] b when b.Length == _pixels.Length * 4:
                    for (int i = 0; i < _pixels.Length; i++) _pixels[i] = new Color32(b[4 * i], b[4 * i + 1], b[4 * i + 2], b[4 * i + 3]);
                    break;
            }
        }
        private void Reinitialize(int width, int height) { this.width = width; this.height = height; _pixels = new Color[width * height]; }
        // Copies pixels of the active render texture: nothing is rendered, so they read as clear.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.clear);
        }

        // Raw data as Unity lays it out: rows from the bottom, 4 bytes a pixel (RGBA32, ARGB32) or 3 (RGB24).
        public void LoadRawTextureData(byte[] data)
        {
            int bpp = format == TextureFormat.RGB24 ? 3 : 4, a = format == TextureFormat.ARGB32 ? 1 : 0;
            // Data shorter than the texture fills only the leading whole pixels and leaves the
            // rest unchanged, whereas Unity reports too little data. Formats other than RGB24 and
            // ARGB32, such as Alpha8 or RGBAFloat, are read as 4-byte RGBA.
            for (int i = 0; i < _pixels.Length && (i + 1) * bpp <= data.Length; i++)
            {
                int o = i * bpp;
                _pixels[i] = new Color32(data[o + a], data[o + a + 1], data[o + a + 2], bpp == 3 ? (byte)255 : data[a == 1 ? o : o + 3]);
            }
        }

        // Takes the size from a PNG (IHDR) or JPEG (SOF) header; the pixels are not decoded and read as clear.
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || !ImageSize(data, out int w, out int h)) return false;
            // The format stays as constructed and markNonReadable is ignored, whereas Unity
            // changes the format to suit the image.
            Reinitialize(w, h);
            return true;
        }
        private static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19]; h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return w > 0 && h > 0;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 8 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                int marker = d[i + 1], len = d[i + 2] << 8 | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = d[i + 5] << 8 | d[i + 6]; w = d[i + 7] << 8 | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + len;
            }
            return false;
        }

        // A real PNG of the pixels: 8-bit RGBA, rows unfiltered, zlib-deflated.
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++) { Color32 c = _pixels[y * width + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
            }
            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x9C);
            using (var deflate = new DeflateStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(deflate);
            uint a = 1, b = 0;
            foreach (var x in raw.ToArray()) { a = (a + x) % 65521; b = (b + a) % 65521; }
            WriteUInt(z, b << 16 | a);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new MemoryStream();
            WriteUInt(ihdr, (uint)width); WriteUInt(ihdr, (uint)height);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", ihdr.ToArray()); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        // There is no JPEG encoder in the stand-in: the pixels are handed over as the same real PNG.
        public byte[] EncodeToJPG() => EncodeToPNG();
        public byte[] EncodeToJPG(int quality) => EncodeToPNG();
        private static void WriteUInt(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        private static void Chunk(Stream s, string type, byte[] data)
        {
            WriteUInt(s, (uint)data.Length);
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var x in body) { crc ^= x; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            WriteUInt(s, ~crc);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool IsCreated() => _created;
        private bool _created;
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
        public RenderTexture(int width, int height, int depth, Experimental.Rendering.GraphicsFormat format) : this(width, height, depth, RenderTextureFormat.ARGB32) { }
        public bool Create() => _created = true;
        public void GenerateMips() { }
        public void Release() => _created = false;
        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing, so nothing is reused,
        /// whereas Unity may return a released texture of the same size and format.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Vector4 border { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border };
    }
    public enum SpriteMeshType { FullRect, Tight }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> Globals = new Dictionary<int, object>();
        static Shader() { UnityStandIn.Engine.ResetHooks += () => Globals.Clear(); }
        private static readonly Dictionary<string, Shader> Found = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name gives a shader, cached per name, whereas Unity returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) { lock (Found) { if (!Found.TryGetValue(name, out var s)) Found[name] = s = new Shader { name = name }; return s; } }
        public static int PropertyToID(string name) { lock (Ids) { if (!Ids.TryGetValue(name, out var id)) Ids[name] = id = Ids.Count + 1; return id; } }
        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
        public static void SetGlobalFloat(int nameID, float value) => Globals[nameID] = value;
        public bool isSupported => true;
        /// <summary>
        /// Every shader reports queue 2000, whereas Unity reports the queue the shader declares.
        /// </summary>
        public int renderQueue => 2000;
        // The properties a shader declares, so a material reports them before any is set: the built-in
        // Standard shader (Unity's default material) has a main colour and a main texture.
        internal bool Declares(int nameID) => name == "Standard" && (nameID == PropertyToID("_Color") || nameID == PropertyToID("_MainTex"));
    }

    // Values are kept by property id (Shader.PropertyToID), so name and id forms read the same property.
    public class Material : Object
    {
        private List<KeyValuePair<int, object>> _values = new List<KeyValuePair<int, object>>();
        private List<string> _keywords = new List<string>();
        private int _renderQueue = -1;
        internal Renderer owner;
        private Shader _shader;
        // As in Unity, a material whose shader is missing renders with the error shader.
        public Shader shader { get => _shader ? _shader : Shader.Find("Hidden/InternalErrorShader"); set => _shader = value; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; CopyPropertiesFromMaterial(source); name = source.name; }
        private void CopyPropertiesFromMaterial(Material mat)
        {
            _values = new List<KeyValuePair<int, object>>(mat._values); _keywords = new List<string>(mat._keywords);
            _renderQueue = mat._renderQueue; enableInstancing = mat.enableInstancing; globalIlluminationFlags = mat.globalIlluminationFlags; doubleSidedGI = mat.doubleSidedGI;
        }
        public int renderQueue { get => _renderQueue >= 0 ? _renderQueue : shader != null ? shader.renderQueue : 2000; set => _renderQueue = value; }
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => Get<Texture>(Id("_MainTex"), null); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(Id("_MainTex")); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get { var st = ST(Id("_MainTex")); return new Vector2(st.x, st.y); } set => SetTextureScale("_MainTex", value); }

        /// <summary>
        /// A stored value comes back only when its type is T. A value set by SetInt reads as 0
        /// through GetFloat, and one set by SetFloat reads as 0 through GetInt, whereas Unity keeps
        /// both as the same float property.
        /// </summary>
        private T Get<T>(int id, T fallback) { foreach (var kv in _values) if (kv.Key == id) return kv.Value is T t ? t : fallback; return fallback; }
        private void Set(int id, object value) { _values.RemoveAll(kv => kv.Key == id); _values.Add(new KeyValuePair<int, object>(id, value)); }
        private static int Id(string name) => Shader.PropertyToID(name);
        public bool HasProperty(string name) => HasProperty(Id(name));
        /// <summary>
        /// For shaders other than Standard, this is true only for properties already set, whereas
        /// Unity reports every property the shader declares.
        /// </summary>
        public bool HasProperty(int nameID) => _values.Any(kv => kv.Key == nameID) || shader.Declares(nameID);
        public void SetColor(string name, Color value) => Set(Id(name), value);
        public void SetColor(int nameID, Color value) => Set(nameID, value);
        public Color GetColor(string name) => GetColor(Id(name));
        public Color GetColor(int nameID) => Get(nameID, Color.white);
        public void SetFloat(string name, float value) => Set(Id(name), value);
        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public float GetFloat(string name) => GetFloat(Id(name));
        public float GetFloat(int nameID) => Get(nameID, 0f);
        public void SetInt(string name, int value) => Set(Id(name), value);
        public void SetInt(int nameID, int value) => Set(nameID, value);
        public int GetInt(string name) => Get(Id(name), 0);
        public void SetVector(string name, Vector4 value) => Set(Id(name), value);
        public void SetVector(int nameID, Vector4 value) => Set(nameID, value);
        public Vector4 GetVector(string name) => GetVector(Id(name));
        public Vector4 GetVector(int nameID) => Get(nameID, Vector4.zero);
        public void SetVectorArray(int nameID, Vector4[] values) => Set(nameID, values.Clone());
        public bool SetPass(int pass) => true;
        public void SetMatrix(int nameID, Matrix4x4 value) => Set(nameID, value);
        public void SetTexture(string name, Texture value) => Set(Id(name), value);
        public void SetTexture(int nameID, Texture value) => Set(nameID, value);
        // A texture property's scale and offset are kept as Unity's "_ST" vector: (scale x, scale y, offset x, offset y).
        private Vector4 ST(int nameID) => Get(Id("_ST:" + nameID), new Vector4(1f, 1f, 0f, 0f));
        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Id(name), value);
        public void SetTextureOffset(int nameID, Vector2 value) { var st = ST(nameID); Set(Id("_ST:" + nameID), new Vector4(st.x, st.y, value.x, value.y)); }
        public Vector2 GetTextureOffset(int nameID) { var st = ST(nameID); return new Vector2(st.z, st.w); }
        public void SetTextureScale(string name, Vector2 value) { var st = ST(Id(name)); Set(Id("_ST:" + Id(name)), new Vector4(value.x, value.y, st.z, st.w)); }
        public void SetOverrideTag(string tag, string val) => Set(Id("tag:" + tag), val);
        public void SetShaderPassEnabled(string passName, bool enabled) => Set(Id("pass:" + passName), enabled);

        public void EnableKeyword(string keyword) { if (!_keywords.Contains(keyword)) _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
    }
    [Flags] public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
        public MaterialPropertyBlock() { }
        internal MaterialPropertyBlock(MaterialPropertyBlock source) => CopyFrom(source);
        internal void CopyFrom(MaterialPropertyBlock source) { foreach (var kv in source._values) _values[kv.Key] = kv.Value; }
        public void Clear() => _values.Clear();
        private T Get<T>(int id, T fallback) => _values.TryGetValue(id, out var v) && v is T t ? t : fallback;
        public void SetColor(string name, Color value) => _values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public Color GetColor(string name) => Get(Shader.PropertyToID(name), Color.clear);
        public Color GetColor(int nameID) => Get(nameID, Color.clear);
        public void SetFloat(string name, float value) => _values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => _values[nameID] = value;
        public float GetFloat(string name) => Get(Shader.PropertyToID(name), 0f);
        public float GetFloat(int nameID) => Get(nameID, 0f);
        public void SetVector(string name, Vector4 value) => _values[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => _values[nameID] = value;
        public Vector4 GetVector(int nameID) => Get(nameID, Vector4.zero);
        public void SetTexture(string name, Texture value) => _values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => _values[nameID] = value;
        public void SetVectorArray(int nameID, Vector4[] values) => _values[nameID] = values.Clone();
        public void SetVectorArray(int nameID, List<Vector4> values) => _values[nameID] = values.ToArray();
        public bool HasProperty(int nameID) => _values.ContainsKey(nameID);
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { material = new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" } };
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 8 }
}

namespace UnityEngine.U2D
{
    // The scripts name only the namespace (a using).
    public class SpriteAtlas : Object { }
}
