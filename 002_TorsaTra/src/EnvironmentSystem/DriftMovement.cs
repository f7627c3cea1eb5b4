/*
 * Makes an object wander smoothly in X and Z around the local position it had when Init ran. Y is
 * left unchanged.
 */
using System;
using UnityEngine;

namespace EnvironmentSystem
{
    public class DriftMovement : MonoBehaviour, IEnvironmentMovement
    {
        private float _speed;
        private float _radius;
        private float _noiseSeedX;
        private float _noiseSeedZ;
        private Vector3 _basePosition;

        public void Init(MovementProfile profile, Transform anchor, System.Random rng)
        {
            // Speed comes from the shared generator, so a fixed seed gives the same speed and
            // noise offsets on every run.
            _speed = EnvironmentRandom.Range(rng, profile.speedRange.x, profile.speedRange.y);
            _radius = profile.wanderRadius;
            _noiseSeedX = (float)rng.NextDouble() * 1000f;
            _noiseSeedZ = (float)rng.NextDouble() * 1000f;
            _basePosition = transform.localPosition;
        }

        private void Update()
        {
            float t = Time.time * _speed;
            // Perlin noise returns about 0..1, so subtracting 0.5 and doubling maps it to about
            // -1..1. With radius 1, a sample of 0.75 gives x = 0.5.
            float x = (Mathf.PerlinNoise(t, _noiseSeedX) - 0.5f) * 2f * _radius;
            float z = (Mathf.PerlinNoise(_noiseSeedZ, t) - 0.5f) * 2f * _radius;
            transform.localPosition = _basePosition + new Vector3(x, 0f, z);
        }
    }
}
