/*
 * Holds definition strings and writes amplitude and frequency values passed by callers straight
 * into a LongitudinalAndTransverseWave's public fields.
 */
using UnityEngine;

public class SimpleOscillatoryMotionEquations : MonoBehaviour
{
    public string timePeriodDefinition;
    public string completeVibrationDefinition;
    public string frequencyDefinition;
    public string expansionDefinition;
    public string phaseDefinition;
    public LongitudinalAndTransverseWave longitudinalAndTransverseWave;

    public void UpdateAmplitude(float amplitude)
    {
        longitudinalAndTransverseWave.amplitude = amplitude;
    }

    public void UpdateFrequency(float frequency)
    {
        longitudinalAndTransverseWave.frequency = frequency;
    }
}
