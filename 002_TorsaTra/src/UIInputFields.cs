using TMPro;
using UnityEngine;

/// <summary>
/// An input field of a chapter's maths panel, under its title.
/// </summary>
public class UIInputFields : MonoBehaviour
{
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_InputField inputField;

    public TMP_InputField GetInputField() => inputField;

    public void SetTitle(string title)
    {
        if (titleText) titleText.text = title;
    }
}
