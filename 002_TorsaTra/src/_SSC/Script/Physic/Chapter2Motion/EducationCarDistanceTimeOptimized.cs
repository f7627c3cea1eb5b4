/*
 * Solves car motion under uniform acceleration, s = ut + ½at². The user marks one of distance,
 * initial velocity, acceleration or time as the unknown, and the other three come from
 * PhysicsProperty inputs. Each input writes into the val_ fields it shares with the base class.
 * The solver registered for the current mode computes the unknown and writes a Bengali question, a
 * LaTeX working and a result label. Pressing Play starts a coroutine that waits about the travel
 * time and then pops in the result panel with a DOTween scale-and-fade sequence, but only if the
 * last solve succeeded. Input edits, resets and mode changes hide the panel.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using PhysicsSim.Perf;
using _TALTANOR.Script.Physic.Chapter2Motion;

namespace _SSC.Script.Physic.Chapter2Motion
{
    /// <summary>
    /// Car Distance-Time calculator (Bengali).
    /// Extends BaseMotionPhysicsOptimized (Template Method).
    /// Car-specific logic stays here; the shared state machine lives in the base.
    /// </summary>
    public class EducationCarDistanceTimeOptimized : BaseMotionPhysicsOptimized
    {
        [SerializeField] private TextMeshProUGUI mathText;

        [Header("--- Inputs ---")]


        // --- Inputs ---
        public PhysicsProperty propS;
        public PhysicsProperty propU;
        public PhysicsProperty propA;
        public PhysicsProperty propT;

        [Header("--- Result ---")]
        public Image resultImage;
        public TextMeshProUGUI resultBlText;
        public TextMeshProUGUI resultShowText;

        [Header("--- Journey ---")]
        public Button playButton;
        public float simulationSpeed = 1.0f;
        public float extraDelay = 0.1f;

        [Header("--- Default Values ---")]
        public float defaultS = 0f;
        public float defaultU = 5f;
        public float defaultA = 10f;
        public float defaultT = 5f;

        [Header("--- Result Pop ---")]
        public float popDuration = 0.45f;
        public float popOvershoot = 1.15f;
        public float popStartScale = 0.4f;
        public bool popUseUnscaledTime = true;

        [Header("--- Debug ---")]
        public bool debugLogs = true;

        // --- UI label templates ---
        private const string UnitVel = " ms<sup>-1</sup>";
        private const string UnitAcc = " ms<sup>-2</sup>";
        private const string UnitDist = " m";
        private const string UnitSec = " s";
        private const string TexVel = "\\ ms^{-1}";
        private const string TexAcc = "\\ ms^{-2}";
        private const string TexDist = "\\ m";
        private const string TexSec = "\\ s";

        // --- Labels (Cache) ---
        private string _lblDist;
        private string _lblInitVel;
        private string _lblAcc;
        private string _lblTime;

        // --- Pop/animation state ---
        private Vector3 _resultBaseScale = Vector3.one;
        private Sequence _popSeq;
        private CanvasGroup _resultGroup;
        private bool _resultCached;

        private Coroutine _journeyRoutine;
        private bool _playHooked;
        private bool _journeyRunning;
        private bool _hasValidResult;
        private int _journeyStartFrame = -1;

        #region Number/Log helpers

        /// <summary>
        /// F gives two fixed decimals for the question and working text. R trims to at most two
        /// decimals for the result line, so 5.00 shows as "5" and 2.50 as "2.5".
        /// </summary>
        private static string F(float x) { return x.ToString("F2"); }
        private static string R(float x) { return x.ToString("0.##"); }

        private void Log(string msg)
        {
            if (debugLogs) Debug.Log("[CarDistanceTime] " + msg, this);
        }

        #endregion

        #region Base hooks

        protected override void InitializeProperties()
        {
            // Each input gets a default and a range: s 0–500, u 0–50, a −20 to 20, t 0–30. Its
            // callback writes the new value through ref into the matching val_ field of the base
            // class.
            propS.Initialize(defaultS, 0f, 500f, v => { OnInputChanged(ref val_s, v); });
            propU.Initialize(defaultU, 0f, 50f, v => { OnInputChanged(ref val_u, v); });
            propA.Initialize(defaultA, -20f, 20f, v => { OnInputChanged(ref val_a, v); });
            propT.Initialize(defaultT, 0f, 30f, v => { OnInputChanged(ref val_t, v); });

            // The _playHooked flag inside makes repeated initialization add the click listener
            // only once.
            HookPlayButton();

            // Results hidden initially
            SetResultImage(false);
        }

        void HookPlayButton()
        {
            if (_playHooked) return;

            if (!playButton)
            {
                Debug.LogWarning("[CarDistanceTime] playButton is NOT assigned in the Inspector!", this);
                return;
            }
            // The resultImage checks only warn, and the listener is still added.
            // SetResultImage(false) deactivates resultImage's GameObject. If that object is this
            // one or its parent, hiding the panel would disable this script and stop its
            // coroutines.
            if (!resultImage)
            {
                Debug.LogWarning("[CarDistanceTime] resultImage is NOT assigned in the Inspector!", this);
            }
            else if (resultImage.gameObject == gameObject || transform.IsChildOf(resultImage.transform))
            {
                Debug.LogWarning("[CarDistanceTime] resultImage must NOT be this object or its parent.", this);
            }

            playButton.onClick.AddListener(StartJourneyResultTimer);
            _playHooked = true;
            Log("Play button hooked.");
        }

        /// <summary>
        /// Taking the field by ref lets one handler serve all four inputs. While a journey is
        /// running, the panel is already hidden and the wait is left alone. When the wait ends, the
        /// panel shows whatever the latest solve produced.
        /// </summary>
        private void OnInputChanged(ref float field, float value)
        {
            field = value;
            if (!_journeyRunning) SetResultImage(false);
            RefreshPreview();
        }

        protected override void ResetDefaults()
        {
            // The journey is cancelled first, so a pending timer cannot pop the panel after the
            // values are reset.
            CancelJourney();

            val_s = defaultS; val_u = defaultU; val_a = defaultA; val_t = defaultT;

            propS.ResetTo(defaultS);
            propU.ResetTo(defaultU);
            propA.ResetTo(defaultA);
            propT.ResetTo(defaultT);
        }

        protected override void SetupUIForMode(int mode)
        {
            // Any pending result is dropped before the inputs change role. All four inputs are
            // re-enabled, and then the unknown one is locked with a "?" placeholder. The mode
            // numbers match the solver keys in RegisterSolvers. Any other mode returns before
            // ActivateEquation and leaves every input editable.
            CancelJourney();

            propS.SetInteractable(true);
            propU.SetInteractable(true);
            propA.SetInteractable(true);
            propT.SetInteractable(true);

            switch (mode)
            {
                case 0: propS.SetInteractable(false, "?"); break;
                case 1: propU.SetInteractable(false, "?"); break;
                case 2: propA.SetInteractable(false, "?"); break;
                case 3: propT.SetInteractable(false, "?"); break;
                default: return;
            }

            ActivateEquation(mode);
        }

        protected override void RegisterSolvers()
        {
            // mode -> solve method
            CacheLabels();
            _solvers.Add(0, SolveDistance);
            _solvers.Add(1, SolveInitialVelocity);
            _solvers.Add(2, SolveAcceleration);
            _solvers.Add(3, SolveTime);
        }

        // Cache labels once
        private void CacheLabels()
        {
            _lblDist = MultiLangText.Process("দূরত্ব");
            _lblInitVel = MultiLangText.Process("আদিবেগ");
            _lblAcc = MultiLangText.Process("ত্বরণ");
            _lblTime = MultiLangText.Process("সময়");
        }

        #endregion

        #region Solvers

        /// <summary>
        /// Example with the defaults u=5, a=10, t=5: t1=25 and t2=0.5·10·25=125, so s=150.
        /// CalcFinalVelocity then gives v=5+10·5=55.
        /// </summary>
        private void SolveDistance()
        {
            float t1 = val_u * val_t;
            float t2 = 0.5f * val_a * val_t * val_t;
            val_s = t1 + t2;
            
            string vU = F(val_u);
            string vA = F(val_a);
            string vT = F(val_t);
            string vS = F(val_s);

            SetQuestion(
                "একটি গাড়ি " + vU + UnitVel +
                " বেগে যাত্রা শুরু করে " + vA + UnitAcc +
                " সুষম ত্বরণে চলতে থাকলে " + vT + UnitSec + " এ কত দূরত্ব অতিক্রম করবে?"
            );
            feedbackText.SetTex("s = ut + \\frac{1}{2}at^2 \\\\\\Rightarrow s = " + vU +
                        " \\times " + vT + " + \\frac{1}{2} \\times " + vA +
                        " \\times " + vT + "^2 \\\\\\Rightarrow s = " + F(t1) +
                        " + " + F(t2) + " \\\\= \\mathbf{" + vS + TexDist + "}", false);

            propS.SetCalculatedValue(val_s);
            CalcFinalVelocity();
            SetResult(_lblDist, "s", val_s, UnitDist);
        }

        private void SolveInitialVelocity()
        {
            // This guard prevents the division by t below. On error, val_u keeps its old value and
            // the result is marked invalid.
            if (val_t <= 0f) { ShowError("Error: t cannot be 0"); return; }

            // u = (s − ½at²)/t. Example with s=150, a=10, t=5: t2=125, t1=25, u=5.
            float t2 = 0.5f * val_a * val_t * val_t;
            float t1 = val_s - t2;
            val_u = t1 / val_t;
            
            string vS = F(val_s);
            string vA = F(val_a);
            string vT = F(val_t);
            string vU = F(val_u);

            SetQuestion(
                "একটি গাড়ি যাত্রা শুরু করে " + vA + UnitAcc +
                " সুষম ত্বরণে চলে " + vT + UnitSec + " এ " + vS + UnitDist +
                " দূরত্ব অতিক্রম করলে গাড়িটি কত বেগে যাত্রা শুরু করেছিল?"
            );
            feedbackText.SetTex("s = ut + \\frac{1}{2}at^2 \\\\\\Rightarrow u = \\frac{s - \\frac{1}{2}at^2}{t} \\\\\\Rightarrow \\frac{1}{2}at^2 = " +
                        F(t2) + " \\\\\\Rightarrow u = \\frac{" + vS + " - " + F(t2) +
                        "}{" + vT + "} \\\\\\Rightarrow u = \\frac{" + F(t1) +
                        "}{" + vT + "} \\\\= \\mathbf{" + vU + TexVel + "}", false);

            propU.SetCalculatedValue(val_u);
            CalcFinalVelocity();
            SetResult(_lblInitVel, "u", val_u, UnitVel);
        }

        private void SolveAcceleration()
        {
            if (val_t <= 0f) { ShowError("Error: t cannot be 0"); return; }

            // a = 2(s − ut)/t². Example with s=150, u=5, t=5: t1=25, t2=250, t3=25, a=10.
            float t1 = val_u * val_t;
            float t2 = 2f * (val_s - t1);
            float t3 = val_t * val_t;

            val_a = t2 / t3;
            
            string vU = F(val_u);
            string vS = F(val_s);
            string vT = F(val_t);
            string vA = F(val_a);

            SetQuestion(
                "একটি গাড়ি " + vU + UnitVel +
                " বেগে যাত্রা শুরু করে, " + vT + UnitSec + " এ " + vS + UnitDist +
                " দূরত্ব অতিক্রম করে। গাড়িটি কত ত্বরণে চলছিল?"
            );
            feedbackText.SetTex("s = ut + \\frac{1}{2}at^2 \\\\\\Rightarrow a = \\frac{2(s - ut)}{t^2} \\\\\\Rightarrow a = \\frac{2(" +
                        vS + " - " + F(t1) + ")}{" + F(t3) + "} \\\\\\Rightarrow a = \\frac{" + F(t2) +
                        "}{" + F(t3) + "} \\\\= \\mathbf{" + vA + TexAcc + "}", false);

            propA.SetCalculatedValue(val_a);
            CalcFinalVelocity();
            SetResult(_lblAcc, "a", val_a, UnitAcc);
        }

        private void SolveTime()
        {
            // With a≈0 the equation is linear, s = ut, and the quadratic formula below would
            // divide by 2a=0. Example: s=100, u=5 gives t=20. If u is also 0, there is no way to
            // reach s.
            if (Mathf.Approximately(val_a, 0f))
            {
                if (Mathf.Approximately(val_u, 0f)) { ShowError("Error: u and a cannot both be 0"); return; }
                val_t = val_s / val_u;
                string vU = F(val_u);
                string vS = F(val_s);
                string vT = F(val_t);

                SetQuestion(
                    "একটি গাড়ি " + vU + UnitVel +
                    " সমবেগে চলে " + vS + UnitDist + " দূরত্ব অতিক্রম করতে কত সময় লাগবে?"
                );
                feedbackText.SetTex("s = ut + \\frac{1}{2}at^2,\\ a = 0 \\\\\\Rightarrow s = ut \\\\\\Rightarrow t = \\frac{s}{u} \\\\\\Rightarrow t = \\frac{" + vS + "}{" + vU + "} \\\\= \\mathbf{" + vT + TexSec + "}", false);

                propT.SetCalculatedValue(val_t);
                CalcFinalVelocity();
                SetResult(_lblTime, "t", val_t, UnitSec);
                return;
            }

            // Solves ½a·t² + u·t − s = 0. The discriminant b²−4ac equals u²+2as, which is the form
            // shown in the working. Example with u=5, a=10, s=150: d=25+3000=3025, sq=55,
            // t=(−5+55)/10=5.
            float a = 0.5f * val_a, b = val_u, c = -val_s;
            float d = b * b - 4f * a * c;
            if (d < 0f) { ShowError("Error: no real solution"); return; }
            float sq = Mathf.Sqrt(d);
            // Only the + root is taken. For braking, u=10, a=−2, s=16 gives d=36, sq=6 and
            // t=(−10+6)/(−2)=2, the first time the car reaches s.
            float t = (-b + sq) / (2f * a);
            if (t < 0f) { ShowError("Error: negative time result"); return; }
            val_t = t;

            string vU2 = F(val_u);
            string vA2 = F(val_a);
            string vS2 = F(val_s);
            string vT2 = F(val_t);
            
            SetQuestion(
                "একটি গাড়ি " + vU2 + UnitVel +
                " বেগে যাত্রা শুরু করে, " + vA2 + UnitAcc +
                " সুষম ত্বরণে " + vS2 + UnitDist + " দূরত্ব অতিক্রম করতে কত সময় লাগবে?"
            );
            feedbackText.SetTex("s = ut + \\frac{1}{2}at^2 \\\\\\Rightarrow \\frac{1}{2}at^2 + ut - s = 0 \\\\\\Rightarrow t = \\frac{-u + \\sqrt{u^2 + 2as}}{a} \\\\\\Rightarrow u^2 + 2as = " +
                        F(d) + " \\\\\\Rightarrow t = \\frac{-" + vU2 + " + " + F(sq) +
                        "}{" + vA2 + "} \\\\= \\mathbf{" + vT2 + TexSec + "}", false);

            propT.SetCalculatedValue(val_t);
            CalcFinalVelocity();
            SetResult(_lblTime, "t", val_t, UnitSec);
        }

        #endregion

        #region Final velocity & display helpers

        /// <summary>
        /// The final velocity is stored in the base's val_v after every successful solve. With the
        /// defaults it is 5+10·5=55.
        /// </summary>
        private void CalcFinalVelocity()
        {
            // v = u + at (ms^-1)
            val_v = val_u + val_a * val_t;
        }

        private void SetQuestion(string raw)
        {
            if (mathText)
                mathText.SetTextThrottled(MultiLangText.Process(raw), false);
        }

        /// <summary>
        /// Marks the result valid. JourneyRoutine reads this flag when its wait ends to decide
        /// whether to show the panel. Example output: "t = 5 s".
        /// </summary>
        private void SetResult(string label, string symbol, float value, string unit)
        {
            _hasValidResult = true;
            if (resultBlText) resultBlText.text = label;
            if (resultShowText) resultShowText.text = symbol + " = " + R(value) + unit;
        }

        /// <summary>
        /// The plain message goes into the LaTeX feedback field. Clearing the flag keeps a journey
        /// that is already running from revealing a stale result.
        /// </summary>
        private void ShowError(string msg)
        {
            _hasValidResult = false;
            feedbackText.SetTex(msg, false);
            SetResultImage(false);
        }

        #endregion

        #region Journey / result timer 

        void StartJourneyResultTimer()
        {
            Log("Play clicked.");
            // A coroutine cannot be started on an inactive object, so the click is only logged
            // here.
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("[CarDistanceTime] Script/GameObject is inactive, cannot start timer.", this);
                return;
            }

            StopJourneyRoutine();
            SetResultImage(false);

            _journeyRunning = true;
            // The start frame is stored so a CancelJourney in the same frame as the click is
            // ignored.
            _journeyStartFrame = Time.frameCount;
            _journeyRoutine = StartCoroutine(JourneyRoutine());
        }

        private IEnumerator JourneyRoutine()
        {
            // val_t is read only after one frame, so changes made later in the click's frame are
            // included.
            yield return null;

            // The speed is floored at 0.01 to avoid dividing by zero or a negative value. Example:
            // t=5, speed 1, extraDelay 0.1 gives a 5.1 s wait; speed 2 gives 2.6 s.
            float speed = Mathf.Max(0.01f, simulationSpeed);
            float wait = Mathf.Max(0f, val_t) / speed + Mathf.Max(0f, extraDelay);
            Log($"Journey started. t = {val_t:F2}s, waiting {wait:F2}s.");

            // At timeScale 0 a scaled WaitForSeconds would never finish, so a realtime wait is
            // used.
            if (Time.timeScale > 0f) yield return new WaitForSeconds(wait);
            else yield return new WaitForSecondsRealtime(wait);

            _journeyRoutine = null;
            _journeyRunning = false;

            // Validity is checked when the wait ends, not at the start, so an error raised during
            // the wait keeps the panel hidden.
            if (!_hasValidResult)
            {
                Log("Journey complete, but result is invalid -> panel stays hidden.");
                yield break;
            }

            Log("Journey complete -> showing result.");
            OnJourneyComplete();
        }

        /// <summary>
        /// Clears both the handle and the running flag even when no coroutine exists, so this can
        /// be called at any time.
        /// </summary>
        private void StopJourneyRoutine()
        {
            if (_journeyRoutine != null) StopCoroutine(_journeyRoutine);
            _journeyRoutine = null;
            _journeyRunning = false;
        }

        private void CancelJourney()
        {
            // If Play and a reset or mode change happen in the same frame, the journey that just
            // started survives. The guard applies only while a journey is running.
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
            SetResultImage(true);
        }

        /// <summary>
        /// Lets the result pop be triggered from the component's Inspector context menu, without
        /// the validity check.
        /// </summary>
        [ContextMenu("Test Show Result")]
        void TestShowResult() { OnJourneyComplete(); }

        #endregion

        #region Result pop-out

        /// <summary>
        /// The designer-set scale is captured once. Later pops then scale relative to it rather
        /// than to a value caught mid-animation. A CanvasGroup is added if missing so the panel can
        /// fade.
        /// </summary>
        void CacheResultImage()
        {
            if (_resultCached || !resultImage) return;

            _resultBaseScale = resultImage.transform.localScale;
            _resultGroup = resultImage.GetComponent<CanvasGroup>();
            if (!_resultGroup) _resultGroup = resultImage.gameObject.AddComponent<CanvasGroup>();
            _resultCached = true;
        }

        private void KillPop()
        {
            // Kill runs only on a live sequence, and the reference is cleared in either case.
            if (_popSeq != null && _popSeq.IsActive()) _popSeq.Kill();
            _popSeq = null;
        }

        private void RestoreResultImageState()
        {
            if (!resultImage || !_resultCached) return;

            resultImage.transform.localScale = _resultBaseScale;
            if (_resultGroup) _resultGroup.alpha = 1f;
        }

        /// <summary>
        /// Every call kills the running pop before either branch, so two sequences never drive the
        /// scale at once. Hiding restores the base scale and full alpha first, so the inactive
        /// object keeps its normal look.
        /// </summary>
        void SetResultImage(bool on)
        {
            if (!resultImage) return;

            Transform parent = resultImage.transform.parent;
            if (on && parent && !parent.gameObject.activeInHierarchy)
                Debug.LogWarning("[CarDistanceTime] resultImage's parent is inactive, panel can't be seen.", this);

            CacheResultImage();
            KillPop();

            if (!on)
            {
                RestoreResultImageState();
                resultImage.gameObject.SetActive(false);
                return;
            }

            resultImage.gameObject.SetActive(true);
            Transform rt = resultImage.transform;

            // The duration is floored at 0.05 s. Example with 0.45 s: the panel grows from 0.4× to
            // 1.15× over 0.27 s with OutBack while fading in over about 0.2 s, then settles to
            // base scale over 0.18 s.
            float dur = Mathf.Max(0.05f, popDuration);
            rt.localScale = _resultBaseScale * Mathf.Max(0.01f, popStartScale);
            if (_resultGroup) _resultGroup.alpha = 0f;

            _popSeq = DOTween.Sequence();
            _popSeq.Append(rt.DOScale(_resultBaseScale * popOvershoot, dur * 0.6f).SetEase(Ease.OutBack));
            if (_resultGroup)
                _popSeq.Join(_resultGroup.DOFade(1f, dur * 0.45f));
            _popSeq.Append(rt.DOScale(_resultBaseScale, dur * 0.4f).SetEase(Ease.OutQuad));

            // Unscaled updates let the pop play while the game is paused. SetLink ties the
            // sequence's lifetime to the result object, so it is killed when that object is
            // destroyed.
            _popSeq.SetUpdate(popUseUnscaledTime);
            _popSeq.SetLink(resultImage.gameObject);
        }

        #endregion
    }
}
