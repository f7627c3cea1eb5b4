/*
 * Scrolls the object each frame at moveSpeed and jumps it back to initialPosition once its world x
 * falls to reinstantiateDistance or below.
 */
using UnityEngine;

public class MoveSkyLeft : MonoBehaviour
{
    public float moveSpeed = 1f;
    public float reinstantiateDistance = -25f;
    public Vector3 initialPosition;

    void Start()
    {

    }

    void Update()
    {
        transform.Translate(transform.right * moveSpeed * Time.deltaTime);
        if (transform.position.x <= reinstantiateDistance)
        {
            transform.position = initialPosition;
        }
    }
}
