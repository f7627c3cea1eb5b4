using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Module 2: Laws of Reflection
/// Visualizes how the reflection angle equals the incident angle for a light ray on a flat surface.
/// </summary>
public class Module2_Reflection : MonoBehaviour
{
    public Transform mirrorSurface; // The horizontal mirror surface
    public Transform laserOrigin;   // The origin of the laser source
    public LineRenderer laserLine;  // Visual line for the laser 
    public LineRenderer normalLine; // Visual line for the normal vector

    [Header("--- UI ---")]
    public Slider angleSlider;
    public TextMeshProUGUI angleText; // Displays the current angle values
    void Start()
    {
        // The slider value is ignored here; UpdateLaser reads it again itself.
        angleSlider.onValueChanged.AddListener((v) => { UpdateLaser(); });
        UpdateLaser();
    }

    void UpdateLaser()
    {
        // --- Angle Calculations ---
        float angleInDegrees = angleSlider.value;
        
        // --- Laser Visualization ---

        // Rotate the origin (pen + laser line) to match the angle from the slider
        laserOrigin.rotation = Quaternion.Euler(0, 0, angleInDegrees);
        
        Vector3 mirrorPos = mirrorSurface.position;

        // Calculate incident ray start point: from mirror position, move 5 units outwards in direction that the origin is pointing.
        Vector3 p1 = mirrorPos + (Quaternion.Euler(0, 0, angleInDegrees) * Vector3.up) * 5f;
        
        // Calculate the reflected ray direction:
        // Reflecting the incident ray over the normal (Y-axis) means negating the X-coordinate.
        // We can do this by rotating the vector upward (parallel to the normal) by the opposing angle (-angleInDegrees).
        Vector3 reflectedLocal = Quaternion.Euler(0, 0, -angleInDegrees) * Vector3.up;
        // Rotating up by -θ mirrors the incident direction (rotated by +θ) about the vertical
        // normal, so the angles of incidence and reflection stay equal.
        Vector3 p3 = mirrorPos + reflectedLocal * 5f;

        // Set line points: Incident start -> Mirror point -> Reflected end
        laserLine.SetPosition(0, p1);
        laserLine.SetPosition(1, mirrorPos);
        laserLine.SetPosition(2, p3);

        // --- UI Update ---
        angleText.text = $"Angle i = {angleInDegrees:F1}°\nAngle r = {angleInDegrees:F1}°\n(Law: i = r)";
    }
}
