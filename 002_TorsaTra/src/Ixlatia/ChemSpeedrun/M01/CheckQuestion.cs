/*
 * Builds and runs a single multiple-choice check on a UI panel. Build creates the panel, its
 * question label and one button per option key, wires each button to Choose with its own index,
 * and leaves the panel hidden. Show activates the panel, refills every label from the localization
 * keys and re-enables the buttons. Choose then marks the tap, disabling only that button for a
 * wrong answer or every button for the right one, and raises the matching event. Build must run
 * before Show, since the button and label lists are filled only there.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Ixlatia.ChemSpeedrun.Build;
using Ixlatia.ChemSpeedrun.Localization;
using Ixlatia.ChemSpeedrun.Notebook;

namespace Ixlatia.ChemSpeedrun.M01
{
    /// <summary>
    /// A right/wrong check: one question, a list of options.
    ///
    /// The right answer turns green, locks every option and raises <see cref="Correct"/>.
    /// A wrong answer is struck through, muted and disabled, and raises <see cref="Wrong"/>.
    /// </summary>
    public class CheckQuestion : MonoBehaviour
    {
        public event Action Correct;
        /// <summary>Index of the option that was tapped.</summary>
        public event Action<int> Wrong;

        /// <summary>
        /// Localization keys are looked up through ChemLoc.T on every Show rather than at build
        /// time, so the text is fetched again each time the panel opens.
        /// </summary>
        public string questionKey = "m01.p4.q";
        public string[] optionKeys = { "m01.p4.a0", "m01.p4.a1", "m01.p4.a2", "m01.p4.a3" };
        /// <summary>
        /// Compared against the tapped button's position in optionKeys; Build overwrites all three
        /// of these fields with its arguments.
        /// </summary>
        public int correctIndex;

        private NotebookTheme _theme;
        /// <summary>
        /// Parallel lists filled in the same loop, so _buttons[i] and _labels[i] belong to option
        /// i; a label entry can be null when a button has no TMP_Text child, hence the null checks.
        /// </summary>
        private readonly List<Button> _buttons = new List<Button>();
        private readonly List<TMP_Text> _labels = new List<TMP_Text>();
        private TMP_Text _questionLabel;
        /// <summary>
        /// Set only by a correct answer; a wrong answer leaves it false so the remaining options
        /// can still be tried.
        /// </summary>
        private bool _answered;

        public static CheckQuestion Build(UiForge ui, RectTransform parent, NotebookTheme theme,
            string questionKey, string[] optionKeys, int correctIndex)
        {
            var panel = ui.Rect("CheckPanel", parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero, Vector2.zero);
            panel.sizeDelta = new Vector2(760f, 420f);
            panel.anchoredPosition = new Vector2(-260f, 0f);
            // The stroke panel is the first child of the fresh panel, which is why GetChild(0)
            // finds it; pushing its edges out by one unit and adding the background after it
            // leaves a one-unit outline around the background.
            ui.Panel9("Stroke", panel, theme.panelStroke, null);
            ((RectTransform)panel.GetChild(0)).offsetMin = new Vector2(-1f, -1f);
            ((RectTransform)panel.GetChild(0)).offsetMax = new Vector2(1f, 1f);

            ui.Panel9("Background", panel, theme.panelFill, null);
            var check = panel.gameObject.AddComponent<CheckQuestion>();

            check._theme = theme;
            check.questionKey = questionKey;
            check.optionKeys = optionKeys;
            check.correctIndex = correctIndex;

            check._questionLabel = ui.Label("Question", panel, "", 24f, theme.inkPrimary,
                TextAlignmentOptions.TopLeft, false);
            ((RectTransform)check._questionLabel.transform).offsetMin = new Vector2(36f, 300f);
            ((RectTransform)check._questionLabel.transform).offsetMax = new Vector2(-36f, -36f);

            var list = ui.Rect("Options", panel, new Vector2(0f, 0f), new Vector2(1f, 0f),
                new Vector2(36f, 32f), new Vector2(-36f, 292f));
            var v = list.gameObject.AddComponent<VerticalLayoutGroup>();
            v.spacing = 12f;
            v.childAlignment = TextAnchor.UpperCenter;
            v.childForceExpandWidth = true;
            v.childForceExpandHeight = false;
            v.childControlWidth = true;
            v.childControlHeight = false;

            for (var i = 0; i < optionKeys.Length; i++)
            {
                // Copy of the loop counter for the lambda: C# for-loop variables are shared across
                // iterations, so capturing i directly would make every button call Choose with
                // optionKeys.Length.
                var index = i;
                var b = ui.Button("Option" + i, list, "", theme.panelStroke, 600f, 54f);
                var le = b.gameObject.AddComponent<LayoutElement>();
                le.preferredHeight = 54f;
                le.flexibleWidth = 1f;
                b.onClick.AddListener(() => check.Choose(index));
                _AlignLeft(b);
                check._buttons.Add(b);
                check._labels.Add(b.GetComponentInChildren<TMP_Text>(true));
            }

            // The check starts hidden; the caller opens it with Show, which is also where the text
            // is filled.
            check.Hide();
            return check;
        }

        private static void _AlignLeft(Button btn)
        {
            var txt = btn.GetComponentInChildren<TMP_Text>(true);
            if (txt != null) txt.alignment = TextAlignmentOptions.MidlineLeft;
        }

        public void Show()
        {
            gameObject.SetActive(true);
            _answered = false;
            // Options start again in plain weight, so earlier strike-throughs are cleared.
            if (_questionLabel != null)
            {
                _questionLabel.text = ChemLoc.T(questionKey);
                if (_theme != null)
                {
                    _questionLabel.color = _theme.inkPrimary;
                    if (_theme.banglaFont != null) _questionLabel.font = _theme.banglaFont;
                }
            }
            // Bounded by both counts so a longer optionKeys array assigned after Build cannot
            // index past the buttons that were built.
            for (var i = 0; i < _labels.Count && i < optionKeys.Length; i++)
            {
                if (_labels[i] == null) continue;
                _labels[i].text = ChemLoc.T(optionKeys[i]);
                _labels[i].fontStyle = FontStyles.Normal;
                if (_theme != null)
                {
                    _labels[i].color = _theme.inkPrimary;
                    if (_theme.banglaFont != null) _labels[i].font = _theme.banglaFont;
                }
                if (_buttons[i] != null) _buttons[i].interactable = true;
            }
        }

        public void Hide() { gameObject.SetActive(false); }

        private void Choose(int index)
        {
            // Once the right answer is chosen, further taps are ignored.
            if (_answered) return;

            if (index == correctIndex)
            {
                _answered = true;
                if (_labels[index] != null && _theme != null) _labels[index].color = _theme.success;
                for (var i = 0; i < _buttons.Count; i++)
                    if (_buttons[i] != null) _buttons[i].interactable = false;
                Correct?.Invoke();
            }
            else
            {
                if (_labels[index] != null)
                {
                    _labels[index].fontStyle = FontStyles.Strikethrough;
                    if (_theme != null) _labels[index].color = _theme.inkMuted;
                }
                // Only the tapped button is disabled, so the same wrong option cannot be chosen
                // twice; with correctIndex 2, tapping 0 then 1 raises Wrong(0) and Wrong(1) and
                // leaves options 2 and 3 tappable.
                if (_buttons[index] != null) _buttons[index].interactable = false;
                Wrong?.Invoke(index);
            }
        }
    }
}
