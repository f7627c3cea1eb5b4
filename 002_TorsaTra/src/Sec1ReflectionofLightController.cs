using UnityEngine;

/// <summary>
/// Rotates the incidence arc and exposes the reflection controller for this section.
/// </summary>
public class Sec1ReflectionofLightController : MonoBehaviour
{
    public string definition;
    
    [SerializeField] private Transform arcTransform;
    [SerializeField] private ReflectionController reflectionController;

    public ReflectionController ReflectionController { get => reflectionController; }

    public Vector3 GetArcTransform()
    {
        return arcTransform.eulerAngles;
    }

    /// <summary>
    /// Sets world Euler z to the quaternion component z minus rotationValue; localRotation.x, y and
    /// z are quaternion parts, not angles.
    /// </summary>
    public void SetArcTransform(float rotationValue)
    {
        arcTransform.eulerAngles = new Vector3(arcTransform.localRotation.x, arcTransform.localRotation.y, arcTransform.localRotation.z - rotationValue);
    }

}
