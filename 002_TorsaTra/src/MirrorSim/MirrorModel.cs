/*
 * Models a curved or flat mirror in a 2D simulation plane. The plane's x axis is the transform's
 * right vector (the principal axis), its y axis is the transform's up vector, and the pole sits at
 * the transform's position. Helpers convert points and directions between world space and this
 * local 2D frame. TryComputeImageDistance applies the mirror equation, RaycastLocal2D intersects a
 * ray with the plane x = 0 or with the circle of the mirror within the aperture, and Reflect
 * bounces a direction off the surface normal that the hit returns.
 */
using UnityEngine;

namespace MirrorSim
{
    [DisallowMultipleComponent]
    public sealed class MirrorModel : MonoBehaviour
    {
        [Header("Mirror Surface")]
        public SurfaceType surfaceType = SurfaceType.Spherical;

        // Simulation Plane
        [Tooltip("Local axis for the principal axis. Usually X (transform.right).")]
        public Vector3 axisWorld => transform.right.normalized;

        [Tooltip("Local up for the simulation plane. Usually Y (transform.up).")]
        public Vector3 upWorld => transform.up.normalized;

        [Tooltip("Signed radius of curvature in meters. R>0 concave, R<0 convex. (Ignored for Plane)")]
        public float radius = 2.0f;

        [Tooltip("Mirror aperture (full height) in meters.")]
        [Min(0.01f)]
        public float aperture = 1.0f;

        public float HalfAperture => aperture * 0.5f;

        /// <summary>
        /// A radius larger than 1e6 in magnitude is treated as flat, which avoids near-infinite
        /// centres and focal points.
        /// </summary>
        public bool IsPlane => surfaceType == SurfaceType.Plane || Mathf.Abs(radius) > 1e6f;

        [Tooltip("If true, focal length uses f = R/2. If false, you can override f manually (still signed).")]
        public bool focalFromRadius = true;

        [Tooltip("Manual focal length (signed) in meters, used only when focalFromRadius = false.")]
        public float focalOverride = 1.0f;

        public float FocalLength
        {
            get
            {
                if (IsPlane) return float.PositiveInfinity;
                return focalFromRadius ? (radius * 0.5f) : focalOverride;
            }
        }

        /// <summary>
        /// The centre and focus lie at x = -radius and x = -f. For a concave mirror with R = 2, the
        /// centre is at (-2, 0) and the focus at (-1, 0). For a plane mirror both are at infinity.
        /// </summary>
        public float CenterXLocal { get { return IsPlane ? float.PositiveInfinity : (-radius); } }
        public float FocusXLocal { get { return IsPlane ? float.PositiveInfinity : (-FocalLength); } }

        public Vector3 Local2DToWorld(Vector2 pLocal2D)
        {
            return transform.position + axisWorld * pLocal2D.x + upWorld * pLocal2D.y;
        }

        public Vector2 WorldToLocal2D(Vector3 pWorld)
        {
            Vector3 d = (pWorld - transform.position);
            float x = Vector3.Dot(d, axisWorld);
            float y = Vector3.Dot(d, upWorld);
            return new Vector2(x, y);
        }

        /// <summary>
        /// Projects the direction onto the plane axes without normalising it, so any component
        /// outside the plane is dropped and the result can be shorter than 1.
        /// </summary>
        public Vector2 WorldDirToLocal2D(Vector3 dirWorld)
        {
            float x = Vector3.Dot(dirWorld, axisWorld);
            float y = Vector3.Dot(dirWorld, upWorld);
            return new Vector2(x, y);
        }

        public Vector3 Local2DDirToWorld(Vector2 dirLocal)
        {
            return (axisWorld * dirLocal.x + upWorld * dirLocal.y).normalized;
        }

        public Vector3 PoleWorld => transform.position;
        public Vector3 FocusWorld => Local2DToWorld(new Vector2(FocusXLocal, 0f));
        public Vector3 CenterWorld => Local2DToWorld(new Vector2(CenterXLocal, 0f));

        /// <summary>
        /// Solves 1/v = 1/f - 1/u for a positive object distance u. For example, with f = 1 and u =
        /// 3, the denominator is 2/3 and v = 1.5. With a convex f = -1 and u = 1, the denominator
        /// is -2 and v = -0.5, a negative (virtual) image.
        /// </summary>
        public bool TryComputeImageDistance(float u, out float v)
        {
            v = float.NaN;
            if (u <= 0f) return false;

            if (IsPlane)
            {
                v = -u; // virtual plane image
                return true;
            }

            float fSigned = FocalLength;

            // The object at the focal distance of a concave mirror gives an infinite image; a convex
            // mirror's focus lies behind it, so u = |f| there gives a finite virtual image.
            if (Mathf.Abs(u - fSigned) < 1e-5f && fSigned > 1e-5f)
            {
                v = float.PositiveInfinity;
                return true;
            }

            // A denominator near zero means the object is at the focus, so the image goes to
            // infinity. This check also catches the cases that the tolerance test above does not.
            float denom = (1f / fSigned) - (1f / u);
            if (Mathf.Abs(denom) < 1e-6f)
            {
                v = float.PositiveInfinity;
                return true;
            }

            v = 1f / denom;
            return true;
        }

        // --------------------------
        // Ray intersection (local 2D)
        // --------------------------
        [System.Serializable]
        public struct RayHit2D
        {
            public Vector2 point;
            public Vector2 normal;
            public float t;
        }

        /// <summary>
        /// Returns the first forward hit on the mirror surface, limited to the aperture. The
        /// direction is normalised first, so hit.t is a distance in local units.
        /// </summary>
        public bool RaycastLocal2D(Vector2 origin, Vector2 dir, out RayHit2D hit)
        {
            hit = default;

            if (dir.sqrMagnitude < 1e-10f) return false;
            dir = dir.normalized;

            if (IsPlane)
            {
                if (Mathf.Abs(dir.x) < 1e-8f) return false;
                // A flat mirror is the line x = 0 with a normal of +x. Only hits ahead of the
                // origin count.
                float t = (0f - origin.x) / dir.x;
                if (t <= 0f) return false;

                Vector2 p = origin + dir * t;
                if (Mathf.Abs(p.y) > HalfAperture) return false;

                hit.point = p;
                hit.normal = new Vector2(1f, 0f);
                hit.t = t;
                return true;
            }

            float R = Mathf.Abs(radius);
            if (R < 1e-6f) return false;

            Vector2 C = new Vector2(CenterXLocal, 0f);

            Vector2 oc = origin - C;
            float a = 1f;
            float b = 2f * Vector2.Dot(oc, dir);
            // Because dir is unit length, the quadratic coefficient a is 1 and t is a distance
            // along the ray.
            float c = Vector2.Dot(oc, oc) - (R * R);

            float disc = b * b - 4f * a * c;
            if (disc < 0f) return false;

            float sqrt = Mathf.Sqrt(disc);
            float t1 = (-b - sqrt) / (2f * a);
            float t2 = (-b + sqrt) / (2f * a);

            bool ok1 = (t1 > 1e-6f);
            bool ok2 = (t2 > 1e-6f);

            const float MaxLateral = 1e-6f;

            Vector2 bestPoint = default;
            Vector2 bestNormal = default;
            float bestT = Mathf.Infinity;

            float bestScore = Mathf.Infinity;

            // A line crosses a circle twice, and this helper keeps the crossing closest to x = 0
            // (the side near the pole), breaking ties by the smaller t. For example, with R = 2
            // the centre is (-2, 0); a ray from (3, 0) heading along (-1, 0) gives t1 = 3 at (0,
            // 0) and t2 = 7 at (-4, 0), so t1 is chosen.
            void Consider(float tt)
            {
                Vector2 p = origin + dir * tt;
                if (Mathf.Abs(p.y) > HalfAperture) return;

                float lateral = Mathf.Abs(p.x);

                if (lateral < bestScore || (Mathf.Abs(lateral - bestScore) < MaxLateral && tt < bestT))
                {
                    bestScore = lateral;
                    bestT = tt;
                    bestPoint = p;
                    // The normal points from the centre to the hit point. Reflect gives the same
                    // result for either sign of the normal.
                    bestNormal = (p - C).normalized;
                }
            }

            if (ok1) Consider(t1);
            if (ok2) Consider(t2);

            if (!float.IsInfinity(bestT) && !float.IsNaN(bestT))
            {
                Vector2 p = bestPoint;
                Vector2 n = bestNormal;
                float t = bestT;

                if (Mathf.Abs(p.y) > HalfAperture) return false;

                hit.point = p;
                hit.normal = n;
                hit.t = t;
                return true;
            }

            return false;
        }

        public Vector2 Reflect(Vector2 incidentDir, Vector2 surfaceNormal)
        {
            incidentDir = incidentDir.normalized;
            surfaceNormal = surfaceNormal.normalized;
            // Standard reflection: r = d - 2(d·n)n, with both inputs normalised first so the
            // result stays unit length.
            Vector2 r = incidentDir - 2f * Vector2.Dot(incidentDir, surfaceNormal) * surfaceNormal;
            return r.normalized;
        }

        public enum SurfaceType
        {
            Spherical,
            Plane
        }
    }
}
