/*
 * Lets the user drag this object with the mouse while keeping its depth from the main camera, so
 * it moves in a plane facing the view.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PullControl: MonoBehaviour
{
    Camera mainCamera;

    void OnEnable()
    {
        mainCamera = Camera.main;
    }

    void OnMouseDrag()
    {
        Vector3 pos = Input.mousePosition;
        pos.z = mainCamera.WorldToScreenPoint(transform.position).z;
        pos = mainCamera.ScreenToWorldPoint(pos);
        transform.position = pos;
    }
}
