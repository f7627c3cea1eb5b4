using UnityEngine;

/// <summary>
/// Draws one zigzag spring per springIndices entry from a fixed bottom to the moving wave contact
/// point.
/// </summary>
public class SpringVisual : MonoBehaviour
{
    [Header("Wave Reference")]
    public TransverseWaveEdge wave; // Reference to wave controller

    [Header("Spring Settings")]
    public float springWidth = 0.2f;      // Horizontal zigzag width
    /// <summary>
    /// Needs at least 2, since t divides by zigZagSegments - 1.
    /// </summary>
    public int zigZagSegments = 12;       // How many points in the spring
    public float springLength = 2f;       // Downward stretch
    public Material springLineMaterial;   // Material for springs

    [Header("Visual Dots")]
    public GameObject contactDotPrefab;   // Optional: Dot to show where spring touches the wave

    LineRenderer[] springLines;           // One LineRenderer per spring
    Transform[] dotMarkers;               // One marker per spring (optional)
    Vector3[] springBottoms;              // Static anchor points for springs

    void Start()
    {
        // Total number of springs
        int count = wave.springIndices.Count;

        // Initialize all arrays
        springLines = new LineRenderer[count];
        dotMarkers = new Transform[count];
        springBottoms = new Vector3[count];

        for (int i = 0; i < count; i++)
        {
            // Create a line for the zigzag spring
            GameObject lineGO = new GameObject("ZigZagSpring_" + i);
            lineGO.transform.parent = transform;
            var line = lineGO.AddComponent<LineRenderer>();

            // Setup visuals
            line.material = springLineMaterial;
            line.startWidth = 0.03f;
            line.endWidth = 0.03f;
            line.useWorldSpace = true;
            line.positionCount = zigZagSegments;
            springLines[i] = line;

            // Get the position where this spring touches the wave
            int springIndex = wave.springIndices[i];
            // Spacing uses waveLength here, while the renderer spaces by renderWidth, so bottoms
            // line up with contacts only when both match.
            float xPos = springIndex * (wave.waveLength / (wave.pointCount - 1));

            // Set the bottom of the spring anchor directly below
            Vector3 localTop = new Vector3(xPos, 0f, 0f);
            // Without an anchor the local point is used as world space; this object's transform is
            // ignored.
            Vector3 worldTop = wave.anchor
                ? wave.anchor.TransformPoint(localTop)
                : localTop;
            // Bottoms are fixed at Start; later wave changes do not move them.
            springBottoms[i] = worldTop + Vector3.down * springLength;

            // Add contact marker dot if assigned
            if (contactDotPrefab)
            {
                GameObject dot = Instantiate(contactDotPrefab, transform);
                dot.name = "SpringDot_" + i;
                dotMarkers[i] = dot.transform;
            }
        }
    }

    void Update()
    {
        for (int i = 0; i < springLines.Length; i++)
        {
            // Skipped until the wave has listed that many contacts, e.g. before its first Update.
            if (i >= wave.SpringAttachmentWorldPositions.Count)
                continue;

            // Get current animated wave contact point (top of spring)
            Vector3 top = wave.SpringAttachmentWorldPositions[i];

            // Fixed bottom position
            Vector3 bottom = springBottoms[i];

            // Calculate spring direction and side axis
            Vector3 dir = (top - bottom).normalized;
            // Perpendicular to the spring in the XY plane, so the zigzag widens sideways.
            Vector3 side = Vector3.Cross(Vector3.forward, dir); // Get horizontal offset direction

            // Reference to this spring’s LineRenderer
            LineRenderer line = springLines[i];

            for (int j = 0; j < zigZagSegments; j++)
            {
                // With 12 segments t steps by 1/11 from bottom (0) to top (1).
                float t = (float)j / (zigZagSegments - 1); // Interpolation factor
                Vector3 point = Vector3.Lerp(bottom, top, t); // Base point

                // Alternate offset from center
                float offset = ((j % 2 == 0 ? -1 : 1)) * springWidth;

                // Tapered effect: middle of the spring has stronger offset
                float taper = 1f - Mathf.Abs((t * 2f) - 1f);
                // Taper is 0 at both ends and 1 at t = 0.5, so the ends meet the anchor and
                // contact exactly.
                Vector3 zigzagOffset = side * offset * taper;

                // Final point with zigzag offset
                line.SetPosition(j, point + zigzagOffset);
            }

            // Update dot marker if one exists
            if (dotMarkers[i])
            {
                dotMarkers[i].position = top;
            }
        }
    }
}
