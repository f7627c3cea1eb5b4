/*
 * Scrolls the object down along its own up axis at moveSpeed per second. Once its world y reaches
 * reinstiantePosition it snaps back to initialPosition, so it loops.
 */
using UnityEngine;

public class BackgroundSky : MonoBehaviour
{
    public float moveSpeed = 1;

    public float reinstiantePosition = -20;

    public Vector3 initialPosition;

    private void Update()
    {
        transform.Translate(moveSpeed * Time.deltaTime * -transform.up, Space.Self);
        if (transform.position.y <= reinstiantePosition)
        {
            transform.position = initialPosition;
        }
    }
}
