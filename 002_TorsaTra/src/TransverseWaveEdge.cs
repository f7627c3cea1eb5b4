/*
 * Draws a travelling sine wave with a LineRenderer and fits an EdgeCollider2D to the same shape
 * every frame, optionally placed in an anchor's space. It also records world positions at chosen
 * spring indices and watches the first point's height. Static events report when that point
 * reaches the crest, reaches the trough or is in between, and other scripts place indicators on
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;

[RequireComponent(typeof(LineRenderer), typeof(EdgeCollider2D))]
public class TransverseWaveEdge : MonoBehaviour
{
    [Header("Wave Settings")] public int pointCount = 50;
    public float waveLength = 10f;
    public float amplitude = 1f;
    public float frequency = 1f;
    public float speed = 1f;
    [Header("Anchor")] public Transform anchor;
    [Header("Spring Connection Points")] public List<int> springIndices = new List<int> { 0 };
    public List<Vector3> SpringAttachmentWorldPositions { get; private set; } = new List<Vector3>();

    private LineRenderer lineRenderer;
    private EdgeCollider2D edgeCollider;
    private Vector3[] positions;
    private Vector2[] colliderPoints;
    public static event EventHandler<OnFirstPointReachedTopEventArgs> OnFirstPointReachedTop;
    public static event EventHandler<OnFirstPointReachedTopEventArgs> OnFirstPointReachedBottom;
    public static event EventHandler<OnFirstPointReachedTopEventArgs> OnFirstPointReachedElse;
    private bool IsEventHighInvoked;
    private bool IsEventLowInvoked;

    /// <summary>
    /// Provides world positions for use in annotation lines or visual guides
    /// </summary>
    public Vector3[] WorldPoints => positions;

    private void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        edgeCollider = GetComponent<EdgeCollider2D>();

        // The position arrays and the line's point count are allocated once here and reused every
        // frame.
        positions = new Vector3[pointCount];
        colliderPoints = new Vector2[pointCount];
        lineRenderer.positionCount = pointCount;
        IsEventHighInvoked = false;
        IsEventLowInvoked = false;
    }

    private void Update()
    {
        SpringAttachmentWorldPositions.Clear();
        for (int i = 0; i < pointCount; i++)
        {
            // Points are spaced evenly from 0 to waveLength; 50 points over 10 units gives a step
            // of about 0.204.
            float x = i * (waveLength / (pointCount - 1));
            // The phase grows with time times speed, so the shape scrolls toward negative x, and
            // frequency scales both x and time.
            float y = amplitude * Mathf.Sin((x + Time.time * speed) * frequency);
            Vector3 localPos = new Vector3(x, y, 0);

            Vector3 worldPos;
            if (anchor)
                worldPos = anchor.TransformPoint(localPos);
            else
                worldPos = transform.TransformPoint(localPos);

            positions[i] = worldPos;
            // Collider points must be in this object's local space, so world positions are
            // converted back even when an anchor placed them.
            colliderPoints[i] = transform.InverseTransformPoint(worldPos);
            if (springIndices.Contains(i))
            {
                SpringAttachmentWorldPositions.Add(worldPos);
            }
        }

        lineRenderer.SetPositions(positions);
        edgeCollider.points = colliderPoints;

        // The first point's world y minus the anchor's y (or this object's y) gives its
        // displacement.
        float firstPointX = positions[0].y;
        //anchor horizantal center variation
        float anchorCenterY = anchor ? anchor.position.y : transform.position.y;

        float waveSum = firstPointX - anchorCenterY;
        float epsilon = 0.05f;
        
        // A displacement within 0.05 of +amplitude counts as the crest, and the flag makes Top
        // fire once per visit until the point leaves that band.
        if (Mathf.Abs(waveSum - amplitude) < epsilon)
        {
            if (!IsEventHighInvoked)
            {
            OnFirstPointReachedTop?.Invoke(this,
                new OnFirstPointReachedTopEventArgs { pointPos = positions[0] });
                IsEventHighInvoked = true;
            }

        }
        else if (Mathf.Abs(waveSum - -amplitude) < epsilon)
        {
            if (!IsEventLowInvoked)
            {
            OnFirstPointReachedBottom?.Invoke(this,
                new OnFirstPointReachedTopEventArgs { pointPos = positions[0] });
                IsEventLowInvoked = true;
            }

        }
        else
        {
            // Fires on every frame the point is between the bands, and clears both flags so the
            // next crest or trough fires again.
            OnFirstPointReachedElse?.Invoke(this,
                new OnFirstPointReachedTopEventArgs { pointPos = positions[0] });
            IsEventLowInvoked = false;
            IsEventHighInvoked = false;
        }

    }

    #region Wave Properties
    public float GetWavelength()
    {
        return waveLength;
    }

    public float GetWaveAmplitude()
    {
        return amplitude;
    }

    public float GetFrequency()
    {
        return frequency;
    }

    public void SetWavelengthRSpeed(float value)
    {
        waveLength = value;
    }

    public float GetWaveSpeed()
    {
        // Sets speed to frequency × waveLength before returning it, so calling this changes how
        // Update scrolls the wave; 1 × 10 gives 10.
        return speed = frequency * waveLength;
    }

    public void SetFrequency(float value)
    {
        frequency = value;
    }

    public void SetAmplitude(float value)
    {
        amplitude = value;
    }

    public class OnFirstPointReachedTopEventArgs : EventArgs
    {
        public Vector3 pointPos;
    }
    #endregion
}
