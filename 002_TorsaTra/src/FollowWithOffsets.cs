using UnityEngine;

/// <summary>
/// Each followed axis is set to the target's position plus offset every frame. Unfollowed axes keep
/// their own value.
/// </summary>
public class FollowWithOffsets : MonoBehaviour
{
    [Header("Target to Follow")]
    public Transform target; // The GameObject to follow

    [Header("Offset from Target")]
    public Vector3 offset;

    [Header("Follow Axes Toggles")]
    public bool followX = true; // Follow X axis
    public bool followY = true; // Follow Y axis
    public bool followZ = true; // Follow Z axis

    /// <summary>
    /// The offset from the Inspector is overwritten by the starting gap, which keeps the scene
    /// placement. target must be assigned by Start.
    /// </summary>
    private void Start()
    {
        // Calculate the initial offset between the player and the target
        offset = transform.position - target.position;
    }

    private void Update()
    {
        // Get the target's position
        if (target == null)
        {
            return;
        }

        Vector3 targetPosition = transform.position; // Start with the player's current position

        // Apply follow conditions and offsets for each axis independently
        if (followX)
        {
            targetPosition.x = target.position.x + offset.x;
        }

        if (followY)
        {
            targetPosition.y = target.position.y + offset.y;
        }

        if (followZ)
        {
            targetPosition.z = target.position.z + offset.z;
        }

        // Move the player directly (no smoothing)
        transform.position = targetPosition;
    }
}
