/*
 * Keeps a box outline, its lid and a width readout in step with a draggable left wall. Start
 * caches this object's LineRenderer and EdgeCollider2D and subscribes to the handle. Each handle
 * update moves outline point 3, the lid's end point and its drag limit, and the width arrow and
 * label. Update clamps the lid and rebuilds the collider every frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class VolumeController : MonoBehaviour
{
    LineRenderer boxLineRenderer;
    public VolumeHandle volumeHandle;

    public LineRenderer lidLineRenderer;
    public GameObject lid;
    public float lidToLeftSideOffset = 0.5f;

    public GameObject leftSide;

    EdgeCollider2D edgeCollider;

    public GameObject leftArrow;
    public GameObject rightArrow;
    public LineRenderer widthLineRenderer;

    public TextMeshPro widthText;

    void Start()
    {
        boxLineRenderer = GetComponent<LineRenderer>();
        volumeHandle.OnUpdateLeftHandle += OnHandleUpdate;
        edgeCollider = GetComponent<EdgeCollider2D>();
    }

    void OnHandleUpdate(Vector3 vector)
    {
        UpdateLeftSide(vector);
        UpdateLid(vector);

        UpdateWidth(vector);
    }

    void UpdateWidth(Vector3 vector)
    {
        leftArrow.transform.position = new Vector3(vector.x, leftArrow.transform.position.y, leftArrow.transform.position.z);
        widthLineRenderer.SetPosition(1, leftArrow.transform.position);

        // Width is the 3D distance between the two arrows, so arrows at x -2 and x 3 at the same
        // height read "5.00nm".
        widthText.text = string.Format("{0:F2}nm", Vector3.Distance(leftArrow.transform.position, rightArrow.transform.position));
    }

    void UpdateLid(Vector3 vector)
    {
        // The lid's drag minimum follows the wall, leaving a gap of lidToLeftSideOffset.
        lid.GetComponent<DragPositionControl>().dragOffsetMin.x = leftSide.transform.position.x + lidToLeftSideOffset;

        Vector3 p = lidLineRenderer.GetPosition(1);
        lidLineRenderer.SetPosition(1, new Vector3(vector.x, p.y, p.z));
    }

    void UpdateLeftSide(Vector3 vector)
    {
        Vector3 p = boxLineRenderer.GetPosition(3);
        // Point 3 of the box outline is the one that follows the wall, so the outline needs at
        // least four points.
        boxLineRenderer.SetPosition(3, new Vector3(vector.x, p.y, p.z));
    }

    void Update()
    {
        // Holds the lid's X between the wall plus the offset and 10, whatever the drag did this
        // frame.
        float clampedPos = Mathf.Clamp(lid.transform.position.x, leftSide.transform.position.x + lidToLeftSideOffset, 10);
        lid.transform.position = new Vector3(clampedPos, lid.transform.position.y, lid.transform.position.z);

        SetEdgeCollider();
    }

    void SetEdgeCollider()
    {
        // Copies the X and Y of every outline point, dropping Z, so the collider matches the drawn
        // box after each handle move.
        List<Vector2> edges = new List<Vector2>();

        for (int point = 0; point < boxLineRenderer.positionCount; point++)
        {
            Vector3 lineRendererPoint = boxLineRenderer.GetPosition(point);
            edges.Add(new Vector2(lineRendererPoint.x, lineRendererPoint.y));
        }

        edgeCollider.SetPoints(edges);
    }
}
