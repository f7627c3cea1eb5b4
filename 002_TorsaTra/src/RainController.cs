using UnityEngine;

/// <summary>
/// The rain of the rain-and-umbrella lesson: keeps the rain and wind intensities it is given and,
/// while autoUpdate is on, slants the falling rain along the wind every frame.
/// </summary>
public class RainController : MonoBehaviour
{
    public bool autoUpdate;
    private float rain;
    private float wind;

    public void OnRainChanged(float value)
    {
        rain = value;
    }

    public void OnWindChanged(float value)
    {
        wind = value;
    }

    public void StartSimulation()
    {
        autoUpdate = true;
    }

    private void Update()
    {
        if (!autoUpdate) return;
        // Rain falling at speed rain and blown at speed wind leans from the vertical by atan(wind / rain).
        transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(wind, rain) * Mathf.Rad2Deg);
    }
}
