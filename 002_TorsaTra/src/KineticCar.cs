/*
 * Reports the name of anything this body collides with through OnCollide.
 */
using System;
using UnityEngine;

public class KineticCar : MonoBehaviour
{
    public event Action<string> OnCollide;
    private void OnCollisionEnter(Collision collision)
    {
        OnCollide?.Invoke(collision.gameObject.name);
    }
}
