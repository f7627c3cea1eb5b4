/*
 * Moves the object down in its local space at moveSpeed units per second; initialPosition is not
 * read here.
 */
using UnityEngine;

public class EarthMoveDown : MonoBehaviour
{
    public Vector3 initialPosition;
    public float moveSpeed = 0.2f;

    void Start()
    {
    }

    private void Update()
    {
        transform.Translate(Vector3.down * moveSpeed * Time.deltaTime);
    }
}
