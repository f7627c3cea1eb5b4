/*
 * Turns the object so its local z follows the field and scales it to planeSize, skipping near-zero
 * fields whose direction is undefined.
 */
using UnityEngine;

public class MagneticFieldPlane : MonoBehaviour
{
    public Vector3 magneticField = Vector3.forward;
    public float planeSize = 8f;

    void Update()
    {
        if (magneticField.sqrMagnitude < 0.0001f)
            return;

        transform.rotation = Quaternion.LookRotation(magneticField.normalized);
        transform.localScale = new Vector3(planeSize, planeSize, 1f);
    }
}
