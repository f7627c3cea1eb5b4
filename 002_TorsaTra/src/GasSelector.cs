/*
 * Raises OnGasTypeSelection with its configured gas type when clicked.
 */
using System;
using UnityEngine;

public class GasSelector : MonoBehaviour
{
    public GasProperties.GasType gasType;

    private void OnMouseDown()
    {
        OnGasTypeSelection?.Invoke(gasType);
    }

    public event Action<GasProperties.GasType> OnGasTypeSelection;
}
