/*
 * Stores two definition texts and exposes the assigned CircularWaveController to callers
 * read-only.
 */
using UnityEngine;

public class Sec4WaveandWavefrontController : MonoBehaviour
{

    [SerializeField]
    private CircularWaveController circularWaveController;
    public CircularWaveController CircularWaveController => circularWaveController;


    public string definition;
    public string definitionWaveFront;
}
