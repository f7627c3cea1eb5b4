using UnityEngine;

/// <summary>
/// Gives a rigidbody one sideways kick at start; keeping it in orbit is left to other forces.
/// </summary>
public class OrbitWithInitialForce : MonoBehaviour
{
    public Transform centerPoint; // The object to orbit around
    public float orbitSpeed = 10.0f; // Speed at which the object should orbit

    private Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        
        // Calculate the initial direction tangent to the orbit
        Vector3 directionToCenter = transform.position - centerPoint.position;

        // The cross product with world up is horizontal and tangent to the circle; it is zero if
        // the object sits straight above or below the center.
        Vector3 orbitDirection = Vector3.Cross(directionToCenter.normalized, Vector3.up).normalized;

        // Apply the initial force to orbit the object
        rb.AddForce(orbitDirection * orbitSpeed, ForceMode.VelocityChange);
    }
}
