/*
 * Pairs a list of button components with reagent data and keeps at most one highlighted. Build
 * initializes buttons and makes a first selection; button clicks and outside Select calls
 * highlight one button and raise OnReagentSelected with its index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _TALTANOR.Script.Chemistry.Module3
{
    public class ReagentGridUI : MonoBehaviour
    {
        [SerializeField] private List<ReagentButtonUI> buttons = new List<ReagentButtonUI>();
        [SerializeField] private int startIndex;

        public event Action<int> OnReagentSelected;

        public int SelectedIndex { get; private set; } = -1;

        public void Build(List<ReagentDefinition> reagents)
        {
            // Buttons or reagents beyond the shorter list are left untouched.
            int count = Mathf.Min(buttons.Count, reagents.Count);
            for (int i = 0; i < count; i++)
            {
                if (buttons[i] != null)
                {
                    buttons[i].Init(i, reagents[i], HandleButtonClicked);
                }
            }
            // Selecting here raises OnReagentSelected, so listeners must subscribe before Build to
            // see it.
            Select(Mathf.Clamp(startIndex, 0, count - 1));
        }

        private void HandleButtonClicked(int index)
        {
            Select(index);
        }

        public void Select(int index)
        {
            // Out-of-range indices, including -1, leave the selection unchanged.
            if (index < 0 || index >= buttons.Count) return;
            SelectedIndex = index;

            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i] != null) buttons[i].SetSelected(i == index);
            }

            OnReagentSelected?.Invoke(index);
        }

        public void SetInteractable(bool on)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i] != null) buttons[i].SetInteractable(on);
            }
        }
    }
}
