/*
 * Each LateUpdate, eases every dipole transform toward the direction of a MagneticMaterial's
 * magnetization vector.
 */
using UnityEngine;

public class DipoleGridVisualizer : MonoBehaviour
{
    public MagneticMaterial material;
    public Transform[] dipoles;
    public float rotationSpeed = 6f;

    void LateUpdate()
    {
        Vector3 M = material.magnetization;

        // Below this size the vector has no usable direction, so the dipoles keep their last
        // rotation.
        if (M.sqrMagnitude < 1e-5f)
            return;

        Quaternion targetRot = Quaternion.LookRotation(M);

        foreach (var d in dipoles)
        {
            d.rotation = Quaternion.Slerp(
                d.rotation,
                targetRot,
                Time.deltaTime * rotationSpeed
            );
        }
    }
}
