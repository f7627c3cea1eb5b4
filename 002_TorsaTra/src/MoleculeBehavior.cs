/*
 * Each physics step, applies flocking-style forces from the rigidbodies found within
 * neighborRadius: a pull toward their mean offset, a push away from those closer than
 * separationDistance, and a steer toward their mean velocity.
 */
using UnityEngine;

public class MoleculeBehavior : MonoBehaviour
{
    public float neighborRadius = 1.5f;
    public float separationDistance = 0.5f;
    public float cohesionStrength = 5f;
    public float separationStrength = 10f;
    public float alignmentStrength = 2f;

    Rigidbody rb;

    void Awake() { rb = GetComponent<Rigidbody>(); }

    void FixedUpdate()
    {
        var neighbors = Physics.OverlapSphere(transform.position, neighborRadius);

        Vector3 centerOfMass = Vector3.zero;
        Vector3 separationForce = Vector3.zero;
        Vector3 alignment = Vector3.zero;
        int count = 0;

        foreach (var col in neighbors)
        {
            // Skips the object's own collider and colliders without a rigidbody; a body with
            // several colliders in range counts once per collider.
            if (col.gameObject == gameObject || col.attachedRigidbody == null) continue;

            Vector3 toNeighbor = col.transform.position - transform.position;
            float dist = toNeighbor.magnitude;
            if (dist < 0.001f) continue;

            // This sums offsets relative to this object, so after averaging it points toward the
            // neighbours rather than marking a world position.
            centerOfMass += toNeighbor;

            // The push grows as distance shrinks: a neighbour at 0.25 adds a unit vector divided
            // by 0.25, which is four times the push from one at 1.
            if (dist < separationDistance)
                separationForce -= (toNeighbor.normalized / dist);

            alignment += col.attachedRigidbody.linearVelocity;
            count++;
        }

        if (count > 0)
        {
            centerOfMass /= count;
            alignment /= count;

            rb.AddForce(centerOfMass * cohesionStrength);
            rb.AddForce(separationForce * separationStrength);

            Vector3 alignDiff = (alignment - rb.linearVelocity) * alignmentStrength;
            rb.AddForce(alignDiff);
        }
    }
}
