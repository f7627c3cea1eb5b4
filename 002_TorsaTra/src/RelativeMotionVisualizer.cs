/*
 * Each frame, draws and logs its Rigidbody's velocity as seen from the frame chosen in
 * ReferenceFrameManager, by subtracting that frame body's velocity.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class RelativeMotionVisualizer : MonoBehaviour
{
    Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (ReferenceFrameManager.Instance == null)
            return;

        Rigidbody frameRb = ReferenceFrameManager.Instance.GetActiveFrameRb();

        // A ball at (3,0,0) reads (3,0,0) against ground at rest and (-2,0,0) against a train
        // moving at (5,0,0).
        Vector3 relativeVelocity = rb.linearVelocity - frameRb.linearVelocity;

        Vector3 startPos = transform.position;
        Vector3 endPos = transform.position + relativeVelocity;

        // Draw ray in editor (debug)
        Debug.DrawLine(startPos, endPos, Color.cyan);

        Debug.Log(string.Format("{0} velocity in {1} frame: {2}", name, ReferenceFrameManager.Instance.activeFrame, relativeVelocity));
    }

}
