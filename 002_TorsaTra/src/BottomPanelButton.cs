/*
 * Wraps one bottom-bar tab: it forwards its button's click as an event carrying this instance, and
 * lets the owning bar set interactability, background color and label.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BottomPanelButton : MonoBehaviour
{
    public event Action<BottomPanelButton> OnButtonClicked;

    [SerializeField] private Button m_Button;
    [SerializeField] private Image m_Image;
    [SerializeField] private TextMeshProUGUI m_Text;
    /// <summary>
    /// When set, SetActiveState still changes interactability but leaves the image color as it is.
    /// </summary>
    public bool KeepImageClear { get; set; }
    private void OnEnable()
    {
        // A named listener is removed again on disable, so each enable adds exactly one.
        m_Button.onClick.AddListener(HandleButtonClick);
    }

    private void OnDisable()
    {
        m_Button.onClick.RemoveListener(HandleButtonClick);
    }

    private void HandleButtonClick()
    {
        OnButtonClicked?.Invoke(this);
    }

    public void SetActiveState(bool state, Color color)
    {
        m_Button.interactable = state;
        if (!KeepImageClear)
            m_Image.color = color;
    }

    public void SetTextColor(Color color)
    {
        m_Text.color = color;
    }

    public void SetText(string sectionText)
    {
        m_Text.text = sectionText;
    }
}
