/*
 * Gives an object a material type and thickness, from which CalculateTransmission works out the
 * fraction of an X-ray beam that gets through. It also swaps the object's renderer between its own
 * material and an X-ray material.
 */
using UnityEngine;

public class MaterialInteraction : MonoBehaviour
{
    [Header("Material Properties")]
    public MaterialType materialType;
    [Range(0.1f, 10f)] public float thickness = 1f;
    
    [Header("Visual Settings")]
    public Renderer objectRenderer;
    public Color baseColor = Color.white;
    public Color xRayColor = new Color(0.8f, 0.8f, 1f, 0.5f);
    
    private Material originalMaterial;
    private Material xRayMaterial;

    void Start()
    {
        if (objectRenderer != null)
        {
            // Cached so DisableXRayVision can restore it; without an assigned renderer neither
            // material is set, and both vision toggles do nothing.
            originalMaterial = objectRenderer.material;
            xRayMaterial = new Material(Shader.Find("Custom/XRayShader"));
        }
    }

    public enum MaterialType
    {
        Air,
        SoftTissue,
        Bone,
        Metal,
        Lead,
        Aluminum
    }

    public float GetAttenuationCoefficient()
    {
        // Return linear attenuation coefficients at 60keV for different materials
        switch(materialType)
        {
            case MaterialType.Air: return 0.0001f;
            case MaterialType.SoftTissue: return 0.2f;
            case MaterialType.Bone: return 0.6f;
            case MaterialType.Metal: return 2.5f;
            case MaterialType.Lead: return 50f;
            case MaterialType.Aluminum: return 0.4f;
            default: return 0.1f;
        }
    }

    public float CalculateTransmission(float energy)
    {
        float attenuation = GetAttenuationCoefficient();
        // At 60 the factor is 1, and at 120 it is 0.125, so 1 unit of bone transmits e^-0.6 ≈ 0.55
        // at 60 but e^-0.075 ≈ 0.93 at 120. An energy of 0 makes the exponent infinite and the
        // transmission 0.
        float energyFactor = Mathf.Pow(60f / energy, 3f); // Photoelectric effect varies with E^3
        
        // Beer-Lambert Law: I = I₀ * e^(-μx)
        return Mathf.Exp(-attenuation * energyFactor * thickness);
    }

    public void EnableXRayVision()
    {
        if (objectRenderer != null && xRayMaterial != null)
        {
            xRayMaterial.color = xRayColor;
            objectRenderer.material = xRayMaterial;
        }
    }

    public void DisableXRayVision()
    {
        if (objectRenderer != null && originalMaterial != null)
        {
            objectRenderer.material = originalMaterial;
        }
    }
}
