/*
 * Orbits this transform around target using look input. Each LateUpdate adds yaw and pitch scaled
 * by speed and frame time, clamps pitch, and places the camera distance units back along that
 * rotation. Awake builds the input actions, the component enables and disables their Player map,
 * and OnDestroy disposes them.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CameraOrbitAroundTarget : MonoBehaviour
{
    public Transform target;
    public float distance = 5f;
    public float xSpeed = 120f;
    public float ySpeed = 120f;
    public float yMinLimit = -20f;
    public float yMaxLimit = 80f;

    private float x = 0f;
    private float y = 0f;

    private InputSystem_Actions inputActions;
    private InputAction lookAction;

    void Awake()
    {
        inputActions = new InputSystem_Actions();
        lookAction = inputActions.Player.Look;
    }

    void LateUpdate()
    {
        if (target == null)
            return;

        Vector2 lookDelta = lookAction.ReadValue<Vector2>();

        x += lookDelta.x * xSpeed * Time.deltaTime;
        y -= lookDelta.y * ySpeed * Time.deltaTime;
        // Only pitch is clamped: with limits -20 and 80, an accumulated y of 95 becomes 80, while
        // yaw x grows freely.
        y = Mathf.Clamp(y, yMinLimit, yMaxLimit);

        Quaternion rotation = Quaternion.Euler(y, x, 0);
        Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + target.position;

        transform.rotation = rotation;
        transform.position = position;
    }

    void OnEnable()
    {
        inputActions?.Player.Enable();
    }

    void OnDisable()
    {
        inputActions?.Player.Disable();
    }

    void OnDestroy()
    {
        inputActions?.Dispose();
    }
}
