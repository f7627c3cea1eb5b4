/*
 * Animates markers along a hysteresis graph. On start, the points of every assigned LineRenderer
 * are joined into one path and the main sphere is placed on its first point; Update then moves it
 * point to point at a fixed rate per segment and shows its X position ×10 as the current H text.
 * When BvH traversal is on, a second sphere goes back and forth through a list of transforms, and
 * SetBvH only shows or hides the BvH object.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sec19HysteresisLoopController : MonoBehaviour
{
    [Header("Definitions")]
    public string definition;
    public string definition1;
    public string definition2;
    public string definition3;

    [Header("Graph")]
    [SerializeField] LineRenderer[] hysteresisGraphLineRenderer;

    [Header("Traversal")]
    [SerializeField] Transform sphere;
    [SerializeField] Transform sphereBvH;
    [SerializeField] float moveSpeed = 1f;
    [SerializeField] bool moveAlongBvH = false;

    [Header("BvH Traversal")]
    [SerializeField] float bvhSpeed = 1f;

    [SerializeField] List<Vector3> positions = new List<Vector3>();
    [SerializeField] List<Transform> positionsBvH = new List<Transform>();

    int segmentIndex = 0;
    float t = 0f;

    int bvhIndex = 0;
    float bvhT = 0f;
    int bvhDirection = 1; // 1 forward, -1 backward

    [SerializeField] string currentH;

    [SerializeField] Transform bvhTransform;
    void Start()
    {
        InitializeGraphPos();
    }

    [ContextMenu("StartInit")]
    void InitializeGraphPos()
    {
        // Clearing first lets the context-menu entry rerun this without doubling the path.
        positions.Clear();

        foreach (LineRenderer lr in hysteresisGraphLineRenderer)
        {
            if (lr == null || lr.positionCount == 0)
                continue;

            Vector3[] arr = new Vector3[lr.positionCount];
            // These points are used as world positions below, so the line renderers need to store
            // theirs in world space.
            lr.GetPositions(arr);
            positions.AddRange(arr);
        }

        // Set sphere to the first point
        if (positions.Count > 0 && sphere != null)
            sphere.position = positions[0];

        if (positionsBvH != null && positionsBvH.Count > 0 && sphereBvH != null)
            sphereBvH.position = positionsBvH[0].position;
    }

    void Update()
    {
        if (positions.Count < 2 || sphere == null)
            return;

        // Points of the current segment
        Vector3 a = positions[segmentIndex];
        // The index resets before reaching Count - 1, so the segment from the last point back to
        // the first is never taken.
        Vector3 b = positions[(segmentIndex + 1) % positions.Count];

        // Move along the current segment
        t += Time.deltaTime * moveSpeed;
        // Each segment takes 1 / moveSpeed seconds whatever its length, so the sphere moves faster
        // on long segments; moveSpeed 1 gives one second per segment.
        sphere.position = Vector3.Lerp(a, b, t);

        // Reached end of segment
        if (t >= 1f)
        {
            // Overshoot past 1 is dropped: the sphere sits on b for that frame, then the next
            // segment starts from zero.
            t = 0f;
            segmentIndex++;

            // Loop back to start
            if (segmentIndex >= positions.Count - 1)
                segmentIndex = 0;
        }

        // Example: x = 0.25 shows as "2.5".
        currentH = (sphere.position.x * 10).ToString("0.0");
        if (!moveAlongBvH || sphereBvH == null || positionsBvH == null || positionsBvH.Count < 2)
            return;

        Transform a1 = positionsBvH[bvhIndex];
        // bvhDirection is ±1, so this is the next point forward or back; the bounds checks below
        // keep that neighbour inside the list.
        Transform b1 = positionsBvH[bvhIndex + bvhDirection];

        bvhT += Time.deltaTime * bvhSpeed;
        sphereBvH.position = Vector3.Lerp(a1.position, b1.position, bvhT);

        if (bvhT >= 1f)
        {
            bvhT = 0f;
            bvhIndex += bvhDirection;

            // Example with four transforms: the index goes 0, 1, 2, 3, then back 2, 1, 0 and
            // forward again.
            if (bvhIndex >= positionsBvH.Count - 1)
            {
                bvhIndex = positionsBvH.Count - 1;
                bvhDirection = -1; // switch direction
            }
            else if (bvhIndex <= 0)
            {
                bvhIndex = 0;
                bvhDirection = 1; // switch direction
            }
        }
    }

    public void SetBvH(bool isOn)
    {
        // Only visibility changes; the BvH sphere moves only while moveAlongBvH is set.
        bvhTransform.gameObject.SetActive(isOn);
    }

}
