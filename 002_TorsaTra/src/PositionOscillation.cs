/*
 * Each frame advances the inherited t and places an arrow relative to graphCenter at (a·sin(w·t),
 * a·cos(w·t)), which traces a circle of radius |a|. positionGO follows only that vertical value.
 * The arrow is then turned to point outward, a line joins it to positionGO, the circle is
 * resampled, and a scrolling cosine wave is drawn. GeneratePositionGraph has to run before
 * RenderCircle because RenderCircle offsets the shared points list in place.
 */
using System.Collections.Generic;
using UnityEngine;

public class PositionOscillation : Oscillations
{
    public GameObject arrow;
    public GameObject positionGO;
    public LineRenderer lineRenderer;
    public LineRenderer connectLineRenderer;
    public LineRenderer circleRenderer;
    public LineRenderer waveRenderer;
    public int direction = 1;
    public int displayX = 7;
    int index;
    List<Vector3> points = new List<Vector3>();
    List<Vector3> wavePoints = new List<Vector3>();

    // Start is called before the first frame update
    void Start()
    {

    }
    private void RenderCircle()
    {
        circleRenderer.positionCount = points.Count;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 point = points[i];
            // The offset is written back into points. This is correct only because
            // GeneratePositionGraph refills the list just before; a second call without a refill
            // would shift the circle twice.
            point=new Vector3(point.x+graphCenter.position.x , point.y+graphCenter.position.y,0f);
            points[i] = point;
        }

        // Set the positions of the LineRenderer
        circleRenderer.SetPositions(points.ToArray());
    }

    // Update is called once per frame
    void Update()
    {
        t += Time.deltaTime;
        // GetPosition(0) equals a, so x = a·sin(w·t). Together with y = a·cos(w·t), the arrow
        // stays |a| away from graphCenter.
        float x = GetPosition(0) * Mathf.Sin(w * t);
        arrow.transform.position = new Vector3(graphCenter.position.x + x, graphCenter.position.y + GetPosition(t), arrow.transform.position.z);
        // positionGO gets the raw value, with no graphCenter offset, so its height is measured
        // from world y 0.
        positionGO.transform.position = new Vector3(positionGO.transform.position.x, GetPosition(t), positionGO.transform.position.z);
        // Only the end point of lineRenderer follows the arrow here.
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
        float f = t;
        // The loop samples from t to t+displayX in steps of timeStep and subtracts t, so the curve
        // always starts at local x 0 and appears to scroll. For example, displayX 7 and timeStep
        // 0.1 give about 71 points. A timeStep of zero or less never ends the loop.
        while (f <= displayX + t)
        {
            float x = GetPosition(f);
            wavePoints.Add(new Vector3(f - t, x, 0f));
            f += timeStep;
        }

        waveRenderer.positionCount = wavePoints.Count;
        waveRenderer.SetPositions(wavePoints.ToArray());
    }

    void UpdateConnection()
    {
        // Update the sample points of the connection line
        connectLineRenderer.SetPosition(0, arrow.transform.position);
        connectLineRenderer.SetPosition(1, positionGO.transform.position);
    }

    void RotateArrow()
    {
        Vector3 direction = arrow.transform.position - graphCenter.position;
        // Normalize the direction vector
        direction.Normalize();

        // Point the arrow towards the direction
        arrow.transform.up= direction;
    }

    void GeneratePositionGraph()
    {
        points.Clear();

        float t = 0f;
        // The sample parameter runs from 0 to just under 3π. Once w·3π exceeds 2π, the later
        // points retrace the circle.
        while(t <(Mathf.PI*3))
        {
            float x = GetPosition(0) * Mathf.Sin(w * t);
            float y = GetPosition(t);
            Vector3 sample = new Vector3(x, y, 0f);
            points.Add(sample);
            t += timeStep;
        }
    }

    float GetPosition(float t)
    {
        return a * Mathf.Cos(w * t);
    }
}
