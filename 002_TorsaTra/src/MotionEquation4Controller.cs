/*
 * Draws acceleration, a velocity-squared curve and position against time for motion with constant
 * acceleration. Position uses x0 + v0·t + ½·a·t². The v0 graph plots v0² + 2·a·Δx, with Δx taken
 * as that position minus x0, so it shows the square of the velocity rather than the velocity.
 * OnEnable rebuilds the three GraphLine children and has to precede InitValues, which stores the
 * inputs, clears the renderers and redraws every graph.
 */
using System.Collections.Generic;
using UnityEngine;

public class MotionEquation4Controller : MonoBehaviour
{

    public GameObject graphLinePrefab;
    public Transform v0GraphOrigin;
    public Transform x0GraphOrigin;
    public Transform aGraphOrigin;
    public Color v0LineColor;
    public Color x0LineColor;
    public Color aLineColor;

    private float t = 0;
    private float v0 = 0;
    private float x0 = 0;
    private float a = 0;

    private GraphLine v0Line;
    private GraphLine x0Line;
    private GraphLine aLine;

    private void OnEnable()
    {
        foreach (Transform a in v0GraphOrigin.transform)
        {
            Destroy(a.gameObject);
        }
        foreach (Transform a in aGraphOrigin.transform)
        {
            Destroy(a.gameObject);
        }
        foreach (Transform a in x0GraphOrigin.transform)
        {
            Destroy(a.gameObject);
        }


        GameObject v0LineGameObject = Instantiate(graphLinePrefab);
        v0LineGameObject.transform.parent = v0GraphOrigin;
        v0Line = v0LineGameObject.GetComponent<GraphLine>();
        v0Line.SetColor(v0LineColor);

        GameObject x0LineGameObject = Instantiate(graphLinePrefab);
        x0LineGameObject.transform.parent = x0GraphOrigin;
        x0Line = x0LineGameObject.GetComponent<GraphLine>();
        x0Line.SetColor(x0LineColor);

        GameObject aLineGameObject = Instantiate(graphLinePrefab);
        aLineGameObject.transform.parent = aGraphOrigin;
        aLine = aLineGameObject.GetComponent<GraphLine>();
        aLine.SetColor(aLineColor);
    }

    public void V0GraphUpdate()
    {

        List<Vector3> pointList = new List<Vector3>();

        for (float x = 0; x <= t; x += 0.1f)
        {
            Vector3 point;
            // The inner bracket rebuilds the position from the position formula and then subtracts
            // x0 again to get the displacement. With v0 = 1 and a = 2 at x = 1, the displacement
            // is 2, giving 1 + 2·2·2 = 9, which is (1 + 2·1)².
            point = new Vector3(v0GraphOrigin.position.x + x, v0GraphOrigin.position.y + (v0*v0 + 2 * a * (x0 + v0 * x + 1f / 2f * a * x * x - x0)), v0GraphOrigin.position.z);
            pointList.Add(point);
        }

        v0Line.UpdatePoints(pointList);


    }

    public void AGraphUpdate()
    {

        List<Vector3> pointList = new List<Vector3>();

        for (float x = 0; x <= t; x += 0.1f)
        {
            Vector3 point;
            // Acceleration is constant, so each sample keeps the same height a above the origin
            // and only its horizontal offset grows.
            point = new Vector3(aGraphOrigin.position.x + x, aGraphOrigin.position.y + a, aGraphOrigin.position.z);
            pointList.Add(point);
        }

        aLine.UpdatePoints(pointList);

    }

    public void XGraphUpdate()
    {

        List<Vector3> pointList = new List<Vector3>();

        for (float x = 0; x <= t; x += 0.1f)
        {
            Vector3 point;
            point = new Vector3(x0GraphOrigin.position.x + x, x0GraphOrigin.position.y + (x0 + v0 * x + 1f / 2f * a * x * x), x0GraphOrigin.position.z);
            pointList.Add(point);
        }

        x0Line.UpdatePoints(pointList);

    }

    internal void InitValues(float t, float v0, float x0, float a)
    {
        this.t = t;
        this.v0 = v0;
        this.x0 = x0;
        this.a = a;

        // Zeroing the position counts drops every old point before the three graphs are resampled
        // from the new values.
        aLine.lineRenderer.positionCount = 0;
        v0Line.lineRenderer.positionCount = 0;
        x0Line.lineRenderer.positionCount = 0;

        AGraphUpdate();
        V0GraphUpdate();
        XGraphUpdate();
    }
}
