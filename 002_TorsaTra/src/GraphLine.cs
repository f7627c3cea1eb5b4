/*
 * Wraps a LineRenderer on the same object, coloring its material and redrawing it from a point
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

public class GraphLine : MonoBehaviour
{
    public float lineWidth;
    public Color lineColor;

    public LineRenderer lineRenderer;

    void OnEnable()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.material.color = lineColor;
    }

    public void SetColor(Color color)
    {
        lineRenderer.material.color = color;
    }

    public void UpdatePoints(List<Vector3> points)
    {
        lineRenderer.positionCount = 0;

        // With fewer than two points the line stays empty, because the count was already reset to
        // 0.
        if (points.Count < 2) return;

        for (int i = 0; i < points.Count; i++)
        {
            lineRenderer.positionCount++;
            lineRenderer.SetPosition(i, points[i]);
        }
    }
}
