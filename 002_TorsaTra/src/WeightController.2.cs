using System;
using UnityEngine;

/// <summary>
/// A weight that reports to its listener only on its first collision.
/// </summary>
public class WeightController : MonoBehaviour
{
    public float weight = 5f;
    public event Action<bool> OnCollideWithBusket;
    private bool isDropped;

    private void OnCollisionEnter(Collision collision)
    {
        // Later collisions, such as other weights landing on top, must not stretch the spring
        // again.
        if (!isDropped)
        {
            OnCollideWithBusket?.Invoke(true);
            isDropped = true;
        }
    }
}
