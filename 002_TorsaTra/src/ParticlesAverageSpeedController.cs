/*
 * Shows the heavy and light particle average speeds from the scene's GasProperties, refreshed
 * every frame.
 */
using TMPro;
using UnityEngine;

public class ParticlesAverageSpeedController : MonoBehaviour
{
    private GasProperties gasProperties;

    public TextMeshPro heavyParticlesAvgText;
    public TextMeshPro lightParticlesAvgText;

    private void OnEnable()
    {
        gasProperties = FindFirstObjectByType<GasProperties>();
    }

    private void Update()
    {
        // Two decimals with a TextMeshPro superscript, so 3.14159 renders as 3.14ms followed by a
        // raised -1.
        heavyParticlesAvgText.text = string.Format("{0:F2}ms<sup>-1</sup>", gasProperties.heavyParticlesAvgSpeed);
        lightParticlesAvgText.text = string.Format("{0:F2}ms<sup>-1</sup>", gasProperties.lightParticlesAvgSpeed);
    }
}
