/*
 * Each Space key press spawns a copy of ballPrefab at spawnPoint and sets its velocity once,
 * reading initialVelocity in spawnPoint's local axes.
 */
using UnityEngine;

public class BallSpawner : MonoBehaviour
{
    public GameObject ballPrefab;
    public Transform spawnPoint;
    public Vector3 initialVelocity = new Vector3(3f, 0f, 0f);

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            GameObject newBall = Instantiate(ballPrefab, spawnPoint.position, Quaternion.identity);
            Rigidbody rb = newBall.GetComponent<Rigidbody>();
            // The velocity is rotated but not scaled: a spawnPoint turned 90° about Y turns
            // (3,0,0) into roughly (0,0,-3).
            rb.linearVelocity = spawnPoint.TransformDirection(initialVelocity);
        }
    }
}
