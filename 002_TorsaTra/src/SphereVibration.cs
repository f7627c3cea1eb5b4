using UnityEngine;

public class SphereVibration : MonoBehaviour
{
    [Header("Vibration Settings")]
    [Tooltip("Amplitude of the shake (strength of vibration)")]
    public float vibrationStrength = 0.1f;

    [Tooltip("Speed of the vibration (how fast it shakes)")]
    public float vibrationSpeed = 20f;

    [Tooltip("How long the vibration lasts (-1 for infinite)")]
    public float vibrationDuration = -1f;

    private Vector3 originalPosition;
    private float elapsedTime;
    private bool isVibrating;

    /// <summary>
    /// The rest position is captured once here, so moving the object later makes StopVibration snap
    /// it back to this old spot.
    /// </summary>
    void Start()
    {
        // Store the object's original position
        originalPosition = transform.localPosition;

        StartVibration();
    }

    void Update()
    {
        if (isVibrating)
        {
            elapsedTime += Time.deltaTime;

            // If duration is set and exceeded, stop vibrating
            if (vibrationDuration > 0 && elapsedTime > vibrationDuration)
            {
                StopVibration();
            }
            else
            {
                // Vibrate the object
                Vector3 shakeOffset = Random.insideUnitSphere * vibrationStrength;
                // A vibrationSpeed of 0 gives sin(0) = 0, leaving the object still at its rest
                // position while isVibrating stays true.
                transform.localPosition = originalPosition + shakeOffset * Mathf.Sin(Time.time * vibrationSpeed);
            }
        }
    }

    /// <summary>
    /// Starts the vibration effect.
    /// </summary>
    /// <param name="duration">Optional: Duration of the vibration (-1 for infinite).</param>
    public void StartVibration(float duration = -1f)
    {
        // Zero or negative arguments keep the current duration rather than overwrite it.
        if (duration > 0)
        {
            vibrationDuration = duration;
        }

        isVibrating = true;
        elapsedTime = 0f;
    }

    /// <summary>
    /// Stops the vibration effect and resets position.
    /// </summary>
    public void StopVibration()
    {
        isVibrating = false;
        transform.localPosition = originalPosition; // Reset to original position
    }
}
