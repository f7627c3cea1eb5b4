using UnityEngine;

/// <summary>
/// Represents a lens surface (either convex or concave arc)
/// </summary>
public class SurfaceSegment
{
    /// <summary>
    /// Points on the arc sit at center + (±|radius|, y), so center is one radius away from the
    /// surface vertex, not on the surface.
    /// </summary>
    public Vector2 center;        // Center of the circle that defines this arc
    /// <summary>
    /// Infinite magnitude selects the flat-surface path in every method; the sign flips both the
    /// side the arc is drawn on and the normal direction.
    /// </summary>
    public float radius;          // Radius (positive = convex toward -x, negative = concave into +x)
    /// <summary>
    /// Compared against |point.y - center.y| for arcs but against |point.y| for flat surfaces, so a
    /// flat surface assumes a center with y = 0.
    /// </summary>
    public float aperture;        // Maximum absolute y value for the segment
    public bool isFirstSurface;   // True for left/front surface, false for right/rear surface
    public float refractiveIndexBefore;
    public float refractiveIndexAfter;

    public SurfaceSegment(Vector2 centerPos, float R, float apertureHeight, bool first,
                          float nBefore, float nAfter)
    {
        center = centerPos;
        radius = R;
        aperture = apertureHeight;
        isFirstSurface = first;
        refractiveIndexBefore = nBefore;
        refractiveIndexAfter = nAfter;
    }

    /// <summary>
    /// Ray-circle intersection using quadratic formula
    /// </summary>
    public bool Intersect(Ray2D ray, out float t, out Vector2 point, out Vector2 normal)
    {
        // Out values default to a miss so callers can read them even when false is returned.
        t = float.MaxValue;
        point = Vector2.zero;
        normal = Vector2.zero;

        // For flat surfaces (radius = infinity)
        if (float.IsInfinity(Mathf.Abs(radius)))
        {
            return IntersectPlane(ray, out t, out point, out normal);
        }

        // Ray-circle intersection: |P + t*D - C|² = R²
        Vector2 oc = ray.origin - center;
        // Equals 1 for rays built by the Ray2D constructor, but is kept general so a direction set
        // directly still solves correctly.
        float a = Vector2.Dot(ray.direction, ray.direction);
        float b = 2.0f * Vector2.Dot(oc, ray.direction);
        float c = Vector2.Dot(oc, oc) - radius * radius;

        // A zero discriminant is a tangent ray and still counts as a hit with t1 == t2.
        float discriminant = b * b - 4 * a * c;

        if (discriminant < 0)
            return false; // No intersection

        float sqrtDiscriminant = Mathf.Sqrt(discriminant);
        // Since a > 0, t1 <= t2, so t1 is the nearer root and is preferred when it lies ahead of
        // the origin and on the drawn half of the circle.
        float t1 = (-b - sqrtDiscriminant) / (2 * a);
        float t2 = (-b + sqrtDiscriminant) / (2 * a);

        // Find the closest positive intersection
        float closestT = float.MaxValue;
        // The 0.0001 margin stops a ray that starts on this surface from hitting it again at t ≈
        // 0; if only t2 is ahead, the origin is inside the circle.
        if (t1 > 0.0001f && ((ray.origin + t1 * ray.direction).x - center.x) * radius <= 0) closestT = t1;
        else if (t2 > 0.0001f && ((ray.origin + t2 * ray.direction).x - center.x) * radius <= 0) closestT = t2;
        else return false;

        // Check if intersection is within aperture
        point = ray.origin + closestT * ray.direction;
        // Only the chosen root is tested against the aperture; if it falls outside, the other
        // root is not tried and the call reports a miss.
        if (Mathf.Abs(point.y - center.y) > aperture)
            return false;

        // Calculate normal at intersection point (points away from circle center)
        normal = (point - center).normalized;

        // Flip normal for concave surfaces
        if (radius < 0)
            normal = -normal;

        t = closestT;
        return true;
    }

    /// <summary>
    /// Special case for flat (plano) surfaces
    /// </summary>
    private bool IntersectPlane(Ray2D ray, out float t, out Vector2 point, out Vector2 normal)
    {
        t = float.MaxValue;
        point = Vector2.zero;
        // Fixed axis-aligned normal: -x for the front surface, +x for the rear, matching
        // GetNormalAt.
        normal = isFirstSurface ? new Vector2(-1, 0) : new Vector2(1, 0);

        // Near zero the ray runs along the plane and t would blow up, hence the 0.0001 cutoff.
        float denom = Vector2.Dot(ray.direction, normal);

        // Ray is parallel to plane
        if (Mathf.Abs(denom) < 0.0001f)
            return false;

        // Plane through center with normal ±x; for example origin (-1, 0), direction (1, 0),
        // center (0, 0), normal (-1, 0) gives t = -1 / -1 = 1.
        t = Vector2.Dot(center - ray.origin, normal) / denom;

        // Same self-hit margin as the curved case; hits behind the origin are also rejected.
        if (t < 0.0001f)
            return false;

        point = ray.origin + t * ray.direction;

        // Check aperture
        if (Mathf.Abs(point.y) > aperture)
            return false;

        return true;
    }

    /// <summary>
    /// Get outward normal at a point on the surface
    /// </summary>
    public Vector2 GetNormalAt(Vector2 point)
    {
        // Must agree with the normals Intersect returns so that callers using either get the same
        // orientation.
        if (float.IsInfinity(Mathf.Abs(radius)))
        {
            return isFirstSurface ? new Vector2(-1, 0) : new Vector2(1, 0);
        }

        Vector2 normal = (point - center).normalized;
        if (radius < 0)
            normal = -normal;

        return normal;
    }

    /// <summary>
    /// Generate points along the arc for visualization
    /// </summary>
    public Vector2[] GetArcPoints(int segments = 32)
    {
        if (float.IsInfinity(Mathf.Abs(radius)))
        {
            // Flat surface - just two points
            return new Vector2[]
            {
                new Vector2(center.x, center.y - aperture),
                new Vector2(center.x, center.y + aperture)
            };
        }

        // segments + 1 points so both aperture edges are included; segments must be positive or
        // the division below fails.
        Vector2[] points = new Vector2[segments + 1];

        // Calculate angle range based on aperture
        float maxAngle = Mathf.Asin(Mathf.Min(aperture / Mathf.Abs(radius), 1.0f));

        for (int i = 0; i <= segments; i++)
        {
            // t runs 0..1 inclusive so the first and last points land exactly on ±maxAngle.
            float t = (float)i / segments;
            float angle = Mathf.Lerp(-maxAngle, maxAngle, t);

            // Point on circle
            float x = Mathf.Abs(radius) * Mathf.Cos(angle);
            // y is measured from center.y, which matches the arc aperture test in Intersect.
            float y = Mathf.Abs(radius) * Mathf.Sin(angle);

            // Adjust for convex/concave
            if (radius > 0)
            {
                // Convex toward left (center.x - |R|)
                points[i] = center + new Vector2(-x, y);
            }
            else
            {
                // Concave into right (center.x + |R|)
                points[i] = center + new Vector2(x, y);
            }
        }

        return points;
    }

    /// <summary>
    /// Check if a ray is entering or exiting the medium
    /// </summary>
    public bool IsEntering(Vector2 rayDirection, Vector2 surfaceNormal)
    {
        // Negative dot means the ray travels against the normal; perpendicular travel (dot = 0)
        // counts as exiting.
        return Vector2.Dot(rayDirection, surfaceNormal) < 0;
    }
}
