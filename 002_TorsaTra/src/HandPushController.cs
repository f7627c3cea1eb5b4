using UnityEngine;

public class HandPushController : MonoBehaviour
{
    private Camera mainCamera;

    void Start()
    {
        mainCamera = Camera.main;
    }

    void OnMouseDrag()
    {
        Vector3 mousePosition = Input.mousePosition;
        // This keeps the object's current depth from the camera, so dragging moves it in a plane
        // facing the camera. OnMouseDrag needs a collider.
        mousePosition.z = mainCamera.WorldToScreenPoint(transform.position).z;

        // Convert the screen position to world position
        Vector3 objPosition = mainCamera.ScreenToWorldPoint(mousePosition);

        // Update the object's position
        transform.position = objPosition;
    }
}
