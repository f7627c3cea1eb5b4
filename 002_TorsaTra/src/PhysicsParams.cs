/*
 * Serializable holder for a body's mass, forces, velocity, surface angle, gravity and friction
 * coefficients.
 */
using UnityEngine;

[System.Serializable]
public class PhysicsParams
{
    public float mass = 1f;
    public Vector3 appliedForce;
    public float surfaceAngle;
    public Vector3 velocity;
    public float gravity = 9.81f;
    public float muStatic = 0.5f;
    public float muKinetic = 0.3f;
}
