/*
 * A panel that colours the labels of its buttons to mark one as active and broadcasts the clicked
 * button's index. Awake caches each button's labels and wires its click listener. Show activates
 * the object, plays the pop-in and resets the highlight to the first button.
 */
using System;
using System.Collections.Generic;
using EGF.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class SubMenuToggleControll : UIPanelBase
    {
        [SerializeField] private List<Button> m_Buttons;
        private RectTransform _panelRectTransform;
        /// <summary>
        /// Static, so subscribers hear clicks from every instance.
        /// </summary>
        public static event Action<int> OnSubmenuButtonClicked;

        private readonly Dictionary<Button, TMP_Text[]> _buttonTexts = new Dictionary<Button, TMP_Text[]>();

        private Button _activeButton;

        public Color activeColor;
        public Color deActiveColor;

        protected virtual void Awake()
        {
            _panelRectTransform = m_Panel.GetComponent<RectTransform>();
            for (int i = 0; i < m_Buttons.Count; i++)
            {
                // A per-iteration copy, so each listener reports its own index.
                int index = i;
                Button subButton = m_Buttons[i];
                // Includes inactive children and is cached once, so SetActiveButton does no
                // hierarchy searches.
                _buttonTexts[subButton] = subButton.GetComponentsInChildren<TMP_Text>(true);
                subButton.onClick.AddListener(() =>
                {
                    SetActiveButton(subButton);
                    OnSubmenuButtonClicked?.Invoke(index);
                });
            }
        }

        public override void Show()
        {
            gameObject.SetActive(true);
            base.Show();
            RectPopIn(_panelRectTransform, 0.5f, 0.4f);

            // Highlights the first button visually without raising OnSubmenuButtonClicked.
            ResetToFirstButton();
        }

        private void ResetToFirstButton()
        {
            if (m_Buttons.Count > 0)
                SetActiveButton(m_Buttons[0]);
        }

        private void SetActiveButton(Button clickedButton)
        {
            foreach (Button button in m_Buttons)
            {
                // Buttons without labels are skipped, and every other button is set to exactly one
                // of the two colours.
                if (!_buttonTexts.TryGetValue(button, out TMP_Text[] texts) || texts.Length == 0)
                    continue;

                Color labelColor = button == clickedButton ? activeColor : deActiveColor;
                foreach (TMP_Text text in texts)
                    text.color = labelColor;
            }

            _activeButton = clickedButton;
        }

        [ContextMenu("PrintCurrentList")]
        public void PrintCurrentList() =>
            Debug.Log(string.Join(", ", m_Buttons.ConvertAll(s => "\"" + s.GetComponentInChildren<TextMeshProUGUI>().text + "\"")));
    }
}
