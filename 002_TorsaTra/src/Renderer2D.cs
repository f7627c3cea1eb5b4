/*
 * Redraws an optical diagram from scratch every frame: it destroys all lines made the previous
 * frame and then builds new ones. It draws an axis, lens arcs and edges from RayTracer2D's
 * surfaces, ray segments whose alpha follows intensity, crosses at total-internal-reflection hits,
 * and crosses at LensModel's focal points. Each line is its own new GameObject with a
 * LineRenderer, and renderObjects tracks them so ClearRenderObjects and OnDestroy can destroy
 * them. Colours are filled in by SetupColorScheme, which runs in Start and in SetColorScheme;
 * assigning colorScheme directly does not recolour.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Renders 2D optical diagrams including rays, lenses, focal points, and annotations.
/// Uses LineRenderer components for line drawing.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class Renderer2D : MonoBehaviour
{
    /// <summary>
    /// Neither reference is looked up automatically; if either is unset, RenderScene draws nothing.
    /// </summary>
    [Header("References")]
    public RayTracer2D rayTracer;
    public LensModel lensModel;
    
    [Header("Visual Settings")]
    [Tooltip("Color scheme for rendering")]
    public ColorScheme colorScheme = ColorScheme.Scientific;
    
    /// <summary>
    /// Base width: the axis uses half of it, focal markers 1.2 times and TIR crosses 1.5 times.
    /// </summary>
    [Tooltip("Ray width")]
    [Range(0.001f, 0.02f)]
    public float rayWidth = 0.005f;
    
    /// <summary>
    /// Arcs use the full width, while the edges joining the two arcs use half.
    /// </summary>
    [Tooltip("Lens outline width")]
    [Range(0.002f, 0.03f)]
    public float lensWidth = 0.01f;
    
    [Tooltip("Show focal points")]
    public bool showFocalPoints = true;
    
    [Tooltip("Show principal axis")]
    public bool showPrincipalAxis = true;
    
    [Tooltip("Show angle annotations")]
    public bool showAngles = true;
    
    [Tooltip("Show numeric overlays")]
    public bool showNumericData = true;
    
    [Header("Performance")]
    [Tooltip("Low quality preview (fewer line segments)")]
    public bool lowQualityMode = false;
    
    // Line materials
    private Material rayMaterial;
    /// <summary>
    /// Both materials use the same shader; the dashed look comes from separate child lines, not
    /// from the material.
    /// </summary>
    private Material dashedMaterial;
    
    /// <summary>
    /// These stay at the default transparent black until SetupColorScheme runs.
    /// </summary>
    private Color rayColor;
    private Color virtualRayColor;
    private Color lensColor;
    private Color focalPointColor;
    private Color axisColor;
    private Color annotationColor;
    
    // Rendering objects
    private List<GameObject> renderObjects = new List<GameObject>();
    
    void Start()
    {
        // Materials must exist before any line is created, and colours before any line is tinted.
        InitializeMaterials();
        SetupColorScheme();
    }
    
    void Update()
    {
        // Destroy takes effect at the end of the frame, so old and new lines briefly coexist.
        // Every frame allocates a fresh GameObject for each line.
        ClearRenderObjects();
        RenderScene();
    }
    
    /// <summary>
    /// Initialize line renderer materials
    /// </summary>
    private void InitializeMaterials()
    {
        // Create sprite-default materials for lines
        rayMaterial = new Material(Shader.Find("Sprites/Default"));
        // Relies on the built-in Sprites/Default shader being found at runtime.
        dashedMaterial = new Material(Shader.Find("Sprites/Default"));
    }
    
    /// <summary>
    /// Set up colors based on selected scheme
    /// </summary>
    private void SetupColorScheme()
    {
        // An enum value with no case leaves the previous colours in place.
        switch (colorScheme)
        {
            case ColorScheme.Scientific:
                rayColor = new Color(1f, 0.3f, 0.3f);          // Red
                virtualRayColor = new Color(0.5f, 0.5f, 1f);   // Blue
                lensColor = new Color(0.2f, 0.6f, 1f);         // Cyan
                focalPointColor = new Color(1f, 0.8f, 0f);     // Gold
                axisColor = new Color(0.5f, 0.5f, 0.5f);       // Gray
                annotationColor = new Color(1f, 1f, 1f);       // White
                break;
                
            case ColorScheme.HighContrast:
                rayColor = new Color(1f, 0f, 0f);              // Pure red
                virtualRayColor = new Color(0f, 1f, 1f);       // Pure cyan
                lensColor = new Color(1f, 1f, 1f);             // White
                focalPointColor = new Color(1f, 1f, 0f);       // Yellow
                axisColor = new Color(0.7f, 0.7f, 0.7f);       // Light gray
                annotationColor = new Color(1f, 1f, 1f);       // White
                break;
                
            case ColorScheme.Colorblind:
                rayColor = new Color(0.9f, 0.6f, 0f);          // Orange
                virtualRayColor = new Color(0.35f, 0.7f, 0.9f); // Light blue
                lensColor = new Color(0f, 0.6f, 0.5f);         // Teal
                focalPointColor = new Color(0.8f, 0.4f, 0.7f); // Purple/magenta
                axisColor = new Color(0.5f, 0.5f, 0.5f);       // Gray
                annotationColor = new Color(1f, 1f, 1f);       // White
                break;
                
            case ColorScheme.Monochrome:
                rayColor = new Color(1f, 1f, 1f);              // White
                virtualRayColor = new Color(0.6f, 0.6f, 0.6f); // Light gray
                lensColor = new Color(0.8f, 0.8f, 0.8f);       // Off-white
                focalPointColor = new Color(1f, 1f, 1f);       // White
                axisColor = new Color(0.4f, 0.4f, 0.4f);       // Dark gray
                annotationColor = new Color(1f, 1f, 1f);       // White
                break;
        }
    }
    
    /// <summary>
    /// Main rendering loop
    /// </summary>
    private void RenderScene()
    {
        // Both references are needed: the tracer supplies surfaces and rays, and the lens supplies
        // the position and focal points.
        if (rayTracer == null || lensModel == null)
            return;
        
        // Render principal axis
        if (showPrincipalAxis)
        {
            RenderPrincipalAxis();
        }
        
        // Render lens surfaces
        RenderLens();
        
        // Render rays
        RenderRays();
        
        // Render focal points
        if (showFocalPoints)
        {
            RenderFocalPoints();
        }
        
        // Add numeric overlays
        if (showNumericData)
        {
            RenderNumericOverlays();
        }
    }
    
    /// <summary>
    /// Draw principal axis line through lens
    /// </summary>
    private void RenderPrincipalAxis()
    {
        Vector2 lensCenter = lensModel.transform.position;
        // The axis runs 3 units to each side of the lens transform, at its y.
        float axisLength = 3f;
        
        GameObject axis = CreateLine(
            new Vector2(lensCenter.x - axisLength, lensCenter.y),
            new Vector2(lensCenter.x + axisLength, lensCenter.y),
            axisColor,
            rayWidth * 0.5f,
            "PrincipalAxis"
        );
        
        renderObjects.Add(axis);
    }
    
    /// <summary>
    /// Render lens surface arcs
    /// </summary>
    private void RenderLens()
    {
        List<SurfaceSegment> surfaces = rayTracer.GetSurfaces();
        // The same count is used again below for the edges, so their end points match the drawn
        // arcs.
        int segmentsPerSurface = lowQualityMode ? 16 : 32;
        
        // Render surface arcs
        foreach (var surface in surfaces)
        {
            // Consecutive points are joined, giving Length-1 lines; fewer than two points draws
            // nothing.
            Vector2[] arcPoints = surface.GetArcPoints(segmentsPerSurface);
            
            for (int i = 0; i < arcPoints.Length - 1; i++)
            {
                GameObject segment = CreateLine(
                    arcPoints[i],
                    arcPoints[i + 1],
                    lensColor,
                    lensWidth,
                    "LensSurface"
                );
                renderObjects.Add(segment);
            }
        }
        
        // Connect surfaces (lens edges)
        if (surfaces.Count == 2)
        {
            // The edges join the first points of both arcs and the last points of both. This only
            // matches the top and bottom labels if both arcs are generated in the same vertical
            // order.
            Vector2[] surface1Points = surfaces[0].GetArcPoints(segmentsPerSurface);
            Vector2[] surface2Points = surfaces[1].GetArcPoints(segmentsPerSurface);
            
            // Bottom edge
            GameObject bottomEdge = CreateLine(
                surface1Points[surface1Points.Length - 1],
                surface2Points[surface2Points.Length - 1],
                lensColor,
                lensWidth * 0.5f,
                "LensEdge"
            );
            renderObjects.Add(bottomEdge);
            
            // Top edge
            GameObject topEdge = CreateLine(
                surface1Points[0],
                surface2Points[0],
                lensColor,
                lensWidth * 0.5f,
                "LensEdge"
            );
            renderObjects.Add(topEdge);
        }
    }
    
    /// <summary>
    /// Render all traced rays
    /// </summary>
    private void RenderRays()
    {
        // This is the tracer's live list, holding whatever the last TraceAllRays produced.
        List<TracedRay> tracedRays = rayTracer.GetTracedRays();
        
        foreach (var ray in tracedRays)
        {
            for (int i = 0; i < ray.segments.Count; i++)
            {
                RaySegment segment = ray.segments[i];
                
                // Determine color and style
                Color segmentColor = segment.isVirtual ? virtualRayColor : rayColor;
                // Opacity follows intensity; a ray at 0.9216 after two surfaces is drawn about 92%
                // opaque.
                segmentColor.a = segment.intensity;
                
                // Create line or dashed line
                GameObject segmentObj;
                
                if (segment.isVirtual)
                {
                    segmentObj = CreateDashedLine(
                        segment.start,
                        segment.end,
                        segmentColor,
                        rayWidth,
                        "VirtualRay"
                    );
                }
                else
                {
                    segmentObj = CreateLine(
                        segment.start,
                        segment.end,
                        segmentColor,
                        rayWidth,
                        "Ray"
                    );
                }
                
                renderObjects.Add(segmentObj);
                
                // Add angle annotations at intersections
                if (showAngles && segment.intersectionData.hit)
                {
                    // Called for every hit segment, but RenderAngleIndicator only draws for TIR
                    // hits.
                    RenderAngleIndicator(segment.intersectionData);
                }
            }
        }
    }
    
    /// <summary>
    /// Draw angle indicator at intersection point
    /// </summary>
    private void RenderAngleIndicator(IntersectionResult intersection)
    {
        // TIR indicator (red X mark)
        if (intersection.totalInternalReflection)
        {
            // Arms of ±0.02 make a 0.04 by 0.04 X centred on the hit point.
            float size = 0.02f;
            GameObject markA = CreateLine(
                intersection.point + new Vector2(-size, -size),
                intersection.point + new Vector2(size, size),
                new Color(1f, 0f, 0f, 0.7f),
                rayWidth * 1.5f,
                "TIR"
            );
            
            GameObject markB = CreateLine(
                intersection.point + new Vector2(-size, size),
                intersection.point + new Vector2(size, -size),
                new Color(1f, 0f, 0f, 0.7f),
                rayWidth * 1.5f,
                "TIR"
            );
            
            renderObjects.Add(markA);
            renderObjects.Add(markB);
        }
    }
    
    /// <summary>
    /// Draw focal points as markers
    /// </summary>
    private void RenderFocalPoints()
    {
        // Positions come from LensModel's cached focal length. With the thick formula they are
        // offset by the principal planes; with the thin formula they sit at ±f from the lens
        // transform.
        lensModel.GetFocalPoints(out Vector2 f1, out Vector2 f2);
        
        // Arms of ±0.03 give a 0.06-wide cross.
        float markerSize = 0.03f;
        
        // F1 (front focal point)
        RenderFocalMarker(f1, "F", markerSize);
        
        // F2 (back focal point)
        RenderFocalMarker(f2, "F'", markerSize);
    }
    
    /// <summary>
    /// Draw single focal point marker
    /// </summary>
    private void RenderFocalMarker(Vector2 position, string label, float size)
    {
        // Cross marker
        GameObject markerH = CreateLine(
            position + new Vector2(-size, 0),
            position + new Vector2(size, 0),
            focalPointColor,
            rayWidth * 1.2f,
            "FocalPoint_" + label
        );
        
        // The label only ends up in the GameObject name; no text is drawn.
        GameObject markerV = CreateLine(
            position + new Vector2(0, -size),
            position + new Vector2(0, size),
            focalPointColor,
            rayWidth * 1.2f,
            "FocalPoint_" + label
        );
        
        renderObjects.Add(markerH);
        renderObjects.Add(markerV);
    }
    
    /// <summary>
    /// Placeholder for numeric overlays
    /// </summary>
    private void RenderNumericOverlays()
    {
    }
    
    /// <summary>
    /// Create a simple line segment
    /// </summary>
    private GameObject CreateLine(Vector2 start, Vector2 end, Color color, float width, string name)
    {
        // Each call creates a new root GameObject, and the caller must add it to renderObjects or
        // parent it to one, or it is never destroyed.
        GameObject lineObj = new GameObject(name);
        LineRenderer line = lineObj.AddComponent<LineRenderer>();
        
        line.material = rayMaterial;
        line.startColor = color;
        line.endColor = color;
        line.startWidth = width;
        line.endWidth = width;
        line.positionCount = 2;
        line.SetPosition(0, new Vector3(start.x, start.y, 0));
        line.SetPosition(1, new Vector3(end.x, end.y, 0));
        // Positions are absolute world coordinates, so the object's own transform does not move
        // the line.
        line.useWorldSpace = true;
        line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        line.receiveShadows = false;
        
        return lineObj;
    }
    
    /// <summary>
    /// Create dashed line for virtual rays
    /// </summary>
    private GameObject CreateDashedLine(Vector2 start, Vector2 end, Color color, float width, string name)
    {
        GameObject lineObj = new GameObject(name);
        LineRenderer line = lineObj.AddComponent<LineRenderer>();
        
        line.material = dashedMaterial;
        line.startColor = color;
        line.endColor = color;
        line.startWidth = width;
        line.endWidth = width;
        
        // Calculate dash segments
        float dashLength = 0.02f;
        // Example for a 0.05 segment: points are placed at 0, 0.02 and 0.03, the loop stops at
        // 0.05, and the odd count appends the end. That gives dashes 0 to 0.02 and 0.03 to 0.05.
        float gapLength = 0.01f;
        Vector2 direction = (end - start).normalized;
        float totalDistance = Vector2.Distance(start, end);
        
        List<Vector3> points = new List<Vector3>();
        float accumulatedDistance = 0f;
        bool drawDash = true;
        
        // Alternating dash and gap steps: each dash start adds a point, and each gap start closes
        // the dash. Each pair of points is drawn by its own child line, so the gaps stay empty.
        while (accumulatedDistance < totalDistance)
        {
            float segmentLength = drawDash ? dashLength : gapLength;
            Vector2 segmentStart = start + direction * accumulatedDistance;
            
            if (drawDash)
            {
                points.Add(new Vector3(segmentStart.x, segmentStart.y, 0));
            }
            else if (points.Count > 0)
            {
                // A gap step adds a point only when a dash is open, which ends that dash.
                Vector2 segmentEnd = start + direction * Mathf.Min(accumulatedDistance, totalDistance);
                points.Add(new Vector3(segmentEnd.x, segmentEnd.y, 0));
            }
            
            accumulatedDistance += segmentLength;
            drawDash = !drawDash;
        }
        
        // For a zero-length segment no points are produced, and no dashes are created.
        if (points.Count % 2 == 1)
        {
            // Closes a dash still open when the segment ends. If the segment ends inside a gap,
            // the count is already even and nothing is added.
            points.Add(new Vector3(end.x, end.y, 0));
        }
        // The parent line draws nothing itself; only its child dashes are visible.
        line.positionCount = 0;
        for (int i = 0; i + 1 < points.Count; i += 2)
        {
            GameObject dash = CreateLine(points[i], points[i + 1], color, width, name);
            dash.GetComponent<LineRenderer>().material = dashedMaterial;
            // Parenting means destroying the parent, which is the only object tracked in
            // renderObjects, also destroys every dash.
            dash.transform.SetParent(lineObj.transform, true);
        }
        
        line.useWorldSpace = true;
        line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        line.receiveShadows = false;
        
        return lineObj;
    }
    
    /// <summary>
    /// Clear previously rendered objects
    /// </summary>
    private void ClearRenderObjects()
    {
        foreach (var obj in renderObjects)
        {
            // Skips entries already destroyed elsewhere, which compare equal to null.
            if (obj != null)
            {
                Destroy(obj);
            }
        }
        renderObjects.Clear();
    }
    
    void OnDestroy()
    {
        // Removes the last frame's lines when this component goes away.
        ClearRenderObjects();
    }
    
    /// <summary>
    /// Change color scheme dynamically
    /// </summary>
    public void SetColorScheme(ColorScheme scheme)
    {
        colorScheme = scheme;
        // Lines are rebuilt every frame, so the new colours show from the next Update.
        SetupColorScheme();
    }
    
    public enum ColorScheme
    {
        Scientific,    // Red/Blue/Cyan
        HighContrast,  // Pure red/cyan with white lens
        Colorblind,    // Orange/Blue/Teal (accessible)
        Monochrome     // Grayscale only
    }
}
