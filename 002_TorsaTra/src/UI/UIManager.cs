/*
 * Switches between a set of parallel panels driven by their buttons. Each switch shows only the
 * matching panel, sets the key highlights and reports whether a panel other than the first is
 * open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UIManager : MonoBehaviour
    {
        public Button[] uiButtons;

        public GameObject[] uiGameObjects;

        public static EventHandler<bool> OnDrawingSelected;
        private int _activeIndex = -1;

        private void Start()
        {
            uiButtons[0].onClick.AddListener(() =>
            {
                ToggleUI(0);
            });

            uiButtons[1].onClick.AddListener(() =>
            {
                // Button 1 toggles between panel 1 and panel 0, while button 0 always selects
                // panel 0.
                ToggleUI(_activeIndex == 1 ? 0 : 1);
            });

            ToggleUI(0);
        }

        private void ToggleUI(int activeIndex)
        {
            _activeIndex = activeIndex;
            for (int i = 0; i < uiButtons.Length; ++i)
            {
                bool isActive = i == activeIndex;

                // Only button 0 turns non-interactable while active; the other buttons stay
                // clickable.
                uiButtons[i].interactable = !(i == 0 && isActive);

                if (uiButtons[i].TryGetComponent(out HudKeyHighlight keyHighlight))
                    keyHighlight.SetActive(isActive);

                // Buttons beyond the panel array just get their highlight and interactable state.
                if (uiGameObjects != null && i < uiGameObjects.Length)
                    uiGameObjects[i].SetActive(isActive);
            }
            
            // True for any index other than 0.
            bool isDrawingUIActive = (activeIndex != 0);
            OnDrawingSelected?.Invoke(this, isDrawingUIActive);
        }

    }

}
