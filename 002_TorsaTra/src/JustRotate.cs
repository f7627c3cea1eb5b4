/*
 * Spins the object about its local z axis while canRotate is true.
 */
using UnityEngine;

public class JustRotate : MonoBehaviour
{
    public bool canRotate = true;
    public float speed = 10f;
    void Update()
    {
        if (canRotate)
        {
            // Multiplying by deltaTime makes speed degrees per second.
            transform.Rotate(speed * Vector3.forward * Time.deltaTime);
        }
    }
}
