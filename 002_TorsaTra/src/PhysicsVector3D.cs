using UnityEngine;

/// <summary>
/// Implements the `IDimension` interface for a **3-dimensional** vector system.
/// All axes (X, Y, Z) are allowed to change freely.
/// </summary>
public class PhysicsVector3D : IDimension
{
    // In 3D mode, both X, Y, and Z axes are free to change.
    public Vector3 GetHeadPosition(Vector3 headPosition)
    {
        // Positions pass through unchanged, so only the PhysicsVector bounds limit them.
        return headPosition;
    }

    public Vector3 GetNadirPosition(Vector3 nadirPosition)
    {
        return nadirPosition;
    }
}
