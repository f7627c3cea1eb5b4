// Stand-in for UnityEngine (physics and 2D physics modules): Rigidbody and Rigidbody2D. No simulation runs:
// values are kept; an impulse or velocity change alters the velocity at once (plain arithmetic), while a
// continuous force or acceleration would be applied by the simulation step, which does not run.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            if (mode == ForceMode.Impulse) linearVelocity += force / mass;
            else if (mode == ForceMode.VelocityChange) linearVelocity += force;
        }
        /// <summary>
        /// The position argument is ignored here, so only the linear velocity can change. Unity's
        /// AddForceAtPosition also applies a torque when the point is away from the centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);
        /// <summary>
        /// This sets the transform at once. Unity moves the body to the target during the next
        /// physics step instead.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;
        // Sleeping only pauses the simulation of a body, which does not run here.
        public void Sleep() { }
        public void WakeUp() { }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public bool freezeRotation { get; set; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (mode == ForceMode2D.Impulse) linearVelocity += force / mass;
        }
        public void MoveRotation(float angle) => transform.rotation = Quaternion.Euler(0f, 0f, angle);
    }
}
