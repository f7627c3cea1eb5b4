/*
 * Lets the learner build isotopes of a chosen element. The proton count is fixed per element, and
 * the neutron count is the main changing state. Element select buttons, neutron +/- buttons and
 * runtime-created preset buttons each change _curElementIndex or _curNeutrons and then call
 * Render. Render redraws the counts, mass number, notation, name, stability badge, explanation,
 * nucleus badges and shell ring. The isotope's identity comes from matching the current neutron
 * count against the element's preset list. OnEnable wires the listeners and selects the first
 * element, which rebuilds that element's preset buttons before the first render.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using Utilities.UI;

namespace DalnoTo
{
    /// <summary>
    /// মডিউল ৯ - স্টেশন ১ : বানাও আইসোটোপ (Isotope Builder)
    /// ====================================================
    /// উদ্দেশ্য:
    ///   নির্বাচিত মৌলের (যেমন হাইড্রোজেন / কার্বন) সাথে +/- বাটন দিয়ে
    ///   neutron যোগ/বিয়োগ করুন; proton-neutron nucleus, Mass Number (A),
    ///   আইসোটোপ নাম ও stability badge live update হয়।
    ///   পরিচিত আইসোটোপের প্রিসেট বাটন রানটাইমে তৈরি হয়।
    ///
    /// nucleus visual = RectTransform + UI Image badges (Canvas-এ)।
    /// </summary>
    public class Station1_BuildIsotope : MonoBehaviour
    {
        // -------------------- Inspector wiring --------------------

        [Serializable]
        public class IsotopePreset
        {
            [Tooltip("যেমন \"Protium\" / \"Carbon-12\"")]
            public string nameEn = "";
            /// <summary>
            /// Shown only when this preset matches, joined to nameEn with a middle dot.
            /// </summary>
            [Tooltip("যেমন \"প্রোটিয়াম\" / \"কার্বন-১২\"")]
            public string nameBn = "";
            /// <summary>
            /// Read only when this preset matches the current neutron count.
            /// </summary>
            [Tooltip("এই আইসোটোপ স্থিতিশীল কিনা")]
            public bool stable = true;
            /// <summary>
            /// Render picks the first preset whose neutronCount equals the current count, so within
            /// one element later presets with the same count are never matched.
            /// </summary>
            public int neutronCount;
        }

        [Serializable]
        public class ElementDef
        {
            [Tooltip("যেমন \"H\" / \"C\"")]
            public string symbol = "H";
            /// <summary>
            /// Render adds this to the neutron count to get A, and also uses it for the proton
            /// badge count and the shell ring size.
            /// </summary>
            [Tooltip("প্রোটন সংখ্যা — এই মৌলের জন্য ফিক্সড, কখনো বদলায় না")]
            public int protons = 1;
            [Tooltip("মৌলের বাংলা নাম, যেমন \"হাইড্রোজেন\"")]
            public string nameBn = "হাইড্রোজেন";
            /// <summary>
            /// When the element is selected, the first preset's neutron count becomes the starting
            /// count; with no presets the count starts at 0.
            /// </summary>
            [Tooltip("পরিচিত আইসোটোপ, ভর বাড়ার ক্রমে")]
            public List<IsotopePreset> presets = new List<IsotopePreset>();
            /// <summary>
            /// Optional; OnEnable binds it to this element's index, and SelectElement tints it.
            /// </summary>
            public Button selectButton;
        }

        [Header("মৌলের তালিকা (HTML ডেমো: Hydrogen, Carbon)")]
        [SerializeField] private List<ElementDef> elements = new List<ElementDef>();

        [Header("নিউট্রন +/- বাটন")]
        [SerializeField] private Button plusNeutronButton;
        [SerializeField] private Button minusNeutronButton;

        [Header("পরিচিত আইসোটোপ প্রিসেট বাটন (রানটাইমে তৈরি হয়)")]
        [SerializeField] private RectTransform presetButtonParent;
        [SerializeField] private Button presetButtonPrefab;

        [Header("নিউক্লিয়াস ভিজ্যুয়াল (UI badges, রানটাইমে জেনারেট হয়)")]
        [SerializeField] private RectTransform nucleusContainer;
        [SerializeField] private Image protonOrbPrefab;
        [SerializeField] private Image neutronOrbPrefab;
        [Tooltip("ইলেকট্রন শেল বৃত্ত — Z বাড়লে বড় হয় (ঐচ্ছিক)")]
        [SerializeField] private RectTransform electronShellRing;
        [Tooltip("নিউক্লিয়ন প্যাক করার সর্বোচ্চ ব্যাসার্ধ (px)")]
        [SerializeField] private float clusterRadiusMax = 50f;
        /// <summary>
        /// The ring diameter is shellBaseSize + protons × shellGrowthPerProton; for six protons
        /// with the defaults, 90 + 6 × 4 = 114.
        /// </summary>
        [SerializeField] private float shellBaseSize = 90f;
        [SerializeField] private float shellGrowthPerProton = 4f;

        [Header("রিডআউট (Z, N, A)")]
        [SerializeField] private TMP_Text protonCountText;
        [SerializeField] private TMP_Text neutronCountText;
        [SerializeField] private TMP_Text massNumberText;

        [Header("নোটেশন ব্যাজ  (ᴬ_Z Symbol)")]
        [SerializeField] private TMP_Text massSuperscriptText;  // ᴬ
        [SerializeField] private TMP_Text protonSubscriptText;  // _Z
        [SerializeField] private TMP_Text symbolText;
        [SerializeField] private TMP_Text isotopeNameText;

        [SerializeField] private TMP_Text stabilityBadgeText;
        [SerializeField] private Image stabilityBadgeBg;
        [SerializeField] private Color stableColor = new Color(0.25f, 0.8f, 0.4f);
        [SerializeField] private Color radioactiveColor = new Color(0.95f, 0.35f, 0.4f);

        [Header("ব্যাখ্যা (প্রতি আপডেটে বাংলায় নতুন করে লেখা হয়)")]
        [SerializeField] private TMP_Text explainText;

        /// <summary>
        /// Changed only by SelectElement after its range check, so Render can index elements with
        /// it safely.
        /// </summary>
        private int _curElementIndex;
        /// <summary>
        /// RemoveNeutron keeps this at 0 or above; AddNeutron has no upper bound.
        /// </summary>
        private int _curNeutrons;
        /// <summary>
        /// Badges created by BuildNucleus, all destroyed and recreated on every render.
        /// </summary>
        private readonly List<GameObject> _nucleons = new List<GameObject>();
        /// <summary>
        /// Buttons created for the current element's presets, destroyed when another element is
        /// selected.
        /// </summary>
        private readonly List<GameObject> _presetButtons = new List<GameObject>();

        // -------------------- Lifecycle --------------------

        private void OnEnable()
        {
            for (int i = 0; i < elements.Count; i++)
            {
                // Copying the loop variable gives each lambda its own index; capturing i would
                // make every button see the value i has after the loop.
                int idx = i;
                if (elements[i].selectButton != null)
                    elements[i].selectButton.onClick.AddListener(() => SelectElement(idx));
            }
            if (plusNeutronButton != null)
                plusNeutronButton.onClick.AddListener(AddNeutron);
            if (minusNeutronButton != null)
                minusNeutronButton.onClick.AddListener(RemoveNeutron);

            // Each enable re-selects the first element, which resets the neutron count and
            // rebuilds the presets and visuals.
            if (elements.Count > 0)
                SelectElement(0);
        }

        private void OnDisable()
        {
            foreach (var e in elements)
                if (e.selectButton != null) e.selectButton.onClick.RemoveAllListeners();
            if (plusNeutronButton != null) plusNeutronButton.onClick.RemoveListener(AddNeutron);
            if (minusNeutronButton != null) minusNeutronButton.onClick.RemoveListener(RemoveNeutron);
        }

        // -------------------- Actions --------------------

        /// <summary>একটি মৌল নির্বাচন করে; presets ও UI রিসেট হয়</summary>
        public void SelectElement(int index)
        {
            // An out-of-range index leaves the current element and count unchanged.
            if (index < 0 || index >= elements.Count) return;
            _curElementIndex = index;
            ElementDef def = elements[index];
            _curNeutrons = def.presets.Count > 0 ? def.presets[0].neutronCount : 0;
            for (int i = 0; i < elements.Count; i++)
                if (elements[i].selectButton != null)
                    TintButton(elements[i].selectButton, i == index);
            // Presets are rebuilt before Render so the preset buttons belong to the new element.
            RebuildPresetButtons(def);
            AudioManager.Pop();
            Render();
        }

        private void RebuildPresetButtons(ElementDef def)
        {
            // The null check skips entries that have already been destroyed.
            foreach (var go in _presetButtons) if (go != null) Destroy(go);
            _presetButtons.Clear();
            // Without a parent or prefab, the old buttons are still cleared but no new ones are
            // made.
            if (presetButtonParent == null || presetButtonPrefab == null) return;

            foreach (IsotopePreset p in def.presets)
            {
                Button b = Instantiate(presetButtonPrefab, presetButtonParent);
                TMP_Text label = b.GetComponentInChildren<TMP_Text>();
                if (label != null) label.text = p.nameEn;
                // A per-preset copy for the lambda, so each button sets its own neutron count.
                int neutrons = p.neutronCount;
                b.onClick.AddListener(() =>
                {
                    _curNeutrons = neutrons;
                    AudioManager.Pop();
                    Render();
                });
                _presetButtons.Add(b.gameObject);
            }
        }

        /// <summary>একটি নিউট্রন যোগ করে - ভরসংখ্যা A এক বাড়ে</summary>
        public void AddNeutron()
        {
            _curNeutrons++;
            AudioManager.Pop();
            Render();
        }

        /// <summary>একটি নিউট্রন সরায় - সর্বনিম্ন ০</summary>
        public void RemoveNeutron()
        {
            if (_curNeutrons > 0)
            {
                _curNeutrons--;
                AudioManager.Pop();
                Render();
            }
        }

        // -------------------- Render --------------------

        private void Render()
        {
            // With an empty list, the neutron buttons still change the count, but nothing is
            // drawn.
            if (elements.Count == 0) return;
            ElementDef def = elements[_curElementIndex];
            int protons = def.protons;
            int mass = protons + _curNeutrons;

            // A null result means the combination is not in the presets; for example, hydrogen
            // with 5 neutrons is labelled from symbol and mass as H-6.
            IsotopePreset match = def.presets.Find(p => p.neutronCount == _curNeutrons);

            // ---------- রিডআউট ও নোটেশন ----------
            if (protonCountText) protonCountText.text = protons.ToString();
            if (neutronCountText) neutronCountText.text = _curNeutrons.ToString();
            if (massNumberText) massNumberText.text = mass.ToString();
            if (massSuperscriptText) massSuperscriptText.text = mass.ToString();
            if (protonSubscriptText) protonSubscriptText.text = protons.ToString();
            if (symbolText) symbolText.text = def.symbol;
            if (isotopeNameText) isotopeNameText.text = match != null
                ? (match.nameEn + " · " + match.nameBn).Process()
                : (def.symbol + "-" + mass + " · কাল্পনিক আইসোটোপ").Process();

            bool known = match != null;
            // An unmatched combination counts as not stable, so the badge text has three cases but
            // the background only two, and unlisted isotopes share radioactiveColor.
            bool stable = known && match.stable;
            if (stabilityBadgeText) stabilityBadgeText.text = !known
                ? "Aw¯’wZkxj / weij"
                : (stable ? "w¯’wZkxj" : "†ZRw¯Œq");
            if (stabilityBadgeBg) stabilityBadgeBg.color = (known && stable) ? stableColor : radioactiveColor;

            // ---------- বাংলা ব্যাখ্যা (MultiLangText) ----------
            if (explainText)
            {
                // The fallback is symbol-mass, such as C-14 when carbon has 8 neutrons and no
                // preset matches.
                string cname = match != null ? match.nameEn : (def.symbol + "-" + mass);
                // The values are concatenated straight into the sentence; for Z = 6 and N = 8 it
                // reads A = 6 + 8 = 14.
                string tmpl =
                    "তুমি বানিয়েছ " + cname + " । " +
                    "প্রোটন " + protons + " - এটাই কখনো বদলায় না, তাই এটি সবসময় " + def.nameBn + "ই থাকে। " +
                    "নিউট্রন " + _curNeutrons + ", তাই ভরসংখ্যা A = " + protons + " + " + _curNeutrons + " = " + mass + "। " +
                    "নিউট্রন যোগ করলে মৌল বদলায় না, শুধু ভর বাড়ে - এটাই আইসোটোপ!";
                string normalized = tmpl
                    .Replace("[SHORT_NAME]", cname)
                    .Replace("[Z]", protons.ToString())
                    .Replace("[NAME_BN]", def.nameBn)
                    .Replace("[N]", _curNeutrons.ToString())
                    .Replace("[A]", mass.ToString());
                explainText.text = normalized.Process();
            }

            // ---------- নিউক্লিয়াস + electron shell ----------
            BuildNucleus(protons, _curNeutrons);
            if (electronShellRing != null)
            {
                // protons বাড়লে shell একটু বড় হয়
                float s = shellBaseSize + protons * shellGrowthPerProton;
                electronShellRing.sizeDelta = new Vector2(s, s);
            }
        }

        /// <summary>
        /// প্রোটন ও নিউট্রন badge-গুলো golden-angle spiral-এ সাজিয়ে nucleus তৈরি করে।
        /// আগে প্রোটন, তারপর নিউট্রন।
        /// </summary>
        private void BuildNucleus(int protons, int neutrons)
        {
            foreach (var go in _nucleons) if (go != null) Destroy(go);
            _nucleons.Clear();
            if (nucleusContainer == null) return;

            // idx carries on across both loops, so neutrons continue the spiral after the protons
            // instead of restarting at the centre.
            int idx = 0;
            for (int i = 0; i < protons; i++)
            {
                PlaceNucleon(protonOrbPrefab, idx);
                idx++;
            }
            for (int i = 0; i < neutrons; i++)
            {
                PlaceNucleon(neutronOrbPrefab, idx);
                idx++;
            }
        }

        private void PlaceNucleon(Image prefab, int index)
        {
            // A missing prefab skips only this badge; the caller still advances the index.
            if (prefab == null || nucleusContainer == null) return;
            Image o = Instantiate(prefab, nucleusContainer);
            // Golden-angle spiral: each nucleon turns 137.5° from the previous one, with radius 4
            // + 3 × index px up to the cap; index 2 sits at 275° and 10 px.
            float a = index * 137.5f * Mathf.Deg2Rad;
            float r = Mathf.Min(4f + index * 3f, clusterRadiusMax);
            o.rectTransform.anchoredPosition = new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            _nucleons.Add(o.gameObject);
        }

        private static void TintButton(Button b, bool primary)
        {
            // ColorBlock is a struct returned by a property, so it is copied, changed and assigned
            // back for the change to take effect.
            ColorBlock c = b.colors;
            // The selected element's button gets a blue normal colour, and the others go back to
            // white.
            c.normalColor = primary ? new Color(0.30f, 0.55f, 1f) : Color.white;
            b.colors = c;
        }
    }
}
