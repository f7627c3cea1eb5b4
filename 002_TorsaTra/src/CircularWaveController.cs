/*
 * Drives a wave shader's material from inspector values: Update copies every wave and ring setting
 * into the material each frame, and the public methods let other code pause, reset or change
 * single values. Pausing does not stop time in the shader; it sends a speed of zero while isPaused
 * is set, and resuming sends the stored speed again. Because Update rewrites all properties each
 * frame, the fields are what count, and the setters also write the material at once so the change
 * shows before the next frame.
 */
using UnityEngine;

public class CircularWaveController : MonoBehaviour
{
    public Material waveMaterial;

    [Header("Wave Controls")]
    [Range(0f, 5f)] public float amplitude = 0.7f;
    [Range(0.1f, 50f)] public float frequency = 3f;
    [Range(0f, 5f)] public float speed = 2f;
    [Range(0f, 10f)] public float timeOffset = 0f;
    public Vector3 lightDirection = new Vector3(0f, 1f, 0f);

    [Header("Wavefront Ring Controls")]
    [Range(0.001f, 0.1f)] public float wavefrontWidth = 0.01f;
    public Color wavefrontColor = Color.green;
    [Range(0f, 1f)] public float ringRadius = 0.7f;
    [Range(0f, 1f)] public float ringStart = 0f;
     
    private bool isPaused = false;

    private void Update()
    {
        float currSpeed = (isPaused) ? 0f : this.speed;

        waveMaterial.SetFloat("_Amplitude", amplitude);
        waveMaterial.SetFloat("_Frequency", frequency);
        waveMaterial.SetFloat("_Speed", currSpeed);
        waveMaterial.SetFloat("_TimeOffset", timeOffset);
        // w is 0, so the vector is passed as a direction rather than a point.
        waveMaterial.SetVector("_LightDir", new Vector4(lightDirection.x, lightDirection.y, lightDirection.z, 0));
        waveMaterial.SetFloat("_WavefrontWidth", wavefrontWidth);
        waveMaterial.SetFloat("_RingRadius", ringRadius);
        waveMaterial.SetFloat("_RingStart", ringStart);
        waveMaterial.SetColor("_WavefrontColor", wavefrontColor);
    }

    public void PauseWave()
    {
        isPaused = true;
    }

    public void ResumeWave()
    {
        isPaused = false;
    }

    public void ResetWave()
    {
        timeOffset = 0f;
        waveMaterial.SetFloat("_TimeOffset", timeOffset);
    }

    public void SetWaveFrontPosition(float x)
    {
        ringStart = x;
        waveMaterial.SetFloat("_RingStart", ringStart);
    }

    public void SetAmplituden(float x)
    {
        this.amplitude = x;
        waveMaterial.SetFloat("_Amplitude", amplitude);
    }

    public (float, float) GetAmplitudeWavefront()
    {
        return (this.amplitude, this.ringStart);
    }
}
