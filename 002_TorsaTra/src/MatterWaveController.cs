/*
 * Moves an electron point once around a circle every pathLength / electronSpeed seconds, adding a
 * sine ripple of waveCount cycles per lap. Its position is blended by unfoldAmount toward an
 * unrolled, straight-line version of the same path.
 */
using UnityEngine;

public class MatterWaveController : MonoBehaviour
{
    [Header("Electron Orbital Settings")]
    [Range(1f, 10f)] public float orbitalRadius = 3f;
    [Range(0, 1)] public float unfoldAmount;

    [Header("Wave Properties")]
    public float waveAmplitude = 0.3f;
    public int waveCount = 3;
    public float electronSpeed = 1f;
    
    [Header("References")]
    public Transform electronPoint;

    private float pathLength;
    private float t;

    void Start()
    {
        if (electronPoint == null)
        {
            Debug.LogError("Please assign an Electron Point with a TrailRenderer!");
        }

        // Computed only here, so changing the radius later changes the drawn size but not the lap
        // time; with radius 3 and speed 1, a lap takes about 18.85 seconds.
        pathLength = 2 * Mathf.PI * orbitalRadius;
    }

    void Update()
    {
        if (electronPoint == null) return;

        // Move electron along path
        t += (electronSpeed / pathLength) * Time.deltaTime;
        if (t > 1f) t -= 1f;

        Vector3 position = GetWavePosition(t);
        electronPoint.localPosition = position;
    }

    Vector3 GetWavePosition(float t)
    {
        // Circular position
        float circumference = t * 2f * Mathf.PI * orbitalRadius;
        
        // Add wave pattern
        float wave = Mathf.Sin(t * waveCount * 2f * Mathf.PI) * waveAmplitude;
        
        // Y offset for 3D effect in circular mode
        float angle = t * 2f * Mathf.PI;
        // At t = 0.25 with radius 3, 3 waves and amplitude 0.3, wave is −0.3 and the circle point
        // is (0, 2.7). The unrolled point is (4.71, −0.3), so unfoldAmount 0.5 gives (2.36, 1.2).
        float orbitalX = Mathf.Cos(angle) * (orbitalRadius + wave);
        float orbitalY = Mathf.Sin(angle) * (orbitalRadius + wave);
        
        // Unfolded position
        Vector3 unfoldedPos = new Vector3(circumference, wave, 0);
        
        // Interpolate between orbital and unfolded positions
        return Vector3.Lerp(
            new Vector3(orbitalX, orbitalY, 0),
            unfoldedPos,
            unfoldAmount
        );
    }

    public void SetOrbitalRadius(float val)
    {
        orbitalRadius = val;
    }

    public void SetUnfoldOrbital(float val)
    {
        unfoldAmount = val;
    }

    public void SetAmplitude(float val)
    {
        waveAmplitude = val;
    }

    public void SetWaveCount(int val)
    {
        waveCount = val;
    }
}
