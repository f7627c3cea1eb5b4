/*
 * Builds two refracting surfaces from a LensModel's radii, thickness and indices, then traces a
 * bundle of parallel rays from a source line through them. Each ray bends by the vector form of
 * Snell's law, mirrors on total internal reflection, and loses intensity through a Schlick Fresnel
 * term. Update rebuilds the surfaces and retraces when the lens's focal length value changes, and
 * otherwise retraces only after ForceRetrace sets the dirty flag. Each ray's path is kept as a
 * TracedRay made of RaySegments that carry their hit data. GetTracedRays and GetSurfaces return
 * these lists by reference, and the Renderer2D in this document reads them to draw.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Traces light rays through a 2D optical lens system.
/// Handles reflection, refraction, and total internal reflection.
/// </summary>
public class RayTracer2D : MonoBehaviour
{
    /// <summary>
    /// Midpoint of the column of ray origins, in world units; origins are spread only along y about
    /// this point.
    /// </summary>
    [Header("Ray Source Configuration")]
    [Tooltip("Source line center position")]
    public Vector2 sourcePosition = new Vector2(-1f, 0f);
    
    /// <summary>
    /// Rotates Vector2.right about z, so positive values tilt every ray counterclockwise (upward)
    /// by the same amount.
    /// </summary>
    [Tooltip("Incoming ray angle (degrees, 0 = horizontal)")]
    [Range(-89f, 89f)]
    public float incomingAngle = 0f;
    
    /// <summary>
    /// With one ray, its origin sits exactly at sourcePosition.
    /// </summary>
    [Tooltip("Number of rays to trace")]
    [Range(1, 51)]
    public int rayCount = 11;
    
    /// <summary>
    /// Vertical gap between neighbouring origins, so the bundle spans raySpacing*(rayCount-1); 11
    /// rays at 0.02 run from y-0.1 to y+0.1.
    /// </summary>
    [Tooltip("Spacing between rays (meters)")]
    [Range(0.001f, 0.1f)]
    public float raySpacing = 0.02f;
    
    /// <summary>
    /// Caps the segments per ray, because each loop pass in TraceRay adds exactly one segment.
    /// </summary>
    [Header("Tracing Parameters")]
    [Tooltip("Maximum number of surface interactions per ray")]
    [Range(2, 20)]
    public int maxBounces = 10;
    
    /// <summary>
    /// Checked before each hit search; once intensity is at or below this the ray stops where it
    /// last hit.
    /// </summary>
    [Tooltip("Minimum ray intensity before termination")]
    [Range(0f, 1f)]
    public float minIntensity = 0.01f;
    
    /// <summary>
    /// Length of the final segment drawn for a ray that hits nothing; it is not added to
    /// totalDistance.
    /// </summary>
    [Tooltip("Maximum trace distance")]
    public float maxTraceDistance = 10f;
    
    /// <summary>
    /// Source of all geometry and indices; Start looks one up in the scene if none is assigned.
    /// </summary>
    [Header("References")]
    public LensModel lensModel;
    
    [Header("Debug")]
    public bool showDebugInfo = false;
    public int debugRayIndex = -1; // -1 = no debug, otherwise specific ray
    
    // Traced results
    private List<TracedRay> tracedRays = new List<TracedRay>();
    
    // Surface segments representing lens surfaces
    private List<SurfaceSegment> surfaces = new List<SurfaceSegment>();
    
    /// <summary>
    /// Starts true so the first Update traces even if the focal length matches the cache.
    /// </summary>
    private bool isDirty = true;
    /// <summary>
    /// Focal length seen at the last rebuild; starting at 0 makes any nonzero lens rebuild on the
    /// first Update.
    /// </summary>
    private float cachedFocalLength;
    
    void Start()
    {
        if (lensModel == null)
        {
            // Picks an active LensModel from the scene; if none exists the field stays null and
            // nothing is traced.
            lensModel = FindObjectOfType<LensModel>();
        }
        
        // With a null lens this leaves the surface list empty.
        BuildSurfaces();
    }
    
    void Update()
    {
        // Rebuild surfaces if lens changed
        if (lensModel != null && lensModel.FocalLength != cachedFocalLength)
        {
            // Only a change in focal length triggers a rebuild. A change that leaves it equal,
            // such as moving the lens transform, keeps the old surfaces until BuildSurfaces is
            // called directly. The two components' Update order is not fixed, so a change can
            // arrive a frame late.
            BuildSurfaces();
            cachedFocalLength = lensModel.FocalLength;
            isDirty = true;
        }
        
        if (isDirty)
        {
            // Uses the surfaces as they currently stand; retracing never rebuilds them.
            TraceAllRays();
            isDirty = false;
        }
    }
    
    /// <summary>
    /// Convert lens parameters to surface segments for ray-surface intersection
    /// </summary>
    public void BuildSurfaces()
    {
        // Cleared first, so a missing lens leaves no surfaces and every later ray misses.
        surfaces.Clear();
        
        if (lensModel == null)
            return;
        
        Vector2 lensCenter = lensModel.transform.position;
        // One aperture, the smaller of the two surface heights from LensModel, limits both arcs.
        float aperture = lensModel.GetAperture();
        
        // First surface (left, centered at x = lensCenter.x - R1)
        SurfaceSegment surface1 = new SurfaceSegment(
            lensCenter + new Vector2(-lensModel.R1, 0f),
            lensModel.R1,
            aperture,
            first: true, // As viewed from left
            lensModel.n_medium,
            lensModel.n
        );
        
        // Second surface (right, centered at x = lensCenter.x + d - R2)
        SurfaceSegment surface2 = new SurfaceSegment(
            lensCenter + new Vector2(lensModel.d - lensModel.R2, 0f),
            lensModel.R2,
            aperture,
            first: false,
            lensModel.n,
            lensModel.n_medium
        );
        
        // The centres are offset by -R1 and by d-R2 along x, so the on-axis circle point (centre.x
        // + R) lands at the lens x for surface 1 and at x+d for surface 2. With R1=0.5, R2=-0.5
        // and d=0.05, the centres are at x-0.5 and x+0.55. The list order, left then right, is
        // what Renderer2D relies on when it joins the edges.
        surfaces.Add(surface1);
        surfaces.Add(surface2);
    }
    
    /// <summary>
    /// Trace all rays in the parallel bundle
    /// </summary>
    public void TraceAllRays()
    {
        // The same list object is reused, so references already handed out see the new contents.
        tracedRays.Clear();
        
        if (lensModel == null)
            return;
        
        // Create parallel ray bundle
        Vector2 rayDirection = Quaternion.Euler(0, 0, incomingAngle) * Vector2.right;
        
        for (int i = 0; i < rayCount; i++)
        {
            // This equals (i-(rayCount-1)/2)*raySpacing. For 11 rays at 0.02, i=0 gives -0.1, i=5
            // gives 0 and i=10 gives 0.1. The guard avoids dividing by zero when there is a single
            // ray.
            float offset = rayCount > 1
                ? ((float)i / (rayCount - 1) - 0.5f) * raySpacing * (rayCount - 1)
                : 0f;
            // Offsets stay vertical for any incomingAngle, so for tilted rays the perpendicular
            // spacing shrinks to raySpacing*cos(angle).
            Vector2 origin = sourcePosition + new Vector2(0f, offset);
            Ray2D ray = new Ray2D(origin, rayDirection);
            
            TracedRay traced = TraceRay(ray, 1f, 0);
            traced.rayIndex = i;
            tracedRays.Add(traced);
        }
    }
    
    /// <summary>
    /// Trace a single ray through the lens
    /// </summary>
    private TracedRay TraceRay(Ray2D ray, float intensity, int depth)
    {
        // Every ray starts at intensity 1 when called from TraceAllRays.
        TracedRay result = new TracedRay
        {
            segments = new List<RaySegment>(),
            totalDistance = 0f,
            finalIntensity = intensity
        };
        
        Vector2 currentOrigin = ray.origin;
        Vector2 currentDirection = ray.direction;
        float currentIntensity = intensity;
        float currentN = lensModel.n_medium;
        
        // The loop ends on maxBounces, on low intensity, or on a miss. Only a miss appends an
        // escape segment, so a capped ray ends at its last hit point.
        for (int bounce = 0; bounce < maxBounces && currentIntensity > minIntensity; bounce++)
        {
            // Find intersection with surfaces
            IntersectionResult hit = FindNearestIntersection(
                new Ray2D(currentOrigin, currentDirection),
                currentN
            );
            
            if (!hit.hit)
            {
                // Ray escaped, extend to max distance
                RaySegment missSegment = new RaySegment
                {
                    start = currentOrigin,
                    end = currentOrigin + currentDirection * maxTraceDistance,
                    intensity = currentIntensity,
                    isVirtual = false,
                    intersectionData = IntersectionResult.Miss()
                };
                // The escape segment's intersection data is a miss, so the renderer draws no
                // marker for it.
                result.segments.Add(missSegment);
                break;
            }
            
            // Create ray segment up to intersection point
            RaySegment segment = new RaySegment
            {
                start = currentOrigin,
                end = hit.point,
                intensity = currentIntensity,
                isVirtual = false,
                intersectionData = hit
            };
            result.segments.Add(segment);
            // Sums only the distances to hits.
            result.totalDistance += hit.distance;
            
            // Check for total internal reflection
            if (hit.totalInternalReflection)
            {
                // Reflect ray
                currentDirection = Reflect(currentDirection, hit.normal);
                // Each internal reflection keeps 95%; two in a row leave 0.9025.
                currentIntensity *= 0.95f; // Slight loss
            }
            else
            {
                // Calculate refraction
                float n1 = hit.surface.refractiveIndexBefore;
                // The indices are the surface's fixed before/after pair set in BuildSurfaces,
                // whichever side the ray arrives from.
                float n2 = hit.surface.refractiveIndexAfter;
                
                Vector2 refractedDirection = Refract(currentDirection, hit.normal, n1, n2);
                
                // Handle refraction failure (shouldn't happen if TIR check is correct)
                if (refractedDirection == Vector2.zero)
                {
                    // Refract returns zero when k > 1. The ray is then mirrored and currentN is
                    // left unchanged.
                    currentDirection = Reflect(currentDirection, hit.normal);
                }
                else
                {
                    currentDirection = refractedDirection;
                    currentN = n2;
                }
                
                // Fresnel effect: slight intensity loss
                float fresnel = FresnelReflectance(currentDirection, hit.normal, n1, n2);
                // This is evaluated with the updated direction. Going from 1 to 1.5 at normal
                // incidence, r0 = 0.04 and 96% is kept, so two surfaces leave about 0.9216.
                currentIntensity *= (1f - fresnel);
            }
            
            // Move origin slightly along ray to avoid self-intersection
            currentOrigin = hit.point + currentDirection * 0.0001f;
        }
        
        result.finalIntensity = currentIntensity;
        return result;
    }
    
    /// <summary>
    /// Find nearest surface intersection along ray
    /// </summary>
    private IntersectionResult FindNearestIntersection(Ray2D ray, float currentN)
    {
        // Starting at MaxValue lets any real hit win. On equal distances the earlier surface in
        // the list is kept.
        IntersectionResult nearest = IntersectionResult.Miss();
        nearest.distance = float.MaxValue;
        
        foreach (var surface in surfaces)
        {
            // Only surfaces whose Intersect reports a hit are compared, and the smallest dist
            // wins.
            if (surface.Intersect(ray, out float dist, out Vector2 hitPoint, out Vector2 hitNormal))
            {
                if (dist < nearest.distance)
                {
                    nearest.hit = true;
                    nearest.point = hitPoint;
                    nearest.normal = hitNormal;
                    nearest.distance = dist;
                    nearest.surface = surface;
                    
                    // Calculate incident angle
                    float cosTheta = -Vector2.Dot(ray.direction, hitNormal);
                    // The clamp keeps Acos defined when rounding pushes the dot product just past
                    // ±1.
                    nearest.incidentAngle = Mathf.Acos(Mathf.Clamp(cosTheta, -1f, 1f));
                    
                    // Check for total internal reflection
                    float n1 = surface.refractiveIndexBefore;
                    float n2 = surface.refractiveIndexAfter;
                    // This holds the sine of the critical angle, not the angle, and is compared
                    // with sin(incidentAngle). For 1.5 to 1 it is 0.667, about 41.8°.
                    float criticalAngle = n2 / n1;
                    
                    // TIR can only occur when the ray goes into a lower index.
                    if (n1 > n2 && Mathf.Sin(nearest.incidentAngle) > criticalAngle)
                    {
                        nearest.totalInternalReflection = true;
                        nearest.refractedAngle = 0f;
                    }
                    else
                    {
                        // Snell's law: n1 * sin(θ1) = n2 * sin(θ2)
                        float sinRefracted = (n1 / n2) * Mathf.Sin(nearest.incidentAngle);
                        // This angle is stored only for display; the actual new direction is
                        // computed in Refract. From 1 to 1.5 at 30°, the sine is 0.333, giving
                        // about 19.5°.
                        nearest.refractedAngle = Mathf.Asin(Mathf.Clamp(sinRefracted, -1f, 1f));
                        nearest.totalInternalReflection = false;
                    }
                }
            }
        }
        
        return nearest;
    }
    
    /// <summary>
    /// Snell's law refraction calculation
    /// </summary>
    private Vector2 Refract(Vector2 incident, Vector2 normal, float n1, float n2)
    {
        // Vector Snell form. It expects a unit normal facing against the incident ray, so cosTheta
        // is positive, and k is the squared sine of the transmitted angle.
        float ratio = n1 / n2;
        float cosTheta = -Vector2.Dot(incident, normal);
        float k = ratio * ratio * (1f - cosTheta * cosTheta);
        
        if (k > 1f)
        {
            return Vector2.zero; // Total internal reflection
        }
        
        float sqrtK = Mathf.Sqrt(1f - k);
        // At normal incidence k = 0 and the result stays along the incident direction.
        return ratio * incident + (ratio * cosTheta - sqrtK) * normal;
    }
    
    /// <summary>
    /// Simple reflection formula
    /// </summary>
    private Vector2 Reflect(Vector2 incident, Vector2 normal)
    {
        // Mirrors the direction about the normal line. It needs a unit normal, but either sign of
        // the normal gives the same result.
        return incident - 2f * Vector2.Dot(incident, normal) * normal;
    }
    
    /// <summary>
    /// Fresnel reflectance (Schlick's approximation)
    /// </summary>
    private float FresnelReflectance(Vector2 incident, Vector2 normal, float n1, float n2)
    {
        float r0 = (n1 - n2) / (n1 + n2);
        r0 = r0 * r0;
        
        // The absolute value makes the result independent of which way the normal faces. At
        // grazing incidence (cos 0) the reflectance reaches 1.
        float cosTheta = Mathf.Abs(Vector2.Dot(incident, normal));
        return r0 + (1f - r0) * Mathf.Pow(1f - cosTheta, 5f);
    }
    
    /// <summary>
    /// Get all traced ray data
    /// </summary>
    public List<TracedRay> GetTracedRays() => tracedRays;
    
    /// <summary>
    /// Get all surface segments
    /// </summary>
    public List<SurfaceSegment> GetSurfaces() => surfaces;
    
    /// <summary>
    /// Force re-trace on next frame
    /// </summary>
    public void ForceRetrace()
    {
        // Needed after editing source or tracing fields, since Update only watches the focal
        // length; the surfaces are not rebuilt.
        isDirty = true;
    }
    
    /// <summary>
    /// Debug: Print ray path details
    /// </summary>
    public string GetDebugInfo(int rayIndex)
    {
        if (rayIndex < 0 || rayIndex >= tracedRays.Count)
            return "Invalid ray index";
        
        TracedRay ray = tracedRays[rayIndex];
        string info = $"Ray {rayIndex}:\n";
        info += $"  Total distance: {ray.totalDistance:F4} m\n";
        info += $"  Final intensity: {ray.finalIntensity:F3}\n";
        info += $"  Segments: {ray.segments.Count}\n\n";
        
        for (int i = 0; i < ray.segments.Count; i++)
        {
            RaySegment seg = ray.segments[i];
            info += $"Segment {i}:\n";
            info += $"  Start: ({seg.start.x:F4}, {seg.start.y:F4})\n";
            info += $"  End: ({seg.end.x:F4}, {seg.end.y:F4})\n";
            
            if (seg.intersectionData.hit)
            {
                // 57.29578 converts the stored radians to degrees.
                info += $"  Incident angle: {seg.intersectionData.incidentAngle * 57.29578f:F2}°\n";
                info += $"  Refracted angle: {seg.intersectionData.refractedAngle * 57.29578f:F2}°\n";
                info += $"  TIR: {seg.intersectionData.totalInternalReflection}\n";
                // Shows the surface's fixed index pair, not the medium the ray was actually in.
                info += $"  n1→n2: {seg.intersectionData.surface.refractiveIndexBefore:F3}→{seg.intersectionData.surface.refractiveIndexAfter:F3}\n";
            }
            info += "\n";
        }
        
        return info;
    }
}

/// <summary>
/// Complete path of a single traced ray
/// </summary>
[System.Serializable]
public class TracedRay
{
    /// <summary>
    /// Position within the bundle, set by TraceAllRays after tracing.
    /// </summary>
    public int rayIndex;
    public List<RaySegment> segments;
    /// <summary>
    /// Excludes the length of any escape segment.
    /// </summary>
    public float totalDistance;
    public float finalIntensity;
}

/// <summary>
/// Single ray segment between start and end points
/// </summary>
[System.Serializable]
public class RaySegment
{
    public Vector2 start;
    public Vector2 end;
    public float intensity;
    /// <summary>
    /// The tracer shown always sets this to false; Renderer2D draws true segments dashed in
    /// virtualRayColor.
    /// </summary>
    public bool isVirtual;
    public IntersectionResult intersectionData;
}
