/*
 * Turns an arc about local y by minus the given value and returns the reported y angle negated.
 */
using UnityEngine;

public class Sec7CriticalAngleandTotalInternalReflectionController : MonoBehaviour
{
    public string criticalAngleDefinition;
    [TextArea] public string totalReflectionDefinition;
    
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
