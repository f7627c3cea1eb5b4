/*
 * Each frame it computes a flux value for the coil from two point poles and raises OnInduction
 * with the rate of change of that value, scaled by 50, as a signed EMF. Start records the first
 * flux, so the first Update compares against a real baseline. The flux is the dot product of the
 * summed pole fields with the coil's forward axis.
 */
using System;
using UnityEngine;

public class DipoleFluxCalculator : MonoBehaviour
{
    [Header("References")]
    public Transform coil;
    public Transform northPole;
    public Transform southPole;

    [Header("Tuning")]
    public float poleStrength = 1f;
    public float distanceFalloff = 1.0f;
    public float minFluxChange = 0.000001f;

    private float lastFlux;

    public event Action<float> OnInduction; // signed EMF

    void Start()
    {
        lastFlux = CalculateFlux();
    }

    void Update()
    {
        float flux = CalculateFlux();
        float deltaFlux = flux - lastFlux;
        lastFlux = flux;

        // Changes smaller than minFluxChange report zero EMF, so listeners settle when nothing moves.
        if (Mathf.Abs(deltaFlux) < minFluxChange)
        {
            OnInduction?.Invoke(0f);
            return;
        }

        // The minus sign follows Faraday's law, so rising flux gives a negative EMF.
        float emf = -deltaFlux / Time.deltaTime;

        OnInduction?.Invoke(emf * 50);
    }

    float CalculateFlux()
    {
        Vector3 normal = coil.forward;

        Vector3 northField = PoleField(northPole.position, +1f);
        Vector3 southField = PoleField(southPole.position, -1f);

        Vector3 totalField = northField + southField;

        return Vector3.Dot(totalField, normal);
    }

    Vector3 PoleField(Vector3 polePos, float polarity)
    {
        Vector3 dir = coil.position - polePos;
        float dist = dir.sqrMagnitude + 0.0001f;

        Vector3 fieldDir = dir.normalized;
        // Example: with the pole 2 units away, poleStrength 1 and falloff 1, this gives 1 / (1 +
        // 4.0001) ≈ 0.2, and the south pole contributes the negative of that.
        float fieldStrength =
            polarity * poleStrength / (1f + distanceFalloff * dist);

        return fieldDir * fieldStrength;
    }
}
