/*
 * Host for two lab scenes: the tabs show one scene and hide the other. The module keeps the
 * current language, the fonts and the string table that every scene reads through Loc. ToggleLang
 * flips between en and bn and has both scenes refresh their text. Enabling the module raises its
 * Cinemachine camera's priority. Disabling it lowers that priority, deactivates the camera and
 * returns the main camera to an orthographic view of revertOrthoSize.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.Cinemachine;

public class VanishingActModule : MonoBehaviour
{
    public string lang = "en";
    /// <summary>
    /// Keys are the language code, a colon and a key; Loc builds them the same way.
    /// </summary>
    public static readonly Dictionary<string, string> Strings = new Dictionary<string, string> {
        {"en:burnerOn","evb©vi Pvjy K‡iv"}, {"bn:burnerOn","বার্নার চালু করো"},
        {"en:burnerOff","evb©vi eÜ K‡iv"}, {"bn:burnerOff","বার্নার বন্ধ করো"},
        {"en:reset","Avevi"}, {"bn:reset","আবার"},
        {"en:noMelt","KwVb → M¨vm (Mj‡Q bv!)"}, {"bn:noMelt","কঠিন → গ্যাস (গলছে না!)"},
        {"en:deposit","VvÛv XvKbvq ùwUK Rg‡Q"}, {"bn:deposit","ঠান্ডা ঢাকনায় স্ফটিক জমছে"},
        {"en:temp","ZvcgvÎv"}, {"bn:temp","তাপমাত্রা"},
        {"en:heatBoth","`y‡UvB Mig K‡iv"}, {"bn:heatBoth","দুটোই গরম করো"},
        {"en:sampleA","Sample A"}, {"bn:sampleA","নমুনা A"},
        {"en:sampleB","Sample B"}, {"bn:sampleB","নমুনা B"},
        {"en:onset","Melting started at"}, {"bn:onset","গলা শুরু"},
        {"en:solid","solid"}, {"bn:solid","কঠিন"},
        {"en:melting","melting…"}, {"bn:melting","গলছে…"},
        {"en:melted","melted"}, {"bn:melted","গলে গেছে"},
        {"en:correct","\"mwVK n‡q‡Q wW‡UKwUf! †fRvj c`v_© memgq Mjbv¼ Kwg‡q †`q Ges Mjvi mgqmxgv evwo‡q †`q| †Lqvj K‡i †`‡Lv, weï× bgybvwU wVK 133 wWwMÖ‡Z †cŠuQv‡bvi mv‡_ mv‡_B nVvr M‡j †M‡Q| wKš‘ †fRvj bgybvwU 128 wWMÖx †_‡KB Mjv ïiæ K‡i‡Q|\""},
        {"bn:correct","সঠিক! ভেজাল গলনাঙ্ক কমায় ও সীমা বাড়ায়। বিশুদ্ধ নমুনা ১৩৩°C-তে হঠাৎ গলে।"},
        {"en:wrong","\"wVK nqwb wW‡UKwUf! Avevi †Lqvj K‡iv| weï× c`v_© memgq GKwU wbw`©ó ZvcgvÎvq nVvr M‡j hvq| †h bgybvwU Av‡M Mjv ïiæ K‡i‡Q Ges cy‡ivcywi Mj‡Z †ewk mgq wb‡q‡Q, †mwUB †fRvj!\""},
        {"bn:wrong","ঠিক হয়নি। শুরুর তাপমাত্রা ও সীমা দেখো: ভেজাল নমুনা আগে গলা শুরু করে এবং বেশি সময় নেয়।"}
    };

    [Header("--- Optional: Language ---")]
    public Font bengaliFont, defaultFont;

    [Header("--- Scene References ---")]
    public SublimationApparatus sublimationScene;
    public PurityTest purityScene;

    [Header("--- UI References ---")]
    public Button tabSublimation;
    public Button tabPurity;
    public Button btnToggleLang;

    [Header("--- Shared UI Colors ---")]
    public Color tabActiveColor = new Color(0.83f, 0.64f, 0.24f, 0.20f);
    public Color tabInactiveColor = new Color(0.08f, 0.11f, 0.17f, 0.96f);
    public Color textActiveColor = new Color(0.92f, 0.95f, 0.97f);
    public Color textInactiveColor = new Color(0.51f, 0.58f, 0.67f);

    [Header("--- Camera Revert Settings ---")]
    [Tooltip("When this module closes, what should the Orthographic Size of the Main Camera be reverted to? (Usually 4.5 to 6.5)")]
    public float revertOrthoSize = 4.9f;

    [Header("--- Cinemachine ---")]
    public CinemachineCamera moduleVirtualCamera;

    void OnEnable()
{
    if (moduleVirtualCamera != null)
    {
        moduleVirtualCamera.gameObject.SetActive(true);
        // Cinemachine follows the highest-priority active camera, so 100 here takes over and 10 in
        // OnDisable gives way.
        moduleVirtualCamera.Priority = 100;
    }
}

void OnDisable()
{
    if (moduleVirtualCamera != null)
    {
        moduleVirtualCamera.Priority = 10;
        moduleVirtualCamera.gameObject.SetActive(false);
    }

    // Camera.main is null when no camera is tagged MainCamera, so the revert is skipped then.
    Camera mainCam = Camera.main;
    if (mainCam != null)
    {
        mainCam.orthographic = true;
        mainCam.orthographicSize = revertOrthoSize;
    }
}

    void Start()
    {
        if (tabSublimation) tabSublimation.onClick.AddListener(() => SelectScene(true));
        if (tabPurity) tabPurity.onClick.AddListener(() => SelectScene(false));
        if (btnToggleLang) btnToggleLang.onClick.AddListener(ToggleLang);

        // Opens on the sublimation scene.
        SelectScene(true);
    }

    void SelectScene(bool isSublimation)
    {
        // Each call shows exactly one of the two scenes.
        if(sublimationScene) sublimationScene.SetVisible(isSublimation);
        if(purityScene) purityScene.SetVisible(!isSublimation);
        TintTab(tabSublimation, isSublimation);
        TintTab(tabPurity, !isSublimation);
    }

    void TintTab(Button b, bool active)
    {
        if (!b) return;
        b.GetComponent<Image>().color = active ? tabActiveColor : tabInactiveColor;
        var t = b.GetComponentInChildren<Text>();
        if (t) t.color = active ? textActiveColor : textInactiveColor;
    }

    void ToggleLang()
    {
        // Switching to bn requires bengaliFont; going back to en is always allowed.
        if (lang == "en" && bengaliFont == null) return;
        lang = lang == "en" ? "bn" : "en";
        // Both scenes get the new font even when hidden, so their text is already right when their
        // tab is opened.
        if (sublimationScene) sublimationScene.OnLangChange(lang, GetActiveFont());
        if (purityScene) purityScene.OnLangChange(lang, GetActiveFont());
    }

    public Font GetActiveFont() => (lang == "bn" && bengaliFont != null) ? bengaliFont : defaultFont;
    /// <summary>
    /// A missing key returns the key itself, so Loc("foo") gives "foo".
    /// </summary>
    public string Loc(string key) => Strings.TryGetValue(lang + ":" + key, out var v) ? v : key;
}
