/*
 * Drives one row of particles as a longitudinal wave and draws the same wave as a transverse line.
 * Start spawns particleCount particles spaced along x. Each Update computes the phase k·x − ω·time
 * for every particle. It writes the sideways displacement into the line's points at
 * transverseWavePosition, and moves the particle along x by the same amount at
 * longitudinalWavePosition's height. It then resets and advances the wavelength marker and places
 * the amplitude arrow.
 */
using System.Collections.Generic;
using UnityEngine;

public class LongitudinalAndTransverseWave : MonoBehaviour
{
    public GameObject particlePrefab;
    public LineRenderer lineRenderer;
    public int particleCount = 100;
    public float spacing = 0.5f;
    List<GameObject> particles = new List<GameObject>();
    List<Vector3> positions = new List<Vector3>();
    [Range(0.1f, 1.5f)] public float amplitude = 1.0f;
    [Range(0.1f, 1f)] public float frequency = 1.0f;
    private float wavelength = 4f;
    public float speed = 1.0f;
    public Transform longitudinalWavePosition;
    public Transform transverseWavePosition;
    private float time = 0;
    public GameObject wavelengthGO;
    public Vector3 wavelengthGOInitPosition;
    public float wavelengthSpeed = 1.0f;
    public LineRenderer longAmplitudeLineRenderer;
    public GameObject longAmplitudeArrow;

    void Start()
    {
        for (int i = 0; i < particleCount; i++)
        {
            Vector3 pos = new Vector3(i * spacing, longitudinalWavePosition.position.y,
                longitudinalWavePosition.position.z);
            GameObject particle =
                Instantiate(particlePrefab, pos, Quaternion.identity, transform);
            particles.Add(particle);
        }
    }

    void Update()
    {
        positions.Clear();
        // speed scales only the time, so it changes how fast the wave runs without changing the
        // wavelength or frequency in the formula.
        time += Time.deltaTime * speed;
        // The wavelength is fixed at 4, so k = π/2. At spacing 0.5, the particle with index 4 sits
        // at x = 2, half a wavelength along.
        float k = 2 * Mathf.PI / wavelength;
        float omega = 2 * Mathf.PI * frequency; // angular frequency
        float y = 0;
        for (int i = 0; i < particles.Count; i++)
        {
            float x = i * spacing;
            float phase = k * x - omega * time; // apply the time delay
            // Starting from the current localPosition keeps the particle's own z, while x and y
            // are rewritten below.
            Vector3 pos = particles[i].transform.localPosition;
            y = amplitude * Mathf.Sin(phase);
            pos.y = y + transverseWavePosition.position.y;
            pos.x = x + transverseWavePosition.position.x;
            positions.Add(new Vector3(pos.x, pos.y, transverseWavePosition.position.z));
            pos.x = x + amplitude * Mathf.Sin(phase) + longitudinalWavePosition.position.x;
            pos.y = longitudinalWavePosition.position.y;
            particles[i].transform.localPosition = pos;
        }


        lineRenderer.positionCount = positions.Count;
        lineRenderer.SetPositions(positions.ToArray());

        // y still holds the last particle's displacement. When it is positive and the first
        // particle's transverse point is within 0.02 of the centre line, the marker snaps back to
        // its start. positions[0] needs at least one particle.
        if (y > 0 && Mathf.Abs(positions[0].y - transverseWavePosition.position.y) <= 0.02f)
        {
            wavelengthGO.transform.localPosition = wavelengthGOInitPosition;
        }

        UpdateWavelengthGO();
        UpdateAmplitudeArrows();
    }

    private void UpdateAmplitudeArrows()
    {
        longAmplitudeArrow.transform.position = new Vector3(longitudinalWavePosition.transform.position.x + amplitude,
            longAmplitudeArrow.transform.position.y, longAmplitudeArrow.transform.position.z);
        longAmplitudeLineRenderer.SetPosition(1, longAmplitudeArrow.transform.position);
    }

    private void UpdateWavelengthGO()
    {
        wavelengthGO.transform.Translate(wavelengthSpeed * Time.deltaTime * Vector3.right);
    }
}
