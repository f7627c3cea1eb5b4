/*
 * Shows one quiz question with its option buttons and keeps the player's choice in the bound
 * QuizQuestion object itself, so the caller reads answers from that object. Bind fills the texts
 * and wires each button to Select, which toggles the choice, recolours the options and calls back.
 * ShowResult locks the item and recolours every option against the correct answer. Only a later
 * Bind unlocks the item again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Utilities.TextRenderSystem;

namespace MCQQuiz
{
    /// <summary>
    /// MCQ Quiz - Question Item
    /// ------------------------
    /// One question in the list: the question text and its 4 answer buttons.
    /// Answers can be picked or changed at any time until the test is submitted.
    /// </summary>
    public class QuestionItemUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text questionText;
        /// <summary>
        /// The button, background and label arrays run in parallel by index, and the bound
        /// question's options must have at least as many entries as there are buttons.
        /// </summary>
        [SerializeField] private Button[] optionButtons = new Button[4];
        [SerializeField] private Image[] optionBackgrounds = new Image[4];
        [SerializeField] private TMP_Text[] optionLabels = new TMP_Text[4];
        [SerializeField] private TMP_Text feedbackText;

        private QuizQuestion question;
        private QuizTheme theme;
        private Action onSelectionChanged;
        private bool locked;

        public QuizQuestion Question => question;

        public void Bind(int number, QuizQuestion q, QuizTheme quizTheme, Action selectionChanged)
        {
            question = q;
            theme = quizTheme;
            onSelectionChanged = selectionChanged;
            locked = false;

            questionText.text = number + ". " + q.question;

            for (int i = 0; i < optionButtons.Length; i++)
            {
                // Each listener needs its own copy of the index. With the shared loop variable,
                // every button would report the final value of i.
                int index = i;
                // A prefix is added only where the theme supplies one for that position. For
                // example, with three prefixes and four buttons, the fourth label gets none.
                string prefix = theme.optionPrefixes != null && i < theme.optionPrefixes.Length
                    ? theme.optionPrefixes[i] + " "
                    : "";
                optionLabels[i].text = prefix + MultiLangText.Process(q.options[i]);

                // The item may be bound again to another question, so old handlers are removed
                // before the new one is added.
                optionButtons[i].onClick.RemoveAllListeners();
                optionButtons[i].onClick.AddListener(() => Select(index));
                // ShowResult turns the tint off, so it is restored here.
                optionButtons[i].transition = Selectable.Transition.ColorTint;
                optionButtons[i].interactable = true;
            }

            if (feedbackText != null) feedbackText.gameObject.SetActive(false);
            RefreshSelection();
        }

        private void Select(int index)
        {
            if (locked) return;
            // Clicking the chosen option again clears it. If option 2 is chosen, clicking 2 gives
            // -1 and clicking 1 gives 1.
            question.selectedIndex = question.selectedIndex == index ? -1 : index;
            RefreshSelection();
            // The callback runs after the question was updated, so listeners see the new choice.
            onSelectionChanged?.Invoke();
        }

        private void RefreshSelection()
        {
            for (int i = 0; i < optionButtons.Length; i++)
            {
                bool selected = i == question.selectedIndex;
                optionBackgrounds[i].color = selected ? theme.optionSelected : theme.optionNormal;
                optionLabels[i].color = selected ? theme.textOnColor : theme.textNormal;
            }
        }

        /// <summary>Shows the correct answer after the test is submitted.</summary>
        public void ShowResult()
        {
            locked = true;

            for (int i = 0; i < optionButtons.Length; i++)
            {
                optionButtons[i].transition = Selectable.Transition.None;

                // The correct option is tested first, so a right pick shows as correct and never
                // as wrong.
                if (i == question.correctIndex)
                {
                    optionBackgrounds[i].color = theme.optionCorrect;
                    optionLabels[i].color = theme.textOnColor;
                }
                else if (i == question.selectedIndex)
                {
                    optionBackgrounds[i].color = theme.optionWrong;
                    optionLabels[i].color = theme.textOnColor;
                }
                else
                {
                    optionBackgrounds[i].color = theme.optionDimmed;
                    optionLabels[i].color = theme.textDimmed;
                }
            }

            if (feedbackText == null) return;
            feedbackText.gameObject.SetActive(true);

            // An unanswered question gets the skipped label instead of being graded as wrong.
            if (!question.IsAnswered)
            {
                feedbackText.text = theme.skippedLabel;
                feedbackText.color = theme.skippedColor;
            }
            else if (question.IsCorrect)
            {
                feedbackText.text = theme.correctLabel;
                feedbackText.color = theme.optionCorrect;
            }
            else
            {
                feedbackText.text = theme.wrongLabel;
                feedbackText.color = theme.optionWrong;
            }
        }
    }
}
