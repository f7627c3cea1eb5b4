/*
 * Runs an interactive screen where a stomach-acid pH moves from a danger value to a safe one after
 * an antacid is picked. OnEnable wires the buttons, fills the static panels, loads the first page
 * of antacid cards, shows the intro and resets to the danger pH. A card tap maps its slot to a
 * data index through _pageStart, refreshes the equation panel, reports mastery as the share of
 * distinct options tried, and starts a coroutine that moves pH and colour blend toward the
 * option's resultingPH. ApplyPHState is the only writer of _currentPH and _currentBlend, so any
 * new animation starts from wherever the last frame left the display.
 */
using System.Collections;
using System.Collections.Generic;
using DalnoTo;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace _SSC.Script.Chemistry.StomachModule
{
    // "পেটের অ্যাসিড নিরপেক্ষ করো" — HCl-কে base দিয়ে নিরপেক্ষ করে salt + water (+ CO₂) তৈরি করে;
    // pH scale danger থেকে safe এ গড়ায়।
    // Data-driven pill selection: নির্বাচিত অ্যান্টাসিড দেখাবে + pH পরিবর্তন করবে।
    public class AntacidNeutralizerController : MonoBehaviour
    {
        /// <summary>
        /// Problem texts are written once by SetupStaticPanels after passing through
        /// MultiLangText.Process, and are not touched again.
        /// </summary>
        [Header("সমস্যা প্যানেল")]
        [SerializeField] private TMP_Text problemTitleText;
        [SerializeField, TextArea(1, 2)] private string problemTitleBangla = "উচ্চ আম্লিকতা (HCl) পেটের ক্ষতি করে";
        [SerializeField] private TMP_Text problemDescriptionText;
        [SerializeField, TextArea(2, 5)] private string problemDescriptionBangla = "অতিরিক্ত অম্লতার কারণে pH 1-2 এ নেমে আসে, যা পেটের লাইনের ক্ষতি করে, জ্বালা, ব্যথা এবং আলসারের কারণ হতে পারে।";

        [Header("বর্তমান অবস্থা ব্যাজ (লাইভ — অ্যান্টাসিড বেছে নিলে বদলায়)")]
        [SerializeField] private TMP_Text currentStateText;
        /// <summary>
        /// Each format receives the current pH as {0} with one decimal, so 1.5 shows as "1.5".
        /// ApplyPHState picks the danger or safe format from its isSafeState result.
        /// </summary>
        [SerializeField] private string dangerStateFormat = "উচ্চ অম্লতা (pH {0:F1})";
        [SerializeField] private string safeStateFormat = "স্বাভাবিক অম্লতা (pH {0:F1})";
        [SerializeField] private Image stateBadgeBackground;
        [SerializeField] private TMP_Text stateBadgeText;
        [SerializeField] private string dangerBadgeWord = "DANGER";
        [SerializeField] private string safeBadgeWord = "SAFE";
        /// <summary>
        /// These are the two ends of the badge background lerp: blend 0 gives dangerColor, blend 1
        /// gives safeColor, and 0.5 gives the midpoint.
        /// </summary>
        [SerializeField] private Color dangerColor = new Color(0.82f, 0.16f, 0.16f);
        [SerializeField] private Color safeColor = new Color(0.16f, 0.68f, 0.36f);

        [Header("ক্ষতিকর উপাদান (রেফারেন্স, স্ট্যাটিক — নাম আগে থেকেই বসানো, শুধু structure sprite টানো)")]
        [SerializeField] private List<HarmfulSubstanceInfo> harmfulSubstances = new List<HarmfulSubstanceInfo>
        {
            new HarmfulSubstanceInfo { nameEnglish = "Aspirin", subLabelBangla = "(Acetylsalicylic acid)" },
            new HarmfulSubstanceInfo { nameEnglish = "Penicillin G", subLabelBangla = "" },
            new HarmfulSubstanceInfo { nameEnglish = "Erythromycin", subLabelBangla = "" },
        };
        [Tooltip("দৃশ্যে থাকা ৩টা ফিক্সড স্লটের নাম-লেবেল, harmfulSubstances-এর সাথে একই ইনডেক্সে")]
        [SerializeField] private List<TMP_Text> harmfulNameLabels;
        [SerializeField] private List<TMP_Text> harmfulSubLabels;
        [SerializeField] private List<Image> harmfulStructureImages;

        [Header("পাকস্থলীর ভিজ্যুয়াল")]
        [SerializeField] private Image stomachLiquidFill;
        /// <summary>
        /// The stomach fill colour is blended between these two values with the same lerpT used for
        /// the badge.
        /// </summary>
        [SerializeField] private Color dangerLiquidColor = new Color(0.55f, 0.78f, 0.15f);
        [SerializeField] private Color safeLiquidColor = new Color(0.3f, 0.68f, 0.88f);

        [Header("বিক্রিয়া সমীকরণ")]
        [SerializeField] private TMP_Text equationBaseFormulaText;
        [SerializeField] private TMP_Text equationSaltFormulaText;
        /// <summary>
        /// Shown only when the selected option has producesGas set, and hidden again on reset.
        /// </summary>
        [SerializeField] private GameObject equationGasGroup;
        [SerializeField] private TMP_Text reactionDescriptionText;
        [SerializeField, TextArea(2, 4)] private string reactionPromptDefault = "নিচে থেকে একটা অ্যান্টাসিড বেছে নাও — দেখবে পেটের অ্যাসিড কীভাবে নিরাপদ লবণ ও পানিতে পরিণত হয়।";

        [Header("pH স্কেল")]
        [SerializeField] private RectTransform phScaleBar;
        [SerializeField] private RectTransform phIndicator;
        /// <summary>
        /// phMin and phMax set the range the indicator maps onto the bar. phMin also sets the lower
        /// bound of the "before" comparison label, which shows phMin + 1.
        /// </summary>
        [SerializeField] private float phMin;
        [SerializeField] private float phMax = 14f;
        /// <summary>
        /// This value is both the reset pH and the base of the danger threshold, which is this
        /// value + 0.05. With 1.5, any pH at or below 1.55 still counts as danger.
        /// </summary>
        [SerializeField] private float initialDangerPH = 1.5f;
        /// <summary>
        /// AnimateNeutralization raises this to at least 0.35 seconds, so a zero or negative value
        /// still gives a short visible transition.
        /// </summary>
        [SerializeField] private float transitionSeconds = 1.2f;

        [Header("আগে/পরে তুলনা (স্ট্যাটিক ধারণা-চিত্র — একবারই বসে, বদলায় না)")]
        [SerializeField] private TMP_Text beforeCompareLabel;
        [SerializeField, TextArea(1, 2)] private string beforeCompareFormat = "এন্টাসিডের আগে\n(pH {0:F1}-{1:F1})";
        /// <summary>
        /// With the defaults, phMin 0 and beforeCompareMax 2, the before label reads 1.0–2.0 and
        /// the after label reads 3.5–5.5. Both are written once and never follow the live pH.
        /// </summary>
        [SerializeField] private float beforeCompareMax = 2f;
        [SerializeField] private TMP_Text afterCompareLabel;
        [SerializeField, TextArea(1, 2)] private string afterCompareFormat = "এন্টাসিডের পরে\n(pH {0:F1}-{1:F1})";
        [SerializeField] private float afterCompareMin = 3.5f;
        [SerializeField] private float afterCompareMax = 5.5f;

        [Header("অ্যান্টাসিড নির্বাচন (ডেটা — সংকেত/বিক্রিয়া আগে থেকেই বসানো, শুধু pill icon টানো)")]
        [SerializeField] private List<AntacidOption> antacidOptions = new List<AntacidOption>
        {
            new AntacidOption
            {
                nameEnglish = "Magnesium Hydroxide",
                formula = "Mg(OH)₂",
                structureText = "HO - Mg - OH",
                saltFormula = "MgCl₂",
                producesGas = false,
                reactionDescriptionBangla = "HCl এর সাথে বিক্রিয়া করে MgCl₂, পানি এবং লবণ তৈরি করে অম্লতা কমায়।",
                resultingPH = 4f,
            },
            new AntacidOption
            {
                nameEnglish = "Aluminum Hydroxide",
                formula = "Al(OH)₃",
                structureText = "OH\nHO - Al - OH",
                saltFormula = "AlCl₃",
                producesGas = false,
                reactionDescriptionBangla = "HCl এর সাথে বিক্রিয়া করে AlCl₃, পানি এবং লবণ তৈরি করে অম্লতা কমায়।",
                resultingPH = 3.8f,
            },
            new AntacidOption
            {
                nameEnglish = "Calcium Carbonate",
                formula = "CaCO₃",
                structureText = "O\n‖\nO - C - O⁻  Ca²⁺",
                saltFormula = "CaCl₂",
                producesGas = true,
                reactionDescriptionBangla = "HCl এর সাথে বিক্রিয়া করে CaCl₂, পানি এবং CO₂ তৈরি করে অম্লতা কমায়।",
                resultingPH = 4.5f,
            },
            new AntacidOption
            {
                nameEnglish = "Sodium Bicarbonate",
                formula = "NaHCO₃",
                structureText = "O\n‖\nNa - O - C - OH",
                saltFormula = "NaCl",
                producesGas = true,
                reactionDescriptionBangla = "HCl এর সাথে দ্রুত বিক্রিয়া করে NaCl, পানি এবং CO₂ তৈরি করে অম্লতা কমায় — সবচেয়ে দ্রুত কাজ করে।",
                resultingPH = 5.2f,
            },
        };

        [Tooltip("দৃশ্যে থাকা ফিক্সড কার্ড-স্লটের সংখ্যা (রেফারেন্স UI-তে ৩টা একসাথে দেখা যায়)")]
        [SerializeField] private int visibleCardCount = 3;
        [SerializeField] private List<Button> antacidCardButtons;        // size == visibleCardCount
        [SerializeField] private List<TMP_Text> antacidNumberLabels;     // size == visibleCardCount
        [SerializeField] private List<TMP_Text> antacidNameLabels;       // size == visibleCardCount
        [SerializeField] private List<TMP_Text> antacidFormulaLabels;    // size == visibleCardCount
        [SerializeField] private List<TMP_Text> antacidStructureLabels;  // size == visibleCardCount
        [SerializeField] private List<TMP_Text> antacidDescriptionLabels;// size == visibleCardCount
        [SerializeField] private List<Image> antacidPillIcons;           // size == visibleCardCount
        [Tooltip("প্রতিটা স্লটের নির্বাচিত-হওয়ার হাইলাইট বর্ডার/গ্লো (ঐচ্ছিক)")]
        [SerializeField] private List<GameObject> antacidSelectedHighlights; // size == visibleCardCount
        [SerializeField] private Button nextAntacidPageButton;
        [SerializeField] private Button prevAntacidPageButton;

        [Header("Reset")]
        [SerializeField] private Button resetButton;

        [Header("--- Audio ---")]
        [Tooltip("এই কম্পোনেন্টের জন্য একটা AudioSource — একই GameObject-এ যোগ করে এখানে টেনে দাও")]
        [SerializeField] private AudioSource audioSource;

        [Tooltip("অ্যান্টাসিড কার্ডে ট্যাপ করার সাথে সাথে — হালকা UI 'সিলেক্ট' শব্দ")]
        [SerializeField] private AudioClip sfxCardSelect;

        [Tooltip("বিক্রিয়া অ্যানিমেশন শুরু হওয়ার মুহূর্তে — সব অ্যান্টাসিডের জন্যই বাজে (HCl + Base মেশার শব্দ)")]
        [SerializeField] private AudioClip sfxReaction;

        [Tooltip("শুধু CO₂ তৈরি করা অ্যান্টাসিডের জন্য (CaCO₃, NaHCO₃) — sfxReaction-এর সাথে সাথেই বাড়তি বুদবুদ/ফেনার শব্দ লেয়ার হয়ে বাজে")]
        [SerializeField] private AudioClip sfxGasFizz;

        [Tooltip("নিরপেক্ষকরণ সম্পূর্ণ হয়ে pH নিরাপদ পাল্লায় পৌঁছালে (ব্যাজ সবুজ হওয়ার মুহূর্তে) — পুরস্কার/সাফল্যের সুর")]
        [SerializeField] private AudioClip sfxNeutralized;

        [Tooltip("Reset বাটনে ট্যাপ করলে — ছোট্ট 'undo/swoosh' শব্দ (শুরুতে সাইলেন্ট রিসেট হয়, এটা শুধু বাটন চাপলেই বাজে)")]
        [SerializeField] private AudioClip sfxReset;

        [Tooltip("অ্যান্টাসিড পেজ পাল্টানোর বাটনে (< / >) ট্যাপ করলে — হালকা পেজ-টার্ন ক্লিক")]
        [SerializeField] private AudioClip sfxPageTurn;

        [Header("ভূমিকা কার্ড")]
        [SerializeField] private TopicIntroOverlay introOverlay;
        [SerializeField, TextArea] private string introTitle = "পেটের অ্যাসিড নিরপেক্ষ করো";
        [SerializeField, TextArea] private string introBody =
            "🎯 তুমি শিখবে: অ্যান্টাসিড কীভাবে পেটের অতিরিক্ত অ্যাসিড (HCl)-কে নিরাপদ লবণ ও পানিতে পরিণত করে — এটাই নিরপেক্ষকরণ (Neutralization) বিক্রিয়া।\n\nনিচে থেকে একটা অ্যান্টাসিড বেছে নাও, দেখো সমীকরণ আর pH স্কেল কীভাবে বদলায়। যতগুলো সম্ভব অ্যান্টাসিড ট্রাই করে দেখো — প্রতিটার বিক্রিয়া আলাদা।";

        [Header("Mastery")]
        [SerializeField] private ModuleMasteryTracker masteryTracker;
        [SerializeField] private int topicIndex;

        private int _pageStart;                       // antacidOptions-এ কোন ইনডেক্স থেকে এই পেজের স্লট শুরু
        /// <summary>
        /// -1 means nothing is selected. Page indices never go below 0, so -1 matches no slot.
        /// </summary>
        private int _selectedDataIndex = -1;          // সর্বশেষ নির্বাচিত (পেজ-নিরপেক্ষ) ডেটা ইনডেক্স
        /// <summary>
        /// This is the pH currently on display. Each animation starts from it, so a selection made
        /// mid-transition continues smoothly instead of jumping.
        /// </summary>
        private float _currentPH;
        private Coroutine _neutralizeRoutine;
        /// <summary>
        /// Holds distinct data indices, so picking the same antacid twice does not raise mastery.
        /// ResetSimulation does not clear it.
        /// </summary>
        private readonly HashSet<int> _triedIndices = new HashSet<int>();
        /// <summary>
        /// Holds the exact delegate instances added in OnEnable. RemoveListener needs those same
        /// instances to detach them.
        /// </summary>
        private readonly List<UnityAction> _cardListeners = new List<UnityAction>();
        /// <summary>
        /// Colour blend last applied: 0 is full danger colour and 1 is full safe colour. The
        /// coroutine blends from this value toward 1.
        /// </summary>
        private float _currentBlend;

        /// <summary>
        /// Order matters here. Listeners come first, then the static text, then page 0 with its
        /// cards, then the intro. ResetSimulation runs last so the pH display starts at danger, and
        /// no reset sound plays on this path.
        /// </summary>
        private void OnEnable()
        {
            if (resetButton) resetButton.onClick.AddListener(OnResetButtonPressed);
            if (nextAntacidPageButton) nextAntacidPageButton.onClick.AddListener(NextAntacidPage);
            if (prevAntacidPageButton) prevAntacidPageButton.onClick.AddListener(PrevAntacidPage);

            // Card listeners are added here and kept in _cardListeners so that OnDisable can
            // remove them again.
            for (int i = 0; i < antacidCardButtons.Count; i++)
            {
                // The for-loop variable is shared across iterations. Copying it here gives each
                // lambda its own slot number; capturing i directly would make every card use the
                // final value.
                int capturedSlot = i;
                UnityAction cardAction = () => SelectAntacidBySlot(capturedSlot);
                // The action is stored even when the button is null. This keeps _cardListeners
                // aligned index-for-index with antacidCardButtons for OnDisable.
                _cardListeners.Add(cardAction);
                if (antacidCardButtons[i])
                    antacidCardButtons[i].onClick.AddListener(cardAction);
            }

            SetupStaticPanels();
            // Each enable starts paging again from the first page.
            _pageStart = 0;
            LoadAntacidPage();

            introOverlay?.ShowOnce(introTitle, introBody, null);
            ResetSimulation();
        }

        /// <summary>
        /// Detaches every listener added in OnEnable so a later enable does not add duplicates. It
        /// also stops the animation, so a disabled object does not resume it later.
        /// </summary>
        private void OnDisable()
        {
            if (resetButton) resetButton.onClick.RemoveListener(OnResetButtonPressed);
            if (nextAntacidPageButton) nextAntacidPageButton.onClick.RemoveListener(NextAntacidPage);
            if (prevAntacidPageButton) prevAntacidPageButton.onClick.RemoveListener(PrevAntacidPage);
            // Both counts bound the loop, so a button list that changed size while enabled cannot
            // cause an index out of range.
            for (int i = 0; i < _cardListeners.Count && i < antacidCardButtons.Count; i++)
                if (antacidCardButtons[i]) antacidCardButtons[i].onClick.RemoveListener(_cardListeners[i]);
            _cardListeners.Clear();
            if (_neutralizeRoutine != null) { StopCoroutine(_neutralizeRoutine); _neutralizeRoutine = null; }
        }

        /// <summary>
        /// Writes the parts of the screen that do not depend on the selection. Each target is
        /// null-checked, so unassigned UI fields are skipped.
        /// </summary>
        private void SetupStaticPanels()
        {
            if (problemTitleText) problemTitleText.text = MultiLangText.Process(problemTitleBangla);
            if (problemDescriptionText) problemDescriptionText.text = MultiLangText.Process(problemDescriptionBangla);
            if (reactionDescriptionText) reactionDescriptionText.text = MultiLangText.Process(reactionPromptDefault);

            for (int i = 0; i < harmfulSubstances.Count; i++)
            {
                HarmfulSubstanceInfo info = harmfulSubstances[i];
                if (i < harmfulNameLabels.Count && harmfulNameLabels[i])
                    harmfulNameLabels[i].text = info.nameEnglish; // ইংরেজি-only
                if (i < harmfulSubLabels.Count && harmfulSubLabels[i])
                    harmfulSubLabels[i].text = MultiLangText.Process(info.subLabelBangla);
                if (i < harmfulStructureImages.Count && harmfulStructureImages[i] && info.structureSprite)
                    harmfulStructureImages[i].sprite = info.structureSprite;
            }

            if (beforeCompareLabel)
                beforeCompareLabel.text = MultiLangText.Process(string.Format(beforeCompareFormat, phMin + 1f, beforeCompareMax));
            if (afterCompareLabel)
                afterCompareLabel.text = MultiLangText.Process(string.Format(afterCompareFormat, afterCompareMin, afterCompareMax));
        }

        /// <summary>
        /// Fills each visible slot from antacidOptions starting at _pageStart and hides slots past
        /// the end of the data. At _pageStart 3 with four options, slot 0 shows index 3 and slots
        /// 1–2 are hidden.
        /// </summary>
        private void LoadAntacidPage()
        {
            for (int i = 0; i < visibleCardCount; i++)
            {
                int dataIndex = _pageStart + i;
                bool slotInUse = dataIndex < antacidOptions.Count;

                if (i < antacidCardButtons.Count && antacidCardButtons[i])
                    antacidCardButtons[i].gameObject.SetActive(slotInUse);

                if (!slotInUse) continue;

                AntacidOption data = antacidOptions[dataIndex];
                if (i < antacidNumberLabels.Count && antacidNumberLabels[i])
                    antacidNumberLabels[i].text = (dataIndex + 1).ToString();
                if (i < antacidNameLabels.Count && antacidNameLabels[i])
                    antacidNameLabels[i].text = data.nameEnglish; // ইংরেজি-only
                if (i < antacidFormulaLabels.Count && antacidFormulaLabels[i])
                    antacidFormulaLabels[i].text = data.formula;
                if (i < antacidStructureLabels.Count && antacidStructureLabels[i])
                    antacidStructureLabels[i].text = data.structureText;
                if (i < antacidDescriptionLabels.Count && antacidDescriptionLabels[i])
                    antacidDescriptionLabels[i].text = MultiLangText.Process(data.reactionDescriptionBangla);
                // The pill icon is only replaced when the option has one, so an unset icon keeps
                // the scene's sprite.
                if (i < antacidPillIcons.Count && antacidPillIcons[i] && data.pillIcon)
                    antacidPillIcons[i].sprite = data.pillIcon;
            }

            // Next is enabled only if data lies past this page: 0 + 3 < 4 is true, but at
            // _pageStart 3, 6 < 4 is false. Prev is enabled on any page after the first.
            if (nextAntacidPageButton) nextAntacidPageButton.interactable = (_pageStart + visibleCardCount) < antacidOptions.Count;
            if (prevAntacidPageButton) prevAntacidPageButton.interactable = _pageStart > 0;

            // The same slot now points at a different data index, so the highlights must be
            // recomputed.
            UpdateSelectionHighlight();
        }

        public void NextAntacidPage()
        {
            // This repeats the interactable rule, so calling it directly on the last page does
            // nothing and plays no sound.
            if (_pageStart + visibleCardCount >= antacidOptions.Count) return;
            _pageStart += visibleCardCount;
            PlaySfx(sfxPageTurn, 1f);
            LoadAntacidPage();
        }

        public void PrevAntacidPage()
        {
            if (_pageStart <= 0) return;
            // Max clamps the result at 0. Going back from 3 with step 3 gives 0.
            _pageStart = Mathf.Max(0, _pageStart - visibleCardCount);
            PlaySfx(sfxPageTurn, 1f);
            LoadAntacidPage();
        }

        /// <summary>
        /// Lights a slot's highlight only when that slot's data index equals the selection. A
        /// selection made on another page leaves every slot on this page unlit.
        /// </summary>
        private void UpdateSelectionHighlight()
        {
            for (int i = 0; i < antacidSelectedHighlights.Count; i++)
            {
                if (antacidSelectedHighlights[i] == null) continue;
                int dataIndex = _pageStart + i;
                antacidSelectedHighlights[i].SetActive(dataIndex == _selectedDataIndex);
            }
        }

        private void SelectAntacidBySlot(int slot)
        {
            // Converts the slot position to a data index using the current page offset. Slot 1 on
            // the page starting at 3 becomes index 4, which is out of range with four options and
            // is ignored.
            int dataIndex = _pageStart + slot;
            if (dataIndex < 0 || dataIndex >= antacidOptions.Count) return;
            SelectAntacid(dataIndex);
        }

        /// <summary>
        /// Public entry point that takes a data index directly. Out-of-range values return before
        /// any state changes. Selecting the same option again restarts the animation from the
        /// current pH and replays the sounds.
        /// </summary>
        public void SelectAntacid(int dataIndex)
        {
            if (dataIndex < 0 || dataIndex >= antacidOptions.Count) return;
            AntacidOption data = antacidOptions[dataIndex];

            _selectedDataIndex = dataIndex;
            _triedIndices.Add(dataIndex);
            UpdateSelectionHighlight();

            PlaySfx(sfxCardSelect, 1f);

            // বিক্রিয়া সমীকরণ দ্রুত আপডেট (লাইভ মেটা-প্যানেল)
            if (equationBaseFormulaText) equationBaseFormulaText.text = data.formula;
            if (equationSaltFormulaText) equationSaltFormulaText.text = data.saltFormula;
            if (equationGasGroup) equationGasGroup.SetActive(data.producesGas);
            if (reactionDescriptionText) reactionDescriptionText.text = MultiLangText.Process(data.reactionDescriptionBangla);

            // Mastery is distinct options tried divided by the option count. Two of four gives
            // 0.5. Max(1, …) keeps the divisor at least 1.
            masteryTracker?.ReportMastery(topicIndex, _triedIndices.Count / (float)Mathf.Max(1, antacidOptions.Count));

            // Only one coroutine may write pH at a time. The old one is stopped, and the new one
            // picks up from the mid-transition _currentPH and _currentBlend.
            if (_neutralizeRoutine != null) StopCoroutine(_neutralizeRoutine);
            _neutralizeRoutine = StartCoroutine(AnimateNeutralization(data));
        }

        private void OnResetButtonPressed()
        {
            PlaySfx(sfxReset, 1f);
            ResetSimulation();
        }

        /// <summary>
        /// Public reset: stops any animation, clears the selection, restores the placeholder
        /// equation and prompt, and snaps to the danger pH. Tried options and reported mastery are
        /// left as they are.
        /// </summary>
        public void ResetSimulation()
        {
            if (_neutralizeRoutine != null) { StopCoroutine(_neutralizeRoutine); _neutralizeRoutine = null; }

            _selectedDataIndex = -1;
            UpdateSelectionHighlight();

            if (equationBaseFormulaText) equationBaseFormulaText.text = "BASE";
            if (equationSaltFormulaText) equationSaltFormulaText.text = "SALT";
            if (equationGasGroup) equationGasGroup.SetActive(false);
            if (reactionDescriptionText) reactionDescriptionText.text = MultiLangText.Process(reactionPromptDefault);

            // With immediate set and pH at initialDangerPH, the value is not above the threshold,
            // so the blend becomes 0 and the badge shows danger.
            ApplyPHState(initialDangerPH, immediate: true);
        }

        /// <summary>
        /// Moves pH and blend together over the duration. With start 1.5, target 4 and duration
        /// 1.2, at 0.6 s t is 0.5, giving pH 2.75 and a blend of 0.5 from a start of 0.
        /// </summary>
        private IEnumerator AnimateNeutralization(AntacidOption data)
        {
            float targetPH = data.resultingPH;
            float startPH = _currentPH;
            float startBlend = _currentBlend;
            float elapsed = 0f;
            float duration = Mathf.Max(0.35f, transitionSeconds);

            // বিক্রিয়া শুরুর মুহূর্তেই — pH স্কেল নড়ার আগেই প্রতিক্রিয়ার শব্দ আগে (কাজের আগে শব্দ)
            PlaySfx(sfxReaction, 1f);
            // The fizz is layered on the same source as the reaction sound, only for options with
            // producesGas set.
            if (data.producesGas) PlaySfx(sfxGasFizz, 1f);

            // Uses scaled Time.deltaTime, so the transition slows with timeScale and does not
            // advance when it is 0.
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                // Non-immediate mode keeps the badge on danger until the blend reaches 1, which
                // happens only on the frame where t clamps to 1.
                ApplyPHState(Mathf.Lerp(startPH, targetPH, t), immediate: false, blend: Mathf.Lerp(startBlend, 1f, t));
                yield return null;
            }

            // Snaps to the exact target. Immediate mode recomputes the blend from the threshold,
            // giving 1 for any target above 1.55.
            ApplyPHState(targetPH, immediate: true);
            PlaySfx(sfxNeutralized, 1f);
            // Clears the handle so ResetSimulation and OnDisable do not try to stop a coroutine
            // that has already finished.
            _neutralizeRoutine = null;
        }

        /// <summary>
        /// Has two modes. A blend of 0 or more is used as given (animation frames). A negative
        /// default blend is derived from pH against the threshold, giving 0 or 1.
        /// </summary>
        private void ApplyPHState(float ph, bool immediate, float blend = -1f)
        {
            _currentPH = ph;
            SetPHIndicatorPosition(ph);

            // With initialDangerPH 1.5 the threshold is 1.55. pH 1.5 gives blend 0, and pH 4 gives
            // blend 1.
            float dangerThreshold = initialDangerPH + 0.05f;
            float lerpT = blend >= 0f ? blend : (ph > dangerThreshold ? 1f : 0f);
            _currentBlend = lerpT;
            // Immediate calls judge safety by pH alone; animated calls wait for the colour blend
            // to finish. During an animation the text can show a rising pH while still using the
            // danger format.
            bool isSafeState = immediate ? (ph > dangerThreshold) : (lerpT >= 1f);

            if (stomachLiquidFill)
                stomachLiquidFill.color = Color.Lerp(dangerLiquidColor, safeLiquidColor, lerpT);
            if (stateBadgeBackground)
                stateBadgeBackground.color = Color.Lerp(dangerColor, safeColor, lerpT);
            if (currentStateText)
            {
                string text = string.Format(isSafeState ? safeStateFormat : dangerStateFormat, ph);
                currentStateText.text = MultiLangText.Process(text);
            }
            if (stateBadgeText)
                stateBadgeText.text = isSafeState ? safeBadgeWord : dangerBadgeWord;
        }

        /// <summary>
        /// Places the indicator along the bar. InverseLerp clamps t to 0–1. pH 4 on a 0–14 scale
        /// gives t ≈ 0.286; on a bar from -350 to 350 that sets x ≈ -150. The y position is kept as
        /// it was.
        /// </summary>
        private void SetPHIndicatorPosition(float ph)
        {
            if (phScaleBar == null || phIndicator == null) return;

            float t = Mathf.InverseLerp(phMin, phMax, ph);
            Rect barRect = phScaleBar.rect;
            Vector2 pos = phIndicator.anchoredPosition;
            pos.x = Mathf.Lerp(barRect.xMin, barRect.xMax, t);
            phIndicator.anchoredPosition = pos;
        }

        /// <summary>
        /// Sets pitch on the shared source before each one-shot. Every current caller passes 1, so
        /// pitch stays at 1.
        /// </summary>
        private void PlaySfx(AudioClip clip, float pitch = 1f)
        {
            if (clip == null || audioSource == null) return;
            audioSource.pitch = pitch;
            audioSource.PlayOneShot(clip);
        }
    }
}
