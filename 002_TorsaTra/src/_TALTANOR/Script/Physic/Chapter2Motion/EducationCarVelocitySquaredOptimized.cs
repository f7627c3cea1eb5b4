/*
 * Solves v² = u² + 2as for whichever of v, u, a or s the current mode (0 to 3) hides. It writes a
 * worded question and a step-by-step derivation, then derives a travel time. Input callbacks write
 * into the val_ fields and hide any stale result panel. Play starts a coroutine that waits for
 * that time, scaled by simulationSpeed, plus extraDelay. The panel pops in with a DOTween
 * scale-and-fade only if the last solve produced a valid time. Resets and mode changes cancel a
 * running wait and hide the panel.
 */
using Utilities.TextRenderSystem;
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    public class EducationCarVelocitySquaredOptimized : BaseMotionPhysicsOptimized
    {
        [SerializeField] private TextMeshProUGUI mathText;

        [Header("--- Inputs ---")]
        public PhysicsProperty propU;
        public PhysicsProperty propV;
        public PhysicsProperty propA;
        public PhysicsProperty propS;

        [Header("--- Result ---")]
        public Image resultImage;
        public TextMeshProUGUI resultBlText;
        public TextMeshProUGUI resultShowText;

        [Header("--- Journey ---")]
        public Button playButton;
        /// <summary>
        /// Divides the solved time, and is clamped to at least 0.01 in JourneyRoutine. For example,
        /// t = 4 s, speed 2 and extraDelay 0.1 give a wait of 2.1 s.
        /// </summary>
        public float simulationSpeed = 1f;
        public float extraDelay = 0.1f;

        [Header("--- Default Values ---")]
        public float defaultU = 20f;
        public float defaultV = 22f;
        public float defaultA = 1.5f;
        public float defaultS = 75f;

        [Header("--- Result Pop ---")]
        public float popDuration = 0.45f;
        /// <summary>
        /// The pop first scales to base × overshoot, then settles back to base scale, so values
        /// above 1 give a bounce.
        /// </summary>
        public float popOvershoot = 1.15f;
        public float popStartScale = 0.4f;
        /// <summary>
        /// Passed to the sequence's SetUpdate, so with true the pop still plays while
        /// Time.timeScale is 0.
        /// </summary>
        public bool popUseUnscaledTime = true;

        [Header("--- Debug ---")]
        public bool debugLogs = true;

        /// <summary>
        /// The Unit* strings use TextMeshPro &lt;sup&gt; rich text for the question and result
        /// labels. The Tex* strings use "\ " spacing and ^{…} inside the derivation markup.
        /// </summary>
        private const string UnitVel = " ms<sup>-1</sup>";
        private const string UnitAcc = " ms<sup>-2</sup>";
        private const string UnitDist = " m";

        private const string TexVel = "\\ ms^{-1}";
        private const string TexAcc = "\\ ms^{-2}";
        private const string TexDist = "\\ m";

        private string _lblFinalVel;
        private string _lblInitVel;
        private string _lblAcc;
        private string _lblDist;

        private Sequence _popSeq;
        private CanvasGroup _resultGroup;
        /// <summary>
        /// Captured once, on the first SetResultImage call, and restored on every hide, so repeated
        /// pops never compound the scale.
        /// </summary>
        private Vector3 _resultBaseScale = Vector3.one;
        private bool _resultCached;

        private Coroutine _journeyRoutine;
        private bool _playHooked;
        private bool _journeyRunning;
        /// <summary>
        /// The frame on which Play was clicked; CancelJourney compares against it.
        /// </summary>
        private int _journeyStartFrame = -1;
        /// <summary>
        /// Set by FinishSolve and ShowError, and read only when the journey wait ends, to decide
        /// whether the panel appears.
        /// </summary>
        private bool _hasValidResult;

        /// <summary>
        /// F always shows two decimals for derivation steps, while R drops trailing zeros for the
        /// result label. For example, 22.5 gives "22.50" and "22.5".
        /// </summary>
        private static string F(float x) => x.ToString("F2");
        private static string R(float x) => x.ToString("0.##");

        private void Log(string msg)
        {
            if (debugLogs) Debug.Log($"[CarVelocitySq] {msg}", this);
        }

        protected override void InitializeProperties()
        {
            // The bounds passed are u 0–50, v 0–60, a −20 to 20 and s 0–500, so only acceleration
            // may be negative. Each callback writes into its matching val_ field by reference.
            propU.Initialize(defaultU, 0f, 50f, v => OnInputChanged(ref val_u, v));
            propV.Initialize(defaultV, 0f, 60f, v => OnInputChanged(ref val_v, v));
            propA.Initialize(defaultA, -20f, 20f, v => OnInputChanged(ref val_a, v));
            propS.Initialize(defaultS, 0f, 500f, v => OnInputChanged(ref val_s, v));

            // Hook the PLAY button HERE, before any mode/reset logic can interfere.
            HookPlayButton();

            // Make sure the result panel starts hidden and in its known state.
            SetResultImage(false);
        }

        private void HookPlayButton()
        {
            // Guards against adding the listener twice, which would run StartJourneyResultTimer
            // twice per click.
            if (_playHooked) return;

            if (!playButton)
            {
                Debug.LogWarning("[CarVelocitySq] playButton is NOT assigned in the Inspector!", this);
                return;
            }

            // Sanity checks so a mis-assigned panel shows up clearly.
            if (!resultImage)
            {
                Debug.LogWarning("[CarVelocitySq] resultImage is NOT assigned in the Inspector!", this);
            }
            else if (resultImage.gameObject == gameObject || transform.IsChildOf(resultImage.transform))
            {
                Debug.LogWarning("[CarVelocitySq] resultImage must NOT be this object or its parent.", this);
            }

            // The warnings above do not block hooking; the button works even without a panel.
            playButton.onClick.AddListener(StartJourneyResultTimer);
            _playHooked = true;
            Log("Play button hooked.");
        }

        private void OnInputChanged(ref float field, float value)
        {
            // Written before RefreshPreview so the preview reads the new value.
            field = value;
            // Hide the stale result (if any) and refresh the question preview.
            if (!_journeyRunning) SetResultImage(false);
            RefreshPreview();
        }

        protected override void ResetDefaults()
        {
            // A full reset should also kill any in-flight journey.
            CancelJourney();

            val_u = defaultU; val_v = defaultV; val_a = defaultA; val_s = defaultS;

            propU.ResetTo(defaultU);
            propV.ResetTo(defaultV);
            propA.ResetTo(defaultA);
            propS.ResetTo(defaultS);
        }

        // ---------------- MODES ----------------

        protected override void SetupUIForMode(int mode)
        {
            // Mode changed -> the old result must disappear.
            CancelJourney();

            // Everything is unlocked first so the property locked by the previous mode does not
            // stay locked.
            propU.SetInteractable(true);
            propV.SetInteractable(true);
            propA.SetInteractable(true);
            propS.SetInteractable(true);

            switch (mode)
            {
                case 0: propV.SetInteractable(false, "?"); break;
                case 1: propU.SetInteractable(false, "?"); break;
                case 2: propA.SetInteractable(false, "?"); break;
                case 3: propS.SetInteractable(false, "?"); break;
                // An unknown mode leaves all four inputs editable and activates no equation.
                default: return;
            }
            ActivateEquation(mode);
        }

        protected override void RegisterSolvers()
        {
            // Labels are cached before the solvers that pass them to FinishSolve. The keys 0–3
            // match the mode numbers in SetupUIForMode.
            CacheLabels();
            _solvers.Add(0, SolveFinalVelocity);
            _solvers.Add(1, SolveInitialVelocity);
            _solvers.Add(2, SolveAcceleration);
            _solvers.Add(3, SolveDistance);
        }

        private void CacheLabels()
        {
            _lblFinalVel = MultiLangText.Process("শেষবেগ");
            _lblInitVel = MultiLangText.Process("আদিবেগ");
            _lblAcc = MultiLangText.Process("ত্বরণ");
            _lblDist = MultiLangText.Process("দূরত্ব");
        }

        // ---------------- SOLVERS ----------------

        private void SolveFinalVelocity()
        {
            // With the defaults u = 20, a = 1.5 and s = 75, this gives 400 + 225 = 625, so v = 25
            // and CalcTime then gives t = (25 − 20) / 1.5 ≈ 3.33 s. A negative a can make this
            // negative, e.g. u = 10, a = −2, s = 50 gives −100, which ends in the error.
            float insideSqrt = (val_u * val_u) + (2 * val_a * val_s);
            if (insideSqrt < 0) { ShowError("Error: no real solution"); return; }

            // Only the positive root is taken.
            val_v = Mathf.Sqrt(insideSqrt);

            string u = F(val_u), a = F(val_a), s = F(val_s), v = F(val_v);
            SetQuestion($"একটি গাড়ি {u}{UnitVel} বেগে যাত্রা শুরু করে, {a}{UnitAcc} সুষম ত্বরণে {s}{UnitDist} দূরত্ব অতিক্রম করলে শেষবেগ কত হবে?");

            float p1 = val_u * val_u, p2 = 2 * val_a * val_s, inner = p1 + p2;

            // In these strings "\\\\" puts a double backslash, the line break of the derivation
            // markup, into the text, and "{{" or "}}" yields a literal brace.
            feedbackText.text = "v^2 = u^2 + 2as \\\\" +
                                $"\\Rightarrow v^2 = {u}^2 + 2 \\times {a} \\times {s} \\\\" +
                                $"\\Rightarrow v^2 = {F(p1)} + {F(p2)} \\\\" +
                                $"\\Rightarrow v^2 = {F(inner)} \\\\" +
                                $"\\Rightarrow v = \\sqrt{{{F(inner)}}} \\\\" +
                                $"= \\mathbf{{{v}{TexVel}}}";

            propV.SetCalculatedValue(val_v);
            FinishSolve(_lblFinalVel, "v", val_v, UnitVel);
        }

        private void SolveInitialVelocity()
        {
            // With v = 22, a = 1.5 and s = 75, this gives 484 − 225 = 259, so u ≈ 16.09 and t ≈
            // (22 − 16.09) / 1.5 ≈ 3.94 s.
            float insideSqrt = (val_v * val_v) - (2 * val_a * val_s);
            if (insideSqrt < 0) { ShowError("Error: no real solution"); return; }

            val_u = Mathf.Sqrt(insideSqrt);

            string v = F(val_v), a = F(val_a), s = F(val_s), u = F(val_u);
            SetQuestion($"একটি গাড়ি {a}{UnitAcc} সুষম ত্বরণে চলে {s}{UnitDist} দূরত্ব অতিক্রম করার পর বেগের মান {v}{UnitVel} হলে গাড়িটি কত বেগে যাত্রা শুরু করেছিল?");

            float p1 = val_v * val_v, p2 = 2 * val_a * val_s, inner = p1 - p2;

            feedbackText.text = "v^2 = u^2 + 2as \\\\" +
                                $"\\Rightarrow u^2 = v^2 - 2as \\\\" +
                                $"\\Rightarrow u^2 = {v}^2 - 2 \\times {a} \\times {s} \\\\" +
                                $"\\Rightarrow u^2 = {F(p1)} - {F(p2)} \\\\" +
                                $"\\Rightarrow u^2 = {F(inner)} \\\\" +
                                $"\\Rightarrow u = \\sqrt{{{F(inner)}}} \\\\" +
                                $"= \\mathbf{{{u}{TexVel}}}";

            propU.SetCalculatedValue(val_u);
            FinishSolve(_lblInitVel, "u", val_u, UnitVel);
        }

        private void SolveAcceleration()
        {
            // Division by 2s follows, so s near zero is rejected. With the defaults, a = (484 −
            // 400) / 150 = 0.56 and t = 2 / 0.56 ≈ 3.57 s.
            if (Mathf.Approximately(val_s, 0)) { ShowError("Error: s cannot be 0"); return; }

            float nV2 = val_v * val_v, nU2 = val_u * val_u, n = nV2 - nU2, d = 2 * val_s;
            val_a = n / d;

            string u = F(val_u), v = F(val_v), s = F(val_s), a = F(val_a);
            SetQuestion($"একটি গাড়ি {u}{UnitVel} বেগে যাত্রা শুরু করে, {s}{UnitDist} দূরত্ব অতিক্রম করার পর বেগের মান {v}{UnitVel} হলে গাড়িটি কত ত্বরণে গতিশীল ছিল?");

            feedbackText.text = "v^2 = u^2 + 2as \\\\" +
                                $"\\Rightarrow a = \\frac{{v^2 - u^2}}{{2s}} \\\\" +
                                $"\\Rightarrow a = \\frac{{{v}^2 - {u}^2}}{{2 \\times {s}}} \\\\" +
                                $"\\Rightarrow a = \\frac{{{F(n)}}}{{{F(d)}}} \\\\" +
                                $"= \\mathbf{{{a}{TexAcc}}}";

            propA.SetCalculatedValue(val_a);
            FinishSolve(_lblAcc, "a", val_a, UnitAcc);
        }

        private void SolveDistance()
        {
            // With the defaults, s = 84 / 3 = 28 m and t = (22 − 20) / 1.5 ≈ 1.33 s.
            if (Mathf.Approximately(val_a, 0)) { ShowError("Error: a cannot be 0"); return; }

            float nV2 = val_v * val_v, nU2 = val_u * val_u, n = nV2 - nU2, d = 2 * val_a;
            val_s = n / d;

            string u = F(val_u), v = F(val_v), a = F(val_a), s = F(val_s);
            SetQuestion($"একটি গাড়ি {u}{UnitVel} বেগে যাত্রা শুরু করে, {a}{UnitAcc} সুষম ত্বরণে চলতে থাকলে কত দূরত্ব অতিক্রম করলে শেষবেগ {v}{UnitVel} হবে?");

            feedbackText.text = "v^2 = u^2 + 2as \\\\" +
                                $"\\Rightarrow s = \\frac{{v^2 - u^2}}{{2a}} \\\\" +
                                $"\\Rightarrow s = \\frac{{{v}^2 - {u}^2}}{{2 \\times {a}}} \\\\" +
                                $"\\Rightarrow s = \\frac{{{F(n)}}}{{{F(d)}}} \\\\" +
                                $"= \\mathbf{{{s}{TexDist}}}";

            propS.SetCalculatedValue(val_s);
            FinishSolve(_lblDist, "s", val_s, UnitDist);

            // This is reached when CalcTime rejected the time. For example, u = 20, v = 22 and a =
            // −1.5 give s = −28 and t ≈ −1.33, so the note is appended after the derivation.
            if (!_hasValidResult)
                feedbackText.text += " \\\\ \\text{(Warning: check sign of a, motion cannot reach v from u)}";
        }

        /// <summary>
        /// CalcTime reads the val_ fields, so it must run after the solver has written the unknown.
        /// </summary>
        private void FinishSolve(string label, string symbol, float value, string unit)
        {
            // 1) Compute time FIRST. The result is ONLY valid if this succeeds.
            bool ok = CalcTime();

            // 2) Always populate the text (useful for debugging).
            if (resultBlText) resultBlText.text = label;
            // For example, this shows "v = 25 ms<sup>-1</sup>" for the default final-velocity
            // case.
            if (resultShowText) resultShowText.text = symbol + " = " + R(value) + unit;

            _hasValidResult = ok;

            // NOTE: intentionally does NOT show the panel here.
            // The panel appears only after the journey animation times out.
            // If the result is invalid we keep it hidden — and we always
            // explicitly hide it so a previous result never lingers.
            if (!ok) SetResultImage(false);
        }

        /// <summary>
        /// Uses t = (v − u) / a when |a| &gt; 0.001. Otherwise it falls back to s / u for constant
        /// speed, e.g. s = 75 and u = 20 give 3.75 s. With both a and u near zero the time is 0,
        /// which still counts as valid. Negative, NaN or infinite times are reset to 0 and reported
        /// as failure.
        /// </summary>
        private bool CalcTime()
        {
            if (Mathf.Abs(val_a) > 0.001f)
                val_t = (val_v - val_u) / val_a;
            else
                val_t = Mathf.Abs(val_u) > 0.001f ? val_s / val_u : 0f;

            if (val_t < 0f || float.IsNaN(val_t) || float.IsInfinity(val_t))
            {
                val_t = 0f;
                return false;
            }
            return true;
        }

        private void SetQuestion(string raw)
        {
            if (mathText) mathText.text = MultiLangText.Process(raw);
        }

        private void ShowError(string msg)
        {
            // Clears validity so a Play after a failed solve keeps the panel hidden, and replaces
            // the derivation text with the message.
            _hasValidResult = false;
            feedbackText.text = msg;
            SetResultImage(false);
        }

        // ---------------- JOURNEY ----------------

        private void StartJourneyResultTimer()
        {
            Log("Play clicked.");

            // StartCoroutine fails on an inactive behaviour, so the click is refused here with a
            // warning.
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("[CarVelocitySq] Script/GameObject is inactive, cannot start timer.", this);
                return;
            }

            // Only one timer runs at a time, and each click restarts from a hidden panel.
            StopJourneyRoutine();
            SetResultImage(false);

            _journeyRunning = true;
            _journeyStartFrame = Time.frameCount;
            _journeyRoutine = StartCoroutine(JourneyRoutine());
        }

        private IEnumerator JourneyRoutine()
        {
            // ALWAYS wait at least 1 frame before showing the result, so
            // even a 0s journey animates in cleanly instead of popping.
            yield return null;

            // For example, t = 3.33, speed 1 and extraDelay 0.1 give a wait of about 3.43 s. The
            // time is read after the first frame, not at click time.
            float speed = Mathf.Max(0.01f, simulationSpeed);
            float wait = Mathf.Max(0f, val_t) / speed + Mathf.Max(0f, extraDelay);

            Log($"Journey started. t = {val_t:F2}s, waiting {wait:F2}s.");

            // Scaled WaitForSeconds never finishes while timeScale is 0, so a realtime wait is
            // used then. The choice is made once, when the wait starts.
            if (Time.timeScale > 0f)
                yield return new WaitForSeconds(wait);
            else
                yield return new WaitForSecondsRealtime(wait);

            // Flags are cleared before the validity check, so later input changes hide the panel
            // again and CancelJourney sees no running journey.
            _journeyRoutine = null;
            _journeyRunning = false;

            if (!_hasValidResult)
            {
                Log("Journey complete, but result is invalid -> panel stays hidden.");
                yield break;
            }

            Log("Journey complete -> showing result.");
            OnJourneyComplete();
        }

        private void StopJourneyRoutine()
        {
            // The handle is nulled even when no coroutine exists, which keeps the flags consistent
            // for repeated calls.
            if (_journeyRoutine != null)
                StopCoroutine(_journeyRoutine);
            _journeyRoutine = null;
            _journeyRunning = false;
        }

        /// <summary>
        /// Called on reset / mode-change.
        /// If a journey was started THIS frame
        /// (Time.frameCount == _journeyStartFrame) the cancel is ignored.
        /// </summary>
        private void CancelJourney()
        {
            // Keeps a reset or mode change that runs in the same frame as the Play click from
            // stopping the timer that was just started.
            if (_journeyRunning && Time.frameCount == _journeyStartFrame)
            {
                Log("Cancel ignored (same frame as Play).");
                return;
            }

            if (_journeyRunning) Log("Journey cancelled (reset / mode change).");

            StopJourneyRoutine();
            SetResultImage(false);
        }

        private void OnJourneyComplete()
        {
            // Called ONLY after the journey timer has actually finished and the
            // result is valid.
            SetResultImage(true);
        }

        /// <summary>
        /// Available from the component's Inspector context menu; it shows the panel without the
        /// timer or the validity check.
        /// </summary>
        [ContextMenu("Test Show Result")]
        private void TestShowResult()
        {
            OnJourneyComplete();
        }

        // ---------------- RESULT IMAGE POP ----------------

        private void CacheResultImage()
        {
            // The base scale is read once, which happens during initialisation while the panel has
            // its authored scale. A CanvasGroup is added if missing so the fade always has a
            // target.
            if (_resultCached || !resultImage) return;

            _resultBaseScale = resultImage.transform.localScale;
            _resultGroup = resultImage.GetComponent<CanvasGroup>();
            if (!_resultGroup) _resultGroup = resultImage.gameObject.AddComponent<CanvasGroup>();
            _resultCached = true;
        }

        private void KillPop()
        {
            // Any running pop is killed before a new state is set, so two sequences never drive
            // the scale at once.
            if (_popSeq != null && _popSeq.IsActive()) _popSeq.Kill();
            _popSeq = null;
        }

        private void RestoreResultImageState()
        {
            // Returns the panel to base scale and full alpha so a hide during a pop does not leave
            // it shrunk or transparent for later use.
            if (!resultImage || !_resultCached) return;
            resultImage.transform.localScale = _resultBaseScale;
            if (_resultGroup) _resultGroup.alpha = 1f;
        }

        /// <summary>
        /// Shows/hides the resultImage. Showing plays a scale+fade-in
        /// DOTween sequence.
        /// </summary>
        private void SetResultImage(bool on)
        {
            if (!resultImage) return;

            Transform par = resultImage.transform.parent;
            // Only warns; the panel is still activated and tweened.
            if (on && par && !par.gameObject.activeInHierarchy)
            {
                Debug.LogWarning(" resultImage's parent is inactive, panel can't be seen.", this);
            }

            CacheResultImage();
            KillPop();

            if (!on)
            {
                RestoreResultImageState();
                resultImage.gameObject.SetActive(false);
                return;
            }

            // Show first, then tween the panel.
            resultImage.gameObject.SetActive(true);

            Transform t = resultImage.transform;
            // With the default 0.45 s, the first stage scales to 1.15× over 0.27 s with OutBack,
            // while the fade runs in parallel for about 0.2 s. The second stage settles to base
            // over 0.18 s, so the total is 0.45 s.
            float dur = Mathf.Max(0.05f, popDuration);

            t.localScale = _resultBaseScale * Mathf.Max(0.01f, popStartScale);
            if (_resultGroup) _resultGroup.alpha = 0f;

            _popSeq = DOTween.Sequence();
            _popSeq.Append(t.DOScale(_resultBaseScale * popOvershoot, dur * 0.6f)
                            .SetEase(Ease.OutBack));

            if (_resultGroup)
                _popSeq.Join(_resultGroup.DOFade(1f, dur * 0.45f));

            _popSeq.Append(t.DOScale(_resultBaseScale, dur * 0.4f)
                            .SetEase(Ease.OutQuad));

            _popSeq.SetUpdate(popUseUnscaledTime);
            // Links the sequence to the panel's GameObject so DOTween kills it when that object is
            // destroyed.
            _popSeq.SetLink(resultImage.gameObject);
        }
    }
}
