/*
 * Raises OnClickedEvent when this object's collider is clicked, and flips a private flag.
 */
using System;
using UnityEngine;

public class Clickable : MonoBehaviour
{
    public event System.Action OnClickedEvent;
    private bool isActive;

    private void OnMouseDown()
    {
        OnClickedEvent?.Invoke();
        isActive = !isActive;
    }
}
