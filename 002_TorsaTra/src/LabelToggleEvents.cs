using System;
using UnityEngine;

/// <summary>
/// Requests are dropped when nothing has subscribed, because Invoke runs on a null-checked
/// delegate.
/// </summary>
public static class LabelToggleEvents
{
    /// <summary>
    /// Request a label be shown (true) or hidden (false).
    /// </summary>
    public static event Action<GameObject, bool> OnRequestToggle;

    /// <summary>
    /// A null label never reaches subscribers.
    /// </summary>
    public static void RequestToggle(GameObject label, bool show)
    {
        if (label == null)
            return;

        OnRequestToggle?.Invoke(label, show);
    }
}
