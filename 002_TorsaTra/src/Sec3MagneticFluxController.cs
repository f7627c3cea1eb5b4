/*
 * Sets the orientation and size of a surface for a magnetic flux demonstration. It rotates the
 * surface only about local Z and scales local Y and Z together.
 */
using UnityEngine;

public class Sec3MagneticFluxController : MonoBehaviour
{
    [SerializeField] private Transform surface;
    public string definition;

    /// <summary>
    /// 1 = Angle is 0 degree to normal
    /// 2 = Angle is 0 degree to field line
    /// 3 = Angle is 90 degree to normal
    /// 4 = Angle is 0 degree
    /// </summary>
    public void SetSurfaceRotation(int rotationID)
    {
        // Resets the Y and Z scale to 1 before choosing an angle, so any size set by
        // SetSurfaceScale is discarded.
        surface.localScale = new Vector3(surface.localScale.x, 1, 1);
        // IDs outside 1 to 4 change nothing beyond the scale reset.
        switch (rotationID)
        {
            case 1:
                surface.localEulerAngles = new Vector3(0, 0, 0);
                break;
            case 2:
                surface.localEulerAngles = new Vector3(0, 0, 45f);
                break;
            case 3:
                surface.localEulerAngles = new Vector3(0, 0, 90f);
                break;
            case 4:
                surface.localEulerAngles = new Vector3(0, 0, 0);
                break;
            default:
                break;
        }
    }

    public void SetSurfaceScale(float surfaceScaleInMeterSquire)
    {
        // Maps 0..10 onto a scale of 0..1, clamped at both ends. Example: 2.5 gives 0.25 and 15
        // gives 1.
        float newScale = Mathf.Lerp(0, 1, Mathf.InverseLerp(0, 10, surfaceScaleInMeterSquire));
        surface.localScale = new Vector3(surface.localScale.x, newScale, newScale);
    }

    public void SetElectricField(float electricField)
    {
    }

    public void SetSurfaceAngle(float surfaceAngle)
    {
        surface.localEulerAngles = new Vector3(0, 0, surfaceAngle);
    }
}
