using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// One tab button on the comparison popup, shown only when a section/subsection carries more
/// than one <see cref="ComparisonData"/>.
/// </summary>
public class ComparisonTabView : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private TextMeshProUGUI label;

    [Tooltip("Switched on while this tab is the selected one.")]
    [SerializeField] private GameObject selectedLook;

    /// <summary>
    /// Bind this instance to the comparison at the same strip position.
    ///
    /// Callers hand in the title already resolved through <see cref="ComparisonData.Resolve"/>.
    /// </summary>
    public void Bind(string title, bool selected, UnityEngine.Events.UnityAction onClick)
    {
        label.text = title;
        selectedLook.SetActive(selected);

        // Pooled tabs are rebound on every refresh; clearing first stops callbacks piling up on
        // the button.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onClick);
    }
}
