using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Switches a password field between hidden and plain text and swaps the button icon to match.
/// </summary>
public class PasswordShowHide : MonoBehaviour
{
    [SerializeField]  private Button passwordVisibilityBtn;
    [SerializeField] private TMP_InputField password;
    // Reference to the input field
    private bool _isPasswordVisible = false;
    // Reference to the toggle sprites (show and hide)
    [SerializeField]private Sprite showIcon;
    [SerializeField]private Sprite hideIcon;

    void Start()
    {
        // Clears Inspector-assigned listeners so a click toggles exactly once.
        passwordVisibilityBtn.onClick.RemoveAllListeners();

        // Add listener to the toggle button
        passwordVisibilityBtn.onClick.AddListener(TogglePasswordVisibility);
    }

    private void TogglePasswordVisibility()
    { 
        if (password == null) return;
        // Toggle the password visibility state   
        _isPasswordVisible = !_isPasswordVisible;

        // Set input field content type based on toggle state
         password.contentType =_isPasswordVisible ?  TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
         // Needed so the displayed text redraws in the new content type immediately.
         password.ForceLabelUpdate();

        // Change the button sprite based on the visibility state
        if (passwordVisibilityBtn != null && passwordVisibilityBtn.image != null)
        {
            // showIcon is shown while the password is visible, hideIcon while it is masked.
            passwordVisibilityBtn.image.sprite = _isPasswordVisible ? showIcon : hideIcon;
        }
    }
}
