/*
 * Holds two Inspector-set definition strings and exposes the serialized SuperPositionofWaves
 * reference read-only; it has no behaviour of its own.
 */
using UnityEngine;

public class WaveVelocityandWavelengthController : MonoBehaviour
{
    [SerializeField] private SuperPositionofWaves superPositionofWaves;
    [Space]
    public string definitionRule;
    public string definition;

    #region Functions
    public SuperPositionofWaves SuperPositionofWaves
    {
        get { return superPositionofWaves; }
    }
    #endregion
}
