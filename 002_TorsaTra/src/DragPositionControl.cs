/*
 * Moves the object with the cursor while its collider is dragged. The cursor is projected into the
 * world at the object's depth, each axis is masked by dragAxis, and the result is clamped to a
 * min/max box. Start, drag and release events are raised, all gated by update.
 */
using UnityEngine;

public class DragPositionControl : MonoBehaviour
{
    public Vector3 dragAxis = Vector3.up;

    public Vector3 dragOffsetMin = Vector3.zero;
    public Vector3 dragOffsetMax = Vector3.zero;

    public bool update = true;

    private Camera mainCamera;

    public event System.Action OnDragStart;
    public event System.Action OnDragRelease;
    public event System.Action<Vector3> OnDrag;

    void Start()
    {
        mainCamera = Camera.main;
    }

    void OnMouseDown()
    {
        if (update)
        {
            OnDragStart?.Invoke();
        }
    }

    void OnMouseDrag()
    {
        if (update)
        {
            Vector3 mousePos = Input.mousePosition;
            // Using the object's own screen depth makes the converted point lie at the object's
            // distance from the camera.
            mousePos.z = mainCamera.WorldToScreenPoint(transform.position).z;

            // Convert mouse position to world space
            Vector3 worldPos = mainCamera.ScreenToWorldPoint(mousePos);

            // These are absolute world coordinates, not offsets from the start. An axis with a
            // zero mask becomes 0 and is then clamped. For example, dragAxis up with world y 1.5
            // and range 0..1 gives y = 1, and x and z are clamped from 0.
            float xPosition = worldPos.x * dragAxis.x;
            float yPosition = worldPos.y * dragAxis.y;
            float zPosition = worldPos.z * dragAxis.z;

            // Apply clamping to the new position
            transform.position = new Vector3(
                Mathf.Clamp(xPosition, dragOffsetMin.x, dragOffsetMax.x),
                Mathf.Clamp(yPosition, dragOffsetMin.y, dragOffsetMax.y),
                Mathf.Clamp(zPosition, dragOffsetMin.z, dragOffsetMax.z)
            );

            OnDrag?.Invoke(transform.position);
        }
    }

    void OnMouseUp()
    {
        if (update)
        {
            OnDragRelease?.Invoke();
        }
    }
}
