using Unity.Cinemachine;
using UnityEngine;

/// <summary>
/// Pans with the middle mouse button. It expects a CinemachineVirtualCamera on the same GameObject.
/// </summary>
public class CinemachineVirtualCameraDrags : MonoBehaviour
{
    public float dragSpeed = 1f;          // Speed of dragging
    public bool enableClamping = true;        // Enable/disable clamping
    public Vector2 clampX = new Vector2(-10f, 10f); // X clamping range
    public Vector2 clampY = new Vector2(-10f, 10f); // Y clamping range

    private Vector3 dragOrigin;          // Stores the mouse position when dragging starts
    private CinemachineVirtualCamera virtualCamera;
    private Transform cameraTransform;  // Virtual camera's transform

    private void Start()
    {
        virtualCamera = GetComponent<CinemachineVirtualCamera>();
        cameraTransform = virtualCamera.transform;  // Get the virtual camera's transform
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(2)) // Middle mouse button
        {
            // The origin resets on press so the first held frame doesn't jump by the distance
            // moved since the last drag.
            dragOrigin = Input.mousePosition; // Store initial mouse position
        }

        if (Input.GetMouseButton(2))
        {
            // Calculate drag offset
            Vector3 delta = dragOrigin - Input.mousePosition;
            // The origin moves every frame, so delta is per-frame motion. Origin minus current
            // moves the camera opposite to the mouse.
            dragOrigin = Input.mousePosition;

            // Apply drag only to X and Y axes
            Vector3 newPosition = new Vector3(
                delta.x * dragSpeed * Time.deltaTime,
                delta.y * dragSpeed * Time.deltaTime,
                0f // Keep Z position unchanged
            );

            // Update camera position
            cameraTransform.position += newPosition;

            // Apply clamping if enabled
            if (enableClamping)
            {
                // Clamping uses absolute world X and Y, not an offset from where the camera
                // started.
                float clampedX = Mathf.Clamp(cameraTransform.position.x, clampX.x, clampX.y);
                float clampedY = Mathf.Clamp(cameraTransform.position.y, clampY.x, clampY.y);

                // Reassign clamped values, keeping Z unchanged
                cameraTransform.position = new Vector3(clampedX, clampedY, cameraTransform.position.z);
            }
        }
    }
}
