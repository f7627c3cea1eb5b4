/*
 * Orbits the camera around the world origin with the left and right arrow keys, and moves it along
 * its line to the origin with the scroll wheel.
 */
using UnityEngine;


public class DBCameraController : MonoBehaviour
{
    public float rotationSpeed = 20f;
    public float zoomSpeed = 2f;
    public float minZoom = 5f;
    public float maxZoom = 50f;

    void Update()
    {
        // Rotate around DNA
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            transform.RotateAround(Vector3.zero, Vector3.up, rotationSpeed * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            transform.RotateAround(Vector3.zero, Vector3.up, -rotationSpeed * Time.deltaTime);
        }

        // Zoom In/Out
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        Vector3 direction = transform.position - Vector3.zero; // toward DNA center
        float currentDist = direction.magnitude;

        if (scroll != 0)
        {
            // Scrolling forward reduces the distance, clamped to minZoom..maxZoom: at 20 units,
            // scroll 0.1 with zoomSpeed 2 gives 19.8.
            currentDist = Mathf.Clamp(currentDist - scroll * zoomSpeed, minZoom, maxZoom);
            transform.position = Vector3.zero + direction.normalized * currentDist;
        }
    }
}
