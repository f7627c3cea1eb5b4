/*
 * Works out how a boat crosses a river. It splits the boat's speed by heading into across-stream
 * and downstream parts, adds the river flow to the downstream part, then derives crossing time,
 * drift and resultant speed into serialized read-only fields. With ExecuteAlways, OnValidate
 * reruns Calculate on every inspector change, in edit mode too.
 */
using UnityEngine;
using System;
using Unity.Mathematics;

[ExecuteAlways]
public class RiverCrossingCalculator : MonoBehaviour
{
    [Header("Input Parameters")]
    [Tooltip("Speed of boat relative to water (m/s)")]
    public float boatSpeed = 5f;

    [Tooltip("Speed of river flow (m/s)")]
    public float riverSpeed = 2f;

    [Tooltip("Width of river (m)")]
    public float riverWidth = 100f;

    [Tooltip("Angle of boat relative to downstream (degrees)\n0 = downstream, 90 = straight across, 180 = upstream)")]
    [Range(0f, 180f)]
    public float angleDegrees = 90f;

    [Header("Calculated Results (ReadOnly)")]
    [SerializeField] private float effectiveAcrossSpeed;
    [SerializeField] private float downstreamSpeed;
    [SerializeField] private float crossingTime;
    [SerializeField] private float driftDistance;
    [SerializeField] private float resultantSpeed;

    void OnValidate() => Calculate();

    public void Calculate()
    {
        // With the defaults (5 m/s boat, 2 m/s river, 100 m, 90°) the across speed is 5 and
        // downstream about 2, giving 20 s, 40 m of drift and a resultant of about 5.39 m/s.
        float angleRad = angleDegrees * Mathf.Deg2Rad;

        // Across-stream velocity component (toward opposite bank)
        effectiveAcrossSpeed = boatSpeed * Mathf.Sin(angleRad);

        // Downstream velocity = river flow + boat's downstream component
        downstreamSpeed = riverSpeed + boatSpeed * Mathf.Cos(angleRad);

        // Time to cross = width / across-stream speed
        if (Mathf.Abs(effectiveAcrossSpeed) > 0.0001f)
        {
            // At 0° or 180° the sine is near zero, so the time becomes infinite. Drift is then
            // infinite, or NaN when the downstream speed is exactly zero.
            crossingTime = riverWidth / effectiveAcrossSpeed;
        }
        else
        {
            crossingTime = float.PositiveInfinity;
        }

        // Total downstream drift after crossing
        driftDistance = downstreamSpeed * crossingTime;

        // Resultant velocity (hypotenuse of vector sum)
        resultantSpeed = Mathf.Sqrt(
            downstreamSpeed * downstreamSpeed + effectiveAcrossSpeed * effectiveAcrossSpeed
        );
    }
}
