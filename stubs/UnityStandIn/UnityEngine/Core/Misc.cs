// Stand-in for UnityEngine (core, text, IMGUI, Android JNI modules): the smaller types scripts name.
// TextMesh and TextAsset keep their text; IMGUI draws nothing; the Android bridge answers that no Java
// virtual machine is here.
using System;
using System.Text;

namespace UnityEngine
{
    public enum TextAlignment { Left, Center, Right }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;
        public float lineSpacing { get; set; } = 1f;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public Color color { get; set; } = Color.white;
        public bool richText { get; set; } = true;
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        public string text => Encoding.UTF8.GetString(_bytes);
        public byte[] bytes => (byte[])_bytes.Clone();
        public override string ToString() => text;
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class InspectorNameAttribute : PropertyAttribute
    {
        public readonly string displayName;
        public InspectorNameAttribute(string displayName) { this.displayName = displayName; }
    }

    public static class DynamicGI
    {
        /// <summary>
        /// Does nothing here, where Unity refreshes the environment lighting.
        /// </summary>
        public static void UpdateEnvironment() { }
    }

    // Real frustum math: the six planes of a camera's view, and the box-against-planes test.
    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 m)
        {
            Plane Make(Vector4 v) { var n = new Vector3(v.x, v.y, v.z); float len = n.magnitude; return new Plane(n / len, v.w / len); }
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            return new[] { Make(r3 + r0), Make(r3 - r0), Make(r3 + r1), Make(r3 - r1), Make(r3 + r2), Make(r3 - r2) };
        }
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var p in planes)
            {
                var n = p.normal;
                var far = bounds.center + Vector3.Scale(bounds.extents, new Vector3(Mathf.Sign(n.x), Mathf.Sign(n.y), Mathf.Sign(n.z)));
                if (p.GetDistanceToPoint(far) < 0f) return false;
            }
            return true;
        }
    }

    // IMGUI: OnGUI is not called by the stand-in's player loop; styles keep their settings.
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        // No font is rasterised: the size is estimated from the character count and font size.
        public Vector2 CalcSize(GUIContent content)
        {
            var lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            float size = fontSize > 0 ? fontSize : 13f;
            return new Vector2(longest * size * 0.5f, lines.Length * size * 1.2f);
        }
    }

    public class GUIContent
    {
        public string text { get; set; }
        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        private static GUISkin _skin;
        /// <summary>
        /// Readable anywhere here, where Unity allows GUI functions and GUI.skin only inside OnGUI
        /// and throws elsewhere.
        /// </summary>
        public static GUISkin skin { get => _skin ??= new GUISkin(); set => _skin = value; }
        public static void Box(Rect position, string text, GUIStyle style) { }
    }

    // The Android bridge: this machine has no Java virtual machine, so creating a Java object fails as
    // it does off Android.
    public struct jvalue
    {
        public int i;
        public IntPtr l;
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) =>
            throw new Exception("AndroidJavaObject: no Java virtual machine outside Android");
        public IntPtr GetRawObject() => IntPtr.Zero;
        public IntPtr GetRawClass() => IntPtr.Zero;
        public T Call<T>(string methodName, params object[] args) => default;
        public void Call(string methodName, params object[] args) { }
        public void Dispose() { }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) => IntPtr.Zero;
    }

    public static class AndroidJNI
    {
        public static IntPtr NewDirectByteBuffer(Unity.Collections.NativeArray<byte> array) => IntPtr.Zero;
        public static bool CallBooleanMethod(IntPtr obj, IntPtr methodID, jvalue[] args) => false;
        public static IntPtr ExceptionOccurred() => IntPtr.Zero;
        public static void ExceptionClear() { }
        public static void DeleteLocalRef(IntPtr obj) { }
    }
}

namespace UnityEngine.Assertions
{
    // A script names this namespace in a using directive only.
    internal static class NamespaceMarker { }
}

namespace UnityEngine.Scripting
{
    internal static class NamespaceMarker { }
}

namespace UnityEngine.Android
{
    internal static class NamespaceMarker { }
}

namespace UnityEngine.LowLevel
{
    internal static class NamespaceMarker { }
}

namespace UnityEngine.PlayerLoop
{
    internal static class NamespaceMarker { }
}
