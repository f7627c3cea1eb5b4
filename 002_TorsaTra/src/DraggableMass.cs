/*
 * Lets the player drag an object with the mouse while it stays at its own depth from the camera.
 * On release it raises onDragEnd so a listener can decide whether to call ResetPosition, which
 * sends it back to where it was when Start ran.
 */
using UnityEngine;
using TMPro;
using System;

[RequireComponent(typeof(BoxCollider2D))]
public class DraggableMass : MonoBehaviour
{
    public Action<DraggableMass> onDragEnd; // Event khi thả chuột
    public TextMeshPro textLabel;

    private Vector3 _startPos;
    private Vector3 _offset;
    private float _zCoord;
    private bool _isDragging;

    void Start()
    {
        _startPos = transform.position;
    }

    public void SetLabel(string txt) { if (textLabel) textLabel.text = txt; }

    public void ResetPosition()
    {
        transform.position = _startPos;
        _isDragging = false;
    }

    void OnMouseDown()
    {
        _isDragging = true;
        // The screen depth is recorded so that mouse points convert back to the object's own
        // plane. The offset keeps the grab point under the cursor instead of snapping the object's
        // centre to it.
        _zCoord = Camera.main.WorldToScreenPoint(transform.position).z;
        _offset = transform.position - GetMouseWorldPos();
    }

    void OnMouseDrag()
    {
        if (!_isDragging) return;
        transform.position = GetMouseWorldPos() + _offset;
    }

    void OnMouseUp()
    {
        _isDragging = false;
        // The listener receives the mass itself, so one handler can serve several masses.
        onDragEnd?.Invoke(this);
    }

    Vector3 GetMouseWorldPos()
    {
        Vector3 mousePoint = Input.mousePosition;
        mousePoint.z = _zCoord;
        return Camera.main.ScreenToWorldPoint(mousePoint);
    }
}
