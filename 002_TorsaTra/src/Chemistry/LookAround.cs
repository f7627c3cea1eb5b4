/*
 * Rotates this transform from mouse drag while Fire1 is held, or from the first touch on mobile,
 * keeping clamped pitch and yaw totals, then turns it to face labGuy every frame.
 */
using UnityEngine;

namespace Chemistry
{
    public class LookAround : MonoBehaviour
    {
        public float sensitivity = 5f;   // Mouse sensitivity for looking
        public float verticalLimit = 80f; // Limit for looking up/down

        private float rotationX = 0f;    // Vertical rotation
        private float rotationY = 0f;    // Horizontal rotation
        private Transform playerTransform;
        public Transform labGuy;

        void Start()
        {
            playerTransform = transform;
        }



        void Update()
        {
            if (Application.isMobilePlatform)
            {
                HandleTouchInput();
            }
            else
            {
                if (Input.GetButton("Fire1"))
                {
                    HandleMouseInput();
                }
            }
            

            // Runs after the input handlers, so the rotation left at the end of each frame is the
            // one facing labGuy; rotationX and rotationY keep accumulating separately.
            transform.LookAt(labGuy);
            
        }

        void HandleMouseInput()
        {
            float mouseX = Input.GetAxis("Mouse X");
            float mouseY = Input.GetAxis("Mouse Y");

            rotationX -= mouseY * sensitivity;
            rotationY += mouseX * sensitivity;

            // Clamp example: with verticalLimit 80 and sensitivity 5, a rotationX of 78 and a
            // Mouse Y of -1 gives 83, which is clamped to 80.
            rotationX = Mathf.Clamp(rotationX, -verticalLimit, verticalLimit);
            transform.localRotation = Quaternion.Euler(rotationX, rotationY, 0f);
        }

        void HandleTouchInput()
        {
            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0); // Get first touch

                // The touch delta is in pixels and is scaled by deltaTime, unlike the mouse path,
                // so the same sensitivity feels different on the two inputs.
                float touchX = touch.deltaPosition.x * sensitivity * Time.deltaTime;
                float touchY = touch.deltaPosition.y * sensitivity * Time.deltaTime;

                rotationX -= touchY;
                rotationY += touchX;

                rotationX = Mathf.Clamp(rotationX, -verticalLimit, verticalLimit);
                transform.localRotation = Quaternion.Euler(rotationX, rotationY, 0f);
            }
        }
    }
}
