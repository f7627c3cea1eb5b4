/*
 * Colours the Image found on a button or its children (inactive ones included) with a selected or
 * default colour. SetSelected sets the state directly and finds the Image itself if called before
 * Start. OnButtonColorChanged flips the stored state, and does nothing until the Image has been
 * found.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonColorControll : MonoBehaviour
{
    [SerializeField] private Color selectedColor;    
    [SerializeField] private Color defaultColor;
    [SerializeField] private Button button;
    
    private Image _buttonImage;
    private bool _isSelected = false;

    void Start()
    {
        _buttonImage = button.GetComponentInChildren<Image>(true);
    }
    
    public void SetSelected(bool selected)
    {
        _isSelected = selected;
        if (_buttonImage == null && button != null)
        {
            _buttonImage = button.GetComponentInChildren<Image>(true);
        }

        if (_buttonImage)
        {
            _buttonImage.color = selected ? selectedColor : defaultColor;
        }
    }

    public void OnButtonColorChanged()
    {
        if (!_buttonImage) return;
        
        _isSelected = !_isSelected;
        _buttonImage.color = _isSelected ? selectedColor : defaultColor;
    }
}
