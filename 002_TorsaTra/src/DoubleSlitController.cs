/*
 * Feeds a double-slit wave shader. Start caches this object's renderer material, and Update copies
 * the wave, emitter, wall and slit settings into it each frame. The setters only change fields, so
 * new values take effect on the next Update.
 */
using UnityEngine;

public class DoubleSlitController : MonoBehaviour
{
    [Header("Wave Properties")] [Range(1f, 20f)]
    public float frequency = 5f;

    [Range(0.1f, 2f)] public float amplitude = 1f;
    [Range(0.05f, 0.5f)] public float waveSpeed = 0.2f;

    [Header("Emitter Properties")] [Range(-0.5f, 0.5f)]
    public float emitterX = 0.1f;

    [Range(-0.9f, 0.9f)] public float emitterY = 0.5f;
    public Color waveColor = new Color(0.1f, 0.2f, 0.8f, 1f);

    [Header("Wall Properties")] [Range(-0.7f, 0.7f)]
    public float wallX = 0.5f;

    [Range(-0.9f, 0.9f)] public float wallY = 0.5f;

    [Header("Slit Properties")] [Range(0.05f, 0.3f)]
    public float slitSeparation = 0.15f;

    [Range(0.01f, 0.05f)] public float slitWidth = 0.02f;
    private Material material;

    private void Start()
    {
        // renderer.material gives this renderer its own material instance, so the values set later
        // do not alter other objects sharing the asset. If no Renderer exists, the error is logged
        // and material stays null, which makes Update do nothing.
        var renderer = GetComponent<Renderer>();

        if (renderer != null)
        {
            material = renderer.material;
        }
        else
        {
            Debug.LogError("Renderer component not found!");
        }
    }

    private void Update()
    {
        if (material != null)
        {
            material.SetFloat("_Frequency", frequency);
            material.SetFloat("_Amplitude", amplitude);
            material.SetFloat("_WaveSpeed", waveSpeed);
            // The emitter position is packed into the x and y of a Vector4; z and w are always 0.
            material.SetVector("_EmitterPos", new Vector4(emitterX, emitterY, 0f, 0f));
            material.SetColor("_WaveColor", waveColor);

            material.SetFloat("_WallX", wallX);
            material.SetFloat("_WallY", wallY);
            material.SetFloat("_SlitSeparation", slitSeparation);
            material.SetFloat("_SlitWidth", slitWidth);
        }
    }

    public void SetFrequency(float val)
    {
        frequency = val;
    }

    public void SetAmplitude(float val)
    {
        amplitude = val;
    }

    /// <summary>
    /// Moves the wall only horizontally; wallY keeps its inspector value.
    /// </summary>
    public void SetWallPosition(float val)
    {
        wallX = val;
    }

    public void SetSlitSeperation(float val)
    {
        slitSeparation = val;
    }

    public void SetSlitWidth(float val)
    {
        slitWidth = val;
    }
}
