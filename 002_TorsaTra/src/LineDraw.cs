/*
 * Adds the mouse's world position to this object's LineRenderer while the left button is held. A
 * point is added only when the pointer has moved at least thresholdToDraw from the last point and
 * a physics ray under it hits a collider tagged GraphPaper. Each added point raises
 * OnUpdateDistanceAndDisplacement so a listener can read the path length and the straight
 * start-to-end span.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LineDraw : MonoBehaviour
{
    private LineRenderer lineRenderer;
    public float thresholdToDraw;

    private Vector2 previousPosition;

    private Camera mainCamera;
    
    private GameObject graphPlane;
    private float minX, maxX, minY, maxY;
    private Bounds graphPlaneBounds;
    
    public delegate void UpdateDistanceAndDisplacement();

    public event UpdateDistanceAndDisplacement OnUpdateDistanceAndDisplacement;

    public delegate void DrawEnd();

    public event DrawEnd OnDrawEnd;

    public event System.Action<bool> DrawOnGraphPaper;
    
    private void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.positionCount = 0;
        // Starting at the object's own position means the first point needs the pointer at least
        // thresholdToDraw away from it.
        previousPosition = transform.position;
        mainCamera = Camera.main; 
    }

    private void Update()
    {
        if (Input.GetMouseButton(0))
        {
            // Only x and y of the world point are kept for the line. The ray from the same screen
            // point decides whether the point lands on graph paper.
            Vector2 position = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);

            if (Vector2.Distance(position, previousPosition) >= thresholdToDraw)
            {
                if (Physics.Raycast(ray, out RaycastHit hitInfo))
                {
                    if (hitInfo.collider.gameObject.CompareTag("GraphPaper"))
                    {
                        // The count is grown first so the new point is written at the new last
                        // index.
                        lineRenderer.positionCount++;
                        lineRenderer.SetPosition(lineRenderer.positionCount - 1,position);
                        previousPosition = position;
                        OnUpdateDistanceAndDisplacement.Invoke();
                    }
                }
            }
        }
    }

    public float GetDistance()
    {
        float distance = 0f;
        int totalPositions = lineRenderer.positionCount;

        if (totalPositions > 1)
        {
            // Sums the lengths of consecutive segments in xy. For example, points (0,0), (3,4),
            // (3,0) give 5 + 4 = 9.
            for (int i = 1; i < totalPositions; i++)
            {
                distance += Vector2.Distance(lineRenderer.GetPosition(i), lineRenderer.GetPosition(i - 1));
            }
        }

        return distance;
    }

    public float GetDisplacement()
    {
        int totalPositions = lineRenderer.positionCount;
        // Uses only the two ends and ignores the path between them. For the same three points this
        // gives 3.
        return Vector2.Distance(lineRenderer.GetPosition(totalPositions - 1), lineRenderer.GetPosition(0));
    }
    
    public void DrawStraightLineFromStartToEndOverTime()
    {
        StartCoroutine(DrawLineOverTime());
    }

    private IEnumerator DrawLineOverTime()
    {
        yield return new WaitForEndOfFrame();
    }

    public Vector2 GetFirstPosition()
    {
        // A line with exactly one point also yields Vector2.zero, so the start and end of such a
        // line compare equal.
        if (lineRenderer.positionCount >= 2) // Ensure there are at least two points
        {
            return lineRenderer.GetPosition(0);
        }
        return Vector2.zero;
    }

    // Method to get the last position
    public Vector2 GetLastPosition()
    {
        if (lineRenderer.positionCount >= 2) // Ensure there are at least two points
        {
            return lineRenderer.GetPosition(lineRenderer.positionCount - 1);
        }
        return Vector2.zero;
    }
}
