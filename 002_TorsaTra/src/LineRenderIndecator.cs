/*
 * Keeps a two-point LineRenderer on this object stretched between two transforms each frame. While
 * either end is unassigned, the last drawn positions stay in place.
 */
using UnityEngine;

public class LineRenderIndecator : MonoBehaviour
{
    public Transform startPoint;
    public Transform endPoint;

    public float lineWidth = 0.1f;

    LineRenderer lineRenderer;

    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.positionCount = 2;
    }

    void Update()
    {
        if (startPoint != null && endPoint != null)
        {
            lineRenderer.SetPosition(0, startPoint.position);
            lineRenderer.SetPosition(1, endPoint.position);
        }
    }
}
