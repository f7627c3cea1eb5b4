/*
 * Builds a three-column comparison table out of UI GameObjects under this RectTransform. Every
 * time the component is enabled, its rect changes size, or Rebuild is run from the context menu,
 * all children are destroyed and created again. Rebuild walks down from the top with a running y
 * offset. It uses CreatePanel for positioned rectangles and CreateLabel for padded, wrapped
 * TextMeshPro text, which is passed to a MultiLangTextAdapterAttachment. Because ClearChildren
 * removes every child, anything placed under this transform by hand is lost on the next rebuild.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Utilities.TextRenderSystem;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// ব্যাপন vs নিঃসরণ — বৈশিষ্ট্য-ভিত্তিক তুলনা টেবিল (Canvas / Screen-Space Overlay compatible).
    ///
    /// ✅ UnityEngine.UI (Image / Graphic) + TextMeshProUGUI ব্যবহার করে — শুধুমাত্র RectTransform-ভিত্তিক,
    ///    কোনো SpriteRenderer/MeshRenderer নয়। তাই এটি সরাসরি Canvas (Screen Space - Overlay/Camera)
    ///    এর child হিসেবে রাখা যায়, টেবিলের নিজের width/height চারদিকের সবকিছুর সাথে মানানসই হবে।
    /// ✅ সব মাপ (cell width/height, header height, padding, font size, spacing) Inspector-এ
    ///    serialized field হিসেবে আছে — `[ExecuteAlways]` থাকায় Play ছাড়াই Scene View-তেই
    ///    পরিবর্তন দেখা যাবে (autoFitHeight অফ করে দেখো Canvas/ContextMenu থেকে "Rebuild Table Now").
    /// ✅ নতুন সারি যোগ/মোছা শুধু `rows` লিস্টে এন্ট্রি করলেই হয় — UI নিজেই পুনরায় layout করে নেয়.
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class ComparisonTableUI : MonoBehaviour
    {
        [Header("হেডার লেবেল")]
        [SerializeField] private string headerFeatureLabel = "বৈশিষ্ট্য";
        /// <summary>
        /// The embedded newline splits each value-column header over two lines, so headerHeight
        /// must fit two lines at featureFontSize.
        /// </summary>
        [SerializeField] private string headerDiffusionLabel = "ব্যাপন\n(Diffusion)";
        [SerializeField] private string headerEffusionLabel = "নিঃসরণ\n(Effusion)";

        [Header("সারিগুলো — এখান থেকেই এডিট করো (Inspector-editable)")]
        [SerializeField] private List<ComparisonRow> rows = new List<ComparisonRow>
        {
            new ComparisonRow { featureLabel = "সংজ্ঞা", diffusionValue = "কণাসমূহের স্বতঃস্ফূর্তভাবে ছড়িয়ে পড়া", effusionValue = "ক্ষুদ্র ছিদ্রপথে কণা বেরিয়ে যাওয়া" },
            new ComparisonRow { featureLabel = "গতি", diffusionValue = "ধীর গতি", effusionValue = "দ্রুত গতি" },
            new ComparisonRow { featureLabel = "দিক", diffusionValue = "সব দিকে ছড়িয়ে পড়ে", effusionValue = "এক নির্দিষ্ট দিকে (ছিদ্রের দিকে) গতিশীল" },
            new ComparisonRow { featureLabel = "চাপ", diffusionValue = "চাপের প্রয়োজন নেই", effusionValue = "উচ্চ চাপের প্রয়োজন" },
            new ComparisonRow { featureLabel = "উদাহরণ", diffusionValue = "পারফিউম ছড়িয়ে পড়া", effusionValue = "পাংচার টায়ার" },
        };

        [Header("মাপ (Dimensions — Inspector থেকেই এডিট করো)")]
        [Tooltip("মোট প্রস্থের কত অংশ বৈশিষ্ট্য-কলাম নেবে, বাকিটা দুই মান-কলামে ভাগ হবে")]
        [Range(0.15f, 0.6f)] [SerializeField] private float featureColumnWidthFraction = 0.34f;
        /// <summary>
        /// All sizes here are in the parent canvas's local units, the same units as the rect's
        /// width.
        /// </summary>
        [SerializeField] private float headerHeight = 50f;
        [SerializeField] private float rowHeight = 46f;
        [SerializeField] private float cellPadding = 8f;
        [SerializeField] private float columnGap = 2f;
        [SerializeField] private float rowGap = 2f;
        [Tooltip("চালু থাকলে সারির সংখ্যা/উচ্চতা অনুযায়ী প্যানেলের নিজের উচ্চতা স্বয়ংক্রিয়ভাবে ঠিক হয়ে যায়")]
        [SerializeField] private bool autoFitHeight = true;

        [Header("স্টাইল")]
        [Tooltip("Assign your Bangla TMP_FontAsset here (e.g. SUTOM__) — whatever MultiLang.Process()'s output is meant to be rendered with.")]
        [SerializeField] private TMP_FontAsset font;
        [SerializeField] private float featureFontSize = 18f;
        [SerializeField] private float valueFontSize = 15f;
        /// <summary>
        /// Any colour with alpha at or below 0.001 gets no Image component at all in CreatePanel.
        /// </summary>
        [SerializeField] private Color panelBackground = new Color(0.04f, 0.07f, 0.12f, 0.88f);
        [SerializeField] private Color headerBackground = new Color(0.09f, 0.13f, 0.2f, 0.95f);
        [SerializeField] private Color diffusionColor = new Color(0.72f, 0.55f, 1f);
        [SerializeField] private Color effusionColor = new Color(0.35f, 0.65f, 1f);
        [SerializeField] private Color rowBackgroundA = new Color(1f, 1f, 1f, 0.025f);
        [SerializeField] private Color rowBackgroundB = new Color(1f, 1f, 1f, 0.06f);
        [SerializeField] private Color featureTextColor = new Color(0.92f, 0.94f, 0.98f);
        [SerializeField] private Color valueTextColor = new Color(0.86f, 0.89f, 0.95f);

        /// <summary>
        /// Cached in OnEnable, but Rebuild fetches it again if it is still null.
        /// </summary>
        private RectTransform _rect;

        private void OnEnable()
        {
            _rect = GetComponent<RectTransform>();
            RequestRebuild();
        }

        /// <summary>
        /// Unity calls this when the rect's size changes, so column widths follow the rect's
        /// current width.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            RequestRebuild();
        }

        private void RequestRebuild()
        {
            // Dimension callbacks can arrive while the object is inactive; rebuilding then would
            // spawn children on a disabled table.
            if (!isActiveAndEnabled) return;
            Rebuild();
        }

        [ContextMenu("Rebuild Table Now")]
        public void Rebuild()
        {
            // Rebuild is public and a context-menu entry, so it can run before OnEnable has cached
            // the rect.
            if (_rect == null) _rect = GetComponent<RectTransform>();
            if (_rect == null) return;
            ClearChildren();

            float totalWidth = _rect.rect.width;
            if (totalWidth < 1f) totalWidth = 520f; // reasonable fallback when rect is degenerate (e.g. 0-size parent)

            float featureW = totalWidth * featureColumnWidthFraction;
            // The 10-unit floor keeps value columns positive when the gaps and feature column take
            // up almost the whole width.
            float valueW = Mathf.Max(10f, (totalWidth - featureW - columnGap * 2f) * 0.5f);

            // yTop grows downward; CreatePanel negates it because UI y increases upward.
            float yTop = 0f;

            // ---- Header BG (created first so all column cells render on top of it) ----
            CreatePanel("Header_BG", 0f, yTop, totalWidth, headerHeight, headerBackground, drawFirst: false);

            // Transparent cells create no Image and act only as padded containers for their label.
            RectTransform headerFeature = CreatePanel("Header_Feature", 0f, yTop, featureW, headerHeight, Color.clear);
            RectTransform headerDiffusion = CreatePanel("Header_Diffusion", featureW + columnGap, yTop, valueW, headerHeight, Color.clear);
            RectTransform headerEffusion = CreatePanel("Header_Effusion", featureW + columnGap * 2f + valueW, yTop, valueW, headerHeight, Color.clear);

            CreateLabel(headerFeature, headerFeatureLabel, featureTextColor, featureFontSize, bold: true, align: TextAlignmentOptions.Left);
            CreateLabel(headerDiffusion, headerDiffusionLabel, diffusionColor, featureFontSize, bold: true, align: TextAlignmentOptions.Center);
            CreateLabel(headerEffusion, headerEffusionLabel, effusionColor, featureFontSize, bold: true, align: TextAlignmentOptions.Center);

            // The first data row starts one rowGap below the header.
            yTop += headerHeight + rowGap;

            // ---- Data rows ----
            for (int i = 0; i < rows.Count; i++)
            {
                ComparisonRow r = rows[i];
                // Even indices, starting with row 0, get colour A, giving alternating stripes.
                Color rowBg = (i % 2 == 0) ? rowBackgroundA : rowBackgroundB;

                // The stripe is created before its three cells, so the cells are later siblings
                // and draw over it.
                CreatePanel($"Row{i}_BG", 0f, yTop, totalWidth, rowHeight, rowBg);

                RectTransform featCell = CreatePanel($"Row{i}_Feature", 0f, yTop, featureW, rowHeight, Color.clear);
                RectTransform diffCell = CreatePanel($"Row{i}_Diffusion", featureW + columnGap, yTop, valueW, rowHeight, Color.clear);
                RectTransform effCell = CreatePanel($"Row{i}_Effusion", featureW + columnGap * 2f + valueW, yTop, valueW, rowHeight, Color.clear);

                CreateLabel(featCell, r.featureLabel, featureTextColor, featureFontSize, bold: true, align: TextAlignmentOptions.Left);
                CreateLabel(diffCell, r.diffusionValue, valueTextColor, valueFontSize, bold: false, align: TextAlignmentOptions.Center);
                CreateLabel(effCell, r.effusionValue, valueTextColor, valueFontSize, bold: false, align: TextAlignmentOptions.Center);

                yTop += rowHeight + rowGap;
            }

            // The trailing gap after the last row is removed. For the five default rows: 50 + 2 +
            // 5·(46 + 2) − 2 = 290. With no rows: 50 + 2 − 2 = 50.
            float totalHeight = Mathf.Max(0f, yTop - rowGap);

            // ---- Outer panel backdrop — created last, moved to first sibling so it sits behind every cell ----
            RectTransform outerBg = CreatePanel("Panel_BG", 0f, 0f, totalWidth, totalHeight, panelBackground, drawFirst: true);
            // In uGUI, earlier siblings are drawn first, so index 0 puts the backdrop behind the
            // header and every row.
            outerBg.SetAsFirstSibling();

            if (autoFitHeight)
            {
                // sizeDelta.y equals the height only when the vertical anchors coincide. With
                // vertically stretched anchors, this value becomes an offset from the parent's
                // height instead.
                Vector2 size = _rect.sizeDelta;
                size.y = totalHeight;
                _rect.sizeDelta = size;
            }
        }

        private void ClearChildren()
        {
            // Going from the last index down keeps GetChild(i) valid while DestroyImmediate
            // removes children and shifts the indices.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform child = transform.GetChild(i);
                // Destroy is deferred to the end of the frame and is not allowed in edit mode, so
                // edit-mode rebuilds under ExecuteAlways use DestroyImmediate.
                if (Application.isPlaying) Destroy(child.gameObject);
                else DestroyImmediate(child.gameObject);
            }
        }

        /// <summary>
        /// Creates a child rectangle placed by its top-left corner, x from the left edge and yTop
        /// down from the top edge, optionally with a solid background.
        /// </summary>
        private RectTransform CreatePanel(string name, float x, float yTop, float w, float h, Color bg, bool drawFirst = false)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(transform, false);
            RectTransform rt = go.GetComponent<RectTransform>();

            // A top-left anchor and pivot make anchoredPosition a plain offset from the parent's
            // top-left corner, whatever the parent's size.
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, -yTop);
            // Negative widths or heights are clamped to zero.
            rt.sizeDelta = new Vector2(Mathf.Max(0f, w), Mathf.Max(0f, h));

            if (bg.a > 0.001f)
            {
                Image img = go.AddComponent<Image>();
                img.color = bg;
                // Raycasts are turned off so the table never blocks clicks on UI behind it.
                img.raycastTarget = false;
            }

            if (drawFirst) rt.SetAsFirstSibling();

            return rt;
        }

        private void CreateLabel(Transform parent, string text, Color color, float fontSize, bool bold, TextAlignmentOptions align)
        {
            GameObject labelGO = new GameObject("Label", typeof(RectTransform));
            labelGO.transform.SetParent(parent, false);
            RectTransform labelRT = labelGO.GetComponent<RectTransform>();
            // The label stretches to fill its cell, inset by cellPadding on every side. A 46-high
            // row with padding 8 leaves a 30-high text area.
            labelRT.anchorMin = Vector2.zero;
            labelRT.anchorMax = Vector2.one;
            labelRT.offsetMin = new Vector2(cellPadding, cellPadding);
            labelRT.offsetMax = new Vector2(-cellPadding, -cellPadding);

            TextMeshProUGUI tmp = labelGO.AddComponent<TextMeshProUGUI>();
            if (font != null) tmp.font = font;
            tmp.color = color;
            tmp.fontSize = fontSize;
            tmp.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;
            tmp.alignment = align;
            tmp.enableWordWrapping = true;
            // Text wraps inside the padded area first, and whatever still does not fit is cut off
            // rather than spilling past the cell.
            tmp.overflowMode = TextOverflowModes.Truncate;
            tmp.raycastTarget = false;

            // The string is given to the attachment's SetText, not written to tmp.text directly.
            MultiLangTextAdapterAttachment attachment = labelGO.AddComponent<MultiLangTextAdapterAttachment>();
            attachment.SetText(text);
        }
    }
}
