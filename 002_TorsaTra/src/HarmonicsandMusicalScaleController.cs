/*
 * Drives three views of the harmonics demo using two BeatFormation sources. Tuned shows the blue
 * wave at full volume. Untuned shows the red wave and, each frame, ramps the tuned source's volume
 * in a repeating two-second swell. Complex shows both waves and activates the untuned source's
 * GameObject. StartStopSimulation pauses or resumes both sources together with the superposition's
 * wave speeds, saving the speeds on pause and restoring them on resume. A resume with no earlier
 * pause restores speeds of zero.
 */
using UnityEngine;

public class HarmonicsandMusicalScaleController : MonoBehaviour
{
    [SerializeField] private SuperPositionofWaves superPositionofWaves;
    [SerializeField] private BeatFormation beatFormationTuned;
    [SerializeField] private BeatFormation beatFormationUnTuned;
    [Space]
    public string tunedDefinition;
    public string unTunedDefinition;
    public string unTunedSubDefinition;
    public string unTunedEighthSubDefinition;
    [SerializeField] private Transform pointTransformPrefab;
    [SerializeField] private Transform blueWave;
    [SerializeField] private Transform redWave;
    float currentWSR;
    float currentWSB;

    float volume;
    private float startVolume = 0.02f;
    float timer = 0f;
    bool isUntunedOn = false;

    public SuperPositionofWaves SuperPositionofWaves
    {
        get { return superPositionofWaves; }
    }

    public BeatFormation BeatFormationTuned
    {
        get { return beatFormationTuned; }
    }

    public BeatFormation BeatFormationUnTuned
    {
        get { return beatFormationUnTuned; }
    }
    /// <summary>
    /// Disabling stops the ramp but leaves timer as it is.
    /// </summary>
    private void OnDisable()
    {
        isUntunedOn = false;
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
            // In untuned mode the ramp acts on the tuned source, because the untuned source's
            // object stays inactive.
            BeatFormationTuned.SetAudioSourceVolume(volume);
            // Stop the transition at the target
            if (volume >= 1f)
            {
                // Once the volume reaches 1, the ramp restarts from 0.02, so the swell repeats
                // every two seconds.
                volume = startVolume;
                timer = 0;
            }
        }
    }
    /// <summary>
    /// Both sources stop and start together, and the wave speeds are saved before being zeroed.
    /// </summary>
    public void StartStopSimulation(bool setStop)
    {
        if (setStop)
        {
            currentWSR = superPositionofWaves.GetWaveSpeedR();
             currentWSB = superPositionofWaves.GetWaveSpeedB();
            BeatFormationTuned.StopSound();
            BeatFormationUnTuned.StopSound();
            superPositionofWaves.SetWaveSpeedB(0);
            superPositionofWaves.SetWaveSpeedR(0);
        }
        else
        {
            BeatFormationTuned.PlaySound();
            BeatFormationUnTuned.PlaySound();
            superPositionofWaves.SetWaveSpeedB(currentWSB);
            superPositionofWaves.SetWaveSpeedR(currentWSR);
        }
    }
    public void SetWaveForTuned()
    {
        blueWave.gameObject.SetActive(true);
        redWave.gameObject.SetActive(false);
        beatFormationUnTuned.gameObject.SetActive(false);
        isUntunedOn = false;
        timer = 0f;
        BeatFormationTuned.SetAudioSourceVolume(1f);
    }
    public void SetWaveForUnTuned()
    {
        redWave.gameObject.SetActive(true);
        blueWave.gameObject.SetActive(false);
        // Only SetWaveForComplexTuned turns the second source's object on, and the untuned view
        // keeps it off.
        beatFormationUnTuned.gameObject.SetActive(false);
         isUntunedOn = true;
    }

    /// <summary>
    /// isUntunedOn and timer are left unchanged here, so a ramp started in untuned mode keeps
    /// running in the complex view.
    /// </summary>
    public void SetWaveForComplexTuned()
    {
        redWave.gameObject.SetActive(true);
        blueWave.gameObject.SetActive(true);
        beatFormationUnTuned.gameObject.SetActive(true);
    }


}
