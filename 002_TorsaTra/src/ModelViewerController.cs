/*
 * Orbits a Cinemachine camera around a target and zooms it by changing the lens field of view,
 * driven by touch and mouse input. Update only reads input and moves target values: yaw and pitch
 * angles and the desired FOV. LateUpdate then eases the real angles and lens toward those targets
 * and places the camera at a fixed distance, facing the pan point. Two-finger contact pinch-zooms,
 * a one-finger drag rotates with smoothed velocity, and the mouse wheel and mouse drag do the
 * same. It also sets the main camera's clear flags to skybox or solid colour.
 */
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;


public class ModelViewerController : MonoBehaviour
{
    /// <summary>
    /// Both cam and target must be assigned before Awake, which reads the lens FOV and the target
    /// position.
    /// </summary>
    [Header("Camera & Target")] public CinemachineCamera cam;
    public Transform target;
    public float distance = 5f;

    /// <summary>
    /// Applied directly to the pinch spread in pixels, and multiplied by 100 for the mouse wheel
    /// value.
    /// </summary>
    [Header("Zoom Settings")] public float zoomSpeed = 0.01f;
    public float minFOV = 25f;
    public float maxFOV = 55f;
    public float zoomSmoothTime = 0.4f;

    [Header("Rotation Settings")] public float rotationSpeed = 0.1f;
    public float rotationSmoothTime = 0.3f;
    public float pitchLimit = 89f;
    public bool limitVerticalRotation = true;
    public bool limitHorizontalRotation = true;
    /// <summary>
    /// When true, each axis can be clamped to its own range; when false, only pitch is limited, by
    /// pitchLimit.
    /// </summary>
    public bool clampRotation = true;

    public Vector2 horizontalClamp = new(-180f, 180f);
    public Vector2 verticalClamp = new(-60f, 60f);

    private TouchController _touchController;
    /// <summary>
    /// Null means the previous frame had no sample, so the first frame of a gesture only records
    /// positions and applies no delta.
    /// </summary>
    private Vector2? _prevTouch0, _prevTouch1, _prevSingleTouch;
    private float _angleX, _angleY;
    private float _targetAngleX, _targetAngleY;
    private float _targetFOV;
    private Vector3 _targetPanPosition;
    private Vector2 _rotationVelocity;
    /// <summary>
    /// Stays true until a one-finger drag is accepted, and resets when the finger lifts or a second
    /// finger touches.
    /// </summary>
    private bool _isFirstSingleTouch = true;
    
    [SerializeField] private bool useSkybox;
    private Camera _camera;
    private Script.NewInputSystem.CameraPanner _panner;

    private void Awake()
    {
        // Created here because OnEnable runs after Awake and enables it.
        _touchController = new TouchController();
        _targetFOV = cam.Lens.FieldOfView;
        _targetPanPosition = target.position;
    }

    private void Start()
    {
        _camera = Camera.main;
    }

    private void OnEnable()
    {
        _touchController.Enable();
    }

    private void OnDisable()
    {
        _touchController.Disable();
    }

    private void Update()
    {
        // The whole frame is skipped over UI, mouse input included.
        if (IsPointerOverUI()) return;

        Vector2 primaryPos = _touchController.Touch.PrimaryFingerPosition.ReadValue<Vector2>();
        Vector2 secondaryPos = _touchController.Touch.SecondaryFingerPosition.ReadValue<Vector2>();
        bool isSecondaryContact = _touchController.Touch.SecondaryTouchContact.ReadValue<float>() > 0;
        Vector2 mouseRotate = _touchController.Mouse.Rotate.ReadValue<Vector2>();
        float mouseZoom = _touchController.Mouse.Zoom.ReadValue<float>();
        bool isMouseContact = _touchController.Mouse.MouseTouchContact.ReadValue<float>() > 0;

        if (isSecondaryContact)
        {
            _isFirstSingleTouch = true;

            if (_prevTouch0.HasValue && _prevTouch1.HasValue)
            {
                float prevDist = Vector2.Distance(_prevTouch0.Value, _prevTouch1.Value);
                // This is the change in finger spread since last frame: from 200 to 250 px it is
                // 50, and with zoomSpeed 0.01 the FOV drops by 0.5, zooming in.
                float currDist = Vector2.Distance(primaryPos, secondaryPos) - prevDist;

                _targetFOV -= currDist * zoomSpeed;
                _targetFOV = Mathf.Clamp(_targetFOV, minFOV, maxFOV);
            }

            _prevTouch0 = primaryPos;
            _prevTouch1 = secondaryPos;
            _prevSingleTouch = null;
        }
        else
        {
            _prevTouch0 = null;
            _prevTouch1 = null;

            bool isPrimaryContact = _touchController.Touch.PrimaryTouchContact.ReadValue<float>() > 0;

            if (isPrimaryContact)
            {
                if (_prevSingleTouch.HasValue)
                {
                    Vector2 delta = primaryPos - _prevSingleTouch.Value;

                    // Bỏ qua nếu là lần đầu chạm và delta quá nhỏ (tránh nhảy rotation)
                    if (_isFirstSingleTouch && delta.magnitude < 1f)
                        return;

                    _isFirstSingleTouch = false;

                    // Blends 20% toward the new delta: from zero velocity, a (10,0) delta at
                    // rotationSpeed 0.1 gives (0.2,0), so yaw rises by 0.2.
                    _rotationVelocity = Vector2.Lerp(_rotationVelocity, delta * rotationSpeed, 0.2f);
                    _targetAngleY += _rotationVelocity.x;
                    _targetAngleX -= _rotationVelocity.y;

                    ClampRotation();

                    _prevSingleTouch = primaryPos;
                }
                else
                {
                    // Syncs the angles to the camera's current view of the target so a new drag
                    // starts from where the camera is; Euler values above 180 become negative, so
                    // 350 becomes -10 and fits the clamp ranges.
                    if (_isFirstSingleTouch)
                    {
                        Vector3 direction = cam.transform.position - target.position;
                        Quaternion lookRotation = Quaternion.LookRotation(-direction.normalized);
                        Vector3 euler = lookRotation.eulerAngles;

                        _targetAngleY = _angleY = euler.y > 180f ? euler.y - 360f : euler.y;
                        _targetAngleX = _angleX = euler.x > 180f ? euler.x - 360f : euler.x;
                    }

                    _prevSingleTouch = primaryPos;
                }
            }
            else
            {
                _prevSingleTouch = null;
                _isFirstSingleTouch = true;
                // Decays the velocity by 10% each idle frame, so the next drag's blending starts
                // nearer zero.
                _rotationVelocity = Vector2.Lerp(_rotationVelocity, Vector2.zero, 0.1f);
            }
        }

        if (Mathf.Abs(mouseZoom) > 0.01f)
        {
            _targetFOV -= mouseZoom * zoomSpeed * 100f;
            _targetFOV = Mathf.Clamp(_targetFOV, minFOV, maxFOV);
        }

        if (isMouseContact)
        {
            _targetAngleY += mouseRotate.x * rotationSpeed;
            _targetAngleX -= mouseRotate.y * rotationSpeed;

            ClampRotation();
        }
    }

    private void LateUpdate()
    {
        ApplySmoothRotation();
        ApplySmoothZoom();
        ApplySkyboxOrBackground();
    }

    private void ClampRotation()
    {
        if (clampRotation)
        {
            if (limitHorizontalRotation)
                _targetAngleY = Mathf.Clamp(_targetAngleY, horizontalClamp.x, horizontalClamp.y);

            if (limitVerticalRotation)
                _targetAngleX = Mathf.Clamp(_targetAngleX, verticalClamp.x, verticalClamp.y);
        }
        else
        {
            // Yaw is left free here; pitch stays within ±pitchLimit.
            _targetAngleX = Mathf.Clamp(_targetAngleX, -pitchLimit, pitchLimit);
        }
    }

    private void ApplySmoothRotation()
    {
        // At 60 fps with a 0.3 s smooth time, each frame closes about 5.6% of the remaining gap,
        // by the shortest way around the circle.
        _angleX = Mathf.LerpAngle(_angleX, _targetAngleX, Time.deltaTime / rotationSmoothTime);
        _angleY = Mathf.LerpAngle(_angleY, _targetAngleY, Time.deltaTime / rotationSmoothTime);

        Quaternion smoothRotation = Quaternion.Euler(_angleX, _angleY, 0);
        // Puts the camera distance units behind the pan point along the rotated forward axis, then
        // turns it to face that point.
        Vector3 targetPos = _targetPanPosition - (smoothRotation * Vector3.forward * distance);

        cam.transform.position = targetPos;
        cam.transform.rotation = Quaternion.LookRotation(_targetPanPosition - targetPos);
    }

    private void ApplySmoothZoom()
    {
        // Clamp01 keeps long frames from overshooting, and EaseOut enlarges small steps: t = 0.1
        // becomes 1 − 0.9³ = 0.271.
        float t = Mathf.Clamp01(Time.deltaTime / zoomSmoothTime);
        t = EaseOut(t);
        cam.Lens.FieldOfView = Mathf.Lerp(cam.Lens.FieldOfView, _targetFOV, t);
    }

    private float EaseOut(float t)
    {
        return 1f - Mathf.Pow(1f - t, 3f);
    }

    private void ApplySkyboxOrBackground()
    {
        if (_camera)
        {
            // Set every frame, so changing useSkybox at runtime takes effect on the next
            // LateUpdate.
            _camera.clearFlags = useSkybox ? CameraClearFlags.Skybox : CameraClearFlags.SolidColor;
        }
    }

    private bool IsPointerOverUI()
    {
        if (!EventSystem.current) return false;

        // Covers the mouse or default pointer; touches are then checked one by one by finger id.
        if (EventSystem.current.IsPointerOverGameObject()) return true;

        if (Input.touchCount > 0)
            return Input.touches.Any(touch => EventSystem.current.IsPointerOverGameObject(touch.fingerId));

        return false;
    }
}
