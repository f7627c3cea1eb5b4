using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adapter from a UI <see cref="Button"/> to a <see cref="LabelVisibilityChannel"/>.
/// The button just flips the channel.
/// </summary>
public class LabelToggleButton : MonoBehaviour
{
    [SerializeField] LabelVisibilityChannel channel;
    [SerializeField] Button button;

    void Awake()
    {
        // Listeners are added in Awake and removed in OnDestroy, so a disabled button object still
        // toggles.
        if (button != null)
            button.onClick.AddListener(OnClicked);
    }

    void OnDestroy()
    {
        if (button != null)
            button.onClick.RemoveListener(OnClicked);
    }

    void OnClicked()
    {
        // An unassigned channel makes a click do nothing.
        if (channel != null)
            channel.Toggle();
    }
}
