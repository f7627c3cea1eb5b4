/*
 * Keeps the first point of a line renderer locked horizontally to a lid at a fixed offset and
 * rebuilds an edge collider from the line every frame. It also plays or resets a pressure
 * animation. The offset is measured once in Start, so the lid and line must already be in place by
 * then.
 */
using System.Collections.Generic;
using UnityEngine;

public class LidController : MonoBehaviour
{
    public DragPositionControl positionControl;
    public LineRenderer lineRenderer;
    float handleToLidOffset;
    public GameObject lid;
    private EdgeCollider2D edgeCollider;
    private Animator applyPressureAnimator;

    private void Awake()
    {
        applyPressureAnimator = GetComponent<Animator>();
        applyPressureAnimator.StopPlayback();
    }

    private void Start()
    {
        edgeCollider = GetComponent<EdgeCollider2D>();

        // get handleToLidOffset
        handleToLidOffset = lineRenderer.GetPosition(0).x - lid.transform.position.x;
    }

    private void OnHandlePositionUpdate(Vector3 vector)
    {
        // Maintain the offset
        Vector3 linePos0 = lineRenderer.GetPosition(0);
        lineRenderer.SetPosition(0, new Vector3(lid.transform.position.x + handleToLidOffset, linePos0.y, linePos0.z));
    }

    private void Update()
    {
        // Maintain the offset
        Vector3 linePos0 = lineRenderer.GetPosition(0);
        // Only x follows the lid, while y and z of point 0 stay as they are; a lid at 2 with an
        // offset of -0.5 puts the point at x 1.5.
        lineRenderer.SetPosition(0, new Vector3(lid.transform.position.x + handleToLidOffset, linePos0.y, linePos0.z));

        SetEdgeCollider();
    }

    void SetEdgeCollider()
    {
        List<Vector2> edges = new List<Vector2>();

        // Copies every line point in order and drops z, so the collider edge matches the line each
        // frame.
        for (int point = 0; point < lineRenderer.positionCount; point++)
        {
            Vector3 lineRendererPoint = lineRenderer.GetPosition(point);
            edges.Add(new Vector2(lineRendererPoint.x, lineRendererPoint.y));
        }

        edgeCollider.SetPoints(edges);
    }

    public void ApplyPressure(float pressure)
    {
        applyPressureAnimator.SetTrigger("Pressure");
    }


    public void ResetAnimation()
    {
        // Rebind returns the animator to its default state, and Update(0) applies that state at
        // once.
        applyPressureAnimator.Rebind();
        applyPressureAnimator.Update(0);
    }
}
