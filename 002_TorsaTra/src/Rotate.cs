/*
 * Turns this object about its local x axis at rotationSpeed degrees per second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    public float rotationSpeed = 90;
    private void Update()
    {
        transform.Rotate(rotationSpeed * Time.deltaTime, 0, 0f);                
    }
}
