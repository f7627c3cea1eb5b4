/*
 * Draws a flat ring of the given radius around center's world position with the attached
 * LineRenderer, once on enable and again each time SetRadius stores a new radius.
 */
using UnityEngine;
using System;

public class PhysicsCircle : MonoBehaviour
{
    private LineRenderer lineRenderer;
    public Transform center;

    [Range(5, 15)]
    public float radius = 10f;
    public Color color = Color.white;
    public int segments = 100; // Number of segments to approximate the circle

    void OnEnable()
    {
        lineRenderer = GetComponent<LineRenderer>();
        DrawCircleInWorldSpace(radius);
    }

    void DrawCircleInWorldSpace(float radius)
    {
        // One extra point is made so the last one, at angle 2π, lands on the first and closes the
        // ring; with 100 segments, i = 25 gives angle π/2 and the point (0, 0, radius) from
        // center.
        Vector3[] points = new Vector3[segments + 1];
        lineRenderer.positionCount = points.Length;

        for (int i = 0; i < segments + 1; i++)
        {
            float angle = 2 * Mathf.PI * i / segments;
            points[i] = new Vector3(Mathf.Cos(angle) * radius, 0, Mathf.Sin(angle) * radius) + center.position; // Y is 0 for a horizontal circle
        }

        lineRenderer.SetPositions(points);
    }

    public void SetRadius(float radius)
    {
        this.radius = radius;
        DrawCircleInWorldSpace(radius);
    }
}
