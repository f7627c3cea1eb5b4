/*
 * Drives a two-isotope average-mass screen from one percentage slider that gives the share of
 * isotope A, with B taking the rest. On enable it rebuilds a grid of sampleSize dots, fills the
 * labels that never change, hooks up the slider and buttons, and then runs Recompute. Every slider
 * move runs Recompute again. Recompute recolours the dots, rewrites the percentage, formula and
 * table texts, and chooses one of three conclusion messages. The flag _hitTarget is shared across
 * calls so that the success sound plays once each time the average enters the target band.
 */
using System.Collections.Generic;
using Utilities.TextRenderSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// ক্লোরিন আইসোটোপ সিমুলেটরের ২য় স্টেশন — গড় পারমাণবিক ভর।
    /// বাম পাশের 100-পরমাণুর পিকটোগ্রাফ গ্রিড + উপরের ব্লু/লাল ব্যাজ, ডান পাশের
    /// সূত্র, স্লাইডার এবং প্রয়োগ টেবিল — সব একই স্লাইডার মান ব্যবহার করে
    /// রিয়েল-টাইমে আপডেট হয়। Slider বাম প্রান্ত = Cl-37 বেশি, ডান প্রান্ত = Cl-35
    /// বেশি; গড় যখন প্রকৃতির প্রকৃত অনুপাত (Cl-35 ≈ 75%) মেলায়,
    /// গড় ≈ 35.5 — তখন সাফল্য বার্তা ও শব্দ।
    ///
    /// ডিফল্ট দুই আইসোটোপ Cl-35/Cl-37 — অন্য কোনো দুই-আইসোটোপ জোড়ায় (যেমন
    /// C-12/C-13) শুধু massA/massB/label/color/sampleSize ফিল্ডগুলো বদলালেই চলবে।
    /// </summary>
    public class Station2_AverageMass : MonoBehaviour
    {
        [Header("দুই আইসোটোপের ডেটা (ডিফল্ট: Cl-35 / Cl-37)")]
        [Tooltip("যেকোনো দুই-আইসোটোপ জোড়ার জন্য পুনর্ব্যবহারযোগ্য — শুধু এই ৪টি বদলাও।")]
        [SerializeField] private float massA = 35f;
        [SerializeField] private float massB = 37f;
        [SerializeField] private string labelA = "Cl-35";
        [SerializeField] private string labelB = "Cl-37";
        [SerializeField] private Color colorA = new Color(0.24f, 0.78f, 1f);
        [SerializeField] private Color colorB = new Color(1f, 0.42f, 0.42f);
        /// <summary>
        /// Sets how many dots the grid gets. Recompute colours round(slider / 100 × sampleSize) of
        /// them as A, so 75% of 100 gives 75 A dots and 25 B dots. A value of zero or less creates
        /// no dots.
        /// </summary>
        [Tooltip("গ্রিডে মোট কতটি ডট — ডিফল্ট 100 (ছবির মতো)")]
        [SerializeField] private int sampleSize = 100;

        [Header("বাম/ডান আইসোটোপ কার্ড — সংখ্যা ও ব্যাজ (ঐচ্ছিক)")]
        [Tooltip("বড় সংখ্যা '35' / '37' — massA/massB থেকে বসে")]
        [SerializeField] private TMP_Text massAText, massBText;
        [Tooltip("বৃত্তাকার ব্যাজ 'Cl-35' / 'Cl-37' — labelA/labelB থেকে বসে")]
        [SerializeField] private TMP_Text badgeAText, badgeBText;
        /// <summary>
        /// Filled only once, in SetupStaticText, from natureRatioPercentA. Recompute never touches
        /// it.
        /// </summary>
        [Tooltip("'প্রকৃতিতে পাওয়া যায় 75%' ব্যাজ — Nature Ratio Percent A থেকে ফিক্সড (স্লাইডার সরালেও বদলায় না, কারণ এটা বাস্তব প্রকৃতির তথ্য)")]
        [SerializeField] private TMP_Text natureAbundanceAText;
        [SerializeField] private TMP_Text natureAbundanceBText;

        [Header("১০০-পরমাণুর নমুনা গ্রিড (রানটাইমে তৈরি)")]
        [SerializeField] private RectTransform sampleGridParent;
        [SerializeField] private Image sampleDotPrefab;
        [Tooltip("গ্রিডের পাশে ব্রেস-লেবেল, যেমন '75 টি পরমাণু (75%)' — স্লাইডার সরালে বদলায়")]
        [SerializeField] private TMP_Text groupACountText;
        [SerializeField] private TMP_Text groupBCountText;
        [Tooltip("'মোট পরমাণু = 100' পিল — sampleSize থেকে বসে")]
        [SerializeField] private TMP_Text totalAtomCountText;

        [Header("স্লাইডার সারি")]
        [SerializeField] private Slider abundanceSlider;
        [Tooltip("স্লাইডারের দুই পাশের '75%' / '25%' ব্যাজ")]
        [SerializeField] private TMP_Text percentAText, percentBText;
        [SerializeField] private TMP_Text currentAverageText;
        [SerializeField] private TMP_Text definitionText;

        [Tooltip("টেবিলের চিপ ব্যাজ 'Cl-35' / 'Cl-37' — labelA/labelB থেকে বসে (উপরের badgeA/BText থেকে আলাদা অবজেক্ট)")]
        [SerializeField] private TMP_Text tableChipAText, tableChipBText;
        [Tooltip("'35 × 75% =' স্টাইলের এক্সপ্রেশন")]
        [SerializeField] private TMP_Text termAText, termBText;
        [Tooltip("'26.25' / '9.25' ফলাফল")]
        [SerializeField] private TMP_Text valueAText, valueBText;
        [Tooltip("'26.25 + 9.25' — মোট সারির ডান পাশ")]
        [SerializeField] private TMP_Text totalExpressionText;

        [Header("ডানপাশ সূত্র প্যানেল")]
        [Tooltip("উপরের সংজ্ঞা বাক্য — শুধু একবার সেট হয়, স্লাইডারে বদলায় না")]
        [SerializeField] private string definitionRaw = "গড় পারমাণবিক ভর = (প্রতিটি আইসোটোপের ভর × তার শতাংশ) এর যোগফল";
        [Tooltip("বড় সোনালী ফলাফল, যেমন '35.50'")]
        [SerializeField] private TMP_Text averageText;
        [SerializeField] private TMP_Text approxText;
        [Tooltip("'বর্তমান গড় পারমাণবিক ভর = 35.50' — [AVG] বসবে এখানে")]
        [SerializeField] private string currentAverageTemplate = "বর্তমান গড় পারমাণবিক ভর = <b><color=#FFC93C>[AVG]</color></b>";
        [Tooltip("'≈ 35.5' — এক দশমিকে পূর্ণাঙ্গীকৃত")]
        [SerializeField] private string approxTemplate = "≈ [AVG1]";

        [Header("উপসংহার বাক্য (৩টি অবস্থা, [AVG]/[SIMPLE_AVG]/[LABEL_A] বসে)")]
        [SerializeField] private string conclusionTemplateOnTarget = "তাই, ক্লোরিনের পারমাণবিক ভর <b>[AVG]</b>";
        [SerializeField] private string conclusionTemplateFiftyFifty = "৫০/৫০ হলে সরল গড় হতো [SIMPLE_AVG]। কিন্তু প্রকৃতিতে <b>[LABEL_A]</b> বেশি — তাই গড় কমে যায়!";
        [SerializeField] private string conclusionTemplateGeneric = "যে আইসোটোপ বেশি থাকে, গড় তার ভরের দিকে বেশি টানে।";
        [SerializeField] private TMP_Text conclusionText;
        [Tooltip("ঐচ্ছিক — উপসংহার বক্সের ব্যাকগ্রাউন্ড, অবস্থা অনুযায়ী রঙ বদলাবে")]
        [SerializeField] private Image conclusionBoxBackground;
        [Range(0f, 1f)]
        [SerializeField] private float conclusionBoxAlpha = 0.16f;

        /// <summary>
        /// Serves as the slider's starting value, the value the nature-ratio button restores, the
        /// fallback when no slider is assigned, and the source of the two nature badges.
        /// </summary>
        [SerializeField] private float natureRatioPercentA = 75f;
        [Header("Nature Ratio (নিচের 'প্রকৃতিতে পাওয়া যায়' ব্যাজগুলোও এই মান ব্যবহার করে)")]
        [SerializeField] private Button natureRatioButton;

        [Header("লক্ষ্য (প্রকৃতির প্রকৃত অনুপাত মিলে গেলে সাফল্য বার্তা)")]
        [SerializeField] private float targetAverage = 35.5f;
        /// <summary>
        /// Compared with a strict less-than against the distance between the average and
        /// targetAverage. With the default masses, average = 37 − 0.02 × slider, so the band is a
        /// slider value strictly between 72 and 78.
        /// </summary>
        [SerializeField] private float tolerance = 0.06f;
        [SerializeField] private Color okColor = new Color(0.25f, 0.8f, 0.35f);
        [SerializeField] private Color warnColor = new Color(0.95f, 0.7f, 0.2f);
        [SerializeField] private Color mutedColor = new Color(0.6f, 0.65f, 0.75f);

        [Header("পরবর্তী স্টেপ")]
        [Tooltip("'পরবর্তী' বাটন — চাপ দিলে শুধু onNext ইভেন্ট ফায়ার করে, স্টেশন/স্টেপ ম্যানেজার তার নিজের ইভেন্ট হ্যান্ডলার এখানে যুক্ত করে নেবে")]
        [SerializeField] private Button nextButton;
        /// <summary>
        /// The next button only invokes this event. It stays empty unless listeners are assigned to
        /// it.
        /// </summary>
        [SerializeField] private UnityEngine.Events.UnityEvent onNext;

        /// <summary>
        /// Holds the dots created by BuildSampleGrid, in child order. Recompute colours them by
        /// their index.
        /// </summary>
        private readonly List<Image> _dots = new List<Image>();
        /// <summary>
        /// Remembers whether the previous Recompute was already inside the target band. This keeps
        /// the success sound from repeating while the slider moves within the band.
        /// </summary>
        private bool _hitTarget;

        /// <summary>
        /// The grid and static text are built before Recompute runs, because Recompute colours
        /// _dots and reads the same fields.
        /// </summary>
        private void OnEnable()
        {
            BuildSampleGrid();
            SetupStaticText();
            if (abundanceSlider != null)
            {
                abundanceSlider.onValueChanged.AddListener(OnSliderChanged);
                // The listener is attached first, so setting the value here already triggers
                // Recompute whenever the value actually changes.
                abundanceSlider.value = natureRatioPercentA;
            }
            if (natureRatioButton != null) natureRatioButton.onClick.AddListener(SetNatureRatio);
            if (nextButton != null) nextButton.onClick.AddListener(FireOnNext);
            // Covers the case where the slider already held this value and so fired no change
            // event. It also covers a missing slider.
            Recompute();
        }

        /// <summary>
        /// The listeners are removed here because OnEnable adds them again each time. Without this,
        /// a re-enabled station would run every handler twice.
        /// </summary>
        private void OnDisable()
        {
            if (abundanceSlider != null) abundanceSlider.onValueChanged.RemoveListener(OnSliderChanged);
            if (natureRatioButton != null) natureRatioButton.onClick.RemoveListener(SetNatureRatio);
            if (nextButton != null) nextButton.onClick.RemoveListener(FireOnNext);
        }

        private void BuildSampleGrid()
        {
            // Dots from an earlier enable are destroyed first, so the grid is not duplicated.
            // Unity performs the destruction at the end of the frame.
            foreach (Image d in _dots) if (d != null) Destroy(d.gameObject);
            _dots.Clear();
            // With no parent or no prefab, _dots stays empty. Recompute's loops and counts then
            // work on zero dots.
            if (sampleGridParent == null || sampleDotPrefab == null) return;

            for (int i = 0; i < sampleSize; i++)
            {
                Image dot = Instantiate(sampleDotPrefab, sampleGridParent);
                _dots.Add(dot);
            }
        }

        private void SetupStaticText()
        {
            if (definitionText) definitionText.text = MultiLangText.Process(definitionRaw);
            if (badgeAText) badgeAText.text = MultiLangText.Process(labelA);
            if (badgeBText) badgeBText.text = MultiLangText.Process(labelB);
            if (tableChipAText) tableChipAText.text = MultiLangText.Process(labelA);
            if (tableChipBText) tableChipBText.text = MultiLangText.Process(labelB);
            if (massAText) massAText.text = massA.ToString("0.#");
            if (massBText) massBText.text = massB.ToString("0.#");

            // The B share is always the remainder up to 100, so 75 gives 25.
            float natureRatioPercentB = 100f - natureRatioPercentA;
            if (natureAbundanceAText) natureAbundanceAText.text = Mathf.RoundToInt(natureRatioPercentA) + "%";
            if (natureAbundanceBText) natureAbundanceBText.text = Mathf.RoundToInt(natureRatioPercentB) + "%";
            if (totalAtomCountText) totalAtomCountText.text = MultiLangText.Process($"মোট পরমাণু = {sampleSize}");
        }

        private void OnSliderChanged(float _) => Recompute();

        /// <summary>
        /// Setting the value fires onValueChanged, and that runs Recompute. No direct call is
        /// needed here, unless the slider already held this value.
        /// </summary>
        private void SetNatureRatio()
        {
            if (abundanceSlider != null) abundanceSlider.value = natureRatioPercentA;
            AudioManager.Pop();
        }

        private void FireOnNext() => onNext?.Invoke();

        /// <summary>
        /// ToHtmlStringRGB drops alpha, so the rich-text colour tag always carries six hex digits.
        /// </summary>
        private static string Hex(Color c) => "#" + ColorUtility.ToHtmlStringRGB(c);

        private static string Colorize(string text, Color c) => $"<color={Hex(c)}>{text}</color>";

        /// <summary>
        /// Reads the current share, derives the counts, contributions and average, and rewrites
        /// every dependent text. The order of steps matters because the conclusion colour chosen
        /// below also tints the box background.
        /// </summary>
        private void Recompute()
        {
            float sliderValue = abundanceSlider != null ? abundanceSlider.value : natureRatioPercentA;
            float percentB = 100f - sliderValue;
            int roundedA = Mathf.RoundToInt(sliderValue);
            int roundedB = Mathf.RoundToInt(percentB);
            // Rounds to whole atoms. For example, a slider value of 72.4 with 100 dots gives 72 A
            // dots.
            int atomsAOf100 = Mathf.RoundToInt(sliderValue / 100f * sampleSize);

            if (percentAText) percentAText.text = roundedA + "%";
            if (percentBText) percentBText.text = roundedB + "%";

            for (int i = 0; i < _dots.Count; i++)
            {
                // The first atomsAOf100 dots in child order take colour A and the rest take colour
                // B. As the slider moves, the A block grows or shrinks from the start of the grid.
                if (_dots[i] != null) _dots[i].color = (i < atomsAOf100) ? colorA : colorB;
            }

            if (groupACountText) groupACountText.text = MultiLangText.Process(Colorize($"{atomsAOf100} টি পরমাণু ({roundedA}%)", colorA));
            // The B count is taken from the number of dots actually created rather than from
            // sampleSize, so the two labels add up to the grid shown.
            if (groupBCountText) groupBCountText.text = MultiLangText.Process(Colorize($"{_dots.Count - atomsAOf100} টি পরমাণু ({roundedB}%)", colorB));

            // This is a weighted mean. At 75%: 35 × 0.75 = 26.25, plus 37 × 0.25 = 9.25, gives an
            // average of 35.50.
            float contributionA = massA * sliderValue / 100f;
            float contributionB = massB * percentB / 100f;
            float average = contributionA + contributionB;

            if (termAText) termAText.text = $"{massA:0.#} × {roundedA}% =";
            if (termBText) termBText.text = $"{massB:0.#} × {roundedB}% =";
            if (valueAText) valueAText.text = Colorize(contributionA.ToString("0.00"), colorA);
            if (valueBText) valueBText.text = Colorize(contributionB.ToString("0.00"), colorB);
            if (totalExpressionText) totalExpressionText.text = $"{contributionA:0.00} + {contributionB:0.00}";
            if (averageText) averageText.text = average.ToString("0.00");
            if (approxText) approxText.text = approxTemplate.Replace("[AVG1]", average.ToString("0.0"));
            if (currentAverageText) currentAverageText.text = MultiLangText.Process(currentAverageTemplate.Replace("[AVG]", average.ToString("0.00")));

            // A hit is judged on the unrounded average, not on the two-decimal text shown.
            bool hit = Mathf.Abs(average - targetAverage) < tolerance;

            // The chosen colour is kept outside the text block, so the background below falls back
            // to mutedColor when no conclusion text is assigned.
            Color conclusionColor = mutedColor;
            if (conclusionText)
            {
                string resolved;
                if (hit)
                {
                    // The target value is inserted, not the live average, so any value in the band
                    // shows the same one-decimal figure, for example 35.5.
                    resolved = conclusionTemplateOnTarget.Replace("[AVG]", targetAverage.ToString("0.0"));
                    conclusionColor = okColor;
                }
                else if (roundedA == 50)
                {
                    // This case is reached only when the rounded share is exactly 50 and the
                    // average is not a hit. With 35 and 37 the simple mean is 36, shown as "36".
                    float simpleAvg = (massA + massB) / 2f;
                    resolved = conclusionTemplateFiftyFifty.Replace("[SIMPLE_AVG]", simpleAvg.ToString("0.#")).Replace("[LABEL_A]", labelA);
                    conclusionColor = warnColor;
                }
                else
                {
                    resolved = conclusionTemplateGeneric;
                    conclusionColor = mutedColor;
                }
                conclusionText.text = MultiLangText.Process(resolved);
                conclusionText.color = conclusionColor;
            }

            // The background reuses the conclusion's hue but with its own fixed alpha, 0.16 by
            // default.
            if (conclusionBoxBackground != null)
            {
                Color c = conclusionColor;
                c.a = conclusionBoxAlpha;
                conclusionBoxBackground.color = c;
            }

            // The sound plays only on the transition into the band. Leaving the band clears the
            // flag, so the next entry plays it again.
            if (hit && !_hitTarget)
            {
                AudioManager.Success();
                _hitTarget = true;
            }
            else if (!hit)
            {
                _hitTarget = false;
            }
        }
    }
}
