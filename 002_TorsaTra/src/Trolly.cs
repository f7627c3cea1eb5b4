/*
 * On the click frame only, sets the trolley's velocity to that frame's horizontal mouse movement
 * times moveSpeed along world X, with y and z zeroed.
 */
using UnityEngine;

public class Trolly : MonoBehaviour
{
    public float moveSpeed = 10;
    public Rigidbody rb;
    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            float x = Input.GetAxis("Mouse X");
            rb.linearVelocity = new Vector3(x * moveSpeed, 0, 0);
        }
    }
}
