/*
 * Lets the player pick up a DraggableObject with the mouse or the first touch, slide it across the
 * screen at its starting camera depth, and drop it onto a Container or send it home. Update sends
 * input to touch handling when touches are present and to mouse handling otherwise, and both paths
 * share TrySelectObject, DragObject and TryDropObject. Selection stores the object, its screen
 * depth and its offset from the pointer, and those fields carry the drag until the drop clears
 * selectedObject.
 */
using UnityEngine;

namespace LanleVo
{
    public class DragDrop3D : MonoBehaviour
    {
        private Camera mainCamera;
        private Transform selectedObject;
        private Vector3 offset;
        /// <summary>
        /// Screen-space z of the selected object at pick time; GetWorldPosition unprojects every
        /// later pointer position at this same depth.
        /// </summary>
        private float zDepth;

        void Start()
        {
            mainCamera = Camera.main;
        }

        void Update()
        {
            // Touch is used only when a finger is down this frame, so the mouse still works on
            // touch-capable devices when no touch is active.
            if (Input.touchSupported && Input.touchCount > 0)
            {
                HandleTouchInput();
            }
            else
            {
                HandleMouseInput();
            }
        }

        private void HandleMouseInput()
        {
            // Check for mouse input
            if (Input.GetMouseButtonDown(0)) // On left-click
            {
                TrySelectObject(Input.mousePosition);
            }
            else if (Input.GetMouseButton(0) && selectedObject != null) // While the mouse button is held down
            {
                DragObject(Input.mousePosition);
            }
            else if (Input.GetMouseButtonUp(0) && selectedObject != null) // On left-click release
            {
                TryDropObject();
            }
        }

        private void HandleTouchInput()
        {
            Touch touch = Input.GetTouch(0); // Using the first touch input

            switch (touch.phase)
            {
                case TouchPhase.Began:
                    TrySelectObject(touch.position);
                    break;

                case TouchPhase.Moved:
                    if (selectedObject != null)
                    {
                        DragObject(touch.position);
                    }
                    break;

                case TouchPhase.Ended:
                    if (selectedObject != null)
                    {
                        TryDropObject();
                    }
                    break;
            }
        }

        void TrySelectObject(Vector3 inputPosition)
        {
            Ray ray = mainCamera.ScreenPointToRay(inputPosition);
            if (Physics.Raycast(ray, out RaycastHit hit))
            {
                if (hit.collider != null && hit.transform.GetComponent<DraggableObject>() != null)
                {
                    selectedObject = hit.transform;
                    zDepth = mainCamera.WorldToScreenPoint(selectedObject.position).z;
                    // The offset keeps the grabbed point under the pointer, so the object's pivot
                    // does not jump to the cursor on the first drag frame.
                    offset = selectedObject.position - GetWorldPosition(inputPosition);
                }
            }
        }

        void DragObject(Vector3 inputPosition)
        {
            if (selectedObject != null)
            {
                Vector3 worldPosition = GetWorldPosition(inputPosition) + offset;
                selectedObject.position = worldPosition;
            }
        }

        void TryDropObject()
        {
            if (selectedObject != null)
            {
                // Check if dropped on a container
                Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
                // The dragged object's own colliders are skipped so the nearest other hit is used.
                RaycastHit[] hits = Physics.RaycastAll(ray);
                // RaycastAll gives no ordering guarantee, so hits are sorted nearest first before
                // one is picked.
                System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                RaycastHit hit = default;
                bool found = false;
                foreach (RaycastHit h in hits)
                {
                    // IsChildOf is also true for the transform itself, so both the object and its
                    // children are passed over.
                    if (!h.transform.IsChildOf(selectedObject))
                    {
                        hit = h;
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    // Only the first hit that is not the dragged object counts, so a Container
                    // behind another collider is not reached.
                    if (hit.collider != null && hit.transform.GetComponent<Container>() != null)
                    {
                        Container container = hit.transform.GetComponent<Container>();
                        container.AddObject(selectedObject);
                    }
                    else
                    {
                        // Return to original position if not dropped in a valid container
                        selectedObject.GetComponent<DraggableObject>().ResetPosition();
                    }
                }
                else
                {
                    // Return to original position if no container hit
                    selectedObject.GetComponent<DraggableObject>().ResetPosition();
                }

                // Clearing the selection ends the drag whether the object was placed or reset.
                selectedObject = null;
            }
        }

        Vector3 GetWorldPosition(Vector3 inputPosition)
        {
            Vector3 screenPoint = new Vector3(inputPosition.x, inputPosition.y, zDepth);
            return mainCamera.ScreenToWorldPoint(screenPoint);
        }
    }
}
