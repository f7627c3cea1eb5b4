using UnityEngine;

/// <summary>
/// Implements the `IDimension` interface for a **1-dimensional** vector system.
/// The Z-axis is fixed at zero, while X and Y are kept.
/// </summary>
public class PhysicsVector1D : IDimension
{
    // Z-axis is fixed at zero, X and Y are kept.
    public Vector3 GetHeadPosition(Vector3 headPosition)
    {
        // Z is dropped while both X and Y are kept, which gives the same result as the 2D mode.
        return new Vector3(headPosition.x, headPosition.y, 0);
    }

    public Vector3 GetNadirPosition(Vector3 nadirPosition)
    {
        return new Vector3(nadirPosition.x, nadirPosition.y, 0);
    }
}
