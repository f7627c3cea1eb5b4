/*
 * Solves the four forms of s = (u + v) / 2 × t for a car problem, one unknown per dropdown mode,
 * and shows the answer in a delayed pop-up. The base class calls InitializeProperties and
 * RegisterSolvers once at Start, calls ResetDefaults and SetupUIForMode on reset or mode change,
 * and runs the solver registered for the current mode on every preview refresh. Each solver writes
 * its unknown into the shared val_ fields, fills the question, steps and result text, and
 * recomputes val_a, which the base Update uses to move the car. The Play button starts a coroutine
 * that waits out the journey time and then pops resultImage in with a DOTween sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TexDrawLib;
using DG.Tweening;
using Utilities.TextRenderSystem;
using System.Collections;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    /// <summary>
    /// Optimized Educational Motion Script:
    /// Solves the car distance problems, with labels processed once in CacheLabels.
    /// </summary>
    public class EducationCarDistanceOptimized : BaseMotionPhysicsOptimized
    {   
        #region Fields & Constants
        /// <summary>
        /// Plain-text unit suffixes for the result line. They use a rich-text superscript because
        /// resultShowText is a TextMeshPro field, not TEXDraw.
        /// </summary>
        private const string UnitVel = " ms<sup>-1</sup>";
        private const string UnitDist = " m";
        private const string UnitSec = " s";
        private const string TexVel = "\\ ms^{-1}";
        private const string TexDist = "\\ m";
        private const string TexSec = "\\ s";
        
        /// <summary>
        /// Receives the question through SetQuestion. If it is left unassigned, the question is
        /// skipped silently.
        /// </summary>
        [SerializeField] private TextMeshProUGUI mathText;

        /// <summary>
        /// These values are the initial slider values and are restored by ResetDefaults. They agree
        /// with each other: with u = 10, v = 20 and t = 10, mode 0 gives s = 15 × 10 = 150, and
        /// mode 3 gives t = 300 / 30 = 10.
        /// </summary>
        [Header("--- Default Values ---")]
        public float defaultU = 10f, defaultV = 20f, defaultS = 150f, defaultT = 10f;

        /// <summary>
        /// Each property feeds one val_ field through OnInputChanged. In the active mode, the
        /// unknown's slider is locked and later shows the solver's calculated value.
        /// </summary>
        [Header("--- Inputs ---")]
        public PhysicsProperty propU, propV, propS, propT;

        [Header("--- Result ---")]
        public Image resultImage;
        /// <summary>
        /// resultBlText gets the cached label, and resultShowText gets "symbol = value unit".
        /// </summary>
        public TextMeshProUGUI resultBlText;
        public TextMeshProUGUI resultShowText;

        [Header("--- Journey ---")]
        public Button playButton;
        /// <summary>
        /// The journey wait is val_t divided by simulationSpeed (floored at 0.01), plus extraDelay.
        /// </summary>
        public float simulationSpeed = 1f;
        public float extraDelay = 0.1f;
        private Coroutine _journeyRoutine;
        /// <summary>
        /// Guards against adding the Play listener more than once.
        /// </summary>
        private bool _playHooked;

        [Header("--- Result Pop ---")]
        public float popDuration = 0.45f;
        public float popOvershoot = 1.15f;
        public float popStartScale = 0.4f;
        public bool popUseUnscaledTime = true;

        /// <summary>
        /// Gates only Log; the warnings are always written.
        /// </summary>
        [Header("--- Debug ---")]
        public bool debugLogs = true;

        // Labels (Processed once)
        private string _lblDist, _lblInitVel, _lblFinalVel, _lblTime;

        // Balloon pop / journey state
        private Sequence _popSeq;
        /// <summary>
        /// Captured once in CacheResultImage. Every pop target multiplies this value, so repeated
        /// pops never compound the scale.
        /// </summary>
        private Vector3 _resultBaseScale = Vector3.one;
        private CanvasGroup _resultGroup;
        private bool _resultCached;
        /// <summary>
        /// Stays true from a Play click until the wait ends or is stopped. While it is true, input
        /// changes leave the result visible. _journeyStartFrame lets CancelJourney recognise a
        /// cancel in the same frame as Play.
        /// </summary>
        private bool _journeyRunning;
        private int _journeyStartFrame = -1;
        #endregion

        #region Initialization
        /// <summary>
        /// The base runs this with refreshes suppressed, so these callbacks do not rebuild the
        /// preview during boot. The ref parameter lets one handler write any of the four fields.
        /// </summary>
        protected override void InitializeProperties()
        {
            propU.Initialize(defaultU, 0, 50, v => { OnInputChanged(ref val_u, v); });
            propV.Initialize(defaultV, 0, 50, v => { OnInputChanged(ref val_v, v); });
            propS.Initialize(defaultS, 0, 500, v => { OnInputChanged(ref val_s, v); });
            propT.Initialize(defaultT, 0, 30, v => { OnInputChanged(ref val_t, v); });
            // Hooked here because InitializeProperties runs only once from the base Start.
            HookPlayButton();
            // This first SetResultImage call also caches the authored scale and canvas group
            // before any pop can change them.
            SetResultImage(false); // balloon starts hidden until the journey finishes
        }

        private void HookPlayButton()
        {
            if (_playHooked) return;
            // A missing playButton returns before the flag is set. The resultImage checks below
            // only warn and still hook the button.
            if (!playButton)
            {
                Debug.LogWarning("[CarDistance] playButton is NOT assigned in the Inspector!", this);
                return;
            }
            // Hiding the result deactivates resultImage's GameObject. If that object were this one
            // or an ancestor, this component would be deactivated too, and its coroutine would
            // stop.
            if (!resultImage)
                Debug.LogWarning("[CarDistance] resultImage is NOT assigned in the Inspector!", this);
            else if (resultImage.gameObject == gameObject || transform.IsChildOf(resultImage.transform))
                Debug.LogWarning("[CarDistance] resultImage must NOT be this object or its parent.", this);

            playButton.onClick.AddListener(StartJourneyResultTimer);
            _playHooked = true;
            Log("Play button hooked.");
        }

        private void OnInputChanged(ref float field, float value)
        {
            field = value;
            if (!_journeyRunning) SetResultImage(false); // don't yank the balloon out mid-show
            // This is the non-forced refresh, so it is throttled while a slider is being dragged.
            RefreshPreview();
        }

        /// <summary>
        /// The base calls this during OnReset with refreshes suppressed. The fields are assigned
        /// directly, so they hold the defaults whether or not ResetTo fires the change callback.
        /// </summary>
        protected override void ResetDefaults()
        {
            CancelJourney();
            val_u = defaultU; val_v = defaultV;
            val_s = defaultS; val_t = defaultT;

            propU.ResetTo(defaultU);
            propV.ResetTo(defaultV);
            propS.ResetTo(defaultS);
            propT.ResetTo(defaultT);
        }
        #endregion

        #region UI & Mode Management
        /// <summary>
        /// The base hides all equations before calling this. Mode and equation indices differ: mode
        /// 0 shows equation 3, and modes 1–3 show equations 0–2. A mode outside 0–3 leaves all four
        /// sliders interactive.
        /// </summary>
        protected override void SetupUIForMode(int mode)
        {
            CancelJourney();
            propU.SetInteractable(true);
            propV.SetInteractable(true);
            propS.SetInteractable(true);
            propT.SetInteractable(true);

            switch (mode)
            {
                case 0: propS.SetInteractable(false, "?"); ActivateEquation(3);  break;
                case 1: propU.SetInteractable(false, "?"); ActivateEquation(0);  break;
                case 2: propV.SetInteractable(false, "?"); ActivateEquation(1);  break;
                case 3: propT.SetInteractable(false, "?"); ActivateEquation(2);  break;
            }
        }
        #endregion

        #region Solvers (Allocation-Free)
        /// <summary>
        /// The keys must match the dropdown indices and the switch in SetupUIForMode.
        /// Dictionary.Add throws on a duplicate key, so this must run only once. Labels are cached
        /// first so that every solver has them.
        /// </summary>
        protected override void RegisterSolvers()
        {
            CacheLabels();
            _solvers.Add(0, SolveDistance);
            _solvers.Add(1, SolveInitialVelocity);
            _solvers.Add(2, SolveFinalVelocity);
            _solvers.Add(3, SolveTime);
        }

        /// <summary>
        /// These labels are processed once here instead of on every refresh.
        /// </summary>
        private void CacheLabels()
        {
            _lblDist = MultiLangText.Process("দূরত্ব");
            _lblInitVel = MultiLangText.Process("আদিবেগ");
            _lblFinalVel = MultiLangText.Process("শেষবেগ");
            _lblTime = MultiLangText.Process("সময়");
        }

        /// <summary>
        /// This overwrites val_s, the value shown on the locked distance slider. Defaults: sum =
        /// 30, half = 15, s = 15 × 10 = 150. Doubled braces in the interpolated strings emit
        /// literal TEXDraw braces.
        /// </summary>
        private void SolveDistance()
        {
            var sum = val_u + val_v;
            var half = sum / 2f;
            val_s = half * val_t;
            
            string uStr = F(val_u), vStr = F(val_v), tStr = F(val_t), sStr = F(val_s);

            SetQuestion($"একটি গাড়ি {uStr} ms<sup>-1</sup> বেগে যাত্রা শুরু করে এবং {tStr} s পর বেগের মান {vStr} ms<sup>-1</sup> হলে গাড়িটি উক্ত সময়ে কত দূরত্ব অতিক্রম করে?");
            feedbackText.text = $"s = \\frac{{u + v}}{{2}} \\times t \\\\" +
                                $"\\Rightarrow s = \\frac{{{uStr} + {vStr}}}{{2}} \\times {tStr} \\\\" +
                                $"\\Rightarrow s = \\frac{{{F(sum)}}}{{2}} \\times {tStr} \\\\" +
                                $"\\Rightarrow s = {F(half)} \\times {tStr} \\\\" +
                                $"= \\mathbf{{{sStr}\\ m}}";

            propS.SetCalculatedValue(val_s);
            CalcAccel();
            SetResult(_lblDist, "s", val_s, UnitDist);
        }

        private void SolveInitialVelocity()
        {
            // If t is zero or negative, the solver returns early and the previous text and values
            // stay as they were.
            if (val_t <= 0) return;
            // Despite its name, this holds 2s/t. Defaults: 2 × 150 / 10 = 30, so u = 30 − 20 = 10.
            float halfS_T = (2f * val_s) / val_t;
            val_u = halfS_T - val_v;

            string sStr = F(val_s), vStr = F(val_v), tStr = F(val_t), uStr = F(val_u);

            SetQuestion($"একটি গাড়ি যাত্রা শুরু করে {tStr} s পর {sStr} m দূরত্ব অতিক্রম করে {vStr} ms<sup>-1</sup> বেগ প্রাপ্ত হয়। গাড়িটি কত বেগে যাত্রা শুরু করেছিল?");
            feedbackText.text = $"u = \\frac{{2s}}{{t}} - v \\\\" +
                                $"\\Rightarrow u = \\frac{{2 \\times {sStr}}}{{{tStr}}} - {vStr} \\\\" +
                                $"\\Rightarrow u = {F(halfS_T)} - {vStr} \\\\" +
                                $"= \\mathbf{{{uStr}\\ ms^{{-1}}}}";

            propU.SetCalculatedValue(val_u);
            CalcAccel();
            SetResult(_lblInitVel, "u", val_u, UnitVel);
        }

        private void SolveFinalVelocity()
        {
            if (val_t <= 0) return;
            // Defaults: 2 × 150 / 10 = 30, so v = 30 − 10 = 20.
            float twoSByT = (2f * val_s) / val_t;
            val_v = twoSByT - val_u;

            string sStr = F(val_s), uStr = F(val_u), tStr = F(val_t), vStr = F(val_v);

            SetQuestion($"একটি গাড়ি {uStr} ms<sup>-1</sup> বেগে যাত্রা শুরু করে {tStr} s এ {sStr} m দূরত্ব অতিক্রম করলে গাড়িটির শেষবেগ কত?");
            feedbackText.text = $"v = \\frac{{2s}}{{t}} - u \\\\" +
                                $"\\Rightarrow v = \\frac{{2 \\times {sStr}}}{{{tStr}}} - {uStr} \\\\" +
                                $"\\Rightarrow v = {F(twoSByT)} - {uStr} \\\\" +
                                $"= \\mathbf{{{vStr}\\ ms^{{-1}}}}";

            propV.SetCalculatedValue(val_v);
            CalcAccel();
            SetResult(_lblFinalVel, "v", val_v, UnitVel);
        }

        private void SolveTime()
        {
            var sum = val_u + val_v;
            // If u + v is close to zero, the solver returns early to avoid dividing by it.
            // Defaults: t = 300 / 30 = 10.
            if (Mathf.Approximately(sum, 0)) return;
            
            val_t = (2f * val_s) / sum;

            string uStr = F(val_u), vStr = F(val_v), sStr = F(val_s), tStr = F(val_t);

            SetQuestion($"একটি গাড়ি {uStr} ms<sup>-1</sup> বেগে যাত্রা শুরু করে {sStr} m দূরত্ব অতিক্রম করার পর বেগের মান {vStr} ms<sup>-1</sup> হলে উক্ত দূরত্ব অতিক্রমে গাড়িটির কত সময় লাগে?");
            feedbackText.text = $"t = \\frac{{2s}}{{u + v}} \\\\" +
                                $"\\Rightarrow t = \\frac{{2 \\times {sStr}}}{{{uStr} + {vStr}}} \\\\" +
                                $"\\Rightarrow t = \\frac{{{F(2f * val_s)}}}{{{F(sum)}}} \\\\" +
                                $"= \\mathbf{{{tStr}\\ s}}";

            propT.SetCalculatedValue(val_t);
            CalcAccel();
            SetResult(_lblTime, "t", val_t, UnitSec);
        }
        #endregion

        #region Formatting Helpers
        /// <summary>
        /// F always shows two decimals in the question and steps. R trims trailing zeros in the
        /// result line, so 150 prints as "150" and 12.5 prints as "12.5".
        /// </summary>
        private static string F(float x) => x.ToString("F2");

        private static string R(float x) => x.ToString("0.##");

        private void Log(string msg)
        {
            if (debugLogs) Debug.Log("[CarDistance] " + msg, this);
        }

        /// <summary>
        /// The base Update integrates velocity as u + a·t. With the defaults, a = (20 − 10) / 10 =
        /// 1. If t is not positive, a is 0 and the car keeps speed u.
        /// </summary>
        private void CalcAccel() => val_a = val_t > 0 ? (val_v - val_u) / val_t : 0;

        /// <summary>
        /// Unlike the labels, the full question is processed on every refresh because its numbers
        /// change.
        /// </summary>
        private void SetQuestion(string raw) { if (mathText) mathText.text = MultiLangText.Process(raw); }

        private void SetResult(string label, string symbol, float value, string unit)
        {
            if (resultBlText) resultBlText.text = label;
            if (resultShowText) resultShowText.text = $"{symbol} = {R(value)}{unit}";
        }
        #endregion

        #region Result Pop (Balloon from Play button)
        /// <summary>
        /// Called by the Play button. Starts a timer that runs in-step with the
        /// simulation: when val_t (journey time) elapses, OnJourneyComplete() shows resultImage
        /// with a balloon pop animation. Safe to call mid-run (cancels + restarts cleanly).
        /// </summary>
        private void StartJourneyResultTimer()
        {
            Log("Play clicked.");

            // StartCoroutine cannot run on an inactive object, so the method bails out with a
            // warning.
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("[CarDistance] Script/GameObject is inactive, cannot start timer.", this);
                return;
            }

            // Any earlier wait is stopped first, so only one journey coroutine exists at a time.
            StopJourneyRoutine();
            SetResultImage(false);

            _journeyRunning = true;
            _journeyStartFrame = Time.frameCount;
            _journeyRoutine = StartCoroutine(JourneyRoutine());
        }

        /// <summary>
        /// Waits one frame first so any same-click handlers finish their synchronous setup
        /// before the wait begins.
        /// </summary>
        private IEnumerator JourneyRoutine()
        {
            yield return null;

            // These values are read after the yield, so they reflect what the frame's handlers
            // left. Example: t = 10, speed = 2 and delay = 0.1 give 5.1 s.
            float speed = Mathf.Max(0.01f, simulationSpeed);
            float wait = Mathf.Max(0f, val_t) / speed + Mathf.Max(0f, extraDelay);

            Log($"Journey started. t = {val_t:F2}s, waiting {wait:F2}s.");

            // Scaled WaitForSeconds would never finish at timeScale 0. The time scale is checked
            // only once, here.
            if (Time.timeScale > 0f)
                yield return new WaitForSeconds(wait);
            else
                yield return new WaitForSecondsRealtime(wait);

            // The running flag is cleared before the result shows, so later input changes can hide
            // it again.
            _journeyRoutine = null;
            _journeyRunning = false;
            Log("Journey complete -> showing result.");
            OnJourneyComplete();
        }

        private void StopJourneyRoutine()
        {
            if (_journeyRoutine != null) StopCoroutine(_journeyRoutine);
            _journeyRoutine = null;
            _journeyRunning = false;
        }

        /// <summary>
        /// A Reset/mode-change in the same frame as the Play click is ignored;
        /// on another frame it cancels the journey for real.
        /// </summary>
        private void CancelJourney()
        {
            // A cancel on another frame always hides the result, even if no journey was running,
            // so mode changes and resets clear it.
            if (_journeyRunning && Time.frameCount == _journeyStartFrame)
            {
                Log("Cancel ignored (same frame as Play).");
                return;
            }
            if (_journeyRunning) Log("Journey cancelled (reset / mode change).");
            StopJourneyRoutine();
            SetResultImage(false);
        }

        /// <summary>Result time reached: bring the balloon up with a pop.</summary>
        private void OnJourneyComplete() => SetResultImage(true);

        /// <summary>Inspector context menu: play the pop animation right now.</summary>
        [ContextMenu("Test Show Result")]
        private void TestShowResult() => OnJourneyComplete();

        private void CacheResultImage()
        {
            // CanvasGroup is added if it is missing, so that the fade has a target.
            if (_resultCached || !resultImage) return;
            var t = resultImage.transform;
            _resultBaseScale = t.localScale;
            _resultGroup = resultImage.GetComponent<CanvasGroup>();
            if (!_resultGroup) _resultGroup = resultImage.gameObject.AddComponent<CanvasGroup>();
            _resultCached = true;
        }

        private void KillPop()
        {
            // Killing the old sequence stops leftover tweens from fighting a new show or hide. The
            // IsActive check covers sequences that DOTween has already killed.
            if (_popSeq != null && _popSeq.IsActive()) _popSeq.Kill();
            _popSeq = null;
        }

        private void RestoreResultImageState()
        {
            // This leaves the hidden image at its base scale and fully opaque, not stuck
            // mid-tween.
            if (!resultImage || !_resultCached) return;
            resultImage.transform.localScale = _resultBaseScale;
            if (_resultGroup) _resultGroup.alpha = 1f;
        }

        /// <summary>Hard show/hide with balloon-style overshoot pop.</summary>
        private void SetResultImage(bool on)
        {
            if (!resultImage) return;
            var parent = resultImage.transform.parent;
            if (on && parent && !parent.gameObject.activeInHierarchy)
                Debug.LogWarning("[CarDistance] resultImage's parent is inactive, panel can't be seen.", this);
            CacheResultImage();
            KillPop();
            if (!on)
            {
                RestoreResultImageState();
                resultImage.gameObject.SetActive(false);
                return;
            }

            resultImage.gameObject.SetActive(true);
            var t = resultImage.transform;
            // With popDuration 0.45 and the other defaults, the scale grows from 0.4× to 1.15×
            // over 0.27 s with OutBack while the alpha fades to 1 over about 0.2 s in parallel.
            // The scale then settles to 1× over 0.18 s.
            float dur = Mathf.Max(0.05f, popDuration);
            t.localScale = _resultBaseScale * Mathf.Max(0.01f, popStartScale);
            if (_resultGroup) _resultGroup.alpha = 0f;

            _popSeq = DOTween.Sequence();
            _popSeq.Append(t.DOScale(_resultBaseScale * popOvershoot, dur * 0.6f).SetEase(Ease.OutBack));
            if (_resultGroup) _popSeq.Join(_resultGroup.DOFade(1f, dur * 0.45f));
            _popSeq.Append(t.DOScale(_resultBaseScale, dur * 0.4f).SetEase(Ease.OutQuad));
            // Unscaled time lets the pop play even when timeScale is 0. SetLink kills the sequence
            // if resultImage's GameObject is destroyed.
            _popSeq.SetUpdate(popUseUnscaledTime);
            _popSeq.SetLink(resultImage.gameObject);
        }
        #endregion
    }
}
