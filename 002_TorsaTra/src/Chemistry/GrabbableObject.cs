using Script.NewInputSystem;
using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Lets the object be dragged with the mouse in a screen plane, snaps back on release, and
    /// locks camera panning while held.
    /// </summary>
    public class GrabbableObject : MonoBehaviour
    {
        private Vector3 initialPosition;   // Initial world position of the object
        private Quaternion initialRotation; // Initial world rotation of the object
        private bool isGrabbed = false;     // Flag to check if the object is being grabbed
        public Camera mainCamera;           // Camera used for raycasting
        public CameraPanner CameraPanner;  // Camera panner script to lock when grabbing
        /// <summary>
        /// Static, so it is shared by every grabbable; any release anywhere clears it for all of
        /// them.
        /// </summary>
        public static bool MoveStop;

        void Start()
        {
            // Record the initial position and rotation of the object
            initialPosition = transform.position;
            initialRotation = transform.rotation;

            // Get the camera in the scene
            mainCamera = Camera.main;

            //Get the cameraPanner
            CameraPanner = FindFirstObjectByType<CameraPanner>();
        }

        void Update()
        {
            // Handle mouse down event to detect if the object is clicked
            if (Input.GetMouseButtonDown(0))  // Left mouse button down
            {
                // Cast a ray from the mouse position to check if it hits this object
                Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                // Only the first hit counts, so objects in front block the grab.
                if (Physics.Raycast(ray, out hit))
                {
                    // If the raycast hits this object
                    if (hit.collider != null && hit.collider.gameObject == gameObject)
                    {
                        isGrabbed = true;  // Start grabbing the object
                    }
                }
            }

            // Handle mouse up event to release the grab
            if (Input.GetMouseButtonUp(0))  // Left mouse button up
            {
                // Every instance snaps back on any mouse-up, even when it was not grabbed.
                isGrabbed = false;  // Release the object
                transform.position = initialPosition;
                transform.rotation = initialRotation;
                MoveStop = false;
            }

            // While grabbing, make the object follow the mouse
            if (isGrabbed & !MoveStop)
            {
                // Convert the mouse position to world space
                Vector3 mousePosition = Input.mousePosition;

                // Maintain the object's depth relative to the camera
                mousePosition.z = Mathf.Abs(mainCamera.WorldToScreenPoint(this.transform.position).z);

                // Convert the screen position of the mouse to world position
                Vector3 worldPosition = mainCamera.ScreenToWorldPoint(mousePosition);

                // Update the object's position to match the mouse
                transform.position = new Vector3(worldPosition.x, worldPosition.y, initialPosition.z);
            }

            // The panner is re-enabled only on release, so grabbables that are not held leave it
            // locked while another one is dragged.
            if (isGrabbed && CameraPanner != null)
            {
                // Lock the camera panning while dragging the object
                CameraPanner.enabled = false;
                return;
            }
            if (CameraPanner != null && Input.GetMouseButtonUp(0))
            {
                CameraPanner.enabled = true;
            }

        }

        // Getter to check if the object is being grabbed
        public bool IsBeingGrabbed()
        {
            return isGrabbed;
        }

        /// <summary>
        /// Changes the spot it snaps back to; the rotation is not affected.
        /// </summary>
        public void updateOgPos(Vector3 newPos)
        {
            initialPosition = newPos;
        }
    }
}
