/*
 * Animates two sine waves, red and blue, and their sum on three LineRenderers in local space, with
 * red drawn 2 units up and the sum 2 units down. Each frame both wave clocks advance by deltaTime
 * times their speed and every point is recomputed. Point 5 of the red line is then checked to
 * raise crest and trough events once per crossing, plus a phase event in degrees. The setters tie
 * speed to wavelength times frequency.
 */
using UnityEngine;
using static ObjectDestroyEventHandler;
using static ProgressiveWaveRenderar;

/// <summary>
/// Serializable so that each wave's settings appear in the Inspector. oppositeDirection negates the
/// wave's clock, so the pattern moves toward +x in local space instead of -x.
/// </summary>
[System.Serializable]
public class WaveProperties
{
    public bool oppositeDirection = false;

    public float amplitude = 1f;   // Height of the wave
    public float wavelength = 2f; // Horizontal distance between wave peaks or wavelength
}
public class SuperPositionofWaves : MonoBehaviour
{
    public WaveProperties waveR;
    public WaveProperties waveB;

    public LineRenderer lineWaveR;
    public LineRenderer lineWaveB;
    public LineRenderer lineWaveSum;
    public float waveSpeedR = 1f;
    public float waveSpeedB = 1f;
    public float lineWaveBOffSet = 0f;

    public int pointCount = 200;                 // Number of points to draw
    public float length = 10f;                   // Length of the wave along the X-axis
    public float lineWaveROffSet = 2f;
    public float lineWaveSumOffSet = 2f;
    public float timeR;
    public float timeB;
    float frequencyR = 0;
    float frequencyB = 0;
    bool isTopEventInvoked = false;
    bool isBottomEventInvoked = false;

    Vector3[] positions;
    public event System.Action<Vector3> OnWaveRPoint5ReachedTop;   // Event when top is reached
    public event System.Action<Vector3> OnWaveRPoint5ReachedBottom; // Event when bottom is reached
    public event System.Action<float> OnPhaseUpdated;
    /// <summary>
    /// Start overrides the Inspector offsets with 2, 0 and 2; the crest targets in Update hard-code
    /// the same +2 red offset.
    /// </summary>
    private void Start()
    {
        // Set how many points the LineRenderer will display
        lineWaveROffSet = 2f;
        lineWaveBOffSet = 0f;
        lineWaveSumOffSet = 2f;

        lineWaveR.positionCount = pointCount;
        lineWaveB.positionCount = pointCount;
        lineWaveSum.positionCount = pointCount;

        // Use local space to allow object to move freely
        lineWaveR.useWorldSpace = false;
        lineWaveB.useWorldSpace = false;
        lineWaveSum.useWorldSpace = false;

    }

    /// <summary>
    /// Adding 1 to a clock shifts its wave by one full wavelength, so at speed 1 each wave moves
    /// one wavelength per second.
    /// </summary>
    void Update()
    {
        // Animate time; speed can be tweaked per wave
        timeR += Time.deltaTime * waveSpeedR;
        timeB += Time.deltaTime * waveSpeedB;

        // Calculate wave positions
        for (int i = 0; i < pointCount; i++)
        {
            float x = i * (length / (pointCount - 1));

            // The height is y = A·sin(2π(x/λ ± t)). For example, A 1, λ 2, x 0.5 and t 0 give
            // sin(π/2) = 1, which is a crest.
            float yR = waveR.amplitude * Mathf.Sin((x / waveR.wavelength + (waveR.oppositeDirection ? -timeR : timeR)) * 2f * Mathf.PI);


            float yB = waveB.amplitude * Mathf.Sin((x / waveB.wavelength + (waveB.oppositeDirection ? -timeB : timeB)) * 2f * Mathf.PI);



            lineWaveR.SetPosition(i, new Vector3(x, yR + lineWaveROffSet, 0));
            lineWaveB.SetPosition(i, new Vector3(x, yB + lineWaveBOffSet, 0));


            // The sum uses the raw heights without the per-line offsets, so it is centred on
            // -lineWaveSumOffSet.
            float sum = yR + yB;
            lineWaveSum.SetPosition(i, new Vector3(x, sum - lineWaveSumOffSet, 0));
            // Point 5 is read back from the renderer and compared with the red line's absolute
            // extremes, within 0.05. Amplitude 1 gives targets 3 and 1. The check repeats for
            // every i, and the flags allow only one event per crossing.
            Vector3 cs = lineWaveR.GetPosition(5);
            float currentY = cs.y;

            // Define target values
            float targetMax = waveR.amplitude + 2;
            float targetMin = -waveR.amplitude + 2;

            // Optional tolerance to avoid float precision issues
            float epsilon = 0.05f;

            if (Mathf.Abs(currentY - targetMax) < epsilon)
            {


                // Invoketing of events
                if (!isTopEventInvoked)
                {
                    OnWaveRPoint5ReachedTop?.Invoke(cs);
                    isTopEventInvoked = true;
                    isBottomEventInvoked = false;
                }
            }
            else if (Mathf.Abs(currentY - targetMin) < epsilon)
            {
                if (!isBottomEventInvoked)
                {
                    OnWaveRPoint5ReachedBottom?.Invoke(cs);
                    isBottomEventInvoked = true;
                    isTopEventInvoked = false;
                }

            }
            float phaseDegrees = GetWaveRPhaseDegreesAtPoint(5);
            OnPhaseUpdated?.Invoke(phaseDegrees);

            positions = new Vector3[lineWaveB.positionCount];
            GetWaveRPositions();
        }
    }
    /// <summary>
    /// The phase is recomputed from the clock rather than read from the line. With x = 5·10/199 ≈
    /// 0.251, λ 2 and timeR 0.5, the result is 0.626 cycles, about 225.2°. C# % keeps the sign of
    /// the dividend, so in the opposite direction −314.8° needs the +360 and wraps to 45.2°.
    /// </summary>
    private float GetWaveRPhaseDegreesAtPoint(int index)
    {
        float x = index * (length / (pointCount - 1));
        float currentTime = waveR.oppositeDirection ? -timeR : timeR;
        float phaseShift = (x / waveR.wavelength + currentTime) * 2f * Mathf.PI;

        // Convert radians to degrees and wrap into 0–360
        float degrees = phaseShift * Mathf.Rad2Deg % 360f;
        return degrees < 0 ? degrees + 360f : degrees;
    }
    // Optional setters for runtime control via script or inspector
    public void SetWavelengthRSpeed(float value) { waveR.wavelength = value; waveSpeedR = waveR.wavelength * frequencyR; lineWaveR.gameObject.SetActive(waveR.wavelength <= 0.001f ? false : true); }
    /// <summary>
    /// Keeps speed = wavelength × frequency, e.g. λ 2 and f 0.5 give speed 1. The line is hidden
    /// once the wavelength is 0.001 or less; the red version above works the same way.
    /// </summary>
    public void SetWavelengthBSpeed(float value) { waveB.wavelength = value; waveSpeedB = waveB.wavelength * frequencyB; lineWaveB.gameObject.SetActive(waveB.wavelength <= 0.001f ? false : true); }

    public void SetWavelengthR(float value) => waveR.wavelength = value;
    public void SetWavelengthB(float value) => waveB.wavelength = value;
    public void SetAmplitudeR(float value) => waveR.amplitude = value;
    public void SetAmplitudeB(float value) => waveB.amplitude = value;


    /// <summary>
    /// Changing the frequency recomputes speed from the current wavelength, so set the wavelength
    /// first for the product to match.
    /// </summary>
    public void SetFrequencyR(float value) { frequencyR = value; waveSpeedR = waveR.wavelength * frequencyR; }
    public void SetFrequencyB(float value) { frequencyB = value; waveSpeedB = waveB.wavelength * frequencyB; }

    public void SetWaveOppositeDirectionB(bool value) => waveB.oppositeDirection = value;
    public void SetWaveSpeedB(float value) => waveSpeedB = value;
    public void SetWaveSpeedR(float value) => waveSpeedR = value;
    public float GetWavelengthR() => waveR.wavelength;
    public float GetWavelengthB() => waveB.wavelength;
    public float GetAmplitudeR() => waveR.amplitude;
    public float GetAmplitudeB() => waveB.amplitude;
    /// <summary>
    /// These getters also overwrite the stored frequency with speed / wavelength; a zero wavelength
    /// gives infinity or NaN in float arithmetic rather than an exception.
    /// </summary>
    public float GetWaveFrequencyR() => frequencyR = waveSpeedR / waveR.wavelength;
    public float GetWaveFrequencyB() => frequencyB = waveSpeedB / waveB.wavelength;
    public float GetWaveSpeedR() => waveSpeedR;
    public float GetWaveSpeedB() => waveSpeedB;
    public LineRenderer GetRedLineRendered() => lineWaveR;
    public LineRenderer GetSumLineRendered() => lineWaveSum;
    public float GetLength() => length;
    public int GetPointCount() => pointCount;
    public Vector3[] GetWaveRPositions()
    {
        Vector3[] positions = new Vector3[lineWaveR.positionCount];
        lineWaveR.GetPositions(positions);
        return positions;
    }

}
