/*
 * Draws two graphs for motion with constant acceleration, from the values given to InitValues:
 * velocity v0 + a·t, and the flat acceleration a. Each is sampled every 0.1 from 0 to t and offset
 * from its own graph origin. OnEnable must run first, since it replaces any old children under
 * both origins with fresh lines taken from the prefab's GraphLine.
 */
using System.Collections.Generic;
using UnityEngine;

public class MotionEquation1Controller : MonoBehaviour
{
    public GameObject linePrefab;
    public Transform v0GraphOrigin, aGraphOrigin;
    public Color v0LineColor, aLineColor;

    float t, v0, a;

    GraphLine v0Line, aLine;
    void OnEnable()
    {
        foreach (Transform child in v0GraphOrigin.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in aGraphOrigin.transform)
        {
            Destroy(child.gameObject);
        }
        GameObject v0Temp = Instantiate(linePrefab);
        v0Temp.transform.parent = v0GraphOrigin;
        v0Line = v0Temp.GetComponent<GraphLine>();
        v0Line.SetColor(v0LineColor);

        GameObject aTemp = Instantiate(linePrefab);
        aTemp.transform.parent = aGraphOrigin;
        aLine = aTemp.GetComponent<GraphLine>();
        aLine.SetColor(aLineColor);
    }

    public void V0GraphUpdate()
    {
        List<Vector3> points = new List<Vector3>();

        // With v0 1, a 2 and t 0.2, this samples timer 0, 0.1 and 0.2 at heights 1, 1.2 and 1.4
        // above the origin. A t under 0.1 yields one point, which GraphLine leaves undrawn.
        for (float timer = 0; timer <= t; timer += 0.1f)
        {
            Vector3 temp = new Vector3(
                v0GraphOrigin.position.x + timer,
                v0GraphOrigin.position.y + (v0 + a * timer),
                v0GraphOrigin.position.z);
            points.Add(temp);
        }

        v0Line.UpdatePoints(points);
    }
    public void AGraphUpdate()
    {
        List<Vector3> points = new List<Vector3>();

        for (float timer = 0; timer <= t; timer += 0.1f)
        {
            Vector3 temp = new Vector3(
                aGraphOrigin.position.x + timer,
                aGraphOrigin.position.y + a,
                aGraphOrigin.position.z);
            points.Add(temp);
        }

        aLine.UpdatePoints(points);
    }

    internal void InitValues(float t, float v, float a)
    {
        this.t = t;
        v0 = v;
        this.a = a;

        v0Line.lineRenderer.positionCount = 0;
        aLine.lineRenderer.positionCount = 0;
        
        V0GraphUpdate();
        AGraphUpdate();
    }
}
