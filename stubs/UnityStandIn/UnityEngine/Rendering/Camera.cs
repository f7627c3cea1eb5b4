// Stand-in for UnityEngine (core module): Camera. Nothing is rendered; the camera keeps its settings and
// does the real projection math (perspective and orthographic) against Screen.width/height or its target texture.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    [System.Flags] public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }

    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var g in GameObject.FindGameObjectsWithTag("MainCamera"))
                    if (g.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }
        /// <summary>
        /// Always null in this stub, since nothing renders. In Unity it gives the camera that is
        /// rendering while a render is under way.
        /// </summary>
        public static Camera current => null;
        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();

        private float? _aspect;
        private Matrix4x4? _projection, _worldToCamera;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public CameraType cameraType { get; set; } = CameraType.Game;

        private Vector2 TargetSize => targetTexture != null ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);
        public Rect pixelRect
        {
            get { var s = TargetSize; return new Rect(rect.x * s.x, rect.y * s.y, rect.width * s.x, rect.height * s.y); }
            set { var s = TargetSize; rect = new Rect(value.x / s.x, value.y / s.y, value.width / s.x, value.height / s.y); }
        }
        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);
        public float aspect { get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => _aspect = value; }

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (_worldToCamera.HasValue) return _worldToCamera.Value;
                var view = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * view;
            }
            set => _worldToCamera = value;
        }
        private Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (_projection.HasValue) return _projection.Value;
                float n = nearClipPlane, f = farClipPlane;
                var m = Matrix4x4.zero;
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * aspect); m.m11 = 1f / orthographicSize;
                    m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f;
                }
                else
                {
                    float cot = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                    m.m00 = cot / aspect; m.m11 = cot;
                    m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
                }
                return m;
            }
            set => _projection = value;
        }
        // The projection with its near plane moved onto a camera-space clip plane (oblique frustum).
        public Matrix4x4 CalculateObliqueMatrix(Vector4 clipPlane)
        {
            var m = projectionMatrix;
            var q = m.inverse * new Vector4(Mathf.Sign(clipPlane.x), Mathf.Sign(clipPlane.y), 1f, 1f);
            var c = clipPlane * (2f / Vector4.Dot(clipPlane, q));
            m.m20 = c.x - m.m30; m.m21 = c.y - m.m31; m.m22 = c.z - m.m32; m.m23 = c.w - m.m33;
            return m;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var view = worldToCameraMatrix.MultiplyPoint3x4(position);
            var clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = Mathf.Approximately(clip.w, 0f) ? 1e-5f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var inv = projectionMatrix.inverse;
            float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
            Vector3 a = inv.MultiplyPoint(new Vector3(x, y, -1f)), b = inv.MultiplyPoint(new Vector3(x, y, 1f));
            float t = Mathf.Approximately(b.z, a.z) ? 0f : (-position.z - a.z) / (b.z - a.z);
            return cameraToWorldMatrix.MultiplyPoint3x4(Vector3.LerpUnclamped(a, b, t));
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Ray ViewportPointToRay(Vector3 position)
        {
            var near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
            return new Ray(near, far - near);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        /// <summary>
        /// An empty body: nothing is drawn and targetTexture keeps its old content. Unity renders
        /// the camera into its target here.
        /// </summary>
        public void Render() { }
    }
}
