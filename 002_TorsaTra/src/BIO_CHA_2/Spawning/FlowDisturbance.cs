using UnityEngine;

namespace BIO_CHA_2.Spawning
{
    /// <summary>
    /// A fish stirring the water: where it is and how fast it moves, in water space.
    /// </summary>
    public readonly struct FlowDisturbance
    {
        /// <summary>
        /// Position and velocity are both in the director's water space, taken from the pose and
        /// the finite-difference velocity.
        /// </summary>
        public readonly Vector3 Position;
        public readonly Vector3 Velocity;

        public FlowDisturbance(Vector3 position, Vector3 velocity)
        {
            Position = position;
            Velocity = velocity;
        }
    }
}
