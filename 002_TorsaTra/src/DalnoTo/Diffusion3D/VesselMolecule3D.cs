/*
 * Moves one molecule in straight lines inside a spherical chamber. It bounces off the wall except
 * inside a cone around an escape direction, where it leaves. Its position is stored relative to
 * the chamber centre, so SetCenter carries it along with a moving chamber. On escape it passes the
 * wall point and its velocity to the callback, then destroys itself.
 */
using System;
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    public class VesselMolecule3D : MonoBehaviour
    {
        private Vector3 _center;
        private float _radius;
        private Vector3 _escapeDir;
        private float _escapeCosThreshold;
        private Vector3 _localPos;
        private Vector3 _velocity;
        private Vector3 _tumbleAxis;
        private float _tumbleSpeed;
        private Action<Vector3, Vector3> _onEscape;
        private bool _escaped;

        /// <summary>
        /// escapeConeDegrees: escapeDirection থেকে কত ডিগ্রি কোণের মধ্যে দেয়াল ছুঁলে অণু বেরিয়ে যাবে
        /// (ছোট = সরু হোল)। বাকি সবখানে অণু chamber-এর দেয়াল থেকে বাউন্স করে ভেতরেই ঘুরে বেড়ায়।
        /// </summary>
        public void Init(
            Vector3 center, float radius, Vector3 escapeDirection, float escapeConeDegrees,
            float speed, float speedVariance, Action<Vector3, Vector3> onEscape)
        {
            _center = center;
            _radius = Mathf.Max(0.02f, radius);
            _escapeDir = escapeDirection.sqrMagnitude > 0.0001f ? escapeDirection.normalized : Vector3.up;
            // The cone half-angle is held to 1–89°; a wall hit escapes when its normal's dot with
            // the escape axis reaches the cosine, for example 0.866 for 30°.
            _escapeCosThreshold = Mathf.Cos(Mathf.Clamp(escapeConeDegrees, 1f, 89f) * Mathf.Deg2Rad);
            _onEscape = onEscape;

            // scattered through the volume, not just on the surface
            float r = _radius * Mathf.Pow(UnityEngine.Random.value, 1f / 3f);
            // The cube root of a uniform value spreads start points evenly through the volume
            // rather than bunching them near the centre.
            _localPos = UnityEngine.Random.onUnitSphere * r;

            // Speed is randomised by ±variance but kept at 0.03 or more.
            float s = Mathf.Max(0.03f, speed + UnityEngine.Random.Range(-speedVariance, speedVariance));
            _velocity = UnityEngine.Random.onUnitSphere * s;
            _tumbleAxis = UnityEngine.Random.onUnitSphere;
            _tumbleSpeed = UnityEngine.Random.Range(25f, 90f);

            transform.position = _center + _localPos;
        }

        public void SetCenter(Vector3 center) { _center = center; }

        private void Update()
        {
            if (_escaped) return;
            _localPos += _velocity * Time.deltaTime;

            float dist = _localPos.magnitude;
            // The small-distance check keeps the division for the normal defined.
            if (dist > _radius && dist > 0.0001f)
            {
                var normal = _localPos / dist;
                bool atPoleOpening = Vector3.Dot(normal, _escapeDir) >= _escapeCosThreshold;
                if (atPoleOpening)
                {
                    _escaped = true;
                    _onEscape?.Invoke(_center + normal * _radius, _velocity);
                    Destroy(gameObject);
                    return;
                }
                // Outside the cone the velocity is mirrored about the wall normal, and the
                // molecule is snapped back onto the wall so it cannot drift out.
                _velocity = Vector3.Reflect(_velocity, normal);
                _localPos = normal * _radius;
            }

            transform.position = _center + _localPos;
            transform.Rotate(_tumbleAxis * _tumbleSpeed * Time.deltaTime, Space.World);
        }
    }
}
