/*
 * Lets the user drag this object freely with the mouse and reports drag state through OnDrag: true
 * on every drag frame, false on release.
 */
using System;
using UnityEngine;

public class EarthController : MonoBehaviour
{
    public float minX = -5f;
    public float maxX = 5f;
    public float minY = -5f;
    public float maxY = 5f;

    public float m = 5.9722e+24f;

    private Camera mainCamera;

    public event Action<bool> OnDrag;

    private void OnEnable()
    {
        mainCamera = Camera.main;
    }

    private void OnMouseDrag()
    {
        Vector3 screenPosition = Input.mousePosition;
        // Keeps the object's current depth from the camera, so ScreenToWorldPoint returns a point
        // in the object's plane rather than at the camera.
        screenPosition.z = mainCamera.WorldToScreenPoint(transform.position).z;
        Vector3 worldPosition = mainCamera.ScreenToWorldPoint(screenPosition);
        transform.position = worldPosition;

        OnDrag?.Invoke(true);
    }

    private void OnMouseUp()
    {        
        OnDrag?.Invoke(false);
    }

    public void SetM(float m)
    {
        this.m = m;
    }    
}
