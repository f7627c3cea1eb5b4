/*
 * Draws a two-point line between two objects and refreshes it every frame, so it follows them.
 */
using UnityEngine;

public class DynamicLineRender : MonoBehaviour
{
    public LineRenderer lineRenderer;
    public GameObject startPoint;
    public GameObject endPoint;

    void Start()
    {
        // Without an assigned renderer, one is added with a width of 0.1 and the Sprites/Default
        // shader.
        if (lineRenderer == null)
        {
            lineRenderer = gameObject.AddComponent<LineRenderer>();
            lineRenderer.startWidth = 0.1f;
            lineRenderer.endWidth = 0.1f;
            lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
        }

        lineRenderer.positionCount = 2;
    }

    void Update()
    {
        // Ensure startPoint and endPoint are assigned
        if (startPoint != null && endPoint != null)
        {
            lineRenderer.SetPosition(0, startPoint.transform.position);
            lineRenderer.SetPosition(1, endPoint.transform.position);
        }
        else
        {
            // Logged every frame while either end is missing.
            Debug.LogWarning("StartPoint or EndPoint is not assigned!");
        }
    }
}
