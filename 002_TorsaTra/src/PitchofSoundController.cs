using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Sweeps both pitch and volume over 20 seconds: pitch from 20 Hz to 20 kHz and volume from 0.0001
/// to 1. Shows the frequency and a mapped loudness.
/// </summary>
public class PitchofSoundController : MonoBehaviour
{
    [SerializeField] private BeatFormation beatFormation;
    [Space]
    public string definition;
    bool isStartingIntFreq;
    Label freqV;
    Label decV;
    private float initialFreq = 20f;
    private float timer = 0f;
    private float duration = 20f;
    private float targetFreq = 20000f;

    [SerializeField] private Transform refIntenTransform;
    [SerializeField] private Transform indicatorBar;
    private float moveStartX = -5.5f;
    private float moveEndX = 5.5f;

    float startFreq;
    float volume;
    private float startVolume = 0.0001f;

    public BeatFormation BeatFormation
    {
        get { return beatFormation; }
    }

    private void Start()
    {
        startFreq = initialFreq;
        indicatorBar.transform.position = new Vector3(moveStartX, indicatorBar.transform.position.y, indicatorBar.transform.position.z);
    }
    public void StartIntenseFreq(UnityEngine.UIElements.Label label)
    {
        isStartingIntFreq = true;
        freqV = label;
        initialFreq = 20f;
        timer = 0;
        refIntenTransform.gameObject.SetActive(false);
        this.BeatFormation.PlaySound();
        this.BeatFormation.SetGain(0.1f);
    }

    public void StopIntenseFreq()
    {
        isStartingIntFreq = false;
        this.BeatFormation.StopSound();
        this.BeatFormation.SetGain(0f);
    }

    /// <summary>
    /// Must be called before the sweep starts; otherwise decV is null in Update.
    /// </summary>
    public void StartDec(UnityEngine.UIElements.Label decValue)
    {
        decV = decValue;
    }

    private void Update()
    {
        if (isStartingIntFreq)
        {

            timer += Time.deltaTime;
            // Normalize time to a 0-1 range
            float t = Mathf.Clamp01(timer / duration);

            // Transition frequency from low to high exponentially
            initialFreq = startFreq * Mathf.Pow(targetFreq / startFreq, t);
            this.BeatFormation.SetFrequency(initialFreq);

            // Transition volume from low to high exponentially
            volume = startVolume * Mathf.Pow(1f / startVolume, t);

            
            // Calculate the log10 normalized value for current frequency relative to the log10 of start and target frequency.
            float logStart = Mathf.Log10(startFreq);
            float logTarget = Mathf.Log10(targetFreq);
            float normPos = (Mathf.Log10(initialFreq) - logStart) / (logTarget - logStart);
            float newX = Mathf.Lerp(moveStartX, moveEndX, normPos);

            // Number of decibels corresponding to a volume level
            float loSDecibels = -60;
            float hiSDecibels = 0;

            // Mapping normalized level to the indicator bar range
            float loBarDecLevel = 10f; // minimum decibel level
            float hiBarDecLevel = 120f; // maximum decibel level

            // --- Update the indicator ---

            indicatorBar.transform.position = new Vector3(newX, indicatorBar.transform.position.y, indicatorBar.transform.position.z);

            //move Ref Inten Sound
            if (initialFreq >= 999f)
            {
                if (refIntenTransform.gameObject.activeSelf == false)
                {
                    refIntenTransform.gameObject.SetActive(true);
                }

            }


            // Stop the transition at the target
            if (t >= 1f)
            {
                isStartingIntFreq = false;
                refIntenTransform.gameObject.SetActive(false);
            }

            //Volume Amplification
            this.BeatFormation.SetAudioSourceVolume(volume);

            // Update frequency text
            freqV.text = System.Math.Round(initialFreq).ToString();

            // Volume in dB runs from -80 to 0. After clamping to the range -60 to 0 it is mapped
            // onto the displayed range 10 to 120. For example, at -30 dB the display reads 65.
            float currentDec = (float) System.Math.Round(20f * Mathf.Log10(volume + 1e-6f));

            // Normalize the current decibel level based on the decibel range
            float decSPos = Mathf.InverseLerp(loSDecibels, hiSDecibels, currentDec);

            float newBarDecLevel = Mathf.Lerp(loBarDecLevel, hiBarDecLevel, decSPos);

            // Update the UI label for decibel level
            decV.text = System.Math.Round(newBarDecLevel).ToString();
        }
    }
}
