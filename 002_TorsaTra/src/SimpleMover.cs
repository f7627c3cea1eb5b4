/*
 * Moves its object at a constant velocity, scaled by frame time.
 */
using UnityEngine;

public class SimpleMover : MonoBehaviour
{
    public Vector3 velocity = Vector3.forward * 1f; // 1 meter per second

    void Update()
    {
        transform.position += velocity * Time.deltaTime;
    }
}
