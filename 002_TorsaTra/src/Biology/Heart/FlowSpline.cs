using UnityEngine;

namespace Biology.Heart
{
    /// <summary>
    /// An analytic Catmull-Rom path through a chain of waypoints, sampled by arc length.
    ///
    /// <para>Catmull-Rom interpolates the waypoints themselves, so the path passes through every
    /// one of them.</para>
    /// </summary>
    internal sealed class FlowSpline
    {
        private const int SubdivisionsPerSegment = 10;
        private const float UnsetRadiusThreshold = 0.3f;

        private readonly Vector3[] _points;
        private readonly float[] _distance;
        private readonly float[] _radius;

        public float Length => _distance[_distance.Length - 1];

        /// <summary>Bakes a spline through the children of <paramref name="pathRoot"/> (in their order),
        /// expressed in <paramref name="space"/>. Each child contributes a waypoint at its position and a
        /// tube radius from its X scale; waypoints without a baked scale fall back to
        /// <paramref name="fallbackRadius"/>.</summary>
        public static FlowSpline Bake(Transform pathRoot, Transform space, float fallbackRadius)
        {
            // One waypoint cannot make a segment; callers must handle null.
            if (pathRoot == null || pathRoot.childCount < 2)
                return null;

            Vector3[] waypoints = new Vector3[pathRoot.childCount];
            float[] radii = new float[waypoints.Length];

            for (int i = 0; i < waypoints.Length; i++)
            {
                Transform child = pathRoot.GetChild(i);
                waypoints[i] = space.InverseTransformPoint(child.position);

                // A child scaled below the threshold gives its own radius; any larger scale counts as
                // unset and takes the fallback.
                float authored = child.localScale.x;
                // The floor of 0.005 keeps a zero or negative authored scale from giving a
                // zero-width tube.
                radii[i] = authored < UnsetRadiusThreshold ? Mathf.Max(authored, 0.005f) : fallbackRadius;
            }

            return new FlowSpline(waypoints, radii);
        }

        private FlowSpline(Vector3[] waypoints, float[] radii)
        {
            int knots = waypoints.Length - 1;
            // Ten samples per segment plus the end point: five waypoints give 4 * 10 + 1 = 41
            // samples.
            _points = new Vector3[knots * SubdivisionsPerSegment + 1];
            _distance = new float[_points.Length];
            _radius = new float[_points.Length];

            int n = 0;

            for (int seg = 0; seg < knots; seg++)
            {
                // End segments reuse the end waypoint as the missing neighbour, so the curve still
                // passes through the first and last waypoint.
                Vector3 p0 = waypoints[Mathf.Max(seg - 1, 0)];
                Vector3 p1 = waypoints[seg];
                Vector3 p2 = waypoints[seg + 1];
                Vector3 p3 = waypoints[Mathf.Min(seg + 2, waypoints.Length - 1)];

                for (int s = 0; s < SubdivisionsPerSegment; s++)
                {
                    float t = s / (float)SubdivisionsPerSegment;
                    _radius[n] = Mathf.Lerp(radii[seg], radii[seg + 1], t);
                    _points[n] = CatmullRom(p0, p1, p2, p3, t);
                    n++;
                }
            }

            // The loops stop at t just below 1, so the final waypoint is written here to close the
            // path exactly.
            _points[n] = waypoints[waypoints.Length - 1];
            _radius[n] = radii[radii.Length - 1];

            for (int i = 1; i < _points.Length; i++)
                _distance[i] = _distance[i - 1] + Vector3.Distance(_points[i - 1], _points[i]);
        }

        /// <summary>Position, unit tangent and tube radius at <paramref name="distance"/> metres along the
        /// spline, clamped to its ends.</summary>
        public void Sample(float distance, out Vector3 position, out Vector3 tangent, out float radius)
        {
            distance = Mathf.Clamp(distance, 0f, Length);

            // Binary search for the segment that spans `distance`.
            int lo = 0;
            int hi = _distance.Length - 1;

            // Ends with _distance[lo] <= distance <= _distance[hi] and hi = lo + 1, because
            // distance was clamped to 0..Length.
            while (hi - lo > 1)
            {
                int mid = (lo + hi) >> 1;

                if (_distance[mid] <= distance)
                    lo = mid;
                else
                    hi = mid;
            }

            float segment = _distance[hi] - _distance[lo];
            // Duplicate waypoints give zero-length steps; the guard avoids dividing by zero there.
            float u = segment > 1e-6f ? (distance - _distance[lo]) / segment : 0f;

            position = Vector3.Lerp(_points[lo], _points[hi], u);
            // The tangent follows the straight step between samples, not the analytic curve
            // derivative.
            tangent = segment > 1e-6f ? (_points[hi] - _points[lo]) / segment : Vector3.forward;
            radius = Mathf.Lerp(_radius[lo], _radius[hi], u);
        }

        /// <summary>Arc-length distance (metres, 0..Length) of the point on the spline nearest to
        /// <paramref name="point"/>, in the same space the spline was baked in.
        ///
        /// <para>Linear over the sample polyline.</para></summary>
        public float Project(Vector3 point)
        {
            float bestSq = float.PositiveInfinity;
            float bestDistance = 0f;

            // Cost grows with sample count; on ties the earliest segment wins, since only a
            // strictly smaller distance replaces it.
            for (int i = 0; i < _points.Length - 1; i++)
            {
                Vector3 a = _points[i];
                Vector3 ab = _points[i + 1] - a;
                float len2 = ab.sqrMagnitude;

                float t = len2 > 1e-9f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / len2) : 0f;

                float dSq = (a + ab * t - point).sqrMagnitude;

                if (dSq < bestSq)
                {
                    bestSq = dSq;
                    bestDistance = Mathf.Lerp(_distance[i], _distance[i + 1], t);
                }
            }

            return bestDistance;
        }

        // The sampled points of the spline, e.g. for drawing the path.
        public Vector3 PointAt(int index) => _points[index];
        public int PointCount => _points.Length;

        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;

            // Standard Catmull-Rom basis, tension 0.5 (t between p1 and p2).
            return 0.5f * (
                2f * p1 +
                (p2 - p0) * t +
                (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 +
                (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }
    }
}
