// Stand-in for UnityEngine (core module): Light, RenderSettings, QualitySettings, SystemInfo, Graphics, GL, Gizmos,
// ReflectionProbe. Nothing is lit or drawn: settings are kept and read back, draw calls do nothing.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.8f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
        public int cullingMask { get; set; } = -1;
        public LightRenderMode renderMode { get; set; }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static float reflectionIntensity { get; set; } = 1f;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float shadowDistance { get; set; } = 150f;
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int globalTextureMipmapLimit { get; set; }
        public static bool realtimeReflectionProbes { get; set; } = true;
        public static int maximumLODLevel { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static RenderPipelineAsset renderPipeline { get; set; }
    }

    // Nothing here is measured: these are plain fixed values of a machine with no GPU.
    public static class SystemInfo
    {
        public static int graphicsShaderLevel => 0;
        public static int maxTextureSize => 16384;
        // One id for this machine, the same in every run on it: worked out from the machine's id (its name where it
        // has none). UNITY_DEVICE_ID gives another device's id, to play a second device from this machine.
        public static string deviceUniqueIdentifier { get; } = DeviceId();

        static string DeviceId()
        {
            string given = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
            if (!string.IsNullOrEmpty(given)) return given;
            string machine = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
            if (machine == "") machine = Environment.MachineName;
            using (var sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(machine))).Replace("-", "").ToLowerInvariant();
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Empty, as are the other Blit overloads: no pixels are copied, so dest keeps what it had.
        /// Unity copies source into dest, through the material when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { }
        /// <summary>
        /// Empty, as is RenderMeshInstanced: no instance is drawn, and the matrices or instance
        /// data are never read. Unity draws one mesh for each instance.
        /// </summary>
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count = -1, MaterialPropertyBlock properties = null,
            ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null) { }
        public static void RenderMeshInstanced<T>(in RenderParams rparams, Mesh mesh, int submeshIndex, T[] instanceData, int instanceCount = -1, int startInstance = 0) where T : struct { }
    }

    public struct RenderParams
    {
        public RenderParams(Material mat) : this() { material = mat; layer = 0; }
        public Material material { get; set; }
        public int layer { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public Bounds worldBounds { get; set; }
    }

    public static class GL
    {
        public const int LINES = 1;
        public static bool invertCulling { get; set; }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Color(Color c) { }
        /// <summary>
        /// Gives proj back unchanged. Unity adapts the matrix to the graphics API in use, such as
        /// its depth range and whether it renders into a texture.
        /// </summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = UnityEngine.Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public sealed class ReflectionProbe : Behaviour
    {
        public ReflectionProbeMode mode { get; set; } = ReflectionProbeMode.Baked;
        public ReflectionProbeRefreshMode refreshMode { get; set; }
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; }
        public ReflectionProbeClearFlags clearFlags { get; set; } = ReflectionProbeClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public Vector3 center { get; set; }
        public int resolution { get; set; } = 128;
        public float intensity { get; set; } = 1f;
        public bool boxProjection { get; set; }
        public bool hdr { get; set; } = true;
        public int cullingMask { get; set; } = -1;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int importance { get; set; } = 1;
        /// <summary>
        /// Always gives 1 and renders nothing. Unity starts rendering the probe and gives an id for
        /// that render.
        /// </summary>
        public int RenderProbe() => 1;
    }
}
