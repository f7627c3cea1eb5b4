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
    /// Sets world Euler z to minus rotationValue, keeping the current x and y.
    /// </summary>
    public void SetArcTransform(float rotationValue)
    {
        arcTransform.eulerAngles = new Vector3(arcTransform.eulerAngles.x, arcTransform.eulerAngles.y, -rotationValue);
    }

}
