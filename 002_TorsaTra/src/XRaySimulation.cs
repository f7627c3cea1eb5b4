/*
 * Starts and stops an X-ray run as one toggle. On start it switches the tube beam, regenerates the
 * spectrum, turns on X-ray vision for each material and the optional shielding, then repaints a
 * 256×256 detector texture every 0.1 s. Pixel brightness follows exponential attenuation through
 * every material and the shielding. isSimulationRunning and the tube's own beam flag flip
 * together, and stay in step only while nothing else toggles the tube.
 */
using System.Collections.Generic;
using UnityEngine;

public class XRaySimulation : MonoBehaviour
{
    [Header("Components")]
    public XRayTube xRayTube;
    public XRaySpectrum xRaySpectrum;

    [Header("Detector")]
    public Renderer detectorRenderer;
    public Texture2D detectorTexture;
    public List<MaterialInteraction> materials = new List<MaterialInteraction>();

    [Header("Shielding")]
    public MaterialInteraction shielding;
    public bool shieldingEnabled = false;

    private bool isSimulationRunning = false;

    public void ToggleSimulation()
    {
        isSimulationRunning = !isSimulationRunning;
        if (isSimulationRunning)
        {
            StartSimulation();
        }
        else
        {
            StopSimulation();
        }
    }

    private void StartSimulation()
    {
        // Start X-ray tube
        xRayTube.ToggleBeam();

        // Generate X-ray spectrum
        xRaySpectrum.GenerateSpectrum();

        // Update material visibility
        foreach (var material in materials)
        {
            material.EnableXRayVision();
        }

        // Update shielding visibility
        if (shieldingEnabled && shielding != null)
        {
            shielding.EnableXRayVision();
        }

        // Start detector update
        InvokeRepeating("UpdateDetector", 0.1f, 0.1f);
    }

    private void StopSimulation()
    {
        // Stop X-ray tube
        xRayTube.ToggleBeam();

        // Update material visibility
        foreach (var material in materials)
        {
            material.DisableXRayVision();
        }

        // Update shielding visibility
        if (shieldingEnabled && shielding != null)
        {
            shielding.DisableXRayVision();
        }

        // Stop detector update
        CancelInvoke("UpdateDetector");
    }

    private void UpdateDetector()
    {
        if (detectorRenderer == null || detectorTexture == null) return;

        // Ensure texture is the correct size
        if (detectorTexture.width != 256 || detectorTexture.height != 256)
        {
            // A replacement texture is assigned to the renderer's material here. A texture that is
            // already 256×256 is never assigned here, so the renderer must already show it.
            detectorTexture = new Texture2D(256, 256);
            detectorRenderer.material.mainTexture = detectorTexture;
        }

        Color[] colors = new Color[256 * 256];
        for (int y = 0; y < 256; y++)
        {
            for (int x = 0; x < 256; x++)
            {
                float intensity = 1.0f;

                // Calculate attenuation through materials
                foreach (var material in materials)
                {
                    // Add variation to avoid black areas
                    float variation = 1.0f + 0.5f * Mathf.Sin(x * 0.1f) * Mathf.Cos(y * 0.1f);
                    float effectiveThickness = material.thickness * variation;
                    // For example, a coefficient of 0.2 with an effective thickness of 2 leaves
                    // e^−0.4 ≈ 0.67 of the intensity.
                    intensity *= Mathf.Exp(-material.GetAttenuationCoefficient() * effectiveThickness);
                }

                // Calculate attenuation through shielding
                if (shieldingEnabled && shielding != null)
                {
                    intensity *= Mathf.Exp(-shielding.GetAttenuationCoefficient() * shielding.thickness);
                }

                // Add some variation to avoid black areas
                intensity *= 0.9f + UnityEngine.Random.Range(0.0f, 0.2f);

                // Clamp intensity to valid range
                float clampedIntensity = Mathf.Clamp01(intensity);

                // Set pixel color (white with intensity)
                colors[y * 256 + x] = new Color(clampedIntensity, clampedIntensity, clampedIntensity, 1.0f);
            }
        }

        detectorTexture.SetPixels(colors);
        // Apply uploads the changed pixels so the renderer shows them.
        detectorTexture.Apply();
    }

    public void ToggleShielding()
    {
        shieldingEnabled = !shieldingEnabled;
        // When no run is active only the flag changes; StartSimulation reads it on the next start.
        if (isSimulationRunning)
        {
            if (shieldingEnabled && shielding != null)
            {
                shielding.EnableXRayVision();
            }
            else if (shielding != null)
            {
                shielding.DisableXRayVision();
            }
        }
    }
}
