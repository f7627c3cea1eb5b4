/*
 * Holds the settings for the water the gametes drift in: a steady current, eddy strength, size and
 * rate of change, and how strongly and how far fish wakes stir the water, plus a preset of default
 * values.
 */
using UnityEngine;

namespace BIO_CHA_2.Spawning
{
    /// <summary>
    /// The water the gametes drift in: a steady current, eddies on top of it, and
    /// the wakes the swimming fish leave.
    /// </summary>
    [System.Serializable]
    public struct WaterFlowSettings
    {
        [Tooltip("Steady drift of the whole body of water, in water-space units per second.")]
        public Vector3 current;

        [Tooltip("Strength of the swirling eddies on top of the current (units per second).")]
        [Min(0f)] public float turbulence;

        [Tooltip("Typical size of an eddy, in water-space units.")]
        [Min(0.05f)] public float eddySize;

        [Tooltip("How quickly the eddies change shape (radians per second).")]
        [Min(0f)] public float evolution;

        [Tooltip("How strongly a swimming fish drags the water along with it.")]
        [Min(0f)] public float wakeStrength;

        /// <summary>
        /// Min only clamps edits made in the Inspector, so a value set from code, or new
        /// WaterFlowSettings() with every field zero, can fall below these floors.
        /// </summary>
        [Tooltip("Distance over which a fish's wake fades, in water-space units.")]
        [Min(0.02f)] public float wakeRadius;

        /// <summary>
        /// Builds a new struct on each read, so changing the returned copy never changes later
        /// defaults.
        /// </summary>
        public static WaterFlowSettings Default => new WaterFlowSettings
        {
            current = new Vector3(0.09f, 0.005f, 0f),
            turbulence = 0.045f,
            eddySize = 0.5f,
            evolution = 0.55f,
            wakeStrength = 0.55f,
            wakeRadius = 0.16f,
        };
    }
}
