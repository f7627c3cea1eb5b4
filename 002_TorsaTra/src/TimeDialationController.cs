/*
 * Each frame, advances an Earth clock by real time and a ship clock by real time divided by the
 * Lorentz factor, and moves the ship along +X with the camera following. Both clocks are broadcast
 * every frame, and the speed is broadcast only when it changes.
 */
using System;
using UnityEngine;

public class TimeDialationController : MonoBehaviour
{
    [Header("Scene References")]
    public Transform spaceship;
    public Transform earth;
    public Camera mainCamera;

    public static Action<float> OnSpeedChanged;
    public static Action<float, float> OnTimeChanged;

    [Header("Simulation Settings")]
    [Range(0f, 0.99f)] public float vAsFractionOfC = 0f;
    public float speedOfLight = 300f;

    public Vector3 cameraOffset = new Vector3(0f, 2f, -10f);

    [Header("Debug Times (seconds)")]
    public float earthTime;
    public float rocketTime;
    public float gamma = 1f;

    float checkSpeed;
    void Update()
    {
        float v = vAsFractionOfC * speedOfLight;

        // Time passes normally on Earth
        earthTime += Time.deltaTime;

        // Moving clock runs slower by gamma
        gamma = 1f / Mathf.Sqrt(1 - (v * v) / (speedOfLight * speedOfLight));
        // At 0.6 c, gamma is 1.25, so 10 s on Earth adds 8 s to the ship clock.
        rocketTime += Time.deltaTime / gamma;

        // Move spaceship forward
        spaceship.position += Vector3.right * v * Time.deltaTime;
        mainCamera.transform.position = spaceship.position + cameraOffset;

        OnTimeChanged?.Invoke(earthTime, rocketTime);

        // Trigger speed event only when it changes
        if (checkSpeed != vAsFractionOfC)
        {
            // As in RelativisticMassController, the assignment only runs while a listener exists,
            // and starting at 0 matches checkSpeed's initial 0, so nothing fires.
            OnSpeedChanged?.Invoke(checkSpeed = vAsFractionOfC);
        }
    }

    public void SetvAsFractionOfC(float val)
    {
        vAsFractionOfC = val;
    }
}
