/*
 * Draws a sine-shaped photon as a LineRenderer polyline and, once StartMovement is called, slides
 * it along its direction each frame while advancing the wave phase. Start runs SetupWave, which
 * caches the renderer that UpdateWaveShape needs before it draws anything. The setters only change
 * fields, so their effect shows at the next redraw, which happens only while the wave is moving.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class PhotonWaveCompton : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Line renderer for the wave")]
    private LineRenderer lineRenderer;

    [Header("Wave Properties")]
    [Tooltip("Direction of wave propagation")]
    private Vector3 direction = Vector3.right;
    [Tooltip("Speed of wave propagation")]
    private float speed = 2f;
    [Tooltip("Wavelength of the photon")]
    private float wavelength = 0.5f;
    [Tooltip("Amplitude of the wave")]
    private float amplitude = 0.2f;
    [Tooltip("Color of the photon")]
    private Color photonColor = Color.red;
    [Tooltip("Number of segments in the wave")]
    private int segments = 50;
    [Tooltip("Length of the wave")]
    private float waveLength = 3f;

    private bool isMoving = false;
    private float timeOffset = 0f;

    private void Start()
    {
        SetupWave();
    }

    private void Update()
    {
        if (isMoving)
        {
            // Move the wave in its direction
            transform.localPosition += direction * speed * Time.deltaTime;
            // One unit of timeOffset shifts the pattern by one full cycle, so at speed 2 the phase
            // advances 4 cycles per second.
            timeOffset += Time.deltaTime * speed * 2f; // Animate the wave pattern
            UpdateWaveShape();
        }
    }

    private void SetupWave()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.material.color = photonColor;
        lineRenderer.startWidth = 0.05f;
        lineRenderer.endWidth = 0.05f;
        lineRenderer.positionCount = segments;
        UpdateWaveShape();
    }

    private void UpdateWaveShape()
    {
        if (lineRenderer == null) return;

        for (int i = 0; i < segments; i++)
        {
            // Spreads the points evenly from -waveLength/2 to +waveLength/2, so with 50 segments
            // and length 3, i=0 gives -1.5 and i=49 gives 1.5; this needs at least 2 segments.
            float x = (float)i / (segments - 1) * waveLength - waveLength / 2;
            // Here wavelength is the length of one cycle and waveLength is the total drawn length,
            // so 3 / 0.5 shows 6 cycles.
            float A = (x / wavelength + timeOffset) * 2 * Mathf.PI;
            float y = amplitude * Mathf.Sin(A);

            Vector3 position = transform.localPosition + (direction * x) + (Vector3.up * y);
            lineRenderer.SetPosition(i, position);
        }
    }

    public void SetDirection(Vector3 newDirection)
    {
        // Normalizing makes speed mean units per second whatever length the caller passes.
        direction = newDirection.normalized;
        transform.localRotation = Quaternion.LookRotation(direction, Vector3.up);
    }

    public void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
    }

    public void SetWavelength(float newWavelength)
    {
        wavelength = newWavelength;
    }

    public void SetAmplitude(float newAmplitude)
    {
        amplitude = newAmplitude;
    }

    public void SetColor(Color newColor)
    {
        photonColor = newColor;
        if (lineRenderer != null)
        {
            lineRenderer.material.color = photonColor;
        }
    }

    // Control functions
    public void StartMovement()
    {
        isMoving = true;
    }

    public void StopMovement()
    {
        isMoving = false;
    }
}
