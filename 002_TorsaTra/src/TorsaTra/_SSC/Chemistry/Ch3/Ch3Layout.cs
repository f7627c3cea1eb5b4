/*
 * Adjusts the text and layout of chapter 3's UI at runtime: it enlarges and respaces body text,
 * swaps long numbered headings for shorter titles, docks side panels at fixed x positions, and
 * fits captions and camera framing into the strip left between two side panels. IsBody is the
 * shared test for which labels count as body text. FreeRect finds that strip in world space, and
 * KeepInFree and CenterOnArea turn it into anchor offsets or a composer screen position. One
 * static corner buffer is reused by every geometry method, so each reads its corners right after
 * filling them.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Unity.Cinemachine;
using Script.NewInputSystem;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Chemistry.Ch3
{
    public static class Ch3Layout
    {
        public const int TextVersion = 1;
        /// <summary>
        /// Polish raises the line spacing of wrapped body labels below this value up to it, and
        /// leaves labels already at or above it alone.
        /// </summary>
        public const float BodyLineSpacing = 40f;
        public const float InputPanelX = 60f;
        public const float InfoPanelX = -50f;
        /// <summary>
        /// Scratch buffer for GetWorldCorners, which fills it as bottom-left, top-left, top-right,
        /// bottom-right, so index 0 gives the left and bottom edges and index 2 gives the right
        /// edge.
        /// </summary>
        private static readonly Vector3[] Corners = new Vector3[4];

        /// <summary>
        /// Maps an exact raw heading text to its shorter replacement; only a label whose whole text
        /// matches a key is renamed.
        /// </summary>
        private static readonly Dictionary<string, string> Renamed = new()
        {
            ["অধ্যায় ৩.৬ · পরমাণুর মডেল (Atomic Model)"] = "পরমাণুর মডেল (Atomic Model)",

            ["৩.১ · মৌলিক ও যৌগিক পদার্থ"] = "মৌলিক ও যৌগিক পদার্থ",
            ["৩.২ · Atoms and Molecules"] = "Atoms and Molecules",
            ["৩.৩ · Symbols of Elements"] = "Symbols of Elements",
            ["৩.৪ · Formula"] = "Formula",
            ["৩.৫ · The fundamental particles of an atom"] = "The fundamental particles of an atom",
            ["৩.৫.১ ও ৩.৫.২ · Atomic Number · Mass Number"] = "Atomic Number · Mass Number",
            ["মৌল বাছুন (টেবিল 3.01 – 3.03)"] = "মৌল বাছুন",
            ["৩.৮ · Isotopes"] = "Isotopes",
            ["৩.৯ · Relative Atomic Mass"] = "Relative Atomic Mass",
            ["৩.৯.১"] = "Average Relative Atomic Mass",
            ["৩.৯.২"] = "Relative Molecular Mass",
            ["৩.৭ ও ৩.৭.১ · টেবিল 3.07"] = "টেবিল 3.07",
            ["৩.৭.২ · চিত্র 3.04"] = "চিত্র 3.04",
            ["৩.৭.৩"] = "নিয়মের ব্যতিক্রম",
            ["৩.১০ · তেজস্ক্রিয় আইসোটোপ"] = "তেজস্ক্রিয় আইসোটোপ",
            ["৩.১০.১ · চিকিৎসাক্ষেত্রে"] = "চিকিৎসাক্ষেত্রে",
            ["৩.১০.২ · কৃষিক্ষেত্রে"] = "কৃষিক্ষেত্রে",
            ["৩.১০.৩ · বিদ্যুৎ উৎপাদনে"] = "বিদ্যুৎ উৎপাদনে",
            ["৩.১০.৪ · তেজস্ক্রিয় আইসোটোপের ক্ষতিকর প্রভাব"] = "তেজস্ক্রিয় আইসোটোপের ক্ষতিকর প্রভাব",
        };

        /// <summary>
        /// Built lazily on the first Rename call, with keys and values passed through
        /// MultiLangText.Process so lookups compare against the processed form of the strings.
        /// </summary>
        private static Dictionary<string, string> _renamedTmp;

        private static void Rename(TextMeshProUGUI t)
        {
            if (_renamedTmp == null)
            {
                _renamedTmp = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> kv in Renamed)
                {
                    _renamedTmp[MultiLangText.Process(kv.Key)] = MultiLangText.Process(kv.Value);
                }
            }
            string value;
            // An empty label, or one with no exact match in the table, keeps its text.
            if (string.IsNullOrEmpty(t.text) || !_renamedTmp.TryGetValue(t.text, out value))
            {
                return;
            }
            t.text = value;
        }

        /// <summary>
        /// Grows small sizes more than mid sizes and leaves sizes of 30 or more unchanged: 20 gives
        /// round(25.1) = 25, 26 gives round(28.8) = 29, and 22 to 23 go from 27 to 28. The result
        /// is not idempotent below 30, so applying it twice enlarges a label again (25 becomes 29).
        /// </summary>
        public static float TextSize(float size)
        {
            if (size <= 22f)
            {
                return Mathf.Round(size * 1.18f + 1.5f);
            }
            if (size < 30f)
            {
                return Mathf.Round(size + (30f - size) * 0.7f);
            }
            return size;
        }

        // The bare single call for script-built labels: only the panel's body
        // text is corrected, exceptions stay fixed.
        public static float TextSize(float size, Transform parent)
        {
            return IsBody(parent) ? TextSize(size) : size;
        }

        private static bool IsBody(Transform parent)
        {
            // Body text sits directly under a layout group that is not itself a Selectable; the
            // named containers below are excluded even when they pass that test.
            if (!parent || !parent.GetComponent<LayoutGroup>() || parent.GetComponent<Selectable>())
            {
                return false;
            }
            string n = parent.name;
            return n != "Mode Card" && n != "Button" && n != "Option" && n != "Pause Button";
        }

        public static void UpscaleSaved(Transform root, ICollection<TMP_Text> skip)
        {
            if (!root)
            {
                return;
            }
            // Inactive children are included, so hidden panels are resized too.
            TextMeshProUGUI[] all = root.GetComponentsInChildren<TextMeshProUGUI>(true);
            for (int i = 0; i < all.Length; i++)
            {
                TextMeshProUGUI t = all[i];
                // Objects flagged DontSave are skipped, as are any labels in the skip collection.
                if (!t || (t.gameObject.hideFlags & HideFlags.DontSave) != 0)
                {
                    continue;
                }
                if (skip != null && skip.Contains(t))
                {
                    continue;
                }
                if (IsBody(t.transform.parent))
                {
                    t.fontSize = TextSize(t.fontSize);
                }
            }
        }

        public static void Polish(Transform root)
        {
            if (!root)
            {
                return;
            }
            TextMeshProUGUI[] all = root.GetComponentsInChildren<TextMeshProUGUI>(true);
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i])
                {
                    Rename(all[i]);
                }
                // Every label goes through Rename, but only wrapped body labels with tighter
                // spacing get the new line spacing.
                if (!all[i] || all[i].textWrappingMode == TextWrappingModes.NoWrap ||
                    all[i].lineSpacing >= BodyLineSpacing)
                {
                    continue;
                }
                if (IsBody(all[i].transform.parent))
                {
                    all[i].lineSpacing = BodyLineSpacing;
                }
            }
        }

        public static void PlacePanel(RectTransform panel, float x)
        {
            // Writes only when x actually differs, and keeps the current y.
            if (!panel || Mathf.Approximately(panel.anchoredPosition.x, x))
            {
                return;
            }
            panel.anchoredPosition = new Vector2(x, panel.anchoredPosition.y);
        }

        // Keep a lone caption (Tip/Hint) only as wide as the screen actually
        // left over between the docked information panels, whichever panel
        // the player opened. A too-narrow strip is left to its own (free-view)
        // placement.
        public static void KeepInFree(RectTransform rt, RectTransform area, float pad)
        {
            if (!rt || !rt.gameObject.activeInHierarchy || !FreeRect(area, out Rect free))
            {
                return;
            }
            area.GetWorldCorners(Corners);
            // Converts world distances back into the area's local units; the 0.0001 floor prevents
            // division by zero when the scale is zero. For example, with free.xMin = 300, the
            // area's left edge at 100 and a scale of 2, left = 100 + pad.
            float scale = Mathf.Max(0.0001f, area.lossyScale.x);
            // Room to give the sides: how far the free strip's bound sits
            // inside the area's own edges.
            float left = Mathf.Max(0f, (free.xMin - Corners[0].x) / scale) + pad;
            float right = Mathf.Max(0f, (Corners[2].x - free.xMax) / scale) + pad;
            // Nothing is written when the offsets already match.
            if (Mathf.Approximately(rt.offsetMin.x, left) && Mathf.Approximately(rt.offsetMax.x, -right))
            {
                return;
            }
            // Stretches the caption across the area's width and keeps its vertical anchors, so the
            // offsets alone set the inset on each side.
            rt.anchorMin = new Vector2(0f, rt.anchorMin.y);
            rt.anchorMax = new Vector2(1f, rt.anchorMax.y);
            rt.offsetMin = new Vector2(left, rt.offsetMin.y);
            rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
        }

        // The Tip and Hint caption rows are fitted into the free strip.
        public static void KeepCaptions(RectTransform area)
        {
            if (!area)
            {
                return;
            }
            // Tip gets a wider margin (24) than Hint (12), and a missing child is passed as null
            // and ignored.
            KeepInFree(area.Find("Tip") as RectTransform, area, 24f);
            KeepInFree(area.Find("Hint") as RectTransform, area, 12f);
        }

        // The screen the captions may use: between the docked input and
        // information panels' inner edges (world corners, so rects live in one
        // space). No useful strip -> false (free view).
        public static bool FreeRect(RectTransform area, out Rect free)
        {
            free = default;
            if (!area || !area.gameObject.activeInHierarchy)
            {
                return false;
            }
            area.GetWorldCorners(Corners);
            // The strip starts as the area's own extent and shrinks on a side only when that
            // side's panel is active.
            float left = Corners[0].x;
            float right = Corners[2].x;
            float bottom = Corners[0].y;
            float top = Corners[1].y;
            Transform parent = area.parent;
            if (parent)
            {
                // Panels are found by name as siblings of the area; the Input Panel's right edge
                // becomes the left bound, and the Information Panel's left edge becomes the right
                // bound.
                var info = parent.Find("Input Panel") as RectTransform;
                if (info != null && info.gameObject.activeInHierarchy)
                {
                    info.GetWorldCorners(Corners);
                    left = Corners[2].x;
                }
                info = parent.Find("Information Panel") as RectTransform;
                if (info != null && info.gameObject.activeInHierarchy)
                {
                    info.GetWorldCorners(Corners);
                    right = Corners[0].x;
                }
            }
            // A strip narrower than 10 world units is rejected, which includes the negative widths
            // produced when the panels overlap.
            if (right - left < 10f)
            {
                return false;
            }
            free = Rect.MinMaxRect(left, bottom, right, top);
            return true;
        }

        // Aim the camera's position composer at the centre of `area`'s free
        // strip (from FreeRect). No useful strip -> the shot stays free-view.
        // Writes only on a real change.
        public static void CenterOnArea(Component lab, RectTransform area)
        {
            if (!lab || !FreeRect(area, out Rect free))
            {
                return;
            }
            // The camera is reached through the CameraPanner on lab, and any missing link leaves
            // the composition unchanged.
            CameraPanner panner = lab.GetComponent<CameraPanner>();
            CinemachineCamera cam = panner ? panner.cam : null;
            if (!cam)
            {
                return;
            }
            CinemachinePositionComposer composer = cam.GetComponent<CinemachinePositionComposer>();
            if (!composer)
            {
                return;
            }
            float w = Screen.width;
            float h = Screen.height;
            if (w < 1f || h < 1f)
            {
                return;
            }
            // Screen coords are up-positive, the composer's are down-positive.
            var target = new Vector2(free.center.x / w - 0.5f, 0.5f - free.center.y / h);
            ScreenComposerSettings c = composer.Composition;
            // A squared distance below 1e-8 counts as no change, so nothing is written.
            if ((c.ScreenPosition - target).sqrMagnitude < 1e-8f)
            {
                return;
            }
            c.ScreenPosition = target;
            // The settings are edited on a local copy, so they must be assigned back as a whole
            // for the composer to see the change.
            composer.Composition = c;
        }
    }
}
