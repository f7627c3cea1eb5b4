// Stand-in for TextMesh Pro (TMPro): the text info a generated text exposes, TMP Settings, the font registry,
// shader property names and the text-changed event. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
    }

    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
        public Color32[] colors32;
        public Mesh mesh;
    }

    // There is no TMP Settings asset here, so it names no default or fallback fonts.
    public class TMP_Settings : ScriptableObject
    {
        public static TMP_FontAsset defaultFontAsset => null;
        public static List<TMP_FontAsset> fallbackFontAssets => null;
    }

    // The fonts TMP knows by name hash, as <font="Name"> tags look them up.
    public class MaterialReferenceManager
    {
        private static readonly Dictionary<int, TMP_FontAsset> Fonts = new Dictionary<int, TMP_FontAsset>();
        public static void AddFontAsset(TMP_FontAsset fontAsset) { if (fontAsset != null) Fonts[fontAsset.hashCode] = fontAsset; }
        internal static bool TryGetFontAsset(int hashCode, out TMP_FontAsset fontAsset) => Fonts.TryGetValue(hashCode, out fontAsset) && fontAsset != null;
        internal static int GetSimpleHashCode(string s)
        {
            int hash = 0;
            foreach (char c in s ?? "") hash = ((hash << 5) + hash) ^ c;
            return hash;
        }
    }

    public static class ShaderUtilities
    {
        public static readonly string Keyword_Outline = "OUTLINE_ON";
        public static readonly int ID_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
        public static readonly int ID_OutlineColor = Shader.PropertyToID("_OutlineColor");
    }

    public static class TMPro_EventManager
    {
        public static readonly FastAction<Object> TEXT_CHANGED_EVENT = new FastAction<Object>();
    }

    public class FastAction<A>
    {
        private readonly List<Action<A>> _listeners = new List<Action<A>>();
        public void Add(Action<A> rhs) { if (!_listeners.Contains(rhs)) _listeners.Add(rhs); }
        public void Remove(Action<A> rhs) => _listeners.Remove(rhs);
        public void Call(A a) { foreach (var l in _listeners.ToArray()) l(a); }
        internal void Clear() => _listeners.Clear();
    }
}
