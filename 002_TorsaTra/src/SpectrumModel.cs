/*
 * Builds a 100-point synthetic spectrum of (energy, intensity) pairs: a continuum falling linearly
 * from 1 at zero energy to 0 at the voltage, plus narrow peaks at values chosen by target
 * material.
 */
using UnityEngine;

public static class SpectrumModel
{
    public static Vector2[] GenerateSpectrum(float voltage, TargetMaterial mat)
    {
        int samples = 100;
        Vector2[] spectrum = new Vector2[samples];
        float charEnergy, charHeight;

        // Generate an initial synthetic spectrum
        for (int i = 0; i < samples; i++)
        {
            // With voltage 100, the samples run 0, 1.0101, …, 100 in even steps.
            float energy = i / (float)(samples - 1) * voltage;
            // For example, energy 25 at voltage 100 gives 0.75.
            float intensity = Mathf.Max(0, (voltage - energy) / voltage);
            spectrum[i] = new Vector2(energy, intensity);
        }

        // Define characteristic peak energies for each element
        charEnergy = 0f;
        charHeight = 0f;

        switch (mat)
        {
            case TargetMaterial.Tungsten:
                charEnergy = 59f;
                charHeight = 67f;
                break;
            case TargetMaterial.Copper:
                charEnergy = 8.0f;  // Copper Kα
                charHeight = 8.9f;  // approx
                break;
            case TargetMaterial.Molybdenum:
                charEnergy = 17.5f; // Mo Kα
                charHeight = 19.6f;
                break;
        }

        // The first peak of 1.0 is centred on charEnergy, and the second peak of 0.8 is centred on
        // the charHeight value; for a material with no case both stay 0, and the sample at energy
        // 0 gets both.
        AddPeak(ref spectrum, charEnergy, 1.0f);
        AddPeak(ref spectrum, charHeight, 0.8f);

        return spectrum;
    }

    private static void AddPeak(ref Vector2[] spectrum, float energy, float height)
    {
        for (int i = 0; i < spectrum.Length; i++)
        {
            // At voltage 100 the spacing is about 1.01, so usually one sample falls inside the
            // ±0.5 window; lower voltages put several samples there.
            if (Mathf.Abs(spectrum[i].x - energy) < 0.5f)
            {
                spectrum[i].y += height;
            }
        }
    }
}
