/*
 * Drives a two-view 3D lesson. It wires the inspector buttons, fills their labels from a keyed
 * text table, and switches between the effusion balloon scene and the diffusion-versus-effusion
 * comparison scene. Start wires the UI first, then subscribes to the effusion scene's
 * light-gas-emptied event to show the verdict, then opens the effusion view. SelectScene is the
 * one switch between views: it records the current view in _scene, hides the verdict, activates
 * one scene and its panel, and resets that scene. Update reads _scene each frame, so the
 * remaining-particle text refreshes only while the effusion view is showing.
 */
using System.Collections.Generic;
using Utilities.TextRenderSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// 3D ব্যাপন ও নিঃসরণ মডিউল।
    ///
    /// দুটি 3D দৃশ্য অদলবদল করে:
    ///   Effusion ▸ বেলুন দৃশ্য — দুটো বেলুন ফুটো করা, reset, বিজয় ব্যানার
    ///   Compare  ▸ ব্যাপন বনাম নিঃসরণ — স্প্রে বোতাম ধরে রাখলে নিঃসরণ
    ///
    /// UI হ্যান্ডলিং: inspector-এ দেওয়া বোতামগুলোর `onClick` এখানে যুক্ত করা হয়।
    /// </summary>
    public class ParticleRaceModule3D : MonoBehaviour
    {
        /// <summary>
        /// The two views. _scene holds the active one, and both Update and SelectScene read it.
        /// </summary>
        enum Scene { Effusion, Compare }

        // ── দৃশ্য উপাদান ──────────────────────────────────────────────────────────────────
        [Header("--- 3D দৃশ্য (Scene Controllers) ---")]
        [SerializeField] private EffusionRace3D effusionScene;
        [SerializeField] private DiffusionCompareScene3D compareScene;

        #region UI Referencing
        [Header("--- UI: Panels ---")]
        public GameObject panelEff;
        public GameObject panelCmp;
        public GameObject verdictBox;

        [Header("--- UI: Navigation Tabs ---")]
        public Button tabEffBtn;
        public Button tabCmpBtn;

        [Header("--- UI: Effusion Controls ---")]
        public Button btnPierceBoth;
        public Button btnResetEff;
        public TMP_Text effLeftTxt;

        [Header("--- UI: Compare Controls ---")]
        public Button btnPressSpray;

        [Header("--- UI: Verdict ---")]
        public TMP_Text verdictTxt;

        [Header("--- UI: Concept + Legend Text ---")]
        public TMP_Text txtEffConcept;
        public TMP_Text txtCmpConcept;
        public TMP_Text txtLeftLabel;
        [Tooltip("ঐচ্ছিক — 'হালকা গ্যাস' লিজেন্ড লেবেল")]
        public TMP_Text legendLightTxt;
        [Tooltip("ঐচ্ছিক — 'ভারী গ্যাস' লিজেন্ড লেবেল")]
        public TMP_Text legendHeavyTxt;
        [Tooltip("ঐচ্ছিক — স্থির 4.7:1 নিঃসরণ-হার লেবেল")]
        public TMP_Text ratioTxt;
        #endregion

        // ── লেখার অভিধান (MultiLangText ▸ TextRenderSystem দিয়ে প্রক্রিয়া করা হয়) ──
        static readonly Dictionary<string, string> Copy = new Dictionary<string, string>
        {
            { "t2", "নিঃসরণ" },
            { "t3", "ব্যাপন বনাম নিঃসরণ" },
            { "effConcept", "নিঃসরণ = ছোট ছিদ্র দিয়ে গ্যাসের পালানো। হালকা গ্যাস দ্রুত পালায়। বেলুনে ক্লিক করে ফুটো করো।" },
            { "cmpConcept", "ব্যাপন: চাপ ছাড়াই অণু নিজে থেকে চারদিকে ছড়ায় (পারফিউম)। নিঃসরণ: চাপের ফলে সরু ছিদ্র দিয়ে অণু জেটের মতো ছোটে (স্প্রে)।" },
            { "reset", "আবার শুরু" },
            { "pierceBoth", "দুটোই ফুটো করো" },
            { "pressSpray", "স্প্রে চাপো (ধরে রাখো)" },
            { "sLeft", "অবশিষ্ট অণু" },
            { "lightLegend", "হালকা গ্যাস" },
            { "heavyLegend", "ভারী গ্যাস" },
            { "ratio", "নিঃসরণ হার (হালকা:ভারী)  ৪.৭ : ১" },
            { "effWinL", "ম্যাজিক! হালকা গ্যাস জিতেছে! হালকা গ্যাস (H₂) ভারী গ্যাসের (CO₂) চেয়ে দ্রুত বেলুন খালি করে ফেলেছে! বিজ্ঞানী গ্রাহামের সূত্র অনুযায়ী: গ্যাসের নিঃসরণের হার তার ভরের বর্গমূলের ব্যস্তানুপাতিক (r ∝ 1/√M)। অর্থাৎ, CO₂ এর ভর H₂ এর চেয়ে ২২ গুণ বেশি হলেও, H₂ এর নিঃসরণ বেগ CO₂ এর চেয়ে প্রায় √22 ≈ 4.7 গুণ বেশি!" }
        };

        /// <summary>
        /// Starts as Effusion to match the view that Start opens.
        /// </summary>
        Scene _scene = Scene.Effusion;

        /// <summary>
        /// SetupUI runs before SelectScene, so the verdict box is already hidden and the labels are
        /// set when the first scene is reset. Without an assigned effusion scene the subscription
        /// is skipped, and the verdict can then never appear.
        /// </summary>
        void Start()
        {
            SetupUI();
            if (effusionScene != null) effusionScene.OnLightEmptiedFirst += ShowEffVerdict;
            SelectScene(Scene.Effusion);
        }

        void Update()
        {
            // নিঃসরণ দৃশ্যে অবশিষ্ট অণুর সংখ্যা প্রতি ফ্রেমে দেখানো হয়।
            if (_scene == Scene.Effusion && effLeftTxt != null && effusionScene != null)
                effLeftTxt.text = effusionScene.RemainingStatsText();
        }

        // ────────────────────────────────────────────────────────────────────────────────
        // Setup — inspector-এ দেওয়া বোতামগুলোতে onClick lambda যুক্ত করা।
        // ────────────────────────────────────────────────────────────────────────────────
        void SetupUI()
        {
            // Each lambda captures a fixed Scene value. Pressing the tab of the view already
            // showing still resets that scene.
            if (tabEffBtn) tabEffBtn.onClick.AddListener(() => SelectScene(Scene.Effusion));
            if (tabCmpBtn) tabCmpBtn.onClick.AddListener(() => SelectScene(Scene.Compare));

            if (btnPierceBoth) btnPierceBoth.onClick.AddListener(() => effusionScene?.PierceBoth());
            // Reset also hides the verdict. ShowEffVerdict only writes and shows the box while it
            // is inactive, so it must be hidden before the next race.
            if (btnResetEff) btnResetEff.onClick.AddListener(() => { effusionScene?.ResetRace(); HideVerdict(); });

            // ধরে-রাখা বোতাম — চাপলে স্প্রে শুরু, ছাড়লে বন্ধ।
            if (btnPressSpray)
            {
                // Reuses an existing HoldButton on the button object or adds one. Its onDown and
                // onUp callbacks start and stop spraying for as long as the press lasts.
                var hb = btnPressSpray.gameObject.GetComponent<HoldButton>();
                if (hb == null) hb = btnPressSpray.gameObject.AddComponent<HoldButton>();
                hb.onDown = () => compareScene?.BeginSpray();
                hb.onUp = () => compareScene?.EndSpray();
            }

            // Hidden at setup, so the verdict only appears once the effusion event fires.
            if (verdictBox) verdictBox.SetActive(false);

            // লেখাগুলোতে অভিধানের মান বসানো
            SetText(tabEffBtn ? tabEffBtn.GetComponentInChildren<TMP_Text>() : null, "t2");
            // Each button label is taken as the first TMP_Text child of that button. A missing
            // button passes null, which SetText ignores.
            SetText(tabCmpBtn ? tabCmpBtn.GetComponentInChildren<TMP_Text>() : null, "t3");
            SetText(btnPierceBoth ? btnPierceBoth.GetComponentInChildren<TMP_Text>() : null, "pierceBoth");
            SetText(btnResetEff ? btnResetEff.GetComponentInChildren<TMP_Text>() : null, "reset");
            SetText(btnPressSpray ? btnPressSpray.GetComponentInChildren<TMP_Text>() : null, "pressSpray");
            SetText(txtEffConcept, "effConcept");
            SetText(txtCmpConcept, "cmpConcept");
            SetText(txtLeftLabel, "sLeft");
            SetText(legendLightTxt, "lightLegend");
            SetText(legendHeavyTxt, "heavyLegend");
            SetText(ratioTxt, "ratio");
        }

        /// <summary>
        /// Writes the processed text for key into t. A null target is skipped, so optional labels
        /// such as the legend and ratio fields can be left empty.
        /// </summary>
        static void SetText(TMP_Text t, string key)
        {
            if (t == null) return;
            t.text = T(key);
        }

        /// <summary>
        /// The two scenes and the two panels are both set from isEff, so only one of each assigned
        /// pair stays active. The newly shown scene is reset, so every visit starts fresh.
        /// </summary>
        void SelectScene(Scene s)
        {
            _scene = s;
            HideVerdict();

            bool isEff = (s == Scene.Effusion);
            if (effusionScene != null) effusionScene.gameObject.SetActive(isEff);
            if (compareScene != null) compareScene.gameObject.SetActive(!isEff);
            if (panelEff != null) panelEff.SetActive(isEff);
            if (panelCmp != null) panelCmp.SetActive(!isEff);

            if (isEff) effusionScene?.ResetRace();
            else compareScene?.ResetScene();
        }

        /// <summary>
        /// Gives an active tab a translucent highlight and a bright label, and an inactive tab an
        /// opaque dark background with a muted label. A part is skipped when the button lacks an
        /// Image or a text child.
        /// </summary>
        void TintTab(Button b, bool active)
        {
            if (!b) return;
            var img = b.GetComponent<Image>();
            if (img) img.color = active
                ? new Color(0.83f, 0.64f, 0.24f, 0.28f)
                : new Color(20f / 255f, 28f / 255f, 43f / 255f);
            var txt = b.GetComponentInChildren<TMP_Text>();
            if (txt) txt.color = active
                ? new Color(234f / 255f, 241f / 255f, 248f / 255f)
                : new Color(130f / 255f, 148f / 255f, 171f / 255f);
        }

        /// <summary>
        /// The activeSelf check means repeated events while the box is open neither rewrite the
        /// text nor show it again.
        /// </summary>
        void ShowEffVerdict()
        {
            if (verdictBox != null && !verdictBox.activeSelf)
            {
                verdictBox.SetActive(true);
                if (verdictTxt != null) verdictTxt.text = T("effWinL");
            }
        }

        void HideVerdict()
        {
            if (verdictBox != null) verdictBox.SetActive(false);
        }

        /// <summary>
        /// Looks up key in Copy and falls back to the key itself when it is missing, so a wrong key
        /// shows as raw text instead of failing. In both cases the string goes through
        /// MultiLangText.Process.
        /// </summary>
        static string T(string key) => MultiLangText.Process(Copy.TryGetValue(key, out var s) ? s : key);
    }
}
