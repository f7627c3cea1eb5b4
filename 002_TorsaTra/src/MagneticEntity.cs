/*
 * Simulates attraction between permanent magnets and objects magnetised by them, through a static
 * list of all enabled instances. Each FixedUpdate, a non-permanent entity first derives an induced
 * strength and field direction from the permanent magnets in range. It then pulls its Rigidbody
 * toward every entity that has strength and turns its up axis toward it. Permanent magnets only
 * lend strength and are not moved here. Update order between entities is not fixed, so a
 * neighbour's induced strength may come from this step or the previous one.
 */
using UnityEngine;
using System.Collections.Generic;

public class MagneticEntity : MonoBehaviour
{
    // Registry of all active magnetic objects in the scene
    private static List<MagneticEntity> allEntities = new List<MagneticEntity>();

    [Header("Settings")]
    public bool isPermanentMagnet = false;
    public float magnetStrength = 50f;
    public float detectionRadius = 5f;
    [Tooltip("Prevents infinite force when objects are touching")]
    public float minDistanceFloat = 0.2f;

    [Header("Internal State")]
    public float currentInducedStrength;
    public Vector3 currentFieldDirection;
    private Rigidbody rb;

    /// <summary>
    /// Enabling and disabling keep the shared list in step with the scene, so disabled entities
    /// neither induce nor attract.
    /// </summary>
    void OnEnable() => allEntities.Add(this);
    void OnDisable() => allEntities.Remove(this);

    void Start() => rb = GetComponent<Rigidbody>();

    void FixedUpdate()
    {
        if (!isPermanentMagnet) CalculateInduction();
        ApplyMagneticForces();
    }

    void CalculateInduction()
    {
        currentInducedStrength = 0f;
        Vector3 netInfluenceDir = Vector3.zero;

        foreach (var other in allEntities)
        {
            if (other == this) continue;

            // Only permanent magnets induce, so induced strengths cannot feed each other.
            float otherStrength = other.isPermanentMagnet ? other.GetCurrentStrength() : 0f;
            if (otherStrength <= 0.01f) continue;

            float dist = Vector3.Distance(transform.position, other.transform.position);
            dist = Mathf.Max(dist, minDistanceFloat); // Clamp to prevent spikes

            if (dist < detectionRadius)
            {
                // Inverse square law for field intensity at distance
                float influence = otherStrength / (dist * dist);
                // Example: a magnet of strength 50 at distance 2 gives an influence of 12.5 and
                // adds 6.25 to the induced strength. At the 0.2 minimum distance the same magnet
                // would give an influence of 1250.
                currentInducedStrength += influence * 0.5f;
                netInfluenceDir += (other.transform.position - transform.position).normalized * influence;
            }
        }

        // If nothing is in range, the previous field direction is kept.
        if (netInfluenceDir.sqrMagnitude > 0.001f)
            currentFieldDirection = netInfluenceDir.normalized;
    }

    void ApplyMagneticForces()
    {
        if (isPermanentMagnet || rb == null) return;

        foreach (var other in allEntities)
        {
            if (other == this) continue;

            float otherStrength = other.GetCurrentStrength();
            if (otherStrength <= 0.01f) continue;

            Vector3 diff = other.transform.position - transform.position;
            float distance = diff.magnitude;

            // Clamp distance so it's never zero
            distance = Mathf.Max(distance, minDistanceFloat);

            if (distance < detectionRadius)
            {
                // F = (m1 * m2) / d^2
                float forceMag = (GetCurrentStrength() * otherStrength) / (distance * distance);

                // Cap the max force for stability
                forceMag = Mathf.Min(forceMag, 500f);

                // The force always pulls along diff, toward the other entity. Example: an induced
                // strength of 6.25 and a magnet of 50 at distance 2 give 312.5 / 4 ≈ 78, below the
                // 500 cap.
                Vector3 forceVec = diff.normalized * forceMag;

                // Final NaN check for safety
                if (!float.IsInfinity(forceVec.x) && !float.IsNaN(forceVec.x))
                {
                    rb.AddForce(forceVec);
                }

                Vector3 targetAxis = other.isPermanentMagnet ? diff.normalized : other.currentFieldDirection;

                if (targetAxis.sqrMagnitude > 0.001f)
                {
                    // Each neighbour in range turns up toward the magnet, or along the induced
                    // neighbour's field direction, by a fraction fixedDeltaTime × 5 per step.
                    Quaternion targetRot = Quaternion.FromToRotation(transform.up, targetAxis) * transform.rotation;
                    rb.MoveRotation(Quaternion.Slerp(transform.rotation, targetRot, Time.fixedDeltaTime * 5f));
                }
            }
        }
    }

    public float GetCurrentStrength() => isPermanentMagnet ? magnetStrength : currentInducedStrength;
}
