/*
 * Switches the X-ray scene on or off by activating or deactivating every assigned particle
 * system's GameObject, then fading the anode glow in or out through AnodeImpactGlow.TurnOn or
 * TurnOff.
 */
using UnityEngine;

public class Sec13XRayRadiationController : MonoBehaviour
{
    public string definition;
    [SerializeField] private ParticleSystem[] particleSystems;
    [SerializeField] AnodeImpactGlow anodeImpactGlow;

    public void SetParticleOnOff(bool status)
    {
        foreach (var ps in particleSystems)
        {
            ps.gameObject.SetActive(status);
        }

        if (status)
        {
            anodeImpactGlow.TurnOn();
        }
        else
        {
            anodeImpactGlow.TurnOff();
        }
    }
}
