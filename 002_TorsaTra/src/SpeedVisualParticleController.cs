/*
 * Listens to the static speed events of the time-dilation, length-contraction and
 * relativistic-mass controllers, and turns each new speed fraction into a particle emission rate
 * and a booster length. It subscribes in Start and unsubscribes in OnDestroy, because the static
 * events would otherwise keep calling a destroyed object.
 */
using UnityEngine;

public class SpeedVisualParticleController : MonoBehaviour
{
    [SerializeField] private ParticleSystem _particleSystem;
    private ParticleSystem.EmissionModule particleSystemEmissionType;
    [SerializeField] private Transform[] _boosters;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        if (_particleSystem == null)
        {
            _particleSystem = GetComponent<ParticleSystem>();
        }
        // The emission module is a struct handle, so writes made through any copy of it still
        // reach the particle system.
        particleSystemEmissionType = _particleSystem.emission;


        // Subscribe to time computation events 
        TimeDialationController.OnSpeedChanged += EMC_OnSpeedChanged;
        LengthContractionController.OnSpeedChanged += EMC_OnSpeedChanged;
        RelativisticMassController.OnSpeedChanged += EMC_OnSpeedChanged;
    }

    private void EMC_OnSpeedChanged(float emissionRate)
    {
        // map speed to emission rate and booster size
        float newEmissionRae = Mathf.Lerp(0f, 250f, Mathf.InverseLerp(0f, 0.99f, emissionRate));
        float newScaleFactor = Mathf.Lerp(.015f, .35f, Mathf.InverseLerp(0f, 0.99f, emissionRate));

        ScaleBoosters(newScaleFactor);
        EmissionController(newEmissionRae);
        
    }

    void EmissionController(float emissionRate)
    {
        var rate = particleSystemEmissionType;
        rate.rateOverTime = emissionRate;
    }

    void ScaleBoosters(float boostVal)
    {
        foreach (Transform booster in _boosters)
        {
            // Only the Y scale changes; X and Z are kept as they are.
            booster.transform.localScale = new Vector3(booster.transform.localScale.x, boostVal, booster.transform.localScale.z);
        }
    }

    private void OnDestroy()
    {
        // Unsubscribe to time computation events 
        TimeDialationController.OnSpeedChanged -= EMC_OnSpeedChanged;
        LengthContractionController.OnSpeedChanged -= EMC_OnSpeedChanged;
        RelativisticMassController.OnSpeedChanged -= EMC_OnSpeedChanged;
    }

}
