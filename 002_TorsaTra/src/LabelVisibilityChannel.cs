using System;
using UnityEngine;

/// <summary>
/// Shared toggle state for label visibility. UI buttons, keys, and other
/// triggers all point at the same asset; labels subscribe directly.
/// </summary>
[CreateAssetMenu(fileName = "LabelVisibilityChannel", menuName = "Biology/Label Visibility Channel")]
public class LabelVisibilityChannel : ScriptableObject
{
    [SerializeField] bool startVisible = true;

    public bool IsVisible { get; private set; }

    public event Action<bool> OnChanged;

    /// <summary>
    /// Visibility is reset whenever the asset is enabled, so a runtime state is not kept across
    /// reloads.
    /// </summary>
    void OnEnable()
    {
        IsVisible = startVisible;
    }

    public void Toggle()
    {
        SetVisible(!IsVisible);
    }

    public void SetVisible(bool visible)
    {
        // Setting the current value raises no event, which stops feedback loops between listeners.
        if (IsVisible == visible)
            return;
        IsVisible = visible;
        OnChanged?.Invoke(IsVisible);
    }
}
