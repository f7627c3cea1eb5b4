/*
 * A panel whose buttons each flip their own label colour when clicked and broadcast their list
 * index. Listeners are wired in Start, and Show plays the pop-in.
 */
using System;
using System.Collections.Generic;
using EGF.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class Submenu : UIPanelBase
    {
        [SerializeField] private List<Button> m_Buttons;
        private RectTransform _panelRectTransform;
        public static event Action<int> OnSubmenuButtonClicked;

        private Button _activeButton;

        public Color activeColor;
        public Color deActiveColor;

        protected virtual void Start()
        {
            _panelRectTransform = m_Panel.GetComponent<RectTransform>();
            foreach (Button subButton in m_Buttons)
                subButton.onClick.AddListener(() =>
                {
                    ToggleButtonColor(subButton);
                    // The index is looked up at click time, so it reflects the list's current
                    // order.
                    OnSubmenuButtonClicked?.Invoke(m_Buttons.IndexOf(subButton));
                });
        }

        public override void Show()
        {
            base.Show();
            RectPopIn(_panelRectTransform, 0.5f, 0.4f);
        }

        private void ToggleButtonColor(Button clickedButton)
        {
            TMP_Text buttonText = clickedButton.GetComponentInChildren<TMP_Text>();
            if (!buttonText)
                return;

            // Only that button's label flips, and others keep their colours. Any colour other than
            // deActiveColor becomes deActiveColor first.
            buttonText.color = buttonText.color == deActiveColor ? activeColor : deActiveColor;
        }
    }
}
