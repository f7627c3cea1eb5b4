using UnityEngine;

/// <summary>
/// A tuning fork of the resonance lab: holds its frequency and whether it is vibrating; striking
/// it sets it vibrating.
/// </summary>
public class TuningFork : MonoBehaviour
{
    [SerializeField] private float frequency = 256f;
    private bool vibrating;

    public float GetFrequency()
    {
        return frequency;
    }

    public void SetFrequency(float value)
    {
        frequency = value;
    }

    public bool IsVibrating()
    {
        return vibrating;
    }

    public void SetVibrationStatus(bool value)
    {
        vibrating = value;
    }

    public void Strike()
    {
        vibrating = true;
    }
}
