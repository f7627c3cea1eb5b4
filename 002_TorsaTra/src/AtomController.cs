using UnityEngine;

/// <summary>
/// Keeps a rigidbody moving at a fixed speed along its current direction.
/// </summary>
public class AtomController : MonoBehaviour
{
    Rigidbody atomRigidbody;

    public float speed=20;

    void OnEnable()
    {
        atomRigidbody = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        atomRigidbody.linearVelocity = new Vector3(speed,-speed,speed);
    }

    void FixedUpdate()
    {
        // Velocity is renormalised every physics step and scaled by speed, so the body
        // moves at speed units per second.
        atomRigidbody.linearVelocity = speed * atomRigidbody.linearVelocity.normalized;
    }
}
