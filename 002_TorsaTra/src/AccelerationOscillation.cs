/*
 * Animates a point that tracks an oscillation's acceleration. Each frame, Update advances the
 * inherited time t and places the arrow at graphCenter offset by (GetAcceleration(0)·sin(wt),
 * GetAcceleration(t)). It also sets positionGO's y to the acceleration, then redraws the arrow
 * line, the connector, a parametric curve and a scrolling wave. GeneratePositionGraph must run
 * before RenderCircle each frame, because RenderCircle shifts the points by graphCenter in place;
 * without the rebuild, the offset would be added again every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class AccelerationOscillation : Oscillations
{
    public GameObject arrow;
    public GameObject positionGO;
    public LineRenderer lineRenderer;
    public LineRenderer connectLineRenderer;
    public LineRenderer circleRenderer;
    public LineRenderer waveRenderer;
    public int direction = 1;
    private List<Vector3> points = new List<Vector3>();
    private List<Vector3> wavePoints = new List<Vector3>();
    private int index;
    public int displayX = 7;

    void Start()
    {
    }

    private void RenderCircle()
    {
        circleRenderer.positionCount = points.Count;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 point = points[i];
            point = new Vector3(point.x + graphCenter.position.x,
                point.y + graphCenter.position.y, 0);
            points[i] = point;
        }

        circleRenderer.SetPositions(points.ToArray());
    }


    void Update()
    {
        t += Time.deltaTime;

        // Compute new position
        float x = (GetAcceleration(0)) * Mathf.Sin(w * t);
        arrow.transform.position = new Vector3(graphCenter.position.x + x,
            graphCenter.position.y + GetAcceleration(t), arrow.transform.position.z);

        x = (GetAcceleration(t));
        positionGO.transform.position = new Vector3(positionGO.transform.position.x, x, positionGO.transform.position.z);

        lineRenderer.SetPosition(1, arrow.transform.position);
        RotateArrow();
        UpdateConnection();
        GeneratePositionGraph();
        RenderCircle();
        RenderWave(t);
    }

    private void RenderWave(float t)
    {
        wavePoints.Clear();
        float t0 = t;

        // Samples the acceleration over the next displayX seconds and plots it with x starting at
        // 0, so the curve scrolls as t grows. timeStep must be positive or this loop never ends.
        while (t0 <= displayX + t)
        {
            float position = GetAcceleration(t0);
            wavePoints.Add(new Vector3(t0 - t, position, 0));

            t0 += timeStep;
        }

        waveRenderer.positionCount = wavePoints.Count;
        waveRenderer.SetPositions(wavePoints.ToArray());
    }

    private void UpdateConnection()
    {
        connectLineRenderer.SetPosition(0, arrow.transform.position);
        connectLineRenderer.SetPosition(1, positionGO.transform.position);
    }

    private void RotateArrow()
    {
        Vector3 direction = (arrow.transform.position - graphCenter.position);
        direction.Normalize();
        arrow.transform.up = direction;
    }

    void GeneratePositionGraph()
    {
        points.Clear();
        float t = 0;

        // Builds the curve in graph-local coordinates for t from 0 to 3π; RenderCircle adds the
        // graphCenter offset afterwards.
        while (t < 3 * Mathf.PI)
        {
            float x = (GetAcceleration(0)) * Mathf.Sin(w * t);
            float y = (GetAcceleration(t));
            Vector3 point = new Vector3(x, y, 0);
            points.Add(point);

            t += timeStep;
        }
    }

    float GetAcceleration(float t)
    {
        // This is a·w²·cos(wt), negated. With a = 1 and w = 2, t = 0 gives −4, which is also the
        // horizontal reach of the arrow and the curve.
        return -w * w * a * Mathf.Cos(w * t);
    }
}
