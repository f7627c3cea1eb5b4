/*
 * Maps a temperature in the 0–3500 range to three outputs: particle emission rate, particle start
 * colour across four colour stops, and texture scroll speed. OnTemperatureChange drives all three.
 * Start must cache the emission module first, falling back to this object's own ParticleSystem
 * when none is assigned.
 */
using UnityEngine;
using Chemistry;

public class Sec12BlackBodyRadiationPlancksExplanationController : MonoBehaviour
{
    public string definition;
    
    [Header("Color presets by temperature")]
    public Color lowTempColor = new Color(0.5f, 0f, 0f);  // Dark red
    public Color semiMidColor = new Color(0.5f, 0f, 0f);  // bright red
    public Color midTempColor = new Color(1f, 0.5f, 0f);  // Orange
    public Color highTempColor = new Color(1f, 1f, 1f);   // White

    [SerializeField] private ParticleSystem _particleSystem;
    [SerializeField] private TextureScroller textureScroller; 

    /// <summary>
    /// The module is a handle into the particle system, so assigning rateOverTime on this cached
    /// copy changes the live emission.
    /// </summary>
    private ParticleSystem.EmissionModule particleSystemEmissionType;

    void Start()
    {
        if (_particleSystem == null)
        {
            _particleSystem = GetComponent<ParticleSystem>();
        }

        particleSystemEmissionType = _particleSystem.emission;
    }

    public void OnTemperatureChange(float temperature)
    {
        // Both values clamp at the range ends: 1750 gives t 0.5, emission 10 and scroll -1.75,
        // while 5000 gives 20 and -2.5.
        float emission = Mathf.Lerp(0, 20, Mathf.InverseLerp(0, 3500, temperature));
        float scrollSpeed = Mathf.Lerp(-1, -2.5f, Mathf.InverseLerp(0, 3500, temperature));

        EmissionController(emission);
        SetTemperatureColor(temperature);
        SetTextureScrolling(scrollSpeed);
    }

    private void SetTemperatureColor(float temperature)
    {
        var main = _particleSystem.main;

        Color targetColor;
        // Below 800 the colour is flat, and above that it blends within one band. For example,
        // 2250 sits halfway from semiMidColor to midTempColor, and 3500 or more is fully
        // highTempColor.
        if (temperature < 800)
        {
            targetColor = lowTempColor;
        }
        else if (temperature < 1500)
        {
            float t = Mathf.InverseLerp(800, 1500, temperature);
            targetColor = Color.Lerp(lowTempColor, semiMidColor, t);
        }
        else if (temperature < 3000)
        {
            float t = Mathf.InverseLerp(1500, 3000, temperature);
            targetColor = Color.Lerp(semiMidColor, midTempColor, t);
        }
        else
        {
            float t = Mathf.InverseLerp(3000, 3500, temperature);
            targetColor = Color.Lerp(midTempColor, highTempColor, t);
        }

        main.startColor = new ParticleSystem.MinMaxGradient(targetColor);
    }

    private void EmissionController(float emissionRate)
    {
        particleSystemEmissionType.rateOverTime = new ParticleSystem.MinMaxCurve(emissionRate);
    } 

    /// <summary>
    /// Despite the parameter name, this receives the scroll speed computed in OnTemperatureChange.
    /// </summary>
    private void SetTextureScrolling(float temperature)
    {
        textureScroller.scrollSpeedX = temperature;
    }
}
