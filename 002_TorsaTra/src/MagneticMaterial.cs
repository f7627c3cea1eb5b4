/*
 * Each frame, computes a magnetization vector from the summed external field and the current
 * temperature, using a simplified model per material type.
 */
using UnityEngine;

public class MagneticMaterial : MonoBehaviour
{
    public MagneticMaterialType type;

    [Header("Material Properties")]
    public float susceptibility;
    public float saturationMagnetization;

    [Header("Runtime")]
    public Vector3 magnetization;

    public float curieTemp = 1043f;
    public float neelTemp = 116f;

    void Update()
    {
        Vector3 H = MagneticFieldManager.Instance.GetFieldAt(transform.position);
        // Without a temperature controller in the scene, the model uses 300.
        float T = TemperatureControllerCurie.Instance ? TemperatureControllerCurie.Instance.temperature : 300f;

        switch (type)
        {
            case MagneticMaterialType.Diamagnetic:
                magnetization = susceptibility * H;
                break;

            case MagneticMaterialType.Paramagnetic:
                // Paramagnetic response falls as 1/T, as in Curie's law; for example,
                // susceptibility 300 at T 300 gives M = H.
                magnetization = (susceptibility / T) * H;
                break;

            case MagneticMaterialType.Ferromagnetic:
                if (T < curieTemp)
                {
                    // Strength drops linearly to zero at curieTemp. With the defaults, T 300 gives
                    // alpha ≈ 0.71, and at or above 1043 the magnetization is zero.
                    float alpha = 1f - (T / curieTemp);
                    // ClampMagnitude keeps the direction of H but caps the length at
                    // saturationMagnetization.
                    magnetization = Vector3.ClampMagnitude(susceptibility * alpha * H, saturationMagnetization);
                }
                else magnetization = Vector3.zero;
                break;

            case MagneticMaterialType.Antiferromagnetic:
                magnetization = Vector3.zero;
                break;

            case MagneticMaterialType.Ferrimagnetic:
                if (T < curieTemp)
                {
                    // Uses the same curieTemp falloff as the ferromagnetic case, but the cap is
                    // 70% of saturation.
                    float alpha = 1f - (T / curieTemp);
                    magnetization = Vector3.ClampMagnitude(
                        susceptibility * alpha * H,
                        saturationMagnetization * 0.7f // reduced
                    );
                }
                else magnetization = Vector3.zero;
                break;
        }
    }
}
