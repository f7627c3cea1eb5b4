/*
 * Circles an object in the horizontal plane around its local position at Init, with a vertical bob
 * at twice the orbit frequency. It also turns the object to face its direction of travel.
 */
using System;
using UnityEngine;

namespace EnvironmentSystem
{
    public class OrbitMovement : MonoBehaviour, IEnvironmentMovement
    {
        private float _angularSpeed;
        private float _radius;
        private float _verticalAmplitude;
        private float _angleDegrees;
        private Vector3 _center;

        public void Init(MovementProfile profile, Transform anchor, System.Random rng)
        {
            float speed = EnvironmentRandom.Range(rng, profile.speedRange.x, profile.speedRange.y);
            // The random speed scales turnSpeed, so speed 1.5 with turnSpeed 30 gives 45 degrees
            // per second.
            _angularSpeed = speed * profile.turnSpeed;
            _radius = profile.orbitRadius;
            _verticalAmplitude = profile.verticalRange;
            _angleDegrees = (float)rng.NextDouble() * 360f;
            _center = transform.localPosition;
        }

        private void Update()
        {
            // Adding speed times deltaTime each frame keeps the angle rate independent of frame
            // rate. For example, 30 degrees per second completes a circle in 12 seconds.
            _angleDegrees += _angularSpeed * Time.deltaTime;
            float angleRad = _angleDegrees * Mathf.Deg2Rad;
            Vector3 offset = new Vector3(
                Mathf.Cos(angleRad) * _radius,
                Mathf.Sin(angleRad * 2f) * _verticalAmplitude,
                Mathf.Sin(angleRad) * _radius
            );
            transform.localPosition = _center + offset;

            // This is the derivative of the circle's cos/sin position, so it points along the
            // direction of motion.
            Vector3 tangent = new Vector3(-Mathf.Sin(angleRad), 0f, Mathf.Cos(angleRad));
            if (tangent.sqrMagnitude > 0.0001f)
            {
                transform.rotation = Quaternion.LookRotation(tangent);
            }
        }
    }
}
