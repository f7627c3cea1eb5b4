/*
 * Runs a guess-and-reveal round for each proton count in a preset list. LoadElement lays out seat
 * icons from the valence counts for that number, the learner picks gain or give, and Answer checks
 * the choice against ValenceRules.EasierToGiveAway before AnimateOutcome recolors seats one by one
 * toward the correct outcome. _index, _protons and _answered are shared state: LoadElement resets
 * them and Answer sets _answered, so each element accepts one answer. The Next button stays locked
 * until the reveal finishes, and NextElement wraps to the first element after the last and then
 * shows a next-step hint. OnEnable adds the button listeners, and OnDisable removes them and stops
 * any running reveal.
 */
using System.Collections;
using System.Collections.Generic;
using Utilities.TextRenderSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// The Octet Duet (Why atoms react): a seat-table prediction game ("দাও / নাও" choice).
    ///
    /// Each atom in the preset list is shown as a table of seats, sized to its valence shell capacity,
    /// with the matching number of electron "guests" already seated and the rest empty. The learner
    /// predicts whether it's easier to GIVE the guests away or ADD more in. The table then visibly
    /// fills up or empties out to show the correct outcome.
    /// </summary>
    public class Topic2_OctetDuetPuzzle : MonoBehaviour
    {
        [Header("আসন (৮টা, ধারণক্ষমতা অনুযায়ী সামনেরগুলো সক্রিয় হয়)")]
        [SerializeField] private List<Image> seatIcons;

        [Header("পছন্দ কার্ড")]
        [SerializeField] private Button gainChoiceButton;
        [SerializeField] private Button giveChoiceButton;
        [SerializeField] private TMP_Text gainPreviewText;
        [SerializeField] private TMP_Text givePreviewText;
        [SerializeField] private Button nextButton;

        [Header("বার্তা")]
        [SerializeField] private TMP_Text elementNameText;
        [SerializeField] private TMP_Text seatsStatusText;
        [SerializeField] private TMP_Text analogyText;
        [SerializeField] private TMP_Text feedbackText;

        [Header("ভূমিকা কার্ড (নতুন শিক্ষার্থী প্রথমবার টপিকে ঢুকলে দেখবে — 'এখানে কী হবে, কী চাপব')")]
        [SerializeField] private TopicIntroOverlay introOverlay;
        [SerializeField, TextArea] private string introTitle = "টেবিলে সিট খালি, না ভরা?";
        [SerializeField, TextArea] private string introBody = "🎯 তুমি শিখবে: একটা মৌলের জন্য কোনটা সহজ পথ — ইলেকট্রন 'নেওয়া' নাকি 'দেওয়া'?\n\nপ্রতিটা মৌলের সিট দেখবে (ভরা = ইলেকট্রন আছে, খালি = লাগবে)। অনুমান করে 'নাও' বা 'দাও' কার্ডে চাপ দাও — সঠিক উত্তর নিজে থেকেই সিটে দেখা যাবে।";

        [Header("সবসময় দেখা যায় এমন সংক্ষিপ্ত নির্দেশনা")]
        [SerializeField] private TMP_Text howToPlayText;
        [SerializeField, TextArea] private string howToPlayCopy = "👉 সিট দেখে অনুমান করো, তারপর নিচের একটা কার্ডে চাপ দাও।";

        [Header("পরবর্তী ধাপের ইঙ্গিত (শেষ মৌলটাও শেষ হলে দেখা যায়)")]
        [SerializeField] private TMP_Text nextStepHintText;
        [SerializeField, TextArea] private string nextStepHint = "✅ সব মৌল হয়ে গেছে! এখন উপরের ট্যাব থেকে '১.৩ নিষ্ক্রিয় গ্যাস'-এ যাও।";

        [Header("Mastery")]
        [SerializeField] private ModuleMasteryTracker masteryTracker;

        [Header("উপাদান তালিকা (৩টা 'দাও', ৩টা 'নাও' — বাস্তব রসায়নের সাথে মেলানো)")]
        [SerializeField] private int[] presetProtonCounts = { 11, 12, 13, 8, 9, 17 }; // Na, Mg, Al / O, F, Cl

        [SerializeField] private Color filledColor = new Color(1f, 0.85f, 0.35f);
        [SerializeField] private Color emptyColor = new Color(0.3f, 0.34f, 0.44f, 0.5f);
        [SerializeField] private Color correctColor = new Color(0.25f, 0.8f, 0.35f);
        [SerializeField] private Color wrongColor = new Color(0.9f, 0.35f, 0.35f);
        [SerializeField] private Color neutralColor = new Color(0.85f, 0.87f, 0.92f);

        [Header("Copy (বাংলা)")]
        [SerializeField, TextArea] private string analogyCopy = "কল্পনা করো, ৮ জনের জন্য ডিনার টেবিল সাজানো। যদি ৭ জন অতিথি থাকে, তুমি মরিয়া হয়ে একজন আরও খুঁজবে। কিন্তু যদি মাত্র ১ জন থাকে? তখন বাকি ৭ জন খোঁজার চেয়ে ওই ১ জনকে অন্য পার্টিতে পাঠিয়ে দেওয়াই সহজ। — নীল ডিগ্রাস টাইসনের ভাষায়";
        [SerializeField, TextArea] private string feedbackCorrect = "✅ ঠিক! এটাই কম কষ্টের পথ।";
        [SerializeField, TextArea] private string feedbackWrong = "❌ আসলে উল্টোটা সহজ — দেখো কেন:";
        [SerializeField, TextArea] private string outcomeFilled = "টেবিল পূর্ণ! এই মৌল এখন স্থিতিশীল।";
        [SerializeField, TextArea] private string outcomeEmptied = "টেবিল খালি — এর ভেতরের সম্পূর্ণ শেলটাই এখন নতুন সামাজিক শেল, যেটা আগে থেকেই পূর্ণ!";

        [SerializeField] private int topicIndex = 1;

        [Header("গতি")]
        [SerializeField] private float seatStepSeconds = 0.12f;

        private int _index;
        private int _protons;
        private bool _answered;
        private int _correctCount;
        /// <summary>
        /// List indexes already answered correctly, so _correctCount counts each position at most
        /// once across wrap-around passes.
        /// </summary>
        private readonly HashSet<int> _correctElements = new HashSet<int>();
        /// <summary>
        /// Handle of the running AnimateOutcome, kept so a new answer or disabling the component
        /// can stop it.
        /// </summary>
        private Coroutine _outcomeRoutine;

        private void OnEnable()
        {
            if (gainChoiceButton) gainChoiceButton.onClick.AddListener(OnGainChosen);
            if (giveChoiceButton) giveChoiceButton.onClick.AddListener(OnGiveChosen);
            if (nextButton) nextButton.onClick.AddListener(NextElement);
            if (analogyText) analogyText.text = MultiLangText.Process(analogyCopy);
            if (howToPlayText) howToPlayText.text = MultiLangText.Process(howToPlayCopy);
            // A first-time card explaining this screen; everything else here is the
            // always-visible layout behind it.
            introOverlay?.ShowOnce(introTitle, introBody, null);
            // Each enable restarts at the first element. _correctElements and _correctCount are
            // not reset, so earlier correct answers still count toward mastery.
            LoadElement(0);
        }

        private void OnDisable()
        {
            if (gainChoiceButton) gainChoiceButton.onClick.RemoveListener(OnGainChosen);
            if (giveChoiceButton) giveChoiceButton.onClick.RemoveListener(OnGiveChosen);
            if (nextButton) nextButton.onClick.RemoveListener(NextElement);
            // Clearing the handle keeps Answer from stopping a routine that is no longer running.
            if (_outcomeRoutine != null) { StopCoroutine(_outcomeRoutine); _outcomeRoutine = null; }
        }

        public void NextElement()
        {
            // wasLast is taken before the index moves. With six presets at _index 5, wasLast is
            // true and (5 + 1) % 6 gives 0. The hint is written after LoadElement because
            // LoadElement clears it. Mathf.Max avoids a modulo by zero on an empty list.
            bool wasLast = _index >= presetProtonCounts.Length - 1;
            _index = (_index + 1) % Mathf.Max(1, presetProtonCounts.Length);
            LoadElement(_index);
            // After cycling back to the first element, point at the next step.
            if (wasLast && nextStepHintText) nextStepHintText.text = MultiLangText.Process(nextStepHint);
        }

        private void LoadElement(int idx)
        {
            // Guards the array read below; with an empty list the previous element's display stays
            // as it was.
            if (presetProtonCounts.Length == 0) return;
            _index = idx;
            _protons = presetProtonCounts[idx];
            _answered = false;

            // cap is the number of seats shown, filled is the number of seated guests, and needed
            // is what the gain choice adds. The status and gain preview switch to the "already
            // full" text when needed is 0.
            int cap = ValenceRules.ValenceShellCapacity(_protons);
            int filled = ValenceRules.ValenceElectronCount(_protons);
            int needed = ValenceRules.ElectronsNeededToFill(_protons);

            LayoutSeats(cap, filled);

            ElementInfo info = PeriodicTableData.Get(_protons);
            if (elementNameText) elementNameText.text = MultiLangText.Process($"{info.NameBangla} ({info.Symbol})");
            if (seatsStatusText) seatsStatusText.text = MultiLangText.Process(needed > 0
                ? $"{filled} জন অতিথি বসে আছে, {cap - filled} টা চেয়ার খালি"
                : "টেবিল আগে থেকেই পূর্ণ!");

            if (gainPreviewText) gainPreviewText.text = MultiLangText.Process(needed > 0
                ? $"+{needed} জন নতুন অতিথি ডাকলে টেবিল পূর্ণ হবে (মোট {cap})"
                : "টেবিল আগে থেকেই পূর্ণ");
            // When filled is 0 the give preview switches to a nothing-to-give line, but both
            // choice buttons are still enabled below.
            if (givePreviewText) givePreviewText.text = MultiLangText.Process(filled > 0
                ? $"{filled} জন অতিথিকে বিদায় দিলে টেবিল খালি হবে"
                : "দেওয়ার মতো কেউ নেই");

            if (feedbackText) feedbackText.text = "";
            if (nextStepHintText) nextStepHintText.text = "";
            if (gainChoiceButton) gainChoiceButton.interactable = true;
            if (giveChoiceButton) giveChoiceButton.interactable = true;
            // Next stays locked until AnimateOutcome finishes, so the learner sees the reveal
            // before moving on.
            if (nextButton) nextButton.interactable = false;
        }

        private void LayoutSeats(int cap, int filledCount)
        {
            if (seatIcons == null) return;
            // An icon is shown when its index is below cap, and the first filledCount of the shown
            // icons get filledColor. For example, cap 8 with filled 1 gives one filled seat and
            // seven empty ones, and any icon from index 8 on is hidden.
            for (int i = 0; i < seatIcons.Count; i++)
            {
                if (seatIcons[i] == null) continue;
                bool active = i < cap;
                seatIcons[i].gameObject.SetActive(active);
                if (active) seatIcons[i].color = i < filledCount ? filledColor : emptyColor;
            }
        }

        private void OnGainChosen() { Answer(chosenGive: false); }
        private void OnGiveChosen() { Answer(chosenGive: true); }

        private void Answer(bool chosenGive)
        {
            // Ignores any click after the first, so scoring, sounds and the reveal run once per
            // element until LoadElement resets the flag.
            if (_answered) return;
            _answered = true;
            if (gainChoiceButton) gainChoiceButton.interactable = false;
            if (giveChoiceButton) giveChoiceButton.interactable = false;

            bool giveIsEasier = ValenceRules.EasierToGiveAway(_protons);
            bool correct = chosenGive == giveIsEasier;
            // HashSet.Add returns false for an index already recorded, so answering the same
            // element correctly again after wrap-around leaves the count unchanged.
            if (correct && _correctElements.Add(_index)) _correctCount++;
            // The score is correct answers over list length, so each correct answer adds one sixth
            // with six presets. Each element counts once, so a second pass cannot push the ratio
            // above 1.
            masteryTracker?.ReportMastery(topicIndex, (float)_correctCount / Mathf.Max(1, presetProtonCounts.Length));

            if (feedbackText)
            {
                feedbackText.text = MultiLangText.Process(correct ? feedbackCorrect : feedbackWrong);
                feedbackText.color = correct ? correctColor : wrongColor;
            }
            if (correct) AudioManager.Success(); else AudioManager.Error();

            // Stops any earlier reveal before starting a new one, so two routines never recolor
            // the same seats.
            if (_outcomeRoutine != null) StopCoroutine(_outcomeRoutine);
            _outcomeRoutine = StartCoroutine(AnimateOutcome(giveIsEasier));
        }

        /// <summary>Regardless of the learner's initial guess, the table visibly shows whichever outcome
        /// is actually correct — one seat at a time, then a final status line.</summary>
        private IEnumerator AnimateOutcome(bool give)
        {
            // The counts are recomputed from _protons because Answer passes only the direction.
            int cap = ValenceRules.ValenceShellCapacity(_protons);
            int filled = ValenceRules.ValenceElectronCount(_protons);

            if (give)
            {
                // The give reveal empties guests from the last seated one back to the first. For
                // example, with filled 2, seat 1 and then seat 0 turn emptyColor, leaving every
                // shown seat empty.
                for (int i = filled - 1; i >= 0; i--)
                {
                    // This bounds check is needed because filled and cap come from ValenceRules
                    // and can exceed the icon count. The pop sound and the wait still run for
                    // seats without an icon.
                    if (seatIcons != null && i < seatIcons.Count && seatIcons[i] != null)
                        seatIcons[i].color = emptyColor;
                    AudioManager.Pop();
                    yield return new WaitForSeconds(seatStepSeconds);
                }
            }
            else
            {
                // The gain reveal fills from the first empty seat up to cap. For example, with
                // filled 6 and cap 8 it colors seats 6 and 7. If filled already equals cap, the
                // loop does not run and only the final text changes.
                for (int i = filled; i < cap; i++)
                {
                    if (seatIcons != null && i < seatIcons.Count && seatIcons[i] != null)
                        seatIcons[i].color = filledColor;
                    AudioManager.Pop();
                    yield return new WaitForSeconds(seatStepSeconds);
                }
            }

            if (seatsStatusText) seatsStatusText.text = MultiLangText.Process(give ? outcomeEmptied : outcomeFilled);
            if (nextButton) nextButton.interactable = true;
            // Clearing the handle tells OnDisable and Answer that no reveal is running.
            _outcomeRoutine = null;
        }
    }
}
