/*
 * Draws an animated sine wave on a LineRenderer and colours it for the wavelength reported by a
 * spectrum controller. HandleLambda runs at start and on each wavelength change: it stores the
 * wavelength and its frequency, recolours the line and sets the wave's spatial factor. It also
 * fills the labels, once InitializeLabelFields has supplied them. Update rebuilds every vertex
 * each frame from time and that factor.
 */
using UnityEngine;
using UnityEngine.UIElements;

[RequireComponent(typeof(LineRenderer))]
public class WaveView : MonoBehaviour
{
    [Header("Wave Settings")]
    public float worldWidth = 10f;
    public int points = 512;
    public float amplitude = 1f;
    public float speedScale = 1f;
    public int pointCount = 100;
    public float waveLength = 10f;
    public float frequency = 2f;
    public float speed = 2f;

    [Header("References")]
    public SpectrumBarController spectrum;

    LineRenderer lr;
    double lambda;          // nm
    double freq;            // Hz
    double omega;           // ω = 2π f
    double k;               // k = 2π / λ
    const double c = 299792458d;     // speed of light  (m/s)
    const double spatialScale = 1e-6;        // spatialScale if you want nm → Unity units

    Label waveLengthField;
    Label frequencyField;

    void Awake()
    {
        lr = GetComponent<LineRenderer>();
        lr.positionCount = points;
        lr.useWorldSpace = false;
    }
    private void OnEnable()
    {
        if (spectrum != null) {
            spectrum.OnWavelengthChanged += HandleLambda;
        }
            
    }
    private void OnDisable()
    {
        if (spectrum != null)
        {
            spectrum.OnWavelengthChanged -= HandleLambda;
        }
    }
    private void Start()
    {
        if (spectrum != null)
        {
            HandleLambda(spectrum.GetWavelength());
        }
    }

    void HandleLambda(double lambdaMeters)
    {
        lambda    = lambdaMeters;
        // Treats the value as nanometres: 500 gives 299792458 / 500 × 1e9 ≈ 6.00e14 Hz.
        freq      = c / lambda * 1e9;
        omega     = 2 * System.Math.PI * freq;     // angular speed
        k         = 2 * System.Math.PI / lambda;   // wave number

        Color col = ColorUtil.WavelengthToColor(lambda);
        lr.startColor = lr.endColor = col;
        if (lr.material != null)
            lr.material.color = col;

        // Maps wavelengths 380–780 to a factor from 4.5 down to 2, clamped at both ends; 580 gives
        // 3.25, so longer wavelengths draw wider crests.
        worldWidth = Mathf.Lerp(4.5f,2f,Mathf.InverseLerp(380f, 780f, (float)lambda));

        if (waveLengthField == null || frequencyField == null)
            return;

        waveLengthField.text = lambda.ToString("00.00") + " nm";
        // For 6e14 the text reads 6.00 × 10^14 Hz.
        frequencyField.text = freq.ToString("0.00E+0").Replace("E+0", " × 10^").Replace("E+", " × 10^") + " Hz";
    }
    void Update()
    {
        // lambda stays 0 until HandleLambda runs, so nothing is drawn without a spectrum.
        if (points < 4 || lambda <= 0)
            return;

        // time in simulation seconds
        float t = Time.time * speedScale;

        for (int i = 0; i < points; ++i)
        {
            // Vertex spacing comes from waveLength and pointCount, while points sets how many
            // vertices there are. The defaults place 512 vertices 10/99 ≈ 0.101 apart.
            float xUnity = i * (waveLength / (pointCount - 1));

            float y = amplitude * Mathf.Sin((xUnity + t) * worldWidth);

            lr.SetPosition(i, new Vector3(xUnity, y, 0));
        }
    }

    public void InitializeLabelFields(Label wave, Label freq)
    {
        waveLengthField = wave;
        frequencyField = freq;
    }
    public double CurrentLambda     => lambda;
    public double CurrentFrequencyHz=> freq;
}
