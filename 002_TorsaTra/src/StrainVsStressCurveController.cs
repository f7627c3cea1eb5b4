/*
 * Keeps a stress–strain polyline. OnEnable creates the hidden graph once, with initPosition as its
 * first point. UpdateGraphLine adds or drops the last point and pushes the list to the GraphLine.
 * ShowGraph and HideGraph toggle its visibility.
 */
using System.Collections.Generic;
using UnityEngine;

public class StrainVsStressCurveController : MonoBehaviour
{
    private List<Vector3> graphPoints = new List<Vector3>();
    public GameObject graphLineGO;
    private GraphLine graphLine;
    public Transform initPosition;
    private GameObject graph;

    private void OnEnable()
    {
        // The graph is made once, so showing it again keeps the curve of the weights still hanging.
        if (graph != null)
            return;
        graph = Instantiate(graphLineGO, transform);
        graphLine = graph.GetComponent<GraphLine>();
        graphLine.lineRenderer.positionCount = 1;
        graphPoints.Add(initPosition.position);
        graph.SetActive(false);
    }

    public void UpdateGraphLine(int strain, int stress, int direction)
    {
        if (direction == 1)
        {
            // strain / 5 and stress / 5 are integer divisions, so strain 7 and stress 12 add a
            // point 1 and 2 units from initPosition.
            Vector3 graphPoint =
                new Vector3(initPosition.position.x + strain / 5, initPosition.position.y + stress / 5,
                    initPosition.position.z);
            graphPoints.Add(graphPoint);
        }
        else
        {
            // Any direction other than 1 removes the last point. With only the start point left it
            // removes that too, and an empty list throws.
            graphPoints.RemoveAt(graphPoints.Count - 1);
        }

        graphLine.UpdatePoints(graphPoints);
    }

    public void ShowGraph()
    {
        graph.SetActive(true);
    }

    internal void HideGraph()
    {
        if (graph == null)
            return;
        graph.SetActive(false);
    }
}
