/*
 * Turns an arc about its local y axis by minus the given value and reads that angle back negated,
 * keeping x and z.
 */
using UnityEngine;

public class Sec5RefractiveIndexController : MonoBehaviour
{
    public string definition;
    public string relativeRefractionDef;
    public string absoluteRefractionDef;
    public string refractivenSpeedofLightDef;
    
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
