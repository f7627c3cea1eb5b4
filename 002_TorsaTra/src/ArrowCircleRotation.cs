using UnityEngine;

public class ArrowCircleRotation : MonoBehaviour
{
    public float rotationSpeed = 1f; // Speed of rotation in degrees per second

    void Update()
    {
        // Speed is in degrees per second; framerate-independent via deltaTime.
        transform.Rotate(Vector3.forward * rotationSpeed * Time.deltaTime); // Rotate about the z-axis
    }
}
