/*
 * Holds the tube's voltage, current and anode material. ToggleBeam flips an internal flag and
 * starts or stops the electron particles and the X-ray line to match. It also returns the anode's
 * characteristic energies in keV for the spectrum.
 */
using UnityEngine;

public class XRayTube : MonoBehaviour
{
    [Header("Tube Settings")]
    [Tooltip("High voltage in kilovolts (kV)")]
    [Range(40f, 150f)] public float highVoltage = 80f; 

    [Tooltip("Tube current in milliamperes (mA)")]
    [Range(10f, 500f)] public float tubeCurrent = 100f;

    [Tooltip("Anode material (affects characteristic X-rays)")]
    public AnodeMaterial anodeMaterial = AnodeMaterial.Tungsten;

    [Header("Components")]
    public Transform cathode;
    public Transform anode;
    public ParticleSystem electronBeam;
    public LineRenderer xRayBeam;

    private bool isBeamOn = false;

    public enum AnodeMaterial
    {
        Tungsten,
        Molybdenum,
        Copper
    }

    /// <summary>
    /// Each call inverts the state, so two calls bring it back to where it started.
    /// </summary>
    public void ToggleBeam()
    {
        isBeamOn = !isBeamOn;
        if (isBeamOn)
        {
            StartBeam();
        }
        else
        {
            StopBeam();
        }
    }

    private void StartBeam()
    {
        // Activate electron beam
        if (electronBeam != null)
        {
            var main = electronBeam.main;
            // Speed is half the kilovolts, so 80 kV gives 40. It is set only when the beam starts,
            // so a voltage change during a run takes effect on the next start.
            main.startSpeed = highVoltage * 0.5f; // Adjust speed based on voltage
            electronBeam.Play();
        }

        // Show X-ray beam
        if (xRayBeam != null)
        {
            xRayBeam.enabled = true;
        }
    }

    private void StopBeam()
    {
        // Stop electron beam
        if (electronBeam != null)
        {
            electronBeam.Stop();
        }

        // Hide X-ray beam
        if (xRayBeam != null)
        {
            xRayBeam.enabled = false;
        }
    }

    // Method to get characteristic X-ray energies
    public float[] GetCharacteristicEnergies()
    {
        // Each call returns a new array: three energies for tungsten, two each for molybdenum and
        // copper.
        switch (anodeMaterial)
        {
            case AnodeMaterial.Tungsten:
                return new float[] { 59.3f, 67.2f, 69.1f }; // K-alpha1, K-alpha2, K-beta1
            case AnodeMaterial.Molybdenum:
                return new float[] { 17.5f, 19.6f };
            case AnodeMaterial.Copper:
                return new float[] { 8.05f, 8.91f };
            default:
                return new float[] { 59.3f };
        }
    }
}
