/*
 * Lets the user turn this object by dragging with the chosen mouse button. Mouse input accumulates
 * into a goal rotation, and the object always eases toward that goal, even after the button is
 * released. Dragging sideways adds unlimited turning around the local up axis, while the Y and Z
 * axes hold tilt angles clamped to ±limitedAngle. Those tilts are combined with the goal's heading
 * each frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Utilities
{
    public class ObjectsRotatorOnTouchClick : MonoBehaviour
    {
        [Header("Rotation Axes")]
        public bool rotateX = true;
        public bool rotateY;
        public bool rotateZ;

        [Header("Rotation Settings")]
        public Vector2 sensitivity = new Vector2(2f, 2f);
        public bool invertX;
        public bool invertY;
        public float limitedAngle = 30f;

        [Header("Input")]
        // true = Left Mouse Button, false = Right Mouse Button
        public bool isLeftClickToRotate = true;

        [Header("Smoothing / Weight")]
        [Tooltip("How fast the object follows the target rotation")]
        public float rotationFollowSpeed = 8f;

        [Header("UI Interaction")]
        [Tooltip("If true, rotation will not work while mouse is over UI")]
        public bool rotateOnlyWhenNotOverUI = true;

        /// <summary>
        /// Tilt angles in degrees, kept within ±limitedAngle, that rebuild the goal's X and Z each
        /// frame.
        /// </summary>
        private float currentY;
        private float currentZ;
        private Quaternion targetRotation;

        void Start()
        {
            // Starting the goal at the current rotation means nothing moves until the first drag.
            targetRotation = transform.rotation;
        }

        void Update()
        {
            // This returns before any easing, so while the pointer is over UI the object stops in
            // place.
            if (rotateOnlyWhenNotOverUI && EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            bool isMouseHeld = false;
            // The legacy Input reading is replaced below whenever a new-Input-System mouse exists.
            isMouseHeld = isLeftClickToRotate ? Input.GetMouseButton(0) : Input.GetMouseButton(1);

            if (Mouse.current != null)
            {
                isMouseHeld = isLeftClickToRotate ? Mouse.current.leftButton.isPressed : Mouse.current.rightButton.isPressed;
            }


            if (!isMouseHeld)
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * rotationFollowSpeed);
                return;
            }

            Vector2 mouseDelta = Vector2.zero;
            mouseDelta.x = Input.GetAxis("Mouse X");
            mouseDelta.y = Input.GetAxis("Mouse Y");

            if (Mouse.current != null)
            {
                // Raw pixel delta scaled by 0.1 so the new Input System reading comes close to the
                // legacy axis values.
                mouseDelta = Mouse.current.delta.ReadValue() * 0.1f;
            }

            if (invertX) mouseDelta.x *= -1f;
            if (invertY) mouseDelta.y *= -1f;

            // Horizontal rotation is treated differently than the other axes
            if (rotateX)
            {
                // this axis accumulates around the up axis without clamping
                targetRotation *= Quaternion.AngleAxis(
                    mouseDelta.x * sensitivity.x,
                    Vector3.up
                );
            }

            // Dragging up lowers the tilt; for example, with sensitivity 2 a 5-unit upward move
            // subtracts 10° before clamping.
            if (rotateY)
            {
                currentY = Mathf.Clamp(
                    currentY - mouseDelta.y * sensitivity.y,
                    -limitedAngle,
                    limitedAngle
                );
            }

            if (rotateZ)
            {
                // Z is driven by horizontal movement but scaled by sensitivity.y, so a sideways
                // drag can turn and roll at once.
                currentZ = Mathf.Clamp(
                    currentZ - mouseDelta.x * sensitivity.y,
                    -limitedAngle,
                    limitedAngle
                );
            }

            if (rotateY || rotateZ)
            {
                Quaternion rotYZ = Quaternion.Euler(currentY, 0, currentZ);

                // Rebuilds the goal from the clamped tilts and the heading read back from the
                // goal's Euler angles, so turning and tilting do not stack into each other.
                targetRotation = Quaternion.Euler(
                    rotYZ.eulerAngles.x,
                    targetRotation.eulerAngles.y,
                    rotYZ.eulerAngles.z
                );
            }

            // smoothing transform rotation to target rotation
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                targetRotation,
                Time.deltaTime * rotationFollowSpeed
            );
        }
    }
}
