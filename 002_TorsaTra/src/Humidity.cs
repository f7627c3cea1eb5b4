/*
 * Holds humidity definition texts for the inspector and sets a particle system's emission rate to
 * picture humidity.
 */
using UnityEngine;

public class Humidity : MonoBehaviour
{
    [TextArea(5, 10)]
    public string humidityDefinition;
    [TextArea(5, 10)]
    public string absoluteHumidityDefinition;
    [TextArea(5, 10)]
    public string relativeHumidityDefinition;
    [TextArea(5, 10)]
    public string dewpointDefinition;

    [SerializeField] ParticleSystem humidityParticleSystem;

    ParticleSystem.EmissionModule particleSystemEmissionType;

    private void Start()
    {
        // The emission module is a struct that forwards to its particle system, so writes through
        // this cached copy take effect once Start has run.
        particleSystemEmissionType = humidityParticleSystem.emission;
    }

    public void SetParticleNumberForHumidity(float particleNum)
    {
        particleSystemEmissionType.rateOverTime = particleNum;
    }
}
