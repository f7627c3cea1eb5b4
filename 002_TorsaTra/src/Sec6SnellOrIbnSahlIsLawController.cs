/*
 * Sets the arc's local y rotation to minus rotationValue and reads it back negated.
 */
using UnityEngine;

public class Sec6SnellOrIbnSahlIsLawController : MonoBehaviour
{
    public string definition;
    
    [SerializeField] private Transform arcTransform;

    public void SetArcTransform(float rotationValue)
    {
        arcTransform.localEulerAngles = new Vector3(arcTransform.localEulerAngles.x, -rotationValue, arcTransform.localEulerAngles.z);
    }

    public float GetLazerArcVal()
    {
        return -arcTransform.localEulerAngles.y;
    }
}
