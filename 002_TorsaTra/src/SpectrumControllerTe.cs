/*
 * Maps a click on a spectrum bar to a wavelength on a logarithmic scale between minWavelength and
 * maxWavelength, and writes it to the material's _SelectedWavelength. Frequency, photon energy and
 * a display color are then derived from that wavelength. Wavelengths here are in meters;
 * GetColorForWavelength converts them to nanometers.
 */
using UnityEngine;

public class SpectrumControllerTe : MonoBehaviour
{
    public WaveView waveView;
    public PhotonView photonView;
    
    public float minWavelength = 1e-12f; // 1 pikometer
    public float maxWavelength = 1000f; // 1000 metrov

    private Material spectrumMaterial;
    private static readonly int SelectedWavelengthID = Shader.PropertyToID("_SelectedWavelength");

    void Start()
    {
        // This is a per-renderer material instance, so only this bar's property changes.
        spectrumMaterial = GetComponent<Renderer>().material;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            
            if (Physics.Raycast(ray, out hit))
            {
                if (hit.collider.gameObject == gameObject)
                {
                    Vector3 localPos = transform.InverseTransformPoint(hit.point);
                    // localPos is already in unit local space,
                    // so t does not depend on the scale.
                    float t = Mathf.Clamp01(localPos.x + 0.5f);
                    
                    // Logaritmični prikaz valovnih dolžin
                    float logMin = Mathf.Log10(minWavelength);
                    // With the defaults, the logs are -12 and 3, so t = 0.5 gives logLambda = -4.5
                    // and lambda ≈ 3.16e-5 m, about 31600 nm.
                    float logMax = Mathf.Log10(maxWavelength);
                    float logLambda = logMin + t * (logMax - logMin);
                    float lambda = Mathf.Pow(10, logLambda);
                    
                    spectrumMaterial.SetFloat(SelectedWavelengthID, lambda);
                    
                    // For lambda = 3.16e-5 m, frequency ≈ 9.5e12 Hz and energy ≈ 6.3e-21 J, or
                    // about 0.039 eV.
                    float frequency = 3e8f / lambda; // c/lambda
                    float energyJoules = 6.626e-34f * frequency; // E = h * f
                    float energyEV = energyJoules / 1.602e-19f; // Pretvorba v eV
                    
                    Color color = GetColorForWavelength(lambda);
                }
            }
        }
    }

    private Color GetColorForWavelength(float wavelength)
    {
        float w = wavelength * 1e9f; // Pretvorba v nm
        
        // Checks run in increasing order, so each branch covers the range from the previous bound
        // up to its own.
        if (w < 0.01f) return new Color(0.8f, 0f, 0.8f); // Gamma
        if (w < 10f) return new Color(0.6f, 0f, 1f);    // X-ray
        if (w < 380f) return new Color(0.4f, 0f, 1f);   // UV
        // Between 380 and 780 nm the channels ramp linearly between breakpoints. For example, 465
        // nm falls in the 440–490 band and gives green (465 − 440) / 50 = 0.5, so the color is (0,
        // 0.5, 1).
        if (w < 440f) return new Color(-(w - 440f)/60f, 0f, 1f);
        if (w < 490f) return new Color(0f, (w - 440f)/50f, 1f);
        if (w < 510f) return new Color(0f, 1f, -(w - 510f)/20f);
        if (w < 580f) return new Color((w - 510f)/70f, 1f, 0f);
        if (w < 645f) return new Color(1f, -(w - 645f)/65f, 0f);
        if (w <= 780f) return new Color(1f, 0f, 0f);
        if (w < 1e6f) return new Color(0.8f, 0f, 0f);   // IR
        if (w < 1e9f) return new Color(0.6f, 0f, 0f);   // Mikrovalovi
        return new Color(0.4f, 0f, 0f);                 // Radio
    }
}
