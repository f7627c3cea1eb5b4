/*
 * Draws a scrolling AC waveform (sine, square or triangle) on a LineRenderer and each frame
 * numerically samples it to get its half-cycle mean, its RMS and the average power I²R. Update
 * sets the shared omega before DrawWave and CalculateValues run, and both of them read it through
 * GetWaveValue. UI setters change the peak, the resistance and the wave type, and
 * GetMeanRMSPowerValue returns the latest results.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class ACMeanRMSPloss : MonoBehaviour
{
    [Header("Wave Selection")]
    public WaveType waveType;

    // ===== Parameters using in formula =====
    [Header("Input Parameters (Physics)")]
    private float peakValue = 10f;                    // Io
    private float timePeriod = 5f;                    // T seconds
    private float resistance = 5f;                    // R

    [Header("Calculated Values (Read Only)")]
    [SerializeField] private float meanValue;
    [SerializeField] private float rmsValue;
    [SerializeField] private float avgPower;

    [Header("Visual Controls")]
    public float timeScale = 1f;
    public float waveLengthScale = 10f;
    public float visualAmplitude = 1f;
    public int resolution = 300;
    public float scrollSpeed = 1f;

    private LineRenderer line;
    private float omega;
    private float phaseShift;

    void Awake()
    {
        line = GetComponent<LineRenderer>();
        line.useWorldSpace = false;
        // The point count is fixed here from resolution, and DrawWave writes exactly that many
        // points each frame.
        line.positionCount = resolution;
    }

    void Update()
    {
        // T (time period) -> ω (angular frequency)
        omega = 2 * Mathf.PI / timePeriod;

        // The phase keeps accumulating, so the drawn wave scrolls; a larger scrollSpeed moves it
        // faster.
        phaseShift += omega * Time.deltaTime * scrollSpeed;

        DrawWave();
        CalculateValues();
    }

    void DrawWave()
    {
        for (int i = 0; i < resolution; i++)
        {
            float t = (float)i / (resolution - 1);
            float x = t * waveLengthScale;

            float phase = t * timePeriod * timeScale + phaseShift;
            // Dividing by peakValue keeps the drawn height at ±visualAmplitude, so the line's size
            // does not track the peak value itself.
            float y = GetWaveValue(phase) / peakValue * visualAmplitude;

            line.SetPosition(i, new Vector3(x, y, 0));
        }
    }

    float GetWaveValue(float t)
    {
        float angle = omega * t;

        switch (waveType)
        {
            case WaveType.Sine:
                return peakValue * Mathf.Sin(angle);

            case WaveType.Square:
                // Gives the positive peak for the first half of each cycle and the negative peak
                // for the second half.
                return (angle % (2 * Mathf.PI)) < Mathf.PI ?
                    peakValue : -peakValue;

            case WaveType.Triangle:
                // Asin(Sin(x)) folds the angle into a zigzag between -π/2 and π/2, and multiplying
                // by 2/π maps that to ±1 before the peak is applied.
                return peakValue * (2 / Mathf.PI) * Mathf.Asin(Mathf.Sin(angle));

            default:
                return 0;
        }
    }

    void CalculateValues()
    {
        int samples = 4000;
        float halfPeriod = timePeriod / 2f;

        float meanSum = 0f;
        float squareSum = 0f;

        // ===== Mean Value  <X> = (1/(T/2)) ∫0^(T/2) x dt  =====
        for (int i = 0; i < samples; i++)
        {
            // Samples only the first half-cycle, where every shape stays non-negative. With peak
            // 10 the mean comes out near 6.37 for sine, 10 for square and 5 for triangle.
            float t = (float)i / samples * halfPeriod;
            meanSum += GetWaveValue(t);
        }

        meanValue = meanSum / samples;

        // ===== RMS Value  Xrms = sqrt((2/T) ∫0^(T/2) x² dt) =====
        for (int i = 0; i < samples; i++)
        {
            // Samples a whole period. With peak 10 the RMS is about 7.07 for sine, 10 for square
            // and 5.77 for triangle.
            float t = (float)i / samples * timePeriod;
            float value = GetWaveValue(t);
            squareSum += value * value;
        }

        // Below, this is squared again for power: a sine with peak 10 and resistance 5 gives about
        // 7.07² × 5 ≈ 250.
        rmsValue = Mathf.Sqrt(squareSum / samples);

        // ==== Avg Power as (Irms)² X R ====
        avgPower = rmsValue * rmsValue * resistance;
    }


// ======= UI INTERACTION =======
    public void SetPeakValue(float val)
    {
        peakValue = val;

        // Both visuals scale linearly with the peak over the range 0.1–300 and are clamped at its
        // ends. For example, 150 gives a scrollSpeed of about 5.05 and a visualAmplitude of about
        // 0.325.
        scrollSpeed = Mathf.Lerp(0.1f,10f, 
            Mathf.InverseLerp(0.1f,300f,val));
        visualAmplitude = Mathf.Lerp(0.25f,0.4f,
            Mathf.InverseLerp(0.1f,300f,val));
    }

    public void SetResistanceValue(float val)
    {
        resistance = val;
    }


    public (float meanValue, float rmsValue, float avgPower) GetMeanRMSPowerValue()
    {
        return (meanValue, rmsValue, avgPower);
    }
    
    public void SetWaveType(int waveTypeIndex)
    {
        // The index is cast straight to WaveType, so the UI option order must match the enum
        // order; a value with no matching case yields zero.
        waveType = (WaveType)waveTypeIndex;
    }
}
