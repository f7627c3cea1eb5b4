/*
 * Turns and scales a set of arrow transforms each LateUpdate to show the dipoles of a
 * MagneticMaterialResponse in the field of that component's bar magnet. The direction comes from
 * the field at this object, flipped by the material type's sign, and the length follows the
 * response's 0–1 Magnetization.
 */
using UnityEngine;

public class DipoleArrowVisualizer : MonoBehaviour
{
    [Header("Arrow Visuals")]
    [SerializeField] private float maxArrowScale = 1.2f;
    [SerializeField] private float minArrowScale = 0.4f;
    [SerializeField] private float rotationSpeed = 8f;

    [SerializeField] private MagneticMaterialResponse material;
    [SerializeField] private Transform[] arrows;

    private void LateUpdate()
    {
        if (!material || !material.magnet)
            return;

        Vector3 field = material.magnet.GetField(transform.position);
        // Skips near-zero fields, which have no usable direction for LookRotation.
        if (field.sqrMagnitude < 0.001f)
            return;

        Vector3 fieldDir = field.normalized;

        float directionSign = GetDirectionSign(material.materialType);
        float magnitude = GetStrength(material.materialType);

        // A sign of -1 (diamagnetic) points the arrows against the field; the other listed types
        // follow it.
        Vector3 dipoleDir = fieldDir * directionSign;

        Quaternion targetRot = Quaternion.LookRotation(dipoleDir);

        foreach (var t in arrows)
        {
            // The Slerp factor deltaTime × rotationSpeed gives an exponential approach, about 13%
            // of the remaining angle per frame at 60 fps.
            t.rotation = Quaternion.Slerp(
                t.rotation,
                targetRot,
                Time.deltaTime * rotationSpeed
            );

            float M01 = material.Magnetization;
            // Magnetization stays in 0–1, so a value of 0.5 targets a scale of 0.8 with the
            // default limits.
            float targetScale = Mathf.Lerp(minArrowScale, maxArrowScale, M01);

            t.localScale = Vector3.Lerp(
                t.localScale,
                Vector3.one * targetScale,
                Time.deltaTime * 5f
            );
        }
    }



    private float GetStrength(SimpleMagneticType type)
    {
        return type switch
        {
            SimpleMagneticType.Diamagnetic => 0.3f,
            SimpleMagneticType.Paramagnetic => 0.4f,
            SimpleMagneticType.Ferromagnetic => 1f,
            SimpleMagneticType.Ferrimagnetic => 0.6f,
            _ => 0f
        };
    }
    
    private float GetDirectionSign(SimpleMagneticType type)
    {
        return type switch
        {
            SimpleMagneticType.Diamagnetic    => -1f,  // Opposite
            SimpleMagneticType.Paramagnetic   => +1f,  // Aligned (weak)
            SimpleMagneticType.Ferromagnetic  => +1f,  // Aligned (strong)
            SimpleMagneticType.Ferrimagnetic  => +1f,  // Mostly aligned
            _ => 0f
        };
    }
}
