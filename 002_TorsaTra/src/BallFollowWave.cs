using UnityEngine;

public class BallFollowWave : MonoBehaviour
{
    public TransverseWaveEdge wave;
    public float offsetY = 0.5f; // Offset to avoid being exactly on the wave
    public float moveSpeed = 2f; // Speed of movement along the x-axis

    private float xPos = 0f; // Horizontal position

    private void Update()
    {
        // Update the horizontal position
        xPos += moveSpeed * Time.deltaTime;

        // Calculate the wave height at the current x position
        float waveHeight = wave.amplitude * Mathf.Sin((xPos + Time.time * wave.speed) * wave.frequency);

        // Set the ball's position
        transform.position = new Vector3(xPos, waveHeight + offsetY, 0f);
    }
}
