/*
 * Maps slider values onto an electron-orbit scene: radius scales the circle and current-flow
 * objects, and speed goes to the ObjectRotatorAuto found on the circle in Start.
 */
using UnityEngine;
using Utilities;

public class Sec11MagneticFieldOrbitalMotionElectronController : MonoBehaviour
{
    public string definition;

    [SerializeField] Transform ampearesClosedCircle;
    [SerializeField] Transform currentFlowVisual;
    ObjectRotatorAuto objectRotatorAuto;
    void Start()
    {
        objectRotatorAuto = ampearesClosedCircle.GetComponent<ObjectRotatorAuto>();
    }

    public void SetMagneticpointCalculationPoint(float radius)
    {
        // Radius 1–10 maps to a circle scale of 0.008–0.025 and a flow scale of -0.5 to -2.2;
        // radius 5.5 gives about 0.0165 and -1.35, and out-of-range radii clamp.
        float amp = Mathf.Lerp(0.008f, 0.025f, Mathf.InverseLerp(1f, 10f, radius));
        float currentY = Mathf.Lerp(-0.5f, -2.2f, Mathf.InverseLerp(1f, 10f, radius));

        ampearesClosedCircle.localScale = new Vector3(amp, amp, amp);
        currentFlowVisual.localScale = new Vector3(currentY, currentY, currentY);
    }

    public void SetElectronSpeed(float current)
    {
        objectRotatorAuto.SetRotationSpeed(current);
    }
}
