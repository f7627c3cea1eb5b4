/*
 * Drives two progress displays from step numbers: a row of top step circles joined by connector
 * lines, and a checklist whose items switch between a check icon and an in-progress icon. Each
 * setter clamps its input, stores it in the public property, then repaints every entry, skipping
 * any unassigned image. ResetSteps sets both displays back to their starting state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace _TALTANOR.Script.Chemistry.Module3
{
    /// <summary>
    /// উপরের ৩-ধাপ ট্র্যাকার (শেষ, সক্রিয় ও বাকি ধাপের রঙ) এবং বাম দিকের চেকলিস্ট।
    /// </summary>
    public class ExperimentStepTracker : MonoBehaviour
    {
        [System.Serializable]
        public class TopStepIcon
        {
            public Image circleBackground;
            [Tooltip("ঐচ্ছিক — এই ধাপ থেকে পরের ধাপের দিকে যাওয়া সংযোগ রেখা")]
            public Image connectorLineToNext;
        }

        [System.Serializable]
        public class ChecklistItem
        {
            public TMP_Text label;
            [Tooltip("সবুজ ✓ — এই ধাপ শেষ হলে দেখাবে")]
            public Image checkIcon;
            [Tooltip("যেমন \"3\" নম্বরের বৃত্ত — এই ধাপ চলমান থাকলে দেখাবে")]
            public Image inProgressIcon; 
        }

        [Header("উপরের ৩-ধাপ ট্র্যাকার")]
        [SerializeField] private List<TopStepIcon> topSteps = new List<TopStepIcon>();
        [SerializeField] private Color activeColor = new Color(0.30f, 0.85f, 1f);
        [SerializeField] private Color doneColor   = new Color(0.30f, 0.85f, 0.55f);
        [SerializeField] private Color idleColor   = new Color(0.25f, 0.30f, 0.42f);

        [Header("বাম দিকের চেকলিস্ট")]
        [SerializeField] private List<ChecklistItem> checklist = new List<ChecklistItem>();

        public int CurrentTopStep { get; private set; }
        public int CurrentChecklistStep { get; private set; }

        public void SetTopStep(int stepIndex)
        {
            // With no icons the method returns before storing, so CurrentTopStep keeps its old
            // value.
            if (topSteps.Count == 0) return;
            // The upper bound is Count - 1, so one circle is always active: with 3 icons,
            // stepIndex 5 becomes 2 and the first two show doneColor.
            CurrentTopStep = Mathf.Clamp(stepIndex, 0, topSteps.Count - 1);
            for (int i = 0; i < topSteps.Count; i++)
            {
                Color c = (i < CurrentTopStep) ? doneColor : (i == CurrentTopStep) ? activeColor : idleColor;
                if (topSteps[i].circleBackground) topSteps[i].circleBackground.color = c;
                // A connector turns done only once the step it leaves is finished, so the active
                // step's connector stays idle.
                if (topSteps[i].connectorLineToNext) topSteps[i].connectorLineToNext.color = (i < CurrentTopStep) ? doneColor : idleColor;
            }
        }

        /// <summary>
        /// প্রথম <paramref name="completedCount"/>টা ধাপ সবুজ ✓-এ দেখায়, বাকিগুলো inProgress (নম্বর)-এ।
        /// </summary>
        public void SetChecklistStep(int completedCount)
        {
            if (checklist.Count == 0) return;
            // The upper bound is Count, not Count - 1, so every item can be checked: with 4 items,
            // completedCount 4 shows four checks and no in-progress icons.
            CurrentChecklistStep = Mathf.Clamp(completedCount, 0, checklist.Count);
            for (int i = 0; i < checklist.Count; i++)
            {
                bool isDone = i < CurrentChecklistStep;
                if (checklist[i].checkIcon) checklist[i].checkIcon.gameObject.SetActive(isDone);
                if (checklist[i].inProgressIcon) checklist[i].inProgressIcon.gameObject.SetActive(!isDone);
            }
        }

        public void ResetSteps()
        {
            SetTopStep(0);
            SetChecklistStep(0);
        }
    }
}
