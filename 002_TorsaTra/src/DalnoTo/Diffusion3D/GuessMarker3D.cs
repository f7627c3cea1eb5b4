using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// Draggable "where does the ring form?" marker that slides along the
    /// NH3↔HCl axis. Only the axis fraction is stored.
    /// </summary>
    public class GuessMarker3D : MonoBehaviour
    {
        /// <summary>
        /// Always held in 0..1 because every write goes through SetFraction.
        /// </summary>
        public float Fraction { get; private set; } = 0.5f;   // 0 = NH3 end, 1 = HCl end

        private Vector3 _a, _b;
        private bool _locked;
        private Camera _cam;

        public void Setup(Vector3 nh3End, Vector3 hclEnd, float startFraction)
        {
            _a = nh3End; _b = hclEnd;
            // Cached here; OnMouseDrag looks it up again if no main camera existed at Setup.
            _cam = Camera.main;
            _locked = false;
            SetFraction(startFraction);
        }

        public void SetLocked(bool locked) { _locked = locked; }

        public void SetFraction(float f)
        {
            Fraction = Mathf.Clamp01(f);
            // Until Setup has run, both ends are zero, so the marker sits at the world origin.
            transform.position = Vector3.Lerp(_a, _b, Fraction);
        }

        // Drag along the axis line under the mouse ray
        private void OnMouseDrag()
        {
            if (_locked) return;
            if (_cam == null) _cam = Camera.main;
            if (_cam == null) return;
            Ray ray = _cam.ScreenPointToRay(Input.mousePosition);
            SetFraction(ClosestFractionOnAxis(ray));
        }

        // Infinite ray-vs-line closest point, projected to 0..1 along A→B
        private float ClosestFractionOnAxis(Ray ray)
        {
            Vector3 u = _b - _a;
            Vector3 v = ray.direction;
            Vector3 w0 = _a - ray.origin;
            float uu = Vector3.Dot(u, u), uv = Vector3.Dot(u, v), vv = Vector3.Dot(v, v);
            float uw = Vector3.Dot(u, w0), vw = Vector3.Dot(v, w0);
            float denom = uu * vv - uv * uv;
            // A near-zero denominator means the ray runs almost parallel to the axis, and the
            // guess snaps to the NH3 end.
            if (Mathf.Abs(denom) < 1e-5f) return 0f;
            // The parameter of the closest point between two infinite lines, from the standard
            // two-line closest-approach formula; 0 is the NH3 end and 1 is the HCl end.
            float t = (uv * vw - vv * uw) / denom;                // axis param
            return Mathf.Clamp01(t);
        }
    }
}
