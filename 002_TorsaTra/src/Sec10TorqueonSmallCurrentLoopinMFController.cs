/*
 * Simulates a current loop swinging in a magnetic field as a damped pendulum and rotates the loop
 * object to match. Each physics step computes torque from N·I·A·B·sin θ, integrates angular
 * velocity and then the angle over the fixed time step, and writes the angle to the loop's Z
 * rotation. The setters change current and field strength while the simulation runs, and the field
 * setter also rescales the field arrow.
 */
using UnityEngine;

public class Sec10TorqueonSmallCurrentLoopinMFController : MonoBehaviour
{
    public string definition;
    [Header("Loop Parameters")]
    [Range(0f, 10f)]
    public float current = 2f;            // I (A)
    [Range(0.01f, 5f)]
    public float loopArea = 1f;           // A (m²)
    [Range(1, 50)]
    public int numberOfTurns = 10;        // N
    [Range(0f, 10f)]
    public float magneticFieldStrength = 3f; // B (T)

    [Header("Oscillation Control")]
    [Range(-180f, 180f)]
    public float initialTheta = 60f;      // in degrees
    [Range(0f, 5f)]
    public float damping = 0.5f;          // γ
    [Range(0.1f, 10f)]
    public float momentOfInertia = 2f;    // I_rot

    [Header("References")]
    [SerializeField] private Transform loopTransform;       // The current loop object
    [SerializeField] private Transform fieldTransform;      // Visual field arrow

    [Header("Live Values (Read Only)")]
    [SerializeField] private float thetaDegrees;
    [SerializeField] private float angularVelocity;
    [SerializeField] private float torque;

    private float thetaRad;

    void Start()
    {
        // Only θ is set here; angular velocity keeps its serialized value, which is zero unless
        // changed in the inspector.
        thetaRad = initialTheta * Mathf.Deg2Rad;
        ApplyRotation();
    }

    public void SetMagneticFieldStrength(float fieldStrength)
    {
        magneticFieldStrength = fieldStrength;

        // Remap 0–10 → 0–1 for visuals
        float normalized = Mathf.Lerp(0f, 1f, Mathf.InverseLerp(0f, 10f, fieldStrength));

        // Scale the field arrow along X
        fieldTransform.localScale = new Vector3(
            normalized,
            fieldTransform.localScale.y,
            fieldTransform.localScale.z
        );
    }

    void FixedUpdate()
    {
        // Physics runs in FixedUpdate so each step uses the constant Time.fixedDeltaTime; angular
        // velocity is updated first and the new value then moves the angle.
        SimulateDampedOscillation();
        ApplyRotation();
    }

    void SimulateDampedOscillation()
    {
        // Torque = μ × B × sin(θ)
        float magneticMoment = numberOfTurns * current * loopArea;
        // The minus sign makes torque pull θ back toward zero. Example with defaults: μ = 10 × 2 ×
        // 1 = 20, B = 3, θ = 60° gives about -52.
        torque = -magneticMoment * magneticFieldStrength * Mathf.Sin(thetaRad);

        // Angular acceleration = (τ - γ ω) / I_rot
        float angularAcceleration =
            (torque - damping * angularVelocity) / momentOfInertia;

        // Integrate angular velocity
        angularVelocity += angularAcceleration * Time.fixedDeltaTime;

        // Integrate angle
        thetaRad += angularVelocity * Time.fixedDeltaTime;

        // Store degrees for display
        thetaDegrees = thetaRad * Mathf.Rad2Deg;
    }

    void ApplyRotation()
    {
        // Only thetaDegrees drives the visual; the angle is not wrapped, so it can grow past ±360
        // with no change to the rotation shown.
        loopTransform.localRotation = Quaternion.Euler(0f, 0f, thetaDegrees);
    }

    public void SetCurrentFlow(float val)
    {
        // Takes effect on the next physics step through the magnetic moment; the inspector range
        // of 0–10 is not enforced here.
        current = val;
    }

}
