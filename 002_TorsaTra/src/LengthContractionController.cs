/*
 * Moves a ship along +x at a fraction of a scene speed of light and squashes its x scale by the
 * Lorentz contraction factor, while the speed visual and the camera move with it.
 * OnContractionChanged fires every frame; OnSpeedChanged fires only when the fraction differs from
 * the last one reported.
 */
using UnityEngine;

public class LengthContractionController : MonoBehaviour
{
    public static System.Action<float> OnSpeedChanged;
    public static System.Action<float,float> OnContractionChanged;


    [Header("Scene References")]
    public Transform spaceship;
    public Transform speedVisual;
    public Camera mainCamera;

    [Header("Simulation Settings")]
    public float speedOfLight = 300f;
    [Range(0, 0.99f)] public float vAsFractionOfC;
    public Vector3 cameraOffset = new Vector3(0,2,-10);

    [Header("Debug Values")]
    public float gamma = 1f;
    public float contractionFactor = 1f;

    private float checkSpeed;
    private Vector3 originalScale;

    void Start()
    {
        // Captured once, so each frame scales from the unscaled size instead of compounding.
        originalScale = spaceship.localScale;
    }

    void Update()
    {
        float v = vAsFractionOfC * speedOfLight;
        // Lorentz factor
        gamma = 1 / Mathf.Sqrt(1 - (v*v) / (speedOfLight * speedOfLight));
        // Contraction along motion axis (assume x)
        contractionFactor = Mathf.Sqrt(1 - (v*v) / (speedOfLight * speedOfLight));
        spaceship.localScale = new Vector3(
            originalScale.x * contractionFactor,
            originalScale.y,
            originalScale.z
        );

        // Move ship forward
        spaceship.position += Vector3.right * v * Time.deltaTime;

        // Move speed visual along with ship
        speedVisual.position += Vector3.right * v * Time.deltaTime;

        // Camera follows ship
        mainCamera.transform.position = spaceship.position + cameraOffset;
        OnContractionChanged?.Invoke(vAsFractionOfC, contractionFactor);
        // checkSpeed starts at 0, so a speed of 0 raises no event until the speed changes.
        if(checkSpeed != vAsFractionOfC)
        {
            OnSpeedChanged?.Invoke(checkSpeed = vAsFractionOfC);
        } 
    }

    public void SetvAsFractionOfC(float val)
    {
        vAsFractionOfC = val;
    }
}
