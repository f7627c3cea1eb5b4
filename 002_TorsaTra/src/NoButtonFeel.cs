using UnityEngine;

/// <summary>
/// Marker component for UI elements that should not behave like buttons.
/// </summary>
[DisallowMultipleComponent]
public sealed class NoButtonFeel : MonoBehaviour
{
}
