/*
 * Each frame sets the speaker volume to the slider value times gain, clamped to 0–1. With gain 10,
 * a slider value of 0.05 gives 0.5, and 0.1 or more gives full volume.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundAmplifierd : MonoBehaviour
{
    [Header("INPUT")]
    public Slider inputSlider;

    [Header("OUTPUT")]
    public AudioSource speaker;                // Assign AudioSource here

    [Header("AMPLIFIER SETTINGS")]
    public float gain = 10f;                   // Amplification multiplier

    void Update()
    {
        float adjusted = inputSlider.value * gain;

        // Clamp: speaker volume cannot exceed 1
        adjusted = Mathf.Clamp01(adjusted);

        speaker.volume = adjusted;
    }
}
