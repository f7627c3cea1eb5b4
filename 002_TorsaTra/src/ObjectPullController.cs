using System;
using UnityEngine;

/// <summary>
/// Draggable object moved only along x; its x is broadcast every frame, dragged or not.
/// </summary>
public class ObjectPullController : MonoBehaviour
{
    public event System.Action<float> OnPositionChange;
    private Camera mainCamera;

    void Start()
    {
        mainCamera = Camera.main;
    }

    // Update is called once per frame
    void Update()
    {
        OnPositionChange?.Invoke(transform.position.x);
    }
    void OnMouseDrag()
    {
        // Convert the mouse position to world space
        Vector3 mousePosition = Input.mousePosition;
        // Keeps the object's camera depth so the drag stays in its plane.
        mousePosition.z = mainCamera.WorldToScreenPoint(transform.position).z; // Maintain the object's depth
        mousePosition = mainCamera.ScreenToWorldPoint(mousePosition);

        // Move the object towards the mouse position
        transform.position = new Vector3(mousePosition.x, transform.position.y, transform.position.z);
    }
}
