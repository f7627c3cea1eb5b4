/*
 * Draws a kinetic-energy histogram for heavy particles, light particles and their sum, refreshed
 * on a timer. OnEnable collects the GraphBar components and starts a coroutine. On each interval
 * the coroutine asks GasProperties to recompute per-bin energies and then rescales every bar. Two
 * world buttons toggle the heavy and light series, and the total series appears only while both
 * are on. Bar i reads energy entry i from each list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Contains histogram logic
/// </summary>
public class KineticEnergyGraphController : MonoBehaviour
{
    /// <summary>
    /// Found when the component is enabled, so a GasProperties must already exist in the scene.
    /// </summary>
    private GasProperties gasProperties;

    public GameObject[] totalBars;
    public GameObject[] heavyParticleBars;
    public GameObject[] lightParticleBars;

    /// <summary>
    /// Energies are divided by this before clamping to 0–1; with 100, an energy of 40 draws a bar
    /// at 0.4 height.
    /// </summary>
    public float heightScaleFactor = 100;

    private List<GraphBar> totalGraphBars = new List<GraphBar>();
    private List<GraphBar> heavyParticleGraphBars = new List<GraphBar>();
    private List<GraphBar> lightParticleGraphBars = new List<GraphBar>();

    public float updateDelay = 1f;

    public bool showHeavyParticlesHistogram = false;
    public bool showLightParticlesHistogram = false;

    public WorldIconButton heavyParticleKEShowButton;
    public WorldIconButton lightParticleKEShowButton;

    private void OnEnable()
    {
        gasProperties = FindFirstObjectByType<GasProperties>();

        // Lists are filled in array order, so list index i matches bar object i.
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

        StartCoroutine(UpdateKineticEnergy());
    }

    private void Start()
    {
        // Each click flips its series, and the coroutine reads the new flag on its next pass.
        heavyParticleKEShowButton.OnClick += () => showHeavyParticlesHistogram = !showHeavyParticlesHistogram;
        lightParticleKEShowButton.OnClick += () => showLightParticlesHistogram = !showLightParticlesHistogram;
    }

    IEnumerator UpdateKineticEnergy()
    {
        while (true)
        {
            // WaitForSeconds runs on scaled time, so while Time.timeScale is 0 the graph stops
            // refreshing.
            yield return new WaitForSeconds(updateDelay);

            gasProperties.CalculateParticlesKineticEnergy();

            // The loop runs over the total bars, so the heavy and light bar arrays need at least
            // as many entries as totalBars.
            for (int i = 0; i < totalBars.Length; i++)
            {
                // Set height for heavy particles
                if (showHeavyParticlesHistogram)
                {
                    // If there is no energy entry at i, or the read throws, the bar is drawn at
                    // zero and the coroutine keeps running.
                    try
                    {
                        heavyParticleGraphBars[i].SetHeight(gasProperties.heavyGasKEs[i] / heightScaleFactor);
                    }
                    catch (Exception)
                    {
                        heavyParticleGraphBars[i].SetHeight(0);
                    }
                }
                else
                {
                    heavyParticleGraphBars[i].SetHeight(0f);
                }

                // Set height for light particles
                if (showLightParticlesHistogram)
                {
                    try
                    {
                        lightParticleGraphBars[i].SetHeight(gasProperties.lightGasKEs[i] / heightScaleFactor);
                    }
                    catch (Exception)
                    {
                        lightParticleGraphBars[i].SetHeight(0);
                    }
                }
                else
                {
                    lightParticleGraphBars[i].SetHeight(0f);
                }

                // Set height for total
                if (showHeavyParticlesHistogram && showLightParticlesHistogram)
                {
                    // A missing heavy or light entry counts as zero; heavy 30 and light 50 with
                    // factor 100 give 0.8, and a sum of 150 clamps to a full bar.
                    float heavy = 0f;
                    float light = 0f;
                    try
                    {
                        heavy = gasProperties.heavyGasKEs[i];
                    }
                    catch (Exception)
                    {
                        // invalid index
                    }

                    try
                    {
                        light = gasProperties.lightGasKEs[i];
                    }
                    catch (Exception)
                    {
                        // invalid index
                    }
                    
                    totalGraphBars[i].SetHeight((heavy + light) / heightScaleFactor);
                }
                else
                {
                    totalGraphBars[i].SetHeight(0f);
                }

            }
        }
    }

    /// <summary>
    /// Sets every collected bar to zero height.
    /// </summary>
    public void ResetGraph()
    {
        foreach (var bar in heavyParticleGraphBars)
        {
            bar.SetHeight(0f);
        }

        foreach (var bar in lightParticleGraphBars)
        {
            bar.SetHeight(0f);
        }

        foreach (var bar in totalGraphBars)
        {
            bar.SetHeight(0f);
        }
    }
}
