/*
 * Each physics step sums inverse-square contributions from every listed charge at the arrow's
 * position. It then points the arrow along the net direction, which it also exposes through
 * GetDirection, and scales it by the net magnitude relative to maxFieldStrength. Finally it tints
 * its renderers from a red/blue gradient whose order follows the sign of the summed strengths.
 */
using UnityEngine;
using System.Collections.Generic;

public class ForceFieldArrow : MonoBehaviour, IDirectionProvider
{
    [Header("Charge References")]
    public List<Transform> charges;
    public List<bool> chargePolarity;

    [Header("Visual Settings")]
    public Gradient colorOverStrength;
    public float maxFieldStrength = 1f;
    public float scaleMultiplier = 1f;
    [SerializeField] private bool isScalable = true;

    [SerializeField] private Renderer[] rend;

    public Vector3 CurrentFieldDirection { get; private set; }

    public Vector3 GetDirection() {
        return CurrentFieldDirection;
    }

    private void Start()
    {
        colorOverStrength = new Gradient
        {
            colorKeys = new GradientColorKey[]
            {
            new GradientColorKey(Color.blue, 0f),
            new GradientColorKey(Color.red, 1f)
            }
        };
    }

    private void FixedUpdate()
    {

        if (charges == null || charges.Count == 0)
        {
            return;
        }

        Vector3 netField = Vector3.zero;
        float totalSignedStrength = 0f;

        for (int i = 0; i < charges.Count; i++)
        {

            // Skip if any charge reference is missing
            if (charges[i] == null)
                continue;

            Vector3 toTransform = transform.position - charges[i].position;
            Vector3 direction = toTransform.normalized;

            float distance = Vector3.Distance(transform.position, charges[i].position);
            // Inverse-square strength, e.g. 0.25 at distance 2, with distances below 0.01 capped
            // at a strength of 10000.
            float strength = 1f / Mathf.Max(distance * distance, 0.0001f);

            // chargePolarity is indexed with charges and must be at least as long; a negative
            // charge makes its contribution point toward it.
            if (!chargePolarity[i])
                strength *= -1f; // Invert for negative charge

            netField += direction * strength;
            totalSignedStrength += strength;
        }

        // Apply rotation if there's a direction
        float rawMagnitude = netField.magnitude;
        Vector3 normalized = netField.normalized;

        // A zero net field leaves the stored direction and the rotation as they were.
        if (normalized.sqrMagnitude > 0f)
        {
            CurrentFieldDirection = normalized;
            transform.rotation = Quaternion.LookRotation(normalized);
        }

        // Normalize scale
        float t = Mathf.Clamp01(rawMagnitude / maxFieldStrength);

        if(isScalable){
            // Example: field magnitude 0.5 with maxFieldStrength 1 gives t 0.5 and scale
            // 0.6·scaleMultiplier.
            float scale = Mathf.Lerp(0.2f, 1f, t) * scaleMultiplier;
            transform.localScale = new Vector3(scale, scale, scale);
        }


        // Determine color sign
        bool isPositive = totalSignedStrength > 0f;

        // Animate red ↔ blue based on polarity
        colorOverStrength = new Gradient
        {
            colorKeys = new GradientColorKey[]
            {
            new GradientColorKey(isPositive ? Color.red : Color.blue, 0f),
            new GradientColorKey(isPositive ? Color.blue : Color.red, 1f)
            }
        };

        // The gradient is rebuilt every step and replaces the one from Start: a positive net sum
        // runs from red at weak t to blue at strong t, and a negative sum runs the other way.
        if (rend != null)
        {
            foreach (Renderer r in rend)
            {
                // Renderer.material gives each renderer its own material instance, so tints differ
                // per arrow.
                r.material.color = colorOverStrength.Evaluate(t);
            }
        }
    }
}
