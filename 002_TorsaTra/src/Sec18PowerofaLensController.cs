/*
 * Changes only the lens's local x scale, keeping its y and z.
 */
using UnityEngine;

public class Sec18PowerofaLensController : MonoBehaviour
{
    public string definition;

    [SerializeField] private Transform lensTransform;

    public void SetLensRadius(float lensScaleX)
    {
        lensTransform.localScale = new Vector3(lensScaleX, lensTransform.localScale.y, lensTransform.localScale.z);
    }
}
