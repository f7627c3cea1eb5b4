using UnityEngine;

// An electron of the 3D atom models: once Init hands it an orbit, it rides that OrbitPath3D at a
// steady angular speed; it also owns its trail's colour and emission and its visual scale.
namespace DalnoTo
{
    public class ElectronOrbiter3D : MonoBehaviour
    {
        private OrbitPath3D _path;
        private float _degreesPerSecond;
        private float _angleDeg;
        private TrailRenderer _trail;
        private Vector3 _baseScale;
        private bool _hasBaseScale;

        private TrailRenderer Trail => _trail != null ? _trail : (_trail = GetComponentInChildren<TrailRenderer>());

        /// <summary>Starts riding `path` from `startAngleDeg`, at `degreesPerSecond`.</summary>
        public void Init(OrbitPath3D path, float degreesPerSecond, float startAngleDeg)
        {
            _path = path;
            _degreesPerSecond = degreesPerSecond;
            _angleDeg = startAngleDeg;
            if (_path != null) transform.position = _path.WorldPointAtAngle(_angleDeg);
            ClearTrail();
        }

        private void Update()
        {
            if (_path == null) return;
            _angleDeg = Mathf.Repeat(_angleDeg + _degreesPerSecond * Time.deltaTime, 360f);
            transform.position = _path.WorldPointAtAngle(_angleDeg);
        }

        public void SetTrailColor(Color color)
        {
            if (Trail == null) return;
            Trail.startColor = color;
            Trail.endColor = new Color(color.r, color.g, color.b, 0f);
        }

        public void ClearTrail()
        {
            if (Trail != null) Trail.Clear();
        }

        public void SetTrailEmitting(bool on)
        {
            if (Trail != null) Trail.emitting = on;
        }

        /// <summary>Scales the electron relative to its size when first scaled (1 = that size).</summary>
        public void SetVisualScale(float scale)
        {
            if (!_hasBaseScale) { _baseScale = transform.localScale; _hasBaseScale = true; }
            transform.localScale = _baseScale * Mathf.Max(0f, scale);
        }
    }
}
