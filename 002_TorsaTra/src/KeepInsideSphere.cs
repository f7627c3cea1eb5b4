/*
 * Each frame, puts the object back onto the sphere's surface if it has moved farther than radius
 * from sphereCenter.
 */
using UnityEngine;

public class KeepInsideSphere : MonoBehaviour
{
    public Transform sphereCenter;
    public float radius = 5.0f;

    void Update()
    {
        Vector3 direction = transform.position - sphereCenter.position;
        if (direction.magnitude > radius)
        {
            transform.position = sphereCenter.position + direction.normalized * radius;
        }
    }
}
