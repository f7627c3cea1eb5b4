/*
 * Holds amplitude a, angular frequency w, graph references and a time value t for oscillation
 * components; outside code changes a and w through the two setters.
 */
using System;
using TMPro;
using UnityEngine;

public class Oscillations : MonoBehaviour
{
    [Range(0f, 1.5f)]
    protected volatile float a = 1f; // amplitude
    [Range(.8f, 1.5f)]
    protected volatile float w = 1.4f; // angular frequency
    public GameObject positionGraph;
    public Transform graphCenter;
    public float graphT = 7f;

    public float timeStep = 0.07f;
    protected float t;

    public void SetAmplitude(float amplitude)
    {
        a = amplitude;
    }

    public void SetW(float w)
    {
        this.w = w;
    }
}
