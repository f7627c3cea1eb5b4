/*
 * Switches the scene between spectrum bands using per-band settings: skybox, renderer materials,
 * ambient and light colors, and a sound. Start caches each reactive renderer's material so
 * ChangeSpectrum can restore it. ChangeSpectrum relies on that cache, so it must not run before
 * Start. The current band starts as Visible, so a first request for Visible is ignored.
 */
using UnityEngine;

public class SpectrumControllerRE : MonoBehaviour
{
    public enum SpectrumBand { Radio, Microwave, Infrared, Visible, Ultraviolet, XRay, Gamma }
    
    [System.Serializable]
    public class SpectrumSettings
    {
        public SpectrumBand band;
        public Material skyboxMaterial;
        public Material[] replacementMaterials;
        public Color ambientLight;
        public PostProcessProfile postProcessProfile;
        public float waveFrequency;
        public AudioClip bandSound;
    }

    public SpectrumSettings[] settings;
    public Renderer[] reactiveObjects;
    public Light[] lights;
    public AudioSource audioSource;

    private Material[] originalMaterials;
    private SpectrumBand currentBand = SpectrumBand.Visible;

    void Start()
    {
        // Store original materials
        originalMaterials = new Material[reactiveObjects.Length];
        for (int i = 0; i < reactiveObjects.Length; i++)
        {
            // Renderer.material gives a per-renderer instance, and that instance is what gets
            // restored later.
            originalMaterials[i] = reactiveObjects[i].material;
        }
    }

    public void ChangeSpectrum(SpectrumBand newBand)
    {
        if (newBand == currentBand) return;
        
        // Array.Find returns null when no setting matches the band; nothing changes in that
        // case.
        SpectrumSettings setting = System.Array.Find(settings, s => s.band == newBand);
        if (setting == null) return;
        // currentBand changes only once a matching setting is found, so a band without settings
        // can be requested again later.
        currentBand = newBand;
        
        // Update skybox
        RenderSettings.skybox = setting.skyboxMaterial;
        // Refreshes environment lighting so it follows the newly assigned skybox.
        DynamicGI.UpdateEnvironment();
        
        // Update materials
        for (int i = 0; i < reactiveObjects.Length; i++)
        {
            // Materials pair with renderers by index. With three renderers and two replacements,
            // for example, the third renderer gets its cached original back.
            if (i < setting.replacementMaterials.Length)
                reactiveObjects[i].material = setting.replacementMaterials[i];
            else
                reactiveObjects[i].material = originalMaterials[i];
        }
        
        // Update lighting
        RenderSettings.ambientLight = setting.ambientLight;
        foreach (Light light in lights)
        {
            // Every light takes the same color as the ambient light.
            light.color = setting.ambientLight;
        }
        
        // Update audio
        if (audioSource && setting.bandSound)
        {
            audioSource.clip = setting.bandSound;
            audioSource.Play();
        }
    }
}
