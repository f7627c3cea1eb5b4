/*
 * A panel whose button toggles a group of text objects on and off and recolours the button to
 * match. Start hides every text and shows the inactive colour, so the display agrees with
 * _isActive starting false. The ?. on the button skips wiring when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using EGF.UI;

[DisallowMultipleComponent]
public class BookToggleTextVisibility : UIPanelBase
{
    [SerializeField] protected GameObject[] bookTexts;
    [SerializeField] protected Color activeColor;
    [SerializeField] private Color deActiveColor;
    [SerializeField] protected Button bookBtn;
    [SerializeField] protected Image buttonImage;
    private bool _isActive;

    protected virtual void Start()
    {
        SetBookTextsActive(false);
        SetButtonColor(deActiveColor);
        bookBtn?.onClick.AddListener(ToggleBookTexts);
    }

    private void ToggleBookTexts()
    {
        _isActive = !_isActive;

        SetBookTextsActive(_isActive);
        SetButtonColor(_isActive ? activeColor : deActiveColor);
    }

    private void SetBookTextsActive(bool state)
    {
        foreach (GameObject text in bookTexts)
        {
            text?.SetActive(state);
        }
    }

    private void SetButtonColor(Color color)
    {
        if (buttonImage != null)
        {
            buttonImage.color = color;
        }
    }
}
