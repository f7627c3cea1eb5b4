using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;

/// <summary>
/// Modern orbit camera controller.
///
/// Key features:
/// - Per-axis smoothing so a small drag in X uses a different damping than a big drag in Y.
/// - Optional rotation limits.
/// - Optional "preserve roll" mode so Z is not lost.
/// - Backwards compatible defaults so old scenes do not suddenly break.
/// </summary>
public class PhysicsCameraOrbitController : MonoBehaviour
{
    /// <summary>Global lock used by gameplay to disable all camera input.</summary>
    public static volatile bool isVectorSelected = false;

    /// <summary>
    /// virtualCamera and target must both be set before the orbit initializes; until then
    /// LateUpdate retries every frame.
    /// </summary>
    [Header("References")]
    public CinemachineCamera virtualCamera;
    public Transform target;

    /// <summary>
    /// With useInitRotation off, x is read as yaw, y as pitch and z as roll, not as a position.
    /// </summary>
    [Header("Init (Backwards Compatible)")]
    [Tooltip("LEGACY: In the old script this was mistakenly treated as (yaw, pitch, roll) angles. Kept for compatibility.")]
    public Vector3 initCameraPosition;

    /// <summary>
    /// Note the order here: x is pitch and y is yaw, the reverse of the legacy field.
    /// </summary>
    [Tooltip("NEW: Use this for initial Euler rotation (pitch, yaw, roll). Only used if 'useInitRotation' is true.")]
    public Vector3 initCameraRotation;

    [Tooltip("OFF by default to avoid breaking existing scenes that relied on the legacy initCameraPosition-as-angles behavior.")]
    public bool useInitRotation = false;

    [Tooltip("If true, preserves roll (Z) by using a rotated up vector. Off keeps old behavior (roll effectively ignored).")]
    public bool preserveRoll = false;

    [Header("Orbit")]
    public float orbitSpeed = 5.0f;
    public float distance = 10.0f;

    [Header("Limits (Optional)")]
    public Vector2 verticalRotationLimits = new Vector2(-30f, 60f);
    /// <summary>
    /// The yaw limit is in absolute degrees. The default of -45 to 45 keeps the camera within a
    /// quarter turn either side of its start heading.
    /// </summary>
    public Vector2 horizontalRotationLimits = new Vector2(-45f, 45f);
    public bool limitVerticalRotation = true;
    public bool limitHorizontalRotation = true;

    [Header("Zoom (FOV)")]
    public float zoomSpeed = 10f;
    public float touchZoomSpeed = 0.1f;
    /// <summary>
    /// Both mouse and pinch zoom clamp the field of view to minZoom..maxZoom, in degrees.
    /// </summary>
    public float minZoom = 10f;
    public float maxZoom = 60f;
    public float smoothTime = 0.2f;

    [Header("Rotation Smoothing")]
    [SerializeField] private float smoothTimeX = 0.3f;
    [SerializeField] private float smoothTimeY = 0.3f;

    [Header("UI / Misc")]
    [SerializeField] public bool useSkybox;

    [Tooltip("Off by default for compatibility. Turn on to prevent camera input when interacting with UI.")]
    public bool blockInputOverUI = false;

    // Current and target orientation.
    private float _currentX;
    private float _currentY;
    private float _currentZ;
    private float _targetX;
    private float _targetY;

    // Smoothing velocities.
    private float _velocityX;
    private float _velocityY;

    private bool _isDragging;

    // Zoom target in FOV degrees.
    private float _targetZoom;
    private float _zoomVelocity;

    private Camera _camera;

    // Kept for backwards compatibility with old code, not used by the new math.
    private Vector2 _velocity = Vector2.zero;

    // Set once the orbit has been initialized from the inspector values; cleared on enable.
    private bool _initialized;

    private void Start()
    {
        // Cached for skybox/background switching.
        _camera = Camera.main;

        // Cache initial zoom.
        if (virtualCamera != null)
            _targetZoom = virtualCamera.Lens.FieldOfView;

        // If references exist, initialize immediately.
        // If not, LateUpdate will initialize later.
        TryInitializeIfPossible();
    }

    /// <summary>
    /// Clearing _initialized here makes the next LateUpdate snap the camera to the inspector
    /// angles. Any orbit state from before the disable is discarded.
    /// </summary>
    private void OnEnable()
    {
        // Makes the controller robust in scenes that toggle objects active/inactive.
        _isDragging = false;
        _initialized = false;
    }

    private void Update()
    {
        // A release ends the drag even when the rest of the input below is skipped.
        if (Input.GetMouseButtonUp(0))
            _isDragging = false;

        // While a vector is being dragged, camera input is ignored, so the same drag cannot also
        // orbit the view.
        if (isVectorSelected)
            return;

        // Optional: prevent camera input when UI is under the pointer.
        if (blockInputOverUI && IsPointerOverUI())
            return;

        // Inputs only update target values. Actual movement is in LateUpdate.
        HandleMouseZoom();
        HandleTouchZoom();
        HandleInpute();
        HandleTouchRotation();
    }

    /// <summary>
    /// Initialization runs before the isVectorSelected check, so a camera enabled mid-drag still
    /// snaps into place.
    /// </summary>
    private void LateUpdate()
    {
        // Safety initialization for scene flows that activate objects later.
        if (!_initialized)
            TryInitializeIfPossible();

        if (isVectorSelected)
            return;

        // Smoothing is also frozen while a vector is selected. The camera holds its current pose
        // instead of finishing the glide.
        ApplySmoothZoom();

        // Apply smoothing in LateUpdate so the target doesn’t jitter when other scripts move it.
        ApplySmoothRotation();
    }

    /// <summary>
    /// Initializes current and target rotation from inspector values.
    /// Only runs if virtualCamera and target are assigned.
    /// </summary>
    private void TryInitializeIfPossible()
    {
        // The clamps below use the limits as they are now. Changing the limits later does not
        // re-clamp the current angles until the next drag.
        if (_initialized)
            return;

        // If anything important is missing, try again later.
        if (virtualCamera == null || target == null)
            return;

        // Make initial zoom consistent.
        _targetZoom = virtualCamera.Lens.FieldOfView;

        // Backwards compatibility rules:
        // Old defaults used initCameraPosition as angles, so we keep that unless useInitRotation is on.
        if (useInitRotation)
        {
            // New convention: x = pitch (up/down), y = yaw (left/right), z = roll.
            _currentY = initCameraRotation.x;
            // Yaw comes from y and pitch from x, so the legacy and new fields store the two angles
            // in opposite slots.
            _currentX = initCameraRotation.y;
            _currentZ = initCameraRotation.z;
        }
        else
        {
            // Legacy mapping, kept so existing scenes stay the same.
            _currentX = initCameraPosition.x;
            _currentY = initCameraPosition.y;
            _currentZ = initCameraPosition.z;
        }

        // Apply limits immediately so snapping respects them.
        if (limitVerticalRotation)
            _currentY = Mathf.Clamp(_currentY, verticalRotationLimits.x, verticalRotationLimits.y);

        if (limitHorizontalRotation)
            _currentX = Mathf.Clamp(_currentX, horizontalRotationLimits.x, horizontalRotationLimits.y);

        // Targets start equal to current.
        _targetX = _currentX;
        _targetY = _currentY;

        // Avoid "spin in" on startup.
        SnapToCurrentRotation();

        _initialized = true;
    }

    /// <summary>
    /// Snaps the Cinemachine transform immediately to the current target orientation.
    /// Useful on enable and for initialization.
    /// </summary>
    private void SnapToCurrentRotation()
    {
        if (!target || !virtualCamera)
            return;

        // Roll is zeroed unless preserveRoll is on, which makes _currentZ have no effect by
        // default.
        float roll = preserveRoll ? _currentZ : 0f;

        Quaternion rot = Quaternion.Euler(_currentY, _currentX, roll);
        // The camera sits distance units behind the target along the rotated forward axis. For
        // example, with yaw 0, pitch 0 and distance 10, a target at the origin puts the camera at
        // (0,0,-10).
        Vector3 pos = target.position - rot * Vector3.forward * distance;

        virtualCamera.transform.position = pos;

        Vector3 up = preserveRoll ? (rot * Vector3.up) : Vector3.up;
        // With preserveRoll off, world up is used. Near a pitch of ±90 this is almost parallel to
        // the view direction and the roll becomes unstable.
        virtualCamera.transform.rotation = Quaternion.LookRotation(target.position - pos, up);
    }

    /// <summary>
    /// Mouse input for orbiting using LMB drag.
    /// </summary>
    private void HandleInpute()
    {
        // Any left-button press starts a drag, including one that begins on UI, unless
        // blockInputOverUI is on.
        if (Input.GetMouseButtonDown(0))
            _isDragging = true;

        if (Input.GetMouseButtonUp(0))
            _isDragging = false;

        if (!_isDragging)
            return;

        // Convert mouse deltas into target rotation changes.
        _targetX += Input.GetAxis("Mouse X") * orbitSpeed;
        // This is subtracted so that moving the mouse up lowers the pitch, which tilts the camera
        // to look more upward.
        _targetY -= Input.GetAxis("Mouse Y") * orbitSpeed;

        if (limitVerticalRotation)
            _targetY = Mathf.Clamp(_targetY, verticalRotationLimits.x, verticalRotationLimits.y);

        if (limitHorizontalRotation)
            _targetX = Mathf.Clamp(_targetX, horizontalRotationLimits.x, horizontalRotationLimits.y);
    }

    /// <summary>
    /// Single-finger drag for orbiting.
    /// </summary>
    private void HandleTouchRotation()
    {
        // Exactly one finger rotates and exactly two fingers zoom, so the two gestures never run
        // in the same frame.
        if (Input.touchCount != 1)
            return;

        Touch touch = Input.GetTouch(0);
        if (touch.phase != TouchPhase.Moved)
            return;

        // The 0.05 factor scales pixel deltas down to roughly mouse-axis size. For example, a 20
        // px swipe at orbitSpeed 5 adds 5 degrees.
        _targetX += touch.deltaPosition.x * orbitSpeed * 0.05f;
        _targetY -= touch.deltaPosition.y * orbitSpeed * 0.05f;

        if (limitVerticalRotation)
            _targetY = Mathf.Clamp(_targetY, verticalRotationLimits.x, verticalRotationLimits.y);

        if (limitHorizontalRotation)
            _targetX = Mathf.Clamp(_targetX, horizontalRotationLimits.x, horizontalRotationLimits.y);
    }

    /// <summary>
    /// Mouse scroll zoom.
    /// Zoom changes _targetZoom only, actual FOV change happens in LateUpdate.
    /// </summary>
    private void HandleMouseZoom()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");

        if (Mathf.Approximately(scroll, 0f))
            return;

        // Scrolling forward gives a positive value, which narrows the field of view and zooms in.
        // At zoomSpeed 10, a 0.1 scroll step changes the view by 1 degree.
        _targetZoom -= scroll * zoomSpeed;
        _targetZoom = Mathf.Clamp(_targetZoom, minZoom, maxZoom);
    }

    /// <summary>
    /// Pinch zoom using two touches.
    /// Computes finger distance change between this frame and the previous frame.
    /// </summary>
    private void HandleTouchZoom()
    {
        if (Input.touchCount != 2)
            return;

        Touch touchOne = Input.GetTouch(0);
        Touch touchTwo = Input.GetTouch(1);

        // Distance last frame.
        float currentPinchDistance = (touchOne.position - touchOne.deltaPosition - (touchTwo.position - touchTwo.deltaPosition)).magnitude;

        // Distance this frame.
        float previousPinchDistance = (touchOne.position - touchTwo.position).magnitude;

        // Positive diff means the fingers moved closer, which widens the FOV (zoom out).
        float diff = currentPinchDistance - previousPinchDistance;

        // For example, if the fingers go from 300 px apart to 280 px apart, diff is 20, and at 0.1
        // the field of view widens by 2 degrees.
        _targetZoom += diff * touchZoomSpeed;
        _targetZoom = Mathf.Clamp(_targetZoom, minZoom, maxZoom);
    }

    /// <summary>
    /// Smoothly transitions current FOV toward target FOV.
    /// </summary>
    private void ApplySmoothZoom()
    {
        if (!virtualCamera)
            return;

        float current = virtualCamera.Lens.FieldOfView;
        // This writes through Lens every frame, even when the view is already at the target.
        virtualCamera.Lens.FieldOfView = Mathf.SmoothDamp(current, _targetZoom, ref _zoomVelocity, smoothTime);
    }

    /// <summary>
    /// Applies per-axis smoothing and updates the Cinemachine transform.
    ///
    /// Behavior change vs old code:
    /// - X and Y use different smoothTimes, so uneven input motions map smoothly
    ///   and do not feel like the camera "teleports" when mouse path is noisy.
    /// </summary>
    private void ApplySmoothRotation()
    {
        if (!target || !virtualCamera)
            return;

        // SmoothDamp works on raw angles, not wrapped ones. With the limits off, a target many
        // turns away is unwound the long way.
        _currentX = Mathf.SmoothDamp(_currentX, _targetX, ref _velocityX, smoothTimeX);
        _currentY = Mathf.SmoothDamp(_currentY, _targetY, ref _velocityY, smoothTimeY);

        float roll = preserveRoll ? _currentZ : 0f;

        Quaternion rot = Quaternion.Euler(_currentY, _currentX, roll);
        Vector3 pos = target.position - rot * Vector3.forward * distance;

        virtualCamera.transform.position = pos;

        Vector3 up = preserveRoll ? (rot * Vector3.up) : Vector3.up;
        virtualCamera.transform.rotation = Quaternion.LookRotation(target.position - pos, up);
    }

    /// <summary>
    /// Optional UI-block helper for platforms where UI overlaps 3D viewport.
    /// </summary>
    private bool IsPointerOverUI()
    {
        if (!EventSystem.current)
            return false;

        if (EventSystem.current.IsPointerOverGameObject())
            return true;

        // Check all touches when touch input is used.
        if (Input.touchCount > 0)
        {
            // IsPointerOverGameObject() without an id checks only the mouse pointer, so each touch
            // is tested by its fingerId.
            return Input.touches.Any(t =>
                EventSystem.current.IsPointerOverGameObject(t.fingerId));
        }

        return false;
    }

    /// <summary>
    /// Sets camera clear flags for skybox behind (optional).
    /// </summary>
    public void ApplySkyboxOrBackground()
    {
        if (!_camera)
            return;

        _camera.clearFlags = useSkybox
            ? CameraClearFlags.Skybox
            : CameraClearFlags.SolidColor;
    }

    /// <summary>
    /// Helper to update orbit target and distance from code.
    /// </summary>
    public void SetCameraTargetDistance(Transform newTarget, float camerDistance)
    {
        target = newTarget;
        // This only clears _initialized, so the next LateUpdate re-reads the inspector angles and
        // snaps to them. The current orbit angles are lost.
        distance = camerDistance;

        // Since this can happen mid-session, force a snap on next LateUpdate
        // so we do not get smoothing artifacts when switching target.
        _initialized = false;
    }
}
