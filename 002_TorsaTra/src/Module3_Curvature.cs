using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Module 3: Spherical Mirrors and Focal Length
/// Illustrates the relationship between the spherical curvature radius R and focal length f (f = R/2).
/// Demonstrates how parallel rays converge at the principal focus.
/// </summary>
public class Module3_Curvature : MonoBehaviour
{
    public LineRenderer mirrorCurve; // Points array for drawing the mirror curve
    public Transform focusPoint;     // Marker for the focal point (Focus)
    public Transform centerPoint;    // Marker for the center of curvature (Center)
    public LineRenderer[] parallelRays; // Parallel ray lines

    [Header("--- UI ---")]
    public Slider sliderRadius;
    public TMP_Dropdown typeDropdown;
    public TextMeshProUGUI mathText;
    void Start()
    {
        // Add event listeners to update optics geometry when UI input changes
        sliderRadius.onValueChanged.AddListener((v) => { UpdateOptics(); });
        typeDropdown.onValueChanged.AddListener((v) => { UpdateOptics(); });

        UpdateOptics();
    }

    void UpdateOptics()
    {
        float R = sliderRadius.value;
        // Dropdown index 0 is concave; any other index is treated as convex.
        bool isConcave = (typeDropdown.value == 0);
        float f = R / 2f; // Calculate focal length

        // 1. Draw the mirror arc curve
        DrawArc(R, isConcave);

        // 2. Update F(Focus) and C(Center) marker positions
        float dir = isConcave ? -1f : 1f;
        // Concave puts C and F on the left (negative x) and convex on the right; each is at R and
        // R/2.
        centerPoint.localPosition = new Vector3(dir * R, 0, 0);
        focusPoint.localPosition = new Vector3(dir * f, 0, 0);

        // 3. Reconfigure parallel ray paths for ray tracing validation
        foreach (var ray in parallelRays)
        {
            float yOffset = ray.transform.localPosition.y;

            // Define incident ray source location (far from the mirrors on the left)
            Vector3 start = new Vector3(-10, yOffset, 0);
            
            // Incident point on the vertical axis (mirror vertex)
            Vector3 hitPoint = new Vector3(0, yOffset, 0);

            // Reflection logic:
            // Concave mirror reflects parallel rays toward the focal point F.
            // Convex mirror reflects parallel rays away from the focal point F.
            Vector3 reflectDir = (focusPoint.position - hitPoint).normalized;
            if (!isConcave)
            {
                // Rays diverge from the focal point (virtual focal point appears behind the mirror)
                reflectDir = (hitPoint - focusPoint.position).normalized;
            }

            // Update the ray line vertices
            ray.SetPosition(0, start);
            ray.SetPosition(1, hitPoint);
            // The reflected segment is drawn at a fixed length of 10.
            ray.SetPosition(2, hitPoint + reflectDir * 10f); // Project line outwards
        }

        // 4. Update the interactive math formula label
        mathText.text = $"Radius (R) = {R:F1}cm\nFocus (f) = R / 2 = {f:F2}cm";
    }

    /// <summary>
    /// Draws an arc of radius R through the vertex at the origin.
    /// </summary>
    void DrawArc(float R, bool concave)
    {
        int segments = 20;
        mirrorCurve.positionCount = segments + 1;
        
        // Define a reasonable mirror aperture angle (60 degrees total)
        float aperture = 30f; 
        
        for (int i = 0; i <= segments; i++)
        {
            float t = (float)i / segments;
            float angle = Mathf.Lerp(-aperture, aperture, t) * Mathf.Deg2Rad;
            
            // Calculate arc coordinates along vertex (0,0) with curvature center at (-R,0) or (R,0)
            float x = Mathf.Cos(angle) * R - R; 
            if (!concave) x = -x; // Adjust X-coordinate for convex mirrors

            float y = Mathf.Sin(angle) * R;

            mirrorCurve.SetPosition(i, new Vector3(x, y, 0));
        }
    }
}
