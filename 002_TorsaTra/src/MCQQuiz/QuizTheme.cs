using System;
using UnityEngine;

namespace MCQQuiz
{
    /// <summary>
    /// All visual tuning for the quiz in one serializable block, so a school can be re-skinned
    /// without touching code. Colors here have no transparency (alpha is always 1).
    /// </summary>
    [Serializable]
    public class QuizTheme
    {
        [Header("Option colors")]
        public Color optionNormal = new Color32(0xEE, 0xF1, 0xF5, 255);
        public Color optionSelected = new Color32(0x25, 0x63, 0xEB, 255);
        public Color optionCorrect = new Color32(0x16, 0xA3, 0x4A, 255);
        public Color optionWrong = new Color32(0xDC, 0x26, 0x26, 255);
        public Color optionDimmed = new Color32(0xF3, 0xF4, 0xF6, 255);

        [Header("Option text colors")]
        public Color textNormal = new Color32(0x1F, 0x29, 0x37, 255);
        public Color textOnColor = Color.white;
        public Color textDimmed = new Color32(0x9C, 0xA3, 0xAF, 255);

        [Header("Other colors")]
        public Color skippedColor = new Color32(0x6B, 0x72, 0x80, 255);
        public Color timerNormal = Color.white;
        public Color timerWarning = new Color32(0xF8, 0x71, 0x71, 255);

        [Header("Labels")]
        public string[] optionPrefixes = { "ক)", "খ)", "গ)", "ঘ)" };
        public string correctLabel = "Correct";
        public string wrongLabel = "Wrong";
        public string skippedLabel = "Not answered";
        /// <summary>{0} = answered, {1} = total.</summary>
        public string answeredFormat = "Answered {0} / {1}";
        /// <summary>{0} = correct, {1} = total, {2} = percent (0–100).</summary>
        public string scoreFormat = "Score: {0} / {1}  ({2:0}%)";
        public string noQuestionsLabel = "No questions match the current filters.";
    }
}
