/*
 * Builds, in play mode and in the editor, a vertical ladder of colored rungs inside this
 * RectTransform, with a round marker showing the current energy level. Rebuild destroys every
 * child, lays the rungs out from the top (n = maxLevel first), resizes the rect's height to fit
 * them, recreates the marker and then snaps to the remembered level. SetLevel places the marker at
 * once, while AnimateJump runs a coroutine that slides and pulses it over a duration. SetLevel
 * cancels any running jump, so a snap always wins. The rung and marker arrays are shared by all
 * methods and are nulled whenever the children are cleared.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace DalnoTo
{
    /// <summary>
    /// বোর মডেলের ঐচ্ছিক 2D "পাঠ্যবই-শ্রেণীর" সহজ ভিউ: n=maxLevel (উপর) থেকে n=1 (নিচে) পর্যন্ত rung-এর একটি ladder;
    /// একটি marker বর্তমান energy level-এ থাকে এবং absorb/emit-এর সময় এক rung থেকে আরেক rung-এ সরে যায়।
    ///
    /// Rungs and marker are built in code: Configure() syncs maxLevel and rebuilds — no hand-placed rung objects needed.
    /// Leave BohrModel3D's `ladder` reference null → BohrModel3D simply skips updating it.
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class EnergyLevelLadderUI : MonoBehaviour
    {
        [Header("লেভেল সংখ্যা — BohrModel3D.Configure() স্বয়ংক্রিয়ভাবে sync করে")]
        [SerializeField] private int maxLevel = 4;

        [Header("রাং স্টাইল")]
        [SerializeField] private float rungHeight = 30f;
        [SerializeField] private float rungGap = 14f;
        [SerializeField] private Color rungInactiveColor = new Color(0.3f, 0.34f, 0.44f, 0.55f);
        [SerializeField] private Color rungActiveColor = new Color(1f, 0.85f, 0.35f, 1f);
        [SerializeField] private float labelFontSize = 14f;
        [SerializeField] private Color labelColor = new Color(0.92f, 0.94f, 0.98f);
        [SerializeField] private string labelPrefix = "n = ";
        [SerializeField] private TMP_FontAsset font;

        [Header("মার্কার (বর্তমান লেভেল দেখানোর বিন্দু)")]
        [SerializeField] private float markerColumnWidth = 30f;
        [SerializeField] private float markerDiameter = 20f;
        [SerializeField] private Color markerRestColor = new Color(0.55f, 0.75f, 1f);
        [SerializeField] private float markerJumpScale = 1.35f;

        private RectTransform _rect;
        private int _builtForLevel = -1;
        /// <summary>
        /// Level kept across rebuilds so a rebuilt ladder reapplies it; always clamped to
        /// 1..maxLevel when written by SetLevel.
        /// </summary>
        private int _currentLevel = 1;

        private RectTransform[] _rungRects;
        private Image[] _rungImages;
        private RectTransform _markerRect;
        private Image _markerImage;
        /// <summary>
        /// Handle of the running marker jump, kept so SetLevel or a new AnimateJump can stop it
        /// before moving the marker.
        /// </summary>
        private Coroutine _jumpRoutine;
        /// <summary>
        /// True only while Rebuild writes sizeDelta, so the dimension-change callback caused by
        /// that write does not start another rebuild.
        /// </summary>
        private bool _isResizing;

        private void OnEnable()
        {
            _rect = GetComponent<RectTransform>();
            RequestRebuild();
        }

        private void OnRectTransformDimensionsChange()
        {
            // Without this guard, Rebuild's own height change would call back into Rebuild.
            if (_isResizing) return;
            RequestRebuild();
        }

        /// <summary>
        /// BohrModel3D calls this from Awake with its authoritative maxLevel;
        /// only triggers a rebuild when the value actually changes.
        /// </summary>
        public void Configure(int newMaxLevel)
        {
            newMaxLevel = Mathf.Max(1, newMaxLevel);
            // Skips the rebuild when the count is unchanged and the rungs already exist for it; a
            // missing or wrong-sized rung array forces one.
            if (newMaxLevel == maxLevel && _rungRects != null && _rungRects.Length == newMaxLevel)
                return;
            maxLevel = newMaxLevel;
            RequestRebuild();
        }

        private void RequestRebuild()
        {
            if (!isActiveAndEnabled) return; // OnRectTransformDimensionsChange can fire before OnEnable — avoid acting on a stale/unresolved rect here
            Rebuild();
        }

        [ContextMenu("Rebuild Ladder Now")]
        public void Rebuild()
        {
            if (_rect == null) _rect = GetComponent<RectTransform>();
            if (_rect == null) return;

            // Every child is removed, not only rungs and the marker, and the cached references are
            // reset to null.
            ClearChildren();

            float totalWidth = _rect.rect.width;
            if (totalWidth < 1f) totalWidth = 220f; // sane fallback when laid out before first rect calc

            // Rungs start right of the marker column plus an 8-unit gap; with a 30-wide column and
            // the 220 fallback width they sit at x = 38 and are 182 wide.
            float rungX = markerColumnWidth + 8f;
            float rungWidth = Mathf.Max(10f, totalWidth - rungX);

            _rungRects = new RectTransform[maxLevel];
            _rungImages = new Image[maxLevel];

            for (int n = 1; n <= maxLevel; n++)
            {
                // Distance from the top edge; with rungHeight 30, gap 14 and maxLevel 4, n = 4
                // gets 0 and n = 1 gets 3 × 44 = 132.
                float yTop = (maxLevel - n) * (rungHeight + rungGap);
                RectTransform rung = CreatePanel($"Rung_n{n}", rungX, yTop, rungWidth, rungHeight, rungInactiveColor, out Image img);
                CreateLabel(rung, labelPrefix + n.ToString(), labelColor, labelFontSize, TextAlignmentOptions.Left);
                _rungRects[n - 1] = rung;
                _rungImages[n - 1] = img;
            }

            // Rungs plus the gaps between them: 4 × 30 + 3 × 14 = 162 for the defaults.
            float totalHeight = maxLevel * rungHeight + Mathf.Max(0, maxLevel - 1) * rungGap;
            Vector2 rectSize = _rect.sizeDelta;
            rectSize.y = totalHeight;
            _isResizing = true;
            try { _rect.sizeDelta = rectSize; }
            finally { _isResizing = false; }

            BuildMarker();
            _builtForLevel = maxLevel;
            // Reapplies the remembered level, clamped to the new maxLevel, which also recolors the
            // fresh rungs and positions the new marker.
            SetLevel(_currentLevel, false);
        }

        private void BuildMarker()
        {
            var go = new GameObject("Marker", typeof(RectTransform));
            go.transform.SetParent(transform, false);

            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(markerDiameter, markerDiameter);
            // X centers the marker in its column; Y stays 0 until SetLevel moves it, and the
            // centered pivot makes CenterYForLevel's value the marker's middle.
            rect.anchoredPosition = new Vector2(markerColumnWidth * 0.5f, 0f);

            var img = go.AddComponent<Image>();
            img.color = markerRestColor;
            img.raycastTarget = false;

            _markerRect = rect;
            _markerImage = img;
        }

        private void ClearChildren()
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                var child = transform.GetChild(i).gameObject;
                if (Application.isPlaying) Destroy(child);
                else DestroyImmediate(child);
            }
            _rungRects = null;
            _rungImages = null;
            _markerRect = null;
            _markerImage = null;
        }

        private RectTransform CreatePanel(string name, float x, float yTop, float w, float h, Color bg, out Image img)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(transform, false);

            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f); // top-left
            // The anchor and pivot are both top-left, so moving down means a negative Y.
            rect.anchoredPosition = new Vector2(x, -yTop);
            rect.sizeDelta = new Vector2(Mathf.Max(0f, w), Mathf.Max(0f, h));

            img = go.AddComponent<Image>();
            img.color = bg;
            img.raycastTarget = false;

            return rect;
        }

        private void CreateLabel(Transform parent, string text, Color color, float fontSize, TextAlignmentOptions align)
        {
            var go = new GameObject("Label", typeof(RectTransform));
            go.transform.SetParent(parent, false);

            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            // Stretches the label over the whole rung with an 8-unit inset on the left and right.
            rect.offsetMin = new Vector2(8f, 0f);
            rect.offsetMax = new Vector2(-8f, 0f);

            var tmp = go.AddComponent<TextMeshProUGUI>();
            if (font != null) tmp.font = font;
            tmp.text = text;
            tmp.color = color;
            tmp.fontSize = fontSize;
            tmp.alignment = align;
            tmp.raycastTarget = false;
        }

        /// <summary>
        /// The resting, no-transition position — also force-placed whenever the parent resets the scene's
        /// energy level (e.g. ResetScene at ground state) so ladder/marker and resting state always agree.
        /// </summary>
        public void SetLevel(int level, bool animate = true)
        {
            if (_jumpRoutine != null)
            {
                // Stopped first so the coroutine cannot later overwrite the snapped position,
                // color or scale.
                StopCoroutine(_jumpRoutine);
                _jumpRoutine = null;
            }

            if (_markerRect != null)
                _markerRect.localScale = Vector3.one;

            // Out-of-range input is pulled in, e.g. 7 with maxLevel 4 gives 4 and 0 gives 1.
            _currentLevel = Mathf.Clamp(level, 1, Mathf.Max(1, maxLevel));

            HighlightRung(_currentLevel);
            PlaceMarkerAt(_currentLevel);

            if (_markerImage != null)
                _markerImage.color = markerRestColor;
        }

        /// <summary>
        /// Drives a smooth marker jump between two levels over the given duration, matching the caller's electron-jump timer.
        /// </summary>
        public void AnimateJump(int fromLevel, int toLevel, float duration, Color color)
        {
            // When no rungs have been built for the current maxLevel, the marker is snapped to the
            // destination instead of animated.
            if (_rungRects == null || _rungRects.Length != maxLevel)
            {
                SetLevel(toLevel, false);
                return;
            }

            if (_jumpRoutine != null)
                StopCoroutine(_jumpRoutine);

            // A jump already running is stopped and replaced, so the new one starts from the
            // fromLevel passed in, not from where the old marker stopped.
            _jumpRoutine = StartCoroutine(JumpRoutine(fromLevel, toLevel, duration, color));
        }

        private IEnumerator JumpRoutine(int fromLevel, int toLevel, float duration, Color color)
        {
            toLevel = Mathf.Clamp(toLevel, 1, maxLevel);
            fromLevel = Mathf.Clamp(fromLevel, 1, maxLevel);

            // The destination rung lights up at the start of the jump, while the marker is still
            // travelling.
            HighlightRung(toLevel);

            if (_markerImage != null)
                _markerImage.color = color;

            float fromY = CenterYForLevel(fromLevel);
            float toY = CenterYForLevel(toLevel);

            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // For zero or negative duration the loop body never runs, and the marker snaps to
                // toY below.
                float k = Mathf.Clamp01(duration <= 0f ? 1f : elapsed / duration);
                float y = Mathf.Lerp(fromY, toY, k);
                SetMarkerY(y);

                // Small pop at the midpoint of the travel — juice, not physics.
                float pop = Mathf.Sin(k * Mathf.PI);
                if (_markerRect != null)
                    _markerRect.localScale = Vector3.one * Mathf.Lerp(1f, markerJumpScale, pop);

                yield return null;
            }

            SetMarkerY(toY);
            if (_markerRect != null)
                _markerRect.localScale = Vector3.one;

            if (_markerImage != null)
                _markerImage.color = markerRestColor;

            // Written only when the jump completes; an interrupted jump leaves the level to
            // whatever SetLevel sets.
            _currentLevel = toLevel;
            _jumpRoutine = null;
        }

        private float CenterYForLevel(int level)
        {
            level = Mathf.Clamp(level, 1, Mathf.Max(1, maxLevel));
            // Center of the rung measured down from the top; with the defaults, level 1 gives
            // -(132 + 15) = -147 and level 4 gives -15.
            return -((maxLevel - level) * (rungHeight + rungGap) + rungHeight * 0.5f);
        }

        private void PlaceMarkerAt(int level)
        {
            if (_markerRect == null) return;
            SetMarkerY(CenterYForLevel(level));
        }

        private void SetMarkerY(float y)
        {
            if (_markerRect == null) return;
            var pos = _markerRect.anchoredPosition;
            pos.y = y;
            _markerRect.anchoredPosition = pos;
        }

        private void HighlightRung(int level)
        {
            if (_rungImages == null) return;
            for (int i = 0; i < _rungImages.Length; i++)
            {
                if (_rungImages[i] == null) continue;
                // Only the rung at index level - 1 is active; a level outside the array leaves
                // every rung inactive.
                _rungImages[i].color = (i == level - 1) ? rungActiveColor : rungInactiveColor;
            }
        }
    }
}
