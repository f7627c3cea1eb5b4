/*
 * Computes the magnetic field at a sampling point using the Biot–Savart law. The wire is either a
 * straight segment or a circular loop, each built from the selected transform and split into small
 * current elements. Update picks the wire type, sums the contributions, stores the vector and its
 * magnitude in tesla and microtesla, and raises OnMFCalculated with the tesla value every frame.
 */
using UnityEngine;
using System;

public class UsageOfBiotSavatLaw : MonoBehaviour
{
    /// <summary>
    /// Fires every frame that a sampling point exists, with zero when the selected wire reference
    /// is missing.
    /// </summary>
    public Action<float> OnMFCalculated;

    [Header("Current (A)")]
    [Range(0.1f, 20f)]
    [SerializeField] private float current = 5f;

    [Header("Integration Quality")]
    [Range(20, 500)]
    [SerializeField] private int segments = 200;

    [Header("Sampling Point")]
    [SerializeField] private Transform positionTransform;

    [Header("Wire Selection")]
    [SerializeField] private WireType wireType;

    [Header("Straight Wire Reference")]
    [SerializeField] private Transform selectiveWireTransformStraight;

    [Header("Straight Wire Settings")]
    [Range(0.1f, 10f)]
    [SerializeField] private float straightWireLength = 5f;

    [Header("Circular Wire Reference")]
    [SerializeField] private Transform selectiveWireTransformTorus;

    [Header("Circular Wire Settings")]
    [Range(0.05f, 5f)]
    [SerializeField] private float loopRadius = 0.5f;

    /// <summary>
    /// μ0/4π in T·m/A.
    /// </summary>
    private const float MU0_OVER_4PI = 1e-7f;

    [Header("Magnetic Field Result")]
    [SerializeField] private float magneticField_Tesla;
    [SerializeField] private float magneticField_MicroTesla;
    [SerializeField] private Vector3 magneticFieldVector;

    #region UI INTERACTION

    public void SetWireType(WireType type)
    {
        wireType = type;
    }

    #endregion

    private void Update()
    {
        if (positionTransform == null)
            return;

        Vector3 bField = Vector3.zero;

        switch (wireType)
        {
            case WireType.Straight:
                if (selectiveWireTransformStraight != null)
                    bField = CalculateStraightWireField();
                break;

            case WireType.Circular:
                if (selectiveWireTransformTorus != null)
                    bField = CalculateCircularLoopField();
                break;
        }

        magneticFieldVector = bField;
        magneticField_Tesla = bField.magnitude;
        // For example, 6.28e-6 T is shown as 6.28 µT.
        magneticField_MicroTesla = magneticField_Tesla * 1_000_000f;

        OnMFCalculated?.Invoke(magneticField_Tesla);
    }

    #region FIELD CALCULATIONS

    private Vector3 CalculateStraightWireField()
    {
        Vector3 B = Vector3.zero;

        Vector3 wireCenter = selectiveWireTransformStraight.position;
        // The wire runs along the transform's local up axis and is centered on its position.
        Vector3 wireDir = selectiveWireTransformStraight.up.normalized;

        Vector3 start = wireCenter - wireDir * (straightWireLength * 0.5f);
        Vector3 dl = wireDir * (straightWireLength / segments);

        for (int i = 0; i < segments; i++)
        {
            // Each element is evaluated at its midpoint, as in a midpoint-rule integral.
            Vector3 segPos = start + dl * (i + 0.5f);
            Vector3 r = positionTransform.position - segPos;

            float dist = r.magnitude;
            // Skips an element that sits on the sampling point, because r would be zero there.
            if (dist < 1e-6f)
                continue;

            Vector3 dB =
                MU0_OVER_4PI * current *
                Vector3.Cross(dl, r) /
                Mathf.Pow(dist, 3f);

            B += dB;
        }

        return B;
    }

    private Vector3 CalculateCircularLoopField()
    {
        Vector3 B = Vector3.zero;

        Transform loop = selectiveWireTransformTorus;
        Vector3 loopCenter = loop.position;

        // The loop lies in the transform's local XY plane, so its axis is the local forward
        // direction.
        Vector3 xAxis = loop.rotation * Vector3.right;
        Vector3 yAxis = loop.rotation * Vector3.up;

        xAxis.Normalize();
        yAxis.Normalize();

        float dTheta = (Mathf.PI * 2f) / segments;

        for (int i = 0; i < segments; i++)
        {
            float theta = (i + 0.5f) * dTheta;

            Vector3 segmentPos =
                loopCenter +
                loopRadius * (Mathf.Cos(theta) * xAxis +
                               Mathf.Sin(theta) * yAxis);

            // The tangent element has length R·dθ and runs counter-clockwise from local X toward
            // local Y.
            Vector3 dl =
                loopRadius * dTheta *
                (-Mathf.Sin(theta) * xAxis +
                  Mathf.Cos(theta) * yAxis);

            Vector3 r = positionTransform.position - segmentPos;
            float dist = r.magnitude;

            if (dist < 1e-6f)
                continue;

            // At the loop's center with R 0.5 m and I 5 A, the sum approaches μ0I/(2R) ≈ 6.28e-6
            // T.
            Vector3 dB =
                MU0_OVER_4PI * current *
                Vector3.Cross(dl, r) /
                (dist * dist * dist);

            B += dB;
        }

        return B;
    }

    #endregion
}
