/*
 * Moves one particle through uniform electric and magnetic fields by a fixed-step Euler
 * integration of the Lorentz force. ResetSimulation places it at the world origin with the chosen
 * initial direction and speed. Each FixedUpdate rebuilds B and the signed charge from the current
 * inspector values, then updates velocity, then position, and publishes the force and Larmor
 * radius.
 */
using UnityEngine;

public class LorentzForceSimulator : MonoBehaviour
{
    public enum ChargeType { Positive, Negative }
    public enum InitialDirection { X, Y, Z, Diagonal }

    [Header("Particle Properties")]
    public Transform particle;
    public float particleMass = 1f;
    [Range(0.01f, 10f)]
    public float chargeMagnitude = 2f;
    public ChargeType chargeType = ChargeType.Positive;

    [Header("Initial Velocity")]
    [Range(0.1f, 20f)]
    public float speed = 4f;
    public InitialDirection initialDirection = InitialDirection.X;

    [Header("Electric Field (E)")]
    public Vector3 electricField = Vector3.zero; // e.g. (0, 0, 0) = no E field

    [Header("Magnetic Field (B)")]
    [Tooltip("The direction of the magnetic field")]
    public Vector3 magneticDirection = new Vector3(0, 0, 1);
    [Range(0f, 10f)]
    public float magneticMagnitude = 2f;

    [Header("Simulation Settings")]
    public float timeStep = 0.02f;
    public bool paused = false;

    [Header("Live Physics Data (Read Only)")]
    public Vector3 currentForce;
    public float forceMagnitude;
    public float currentLarmorRadius; // Only valid when E = 0

    private Vector3 position;
    private Vector3 velocity;
    private float chargeSign;

    void Start()
    {
        if (particle == null) { Debug.LogError("Particle Transform not assigned."); enabled = false; return; }
        ResetSimulation();
    }

    void FixedUpdate()
    {
        if (paused) return;

        Vector3 B = magneticDirection.normalized * magneticMagnitude;

        chargeSign = (chargeType == ChargeType.Positive) ? 1f : -1f;
        float q = chargeSign * chargeMagnitude;

        // F = q(E + v × B)
        Vector3 vxB = Vector3.Cross(velocity, B);
        // Example: v = (4,0,0), B = (0,0,2) and q = +2 give v × B = (0,-8,0) and a force of
        // (0,-16,0), perpendicular to the motion.
        currentForce = q * (electricField + vxB);
        forceMagnitude = currentForce.magnitude;

        Vector3 acceleration = currentForce / particleMass;
        velocity += acceleration * timeStep;

        // Normalize speed only when E is zero (pure circular motion)
        if (electricField == Vector3.zero && B.magnitude > 0)
        {
            // With only B acting, the force is perpendicular to v, so an Euler step lengthens v
            // (|v'|² = |v|² + |a·dt|²). Rescaling to speed cancels that drift. Example radius:
            // mass 1, speed 4, |q| 2 and B 2 give r = 4 / 4 = 1.
            velocity = velocity.normalized * speed;
            // Larmor radius: r = m·v / (|q|·B)
            currentLarmorRadius = (particleMass * speed) / (Mathf.Abs(q) * B.magnitude);
        }
        else
        {
            currentLarmorRadius = 0;
        }

        position += velocity * timeStep;
        particle.position = position;
    }

    public void ResetSimulation()
    {
        position = Vector3.zero;
        particle.position = position;

        switch (initialDirection)
        {
            case InitialDirection.X: velocity = Vector3.right * speed; break;
            case InitialDirection.Y: velocity = Vector3.up * speed; break;
            case InitialDirection.Z: velocity = Vector3.forward * speed; break;
            // Diagonal is (1,1,0) normalised, so a speed of 4 gives about (2.83, 2.83, 0).
            case InitialDirection.Diagonal: velocity = (Vector3.right + Vector3.up).normalized * speed; break;
        }
    }
}
