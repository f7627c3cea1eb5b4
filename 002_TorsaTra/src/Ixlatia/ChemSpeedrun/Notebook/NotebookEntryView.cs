/*
 * Builds one notebook log row in code, then shows only the parts its current kind needs. Build
 * creates the background, accent bar, body label, math field, data row and divider, stores them in
 * the serialized fields, and ends with ResetAll, so a new entry is blank. Each Bind method records
 * theme, style and id, calls ResetAll, then enables and styles only its own part. That lets one
 * instance be rebound to a different kind without old parts staying visible. UpdateValue and its
 * colour flash, and Reveal's fade and typewriter, work on an already bound entry and read the
 * theme stored by Build or the last Bind.
 */
using System.Collections;
using Ixlatia.ChemSpeedrun.Build;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Ixlatia.ChemSpeedrun.Notebook
{
    /// <summary>
    /// One entry on the lab notebook log.
    ///
    /// Entries are views, not data; Bind methods can be called repeatedly on
    /// the same instance. The typewriter reveal is cosmetic: the full text is
    /// set immediately and only its visible character count is animated.
    /// </summary>
    public class NotebookEntryView : MonoBehaviour
    {
        [SerializeField] private CanvasGroup group;
        [SerializeField] private Image accentBar;
        [SerializeField] private Image background;
        [SerializeField] private TMP_Text body;
        [SerializeField] private MathField math;
        [SerializeField] private GameObject dataRow;
        [SerializeField] private TMP_Text dataLabel;
        [SerializeField] private TMP_Text dataValue;
        [SerializeField] private TMP_Text dataUnit;
        [SerializeField] private GameObject divider;

        public string Id { get; private set; }
        public EntryStyle Style { get; private set; }

        private NotebookTheme _theme;
        private Coroutine _flash;

        public static NotebookEntryView Build(UiForge ui, Transform parent, NotebookTheme theme)
        {
            // Anchored across the top edge with zero size; the ContentSizeFitter added below gives
            // it its height.
            var root = ui.Rect("Entry", parent, new Vector2(0, 1), new Vector2(1, 1), Vector2.zero, Vector2.zero);
            var view = root.gameObject.AddComponent<NotebookEntryView>();
            // Reveal fades this CanvasGroup's alpha.
            view.group = root.gameObject.AddComponent<CanvasGroup>();

            var vlg = root.gameObject.AddComponent<VerticalLayoutGroup>();
            vlg.spacing = 6f;
            // The 14 px left padding keeps laid-out children clear of the 3 px accent bar, which
            // sits outside the layout at the left edge.
            vlg.padding = new RectOffset(14, 0, 0, 0);
            vlg.childForceExpandHeight = false;
            vlg.childForceExpandWidth = true;
            vlg.childControlHeight = true;
            vlg.childControlWidth = true;
            // The root's height follows the preferred height of its stacked children, so entries
            // with math or wrapped text grow to fit.
            root.gameObject.AddComponent<ContentSizeFitter>().verticalFit =
                ContentSizeFitter.FitMode.PreferredSize;

            // Background highlight for results/conclusions (disabled by default).
            var bgRt = ui.Rect("Background", root, Vector2.zero, Vector2.one,
                new Vector2(6f, -6f), new Vector2(0f, 6f));
            var bgImg = bgRt.gameObject.AddComponent<Image>();
            bgImg.sprite = ui.Panel;
            bgImg.type = Image.Type.Sliced;
            bgImg.raycastTarget = false;
            bgImg.enabled = false;
            // Left out of the layout so it keeps its stretched anchors and can sit behind the
            // content. Moving it to the first sibling draws it beneath the rest, since UI draws in
            // sibling order.
            Ignore(bgRt);
            bgRt.SetAsFirstSibling();
            view.background = bgImg;

            // Thin accent mark on the left edge.
            var barRt = ui.Rect("AccentBar", root, new Vector2(0f, 0f), new Vector2(0f, 1f),
                new Vector2(0f, 2f), new Vector2(3f, -2f));
            var barImg = barRt.gameObject.AddComponent<Image>();
            barImg.sprite = ui.Solid;
            barImg.raycastTarget = false;
            Ignore(barRt);
            view.accentBar = barImg;

            view.body = ui.AutoLabel("Body", root, "", theme.sizeBody, theme.inkPrimary);
            Preferred(view.body.rectTransform);

            var mathRt = ui.Rect("Math", root, new Vector2(0, 1), new Vector2(1, 1), Vector2.zero, Vector2.zero);
            var mathText = ui.AutoLabel("MathText", mathRt, "", theme.sizeMath, theme.inkMath,
                technical: true);
            Preferred(mathText.rectTransform);
            Preferred(mathRt);
            // Bind hands the MathField its label and applies the theme's math colour, size and
            // technical font.
            view.math = mathRt.gameObject.AddComponent<MathField>();
            view.math.Bind(mathText, theme);

            // Data row: label ............ value + unit
            var dataRt = ui.Rect("DataRow", root, new Vector2(0, 1), new Vector2(1, 1), Vector2.zero, Vector2.zero);
            // Row height is 1.5 times the data text size, so 20 gives 30 px. The LayoutElement
            // below sets the same minimum for the parent's vertical layout.
            dataRt.sizeDelta = new Vector2(0f, theme.sizeData * 1.5f);
            var hlg = dataRt.gameObject.AddComponent<HorizontalLayoutGroup>();
            hlg.spacing = 8f;
            hlg.childAlignment = TextAnchor.MiddleLeft;
            hlg.childForceExpandWidth = false;
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;
            dataRt.gameObject.AddComponent<LayoutElement>().minHeight = theme.sizeData * 1.5f;

            view.dataLabel = ui.Label("Label", dataRt, "", theme.sizeData, theme.inkSecondary,
                TextAlignmentOptions.CaplineLeft);
            // The label takes all spare width. The value (min 110 px) and the unit (min 74 px) do
            // not stretch, so they stay together at the right end.
            Flexible(view.dataLabel.rectTransform, 1f);

            view.dataValue = ui.Label("Value", dataRt, "", theme.sizeData, theme.inkPrimary,
                TextAlignmentOptions.CaplineRight, technical: true);
            Flexible(view.dataValue.rectTransform, 0f, 110f);

            view.dataUnit = ui.Label("Unit", dataRt, "", theme.sizeData * 0.85f, theme.inkMuted,
                TextAlignmentOptions.CaplineLeft);
            Flexible(view.dataUnit.rectTransform, 0f, 74f);
            view.dataRow = dataRt.gameObject;

            var divRt = ui.Rect("Divider", root, new Vector2(0, 1), new Vector2(1, 1), Vector2.zero, Vector2.zero);
            divRt.sizeDelta = new Vector2(0f, 1f);
            var divImg = divRt.gameObject.AddComponent<Image>();
            divImg.sprite = ui.Solid;
            divImg.color = theme.panelStroke;
            divImg.raycastTarget = false;
            // Fixes the divider at 1 px tall inside the vertical layout.
            var le = divRt.gameObject.AddComponent<LayoutElement>();
            le.minHeight = 1f;
            le.preferredHeight = 1f;
            view.divider = divRt.gameObject;

            view._theme = theme;
            view.ResetAll();
            return view;
        }

        /// <summary>
        /// The parent layout group skips this child, so its own anchors and offsets decide its
        /// rect.
        /// </summary>
        private static void Ignore(RectTransform rt)
        {
            var le = rt.gameObject.AddComponent<LayoutElement>();
            le.ignoreLayout = true;
        }

        /// <summary>
        /// Only sets flexibleWidth to 1. It reuses an existing LayoutElement, so calling it again
        /// on the same object adds no second component.
        /// </summary>
        private static void Preferred(RectTransform rt)
        {
            var le = rt.gameObject.GetComponent<LayoutElement>();
            if (le == null) le = rt.gameObject.AddComponent<LayoutElement>();
            le.flexibleWidth = 1f;
        }

        /// <summary>
        /// minWidth is written only when positive, so passing 0 keeps whatever minimum is already
        /// set.
        /// </summary>
        private static void Flexible(RectTransform rt, float flexible, float minWidth = 0f)
        {
            var le = rt.gameObject.GetComponent<LayoutElement>();
            if (le == null) le = rt.gameObject.AddComponent<LayoutElement>();
            le.flexibleWidth = flexible;
            if (minWidth > 0f) le.minWidth = minWidth;
        }

        /// <summary>
        /// Hides every part. The background is hidden by disabling its Image, which is also how
        /// BindText turns it on. The null checks let a view with unassigned references still reset.
        /// </summary>
        private void ResetAll()
        {
            if (body != null) body.gameObject.SetActive(false);
            if (math != null) math.gameObject.SetActive(false);
            if (dataRow != null) dataRow.SetActive(false);
            if (divider != null) divider.SetActive(false);
            if (accentBar != null) accentBar.gameObject.SetActive(false);
            if (background != null) background.enabled = false;
        }

        /// <summary>Heading / objective / result / conclusion / reference.</summary>
        public void BindText(NotebookTheme theme, EntryStyle style, string text, string id = null)
        {
            _theme = theme;
            Style = style;
            Id = id;
            ResetAll();

            // A divider shows only the divider line, recoloured from the theme; the text argument
            // is ignored.
            if (style == EntryStyle.Divider)
            {
                if (divider != null) { divider.SetActive(true); var img = divider.GetComponent<Image>(); if (img != null) img.color = theme.panelStroke; }
                return;
            }
            // Style and Id stay recorded even when there is no body to show.
            if (body == null) return;

            body.gameObject.SetActive(true);
            body.text = text;
            body.color = theme.InkFor(style);
            body.fontSize = theme.SizeFor(style);
            // Bold and 4 units of spacing apply to phase headings. Other styles set Normal and 0
            // explicitly, because a reused instance would otherwise keep a heading's look.
            body.fontStyle = style == EntryStyle.PhaseHeading ? FontStyles.Bold : FontStyles.Normal;
            body.characterSpacing = style == EntryStyle.PhaseHeading ? 4f : 0f;
            // Bengali text always uses the theme's Bengali font when one is set.
            if (theme.banglaFont != null) body.font = theme.banglaFont;

            // Results get the theme highlight as background; conclusions get the success colour at
            // alpha 0.10.
            bool highlighted = style == EntryStyle.Result || style == EntryStyle.Conclusion;
            if (highlighted && background != null)
            {
                background.enabled = true;
                background.color = style == EntryStyle.Conclusion
                    ? new Color(theme.success.r, theme.success.g, theme.success.b, 0.10f)
                    : theme.highlight;
            }
            // Results, conclusions and phase headings show the bar: success colour for
            // conclusions, accent for the others.
            if (accentBar != null && (highlighted || style == EntryStyle.PhaseHeading))
            {
                accentBar.gameObject.SetActive(true);
                accentBar.color = style == EntryStyle.Conclusion ? theme.success : theme.accent;
            }
        }

        /// <summary>An equation (MathField), distinct from data readouts.</summary>
        public void BindMath(NotebookTheme theme, string latex, string id = null)
        {
            _theme = theme;
            Style = EntryStyle.Math;
            Id = id;
            ResetAll();
            if (math == null) return;
            math.gameObject.SetActive(true);
            // The theme is applied before SetTex, which activates the label and converts the TeX
            // to rich text.
            math.SetTheme(theme);
            math.SetTex(latex);
        }

        /// <summary>A named instrument reading with unit, e.g. pH, initial rate, stoichiometric ratio.</summary>
        public void BindData(NotebookTheme theme, string label, string value, string unit, string id)
        {
            _theme = theme;
            Style = EntryStyle.Data;
            Id = id;
            ResetAll();
            if (dataRow == null) return;
            dataRow.SetActive(true);
            // Label and unit use the Bengali font and the value uses the technical font, each only
            // when that font is set. The unit is 0.85 of the data size, so 20 gives 17.
            if (dataLabel != null)
            {
                dataLabel.text = label;
                dataLabel.color = theme.inkSecondary;
                dataLabel.fontSize = theme.sizeData;
                if (theme.banglaFont != null) dataLabel.font = theme.banglaFont;
            }
            if (dataValue != null)
            {
                dataValue.text = value;
                dataValue.color = theme.inkPrimary;
                dataValue.fontSize = theme.sizeData;
                if (theme.technicalFont != null) dataValue.font = theme.technicalFont;
            }
            if (dataUnit != null)
            {
                dataUnit.text = unit;
                dataUnit.color = theme.inkMuted;
                dataUnit.fontSize = theme.sizeData * 0.85f;
                if (theme.banglaFont != null) dataUnit.font = theme.banglaFont;
            }
        }

        /// <summary>Update a live readout value without rebinding.</summary>
        public void UpdateValue(string value, bool flash = true)
        {
            // The text always updates. The flash needs a theme for its colours and an active
            // object, because StartCoroutine cannot run on an inactive MonoBehaviour.
            if (dataValue == null) return;
            dataValue.text = value;
            if (flash && _theme != null && isActiveAndEnabled)
            {
                // Stopping the earlier flash keeps two coroutines from writing the colour at once.
                if (_flash != null) StopCoroutine(_flash);
                _flash = StartCoroutine(FlashValue());
            }
        }

        private IEnumerator FlashValue()
        {
            Color from = _theme.accent;
            Color to = _theme.inkPrimary;
            float t = 0f;
            while (t < 1f)
            {
                // At rate 3.5 the fade from accent back to primary ink takes about 0.29 s. Lerp
                // clamps t, and the line after the loop sets the final colour exactly.
                t += Time.deltaTime * 3.5f;
                dataValue.color = Color.Lerp(from, to, t);
                yield return null;
            }
            dataValue.color = to;
            _flash = null;
        }

        /// <summary>
        /// Fade in, then reveal the body text character by character.
        /// </summary>
        public IEnumerator Reveal(float fadeDuration, float typeSpeed)
        {
            // Alpha is zeroed first so the entry does not appear at full opacity for a frame.
            if (group != null) group.alpha = 0f;
            // Typing runs only when the body is shown (text styles) and the speed is positive, so
            // a speed of 0 shows the text at once.
            bool typing = body != null && body.gameObject.activeSelf && typeSpeed > 0f;
            int total = typing ? body.text.Length : 0;
            if (typing) body.maxVisibleCharacters = 0;

            float t = 0f;
            // A fade duration of 0 or less skips the loop, and the next line sets full opacity at
            // once.
            while (t < fadeDuration)
            {
                t += Time.deltaTime;
                if (group != null) group.alpha = Mathf.Clamp01(t / fadeDuration);
                yield return null;
            }
            if (group != null) group.alpha = 1f;

            if (typing)
            {
                float shown = 0f;
                while (shown < total)
                {
                    // At 90 characters per second, a 45 character body takes about 0.5 s.
                    shown += Time.deltaTime * typeSpeed;
                    body.maxVisibleCharacters = Mathf.Min(total, Mathf.FloorToInt(shown));
                    yield return null;
                }
                // int.MaxValue lifts the limit, so text assigned later to this body is not cut
                // off.
                body.maxVisibleCharacters = int.MaxValue;
            }
        }
    }
}
