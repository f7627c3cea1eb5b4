using UnityEngine;

/// <summary>
/// Allows the user to move the torch object along the horizontal and vertical planes using the mouse.
/// Requires the object to have a Collider component to be interactable via OnMouseDown and OnMouseDrag.
/// </summary>
[RequireComponent(typeof(Collider))]
public class MovableTorch : MonoBehaviour
{
    [Header("Movement Boundaries")]
    public Vector2 minXY = new Vector2(-10f, -5f); // Minimum bounds of the interactive stage
    public Vector2 maxXY = new Vector2(10f, 5f);   // Maximum bounds of the interactive stage

    private Vector3 _offset;
    private float _zCoord;
    private float _fixedZ;

    void Start()
    {
        // Record the initial depth to keep the torch on its original plane
        _fixedZ = transform.position.z;
    }

    void OnMouseDown()
    {
        // Calculate screen depth distance for coordinate conversion
        _zCoord = Camera.main.WorldToScreenPoint(transform.position).z;
        
        // Calculate offset between mouse cursor and torch center to ensure smooth dragging
        _offset = transform.position - GetMouseWorldPos();
    }

    void OnMouseDrag()
    {
        // Get the current cursor world position and apply the relative drag offset
        Vector3 targetPos = GetMouseWorldPos() + _offset;

        // Clamp target coordinates within the defined interactive bounds
        float clampedX = Mathf.Clamp(targetPos.x, minXY.x, maxXY.x);
        float clampedY = Mathf.Clamp(targetPos.y, minXY.y, maxXY.y);

        // Apply position update while keeping Z-axis locked
        transform.position = new Vector3(clampedX, clampedY, _fixedZ);
    }

    private Vector3 GetMouseWorldPos()
    {
        // Read raw mouse coordinates from the screen and convert them to world units
        Vector3 mousePoint = Input.mousePosition;
        mousePoint.z = _zCoord;
        return Camera.main.ScreenToWorldPoint(mousePoint);
    }
}
