/*
 * Generate walks from a start point along the normalized summed field in steps of stepSize, for up
 * to maxSteps, and stops when the field falls below fieldCutoff. It then hands the visited points
 * to the LineRenderer. Unlike ForceFieldLineSpawner, it always follows the field direction and
 * keeps the z component.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class ForceFieldLineTracer : MonoBehaviour
{
    [Header("Charge Settings")]
    public List<Transform> charges;
    public List<bool> chargePolarity;

    [Header("Line Settings")]
    public int maxSteps = 500;
    public float stepSize = 0.2f;
    public float fieldCutoff = 0.1f;

    public Gradient lineColor;
    private LineRenderer lineRenderer;
    private List<Vector3> points = new List<Vector3>();

    private void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.widthMultiplier = 0.03f;
        // Width and gradient are applied only here.
        lineRenderer.colorGradient = lineColor;
    }

    public void Generate(Vector3 startPosition)
    {
        points.Clear();
        Vector3 currentPos = startPosition;

        for (int i = 0; i < maxSteps; i++)
        {
            Vector3 field = CalculateElectricField(currentPos);
            // The point where the field drops below fieldCutoff is not added; the 0.01 softening
            // in CalculateElectricField keeps the magnitude finite near a charge.
            if (field.magnitude < fieldCutoff)
                break;

            points.Add(currentPos);
            currentPos += field.normalized * stepSize;
        }

        lineRenderer.positionCount = points.Count;
        lineRenderer.SetPositions(points.ToArray());
    }

    private Vector3 CalculateElectricField(Vector3 position)
    {
        Vector3 totalField = Vector3.zero;

        for (int i = 0; i < charges.Count; i++)
        {
            if (!charges[i]) continue;

            Vector3 dir = position - charges[i].position;
            float distSqr = dir.sqrMagnitude + 0.01f;
            float polarity = chargePolarity[i] ? 1f : -1f;

            totalField += (polarity * dir.normalized / distSqr);
        }

        return totalField;
    }
}
