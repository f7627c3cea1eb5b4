/*
 * Lets the mouse drag a body across a plane facing z at the body's depth, for a GravitySim
 * controller that must call Init first. Each mouse event checks the controller's AllowDrag, moves
 * the body to the cursor's hit on the plane (optionally only along x), and calls NotifyBodyDragged
 * after every move.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class GravityDraggable : MonoBehaviour
{
    private GravitySim _controller;
    private Camera _cam;
    private Plane _dragPlane;

    public void Init(GravitySim controller)
    {
        _controller = controller;
        _cam = Camera.main;
    }

    private void OnMouseDown()
    {
        if (_controller == null || !_controller.AllowDrag)
        {
            return;
        }

        _cam = _cam != null ? _cam : Camera.main;
        // The plane is fixed at the start of the drag, so the body keeps its z depth throughout.
        _dragPlane = new Plane(Vector3.forward, new Vector3(0f, 0f, transform.position.z));
    }

    private void OnMouseDrag()
    {
        if (_controller == null || !_controller.AllowDrag)
        {
            return;
        }

        if (_cam == null)
        {
            _cam = Camera.main;
        }

        if (_cam == null)
        {
            return;
        }

        Ray ray = _cam.ScreenPointToRay(Input.mousePosition);
        if (!_dragPlane.Raycast(ray, out float distance))
        {
            return;
        }

        Vector3 dragPosition = ray.GetPoint(distance);
        if (_controller.ConstrainDragToXAxis)
        {
            // Keeps y and z unchanged so only x follows the cursor.
            dragPosition.y = transform.position.y;
            dragPosition.z = transform.position.z;
        }

        transform.position = dragPosition;
        _controller.NotifyBodyDragged();
    }
}
