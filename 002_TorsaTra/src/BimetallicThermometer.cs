/*
 * Raises OnHeat with true when a collider tagged Burner enters this object's trigger and with
 * false when it leaves; other colliders are ignored.
 */
using System;
using UnityEngine;

public class BimetallicThermometer : MonoBehaviour
{
    public event Action<bool> OnHeat; 

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Burner"))
        {
           OnHeat?.Invoke(true);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Burner"))
        {
            OnHeat?.Invoke(false);
        }
    }
}
