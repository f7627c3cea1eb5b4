/*
 * Shows one of five thermometer objects at a time: each Show method hides the other four and then
 * shows its own. The canvas is not used here; PrincipleOfMeasurementOfTemperature turns it on for
 * the thermometer topic and off in its DisableAll.
 */
using UnityEngine;

public class ThermometersController : MonoBehaviour
{
    public GameObject nonContactThermometer;
    public GameObject clinicalThermometer;
    public GameObject bimetallicThermometer;
    public GameObject electricThermometer;
    public GameObject gasThermometer;
    public GameObject canvas;

    /// <summary>
    /// All five thermometer objects must be assigned, because every Show method calls SetActive on
    /// each of them.
    /// </summary>
    public void ShowNonContactThermometer()
    {
        clinicalThermometer.SetActive(false);
        bimetallicThermometer.SetActive(false);
        electricThermometer.SetActive(false);
        gasThermometer.SetActive(false);

        nonContactThermometer.SetActive(true);
    }

    public void ShowClinicalThermometer()
    {
        nonContactThermometer.SetActive(false);
        bimetallicThermometer.SetActive(false);
        electricThermometer.SetActive(false);
        gasThermometer.SetActive(false);

        clinicalThermometer.SetActive(true);
    }

    public void ShowBimetallicThermometer()
    {
        nonContactThermometer.SetActive(false);
        clinicalThermometer.SetActive(false);
        electricThermometer.SetActive(false);
        gasThermometer.SetActive(false);

        bimetallicThermometer.SetActive(true);
    }

    public void ShowElectricThermometer()
    {
        nonContactThermometer.SetActive(false);
        clinicalThermometer.SetActive(false);
        bimetallicThermometer.SetActive(false);
        gasThermometer.SetActive(false);

        electricThermometer.SetActive(true);
    }

    public void ShowGasThermometer()
    {
        nonContactThermometer.SetActive(false);
        clinicalThermometer.SetActive(false);
        bimetallicThermometer.SetActive(false);
        electricThermometer.SetActive(false);

        gasThermometer.SetActive(true);
    }
}
