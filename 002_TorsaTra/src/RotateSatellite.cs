/*
 * Each frame orbits this object around targetObject about world up at rotationSpeed degrees per
 * second, then turns it to face the target.
 */
using UnityEngine;

public class RotateSatellite : MonoBehaviour
{
    public float rotationSpeed = 1;
    public GameObject targetObject;
    // Update is called once per frame
    void Update()
    {
        transform.RotateAround(targetObject.transform.position, Vector3.up, rotationSpeed * Time.deltaTime);
        transform.forward = (targetObject.transform.position - transform.position).normalized;
    }
}
