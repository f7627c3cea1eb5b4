using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A toggle of a chapter's maths panel, with its label.
/// </summary>
public class UITogglers : MonoBehaviour
{
    [SerializeField] private Toggle toggle;
    [SerializeField] private TMP_Text togglerText;

    public Toggle GetToggler() => toggle;

    public void SetTogglerText(string text)
    {
        if (togglerText) togglerText.text = text;
    }
}
