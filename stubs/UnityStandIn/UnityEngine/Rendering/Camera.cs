// Stand-in for UnityEngine (core module): Camera. Nothing is rendered; the camera keeps its settings.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectOfType<Camera>() is Camera c && c.CompareTag("MainCamera") ? c : FindMain();
        private static Camera FindMain()
        {
            foreach (var g in GameObject.FindGameObjectsWithTag("MainCamera"))
                if (g.GetComponent<Camera>() is Camera c && c.enabled) return c;
            return null;
        }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public Color backgroundColor { get; set; }
    }
}
