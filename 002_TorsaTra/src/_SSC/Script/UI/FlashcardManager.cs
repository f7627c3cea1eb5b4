using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _SSC.Script.UI
{
    /// <summary>
    /// Holds a module's deck of flashcards and opens its panel on the first card. The lesson
    /// managers open it; a seeder replaces the deck.
    /// </summary>
    public class FlashcardManager : MonoBehaviour
    {
        [Serializable]
        public class FlashcardData
        {
            public string titleText;
            [TextArea] public string answerText;
            public Color cardThemeColor = Color.white;
        }

        public List<FlashcardData> deck = new List<FlashcardData>();

        [SerializeField] private GameObject flashcardPanel;
        [SerializeField] private TMP_Text titleLabel;
        [SerializeField] private TMP_Text answerLabel;
        [SerializeField] private Image cardBackground;

        /// <summary>
        /// Shows the panel with the deck's first card; an empty deck shows the panel with blank texts.
        /// </summary>
        public void OpenFlashcards()
        {
            if (flashcardPanel) flashcardPanel.SetActive(true);
            FlashcardData card = deck.Count > 0 ? deck[0] : null;
            if (titleLabel) titleLabel.text = card != null ? card.titleText : "";
            if (answerLabel) answerLabel.text = card != null ? card.answerText : "";
            if (cardBackground && card != null) cardBackground.color = card.cardThemeColor;
        }
    }
}
