/*
 * Draws speed histograms for heavy and light gas particles, plus bars showing their sum. OnEnable
 * finds the scene's GasProperties, caches the GraphBar on every bar object, zeroes all bars and
 * starts UpdateSpeed. Every updateDelay seconds, UpdateSpeed asks GasProperties to recompute
 * speeds and rescales each bar. The two world buttons wired up in Start toggle the heavy and light
 * bars, while the total bars show in every case.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpeedGraphController : MonoBehaviour
{
    GasProperties gasProperties;

    public GameObject[] totalBars;
    public GameObject[] heavyParticleBars;
    public GameObject[] lightParticleBars;

    /// <summary>
    /// Flipped by the buttons; while a flag is false, its bars are held at height 0.
    /// </summary>
    public bool showHeavyParticlesHistogram = false;
    public bool showLightParticlesHistogram = false;

    /// <summary>
    /// Each speed is divided by this value to get a bar height, so a speed of 150 becomes 1.5.
    /// </summary>
    public float heightScaleFactor = 100;

    List<GraphBar> totalGraphBars = new List<GraphBar>();
    List<GraphBar> heavyParticleGraphBars = new List<GraphBar>();
    List<GraphBar> lightParticleGraphBars = new List<GraphBar>();

    public float updateDelay = 1;

    public WorldIconButton heavyParticleSpeedShowButton;
    public WorldIconButton lightParticleSpeedShowButton;

    void OnEnable()
    {
        gasProperties = FindFirstObjectByType<GasProperties>();

        for (int i = 0; i < heavyParticleBars.Length; i++)
        {
            heavyParticleGraphBars.Add(heavyParticleBars[i].GetComponent<GraphBar>());
        }

        for (int i = 0; i < lightParticleBars.Length; i++)
        {
            lightParticleGraphBars.Add(lightParticleBars[i].GetComponent<GraphBar>());
        }

        for (int i = 0; i < totalBars.Length; i++)
        {
            totalGraphBars.Add(totalBars[i].GetComponent<GraphBar>());
        }

        ResetGraph();

        StartCoroutine(UpdateSpeed());
    }

    void Start()
    {
        heavyParticleSpeedShowButton.OnClick += () => showHeavyParticlesHistogram = !showHeavyParticlesHistogram;
        lightParticleSpeedShowButton.OnClick += () => showLightParticlesHistogram = !showLightParticlesHistogram;
    }

    /// <summary>
    /// The loop count comes from totalBars, so heavyParticleBars and lightParticleBars need at
    /// least as many entries. Those lists are also indexed inside the catch and else branches, and
    /// an exception there ends the coroutine.
    /// </summary>
    IEnumerator UpdateSpeed()
    {
        while (true)
        {
            yield return new WaitForSeconds(updateDelay);

            gasProperties.CalculateParticlesSpeed();

            for (int i = 0; i < totalBars.Length; i++)
            {
                if (showHeavyParticlesHistogram)
                {
                    // A speed array that is too short or missing lands in the catch, which drops
                    // the bar to 0 instead of stopping the loop.
                    try
                    {
                        heavyParticleGraphBars[i].SetHeight(gasProperties.heavyGasSpeeds[i] / heightScaleFactor);
                    }
                    catch (System.Exception)
                    {
                        heavyParticleGraphBars[i].SetHeight(0);
                    }
                }
                else
                {
                    heavyParticleGraphBars[i].SetHeight(0);
                }

                if (showLightParticlesHistogram)
                {
                    try
                    {
                        lightParticleGraphBars[i].SetHeight(gasProperties.lightGasSpeeds[i] / heightScaleFactor);
                    }
                    catch (System.Exception)
                    {
                        lightParticleGraphBars[i].SetHeight(0);
                    }
                }
                else
                {
                    lightParticleGraphBars[i].SetHeight(0);
                }



                // The total ignores the toggles, and a speed that cannot be read counts as 0. For
                // example, a heavy speed of 150 with a missing light speed and a factor of 100
                // gives a height of 1.5.
                float totalGasSpeed = 0;
                float lightGasSpeed = 0;
                float heavyGasSpeed = 0;

                try
                {
                    heavyGasSpeed = (gasProperties.heavyGasSpeeds[i]);
                }
                catch (System.Exception) { }

                try
                {
                    lightGasSpeed = (gasProperties.lightGasSpeeds[i]);
                }
                catch (System.Exception) { }

                totalGasSpeed = (heavyGasSpeed + lightGasSpeed);

                totalGraphBars[i].SetHeight(totalGasSpeed / heightScaleFactor);
            }
        }
    }

    /// <summary>
    /// Zeroes every bar cached so far; bars not yet collected in OnEnable are left untouched.
    /// </summary>
    public void ResetGraph()
    {
        foreach (GraphBar bar in heavyParticleGraphBars)
        {
            bar.SetHeight(0);
        }
        foreach (GraphBar bar in lightParticleGraphBars)
        {
            bar.SetHeight(0);
        }
        foreach (GraphBar bar in totalGraphBars)
        {
            bar.SetHeight(0);
        }
    }
}
