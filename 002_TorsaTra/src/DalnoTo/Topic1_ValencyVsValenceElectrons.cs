/*
 * Steps through a list of preset atoms and, for each one, builds a 3D nucleus and electron shells
 * and computes its valence figures through ValenceRules. The valency stays hidden until Guess is
 * called. Guess then locks the guess buttons, reveals the valency and the reasoning text prepared
 * at load time, and reports a mastery ratio to the tracker. LoadElement must run before Guess,
 * because it sets the valency to compare against and clears the flag that allows one guess per
 * element. Correct elements are remembered across element changes and re-enables, so progress only
 * grows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DalnoTo
{
    /// <summary>
    /// Module 2 Topic 1 — ভ্যালেন্স ইলেকট্রন vs যোজনী (Valency vs Valence Electrons).
    ///
    /// The student sees the atom's shells with their electrons, paired with numbers and
    /// reasoning, and must GUESS the valency before the answer is revealed.
    /// </summary>
    public class Topic1_ValencyVsValenceElectrons : MonoBehaviour
    {
        /// <summary>
        /// Only the proton count drives the names, shell fill and valence rules; neutrons are
        /// passed only to the nucleus builder.
        /// </summary>
        [Header("উপাদান তালিকা (মিশ্রণ: 'দেওয়া' ও 'নেওয়া' দুই ধরনের মৌল)")]
        [SerializeField] private List<ValenceElementPreset> presets = new List<ValenceElementPreset>
        {
            new ValenceElementPreset { protons = 11, neutrons = 12 }, // Na — একটা দিয়ে দেয়
            new ValenceElementPreset { protons = 17, neutrons = 18 }, // Cl — একটা নেয়
            new ValenceElementPreset { protons = 8,  neutrons = 8  }, // O  — দুইটা নেয়
            new ValenceElementPreset { protons = 12, neutrons = 12 }, // Mg — দুইটা দেয়
            new ValenceElementPreset { protons = 13, neutrons = 14 }, // Al — তিনটা দেয়
            new ValenceElementPreset { protons = 7,  neutrons = 7  }, // N  — তিনটা নেয়
            new ValenceElementPreset { protons = 6,  neutrons = 6  }  // C  — চারটা শেয়ার
        };
        [SerializeField] private Button nextElementButton;
        [SerializeField] private Button prevElementButton;

        [Header("Atom3DKit — গঠন উপাদান (Module 1-এর সাথে অভিন্ন)")]
        [SerializeField] private NucleusBuilder3D nucleus;
        [SerializeField] private OrbitPath3D orbitPathPrefab;
        [SerializeField] private GameObject electronPrefab;
        /// <summary>
        /// The radius of shell i is firstShellRadius + i * shellSpacing, so with the defaults the
        /// third shell (i = 2) sits at 1.3 + 2 * 0.75 = 2.8.
        /// </summary>
        [SerializeField] private float firstShellRadius   = 1.3f;
        [SerializeField] private float shellSpacing        = 0.75f;
        [SerializeField] private float orbitWidth          = 0.03f;
        /// <summary>
        /// The speed of shell i is max(electronMinSpeed, base - i * falloff): with the defaults, i
        /// = 2 gives 48 and i = 7 reaches the 18 floor.
        /// </summary>
        [SerializeField] private float electronBaseSpeed            = 60f;
        [SerializeField] private float electronSpeedFalloffPerShell = 6f;
        [SerializeField] private float electronMinSpeed              = 18f;
        /// <summary>
        /// Passed with the shell index to ShellLayout3D.TiltFor, which decides the rotation of each
        /// shell.
        /// </summary>
        [SerializeField] private Vector3[] shellTiltOverrides; // optional
        [SerializeField] private Color innerShellColor     = new Color(0.45f, 0.55f, 0.70f, 0.55f);
        [SerializeField] private Color innerElectronColor  = new Color(0.55f, 0.70f, 0.90f);
        /// <summary>
        /// The valence colours go only to the outermost shell; every inner shell uses the inner
        /// colours.
        /// </summary>
        [SerializeField] private Color valenceShellColor   = new Color(0.35f, 0.90f, 1.00f, 0.85f);
        [SerializeField] private Color valenceGlowColor    = new Color(0.65f, 0.95f, 1.00f);

        [Header("UI লেবেল")]
        [SerializeField] private TMP_Text elementNameText;
        [SerializeField] private TMP_Text valenceElectronText;
        [SerializeField] private TMP_Text valencyText;
        [SerializeField] private TMP_Text reasoningText;

        [Header("অনুমান করো — যোজনী কত? (৪টা বাটন, 1-4)")]
        [SerializeField] private List<Button> guessButtons;
        [SerializeField] private TMP_Text guessFeedbackText;
        [SerializeField] private Color defaultTextColor = new Color(0.9f, 0.9f, 0.9f);
        [SerializeField] private Color correctColor     = new Color(0.25f, 0.8f, 0.35f);
        [SerializeField] private Color wrongColor       = new Color(0.9f, 0.35f, 0.35f);

        [Header("Copy (বাংলা)")]
        [SerializeField, TextArea] private string reasoningGives   = "পকেটে {0}টা ইলেকট্রন — এতগুলো বহন করার চেয়ে দিয়ে দেওয়াই সহজ। তাই যোজনী = {0}।";
        [SerializeField, TextArea] private string reasoningNeeds   = "পকেটে {0}টা ইলেকট্রন, কিন্তু টেবিল পূর্ণ করতে লাগে আর {1}টা — তাই যোজনী = {1}, {0} নয়!";
        [SerializeField, TextArea] private string reasoningNoble   = "টেবিল আগে থেকেই পূর্ণ — তাই যোজনী = 0, কারও দরকার নেই।";
        /// <summary>
        /// {0} receives the element symbol; both feedback formats below receive the true valency as
        /// {0}.
        /// </summary>
        [SerializeField, TextArea] private string guessPromptFormat = "তোমার কী মনে হয়, {0}-এর যোজনী কত?";
        [SerializeField, TextArea] private string feedbackCorrect   = "✅ ঠিক! যোজনী সত্যিই {0}।";
        [SerializeField, TextArea] private string feedbackWrongFormat = "❌ আসল যোজনী {0} — উপরের ব্যাখ্যাটা আবার পড়ো।";

        [Header("ভূমিকা কার্ড")]
        [SerializeField] private TopicIntroOverlay introOverlay;
        [SerializeField, TextArea] private string introTitle = "পকেটের টাকা বনাম খরচের হিসাব";
        [SerializeField, TextArea] private string introBody =
            "🎯 তুমি শিখবে: 'ভ্যালেন্স ইলেকট্রন' আর 'যোজনী' - এই দুটো এক জিনিস নয়! ভ্যালেন্স ইলেকট্রন হলো তোমার পকেটে কত টাকা আছে। যোজনী হলো স্থিতিশীল হতে তোমাকে আসলে কত খরচ করতে বা ধার করতে হবে। প্রতিটা মৌল দেখো, তারপর নিজে অনুমান করে দেখো।";

        [Header("পরবর্তী ধাপের ইঙ্গিত")]
        [SerializeField] private TMP_Text nextStepHintText;
        [SerializeField, TextArea] private string nextStepHint = "✅ সব মৌল হয়ে গেছে! এখন উপরের ট্যাব থেকে '২.২ যৌগমূলক'-এ যাও।";

        [Header("Mastery")]
        [SerializeField] private ModuleMasteryTracker masteryTracker;
        /// <summary>
        /// The position this topic reports under in the mastery tracker.
        /// </summary>
        [SerializeField] private int topicIndex;

        private int _index;
        private readonly List<OrbitPath3D> _shellPaths = new List<OrbitPath3D>();
        private readonly List<List<ElectronOrbiter3D>> _shellElectrons = new List<List<ElectronOrbiter3D>>();
        /// <summary>
        /// Set by LoadElement from the proton count and compared against the guess in Guess.
        /// </summary>
        private int _currentValency;
        /// <summary>
        /// Built at load time but written to the reasoning label only after a guess, so the answer
        /// is not shown early.
        /// </summary>
        private string _cachedReasoning;
        /// <summary>
        /// True once a guess is made for the current element; Guess returns at once while it is
        /// set.
        /// </summary>
        private bool _answered;
        /// <summary>
        /// Counts elements guessed correctly at least once; each element counts only once, so
        /// revisiting elements cannot push the reported ratio past one.
        /// </summary>
        private int _correctCount;
        /// <summary>
        /// Keys are preset positions rather than proton numbers, so two presets of the same element
        /// count separately.
        /// </summary>
        private readonly HashSet<int> _correctElements = new HashSet<int>();

        private void OnEnable()
        {
            if (nextElementButton) nextElementButton.onClick.AddListener(NextElement);
            if (prevElementButton) prevElementButton.onClick.AddListener(PrevElement);
            introOverlay?.ShowOnce(introTitle, introBody, null);
            // Each enable restarts at the first preset, while the set of correct elements is kept.
            LoadElement(0);
        }

        private void OnDisable()
        {
            if (nextElementButton) nextElementButton.onClick.RemoveListener(NextElement);
            if (prevElementButton) prevElementButton.onClick.RemoveListener(PrevElement);
        }

        public void NextElement()
        {
            if (presets.Count == 0) return;
            // Wraps forward: with 7 presets, index 6 goes to 0.
            _index = (_index + 1) % presets.Count;
            LoadElement(_index);
        }

        public void PrevElement()
        {
            if (presets.Count == 0) return;
            // Adding Count before the remainder keeps the result non-negative, since C# % keeps
            // the sign of the left operand: index 0 gives (0 - 1 + 7) % 7 = 6.
            _index = (_index - 1 + presets.Count) % presets.Count;
            LoadElement(_index);
        }

        private void LoadElement(int idx)
        {
            if (presets.Count == 0) return;
            _index = idx;
            var preset = presets[idx];
            int p = preset.protons;

            // The atom is rebuilt before the labels, and BuildAtom clears the previous shells
            // first.
            BuildAtom(preset);

            ElementInfo info = PeriodicTableData.Get(p);
            int pocket = ValenceRules.ValenceElectronCount(p);
            int needed = ValenceRules.ElectronsNeededToFill(p);
            _currentValency = ValenceRules.Valency(p);
            bool gives = ValenceRules.EasierToGiveAway(p);
            // A full outer shell takes priority in the reasoning choice below, whatever
            // EasierToGiveAway returns.
            bool noble = ValenceRules.IsFullShell(p);

            if (elementNameText)
                elementNameText.text = Utilities.TextRenderSystem.MultiLangText.Process($"{info.NameBangla} ({info.Symbol})");
            if (valenceElectronText)
                valenceElectronText.text = Utilities.TextRenderSystem.MultiLangText.Process($"পকেটের টাকা (ভ্যালেন্স ইলেকট্রন): {pocket}");

            // The order is: full shell, then giving, then needing; for example, pocket 6 and
            // needed 2 fill reasoningNeeds as 6 and 2.
            string reasoning = noble ? reasoningNoble
                : gives ? string.Format(reasoningGives, pocket)
                : string.Format(reasoningNeeds, pocket, needed);
            _cachedReasoning = Utilities.TextRenderSystem.MultiLangText.Process(reasoning);

            // Shows a placeholder so the student guesses before seeing the answer.
            if (valencyText)
                valencyText.text = Utilities.TextRenderSystem.MultiLangText.Process("যোজনী: ???");
            if (reasoningText)
                reasoningText.text = "";

            // Resetting the flag and turning the buttons back on allows exactly one new guess for
            // this element.
            _answered = false;
            if (guessFeedbackText)
            {
                guessFeedbackText.text = Utilities.TextRenderSystem.MultiLangText.Process(string.Format(guessPromptFormat, info.Symbol));
                guessFeedbackText.color = defaultTextColor;
            }
            foreach (var btn in guessButtons)
                if (btn) btn.interactable = true;

            // The hint is cleared here and written again only when the last preset is answered.
            if (nextStepHintText) nextStepHintText.text = "";
        }

        public void Guess(int guessedValency)
        {
            if (_answered) return;
            _answered = true;
            foreach (var btn in guessButtons)
                if (btn) btn.interactable = false;

            bool correct = guessedValency == _currentValency;
            // Only a correct guess touches the set; Add returns false for an element already
            // counted, so the count rises once per element.
            if (correct && _correctElements.Add(_index)) _correctCount++;
            // Reported on every guess, right or wrong: 3 distinct correct elements out of 7
            // presets report 3/7 ≈ 0.43, and Max keeps the divisor at 1 when the list is empty.
            masteryTracker?.ReportMastery(topicIndex, (float)_correctCount / Mathf.Max(1, presets.Count));

            if (valencyText)
                valencyText.text = Utilities.TextRenderSystem.MultiLangText.Process($"যোজনী: {_currentValency}");
            if (reasoningText)
                reasoningText.text = _cachedReasoning;

            if (guessFeedbackText)
            {
                guessFeedbackText.text = Utilities.TextRenderSystem.MultiLangText.Process(correct
                    ? string.Format(feedbackCorrect, _currentValency)
                    : string.Format(feedbackWrongFormat, _currentValency));
                guessFeedbackText.color = correct ? correctColor : wrongColor;
            }
            if (correct) AudioManager.Success(); else AudioManager.Error();

            // The hint depends only on answering the last preset, not on whether that answer or
            // the earlier ones were right.
            if (_index == presets.Count - 1 && nextStepHintText)
                nextStepHintText.text = Utilities.TextRenderSystem.MultiLangText.Process(nextStepHint);
        }

        private void BuildAtom(ValenceElementPreset preset)
        {
            ClearShells();
            int p = preset.protons;
            if (nucleus != null)
                nucleus.BuildElement(preset.protons, preset.neutrons, 0);

            // The array length is the number of shells, and the last entry is the valence shell.
            int[] shellFill = ValenceRules.ShellFill(p);

            for (int i = 0; i < shellFill.Length; i++)
            {
                bool isValenceShell = i == shellFill.Length - 1;
                OrbitPath3D shellPath = null;
                if (orbitPathPrefab != null)
                {
                    // Electrons are later parented under this shell, so destroying the shell in
                    // ClearShells removes its electrons too.
                    shellPath = Instantiate(orbitPathPrefab, transform);
                    // The prefab may be saved inactive, so the copy is switched on before use.
                    if (!shellPath.gameObject.activeSelf) shellPath.gameObject.SetActive(true);
                    shellPath.transform.localPosition = Vector3.zero;
                    shellPath.transform.localRotation = ShellLayout3D.TiltFor(i, shellTiltOverrides);
                    float radius = firstShellRadius + i * shellSpacing;
                    shellPath.Draw(radius,
                        isValenceShell ? valenceShellColor : innerShellColor,
                        orbitWidth);
                }
                // A null entry is still added when there is no prefab, so list positions keep
                // matching shell indices.
                _shellPaths.Add(shellPath);

                var electronsOnShell = new List<ElectronOrbiter3D>();
                if (shellPath != null && electronPrefab != null)
                {
                    int count = shellFill[i];
                    float speed = Mathf.Max(electronMinSpeed, electronBaseSpeed - i * electronSpeedFalloffPerShell);
                    Color trailColor = isValenceShell ? valenceGlowColor : innerElectronColor;
                    for (int e = 0; e < count; e++)
                    {
                        var go = Instantiate(electronPrefab, shellPath.transform);
                        if (!go.activeSelf) go.SetActive(true);
                        var orbiter = go.GetComponent<ElectronOrbiter3D>();
                        if (orbiter != null)
                        {
                            // Spaces electrons evenly around the ring: with 4 electrons, the start
                            // angles are 0, 90, 180 and 270 degrees.
                            float startAngle = count > 0 ? (e / (float)count) * 360f : 0f;
                            orbiter.Init(shellPath, speed, startAngle);
                            orbiter.SetTrailColor(trailColor);
                        }
                        // The entry is added even when the prefab lacks an orbiter component, so
                        // the count per shell still matches shellFill.
                        electronsOnShell.Add(orbiter);
                    }
                }
                // Keep the list 1:1 per shell even when nothing was spawned, so electron[i] always
                // corresponds to the same shell index if anything iterates this later.
                _shellElectrons.Add(electronsOnShell);
            }
        }

        private void ClearShells()
        {
            foreach (var shell in _shellPaths)
                if (shell != null) Destroy(shell.gameObject);
            _shellPaths.Clear();
            // The electron lists are only cleared, not destroyed one by one, because their objects
            // are children of the shells destroyed above.
            _shellElectrons.Clear();
        }
    }
}
