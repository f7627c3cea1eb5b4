using System;
using UnityEngine;

public class ResonanceDetector : MonoBehaviour
{
    public static EventHandler OnListeningResonance;
    public TuningFork listeningFork; // The fork that will resonate
    public TuningFork sourceFork; // The fork that is vibrating
    public float resonanceRange = 3f; // The range within which resonance occurs
    public float delayBeforeResonance = 2f; // Delay before starting resonance
    
    private bool resonating;

    void Update()
    {
        // If the frequencies are the same and the source fork is vibrating
        if (sourceFork.GetFrequency() == listeningFork.GetFrequency() &&
            !resonating &&
            sourceFork.IsVibrating())
        {
            // Check if the forks are within the resonance range
            if (Vector3.Distance(sourceFork.transform.position, listeningFork.transform.position) <= resonanceRange)
            {
                // Delay the resonance effect
                Invoke(nameof(StartResonance), delayBeforeResonance);
                // The flag is set at once so the delayed call is queued only once; it stays set
                // until StopResonanceDetectorResonating clears it.
                resonating = true;
            }
        }
    }

    private void StartResonance()
    {
        OnListeningResonance?.Invoke(this, EventArgs.Empty);
        // Start the listening fork resonating
        listeningFork.Strike();
    }
    
    // Call this method when resonanceSound is no longer playing
    public void StopResonanceDetectorResonating()
    {
        resonating = false;
    }
}
