/*
 * Raises OnHeat with true when a collider tagged Burner enters this object's trigger, and with
 * false when it leaves.
 */
using System;
using UnityEngine;

public class ElectricThermometer : MonoBehaviour
{
    public event Action<bool> OnHeat;
    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Burner"))
        {
            OnHeat?.Invoke(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Burner"))
        {
            OnHeat?.Invoke(false);
        }
    }
}
