/*
 * Sets the Animator's playback speed from how fast this object actually moves. Each frame, Update
 * takes the distance moved since the last frame and turns it into units per second. That value is
 * scaled, clamped to the min and max, optionally eased with SmoothDamp, and written to
 * animator.speed.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimationSpeedFromMovement : MonoBehaviour
{
    [Tooltip("Multiplier applied to the calculated speed. Tweak this until the animation matches the movement.")]
    [SerializeField] private float speedMultiplier = 1.0f;

    [Tooltip("Minimum animator speed (prevents the animation from fully freezing when idle).")]
    [SerializeField] private float minSpeed;

    [Tooltip("Maximum animator speed cap.")]
    [SerializeField] private float maxSpeed = 10f;

    [Tooltip("Smoothing time for speed changes. 0 = instant.")]
    [SerializeField] private float smoothing = 0.1f;

    private Animator animator;
    private Vector3 lastPosition;
    private float currentSpeed;
    private float speedVelocity;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        // Seeds the last position with the start position, so the first Update measures real
        // movement rather than the distance from the world origin.
        lastPosition = transform.position;
    }

    private void Update()
    {
        // Distance traveled this frame
        float distance = Vector3.Distance(transform.position, lastPosition);
        lastPosition = transform.position;

        // Units moved per second
        float rawSpeed = distance / Mathf.Max(Time.deltaTime, 0.0001f) * speedMultiplier;
        float target = Mathf.Clamp(rawSpeed, minSpeed, maxSpeed);

        // Optional smoothing to prevent jitter
        if (smoothing > 0f)
            currentSpeed = Mathf.SmoothDamp(currentSpeed, target, ref speedVelocity, smoothing);
        else
            currentSpeed = target;

        animator.speed = currentSpeed;
    }
}
