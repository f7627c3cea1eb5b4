/*
 * Gives its own Rigidbody a single starting velocity when the scene starts, reading launchVelocity
 * in the object's local axes.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class BallLauncher : MonoBehaviour
{
    public Vector3 launchVelocity = new Vector3(3f, 0f, 0f);

    private Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();

        // Launch the ball horizontally on start
        rb.linearVelocity = transform.TransformDirection(launchVelocity);

    }
}
