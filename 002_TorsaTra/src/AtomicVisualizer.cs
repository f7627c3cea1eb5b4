using UnityEngine;

/// <summary>
/// Maps a density to particle emission rate, speed and color to give a molecular-packing view.
/// </summary>
public class AtomicVisualizer : MonoBehaviour
{
    [Header("References")]
    public ParticleSystem molecularParticleSystem;

    [Header("Settings")]
    public float maxDensityThreshold = 20000f; // High density (gold) fills the box
    public int maxParticles = 5000;

    public void UpdateMolecularView(float currentDensity)
    {
        if (molecularParticleSystem == null) return;

        var emission = molecularParticleSystem.emission;
        var main = molecularParticleSystem.main;

        // The higher the density, the more molecules we emit and the slower they move (heavy)
        // Normalizing density from 0 to 1 for UI/Particle scaling
        float normalizedDensity = Mathf.Clamp01(currentDensity / maxDensityThreshold);
        
        emission.rateOverTime = normalizedDensity * maxParticles;
        main.startSpeed = Mathf.Lerp(5f, 0.1f, normalizedDensity); // High density = slower movement (packed)

        // Update atomic colors to match the material's color logic
        if (currentDensity < 1000) main.startColor = new Color(0.5f, 0.8f, 1f, 0.8f); // Air/Foam
        else if (currentDensity < 8000) main.startColor = new Color(0.6f, 0.6f, 0.6f, 1f); // Abstract/Solid
        else main.startColor = new Color(1f, 0.8f, 0f, 1f); // Heavy (Gold)
    }
}
