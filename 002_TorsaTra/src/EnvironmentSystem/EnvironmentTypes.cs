/*
 * Movement-behavior contract, initialized with a profile, an anchor transform and a System.Random,
 * plus the behavior kinds.
 */
using UnityEngine;

namespace EnvironmentSystem
{
    public interface IEnvironmentMovement
    {
        void Init(MovementProfile profile, Transform anchor, System.Random rng);
    }

    public enum MovementBehaviorType
    {
        None,
        Floating,
        Drift,
        Orbit,
        PlantSway,
    }
}
