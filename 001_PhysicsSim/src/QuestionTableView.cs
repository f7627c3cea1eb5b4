/*
 * Builds, entirely in code, a two-row table under this object: an optional prompt line above a
 * bordered panel whose first row holds times and second holds velocities, each row starting with a
 * fixed-width label cell. Build runs once, either from Awake or from whichever public method is
 * called first, and caches the question text and the two row transforms. SetData then writes
 * formatted number pairs column by column, using EnsureColumns to add or hide matching cells in
 * both rows. Rebuild tears the generated hierarchy down and builds it again so edited sizes,
 * colours or labels take effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PhysicsSim
{
    /// <summary>
    /// Gronther moto column boshano table ('board-er khatay tanar' style).
    ///
    /// 2 ta row: "Somoy t(s)" ar "Beg v(ms⁻¹)". Prottek column = ek (t, v) jora.
    /// Data aseche bahir theke — ei component shudhu column gulo boshay.
    /// Runtime-e rebuild kora jay.
    ///
    /// Code-e shob visual generate kora, sudhu fontAsset
    /// (Bangla glyph) Inspector theke assign kori.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class QuestionTableView : MonoBehaviour
    {
        /// <summary>
        /// Applied to each text that CreateText makes only when assigned; otherwise the TextMeshPro
        /// default font stays on the text.
        /// </summary>
        [Header("── Look ──")]
        [Tooltip("Bangla glyph wala TMP Font Asset (jemon Noto Sans Bengali). Na dile bangla text box hoye jabe.")]
        public TMP_FontAsset fontAsset;

        [Header("── Question line ──")]
        [TextArea(1, 3)]
        public string questionLine = "২) লেখচিত্রের সাহায্যে ত্বরণ ও দূরত্ব নির্ণয়:";

        [Header("── Row labels ──")]
        public string timeLabel = "সময়\nt(s)";
        /// <summary>
        /// The sup tag renders as superscript only because CreateText turns rich text on for every
        /// text it creates.
        /// </summary>
        public string velocityLabel = "বেগ\nv(ms<sup>-1</sup>)";

        [Header("── Sampling ──")]
        [Tooltip("Prottek segment-e kotogula column. 2 dile Continuous mode-e 3x2+1 = 7 ta column (chobir moto).")]
        [Range(1f, 6f)]
        public int samplesPerSegment = 2;
        /// <summary>
        /// These sizes are copied into layout and text components when those are created, so later
        /// edits reach existing cells only through Rebuild.
        /// </summary>
        public float labelColumnWidth = 130f;
        public float rowHeight = 60f;
        public float lineWidth = 2f;
        public float fontSize = 26f;
        /// <summary>
        /// Custom .NET format used by Fmt: at most two decimals with trailing zeros dropped, so
        /// 2.50 shows as 2.5 and 3.456 as 3.46.
        /// </summary>
        public string numberFormat = "0.##";
        public Color lineColor = Color.black;
        public Color cellColor = Color.white;
        public Color labelCellColor = new Color(0.94f, 0.94f, 0.94f);
        /// <summary>
        /// SetData reads this and cellColor on every call, so highlights can change without
        /// rebuilding.
        /// </summary>
        public Color highlightCellColor = new Color(1f, 0.92f, 0.62f);
        public Color textColor = Color.black;

        // ── Cached references ──
        private TMP_Text _questionText;
        private RectTransform _tableRoot;
        private Transform _timeRow, _velRow;
        /// <summary>
        /// Guards Build so the repeated calls from Awake and the public methods create the
        /// hierarchy once; Rebuild resets it to force a fresh build.
        /// </summary>
        private bool _built;

        void Awake() => Build();

        /// <summary>
        /// Column data boshao. times/velocities equal length hote hobe (na hole
        /// shortest-ta porjonto column, baki gulo ignore). highlight optional —
        /// true hole oi column-er background highlight (holud-er moto).
        /// </summary>
        public void SetData(IList<float> times, IList<float> velocities, IList<bool> highlight = null)
        {
            // Null input returns early and leaves the current columns as they were instead of
            // clearing them.
            if (times == null || velocities == null) return;
            // Called here as well so data can be set before Awake has run.
            Build();

            // Extra entries in the longer list are dropped: 5 times and 3 velocities give 3
            // columns.
            int n = Mathf.Min(times.Count, velocities.Count);
            EnsureColumns(n);

            for (int i = 0; i < n; i++)
            {
                // A null or short highlight list counts as false for every column it does not
                // cover.
                bool hl = highlight != null && i < highlight.Count && highlight[i];
                Color bg = hl ? highlightCellColor : cellColor;

                _timeCells[i].Label.text = Fmt(times[i]);
                _velCells[i].Label.text = Fmt(velocities[i]);
                // Both cells of a column share one background so the highlight spans the column;
                // unhighlighted columns are reset to cellColor, which clears earlier highlights.
                _timeCells[i].Bg.color = bg;
                _velCells[i].Bg.color = bg;
            }
        }

        /// <summary>
        /// Table-er upore bangla question/prompt line. Empty string dile line hobe na.
        /// </summary>
        public void SetQuestionLine(string text)
        {
            Build();
            // Stored in the field so a later Rebuild recreates the line with this text.
            questionLine = text;
            if (_questionText)
            {
                _questionText.text = text;
                // Null or empty text hides the line, and the vertical layout closes the gap it
                // leaves.
                _questionText.gameObject.SetActive(!string.IsNullOrEmpty(text));
            }
        }

        /// <summary>Shob column clear (reset).</summary>
        public void Clear()
        {
            Build();
            // Hides every data column but keeps its cells for reuse; the two label cells stay
            // visible.
            EnsureColumns(0);
        }

        [ContextMenu("Rebuild table")]
        private void Rebuild()
        {
            // Walking from the last child keeps indices valid when DestroyImmediate removes
            // children at once; in play mode Destroy defers removal to the end of the frame.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                GameObject go = transform.GetChild(i).gameObject;
                if (Application.isPlaying) Destroy(go);
                else DestroyImmediate(go);
            }
            // The cached cells point at destroyed objects, so the lists are emptied; Build then
            // recreates only the label cells and data columns return on the next SetData.
            _timeCells.Clear();
            _velCells.Clear();
            _built = false;
            Build();
        }

        // ── Build hierarchy: [QuestionLine?] + [Table( [Row_Time | Cell | Cell...] ,
        //                                                 [Row_Velocity | Cell | Cell...] )] ──
        private void Build()
        {
            if (_built) return;
            _built = true;

            // Outer container: vertical stack
            var outer = GetComponent<VerticalLayoutGroup>();
            // Reuses a layout group already on this object; it is a component here, not a child,
            // so Rebuild leaves it in place.
            if (!outer) outer = gameObject.AddComponent<VerticalLayoutGroup>();
            outer.spacing = 8f;
            outer.childControlWidth = true;
            outer.childControlHeight = true;
            outer.childForceExpandWidth = true;
            outer.childForceExpandHeight = false;

            // ── Question line ──
            _questionText = CreateText(transform, "QuestionLine", questionLine, TextAlignmentOptions.Left, false);
            var qle = _questionText.gameObject.AddComponent<LayoutElement>();
            // With the default font size of 26 this reserves 46.8 units of height.
            qle.preferredHeight = fontSize * 1.8f;
            _questionText.gameObject.SetActive(!string.IsNullOrEmpty(questionLine));

            // ── Table box: a coloured panel holding the two rows (outer border) ──
            var tableGo = new GameObject("Table", typeof(RectTransform), typeof(Image), typeof(VerticalLayoutGroup));
            _tableRoot = (RectTransform)tableGo.transform;
            _tableRoot.SetParent(transform, false);
            // The panel is painted in lineColor and padded and spaced by lineWidth, so the gaps
            // around and between cells show through as grid lines.
            tableGo.GetComponent<Image>().color = lineColor;
            var col = tableGo.GetComponent<VerticalLayoutGroup>();
            // RectOffset takes integers, so a lineWidth of 2.6 gives a 3-unit outer border while
            // the row and cell spacing stay 2.6.
            int pad = Mathf.RoundToInt(lineWidth);
            col.spacing = lineWidth;
            col.padding = new RectOffset(pad, pad, pad, pad);
            col.childControlWidth = true;
            col.childControlHeight = true;
            col.childForceExpandWidth = true;
            col.childForceExpandHeight = false;

            // Created in this order, so the time row sits above the velocity row in the vertical
            // layout.
            _timeRow = CreateRow("Row_Time");
            _velRow = CreateRow("Row_Velocity");

            // Label cells are added first, so data cells appended later by EnsureColumns always
            // follow them.
            CreateCell(_timeRow, true, timeLabel);
            CreateCell(_velRow, true, velocityLabel);
        }

        private Transform CreateRow(string goName)
        {
            var row = new GameObject(goName, typeof(RectTransform), typeof(HorizontalLayoutGroup));
            row.transform.SetParent(_tableRoot, false);
            var hlg = row.GetComponent<HorizontalLayoutGroup>();
            hlg.spacing = lineWidth;
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;
            // Width expansion is off so each cell's LayoutElement decides its width: the label
            // keeps labelColumnWidth and data cells share the rest.
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = true;
            var le = row.AddComponent<LayoutElement>();
            le.minHeight = rowHeight;
            le.preferredHeight = rowHeight;
            return row.transform;
        }

        private Cell CreateCell(Transform row, bool isLabel, string content)
        {
            var go = new GameObject(isLabel ? "Cell_Label" : "Cell", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(row, false);

            var bg = go.GetComponent<Image>();
            bg.color = isLabel ? labelCellColor : cellColor;

            var le = go.AddComponent<LayoutElement>();
            if (isLabel)
            {
                le.minWidth = labelColumnWidth; le.preferredWidth = labelColumnWidth; le.flexibleWidth = 0f;
            }
            else
            {
                // Data cells have no preferred width and equal flexible weight, so they split the
                // leftover width evenly and never go below 44 units.
                le.minWidth = 44f; le.preferredWidth = 0f; le.flexibleWidth = 1f;
            }

            var cellText = CreateText(go.transform, "Text", content, TextAlignmentOptions.Center, true);
            var rt = cellText.rectTransform;
            // Stretches the text over the cell, inset 4 units left and right and 2 top and bottom.
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(4f, 2f); rt.offsetMax = new Vector2(-4f, -2f);

            return new Cell { Root = go, Bg = bg, Label = cellText };
        }

        private TMP_Text CreateText(Transform parent, string goName, string content, TextAlignmentOptions align, bool autoSize)
        {
            var go = new GameObject(goName, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var t = go.AddComponent<TextMeshProUGUI>();
            if (fontAsset) t.font = fontAsset;
            t.text = content;
            t.color = textColor;
            t.alignment = align;
            t.richText = true;
            t.fontSize = fontSize;
            if (autoSize)
            {
                // Lets long cell text shrink from fontSize down to 10 so it fits the cell instead
                // of overflowing.
                t.enableAutoSizing = true;
                t.fontSizeMin = 10f;
                t.fontSizeMax = fontSize;
            }
            return t;
        }

        // ── Grow/shrink cells list to target count (active toggle instead of destroy) ──
        private void EnsureColumns(int count)
        {
            // Cells are always added to both rows together so index i names the same column in
            // both lists.
            while (_timeCells.Count < count)
            {
                _timeCells.Add(CreateCell(_timeRow, false, "—"));
                _velCells.Add(CreateCell(_velRow, false, "—"));
            }
            for (int i = 0; i < _timeCells.Count; i++)
            {
                // Surplus cells are deactivated instead of destroyed, so going from 7 columns to 3
                // and back reuses the same objects.
                bool on = i < count;
                if (_timeCells[i].Root.activeSelf != on) _timeCells[i].Root.SetActive(on);
                if (_velCells[i].Root.activeSelf != on) _velCells[i].Root.SetActive(on);
            }
        }

        private string Fmt(float value)
        {
            // Tiny float noise -> clean 0 (e.g. "-0" ba "0.0000001").
            if (Mathf.Abs(value) < 0.0005f) value = 0f;
            // Values under 0.0005 in magnitude are zeroed first, since -0.0001 would otherwise
            // print as -0; invariant culture keeps a dot as the decimal separator whatever the
            // device locale.
            return value.ToString(numberFormat, CultureInfo.InvariantCulture);
        }

        // ── cached cell refs ──
        private class Cell { public GameObject Root; public Image Bg; public TMP_Text Label; }
        private readonly List<Cell> _timeCells = new List<Cell>();
        private readonly List<Cell> _velCells = new List<Cell>();
    }
}
