/*
 * Snaps two groups of dipole transforms, with no smoothing, to the summed external field from
 * MagneticFieldManager: one group along the field and the other against it.
 */
using UnityEngine;

public class DipolePairGridVisualizer : MonoBehaviour
{
    public Transform[] upDipoles;      // dipoles that align with B
    public Transform[] downDipoles;    // opposite dipoles

    void LateUpdate()
    {
        // Get external field
        Vector3 B = MagneticFieldManager.Instance.GetFieldAt(transform.position);

        // A near-zero field leaves every dipole at its previous rotation.
        if (B.sqrMagnitude < 1e-5f) 
            return;

        Quaternion upRot   = Quaternion.LookRotation(B);
        Quaternion downRot = Quaternion.LookRotation(-B);

        foreach (var d in upDipoles)
            d.rotation = upRot;

        foreach (var d in downDipoles)
            d.rotation = downRot;
    }
}
