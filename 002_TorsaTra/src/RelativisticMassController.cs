using System;
using UnityEngine;

/// <summary>
/// Each frame, turns the chosen fraction of light speed into a Lorentz factor and a relativistic
/// mass, broadcasts them through static events, and moves the ship, a speed visual and the camera
/// along +X. The events are static, so listeners hear whichever instance raises them.
/// </summary>
public class RelativisticMassController : MonoBehaviour
{
    [Header("Scene References")]
    public Transform spaceship;
    public Transform speedVisual;
    public Camera mainCamera;

    public static Action<float> OnSpeedChanged;
    public static Action<float, float> OnMassChanged;

    [Header("Simulation Settings")]
    [Range(0f, 0.99f)] public float vAsFractionOfC = 0f;
    public float speedOfLight = 300f;
    public float restMass = 1f;

    [Header("Debug Values")]
    public float gamma = 1f;
    public float relativisticMass = 1f;

    public Vector3 cameraOffset = new Vector3(0f, 2f, -10f);

    float checkSpeed;
    void Update()
    {
        float v = vAsFractionOfC * speedOfLight;

        // Relativistic mass
        gamma = 1f / Mathf.Sqrt(1 - (v * v) / (speedOfLight * speedOfLight));
        relativisticMass = restMass * gamma;

        OnMassChanged?.Invoke(vAsFractionOfC, relativisticMass);

         // Trigger speed event only when it changes
        if (checkSpeed != vAsFractionOfC)
        {
            // The assignment sits inside the null-conditional call, so it only runs while a
            // listener exists. checkSpeed starts at 0, so starting at 0 fires nothing.
            OnSpeedChanged?.Invoke(checkSpeed = vAsFractionOfC);
        }

        // Move spaceship forward
        if (spaceship != null)
        {
            spaceship.position += Vector3.right * v * Time.deltaTime;
            speedVisual.position += Vector3.right * v * Time.deltaTime;

            mainCamera.transform.position = spaceship.position + cameraOffset;
        }
    }

    public void SetvAsFractionOfC(float val)
    {
        vAsFractionOfC = val;
    }

}
