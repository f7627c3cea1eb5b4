/*
 * Opens the device's on-screen keyboard when the attached TextMeshPro input field is selected;
 * each frame after that keyboard stops being active, the field is deactivated.
 */
using UnityEngine;
using TMPro;

namespace Android {
    public class KeybordActivator : MonoBehaviour{
        private TMP_InputField _inputField;
        private TouchScreenKeyboard _keyboard;
        
        void Start(){
            _inputField = GetComponent<TMP_InputField>();
            _inputField.onSelect.AddListener(OnSelect);
        }

        private void OnSelect(string text){
            _keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.Default, false, false, false, false);
        }

        void Update(){
            if (_keyboard != null && !_keyboard.active){
                _inputField.DeactivateInputField();
            }
        }
    }
}
