/*
 * Drives a wave-intensity demo in which one slider value does different work depending on the
 * current state. It can change wave B's amplitude or frequency, the speaker's size, the listener's
 * or resonant object's position, or the air particle emission rate, and it sets the audio volume
 * to match. The state's integer value indexes both definitions and subSection. StartStopSimulation
 * pauses or resumes the audio and both wave speeds, and SetVelocityDirection swaps the two
 * particle systems.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using static WaveIntensityController;

public class WaveIntensityController : MonoBehaviour
{
    [SerializeField] private SuperPositionofWaves superPositionofWaves;
    #region Definitions
    [TextArea]
    public string[] definitions;
    [SerializeField] private List<GameObject> subSection;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private Transform speakerTransform;
    [SerializeField] private Transform listenerTransform;
    [SerializeField] private Transform resonantObjTransform;
    [SerializeField] private Transform waveRenderar;
    [SerializeField] private Transform resonanceColumn;
    #endregion
    public WaveIntensityStates waveIntensityStates;
    [SerializeField] private ParticleSystem airParticle;
    [SerializeField] private ParticleSystem opoAirParticle;

    /// <summary>
    /// Reference distances for the two distance-falloff formulas; at or below each one, the volume
    /// clamps to full.
    /// </summary>
    private float referenceDistance = 7.35f;
    private float referenceDistanceR = 0.245f;


    #region Functions
    public string GetCurrentDefinitionSetCurrentState(WaveIntensityStates index)
    {
        waveIntensityStates = index;
        // The enum value indexes definitions directly, so the array order must follow
        // WaveIntensityStates.
        return definitions[(int)index];
    }
    public SuperPositionofWaves SuperPositionofWaves
    {
        get { return superPositionofWaves; }
    }

    public Transform WaveRenderar
    {
        get { return waveRenderar; }
    }
    public ParticleSystem ParticleSystem
    {
        get { return airParticle; }
    }
    public AudioSource AudioSource
    {
        get { return audioSource; }
    }
    public Transform ResonanceColumn
    {
        get { return resonanceColumn; }
    }

    public void SetCurrentSubSection(WaveIntensityStates currentStates)
    {
        foreach (var item in subSection)
        {
            item.SetActive(false);
        }
        waveIntensityStates = currentStates;
        subSection[(int)currentStates].SetActive(true);
    }

    public void SetVariableSliderValueAction(float value)
    {
        float clampValue = Mathf.Clamp01(value);
        // Audio stops first and is restarted inside each case, so a state without a case leaves
        // the sound off after a slider move.
        audioSource.Stop();

        switch (waveIntensityStates)
        {
            case WaveIntensityStates.SourceAmplitude:
                {
                    audioSource.Play();
                    // The amplitude takes the raw value while the volume uses the clamped value
                    // squared; a slider value of 0.5 gives volume 0.25.
                    this.SuperPositionofWaves.waveB.amplitude = value;
                    audioSource.volume = clampValue * clampValue;
                    break;
                }
            case WaveIntensityStates.SourceSize:
                {
                    audioSource.Play();
                    // Slider 0 gives scale 0.8, slider 0.5 gives 1.0 and slider 1 gives 1.2.
                    float scale = Mathf.Lerp(0.8f, 1.2f, clampValue);
                    speakerTransform.localScale = new Vector3(scale, scale, scale);
                    audioSource.volume = clampValue;
                    break;
                }
            case WaveIntensityStates.SourceListenerDistance:
                {
                    audioSource.Play();
                    float positionX = Mathf.Lerp(3.28f, 5.28f, clampValue);

                    listenerTransform.localPosition = new Vector3(positionX, listenerTransform.localPosition.y, listenerTransform.localPosition.z);

                    float distance = Vector3.Distance(speakerTransform.position, listenerTransform.position);
                    // The 0.01 floor prevents division by zero when the speaker and listener
                    // coincide.
                    distance = Mathf.Max(distance, 0.01f);
                    // Volume is (ref/d)^6, capped at 1; any distance up to 7.35 plays at full
                    // volume, and d = 14.7 gives 0.5^6 ≈ 0.016.
                    float normVolume = Mathf.Clamp01(Mathf.Pow((referenceDistance * referenceDistance) / (distance * distance), 3));
                    audioSource.volume = normVolume;
                    break;
                }
            case WaveIntensityStates.SourceFrequency:
                {
                    audioSource.Play();
                    // The raw slider value becomes wave B's frequency, while the volume uses the
                    // clamped value squared.
                    this.SuperPositionofWaves.SetFrequencyB(value);
                    audioSource.volume = clampValue * clampValue;
                    break;
                }
            case WaveIntensityStates.MediumDensity:
                {
                    audioSource.Play();
                    var emi = airParticle.emission;
                    // Emission scales linearly up to 10 particles per second at slider 1.
                    emi.rateOverTime = clampValue * 10;
                    audioSource.volume = clampValue;
                    break;
                }

            case WaveIntensityStates.PreResonantObject:
                {
                    audioSource.Play();
                    
                    float positionX = Mathf.Lerp(-4.18f, -1f, clampValue);

                    resonantObjTransform.localPosition = new Vector3(positionX, resonantObjTransform.localPosition.y, resonantObjTransform.localPosition.z);

                    float distance = Mathf.Max(Vector3.Distance(speakerTransform.position, resonantObjTransform.position), 0.01f);
                    // Volume is (ref/d)^1.6, capped at 1; with ref 0.245, d = 0.49 gives 0.5^1.6 ≈
                    // 0.33.
                    float normVolume = Mathf.Clamp01(Mathf.Pow((referenceDistanceR * referenceDistanceR) / (distance * distance), 0.8f));
                    audioSource.volume = normVolume;
                    break;
                }
        }
    }


    public void StartStopSimulation(bool setStop)
    {
        if (setStop)
        {
            audioSource.Stop();
            superPositionofWaves.SetWaveSpeedB(0);
            superPositionofWaves.SetWaveSpeedR(0);
        }
        else
        {
            audioSource.Play();
            // Resuming always sets both speeds to 1, whatever they were before the stop.
            superPositionofWaves.SetWaveSpeedB(1);
            superPositionofWaves.SetWaveSpeedR(1);
        }
    }

    public void SetVelocityDirection(bool value)
    {
        this.opoAirParticle.gameObject.SetActive(value);
        this.airParticle.gameObject.SetActive(!value);
        // True shows the opposite-direction particles at volume 0.25; false shows the normal ones
        // at full volume.
        this.audioSource.volume = (value? 0.25f: 1f);
    }
    #endregion
}
