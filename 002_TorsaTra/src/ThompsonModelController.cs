/*
 * Runs an alpha-scattering simulation. A fixed pool of AlphaParticle objects is created on enable,
 * and while emission is on, particles are launched one at a time from random points along a bottom
 * line, at a rate and speed set by the energy slider. Buttons start and stop emission with an
 * animated beam bar, pause and single-step by changing Time.timeScale, and reset everything to the
 * slider minimum. The traces toggle forwards to each particle's trail rendering.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ThompsonModelController : MonoBehaviour
{
    [SerializeField] float xRangeInit = 5;
    [SerializeField] float yRange = 5;
    [SerializeField] bool initAlphaParticles;
    /// <summary>
    /// Holds every particle this controller launches; nothing is added after OnEnable, so at most
    /// initParticleCount are in flight.
    /// </summary>
    List<GameObject> alphaParticlesPool = new List<GameObject>();
    [SerializeField] bool showTraces;
    [SerializeField] GameObject alphaParticlePrefab;
    [SerializeField] int initParticleCount = 15;
    [SerializeField] float initInterval = 0.5f;
    /// <summary>
    /// Scaled seconds since the last launch.
    /// </summary>
    float time;
    AlphaParticle currentAlphaParticle;

    [Range(5f, 10f)]
    [SerializeField] float energy = 5;
    [SerializeField] Slider energySlider;
    [SerializeField] Toggle tracesToggle;
    [SerializeField] Image beamImage;
    [SerializeField] float beamAnimationSpeed = 0.02f;
    [SerializeField] Image pauseImage;
    [SerializeField] Image resumeImage;
    [SerializeField] Button stepButton;
    bool paused;
    [SerializeField] float stepDelay = 0.2f;

    void OnEnable()
    {
        // Instances are created unparented and inactive, and each enable adds a fresh set to the
        // list.
        for (int i = 0; i < initParticleCount; i++)
        {
            var obj = GameObject.Instantiate(alphaParticlePrefab);
            obj.SetActive(false);
            alphaParticlesPool.Add(obj);
        }
        energySlider.onValueChanged.AddListener(OnEnergyValueChanged);
        tracesToggle.onValueChanged.AddListener(OnTracesToggled);
        // Stepping is only used while paused, so the button starts disabled.
        stepButton.enabled = false;
    }

    void OnDisable()
    {
        // Only the list is emptied; the next OnEnable builds new instances.
        alphaParticlesPool.Clear();
        energySlider.onValueChanged.RemoveListener(OnEnergyValueChanged);
        tracesToggle.onValueChanged.RemoveListener(OnTracesToggled);
    }

    void OnTracesToggled(bool showTraces)
    {
        ShowTraces(showTraces);
    }

    void OnEnergyValueChanged(float newValue)
    {
        energy = newValue; // Update energy based on slider value

        // Update speed of all particles in the pool based on the new energy value
        foreach (var obj in alphaParticlesPool)
        {
            var alphaParticle = obj.GetComponent<AlphaParticle>();
            // Every particle is hidden so none keeps flying at the old speed; later launches use
            // the new energy.
            obj.SetActive(false);
            alphaParticle.UpdateSpeed(newValue); // Update speed using the new energy value
        }
    }

    void Update()
    {
        if (initAlphaParticles)
        {
            time += Time.deltaTime;
            // Higher energy shortens the interval: at 5 a particle launches every 0.1 s, at 10
            // every 0.05 s. Because time uses scaled deltaTime, launches stop while paused.
            if (time >= initInterval / energy)
            {
                time = 0;
                InitAnAlphaParticle();
            }
        }
    }

    void InitAnAlphaParticle()
    {
        // Takes the first inactive particle. When all are active, nothing launches on this tick,
        // and the timer has already been reset.
        foreach (var obj in alphaParticlesPool)
        {
            if (!obj.activeInHierarchy)
            {
                currentAlphaParticle = obj.GetComponent<AlphaParticle>();
                currentAlphaParticle.gameObject.SetActive(true);
                currentAlphaParticle.SetPosition(GetRandomInitPosition());
                // Particles vanish 0.5 above yRange, at 5.5 by default, after starting at y -6.
                currentAlphaParticle.SetVanishY(yRange + 0.5f);
                currentAlphaParticle.UpdateSpeed(energy); // Use current energy value
                currentAlphaParticle.Launch();
                break;
            }
        }
    }

    Vector3 GetRandomInitPosition()
    {
        // Float Range includes both ends, so x lies anywhere in ±xRangeInit; y and z are fixed
        // start coordinates.
        return new Vector3(UnityEngine.Random.Range(-xRangeInit, xRangeInit), -6, -0.5f);
    }

    void ShowTraces(bool traces)
    {
        foreach (var obj in alphaParticlesPool)
        {
            AlphaParticle alphaParticle = obj.GetComponent<AlphaParticle>();
            if (alphaParticle != null)
            {
                alphaParticle.ToggleTrailRendering(traces);
            }
        }
    }

    public void StartSimulation()
    {
        // One button both starts and stops emission.
        initAlphaParticles = !initAlphaParticles;
        if (initAlphaParticles == true)
        {
            StartCoroutine(AnimateBeamOn());
        }
        else
        {
            // Stopping while paused first restores normal time and the pause icon, so the beam-off
            // animation is not frozen.
            if (paused)
            {
                paused = false;
                Time.timeScale = 1;
                stepButton.enabled = false;
                resumeImage.gameObject.SetActive(false);
                pauseImage.gameObject.SetActive(true);
            }
            StartCoroutine(AnimateBeamOff());
        }
    }

    /// <summary>
    /// Lowers fill by 0.01 every beamAnimationSpeed scaled seconds, about 100 steps or 2 s at the
    /// default 0.02. WaitForSeconds uses scaled time, so the animation stalls while Time.timeScale
    /// is 0.
    /// </summary>
    IEnumerator AnimateBeamOff()
    {
        float fill = 1f;
        while (fill >= 0)
        {
            beamImage.fillAmount = fill;
            yield return new WaitForSeconds(beamAnimationSpeed);
            fill -= 0.01f;
        }
    }

    /// <summary>
    /// Mirror of AnimateBeamOff, filling from 0 up to 1 in the same steps.
    /// </summary>
    IEnumerator AnimateBeamOn()
    {
        float fill = 0f;
        while (fill <= 1)
        {
            beamImage.fillAmount = fill;
            yield return new WaitForSeconds(beamAnimationSpeed);
            fill += 0.01f;
        }
    }

    public void PauseOrResumeSimulation()
    {
        // paused flips on every call, even when emission is off, but the time scale and icons
        // change only while emission is on.
        paused = !paused;
        if (initAlphaParticles)
        {
            if (paused)
            {
                Time.timeScale = 0;
                stepButton.enabled = true;
                pauseImage.gameObject.SetActive(false);
                resumeImage.gameObject.SetActive(true);
            }
            else
            {
                Time.timeScale = 1;
                stepButton.enabled = false;
                resumeImage.gameObject.SetActive(false);
                pauseImage.gameObject.SetActive(true);
            }
        }

    }

    public void StepSimulation()
    {
        StartCoroutine(MoveOneStepForward());
    }

    /// <summary>
    /// Lets time run for stepDelay scaled seconds, 0.2 by default, then freezes it again.
    /// </summary>
    IEnumerator MoveOneStepForward()
    {
        Time.timeScale = 1;
        yield return new WaitForSeconds(stepDelay);
        Time.timeScale = 0;
    }

    public void ResetSimulation()
    {
        initAlphaParticles = false;
        foreach (var obj in alphaParticlesPool)
        {
            obj.SetActive(false);
        }
        // Setting the slider value and the toggle state fires their listeners when the values
        // change, so particle speeds and trails are also reset through OnEnergyValueChanged and
        // OnTracesToggled.
        energySlider.value = energySlider.minValue;
        energy = energySlider.minValue;
        tracesToggle.isOn = false;
        beamImage.fillAmount = 0;
        stepButton.enabled = false;
        resumeImage.gameObject.SetActive(false);
        pauseImage.gameObject.SetActive(true);
        // Time is restored last, which matters when reset is pressed while paused.
        Time.timeScale = 1;
    }
}
