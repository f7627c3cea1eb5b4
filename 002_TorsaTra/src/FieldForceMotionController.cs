/*
 * Moves a Rigidbody toward or away from the nearest charge in fieldSpawner once a drag of this
 * object ends. AutoAssignAndTrigger picks that charge from fieldSpawner's parallel charges and
 * chargePolarity lists, chooses attraction when the polarities differ, and fixes a force cap from
 * the distance. FixedUpdate then eases the velocity toward a distance-scaled target. It stops the
 * body when it gets within 0.05 of the charge, moves beyond maxMovingDistance, the force drops
 * under minForceThreshold, or the speed nearly vanishes. While active, Update raises the shared
 * drag event so field visuals keep redrawing.
 */
using System;
using UnityEngine;
using Utilities;

[RequireComponent(typeof(Rigidbody))]
public class FieldForceMotionController : MonoBehaviour
{
    [Header("Force Field Reference")]
    public ForceFieldLineSpawner fieldSpawner;

    [Header("Force Settings")]
    public float baseMaxForce = 15f;
    public float minForceThreshold = 0.1f;
    public float fieldRange = 5f;
    public float smoothTime = 0.2f;
    public float maxMovingDistance = 8f;

    [Header("Behavior")]
    public bool useDynamicScaling = true;
    public bool autoDetectPolarity = true;
    public bool myPolarity = true;

    private Rigidbody rb;
    private Vector3 velocityRef;
    private bool activeForce;
    private Transform targetCharge;
    private bool attractInstead;
    private float dynamicMaxForce;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        ObjectDragController.OnDragEnd += OnDragEnd;
    }

    private void OnDestroy()
    {
        ObjectDragController.OnDragEnd -= OnDragEnd;
    }

    private void OnDragEnd(Transform dragged)
    {
        if (dragged == transform)
        {
            AutoAssignAndTrigger();
        }
    }

    public void AutoAssignAndTrigger()
    {
        if (fieldSpawner == null || fieldSpawner.charges.Count == 0)
        {
            Debug.LogWarning("No field spawner or charges found.");
            return;
        }

        Transform nearest = null;
        float shortest = float.MaxValue;
        bool nearestPolarity = true;

        for (int i = 0; i < fieldSpawner.charges.Count; i++)
        {
            Transform c = fieldSpawner.charges[i];
            if (c == null || c == transform) continue;

            float dist = Vector3.Distance(transform.position, c.position);
            if (dist < shortest)
            {
                shortest = dist;
                nearest = c;
                // chargePolarity is read at the same index as charges, so it must be at least as
                // long.
                nearestPolarity = fieldSpawner.chargePolarity[i];
            }
        }

        if (nearest == null)
        {
            Debug.LogWarning("No valid nearby charge found.");
            return;
        }

        targetCharge = nearest;

        // With autoDetectPolarity off, attractInstead keeps whatever TriggerForceResponse or an
        // earlier call set.
        if (autoDetectPolarity)
        {
            // Opposite polarity = attract toward, same polarity = repel from
            attractInstead = !(nearestPolarity == myPolarity);
        }

        // Dynamic scaling: closer charges get weaker force
        float t = Mathf.Clamp01(shortest / fieldRange);
        // Nearer charges get the larger cap: with baseMaxForce 15 and fieldRange 5, a distance of
        // 0 gives 15, 2.5 gives 9, and 5 or more gives 3. The cap is fixed here and is not
        // recomputed on each physics step.
        dynamicMaxForce = Mathf.Lerp(baseMaxForce, baseMaxForce * 0.2f, t);

        activeForce = true;
        rb.WakeUp();
    }

    public void TriggerForceResponse(Transform target, bool attract)
    {
        targetCharge = target;
        attractInstead = attract;

        activeForce = true;

        // update dynamicMaxForce in case called manually
        float dist = Vector3.Distance(transform.position, targetCharge.position);
        float t = Mathf.Clamp01(dist / fieldRange);
        dynamicMaxForce = Mathf.Lerp(baseMaxForce, baseMaxForce * 0.2f, t);

        rb.WakeUp();
    }

    public void StopForceResponse()
    {
        activeForce = false;
    }

    private void Update()
    {
        if (activeForce && targetCharge != null)
        {
            // Raised each frame while moving, so subscribers such as ForceFieldLineSpawner redraw
            // as if the object were being dragged.
            ObjectDragController.OnDragging?.Invoke();
        }
    }

    private void FixedUpdate()
    {
        if (!activeForce || targetCharge == null)
            return;

        // Points from the charge to this object, so the push is away from the charge unless it is
        // negated for attraction.
        Vector3 toCharge = transform.position - targetCharge.position;
        float distance = toCharge.magnitude;

        if (distance < 0.05f || distance > maxMovingDistance)
        {
            StopMotionCompletely();
            return;
        }

        toCharge.Normalize();
        if (attractInstead) toCharge = -toCharge;

        float distanceT = 1f - Mathf.Clamp01(distance / fieldRange);
        float dynamicScale = useDynamicScaling ? Mathf.Lerp(1f, 0.2f, distance / fieldRange) : 1f;

        // Example: cap 9 at distance 2.5 with fieldRange 5 gives distanceT 0.5 and dynamicScale
        // 0.6, so 2.7; at fieldRange or beyond, distanceT is 0 and the motion stops.
        float forceMag = dynamicMaxForce * distanceT * dynamicScale;

        float edgeThreshold = 1f;
        // Fades the force over the last unit before maxMovingDistance; with the defaults distanceT
        // is already zero past 5, so this only acts when fieldRange reaches beyond
        // maxMovingDistance − 1.
        float taperFactor = Mathf.Clamp01((maxMovingDistance - distance) / edgeThreshold);
        forceMag *= taperFactor;

        if (forceMag < minForceThreshold)
        {
            StopMotionCompletely();
            return;
        }

        // The magnitude serves as a target speed, and SmoothDamp eases the Rigidbody's velocity
        // toward it over about smoothTime.
        Vector3 desiredVelocity = toCharge * forceMag;

        rb.linearVelocity = Vector3.SmoothDamp(
            rb.linearVelocity,
            desiredVelocity,
            ref velocityRef,
            smoothTime
        );

        // Below 0.01 units per second the motion counts as finished.
        if (rb.linearVelocity.sqrMagnitude < 0.0001f)
        {
            StopMotionCompletely();
            return;
        }

        rb.WakeUp();
    }

    private void StopMotionCompletely()
    {
        activeForce = false;

        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        // Clearing velocityRef keeps the next SmoothDamp from starting with leftover momentum.
        velocityRef = Vector3.zero;

        rb.Sleep();
    }
}
