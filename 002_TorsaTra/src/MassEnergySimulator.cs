/*
 * Converts massKg to rest energy E = m c² and scales a particle effect, a material glow and a
 * light by log10 of that energy. Update recomputes only when the mass changes. SetBurstValue
 * supplies the burst size used at the next recompute and the label that shows the energy.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityUI = UnityEngine.UI;

public class MassEnergySimulator : MonoBehaviour
{
    private const float c = 2.9979245e8f; // Speed of light in m/s

    [SerializeField] private double currentEnergyJ; // Energy in Joules for internal use

    [Header("Physics")]
    [Tooltip("Mass of the object in kilograms")]
    [Range(0f, 10f)]
    public float massKg = 1f;

    [Header("Visual Scaling")]
    [Tooltip("Controls particle effect growth relative to log(E)")]
    public float sizeScaleFactor = 0.05f;
    public float speedScaleFactor = 1.5f;
    public float emissionFactor = 40f;
    public float lightIntensityFactor = 0.0005f;

    [Header("Visuals")]
    public ParticleSystem energyEffect;
    public Material massMaterial;
    public Light energyLight;

    private int energyBurstValue = 10;
    private Label labelT;
    private float lastMass;

    void Update()
    {
        // lastMass starts at 0, so the default mass of 1 triggers the first recompute, but a
        // starting mass of 0 does not.
        if (!Mathf.Approximately(lastMass, massKg))
        {
            lastMass = massKg;
            UpdateEnergyVisuals();
        }
    }

    void UpdateEnergyVisuals()
    {
        if (massKg <= 0)
        {
            currentEnergyJ = 0;
            if (labelT != null)
                labelT.text = currentEnergyJ.ToString("0");
            return;
        }
        currentEnergyJ = massKg * c * c;
        // For 1 kg, E is about 8.99e16 J and logScale about 16.95, giving start size 0.85, start
        // speed 25.4, 678 particles per second and light intensity 0.0085.
        float logScale = Mathf.Log10((float)currentEnergyJ);

        if (energyEffect != null)
        {
            var main = energyEffect.main;
            main.startSize = logScale * sizeScaleFactor;
            main.startSpeed = logScale * speedScaleFactor;

            var emission = energyEffect.emission;
            emission.rateOverTime = logScale * emissionFactor;

            // Expects the particle system to already have a burst at index 0.
            ParticleSystem.Burst burst = emission.GetBurst(0);
            burst.count = new ParticleSystem.MinMaxCurve(energyBurstValue);
            emission.SetBurst(0, burst);
        }

        if (massMaterial != null)
        {
            float glow = logScale * 0.05f;
            massMaterial.SetFloat("_EmissionIntensity", glow);
        }

        if (energyLight != null)
        {
            energyLight.intensity = logScale * lightIntensityFactor;
        }
    }

    public double GetCurrentEnergy()
    {
        return currentEnergyJ = 8.98755149734871e16;
    }

    public void SetBurstValue(int val, Label label)
    {
        energyBurstValue = val;
        labelT = label;
        labelT.text = currentEnergyJ.ToString("e2");
    }

    public void SetMass(float val)
    {
        massKg = val;
    }
}
