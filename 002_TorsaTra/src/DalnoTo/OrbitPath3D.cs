using UnityEngine;

// An orbit of the 3D atom models: a circle in the object's local XY plane drawn with a LineRenderer,
// which also gives the points on it that the electrons ride.
namespace DalnoTo
{
    [RequireComponent(typeof(LineRenderer))]
    public class OrbitPath3D : MonoBehaviour
    {
        [SerializeField] private int segments = 96;

        private LineRenderer _lr;
        private float _radius;
        private float _width;
        private Color _color = Color.white;

        private void Awake() => Cache();

        private void Cache()
        {
            if (_lr == null) _lr = GetComponent<LineRenderer>();
        }

        /// <summary>Draws a circle of `radius` in the local XY plane.</summary>
        public void Draw(float radius, Color color, float width)
        {
            Cache();
            _color = color;
            _width = width;
            _lr.useWorldSpace = false;
            _lr.alignment = LineAlignment.TransformZ;
            _lr.loop = true;
            _lr.widthMultiplier = width;
            _lr.startColor = _lr.endColor = color;
            SetRadius(radius);
        }

        /// <summary>Redraws the circle at a new radius with the colour and width of the last Draw.</summary>
        public void SetRadius(float radius)
        {
            Cache();
            _radius = radius;
            _lr.positionCount = segments;
            for (int i = 0; i < segments; i++)
                _lr.SetPosition(i, LocalPointAtAngle(i * 360f / segments));
        }

        /// <summary>Scales the drawn width (1 = the width of the last Draw).</summary>
        public void SetWidthScale(float scale)
        {
            Cache();
            _lr.widthMultiplier = _width * Mathf.Max(0f, scale);
        }

        public Vector3 LocalPointAtAngle(float angleDeg)
        {
            float a = angleDeg * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(a) * _radius, Mathf.Sin(a) * _radius, 0f);
        }

        public Vector3 WorldPointAtAngle(float angleDeg) => transform.TransformPoint(LocalPointAtAngle(angleDeg));
    }
}
