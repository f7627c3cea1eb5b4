/*
 * ScriptableObject asset holding the fonts, colours, type sizes and motion values that the
 * notebook views read. Colour defaults come from Hex, which parses HTML colour strings in the
 * field initializers. InkFor and SizeFor turn an entry style into a text colour and font size.
 */
using TMPro;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Notebook
{
    /// <summary>
    /// Single source of truth for the notebook's look: fonts, palette, type
    /// scale and motion timings.
    /// </summary>
    [CreateAssetMenu(menuName = "ChemSpeedrun/Notebook Theme", fileName = "ChemSpeedrunTheme")]
    public class NotebookTheme : ScriptableObject
    {
        [Header("Fonts")]
        [Tooltip("Bengali-capable TMP font asset (see Docs/02_Bangla_Text_Setup.md).")]
        public TMP_FontAsset banglaFont;
        [Tooltip("Latin/technical font for formulas, digits on device read-outs.")]
        public TMP_FontAsset technicalFont;

        [Header("Surfaces")]
        public Color benchBackground = Hex("#0A0D12");
        public Color panelFill = Hex("#11161D", 0.88f);
        public Color panelStroke = Hex("#1F2A36");
        public Color panelHeaderFill = Hex("#161D26", 0.94f);
        public Color gridLine = Hex("#1A2430");

        [Header("Ink")]
        public Color inkPrimary = Hex("#E9EFF5");
        public Color inkSecondary = Hex("#93A2B1");
        public Color inkMuted = Hex("#5E6F7E");
        public Color inkMath = Hex("#CFE9FF");

        [Header("Accents")]
        public Color accent = Hex("#35D0C8");
        public Color accentWarm = Hex("#F2A33C");
        public Color success = Hex("#57D785");
        public Color danger = Hex("#E5484D");
        /// <summary>
        /// Same hue as accent at alpha 0.18. BindText uses it as the background for Result entries.
        /// </summary>
        public Color highlight = Hex("#35D0C8", 0.18f);

        [Header("Type scale (px at 1080p reference)")]
        public float sizePhaseHeading = 30f;
        public float sizeObjective = 19f;
        public float sizeBody = 20f;
        public float sizeMath = 26f;
        public float sizeData = 20f;
        public float sizeReference = 15f;
        public float lineSpacing = 14f;

        [Header("Motion")]
        [Tooltip("Characters per second for the notebook typewriter reveal. 0 = instant.")]
        public float typeSpeed = 90f;
        public float entryFadeDuration = 0.22f;
        public float readoutLerpSpeed = 6f;

        /// <summary>
        /// Only the listed styles have their own colour. Data, Divider and any other style fall
        /// back to inkPrimary.
        /// </summary>
        public Color InkFor(EntryStyle style)
        {
            switch (style)
            {
                case EntryStyle.PhaseHeading: return accent;
                case EntryStyle.Objective: return inkSecondary;
                case EntryStyle.Math: return inkMath;
                case EntryStyle.Result: return inkPrimary;
                case EntryStyle.Conclusion: return success;
                case EntryStyle.Reference: return inkMuted;
                default: return inkPrimary;
            }
        }

        /// <summary>
        /// Result, Conclusion, Divider and unlisted styles all use sizeBody.
        /// </summary>
        public float SizeFor(EntryStyle style)
        {
            switch (style)
            {
                case EntryStyle.PhaseHeading: return sizePhaseHeading;
                case EntryStyle.Objective: return sizeObjective;
                case EntryStyle.Math: return sizeMath;
                case EntryStyle.Data: return sizeData;
                case EntryStyle.Reference: return sizeReference;
                default: return sizeBody;
            }
        }

        /// <summary>
        /// If parsing fails the colour is magenta. The alpha argument always overwrites the parsed
        /// alpha, so Hex("#35D0C8", 0.18f) has alpha 0.18.
        /// </summary>
        private static Color Hex(string hex, float alpha = 1f)
        {
            Color c;
            if (!ColorUtility.TryParseHtmlString(hex, out c)) c = Color.magenta;
            c.a = alpha;
            return c;
        }
    }
}
