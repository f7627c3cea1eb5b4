/*
 * Stores definition text and exposes the assigned WaveView read-only.
 */
using UnityEngine;

public class Sec3ElectromagneticSpectrumController : MonoBehaviour
{

    [SerializeField]
    private WaveView waveView;
    public WaveView WaveView => waveView;

    public string definition;

}
