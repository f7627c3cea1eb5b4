using TexDrawLib;
using TMPro;
using UnityEngine;

/// <summary>
/// A text field of a chapter's maths panel: a plain text, a formula (TEXDraw) text, or both.
/// </summary>
public class UITMPTextGUIs : MonoBehaviour
{
    [SerializeField] private TMP_Text tmpText;
    [SerializeField] private TEXDraw texDrawText;

    public TEXDraw GetTexDrawText() => texDrawText;

    public void SetTexts(string text)
    {
        if (tmpText) tmpText.text = text;
        if (texDrawText) texDrawText.text = text;
    }
}
