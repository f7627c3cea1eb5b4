using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Orbits the virtual camera around target while the right mouse button is held, and the scroll
/// wheel changes its distance.
/// </summary>
public class CameraOrbits : MonoBehaviour
{
    public CinemachineVirtualCamera virtualCamera; // Reference to the virtual camera
    public Transform target; // Object to orbit around
    public float orbitSpeed = 5f; // Speed of orbit rotation

    public float distance = 10f; // Distance from the target
    public Vector2 verticalRotationLimits = new Vector2(-30f, 60f); // Min and max vertical rotation angles
    public Vector2 horizontalRotationLimits = new Vector2(-45f, 45f);

    // Enable or disable rotation limits
    public bool limitVerticalRotation = true;

    public bool limitHorizontalRotation = true;
    public float zoomSpeed = 2f; // Speed of zooming in/out
    public Vector2 zoomLimits = new Vector2(5f, 20f); // Min and max zoom distances

    private float currentX;
    private float currentY;

    private bool isDragging;

    private void Start()
    {
        if (virtualCamera != null && target != null)
        {
            // Initialize rotation based on the camera's current angles
            currentX = Mathf.DeltaAngle(0f, virtualCamera.transform.eulerAngles.y);
            // eulerAngles come back in the 0..360 range, so they are mapped to -180..180 and a
            // camera pitched at -10 degrees starts with currentY at -10.
            currentY = Mathf.DeltaAngle(0f, virtualCamera.transform.eulerAngles.x);
            SetCameraPosition();
        }
    }

    private void Update()
    {
        HandleInput();
        HandleZoom();
    }

    private void HandleInput()
    {
        // Check for mouse input
        if (Input.GetMouseButtonDown(1)&& !IsPointerOverUI()) // Right mouse button pressed
        {
            isDragging = true;
        }

        // A drag can only start off the UI, but releasing ends it anywhere, so letting go over a
        // panel still stops the orbit.
        if (Input.GetMouseButtonUp(1)) // Right mouse button released
        {
            isDragging = false;
        }

        // If dragging, adjust rotation
        if (isDragging)
        {
            // Mouse axes are per-frame deltas and are not scaled by deltaTime, so orbitSpeed is in
            // degrees per unit of mouse movement.
            currentX += Input.GetAxis("Mouse X") * orbitSpeed;
            currentY -= Input.GetAxis("Mouse Y") * orbitSpeed;

            // Clamp vertical rotation to prevent excessive rotation
            if (limitVerticalRotation)
            {
                currentY = Mathf.Clamp(currentY, verticalRotationLimits.x, verticalRotationLimits.y);
            }

            if (limitHorizontalRotation)
            {
                // With this limit off, currentX is never wrapped and grows freely, which
                // Quaternion.Euler accepts.
                currentX = Mathf.Clamp(currentX, horizontalRotationLimits.x, horizontalRotationLimits.y);
            }

            SetCameraPosition();
        }
    }

    private void HandleZoom()
    {
        // Check for scroll input for zooming
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0f)
        {
            // A positive scroll moves the camera closer. For example, a scroll of 0.1 at zoomSpeed
            // 2 takes 0.2 units off the distance.
            distance -= scroll * zoomSpeed;
            distance = Mathf.Clamp(distance, zoomLimits.x, zoomLimits.y); // Clamp the zoom distance
            SetCameraPosition();
        }
    }

    private void SetCameraPosition()
    {
        if (virtualCamera != null && target != null)
        {
            // Calculate position based on spherical coordinates
            Quaternion rotation = Quaternion.Euler(currentY, currentX, 0);
            // The camera sits distance units behind the target along the rotation's forward. Yaw
            // 0, pitch 0 and distance 10 with the target at the origin give (0, 0, -10).
            Vector3 position = target.position - (rotation * Vector3.forward * distance);

            // Apply position to the virtual camera
            virtualCamera.transform.position = position;

            // Make sure the virtual camera is always looking at the target
            virtualCamera.transform.LookAt(target);
        }
    }

    /// <summary>
    ///     Method to check if the pointer is over a UI element
    /// </summary>
    private bool IsPointerOverUI()
    {
        // An EventSystem must exist in the scene, because EventSystem.current is null without one.
        return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
    }

    /// <summary>
    /// Unity.Mathematics quaternion.identity converts implicitly to UnityEngine.Quaternion, so this
    /// clears trans's rotation.
    /// </summary>
    public void SetRotation(Transform trans)
    {
        trans.rotation = Unity.Mathematics.quaternion.identity;
    }
}
