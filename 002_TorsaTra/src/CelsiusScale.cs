/*
 * Maps a Celsius temperature from −273 to 100 onto the y scale of a bar, from 0 to maxScale.
 * Dragging the mouse over the object changes the temperature by the vertical pixel movement times
 * sensitivity and raises OnTemperatureUpdate. On enable the starting temperature is read back from
 * the bar's current scale.
 */
using System;
using UnityEngine;

public class CelsiusScale : MonoBehaviour
{
    [Range(-273, 100)]
    public float temperature;
    public float temperatureUpdateSpeed = 1f; 
    public float sensitivity = 0.1f;
    public float maxScale = 2f;
    public GameObject scale;

    private Vector3 lastMousePosition;

    public event Action<float> OnTemperatureUpdate;

    private void OnEnable()
    {
        temperature = Denormalize();
    }

    public void UpdateTemperature(float temperature)
    {
        this.temperature = temperature;
    }

    private void Update()
    {
        scale.transform.localScale = new Vector3(scale.transform.localScale.x, Mathf.Clamp(Normalize(), 0, maxScale), scale.transform.localScale.z);
    }

    private void OnMouseDown()
    {
        lastMousePosition = Input.mousePosition;
    }

    private void OnMouseDrag()
    {
        var delta = Input.mousePosition - lastMousePosition;
        // The temperature itself is not clamped; Update clamps only the bar's scale, so dragging
        // can move the value past either end.
        temperature += delta.y * sensitivity;
        lastMousePosition = Input.mousePosition;

        OnTemperatureUpdate?.Invoke(temperature);
    }

    private float Normalize()
    {
        // With maxScale 2, 0 °C gives 273·2/373 ≈ 1.46, and 100 °C gives 2.
        return (temperature + 273) * (maxScale / 373);
    }

    private float Denormalize()
    {
        // Inverse of Normalize: a y scale of 1.46 with maxScale 2 gives about 0 °C.
        return scale.transform.localScale.y * 373 / maxScale - 273;
    }

}
