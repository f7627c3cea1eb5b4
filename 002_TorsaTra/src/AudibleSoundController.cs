/*
 * Switches the superposition display between a tuned view (blue wave) and an untuned view (sum
 * wave). While untuned, Update repeatedly ramps the beat audio volume upward over two seconds.
 * StartStopSimulation pauses by saving and zeroing both wave speeds and stopping the sound, and
 * resumes by restoring the saved speeds. A resume with no earlier pause restores speeds of zero.
 * Two pauses in a row save the zeroed speeds.
 */
using UnityEngine;

public class AudibleSoundController : MonoBehaviour
{
    [SerializeField] private SuperPositionofWaves superPositionofWaves;
    [SerializeField] private BeatFormation beatFormation;
    [Space]
    public string tunedDefinition;
    public string unTunedDefinition;
    [SerializeField] private Transform pointTransformPrefab;
    [SerializeField] private Transform blueWave;
    [SerializeField] private Transform sumWave;
    float volume;
    private float startVolume = 0.02f;
    float timer = 0f;
    bool isUntunedOn = false;

    float currentWSR;
    float currentWSB;
    public SuperPositionofWaves SuperPositionofWaves
    {
        get { return superPositionofWaves; }
    }

    public BeatFormation BeatFormation
    {
        get { return beatFormation; }
    }

    /// <summary>
    /// Disabling stops the ramp but keeps timer, so the next untuned ramp resumes partway through.
    /// </summary>
    private void OnDisable()
    {
        isUntunedOn =false;
    }
    private void Update()
    {
        if (isUntunedOn)
        {
            timer += Time.deltaTime;
            // Normalize time to a 0-1 range
            float t = Mathf.Clamp01(timer / 2f);

            // Transition volume from low to high exponentially
            volume = startVolume * Mathf.Pow(1f / startVolume, t);
            this.BeatFormation.SetAudioSourceVolume(volume);

            // Stop the transition at the target
            if (volume >= 1f)
            {
                volume = startVolume;
                timer = 0;
            }
        }
    }
    public void StartStopSimulation(bool setStop)
    {
        if(setStop)
        {
            // The speeds are saved before being zeroed so that the resume branch can restore them.
            currentWSR = superPositionofWaves.GetWaveSpeedR();
            currentWSB = superPositionofWaves.GetWaveSpeedB();
            beatFormation.StopSound();
            superPositionofWaves.SetWaveSpeedB(0);
            superPositionofWaves.SetWaveSpeedR(0);           
        }
        else
        {
           
            beatFormation.PlaySound();
            superPositionofWaves.SetWaveSpeedB(currentWSB);
            superPositionofWaves.SetWaveSpeedR(currentWSR);
        }
    }
    public void SetWaveForTuned()
    {
        blueWave.gameObject.SetActive(true);
        sumWave.gameObject.SetActive(false);
        isUntunedOn = false;
        timer = 0f;
        // Leaving untuned mode cancels any ramp in progress and returns the source to full volume.
        this.BeatFormation.SetAudioSourceVolume(1f);
    }
    public void SetWaveForUnTuned()
    {
        sumWave.gameObject.SetActive(true);
        blueWave.gameObject.SetActive(false);       
        // timer is not reset here, so the ramp continues from wherever it stopped.
        isUntunedOn = true;
    }

}
