/*
 * Resolves the forces on a block on a slope tilted by surfaceAngle about Z: gravity, a normal
 * force clamped at zero, and Coulomb friction. Friction is kinetic while the block moves or when
 * the along-slope push beats static grip; otherwise it exactly cancels that push. Results stay in
 * read-only properties for the caller to integrate and draw.
 */
using UnityEngine;

public class PhysicsSolver
{
    public Vector3 ForceGravity { get; private set; }
    public Vector3 ForceNormal { get; private set; }
    public Vector3 ForceFriction { get; private set; }
    public Vector3 ForceNet { get; private set; }
    public Vector3 Acceleration { get; private set; }
    public bool IsStatic { get; private set; } = true;

    public void Solve(PhysicsParams p, float dt)
    {
        Vector3 slopeNormal = Quaternion.Euler(0, 0, p.surfaceAngle) * Vector3.up;
        Vector3 slopeParallel = Quaternion.Euler(0, 0, p.surfaceAngle) * Vector3.right;

        ForceGravity = Vector3.down * (p.mass * p.gravity);
        
        float FgPerp = Vector3.Dot(ForceGravity, slopeNormal);
        float FappPerp = Vector3.Dot(p.appliedForce, slopeNormal);
        
        // The normal force balances the into-surface parts of gravity and the applied force. For
        // example, a flat slope with m = 10, g = 9.81 and no push gives 98.1 N. It is clamped at 0
        // when the push lifts the block off.
        float normalMag = -(FgPerp + FappPerp);
        normalMag = Mathf.Max(0, normalMag);
        ForceNormal = slopeNormal * normalMag;

        Vector3 F_net_parallel = Vector3.Project(p.appliedForce + ForceGravity, slopeParallel);
        
        float F_s_max = normalMag * p.muStatic;
        float F_k = normalMag * p.muKinetic;

        // Speeds under 0.001 count as at rest. Kinetic friction then opposes the velocity
        // direction.
        if (p.velocity.magnitude > 0.001f)
        {
            IsStatic = false;
            ForceFriction = -p.velocity.normalized * F_k;
        }
        else
        {
            if (F_net_parallel.magnitude > F_s_max)
            {
                IsStatic = false;
                ForceFriction = -F_net_parallel.normalized * F_k;
            }
            else
            {
                IsStatic = true;
                // Static friction is the parallel push reversed, so the along-slope net force is
                // zero.
                ForceFriction = -F_net_parallel;
            }
        }

        ForceNet = ForceGravity + ForceNormal + p.appliedForce + ForceFriction;

        if (IsStatic)
        {
            Acceleration = Vector3.zero;
            p.velocity = Vector3.zero;
        }
        else
        {
            Acceleration = ForceNet / p.mass;
        }
    }
}
