/*
 * Raises OnHeat with true when a Burner-tagged collider enters this trigger, and with false when
 * it exits.
 */
using System;
using UnityEngine;

public class GasThermometer : MonoBehaviour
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
