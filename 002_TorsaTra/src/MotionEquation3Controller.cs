/*
 * Graphs motion under constant acceleration against time for given t, v0, x0 and a: acceleration
 * and starting velocity are each drawn as flat lines, while position follows x0 + v0·t + ½·a·t².
 * OnEnable replaces whatever sits under the three graph origins with new GraphLine instances. It
 * has to run before InitValues, which saves the inputs, zeroes every line renderer's position
 * count and then redraws the graphs in the order a, v0, x.
 */
using System.Collections.Generic;
using UnityEngine;

public class MotionEquation3Controller : MonoBehaviour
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

        // Samples run from 0 in 0.1 steps while not past t, so a negative t yields an empty list,
        // and accumulated float rounding can leave the last sample just short of t.
        for (float x = 0; x <= t; x += 0.1f)
        {
            Vector3 point;
            point = new Vector3(v0GraphOrigin.position.x + x, v0GraphOrigin.position.y + v0, v0GraphOrigin.position.z);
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
            Vector3 point;
            // 1f / 2f keeps the half a float; written as 1 / 2 it would be integer division and
            // zero. With x0 = 1, v0 = 2 and a = 4 at x = 0.5, the height is 1 + 1 + 0.5 = 2.5.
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

        aLine.lineRenderer.positionCount = 0;
        v0Line.lineRenderer.positionCount = 0;
        x0Line.lineRenderer.positionCount = 0;

        AGraphUpdate();
        V0GraphUpdate();
        XGraphUpdate();
    }
}
