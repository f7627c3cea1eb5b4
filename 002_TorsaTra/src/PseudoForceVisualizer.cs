/*
 * Each physics step, computes the Coriolis and centrifugal pseudo-forces on its Rigidbody from a
 * RotatingFrame's angular velocity and draws each one as a two-point line starting at the body.
 */
using UnityEngine;

public class PseudoForceVisualizer : MonoBehaviour
{
    public RotatingFrame rotatingFrame;
    public LineRenderer centrifugalArrow;
    public LineRenderer coriolisArrow;

    private Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        Vector3 v = rb.linearVelocity;
        Vector3 omega = rotatingFrame.GetAngularVelocity();

        // Position relative to rotation center
        Vector3 rVec = rb.position - rotatingFrame.transform.position;

        // Compute pseudo-forces
        Vector3 fCor = -2f * rb.mass * Vector3.Cross(omega, v);
        // This points away from the axis: at 0.524 rad/s, a mass of 1 and r 2 m to the side, it
        // gives about 0.55 N outward.
        Vector3 fCent = -rb.mass * Vector3.Cross(omega, Vector3.Cross(omega, rVec));

        // Draw arrows
        DrawArrow(coriolisArrow, rb.position, fCor * 0.01f);
        // Both forces are scaled by 0.01, so each newton draws 0.01 units of line.
        DrawArrow(centrifugalArrow, rb.position, fCent * 0.01f);
    }

    void DrawArrow(LineRenderer lr, Vector3 start, Vector3 vec)
    {
        lr.positionCount = 2;
        lr.SetPosition(0, start);
        lr.SetPosition(1, start + vec);
    }
}
