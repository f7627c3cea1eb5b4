/*
 * Spins each assigned transform every frame by rotationSpeed degrees per second about its local
 * axes, skipping empty entries.
 */
using UnityEngine;

public class ObjectRotate : MonoBehaviour
{
    public Vector3 rotationSpeed = new Vector3(0f, 100f, 0f);
    public Transform[] objectsToRotate;

    void Update()
    {
        foreach (Transform obj in objectsToRotate)
        {
            if (obj != null)
            {
                obj.Rotate(rotationSpeed * Time.deltaTime);
            }
        }
    }


}
