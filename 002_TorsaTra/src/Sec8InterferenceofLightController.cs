/*
 * Exposes the assigned WaveInterferenceController, holds definition texts and places the two
 * source emitters.
 */
using UnityEngine;

public class Sec8InterferenceofLightController : MonoBehaviour
{

    [SerializeField]
    private WaveInterferenceController waveInterferenceController;
    public WaveInterferenceController WaveInterferenceController => waveInterferenceController;

    [SerializeField]
    private Transform[] emitters;

    public string sourceDef;

    public string interfDef;
    public string consInterfDef; //constructive interference definition
    public string desInterfDef; //destructive interference definition

    /// <summary>
    /// Puts the first two emitters at y = val and y = -val in world space, so their spacing is
    /// 2·val: 0.3 gives 0.6.
    /// </summary>
    public void SetEmittersDistance(float val)
    {
        emitters[0].transform.position = new Vector3(-0.5f, val, 1.38f);
        emitters[1].transform.position = new Vector3(-0.5f, -val, 1.38f);
    }
}
