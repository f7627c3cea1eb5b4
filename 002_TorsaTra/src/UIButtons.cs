using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button of a chapter's maths panel, with its label.
/// </summary>
public class UIButtons : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private TMP_Text buttonText;

    public Button GetButton() => button;

    public void SetButtonText(string text)
    {
        if (buttonText) buttonText.text = text;
    }
}
