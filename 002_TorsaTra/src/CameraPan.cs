using Unity.Cinemachine;
using UnityEngine;

/// <summary>
/// Pans the CinemachineCamera on this GameObject with the middle mouse button, keeping it within
/// panRange of where it started.
/// </summary>
public class CameraPan : MonoBehaviour
{
    public float panSpeed = 0.01f; // Speed of panning
    private CinemachineCamera _virtualCamera; // Reference to the virtual camera

    // Optional: Set pan range limits (X and Y plane only)
    public Vector2 panRange;

    private Vector3 initialPosition;

    // To store the last mouse position and check if panning is happening
    private Vector3 lastMousePosition;
    private bool isPanning;

    /// <summary>
    /// The start position is captured once in Awake, so every later pan is limited around the
    /// position the camera had on load.
    /// </summary>
    private void Awake()
    {
        // Assign the virtual camera reference
        _virtualCamera = GetComponent<CinemachineCamera>();

        // Store the initial position of the camera to use for range limits
        initialPosition = _virtualCamera.transform.position;
    }

    // Update is called once per frame
    private void Update()
    {
        HandlePanInput(); // Handle panning based on mouse drag
    }

    // Handle camera panning logic based on mouse drag
    private void HandlePanInput()
    {
        // Check for mouse input (middle mouse button down)
        if (Input.GetMouseButtonDown(2) && !IsPointerOverUI())
        {
            isPanning = true;
            // Recording the position on press makes the first panning frame's delta zero instead
            // of a jump.
            lastMousePosition = Input.mousePosition;
        }

        // Release is checked regardless of the UI, so a pan that ends over a panel still stops.
        if (Input.GetMouseButtonUp(2))
        {
            isPanning = false;
        }

        // The delta is in screen pixels, so a 100 pixel drag at panSpeed 0.01 moves the camera 1
        // unit, opposite to the mouse.
        if (isPanning)
        {
            // Calculate the change in mouse position since the last frame
            Vector3 mouseDelta = Input.mousePosition - lastMousePosition;

            // Apply panning movement based on mouse drag
            Vector3 move = new Vector3(-mouseDelta.x, -mouseDelta.y, 0) * panSpeed;

            // Update the virtual camera's position
            Vector3 newPosition = _virtualCamera.transform.position + move;

            // Apply clamp to limit panning within a specific range (local to the camera)
            newPosition.x = Mathf.Clamp(newPosition.x, initialPosition.x - panRange.x, initialPosition.x + panRange.x);
            // panRange is a half-width on each axis: initial x 0 with panRange.x 5 allows -5 to 5.
            // The default of zero locks the camera in place.
            newPosition.y = Mathf.Clamp(newPosition.y, initialPosition.y - panRange.y, initialPosition.y + panRange.y);

            // Move the virtual camera to the new position
            _virtualCamera.transform.position = newPosition;

            // Update last mouse position for next frame's calculation
            lastMousePosition = Input.mousePosition;
        }
    }

    /// <summary>
    ///     Method to check if the pointer is over a UI element
    /// </summary>
    private bool IsPointerOverUI()
    {
        return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
    }
}
