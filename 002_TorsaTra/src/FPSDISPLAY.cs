/*
 * Shows frames per second from a moving average of unscaled frame time. Each frame moves the
 * average 10% toward the latest delta, so timeScale does not affect the reading.
 */
using UnityEngine;
using TMPro;

public class FPSDISPLAY : MonoBehaviour
{
    public TextMeshProUGUI fpsText;
    private float deltaTime = 0.0f;

    void Update()
    {
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f; // Smooth FPS calculation
        float fps = 1.0f / deltaTime;
        fpsText.text = string.Format("FPS: {0}", Mathf.Ceil(fps));
    }
}
