/*
 * Holds the progressive wave renderer, its simulation definition and a definition string, and
 * exposes the first two through read-only properties.
 */
using UnityEngine;

public class ProgressiveWaveController : MonoBehaviour
{
    [SerializeField] private ProgressiveWaveRenderar progressiveWaveRenderar;
    [SerializeField] private ProgressiveWaveSimDefinition progressiveWaveSimDefinition;
    [Space]
    public string progressiveWaveDefinition;

    public ProgressiveWaveRenderar ProgressiveWaveRenderar
    {
        get { return progressiveWaveRenderar; }
    }

    public ProgressiveWaveSimDefinition ProgressiveWaveSimDefinition
    {
        get { return progressiveWaveSimDefinition; }
    }
}
