/*
 * Moves a Rigidbody without gravity, either drifting in a random direction or heading straight at
 * a magnet transform. Outside magnet mode the velocity is randomized again at start, on each
 * collision, on click, and whenever speed drops below 0.01. While the magnet is on, FixedUpdate
 * steers the body toward it at magnetSpeed on every physics step.
 */
using UnityEngine;

namespace Chemistry
{
    [RequireComponent(typeof(Rigidbody))]
    public class SphereBehavior : MonoBehaviour
    {
        private Rigidbody rb;
        private bool magnetOn = false;
        private Transform magnet;

        public float myVelocity;

        public float floatSpeed = 2f;       // Constant floating speed
        public float magnetSpeed = 5f;      // Speed when magnet is active

        void Start()
        {
            rb = GetComponent<Rigidbody>();
            rb.useGravity = false; // So they float freely
            rb.linearVelocity = GetRandomDirection() * floatSpeed;
        }

        void FixedUpdate()
        {
            if (magnetOn && magnet != null)
            {
                // When the sphere sits exactly on the magnet, the difference is zero and
                // normalizing it gives zero, so the sphere stops there.
                Vector3 dir = (magnet.position - transform.position).normalized;
                rb.linearVelocity = dir * magnetSpeed;
            }

            myVelocity = rb.linearVelocity.magnitude;

            if (myVelocity < 0.01f && !magnetOn)
            {
                rb.linearVelocity = GetRandomDirection() * floatSpeed;
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!magnetOn)
            {
                rb.linearVelocity = GetRandomDirection() * floatSpeed;
            }
        }

        void OnMouseDown()
        {
            if (!magnetOn)
            {
                rb.linearVelocity = GetRandomDirection() * floatSpeed;
            }
        }

        private Vector3 GetRandomDirection()
        {
            // Each component lies in [-1, 1] and the vector is not normalized, so drift speed
            // ranges from 0 to about 1.73 × floatSpeed. For example, (1, 1, 1) × 2 gives about
            // 3.46.
            return new Vector3(
                Random.Range(-1f, 1f),
                Random.Range(-1f, 1f),
                Random.Range(-1f, 1f)
            );
        }

        public void EnableMagnet(Transform magnetTransform)
        {
            magnet = magnetTransform;
            magnetOn = true;
        }

        public void DisableMagnet()
        {
            magnet = null;
            magnetOn = false;
            rb.linearVelocity = GetRandomDirection() * floatSpeed;
        }
    }
}
