/*
 * Holds a refraction controller and turns an arc object about its local y axis.
 */
using UnityEngine;

public class Sec3RefractionofLightController : MonoBehaviour
{
    public string definition;
    
    [SerializeField] private Transform arcTransform;
    [SerializeField] private RefractionController refractionController;

    public RefractionController RefractionController { get => refractionController; }
    

    /// <summary>
    /// Stores minus rotationValue as local y, keeping x and z; GetLazerArcVal negates the y angle
    /// as Unity reports it back.
    /// </summary>
    public void SetArcTransform(float rotationValue)
    {
        arcTransform.localEulerAngles = new Vector3(arcTransform.localEulerAngles.x, -rotationValue, arcTransform.localEulerAngles.z);
    }
    public float GetLazerArcVal()
    {
        return -arcTransform.localEulerAngles.y;
    }
}
