/*
 * Swaps a button's sprite between two images on each click.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToogleImageChange : MonoBehaviour
{
    [SerializeField] private Sprite onImage;
    [SerializeField] private Sprite offImage;
    [SerializeField] private Button button;

    private Image _buttonImage;
    private bool _isSelected;
    private void Start()
    {
        // Searches the button's first child and its descendants, that child included, for an
        // Image; the first click shows onImage.
        _buttonImage = button.transform.GetChild(0).GetComponentInChildren<Image>();
        button.onClick.AddListener(OnButtonImageChanged);
    }

    private void OnButtonImageChanged()
    {
        if (!_buttonImage)
        {
            return;
        }
        _isSelected = !_isSelected;
        _buttonImage.sprite = (_isSelected ? onImage : offImage);
    }

}
