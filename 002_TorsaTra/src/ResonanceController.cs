/*
 * Runs the tuning-fork resonance demo. Start shows each fork's frequency as text and leaves both
 * fork animators disabled. A strike reported by the static ClickToStrike.OnForkHit event enables
 * the hit fork's animator. Resonance reported by ResonanceDetector.OnListeningResonance enables
 * the listening fork's animator. StopVibrations turns both animators off and resets the forks and
 * the detector. The frequency setters update a fork and its label together.
 */
using TMPro;
using UnityEngine;

public class ResonanceController : MonoBehaviour
{
    [SerializeField] private TuningFork hitFork;
    [SerializeField] private TuningFork listeningFork;
    [SerializeField] private ResonanceDetector resonanceDetector;
    [SerializeField] private TextMeshPro hitForkText;
    [SerializeField] private TextMeshPro listeningForkText;
    [SerializeField] private Transform hitAnimator;
    [SerializeField] private Transform listenAnimator;
    public string definition;
    private void Start()
    {
        hitForkText.text = hitFork.GetFrequency().ToString() + " Hz";
        listeningForkText.text = listeningFork.GetFrequency().ToString() + " Hz";
        // The animators start disabled, so both forks stay still until an event or call enables
        // them.
        hitAnimator.GetComponent<Animator>().enabled = false;
        listenAnimator.GetComponent<Animator>().enabled=false;
        // The subscriptions to static events are removed in OnDestroy, so they do not keep this
        // instance referenced after it is destroyed.
        ClickToStrike.OnForkHit += ClickToStrike_OnForkHit;
        ResonanceDetector.OnListeningResonance += ResonanceDetector_OnListeningResonance;
    }

    private void OnDestroy()
    {
        ClickToStrike.OnForkHit -= ClickToStrike_OnForkHit;
        ResonanceDetector.OnListeningResonance -= ResonanceDetector_OnListeningResonance;
    }

    /// <summary>
    /// sender is ignored, so any resonance report from any detector animates this listening fork.
    /// </summary>
    private void ResonanceDetector_OnListeningResonance(object sender, System.EventArgs e)
    {
        listenAnimator.GetComponent<Animator>().enabled = true;
    }

    /// <summary>
    /// sender is ignored, so a strike on any fork enables this hit fork's animator.
    /// </summary>
    private void ClickToStrike_OnForkHit(object sender, System.EventArgs e)
    {
        hitAnimator.GetComponent<Animator>().enabled = true;
    }

    /// <summary>
    /// Both animators are disabled and both forks are set to not vibrating, so the next strike
    /// starts from rest.
    /// </summary>
    public void StopVibrations()
    {
        hitAnimator.GetComponent<Animator>().enabled = false;
        listenAnimator.GetComponent<Animator>().enabled = false;
        hitFork.SetVibrationStatus(false);
        listeningFork.SetVibrationStatus(false);
        resonanceDetector.StopResonanceDetectorResonating();
    }

    public TuningFork HitTuningFork
    {
        get { return hitFork; }
    }

    public TuningFork ListeningTuningFork
    {
        get { return listeningFork; }
    }

    public void SetHitFrequency(float value)
    {
        // The label is set from the float's default ToString, so 440.5 appears as "440.5Hz".
        hitForkText.text = value.ToString() + "Hz";
        hitFork.SetFrequency(value);
    }
    public void SetListeningFrequency(float value)
    {
        listeningForkText.text = value.ToString() + "Hz";
        listeningFork.SetFrequency(value);
    }

}
