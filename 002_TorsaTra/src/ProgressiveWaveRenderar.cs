using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws a sine wave across renderWidth in the anchor's (or own) space, mirrors it into the edge
/// collider, records spring contact points, and raises static crest/trough events for the first
/// point.
/// </summary>
public class ProgressiveWaveRenderar : MonoBehaviour
{

    [Header("Wave Settings")]
    public int pointCount = 200;         // Number of points on the line
    /// <summary>
    /// Local x of point i is i * renderWidth / (pointCount - 1), so 200 points over 10 units sit
    /// about 0.05 apart.
    /// </summary>
    public float renderWidth = 10f;      // X Range of the wave
    /// <summary>
    /// Sets angular frequency 2π / waveLength; zero gives an infinite factor and breaks the sine.
    /// </summary>
    public float waveLength = 2f;        // Wave repeat length
    public float amplitude = 1f;         // Height of wave
    /// <summary>
    /// Multiplies Time.time inside the sine, so the wave shifts by speed units per second along x.
    /// </summary>
    public float speed = 1f;             // Speed of the wave

    [Header("Anchor")]
    public Transform anchor;             // Optional local anchor for transform

    [Header("Spring Connection Points")]
    public List<int> springIndices;      // Indices where springs attach
    LineRenderer lineRenderer;           // Reference to line renderer
    EdgeCollider2D edgeCollider;         // Edge collider for top surface
    Vector3[] positions;                 // Precomputed world-space points
    Vector2[] colliderPoints;            // Matching local-space points

    // World positions of each spring's contact with the wave
    public List<Vector3> SpringAttachmentWorldPositions { get; private set; } = new List<Vector3>();
    public Vector3[] WorldPoints => positions;
    /// <summary>
    /// Latches so each crest or trough fires once until the point leaves both bands.
    /// </summary>
    bool IsEventHighInvoked;
    bool IsEventLowInvoked;
    /// <summary>
    /// Static events are shared by every instance; subscribers get reports from all renderers.
    /// </summary>
    public static event EventHandler<OnFirstPointReachedTopEventArgs> OnFirstPointReachedTop;
    public static event EventHandler<OnFirstPointReachedTopEventArgs> OnFirstPointReachedBottom;
    public static event EventHandler<OnFirstPointReachedTopEventArgs> OnFirstPointReachedElse;
    public class OnFirstPointReachedTopEventArgs : EventArgs
    {
        public Vector3 pointPos;
    }



    void Start()
    {
        // Get line renderer and edge collider components
        lineRenderer = GetComponent<LineRenderer>();
        edgeCollider = GetComponent<EdgeCollider2D>();

        // Initialize arrays
        positions = new Vector3[pointCount];
        // Arrays are sized once here; changing pointCount later leaves them and the loop out of
        // step.
        colliderPoints = new Vector2[pointCount];
        lineRenderer.positionCount = pointCount;
        IsEventHighInvoked = false;
        IsEventLowInvoked = false;

    }

    /// <summary>
    /// pointCount must be at least 2, otherwise the spacing divides by zero.
    /// </summary>
    void Update()
    {
        // Clear previous spring points
        SpringAttachmentWorldPositions.Clear();

        // Angular frequency of wave
        float angularFreq = 2 * Mathf.PI / waveLength;

        // Generate wave points
        for (int i = 0; i < pointCount; i++)
        {
            // Horizontal position of this point
            float xPos = i * (renderWidth / (pointCount - 1));

            // Sine wave y position (animated over time)
            float yPos = amplitude * Mathf.Sin(angularFreq * (speed * Time.time + xPos));

            // Local point on wave
            Vector3 localPoint = new Vector3(xPos, yPos, 0);

            // World-space version (adjusted by anchor if assigned)
            Vector3 worldPoint = anchor
                ? anchor.TransformPoint(localPoint)
                : this.transform.TransformPoint(localPoint);

            // Save world-space point for LineRenderer
            positions[i] = worldPoint;

            // Save local point for collider
            colliderPoints[i] = transform.InverseTransformPoint(worldPoint);

            // If this index is a spring connection point, store it
            if (springIndices.Contains(i))
            {
                // Order follows springIndices only when the list is ascending, since points are
                // visited in x order.
                SpringAttachmentWorldPositions.Add(worldPoint);
            }
        }

        // Apply the updated wave points to both renderer and collider
        lineRenderer.SetPositions(positions);
        // Collider points are converted back into this transform's space, so the edge stays on the
        // drawn line even when an anchor is used.
        edgeCollider.points = colliderPoints;

        // Runs after positions are filled so the events report this frame's first point.
        HandleEvents();
    }

    private void HandleEvents()
    {
        // Compared against the anchor's world y, so a rotated or scaled anchor shifts the
        // comparison.
        float firstPointY = positions[0].y;

        // Get refference for positions
        float refY = anchor ? anchor.position.y : transform.position.y;

        // Calculate relative position
        float relativeY = firstPointY - refY;

        // Setting up error tolerance
        float threshold = 0.05f;

        // Invoketing of events
        if (Mathf.Abs(relativeY - amplitude) < threshold)
        {
            // A hit in the crest band with the latch already set falls through without raising
            // Else or clearing the latch.
            if (!IsEventHighInvoked)
            {
                OnFirstPointReachedTop?.Invoke(this, new OnFirstPointReachedTopEventArgs
                {
                    pointPos = positions[0],
                });
                IsEventHighInvoked = true;
                // Returning skips nothing further; kept so the handler ends after a single event.
                return;
            }
        }
        else if (Mathf.Abs(relativeY + amplitude) < threshold)
        {
            if (!IsEventLowInvoked)
            {
                OnFirstPointReachedBottom?.Invoke(this, new OnFirstPointReachedTopEventArgs
                {
                    pointPos = positions[0],
                });
                IsEventLowInvoked = true;
                return;
            }
        }
        else
        {
            // Else fires every frame the point is between bands and clears both latches, arming
            // the next crest and trough.
            OnFirstPointReachedElse?.Invoke(this, new OnFirstPointReachedTopEventArgs
            {
                pointPos = positions[0],
            });
            IsEventHighInvoked = false;
            IsEventLowInvoked = false;
        }

    }

    public float GetWavelength() => waveLength;
    public float GetWaveAmplitude() => amplitude;
    /// <summary>
    /// New amplitude takes effect next frame and also moves the crest/trough bands.
    /// </summary>
    public void SetAmplitude(float re) => amplitude = re;
    public void SetWaveLength(float re) => waveLength = re;
}
