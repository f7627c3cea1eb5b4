/*
 * StartStopCurrent flips the state, shows or hides acWave, enables or disables every scroller in
 * both arrays, and tilts the switch. While the current is on, a coroutine drives the primary and
 * secondary bulbs and scrollers with sine waves in antiphase. Each scroller is scaled by its own
 * starting scrollSpeedY, captured in Awake. Switching off stops the coroutine, sets both lights to
 * zero and puts every speed back to its base.
 */
using UnityEngine;
using Utilities;

public class Sec7TransformerController : MonoBehaviour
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
    /// These hold the starting scroll speeds by index. They are captured once in Awake, so Awake
    /// must run before the first toggle.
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
        // Every call flips the state, so two quick calls return to where they began.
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

        // A new coroutine always starts at phase 0, because the previous one was stopped above.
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
            // The phase grows at oscillationSpeed radians per second. At the default of 2, one
            // cycle takes about 3.14 seconds.
            t += Time.deltaTime * oscillationSpeed;

            // Sine wave oscillation from -1 to 1
            float sin = Mathf.Sin(t);
            // Shifting by PI makes sinInduced equal to -sin, so the secondary peaks when the
            // primary is at its minimum.
            float sinInduced = Mathf.Sin(t + Mathf.PI);
            // ------------------------
            // Oscillate Light Intensity
            // ------------------------
            float ledMax = Mathf.Lerp(0, maxIntensity, (sin + 1f) * 0.5f);
            // Example: sin 1 gives the main bulb 1.2 and the secondary 0, and sin 0 gives both
            // 0.6.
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
            // The secondary scrollers use the inverted wave, so whenever sin is nonzero they move
            // opposite to the primary lines.
            for (int i = 0; i < electricityLinesInduced.Length; i++)
            {
                // Use the original value as the target base
                electricityLinesInduced[i].scrollSpeedY = baseScrollInduced[i] * sinInduced;
            }


            // Waits one frame per pass. Only StopCoroutine in StartStopCurrent ends the loop.
            yield return null;
        }
    }

    /// <summary>
    /// Puts the speeds back to their captured bases, so the next start scales from the same
    /// amplitudes.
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
