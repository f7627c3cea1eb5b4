using UnityEngine;
using UnityEngine.Splines;

// Closed-form sample of one strand's helix at parameter t, optionally with
// a phase offset (so a single spline can drive both halves of a mirrored
// pair).
public static class HelixMath
{
    /// <summary>
    /// Returns the spline axis point pushed out by radius around the tangent. The angle grows with
    /// distance along the spline. For example, t 0.5, length 4, 1 turn per unit, twist 1 gives 720
    /// degrees plus the phase. A phase of 180 gives the mirrored strand.
    /// </summary>
    public static Vector3 GetStrandPosition(SplineContainer spline, float t, float phaseDegrees,
        float radius, float twistAmount, float turnsPerUnit, float splineLength)
    {
        Vector3 axis = spline.EvaluatePosition(t);
        // With zero radius or a degenerate tangent the helix collapses to the axis point.
        if (radius <= 0f) return axis;

        Vector3 tangent = spline.EvaluateTangent(t);
        Vector3 up = spline.EvaluateUpVector(t);
        if (tangent == Vector3.zero) return axis;

        Vector3 right = Vector3.Cross(tangent.normalized, up).normalized;
        float wrap = t * splineLength * turnsPerUnit * 360f * twistAmount;
        float angleRad = (phaseDegrees + wrap) * Mathf.Deg2Rad;
        Vector3 offset = (Mathf.Cos(angleRad) * up + Mathf.Sin(angleRad) * right) * radius;

        return axis + offset;
    }

    // Ramps 0 → 1 over the last rampSpan of t; 0 everywhere when there is no ramp.
    public static float TaperFromForkAtZero(float t, float rampSpan)
    {
        if (rampSpan <= 0f) return 0f;
        float rampStart = 1f - rampSpan;
        if (t <= rampStart) return 0f;
        return Mathf.Clamp01((t - rampStart) / rampSpan);
    }

    // Ramps 1 → 0 over the last rampSpan of t; 1 everywhere when there is no ramp.
    public static float TaperFromForkAtOne(float t, float rampSpan)
    {
        if (rampSpan <= 0f) return 1f;
        float rampStart = 1f - rampSpan;
        if (t <= rampStart) return 1f;
        return Mathf.Clamp01(1f - (t - rampStart) / rampSpan);
    }
}
