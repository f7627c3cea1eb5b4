/*
 * Turns this object toward the direction given by an IDirectionProvider using a damped spring, so
 * it overshoots and settles instead of snapping. Awake disables the component when the reference
 * does not implement the interface, so Update never runs without a provider.
 */
using UnityEngine;

public class DirectionalWobbleRotator : MonoBehaviour
{
    [Header("Direction Source")]
    [SerializeField] private MonoBehaviour directionSource;
    private IDirectionProvider provider;

    [Header("Wobble Settings")]
    public float wobbleStrength = 3f;
    public float damping = 0.9f;

    private Vector3 angularVelocity;

    void Awake()
    {
        provider = directionSource as IDirectionProvider;
        if (provider == null)
        {
            Debug.LogError($"{name}: Direction source must implement IDirectionProvider");
            enabled = false;
        }
    }

    void Update()
    {
        Vector3 targetDir = provider.GetDirection();
        if (targetDir.sqrMagnitude == 0f) return;

        // This is the world-space rotation that carries the current orientation onto the target,
        // and it matches the pre-multiplication applied below.
        Quaternion desiredRotation =
            Quaternion.LookRotation(targetDir) *
            Quaternion.Inverse(transform.rotation);

        desiredRotation.ToAngleAxis(out float angle, out Vector3 axis);

        // Wrapping the angle into -180..180 makes the spring push the shorter way round.
        if (angle > 180f)
            angle -= 360f;

        Vector3 wobbleForce = axis * angle * wobbleStrength;

        angularVelocity += wobbleForce * Time.deltaTime;
        angularVelocity *= damping;

        transform.rotation =
            Quaternion.AngleAxis(
                angularVelocity.magnitude * Time.deltaTime,
                angularVelocity.normalized
            ) * transform.rotation;
    }
}
