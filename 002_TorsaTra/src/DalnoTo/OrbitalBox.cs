/*
 * Shows one orbital's label, fill count and fill bar, and tints the background by whether the box
 * is full, with a timed red flash for a rejected move. Refresh stores the last fill count, which
 * the flash reads to know which colour to fade back to. While a flash runs, Refresh leaves the
 * background alone so the two never fight over the colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// One quantum box = one orbital, e.g. "2s" or "3d".
    ///
    /// Set label / n / l in the Inspector so every box shows what it is.
    /// A 1s box should say 1s, a 2p box should say 2p. Capacity is 2(2l+1).
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class OrbitalBox : MonoBehaviour
    {
        [Header("Identity — কোন অরবিটাল")]
        public string label = "1s";
        [Tooltip("প্রধান কোয়ান্টাম সংখ্যা n")]
        public int n = 1;
        [Tooltip("উপকক্ষ l:  s=0, p=1, d=2, f=3")]
        public int l;

        [Header("Visuals (assign in Inspector)")]
        [SerializeField] private TMP_Text labelText;
        [SerializeField] private TMP_Text countText;
        [SerializeField] private Image fillBar;
        [SerializeField] private Image background;

        [Header("Colours")]
        [SerializeField] private Color normalColor = new Color(0.15f, 0.2f, 0.35f);
        [SerializeField] private Color fullColor = new Color(0.2f, 0.55f, 0.3f);
        [SerializeField] private Color invalidColor = new Color(0.85f, 0.2f, 0.2f);
        [SerializeField] private float flashTime = 0.45f;

        /// <summary>
        /// 2(2l+1): l=0 gives 2, l=1 gives 6, l=2 gives 10, l=3 gives 14.
        /// </summary>
        public int Capacity => 2 * (2 * l + 1);
        /// <summary>
        /// Worked example: a 3d box (n=3, l=2) gives 5.
        /// </summary>
        public int NPlusL => n + l;

        private Coroutine _flash;
        private int _lastFilled;

        private void Awake()
        {
            if (labelText) labelText.text = label;
            // Starts empty, so a 1s box shows "0/2" with an empty bar.
            Refresh(0);
        }

        public void Refresh(int filled)
        {
            _lastFilled = filled;
            if (labelText) labelText.text = label;
            if (countText) countText.text = filled + "/" + Capacity;
            // Worked example: 3 filled of a capacity of 6 gives a fill of 0.5.
            if (fillBar) fillBar.fillAmount = Capacity > 0 ? (float)filled / Capacity : 0f;

            // Skipped mid-flash; the flash ends on Resting(), which uses the fill count stored
            // above.
            if (background != null && _flash == null)
                background.color = filled >= Capacity ? fullColor : normalColor;
        }

        /// Red for a click that was not allowed.
        public void FlashInvalid()
        {
            // Stops any earlier flash first, so two fades never overlap.
            if (_flash != null) StopCoroutine(_flash);
            _flash = StartCoroutine(FlashRoutine());
        }

        private System.Collections.IEnumerator FlashRoutine()
        {
            if (background == null) yield break;
            float t = 0f;
            while (t < flashTime)
            {
                t += Time.deltaTime;
                // On the last frame t/flashTime can pass 1, and Color.Lerp clamps it, so the
                // colour lands on the resting colour.
                background.color = Color.Lerp(invalidColor, Resting(), t / flashTime);
                yield return null;
            }
            background.color = Resting();
            // Clearing this lets Refresh tint the background again.
            _flash = null;
        }

        private Color Resting()
        {
            return _lastFilled >= Capacity ? fullColor : normalColor;
        }
    }
}
