/*
 * Pushes inspector-tuned polarizer and wave values into a material so a shader can draw the
 * simulation. Start creates a material from the Custom/Polarization shader only when none is
 * assigned. Update then copies all eight values every frame, so inspector edits show up on the
 * next frame.
 */
using UnityEngine;

public class PolarizationSimulator : MonoBehaviour 
{
    [Header("Polarizer Settings")]
    [Tooltip("Number of polarizers to show (1-3)")]
    [Range(1, 3)]
    public int numPolarizers = 3;
    
    [Tooltip("Angle of first polarizer in degrees")]
    [Range(0, 180)]
    public float polarizer1Angle = 0f;
    
    [Tooltip("Angle of second polarizer in degrees")]
    [Range(0, 180)]
    public float polarizer2Angle = 90f;
    
    [Tooltip("Angle of third polarizer in degrees")]
    [Range(0, 180)]
    public float polarizer3Angle = 0f;
    
    [Header("Wave Settings")]
    [Tooltip("Amplitude of the light wave")]
    [Range(0.1f, 1f)]
    public float waveAmplitude = 0.3f;
    
    [Tooltip("Frequency of the light wave")]
    [Range(1f, 20f)]
    public float waveFrequency = 5f;
    
    [Tooltip("Speed of wave propagation")]
    [Range(0.1f, 2f)]
    public float waveSpeed = 0.5f;
    
    [Header("Visual Settings")]
    [Tooltip("Overall brightness")]
    [Range(0.1f, 10f)]
    public float intensity = 5f;
    
    public Material material;

    void Start()
    {
        if (material == null)
        {
            // Needs a Renderer on the same object, because the new material is assigned to it. A
            // material set in the inspector is used as given and is not assigned to the renderer
            // here.
            material = new Material(Shader.Find("Custom/Polarization"));
            GetComponent<Renderer>().material = material;
        }
    }

    void Update()
    {
        if (material == null) return;
        
        material.SetInt("_NumPolarizers", numPolarizers);
        // Angles are sent in degrees, limited to 0 to 180 by the Range attributes in the
        // inspector.
        material.SetFloat("_Polarizer1Angle", polarizer1Angle);
        material.SetFloat("_Polarizer2Angle", polarizer2Angle);
        material.SetFloat("_Polarizer3Angle", polarizer3Angle);
        material.SetFloat("_WaveAmplitude", waveAmplitude);
        material.SetFloat("_WaveFrequency", waveFrequency);
        material.SetFloat("_WaveSpeed", waveSpeed);
        material.SetFloat("_Intensity", intensity);
    }
}
