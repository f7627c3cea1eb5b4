/*
 * Drags the GameObject that carries a CinemachineCamera with the middle mouse button, moving its
 * transform directly. Awake stores the starting position, which anchors the pan limits. A drag
 * starts only when the press is not over UI, and it ends on release.
 */
using Unity.Cinemachine;
using UnityEngine;

public class PanController : MonoBehaviour
{
    private CinemachineCamera _virtualCamera;
    public float panSpeed = 0.01f;
    public Vector2 panRange;

    private Vector3 initialPosition;
    private Vector3 lastMousePosition;
    private bool isPanning;

    private void Awake()
    {
        _virtualCamera = GetComponent<CinemachineCamera>();
        initialPosition = _virtualCamera.transform.position;
    }

    private void Update()
    {
        HandlePanInput();
    }

    private void HandlePanInput()
    {
        if (Input.GetMouseButtonDown(2))
        {
            if (!IsPointerOverUI())
            {
                isPanning = true;
                lastMousePosition = Input.mousePosition;
            }
        }

        if (Input.GetMouseButtonUp(2))
        {
            isPanning = false;
        }

        if (isPanning)
        {
            // Pixel movement since the last frame, negated and scaled by panSpeed, so the camera
            // moves against the drag in world X and Y; Z is kept.
            var mouseDelta = Input.mousePosition - lastMousePosition;

            var panMovement = new Vector3(-mouseDelta.x * panSpeed, -mouseDelta.y * panSpeed, 0);
            var newCameraPosition = _virtualCamera.transform.position + panMovement;

            // Each axis stays within panRange of the start: a start x of 0 and a panRange.x of 3
            // keep x in −3..3.
            newCameraPosition.x = Mathf.Clamp(newCameraPosition.x, initialPosition.x - panRange.x,
                initialPosition.x + panRange.x);
            newCameraPosition.y = Mathf.Clamp(newCameraPosition.y, initialPosition.y - panRange.y,
                initialPosition.y + panRange.y);

            _virtualCamera.transform.position = newCameraPosition;

            lastMousePosition = Input.mousePosition;
        }
    }


    private bool IsPointerOverUI()
    {
        return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
    }
}
