/*
 * Steps one object each frame. It mirrors the slope angle onto a surface visual and gets forces
 * and acceleration from PhysicsSolver using the shared parameters. It then integrates velocity
 * followed by position, and passes the solver to a ForceVisualizer on the same object if one
 * exists. The setters let UI events change the parameters between frames.
 */
using UnityEngine;

public class SimulationManager : MonoBehaviour
{
    [Header("Physics Configuration")]
    public PhysicsParams parameters;
    [Header("Simulation Settings")]
    [Range(0f, 5f)] public float timeScale = 1f;
    
    public Transform surfaceVisual; // The slope/floor to rotate

    private PhysicsSolver solver;
    private ForceVisualizer visualizer;

    private void Awake()
    {
        solver = new PhysicsSolver();
        visualizer = GetComponent<ForceVisualizer>();
    }

    private void Update()
    {
        // A timeScale of 0 freezes motion; 2 doubles the step.
        float dt = Time.deltaTime * timeScale;

        // 1. Update Environment
        if (surfaceVisual != null)
        {
            surfaceVisual.rotation = Quaternion.Euler(0, 0, parameters.surfaceAngle);
        }

        // 2. Physics Iteration
        solver.Solve(parameters, dt);
        // Velocity is updated before position, so the new velocity moves the object this frame.
        // For example, a = 2 and dt = 0.02 add 0.04 to the velocity.
        parameters.velocity += solver.Acceleration * dt;
        transform.position += parameters.velocity * dt;

        // 3. Visuals
        if (visualizer != null)
        {
            visualizer.UpdateVisuals(transform.position, solver, parameters);
        }
    }

    #region Public API (For Unity Event Subscription)
    public void SetMass(float m)             => parameters.mass = m;
    public void SetFrictionStatic(float mu)  => parameters.muStatic = mu;
    public void SetFrictionKinetic(float mu) => parameters.muKinetic = mu;
    public void SetAppliedForceX(float fx)   => parameters.appliedForce.x = fx;
    public void SetSlopeAngle(float angle)   => parameters.surfaceAngle = angle;
    #endregion
}
