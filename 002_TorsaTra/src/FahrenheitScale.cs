/*
 * Maps a Fahrenheit temperature onto the height of a bar and back. On enable it reads the starting
 * temperature from the bar's current height. Dragging changes the value and raises
 * OnTemperatureUpdate, while UpdateTemperature sets it without raising the event.
 */
using System;
using UnityEngine;

public class FahrenheitScale : MonoBehaviour
{
    [Range(-459, 212)]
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
        // With sensitivity 0.1, ten pixels of upward drag add 1 degree. Range limits only the
        // Inspector, so dragging can pass it, and Update clamps the bar height instead.
        temperature += delta.y * sensitivity;
        lastMousePosition = currentPosition;
        OnTemperatureUpdate?.Invoke(temperature);
    }

    /// <summary>
    /// 671 is the span from −459 to 212, so with maxScale 2, 32 °F gives 491 × 2 / 671 ≈ 1.46.
    /// </summary>
    private float Normalize() => (temperature + 459) * (maxScale / 671f);
    private float Denormalize() => scale.transform.localScale.y * 671 / maxScale - 459;
}
