/*
 * Animates a LineRenderer as a longitudinal wave. Each frame, pointCount points spaced evenly over
 * waveLength from the anchor, or from this transform, are displaced along x by a travelling sine.
 * Points at chosen indices are collected for spring visuals, the largest forward and backward
 * displacements are logged, and two queries test whether the first point is near either extreme.
 */
using System.Collections.Generic;
using UnityEngine;

public class LongitudinalWaveEdge : MonoBehaviour
{
    [Header("Wave Settings")]
    public int pointCount = 64;
    public float waveLength = 5f;
    public float amplitude = 0.5f;
    public float frequency = 1f;
    public float speed = 2f;

    [Header("Anchor")]
    public Transform anchor;

    [Header("Spring Visualization (Optional)")]
    public List<int> springIndices = new List<int>();
    public List<Vector3> SpringAttachmentWorldPositions = new List<Vector3>();

    /// <summary>
    /// The last computed points, which the extreme search and the first-point checks read.
    /// </summary>
    private Vector3[] positions;
    private LineRenderer lineRenderer;

    void Awake()
    {
        if (!lineRenderer)
            lineRenderer = GetComponent<LineRenderer>();

        if (lineRenderer)
        {
            lineRenderer.positionCount = pointCount;
            positions = new Vector3[pointCount];
        }
    }

    void Update()
    {
        // Rebuilds the buffers if pointCount changes at runtime, keeping SetPosition indices in
        // range.
        if (positions == null || positions.Length != pointCount)
        {
            positions = new Vector3[pointCount];
            lineRenderer.positionCount = pointCount;
        }

        // Outside play mode, time stays at 0.
        float time = Application.isPlaying ? Time.time : 0f;
        // pointCount must be above 1. With the defaults, the spacing is 5 / 63 ≈ 0.079.
        float spacing = waveLength / (pointCount - 1);

        Vector3 basePos = anchor ? anchor.position : transform.position;

        SpringAttachmentWorldPositions.Clear();

        for (int i = 0; i < pointCount; i++)
        {
            float offset = i * spacing;
            // The phase rises with distance and falls with time, so crests travel toward +x. For
            // example, point 0 at t = 0.25 s with frequency 1 has phase -π/2, which shifts it back
            // by the full amplitude.
            float wavePhase = 2 * Mathf.PI * ((offset / waveLength) - frequency * time);
            float waveOffset = amplitude * Mathf.Sin(wavePhase);
            Vector3 wavePos = new Vector3(basePos.x + offset + waveOffset, basePos.y, basePos.z);
            positions[i] = wavePos;

            if (lineRenderer)
                lineRenderer.SetPosition(i, wavePos);

            // Output follows point order, not the order of springIndices.
            if (springIndices.Contains(i))
                SpringAttachmentWorldPositions.Add(wavePos);
        }

        TrackWaveExtremes();
    }
    void TrackWaveExtremes()
    {
        if (!anchor)
        {
            // Avoid unused warning by explicitly discarding the result
            _ = transform.position;
        }
        else
        {
            _ = anchor.position;
        }

        float minOffset = float.MaxValue;
        float maxOffset = float.MinValue;

        int minPoint = 0;
        int maxPoint = 0;

        for (int i = 0; i < pointCount; i++)
        {
            // The rest position is recomputed, so offset is only the sine displacement.
            float expectedX = (anchor ? anchor.position.x + (i * (waveLength / (pointCount - 1)))
                          : transform.position.x + (i * (waveLength / (pointCount - 1))));
            float offset = positions[i].x - expectedX;

            // A positive offset counts as compression and a negative one as rarefaction. On a tie,
            // the lowest index is kept.
            if (offset > maxOffset)
            {
                maxOffset = offset;
                maxPoint = i;
            }

            if (offset < minOffset)
            {
                minOffset = offset;
                minPoint = i;
            }
        }

        Debug.Log($"Max compression at point {maxPoint}, offset: {maxOffset:F2} | Max rarefaction at point {minPoint}, offset: {minOffset:F2}");
    }

    public bool IsFirstPointAtMaxCompression()
    {
        float baseX = anchor ? anchor.position.x : transform.position.x;
        float spacing = waveLength / (pointCount - 1);
        float expectedX = baseX + (0 * spacing);
        // True within 0.05 of +amplitude. With frequency 1, this happens near t = 0.75 s.
        return Mathf.Abs(positions[0].x - expectedX - amplitude) < 0.05f;
    }

    public bool IsFirstPointAtMaxRarefaction()
    {
        float baseX = anchor ? anchor.position.x : transform.position.x;
        float spacing = waveLength / (pointCount - 1);
        float expectedX = baseX + (0 * spacing);
        // The mirror test, within 0.05 of -amplitude.
        return Mathf.Abs(positions[0].x - expectedX + amplitude) < 0.05f;
    }
}
