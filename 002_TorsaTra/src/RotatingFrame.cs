/*
 * Spins its object about its up axis at rotationSpeed degrees per second and reports that rate in
 * radians.
 */
using UnityEngine;

public class RotatingFrame : MonoBehaviour
{
    public float rotationSpeed = 30f; // degrees per second

    void Update()
    {
        transform.Rotate(Vector3.up, rotationSpeed * Time.deltaTime);
    }

    public Vector3 GetAngularVelocity()
    {
        // radians per second
        return Vector3.up * rotationSpeed * Mathf.Deg2Rad;
    }
}
