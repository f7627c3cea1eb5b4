/*
 * Drags this object with the mouse along x only, clamped to [xMin, xMax] with y and z kept, and
 * reports every new position through OnPositionChange.
 */
using System;
using UnityEngine;

public class M2Controller : MonoBehaviour
{
    public float xMin = -10f;
    public float xMax = 10f;

    private Camera mainCamera;

    public event Action<Vector3> OnPositionChange;

    private void OnEnable()
    {
        mainCamera = Camera.main;
    }

    private void OnMouseDrag()
    {
        Vector3 screenPosition = Input.mousePosition;
        screenPosition.z = mainCamera.WorldToScreenPoint(transform.position).z;
        Vector3 worldPosition = mainCamera.ScreenToWorldPoint(screenPosition);

        // E.g. a drag to x = 12 leaves the object at 10.
        transform.position = new Vector3(Mathf.Clamp(worldPosition.x, xMin, xMax), transform.position.y, transform.position.z);

        OnPositionChange?.Invoke(transform.position);
    }
}
