/*
 * While touching any collider, zeroes the body's velocity every physics step; touching an object
 * named Fork also disables its Dragger.
 */
using UnityEngine;

public class TripodController : MonoBehaviour
{
    public float maximumForceFeedback = 1;
    Rigidbody TripodRb;

    void OnEnable()
    {
        TripodRb = GetComponent<Rigidbody>();
    }

    void OnCollisionStay(Collision collision)
    {
        TripodRb.linearVelocity = Vector3.zero;

        if(collision.gameObject.name == "Fork")
        {
            GetComponent<Dragger>().enabled = false;
        }
    }
}
