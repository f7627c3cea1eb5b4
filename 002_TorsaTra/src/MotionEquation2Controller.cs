/*
 * Draws three time graphs for motion with constant acceleration: acceleration as a flat line at a,
 * velocity as v0 + a·t, and position as x0 plus the mean of start and current velocity times
 * elapsed time. OnEnable builds one fresh GraphLine per graph and must run before InitValues.
 * InitValues stores t, v0, x0 and a, empties the three line renderers and redraws all graphs. The
 * update methods share those four fields, sample from 0 to t in 0.1 steps, and offset every point
 * from its origin's world position.
 */
using System.Collections.Generic;
using UnityEngine;

    public class MotionEquation2Controller : MonoBehaviour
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
        // Clearing old children first keeps a re-enabled component from stacking a second set of
        // lines under each origin.
        foreach(Transform a in v0GraphOrigin.transform)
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
                // The horizontal offset is the sample time and the vertical offset is the
                // velocity; with v0 = 2 and a = 3, the sample at 0.5 sits 3.5 above the origin.
                point = new Vector3(v0GraphOrigin.position.x + x, v0GraphOrigin.position.y + (v0 + a * x), v0GraphOrigin.position.z);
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
            // Mean of starting and current velocity; for v0 = 2 and a = 4 at x = 1 it is (2 + 6) /
            // 2 = 4, so the point sits at height x0 + 4.
            float v = (v0 + (v0 + a * x)) / 2;
            Vector3 point;
            point = new Vector3(x0GraphOrigin.position.x + x, x0GraphOrigin.position.y + (x0 + v * x), x0GraphOrigin.position.z);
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

        aLine.lineRenderer.positionCount = 0;
        v0Line.lineRenderer.positionCount = 0;
        x0Line.lineRenderer.positionCount = 0;

        AGraphUpdate();
        V0GraphUpdate();
        XGraphUpdate();
    }
}
