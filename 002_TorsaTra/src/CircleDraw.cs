using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class CircleDraw : MonoBehaviour
{
    // LineRenderer component reference
    public LineRenderer lineRenderer;
    public float radius = 1f;
    public int segments = 50;  // Number of segments to draw the circle
    

    private void OnEnable()
    {
        lineRenderer = GetComponent<LineRenderer>();  // Ensure reference is set before drawing
    }

    void Start()
    {
        DrawCircle();
    }

    // Method to draw a circle using the LineRenderer
    void DrawCircle()
    {
        // One extra point repeats the first so the loop closes; 50 segments give 51 positions.
        lineRenderer.positionCount = segments + 1;  // Set the number of positions
        float angleStep = 2 * Mathf.PI / segments;   // Calculate step for each segment

        for (int i = 0; i <= segments; i++)
        {
            float angle = i * angleStep;              // Calculate angle for each position
            float x = radius * Mathf.Cos(angle);      // X-coordinate
            float z = radius * Mathf.Sin(angle);      // Z-coordinate

            // Set the position of each point in the LineRenderer
            lineRenderer.SetPosition(i, new Vector3(x, 0, z));
        }
    }

    // Called in the editor when a value is changed in the inspector (optional)
    void OnValidate()
    {
        // The guard avoids dividing by zero segments and a missing renderer when the inspector
        // changes.
        if (lineRenderer != null && segments > 0)
        {
            DrawCircle();
        }
    }
}
