/*
 * Pans a Cinemachine camera by shifting the TargetOffset of its position composer, using a
 * middle-mouse drag or two moving fingers. Both paths turn a screen-space delta into an offset
 * through ApplyPan and share the isPanning flag. Start must find a CinemachinePositionComposer in
 * the Body stage; without one, Update does nothing.
 */
using UnityEngine;
using Unity.Cinemachine;
using UnityEngine.EventSystems;

public class PaningController : MonoBehaviour
{
    public CinemachineCamera cameraCinemachine;
    private CinemachinePositionComposer  composer;

    public float panSpeed = 0.005f;
    public float touchPanSpeed = 0.01f;
    public float minX = -2f, maxX = 2f;
    public float minY = -1f, maxY = 1f;
    public bool isPanning;

    private Vector2 lastTouchPos;
    private Vector2 _lastMousePos;

    void Start()
    {
        if (cameraCinemachine != null)
        {
            composer = cameraCinemachine.GetCinemachineComponent(CinemachineCore.Stage.Body) as
                CinemachinePositionComposer;
        }
    }

    void Update()
    {
        if (composer == null) return;
        
        HandleMousePan();
        HandleTouchPan();
    }

    void HandleTouchPan()
    {
        if (Input.touchCount == 2)
        {
            Touch touch0 = Input.GetTouch(0);
            Touch touch1 = Input.GetTouch(1);
            // The midpoint of the two fingers drives the pan, so a two-finger drag moves it while
            // a pure pinch moves it little.
            Vector2 touchMid = (touch0.position + touch1.position) * 0.5f;

            // A new finger resets the midpoint so the first delta does not jump, and starts the pan.
            if (touch0.phase == TouchPhase.Began || touch1.phase == TouchPhase.Began)
            {
                lastTouchPos = touchMid;
                isPanning = true;
            }
            else if ((touch0.phase == TouchPhase.Moved || touch1.phase == TouchPhase.Moved) && isPanning)
            {
                // Midpoint movement since last frame in pixels; touch uses touchPanSpeed, the
                // mouse uses panSpeed.
                Vector2 delta = touchMid - lastTouchPos;
                ApplyPan(delta, true);
                lastTouchPos = touchMid;
            }
            else if (touch0.phase == TouchPhase.Ended || touch1.phase == TouchPhase.Ended ||
                     touch0.phase == TouchPhase.Canceled || touch1.phase == TouchPhase.Canceled)
            {
                // Lifting a finger ends the touch pan.
                isPanning = false;
            }
        }
    }

    void HandleMousePan()
    {
        if (Input.GetMouseButtonDown(2))
        {
            _lastMousePos = Input.mousePosition;
            isPanning = true;
            print(isPanning);
        }
        else if (Input.GetMouseButton(2) && isPanning)
        {
            Vector2 delta = (Vector2)Input.mousePosition - _lastMousePos;
            ApplyPan(delta, false);
            _lastMousePos = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(2))
        {
            isPanning = true;
        }
    }

    void ApplyPan(Vector2 delta, bool isTouch)
    {
        Vector3 targetOffset = composer.TargetOffset;

        Vector3 right = cameraCinemachine.transform.right;
        Vector3 up = cameraCinemachine.transform.up;

        float speed = isTouch ? touchPanSpeed : panSpeed;

        // The screen delta is mapped onto the camera's right and up axes and negated, so the
        // offset moves against the drag. Example: delta (10, 0), panSpeed 0.005 and right (1, 0,
        // 0) give −0.05 on X.
        Vector3 panDirection = (-delta.x * speed * right) + (-delta.y * speed * up);

        // Only world X and Y of the pan are added; the offset's Z is left as it was.
        targetOffset += new Vector3(panDirection.x, panDirection.y, 0f);

        // Clamped after every step, so however far the drag goes the offset stays within
        // minX..maxX and minY..maxY.
        targetOffset.x = Mathf.Clamp(targetOffset.x, minX, maxX);
        targetOffset.y = Mathf.Clamp(targetOffset.y, minY, maxY);

        composer.TargetOffset = targetOffset;
    }
}
