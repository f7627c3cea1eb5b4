/*
 * Makes an object glow by scaling its material's base colour into the emission colour, with
 * brightness doubling for each unit of currentIntensity. Burner triggers set the burning flag and
 * raise OnFire. A listener then calls IncrementEmission or DecrementEmission, each of which moves
 * and clamps the intensity before it reapplies the colour.
 */
using System;
using UnityEngine;

public class MetallicSubstance : MonoBehaviour
{
    public float emissionChangeStep = 0.1f;
    public float emissionRange = 10f;
    /// <summary>
    /// Starts below the clamp range, and the first Increment or Decrement pulls it into the range 0
    /// to emissionRange.
    /// </summary>
    public float currentIntensity = -10;

    public event Action<bool> OnFire;

    private Material mat;
    private Color baseEmissionColor;
    private bool burning;

    private void OnEnable()
    {
        // Renderer.material gives this renderer its own material instance, so the colour changes
        // affect only this object.
        mat = GetComponentInChildren<MeshRenderer>().material;
        baseEmissionColor = mat.GetColor("_Color");
    }

	public void IncrementEmission()
    {
        currentIntensity += emissionChangeStep;
        currentIntensity = Mathf.Clamp(currentIntensity, 0, emissionRange);
        UpdateIntensity();
    }

    private void UpdateIntensity()
    {
        // The factor is 2^intensity: an intensity of 0 leaves the base colour, and 10 multiplies
        // it by 1024.
        Color emissionColor = baseEmissionColor * Mathf.Pow(2, currentIntensity);
        if(burning && currentIntensity < emissionRange)
        {
            // The color is derived from the base color each step, so brightness
            // tracks currentIntensity directly.
            emissionColor = baseEmissionColor * Mathf.Pow(2, currentIntensity);
        }
        else if(!burning && currentIntensity > 0)
        {
            emissionColor = baseEmissionColor * Mathf.Pow(2, currentIntensity);
        }
        mat.SetColor("_EmissionColor", emissionColor);
    }

    public void DecrementEmission()
    {
        currentIntensity -= emissionChangeStep;
        currentIntensity = Mathf.Clamp(currentIntensity, 0, emissionRange);
        UpdateIntensity();
    }

	private void OnTriggerEnter(Collider other) {
        if(other.CompareTag("Burner"))
        {
            burning = true;
            OnFire?.Invoke(true);
        }
	}

	private void OnTriggerExit(Collider other) {
        if(other.CompareTag("Burner"))
        {
            burning = false;
            OnFire?.Invoke(false);
        }
    }
}
