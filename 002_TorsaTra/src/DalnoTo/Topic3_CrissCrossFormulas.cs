/*
 * Runs a valency criss-cross practice in which the learner guesses the two subscripts for a pair
 * of species, watches each valency fly to the opposite slot, and then sees the reduced formula.
 * LoadPair turns the pair's two tokens into a symbol and valency each, then resets all guess state
 * and UI. A guess on each row enables the criss-cross button. DoCrissCross gets a result from
 * ChemicalFormulaMath and starts two flight coroutines alongside ResolveSequence. ResolveSequence
 * grades the guesses, reports mastery, shows the struck raw formula when a common divisor exists,
 * then shows the final formula and re-enables Next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Utilities.TextRenderSystem;

namespace DalnoTo
{
    /// <summary>
    /// OnEnable reads guessAButtons and guessBButtons without a null check, so both lists must
    /// exist, though they may hold null entries.
    /// </summary>
    public class Topic3_CrissCrossFormulas : MonoBehaviour
    {
        [Header("অনুশীলন জোড়া")]
        [SerializeField] private List<FormulaPracticePair> pairs = new()
        {
            new FormulaPracticePair { speciesA = "Na", speciesB = "Cl" },
            new FormulaPracticePair { speciesA = "Mg", speciesB = "O" },
            new FormulaPracticePair { speciesA = "Al", speciesB = "O" },
            new FormulaPracticePair { speciesA = "Ca", speciesB = "OH" },
            new FormulaPracticePair { speciesA = "NH4", speciesB = "Cl" },
            new FormulaPracticePair { speciesA = "Al", speciesB = "SO4" },
        };

        /// <summary>
        /// Next is disabled on every load and re-enabled only when ResolveSequence finishes, so
        /// forward movement needs a finished pair, while Prev stays usable.
        /// </summary>
        [SerializeField] private Button nextPairButton;
        [SerializeField] private Button prevPairButton;

        [Header("স্পিসিস টাইল")]
        [SerializeField] private TMP_Text symbolAText;
        [SerializeField] private TMP_Text symbolBText;
        [Tooltip("The valency texts above the symbols. Ensure these say 'যোজনী' in UI.")]
        [SerializeField] private TMP_Text valencyAText;
        [SerializeField] private TMP_Text valencyBText;

        [Header("অনুমান বাটনস (Auto-wired)")]
        [SerializeField] private List<Button> guessAButtons;
        [SerializeField] private List<Button> guessBButtons;
        [SerializeField] private TMP_Text guessFeedbackText;

        [SerializeField] private Color correctColor = new Color(0.25f, 0.8f, 0.35f);
        [SerializeField] private Color wrongColor = new Color(0.9f, 0.35f, 0.35f);
        /// <summary>
        /// Colours the chosen button in a guess row, while correctColor and wrongColor tint only
        /// the feedback text.
        /// </summary>
        [SerializeField] private Color selectedBtnColor = new Color(0.2f, 0.7f, 0.8f);

        [Header("ক্রিসক্রস অ্যানিমেশন")]
        [SerializeField] private Button crissCrossButton;
        /// <summary>
        /// One copy is instantiated under flightLayer per flight, and it needs a TMP_Text on the
        /// same object to show the number. If either field is null, the flight ends at once and its
        /// slot keeps "?".
        /// </summary>
        [SerializeField] private RectTransform flyingNumberPrefab;
        [SerializeField] private RectTransform flightLayer;
        [SerializeField] private TMP_Text slotAText;
        [SerializeField] private TMP_Text slotBText;
        /// <summary>
        /// Also sets ResolveSequence's opening wait (flightSeconds + 0.2), so grading happens after
        /// the numbers land.
        /// </summary>
        [SerializeField] private float flightSeconds = 0.6f;
        /// <summary>
        /// This pause runs only when the result's gcd is above 1.
        /// </summary>
        [SerializeField] private float reduceSeconds = 1.0f;
        [SerializeField] private TMP_Text rawFormulaText;
        [SerializeField] private TMP_Text reduceHintText;
        [SerializeField] private TMP_Text finalFormulaText;

        [Header("Copy (বাংলা)")]
        [SerializeField, TextArea] private string guessPrompt = "প্রথমে অনুমান করো, ক্রিসক্রস করলে কোন সংখ্যা কোথায় বসবে — তারপর 'ক্রিসক্রস করো' চাপো।";
        [SerializeField, TextArea] private string feedbackBothCorrect = "✅ দুটোই ঠিক অনুমান করেছ!";
        [SerializeField, TextArea] private string feedbackReveal = "এভাবেই ক্রিসক্রস হয় — সংখ্যাগুলো লক্ষ্য করো।";
        /// <summary>
        /// {0} receives the result's gcd.
        /// </summary>
        [SerializeField, TextArea] private string reduceHintFormat = "লক্ষ্য করো — দুটো সংখ্যাই {0} দিয়ে ভাগ যায়! সরলীকরণ করি...";

        [Header("Mastery")]
        [SerializeField] private ModuleMasteryTracker masteryTracker;
        /// <summary>
        /// Passed to the mastery tracker with each ratio report.
        /// </summary>
        [SerializeField] private int topicIndex = 2;

        /// <summary>
        /// Kept inside 0..pairs.Count-1 by the modulo steps in NextPair and PrevPair.
        /// </summary>
        private int _index = 0;
        private FormulaSpecies _specA;
        private FormulaSpecies _specB;

        private bool _guessedA = false;
        private bool _guessedB = false;
        /// <summary>
        /// Set once a criss-cross starts, and it blocks further guesses and repeat runs until the
        /// next LoadPair clears it.
        /// </summary>
        private bool _resolved = false;
        private int _guessValueA = 0;
        private int _guessValueB = 0;
        /// <summary>
        /// Neither this count nor the set below is cleared in LoadPair or OnEnable, so progress
        /// lasts across pair changes and re-enables.
        /// </summary>
        private int _correctPairCount = 0;
        private readonly HashSet<int> _correctPairIndices = new();
        /// <summary>
        /// Only the resolve coroutine is kept, so OnDisable can stop it. The flight and pop
        /// coroutines are not stored here.
        /// </summary>
        private Coroutine _resolveRoutine;

        private void OnEnable()
        {
            if (nextPairButton) nextPairButton.onClick.AddListener(NextPair);
            if (prevPairButton) prevPairButton.onClick.AddListener(PrevPair);
            if (crissCrossButton) crissCrossButton.onClick.AddListener(DoCrissCross);

            for (int i = 0; i < guessAButtons.Count; i++)
            {
                // A fresh local in each pass gives every lambda its own value instead of the
                // shared loop counter.
                int val = i + 1;
                if (guessAButtons[i] != null)
                {
                    // Clearing first keeps repeated enables from stacking duplicate guess
                    // handlers.
                    guessAButtons[i].onClick.RemoveAllListeners();
                    guessAButtons[i].onClick.AddListener(() => GuessA(val));
                }
            }

            for (int i = 0; i < guessBButtons.Count; i++)
            {
                int val = i + 1;
                if (guessBButtons[i] != null)
                {
                    guessBButtons[i].onClick.RemoveAllListeners();
                    guessBButtons[i].onClick.AddListener(() => GuessB(val));
                }
            }

            // Every enable restarts at the first pair with a blank guess state.
            LoadPair(0);
        }

        private void OnDisable()
        {
            if (nextPairButton) nextPairButton.onClick.RemoveAllListeners();
            if (prevPairButton) prevPairButton.onClick.RemoveAllListeners();
            if (crissCrossButton) crissCrossButton.onClick.RemoveAllListeners();
            if (_resolveRoutine != null) StopCoroutine(_resolveRoutine);
            _resolveRoutine = null;
        }

        public void NextPair()
        {
            if (pairs.Count == 0) return;
            // With six pairs, moving on from index 5 wraps to 0.
            _index = (_index + 1) % pairs.Count;
            LoadPair(_index);
        }

        public void PrevPair()
        {
            if (pairs.Count == 0) return;
            // Adding Count keeps the dividend non-negative, so going back from 0 with six pairs
            // gives (0 - 1 + 6) % 6 = 5.
            _index = (_index - 1 + pairs.Count) % pairs.Count;
            LoadPair(_index);
        }

        /// <summary>
        /// idx must be a valid index into pairs, since only the empty case is guarded.
        /// </summary>
        private void LoadPair(int idx)
        {
            if (pairs.Count == 0) return;
            _index = idx;
            FormulaPracticePair pair = pairs[idx];
            _specA = ResolveSpecies(pair.speciesA);
            _specB = ResolveSpecies(pair.speciesB);

            if (symbolAText) symbolAText.text = _specA.symbol;
            if (symbolBText) symbolBText.text = _specB.symbol;
            if (valencyAText) valencyAText.text = MultiLangText.Process($"যোজনী: {_specA.valency}");
            if (valencyBText) valencyBText.text = MultiLangText.Process($"যোজনী: {_specB.valency}");
            if (slotAText) { slotAText.text = "?"; slotAText.color = Color.grey; }
            if (slotBText) { slotBText.text = "?"; slotBText.color = Color.grey; }
            if (rawFormulaText) rawFormulaText.text = "";
            if (reduceHintText) reduceHintText.text = "";
            if (finalFormulaText) finalFormulaText.text = "";
            if (guessFeedbackText) 
            {
                guessFeedbackText.text = MultiLangText.Process(guessPrompt);
                guessFeedbackText.color = Color.white;
            }

            _guessedA = false;
            _guessedB = false;
            _resolved = false;
            _guessValueA = 0;
            _guessValueB = 0;

            ResetButtonColors(guessAButtons);
            ResetButtonColors(guessBButtons);

            // Stays off until both rows have a guess, as CheckReady enables it.
            if (crissCrossButton) crissCrossButton.interactable = false;
            if (nextPairButton) nextPairButton.interactable = false;
        }

        private Color defaultBtnColor = new Color(0.5647f, 0.8784f, 0.9372f);

        /// <summary>
        /// Each non-null button must carry an Image, since its colour is set through
        /// GetComponent&lt;Image&gt;().
        /// </summary>
        private void ResetButtonColors(List<Button> btns)
        {
            foreach (Button b in btns)
            {
                if (b != null) 
                {
                    b.interactable = true;
                    b.GetComponent<Image>().color = defaultBtnColor;
                }
            }
        }

        /// <summary>
        /// Locks the whole row after one choice, so a guess cannot be changed until the next
        /// LoadPair.
        /// </summary>
        private void HighlightButton(List<Button> btns, int selectedVal)
        {
            for (int i = 0; i < btns.Count; i++)
            {
                var btn = btns[i];
                if (btn != null)
                {
                    btn.interactable = false; // Lock after choice
                    btn.GetComponent<Image>().color = (i + 1) == selectedVal ? selectedBtnColor : defaultBtnColor;
                }
            }
        }

        /// <summary>
        /// An ion's valency is the absolute value of its charge, so a charge of -2 gives 2. The
        /// third constructor argument is true only for an ion match.
        /// </summary>
        private FormulaSpecies ResolveSpecies(string token)
        {
            if (PolyatomicIonData.TryGetByFormula(token, out PolyatomicIon ion))
                return new FormulaSpecies(ion.formula, Mathf.Abs(ion.charge), true);
            if (PeriodicTableData.TryGetBySymbol(token, out ElementInfo element))
                return new FormulaSpecies(element.Symbol, ValenceRules.Valency(element.AtomicNumber), false);
            return new FormulaSpecies(token, 1, false);
        }

        private void GuessA(int n)
        {
            if (_resolved) return;
            _guessedA = true;
            _guessValueA = n;
            HighlightButton(guessAButtons, n);
            CheckReady();
        }

        private void GuessB(int n)
        {
            if (_resolved) return;
            _guessedB = true;
            _guessValueB = n;
            HighlightButton(guessBButtons, n);
            CheckReady();
        }

        private void CheckReady()
        {
            if (_guessedA && _guessedB && crissCrossButton)
                crissCrossButton.interactable = true;
        }

        public void DoCrissCross()
        {
            // Guards against presses before both guesses and against a second run on the same
            // pair.
            if (!_guessedA || !_guessedB || _resolved) return;
            _resolved = true;
            if (crissCrossButton) crissCrossButton.interactable = false;

            // The result supplies the raw subscripts, their gcd and the final formula string used
            // by ResolveSequence.
            CrissCrossResult result = ChemicalFormulaMath.CrissCross(_specA, _specB);

            // Each valency number flies across to the opposite species' slot
            if (valencyBText != null && slotAText != null)
                StartCoroutine(FlyNumber(_specB.valency.ToString(), valencyBText.rectTransform.position, slotAText.rectTransform.position, slotAText));
            if (valencyAText != null && slotBText != null)
                StartCoroutine(FlyNumber(_specA.valency.ToString(), valencyAText.rectTransform.position, slotBText.rectTransform.position, slotBText));

            // This runs alongside the two flights rather than after them, and it relies on its own
            // opening wait to line up with their landing.
            _resolveRoutine = StartCoroutine(ResolveSequence(result));
        }

        private IEnumerator FlyNumber(string text, Vector3 fromWorldPos, Vector3 toWorldPos, TMP_Text targetSlot)
        {
            if (flyingNumberPrefab == null || flightLayer == null) yield break;

            RectTransform clone = Instantiate(flyingNumberPrefab, flightLayer);
            TMP_Text cloneText = clone.GetComponent<TMP_Text>();
            if (cloneText) cloneText.text = text;
            clone.position = fromWorldPos;

            float elapsed = 0f;
            while (elapsed < flightSeconds)
            {
                elapsed += Time.deltaTime;
                // Clamping stops the final frame from overshooting the target when deltaTime
                // pushes elapsed past flightSeconds.
                float a = Mathf.Clamp01(elapsed / flightSeconds);
                Vector3 posm = Vector3.Lerp(fromWorldPos, toWorldPos, a);
                // A sine over 0..1 lifts the path into an arc that peaks 50 units high at the
                // midpoint and returns to zero at both ends.
                posm.y += Mathf.Sin(a * Mathf.PI) * 50f;
                clone.position = posm;
                yield return null;
            }

            // The copy is removed first, then the slot takes its number, so the value seems to
            // land in place.
            Destroy(clone.gameObject);

            if (targetSlot != null)
            {
                targetSlot.text = text;
                targetSlot.color = new Color(1f, 0.7f, 0.2f);
                StartCoroutine(PopScale(targetSlot.transform));
            }
        }

        private IEnumerator ResolveSequence(CrissCrossResult result)
        {
            yield return new WaitForSeconds(flightSeconds + 0.2f);

            // Guesses are compared with the raw subscripts, not the reduced ones. For raw
            // subscripts of 2 and 2 with gcd 2, guessing 1 and 1 is marked wrong.
            bool correctA = (_guessValueA == result.rawSubscriptA);
            bool correctB = (_guessValueB == result.rawSubscriptB);
            bool bothCorrect = correctA && correctB;

            // The count only grows, and each pair counts once, so re-solving a pair already
            // answered correctly does not raise mastery again.
            if(bothCorrect && _correctPairIndices.Add(_index)) _correctPairCount++;
            // Reported on every resolve, right or wrong. With 3 distinct correct pairs out of 6
            // the value is 0.5, and Max(1, ...) avoids division by zero for an empty list.
            masteryTracker?.ReportMastery(topicIndex, (float)_correctPairCount / Mathf.Max(1, pairs.Count));

            if (guessFeedbackText)
            {
                guessFeedbackText.text = MultiLangText.Process(bothCorrect ? feedbackBothCorrect : feedbackReveal);
                guessFeedbackText.color = bothCorrect ? correctColor : wrongColor;
            }

            if (bothCorrect) AudioManager.Success(); else AudioManager.Error();

            // The raw formula is shown inside TextMeshPro <s> strike-through tags next to the gcd
            // hint before the reduced form appears.
            if (result.gcd > 1)
            {
                if (rawFormulaText)
                    rawFormulaText.text = MultiLangText.Process("<s>" + ChemicalFormulaMath.FormatSpeciesPart(_specA, result.rawSubscriptA) + ChemicalFormulaMath.FormatSpeciesPart(_specB, result.rawSubscriptB) + "</s>");

                if (reduceHintText)
                    reduceHintText.text = MultiLangText.Process(string.Format(reduceHintFormat, result.gcd));

                yield return new WaitForSeconds(reduceSeconds);
            }

            // The final formula appears whether or not the guesses were right.
            if (finalFormulaText)
            {
                finalFormulaText.text = MultiLangText.Process(result.finalFormula);
                StartCoroutine(PopScale(finalFormulaText.transform));
            }

            AudioManager.Success();
            // This is the only place Next becomes clickable again after LoadPair disables it.
            if (nextPairButton) nextPairButton.interactable = true;
        }

        /// <summary>
        /// This assumes a resting scale of one: it jumps to 1.5 and eases back over 0.3 seconds.
        /// The last assignment sets the scale to exactly one, since the loop can end on an
        /// in-between value.
        /// </summary>
        private IEnumerator PopScale(Transform t)
        {
            Vector3 startScale = Vector3.one;
            t.localScale = startScale * 1.5f;
            float elapsed = 0f;
            while (elapsed < 0.3f)
            {
                elapsed += Time.deltaTime;
                t.localScale = Vector3.Lerp(startScale * 1.5f, startScale, elapsed / 0.3f);
                yield return null;
            }
            t.localScale = startScale;
        }
    }
}
