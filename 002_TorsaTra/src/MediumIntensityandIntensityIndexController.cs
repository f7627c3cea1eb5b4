/*
 * Sweeps the BeatFormation tone from 20 Hz to 20000 Hz over 20 seconds along an exponential curve,
 * showing the rounded frequency in a UI label. At the same time it slides an indicator bar from
 * x=-5.5 to x=5.5 on a logarithmic scale. A reference object appears once the sweep reaches 999 Hz
 * and is hidden again at the end. StartIntenseFreq supplies the label and must be called before
 * the sweep runs. StopIntenseFreq silences the source and sets its gain to zero.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class MediumIntensityandIntensityIndexController : MonoBehaviour
{
    [SerializeField] private BeatFormation beatFormation;
    [Space]
    public string definition;
    bool isStartingIntFreq;
    Label freqV;
    private float initialFreq = 20f;
    private float timer = 0f;
    private float duration = 20f;
    private float targetFreq = 20000f;

    [SerializeField] private Transform refIntenTransform;
    [SerializeField] private Transform indicatorBar;
    private float moveStartX = -5.5f;
    private float moveEndX = 5.5f;

    /// <summary>
    /// The sweep's base frequency, copied from initialFreq once in Start and never changed after.
    /// </summary>
    float startFreq;

    public BeatFormation BeatFormation
    {
        get { return beatFormation; }
    }

    private void Start()
    {
        // Start puts the bar at the left end so that it matches the 20 Hz starting point.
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
        // Gain is restored to 0.1 because StopIntenseFreq leaves it at zero.
        this.BeatFormation.SetGain(0.1f);
    }

    public void StopIntenseFreq()
    {
        isStartingIntFreq = false;
        this.BeatFormation.StopSound();
        this.BeatFormation.SetGain(0f);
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



            // --- Update the indicator ---
            // Compute the logarithmic normalized position for the current frequency:
            // Calculate the log10 normalized value for current frequency relative to the log10 of start and target frequency.
            float logStart = Mathf.Log10(startFreq);
            float logTarget = Mathf.Log10(targetFreq);
            // On an exponential sweep the log-normalized position equals t, so the bar moves at
            // constant speed. At t=0.5 it is at x=0.
            float normPos = (Mathf.Log10(initialFreq) - logStart) / (logTarget - logStart);
            float newX = Mathf.Lerp(moveStartX, moveEndX, normPos);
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
                // The sweep ends here but the tone keeps playing at 20000 Hz until StopIntenseFreq
                // is called.
                isStartingIntFreq = false;
                refIntenTransform.gameObject.SetActive(false);
            }

            // The label is still updated on the final frame, so it ends showing 20000.
            freqV.text = System.Math.Round(initialFreq).ToString();
        }
    }
}
