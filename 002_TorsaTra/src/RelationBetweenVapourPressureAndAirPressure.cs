/*
 * Returns p minus p0 scaled by (da times t) divided by (d0 times t0).
 */
using UnityEngine;

public class RelationBetweenVapourPressureAndAirPressure : MonoBehaviour
{
    public float GetVapourPressure(float p, float da, float t, float d0, float t0, float p0)
    {
        return p - (da * t / (d0 * t0) * p0);
    }
}
