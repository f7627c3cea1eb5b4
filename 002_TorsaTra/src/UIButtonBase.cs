/*
 * Flips a stored state and colors an Image to match, through a virtual method that derived classes
 * can override.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButtonBase : MonoBehaviour
{
    [SerializeField] private Color selectedColor;
    [SerializeField] private Color defaultColor;
    [SerializeField] private Image buttonImage;
    private bool isSelected;

    protected virtual void OnButtonColorChanged()
    {
        if (!buttonImage)
        {
            return;
        }

        // Each call flips the state, so calls alternate selectedColor and defaultColor, starting
        // with selectedColor.
        isSelected = !isSelected;
        buttonImage.color = isSelected ? selectedColor : defaultColor;
    }
}
