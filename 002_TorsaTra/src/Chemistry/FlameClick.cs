/*
 * Lets the player drag a copy of this tile. Pressing the mouse clones the object in place,
 * dragging moves the clone with the cursor while keeping the grab offset, and releasing destroys
 * the clone. The clone carries its own copy of the attached components, including
 * ElementProperties, which is what FlameColorManager reads when an object enters its trigger.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Chemistry
{
    public class FlameClick : MonoBehaviour
    {
        public FlameColorManager FlameColorManager;
        private ElementProperties properties;
        private bool isDragged = false;
        private GameObject Clone;
        private Vector3 offset;
        private Camera mainCamera;

        void Start()
        {
            properties = GetComponent<ElementProperties>();

            mainCamera = Camera.main;
        }

        void Update()
        {
            
        }

        void OnMouseDown()
        {
            Clone = Instantiate(gameObject, transform.position, transform.rotation);
            isDragged = true;
            // Calculate offset between mouse position and object
            Vector3 mouseWorldPos = GetMouseWorldPosition();
            // Storing the offset keeps the grabbed point under the cursor, instead of snapping the
            // clone's pivot to it.
            offset = Clone.transform.position - mouseWorldPos;
        }

        void OnMouseDrag()
        {
            if (isDragged && Clone != null)
            {
                // Move the object to follow the mouse
                Vector3 mouseWorldPos = GetMouseWorldPosition();
                Clone.transform.position = mouseWorldPos + offset;
            }
        }

        void OnMouseUp()
        {
            Destroy(Clone);
        }

        private Vector3 GetMouseWorldPosition()
        {
            Vector3 mousePos = Input.mousePosition;
            // Depth is the distance from the camera to the object in world space
            mousePos.z = Mathf.Abs(mainCamera.transform.position.z - transform.position.z);
            return mainCamera.ScreenToWorldPoint(mousePos);
        }
    }
}
