using UnityEngine;

public class RotateEarth : MonoBehaviour
{
    public float rotationSpeed = 10f; // Customize the rotation speed as needed
    void Update()
    {
        // Turns about the negative z axis at rotationSpeed degrees per second.
        transform.Rotate(Vector3.back, rotationSpeed * Time.deltaTime);
    }
}
