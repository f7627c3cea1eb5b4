using UnityEngine;

public class ForceCar : MonoBehaviour
{
    public float force = 500f;               // The default force applied to the car
    public Vector3 direction = Vector3.right; // The direction of the force (default is right)
    private Rigidbody carRigidbody;          // Reference to the car's Rigidbody component

    void Start()
    {
        // Get the Rigidbody component attached to the car
        carRigidbody = GetComponent<Rigidbody>();
    }

    public void ApplyForce()
    {
        // Each call adds one physics step of force in the default Force mode. direction is not
        // normalized, so its length scales the push.
        carRigidbody.AddForce(direction * force);
    }
}
