/*
 * Raises OnCollide with true when a collider tagged "Electron" enters this object's trigger.
 */
using System;
using UnityEngine;

public class NucleusCenter : MonoBehaviour
{
    public event Action<bool> OnCollide;
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Electron"))
        {
            OnCollide?.Invoke(true);
        }
    }
}
