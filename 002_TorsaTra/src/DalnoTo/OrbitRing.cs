using UnityEngine;

// A planar circle drawn with a LineRenderer, generated from a fixed segment count.
namespace DalnoTo
{
    [RequireComponent(typeof(LineRenderer))]
    public class OrbitRing : MonoBehaviour
    {
        [SerializeField] private int segments = 96;

        private LineRenderer _lr;

        private void Awake() => Cache();

        private void Cache()
        {
            if (_lr == null) _lr = GetComponent<LineRenderer>();
        }

        /// <summary>Draw a circle of `radius` in the local XY plane.</summary>
        public void Draw(float radius, Color color, float width)
        {
            // Draw may be called before Awake on a freshly instantiated ring, so the LineRenderer
            // is fetched lazily here.
            Cache();
            _lr.useWorldSpace = false;
            // TransformZ together with local space keeps the ring lying in the object's XY plane
            // as it rotates, instead of turning to face the camera.
            _lr.alignment = LineAlignment.TransformZ;
            // With loop on, the renderer closes the last segment itself, so no duplicate end point
            // is added.
            _lr.loop = true;
            _lr.widthMultiplier = width;
            _lr.numCapVertices = 2;
            _lr.startColor = _lr.endColor = color;
            _lr.positionCount = segments;

            for (int i = 0; i < segments; i++)
            {
                float a = (i / (float)segments) * Mathf.PI * 2f;
                _lr.SetPosition(i, new Vector3(Mathf.Cos(a) * radius, Mathf.Sin(a) * radius, 0f));
            }
        }
    }
}
