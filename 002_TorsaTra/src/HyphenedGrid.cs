/*
 * Builds one continuous polyline covering a grid around origin. It is built once in Start, so
 * later changes to the fields or to origin are not redrawn. Because a LineRenderer joins
 * consecutive points, the columns alternate direction and the rows alternate side, so each segment
 * begins near where the previous one ended.
 */
using System.Collections.Generic;
using UnityEngine;

public class HyphenedGrid : MonoBehaviour
{
    public int xMax = 5;
    public int yMax = 1;
    public int yMin = -1;
    public int xMin = 0;
    public int xSpacing = 1;
    public int ySpacing = 1;
    public LineRenderer lineRenderer;
    public Transform origin;
    private List<Vector3> points = new List<Vector3>();

    void Start()
    {
        GenerateGrid();
    }

    private void GenerateGrid()
    {
        points.Clear();
        // u picks whether a column runs bottom-to-top or top-to-bottom. With the defaults, the six
        // columns and three rows give 18 points. xSpacing and ySpacing must be positive or the
        // loops never end.
        int u = 1;
        //draw vertical lines
        for (int x = xMin; x <= xMax; x += xSpacing)
        {
            points.Add(new Vector3(origin.position.x + x, origin.position.y + (u > 0 ? yMin : yMax), 0));
            points.Add(new Vector3(origin.position.x + x, origin.position.y + (u > 0 ? yMax : yMin), 0));
            u = -u;
        }

        u = 1;
        // draw horizontal lines
        for (int y = yMax; y >= yMin; y -= ySpacing)
        {
            points.Add(new Vector3(origin.position.x + (u > 0 ? xMax : xMin), origin.position.y + y, 0));
            points.Add(new Vector3(origin.position.x + (u > 0 ? xMin : xMax), origin.position.y + y, 0));
            // Flipping u swaps which X extent each row starts from, so the next row begins
            // where this one ended.
            u = -u;
        }

        lineRenderer.positionCount = points.Count;
        lineRenderer.SetPositions(points.ToArray());
    }
}
