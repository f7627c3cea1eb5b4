// Stand-in for UnityEngine (core module): the asset types that scripts hand around (textures, sprites,
// materials, shaders, fonts). Nothing is drawn: they keep their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20, RFloat = 18, RGBAHalf = 17 }

    public class Texture2D : Texture
    {
        private Color[] _pixels;
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
            _pixels = new Color[Math.Max(0, width * height)];
        }
        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); var p = new Color[16]; for (int i = 0; i < 16; i++) p[i] = Color.white; t.SetPixels(p); return t; } }
        public static Texture2D blackTexture => new Texture2D(4, 4);
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color; }
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public void SetPixels(Color[] colors) { if (colors.Length == _pixels.Length) _pixels = (Color[])colors.Clone(); }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) { lock (Ids) { if (!Ids.TryGetValue(name, out var id)) Ids[name] = id = Ids.Count + 1; return id; } }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; foreach (var kv in source._values) _values[kv.Key] = kv.Value; name = source.name; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        private T Get<T>(string key, T fallback) => _values.TryGetValue(key, out var v) && v is T t ? t : fallback;
        public bool HasProperty(string name) => _values.ContainsKey(name);
        public void SetColor(string name, Color value) => _values[name] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetFloat(string name, float value) => _values[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int value) => _values[name] = value;
        public int GetInt(string name) => Get(name, 0);
        public void SetVector(string name, Vector4 value) => _values[name] = value;
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public void SetTexture(string name, Texture value) => _values[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void EnableKeyword(string keyword) => _values["keyword:" + keyword] = true;
        public void DisableKeyword(string keyword) => _values.Remove("keyword:" + keyword);
        public bool IsKeywordEnabled(string keyword) => _values.ContainsKey("keyword:" + keyword);
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }
}
