/*
 * Launches the body at speed in a random direction when enabled, then keeps its velocity at that
 * magnitude every physics step.
 */
using UnityEngine;

public class AtomControllerUp : MonoBehaviour
{
    public float speed = 20;

    Rigidbody rb;

    void OnEnable()
    {
        rb = GetComponent<Rigidbody>();
        rb.linearVelocity = Random.onUnitSphere * speed;
    }

    void FixedUpdate()
    {
        rb.linearVelocity = speed * rb.linearVelocity.normalized;
    }
}
