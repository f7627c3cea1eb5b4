/*
 * Exposes the serialized matter-wave controller read-only and lets callers wipe the assigned
 * trail's drawn path through ClearTrail.
 */
using UnityEngine;

public class Sec15DeBroglieWaveController : MonoBehaviour
{
    public string definition;
    [SerializeField] MatterWaveController matterWaveController;
    public TrailRenderer trail;
    public MatterWaveController MatterWaveController => matterWaveController;

    public void ClearTrail()
    {
        trail.Clear();
    }
}
