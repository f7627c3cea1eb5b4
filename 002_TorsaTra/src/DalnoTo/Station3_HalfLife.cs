/*
 * Simulates radioactive decay on a fixed grid of 100 dots, driven by a slider that gives the
 * number of elapsed half-lives. On enable it builds the dots and shuffles a decay order. Each
 * slider change then recomputes the remaining fraction, the years, the dot colours and the
 * challenge feedback. Because the same shuffled order is reused until the next enable, the set of
 * decayed dots only grows as the slider increases.
 */
using System.Collections.Generic;
using Utilities.TextRenderSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// তেজস্ক্রিয়তা ও অর্ধায়ু ৩য় স্টেশন — ১০০টি C-14 পরমাণু।
    /// স্লাইডারে অর্ধায়ুর সংখ্যা (×) যত বাড়ে, পরমাণুগুলো র‍্যান্ডম ক্রমে N-14 হয়ে যায়;
    /// সাথে কত বছর পার হয়েছে ও কত শতাংশ বাকি তা দেখানো হয়। প্রায় 25% বাকি থাকলে
    /// জীবাশ্মের বয়স চ্যালেঞ্জ সফল হয়।
    /// </summary>
    public class Station3_HalfLife : MonoBehaviour
    {
        /// <summary>
        /// halfLifeYears multiplies the slider value to give the years shown, so 2 half-lives give
        /// 11,460.
        /// </summary>
        [Header("ভৌত ধ্রুবক (C-14 → N-14)")]
        [SerializeField] private float halfLifeYears = 5730f;
        [SerializeField] private string radioactiveLabel = "C-14";
        [SerializeField] private string decayedLabel = "N-14";
        [SerializeField] private Color radioactiveColor = new Color(0.24f, 0.78f, 1f);
        [SerializeField] private Color decayedColor = new Color(0.67f, 0.71f, 0.78f);

        [Header("Slider — কতগুলো অর্ধায়ু পার হয়েছে (0–5)")]
        [SerializeField] private Slider halfLifeSlider;

        [Header("১০০-পরমাণুর ক্ষয় গ্রিড (রানটাইমে তৈরি, র\u200D্যান্ডম ক্রমে ক্ষয় হয়)")]
        [SerializeField] private RectTransform decayGridParent;
        [SerializeField] private Image decayDotPrefab;

        [Header("আউটপুট")]
        [SerializeField] private TMP_Text halfLifeMultiplierText;
        [SerializeField] private TMP_Text yearsText;
        [SerializeField] private TMP_Text remainingPercentText;
        [SerializeField] private TMP_Text halfLifeCountText;

        [SerializeField, TextArea] private string mysteryChallengeCopy = "🦴 চ্যালেঞ্জ: একটি জীবাশ্মে মাত্র 25% C-14 বাকি। স্লাইডার নাড়িয়ে 25% এ আনো — এর বয়স বের করো!";
        [SerializeField, TextArea] private string successMessage = "✔ বয়স ≈ ১১,৪৬০ বছর (ঠিক ২টি অর্ধায়ু)! জীবাশ্মের রহস্য সমাধান 🦴";
        [Header("রহস্য চ্যালেঞ্জ (জীবাশ্মের বয়স বের করা)")]
        [SerializeField] private TMP_Text mysteryChallengeText;
        [SerializeField] private Color okColor = new Color(0.25f, 0.8f, 0.35f);
        [SerializeField] private TMP_Text feedbackText;
        [SerializeField] private float challengeTargetPercent = 25f;
        /// <summary>
        /// Compared with a strict less-than against the remaining percent. With a target of 25, the
        /// remaining value must lie between 23.8 and 26.2, which is roughly 1.93 to 2.07
        /// half-lives.
        /// </summary>
        [SerializeField] private float challengeTolerance = 1.2f;

        /// <summary>
        /// _dots is indexed by grid position, and _order is a permutation of 0–99 that decides
        /// which dots decay first.
        /// </summary>
        private readonly List<Image> _dots = new List<Image>();
        private int[] _order;
        private bool _hitChallenge;

        /// <summary>
        /// BuildDecayGrid and ShuffleOrder must run before Recompute, which needs both. Each enable
        /// produces a new random decay order.
        /// </summary>
        private void OnEnable()
        {
            BuildDecayGrid();
            ShuffleOrder();
            if (halfLifeSlider != null) halfLifeSlider.onValueChanged.AddListener(OnSliderChanged);
            if (mysteryChallengeText != null) mysteryChallengeText.text = MultiLangText.Process(mysteryChallengeCopy);
            Recompute();
        }

        private void OnDisable()
        {
            if (halfLifeSlider != null) halfLifeSlider.onValueChanged.RemoveListener(OnSliderChanged);
        }

        private void BuildDecayGrid()
        {
            foreach (Image d in _dots) if (d != null) Destroy(d.gameObject);
            _dots.Clear();
            if (decayGridParent == null || decayDotPrefab == null) return;

            // The count is fixed at 100 here, matching _order and the guard in Recompute, so that
            // one dot equals one percent.
            for (int i = 0; i < 100; i++)
            {
                Image dot = Instantiate(decayDotPrefab, decayGridParent);
                _dots.Add(dot);
            }
        }

        /// <summary>
        /// This is a Fisher–Yates shuffle. Each position i is swapped with a random j in the range
        /// 0..i, which yields a uniformly random permutation.
        /// </summary>
        private void ShuffleOrder()
        {
            _order = new int[100];
            for (int i = 0; i < 100; i++) _order[i] = i;
            for (int i = _order.Length - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                int tmp = _order[i];
                _order[i] = _order[j];
                _order[j] = tmp;
            }
        }

        private void OnSliderChanged(float _) => Recompute();

        private void Recompute()
        {
            float halfLives = halfLifeSlider != null ? halfLifeSlider.value : 0f;
            // The remaining fraction is 0.5 raised to the number of half-lives. For example, 2
            // gives 25%, and 5 gives 3.125%.
            float remainingPercent = Mathf.Pow(0.5f, halfLives) * 100f;
            // Dots are rounded to whole numbers, so at 5 half-lives 96.875 becomes 97 decayed
            // dots.
            int decayedCount = Mathf.RoundToInt(100f - remainingPercent);

            if (halfLifeMultiplierText) halfLifeMultiplierText.text = halfLives.ToString("0.00") + "*";
            if (yearsText) yearsText.text = (Mathf.RoundToInt(halfLives * halfLifeYears)).ToString("N0") + " Years";
            if (remainingPercentText) remainingPercentText.text = remainingPercent.ToString("0.0") + "%";
            if (halfLifeCountText) halfLifeCountText.text = halfLives.ToString("0.00");

            // Recolouring is skipped unless the full grid of 100 dots exists, for example when the
            // prefab or parent is missing.
            if (_order != null && _dots.Count == 100)
            {
                for (int k = 0; k < 100; k++)
                {
                    int index = _order[k];
                    // The first decayedCount entries of the shuffled order are greyed. Raising the
                    // slider adds further dots from the same order, and lowering it restores them.
                    _dots[index].color = k < decayedCount ? decayedColor : radioactiveColor;
                }
            }

            // রহস্য চ্যালেঞ্জ: বাকি শতাংশ লক্ষ্যের তোলারেন্সের মধ্যে এলে সাফল্য
            bool hit = Mathf.Abs(remainingPercent - challengeTargetPercent) < challengeTolerance;
            // Outside the band the text is emptied. The colour is set only on a hit.
            if (feedbackText) feedbackText.text = hit ? MultiLangText.Process(successMessage) : "";
            if (feedbackText && hit) feedbackText.color = okColor;
            // The success sound plays once on entering the band, and the flag resets as soon as
            // the remaining percent leaves it.
            if (hit && !_hitChallenge)
            {
                AudioManager.Success();
                _hitChallenge = true;
            }
            else if (!hit)
            {
                _hitChallenge = false;
            }
        }
    }
}
