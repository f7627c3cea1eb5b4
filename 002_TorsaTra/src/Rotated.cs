/*
 * Spins this object about its local X axis at rotationSpeed degrees per second.
 */
using UnityEngine;

public class Rotated : MonoBehaviour
{
    public float rotationSpeed = 50f;

    void Update()
    {
        transform.Rotate(Vector3.right * rotationSpeed * Time.deltaTime);
    }
}
