/*
 * Colors an Image on this object as a toggle. A click flips the selected state, hovering shows the
 * selected color, and leaving restores the color for the current state. The Image is looked up on
 * this same object in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TestToggleButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler,  IPointerExitHandler
{
    [SerializeField] private UnityEngine.Color selectedColor;
    [SerializeField] private UnityEngine.Color defaultColor;

    private UnityEngine.UI.Image _buttonImage;


    private bool _isSelected;


    private void Start()
    {
        _buttonImage = GetComponent<UnityEngine.UI.Image>();
        _buttonImage.color = defaultColor;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!_buttonImage)
        {
            return;
        }

        _isSelected = !_isSelected;
        _buttonImage.color = _isSelected ? selectedColor : defaultColor;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!_buttonImage)
        {
            return;
        }

        // Hover always shows selectedColor, whatever the state; exit then restores the state's
        // color.
        _buttonImage.color = selectedColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!_buttonImage)
        {
            return;
        }

        _buttonImage.color = _isSelected ? selectedColor : defaultColor;
    }
}
