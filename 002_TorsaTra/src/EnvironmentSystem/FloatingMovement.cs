/*
 * Bobs an object up and down around the local position captured in Init. A random start phase
 * keeps instances from moving in step.
 */
using System;
using UnityEngine;

namespace EnvironmentSystem
{
    public class FloatingMovement : MonoBehaviour, IEnvironmentMovement
    {
        private float _speed;
        private float _amplitude;
        private float _phase;
        private Vector3 _basePosition;

        public void Init(MovementProfile profile, Transform anchor, System.Random rng)
        {
            _speed = EnvironmentRandom.Range(rng, profile.speedRange.x, profile.speedRange.y);
            _amplitude = profile.verticalRange;
            _phase = (float)rng.NextDouble() * Mathf.PI * 2f;
            _basePosition = transform.localPosition;
        }

        private void Update()
        {
            // With amplitude 0.3, speed 1 and phase 0, at Time.time = π/2 the offset is +0.3, the
            // top of the bob.
            float offset = Mathf.Sin(Time.time * _speed + _phase) * _amplitude;
            transform.localPosition = _basePosition + Vector3.up * offset;
        }
    }
}
