/*
 * Feeds a wave-interference shader each frame, in edit mode as well as play mode. It converts up
 * to 16 emitter transforms into the quad's 0–1 UV space. It uploads them together with the wave
 * time, speed, wavelength, amplitude, bias, colour and a growing front radius. A restart resets
 * the clock, zeroes the radius and mutes the amplitude briefly, and public setters let UI controls
 * change these values.
 */
using UnityEngine;

[ExecuteAlways]
public class WaveInterferenceController : MonoBehaviour
{
    [Header("Wave Settings")]
    [Range(0.1f, 5f)] public float waveSpeed = 1f;
    [Range(0.01f, 1f)] public float wavelength = 0.15f;
    [Range(0.1f, 10f)] public float amplitude = 1.5f;
    [Range(0f, 10f)] public float forwardBias = 4f;
    public Color waveColor = Color.yellow;
    public float maxWaveRadius = 2f;
    public float restartPauseDuration = 0.05f;
    public bool isSimulationOn = true;

    public Material waveMaterial;
    public Transform[] emitterTransforms;
    public Transform waveQuadTransform; 

    [Header("Wave Control")]
    public bool restartWave = false;

    private float timeOffset = 0f;
    private float restartSuppressUntil = -1f;
    private float waveRadius = 0f;

    /// <summary>
    /// Holds MaxEmitters entries; each frame rewrites only the first count slots, and the rest keep
    /// whatever earlier frames stored.
    /// </summary>
    private Vector4[] emitterArray = new Vector4[MaxEmitters];

    private static readonly int EmittersID = Shader.PropertyToID("_Emitters");
    private static readonly int EmitterCountID = Shader.PropertyToID("_EmitterCount");
    private static readonly int TimeID = Shader.PropertyToID("_TimeValue");
    private static readonly int SpeedID = Shader.PropertyToID("_Speed");
    private static readonly int WavelengthID = Shader.PropertyToID("_Wavelength");
    private static readonly int AmplitudeID = Shader.PropertyToID("_Amplitude");
    private static readonly int DirectionBiasID = Shader.PropertyToID("_DirectionBias");
    private static readonly int WaveColorID = Shader.PropertyToID("_WaveColor");
    private static readonly int WaveRadiusID = Shader.PropertyToID("_WaveRadius");

    private const int MaxEmitters = 16;

    void Update()
    {
        // When a reference is missing or the simulation is off, the material keeps the last values
        // it was sent.
        if (waveMaterial == null || emitterTransforms == null || waveQuadTransform == null || !isSimulationOn)
            return;

        if (restartWave)
        {
            timeOffset = Time.time;
            restartSuppressUntil = Time.time + restartPauseDuration;
            waveRadius = 0f;
            restartWave = false;
        }

        // Time runs from the last restart. With waveSpeed 1 the front reaches 1.5 after 1.5 s and
        // stays at maxWaveRadius 2 from 2 s on.
        float localTime = Time.time - timeOffset;
        waveRadius = Mathf.Min(localTime * waveSpeed, maxWaveRadius);

        // Muting the amplitude for restartPauseDuration hides the first frames after a restart.
        float effectiveAmplitude = (Time.time < restartSuppressUntil) ? 0f : amplitude;

        int count = 0;
        for (int i = 0; i < emitterTransforms.Length && count < MaxEmitters; i++)
        {
            var tf = emitterTransforms[i];
            // Null entries are skipped without using a slot, so the filled slots stay packed from
            // index 0.
            if (tf == null) continue;

            Vector3 worldPos = tf.position;

            // Project world position onto the local space of the quad
            Vector3 quadRight = waveQuadTransform.right;
            Vector3 quadUp = waveQuadTransform.up;
            Vector3 quadOrigin = waveQuadTransform.position;
            float width = waveQuadTransform.localScale.x;
            float height = waveQuadTransform.localScale.y;

            Vector3 relative = worldPos - quadOrigin;
            // The quad is treated as unit-sized and scaled by localScale, so its centre maps to
            // 0.5. A point 1 unit along right on a quad 4 wide gives x = 0.75.
            float x = 0.5f + Vector3.Dot(relative, quadRight) / width;
            float y = 0.5f + Vector3.Dot(relative, quadUp) / height;

            Vector2 uv = new Vector2(x, y);  // Directly use (x, y)
            emitterArray[count++] = new Vector4(uv.x, uv.y, 0f, 0f);
        }

        // Send to shader
        waveMaterial.SetInt(EmitterCountID, count);
        waveMaterial.SetVectorArray(EmittersID, emitterArray);
        waveMaterial.SetFloat(TimeID, localTime);
        waveMaterial.SetFloat(SpeedID, waveSpeed);
        waveMaterial.SetFloat(WavelengthID, wavelength);
        waveMaterial.SetFloat(AmplitudeID, effectiveAmplitude);
        waveMaterial.SetFloat(DirectionBiasID, forwardBias);
        waveMaterial.SetColor(WaveColorID, waveColor);
        waveMaterial.SetFloat(WaveRadiusID, waveRadius);
    }

    public void SetWaveSpeed(float val) => waveSpeed = val;
    public void SetWavelength(float val) => wavelength = val;
    public void SetAmplitude(float val) => amplitude = val;
    /// <summary>
    /// Flips the flag rather than setting it. Update clears it when the restart runs, so a second
    /// call before that frame cancels the restart.
    /// </summary>
    public void RestartWaves() => restartWave = !restartWave;
    public void StartStopWaves() => isSimulationOn = !isSimulationOn;
}
