/*
 * Remembers the world positions of a set of ferromagnet objects when the scene starts and can put
 * them back on request. Null entries are skipped both when saving and when restoring, so each
 * saved slot stays matched to its transform by index.
 */
using UnityEngine;

public class Sec14MagneticInductionController : MonoBehaviour
{
    public string definition;

    [SerializeField] Transform[] ferroMagnetsTransform;

    Vector3[] ferroMagnetInitialPositions;

    void Start()
    {
        InitializeFerroMagnetPositions();
    }

    void InitializeFerroMagnetPositions()
    {
        // With no transforms assigned the position array stays null, which makes
        // ResetFerroMagnetPositions do nothing.
        if (ferroMagnetsTransform == null || ferroMagnetsTransform.Length == 0)
            return;

        ferroMagnetInitialPositions = new Vector3[ferroMagnetsTransform.Length];

        for (int i = 0; i < ferroMagnetsTransform.Length; i++)
        {
            if (ferroMagnetsTransform[i] != null)
                ferroMagnetInitialPositions[i] = ferroMagnetsTransform[i].position;
        }
    }

    public void ResetFerroMagnetPositions()
    {
        if (ferroMagnetInitialPositions == null)
            return;

        // Restores world positions, not local ones, so a moved parent does not change where the
        // magnets return to.
        for (int i = 0; i < ferroMagnetsTransform.Length; i++)
        {
            if (ferroMagnetsTransform[i] != null)
                ferroMagnetsTransform[i].position = ferroMagnetInitialPositions[i];
        }
    }
}
