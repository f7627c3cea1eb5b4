/*
 * Snaps two arrow groups to face along and against the bar magnet's field at this object, showing
 * paired opposing dipoles.
 */
using UnityEngine;

public class DipolePairVisualizer : MonoBehaviour
{
    [SerializeField] private MagneticMaterialResponse material;
    [SerializeField] private Transform[] upArrows;
    [SerializeField] private Transform[] downArrows;

    private void LateUpdate()
    {
        // Unlike DipoleArrowVisualizer, this has no null guard, so both material and its magnet
        // must be assigned.
        Vector3 field = material.magnet.GetField(transform.position);
        if (field.sqrMagnitude < 0.001f) return;

        Vector3 fieldDir = field.normalized;

        Quaternion up = Quaternion.LookRotation(fieldDir);
        Quaternion down = Quaternion.LookRotation(-fieldDir);

        foreach (var t in upArrows)
            t.rotation = up;

        foreach (var t in downArrows)
            t.rotation = down;
        
        
        // Only the ferrimagnetic type resizes the arrows, with the opposing set at 60% so it reads
        // as the weaker moment. Other types keep whatever scale the arrows already had.
        if (material.materialType == SimpleMagneticType.Ferrimagnetic)
        {
            foreach (var t in upArrows)
                t.localScale = Vector3.one * 1f;

            foreach (var t in downArrows)
                t.localScale = Vector3.one * 0.6f;
        }
    }
}
