using UnityEngine;
using Unity.Cinemachine;

/// <summary>
/// Draws a two-point line between startPoint and endPoint, widened with distance to the camera so
/// it keeps a steady on-screen thickness.
/// </summary>
public class Linerender3d : MonoBehaviour
{
    public Transform startPoint;   // Assign Start Point in Inspector
    public Transform endPoint;     // Assign End Point in Inspector
    public float lineWidth = 0.05f; // Line thickness (World Space)
    public CinemachineCamera mainCamera;//Main Camera Steere Position(use for no elator value)
    private LineRenderer lineRenderer;

    void Start()
    {
        // Get or Add LineRenderer
        lineRenderer = GetComponent<LineRenderer>();
        if (lineRenderer == null)
        {
            lineRenderer = gameObject.AddComponent<LineRenderer>();
        }

        // Configure LineRenderer
        lineRenderer.positionCount = 2; // Only Start and End Points
        lineRenderer.useWorldSpace = true; // World Space for positioning
        lineRenderer.material = new Material(Shader.Find("Sprites/Default")); // Default Line Material
        lineRenderer.startColor = Color.white;
        lineRenderer.endColor = Color.white;
    }

    void Update()
    {
        // Update Line Position dynamically
        lineRenderer.SetPosition(0, startPoint.position);
        lineRenderer.SetPosition(1, endPoint.position);
        // Keep World Space Line Width (No Perspective Scaling)
        float distance = Vector3.Distance(startPoint.position, mainCamera.transform.position);
        lineRenderer.startWidth = lineWidth * distance * 0.1f;
        lineRenderer.endWidth = lineWidth * distance * 0.1f;
    }
}
