/*
 * Moves the body sideways with the mouse and publishes whether it is sliding and in which
 * direction; ViscosityManager reads both each frame. Every drag frame moves the object by the
 * pixel change in x times moveSpeed and the frame time, whatever the state.
 */
using System;
using UnityEngine;

public partial class SlidingBody : MonoBehaviour
{
    public float moveSpeed = 5f;
    public Vector3 moveDirection = Vector3.right;
    private Vector3 lastMousePosition;
    public event Action<float> OnMovement;
    public volatile bool isMoving;
    private Rigidbody rb;

    private void OnMouseDown()
    {
        lastMousePosition = Input.mousePosition;
    }

    private void OnMouseDrag()
    {
        Vector3 mouseDelta = Input.mousePosition - lastMousePosition;

        // A rightward change of up to 0.5 pixels counts as stopped, above 0.5 as right, and below
        // −0.5 as left. A change from −0.5 to 0 leaves the previous state unchanged.
        if (mouseDelta.x > 0.0f && mouseDelta.x <= .5)
        {
            isMoving = false;
            moveDirection = Vector3.zero;
        }
        else if (mouseDelta.x > .5)
        {
            isMoving = true;
            moveDirection = Vector3.right;
            OnMovement?.Invoke(mouseDelta.x * Time.deltaTime);
        }
        else if (mouseDelta.x < -.5f)
        {
            isMoving = true;
            moveDirection = Vector3.left;
            OnMovement?.Invoke(mouseDelta.x * Time.deltaTime);
        }

        float moveAmount = mouseDelta.x * moveSpeed * Time.deltaTime;
        transform.position += new Vector3(moveAmount, 0, 0);

        lastMousePosition = Input.mousePosition;
    }

    private void OnMouseUp()
    {
        // Do NOT reset moveDirection here, only stop movement
        isMoving = false;
    }
}
