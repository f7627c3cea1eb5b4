using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A HUD key that opens its drop-down panel when clicked; what sits on the panel (a language option, a
/// guide button, a contents entry) closes it through <see cref="Close"/>.
/// </summary>
public class HudPanelKey : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] GameObject panel;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (panel != null) panel.SetActive(!panel.activeSelf);
    }

    public void Close()
    {
        if (panel != null) panel.SetActive(false);
    }
}
