/*
 * Shifts the TargetOffset of a Cinemachine rotation composer with right-mouse drags or
 * single-finger drags, which moves where the camera aims. Both paths share isRotating and pass
 * pixel deltas to ApplyRotation. Start looks up the composer only when this GameObject also has a
 * Camera component; without it, Update returns at once every frame.
 */
using Unity.Cinemachine;
using UnityEngine;

public class RotationController : MonoBehaviour
{
    public CinemachineCamera camera;
    public float mouseSensitivity = 0.1f;  
    public float touchSensitivity = 0.2f;  

    private CinemachineRotationComposer composers;
    private Vector2 lastTouchPos;
    private Vector2 lastMousePos;
    public bool isRotating;

    void Start()
    {
        if (GetComponent<Camera>() != null)
        {
            composers =
                camera.GetCinemachineComponent(CinemachineCore.Stage.Aim) as CinemachineRotationComposer;
        }
        
    }

    void Update()
    {
        if (composers == null) return;

        HandleMouseRotation();
        HandleTouchRotation();
    }

    void HandleMouseRotation()
    {
        if (Input.GetMouseButtonDown(1))
        {
            lastMousePos = Input.mousePosition;
            isRotating = true;
        }
        else if (Input.GetMouseButton(1) && isRotating)
        {
            // Pixel movement since last frame; lastMousePos is set on button down, so the first
            // delta starts at the press point.
            Vector2 delta = (Vector2)Input.mousePosition - lastMousePos;
            ApplyRotation(delta, false);
            lastMousePos = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(1))
        {
            isRotating = false;
        }
    }

    void HandleTouchRotation()
    {
        // Only a single finger rotates; with two or more down, nothing here runs until the count
        // is back to one.
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);

            if (touch.phase == TouchPhase.Began)
            {
                lastTouchPos = touch.position;
                isRotating = true;
            }
            else if (touch.phase == TouchPhase.Moved && isRotating)
            {
                Vector2 delta = touch.position - lastTouchPos;
                ApplyRotation(delta, true);
                lastTouchPos = touch.position;
            }
            else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                isRotating = false;
            }
        }
    }

    void ApplyRotation(Vector2 delta, bool isTouch)
    {
        float sensitivity = isTouch ? touchSensitivity : mouseSensitivity;
        // Example: 20 px right with mouseSensitivity 0.1 adds 2 to X; the Y delta is subtracted,
        // so dragging up lowers Y.
        composers.TargetOffset.x += delta.x * sensitivity; 
        composers.TargetOffset.y -= delta.y * sensitivity;
    }
}
