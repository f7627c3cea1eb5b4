using UnityEngine;

/// <summary>
/// Tilts the object with a left drag. The X and Y angles are clamped separately, to ±25 by default.
/// </summary>
public class DragRotate : MonoBehaviour
{
    public float rotationSpeed = 20f; // Speed of rotation
    public float minYRotation = -25f; // Minimum Y rotation
    public float maxYRotation = 25f;  // Maximum Y rotation
    public float minXRotation = -25f; // Minimum X rotation
    public float maxXRotation = 25f;  // Maximum X rotation

    private Vector3 currentRotation;
    private Vector3 previousMousePosition;

    // Start is called before the first frame update
    private void Start()
    {
        // localEulerAngles come back in the 0..360 range, and the clamps below compare against
        // those raw values.
        currentRotation = transform.localEulerAngles;
    }

    // Update is called once per frame
    private void Update()
    {
        // Check for mouse input
        if (Input.GetMouseButtonDown(0)) // Left mouse button
        {
            // Recording the position on press makes the first held frame's delta zero.
            previousMousePosition = Input.mousePosition;
        }

        if (Input.GetMouseButton(0)) // Left mouse button
        {
            // Calculate the mouse delta movement
            Vector3 delta = Input.mousePosition - previousMousePosition;

            // Calculate rotation amounts based on delta
            float deltaY = -delta.x * rotationSpeed * Time.deltaTime;
            // Horizontal mouse movement turns about Y and vertical movement about X, both
            // inverted. A 10 pixel move at speed 20 and 60 FPS gives about 3.3 degrees.
            float deltaX = -delta.y * rotationSpeed * Time.deltaTime;

            // Apply rotation limits for both X and Y axes
            currentRotation.x += deltaX;
            currentRotation.y += deltaY;

            // Clamp both X and Y rotations to prevent exceeding the limits
            currentRotation.x = Mathf.Clamp(currentRotation.x, minXRotation, maxXRotation);
            currentRotation.y = Mathf.Clamp(currentRotation.y, minYRotation, maxYRotation);

            // Apply the clamped rotations to both X and Y axes
            transform.localRotation = Quaternion.Euler(currentRotation);

            // Update the previous mouse position for the next frame
            previousMousePosition = Input.mousePosition;
        }
    }
}
