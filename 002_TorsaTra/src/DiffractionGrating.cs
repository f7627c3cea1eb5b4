/*
 * Drives a diffraction-grating shader from inspector fields. Every frame, in edit mode as well as
 * play mode, Update copies the grating and light settings into the material and pushes the colour
 * for the current wavelength into two line materials. The public setters only store values, so UI
 * changes reach the shader on the next Update.
 */
using UnityEngine;
using Utilities;

[ExecuteInEditMode]
public class DiffractionGrating : MonoBehaviour
{
    [Header("Grating Properties")] [Range(0, 20)]
    public int numSlits = 5;

    [Range(0.01f, 0.5f)] public float slitSeparation = 0.1f;
    [Range(0.001f, 0.05f)] public float slitWidth = 0.01f;
    [Header("Light Properties")] [Range(380f, 780f)]
    public float wavelength = 550f;

    [Range(1, 20f)] public float distance = 10f;
    [Header("Visual Settings")] [Range(0.1f, 10f)]
    public float intensity = 5f;

    [Range(0.1f, 3f)] public float gamma = 0.5f;
    public Material material;

    [SerializeField] private VisibleWaveLengthColorConverter visibleWaveLengthColorConverter;

    public Material lineMaterial;
    public Material lineMaterialDe;
    [SerializeField] private Color wlColor;


    /// <summary>
    /// If no material is assigned, one is built from the Custom/DiffractionGrating shader and given
    /// to this object's Renderer. Update skips all work while material is null.
    /// </summary>
    private void Start()
    {
        if (material == null)
        {
            material = new Material(Shader.Find("Custom/DiffractionGrating"));
            GetComponent<Renderer>().material = material;
        }
    }

    private void Update()
    {
        if (material == null) return;


        // The converted colour is kept in a serialized field so it shows in the inspector. Both
        // line materials below share it.
        wlColor = visibleWaveLengthColorConverter.WavelengthToRGB(wavelength);
        
        material.SetInt("_NumSlits", numSlits);
        material.SetFloat("_SlitSeparation", slitSeparation);
        material.SetFloat("_SlitWidth", slitWidth);
        material.SetFloat("_Wavelength", wavelength);
        material.SetFloat("_Distance", distance);
        material.SetFloat("_Intensity", intensity);
        material.SetFloat("_Gamma", gamma);
        
        lineMaterial.SetColor("_WavelengthColor", wlColor);
        lineMaterialDe.SetColor("_WavelengthColor", wlColor);
    }


    /// <summary>
    /// Like the other setters, this only stores the value, and Update forwards it to the material.
    /// </summary>
    public void SetNumSlits(int val)
    {
        numSlits = val;
    }

    public void SetSlitSeperation(float val)
    {
        slitSeparation = val;
    }

    public void SetSlitWidth(float val)
    {
        slitWidth = val;
    }

    public void SetWavelength(float val)
    {
        wavelength = val;
    }
}
