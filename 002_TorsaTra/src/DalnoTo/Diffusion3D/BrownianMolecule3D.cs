/*
 * Moves an object around inside a sphere whose center can move. Init picks a random start point
 * and velocity, and Update moves the offset each frame, reflects the velocity at the wall, then
 * places the transform at center plus offset and spins it about a fixed random axis. SetRadius and
 * SetCenter may be called at any time; a smaller radius pulls the particle back to the wall at
 * once.
 */
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// Particle confined to a spherical vessel, moving in a straight line at a fixed speed
    /// and bouncing elastically off the wall while tumbling.
    /// </summary>
    public class BrownianMolecule3D : MonoBehaviour
    {
        private Vector3 _center;
        private float _radius;
        private Vector3 _localPos;
        private Vector3 _velocity;
        private Vector3 _tumbleAxis;
        private float _tumbleSpeed;

        public void Init(Vector3 center, float radius, float speed = 1.4f, float speedVariance = 0.6f)
        {
            _center = center;
            _radius = Mathf.Max(0.02f, radius);
            // A cube root of a uniform value spreads points evenly through the volume; for
            // example, Random.value 0.125 puts the start at half the radius.
            float r = _radius * Mathf.Pow(Random.value, 1f / 3f);
            _localPos = Random.onUnitSphere * r;
            // With the defaults, 1.4 ± 0.6 gives a speed from 0.8 to 2.0, with a floor of 0.05.
            float v = Mathf.Max(0.05f, speed + Random.Range(-speedVariance, speedVariance));
            _velocity = Random.onUnitSphere * v;
            _tumbleAxis = Random.onUnitSphere;
            _tumbleSpeed = Random.Range(30f, 110f);
            transform.position = _center + _localPos;
        }

        public void SetRadius(float radius)
        {
            _radius = Mathf.Max(0.02f, radius);
            BounceIfOutside();
        }

        public void SetCenter(Vector3 center) { _center = center; }

        private void Update()
        {
            _localPos += _velocity * Time.deltaTime;
            BounceIfOutside();
            transform.position = _center + _localPos;
            transform.Rotate(_tumbleAxis * (_tumbleSpeed * Time.deltaTime), Space.World);
        }

        private void BounceIfOutside()
        {
            float dist = _localPos.magnitude;
            if (dist <= _radius || dist < 0.0001f) return;
            Vector3 normal = _localPos / dist;
            // Reflecting about the outward normal and then snapping to the surface keeps the
            // particle from staying outside the wall and bouncing again next frame.
            _velocity = Vector3.Reflect(_velocity, normal);
            _localPos = normal * _radius;
        }
    }
}
