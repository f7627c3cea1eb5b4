using UnityEngine;

/// <summary>
/// Implements the `IDimension` interface for a **2-dimensional** vector system.
/// The X and Y axes are allowed to change, while the Z-axis is fixed at zero.
/// </summary>
public class PhysicsVector2D : IDimension
{
    public Vector3 GetHeadPosition(Vector3 headPosition)
    {
        // Any Z offset is removed, which flattens the vector onto the XY plane.
        return new Vector3(headPosition.x, headPosition.y, 0);
    }

    public Vector3 GetNadirPosition(Vector3 nadirPosition)
    {
        return new Vector3(nadirPosition.x, nadirPosition.y, 0);
    }
}
