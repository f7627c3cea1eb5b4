/*
 * Builds an intensity curve over photon energy from 0 to the tube's voltage in keV. It adds a
 * continuous term of Kramers' form, (Emax − E)/E, to Gaussian peaks at the anode's characteristic
 * energies, then maps energy onto x from −5 to 5.
 */
using UnityEngine;

public class XRaySpectrum : MonoBehaviour
{
    [Header("Spectrum Settings")]
    public XRayTube xRayTube;
    public int resolution = 100;

    [Header("Bremsstrahlung Settings")]
    [Range(0.1f, 2f)] public float bremsstrahlungIntensity = 1f;

    [Header("Characteristic Peaks")]
    [Range(0.1f, 5f)] public float characteristicIntensity = 2f;

    public LineRenderer spectrumLine;

    void Start()
    {
        GenerateSpectrum();
    }

    public void GenerateSpectrum()
    {
        if (spectrumLine == null || xRayTube == null) return;

        spectrumLine.positionCount = resolution;
        Vector3[] positions = new Vector3[resolution];

        float maxEnergy = xRayTube.highVoltage;
        float[] characteristicEnergies = xRayTube.GetCharacteristicEnergies();

        for (int i = 0; i < resolution; i++)
        {
            // The last point is at i = resolution − 1, so energy stays just below maxEnergy. With
            // resolution 100 and 80 kV, i = 50 gives 40 keV, where the continuous term is (80 −
            // 40)/40 = 1.
            float energy = (float)i / resolution * maxEnergy;
            float intensity = 0f;

            // Bremsstrahlung component (continuous spectrum)
            if (energy > 0)
            {
                intensity += bremsstrahlungIntensity * (maxEnergy - energy) / energy;
            }

            // Characteristic peaks
            foreach (float charEnergy in characteristicEnergies)
            {
                // Peaks count only within 1 keV. At 80 kV the sample step is 0.8 keV, so a peak
                // hits one or two points; tungsten's 59.3 meets the point at 59.2 and adds
                // 2·e^−0.02 ≈ 1.96.
                if (Mathf.Abs(energy - charEnergy) < 1f)
                {
                    intensity += characteristicIntensity * Mathf.Exp(-Mathf.Pow(energy - charEnergy, 2) / 0.5f);
                }
            }

            // 0 keV lands at x = −5, and points approach +5 as energy nears maxEnergy.
            positions[i] = new Vector3(energy / maxEnergy * 10f - 5f, intensity, 0f);
        }

        spectrumLine.SetPositions(positions);
    }
}
