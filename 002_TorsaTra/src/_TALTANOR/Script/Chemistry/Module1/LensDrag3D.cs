/*
 * Lets the user drag a collider-bearing object with the mouse, keeping it at the screen depth it
 * had when grabbed. OnMouseDown stores that depth and the grab offset, and OnMouseDrag reuses both
 * on each drag event.
 */
using UnityEngine;

namespace _TALTANOR.Script.Chemistry.Module1
{
    [RequireComponent(typeof(Collider))]
    public class LensDrag3D : MonoBehaviour
    {
        [Header("Camera Reference")]
        public Camera mainCamera;

        private Vector3 _offset;
        private float _zCoord;

        void Start()
        {
            // If no camera is assigned in the Inspector, Camera.main is used. If that is also
            // null, both mouse handlers return without doing anything.
            if (mainCamera == null) mainCamera = Camera.main;
        }

        void OnMouseDown()
        {
            if (mainCamera == null) return;

            // Calculate distance from camera to object
            _zCoord = mainCamera.WorldToScreenPoint(transform.position).z;
            
            // Store offset so the object doesn't jump to center on mouse
            _offset = transform.position - GetMouseWorldPos();
        }

        void OnMouseDrag()
        {
            if (mainCamera == null) return;

            // Calculate new position
            Vector3 newPos = GetMouseWorldPos() + _offset;
            
            transform.position = newPos;
        }

        private Vector3 GetMouseWorldPos()
        {
            Vector3 mousePoint = Input.mousePosition;
            // The screen z is the distance from the camera. Reusing the depth captured on
            // mouse-down keeps the object at that depth while it follows the cursor.
            mousePoint.z = _zCoord;
            return mainCamera.ScreenToWorldPoint(mousePoint);
        }
    }
}
