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

    void Update()
    {
        if (Input.GetKey(KeyCode.Space))
        {
            // Applies one impulse per frame while Space is held, so the total push grows with
            // frame rate.
            rb.AddForce(Vector3.forward * forceMagnitude, ForceMode.Impulse);
        }
    }
}
