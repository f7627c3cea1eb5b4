/*
 * Slides the cue along its forward axis while the left mouse button is held, using only horizontal
 * mouse movement. It reports contact with objects tagged Ball through OnCollision.
 */
using System;
using UnityEngine;

public class CueController : MonoBehaviour
{
    public float moveSpeed = 5f;
    private bool isDragging = false;
    private Vector3 lastMousePosition;

    public event Action<GameObject> OnCollision;

    void Update()
    {
        // The button is read anywhere on screen, not only over the cue.
        if (Input.GetMouseButtonDown(0))
        {
            isDragging = true;
            lastMousePosition = Input.mousePosition;
        }

        if (Input.GetMouseButtonUp(0))
        {
            isDragging = false;
        }

        if (isDragging)
        {
            Vector3 currentMousePosition = Input.mousePosition;
            Vector3 deltaMouse = currentMousePosition - lastMousePosition;
            float dragDistance = deltaMouse.x; // Track distance only along the horizontal axis
            // A drag to the right moves the cue backwards. For example, 20 px with moveSpeed 5 and
            // deltaTime 0.016 moves it 1.6 units along −forward.
            transform.position -= transform.forward * dragDistance * moveSpeed * Time.deltaTime;
            lastMousePosition = currentMousePosition;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Ball")) 
        { 
            OnCollision?.Invoke(collision.gameObject);
        }
    }
}
