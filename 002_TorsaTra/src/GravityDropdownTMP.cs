using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using TMPro;

public class GravityDropdownTMP : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown dropdown;     // assign in Inspector or auto-grab below
    [SerializeField] private PhysicsLabController physicsLabController;

    private void Awake()
    {
        if (dropdown == null)
        {
            dropdown = GetComponent<TMP_Dropdown>();    // auto-grab if attached to the dropdown object
        }
    }

    private void OnEnable()
    {
        dropdown.onValueChanged.AddListener(OnDropdownChanged);
        // Applies the current selection immediately, since the listener only fires on later
        // changes.
        OnDropdownChanged(dropdown.value);
    }

    private void OnDisable()
    {
        // Removing the listener pairs with OnEnable so re-enabling never adds a second one.
        dropdown.onValueChanged.RemoveListener(OnDropdownChanged);
    }

    /// <summary>
    /// Takes the first bracketed number, e.g. "Earth (9.81)" gives 9.81; exponents and commas are
    /// not matched.
    /// </summary>
    private static readonly Regex NumberInParens = new Regex(@"\(([-+]?\d*\.?\d+)\)", RegexOptions.Compiled);

    private void OnDropdownChanged(int index)
    {
        // Get the current option text (e.g., "Earth (9.81)" or with rich text)
        var text = dropdown.options[dropdown.value].text;

        float value = ExtractFloatFromParen(text);
        physicsLabController.earthGravity = value;
        physicsLabController.UpdateInfoText();
    }

    private float ExtractFloatFromParen(string s)
    {
        Match m = NumberInParens.Match(s);
        // No bracketed number sets gravity to 0.
        if (!m.Success) return 0f;

        // Parse with the invariant culture ("9.81")
        if (float.TryParse(
                m.Groups[1].Value,
                NumberStyles.Float,
                CultureInfo.InvariantCulture, out float f))
        {
            return f; // 9.81f
        }

        return 0f; // safety
    }
}
