/*
 * Drives a MetallicSubstance's glow from its fire events. Entering a burner starts a coroutine
 * that periodically raises the emission, and leaving starts one that lowers it. The shared burning
 * flag ends the previous loop at its next check.
 */
using System.Collections;
using UnityEngine;

public class InternalEnergyController : MonoBehaviour
{
    public string definition;
    public MetallicSubstance metallicSubstance;

    public float burningSpeed = 0.2f;
    public float coldSpeed = 0.2f;

    private bool burning;
    public GameObject globalVolume;

    private void OnEnable()
    {
        globalVolume.SetActive(true);
        metallicSubstance.OnFire += OnFire;
    }

    private void OnFire(bool onFire)
    {
        if(onFire)
        {
            burning = true;
            // At the defaults (0.2 s, step 0.1, range 10), the glow reaches full brightness after
            // about 100 ticks, roughly 20 s.
            StartCoroutine(BurnOnFire());
        }
        else
        {
            burning = false;
            StartCoroutine(ColdOnFireExit());
        }
    }

    private IEnumerator BurnOnFire()
    {
        while(burning)
        {
            yield return new WaitForSeconds(burningSpeed);
            metallicSubstance.IncrementEmission();
        }
    }

    private IEnumerator ColdOnFireExit()
    {
        while(!burning && metallicSubstance.currentIntensity >= 0)
        {
            yield return new WaitForSeconds(coldSpeed);
            metallicSubstance.DecrementEmission();
        }
    }
    
    private void OnDisable()
    {
        globalVolume.SetActive(false);
        metallicSubstance.OnFire -= OnFire;
    }
}
