/*
 * Turns a photon's energies before and after scattering, plus its angle, into a recoil velocity
 * set on this object's Rigidbody in the horizontal plane.
 */
using UnityEngine;

public class ElectronScript : MonoBehaviour
{
    [Header("Physics Settings")]
    [Tooltip("Electron rest mass energy in keV")]
    public float restEnergy = 511f;

    [Header("Visual Settings")]
    [Tooltip("Recoil speed multiplier")]
    public float recoilMultiplier = 0.5f;

    private Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// theta is in radians; rb is fetched in Start, so Recoil needs a Rigidbody and needs Start to
    /// have run first.
    /// </summary>
    public void Recoil(float photonInitialEnergy, float photonFinalEnergy, float theta)
    {
        // All energies in keV
        
        // Normalized energy ratio
        float normalizedInitial = photonInitialEnergy / 300_000f;
        float normalizedFinal = photonFinalEnergy / 300_000f;
        // ---- Momentum components ----
        float pxSI = normalizedInitial - normalizedFinal * Mathf.Cos(theta);  // p_x
        float pySI = - normalizedFinal * Mathf.Sin(theta);       // p_y

        // Scale into Unity velocity (designer-friendly)
        float designScale = restEnergy / 90_000_000_000f;

        // Dividing by designScale multiplies each component by 90,000,000,000 / restEnergy; the
        // vertical component is always zero.
        Vector3 velocityDesign = new Vector3(
            pxSI / designScale,  // Forward/backward
            0f,                   // Up/down
            pySI / designScale    // Left/right
        );

        rb.linearVelocity = velocityDesign * recoilMultiplier;
    }
}
