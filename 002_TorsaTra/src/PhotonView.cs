/*
 * Moves a photon back and forth and draws a Gaussian energy curve for the values pushed in by
 * UpdatePhoton, which also recolours both and restarts the motion. Nothing moves until a positive
 * frequency arrives.
 */
using UnityEngine;
using TMPro;

public class PhotonView : MonoBehaviour
{
    public GameObject photon;

    public LineRenderer energyGraph;

    public TextMeshPro frequencyText;
    public TextMeshPro energyText;
    public TextMeshPro wavelengthText;

    public float baseSpeed = 2f;

    public int graphSegments = 100;
    public float graphHeight = 2f;

    private float frequency;
    private float wavelength;
    private float energyEV;
    private Color photonColor;
    private float timeOffset;

    void Start()
    {
        energyGraph.positionCount = graphSegments;
    }

    public void UpdatePhoton(float frequency, float energyEV, float wavelength, Color photonColor)
    {
        this.frequency = frequency;
        this.wavelength = wavelength;
        this.energyEV = energyEV;
        this.photonColor = photonColor;

        // Restarting the time at zero puts the photon at (0, 0.5, 0) after each update.
        timeOffset = Time.time;

        photon.GetComponent<Renderer>().material.color = photonColor;

        UpdateEnergyGraph();
    }

    void Update()
    {
        if (frequency > 0)
        {
            float t = Time.time - timeOffset;

            // Speed rises only with the logarithm of frequency: 5e14 Hz gives log10 ≈ 14.7 and, at
            // baseSpeed 2, about 5.9 rad/s.
            float zigzagSpeed = baseSpeed * Mathf.Log10(frequency) * 0.2f;

            float zigzag = Mathf.Sin(t * zigzagSpeed) * 3f;

            // Since cos 2θ = 1 − 2 sin²θ, the photon follows an arc from y 0.5 at the centre down
            // to -0.5 at x = ±3.
            float yOffset = Mathf.Cos(t * zigzagSpeed * 2f) * 0.5f;
            photon.transform.position = new Vector3(zigzag, yOffset, 0);
        }
    }

    private void UpdateEnergyGraph()
    {
        for (int i = 0; i < graphSegments; i++)
        {
            // x goes from -5 up to just below 5. The peak sits at energyEV × 0.1, and the whole
            // curve is lowered by 2.
            float x = ((float)i / graphSegments) * 10 - 5;
            float sigma = 0.5f;
            float y = graphHeight * Mathf.Exp(-Mathf.Pow(x - energyEV * 0.1f, 2) / (2 * sigma * sigma));

            energyGraph.SetPosition(i, new Vector3(x, y - 2f, 0));
        }

        energyGraph.startColor = photonColor;
        energyGraph.endColor = photonColor;
    }

}
