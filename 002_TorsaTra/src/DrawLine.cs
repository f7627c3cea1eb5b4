/*
 * While the left mouse button is held, adds the cursor's world position to the attached
 * LineRenderer whenever it is more than thresholdToDraw from the last added point, so the line
 * grows as a freehand stroke.
 */
using UI;
using UnityEngine;
using UnityEngine.U2D;
using Script.Audio;


public class DrawLine : MonoBehaviour
{
    public float thresholdToDraw = .1f;
    LineRenderer lineRenderer;
    Vector2 previousPosition;
    private Camera mainCamera;

    // Start is called before the first frame update
    void Start()
    {
        mainCamera=Camera.main;

        lineRenderer = GetComponent<LineRenderer>();
        // The first point is added only once the cursor is past the threshold from this object's
        // position.
        previousPosition = transform.position;

    }
    private void Update()
    {
        if (Input.GetMouseButton(0))
        {
            Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if (Vector2.Distance(mousePos, previousPosition) > thresholdToDraw)
            {
                // With the default 0.1, a cursor 0.05 units from the last point adds nothing.
                lineRenderer.positionCount++;
                lineRenderer.SetPosition(lineRenderer.positionCount - 1, mousePos);
                previousPosition = mousePos;
            }
        }
    }

    private void UpdateLine()
    {
        Vector2 mousePos = (Vector2)mainCamera.ScreenToWorldPoint(Input.mousePosition);

        if (Vector2.Distance(mousePos, previousPosition) > thresholdToDraw)
        {
            lineRenderer.positionCount++;
            lineRenderer.SetPosition(lineRenderer.positionCount - 1, mousePos);
            previousPosition = mousePos;
        }
    }

    public float GetDistance()
    {
        return 0f;
    }
}
