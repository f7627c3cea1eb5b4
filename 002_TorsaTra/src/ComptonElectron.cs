/*
 * Once SetVelocity is called, moves its object in local space by the stored velocity every frame,
 * until Stop pauses it.
 */
using UnityEngine;

public class ComptonElectron : MonoBehaviour
{
    private Vector3 velocity;
    private bool isMoving = false;

    public void SetVelocity(Vector3 newVelocity)
    {
        velocity = newVelocity;
        isMoving = true;
    }

    void Update()
    {
        if (isMoving)
        {
            transform.localPosition += velocity * Time.deltaTime;
        }
    }

    public void Stop()
    {
        isMoving = false;
    }
}
