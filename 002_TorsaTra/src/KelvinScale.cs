/*
 * Maps a Kelvin temperature onto the height of a bar, reading the starting value from the bar's
 * current height on enable. Dragging raises OnTemperatureUpdate, and UpdateTemperature sets the
 * value without raising it.
 */
using System;
using UnityEngine;

public class KelvinScale : MonoBehaviour
{
    [Range(0, 373)]
    public float temperature;

    public GameObject scale;

    public float temperatureUpdateSpeed = 1;

    public float sensitivity = 0.1f;

    public float maxScale = 2f;

    public event Action<float> OnTemperatureUpdate;

    private Vector3 lastMousePosition;

    private void OnEnable()
    {
        temperature = Denormalize();
    }

    public void UpdateTemperature(float temperature)
    {
        this.temperature = temperature;
    }

    void Update()
    {
        scale.transform.localScale = new Vector3(scale.transform.localScale.x, Mathf.Clamp(Normalize(), 0f, maxScale), scale.transform.localScale.z);
    }

    private void OnMouseDown()
    {
        lastMousePosition = Input.mousePosition;
    }

    private void OnMouseDrag()
    {
        var currentPosition = Input.mousePosition;
        var delta = currentPosition - lastMousePosition;
        temperature += delta.y * sensitivity;
        lastMousePosition = currentPosition;
        OnTemperatureUpdate?.Invoke(temperature);
    }

    /// <summary>
    /// 373 K fills maxScale, so 273 K gives 273 × 2 / 373 ≈ 1.46; Update clamps the result to the
    /// range 0 to maxScale.
    /// </summary>
    private float Normalize() => temperature * maxScale / 373f;
    private float Denormalize() => scale.transform.localScale.y * 373 / maxScale;
}
