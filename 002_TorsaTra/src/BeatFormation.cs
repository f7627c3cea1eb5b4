/*
 * Synthesizes two sine tones on the audio thread, one at leftFrequency on the first channel and
 * one at rightFrequency on the second, so a difference between the two frequencies is heard as
 * beats. Start reads the output sample rate and starts the AudioSource. Unity then calls
 * OnAudioFilterRead for each buffer. Besides filling the buffer, it measures the buffer's RMS
 * level in decibels and stores it in decibelLevel. The setters change frequencies, gain and
 * volume, and the running filter picks up the new values on its next sample.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class BeatFormation : MonoBehaviour
{
    [Header("Frequencies (Hz)")]
    public float leftFrequency = 256f;
    public float rightFrequency = 260f;      

    [Range(0f, 1f)]
    public float gain = 0.1f;               

    [Header("Output Level")]
    public float decibelLevel = -80f;        

    private double sampleRate;               
    /// <summary>
    /// Both phases are in radians and advance once per frame, wrapping back below 2π.
    /// </summary>
    private double phaseL = 1.0;             
    private double phaseR = 1.0;             
    private AudioSource audioSource;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();      
    }

    void Start()
    {
        // sampleRate must be set before the filter runs, because it divides every phase step.
        sampleRate = AudioSettings.outputSampleRate;
        PlaySound();
    }

    void OnAudioFilterRead(float[] data, int channels)
    {
        double dbAccumulator = 0.0;
        int sampleCount = 0;
        // The data is interleaved, so i jumps by the channel count and lands on each frame's first
        // channel.
        for (int i = 0; i < data.Length; i += channels)
        {
            // Compute sample values
            float sampleL = (float)(gain * Mathf.Sin((float)phaseL));
            float sampleR = (float)(gain * Mathf.Sin((float)phaseR));

            // A NaN or infinite phase would make every later sample invalid, so both phases
            // restart at zero.
            if (double.IsNaN(phaseL) || double.IsNaN(phaseR) || double.IsInfinity(phaseL) || double.IsInfinity(phaseR))
            {
                phaseL = 0;
                phaseR = 0;
            }

            // With a 48000 Hz output, 256 Hz advances the phase by 2π·256/48000, which is about
            // 0.0335 rad per frame.
            phaseL += 2 * Mathf.PI * leftFrequency / sampleRate;  
            phaseR += 2 * Mathf.PI * rightFrequency / sampleRate; 
            // One subtraction is enough as long as the step stays below 2π, meaning the frequency
            // is below the sample rate.
            if (phaseL > Mathf.PI * 2)
            {
                phaseL -= Mathf.PI * 2;
            }
            if (phaseR > Mathf.PI * 2)
            {
                phaseR -= Mathf.PI * 2;
            }

            data[i] = sampleL;     
            // Channels after the second keep whatever data the buffer already held.
            if (channels > 1)
                data[i + 1] = sampleR; 
                                       
            // Stereo frames are averaged to mono, so the level reflects what the two tones sum to.
            float sampleMono = (channels > 1) ? (sampleL + sampleR) * 0.5f : sampleL;
            dbAccumulator += sampleMono * sampleMono;
            sampleCount++;
        }

        float rms = Mathf.Sqrt((float)(dbAccumulator / sampleCount));
        // With both tones equal at gain 0.1, RMS is about 0.0707, giving roughly -23 dB. The 1e-6
        // makes silence read -120 dB instead of negative infinity.
        decibelLevel = 20f * Mathf.Log10(rms + 1e-6f);              
    }    

    public void SetLeftFrequency(float freq) { leftFrequency = freq; }
    public void SetRightFrequency(float freq) { rightFrequency = freq; }
    public float GetFrequenciesL() { return leftFrequency; }
    public float GetFrequenciesR() { return rightFrequency; }
    /// <summary>
    /// With equal frequencies the two channels have no difference, so there are no beats.
    /// </summary>
    public void SetFrequency(float freq) { leftFrequency = freq; rightFrequency = freq; }
    public void SetAudioSourceVolume(float volume) { audioSource.volume = volume; }

    public void PlaySound()
    {
        audioSource.Play();
    }

    public void StopSound()
    {
        audioSource.Stop();
    }

    public void SetGain(float value) 
    { 
        gain = value;
    }
}
