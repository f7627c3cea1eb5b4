/*
 * StartStopCurrent toggles the primary and induced circuits together. While they are on, a
 * coroutine drives both bulbs and both sets of line scrollers with sine waves half a cycle apart.
 * Awake records each scroller's starting scrollSpeedY. The coroutine uses those values as
 * amplitudes, and ResetAll restores them when the current is switched off. Toggling on shows the
 * acWave object and enables every scroller, and toggling off hides and disables them again.
 */
using UnityEngine;
using Utilities;

public class Sec6MutualInductionController : MonoBehaviour
{
    [SerializeField] private Transform acWave;
    [Header("Switch")]
    [SerializeField] private Transform switchTransform;

    [Header("Electricity")]
    [SerializeField] private TextureScroller[] electricityLines;
    [SerializeField] private TextureScroller[] electricityLinesInduced;

    [Header("Oscillation")]
    [SerializeField] private float maxIntensity = 1.2f;
    [SerializeField] private float oscillationSpeed = 2f;

    [Header("Light")]
    [SerializeField] private Light lightBulb;
    [SerializeField] private Light lightBulbInduced;
    public string definition;

    private bool isCurrentOn = false;
    private Coroutine oscillationRoutine;

    /// <summary>
    /// These arrays are index-matched to the two scroller arrays and filled once in Awake, so Awake
    /// must run before any toggle.
    /// </summary>
    private float[] baseScrollMain;
    private float[] baseScrollInduced;

    private void Awake()
    {
        // Store original scroll values
        baseScrollMain = new float[electricityLines.Length];
        for (int i = 0; i < electricityLines.Length; i++)
            baseScrollMain[i] = electricityLines[i].scrollSpeedY;

        baseScrollInduced = new float[electricityLinesInduced.Length];
        for (int i = 0; i < electricityLinesInduced.Length; i++)
            baseScrollInduced[i] = electricityLinesInduced[i].scrollSpeedY;
    }

    [ContextMenu("C")]
    public bool StartStopCurrent()
    {
        isCurrentOn = !isCurrentOn;
        acWave.gameObject.SetActive(isCurrentOn);

        foreach (var scroller in electricityLines)
            scroller.enabled = isCurrentOn;
        foreach (var scroller in electricityLinesInduced)
            scroller.enabled = isCurrentOn;

        // Switch rotation
        float angleX = isCurrentOn ? 0 : -20f;
        switchTransform.localRotation = Quaternion.Euler(
            angleX,
            0f,
            switchTransform.localRotation.z
        );

        // Stop previous oscillation
        if (oscillationRoutine != null)
            StopCoroutine(oscillationRoutine);

        // Turning on starts a fresh coroutine from phase 0. Turning off zeroes the lights and
        // restores the stored base speeds.
        if (isCurrentOn)
            oscillationRoutine = StartCoroutine(Oscillate());
        else
            ResetAll();

        return isCurrentOn;
    }

    private System.Collections.IEnumerator Oscillate()
    {
        float t = 0;

        while (true)
        {
            // oscillationSpeed is in radians per second, so the default of 2 gives one full cycle
            // about every 3.14 seconds.
            t += Time.deltaTime * oscillationSpeed;

            // Sine wave oscillation from -1 to 1
            float sin = Mathf.Sin(t);
            // Adding PI inverts the wave, so the induced side is bright while the primary is dark.
            float sinInduced = Mathf.Sin(t + Mathf.PI);
            // ------------------------
            // Oscillate Light Intensity
            // ------------------------
            float ledMax = Mathf.Lerp(0, maxIntensity, (sin + 1f) * 0.5f);
            // Maps sine -1..1 to an intensity of 0..maxIntensity. Example: sin 0 gives 0.6 with
            // the default of 1.2.
            lightBulb.intensity = ledMax;
            float ledMinInduced = Mathf.Lerp(0, maxIntensity, (sinInduced + 1f) * 0.5f);
            lightBulbInduced.intensity = ledMinInduced;

            // ------------------------
            // Oscillate Scroll Speeds
            // ------------------------
            for (int i = 0; i < electricityLines.Length; i++)
            {
                // Use the original value as the target base
                electricityLines[i].scrollSpeedY = baseScrollMain[i] * sin;
            }
            // A negative factor reverses the scroll, so the lines appear to flow back and forth
            // each cycle.
            for (int i = 0; i < electricityLinesInduced.Length; i++)
            {
                // Use the original value as the target base
                electricityLinesInduced[i].scrollSpeedY = baseScrollInduced[i] * sinInduced;
            }


            // Yields once per frame. The loop ends only when StartStopCurrent stops the coroutine.
            yield return null;
        }
    }

    /// <summary>
    /// Restores the base speeds rather than zero, because the caller has already disabled the
    /// scrollers.
    /// </summary>
    private void ResetAll()
    {
        lightBulb.intensity = 0;
        lightBulbInduced.intensity = 0;
        for (int i = 0; i < electricityLines.Length; i++)
            electricityLines[i].scrollSpeedY = baseScrollMain[i];
        for (int i = 0; i < electricityLinesInduced.Length; i++)
            electricityLinesInduced[i].scrollSpeedY = baseScrollInduced[i];
    }
}
