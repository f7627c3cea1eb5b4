/*
 * Orbits a Cinemachine camera around a target, zooms by changing its field of view and, when
 * enabled, pans by moving the target itself. Update reads mouse, touch and scroll input only into
 * goal values (_targetX, _targetY, _targetZoom, _targetPos), and skips all of it while the pointer
 * is over UI. LateUpdate then eases the camera and target toward those goals. Rotation goals are
 * in degrees and limited by ClampRotation; zoom goals are kept within minZoom..maxZoom.
 */
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraOrbitController : MonoBehaviour
{
    [Header("Orbit Settings")]
    public float distance = 10f;
    public Vector2 verticalRotationLimits = new Vector2(-30f, 60f);
    public Vector2 horizontalRotationLimits = new Vector2(-45f, 45f);
    public bool limitVerticalRotation = true;
    public bool limitHorizontalRotation = true;

    public CinemachineCamera virtualCamera;
    public Transform target;

    [Header("Zoom Settings")]
    public float zoomSpeed = 10f;
    public float touchZoomSpeed = 0.1f;
    public float minZoom = 10f;
    public float maxZoom = 60f;

    [Header("Rotation Settings")]
    public float orbitSpeed = 5f;
    public float smoothTime = 0.1f;
    [SerializeField] private float smoothTimeX = 0.3f;
    [SerializeField] private float smoothTimeY = 0.3f;

    /// <summary>
    /// Smoothed yaw (_currentX) and pitch (_currentY) in degrees, eased each LateUpdate toward
    /// _targetX and _targetY.
    /// </summary>
    private float _currentX;
    private float _currentY;
    private bool _isDragging;
    private Vector2 _smoothedTouchDelta;
    private Vector2 _touchDeltaVelocity;
    private float _targetZoom;
    private float _zoomVelocity;
    private float _targetX;
    private float _targetY;
    private float _velocityX;
    private float _velocityY;

    private Vector2 _velocity;

    [Header("Panning")]
    [SerializeField] private bool isPanningEnabled;

    /// <summary>
    /// World position the target is eased toward while panning is enabled; it starts at the
    /// target's position, or at the origin when there is no target.
    /// </summary>
    private Vector3 _targetPos;
    [SerializeField] private float moveSpeed = 1f;
    [SerializeField] private Vector2 xClamp = new Vector2(-5, 5);
    [SerializeField] private Vector2 yClamp = new Vector2(-5, 5);
    [SerializeField] private float panningSmoothTime = 20f;

    [SerializeField] private bool limitHorizontalPanning = true;
    [SerializeField] private bool limitVerticalPanning = true;
    private Camera _camera;

    [SerializeField] private bool useSkybox;

    private void Start()
    {
        if (target)
        {
            _targetPos = target.transform.position;
        }

        _camera = Camera.main;
        if (_camera)
        {
            // The zoom goal starts at the camera's current field of view, so the first LateUpdate
            // leaves it unchanged; it is read only when a main camera exists.
            _targetZoom = virtualCamera.Lens.FieldOfView;
        }
    }

    private void Update()
    {
        // A release ends the drag even when the rest of the input below is skipped.
        if (Input.GetMouseButtonUp(0))
            _isDragging = false;

        // While the mouse or any touch is over UI, no orbit, pan or zoom input is read this frame.
        if (IsPointerOverUI())
        {
            return;
        }

        HandleMouseInput();
        HandleTouchInput();
        HandleZoom();
    }

    /// <summary>
    /// Runs after every Update, so the smoothing steps use this frame's goals; the camera is placed
    /// around the target before panning moves the target.
    /// </summary>
    private void LateUpdate()
    {
        ApplySmoothZoom();
        ApplySmoothRotation();
        ApplySmoothPositionChange();
        ApplySkyboxOrBackground();
    }


    private void HandleMouseInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            _isDragging = true;
        }

        if (Input.GetMouseButtonUp(0))
        {
            _isDragging = false;
        }

        // Move returns when panning is disabled, so this pans only with panning enabled and the
        // right or middle button held; the axis delta is scaled by 10 before Move applies
        // moveSpeed.
        if (!isPanningEnabled || Input.GetMouseButton(1) || Input.GetMouseButton(2))
        {
            Vector2 mouseDelta = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")) * 10f;
            Move(mouseDelta);
        }


        // With two fingers down the pinch handler owns the input, so the mouse axes give no orbit.
        if (Input.touchCount == 2)
        {
            return;
        }

        if (_isDragging && Input.touchCount <= 1)
        {
            // Example: Mouse X 0.5, orbitSpeed 5 and deltaTime 0.02 give 0.5 × 5 × 0.02 × 10 = 0.5
            // degrees of yaw; Mouse Y is subtracted, so moving up lowers the pitch goal.
            _targetX += Input.GetAxis("Mouse X") * orbitSpeed * Time.deltaTime * 10f;
            _targetY -= Input.GetAxis("Mouse Y") * orbitSpeed * Time.deltaTime * 10f;
            ClampRotation();
        }
    }

    private void HandleTouchInput()
    {
        switch (Input.touchCount)
        {
            case 1:
            {
                var touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Moved)
                {
                    // Touch deltas are in pixels, so unlike the mouse path there is no ×10;
                    // SmoothDamp evens out jumps between frames.
                    _smoothedTouchDelta = Vector2.SmoothDamp(_smoothedTouchDelta, touch.deltaPosition,
                        ref _touchDeltaVelocity, smoothTime);
                    _targetX += _smoothedTouchDelta.x * orbitSpeed * Time.deltaTime;
                    _targetY -= _smoothedTouchDelta.y * orbitSpeed * Time.deltaTime;
                    ClampRotation();
                }

                break;
            }
            case 2:
                HandleTouchZoom();
                break;
        }
    }

    private void HandleZoom()
    {
        var scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll != 0)
        {
            // Positive scroll lowers the field of view, which zooms in; scroll 0.1 with zoomSpeed
            // 10 takes 1 degree off.
            _targetZoom = Mathf.Clamp(_targetZoom - (scroll * zoomSpeed), minZoom, maxZoom);
        }
    }

    private void HandleTouchZoom()
    {
        var touch0 = Input.GetTouch(0);
        var touch1 = Input.GetTouch(1);

        // A pinch is measured only when both fingers moved this frame.
        if (touch0.phase != TouchPhase.Moved || touch1.phase != TouchPhase.Moved) return;

        var touch0PrevPos = touch0.position - touch0.deltaPosition;
        var touch1PrevPos = touch1.position - touch1.deltaPosition;

        var prevMagnitude = (touch0PrevPos - touch1PrevPos).magnitude;
        var currentMagnitude = (touch0.position - touch1.position).magnitude;
        // Positive when the fingers come closer. Example: 200 px apart before and 250 now gives
        // −50, times touchZoomSpeed 0.1 is −5 degrees, so spreading the fingers zooms in.
        var deltaMagnitude = prevMagnitude - currentMagnitude;

        var zoomDelta = deltaMagnitude * touchZoomSpeed;
        _targetZoom = Mathf.Clamp(_targetZoom + zoomDelta, minZoom, maxZoom);

        // The field of view is eased here as well as in LateUpdate, so a pinch frame takes two
        // smoothing steps.
        ApplySmoothZoom();

        Vector2 touchDelta = (touch0.deltaPosition + touch1.deltaPosition) * 0.5f;
        Move(touchDelta);
    }


    private void Move(Vector2 delta)
    {
        if (!isPanningEnabled)
            return;

        // The delta is negated and scaled by moveSpeed × deltaTime; only X and Y change, and each
        // is clamped on its own when its limit is on.
        _targetPos += new Vector3(-delta.x, -delta.y, 0) * (moveSpeed * Time.deltaTime);
        if (limitHorizontalPanning)
        {
            _targetPos.x = Mathf.Clamp(_targetPos.x, xClamp.x, xClamp.y);
        }

        if (limitVerticalPanning)
        {
            _targetPos.y = Mathf.Clamp(_targetPos.y, yClamp.x, yClamp.y);
        }
    }

    private void ClampRotation()
    {
        if (limitVerticalRotation)
        {
            // verticalRotationLimits bounds the pitch and horizontalRotationLimits the yaw, each
            // as min/max in degrees.
            _targetY = Mathf.Clamp(_targetY, verticalRotationLimits.x, verticalRotationLimits.y);
        }

        if (limitHorizontalRotation)
        {
            _targetX = Mathf.Clamp(_targetX, horizontalRotationLimits.x, horizontalRotationLimits.y);
        }
    }

    private void ApplySmoothZoom()
    {
        if (!virtualCamera)
            return;

        virtualCamera.Lens.FieldOfView =
            Mathf.SmoothDamp(virtualCamera.Lens.FieldOfView, _targetZoom, ref _zoomVelocity, smoothTime);
    }

    private void ApplySmoothRotation()
    {
        if (!target || !virtualCamera)
            return;

        // Separate smooth times let yaw and pitch ease at different rates; the velocities persist
        // across frames.
        _currentX = Mathf.SmoothDamp(_currentX, _targetX, ref _velocityX, smoothTimeX);
        _currentY = Mathf.SmoothDamp(_currentY, _targetY, ref _velocityY, smoothTimeY);

        var rotation = Quaternion.Euler(_currentY, _currentX, 0);
        // Example: zero yaw and pitch, distance 10 and a target at the origin put the camera at
        // (0, 0, −10); it is then turned to face the target.
        var newPos = target.position - rotation * Vector3.forward * distance;

        virtualCamera.transform.position = newPos;
        virtualCamera.transform.rotation = Quaternion.LookRotation(target.position - newPos);
    }

    private void ApplySmoothPositionChange()
    {
        if(!isPanningEnabled||!target)
            return;
        // The Lerp factor is panningSmoothTime × deltaTime: 20 × 0.02 = 0.4 closes 40% of the gap
        // each frame, and a factor of 1 or more jumps straight to _targetPos.
        target.position = Vector3.Lerp(target.position, _targetPos, panningSmoothTime*Time.deltaTime);
    }

    private void ApplySkyboxOrBackground()
    {
        if (_camera)
            _camera.clearFlags = useSkybox ? CameraClearFlags.Skybox : CameraClearFlags.SolidColor;
    }

    private bool IsPointerOverUI()
    {
        if (!EventSystem.current)
        {
            return false;
        }
        
        // The mouse pointer is checked first, then each active touch by its fingerId.
        if (EventSystem.current.IsPointerOverGameObject()) return true;

        return Input.touchCount > 0 &&
               Input.touches.Any(touch => EventSystem.current.IsPointerOverGameObject(touch.fingerId));
    }
}
