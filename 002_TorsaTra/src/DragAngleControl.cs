/*
 * While the left button is held, rotates the object in world space by the vertical mouse movement,
 * scaled per axis by dragAngle, then reports the resulting euler angles through OnRotate.
 */
using UnityEngine;

public class DragAngleControl : MonoBehaviour
{
    public Vector3 dragAngle;
    public float smoothness = 0.1f;
    public Vector3 minAngles;
    public Vector3 maxAngles;

    private Vector3 lastMousePosition;

    public event System.Action<Vector3> OnRotate;

    void Update()
    {
        // Recording the position on the press frame makes the first drag delta start from the
        // click point.
        if (Input.GetMouseButtonDown(0))
        {
            lastMousePosition = Input.mousePosition;
        }

        if (Input.GetMouseButton(0))
        {
            Vector3 mouseDelta = Input.mousePosition - lastMousePosition;

            // Only mouseDelta.y drives all three axes. For example, dragAngle (0,1,0), 20 px,
            // smoothness 0.1 and dt 0.02 give 0.04 degrees about world Y.
            transform.Rotate(dragAngle.x * mouseDelta.y * smoothness * Time.deltaTime, dragAngle.y * mouseDelta.y * smoothness * Time.deltaTime, dragAngle.z * mouseDelta.y * smoothness * Time.deltaTime, Space.World);

            lastMousePosition = Input.mousePosition;

            OnRotate?.Invoke(transform.eulerAngles);
        }
    }
}
