using UnityEngine;

namespace PhysicsLab.Pulley
{
    /// <summary>
    /// Draws a rope or string between two scene points with a LineRenderer.
    ///
    /// Each instance is free to sag in its own way, it is NOT tied to any other
    /// instance or to any Lab script. Several instances in one scene never
    /// affect each other, only the transforms and offsets authored on
    /// each one matter.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(LineRenderer))]
    public sealed class RopeLine : MonoBehaviour
    {
        [Header("Endpoints")]
        [SerializeField] Transform startPoint;
        [SerializeField] Transform endPoint;

        [Tooltip("Offset added to the start point, in world units.")]
        [SerializeField] Vector3 startOffset;

        [Tooltip("Offset added to the end point, in world units.")]
        [SerializeField] Vector3 endOffset;

        [Header("Look")]
        [SerializeField, Min(0.001f)] float width = 0.05f;

        [Tooltip("0 = a straight line. Higher values let the middle hang down.")]
        [SerializeField, Min(0f)] float sag;

        [Tooltip("Points used to draw the curve. Ignored when Sag is 0.")]
        [SerializeField, Range(2, 48)] int segments = 12;

        [Header("Visibility")]
        [Tooltip("Hide the rope when either endpoint object is inactive.")]
        [SerializeField] bool followEndpointActivity = true;

        [Tooltip("Hide the rope when the two ends are practically on top of each other.")]
        [SerializeField] bool hideWhenCollapsed = true;

        LineRenderer _line;
        Vector3 _lastStart;
        Vector3 _lastEnd;
        bool _hasCache;

        void Awake()
        {
            _line = GetComponent<LineRenderer>();
            _line.useWorldSpace = true;
            // Width is only applied in Awake, so changing it at runtime has no effect on the line.
            _line.widthMultiplier = width;
            _line.numCapVertices = 2;
            _line.alignment = LineAlignment.View;
        }

        // LateUpdate so the rope always reads the FINAL solved position of
        // whatever moved this frame, whether that is Update or FixedUpdate.
        void LateUpdate() => Redraw();

        void Redraw()
        {
            if (startPoint == null || endPoint == null)
            {
                Show(false);
                return;
            }

            if (followEndpointActivity && (!startPoint.gameObject.activeInHierarchy
                                           || !endPoint.gameObject.activeInHierarchy))
            {
                Show(false);
                return;
            }

            Vector3 a = startPoint.position + startOffset;
            Vector3 b = endPoint.position + endOffset;

            // A rope with both ends at the same point is hidden, because cap vertices on
            // zero-length geometry would show as a dot.
            if (hideWhenCollapsed && (b - a).sqrMagnitude < 1e-6f)
            {
                Show(false);
                return;
            }

            Show(true);

            // Don't resubmit identical geometry every single frame.
            if (_hasCache && a == _lastStart && b == _lastEnd)
                return;

            _lastStart = a;
            _lastEnd = b;
            _hasCache = true;

            // Below this tiny threshold the rope is treated as straight and drawn as two points,
            // whatever segments is set to.
            if (sag <= 1e-4f)
            {
                if (_line.positionCount != 2) _line.positionCount = 2;
                _line.SetPosition(0, a);
                _line.SetPosition(1, b);
                return;
            }

            // At least three points are needed for the middle to dip. Segments has a minimum of 2
            // in the inspector, so this raises it.
            int n = Mathf.Max(3, segments);
            if (_line.positionCount != n) _line.positionCount = n;

            float last = n - 1;
            for (int i = 0; i < n; i++)
            {
                float t = i / last;
                // 4 * t * (1 - t) peaks at 1 in the middle, 0 at both ends,
                // so this is a smooth parabolic dip regardless of the endpoints.
                float dip = sag * 4f * t * (1f - t);
                // The dip is always along world down, whatever angle the rope runs at.
                _line.SetPosition(i, Vector3.Lerp(a, b, t) + Vector3.down * dip);
            }
        }

        void Show(bool on)
        {
            if (_line == null) return;

            if (_line.enabled != on)
            {
                _line.enabled = on;
                // The cache is dropped on hide, so the first visible frame always rewrites the
                // positions even if the endpoints have not moved.
                if (!on) _hasCache = false;
            }
        }

        /// <summary>Re-point the rope at runtime without rebuilding the object.</summary>
        public void SetEndpoints(Transform from, Transform to)
        {
            startPoint = from;
            endPoint = to;
            // The cache is cleared because the cached points belong to the old endpoints.
            _hasCache = false;
        }

        /// <summary>Current length between the two offset-applied endpoints.</summary>
        public float Length => (startPoint == null || endPoint == null)
            ? 0f
            : Vector3.Distance(startPoint.position + startOffset, endPoint.position + endOffset);
    }
}
