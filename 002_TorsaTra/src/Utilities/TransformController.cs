/*
 * Lets the mouse rotate and drag this object. One button tilts it within per-axis limits around a
 * reference orientation, and another slides it along a pivot's axes. Each Update first sets the
 * rotating and moving flags from button presses and releases, then applies the frame's mouse delta
 * to whichever interactions are active. Both interactions can run together and share the same
 * delta.
 */
using UnityEngine;

namespace Utilities
{
    /// <summary>
    /// When the interaction collider is assigned, input (rotation start AND movement start)
    /// is only registered while the cursor is over it — so the whole object
    /// becomes the grabbable/movable handle. While an interaction is in
    /// progress, it continues even if the cursor leaves the collider, until
    /// the mouse button is released.
    /// </summary>
    public class TransformController : MonoBehaviour
    {
        [Header("Enable/Buttons")]
        public bool enableRotation = true;
        public bool enableMovement = true;

        [Header("References")]
        public Collider interactionCollider;

        public Transform pivot;

        public int rotateMouseButton = 0;
        public int moveMouseButton = 1;

        [Header("Rotation Settings")]
        public bool rotateX = true;
        public bool rotateY = true;
        public bool rotateZ;   // off by default

        public float rotationSensitivity = 3f;
        public Vector3 maxRotationDegrees = new Vector3(45f, 45f, 0f);

        [Header("Movement Settings")]
        public bool moveX = true;
        public bool moveZ = true;
        public bool moveY = false;   // off by default

        public float moveSensitivity = 0.01f;

        [Header("Tuning")]
        public float mouseDeadzone = 0.001f;

        private Vector3 accumulatedRotation;
        private Quaternion startRotation;
        private bool isRotating;
        private bool isMoving;
        private Camera cam;

        void Start()
        {
            cam = Camera.main;

            if (pivot == null)
                pivot = transform;

            startRotation = transform.localRotation;
            accumulatedRotation = Vector3.zero;
        }

        void Update()
        {
            // This runs first so that a press in this frame already applies its delta in the same
            // frame.
            HandleMouseBeginEnd();

            float mouseX = Input.GetAxis("Mouse X");
            float mouseY = Input.GetAxis("Mouse Y");

            if (isRotating && enableRotation)
            {
                if (Mathf.Abs(mouseX) > mouseDeadzone ||
                    Mathf.Abs(mouseY) > mouseDeadzone)
                {
                    ApplyRotation(mouseX, mouseY);
                }
            }

            if (isMoving && enableMovement)
            {
                if (Mathf.Abs(mouseX) > mouseDeadzone ||
                    Mathf.Abs(mouseY) > mouseDeadzone)
                {
                    ApplyMovement(mouseX, mouseY);
                }
            }
        }

        void HandleMouseBeginEnd()
        {
            if (Input.GetMouseButtonDown(rotateMouseButton) && enableRotation)
            {
                // A drag starts only on the frame the button is pressed, and only when the pointer
                // is over the collider. The release check below ends the drag wherever the pointer
                // is.
                if (interactionCollider == null || IsPointerOverCollider(interactionCollider))
                    isRotating = true;
            }

            if (Input.GetMouseButtonUp(rotateMouseButton))
                isRotating = false;

            if (Input.GetMouseButtonDown(moveMouseButton) && enableMovement)
            {
                if (interactionCollider == null || IsPointerOverCollider(interactionCollider))
                    isMoving = true;
            }

            if (Input.GetMouseButtonUp(moveMouseButton))
                isMoving = false;
        }

        bool IsPointerOverCollider(Collider col)
        {
            // The main camera is fetched again if it is missing. With no camera nothing is hit, so
            // no interaction can start while a collider is assigned. Collider.Raycast tests only
            // this collider, so other objects in front do not block it.
            if (!cam) cam = Camera.main;
            if (!cam) return false;

            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            return col.Raycast(ray, out RaycastHit hit, Mathf.Infinity);
        }

        // ---------------- Rotation ----------------

        void ApplyRotation(float mouseX, float mouseY)
        {
            // Mouse Y drives both X and Z. Example: sensitivity 3 and mouseY 2 subtract 6 degrees
            // from X each frame until the clamp at -45.
            accumulatedRotation.x += rotateX ? -mouseY * rotationSensitivity : 0f;
            accumulatedRotation.y += rotateY ? mouseX * rotationSensitivity : 0f;
            accumulatedRotation.z += rotateZ ? -mouseY * rotationSensitivity : 0f;

            accumulatedRotation.x = Mathf.Clamp(accumulatedRotation.x, -maxRotationDegrees.x, maxRotationDegrees.x);
            accumulatedRotation.y = Mathf.Clamp(accumulatedRotation.y, -maxRotationDegrees.y, maxRotationDegrees.y);
            // With the default maximum Z of 0, this clamp forces Z to 0, so rotateZ has no effect
            // until maxRotationDegrees.z is raised.
            accumulatedRotation.z = Mathf.Clamp(accumulatedRotation.z, -maxRotationDegrees.z, maxRotationDegrees.z);

            Quaternion delta = Quaternion.Euler(accumulatedRotation);
            // The clamped offset is applied in the frame of startRotation, so the orientation
            // stays within the limits around it however long the drag lasts.
            transform.localRotation = startRotation * delta;
        }

        // ---------------- Movement ----------------

        void ApplyMovement(float mouseX, float mouseY)
        {
            Vector3 moveVector = Vector3.zero;

            if (moveX)
                moveVector += Vector3.right   * mouseX * moveSensitivity;

            if (moveY)
                moveVector += Vector3.up      * mouseY * moveSensitivity;

            // Mouse Y feeds both Y and Z when both are on. Example: mouseY 2 and sensitivity 0.01
            // move the object 0.02 units along the pivot's forward axis per frame.
            if (moveZ)
                moveVector += Vector3.forward * mouseY * moveSensitivity;

            // Start sets pivot to this transform when it is unassigned, so the world-axis branch
            // applies only if pivot is cleared later. TransformDirection turns the pivot-local
            // vector into world space.
            if (pivot != null)
                transform.position += pivot.TransformDirection(moveVector);
            else
                transform.position += moveVector;
        }

        /// <summary>
        /// Makes the current orientation the new zero, which recentres the limit window around it.
        /// </summary>
        public void RecenterRotationReference()
        {
            startRotation = transform.localRotation;
            accumulatedRotation = Vector3.zero;
        }
        public void ToggleRotation(bool state)
        {
            enableRotation = state;
        }
        public void ToggleMovement(bool state)
        {
            enableMovement = state;
        }
    }
}
