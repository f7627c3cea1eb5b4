/*
 * Holds a sprite and a TextMeshPro label assigned in the Inspector, lets other code read both, and
 * sets the label's text.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class AngleIndicatorWithTextController : MonoBehaviour
{
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField]private TextMeshPro textMeshPro;

    public void SetText(string value)
    {
        textMeshPro.text = value;
    }

    public SpriteRenderer GetSpriteRenderer()
    {
        return spriteRenderer;
    }

    public TextMeshPro GetTextMeshPro()
    {
        return textMeshPro;
    }
}
