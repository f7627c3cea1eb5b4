/*
 * Configures one reusable movement behavior as an asset. behaviorType picks the kind, and the
 * other fields tune it. FloatingMovement reads verticalRange, DriftMovement reads wanderRadius,
 * and OrbitMovement reads orbitRadius, turnSpeed and verticalRange. All three draw a per-instance
 * speed from speedRange using the generator passed to their Init.
 */
using UnityEngine;

namespace EnvironmentSystem
{
    [CreateAssetMenuAttribute(menuName = "Environment/Movement Profile", fileName = "NewMovementProfile")]
    public class MovementProfile : ScriptableObject
    {
        [Tooltip("Which reusable movement behavior to attach at spawn time.")]
        public MovementBehaviorType behaviorType = MovementBehaviorType.Floating;

        [Tooltip("Per-instance speed is randomized within this range for natural variation.")]
        public Vector2 speedRange = new Vector2(0.5f, 1.5f);

        [Tooltip("Floating: vertical bob amplitude. Orbit: vertical bob while orbiting.")]
        public float verticalRange = 0.3f;
        [Tooltip("Drift: horizontal wander radius around the spawn point.")]
        public float wanderRadius = 1f;
        [Tooltip("Orbit: distance from the spawn point's orbit center.")]
        public float orbitRadius = 2f;
        [Tooltip("Orbit: rotation speed in degrees/second (scaled by the randomized speed above).")]
        public float turnSpeed = 30f;
        [Tooltip("Reserved for subtler per-behavior variation in later passes.")]
        public float noiseAmount = 0.2f;

        [Tooltip("PlantSway: read by a shader exposing a _SwaySpeed float property.")]
        public float swaySpeed = 1f;
        [Tooltip("PlantSway: read by a shader exposing a _SwayAmount float property.")]
        public float swayAmount = 0.15f;
    }
}
