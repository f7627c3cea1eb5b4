/*
 * Each frame advances the inherited t and places an arrow relative to graphCenter at
 * (a·w·cos(w·t), −w·a·sin(w·t)), which traces a circle of radius |a·w|. positionGO follows the
 * velocity value alone. The arrow is turned outward, linked to positionGO by a line, the circle is
 * resampled, and a scrolling velocity wave is drawn. GeneratePositionGraph has to run before
 * RenderCircle because RenderCircle offsets the shared points list in place.
 */
using System.Collections.Generic;
using UnityEngine;

public class VelocityOscillation : Oscillations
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
            // The offset is stored back into points, which is correct only because
            // GeneratePositionGraph has just rebuilt the list.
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
        // With a 1 and w 2 the radius is 2. At t 0 the arrow sits 2 to the right of graphCenter
        // and the velocity is 0.
        float x = a * w * Mathf.Cos(w * t);
        arrow.transform.position = new Vector3(graphCenter.position.x + x, graphCenter.position.y + GetVelocity(t), arrow.transform.position.z);
        // positionGO's y is the raw velocity, with no graphCenter offset.
        positionGO.transform.position = new Vector3(positionGO.transform.position.x, GetVelocity(t), positionGO.transform.position.z);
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
        // The loop samples velocity from t to t+displayX and shifts it so the curve starts at
        // local x 0. A timeStep of zero or less never ends the loop.
        while (f <= displayX + t)
        {
            float x = GetVelocity(f);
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
        // The parameter stops just under 3π, so with w 1 the samples cover one and a half turns
        // and the second half overlaps the first.
        while(t <(Mathf.PI*3))
        {
            float x = a *w *Mathf.Cos(w * t);
            float y = GetVelocity(t);
            Vector3 sample = new Vector3(x, y, 0f);
            points.Add(sample);
            t += timeStep;
        }
    }

    float GetVelocity(float t)
    {
        return (-w * a*Mathf.Sin(w * t));
    }
}
