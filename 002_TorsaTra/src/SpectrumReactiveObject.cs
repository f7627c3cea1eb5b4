/*
 * Inspector data only: a band plus objects, lights and particles tied to it.
 */
using UnityEngine;

public class SpectrumReactiveObject : MonoBehaviour
{
    public SpectrumControllerRE.SpectrumBand reactiveBand;
    public GameObject[] activateObjects;
    public Light[] activateLights;
    public ParticleSystem[] activateParticles;
}
