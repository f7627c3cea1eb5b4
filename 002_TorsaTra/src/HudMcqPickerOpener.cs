using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A footer key that opens the exam picker. It hides itself where no picker is set, so a menu
/// without one shows no key.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Button))]
public sealed class HudMcqPickerOpener : MonoBehaviour
{
    [Tooltip("The picker this key opens. Set by the menu that hosts the footer; empty hides the key.")]
    public HudMcqPicker picker;

    private Button _key;

    private void Awake()
    {
        TryGetComponent(out _key);
    }

    private void OnEnable()
    {
        if (picker == null)
        {
            // With no picker the key deactivates itself. It stays hidden until something else
            // enables it again.
            gameObject.SetActive(false);
            return;
        }

        _key.onClick.AddListener(picker.Open);
    }

    private void OnDisable()
    {
        // This matches the check in OnEnable, so a removal is only tried where a listener could
        // have been added.
        if (picker != null)
        {
            _key.onClick.RemoveListener(picker.Open);
        }
    }
}
