/*
 * Drives a spectrum wave material from inspector values and adds wavelength-dependent effects:
 * post-processing changes on an optional URP Volume, and UV and IR particle systems. Because of
 * ExecuteAlways, OnEnable and Update also run in the editor. OnEnable resolves the volume
 * overrides, makes sure the particle instances exist and applies the material once. Update then
 * reapplies every material property, eases the post-processing values and toggles the particles
 * each frame. Volume overrides are looked up only in OnEnable, so a volume or profile assigned
 * later takes effect only after the component is re-enabled.
 */
using UnityEngine;
using UnityEngine.Rendering; // for Volume
using UnityEngine.Rendering.Universal; // URP

[ExecuteAlways]
public class SpectrumController : MonoBehaviour
{
    [Header("Spectrum (nm)")]
    [Tooltip("Wavelength in nanometers. Typical ranges: Radio ~1e6-1e9, IR ~750-1e6, Visible 380-750, UV 10-380, X-ray <10, Gamma <0.01")]
    public float wavelength = 550f;

    [Header("Wave Params")]
    public float amplitude = 0.25f;
    public float speed = 1.0f;
    public float scale = 1e6f;
    [Range(0.001f, 0.5f)]
    public float thickness = 0.04f;
    public float emission = 1f;

    [Header("Material")]
    public Renderer targetRenderer;
    public Material spectrumMaterial;

    public float thermalIntensity = 0.25f;
    [Header("Stylized Toggles")]
    public bool useThermal = false;
    public float neonIntensity = 1.2f;
    public bool useNeon = false;

    [Range(0f, 1f)] public float transparency = 0f;
    [Range(0f, 1f)] public float transparencyFlicker = 0f;

    [Tooltip("Auto-spawned particles will be controlled by the script; set to null to disable.")]
    public bool enableAutoParticles = true;
    [Header("Auto Particle (optional)")]
    public ParticleSystem uvParticlePrefab;
    public ParticleSystem irParticlePrefab;
    public Transform particleParent;

    // Internal particle references
    private ParticleSystem _uvParticles;
    private ParticleSystem _irParticles;

    [Header("Optional URP Volume")]
    public Volume globalVolume;
    /// <summary>
    /// These stay null when there is no volume or no matching override, and every use checks for
    /// null first.
    /// </summary>
    private Bloom _bloom;
    private ChromaticAberration _chrom;
    private WhiteBalance _colorAdj;

    // Lifecycle
    void OnEnable()
    {
        TryUpdateVolumeReferences();
        EnsureParticles();
        ApplyAllToMaterial();
    }

    void Update()
    {
        ApplyAllToMaterial();
        UpdateParticles();
    }

    // Helpers
    private void TryUpdateVolumeReferences()
    {
        if (globalVolume == null) return;
        if (!globalVolume.profile) return;

        // TryGet leaves a field null when the profile lacks that override type.
        globalVolume.profile.TryGet(out _bloom);
        globalVolume.profile.TryGet(out _chrom);
        globalVolume.profile.TryGet(out _colorAdj);
    }

    private void EnsureParticles()
    {
        if (!enableAutoParticles) return;

        // Looks for a child left by an earlier OnEnable before instantiating. Re-enabling,
        // including in edit mode, then reuses that copy instead of adding another. The search runs
        // only when a prefab is assigned.
        if (uvParticlePrefab != null && _uvParticles == null)
            _uvParticles = FindExistingParticles("UV_Particles_Auto");

        if (uvParticlePrefab != null && _uvParticles == null)
        {
            _uvParticles = Instantiate(uvParticlePrefab, particleParent != null ? particleParent : transform);
            _uvParticles.gameObject.name = "UV_Particles_Auto";
            // The instance starts stopped; UpdateParticles decides each frame whether it plays.
            _uvParticles.Stop();
        }

        if (irParticlePrefab != null && _irParticles == null)
            _irParticles = FindExistingParticles("IR_Particles_Auto");

        if (irParticlePrefab != null && _irParticles == null)
        {
            _irParticles = Instantiate(irParticlePrefab, particleParent != null ? particleParent : transform);
            _irParticles.gameObject.name = "IR_Particles_Auto";
            _irParticles.Stop();
        }
    }

    private ParticleSystem FindExistingParticles(string childName)
    {
        // Transform.Find searches only under the current parent. If particleParent changes between
        // enables, a copy under the old parent is not found and a new one is spawned.
        Transform existing = (particleParent != null ? particleParent : transform).Find(childName);
        return existing != null ? existing.GetComponent<ParticleSystem>() : null;
    }

    private void ApplyAllToMaterial()
    {
        if (spectrumMaterial == null && targetRenderer != null)
            spectrumMaterial = targetRenderer.sharedMaterial;
        if (spectrumMaterial == null) return;

        // The floor keeps the shader from ever receiving zero or a negative value; for example, -5
        // is sent as 0.0001.
        spectrumMaterial.SetFloat("_Wavelength", Mathf.Max(0.0001f, wavelength));
        spectrumMaterial.SetFloat("_Amplitude", amplitude);
        spectrumMaterial.SetFloat("_Speed", speed);
        spectrumMaterial.SetFloat("_Scale", scale);
        spectrumMaterial.SetFloat("_Thickness", thickness);
        spectrumMaterial.SetFloat("_Emission", emission);

        // Booleans are sent as 1 or 0 floats.
        spectrumMaterial.SetFloat("_UseThermal", useThermal ? 1f : 0f);
        spectrumMaterial.SetFloat("_ThermalIntensity", thermalIntensity);
        spectrumMaterial.SetFloat("_UseNeon", useNeon ? 1f : 0f);
        spectrumMaterial.SetFloat("_NeonIntensity", neonIntensity);

        spectrumMaterial.SetFloat("_Transparency", transparency);
        spectrumMaterial.SetFloat("_TransparencyFlicker", transparencyFlicker);

        ApplyPostProcessingHints();
    }

    private void ApplyPostProcessingHints()
    {
        if (_bloom != null)
        {
            // Branch order matters: neon widens the first case up to 500 nm. So 450 nm with neon
            // gets the strong bloom, while 450 nm without neon falls through to the last branch.
            if (wavelength < 400f || (useNeon && wavelength < 500f))
            {
                // Intensity moves toward its target by a fixed fraction each frame, so the pace
                // depends on frame rate. From 0.8, one frame moves it to 0.8 + 0.1 × 1.7 = 0.97.
                // Thresholds are set at once.
                _bloom.intensity.value = Mathf.Lerp(_bloom.intensity.value, 2.5f, 0.1f);
                _bloom.threshold.value = 0.6f;
            }
            else if (wavelength > 750f)
            {
                _bloom.intensity.value = Mathf.Lerp(_bloom.intensity.value, 1.2f, 0.1f);
                _bloom.threshold.value = 0.8f;
            }
            else
            {
                _bloom.intensity.value = Mathf.Lerp(_bloom.intensity.value, 0.8f, 0.05f);
                _bloom.threshold.value = 1.0f;
            }
        }

        if (_chrom != null)
        {
            // Only wavelengths below 10 nm push chromatic aberration toward 0.25; all others ease
            // toward 0.03.
            bool gamma = wavelength < 10f;
            _chrom.intensity.value = Mathf.Lerp(_chrom.intensity.value, gamma ? 0.25f : 0.03f, 0.05f);
        }

        if (_colorAdj != null)
        {
            // White balance temperature eases toward +20 above 750 nm and back toward 0 otherwise.
            if (wavelength > 750f)
            {
                _colorAdj.temperature.value = Mathf.Lerp(_colorAdj.temperature.value, +20f, 0.05f);
            }
            else
            {
                _colorAdj.temperature.value = Mathf.Lerp(_colorAdj.temperature.value, 0f, 0.05f);
            }
        }
    }

    private void UpdateParticles()
    {
        // When the toggle is off, particles are left as they are, neither played nor stopped.
        if (!enableAutoParticles) return;

        if (_uvParticles != null)
        {
            // UV particles play below 400 nm and IR particles above 750 nm. Between those bounds,
            // including exactly 400 or 750, both are stopped.
            bool shouldPlayUV = wavelength < 400f;
            if (shouldPlayUV)
            {
                if (!_uvParticles.isPlaying) _uvParticles.Play();
                var col = _uvParticles.colorOverLifetime;
                // The gradient is rebuilt every frame while UV plays: a fixed color at birth
                // fading to white, with alpha going from 1 to 0 over the particle's lifetime. col
                // is a module handle, so assigning its color changes the system directly.
                Gradient g = new Gradient();
                g.SetKeys(
                    new GradientColorKey[] {
                        new GradientColorKey(new Color(0.6f,0f,1f), 0f),
                        new GradientColorKey(Color.white, 1f)
                    },
                    new GradientAlphaKey[] {
                        new GradientAlphaKey(1f, 0f),
                        new GradientAlphaKey(0f, 1f)
                    }
                );
                col.color = g;
            }
            else if (_uvParticles.isPlaying) _uvParticles.Stop();
        }

        if (_irParticles != null)
        {
            bool shouldPlayIR = wavelength > 750f;
            if (shouldPlayIR)
            {
                if (!_irParticles.isPlaying) _irParticles.Play();
                var main = _irParticles.main;
                // Same module-handle pattern: setting startColor on main changes the system
                // itself.
                main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.35f, 0f));
            }
            else if (_irParticles.isPlaying) _irParticles.Stop();
        }
    }
}
