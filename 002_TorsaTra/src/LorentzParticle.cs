/*
 * Simulates a charged particle in a fixed +z magnetic field plus an optional uniform electric
 * field, moving it in its parent's local space. ResetSimulation returns it to the start position
 * recorded in Start and launches it at angle theta from the field axis. FixedUpdate applies the
 * Lorentz force with an Euler step and then refreshes the optional arrows. SetValues changes the
 * slider-driven settings and restarts the run, so the new values apply from the start.
 */
using UnityEngine;

public class LorentzParticle : MonoBehaviour
{
    [Header("Particle Properties")]
    public Transform particle;
    public float mass = 1f;
    [Range(0, 5)] public float chargeMagnitude = 1f;
    public enum ChargeType { Positive, Negative }
    public ChargeType chargeType = ChargeType.Positive;

    [Header("Initial Motion (Theta)")]
    [Range(0, 20)] public float speed = 2f;
    [Range(0, 180)] public float thetaDeg = 90f;

    [Header("Field Properties")]
    [Range(0, 10)] public float magneticFieldStrength = 1f;
    public Vector3 electricField = Vector3.zero;

    [Header("Simulation")]
    public float timeStep = 0.02f;
    public bool simulate = true;
    public float arrowScale = 1f;

    [Header("Visuals")]
    public VectorArrow velocityArrow;
    public VectorArrow magneticFieldArrow;
    public VectorArrow forceArrow;
    public TrailRenderer trail;

    [Header("Computed Outputs (Read Only)")]
    [SerializeField] Vector3 currentVelocity;
    [SerializeField] Vector3 forceVector;
    [SerializeField] float forceMagnitude;
    [SerializeField] float larmorRadius;

    Vector3 startPos;
    Vector3 magneticField;

    void Start()
    {
        if (particle == null) particle = transform;
        startPos = particle.localPosition;
        ResetSimulation();
    }

    void FixedUpdate()
    {
        if (!simulate) return;

        // B = +z direction
        magneticField = Vector3.forward * magneticFieldStrength;
        float q = ((chargeType == ChargeType.Positive) ? 1f : -1f) * chargeMagnitude;

        // F = q(E + v×B)
        Vector3 vxB = Vector3.Cross(currentVelocity, magneticField);
        forceVector = q * (electricField + vxB);
        forceMagnitude = forceVector.magnitude;

        // Mass is clamped to at least 0.0001, so a zero or negative mass can neither divide by
        // zero nor flip the direction of the acceleration.
        Vector3 acceleration = forceVector / Mathf.Max(mass, 0.0001f);
        currentVelocity += acceleration * timeStep;

        if (electricField == Vector3.zero && magneticFieldStrength > 0)
        {
            // When only B acts, the speed is restored each step to offset Euler drift. Example:
            // mass 1, speed 2, |q| 1 and strength 1 give a radius of 2.
            currentVelocity = currentVelocity.normalized * speed;
            larmorRadius = (mass * speed) / (Mathf.Abs(q) * magneticFieldStrength);
        }

        particle.localPosition += currentVelocity * timeStep;
        UpdateVisuals();
    }

    public void ResetSimulation()
    {
        particle.localPosition = startPos;
        trail?.Clear();
        float thetaRad = thetaDeg * Mathf.Deg2Rad;
        // Theta is measured from +z, the field axis, within the xz plane. A theta of 90 gives
        // (speed, 0, 0), straight across the field. A theta of 0 gives (0, 0, speed), along the
        // field, where v × B is zero and no magnetic force acts.
        currentVelocity = new Vector3(speed * Mathf.Sin(thetaRad), 0, speed * Mathf.Cos(thetaRad));
        UpdateVisuals();
    }

    void UpdateVisuals()
    {
        velocityArrow?.Set(currentVelocity, currentVelocity.magnitude * arrowScale);
        magneticFieldArrow?.Set(magneticField, magneticFieldStrength * arrowScale);
        forceArrow?.Set(forceVector, forceMagnitude * arrowScale);
    }

    public void SetValues(float? chargeVal = null, float? velocityVal = null, float? magneticFieldVal = null, float? thetaVal = null)
    {

        if (chargeVal != null) { chargeMagnitude = (float)chargeVal; }
        if (velocityVal != null) { speed = (float)velocityVal; }
        if (magneticFieldVal != null) { magneticFieldStrength = (float)magneticFieldVal; }
        if (thetaVal != null) { thetaDeg = (float)thetaVal; }
        ResetSimulation();
    }
}
