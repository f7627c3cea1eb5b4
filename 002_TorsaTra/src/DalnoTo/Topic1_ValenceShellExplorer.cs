/*
 * Builds a 3D atom for the selected preset from a nucleus, one orbit path per shell and electrons
 * spread around each path, and animates a "peel" that shrinks every shell except the last one
 * while enlarging that last shell's electrons. BuildAtom lays out the shells from
 * ValenceRules.ShellFill and stores each path and its electron list in two parallel lists, indexed
 * by shell. ApplyPeel reads those lists to set scales for a peel value from 0 to 1. TogglePeel
 * flips _peeled and starts SnapRoutine, which eases _peelCurrent toward 0 or 1 and, on the first
 * full peel of an atom, shows the hint and reports mastery. NextElement and PrevElement cycle
 * through presets, wrapping at both ends, and each rebuild resets the peel state.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace DalnoTo
{
    // "Valence Shell Explorer" (SSC-HL-Chem মডিউল ১.১) - Atom3DKit ব্যবহার করে:
    // NucleusBuilder3D (3D নিউক্লিয়াস), OrbitPath3D (শেলের পথ) এবং ElectronOrbiter3D (ঘূর্ণায়মান ইলেকট্রন)।
    //
    // একটি পিল বাটন ('শেল সরাও'/'শেল ফিরিয়ে আনো')। শুরুতে সব শেল দেখা যায় - বাটনে চাপ দিলে
    // ভেতরের শেলগুলো ক্রমশ ছোট/মিলিয়ে যায় (OrbitPath3D.SetWidthScale/
    // ElectronOrbiter3D.SetVisualScale দিয়ে); সামাজিক শেল থেকে যায় ও তার ইলেকট্রন একটু বড় হয় এবং
    // সামাজিক-শেল লেবেল দেখায়।
    public class Topic1_ValenceShellExplorer : MonoBehaviour
    {
        /// <summary>
        /// Each preset supplies proton and neutron counts. The proton count also drives the shell
        /// fill, the periodic-table lookup and the electron total shown in the name label.
        /// </summary>
        [Header("উপাদান তালিকা (আঙুল দিয়ে পরের/আগের এ যাওয়া যাবে)")]
        [SerializeField] List<ValenceElementPreset> presets = new List<ValenceElementPreset>
        {
            new ValenceElementPreset { protons = 11, neutrons = 12 },
            new ValenceElementPreset { protons = 17, neutrons = 18 },
            new ValenceElementPreset { protons = 8, neutrons = 8 },
            new ValenceElementPreset { protons = 12, neutrons = 12 },
            new ValenceElementPreset { protons = 10, neutrons = 10 },
            new ValenceElementPreset { protons = 2, neutrons = 2 },
        };

        [SerializeField] Button nextElementButton;
        [SerializeField] Button prevElementButton;

        [Header("Atom3DKit — গঠন উপাদান")]
        [SerializeField] NucleusBuilder3D nucleus;
        [SerializeField] int decorativeNucleonCount = 0; // >0 হলে BuildDecorative, নইলে BuildElement
        [SerializeField] OrbitPath3D orbitPathPrefab;
        [SerializeField] GameObject electronPrefab;
        /// <summary>
        /// Shell s gets radius firstShellRadius + s * shellSpacing, so with the defaults shell 2
        /// has radius 1.3 + 2 * 0.75 = 2.8.
        /// </summary>
        [SerializeField] float firstShellRadius = 1.3f;
        [SerializeField] float shellSpacing = 0.75f;
        [SerializeField] float orbitWidth = 0.03f;
        /// <summary>
        /// Shell s moves at max(electronMinSpeed, electronBaseSpeed - s * falloff). With the
        /// defaults, shell 0 gives 60, shell 3 gives 42, and from shell 7 on the speed stays
        /// clamped at 18.
        /// </summary>
        [SerializeField] float electronBaseSpeed = 60f;     // ভেতরের শেলের গতি; প্রতিটা পরের শেল ধীর হবে
        [SerializeField] float electronSpeedFalloffPerShell = 6f;
        [SerializeField] float electronMinSpeed = 18f;
        [SerializeField] Vector3[] shellTiltOverrides; // শেল-ভিত্তিক tilt, ShellLayout3D.TiltFor-এ দেওয়া হয়

        [Header("রঙ")]
        [SerializeField] Color innerShellColor = new Color(0.45f, 0.55f, 0.7f, 0.55f);
        [SerializeField] Color innerElectronColor = new Color(0.55f, 0.7f, 0.9f);
        [SerializeField] Color valenceShellColor = new Color(0.35f, 0.9f, 1f, 0.85f);
        [SerializeField] Color valenceGlowColor = new Color(0.65f, 0.95f, 1f);
        /// <summary>
        /// The valence electrons' scale is interpolated linearly from 1 at peel 0 up to this value
        /// at peel 1.
        /// </summary>
        [SerializeField] float valencePulseScale = 1.25f; // সম্পূর্ণ peel হলে সামাজিক শেলের ইলেকট্রনের স্কেল

        [Header("পিল বাটন (সোয়াইপের বদলে)")]
        [SerializeField] Button peelToggleButton;
        [SerializeField] TMP_Text peelButtonLabelText;
        [SerializeField, TextArea] string peelButtonLabelToPeel = "শেল সরাও";
        [SerializeField, TextArea] string peelButtonLabelToRestore = "শেল ফিরিয়ে আনো";
        /// <summary>
        /// If this is zero or negative, SnapRoutine's loop never runs and the target peel is
        /// applied at once.
        /// </summary>
        [SerializeField] float snapSeconds = 0.35f;
        [SerializeField] AnimationCurve snapCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Header("UI লেবেল")]
        [SerializeField] TMP_Text elementNameText;
        [SerializeField] TMP_Text instructionText;
        [SerializeField] TMP_Text socialShellLabelText;   // "🌐 সামাজিক শেল" - শুধু সম্পূর্ণ peeled-এ
        [SerializeField] TMP_Text valenceCountText;        // "সামাজিক শেলে N টি ইলেকট্রন"

        [Header("Copy (বাংলা)")]
        [SerializeField, TextArea] string instructionIdle = "নিচের বাটনে চাপ দিয়ে ভেতরের শেলগুলো সরাও";
        [SerializeField, TextArea] string socialShellLabel = "🌐 সামাজিক শেল - শুধু এরাই বন্ধন করে";

        // ---------------------------------------------------------------
        // ভূমিকা কার্ড - শেয়ার্ড TopicIntroOverlay কম্পোনেন্ট; এখানে শুধু title/body কপি থাকে,
        // OnEnable-এ ShowOnce(title, body, null) দিয়ে দেখানো হয়।
        // ---------------------------------------------------------------
        [Header("ভূমিকা কার্ড (নতুন শিক্ষার্থী প্রথমবার টপিকে ঢুকলে দেখবে — 'এখানে কী হবে, কী চাপব')")]
        [Tooltip("TopicIntroOverlay — একটা শেয়ার্ড কম্পোনেন্ট, শুধু শো/হাইড করে, কপি এখান থেকে আসে")]
        [SerializeField] TopicIntroOverlay introOverlay;
        [SerializeField, TextArea] string introTitle = "একটা পরমাণুর ভেতরে";
        [SerializeField, TextArea] string introBody =
            "🎯 তুমি শিখবে: পরমাণুর সবচেয়ে বাইরের শেল - 'সামাজিক শেল' - কেন সবচেয়ে গুরুত্বপূর্ণ।\n\n" +
            "নিচে একটা সম্পূর্ণ পরমাণু দেখছ। 'শেল সরাও' বাটনে চাপ দিয়ে দেখো, কোনটা আসলে অন্য পরমাণুর সাথে যোগাযোগ করার একমাত্র শেল।";

        // ---------------------------------------------------------------
        // পরবর্তী ধাপের ইঙ্গিত - প্রথমবার সম্পূর্ণ peel হয়ে গেলে
        // (_everFullyPeeled গার্ড দিয়ে) একবার দেখা যায়।
        // ---------------------------------------------------------------
        [Header("পরবর্তী ধাপের ইঙ্গিত (প্রথমবার সম্পূর্ণ peel করার পর দেখা যায়)")]
        [SerializeField] TMP_Text nextStepHintText;
        [SerializeField, TextArea] string nextStepHint = "✅ বুঝে গেছ? উপরের ◀ ▶ বাটনে অন্য মৌল ট্রাই করো, অথবা উপরের ট্যাব থেকে '১.২ অষ্টক ও ২-এর নিয়ম'-এ যাও।";

        [Header("Mastery")]
        [SerializeField] ModuleMasteryTracker masteryTracker;
        [SerializeField] int topicIndex;
        /// <summary>
        /// Index of the preset on screen. NextElement and PrevElement keep it in 0..Count-1 by
        /// wrapping.
        /// </summary>
        int _index;

        /// <summary>
        /// Parallel to _shellElectrons, with one entry per shell. An entry is null when no orbit
        /// prefab is set, but it is still added so that the indices stay aligned.
        /// </summary>
        List<OrbitPath3D> _shellPaths = new List<OrbitPath3D>();
        List<List<ElectronOrbiter3D>> _shellElectrons = new List<List<ElectronOrbiter3D>>();
        /// <summary>
        /// Last peel value applied, clamped to 0..1. SnapRoutine starts from it, so toggling back
        /// mid-animation continues from the current scale instead of jumping.
        /// </summary>
        float _peelCurrent;
        Coroutine _snapRoutine;
        /// <summary>
        /// Reset by every rebuild, so each new atom can show the hint and report mastery once more.
        /// </summary>
        bool _everFullyPeeled;
        bool _peeled;  // true = শেল সরানো অবস্থায় (বাটন এখন "শেল ফিরিয়ে আনো" দেখায়)

        void Awake()
        {
            // With no presets, nothing is built and the shell lists stay empty.
            if (presets.Count == 0) return;
            BuildAtom(presets[_index]);
        }

        void OnEnable()
        {
            // Listeners added here are removed in OnDisable, so repeated enable/disable cycles do
            // not stack duplicate handlers.
            if (peelToggleButton) peelToggleButton.onClick.AddListener(TogglePeel);
            if (nextElementButton) nextElementButton.onClick.AddListener(NextElement);
            if (prevElementButton) prevElementButton.onClick.AddListener(PrevElement);

            // প্রথমবার ভূমিকা কার্ড দেখাও।
            introOverlay?.ShowOnce(introTitle, introBody, null);
        }

        void OnDisable()
        {
            if (peelToggleButton) peelToggleButton.onClick.RemoveListener(TogglePeel);
            if (nextElementButton) nextElementButton.onClick.RemoveListener(NextElement);
            if (prevElementButton) prevElementButton.onClick.RemoveListener(PrevElement);
            // Clears the handle as well, so a later TogglePeel does not try to stop a routine that
            // has already been discarded.
            if (_snapRoutine != null) { StopCoroutine(_snapRoutine); _snapRoutine = null; }
        }

        public void TogglePeel()
        {
            // The flag flips first, so the label and the snap target both reflect the new state.
            _peeled = !_peeled;
            UpdatePeelButtonLabel();
            // Stopping the earlier routine keeps two coroutines from driving ApplyPeel in the same
            // frames.
            if (_snapRoutine != null) StopCoroutine(_snapRoutine);
            _snapRoutine = StartCoroutine(SnapRoutine(_peeled ? 1f : 0f));
        }

        void UpdatePeelButtonLabel()
        {
            if (peelButtonLabelText)
                peelButtonLabelText.text = MultiLangText.Process(_peeled ? peelButtonLabelToRestore : peelButtonLabelToPeel);
        }

        public void NextElement()
        {
            if (presets.Count == 0) return;
            // Wraps forward: with six presets, index 5 goes to 0.
            _index = (_index + 1) % presets.Count;
            BuildAtom(presets[_index]);
        }

        public void PrevElement()
        {
            if (presets.Count == 0) return;
            // Adding Count keeps the left operand non-negative, because C#'s % keeps the sign of
            // the dividend. Index 0 becomes (0 - 1 + 6) % 6 = 5.
            _index = (_index - 1 + presets.Count) % presets.Count;
            BuildAtom(presets[_index]);
        }

        // ---------------------------------------------------------------
        // নির্মাণ
        // ---------------------------------------------------------------
        void BuildAtom(ValenceElementPreset preset)
        {
            // Clears the old shells and resets every peel flag, so a new atom always starts fully
            // shown with the "peel" label.
            ClearShells();
            _peelCurrent = 0f;
            _everFullyPeeled = false;
            _peeled = false;
            UpdatePeelButtonLabel();
            // Clearing the hint lets it appear again after the first full peel of this atom.
            if (nextStepHintText) nextStepHintText.text = "";

            int protons = preset.protons;

            if (nucleus != null)
            {
                // The decorative nucleus uses a fixed colour and ignores the preset's nucleon
                // counts.
                if (decorativeNucleonCount > 0) nucleus.BuildDecorative(decorativeNucleonCount, new Color(1f, 0.3f, 0.7f));
                else nucleus.BuildElement(preset.protons, preset.neutrons, 0);
            }

            // There is one entry per shell, holding that shell's electron count. Only the last
            // entry is treated as the valence shell.
            int[] fill = ValenceRules.ShellFill(protons);
            for (int s = 0; s < fill.Length; s++)
            {
                bool isValence = (s == fill.Length - 1);
                OrbitPath3D path = null;

                if (orbitPathPrefab != null)
                {
                    path = Instantiate(orbitPathPrefab, transform);
                    // Activates the clone in case the prefab asset is stored inactive.
                    if (!path.gameObject.activeSelf) path.gameObject.SetActive(true);
                    path.transform.localPosition = Vector3.zero;
                    path.transform.localRotation = ShellLayout3D.TiltFor(s, shellTiltOverrides);
                    float r = firstShellRadius + s * shellSpacing;
                    Color shellCol = isValence ? valenceShellColor : innerShellColor;
                    path.Draw(r, shellCol, orbitWidth);
                }
                // Added even when null, so that _shellPaths, _shellElectrons and fill keep the
                // same shell indices.
                _shellPaths.Add(path);

                var electrons = new List<ElectronOrbiter3D>();
                // Electrons are parented under their path's transform, so destroying the path in
                // ClearShells removes them too.
                if (path != null && electronPrefab != null)
                {
                    int count = fill[s];
                    float speed = Mathf.Max(electronMinSpeed, electronBaseSpeed - s * electronSpeedFalloffPerShell);
                    Color eColor = isValence ? valenceGlowColor : innerElectronColor;
                    for (int e = 0; e < count; e++)
                    {
                        GameObject eObj = Instantiate(electronPrefab, path.transform);
                        if (!eObj.activeSelf) eObj.SetActive(true);
                        var orb = eObj.GetComponent<ElectronOrbiter3D>();
                        if (orb != null)
                        {
                            // Spaces the electrons evenly around the orbit. For count 8 the start
                            // angles are 0, 45, 90 … 315 degrees.
                            float startAngle = (count > 0) ? (e * 360f / count) : 0f;
                            orb.Init(path, speed, startAngle);
                            orb.SetTrailColor(eColor);
                        }
                        // Added even without an ElectronOrbiter3D component. ApplyPeel skips null
                        // entries.
                        electrons.Add(orb);
                    }
                }
                _shellElectrons.Add(electrons);
            }

            var el = PeriodicTableData.Get(protons);

            if (elementNameText)
                elementNameText.text = MultiLangText.Process($"{el.NameBangla} ({el.Symbol}) - মোট ইলেকট্রন {protons}");

            if (instructionText) instructionText.text = MultiLangText.Process(instructionIdle);

            if (socialShellLabelText) socialShellLabelText.text = "";
            // Shows the valence electron count next to the valence shell's capacity, both taken
            // from ValenceRules for the proton count.
            if (valenceCountText)
                valenceCountText.text = MultiLangText.Process($"সামাজিক শেলে {ValenceRules.ValenceElectronCount(protons)}টি ইলেকট্রন (ধারণক্ষমতা {ValenceRules.ValenceShellCapacity(protons)})");

            // peel=0 দিয়ে সব শেল দেখিয়ে শুরু করো।
            ApplyPeel(0f);
        }

        void ClearShells()
        {
            // Destroying each path object also takes its child electrons with it. Null entries
            // from a missing prefab are skipped.
            foreach (var p in _shellPaths) { if (p) Destroy(p.gameObject); }
            _shellPaths.Clear();
            _shellElectrons.Clear();
        }

        IEnumerator SnapRoutine(float target)
        {
            // Interpolation starts from the current peel value, not from the opposite end, so a
            // reversal mid-snap stays smooth.
            float start = _peelCurrent;
            float time = 0f;
            while (time < snapSeconds)
            {
                time += Time.deltaTime;
                // Clamp01 caps the ratio at 1 on the last frame, where time can pass snapSeconds.
                // For example, at time 0.175 with snapSeconds 0.35 the curve is evaluated at 0.5.
                float lerpK = snapCurve.Evaluate(Mathf.Clamp01(snapSeconds <= 0f ? 1f : time / snapSeconds));
                ApplyPeel(Mathf.Lerp(start, target, lerpK));
                yield return null;
            }
            // Applies the exact target, because the last loop frame can stop short of it on the
            // curve.
            ApplyPeel(target);
            _snapRoutine = null;

            // The social-shell label is set only at a full peel. ApplyPeel clears it whenever the
            // peel drops below 0.999.
            if (target >= 0.999f && socialShellLabelText) socialShellLabelText.text = MultiLangText.Process(socialShellLabel);
            // Runs once per built atom, because BuildAtom resets _everFullyPeeled. Each new atom
            // therefore reports mastery again on its first full peel.
            if (target >= 0.999f && !_everFullyPeeled)
            {
                _everFullyPeeled = true;
                if (nextStepHintText) nextStepHintText.text = MultiLangText.Process(nextStepHint);
                masteryTracker?.ReportMastery(topicIndex, 1f);
            }
        }

        // t=0: সব শেল পুরো দেখা যায়; t=1: ভেতরের শেলগুলো শূন্য স্কেল পর্যন্ত, সামাজিক শেলের ইলেকট্রন বড় হয়।
        void ApplyPeel(float t)
        {
            // Clamping keeps the scales in range even if a caller passes a value outside 0..1.
            _peelCurrent = Mathf.Clamp01(t);
            // Below the halfway point the idle instruction is written again on every call.
            if (instructionText && _peelCurrent < 0.5f) instructionText.text = MultiLangText.Process(instructionIdle);
            if (socialShellLabelText && _peelCurrent < 0.999f) socialShellLabelText.text = "";

            // With no shells, lastIdx is -1 and the loop does nothing.
            int lastIdx = _shellPaths.Count - 1;
            for (int s = 0; s <= lastIdx; s++)
            {
                // Only the outermost shell, the last one built, counts as valence here. This
                // matches BuildAtom's use of the last fill entry.
                bool isValence = (s == lastIdx);
                var path = _shellPaths[s];
                var eles = _shellElectrons[s];

                if (isValence)
                {
                    // সবচেয়ে বাইরের শেল: একদমই সরানো হয় না, বরং ইলেকট্রন একটু বড় হয়।
                    float s01 = Mathf.Lerp(1f, valencePulseScale, _peelCurrent);
                    // The valence orbit keeps its full width at every peel value. Only its
                    // electrons grow.
                    if (path != null) path.SetWidthScale(1f);
                    foreach (var e in eles) { if (e != null) e.SetVisualScale(s01); }
                }
                else
                {
                    // ভেতরের/মধ্যের শেল: ক্রমশ 0 এ nudge (OrbitPath3D.SetWidthScale/
                    // ElectronOrbiter3D.SetVisualScale দিয়ে) - একদম unnatural snap না করে মসৃণ মিলিয়ে যাওয়া।
                    float s01 = 1f - _peelCurrent;
                    // Inner shells shrink linearly. For example, peel 0.4 gives a scale of 0.6,
                    // and peel 1 hides both the orbit width and the electrons completely.
                    if (path != null) path.SetWidthScale(s01);
                    foreach (var e in eles) { if (e != null) e.SetVisualScale(s01); }
                }
            }
        }
    }
}
