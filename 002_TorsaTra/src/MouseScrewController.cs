/*
 * Turns a horizontal mouse drag into screw motion. Each frame while the left button is held, the x
 * movement rotates the object about its up axis and moves it up or down by threadPitch per full
 * turn. The height is clamped to a range in local or world space. When ignoreWhenOverUI is set,
 * frames with the pointer over UI are skipped unless they release the button, so a drag cannot
 * start on UI.
 */
using UnityEngine;

public class MouseScrewController : MonoBehaviour
{

    [Header("Input")]
    [Tooltip("Ignore interaction when mouse is over UI")]
    public bool ignoreWhenOverUI = true;

    [Tooltip("Minimum mouse movement to register")]
    public float deadZone = 1f;


    [Header("Screw Thread")]

    [Tooltip("Degrees rotated per mouse unit")]
    public float rotationSpeed = 180f;

    [Tooltip("Vertical movement per full 360° rotation (thread pitch)")]
    public float threadPitch = 0.01f;

    [Tooltip("Invert tighten / loosen direction")]
    public bool invertDirection = false;

    [Header("Height Limits")]
    public float minHeight = 0f;
    public float maxHeight = 0.05f;

    [Header("Space")]
    [Tooltip("Use local position & rotation")]
    public bool useLocalSpace = true;

    private float lastMouseX;
    private bool isDragging;

    void Update()
    {
        if (ignoreWhenOverUI && IsPointerOverUI() && !Input.GetMouseButtonUp(0))
            return;

        // Presses are ignored while over UI, but a release always ends the drag.
        if (Input.GetMouseButtonDown(0))
        {
            isDragging = true;
            lastMouseX = Input.mousePosition.x;
        }

        if (Input.GetMouseButtonUp(0))
        {
            isDragging = false;
        }

        if (!isDragging)
            return;

        float currentMouseX = Input.mousePosition.x;
        float deltaX = currentMouseX - lastMouseX;
        lastMouseX = currentMouseX;

        // The movement is dropped, but lastMouseX was already updated, so slow drags under the
        // dead zone each frame never add up to a turn.
        if (Mathf.Abs(deltaX) < deadZone)
            return;

        if (invertDirection)
            deltaX *= -1f;

        // Rotation delta
        float deltaRotation = deltaX * rotationSpeed * Time.deltaTime;

        // Vertical movement using screw thread
        float deltaHeight = (deltaRotation / 360f) * threadPitch;

        ApplyRotation(deltaRotation);
        ApplyHeight(deltaHeight);
    }

    void ApplyRotation(float delta)
    {
        if (useLocalSpace)
            transform.Rotate(Vector3.up, delta, Space.Self);
        else
            transform.Rotate(Vector3.up, delta, Space.World);
    }

    void ApplyHeight(float delta)
    {
        if (useLocalSpace)
        {
            Vector3 pos = transform.localPosition;
            // Only the height is clamped to [minHeight, maxHeight]; rotation keeps turning at
            // either limit.
            pos.y = Mathf.Clamp(pos.y + delta, minHeight, maxHeight);
            transform.localPosition = pos;
        }
        else
        {
            Vector3 pos = transform.position;
            pos.y = Mathf.Clamp(pos.y + delta, minHeight, maxHeight);
            transform.position = pos;
        }
    }

    bool IsPointerOverUI()
    {
        // Returns false when there is no EventSystem, so the UI check then has no effect.
        return UnityEngine.EventSystems.EventSystem.current &&
               UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
    }
}
