/*
 * Spins the object about its local up axis at -rollSpeed degrees per second while isPlaying is
 * set.
 */
using UnityEngine;

public class PollRoll : MonoBehaviour
{
    public float rollSpeed = 1f;
    public volatile bool isPlaying = false;

    private void Update()
    {
        if (isPlaying)
            transform.Rotate(Vector3.up, -rollSpeed * Time.deltaTime);
    }
}
