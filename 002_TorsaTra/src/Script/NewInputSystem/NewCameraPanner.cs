/*
 * Orbits, zooms and pans a Cinemachine camera around a pivot from touch or mouse input. Each frame
 * HandleInput turns input into targets for rotation velocity, distance and pivot, ApplyPhysics
 * eases the current values toward them, and ApplyToCamera places the camera on a sphere around the
 * pivot from pitch, yaw and distance. Input is skipped while the pointer or any touch is over UI,
 * which also drops the rotation target so any spin coasts to a stop.
 */
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Script.NewInputSystem
{
public class NewCameraPanner : MonoBehaviour
{
    [Header("Camera & Target")]
    public CinemachineCamera cam;
    public Transform target;

    /// <summary>
    /// rotationAcceleration is used as deltaTime times the value in a Lerp; the default 5 at 60 fps
    /// closes about 8% of the gap to the target velocity per frame.
    /// </summary>
    [Header("Rotation Physics (Lerp)")]
    [Tooltip("How fast the rotation reacts to your finger (Higher = Snappier, Lower = Heavier)")]
    public float rotationAcceleration = 5f; 
    /// <summary>
    /// Same form while coasting: the default 2 at 60 fps removes about 3% of the spin velocity per
    /// frame.
    /// </summary>
    [Tooltip("How fast the rotation stops when you let go (Higher = Stops fast, Lower = Long spin)")]
    public float rotationDrag = 2f; 

    /// <summary>
    /// zoomLerpSpeed also eases the pivot toward its panned target.
    /// </summary>
    [Header("Zoom Physics (Lerp)")]
    [Tooltip("How smooth the zoom is")]
    public float zoomLerpSpeed = 2f; 

    /// <summary>
    /// rotationSensitivity turns pointer speed in pixels per second into degrees per second of
    /// orbit.
    /// </summary>
    [Header("Sensitivities")]
    public float rotationSensitivity = 0.2f;
    public float zoomSensitivity = 0.5f;
    public float panSensitivity = 0.005f;

    [Header("Limits")]
    public float minDistance = 2f;
    public float maxDistance = 20f;
    public bool limitVertical = true;
    /// <summary>
    /// Pitch range in degrees, used only when limitVertical is on; positive pitch puts the camera
    /// above the pivot looking down.
    /// </summary>
    public Vector2 verticalLimits = new Vector2(-89f, 89f);

    // Input & Core
    private TouchController _touchController;
    private Camera _mainCamera;
    
    // Internal State
    private Vector3 _currentPivot;
    private float _currentDistance;
    /// <summary>
    /// Pitch in degrees kept in the -180 to 180 form, so it can be clamped against verticalLimits.
    /// </summary>
    private float _currentRotX; 
    private float _currentRotY; 

    // Physics State
    private Vector2 _currentRotationVelocity;
    /// <summary>
    /// Targets are written by input; the current fields are eased toward them each frame and only
    /// the current values move the camera.
    /// </summary>
    private Vector2 _targetRotationVelocity;
    private Vector3 _targetPivot;
    private float _targetDistance;

    /// <summary>
    /// Chooses which Lerp ApplyPhysics uses: toward the input velocity while true, toward zero
    /// while false.
    /// </summary>
    private bool _isDragging;

    // Touch specific
    private Vector2? _prevSingleTouch;
    /// <summary>
    /// Previous-frame finger positions; null means no baseline yet, so the first frame of a gesture
    /// yields no delta.
    /// </summary>
    private Vector2? _prevTouch0, _prevTouch1;

    // Mode Selector
    private enum InputMode { None, Touch, Mouse }
    private InputMode _inputMode = InputMode.None;
    /// <summary>
    /// Keeps a mode alive for 0.1 s after input stops, so brief gaps between frames do not drop it.
    /// </summary>
    private float _lastInputTime;

    private void Awake() => _touchController = new TouchController();
    private void OnEnable() => _touchController.Enable();
    private void OnDisable() => _touchController.Disable();

    private void Start()
    {
        _mainCamera = Camera.main;
        _targetPivot = target != null ? target.position : Vector3.zero;
        _currentPivot = _targetPivot;
        
        // Starts from the camera's placed distance so the first frame does not jump; clamping to
        // minDistance and maxDistance happens only in HandleInput, after which an out-of-range
        // start eases into range.
        _targetDistance = Vector3.Distance(cam.transform.position, _targetPivot);
        _currentDistance = _targetDistance;

        Vector3 dir = (cam.transform.position - _targetPivot).normalized;
        // LookRotation(-dir) faces from camera to pivot, which ApplyToCamera reproduces;
        // eulerAngles.x runs 0 to 360, so 330 becomes -30.
        Quaternion q = Quaternion.LookRotation(-dir);
        _currentRotY = q.eulerAngles.y;
        _currentRotX = q.eulerAngles.x > 180 ? q.eulerAngles.x - 360 : q.eulerAngles.x;
    }

    private void Update()
    {
        if (!IsPointerOverUI())
            HandleInput();
        else
        {
            // Over UI the target velocity is zeroed and dragging cleared, so an ongoing spin
            // decays through rotationDrag instead of stopping dead.
            _isDragging = false;
            _targetRotationVelocity = Vector2.zero;
        }

        // Runs every frame even without input, which produces the coasting and the easing of zoom
        // and pan.
        ApplyPhysics();
        ApplyToCamera();
    }

    private void HandleInput()
    {
        float now = Time.time;
        
        var t0 = _touchController.Touch.PrimaryFingerPosition.ReadValue<Vector2>();
        var t1 = _touchController.Touch.SecondaryFingerPosition.ReadValue<Vector2>();
        bool tPinch = _touchController.Touch.SecondaryTouchContact.ReadValue<float>() > 0;
        bool tOne = _touchController.Touch.PrimaryTouchContact.ReadValue<float>() > 0;

        Vector2 mRotVal = _touchController.Mouse.Rotate.ReadValue<Vector2>();
        float mScroll = _touchController.Mouse.Zoom.ReadValue<float>();
        bool mOrb = _touchController.Mouse.MouseTouchContact.ReadValue<float>() > 0;
        bool mPan = _touchController.Mouse.SecodaryMouseButton.ReadValue<float>() > 0;

        // Touch takes priority over mouse; for a single finger the legacy Input.touchCount must
        // also confirm a real touch.
        if (tPinch || (tOne && Input.touchCount > 0)) _inputMode = InputMode.Touch;
        else if (mOrb || mPan || Mathf.Abs(mScroll) > 0) _inputMode = InputMode.Mouse;
        else if (now - _lastInputTime > 0.1f) _inputMode = InputMode.None;

        if (_inputMode != InputMode.None) _lastInputTime = now;
        // Targets reset each frame, so rotation needs continuous input; once it stops,
        // ApplyPhysics decays the velocity.
        _targetRotationVelocity = Vector2.zero;
        _isDragging = false;

        if (_inputMode == InputMode.Touch)
        {
            if (tPinch)
            {
                if (_prevTouch0.HasValue && _prevTouch1.HasValue)
                {
                    float prevDist = Vector2.Distance(_prevTouch0.Value, _prevTouch1.Value);
                    float currDist = Vector2.Distance(t0, t1);
                    // Spreading the fingers moves the camera in. Example: a pinch 100 px wider
                    // with zoomSensitivity 0.5 cuts target distance by 100*0.5*0.1 = 5 units.
                    _targetDistance -= (currDist - prevDist) * zoomSensitivity * 0.1f;

                    Vector2 avgA = (_prevTouch0.Value + _prevTouch1.Value) * 0.5f;
                    Vector2 avgB = (t0 + t1) * 0.5f;
                    // Shifting the finger midpoint pans the pivot, so two fingers zoom and pan
                    // together.
                    HandlePan(avgB - avgA);
                }
                _prevTouch0 = t0; _prevTouch1 = t1;
                // Clearing the one-finger baseline stops the move from pinch back to one finger
                // from causing a rotation jump.
                _prevSingleTouch = null;
            }
            else if (tOne)
            {
                _isDragging = true;
                _prevTouch0 = null; _prevTouch1 = null;

                if (_prevSingleTouch.HasValue)
                {
                    // Pixel delta over deltaTime gives pixels per second. Example: 10 px in 0.016
                    // s is 625 px/s, times 0.2 is 125 degrees per second.
                    Vector2 delta = t0 - _prevSingleTouch.Value;
                    // Set target velocity instead of sudden change
                    _targetRotationVelocity = (delta / Time.deltaTime) * rotationSensitivity;
                }
                _prevSingleTouch = t0;
            }
            else
            {
                _prevSingleTouch = null;
                _prevTouch0 = null; _prevTouch1 = null;
            }
        }
        else if (_inputMode == InputMode.Mouse)
        {
            if (Mathf.Abs(mScroll) > 0.01f)
            {
                // Only the scroll direction counts: each frame with scroll moves the target by
                // zoomSensitivity*10, 5 units by default, whatever the scroll size.
                float dir = mScroll > 0f ? -1f : 1f;
                _targetDistance += dir * zoomSensitivity * 10f;
            }

            if (mOrb)
            {
                _isDragging = true;
                _targetRotationVelocity = (mRotVal / Time.deltaTime) * rotationSensitivity;
            }

            // Panning reuses the same pointer delta as orbiting, so holding both buttons orbits
            // and pans at once.
            if (mPan) HandlePan(mRotVal);
        }

        // Clamping after both paths keeps the target within range; the current distance then eases
        // toward it.
        _targetDistance = Mathf.Clamp(_targetDistance, minDistance, maxDistance);
    }

    private void ApplyPhysics()
    {
        float dt = Time.deltaTime;

        // 1. Lerp Rotation Velocity (This is what makes it "stop slowly")
        if (_isDragging)
        {
            // When dragging, we lerp towards the target velocity (The control)
            _currentRotationVelocity = Vector2.Lerp(_currentRotationVelocity, _targetRotationVelocity, dt * rotationAcceleration);
        }
        else
        {
            // When letting go, we lerp towards ZERO (The slow physical stop)
            _currentRotationVelocity = Vector2.Lerp(_currentRotationVelocity, Vector2.zero, dt * rotationDrag);
        }

        // 2. Apply velocity to angles
        _currentRotY += _currentRotationVelocity.x * dt;
        // Subtracting makes an upward drag lower the pitch, moving the camera down so it looks up
        // at the pivot.
        _currentRotX -= _currentRotationVelocity.y * dt;
        
        if (limitVertical)
            _currentRotX = Mathf.Clamp(_currentRotX, verticalLimits.x, verticalLimits.y);

        // 3. Lerp Zoom and Pivot
        _currentDistance = Mathf.Lerp(_currentDistance, _targetDistance, dt * zoomLerpSpeed);
        _currentPivot = Vector3.Lerp(_currentPivot, _targetPivot, dt * zoomLerpSpeed);
    }

    private void ApplyToCamera()
    {
        Quaternion rot = Quaternion.Euler(_currentRotX, _currentRotY, 0f);
        // The camera sits _currentDistance behind the pivot along the rotated forward axis; with
        // zero rotation and distance 10 it is 10 units back on -z, facing +z.
        Vector3 pos = _currentPivot - rot * Vector3.forward * _currentDistance;
        cam.transform.rotation = rot;
        cam.transform.position = pos;
    }

    private void HandlePan(Vector2 screenDelta)
    {
        // Pan speed grows with distance: at 20 units one pixel moves the pivot 20*0.05*0.005 =
        // 0.005 units, ten times as far as at 2 units.
        float worldScale = _currentDistance * 0.05f; 
        Vector3 right = cam.transform.right;
        Vector3 up = cam.transform.up;
        // Negative signs move the pivot against the drag along the camera's right and up axes, so
        // the scene follows the finger.
        Vector3 move = (-screenDelta.x * right + (-screenDelta.y) * up) * panSensitivity * worldScale;
        _targetPivot += move;
    }

    private bool IsPointerOverUI()
    {
        // With no EventSystem nothing counts as UI; the parameterless check covers the mouse,
        // while each touch has to be tested by its fingerId.
        if (EventSystem.current == null) return false;
        // Blocks orbital interactions if pointer is over a UI element (ALSO SKIPS THE DELTA)
        if (EventSystem.current.IsPointerOverGameObject()) return true;
        
        // Support multi-touch by checking every touch point
        if (Input.touchCount > 0)
            return Input.touches.Any(touch => EventSystem.current.IsPointerOverGameObject(touch.fingerId));
        return false;
    }

    public void ResetCamera()
    {
        // Only targets change, so the camera eases back rather than snapping; the orbit angles
        // keep their current values.
        _targetPivot = target != null ? target.position : Vector3.zero;
        _targetDistance = 10f;
    }
}
}
