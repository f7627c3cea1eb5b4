/*
 * Draws a travelling sine wave on a LineRenderer and reduces its amplitude each time it passes a
 * polarizer. Start must run before the caller invokes UpdateWave, because Start sizes the line and
 * the position buffer.
 */
using UnityEngine;

public class LightWave : MonoBehaviour
{

    [SerializeField] private int segments = 100;
    [SerializeField] public float Wavelength = 1f;
    [SerializeField] public float Amplitude = 0.3f;
    [SerializeField] private float speed = 1f;

    private LineRenderer lineRenderer;
    private Vector3[] positions;
    
    [SerializeField] private Vector3 pos;

    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        if (lineRenderer == null)
        {
            lineRenderer = gameObject.AddComponent<LineRenderer>();
        }

        lineRenderer.useWorldSpace = false;
        lineRenderer.positionCount = segments;
        lineRenderer.startWidth = 0.05f;
        lineRenderer.endWidth = 0.05f;
        lineRenderer.material.color = Color.green;

        positions = new Vector3[segments];
    }

    public void UpdateWave(Polarizer[] polarizers)
    {
        const float length = 10f; 
        // x runs from 0 to the length minus one step, for example 0 to 9.9 for 100 segments.
        float stepX = length / segments;

        float[] polarizerPositions = new float[polarizers.Length];
        for (int i = 0; i < polarizers.Length; i++)
        {
            // Polarizers sit evenly inside the length; two of them land at about 3.33 and 6.67.
            polarizerPositions[i] = (i + 1) * length / (polarizers.Length + 1);
        }

        float amplitude = Amplitude;
        float lastPolarizerAngle = 0f;
        int passedPolarizers = 0;

        for (int i = 0; i < segments; i++)
        {
            float x = i * stepX;
            float t = (x / Wavelength - Time.time * speed) * 2 * Mathf.PI;
            float y = amplitude * Mathf.Sin(t);

            for (int j = 0; j < polarizers.Length; j++)
            {
                if (x > polarizerPositions[j])
                {
                    // Because x only grows, each polarizer is applied once, in order, when the
                    // first point passes it. Points before it keep the earlier amplitude.
                    if (j == passedPolarizers)
                    {
                        float angleRad = polarizers[j].Angle - lastPolarizerAngle;
                        // Angles are in degrees, and each is measured from the previous polarizer,
                        // the first from 0. For example, 0.3 through 45° gives 0.15, and a
                        // following 90° gives 0.075.
                        amplitude *= Mathf.Pow(Mathf.Cos(Mathf.Deg2Rad * (angleRad)), 2);
                        lastPolarizerAngle = polarizers[j].Angle;
                        passedPolarizers++;
                    }
                }
            }

            // Only x and z are offset by pos; y is the raw wave height.
            positions[i] = new Vector3(x + pos.x, y,0 + pos.z);
        }

        lineRenderer.SetPositions(positions);
    }
}
