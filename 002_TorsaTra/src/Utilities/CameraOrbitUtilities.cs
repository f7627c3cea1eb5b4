/*
 * Orbits this object around a target at a fixed distance while the left mouse button is dragged.
 * Drag deltas change goal angles, and every frame the current angles ease toward them. Those
 * angles then become a point on a sphere that the camera moves to and looks from.
 */
using UnityEngine;

namespace Utilities
{
    public class CameraOrbitUtilities : MonoBehaviour
    {
        public Transform target;
        public float distance = 15f;

        private float rotX, rotY;
        private float targetX, targetY;
        private bool dragging = false;
        private Vector2 lastMouse;

        void Start()
        {
            // With no target assigned, a new empty object at the world origin becomes the pivot.
            if (target == null)
            {
                Transform t = new GameObject("CameraTarget").transform;
                t.position = Vector3.zero;
                target = t;
            }
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                dragging = true;
                lastMouse = Input.mousePosition;
            }

            if (Input.GetMouseButtonUp(0))
                dragging = false;

            if (dragging)
            {
                Vector2 now = Input.mousePosition;
                Vector2 delta = now - lastMouse;
                lastMouse = now;

                // Each pixel of drag adds 0.2°; horizontal drag turns around the vertical axis and
                // vertical drag tilts, with upward drag lowering the tilt angle.
                targetY += delta.x * 0.2f;
                targetX -= delta.y * 0.2f;
            }

            // Each frame covers 8% of the remaining angle, so the easing speed depends on the
            // frame rate.
            rotX = Mathf.Lerp(rotX, targetX, 0.08f);
            rotY = Mathf.Lerp(rotY, targetY, 0.08f);

            float radX = Mathf.Deg2Rad * rotX;
            float radY = Mathf.Deg2Rad * rotY;

            // Spherical placement with rotX as elevation and rotY as heading; at (0, 0) the offset
            // is (0, 0, distance), and at rotX 90 it is straight above the target.
            Vector3 offset = new Vector3(
                distance * Mathf.Sin(radY) * Mathf.Cos(radX),
                distance * Mathf.Sin(radX),
                distance * Mathf.Cos(radY) * Mathf.Cos(radX)
            );

            transform.position = target.position + offset;
            transform.LookAt(target.position);
        }
    }
}
