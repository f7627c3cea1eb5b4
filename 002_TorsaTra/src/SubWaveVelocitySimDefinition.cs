/*
 * Exposes a serialized SuperPositionofWaves reference through a public property and through
 * ISuperPositionofWavesHandler, which WaveAndEnergyController uses to change its wave speeds.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class SubWaveVelocitySimDefinition : MonoBehaviour, ISuperPositionofWavesHandler
{
    [SerializeField] private SuperPositionofWaves superPositionofWaves;
    SuperPositionofWaves ISuperPositionofWavesHandler.SuperPositionofWaves { get { return superPositionofWaves; } }
    public SuperPositionofWaves SuperPositionofWaves { get { return superPositionofWaves; } }
}
