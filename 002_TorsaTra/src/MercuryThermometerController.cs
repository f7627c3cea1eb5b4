/*
 * Keeps the Kelvin, Celsius and Fahrenheit scales in step. When one scale is dragged, its handler
 * converts the value and pushes it to the other two through UpdateTemperature. On the Kelvin and
 * Fahrenheit scales, UpdateTemperature only assigns the field and does not raise the event, so
 * those pushes do not echo back.
 */
using UnityEngine;

public class MercuryThermometerController : MonoBehaviour
{
    public KelvinScale kelvinScale;
    public CelsiusScale celsiusScale;
    public FahrenheitScale fahrenheitScale;

    void OnEnable()
    {
        kelvinScale.OnTemperatureUpdate += OnKelvinScaleUpdate;
        celsiusScale.OnTemperatureUpdate += OnCelsiusScaleUpdate;
        fahrenheitScale.OnTemperatureUpdate += OnFahrenheitScaleUpdate;
    }

    private void OnFahrenheitScaleUpdate(float temperature)
    {
        kelvinScale.UpdateTemperature(FahrenheitToKelvin(temperature));
        celsiusScale.UpdateTemperature(FahrenheitToCelcius(temperature));
    }

    private void OnCelsiusScaleUpdate(float temperature)
    {
        kelvinScale.UpdateTemperature(CelciusToKelvin(temperature));
        fahrenheitScale.UpdateTemperature(CelciusToFahrenheit(temperature));
    }

    private void OnKelvinScaleUpdate(float temperature)
    {
        celsiusScale.UpdateTemperature(KelvinToCelcius(temperature));
        fahrenheitScale.UpdateTemperature(KelvinToFahrenheit(temperature));
    }

    /// <summary>
    /// Unsubscribing here, as the mirror of OnEnable, stops a disabled controller from relaying
    /// updates.
    /// </summary>
    private void OnDisable()
    {
        kelvinScale.OnTemperatureUpdate -= OnKelvinScaleUpdate;
        celsiusScale.OnTemperatureUpdate -= OnCelsiusScaleUpdate;
        fahrenheitScale.OnTemperatureUpdate -= OnFahrenheitScaleUpdate;
    }

    /// <summary>
    /// These conversions use 273 rather than 273.15. Example: 212 °F → (212 − 32) / 9 × 5 = 100 °C
    /// → 373 K, and 0 K → −273 °C → −459.4 °F.
    /// </summary>
    private float KelvinToCelcius(float kelvin) => kelvin - 273f;
    private float KelvinToFahrenheit(float kelvin) => (kelvin - 273f) / 5f * 9f + 32f;
    private float CelciusToKelvin(float celcius) => celcius + 273f;
    private float CelciusToFahrenheit(float celcius) => (celcius / 5f * 9f) + 32f;
    private float FahrenheitToCelcius(float fahrenheit) => (fahrenheit - 32f) / 9 * 5;
    private float FahrenheitToKelvin(float fahrenheit) => (fahrenheit - 32f) / 9 * 5 + 273;
}
