/*
 * Inspector-serializable bundle pairing a tab button with its panel and tab background image.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    [System.Serializable]
    public class ChemLanguageTopicEntry
    {
        public Button tabButton;
        public GameObject panel;
        public Image tabBackground;
    }
}
