/*
 * Drives an aperture diffraction shader and scales the visible slit model. UpdateMaterial pushes
 * the aperture, light and visual settings, plus the wavelength colour, into the diffraction
 * material and two line materials, in both edit and play mode. SetDiameter and SetEccentricity
 * also resize slitTransform from two factors that ApplyScale combines.
 */
using UnityEngine;
using Utilities;

[ExecuteAlways]
public class LightDiffractionController : MonoBehaviour
{
    [Header("Aperture Properties")] [Range(0.003f, 0.01f)]
    public float diameter = 0.002f;

    [Range(0f, 0.99f)] public float eccentricity = 0.5f;
    [Header("Light Properties")] [Range(380f, 780f)]
    public float wavelength = 550f;

    [Range(0.1f, 30f)] public float distance = 1f;

    [Header("Visual Settings")] [Range(0.1f, 10f)]
    public float intensity = 5f;

    [Range(0.1f, 3f)] public float gamma = 0.5f;
    public Material diffractionMaterial;

    public Material lineMaterial;
    public Material lineMaterialDe;

    [SerializeField] private Transform slitTransform;
    [SerializeField] private VisibleWaveLengthColorConverter visibleWaveLengthColorConverter;
    [SerializeField] private Color wlColor;

    private float baseScale = 1.0f;
    private float eccentricityFactor = 1f;


    void Start()
    {
        UpdateMaterial();
    }

    private void Update()
    {
        if (diffractionMaterial == null) return;
        UpdateMaterial();
    }

    private void UpdateMaterial()
    {
        wlColor = visibleWaveLengthColorConverter.WavelengthToRGB(wavelength);
        
        diffractionMaterial.SetFloat("_Diameter", diameter);
        diffractionMaterial.SetFloat("_Eccentricity", eccentricity);
        diffractionMaterial.SetFloat("_Wavelength", wavelength);
        diffractionMaterial.SetFloat("_Distance", distance);
        diffractionMaterial.SetFloat("_Intensity", intensity);
        diffractionMaterial.SetFloat("_Gamma", gamma);
        diffractionMaterial.SetColor("_WavelengthColor", wlColor);

        lineMaterial.SetColor("_WavelengthColor", wlColor);
        lineMaterialDe.SetColor("_WavelengthColor", wlColor);
        
    }

    public void SetWavelength(float val)
    {
        wavelength = val;
    }

    /// <summary>
    /// The new diameter reaches the shader on the next Update; this method only adjusts the model's
    /// scale.
    /// </summary>
    public void SetDiameter(float val)
    {
        diameter = val;
        // Smaller apertures give a larger model: diameter 0.01 maps to scale 1, 0.003 maps to
        // scale 2, and 0.0065 gives 1.5.
        baseScale = Mathf.Lerp(1f, 2f, Mathf.InverseLerp(0.01f, 0.003f, diameter));
        ApplyScale();
    }


    public void SetEccentricity(float val)
    {
        eccentricity = val;
        // Eccentricity 0 doubles the x scale and 0.99 halves it, with values in between following
        // a straight line; for example, 0.495 gives 1.25.
        eccentricityFactor = Mathf.Lerp(2f, 0.5f, Mathf.InverseLerp(0f, 0.99f, eccentricity));
        ApplyScale();
    }

    void ApplyScale()
    {
        // Only x carries the eccentricity factor, so the model stretches or narrows sideways while
        // y and z follow the diameter alone.
        slitTransform.localScale = new Vector3(baseScale * eccentricityFactor, baseScale, baseScale);
    }
}
