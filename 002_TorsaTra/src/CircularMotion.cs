using UnityEngine;

public class CircularMotion : MonoBehaviour
{
    public Transform centerPoint;
    public float radius = 5f;
    public float forceMagnitude = 10f;

    private Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        if (Input.GetKey(KeyCode.Space))
        {
            // Applies a continuous push around the center each physics step while Space is held,
            // so the total push does not depend on frame rate.
            Vector3 toCenter = centerPoint.position - rb.position;
            toCenter.y = 0f;
            Vector3 tangent = Vector3.Cross(Vector3.up, toCenter).normalized;
            rb.AddForce(tangent * forceMagnitude, ForceMode.Force);
            Vector3 planarVelocity = Vector3.ProjectOnPlane(rb.linearVelocity, Vector3.up);
            rb.AddForce(toCenter.normalized * rb.mass * planarVelocity.sqrMagnitude / radius, ForceMode.Force);
        }
    }
}
