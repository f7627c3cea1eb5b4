/*
 * Points and sizes an arrow made of a shaft and a head along its local Z axis, hiding it when the
 * magnitude is near zero.
 */
using UnityEngine;

public class VectorArrow : MonoBehaviour
{
    [Header("Arrow Parts")]
    public Transform shaft;
    public Transform head;

    [Range(0.05f, 0.5f)]
    public float headLengthRatio = 0.25f;

    public void Set(Vector3 direction, float magnitude)
    {
        if (magnitude <= 0.0001f)
        {
            // Deactivating the whole object hides both parts, and the next non-zero Set turns it
            // back on.
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        Vector3 dir = direction.normalized;
        transform.rotation = Quaternion.LookRotation(dir);

        // With magnitude 2 and the default ratio 0.25, the shaft is 1.5 long and centered at 0.75,
        // and the head is 0.5 long and centered at 1.75, so the tip ends at exactly 2.
        float shaftLength = magnitude * (1f - headLengthRatio);
        float headLength = magnitude * headLengthRatio;

        shaft.localScale = new Vector3(1f, 1f, shaftLength);
        shaft.localPosition = new Vector3(0f, 0f, shaftLength * 0.5f);

        head.localPosition = new Vector3(0f, 0f, shaftLength + headLength * 0.5f);
        head.localScale = new Vector3(1f, 1f, headLength);
    }
}
