using UnityEngine;

/// <summary>
/// Tilts and shakes a car body from its own movement, adding offsets on top of the pose captured at
/// Start.
/// </summary>
public class CarBodyTilt : MonoBehaviour
{
    [Header("Tilt Settings")]
    [Tooltip("How much the body pitches forward/back on accel/brake (degrees per m/s²)")]
    public float pitchAmount = 1.5f;
    [Tooltip("How much the body rolls sideways during lateral accel (degrees per m/s²)")]
    public float rollAmount = 1.2f;
    [Tooltip("Max tilt in degrees on any axis")]
    public float maxTilt = 8f;
    [Tooltip("How quickly the body eases into the target tilt")]
    public float tiltSmoothing = 6f;

    [Header("Velocity Smoothing")]
    public float velocitySmoothing = 10f;
    public float accelSmoothing = 5f;

    [Header("Shake Settings")]
    [Tooltip("How fast the shake oscillates")]
    public float shakeFrequency = 25f;
    [Tooltip("Max positional shake offset in meters")]
    public float maxShakePositionAmount = 0.05f;
    [Tooltip("Max rotational shake in degrees")]
    public float maxShakeRotationAmount = 3f;
    [Tooltip("How quickly shake fades out (higher = faster decay)")]
    public float shakeDecay = 3f;

    [Tooltip("Continuous ambient shake (e.g. engine idle, rough road). 0 = off")]
    [Range(0f, 1f)] public float ambientShake = 0f;

    // Internal state
    private Vector3 lastWorldPos;
    private Vector3 smoothedVelocity;
    private Vector3 lastSmoothedVelocity;
    private Vector3 smoothedAccel;

    private Vector3 baseLocalPos;
    private Quaternion baseLocalRot;
    private Quaternion smoothedTiltRot;

    // Shake
    private float shakeTrauma;       // 0..1 shake intensity (Mario Kart style)
    private float shakeSeedX, shakeSeedY, shakeSeedZ;
    private float shakeSeedRX, shakeSeedRY, shakeSeedRZ;

    private void Start()
    {
        lastWorldPos = transform.position;
        // Position and rotation are rewritten every frame from these base values, so other changes
        // to the local pose are overwritten.
        baseLocalPos = transform.localPosition;
        baseLocalRot = transform.localRotation;
        smoothedTiltRot = baseLocalRot;

        shakeSeedX = Random.value * 100f;
        shakeSeedY = Random.value * 100f;
        shakeSeedZ = Random.value * 100f;
        shakeSeedRX = Random.value * 100f;
        shakeSeedRY = Random.value * 100f;
        shakeSeedRZ = Random.value * 100f;
    }

    private void LateUpdate()
    {
        float dt = Time.deltaTime;
        // Skips paused frames, where dividing by dt would make velocity and acceleration infinite.
        if (dt <= 0f) return;

        // --- 1. Smooth velocity from transform movement (avoids jitter) ---
        Vector3 worldPos = transform.position;
        Vector3 rawVelocity = (worldPos - lastWorldPos) / dt;
        lastWorldPos = worldPos;
        // Using dt times the rate as the lerp factor gives a frame-rate dependent ease; once dt
        // reaches 0.1 at rate 10 it jumps straight to the raw value.
        smoothedVelocity = Vector3.Lerp(smoothedVelocity, rawVelocity, dt * velocitySmoothing);

        // --- 2. Smooth acceleration from velocity changes ---
        Vector3 rawAccel = (smoothedVelocity - lastSmoothedVelocity) / dt;
        lastSmoothedVelocity = smoothedVelocity;
        smoothedAccel = Vector3.Lerp(smoothedAccel, rawAccel, dt * accelSmoothing);

        // --- 3. Convert world acceleration to local space of the car ---
        Transform reference = transform.parent != null ? transform.parent : transform;
        Vector3 localAccel = reference.InverseTransformDirection(smoothedAccel);

        // --- 4. Calculate tilt ---
        // Forward accel (+Z) -> pitch nose down (negative pitch in Unity)
        // Lateral accel (+X) -> roll to the side (negative roll for right turn)
        float targetPitch = Mathf.Clamp(-localAccel.z * pitchAmount, -maxTilt, maxTilt);
        float targetRoll = Mathf.Clamp(-localAccel.x * rollAmount, -maxTilt, maxTilt);

        Quaternion tiltRotation = Quaternion.Euler(targetPitch, 0f, targetRoll);

        // --- 5. Apply smoothed tilt to base rotation ---
        Quaternion baseRot = baseLocalRot * tiltRotation;
        // Eases from last frame's smoothed tilt, which holds no shake, so the shake rotation stays
        // out of the smoothing.
        Quaternion smoothedRot = Quaternion.Slerp(
            smoothedTiltRot,
            baseRot,
            dt * tiltSmoothing
        );
        smoothedTiltRot = smoothedRot;

        // --- 6. Trauma/shake (Mario Kart style: intensity^2 for snap feel) ---
        shakeTrauma = Mathf.Max(0f, shakeTrauma - shakeDecay * dt);
        // Squaring makes weak trauma very faint: 0.5 trauma gives only 0.25 power.
        float shakePower = shakeTrauma * shakeTrauma;
        // Blend discrete trauma with continuous ambient shake
        float totalShakePower = Mathf.Max(shakePower, ambientShake);

        Vector3 shakePosOffset = Vector3.zero;
        Quaternion shakeRotOffset = Quaternion.identity;

        if (totalShakePower > 0.0001f)
        {
            float t = Time.time * shakeFrequency;

            // Maps Perlin output from about 0..1 to -1..1; a separate seed per axis keeps the axes
            // out of step.
            float noiseX = (Mathf.PerlinNoise(shakeSeedX, t) - 0.5f) * 2f;
            float noiseY = (Mathf.PerlinNoise(shakeSeedY, t) - 0.5f) * 2f;
            float noiseZ = (Mathf.PerlinNoise(shakeSeedZ, t) - 0.5f) * 2f;

            float noiseRX = (Mathf.PerlinNoise(shakeSeedRX, t) - 0.5f) * 2f;
            float noiseRY = (Mathf.PerlinNoise(shakeSeedRY, t) - 0.5f) * 2f;
            float noiseRZ = (Mathf.PerlinNoise(shakeSeedRZ, t) - 0.5f) * 2f;

            shakePosOffset = new Vector3(noiseX, noiseY, noiseZ) * maxShakePositionAmount * totalShakePower;
            shakeRotOffset = Quaternion.Euler(
                noiseRX * maxShakeRotationAmount * totalShakePower,
                noiseRY * maxShakeRotationAmount * totalShakePower,
                noiseRZ * maxShakeRotationAmount * totalShakePower
            );
        }

        // The base position is restored every frame, so the body never drifts from shake offsets.
        transform.localPosition = baseLocalPos + shakePosOffset;
        transform.localRotation = smoothedRot * shakeRotOffset;
    }

    /// <summary>Add shake trauma (0..1). Stacks with existing trauma, capped at 1.</summary>
    public void AddShake(float intensity)
    {
        shakeTrauma = Mathf.Clamp01(shakeTrauma + intensity);
    }

    /// <summary>Directly set shake trauma to a specific value.</summary>
    public void SetShake(float intensity)
    {
        shakeTrauma = Mathf.Clamp01(intensity);
    }

    /// <summary>Instantly stop all shake and restore original position.</summary>
    public void StopShake()
    {
        // Position returns to base on the next LateUpdate unless ambientShake is above zero.
        shakeTrauma = 0f;
    }
}
