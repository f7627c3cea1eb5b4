using _SSC.Script.Physic.Chapter2Motion;
using Utilities.TextRenderSystem;
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    public class EducationCarMotionOptimized : BaseMotionPhysicsOptimized
    {
        [SerializeField] private TextMeshProUGUI mathText;

        public PhysicsProperty propU, propV, propA, propT;
        public float simulationSpeed = 1f;
        public float extraDelay = 0.1f;

        [Header("--- Default Values ---")]
        public float defaultU = 2f; public float defaultV = 12f; public float defaultA = 1f; public float defaultT = 10f;

        public Image resultImage;
        public TextMeshProUGUI resultBlText;
        public TextMeshProUGUI resultShowText;
        public Button playButton;

        [Header("--- Result Pop ---")]
        public float popDuration = 0.45f;
        public float popOvershoot = 1.15f;
        public float popStartScale = 0.4f;
        public bool popUseUnscaledTime = true;

        private const string UnitVel = " ms<sup>-1</sup>";
        private const string UnitAcc = " ms<sup>-2</sup>";
        private const string TexVel = @"\ ms^{-1}";
        private const string TexAcc = @"\ ms^{-2}";
        private const string TexSec = @"\ s";

        private string _lblFinalVel, _lblAcc, _lblTime, _lblInitVel;

        // ---- Runtime state ----
        private Sequence _popSeq;
        private CanvasGroup _resultGroup;
        private Vector3 _resultBaseScale = Vector3.one;
        private bool _resultCached;
        private Coroutine _journeyRoutine;
        private bool _playHooked;
        private bool _journeyRunning;

        public bool debugLogs = true;
        private int _journeyStartFrame = -1;

        private void Log(string msg)
        {
            if (debugLogs) Debug.Log("[CarMotion] " + msg, this);
        }

        private static string F(float x) => x.ToString("F2");

        // Initializes all property sliders, hooks the play button, and hides the result panel.
        protected override void InitializeProperties()
        {
            propU.Initialize(defaultU, 0f, 100f, v => OnInputChanged(ref val_u, v));
            propV.Initialize(defaultV, 0f, 100f, v => OnInputChanged(ref val_v, v));
            propA.Initialize(defaultA, -20f, 20f, v => OnInputChanged(ref val_a, v));
            propT.Initialize(defaultT, 0f, 30f, v => OnInputChanged(ref val_t, v));
            HookPlayButton();
            SetResultImage(false);
        }

        // Wires playButton → StartJourneyResultTimer, warning if any scene reference is missing.
        private void HookPlayButton()
        {
            if (_playHooked) return;

            if (!playButton)
            {
                Debug.LogWarning(" playButton is NOT assigned in the Inspector!", this);
                // If the button is missing, the method returns without setting _playHooked, so a
                // later call can still hook it once the button is assigned.
                return;
            }
            if (!resultImage)
            {
                Debug.LogWarning(" resultImage is NOT assigned in the Inspector!", this);
            }
            // resultImage must never be this object (or a parent of it) -- hiding it would kill this script.
            else if (resultImage.gameObject == gameObject || transform.IsChildOf(resultImage.transform))
            {
                Debug.LogWarning(" resultImage must NOT be this object or its parent " +
                                 "(hiding it disables this script).", this);
            }

            // _playHooked keeps repeat InitializeProperties calls from adding duplicate listeners.
            // Duplicate listeners would start and restart the timer twice per click.
            playButton.onClick.AddListener(StartJourneyResultTimer);
            _playHooked = true;
            Log("Play button hooked.");
        }

        // Common handler for all 4 sliders
        private void OnInputChanged(ref float field, float value)
        {
            field = value;
            // While a journey is running, a slider change doesn't hide the panel, which is already
            // hidden. The journey end still shows the result.
            if (!_journeyRunning) SetResultImage(false);
            RefreshPreview();
        }

        // Resets to defaults, cancelling any in-flight journey/result.
        protected override void ResetDefaults()
        {
            CancelJourney();
            val_u = defaultU; val_v = defaultV; val_a = defaultA; val_t = defaultT;
            propU.ResetTo(defaultU);
            propV.ResetTo(defaultV);
            propA.ResetTo(defaultA);
            propT.ResetTo(defaultT);
        }

        // Locks the unknown property for the given mode and shows the matching equation.
        protected override void SetupUIForMode(int mode)
        {
            CancelJourney(); // cancel any in-flight journey/result when the mode changes
            propU.SetInteractable(true);
            propV.SetInteractable(true);
            propA.SetInteractable(true);
            propT.SetInteractable(true);

            switch (mode)
            {
                // Each mode locks the property that its solver overwrites. The indices must match
                // the keys registered in RegisterSolvers.
                case 0: propV.SetInteractable(false, "?"); break;
                case 1: propA.SetInteractable(false, "?"); break;
                case 2: propT.SetInteractable(false, "?"); break;
                case 3: propU.SetInteractable(false, "?"); break;
                // An unknown mode leaves every slider editable and activates no equation.
                default: return;
            }
            ActivateEquation(mode);
        }

        // Registers one solver per question mode (0=final velocity, 1=acceleration, 2=time, 3=initial velocity).
        protected override void RegisterSolvers()
        {
            // The labels must be cached before any solver can run, because SetResult reads these
            // fields.
            CacheLabels();
            _solvers.Add(0, SolveFinalVelocity);
            _solvers.Add(1, SolveAcceleration);
            _solvers.Add(2, SolveTime);
            _solvers.Add(3, SolveInitialVelocity);
        }

        // Translates result-panel headings once (allocates, so kept out of the solver path).
        private void CacheLabels()
        {
            _lblFinalVel = MultiLangText.Process("শেষবেগ");
            _lblAcc      = MultiLangText.Process("ত্বরণ");
            _lblTime     = MultiLangText.Process("সময়");
            _lblInitVel  = MultiLangText.Process("আদিবেগ");
        }

        // Solves v = u + at and shows the equation, steps and result.
        private void SolveFinalVelocity()
        {
            // With the defaults, u = 2, a = 1 and t = 10 give v = 2 + 1 × 10 = 12. That matches
            // defaultV, so all four defaults are consistent.
            val_v = val_u + val_a * val_t;
            string qU = F(val_u), qA = F(val_a), qT = F(val_t), accXT = F(val_a * val_t), ansV = F(val_v);

            SetQuestion($"একটি গাড়ি {qU}{UnitVel} বেগে যাত্রা শুরু করে {qA}{UnitAcc} সুষম ত্বরণে {qT} s সেকেন্ড চলল। " +
                        $"{qT} s সেকেন্ড পর গাড়িটির শেষবেগ কত হবে?");

            // Each line ends in a literal "\\" line break. In the interpolated verbatim strings,
            // "{{" and "}}" give single LaTeX braces.
            feedbackText.text =
                $@"v = u + at \\" +
                $@"\Rightarrow v = {qU} + ({qA} \times {qT}) \\" +
                $@"\Rightarrow v = {qU} + {accXT} \\" +
                $@"= \mathbf{{{ansV}{TexVel}}}";

            propV.SetCalculatedValue(val_v);
            SetResult(_lblFinalVel, "v", val_v, UnitVel);
        }

        // Solves a = (v - u) / t and shows the equation, steps and result.
        private void SolveAcceleration()
        {
            // With t of zero or less, the solver returns and leaves the previous question, steps
            // and result untouched.
            if (val_t <= 0) return;

            // For example, (12 - 2) / 10 = 1 ms^-2.
            val_a = (val_v - val_u) / val_t;
            string qU = F(val_u), qV = F(val_v), qT = F(val_t), accNum = F(val_v - val_u), ansA = F(val_a);

            SetQuestion($"একটি গাড়ি {qU}{UnitVel} বেগে যাত্রা শুরু করে {qT} s সেকেন্ড পর {qV}{UnitVel} বেগ প্রাপ্ত হলো। " +
                        $"গাড়িটির ত্বরণ নির্ণয় করো।");

            feedbackText.text =
                $@"a = \frac{{v - u}}{{t}} \\" +
                $@"\Rightarrow a = \frac{{{qV} - {qU}}}{{{qT}}} \\" +
                $@"\Rightarrow a = \frac{{{accNum}}}{{{qT}}} \\" +
                $@"= \mathbf{{{ansA}{TexAcc}}}";

            propA.SetCalculatedValue(val_a);
            SetResult(_lblAcc, "a", val_a, UnitAcc);
        }

        // Solves t = (v - u) / a; guards against division by zero and negative time.
        private void SolveTime()
        {
            // Approximately avoids dividing by a near-zero acceleration. A negative t means v
            // can't be reached from u with this a, so nothing is updated.
            if (Mathf.Approximately(val_a, 0)) return;
            // For example, u = 2, v = 12 and a = 1 give t = (12 - 2) / 1 = 10 s.
            float t = (val_v - val_u) / val_a;
            if (t < 0) return;

            val_t = t;
            string qU = F(val_u), qV = F(val_v), qA = F(val_a), accNum = F(val_v - val_u), ansT = F(val_t);

            SetQuestion($"একটি গাড়ি {qU}{UnitVel} আদিবেগে যাত্রা শুরু করে {qA}{UnitAcc} সুষম ত্বরণে চলতে থাকলে, " +
                        $"কত সময় পর গাড়িটির শেষবেগ {qV}{UnitVel} হবে?");

            feedbackText.text =
                $@"t = \frac{{v - u}}{{a}} \\" +
                $@"\Rightarrow t = \frac{{{qV} - {qU}}}{{{qA}}} \\" +
                $@"\Rightarrow t = \frac{{{accNum}}}{{{qA}}} \\" +
                $@"= \mathbf{{{ansT}{TexSec}}}";

            propT.SetCalculatedValue(val_t);
            SetResult(_lblTime, "t", val_t, " s");
        }

        // Solves u = v - at and shows the equation, steps and result.
        private void SolveInitialVelocity()
        {
            // For example, 12 - 1 × 10 = 2. The result can be negative when at is greater than v.
            // It is shown as computed.
            val_u = val_v - val_a * val_t;
            string qV = F(val_v), qA = F(val_a), qT = F(val_t), accXT = F(val_a * val_t), ansU = F(val_u);

            SetQuestion($"একটি গাড়ি {qA}{UnitAcc} সুষম ত্বরণে {qT} s সেকেন্ড চলার পর এর শেষবেগ {qV}{UnitVel} হলো। " +
                        $"গাড়িটি কত বেগে যাত্রা শুরু করেছিল?");

            feedbackText.text =
                $@"u = v - at \\" +
                $@"\Rightarrow u = {qV} - ({qA} \times {qT}) \\" +
                $@"\Rightarrow u = {qV} - {accXT} \\" +
                $@"= \mathbf{{{ansU}{TexVel}}}";

            propU.SetCalculatedValue(val_u);
            SetResult(_lblInitVel, "u", val_u, UnitVel);
        }

        // Shows the given question text in the mathText panel.
        private void SetQuestion(string raw)
        {
            if (mathText) mathText.text = MultiLangText.Process(raw);
        }

        // Fills the result panel's label and "symbol = value unit" line.
        private void SetResult(string label, string symbol, float value, string unit)
        {
            if (resultBlText) resultBlText.text = label;
            // The value here uses the default ToString, so it can show more decimals than the
            // two-place F() used in the steps.
            if (resultShowText) resultShowText.text = symbol + " = " + (value.ToString() + unit);
        }

        // Starts the journey timer coroutine; ignored if the object is disabled.
        private void StartJourneyResultTimer()
        {
            Log("Play clicked.");

            // Coroutines cannot start on an inactive GameObject.
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("[CarMotion] Script/GameObject is inactive, cannot start timer.", this);
                return;
            }

            StopJourneyRoutine();
            SetResultImage(false);      // start with the result hidden

            _journeyRunning   = true;
            _journeyStartFrame = Time.frameCount;
            _journeyRoutine   = StartCoroutine(JourneyRoutine());
        }

        // Waits t seconds (scaled by simulationSpeed/extraDelay) and then fires OnJourneyComplete.
        private IEnumerator JourneyRoutine()
        {
            // The one-frame yield also means the duration is read from val_t after any input or
            // solver changes made on the same frame as Play.
            yield return null; // one-frame settle before sampling Time values

            // Clamping the speed to 0.01 keeps the division finite when simulationSpeed is zero or
            // negative. For example, t = 10, speed = 2 and extraDelay = 0.1 gives a wait of 10 / 2
            // + 0.1 = 5.1 s.
            float speed = Mathf.Max(0.01f, simulationSpeed);
            // A negative val_t is clamped to 0, so only extraDelay is waited.
            float t     = Mathf.Max(0f, val_t);
            float wait  = t / speed + Mathf.Max(0f, extraDelay);

            Log($"Journey started. t = {val_t:F2}s, waiting {wait:F2}s (scaled time, timeScale = {Time.timeScale}).");
            // WaitForSeconds never completes while timeScale is 0, so a paused game falls back to
            // real time and the result can still appear.
            if (Time.timeScale > 0f)       yield return new WaitForSeconds(wait);
            else                           yield return new WaitForSecondsRealtime(wait);

            // The flags are cleared before the panel is shown, so input changes after this point
            // hide the result again as usual.
            _journeyRoutine  = null;
            _journeyRunning  = false;
            Log("Journey complete -> showing result.");
            OnJourneyComplete();
        }

        // Stops the journey coroutine if it is running.
        private void StopJourneyRoutine()
        {
            if (_journeyRoutine != null) StopCoroutine(_journeyRoutine);
            _journeyRoutine = null;
            _journeyRunning = false;
        }

        // Cancels any in-flight journey/result (skipped on the same frame Play was clicked).
        private void CancelJourney()
        {
            // Play and a reset or mode change can land on the same frame. Without this guard the
            // timer Play just started would be stopped and the result hidden before the first
            // wait.
            if (_journeyRunning && Time.frameCount == _journeyStartFrame)
            {
                Log("Cancel ignored (same frame as Play).");
                return;
            }

            if (_journeyRunning) Log("Journey cancelled (reset / mode change).");
            StopJourneyRoutine();
            SetResultImage(false);
        }

        // Triggered when the journey completes -> shows the result with a pop animation.
        private void OnJourneyComplete()
        {
            SetResultImage(true);
        }

        [ContextMenu("Test Show Result")]
        private void TestShowResult() => OnJourneyComplete();

        // ---- Result image: cache -> pop in / DOTween reset on hide ----
        private void CacheResultImage()
        {
            if (_resultCached || !resultImage) return;

            // The base scale is captured only once, before any pop changes it. A later capture
            // would store a mid-animation scale.
            _resultBaseScale = resultImage.transform.localScale;
            _resultGroup = resultImage.GetComponent<CanvasGroup>();
            if (!_resultGroup)
                _resultGroup = resultImage.gameObject.AddComponent<CanvasGroup>();

            _resultCached = true;
        }

        // Kills the active pop sequence (safe no-op if not running).
        private void KillPop()
        {
            if (_popSeq != null && _popSeq.IsActive()) _popSeq.Kill();
            _popSeq = null;
        }

        // Restores the result image's captured scale and alpha to their base state.
        private void RestoreResultImageState()
        {
            if (!resultImage || !_resultCached) return;
            resultImage.transform.localScale = _resultBaseScale;
            if (_resultGroup) _resultGroup.alpha = 1f;
        }

        // Shows/hides the result image, with a DOTween pop animation when shown.
        private void SetResultImage(bool on)
        {
            if (!resultImage) return;

            Transform parent = resultImage.transform.parent;
            if (on && parent && !parent.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("[CarMotion] resultImage's parent is inactive, " +
                                 "panel can't be seen.", this);
            }

            CacheResultImage();
            // Any running pop is killed first, so a hide during a pop doesn't leave a tween
            // writing scale or alpha to an inactive object.
            KillPop(); // cancel any previous animation

            if (!on)
            {
                // Scale and alpha are restored before deactivating, so the next show starts its
                // pop from the true base scale.
                RestoreResultImageState();   // reset to base (no stuck transform)
                resultImage.gameObject.SetActive(false);
                return;
            }

            // The object is activated before the tween starts. The warning above only reports an
            // inactive parent. It doesn't activate it.
            resultImage.gameObject.SetActive(true);

            Transform t = resultImage.transform;
            // The minimum duration is 0.05 s. With the default 0.45 s, the overshoot takes 0.27 s,
            // the fade runs alongside it for about 0.2 s, and the settle takes 0.18 s, about 0.45
            // s in total.
            float d = Mathf.Max(0.05f, popDuration);

            // starting state: small + transparent
            t.localScale = _resultBaseScale * Mathf.Max(0.01f, popStartScale);
            if (_resultGroup) _resultGroup.alpha = 0f;

            // pop sequence: scale up with overshoot -> fade in -> settle
            _popSeq = DOTween.Sequence()
                .Append(t.DOScale(_resultBaseScale * popOvershoot, d * 0.6f).SetEase(Ease.OutBack));

            if (_resultGroup)
                _popSeq.Join(_resultGroup.DOFade(1f, d * 0.45f));

            // SetUpdate with unscaled time lets the pop play while timeScale is 0. SetLink ties
            // the sequence's lifetime to the result object.
            _popSeq.Append(t.DOScale(_resultBaseScale, d * 0.4f).SetEase(Ease.OutQuad))
                   .SetUpdate(popUseUnscaledTime)   // optionally ignore timeScale
                   .SetLink(resultImage.gameObject);  // auto kill on destroy
        }
    }
}
