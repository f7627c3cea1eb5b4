/*
 * Runs two isotope stations. For chlorine, a slider sets the Cl-35 percentage, and
 * CalculateAverageMass works out the weighted average mass, colours a 100-dot grid, writes out the
 * working, moves a marker along a 35–37 axis and picks feedback. For carbon-14, a slider sets the
 * number of half-lives, and CalculateHalfLife works out the remaining percentage and years. It
 * then greys dots in an order shuffled once in Start, so the same dots stay grey as the slider
 * moves forward. Start also runs both stations once to set their first display.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Ch3
{
    public class Module2_IsotopeLab : MonoBehaviour
    {
        public MatterMaster master;

        [Header("--- Station 2: Average Mass (Cl) ---")]
        public Slider sldCl35;
        public TextMeshProUGUI txtCl35Pct;
        public TextMeshProUGUI txtCl37Pct;
        public TextMeshProUGUI txtAvgMass;
        public TextMeshProUGUI txtFormulaCl;
        public TextMeshProUGUI txtFeedbackCl;
        public Button btnNatureRatio;

        [Header("Cl Visuals")]
        [Tooltip("Assign 100 simple UI Image squares/circles placed in a GridLayoutGroup")]
        public Image[] clGridDots; // 100 squares representing % abundances
        public RectTransform numLineMarkerCl; // Floating marker over the X-axis (35 - 37 u)

        [Header("--- Station 3: Carbon Dating (C-14) ---")]
        public Slider sldTimeC14;
        public TextMeshProUGUI txtHalfLifeMulti;
        public TextMeshProUGUI txtYears;
        public TextMeshProUGUI txtRemainPct;
        public TextMeshProUGUI txtFeedbackC14;
        
        [Header("C-14 Visuals")]
        [Tooltip("Assign 100 simple UI Image squares/circles placed in a GridLayoutGroup")]
        public Image[] c14GridDots; // 100 squares representing atoms

        private readonly Color colorCl35 = new Color(0.23f, 0.6f, 1f); // Light Blue
        private readonly Color colorCl37 = new Color(1f, 0.6f, 0.23f); // Orange
        private readonly Color colorC14 = new Color(0.23f, 0.77f, 1f); // Cyan
        private readonly Color colorN14 = new Color(0.16f, 0.2f, 0.31f); // Dark/Gray

        /// <summary>
        /// Holds 0–99 in shuffled order. Entry i names the grid dot that is the i-th to decay.
        /// </summary>
        private List<int> decayOrder = new List<int>();

        private void Start()
        {
            // Pre-initialize sequence for C-14 to decay randomly like a Geiger counter
            for (int i = 0; i < 100; i++)
            {
                decayOrder.Add(i);
            }
            // Shuffled before the first call to CalculateHalfLife, which reads this list.
            ShuffleList(decayOrder);

            // 1. Station 2: Chlorine Avg Mass Setup
            if (sldCl35)
            {
                sldCl35.onValueChanged.AddListener(CalculateAverageMass);
            }

            if (btnNatureRatio)
            {
                btnNatureRatio.onClick.AddListener(() => {
                    // Setting the slider value raises onValueChanged only when the value changes.
                    // The direct call that follows still updates the display when the slider
                    // already sits at 75.
                    if (sldCl35) sldCl35.value = 75f;
                    CalculateAverageMass(75f);
                    if (master) master.PlaySFX(master.sfxPop);
                });
            }

            // 2. Station 3: Carbon Dating Setup
            if (sldTimeC14)
            {
                sldTimeC14.onValueChanged.AddListener(CalculateHalfLife);
            }

            // Calculate initial visuals
            CalculateAverageMass(75f);
            if (sldTimeC14) sldTimeC14.value = 0f;
            CalculateHalfLife(0f);
        }

        private void CalculateAverageMass(float p35)
        {
            // The two percentages always add to 100, so one slider sets both.
            float p37 = 100f - p35;

            if (txtCl35Pct) txtCl35Pct.text = $"{p35:F0}%";
            if (txtCl37Pct) txtCl37Pct.text = $"{p37:F0}%";

            // Visualize Chlorine dots: First p35 squares are Blue (35u), remainder Orange (37u)
            if (clGridDots != null && clGridDots.Length == 100)
            {
                for (int i = 0; i < 100; i++)
                {
                    // Comparing an int to the float means a fractional percentage rounds the blue
                    // count up. For example, 75.4 colours dots 0–75 blue.
                    clGridDots[i].color = (i < p35) ? colorCl35 : colorCl37;
                }
            }

            float part35 = 35f * (p35 / 100f);
            float part37 = 37f * (p37 / 100f);
            // For 75 percent, 35 × 0.75 = 26.25 and 37 × 0.25 = 9.25, giving 35.50.
            float mo = part35 + part37;

            if (txtAvgMass) txtAvgMass.text = $"{mo:F2}";

            if (txtFormulaCl)
            {
                txtFormulaCl.text = $"Mo = (35 × <b>{p35:F0}%</b>) + (37 × <b>{p37:F0}%</b>)\n" +
                                    $"     = {part35:F2} + {part37:F2}\n" +
                                    $"     = <color=#35e0a1><b>{mo:F2} u</b></color>";
            }

            // Move X-Axis floating marker (from 35u to 37u axis range)
            if (numLineMarkerCl != null)
            {
                // Anchor math: (35 to 37 corresponds to 0.0 to 1.0 width mapping)
                float markerPosNormalized = (mo - 35f) / 2f;
                // Maps 35 u to the left edge and 37 u to the right edge, so 35.5 gives 0.25. Both
                // anchors get the same point and the offset is zeroed, so the marker sits exactly
                // at that point.
                numLineMarkerCl.anchorMin = new Vector2(markerPosNormalized, 0.5f);
                numLineMarkerCl.anchorMax = new Vector2(markerPosNormalized, 0.5f);
                numLineMarkerCl.anchoredPosition = Vector2.zero;
            }

            // Feedback and Success check
            if (txtFeedbackCl)
            {
                // Since mo = 37 − 0.02 × p35, this passes for p35 between about 72.5 and 77.5, and
                // the sound replays on every change inside that band. The exact-50 case is checked
                // second, so it applies only outside that band.
                if (Mathf.Abs(mo - 35.5f) < 0.05f)
                {
                    txtFeedbackCl.text = "✔ GUvB cÖK…wZi AbycvZ — ‡K¬vwi= 35.5 (ch©vq mviwYi gvb)!";
                    txtFeedbackCl.color = new Color(0.2f, 0.8f, 0.4f);
                    if (master) master.PlaySFX(master.sfxSuccess);
                }
                else if (p35 == 50f)
                {
                    txtFeedbackCl.text = "50/50 n‡j mij Mo 36| wKš‘ cÖK…wZ‡Z Cl-35 ‡ewk — ZvB Mo K‡g hvq!";
                    txtFeedbackCl.color = new Color(1f, 0.8f, 0.3f);
                }
                else
                {
                    txtFeedbackCl.text = "‡h AvB‡mv‡Uvc ‡ewk, Mo Zvi f‡ii w`‡K ‡ewk Uv‡b|";
                    txtFeedbackCl.color = new Color(0.6f, 0.6f, 0.6f);
                }
            }
        }

        private void CalculateHalfLife(float halfLivesPassed)
        {
            float halfLifeYears = 5730f;
            // The remaining share is one half raised to the number of half-lives. For example, 2
            // half-lives give 25 percent, so 75 dots turn grey and 11,460 years show.
            float mathPct = Mathf.Pow(0.5f, halfLivesPassed) * 100f;
            // Counts the decayed dots, which are the ones to turn grey.
            int intRemainingCount = Mathf.RoundToInt(100f - mathPct); // How many Grey squares

            if (txtHalfLifeMulti) txtHalfLifeMulti.text = $"{halfLivesPassed:F2}×";
            if (txtRemainPct) txtRemainPct.text = $"{mathPct:F1}%";

            int totalYears = Mathf.RoundToInt(halfLivesPassed * halfLifeYears);
            // N0 formats with the current culture's group separators and no decimals.
            if (txtYears) txtYears.text = $"{totalYears:N0} eQi";

            // Visualize C-14 decay: Using a randomized shuffled list, turn Cyan atoms Grey to simulate randomized decay
            if (c14GridDots != null && c14GridDots.Length == 100)
            {
                for (int i = 0; i < 100; i++)
                {
                    // Walking the shuffled order turns the first intRemainingCount entries grey.
                    // Raising the slider therefore only adds grey dots, while the pattern still
                    // looks random.
                    int originalIndex = decayOrder[i];
                    // Atoms indexed from 0 to (intRemainingCount - 1) have decayed to gray, the rest remain Cyan
                    c14GridDots[originalIndex].color = (i < intRemainingCount) ? colorN14 : colorC14;
                }
            }

            if (txtFeedbackC14)
            {
                // A window of one point around 25 percent passes for about 1.94 to 2.06
                // half-lives. Outside that window the feedback text is cleared.
                if (Mathf.Abs(mathPct - 25f) < 1.0f)
                {
                    txtFeedbackC14.text = "✔ eqm ≈ 11,460 eQi (wVK 2wU Aav©q~)! Rxev‡k¥i inm¨ mgvavb!";
                    txtFeedbackC14.color = new Color(0.2f, 0.8f, 0.4f);
                    if (master) master.PlaySFX(master.sfxSuccess);
                }
                else
                {
                    txtFeedbackC14.text = "";
                }
            }
        }

        /// <summary>
        /// Swaps each position with a random position from itself to the end. Random.Range with int
        /// arguments excludes the upper bound, so randomIndex stays inside the list.
        /// </summary>
        private void ShuffleList(List<int> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                int temp = list[i];
                int randomIndex = Random.Range(i, list.Count);
                list[i] = list[randomIndex];
                list[randomIndex] = temp;
            }
        }
    }
}
