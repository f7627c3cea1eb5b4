/*
 * Applies the fictitious force −m·a that an object inside an accelerating train would feel,
 * estimating the train's acceleration from its change in velocity each physics step, and can draw
 * that force as a red line.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class NonInertialForceSimulator : MonoBehaviour
{
    private Rigidbody rb;

    [Header("Train Reference")]
    public Rigidbody trainRb;

    [Header("Teaching Options")]
    public bool applyFictitiousForce = true;
    public bool visualizeForce = true;

    private LineRenderer lineRenderer;
    private Vector3 prevVelocity;

    void Start()
    {
        rb = GetComponent<Rigidbody>();

        if (visualizeForce)
        {
            // Added only when visualizeForce is on at Start; switching it on later draws nothing.
            lineRenderer = gameObject.AddComponent<LineRenderer>();
            lineRenderer.startWidth = 0.05f;
            lineRenderer.endWidth = 0.05f;
            lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
            lineRenderer.startColor = Color.red;
            lineRenderer.endColor = Color.red;
        }
    }

    void FixedUpdate()
    {
        if (trainRb == null)
            return;

        // Compute acceleration of the train
        Vector3 trainAcceleration = (trainRb.linearVelocity - prevVelocity) / Time.fixedDeltaTime;
        // prevVelocity starts at zero, so the first step treats the train's whole current velocity
        // as a jump.
        prevVelocity = trainRb.linearVelocity;

        // For a 2 kg object and a train that gains 0.5 m/s in a 0.02 s step, the acceleration is
        // 25 and the force is 50 against it, drawn 5 units long.
        if (applyFictitiousForce)
        {
            // Fictitious force in train frame: -m * a_train
            Vector3 fictitiousForce = -rb.mass * trainAcceleration;

            // Apply fictitious force to the object
            rb.AddForce(fictitiousForce, ForceMode.Force);

            // Visualize
            if (visualizeForce && lineRenderer != null)
            {
                Vector3 start = transform.position;
                Vector3 end = start + fictitiousForce * 0.1f; // scaled for visibility
                lineRenderer.SetPosition(0, start);
                lineRenderer.SetPosition(1, end);
            }
        }
    }
}
