/*
 * Runs a quiz screen that steps through the entries of PolyatomicIonData.CoreFour. Enabling wires
 * the buttons and loads entry 0. Each load rebuilds the sphere cluster, fills the labels and
 * stores the display charge. It then builds three shuffled choices and records which slot holds
 * the right one. A choice button calls AnswerCharge, which records the entry in a set that lives
 * as long as the component. That call reveals the charge, flashes the bubble, reports the answered
 * fraction as mastery, and shows the next-step hint once every entry is answered.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace DalnoTo
{
    /// <summary>
    /// Module 2 — অণুতে চার্জ বণ্টন: "গ্যাং" অবজেক্ট.
    ///
    /// A polyatomic ion is a small cluster of atoms bound together that shares ONE overall
    /// charge. This module spawns that cluster as a tight little sphere-ball (one colored
    /// sphere per atom, arranged in a ring, with lone atoms at the center) wrapped by a
    /// translucent 3D bubble, rotating in place.
    ///
    /// Each ion has a '???' charge badge and a 3-choice quiz drawn from a pool of charges
    /// (guess the gang's net charge before it is revealed). Answering reveals the actual
    /// charge on the badge and flashes the bubble green (correct) or red (wrong).
    ///
    /// Spawns its gangs at runtime (no scene-authored sphere clusters); the scene owns only
    /// the root transform, a single atom prefab, the bubble visual, nav buttons, text
    /// labels, the '???' charge badge, and the quiz choice buttons + labels (wired inline).
    /// </summary>
    public class Topic2_PolyatomicIons : MonoBehaviour
    {
        [Header("'গ্যাং' ভিজ্যুয়াল (3D Elements)")]
        [Tooltip("A simple sphere prefab to represent individual atoms")]
        [SerializeField] private GameObject gangAtomPrefab;
        [Tooltip("The parent transform where atoms will be spawned")]
        [SerializeField] private Transform gangRoot;
        [Tooltip("A semi-transparent sphere or 2D glow that wraps the atoms")]
        [SerializeField] private Transform bubbleVisual;
        [Header("Navigation Buttons")]
        [SerializeField] private Button nextButton;
        [SerializeField] private Button prevButton;
        [Header("UI Labels")]
        [SerializeField] private TMP_Text formulaText;
        [SerializeField] private TMP_Text nameText;
        [Tooltip("This is the badge that sits on the bubble. It hides the charge until guessed.")]
        [SerializeField] private TMP_Text chargeBadgeText;
        [Header("চার্জ অনুমান কুইজ (Quiz Panel)")]
        [SerializeField] private List<Button> chargeChoiceButtons;
        [SerializeField] private List<TMP_Text> chargeChoiceLabels;
        [SerializeField] private TMP_Text quizFeedbackText;
        [Header("ভূমিকা কার্ড")]
        [SerializeField] private TopicIntroOverlay introOverlay;
        [Header("পরবর্তী ধাপের ইঙ্গিত")]
        [SerializeField] private TMP_Text nextStepHintText;
        [Header("Mastery Tracker")]
        [SerializeField] private ModuleMasteryTracker masteryTracker;

        /// <summary>
        /// Ring radius in gangRoot's local units; it also feeds the bubble size in BuildGang.
        /// </summary>
        [SerializeField] private float clusterRadius = 0.35f;
        [SerializeField] private float atomSphereScale = 0.28f;
        /// <summary>
        /// With the defaults the bubble scale is Max(1, 0.35 * 1.8 + 0.28 = 0.91), so it stays at 1
        /// until the radius or padding grows.
        /// </summary>
        [SerializeField] private float bubblePaddingScale = 1.8f;
        [SerializeField] private float rotationSpeed = 30f;
        [SerializeField] private Color defaultTextColor = new Color(0.9f, 0.9f, 0.9f);
        [SerializeField] private Color correctColor = new Color(0.25f, 0.8f, 0.35f);
        [SerializeField] private Color wrongColor = new Color(0.9f, 0.35f, 0.35f);

        /// <summary>
        /// Atom instances this component created; ClearGang destroys them, and a non-zero count is
        /// what lets Update spin the cluster.
        /// </summary>
        private readonly List<GameObject> _spawnedAtoms = new List<GameObject>();
        /// <summary>
        /// Distinct CoreFour indices already answered; OnDisable does not clear it, so answers
        /// persist across disable and enable. Its count drives the mastery fraction and the hint.
        /// </summary>
        private readonly HashSet<int> _answeredIndices = new HashSet<int>();

        [Header("Copy (বাংলা)")]
        [TextArea][SerializeField] private string quizPrompt = "এই যৌগমূলকের চার্জ কত?";
        /// <summary>
        /// {0} receives the formula markup and {1} the charge string, filled by string.Format in
        /// AnswerCharge.
        /// </summary>
        [TextArea][SerializeField] private string feedbackCorrect = "✅ ঠিক! {0} গ্যাংটির মোট চার্জ <b>{1}</b>";
        [TextArea][SerializeField] private string feedbackWrongFormat = "❌ ভুল। {0} গ্যাংটির আসল চার্জ <b>{1}</b>";
        [TextArea][SerializeField] private string introTitle = "একসাথে একটা দল (যৌগমূলক)";
        [TextArea][SerializeField] private string introBody = "🎯 তুমি শিখবে: কিছু পরমাণু একসাথে জোট বেঁধে একটা একক 'যৌগমূলক' (radical) হিসেবে কাজ করে, যার একটা মাত্র শেয়ার-করা চার্জ থাকে (যেমন SO₄²⁻)।\n\nপ্রতিটা দেখো, তারপর ওর চার্জ অনুমান করে দেখো — ঠিক হোক বা ভুল, আসল উত্তর দেখা যাবে।";
        [TextArea][SerializeField] private string nextStepHint = "✅ সবগুলো দেখা হয়ে গেছে! এখন উপরের ট্যাব থেকে '২.৩ রাসায়নিক সংকেত লেখা'-তে যাও।";

        /// <summary>
        /// Passed to ReportMastery to identify this module.
        /// </summary>
        [SerializeField] private int topicIndex = 1;

        private int _index;
        /// <summary>
        /// Slot of the correct charge in the shuffled choices, matching label order and the index
        /// passed by each button.
        /// </summary>
        private int _correctChoiceIndex;
        /// <summary>
        /// True once the current entry is answered; it blocks a second answer and keeps the buttons
        /// disabled.
        /// </summary>
        private bool _answered;
        private string _actualCharge;

        private void OnEnable()
        {
            if (nextButton) nextButton.onClick.AddListener(NextIon);
            if (prevButton) prevButton.onClick.AddListener(PrevIon);
            for (int i = 0; i < chargeChoiceButtons.Count; i++)
            {
                // The copy is required because a C# for-loop variable is shared, so without it
                // every closure would see the final Count.
                int choiceIndex = i;
                // Clearing all listeners first keeps re-enables from stacking closures, since
                // OnDisable removes only the nav listeners.
                if (chargeChoiceButtons[i]) { chargeChoiceButtons[i].onClick.RemoveAllListeners(); chargeChoiceButtons[i].onClick.AddListener(() => AnswerCharge(choiceIndex)); }
            }
            introOverlay?.ShowOnce(introTitle, introBody, null);
            // Every enable restarts at the first entry, while earlier answers stay recorded.
            LoadIon(0);
        }

        private void OnDisable()
        {
            if (nextButton) nextButton.onClick.RemoveListener(NextIon);
            if (prevButton) prevButton.onClick.RemoveListener(PrevIon);
            ClearGang();
        }

        private void Update()
        {
            // The cluster spins only while atoms exist, so a missing prefab or root leaves nothing
            // rotating.
            if (gangRoot != null && _spawnedAtoms.Count > 0)
            {
                gangRoot.Rotate(Vector3.up * rotationSpeed * Time.deltaTime);
            }
        }

        public void NextIon()
        {
            // Wraps forward; with four entries index 3 goes to 0.
            _index = (_index + 1) % PolyatomicIonData.CoreFour.Length;
            LoadIon(_index);
        }

        public void PrevIon()
        {
            // Length is added before the modulo because C# % keeps the dividend's sign; with four
            // entries index 0 goes to (0 - 1 + 4) % 4 = 3.
            _index = (_index - 1 + PolyatomicIonData.CoreFour.Length) % PolyatomicIonData.CoreFour.Length;
            LoadIon(_index);
        }

        private void LoadIon(int idx)
        {
            // Set here because SetupQuiz and AnswerCharge read _index to find the entry.
            _index = idx;
            PolyatomicIon ion = PolyatomicIonData.CoreFour[idx];

            BuildGang(ion);

            if (formulaText) formulaText.text = ion.formula;
            if (nameText) nameText.text = MultiLangText.Process($"{ion.nameBangla} ({ion.nameEnglish})");

            // Must be assigned before SetupQuiz, which builds the choices and badge from it.
            _actualCharge = PolyatomicIonData.DisplayCharge(ion);
            SetupQuiz(ion);
        }

        private void BuildGang(PolyatomicIon ion)
        {
            ClearGang();
            // ClearGang has already run, so a missing prefab or root leaves an empty cluster
            // rather than stale atoms.
            if (gangAtomPrefab == null || gangRoot == null) return;

            // Reset gang rotation
            gangRoot.localRotation = Quaternion.identity;

            // Count total atoms
            int totalAtoms = 0;
            // The total is the ring divisor, so every atom reserves a slot even if it is moved to
            // the center.
            foreach (var ac in ion.atoms) totalAtoms += ac.count;

            // Arrange atoms in ring (for >1 atoms) or center (for 1 atom)
            int atomCounter = 0;
            foreach (var ac in ion.atoms)
            {
                for (int i = 0; i < ac.count; i++)
                {
                    // Slots are spaced by counter; if one S then four O were listed, S takes the
                    // 0° slot and is centered, and the O atoms sit at 72°, 144°, 216° and 288°.
                    float angle = (totalAtoms > 0 ? (atomCounter / (float)totalAtoms) * 360f : 0f) * Mathf.Deg2Rad;
                    // The ring lies in the root's XY plane, and Update turns it about Y.
                    Vector3 pos = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * clusterRadius;

                    // A single atom, or the lone atom of its element in a cluster of more than two, sits at the center
                    if (totalAtoms <= 1 || (ac.count == 1 && totalAtoms > 2))
                    {
                        pos = Vector3.zero;
                    }

                    GameObject go = Instantiate(gangAtomPrefab, gangRoot);
                    // The prefab asset may be stored inactive, so each instance is switched on
                    // explicitly.
                    if (!go.activeSelf) go.SetActive(true);
                    go.transform.localPosition = pos;
                    go.transform.localScale = Vector3.one * atomSphereScale;

                    TintSphere(go, ColorForSymbol(ac.symbol));
                    _spawnedAtoms.Add(go);
                    atomCounter++;
                }
            }

            // Update wrapping visual bubble size
            if (bubbleVisual != null)
            {
                // The cluster spans about the radius plus a sphere, and the floor of 1 keeps the
                // bubble from shrinking below its unit size.
                bubbleVisual.localScale = Vector3.one * Mathf.Max(1f, (clusterRadius * bubblePaddingScale) + atomSphereScale);
                Renderer bubbleRenderer = bubbleVisual.GetComponent<Renderer>();
                if (bubbleRenderer != null)
                {
                    // Renderer.material gives this renderer its own material copy; alpha 0.1 here
                    // differs from the flash's rest alpha of 0.3, and each rebuild restores 0.1.
                    bubbleRenderer.material.color = new Color(0.8f, 0.9f, 1f, 0.1f);
                }
            }
        }

        private void ClearGang()
        {
            foreach (GameObject go in _spawnedAtoms)
            {
                // Unity's null check skips atoms already destroyed elsewhere; Destroy itself is
                // deferred to the end of the frame.
                if (go != null) Destroy(go);
            }
            _spawnedAtoms.Clear();
        }

        private static void TintSphere(GameObject go, Color color)
        {
            Renderer rend = go.GetComponentInChildren<Renderer>();
            if (rend == null) return;
            // A property block colors each atom without touching or copying the shared material;
            // the tint applies only if the shader exposes _BaseColor.
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            rend.GetPropertyBlock(block);
            block.SetColor("_BaseColor", color);
            // Emission is the same hue at 30% strength.
            block.SetColor("_EmissionColor", color * 0.3f);
            rend.SetPropertyBlock(block);
        }

        /// <summary>
        /// Symbols not listed fall through to a neutral grey.
        /// </summary>
        private static Color ColorForSymbol(string symbol)
        {
            switch (symbol)
            {
                case "O": return new Color(0.9f, 0.25f, 0.25f);  // red
                case "H": return new Color(0.95f, 0.96f, 1.0f);   // white
                case "N": return new Color(0.25f, 0.45f, 0.95f); // blue
                case "S": return new Color(0.95f, 0.85f, 0.25f); // yellow
                case "C": return new Color(0.2f, 0.2f, 0.2f);    // dark grey
                case "P": return new Color(1f, 0.6f, 0f);       // orange
                default: return new Color(0.6f, 0.6f, 0.65f); // generic grey
            }
        }

        private void SetupQuiz(PolyatomicIon ion)
        {
            // Revisiting an answered entry shows its charge at once and leaves the buttons
            // disabled, while the feedback line returns to the prompt.
            _answered = _answeredIndices.Contains(_index);
            if (chargeBadgeText) chargeBadgeText.text = _answered ? _actualCharge : "???";
            if (quizFeedbackText)
            {
                quizFeedbackText.text = MultiLangText.Process(quizPrompt);
                quizFeedbackText.color = defaultTextColor;
            }

            List<string> pool = new List<string> { "-", "+", "2-", "2+", "3-", "3+" };
            // Remove drops the first match, so the distractors can never equal the real charge,
            // and a charge outside the pool removes nothing.
            pool.Remove(_actualCharge);
            Shuffle(pool);

            List<string> choices = new List<string> { _actualCharge, pool.Count > 0 ? pool[0] : "?", pool.Count > 1 ? pool[1] : "?" };
            Shuffle(choices);
            // Because the distractors exclude the real charge, IndexOf finds its single slot.
            _correctChoiceIndex = choices.IndexOf(_actualCharge);

            // Labels are filled only up to the shorter of the two lists, and label i corresponds
            // to button i.
            for (int i = 0; i < chargeChoiceLabels.Count && i < choices.Count; i++)
            {
                if (chargeChoiceLabels[i]) chargeChoiceLabels[i].text = choices[i];
            }
            foreach (Button b in chargeChoiceButtons)
            {
                if (b) b.interactable = !_answered;
            }
        }

        private static void Shuffle(List<string> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // This is a Fisher–Yates shuffle: Random.Range's int form excludes its max, so i +
                // 1 lets an element stay in place.
                int j = Random.Range(0, i + 1);
                string tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        public void AnswerCharge(int choiceIndex)
        {
            // AnswerCharge is public, so this guard also stops direct calls from counting an entry
            // twice.
            if (_answered) return;
            _answered = true;
            _answeredIndices.Add(_index);

            foreach (Button b in chargeChoiceButtons)
            {
                if (b) b.interactable = false;
            }

            bool correct = choiceIndex == _correctChoiceIndex;
            // The fraction counts answered entries regardless of correctness; two of four answered
            // reports 0.5.
            masteryTracker?.ReportMastery(topicIndex, (float)_answeredIndices.Count / PolyatomicIonData.CoreFour.Length);

            if (chargeBadgeText) chargeBadgeText.text = _actualCharge;

            // One-shot flash on the bubble
            StartCoroutine(FlashBubbleRoutine(correct ? correctColor : wrongColor));

            if (quizFeedbackText)
            {
                PolyatomicIon ion = PolyatomicIonData.CoreFour[_index];
                // The formula is turned into markup for the {0} slot of the feedback format.
                string formulaHtml = ChemicalFormulaMath.FormatSpeciesPart(new FormulaSpecies(ion.formula, 0, true), 1);

                string msg = correct
                    ? string.Format(feedbackCorrect, formulaHtml, _actualCharge)
                    : string.Format(feedbackWrongFormat, formulaHtml, _actualCharge);

                quizFeedbackText.text = MultiLangText.Process(msg);
                quizFeedbackText.color = correct ? correctColor : wrongColor;
            }

            if (correct) AudioManager.Success();
            else AudioManager.Error();

            // The hint appears once every entry has an answer and is not cleared afterwards.
            if (_answeredIndices.Count >= PolyatomicIonData.CoreFour.Length && nextStepHintText)
            {
                nextStepHintText.text = MultiLangText.Process(nextStepHint);
            }
        }

        private System.Collections.IEnumerator FlashBubbleRoutine(Color flashColor)
        {
            if (bubbleVisual == null) yield break;
            Renderer r = bubbleVisual.GetComponent<Renderer>();
            if (r == null) yield break;

            float duration = 0.5f;
            float elapsed = 0f;
            Color baseColor = new Color(0.8f, 0.9f, 1f, 0.3f);

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // PingPong at four times speed rises to full flash color in 0.25 s and returns by
                // 0.5 s, giving one pulse.
                float t = Mathf.PingPong(elapsed * 4f, 1f);
                r.material.color = Color.Lerp(baseColor, flashColor, t);
                yield return null;
            }
            // The bubble ends at alpha 0.3 rather than BuildGang's 0.1 until the next rebuild.
            r.material.color = baseColor;
        }
    }
}
