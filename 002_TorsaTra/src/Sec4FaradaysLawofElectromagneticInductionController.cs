/*
 * While enabled, links the motion sensor and the flux calculator to the galvanometer and the coil
 * visual. Disabling unlinks them, so no handlers stay attached while this controller is off.
 */
using UnityEngine;

public class Sec4FaradaysLawofElectromagneticInductionController : MonoBehaviour
{
    [SerializeField] private InductionMotionSensor sensor;
    [SerializeField] private GalvanometerInductionResponder galvanometer;
    [SerializeField] private CoilCurrentVisual coilVisual;
    [SerializeField] private DipoleFluxCalculator dipoleFluxCalculator;
    [SerializeField] private FaradaysLawMagnet faradaysLawMagnet;
    public string definition;

    public FaradaysLawMagnet FaradaysLawMagnet => faradaysLawMagnet;

    void OnEnable()
    {
        sensor.OnInduction += galvanometer.OnInduction;
        sensor.OnInduction += coilVisual.OnInduction;
        // Only the motion sensor has a no-induction event. The flux calculator reports a zero EMF
        // through OnInduction instead.
        sensor.OnNoInduction += galvanometer.ResetNeedle;
        
        dipoleFluxCalculator.OnInduction += galvanometer.OnInduction;
        dipoleFluxCalculator.OnInduction += coilVisual.OnInduction;
    }

    void OnDisable()
    {
        sensor.OnInduction -= galvanometer.OnInduction;
        sensor.OnInduction -= coilVisual.OnInduction;
        sensor.OnNoInduction -= galvanometer.ResetNeedle;


        dipoleFluxCalculator.OnInduction -= galvanometer.OnInduction;
        dipoleFluxCalculator.OnInduction -= coilVisual.OnInduction;
    }
}
