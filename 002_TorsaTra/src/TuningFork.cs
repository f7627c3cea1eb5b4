using UnityEngine;

/// <summary>
/// A tuning fork of the resonance lab: it has a frequency, and vibrates from the moment it is
/// struck (ClickToStrike, or ResonanceDetector when it resonates) until it is stopped
/// (ResonanceController.StopVibrations). Its sound, if it has one, plays while it vibrates.
/// </summary>
public class TuningFork : MonoBehaviour
{
    [SerializeField] private float frequency = 256f;

    private bool vibrating;

    public float GetFrequency() => frequency;

    public void SetFrequency(float value) => frequency = value;

    public bool IsVibrating() => vibrating;

    public void Strike() => SetVibrationStatus(true);

    public void SetVibrationStatus(bool status)
    {
        vibrating = status;
        if (TryGetComponent(out AudioSource sound))
        {
            if (status) sound.Play();
            else sound.Stop();
        }
    }
}
