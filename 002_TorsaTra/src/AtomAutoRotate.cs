/*
 * Spins this object about the world Y axis at rotationSpeed degrees per second while autoRotate is
 * true.
 */
using UnityEngine;

public class AtomAutoRotate : MonoBehaviour
{
    public float rotationSpeed = 8f;
    public bool autoRotate = true;

    void Update()
    {
        if (!autoRotate)
            return;

        transform.Rotate(Vector3.up, rotationSpeed * Time.deltaTime, Space.World);
    }

    public void SetAutoRotate(bool value)
    {
        autoRotate = value;
    }
}
