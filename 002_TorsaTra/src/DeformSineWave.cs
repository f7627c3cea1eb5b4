using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Draws a sine trace that grows point by point and fades out, restarting each time a pull is
/// released.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class DeformSineWave : MonoBehaviour
{
    [Header("Wave Settings")]
    public float waveSpeed = 2f;            // How fast the wave travels

    [Header("Amplitude Settings")]
    public float initialAmplitude = 1f;     // Starting amplitude
    public float decayRate = 0.1f;          // Amplitude decay over time

    [Header("Frequency Settings")]
    public float baseFrequency = 1f;        // Starting frequency
    public float frequencyGrowth = 0.5f;     // Optional frequency change over time

    [Header("Line Settings")]
    public float pointSpacing = 0.1f;       // Distance between each point
    public int maxPoints = 1000;
    public float minAmplitudeThreshold = 0.01f; // Stop when below this amplitude

    private LineRenderer lineRenderer;
    private List<Vector3> wavePoints = new List<Vector3>();
    private float elapsedTime = 0f;
    private float accumulatedDistance = 0f;
    private bool isRunning = true;

    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        this.lineRenderer.enabled = false;
        lineRenderer.useWorldSpace = false;
        ObjectPullControllerY.OnPullReleased += ObjectPullControllerY_OnPullReleased;
    }

    private void ObjectPullControllerY_OnPullReleased(object sender, ObjectPullControllerY.OnPullReleasedEventArgs e)
    {
        // A release can arrive before Start has fetched the renderer; in that case it is ignored.
        if (lineRenderer==null)
        {
            return;
        }
        this.lineRenderer.enabled = true;
        elapsedTime = 0;
        accumulatedDistance = 0;
        wavePoints.Clear();
        isRunning = true;
        lineRenderer.positionCount = 0;
    }

    void Update()
    {
        if (!isRunning) return;

        elapsedTime += Time.deltaTime;
        accumulatedDistance += waveSpeed * Time.deltaTime;

        // Calculate current amplitude
        float currentAmplitude = initialAmplitude * Mathf.Exp(-decayRate * elapsedTime);
        // Amplitude decays exponentially, so with a decay rate of 0.1 and a threshold of 0.01 the
        // trace stops after about 46 s (ln 100 / 0.1).
        if (currentAmplitude < minAmplitudeThreshold)
        {
            isRunning = false;
            return;
        }

        // Add new points when the wave advances by pointSpacing
        while(accumulatedDistance >= pointSpacing)
        {
            accumulatedDistance -= pointSpacing;

            // Calculate current frequency (with optional growth)
            float currentFrequency = baseFrequency + frequencyGrowth * elapsedTime;

            // Calculate new X and Y
            float xPos = wavePoints.Count * pointSpacing;
            // The phase is frequency × time in radians, with no 2π factor, and the frequency grows
            // over time.
            float yPos = currentAmplitude * Mathf.Sin(currentFrequency * elapsedTime);

            wavePoints.Add(new Vector3(xPos, yPos, 0));
        }

        // Update line renderer
        lineRenderer.positionCount = wavePoints.Count;
        lineRenderer.SetPositions(wavePoints.ToArray());
    }
}
