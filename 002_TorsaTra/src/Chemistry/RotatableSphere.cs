/*
 * Lets the user spin this object by dragging on its SphereCollider. HandleInput turns mouse
 * movement into an angular velocity, and ApplyRotation rotates by it and lets it decay after
 * release. After five seconds without dragging, Update eases the local rotation back to identity.
 */
using UnityEngine;

namespace Chemistry
{
    public class RotatableSphere : MonoBehaviour
    {
        public float rotationSpeed = 5f;      // Speed of rotation
        public float lerpDamping = 5f;       // Damping factor for smooth deceleration

        private bool isDragging;             // Track if the sphere is being dragged
        private Vector2 lastInputPosition;   // Last recorded input position
        private Vector3 currentVelocity;     // Current angular velocity

        private Camera mainCamera;

        private float myTime;
        void Start()
        {
            mainCamera = Camera.main;
        }

        void Update()
        {
            HandleInput();
            ApplyRotation();

            if(isDragging)
            {
                // Holding myTime at 5 during a drag makes the five-second wait count from the
                // moment of release.
                myTime = 5f;
            }
            else
            {
                myTime -= Time.deltaTime;
            }

            if(myTime < 0 && !isDragging)
            {
                transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.identity, Time.deltaTime);
            }
        }

        void HandleInput()
        {
            // Start dragging
            if (Input.GetMouseButtonDown(0))
            {
                Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
                // Only a click whose nearest hit is this object's SphereCollider starts a drag;
                // any collider in front of it blocks the drag.
                if (Physics.Raycast(ray, out RaycastHit hit) && hit.collider == GetComponent<SphereCollider>())
                {
                    isDragging = true;
                    lastInputPosition = Input.mousePosition;
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                isDragging = false;
            }

            // While dragging, calculate rotation delta
            if (isDragging)
            {
                Vector2 currentInputPosition = Input.mousePosition;
                // Vertical mouse movement maps to the world x axis and horizontal movement to the
                // negated y axis, both scaled by rotationSpeed. For example, a 10-pixel move right
                // in one frame with speed 5 gives a velocity of (0, -50, 0).
                Vector2 delta = currentInputPosition - lastInputPosition;
                lastInputPosition = currentInputPosition;

                // Map input delta to angular velocity
                currentVelocity = new Vector3(delta.y, -delta.x, 0) * rotationSpeed;
            }
        }

        void ApplyRotation()
        {
            if (currentVelocity.magnitude > 0.01f)
            {
                // Apply rotation
                transform.Rotate(currentVelocity * Time.deltaTime, Space.World);

                // Gradually reduce velocity when not dragging
                if (!isDragging)
                {
                    // After release, the velocity loses lerpDamping × frame time of itself each
                    // frame, about 8% per frame with damping 5 at 60 fps. Decay stops once the
                    // magnitude falls to 0.01.
                    currentVelocity = Vector3.Lerp(currentVelocity, Vector3.zero, Time.deltaTime * lerpDamping);
                }
            }
        }
    }
}
