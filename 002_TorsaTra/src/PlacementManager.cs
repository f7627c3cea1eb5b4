/*
 * Runs a drag-to-place session as a scene singleton. A UI card calls StartDrag, which creates a
 * hidden ghost copy of the placeholder prefab and enters the Dragging state. While dragging,
 * Update raycasts from the pointer against groundLayer, moves the ghost and caches the last hit,
 * then checks for input. A pointer release places the actual prefab at the cached hit, lifted so
 * that its lowest collider sits on the surface. A right-click cancels the session. CleanUp
 * destroys the ghost and returns to Idle, whichever way the session ends.
 */
using UnityEngine;

/// <summary>
/// Singleton manager for the UI-drag → place workflow.
///
/// SETUP: Place one instance in your scene.
/// PLACEMENT MODES:
///   WorldUpright  — object always stands vertically, Y rotation from prefab only.
///   AlignToSurface — object tilts to match the slope normal.
/// </summary>
public class PlacementManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance that runs Awake. Any later instance destroys its own GameObject.
    /// </summary>
    public static PlacementManager Instance
    {
        get;
        private set;
    }

    [Header("Raycast Settings")]
    public LayerMask groundLayer;
    public float maxRayDistance = 100f;

    [Header("Placement Settings")]
    [Tooltip("WorldUpright: object always vertical.\nAlignToSurface: object tilts to match slope normal.")]
    public PlacementRotationMode rotationMode = PlacementRotationMode.WorldUpright;

    public enum PlacementRotationMode { WorldUpright, AlignToSurface }

    [Header("Drag Settings")]
    [Tooltip("Frames after drag start during which release is ignored.\nPrevents same-frame press/release cancel. Default: 2.")]
    public int dragStartFrameDelay = 2;

    [Header("Ghost Movement")]
    [Tooltip("0 = instant snap. > 0 = smooth lerp (try 15).")]
    public float ghostLerpSpeed = 0f;

    [Header("Debug (read-only)")]
    [SerializeField] private PlacementState _state = PlacementState.Idle;

    private enum PlacementState { Idle, Dragging, Placing }

    private Camera _cam;
    private PlacementItemData _currentData;
    private GameObject _ghost;
    private int _dragStartFrame;

    // Stored hit data — used on release
    private Vector3 _lastHitPoint;
    private Vector3 _lastHitNormal;
    /// <summary>
    /// False until the first hit of a session, and again after any miss. Placement requires it to
    /// be true at the moment of release.
    /// </summary>
    private bool _hasValidHit;

    // -------------------------------------------------------------------------

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        _cam = Camera.main;
        if (_cam == null)
            Debug.LogError("[PlacementManager] No Camera tagged MainCamera in scene.");
    }

    private void Update()
    {
        if (_state != PlacementState.Dragging) return;

        UpdateGhostPosition();
        HandleReleaseInput();
    }

    // -------------------------------------------------------------------------

    /// <summary>Called by UIPlacementItem when drag starts.</summary>
    public void StartDrag(PlacementItemData data)
    {
        if (_state != PlacementState.Idle)
        {
            Debug.LogWarning("[PlacementManager] StartDrag ignored — session already active.");
            return;
        }
        if (data == null || data.placeholderPrefab == null)
        {
            Debug.LogError("[PlacementManager] StartDrag: null data or missing placeholderPrefab.");
            return;
        }

        _currentData    = data;
        // Stamps the start frame for HandleReleaseInput. With a delay of 2 and a press on frame
        // 100, release is first checked on frame 102.
        _dragStartFrame = Time.frameCount;
        _hasValidHit    = false;

        _ghost = Instantiate(data.placeholderPrefab);
        // Stays hidden until the first ray hit, so it never appears at the prefab's default
        // position.
        _ghost.SetActive(false);

        _state = PlacementState.Dragging;
        Debug.Log($"[PlacementManager] Drag started: '{data.itemName}'");
    }

    /// <summary>Cancels current session without placing.</summary>
    public void CancelPlacement()
    {
        // Does nothing when idle, so repeated cancels are harmless.
        if (_state == PlacementState.Idle) return;
        CleanUp();
        Debug.Log("[PlacementManager] Placement cancelled.");
    }

    // -------------------------------------------------------------------------

    private Vector2 GetPointerPosition()
    {
        // Touch wins while a finger is down or on the frame it lifts; otherwise the mouse position
        // is used, and with neither device the ray starts from screen origin.
        if (UnityEngine.InputSystem.Touchscreen.current != null &&
            (UnityEngine.InputSystem.Touchscreen.current.primaryTouch.press.isPressed ||
             UnityEngine.InputSystem.Touchscreen.current.primaryTouch.press.wasReleasedThisFrame))
            return UnityEngine.InputSystem.Touchscreen.current.primaryTouch.position.ReadValue();

        if (UnityEngine.InputSystem.Mouse.current != null)
            return UnityEngine.InputSystem.Mouse.current.position.ReadValue();

        // With neither device present, the ray is cast from the screen's bottom-left corner.
        return Vector2.zero;
    }

    private bool IsPointerReleased()
    {
        // Either a touch lift or a left-mouse release counts as a release.
        if (UnityEngine.InputSystem.Touchscreen.current != null &&
            UnityEngine.InputSystem.Touchscreen.current.primaryTouch.press.wasReleasedThisFrame)
            return true;

        if (UnityEngine.InputSystem.Mouse.current != null &&
            UnityEngine.InputSystem.Mouse.current.leftButton.wasReleasedThisFrame)
            return true;

        return false;
    }

    /// <summary>
    /// Only the right mouse button cancels. Touch input has no cancel gesture here.
    /// </summary>
    private bool IsCancelPressed()
    {
        if (UnityEngine.InputSystem.Mouse.current != null &&
            UnityEngine.InputSystem.Mouse.current.rightButton.wasPressedThisFrame)
            return true;

        return false;
    }

    private void UpdateGhostPosition()
    {
        if (_cam == null || _ghost == null) return;

        Ray ray = _cam.ScreenPointToRay(GetPointerPosition());

        // On a miss, the ghost keeps its last position and rotation, but the cached hit is marked
        // invalid.
        if (Physics.Raycast(ray, out RaycastHit hit, maxRayDistance, groundLayer))
        {
            // Cache hit data — used on release
            _lastHitPoint  = hit.point;
            _lastHitNormal = hit.normal;
            _hasValidHit   = true;

            if (!_ghost.activeSelf) _ghost.SetActive(true);

            _ghost.transform.position = ghostLerpSpeed > 0f
                ? Vector3.Lerp(_ghost.transform.position, hit.point, ghostLerpSpeed * Time.deltaTime)
                : hit.point;

            // The ghost has no parent, so its local rotation is its world rotation: the surface
            // rotation composed with the prefab's own rotation.
            _ghost.transform.localRotation =
                ComputeRotation(hit.normal) * _currentData.placeholderPrefab.transform.localRotation;
        }
        else
        {
            _hasValidHit = false;
            // Ghost stays visible at last lerp position
        }
    }

    private void HandleReleaseInput()
    {
        // Ignores release and cancel for the first frames after the drag starts.
        if (Time.frameCount - _dragStartFrame < dragStartFrameDelay) return;

        if (IsPointerReleased())
        {
            // A release takes priority over a cancel that happens in the same frame.
            TryPlace();
        }
        else if (IsCancelPressed())
        {
            CancelPlacement();
        }
    }

    private void TryPlace()
    {
        _state = PlacementState.Placing;

        // Any failure ends the session through CleanUp, so the state always returns to Idle.
        if (!_hasValidHit || _currentData == null || _currentData.actualPrefab == null)
        {
            Debug.Log("[PlacementManager] No valid surface or missing prefab — cancelling.");
            CleanUp();
            return;
        }

        // Use the SAME cached hit as the ghost — no second raycast
        Quaternion finalRotation = ComputeRotation(_lastHitNormal);
        // Composes the rotation the same way the ghost does, using the actual prefab's rotation,
        // so the placed object matches the ghost's orientation.
        GameObject placed = Instantiate(
            _currentData.actualPrefab,
            _lastHitPoint,
            finalRotation * _currentData.actualPrefab.transform.localRotation
        );

        // Snap so the object's lowest point rests on the surface
        float offset = ComputeColliderBottomOffset(placed);
        // Lifts the object along the surface normal by the gap between pivot and bottom. For
        // example, with a hit at y = 5 and the lowest collider at y = 4.5, the offset is 0.5, so
        // on flat ground the object ends at y = 5.5 with its bottom at 5.
        placed.transform.position = _lastHitPoint + _lastHitNormal * offset;

        Debug.Log(
            $"[PlacementManager] Placed '{_currentData.itemName}' | " +
            $"hitPoint={_lastHitPoint} | offset={offset:F3} | " +
            $"finalPos={placed.transform.position} | rotation={rotationMode}"
        );

        CleanUp();
    }

    // -------------------------------------------------------------------------
    // Offset helper
    // -------------------------------------------------------------------------

    /// <summary>
    /// Returns the distance from pivot to the object's lowest collider point.
    /// Multiply this by surface normal to lift the object so it rests on the ground.
    /// </summary>
    private float ComputeColliderBottomOffset(GameObject obj)
    {
        // Includes only active colliders, in world-space bounds measured at the hit point.
        Collider[] colliders = obj.GetComponentsInChildren<Collider>();

        if (colliders.Length == 0)
        {
            Debug.LogWarning(
                $"[PlacementManager] '{obj.name}' has no colliders. " +
                "Placing at raw hit.point."
            );
            return 0f;
        }

        Collider bottomCollider = colliders[0];
        float lowestY = colliders[0].bounds.min.y;

        for (int i = 1; i < colliders.Length; i++)
        {
            float y = colliders[i].bounds.min.y;
            if (y < lowestY)
            {
                lowestY = y;
                bottomCollider = colliders[i];
            }
        }

        // The offset is measured along world Y, while it is applied along the surface normal.
        float offset = obj.transform.position.y - lowestY;

        Debug.Log(
            $"[PlacementManager] Offset | collider='{bottomCollider.name}' ({bottomCollider.GetType().Name}) | " +
            $"min.y={lowestY:F3} | pivot.y={obj.transform.position.y:F3} | " +
            $"offset={offset:F3}"
        );

        return offset;
    }

    // -------------------------------------------------------------------------

    private Quaternion ComputeRotation(Vector3 surfaceNormal)
    {
        if (rotationMode == PlacementRotationMode.AlignToSurface)
            return Quaternion.FromToRotation(Vector3.up, surfaceNormal);

        // In WorldUpright mode, only the prefab's own rotation is applied.
        return Quaternion.identity;
    }

    /// <summary>
    /// Destroys the ghost and clears the session data. It runs on placement, on failure and on
    /// cancel.
    /// </summary>
    private void CleanUp()
    {
        if (_ghost != null)
        {
            Destroy(_ghost);
            _ghost = null;
        }
        _currentData  = null;
        _hasValidHit  = false;
        _state        = PlacementState.Idle;
    }
}
