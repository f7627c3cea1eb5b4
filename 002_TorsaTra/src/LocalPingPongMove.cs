using UnityEngine;

/// <summary>
/// Animates an object with repeating (ping-pong) local-space translation and
/// Euler rotation simultaneously, driven by Time.time.
///
/// Setup:
///   1. Attach to the GameObject you want to animate.
///   2. Set localMoveOffset to the local-axis displacement (e.g. (0.3, 0.5, 0) moves
///      back and forth along local X by 0.3, up/down along local Y by 0.5, and
///      shifts along local Z by 0).
///   3. Set localRotationOffset to the Euler angles (degrees) at the far end of the
///      rotation arc, e.g. (0, 45, 0) swings the object +45 degrees around its own Y axis.
/// </summary>
public class LocalPingPongMove : MonoBehaviour
{
    // ── Movement ──────────────────────────────────────────────────────────────

    [Header("Movement")]
    public Vector3 localMoveOffset = new Vector3(2f, 1f, 0f);

    /// <summary>
    /// Cycles per second of the 0..1 ramp; a full out-and-back takes 2 / moveSpeed seconds.
    /// </summary>
    public float moveSpeed = 1f;

    // ── Rotation ──────────────────────────────────────────────────────────────

    [Header("Rotation")]
    public Vector3 localRotationOffset = new Vector3(0f, 180f, 0f);

    public float rotationSpeed = 1f;

    // ── Private State ──────────────────────────────────────────────────────────

    private Vector3 startLocalPos;
    /// <summary>
    /// Captured once in Start; offsets are relative to this pose, so later external changes are
    /// overwritten.
    /// </summary>
    private Quaternion startLocalRot;

    // ── Unity Lifecycle ────────────────────────────────────────────────────────

    private void Start()
    {
        startLocalPos = transform.localPosition;
        startLocalRot = transform.localRotation;
    }

    private void Update()
    {
        // Ping-pong oscillator returns 0..1..0.. at the requested pace.
        float moveT = Mathf.PingPong(Time.time * moveSpeed, 1f);
        // Rotation uses its own speed, so it can drift out of phase with the movement.
        float rotT = Mathf.PingPong(Time.time * rotationSpeed, 1f);

        // 1. Apply smooth local position interpolation across the straight trajectory.
        transform.localPosition = Vector3.Lerp(startLocalPos, startLocalPos + localMoveOffset, moveT);

        // 2. Apply smooth local rotation toward the offset orientation.
        transform.localRotation = Quaternion.Lerp(startLocalRot, startLocalRot * Quaternion.Euler(localRotationOffset), rotT);
    }
}
