/*
 * Spins the object about its local Y axis at rotationSpeed degrees per second, independent of
 * frame rate.
 */
using UnityEngine;

public class SelfRotation : MonoBehaviour
{
    public float rotationSpeed = 1f;
    private void Update()
    {
        transform.Rotate(Vector3.up * rotationSpeed * Time.deltaTime);
    }
}
