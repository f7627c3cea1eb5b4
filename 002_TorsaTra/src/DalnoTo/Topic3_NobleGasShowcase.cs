/*
 * Builds a chosen noble gas as a nucleus, tilted orbit rings and orbiting electrons centred on
 * this transform. It also builds a smaller intruder atom under Intruder Root. On request it moves
 * the intruder toward the gas, stages an impact with flash, ring pulse, scale punch and text, and
 * sends it back. Awake builds the intruder once, and OnEnable wires the buttons and loads the
 * first gas. LoadGas is the single path for switching gases: it rebuilds the atom, refreshes the
 * labels and reports mastery. Transient effects share one list that OnDisable destroys, and the
 * stored coroutine handle allows only one bond attempt at a time.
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
    /// "Topic 3: Noble Gases". Cycle the noble gases (He, Ne, Ar), each
    /// built with its filled shells, and try to bond anyway ("Try to bond").
    /// A small intruder atom approaches, hits the outermost shell and is
    /// bounced back, because there is nothing to share.
    ///
    /// Three tap targets: ◀ prev / next ▶ / Try to bond.
    /// </summary>
    public class Topic3_NobleGasShowcase : MonoBehaviour
    {
        /// <summary>
        /// UI buttons for cycling between the gases.
        /// </summary>
        [SerializeField] private Button nextButton;
        [SerializeField] private Button prevButton;

        [Header("Atom3DKit — গঠন উপাদান")]
        [SerializeField] private NucleusBuilder3D nucleus;
        /// <summary>
        /// Shared by the noble gas and the intruder; when null, the shell loops break at once, so
        /// only the nuclei are built.
        /// </summary>
        [SerializeField] private OrbitPath3D orbitPathPrefab;
        /// <summary>
        /// Each instance is expected to carry ElectronOrbiter3D; an instance lacking it stays
        /// parented to its ring but is never initialised.
        /// </summary>
        [SerializeField] private GameObject electronPrefab;
        /// <summary>
        /// Passed to ShellLayout3D.TiltFor with the shell index for both atoms, so shell i of the
        /// gas and shell i of the intruder get the same tilt.
        /// </summary>
        [SerializeField] private Vector3[] shellTiltOverrides;

        [Header("'ইন্ট্রুডার' — বন্ড করার চেষ্টা করা একটা আসল, ছোট পরমাণু (এই স্ক্রিপ্টই বানায়, Topic1-এর মতোই Atom3DKit দিয়ে)")]
        [Tooltip("যেটা নড়াচড়া করে — এর নিচে script নিজেই Nucleus + shell + electron(s) বানায় Awake()-এ। এই GameObject-টা অবশ্যই এই স্ক্রিপ্টের নিজের GameObject-এর CHILD হতে হবে (local space-এ পজিশন হিসাব হয়)")]
        [SerializeField] private Transform intruderRoot;
        [Tooltip("Intruder Root-এর নিজস্ব child NucleusBuilder3D, local (0,0,0)-এ — ঠিক উপরের 'Nucleus' ফিল্ডের মতোই, শুধু আলাদা GameObject")]
        [SerializeField] private NucleusBuilder3D intruderNucleus;
        [Tooltip("ডিফল্ট = হাইড্রোজেন (Z=1, ১টা ইলেকট্রন) — সবচেয়ে পরিষ্কার 'বন্ধনের জন্য উদগ্রীব' পরমাণু, ডুয়েট পূরণ করতে আরও ঠিক ১টা ইলেকট্রন দরকার। চাইলে অন্য মৌলও বসাতে পারো")]
        [SerializeField] private int intruderProtons = 1;
        [SerializeField] private int intruderNeutrons;
        [Tooltip("ঐচ্ছিক — script একবার সেট করে দেয়: 'H (হাইড্রোজেন) — ১/২ ইলেকট্রন' এই ধরনের লেবেল")]
        [SerializeField] private TMP_Text intruderLabelText;
        /// <summary>
        /// Shell i is drawn at intruderShellRadius + i * intruderShellSpacing in Intruder Root's
        /// local space and then shrunk by intruderVisualScale, so with defaults shell 0 is 0.55
        /// locally and 0.275 in the parent's space.
        /// </summary>
        [SerializeField] private float intruderShellRadius = 0.55f;
        [SerializeField] private float intruderShellSpacing = 0.35f;
        [SerializeField] private float intruderOrbitWidth = 0.02f;
        [SerializeField] private float intruderElectronSpeed = 90f;
        [Tooltip("নোবেল গ্যাসের সবুজ 'stable' রঙের থেকে আলাদা, উষ্ণ 'দরকার আছে' রঙ")]
        [SerializeField] private Color intruderShellColor = new Color(1f, 0.7f, 0.35f, 0.85f);
        [SerializeField] private Color intruderElectronColor = new Color(1f, 0.8f, 0.5f);
        [Tooltip("পুরো ইন্ট্রুডার পরমাণুটা ছোট করে দেখানো হয় (নোবেল গ্যাসের চেয়ে ছোট 'অতিথি' মনে হওয়ার জন্য) — এটাই punch-scale animation-এর base scale ও হয়ে যায়")]
        [SerializeField] private float intruderVisualScale = 0.5f;
        /// <summary>
        /// Only its direction sets the approach axis, because the closest point is this vector
        /// normalized times intruderApproachDistance: (4.5, 0, 0) yields (1.6, 0, 0). A zero offset
        /// normalizes to zero, which puts the closest point at the gas's centre.
        /// </summary>
        [SerializeField] private Vector3 intruderRestLocalOffset = new Vector3(4.5f, 0f, 0f);
        [SerializeField] private float intruderApproachDistance = 1.6f;
        [Tooltip("যতই কম সেট করো না কেন, ন্যূনতম ০.৩৫ সেকেন্ড রাখা হবে — যাতে ভুলবশত ০ দিলে সংঘর্ষটা তাৎক্ষণিক/অদৃশ্য না হয়ে যায়")]
        [SerializeField] private float approachSeconds = 0.9f;
        /// <summary>
        /// Floored at 0.35 s in the same way as approachSeconds; the return leg is linear and does
        /// not use approachCurve.
        /// </summary>
        [SerializeField] private float bounceBackSeconds = 0.6f;
        /// <summary>
        /// Sampled with normalized time 0..1 on the approach leg only; Vector3.Lerp clamps its
        /// factor, so curve values outside 0..1 are flattened.
        /// </summary>
        [SerializeField] private AnimationCurve approachCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        [SerializeField] private Color impactFlashColor = new Color(1f, 0.55f, 0.35f);
        [Tooltip("সংঘর্ষের মুহূর্তে ইন্ট্রুডারের একটা ছোট্ট 'বিং!' স্কেল-পাঞ্চ — যেন দেয়ালে ধাক্কা খেল এমন লাগে")]
        [SerializeField] private float intruderPunchScale = 1.35f;
        [Tooltip("সংঘর্ষের পর, ফিরে যাওয়ার আগে এতক্ষণ থেমে থাকবে — নইলে বাউন্সটা তাৎক্ষণিক রিভার্সের মতো লাগে, ধাক্কার মতো লাগে না")]
        [SerializeField] private float holdAtClosestSeconds = 0.18f;
        [SerializeField, TextArea] private string approachingNarration = "কাছাকাছি আসছে...";
        [SerializeField, TextArea] private string leavingNarration = "ফিরে যাচ্ছে — জায়গা নেই!";
        [SerializeField] private Button tryBondButton;
        [Header("সংঘর্ষের মুহূর্ত — স্পষ্ট, চোখে-পড়ার-মতো প্রত্যাখ্যান")]
        [Tooltip("PhotonFlash3D prefab — Rutherford-এর Impact Flash Prefab-এর মতোই, কিন্তু এখানে ছোট/স্থানীয় রাখাই ভালো (বড়/স্ক্রিন-জোড়া ঝলক নয়) — Growth To ~1.1-1.2, Life Seconds ~0.4-0.5 রাখার পরামর্শ, দেখো SETUP_GUIDE.md")]
        [SerializeField] private PhotonFlash3D impactFlashPrefab;

        [Header("'বাধার দেয়াল' পালস — সবচেয়ে বাইরের শেলটাই যে আসল বাধা, সেটা স্পষ্ট করার জন্য")]
        [Tooltip("OrbitPath3D prefab — Orbit Path Prefab-এর সাথে একই অ্যাসেট বসানো যায়। সংঘর্ষের মুহূর্তে সবচেয়ে বাইরের শেলের ব্যাসার্ধ বরাবর একটা রিং দ্রুত বড় হয়ে মিলিয়ে যায়, যেন বোঝা যায় ইলেকট্রনে-ভরা শেলটাই দেয়াল")]
        [SerializeField] private OrbitPath3D barrierPulsePrefab;
        [SerializeField] private Color barrierPulseColor = new Color(1f, 0.55f, 0.35f, 0.9f);
        [SerializeField] private float barrierPulseWidth = 0.05f;
        [SerializeField] private float barrierPulseSeconds = 0.35f;
        /// <summary>
        /// Multiplier on the outer radius reached at the end of the pulse: with a radius of 2.8 and
        /// a growth of 1.15, the ring ends at 3.22 while its width scale drops from 1 to 0.
        /// </summary>
        [SerializeField] private float barrierPulseGrowth = 1.15f;

        [Header("UI লেবেল")]
        [SerializeField] private TMP_Text elementNameText;
        [SerializeField] private TMP_Text vipBadgeText;
        [SerializeField] private TMP_Text narrationText;
        [SerializeField] private TMP_Text bounceResultText;
        [Header("ভূমিকা কার্ড (নতুন শিক্ষার্থী প্রথমবার টপিকে ঢুকলে দেখবে — 'এখানে কী হবে, কী চাপব')")]
        [SerializeField] private TopicIntroOverlay introOverlay;
        [Header("সম্পূর্ণ হওয়ার ইঙ্গিত (তিনটা গ্যাসই দেখা হয়ে গেলে)")]
        [SerializeField] private TMP_Text completionHintText;

        [Header("Copy (বাংলা)")]
        [SerializeField, TextArea] private string vipBadge = "👑 VIP — টেবিল পূর্ণ, কারও দরকার নেই";
        [SerializeField, TextArea] private string narrationIdle = "'বন্ড করার চেষ্টা করো' চাপো — দেখো কী হয়।";
        [SerializeField, TextArea] private string bounceResult = "প্রত্যাখ্যাত! এর কোনো ইলেকট্রন দরকার নেই, তাই কেউ বন্ধন করতে পারে না।";
        [SerializeField, TextArea] private string introTitle = "যাদের কিছুরই দরকার নেই";
        [SerializeField, TextArea] private string introBody =
            "🎯 তুমি শিখবে: নিষ্ক্রিয় গ্যাসগুলো (He, Ne, Ar) কেন কারও সাথে বন্ধন করে না।\n\n" +
            "প্রতিটা গ্যাসের টেবিল আগে থেকেই পূর্ণ (👑 VIP ব্যাজ দেখবে)। 'বন্ড করার চেষ্টা করো' বাটনে চাপ দিয়ে দেখো কী হয়, তারপর ◀ ▶ দিয়ে পরের গ্যাসে যাও।";
        [SerializeField, TextArea] private string completionHint = "🎉 তিনটাই দেখা হয়ে গেছে — মডিউল ১ সম্পূর্ণ! উপরের progress bar ১০০% দেখাবে।";

        [Header("নোবেল গ্যাস তালিকা (He, Ne, Ar — এই সরলীকৃত মডেলে সবাই পূর্ণ শেল)")]
        [SerializeField] private int[] nobleGasProtons = new int[] { 2, 10, 18 };
        [Tooltip("বাস্তব সবচেয়ে সাধারণ আইসোটোপের নিউট্রন সংখ্যা — He-4, Ne-20, Ar-40 (একই ক্রমে nobleGasProtons-এর সাথে মিলিয়ে)")]
        [SerializeField] private int[] nobleGasNeutrons = new int[] { 2, 10, 22 };
        [SerializeField] private float firstShellRadius = 1.3f;
        [SerializeField] private float shellSpacing = 0.75f;
        [SerializeField] private float orbitWidth = 0.03f;
        [SerializeField] private float electronBaseSpeed = 60f;
        /// <summary>
        /// Shell i runs at max(electronMinSpeed, electronBaseSpeed - i * falloff): the defaults
        /// give 60, 54 and 48 for shells 0 to 2 and reach the 18 floor at shell 7.
        /// </summary>
        [SerializeField] private float electronSpeedFalloffPerShell = 6f;
        [SerializeField] private float electronMinSpeed = 18f;
        [SerializeField] private Color stableShellColor = new Color(0.55f, 1f, 0.65f);
        [SerializeField] private Color stableElectronColor = new Color(0.65f, 1f, 0.75f);

        /// <summary>
        /// Index of the gas currently shown; LoadGas always writes it, so a direct LoadGas(0) from
        /// OnEnable keeps it in sync.
        /// </summary>
        private int _index;
        /// <summary>
        /// Noble-gas rings, destroyed and rebuilt on every BuildAtom; their electrons are children
        /// of the ring, so they go with it.
        /// </summary>
        private readonly List<OrbitPath3D> _shellPaths = new List<OrbitPath3D>();
        /// <summary>
        /// Intruder rings, tracked separately so a rebuild of one atom never touches the other's
        /// shells.
        /// </summary>
        private readonly List<OrbitPath3D> _intruderShellPaths = new List<OrbitPath3D>();
        /// <summary>
        /// Radius of the last shell built by BuildAtom and the start radius of the barrier pulse;
        /// it keeps its previous value, initially 1.3, when no shells are built.
        /// </summary>
        private float _outerShellRadius = 1.3f;
        /// <summary>
        /// Non-null while a bond attempt runs; TryBond checks it to reject overlapping attempts,
        /// and both exit paths of the routine as well as OnDisable reset it.
        /// </summary>
        private Coroutine _bondRoutine;

        /// <summary>
        /// Reports the share of gases viewed so far as this topic's mastery.
        /// </summary>
        [Header("Mastery")]
        [SerializeField] private ModuleMasteryTracker masteryTracker;
        /// <summary>
        /// Identifies this topic to ModuleMasteryTracker.ReportMastery.
        /// </summary>
        [SerializeField] private int topicIndex = 2;
        /// <summary>
        /// Distinct gas indices loaded so far; it is never cleared, so progress accumulates across
        /// disable and enable cycles, and revisiting a gas does not raise it.
        /// </summary>
        private readonly HashSet<int> _viewedIndices = new HashSet<int>();

        /// <summary>
        /// Flashes and pulses parented to this transform, kept so OnDisable can destroy whatever is
        /// still alive.
        /// </summary>
        private readonly List<GameObject> _spawned = new List<GameObject>();

        /// <summary>
        /// Places the intruder at its rest offset and builds its atom once.
        /// </summary>
        private void Awake()
        {
            // Overwrites any scene placement of Intruder Root with the rest offset.
            if (intruderRoot != null)
            {
                intruderRoot.localPosition = intruderRestLocalOffset;
            }
            BuildIntruderAtom();
        }

        /// <summary>
        /// Builds the intruder atom under Intruder Root: nucleus, every shell
        /// and its electrons, tinted in the "needs something" colour, and
        /// sets the optional label.
        /// </summary>
        private void BuildIntruderAtom()
        {
            if (intruderRoot == null) { return; }
            // Scaling the root shrinks the nucleus, rings and electrons together, and
            // BondAttemptRoutine later captures this scale as the punch base.
            intruderRoot.localScale = Vector3.one * intruderVisualScale;
            if (intruderNucleus != null)
            {
                intruderNucleus.BuildElement(intruderProtons, intruderNeutrons);
            }
            // Removes rings from an earlier build so a repeated call does not stack duplicate
            // shells.
            foreach (var path in _intruderShellPaths)
            {
                if (path != null) { Destroy(path.gameObject); }
            }
            _intruderShellPaths.Clear();
            // fill[i] is the electron count placed on shell i, and its length is the number of
            // shells drawn.
            int[] fill = ValenceRules.ShellFill(intruderProtons);
            for (int i = 0; i < fill.Length; i++)
            {
                if (orbitPathPrefab == null) { break; }
                // Parented to Intruder Root so the rings and electrons move and scale with the
                // intruder.
                OrbitPath3D orbitPath = Instantiate(orbitPathPrefab, intruderRoot);
                orbitPath.transform.localPosition = Vector3.zero;
                orbitPath.transform.localRotation = ShellLayout3D.TiltFor(i, shellTiltOverrides);
                float radius = intruderShellRadius + i * intruderShellSpacing;
                orbitPath.Draw(radius, intruderShellColor, intruderOrbitWidth);
                _intruderShellPaths.Add(orbitPath);

                if (electronPrefab == null) { continue; }
                int count = fill[i];
                for (int j = 0; j < count; j++)
                {
                    ElectronOrbiter3D electron =
                        Instantiate(electronPrefab, orbitPath.transform)
                            .GetComponent<ElectronOrbiter3D>();
                    if (electron == null) { continue; }
                    // Spreads the electrons evenly around the ring: two electrons start at 0° and
                    // 180°.
                    float startAngle = count > 0 ? (j / (float)count) * 360f : 0f;
                    electron.Init(orbitPath, intruderElectronSpeed, startAngle);
                    electron.SetTrailColor(intruderElectronColor);
                }
            }

            if (intruderLabelText != null)
            {
                // The name and symbol come from PeriodicTableData, and the have/capacity pair
                // comes from ValenceRules for the intruder's proton count.
                ElementInfo info = PeriodicTableData.Get(intruderProtons);
                int capacity = ValenceRules.ValenceShellCapacity(intruderProtons);
                int have = ValenceRules.ValenceElectronCount(intruderProtons);
                intruderLabelText.text = MultiLangText.Process($"{info.NameBangla} ({info.Symbol}) - {have}/{capacity} ইলেকট্রন");
            }
        }

        private void OnEnable()
        {
            // Listeners are added here and removed in OnDisable, so repeated enables never stack
            // duplicate handlers.
            if (nextButton) { nextButton.onClick.AddListener(NextGas); }
            if (prevButton) { prevButton.onClick.AddListener(PrevGas); }
            if (tryBondButton) { tryBondButton.onClick.AddListener(TryBond); }
            // Passes no callback, so the demo below loads immediately whether or not the card is
            // shown.
            introOverlay?.ShowOnce(introTitle, introBody, null);
            // Every enable restarts at the first gas, while _viewedIndices keeps the earlier
            // progress.
            LoadGas(0);
        }

        private void OnDisable()
        {
            if (nextButton) { nextButton.onClick.RemoveListener(NextGas); }
            if (prevButton) { prevButton.onClick.RemoveListener(PrevGas); }
            if (tryBondButton) { tryBondButton.onClick.RemoveListener(TryBond); }
            // Stopping the routine and clearing the handle lets TryBond start a fresh attempt
            // after the next enable.
            if (_bondRoutine != null) { StopCoroutine(_bondRoutine); _bondRoutine = null; }
            if (intruderRoot != null)
            {
                intruderRoot.localPosition = intruderRestLocalOffset;
            }
            // Destroys leftover flashes and pulses; entries already destroyed compare equal to
            // null and are skipped.
            for (int i = 0; i < _spawned.Count; i++)
            {
                if (_spawned[i] != null) { Destroy(_spawned[i]); }
            }
            _spawned.Clear();
        }

        public void NextGas()
        {
            // Wraps forward: from index 2 of three gases, (2 + 1) % 3 = 0. Mathf.Max(1, …) keeps
            // the modulus non-zero for an empty list, and LoadGas then returns early.
            _index = (_index + 1) % Mathf.Max(1, nobleGasProtons.Length);
            LoadGas(_index);
        }

        public void PrevGas()
        {
            // Adding the length before the modulo keeps the result non-negative: from index 0 of
            // three gases, (0 - 1 + 3) % 3 = 2.
            _index = (_index - 1 + nobleGasProtons.Length) % Mathf.Max(1, nobleGasProtons.Length);
            LoadGas(_index);
        }

        private void LoadGas(int idx)
        {
            // An empty list leaves the current atom and labels untouched.
            if (nobleGasProtons.Length == 0) { return; }
            _index = idx;
            int z = nobleGasProtons[idx];
            BuildAtom(z);
            // Marking the gas as viewed before reporting means the first load of three gases
            // reports 1/3 ≈ 0.333, and the third distinct gas reports 1.0.
            _viewedIndices.Add(idx);
            masteryTracker?.ReportMastery(topicIndex, (float)_viewedIndices.Count / nobleGasProtons.Length);

            ElementInfo info = PeriodicTableData.Get(z);
            // Decides the VIP badge; a proton count that ValenceRules does not treat as full
            // clears the badge.
            bool full = ValenceRules.IsFullShell(z);
            if (elementNameText)
            {
                elementNameText.text = MultiLangText.Process(info.NameBangla + " (" + info.Symbol + ")");
            }
            if (vipBadgeText)
            {
                vipBadgeText.text = full ? MultiLangText.Process(vipBadge) : "";
            }
            if (narrationText)
            {
                // Restores the idle prompt, and the next step clears the previous result, so each
                // gas starts in the pre-attempt state.
                narrationText.text = MultiLangText.Process(narrationIdle);
            }
            if (bounceResultText)
            {
                bounceResultText.text = "";
            }
            if (completionHintText)
            {
                completionHintText.text = _viewedIndices.Count >= nobleGasProtons.Length ? MultiLangText.Process(completionHint) : "";
            }
            // Reset the intruder to rest in case it left mid-bounce on the
            // previous element.
            if (intruderRoot != null)
            {
                intruderRoot.localPosition = intruderRestLocalOffset;
            }
            if (tryBondButton)
            {
                // Re-enabled here as well as at the end of BondAttemptRoutine.
                tryBondButton.interactable = true;
            }
        }

        /// <summary>
        /// Builds the noble gas: nucleus plus every shell with its electrons.
        /// Electron speed falls off per shell but never drops below
        /// electronMinSpeed. Remembers the outermost shell's radius for the
        /// barrier pulse.
        /// </summary>
        private void BuildAtom(int protons)
        {
            foreach (var path in _shellPaths)
            {
                if (path != null) { Destroy(path.gameObject); }
            }
            _shellPaths.Clear();

            // Neutron count comes from the matching nobleGasNeutrons entry;
            // a Z not in the list falls back to neutrons = Z.
            int neutrons = protons;
            // Bounded by both lengths, so mismatched arrays stop at the shorter one; for example,
            // Z = 18 matches k = 2 and gives 22 neutrons.
            for (int k = 0; k < nobleGasProtons.Length && k < nobleGasNeutrons.Length; k++)
            {
                if (nobleGasProtons[k] == protons)
                {
                    neutrons = nobleGasNeutrons[k];
                    break;
                }
            }
            if (nucleus != null) { nucleus.BuildElement(protons, neutrons); }
            int[] fill = ValenceRules.ShellFill(protons);
            for (int i = 0; i < fill.Length; i++)
            {
                if (orbitPathPrefab == null) { break; }
                // Parented to this transform at the local origin, so the rings are centred on the
                // noble gas.
                OrbitPath3D orbitPath = Instantiate(orbitPathPrefab, transform);
                orbitPath.transform.localPosition = Vector3.zero;
                orbitPath.transform.localRotation = ShellLayout3D.TiltFor(i, shellTiltOverrides);
                // With the defaults, shells 0, 1 and 2 lie at radii 1.3, 2.05 and 2.8.
                float radius = firstShellRadius + i * shellSpacing;
                orbitPath.Draw(radius, stableShellColor, orbitWidth);
                _shellPaths.Add(orbitPath);
                // Only the final iteration records the radius, so the pulse starts on the
                // outermost ring built.
                if (i == fill.Length - 1) { _outerShellRadius = radius; }

                if (electronPrefab == null) { continue; }
                int count = fill[i];
                float speed = Mathf.Max(electronMinSpeed, electronBaseSpeed - i * electronSpeedFalloffPerShell);
                for (int j = 0; j < count; j++)
                {
                    ElectronOrbiter3D electron =
                        Instantiate(electronPrefab, orbitPath.transform)
                            .GetComponent<ElectronOrbiter3D>();
                    if (electron == null) { continue; }
                    // Evenly spaced start angles: eight electrons begin at 0°, 45°, … 315°.
                    float startAngle = count > 0 ? (j / (float)count) * 360f : 0f;
                    electron.Init(orbitPath, speed, startAngle);
                    electron.SetTrailColor(stableElectronColor);
                }
            }
        }

        /// <summary>
        /// Public hook bound to the "Try to bond" button's onClick.
        /// </summary>
        public void TryBond()
        {
            // Ignores taps while an attempt is running; the button is also made non-interactable
            // as a visual cue.
            if (_bondRoutine != null) { return; }
            if (tryBondButton) { tryBondButton.interactable = false; }
            _bondRoutine = StartCoroutine(BondAttemptRoutine());
        }

        /// <summary>
        /// The whole approach → impact → bounce-back interaction, animated on
        /// Intruder Root's local position: it moves from its rest offset to
        /// intruderApproachDistance along the same direction, flashes, pulses
        /// the outer shell and punches its scale, holds briefly, then returns.
        /// </summary>
        private IEnumerator BondAttemptRoutine()
        {
            if (narrationText)
            {
                // Cleared before the null check, so the warning path also leaves the narration
                // empty.
                narrationText.text = "";
            }

            if (intruderRoot == null)
            {
                Debug.LogWarning("[Topic3_NobleGasShowcase] Intruder Root is not assigned — there's nothing to animate. Assign a Transform (a child of this script's own GameObject) in the Inspector — the script builds the actual atom under it itself.", this);
                // Restores the button and clears the handle before exiting, since otherwise
                // TryBond would reject every later tap.
                if (tryBondButton) { tryBondButton.interactable = true; }
                _bondRoutine = null;
                yield break;
            }

            Vector3 start = intruderRestLocalOffset;
            // Computed on each attempt, so Inspector edits to the offset or distance apply on the
            // next tap.
            Vector3 approachTarget = intruderRestLocalOffset.normalized * intruderApproachDistance;
            // Captured before the punch so that PunchScale and the final restore return to this
            // scale.
            Vector3 baseScale = intruderRoot.localScale;
            // Floored at a minimum visible duration so a 0 in the Inspector
            // never makes the motion instant.
            float approach = Mathf.Max(0.35f, approachSeconds);
            float bounce = Mathf.Max(0.35f, bounceBackSeconds);

            if (narrationText)
            {
                narrationText.text = MultiLangText.Process(approachingNarration);
            }

            float t = 0f;
            while (t < approach)
            {
                // Advances by frame time; the last frame may overshoot the duration, and Clamp01
                // caps the factor at 1.
                t += Time.deltaTime;
                float a = approachCurve.Evaluate(Mathf.Clamp01(t / approach));
                intruderRoot.localPosition = Vector3.Lerp(start, approachTarget, a);
                yield return null;
            }
            // Snaps exactly to the target in case the curve's value at time 1 is not 1.
            intruderRoot.localPosition = approachTarget;

            if (narrationText) { narrationText.text = ""; }
            // Plays the rejection sound at the moment of contact.
            AudioManager.Error();
            SpawnImpactFlash(approachTarget);
            // Started without a yield, so the ring pulse plays alongside the punch rather than
            // before it.
            StartCoroutine(PulseBarrier());
            if (bounceResultText)
            {
                bounceResultText.text = MultiLangText.Process(bounceResult);
                // Sets the colour in code, overriding the text's own colour; LoadGas later clears
                // the text but leaves this colour in place.
                bounceResultText.color = new Color(1f, 0.55f, 0.35f);
            }
            // The one-shot "bing" squash that marks the moment of contact.
            yield return StartCoroutine(PunchScale(intruderRoot, baseScale, intruderPunchScale, 0.16f));

            // Brief hold at the point of closest approach before bouncing away.
            if (holdAtClosestSeconds > 0f)
            {
                yield return new WaitForSeconds(holdAtClosestSeconds);
            }
            if (narrationText)
            {
                narrationText.text = MultiLangText.Process(leavingNarration);
            }

            t = 0f;
            while (t < bounce)
            {
                t += Time.deltaTime;
                // Linear return, not eased by approachCurve.
                float a = Mathf.Clamp01(t / bounce);
                intruderRoot.localPosition = Vector3.Lerp(approachTarget, start, a);
                yield return null;
            }
            intruderRoot.localPosition = start;
            // Position and scale end exactly at their pre-attempt values before the button is
            // released.
            intruderRoot.localScale = baseScale;

            if (tryBondButton) { tryBondButton.interactable = true; }
            // Clearing the handle is what lets the next TryBond start.
            _bondRoutine = null;
        }

        private void SpawnImpactFlash(Vector3 localPos)
        {
            if (impactFlashPrefab == null) { return; }
            // Parented to this transform, so the local approach target places the flash at the
            // intruder's closest point in the same space.
            PhotonFlash3D flash = Instantiate(impactFlashPrefab, transform);
            flash.transform.localPosition = localPos;
            // Kept in _spawned until OnDisable; if the flash removes itself earlier, that stale
            // entry is skipped there.
            _spawned.Add(flash.gameObject);
            flash.LaunchStationary(impactFlashColor);
        }

        /// <summary>
        /// A ring at the outermost shell's radius that grows while its width
        /// fades to zero, then removes itself.
        /// </summary>
        private IEnumerator PulseBarrier()
        {
            if (barrierPulsePrefab == null) { yield break; }
            // Spawned under this script's own transform, centred on the noble
            // gas, not under Intruder Root.
            OrbitPath3D pulse = Instantiate(barrierPulsePrefab, transform);
            pulse.transform.localPosition = Vector3.zero;
            pulse.transform.localRotation = Quaternion.identity;
            // The ring starts exactly on the outermost shell recorded by BuildAtom.
            pulse.Draw(_outerShellRadius, barrierPulseColor, barrierPulseWidth);
            _spawned.Add(pulse.gameObject);

            float t = 0f;
            while (t < barrierPulseSeconds)
            {
                t += Time.deltaTime;
                float a = Mathf.Clamp01(t / barrierPulseSeconds);
                // Example: with an outer radius of 2.8, a growth of 1.15 and a duration of 0.35 s,
                // the ring is at 3.01 with a width scale of 0.5 halfway through.
                pulse.SetRadius(Mathf.Lerp(_outerShellRadius, _outerShellRadius * barrierPulseGrowth, a));
                pulse.SetWidthScale(1f - a);
                yield return null;
            }
            // Unity's overloaded null check skips a pulse that OnDisable has already destroyed.
            if (pulse != null)
            {
                // Removed from _spawned first, so the list holds no reference to the destroyed
                // object.
                _spawned.Remove(pulse.gameObject);
                Destroy(pulse.gameObject);
            }
        }

        private IEnumerator PunchScale(Transform target, Vector3 baseScale, float punch, float seconds)
        {
            // Half of the duration grows the scale and half shrinks it; the 0.01 floor keeps t /
            // half finite for a zero duration. With 0.16 s and a punch of 1.35, a scale of 0.5
            // rises to 0.675 over 0.08 s and falls back over the next 0.08 s.
            float half = Mathf.Max(0.01f, seconds * 0.5f);
            float t = 0f;
            while (t < half)
            {
                t += Time.deltaTime;
                target.localScale = Vector3.Lerp(baseScale, baseScale * punch, Mathf.Clamp01(t / half));
                yield return null;
            }
            t = 0f;
            while (t < half)
            {
                t += Time.deltaTime;
                target.localScale = Vector3.Lerp(baseScale * punch, baseScale, Mathf.Clamp01(t / half));
                yield return null;
            }
            // Ends exactly at the base scale, whatever the frame timing was.
            target.localScale = baseScale;
        }
    }
}
