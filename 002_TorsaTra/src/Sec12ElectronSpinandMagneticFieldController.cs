/*
 * Drives the electron-spin scene from two sliders. Radius rescales the circle and current-flow
 * visuals the same way as the orbit scene, while electron speed stretches and moves the
 * field-vector arrow and sets the rotation speed of the ObjectRotatorAuto taken from the circle in
 * Start.
 */
using UnityEngine;
using Utilities;

public class Sec12ElectronSpinandMagneticFieldController : MonoBehaviour
{
    public string definition;

    [SerializeField] Transform ampearesClosedCircle;
    [SerializeField] Transform currentFlowVisual;
    [SerializeField] Transform bodyVectorFieldVisual;
    [SerializeField] Transform headVectorFieldVisual;
    ObjectRotatorAuto objectRotatorAuto;


    void Start()
    {
        objectRotatorAuto = ampearesClosedCircle.GetComponent<ObjectRotatorAuto>();
    }

    public void SetMagneticpointCalculationPoint(float radius)
    {
        float t = Mathf.InverseLerp(1f, 10f, radius);

        float amp = Mathf.Lerp(0.008f, 0.025f, t);
        float currentY = Mathf.Lerp(-0.5f, -2.2f, t);

        ampearesClosedCircle.localScale = new Vector3(amp, amp, amp);
        currentFlowVisual.localScale = new Vector3(currentY, currentY, currentY);
    }

    public void SetElectronSpeed(float speedE)
    {
        // Speeds 30–200 map to t of 0–1 and clamp outside; 115 gives t = 0.5, a body Y scale and Z
        // position of 0.175, and a head Z of 1.15.
        float t = Mathf.InverseLerp(30f, 200f, speedE);

        float lerpZ1 = Mathf.Lerp(0.05f, 0.3f, t);
        float lerpZ2 = Mathf.Lerp(0.4f, 1.9f, t);

        bodyVectorFieldVisual.localScale = new Vector3(
            bodyVectorFieldVisual.localScale.x,
            lerpZ1,
            bodyVectorFieldVisual.localScale.z
        );

        // The body's Z position follows its Y scale, while the head moves along Z over its own
        // wider range.
        bodyVectorFieldVisual.localPosition = new Vector3(
            bodyVectorFieldVisual.localPosition.x,
            bodyVectorFieldVisual.localPosition.y,
            lerpZ1
        );

        headVectorFieldVisual.localPosition = new Vector3(
            headVectorFieldVisual.localPosition.x,
            headVectorFieldVisual.localPosition.y,
            lerpZ2
        );

        // The rotator gets the raw speed, not the 0–1 value used for the visuals.
        objectRotatorAuto.SetRotationSpeed(speedE);
    }

}
