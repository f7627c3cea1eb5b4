/*
 * Switches which demonstration object is shown for each temperature-measurement topic. Each public
 * topic method first calls DisableAll and then turns on at most one visual, so only the chosen
 * topic's object stays visible. Topics without a visual leave the scene empty. Enabling the
 * component opens the thermal-equilibrium view. The thermometer topic also opens the
 * ThermometersController canvas, whose buttons pick among that controller's own thermometer
 * objects.
 */
using TMPro;
using UnityEngine;

public class PrincipleOfMeasurementOfTemperature : MonoBehaviour
{
    /// <summary>
    /// These definition texts are set in the Inspector and are not read by this class.
    /// </summary>
    public string thermalEquilibriumDefinition;
    public string thermometerDefinition;
    public string zeroLawDefinition;
    public string heatMeterDefinition;
    public string thermoplasticMaterialDefinition;
    public string temperatureScaleDefinition;
    public string lowerFixedPointDefinition;
    public string upperFixedPointDefinition;
    public string mercuryThermometerDefinition;
    public string resistanceThermometerDefinition;
    public string clinicalThermometerDefinition;
    public string tripplePointDefinition;
    public string waterTripplePointDefinition;
    public string kelvinDefinition;
    public string absoluteScaleDefinition;
    public string internationalScaleDefinition;

    /// <summary>
    /// Each of these must be assigned, because DisableAll calls SetActive on every one of them.
    /// </summary>
    public GameObject thermalEquilibriumGO;
    public GameObject nonContactThermometerGO;
    public GameObject clinicalThermometerGO;
    public GameObject bimetallicThermometerGO;
    public GameObject electricThermometerGO;
    public GameObject gasThermometerGO;
    public GameObject zerothLawOfThermodynamicsGO;
    public GameObject mercuryThermometerGO;
    public GameObject tripplePointGO;
    
    public ThermometersController thermometersController;

    private void OnEnable()
    {
        ThermalEquilibrium();
    }

    public void InternationalScale()
    {
        DisableAll();
    }

    public void AbsoluteScale()
    {
        DisableAll();
    }

    public void KelvinScale()
    {
        DisableAll();
    }

    public void WaterTripplePoint()
    {
        DisableAll();
    }

    public void TripplePoint()
    {
        DisableAll();
        tripplePointGO.SetActive(true);
    }

    public void ClinicalThermometer()
    {
        DisableAll();
        clinicalThermometerGO.SetActive(true);
    }

    public void ResistanceThermometer()
    {
        DisableAll();
    }

    public void MercuryThermometer()
    {
        DisableAll();
        mercuryThermometerGO.SetActive(true);
    }

    public void UpperFixedPoint()
    {
        DisableAll();
    }

    public void LowerFixedPoint()
    {
        DisableAll();
    }

    public void TemperatureScale()
    {
        DisableAll();
    }
    public void ThermalEquilibrium()
    {
        DisableAll();
        thermalEquilibriumGO.SetActive(true);
    }
    /// <summary>
    /// Shows the non-contact thermometer and the thermometer canvas together. DisableAll hides the
    /// canvas again when any other topic is chosen.
    /// </summary>
    public void Thermometers()
    {
        DisableAll();
        nonContactThermometerGO.SetActive(true);
        thermometersController.canvas.SetActive(true);
    }

    public void ZerothLawOfThermodynamics()
    {
        DisableAll();
        zerothLawOfThermodynamicsGO.SetActive(true);
    }

    public void HeatMeter()
    {
        DisableAll();
    }

    public void ThermoplasticMaterial()
    {
        DisableAll();
    }

    /// <summary>
    /// Clears the view before a topic shows its own object. Because every topic method calls it
    /// first, the most recent call decides what stays visible.
    /// </summary>
    private void DisableAll()
    {
        thermalEquilibriumGO.SetActive(false);
        nonContactThermometerGO.SetActive(false);
        clinicalThermometerGO.SetActive(false);
        bimetallicThermometerGO.SetActive(false);
        electricThermometerGO.SetActive(false);
        gasThermometerGO.SetActive(false);
        zerothLawOfThermodynamicsGO.SetActive(false);
        mercuryThermometerGO.SetActive(false);
        tripplePointGO.SetActive(false);
        thermometersController.canvas.SetActive(false);
    }
}
