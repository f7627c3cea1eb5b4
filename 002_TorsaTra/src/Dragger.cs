using System;
using UnityEngine;

/// <summary>
/// Moves its object to the pointer's world position while dragged and reports that position first.
/// </summary>
public class Dragger : MonoBehaviour
{
    public event Action<Vector3> OnDrag;

    Camera mainCamera;

    void OnEnable()
    {
        mainCamera=Camera.main;
    }
    void OnMouseDrag()
    {
        Vector3 mousePos = Input.mousePosition;

        // to prevent sphere moving in an random axis ... as we are deriving an axis from mouse position and our view is locked to XY plane so the z axis has to be constant
        mousePos.z = mainCamera.WorldToScreenPoint(transform.position).z;

        // Convert the screen position of mouse to the world coordinates
        mousePos = mainCamera.ScreenToWorldPoint(mousePos);

        // Listeners receive the new position before the object moves, so they can compare it with
        // the old transform position.
        OnDrag?.Invoke(mousePos);

        transform.position = mousePos;
    }
}
