using TMPro;
using UnityEngine;

public class FPSCount : MonoBehaviour
{
    public TextMeshProUGUI fpsText;  // Reference to the UI Text element
    private float deltaTime = 0.0f;

    void Update()
    {
        // Calculate FPS
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f; // Smooth out FPS value
        // The moving average weights each new frame by 0.1, so a steady 0.0167 s frame time
        // settles at 60.
        float fps = 1.0f / deltaTime;

        // Display FPS
        fpsText.text = Mathf.Ceil(fps).ToString() + " FPS";
    }
}
