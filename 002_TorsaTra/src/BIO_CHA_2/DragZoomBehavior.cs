/*
 * Pans and zooms a Cinemachine camera's transform from mouse or touch input each frame. Start
 * caches the camera transform, and Update runs the input handlers only once that cache is set.
 * Drags move the transform opposite to the pointer's motion in x and y, clamped to the min/max
 * limits. Scroll wheel and two-finger pinch both go through ZoomCamera, which moves the transform
 * along z. The mouse and touch handlers both run every frame and share the same transform and
 * limits.
 */
using UnityEngine;
using Unity.Cinemachine;

namespace BIO_CHA_2
{
    public class DragZoomBehavior : MonoBehaviour
    {
        public CinemachineCamera virtualCamera; // Reference to the Cinemachine Virtual Camera
        public float moveSpeed = 0.1f;         // Speed of horizontal/vertical movement
        public float zoomSpeed = 5f;           // Speed of zoom

        /// <summary>
        /// The zoom limits are applied negated as z bounds, so with the defaults the camera's z
        /// stays within -20 to -5.
        /// </summary>
        public float minZoom = 5f;             // Minimum camera distance
        public float maxZoom = 20f;            // Maximum camera distance

        public float minX = -10f;              // Left limit
        public float maxX = 10f;               // Right limit
        public float minY = -10f;              // Bottom limit
        public float maxY = 10f;               // Top limit

        /// <summary>
        /// Pointer positions from the previous frame; each drag step measures motion from these and
        /// then overwrites them.
        /// </summary>
        private Vector3 lastMousePosition;
        private Vector2 lastTouchPosition;
        /// <summary>
        /// Set only by a touch that began while exactly one finger was down, so a Moved phase
        /// without a prior Began does not pan.
        /// </summary>
        private bool isTouching;
        private Transform cameraTransform;

        private void Start()
        {
            if (virtualCamera != null)
            {
                cameraTransform = virtualCamera.transform;
            }
            else
            {
                Debug.LogError("Virtual Camera is not assigned.");
            }
        }

        private void Update()
        {
            // The Unity object bool test also fails if the cached transform has been destroyed.
            if (!cameraTransform) return;

            HandleMouseInput();
            HandleTouchInput();
        }

        private void HandleMouseInput()
        {
            // Mouse Drag
            if (Input.GetMouseButtonDown(0)) // Left mouse button pressed
            {
                // Resetting on press keeps the first held frame's delta at zero instead of jumping
                // from a stale position.
                lastMousePosition = Input.mousePosition;
            }
            if (Input.GetMouseButton(0)) // Left mouse button held
            {
                Vector3 delta = Input.mousePosition - lastMousePosition;
                // Delta is negated so the camera moves against the drag. Example: a 50-pixel
                // rightward drag with moveSpeed 0.1 and deltaTime 0.02 moves x by -0.1.
                Vector3 move = new Vector3(-delta.x, -delta.y, 0) * moveSpeed * Time.deltaTime;
                cameraTransform.position += move;
                lastMousePosition = Input.mousePosition;

                // Clamp camera position
                cameraTransform.position = new Vector3(
                    Mathf.Clamp(cameraTransform.position.x, minX, maxX),
                    Mathf.Clamp(cameraTransform.position.y, minY, maxY),
                    cameraTransform.position.z
                );
            }

            // Mouse Scroll Zoom
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll != 0f)
            {
                // Example: scroll 0.1 with zoomSpeed 5 gives an increment of 0.5, so z goes from
                // -10 to -9.5.
                ZoomCamera(scroll * zoomSpeed);
            }
        }

        private void HandleTouchInput()
        {
            // Single-Touch Drag
            if (Input.touchCount == 1)
            {
                Touch touch = Input.GetTouch(0);
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        lastTouchPosition = touch.position;
                        isTouching = true;
                        break;

                    case TouchPhase.Moved:
                        if (isTouching)
                        {
                            Vector2 delta = touch.position - lastTouchPosition;
                            Vector3 move = new Vector3(-delta.x, -delta.y, 0) * moveSpeed * Time.deltaTime;
                            cameraTransform.position += move;
                            lastTouchPosition = touch.position;

                            // Clamp camera position
                            cameraTransform.position = new Vector3(
                                Mathf.Clamp(cameraTransform.position.x, minX, maxX),
                                Mathf.Clamp(cameraTransform.position.y, minY, maxY),
                                cameraTransform.position.z
                            );
                        }
                        break;

                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        isTouching = false;
                        break;
                }
            }

            // Pinch Zoom (Two-Finger Gesture)
            if (Input.touchCount == 2)
            {
                Touch touch0 = Input.GetTouch(0);
                Touch touch1 = Input.GetTouch(1);

                // Calculate previous and current distances between the fingers
                Vector2 prevTouch0 = touch0.position - touch0.deltaPosition;
                Vector2 prevTouch1 = touch1.position - touch1.deltaPosition;
                // Subtracting each finger's deltaPosition rebuilds last frame's positions, so the
                // distance change reflects only this frame's pinch.
                float prevDistance = (prevTouch0 - prevTouch1).magnitude;
                float currentDistance = (touch0.position - touch1.position).magnitude;

                // Calculate zoom increment
                float zoomIncrement = (currentDistance - prevDistance) * zoomSpeed * 0.01f;
                ZoomCamera(zoomIncrement);
            }
        }

        private void ZoomCamera(float increment)
        {
            // Move the camera along its depth axis within the zoom limits
            if (cameraTransform != null)
            {
                // Mathf.Clamp keeps z in [-maxZoom, -minZoom]; from -5.5 an increment of 1.0 would
                // give -4.5, which clamps to -5.
                float newSize = Mathf.Clamp(cameraTransform.position.z + increment, -maxZoom, -minZoom);
                cameraTransform.position = new Vector3(cameraTransform.position.x, cameraTransform.position.y, newSize);
            }
        }
    }
}
