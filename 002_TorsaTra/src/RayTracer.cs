using UnityEngine;

/// <summary>
/// 2D Ray structure for ray tracing calculations
/// </summary>
public struct Ray2D
{
    public Vector2 origin;
    public Vector2 direction;

    public Ray2D(Vector2 o, Vector2 d)
    {
        origin = o;
        // The direction is normalized here, so t from the intersection methods is a true distance
        // only for rays built through this constructor.
        direction = d.normalized;
    }

    public Vector2 GetPoint(float t)
    {
        return origin + t * direction;
    }
}

/// <summary>
/// Result of a ray-surface intersection
/// </summary>
public struct IntersectionResult
{
    public bool hit;
    public Vector2 point;
    public Vector2 normal;
    public float distance;
    public SurfaceSegment surface;
    public float incidentAngle;
    public float refractedAngle;
    public bool totalInternalReflection;

    public static IntersectionResult Miss()
    {
        // Every other field is left at its default; hit is the only field to read on a miss.
        return new IntersectionResult { hit = false };
    }
}
