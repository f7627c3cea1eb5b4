/*
 * Drives a flux surface's transform: a preset or free z-rotation, and a size taken from an area
 * value.
 */
using UnityEngine;

public class Sec14ElectricFluxController : MonoBehaviour
{
    public string definition;

    [SerializeField]
    private Transform surface;

    public void SetSurfaceRotation(int rotationID)
    {
        // Resets the y and z scale to 1 while keeping x. IDs other than 1 to 4 change only the
        // scale.
        surface.localScale = new Vector3(surface.localScale.x, 1, 1);
        switch (rotationID)
        {
            case 1: surface.localEulerAngles = new Vector3(0, 0, 0); break;
            case 2: surface.localEulerAngles = new Vector3(0, 0, 45); break;
            case 3: surface.localEulerAngles = new Vector3(0, 0, 90); break;
            case 4: surface.localEulerAngles = new Vector3(0, 0, 0); break;
        }
    }

    public void SetSurfaceScale(float surfaceScaleInMeterSquire)
    {
        // Maps 0 to 10 onto 0 to 1, clamped. An input of 5 gives 0.5 on y and z, and 15 gives 1.
        float surfaceScaleRunTime = Mathf.Lerp(0.0f, 1f, Mathf.InverseLerp(0f, 10f, surfaceScaleInMeterSquire));
        surface.localScale = new Vector3(surface.localScale.x, surfaceScaleRunTime, surfaceScaleRunTime);
    }

    public void SetElectricField(float electricField)
    {
        
    }

    public void SetSurfaceAngle(float surfaceAngle)
    {
        surface.localEulerAngles = new Vector3(0, 0, surfaceAngle);
    }
}
