/*
 * Spins wheel transforms to match how fast this object actually moves. It measures this object's
 * position change each LateUpdate, smooths it, projects it onto a forward direction and turns each
 * wheel by the matching rolling angle.
 */
using UnityEngine;

public class WheelSpin : MonoBehaviour
{
    [Header("Wheels")]
    [Tooltip("All wheel transforms that should spin. Add as many as you need.")]
    public Transform[] wheels;

    [Header("Spin Settings")]
    [Tooltip("Local axis each wheel spins around. X is correct for most standard wheel models.")]
    public Vector3 spinAxis = Vector3.right;
    [Tooltip("Calibration multiplier. Tune until wheels visually match ground speed (no slip/skate).")]
    public float spinMultiplier = 1f;
    [Tooltip("Wheel radius in meters. Used so spin matches real rolling speed.")]
    public float wheelRadius = 0.35f;

    [Header("Direction")]
    [Tooltip("Reference frame for forward direction. Defaults to this object's parent, then itself.")]
    public Transform carFrameOverride;

    [Header("Velocity Smoothing")]
    [Tooltip("Smooths derived speed to avoid jitter")]
    public float velocitySmoothing = 10f;

    Vector3 lastWorldPos;
    Vector3 smoothedVelocity;

    void Start()
    {
        lastWorldPos = transform.position;
    }

    void LateUpdate()
    {
        float dt = Time.deltaTime;
        // This guards the division below. With a paused frame, dt is zero.
        if (dt <= 0f) return;

        Vector3 worldPos = transform.position;
        Vector3 instantVelocity = (worldPos - lastWorldPos) / dt;
        lastWorldPos = worldPos;
        // The Lerp factor is dt × velocitySmoothing. For example, at 60 fps with 10, each frame
        // closes about 17% of the gap, and a factor of 1 or more jumps straight to the instant
        // value.
        smoothedVelocity = Vector3.Lerp(smoothedVelocity, instantVelocity, dt * velocitySmoothing);

        Transform carFrame = carFrameOverride != null
            ? carFrameOverride
            : (transform.parent != null ? transform.parent : transform);

        // Projecting onto forward gives a signed speed, so reversing spins the wheels backwards.
        float signedSpeed = Vector3.Dot(smoothedVelocity, carFrame.forward);
        // The floor on the radius keeps the divisor from reaching zero.
        float circumference = 2f * Mathf.PI * Mathf.Max(0.0001f, wheelRadius);
        float degreesPerSecond = (signedSpeed / circumference) * 360f * spinMultiplier;
        float degreesThisFrame = degreesPerSecond * dt;

        for (int i = 0; i < wheels.Length; i++)
        {
            if (wheels[i] == null) continue;
            wheels[i].Rotate(spinAxis, degreesThisFrame, Space.Self);
        }
    }
}
