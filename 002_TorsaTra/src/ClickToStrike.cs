/*
 * Strikes the TuningFork on the same object when that object is clicked, then raises the static
 * OnForkHit event.
 */
using System;
using UnityEngine;

public class ClickToStrike : MonoBehaviour
{
    private TuningFork fork;
    public static EventHandler OnForkHit;

    void Start()
    {
        fork = GetComponent<TuningFork>();
    }

    void OnMouseDown()
    {
        fork.Strike();
        OnForkHit?.Invoke(this, EventArgs.Empty);
    }
}
