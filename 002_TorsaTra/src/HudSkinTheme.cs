/*
 * Holds every tunable value of the tool head's look in one ScriptableObject asset: subject scene
 * matches, sizes, fonts, label texts, colours, motion distances and names of old visuals to hide.
 * Apart from the Hex helper, which the colour initialisers call to turn "#RRGGBB" strings into
 * opaque Colors, the class has no behaviour. The values written here are only the defaults of a
 * newly created asset. Once Unity has serialized an asset, its stored values win, so editing a
 * default here leaves existing assets unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// The whole tool head as data: one asset per subject, so the
/// creators retune the look without a code change.
[CreateAssetMenu(fileName = "HudSkinTheme", menuName = "WellaLio/HUD Skin Theme")]
public class HudSkinTheme : ScriptableObject
{
    [Header("Subject")]
    [Tooltip("Scenes whose name starts with or contains one of these use this theme, " +
             "e.g. SSC_PHY, HSC_PHY, BIO, CHE, MATH. Empty = default theme.")]
    public List<string> sceneMatches = new List<string>();

    /// <summary>
    /// Serialized with the asset but hidden from the Inspector, so it can only be changed through
    /// code or the stored asset data.
    /// </summary>
    [HideInInspector] public List<Sprite> sprites = new List<Sprite>();

    [Header("Switch")]
    public bool skinEnabled = true;
    /// <summary>
    /// Range only shapes the Inspector slider; a value set from script or already stored in the
    /// asset is not clamped by this class.
    /// </summary>
    [Range(0.5f, 2f)] public float scale = 1.0f;

    [Header("Fonts (empty = taken from the old HUD)")]
    public TMPro.TMP_FontAsset banglaFont;
    public TMPro.TMP_FontAsset latinFont;
    [Range(0.6f, 2.5f)]
    public float banglaTextScale = 1.4f;

    [Header("Sizes (design px, reference 1440x860)")]
    public float keyWidth = 72f;
    public float keyHeight = 56f;
    public float pillHeight = 44f;
    public float capsulePad = 7f;
    public float iconSize = 22f;
    public float toolCaptionSize = 12f;
    public float pillCaptionSize = 15f;
    public float iconLabelGap = 4f;
    public float keySpacing = 6f;
    public float logoSize = 38f;
    public float brandSize = 22f;
    public float subtitleSize = 13f;
    [Range(0.5f, 1.2f)] public float soundPanelScale = 0.82f;
    public Vector2 headerOffset = new Vector2(24f, 14f);
    public Vector2 toolbarOffset = new Vector2(24f, 14f);
    public Vector2 bottomOffset = new Vector2(24f, 24f);
    /// <summary>
    /// Min only stops Inspector edits below 120; a smaller stored value is not raised here.
    /// </summary>
    [Min(120f), Tooltip("Bottom tab bar: width of the tab window with no arrow open. " +
                        "The arrows open the capsule beyond it. Applied by the next bake.")]
    public float bottomBarWidth = 760f;
    /// <summary>
    /// By the tooltip's rule and the default capsulePad, the capsule comes to 48 + 2 × 7 = 62
    /// design px tall.
    /// </summary>
    [Min(24f), Tooltip("Bottom tab bar: tab height. The capsule is this plus the " +
                       "capsule padding on each side. Applied by the next bake.")]
    public float bottomBarHeight = 48f;

    [Header("Texts")]
    public string backText = "ফিরে যান";
    public string brandText = "WELLALIO";
    public string logoText = "MS";
    public string textbookText = "পাঠ্যবই";
    public string drawText = "আঁকা";
    public string soundText = "শব্দ";
    public string labelText = "লেবেল";
    public string settingsText = "সেটিংস";
    public string feedbackText = "মতামত";
    public string keyboardText = "কিবোর্ড";
    public string languageText = "ভাষা";
    public string handnoteText = "হ্যান্ড নোট";
    public string mcqText = "এমসিকিউ";
    public float bottomKeyWidth = 84f;
    /// <summary>
    /// The default holds five entries, but an asset may store a different count.
    /// </summary>
    public string[] qualityLabels = { "খুব কম", "কম", "মাঝারি", "ভালো", "সর্বোচ্চ" };

    [Header("Capsule")]
    public Color capsuleTop = Hex("#2B5A80");
    public Color capsuleMid = Hex("#1A3B5A");
    public Color capsuleBottom = Hex("#132E48");
    public Color capsuleBorder = Hex("#5A90B6");
    public Color capsuleDrop = Hex("#0B2034");
    /// <summary>
    /// The shadow, glow, divider and well colours are built from floats because they need their own
    /// alpha, and Hex always returns a fully opaque colour.
    /// </summary>
    public Color capsuleShadow = new Color(0, 0, 0, 0.5f);

    [Header("Key")]
    public Color keyTop = Hex("#14566A");
    public Color keyMid = Hex("#0C3A49");
    public Color keyBottom = Hex("#0A3240");
    public Color keyBorder = Hex("#2D7A89");
    public Color keyDrop = Hex("#06222C");
    public Color keyShadow = new Color(0, 0, 0, 0.35f);
    public Color keyInk = Hex("#E3F3F5");
    public Color mutedInk = Hex("#93B4BD");

    [Header("Key Hover")]
    public Color hoverTop = Hex("#186579");
    public Color hoverMid = Hex("#0F4455");
    public Color hoverBottom = Hex("#0C3A49");

    [Header("Key On")]
    public Color onTop = Hex("#3FD6DC");
    public Color onMid = Hex("#16A6AF");
    public Color onBottom = Hex("#0B7D86");
    public Color onBorder = Hex("#7FF0F2");
    public Color onDrop = Hex("#05555C");
    public Color onGlow = new Color(0.2470588f, 0.8392157f, 0.8627451f, 0.28f);
    [Range(4f, 24f)] public float onGlowBlur = 12f;
    public Color onInk = Color.white;

    [Header("Logo")]
    public Color logoLight = Hex("#7FF0F2");
    public Color logoMid = Hex("#16A6AF");
    public Color logoDark = Hex("#085E66");
    public Color logoBorder = Hex("#9FF6F6");
    public Color logoDrop = Hex("#05454B");
    public Color logoInk = Color.white;

    [Header("Header Text")]
    public Color brandColor = Hex("#6FF0D6");
    public Color brandShadow = Hex("#0A4A4C");
    public Color subtitleColor = Hex("#BCD6E0");

    [Header("Panels (sound, settings)")]
    public Color offKeyMid = Hex("#173444");
    public Color panelTitleColor = Hex("#EAF7F9");
    public Color panelLabelColor = Hex("#D9EEF1");
    public Color panelLabelOffColor = Hex("#A9C3CC");
    public Color offTagColor = Hex("#FF9D75");
    public Color valueOffColor = Hex("#8FA9B3");
    public Color sliderTrackColor = Hex("#061C26");
    public Color fillTop = Hex("#5FE6EA");
    public Color fillMid = Hex("#16A6AF");
    public Color fillBottom = Hex("#0B7D86");
    public Color fillOffTop = Hex("#9FB6C0");
    public Color fillOffMid = Hex("#86A0AB");
    public Color fillOffBottom = Hex("#6C8895");
    public Color thumbLight = Hex("#BFF8F8");
    public Color thumbMid = Hex("#2CC4CC");
    public Color thumbDark = Hex("#0A6F77");
    public Color thumbBorder = Hex("#C9FBFB");
    public Color thumbOffLight = Hex("#D5E3E8");
    public Color thumbOffMid = Hex("#7F9AA6");
    public Color thumbOffDark = Hex("#4B6470");
    public Color offKeyTop = Hex("#24485E");
    public Color offKeyBottom = Hex("#132C3A");
    public Color offKeyBorder = Hex("#3B6475");
    public Color wellColor = new Color(0.01960784f, 0.09411765f, 0.1490196f, 0.55f);

    [Header("Drawing")]
    public Color warnInk = Hex("#FFB79A");
    public Color openBorder = Hex("#7FF0F2");
    /// <summary>
    /// Eight defaults, but like every array here an asset may hold any count.
    /// </summary>
    public Color[] drawColors = {
        Hex("#2EE89A"), Hex("#3FD6DC"), Hex("#4DA3FF"), Hex("#C084FC"),
        Hex("#FFD23F"), Hex("#FF9F43"), Hex("#FF5C6C"), Hex("#E9F1F4"),
    };
    public string penText = "কলম";
    public string colorText = "রং";
    public string sizeText = "পুরুত্ব";
    public string eraserText = "রাবার";
    public string clearText = "সব মুছুন";
    public string closeText = "বন্ধ";
    public string pickColorText = "রং বাছুন";

    [Header("Divider")]
    public Color dividerDark = new Color(0, 0, 0, 0.35f);
    public Color dividerLight = new Color(1, 1, 1, 0.18f);

    [Header("Motion")]
    public float hoverLift = 1f;
    public float pressDrop = 2f;

    [Header("Old visuals to hide")]
    public List<string> hideNames = new List<string> {
        "Image_glow Background", "Image_border (1)",
    };

    /// <summary>
    /// Reads two hex digits each for red, green and blue and divides each by 255, with alpha fixed
    /// at 1. For example, "#FF8000" gives 255/255 = 1, 128/255 ≈ 0.502 and 0. Digits after the
    /// sixth are ignored, so an alpha pair has no effect.
    /// </summary>
    public static Color Hex(string hex)
    {
        // TrimStart strips every leading '#'. Fewer than six digits left makes Substring throw
        // ArgumentOutOfRangeException, and a non-hex pair makes Convert.ToInt32 throw
        // FormatException. Because field initialisers call this, a bad default string fails when
        // the asset object is created.
        string h = hex.TrimStart('#');
        int r = Convert.ToInt32(h.Substring(0, 2), 16);
        int g = Convert.ToInt32(h.Substring(2, 2), 16);
        int b = Convert.ToInt32(h.Substring(4, 2), 16);
        return new Color(r / 255f, g / 255f, b / 255f, 1f);
    }
}
