/*
 * Runs an interactive Coulomb's-law lesson in Unity: the user picks a problem from a list, edits
 * or drags the two charges and their gap, and the component solves F = k·q₁q₂/r² for whichever
 * quantity that problem asks for. Each edit, whether from a slider, an input field, a drag or the
 * tap popup, writes into the shared inputs _a, _b and _c and then calls OnValuesChanged, which
 * re-solves and refreshes the scene, readouts, graph and TEXDraw working. Solve is the one place
 * that maps _a, _b and _c to q₁, q₂, r and F for each mode, and the display methods call it again
 * rather than storing results. Charge positions follow a target separation eased in LateUpdate;
 * pressing play drops an idle gap so the charges glide to their true spacing, and the end of that
 * glide shows the answer panel. The tap popup is built in code on first use, and its buttons are
 * reused, with each refill swapping the actions they call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TorsaTra._SSC.Scripts.Physics.StaticElectricity;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter10.New
{
    /// <summary>
    /// An execution order of 1000 makes Unity run this component's Awake, Update and LateUpdate
    /// after scripts with a lower order, so scene objects such as the field spawner have already
    /// run their own callbacks for that frame.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    public class CoulombsLaw : MonoBehaviour
    {
        /// <summary>
        /// বিষয়বস্তু — Chapter 10 (Static Electricity).
        /// ধ্রুবক — কুলম্ব ধ্রুবক k = 9×10⁹ Nm²C⁻².
        ///
        /// সূত্র: F = k·|q₁q₂| / r².
        ///
        /// Dropdown-এর index = Problems তালিকার index। প্রতিটি সমস্যা ঠিক করে কী নির্ণয় করতে হবে:
        ///   Force — F নির্ণয়
        ///   Distance — r নির্ণয়
        ///   EqualCharge — q₁ = q₂ = q নির্ণয় (F ও r দেওয়া)
        ///   ChargeAndDouble — q এবং 2q নির্ণয় (F ও r দেওয়া)
        /// </summary>
        ///
        /// Click a charge, the gap between the charges or a force arrow to open a popup;
        /// where the charges are inputs it can change sign, double or halve them. While
        /// the force is being solved, dragging a charge changes the distance.

        [Serializable]
        public class Problem
        {
            /// <summary>
            /// Chooses which quantity Solve treats as unknown and so how a, b and c are read:
            /// charges and distance for Force, charges and force for Distance, force and distance
            /// for the two charge modes.
            /// </summary>
            public SolveFor solveFor;
            /// <summary>
            /// Raw first input: q₁ in coulombs for Force and Distance, the force in newtons for
            /// EqualCharge and ChargeAndDouble.
            /// </summary>
            public double a;
            /// <summary>
            /// Raw second input: q₂ in coulombs for Force and Distance, the separation in metres
            /// for the two charge modes.
            /// </summary>
            public double b;
            /// <summary>
            /// Raw third input: the separation in metres for Force, the force in newtons for
            /// Distance; the two charge modes ignore it.
            /// </summary>
            public double c;
            /// <summary>
            /// Unit the question text shows the distance in; values are still stored in metres, and
            /// UnitFactor converts them only for display, e.g. "cm" shows 0.24 m as 24 cm.
            /// </summary>
            public string distanceUnit;
            /// <summary>
            /// Template whose {q1}, {q2}, {r} and {F} placeholders QuestionText replaces with
            /// values solved from the stored problem inputs.
            /// </summary>
            [TextArea(2, 4)] public string question;

            /// <summary>
            /// Used by DefaultProblems; instances created in the Inspector go through serialization
            /// instead.
            /// </summary>
            public Problem(SolveFor s, double a, double b, double c, string unit, string question)
            {
                solveFor = s; this.a = a; this.b = b; this.c = c; distanceUnit = unit; this.question = question;
            }
        }

        public enum SolveFor { Force, Distance, EqualCharge, ChargeAndDouble }

        /// <summary>
        /// What a press or tap landed on; PickAt returns one of these, and the popup, stepping and
        /// punch effects all switch on it.
        /// </summary>
        private enum Pick { None, Q1, Q2, Gap, Force }

        /// <summary>
        /// Popup palette shared by BuildPop and FillPop; PopInk is also the default colour UIText
        /// gives every new label.
        /// </summary>
        private static readonly Color PopInk       = new Color(0.863f, 0.910f, 0.969f, 1f);
        private static readonly Color PopMuted     = new Color(0.561f, 0.639f, 0.761f, 1f);
        private static readonly Color PopAccent    = new Color(0.247f, 0.839f, 0.769f, 1f);
        private static readonly Color PopGold      = new Color(1.000f, 0.784f, 0.341f, 1f);
        private static readonly Color PopPanel     = new Color(0.055f, 0.102f, 0.18f, 0.97f);
        private static readonly Color PopKey       = new Color(0.07f, 0.13f, 0.227f, 1f);

        /// <summary>
        /// Four pooled popup action buttons created once in BuildPop; FillPop shows as many as the
        /// current target has actions and hides the rest.
        /// </summary>
        private readonly List<Button> _popButtons = new List<Button>();
        private readonly List<TextMeshProUGUI> _popButtonTexts = new List<TextMeshProUGUI>();
        /// <summary>
        /// Callbacks for the visible action buttons, indexed like _popButtons; each button's
        /// listener reads this list at click time, so a refill changes what it does without
        /// rewiring listeners.
        /// </summary>
        private readonly List<Action> _popActs = new List<Action>();
        /// <summary>
        /// Components disabled by HoldCamera while a charge is held, kept so that release
        /// re-enables exactly those.
        /// </summary>
        private readonly List<MonoBehaviour> _heldCams = new List<MonoBehaviour>();
        /// <summary>
        /// Per-charge main renderer chosen by BodyOf; an entry whose renderer was destroyed or was
        /// never found is scanned again on the next lookup.
        /// </summary>
        private readonly Dictionary<Transform, Renderer> _bodyCache = new Dictionary<Transform, Renderer>();

        private RectTransform _popRt, _popRow;
        private TextMeshProUGUI _popTitle, _popValue, _popNote;
        private Canvas _popCanvas;
        private float _popH, _popW;
        /// <summary>
        /// Target the open popup describes and edits; it stays set after the popup closes and is
        /// replaced on the next OpenPop.
        /// </summary>
        private Pick _popPick = Pick.None;
        /// <summary>
        /// Screen point of the tap that opened the popup, kept so every refill positions the panel
        /// next to it.
        /// </summary>
        private Vector2 _popScreen;
        /// <summary>
        /// Target under the pointer when the current press began; the drag and release logic in
        /// Update use it.
        /// </summary>
        private Pick _press = Pick.None;
        /// <summary>
        /// _pressed marks a press that began off the UI, _dragMoved marks one that travelled past
        /// the drag threshold, and _tapped records that the user has interacted, which hides the
        /// tap hint for good.
        /// </summary>
        private bool _pressed, _dragMoved, _tapped;
        private Vector2 _pressAt;
        private SectionLabelUI.Item _tapHint;

        private const string ColA = "4ECDC4"; // cyan-a: q₁ / first charge.
        private const string ColB = "5EE09B"; // mint-b: q₂ / second charge.
        private const string ColC = "FFD93D"; // gold-c: r separation.

        /// <summary>
        /// Floor below which magnitudes count as zero: Solve uses it to avoid dividing by zero, and
        /// Tex and Plain print "0" for anything smaller.
        /// </summary>
        private const double ElementaryCharge = 1.602176634e-19;
        private const double G = 9.8;
        private const double Tiny = 1e-300;

        /// <summary>
        /// Charges are user inputs only when the charges are givens; in the two charge modes they
        /// are results, so the popup offers no edits for them.
        /// </summary>
        private bool ChargesEditable => Mode == SolveFor.Force || Mode == SolveFor.Distance;
        /// <summary>
        /// Only Force mode has the separation as an input, so dragging a charge and editing the gap
        /// are limited to it.
        /// </summary>
        private bool DistanceEditable => Mode == SolveFor.Force;

        /// <summary>
        /// Approximates a renderer's on-screen footprint as a circle: the centre is the projected
        /// bounds centre, and the radius is the screen distance to a point one larger half-extent
        /// along the camera's right axis, plus 12 px of tap tolerance. It returns false when the
        /// centre lies behind the camera, so callers skip that target.
        /// </summary>
        private bool ScreenCircle(Bounds b, out Vector2 centre, out float radius)
        {
            Vector3 c = _cam.WorldToScreenPoint(b.center);
            Vector3 rim = _cam.WorldToScreenPoint(b.center + _cam.transform.right * Mathf.Max(b.extents.x, b.extents.y));
            centre = c;
            radius = Vector2.Distance(c, rim) + 12f;
            return c.z > 0f;
        }

        /// <summary>
        /// Turns raw mouse input into picks, drags and taps; the release branch decides between
        /// ending a drag, ignoring a pan-like move and opening or closing the popup.
        /// </summary>
        private void Update()
        {
            // Looked up again each frame so a camera swapped in at runtime is picked up; nothing
            // runs until one exists because every pick projects through it.
            if (!_cam) _cam = Camera.main;
            if (!_cam) return;

            UpdateTapHint();

            Vector2 mouse = Input.mousePosition;

            // A press that begins over UI is ignored entirely, so clicks on sliders or on the
            // popup itself never pick scene objects behind them.
            if (Input.GetMouseButtonDown(0))
            {
                _pressed = !OverUI();
                _pressAt = mouse;
                _dragMoved = false;
                _press = _pressed ? PickAt(mouse) : Pick.None;
                // Holding a charge disables camera panning for the whole press, so a drag moves
                // the charge rather than the view.
                if (_press == Pick.Q1 || _press == Pick.Q2)
                    HoldCamera(true);
            }

            // Dragging changes the distance only in Force mode and not while the play animation
            // runs, since the animation owns the separation until it finishes.
            if (_pressed && Input.GetMouseButton(0) &&
                (_press == Pick.Q1 || _press == Pick.Q2) && DistanceEditable && !_playing)
            {
                // A 6 px dead zone keeps small jitter during a tap from being read as a drag; once
                // passed, the drag stays active until release.
                if ((mouse - _pressAt).magnitude > 6f) _dragMoved = true;
                if (_dragMoved) DragDistance(mouse);
            }

            // Release always re-enables the camera first so panning recovers on every path,
            // including the early returns below.
            if (Input.GetMouseButtonUp(0) && _pressed)
            {
                _pressed = false;
                HoldCamera(false);
                // A finished drag counts as interaction and refreshes an open popup so its
                // distance reads the dragged value, but it never opens or closes the popup.
                if (_dragMoved)
                {
                    _dragMoved = false;
                    _tapped = true;
                    if (_popRt && _popRt.gameObject.activeSelf) FillPop();
                    return;
                }
                // A press that moved more than 12 px without dragging a charge is read as a pan,
                // so neither the popup nor picking reacts.
                if ((mouse - _pressAt).magnitude > 12f) return;
                // Tapping empty space closes the popup; tapping a target opens or re-targets it at
                // the tap point.
                if (_press == Pick.None) ClosePop();
                else
                {
                    _tapped = true;
                    OpenPop(_press, mouse);
                }
            }
        }

        /// <summary>
        /// Checks both the mouse pointer and the first touch, since on touch devices the
        /// parameterless overload does not cover finger input.
        /// </summary>
        private static bool OverUI()
        {
            EventSystem es = EventSystem.current;
            if (!es) return false;
            if (es.IsPointerOverGameObject()) return true;
            return Input.touchCount > 0 && es.IsPointerOverGameObject(Input.GetTouch(0).fingerId);
        }

        /// <summary>
        /// Matches components by their type name only, so any enabled component named CameraPanner
        /// anywhere in the scene is paused while a charge is held.
        /// </summary>
        private void HoldCamera(bool hold)
        {
            if (hold)
            {
                // Cleared before collecting so a repeated hold call cannot stack duplicate
                // entries.
                _heldCams.Clear();
                MonoBehaviour[] all = FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);
                for (int i = 0; i < all.Length; i++)
                {
                    MonoBehaviour m = all[i];
                    // Only components that are enabled now are recorded, so release never enables
                    // one that was already off.
                    if (m && m.enabled && m.GetType().Name == "CameraPanner")
                    {
                        m.enabled = false;
                        _heldCams.Add(m);
                    }
                }
            }
            else
            {
                foreach (MonoBehaviour m in _heldCams)
                    if (m) m.enabled = true;
                _heldCams.Clear();
            }
        }

        /// <summary>
        /// Picks the charge's visible body as the child renderer with the largest bounds, so
        /// picking and punching hit the sphere rather than attached arrows or effects.
        /// </summary>
        private Renderer BodyOf(Transform charge)
        {
            if (!charge) return null;
            // The extra check on the cached value makes a destroyed renderer, or a null cached
            // when none was found, trigger a fresh scan.
            if (_bodyCache.TryGetValue(charge, out Renderer cached) && cached) return cached;
            Renderer best = null;
            float biggest = 0f;
            foreach (Renderer r in charge.GetComponentsInChildren<Renderer>(true))
            {
                // Force arrows may be parented under a charge; they are skipped so their bounds
                // never widen the charge's hit circle.
                if (forceArrowLeft && r.transform.IsChildOf(forceArrowLeft)) continue;
                if (forceArrowRight && r.transform.IsChildOf(forceArrowRight)) continue;
                // Line, trail and particle renderers have bounds that do not match a solid body,
                // so they are excluded.
                if (r is LineRenderer || r is TrailRenderer || r is ParticleSystemRenderer) continue;
                float ext = r.bounds.extents.magnitude;
                // Keeps the renderer with the largest bounds-extent magnitude; on equal sizes the
                // first one found stays.
                if (ext <= biggest) continue;
                biggest = ext;
                best = r;
            }
            _bodyCache[charge] = best;
            return best;
        }

        /// <summary>
        /// Tests targets in tiers of priority: charge bodies first, then force arrows, then the gap
        /// between the charges. Within a tier the target nearest the pointer wins, and a later tier
        /// is tried only when the earlier one found nothing.
        /// </summary>
        private Pick PickAt(Vector2 mouse)
        {
            Pick best = Pick.None;
            float bestD = float.MaxValue;

            // Accepts a target when the pointer lies inside its screen circle plus extra, and
            // replaces the current best only when strictly closer.
            void Test(Bounds l, Pick p, float extra)
            {
                if (!ScreenCircle(l, out Vector2 c, out float rad)) return;
                float d = Vector2.Distance(mouse, c);
                if (d > rad + extra || d >= bestD) return;
                bestD = d;
                best = p;
            }

            Renderer rl = BodyOf(chargeLeft);
            Renderer rr = BodyOf(chargeRight);
            if (rl) Test(rl.bounds, Pick.Q1, 0f);
            if (rr) Test(rr.bounds, Pick.Q2, 0f);
            // A hit on either charge wins outright, so an arrow overlapping a charge on screen
            // never steals the tap.
            if (best != Pick.None) return best;

            // Arrows get 6 px of extra tolerance because they are thin, and hidden arrows are
            // skipped so they cannot be tapped.
            Transform[] arrows = { forceArrowLeft, forceArrowRight };
            for (int i = 0; i < arrows.Length; i++)
            {
                Transform fa = arrows[i];
                if (!fa || !fa.gameObject.activeInHierarchy) continue;
                foreach (Renderer r in fa.GetComponentsInChildren<Renderer>())
                    Test(r.bounds, Pick.Force, 6f);
            }
            if (best != Pick.None) return best;

            // The gap counts as hit when the pointer is within 6% of the screen height of the
            // midpoint between the two bodies, e.g. 64.8 px on a 1080 px screen.
            if (rl && rr)
            {
                Vector3 mid = _cam.WorldToScreenPoint((rl.bounds.center + rr.bounds.center) * 0.5f);
                if (mid.z > 0f && Vector2.Distance(mouse, mid) < Screen.height * 0.06f)
                    return Pick.Gap;
            }
            return Pick.None;
        }

        /// <summary>
        /// Inverts the separation mapping used by SeparationFor: the dragged charge's x on a
        /// camera-facing plane gives a scene gap, which becomes a normalised position between
        /// sepMin and sepMax and then a log-scaled distance.
        /// </summary>
        private void DragDistance(Vector2 mouse)
        {
            if (BodyOf(_press == Pick.Q1 ? chargeLeft : chargeRight) is not { } body) return;
            // Intersecting with a plane through the body centre that faces the camera keeps the
            // cursor and charge aligned at the body's depth whatever the camera angle.
            Vector3 normal = -_cam.transform.forward;
            Plane plane = new Plane(normal, body.bounds.center);
            Ray ray = _cam.ScreenPointToRay(mouse);
            if (!plane.Raycast(ray, out float t)) return;
            float px = ray.GetPoint(t).x;

            // Each charge sits half the separation from centerX, so the full gap is twice the
            // offset; the sign is flipped for the left charge so moving it away from centre still
            // widens the gap.
            float gap = _press == Pick.Q2 ? 2f * (px - centerX) : 2f * (centerX - px);
            // Before play the scene adds idleGap to every separation, so it is removed here to
            // recover the mapped part.
            if (!_played) gap -= idleGap;
            // With the AutoWire defaults (log range −2..2, sepMin 0.5, sepMax 4.5), a right-charge
            // offset of 2.5 gives a gap of 5, minus idleGap 1.5 is 3.5, so n = 0.75, log distance
            // 1 and r = 10 m; InverseLerp clamps so dragging past the ends stays at the range
            // limits.
            float n = Mathf.InverseLerp(sepMin, sepMax, gap);
            double dist = Nice(Math.Pow(10.0, Mathf.Lerp(logDistMin, logDistMax, n)));

            // Nice rounding to two significant digits makes nearby cursor positions give the same
            // distance, so most drag frames stop here without touching the UI.
            if (Math.Abs(dist - Math.Abs(_c)) < 1e-12) return;
            // The stored distance is clamped up to minDistance and loses any sign it had.
            _c = Math.Max(dist, minDistance);
            PushToUI(inputC, sliderC, _c);
            OnValuesChanged();
            // The separation is applied instantly rather than eased, so the charge stays under the
            // cursor instead of trailing it.
            Solve(out _, out _, out double r, out _);
            SetTarget(r, true);
            if (_popRt && _popRt.gameObject.activeSelf) FillPop();
        }

        /// <summary>
        /// Rounds to two significant digits: for 237, floor(log10) = 2 gives w = 10, so 23.7 rounds
        /// to 24 and the result is 240. The final round to six places trims binary noise from the
        /// multiply; zero and negative inputs return 0.
        /// </summary>
        private static double Nice(double v)
        {
            if (v <= 0.0) return 0.0;
            double w = Math.Pow(10.0, Math.Floor(Math.Log10(v)) - 1.0);
            return Math.Round(Math.Round(v / w) * w, 6);
        }

        /// <summary>
        /// Returns one unit of the second significant digit: 20 gives 1, 0.24 gives 0.01, 0.01
        /// gives 0.001. Zero, and NaN through the negated comparison, fall back to 1.
        /// </summary>
        private static double StepOf(double v)
        {
            double m = Math.Abs(v);
            if (!(m > 0.0)) return 1.0;
            return Math.Pow(10.0, Math.Floor(Math.Log10(m)) - 1.0);
        }

        /// <summary>
        /// Writes a popup edit into the matching input and mirrors it to the slider and field. A
        /// distance is clamped to minDistance first, and any other pick returns without re-solving.
        /// </summary>
        private void SetPick(Pick p, double v)
        {
            switch (p)
            {
                case Pick.Q1: _a = v; PushToUI(inputA, sliderA, _a); break;
                case Pick.Q2: _b = v; PushToUI(inputB, sliderB, _b); break;
                // The gap is forced to at least minDistance, so halving cannot drive it to zero.
                case Pick.Gap: _c = Math.Max(v, minDistance); PushToUI(inputC, sliderC, _c); break;
                default: return;
            }
            OnValuesChanged();
            Punch(p);
            FillPop();
        }

        /// <summary>
        /// Charges keep their sign; the gap value is always returned as a magnitude.
        /// </summary>
        private double PickValue(Pick p)
            => p == Pick.Q1 ? _a : p == Pick.Q2 ? _b : Math.Abs(_c);

        /// <summary>
        /// Steps the magnitude by its own second significant digit and then restores the sign, so
        /// plus and minus on −20 give −21 and −19.
        /// </summary>
        private void StepPick(int dir)
        {
            double v = PickValue(_popPick);
            // IsNegative also sees negative zero, so a charge stepped through zero keeps its
            // negative sign.
            double sign = IsNegative(v) ? -1 : 1;
            double m = Math.Abs(v);
            double step = StepOf(m);
            double nm = Math.Round(m + dir * step, 6);
            // A step that would reach zero or below lands on a tenth of the step instead, e.g.
            // stepping 0 down gives step 1 and so 0.1, which keeps the value nonzero.
            if (nm <= 0.0) nm = Math.Round(step * 0.1, 9);
            SetPick(_popPick, sign * nm);
        }

        /// <summary>
        /// Only charges have a body to punch; for the gap or an arrow no transform is found and
        /// nothing animates.
        /// </summary>
        private void Punch(Pick p)
        {
            Transform t = null;
            if (p == Pick.Q1 || p == Pick.Q2)
            {
                Renderer r = BodyOf(p == Pick.Q1 ? chargeLeft : chargeRight);
                if (r) t = r.transform;
            }
            if (!t) return;
            // Completing any running tween first restores the original scale, so repeated taps do
            // not compound the punch size.
            t.DOKill(true);
            t.DOPunchScale(t.localScale * 0.18f, 0.35f, 6, 1f).SetLink(gameObject);
        }

        /// <summary>
        /// Floats a hint above both charges until the user first taps or drags; it also stays
        /// hidden during play and before the first separation is applied.
        /// </summary>
        private void UpdateTapHint()
        {
            if (_labelUi == null) return;
            // Once _tapped is set it is never cleared here, so the hint does not return after the
            // first interaction.
            if (_tapped || _playing || !_sepReady)
            {
                if (_tapHint != null) SectionLabelUI.Hide(_tapHint);
                return;
            }
            Renderer rl = BodyOf(chargeLeft);
            Renderer rr = BodyOf(chargeRight);
            if (!rl || !rr) return;
            // Built lazily because the label system exists only after Start has called
            // BuildLabelMirrors.
            if (_tapHint == null) _tapHint = _labelUi.Build("TapHint", 0.95f, true);
            _labelUi.SetText(_tapHint, DistanceEditable
                ? "আধানে ক্লিক করো · টেনে দূরত্ব বদলাও" : "আধানে ক্লিক করো", true);
            // Placed above the taller charge by 2.4 times the larger half-height, horizontally
            // centred between the two.
            float top = Mathf.Max(rl.bounds.max.y, rr.bounds.max.y);
            Vector3 mid = (rl.bounds.center + rr.bounds.center) * 0.5f;
            float lift = Mathf.Max(rl.bounds.extents.y, rr.bounds.extents.y) * 2.4f;
            _labelUi.Place(_tapHint, _cam, new Vector3(mid.x, top + lift, mid.z), PopGold, 0);
        }

        /// <summary>
        /// Creates a UI rectangle anchored and pivoted at the parent's top-left, so x and y are
        /// offsets right and down from that corner, which the popup layout relies on.
        /// </summary>
        private static RectTransform UIBox(string boxName, Transform parent, float x, float y, float w, float h, Color? bg)
        {
            GameObject o = new GameObject(boxName, typeof(RectTransform));
            o.layer = parent.gameObject.layer;
            RectTransform rt = (RectTransform)o.transform;
            rt.SetParent(parent, false);
            // The y argument is negated because anchored positions grow upward while the layout
            // counts downward.
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(w, h);
            if (bg.HasValue) o.AddComponent<Image>().color = bg.Value;
            return rt;
        }

        /// <summary>
        /// Text is set not to wrap and not to catch raycasts, so labels never block the buttons
        /// they sit on.
        /// </summary>
        private static TextMeshProUGUI UIText(RectTransform rt, TMP_FontAsset font, float size, TextAlignmentOptions align)
        {
            TextMeshProUGUI t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            if (font) t.font = font;
            t.fontSize = size;
            t.alignment = align;
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.color = PopInk;
            // Callers that need another colour override it after this call.
            t.raycastTarget = false;
            return t;
        }

        /// <summary>
        /// Uses the box's background image as the button's target graphic and puts a centred label
        /// in a child of the same size.
        /// </summary>
        private static Button UIButton(string buttonName, Transform parent, float x, float y, float w, float h,
            Color bg, Color fg, TMP_FontAsset font, string text, float size)
        {
            RectTransform rt = UIBox(buttonName, parent, x, y, w, h, bg);
            Button b = rt.gameObject.AddComponent<Button>();
            b.targetGraphic = rt.GetComponent<Image>();
            TextMeshProUGUI label = UIText(UIBox("Text", rt, 0f, 0f, w, h, null), font, size, TextAlignmentOptions.Center);
            label.text = text;
            label.color = fg;
            return b;
        }

        /// <summary>
        /// Builds the popup once on the root canvas of the play button, or of the example label
        /// when there is no play button; without either, or without a canvas above them, no popup
        /// is created and OpenPop does nothing.
        /// </summary>
        private void BuildPop()
        {
            Component label = playButton ? (Component)playButton : exampleLabel;
            if (!label) return;
            _popCanvas = label.GetComponentInParent<Canvas>();
            if (!_popCanvas) return;
            // Using the root canvas lets the popup cover the full screen area rather than a nested
            // panel.
            _popCanvas = _popCanvas.rootCanvas;

            TMP_FontAsset font = exampleLabel ? exampleLabel.font : panelInfoTxt ? panelInfoTxt.font : null;
            TMP_Text refLabel = playButton ? playButton.GetComponentInChildren<TMP_Text>(true) : null;
            TMP_FontAsset popFont = refLabel ? refLabel.font : font;
            RectTransform screen = (RectTransform)_popCanvas.transform;

            // All sizes derive from h, which is 7% of the canvas height clamped to 40..130: on a
            // 1080-high canvas h = 75.6, pad = 15.12, width = 453.6 and font size about 27.2.
            float h = Mathf.Clamp(screen.rect.height * 0.07f, 40f, 130f);
            _popH = h;
            float pad = h * 0.20f;
            float w = h * 6f;
            _popW = w;
            float fs = h * 0.36f;

            // The height here is a placeholder; FillPop resizes the panel to its contents on every
            // refill.
            _popRt = UIBox("ChargeTapPopup", screen, 0f, 0f, w, h * 2f, PopPanel);
            // The anchor is moved to the centre while the pivot stays top-left, so
            // anchoredPosition places the top-left corner relative to the canvas centre, which
            // FillPop's clamping assumes.
            _popRt.anchorMin = _popRt.anchorMax = new Vector2(0.5f, 0.5f);
            Outline panelLine = _popRt.gameObject.AddComponent<Outline>();
            panelLine.effectColor = PopAccent;
            panelLine.effectDistance = new Vector2(2f, -2f);

            _popTitle = UIText(UIBox("Title", _popRt, pad, pad, w - h * 0.7f - pad * 2f, h * 0.6f, null),
                font, fs, TextAlignmentOptions.Left);
            _popTitle.fontStyle = FontStyles.Bold;
            UIButton("Close", _popRt, w - h * 0.7f - pad * 0.5f, pad * 0.5f, h * 0.7f, h * 0.7f,
                new Color(0f, 0f, 0f, 0f), PopMuted, popFont, "x", fs * 1.2f)
                .onClick.AddListener(ClosePop);

            _popRow = UIBox("Row", _popRt, 0f, pad * 2f + h * 0.6f, w, h * 0.85f, null);
            UIButton("Minus", _popRow, pad, 0f, h * 0.85f, h * 0.85f, PopKey, PopInk, popFont, "-", fs * 1.4f)
                .onClick.AddListener(() => StepPick(-1));
            UIButton("Plus", _popRow, w - pad - h * 0.85f, 0f, h * 0.85f, h * 0.85f, PopKey, PopInk, popFont, "+", fs * 1.4f)
                .onClick.AddListener(() => StepPick(1));
            float field = pad * 2f + h * 0.85f;
            RectTransform boxRt = UIBox("Value", _popRow, field, 0f, w - 2f * field, h * 0.85f, new Color(0.03f, 0.07f, 0.12f, 1f));
            _popValue = UIText(UIBox("Text", boxRt, 0f, 0f, w - 2f * field, h * 0.85f, null),
                font, fs * 1.05f, TextAlignmentOptions.Center);
            _popValue.fontStyle = FontStyles.Bold;

            _popNote = UIText(UIBox("Note", _popRt, pad, 0f, w - pad * 2f, h, null),
                font, fs * 0.8f, TextAlignmentOptions.TopLeft);
            _popNote.textWrappingMode = TextWrappingModes.Normal;
            _popNote.color = PopMuted;

            // Four buttons are pooled though FillPop offers at most three actions for any target.
            for (int i = 0; i < 4; i++)
            {
                int idx = i;
                Button b = UIButton("Action" + i, _popRt, pad, 0f, w - pad * 2f, h * 0.62f,
                    new Color(0f, 0f, 0f, 0f), PopAccent, font, "", fs * 0.9f);
                // idx is copied per iteration so each listener keeps its own slot; the bounds
                // check makes a click on a slot with no action do nothing.
                b.onClick.AddListener(() => { if (idx < _popActs.Count) _popActs[idx]?.Invoke(); });
                Outline ln = b.gameObject.AddComponent<Outline>();
                ln.effectColor = PopAccent;
                ln.effectDistance = new Vector2(1.5f, -1.5f);
                _popButtons.Add(b);
                _popButtonTexts.Add(b.GetComponentInChildren<TextMeshProUGUI>(true));
            }

            // Hidden until the first tap opens it.
            _popRt.gameObject.SetActive(false);
        }

        /// <summary>
        /// Records the target and tap point before FillPop, which reads both to choose content and
        /// position.
        /// </summary>
        private void OpenPop(Pick pick, Vector2 screen)
        {
            // Built lazily on first use; a failed build leaves _popRt unset and the open is
            // abandoned.
            if (!_popRt) BuildPop();
            if (!_popRt) return;
            _popPick = pick;
            _popScreen = screen;
            Punch(pick);
            FillPop();
            _popRt.gameObject.SetActive(true);
            // Moving to the last sibling draws the popup above other children of the canvas.
            _popRt.SetAsLastSibling();
        }

        private void ClosePop()
        {
            if (_popRt && _popRt.gameObject.activeSelf) _popRt.gameObject.SetActive(false);
        }

        private static string QName(Pick p) => p == Pick.Q1 ? "q<sub>1</sub>" : "q<sub>2</sub>";

        /// <summary>
        /// Rebuilds the popup for the current target from fresh Solve results: title, an optional
        /// value row, a wrapped note and up to three action buttons stacked from the top. The panel
        /// is then sized to what was shown and placed beside the tap point.
        /// </summary>
        private void FillPop()
        {
            if (!_popRt) return;
            Solve(out double q1, out double q2, out double r, out double f);
            // A zero product gives false here, so a case with a zero charge is shown as
            // attraction.
            bool repel = q1 * q2 > 0.0;

            string title, value = null, note;
            List<(string, Action)> actions = new List<(string, Action)>();

            switch (_popPick)
            {
                case Pick.Q1:
                case Pick.Q2:
                    {
                        double cq = _popPick == Pick.Q1 ? q1 : q2;
                        title = (_popPick == Pick.Q1 ? "প্রথম আধান " : "দ্বিতীয় আধান ") + QName(_popPick);
                        string kind = cq > 0.0 ? "ধনাত্মক আধান" : (cq < 0.0 ? "ঋণাত্মক আধান" : "আধান নেই");
                        // Charges are editable only when they are givens; in the two charge modes
                        // the note shows the solved value and states it is the unknown.
                        if (ChargesEditable)
                        {
                            value = QName(_popPick) + " = " + Plain(cq) + " C";
                            note = kind + (DistanceEditable ? " · আধান টেনে দূরত্ব বদলাও" : "");
                            // The pick is copied into a local so the actions keep editing this
                            // charge even if _popPick changes later.
                            Pick p = _popPick;
                            actions.Add(("চিহ্ন বদলাও (+/-)", () => SetPick(p, -PickValue(p))));
                            actions.Add(("দ্বিগুণ করো", () => SetPick(p, PickValue(p) * 2.0)));
                            actions.Add(("অর্ধেক করো", () => SetPick(p, PickValue(p) / 2.0)));
                        }
                        else
                        {
                            note = kind + "\n" + QName(_popPick) + " = " + Plain(cq) + " C\nএই সমস্যায় আধান নির্ণয় করতে হবে";
                        }
                        break;
                    }
                case Pick.Gap:
                    title = "মধ্যবর্তী দূরত্ব r";
                    if (DistanceEditable)
                    {
                        value = "r = " + Plain(r) + " m";
                        note = "দূরত্ব দ্বিগুণ হলে বল এক-চতুর্থাংশ হয়";
                        actions.Add(("দ্বিগুণ করো", () => SetPick(Pick.Gap, Math.Abs(_c) * 2.0)));
                        actions.Add(("অর্ধেক করো", () => SetPick(Pick.Gap, Math.Abs(_c) / 2.0)));
                    }
                    else
                    {
                        note = "r = " + Plain(r) + " m\nএই সমস্যায় দূরত্ব নির্ণয় করতে হবে";
                    }
                    break;
                default:
                    title = repel ? "বিকর্ষণ বল" : "আকর্ষণ বল";
                    note = "F = " + Plain(Math.Abs(f)) + " N\n" +
                        (repel ? "সমধর্মী আধান পরস্পরকে বিকর্ষণ করে" : "বিপরীতধর্মী আধান পরস্পরকে আকর্ষণ করে");
                    // In Force mode the force itself has no input, so the only action flips q₂'s
                    // sign, which switches between attraction and repulsion.
                    if (ChargesEditable) actions.Add(("q<sub>2</sub> এর চিহ্ন বদলাও", () => SetPick(Pick.Q2, -_b)));
                    break;
            }

            // off is the running y offset down from the panel top, starting below the title row.
            float h = _popH, pad = h * 0.2f, off = pad * 2f + h * 0.6f;
            _popTitle.text = MultiLangText.Process(title);

            // Only editable targets set a value, so the step row is hidden for read-only targets
            // and the note moves up.
            bool showRow = value != null;
            _popRow.gameObject.SetActive(showRow);
            if (showRow)
            {
                _popValue.text = MultiLangText.Process(value);
                off += h * 0.85f + pad;
            }

            _popNote.text = MultiLangText.Process(note);
            // The note is measured at the panel's inner width so wrapped lines get their full
            // height before the buttons are placed under it.
            float noteH = _popNote.GetPreferredValues(_popNote.text, _popW - pad * 2f, 9999f).y;
            RectTransform noteRt = _popNote.rectTransform;
            noteRt.anchoredPosition = new Vector2(pad, -off);
            noteRt.sizeDelta = new Vector2(_popW - pad * 2f, noteH);
            off += noteH + pad;

            // The action list is rebuilt in the same order as the visible buttons so each button's
            // index points at its action.
            _popActs.Clear();
            for (int i = 0; i < _popButtons.Count; i++)
            {
                bool used = i < actions.Count;
                _popButtons[i].gameObject.SetActive(used);
                if (!used) continue;
                _popActs.Add(actions[i].Item2);
                _popButtonTexts[i].text = MultiLangText.Process(actions[i].Item1);
                ((RectTransform)_popButtons[i].transform).anchoredPosition = new Vector2(pad, -off);
                off += h * 0.62f + pad;
            }

            // The final height is the stacked content plus half a pad of bottom margin.
            _popRt.sizeDelta = new Vector2(_popW, off + pad * 0.5f);

            RectTransform screen = (RectTransform)_popCanvas.transform;
            RectTransform parentRt = (RectTransform)_popRt.parent;
            // Screen-space overlay canvases need a null camera for the screen-to-local conversion;
            // other modes use the canvas camera.
            Camera cam = _popCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _popCanvas.worldCamera;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(screen, _popScreen, cam, out Vector2 local);
            Vector2 panel = _popRt.sizeDelta;
            Vector2 half = screen.rect.size * 0.5f;
            // Taps in the upper 55% of the screen put the panel below the tap, lower taps put it
            // above, so it opens toward the side with more room.
            bool above = _popScreen.y > Screen.height * 0.45f;
            // Centred horizontally on the tap, then clamped to keep a 6 px margin from both canvas
            // edges.
            float x = Mathf.Clamp(local.x - panel.x * 0.5f, -half.x + 6f, half.x - panel.x - 6f);
            // Below: the top edge sits 0.6h under the tap; above: the bottom edge sits 0.6h over
            // it, since y is the top-edge position.
            float y = above ? local.y - h * 0.6f : local.y + h * 0.6f + panel.y;
            // Clamped so both the top and bottom edges stay at least 6 px inside the canvas.
            y = Mathf.Clamp(y, -half.y + panel.y + 6f, half.y - 6f);
            _popRt.anchoredPosition = new Vector2(x, y);
        }

        [Header("Problems (Dropdown index = list index)")]
        [SerializeField] private List<Problem> problems = new List<Problem>();
        /// <summary>
        /// When on, AutoWire replaces the log distance range with one derived from minDistance and
        /// sliderMax.
        /// </summary>
        [SerializeField] private bool autoDistanceRange = true;
        [SerializeField] private bool liveScene = true;
        /// <summary>
        /// Extra scene separation added before play; removing it on play is what makes the charges
        /// glide together.
        /// </summary>
        [SerializeField] private float idleGap = 1.5f;
        /// <summary>
        /// Time scale for easing separation changes outside play; LateUpdate uses a third of it as
        /// the SmoothDamp smooth time.
        /// </summary>
        [SerializeField] private float followDuration = 0.35f;
        [SerializeField] private Color repulsionColor = new Color(1f, 0.784f, 0.341f, 1f);
        [SerializeField] private Color attractionColor = new Color(0.369f, 0.878f, 0.608f, 1f);

        /// <summary>
        /// Force arrows are scaled between these factors of their original scale, mapped from log10
        /// of |F| between logForceMin and logForceMax.
        /// </summary>
        [SerializeField] private float forceArrowMinScale = 0.6f;
        [SerializeField] private float forceArrowMaxScale = 1.6f;
        [SerializeField] private float logForceMin = -30f;
        [SerializeField] private float logForceMax = 20f;
        /// <summary>
        /// Shader colour property tinted through a property block on the arrow renderers.
        /// </summary>
        [SerializeField] private string colorProperty = "_BaseColor";

        /// <summary>
        /// Index of the loaded problem, −1 until the first load; OnEnable uses that value to skip a
        /// reset before Start has run.
        /// </summary>
        private int _activeMode = -1;
        /// <summary>
        /// Slider range applied to all three sliders in Start; sliders hold magnitudes, and the
        /// sign lives in the values.
        /// </summary>
        [SerializeField] private float sliderMin;
        [SerializeField] private float sliderMax = 100f;
        [SerializeField] private float chargeStep = 1f;
        [SerializeField] private float distanceStep = 0.01f;
        /// <summary>
        /// Lower bound for any distance used in solving or set from the popup or a drag.
        /// </summary>
        [SerializeField] private double minDistance = 0.01;

        /// <summary>
        /// Coulomb constant used in every computation; the equation and info text print 9 × 10⁹
        /// directly, so changing it here changes results but not the printed constant.
        /// </summary>
        [Header("Physics")] public double K = 9.0e9;

        [Header("Scene — Charges")]
        public Transform chargeLeft;
        public Transform chargeRight;
        /// <summary>
        /// Scene x about which the two charges sit symmetrically; each is placed half the
        /// separation to either side.
        /// </summary>
        public float centerX;
        /// <summary>
        /// Scene separation range that the log distance range is mapped onto.
        /// </summary>
        public float sepMin = 0.5f, sepMax = 4.5f;
        /// <summary>
        /// log10 of the distances, in metres, that map to sepMin and sepMax; AutoWire may overwrite
        /// them.
        /// </summary>
        public float logDistMin = -1f, logDistMax = 3f;

        [Header("Scene — Field")]
        [SerializeField] private ForceFieldSpawnerArrow fieldSpawner;

        [Header("Scene — Force Arrows")]
        public Transform forceArrowLeft;
        [Header("Scene — Force Arrows")]
        public Transform forceArrowRight;

        [Header("UI — Mode")] public TMP_Dropdown modeDropdown;
        [Range(10f, 48f)] public float labelFontPx = 22f;

        [Header("UI — Inputs")]
        public TMP_InputField inputA;
        public Slider sliderA;
        public TextMeshProUGUI labelA;
        public TMP_InputField inputB;
        public Slider sliderB;
        public TextMeshProUGUI labelB;
        public TMP_InputField inputC;
        public Slider sliderC;
        public TextMeshProUGUI labelC;

        [Header("UI — Text Panels")]
        [SerializeField] private TextMeshProUGUI exampleLabel;
        [SerializeField] private TextMeshProUGUI panelInfoTxt;
        [SerializeField] private TEXDraw eq1ExplanationTxt;
        [SerializeField] private TEXDraw eq1ResultTxt;

        [Header("UI — Live Readouts")]
        [SerializeField] private TextMeshProUGUI distanceLabel;
        [SerializeField] private TextMeshProUGUI chargeQ1;
        [SerializeField] private TextMeshProUGUI chargeQ2;

        [Header("Labels")]
        [SerializeField] private RectTransform labelUI;
        [SerializeField] private float popDuration = 0.35f;
        [SerializeField] private float popStartScale = 0.6f;
        [SerializeField] private Ease popEase = Ease.OutBack;
        private readonly List<LabelMirror> _mirrors = new List<LabelMirror>();

        [Header("UI — Graph")]
        [SerializeField] private ForceDistanceGraph graph;

        [Header("UI — Result Popup")]
        [SerializeField] private Image resultPanel;
        [SerializeField] private TextMeshProUGUI resultLabel;

        [Header("UI — Buttons")]
        public Button playButton;
        public Button resetButton;

        public float animationDuration = 1.2f;

        /// <summary>
        /// Current raw inputs whose meaning depends on the mode, as for Problem's a, b and c; every
        /// edit path writes here.
        /// </summary>
        private double _a, _b, _c;
        /// <summary>
        /// Values solved when the problem was loaded; the graph's baseline curve is taken from
        /// them.
        /// </summary>
        private double _baseQ1Q2, _baseR, _baseF;
        private Vector3 _arrowBaseScaleL = Vector3.one;
        private Vector3 _arrowBaseScaleR = Vector3.one;
        private Renderer[] _arrowRenderers = Array.Empty<Renderer>();
        private CanvasGroup _resCg;
        private RectTransform _resRt;
        private Sequence _resSeq;
        private SectionLabelUI _labelUi;

        private Camera _cam;
        /// <summary>
        /// Set by play and cleared by reset; it removes the idle gap from separations and shows the
        /// result panel text.
        /// </summary>
        private bool _played;
        /// <summary>
        /// True only while the play glide runs; it lengthens the easing time, blocks dragging and
        /// hides the hint.
        /// </summary>
        private bool _playing;
        /// <summary>
        /// False until the first SetTarget applies a separation, so LateUpdate does not move
        /// charges toward an unset target.
        /// </summary>
        private bool _sepReady;
        /// <summary>
        /// Scene separations being eased: current moves toward target with SmoothDamp, using the
        /// velocity as its state.
        /// </summary>
        private float _currentSep, _targetSep, _sepVelocity;
        private MaterialPropertyBlock _mpb;
        private int _colorId;

        private static readonly Color LabelInk = new Color(0.863f, 0.910f, 0.969f, 1f);

        /// <summary>
        /// Invariant culture keeps number parsing and formatting on '.' decimals whatever the
        /// device locale.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Prepares state that Start and later calls rely on: a non-empty problem list, the colour
        /// property id, the arrows' base scales and renderers, the distance range and the result
        /// panel.
        /// </summary>
        [ObsoleteAttribute("Obsolete")]
        private void Awake()
        {
            // An empty Inspector list is filled with the built-in problems so Current always has
            // an entry to index.
            if (problems == null || problems.Count == 0) problems = DefaultProblems();

            _mpb = new MaterialPropertyBlock();
            _colorId = Shader.PropertyToID(colorProperty);

            // Base scales are captured once so per-force scaling multiplies from the original size
            // instead of compounding.
            if (forceArrowLeft) _arrowBaseScaleL = forceArrowLeft.localScale;
            if (forceArrowRight) _arrowBaseScaleR = forceArrowRight.localScale;
            // Arrow renderers are gathered once, including inactive ones, for recolouring on every
            // scene update.
            var arrowRens = new List<Renderer>();
            if (forceArrowLeft) arrowRens.AddRange(forceArrowLeft.GetComponentsInChildren<Renderer>(true));
            if (forceArrowRight) arrowRens.AddRange(forceArrowRight.GetComponentsInChildren<Renderer>(true));
            _arrowRenderers = arrowRens.ToArray();

            AutoWire();
            MakeKinematic(chargeLeft);
            MakeKinematic(chargeRight);
            CacheResultPanel();
        }

        /// <summary>
        /// On first enable _activeMode is still −1 because Start has not run, so only later
        /// re-enables reset the animation.
        /// </summary>
        private void OnEnable()
        {
            if (_activeMode >= 0) ResetSimulation();
        }

        /// <summary>
        /// Stops the result tween, hides the popup and releases held camera panners, so disabling
        /// mid-drag does not leave panning turned off.
        /// </summary>
        private void OnDisable()
        {
            _resSeq?.Kill();
            ClosePop();
            HoldCamera(false);
        }

        /// <summary>
        /// Wires buttons and inputs, then loads the first problem. The label mirrors are built
        /// before the mode change so they exist when that first load refreshes the UI.
        /// </summary>
        private void Start()
        {
            playButton?.onClick.AddListener(RunSimulation);
            resetButton?.onClick.AddListener(ReloadProblem);
            modeDropdown?.onValueChanged.AddListener(OnModeChanged);

            // Every slider gets the same range, charges and distance alike.
            SetupSliderRange(sliderA, sliderMin, sliderMax);
            SetupSliderRange(sliderB, sliderMin, sliderMax);
            SetupSliderRange(sliderC, sliderMin, sliderMax);

            // Each field edit stores into its input slot and re-solves; the getter supplies the
            // current sign, which the slider cannot hold.
            SetupLinearField(inputA, sliderA, chargeStep, v => { _a = v; OnValuesChanged(); }, () => _a);
            SetupLinearField(inputB, sliderB, chargeStep, v => { _b = v; OnValuesChanged(); }, () => _b);
            SetupLinearField(inputC, sliderC, distanceStep, v => { _c = v; OnValuesChanged(); }, () => _c);

            ValidateReferences();

            BuildLabelMirrors();
            // _activeMode is −1 here, so the equality check in OnModeChanged cannot skip this
            // first load.
            OnModeChanged(modeDropdown ? modeDropdown.value : 0);
        }

        /// <summary>
        /// Replaces world-space readout labels with screen-space copies: each label found on a
        /// world-space canvas is paired with another text in its parent box, a screen label is
        /// built for the pair, and the world canvas is disabled. Labels on other canvases are left
        /// as they are.
        /// </summary>
        private void BuildLabelMirrors()
        {
            TMP_FontAsset font = panelInfoTxt ? panelInfoTxt.font
                : exampleLabel ? exampleLabel.font : null;
            _labelUi = new SectionLabelUI(transform, labelUI) { fontPx = labelFontPx, font = font };
            TMP_Text[] tops = { chargeQ1, chargeQ2, distanceLabel };
            foreach (TMP_Text t in tops)
            {
                if (!t) continue;
                Canvas cv = t.canvas ? t.canvas.rootCanvas : null;
                // Only world-space canvases are mirrored; screen-space readouts already render
                // flat.
                if (!cv || cv.renderMode != RenderMode.WorldSpace) continue;
                RectTransform box = t.transform.parent as RectTransform;
                TMP_Text bottom = null;
                if (box)
                    foreach (TMP_Text o in box.GetComponentsInChildren<TMP_Text>(true))
                        if (o != t) { bottom = o; break; }
                // The pair is ordered by local y so the higher text comes first in the combined
                // label.
                bool swap = bottom && bottom.transform.localPosition.y > t.transform.localPosition.y;
                _mirrors.Add(new LabelMirror
                {
                    top = swap ? bottom : t,
                    bottom = swap ? t : bottom,
                    box = box ? box : t.rectTransform,
                    item = _labelUi.Build(t.transform.parent ? t.transform.parent.name : t.name, 1f, true),
                });
                // The world canvas is hidden but its texts are still written, since the mirrors
                // read from them each frame.
                cv.enabled = false;
            }
        }

        /// <summary>
        /// Copies the paired texts into each screen label every frame and places it at the box's
        /// world position; a mirror whose box is missing or inactive is hidden.
        /// </summary>
        private void UpdateLabelMirrors()
        {
            if (_mirrors.Count == 0) return;
            if (!_cam) _cam = Camera.main;
            foreach (LabelMirror m in _mirrors)
            {
                if (!m.box || !m.box.gameObject.activeInHierarchy)
                {
                    SectionLabelUI.Hide(m.item);
                    continue;
                }
                string t = m.top ? m.top.text : "";
                string b = m.bottom ? m.bottom.text : "";
                // Joins the two texts with a newline, or uses whichever one is non-empty.
                string combined = t.Length == 0 ? b : (b.Length == 0 ? t : t + "\n" + b);
                _labelUi.SetText(m.item, combined);
                _labelUi.Place(m.item, _cam, m.box.position, LabelInk);
            }
        }

        private sealed class LabelMirror
        {
            public TMP_Text top, bottom;
            public RectTransform box;
            public SectionLabelUI.Item item;
        }

        /// <summary>
        /// With the default minDistance of 0.01 and sliderMax of 100, the log range becomes −2..2,
        /// so the smallest and largest slider distances map to sepMin and sepMax.
        /// </summary>
        [ObsoleteAttribute("Obsolete")]
        private void AutoWire()
        {
            if (autoDistanceRange)
            {
                // minDistance is floored at 1e-6 and sliderMax at 1 so the logs stay finite and
                // the range is never inverted by a zero setting.
                logDistMin = (float)Math.Log10(Math.Max(minDistance, 1e-6));
                logDistMax = Mathf.Log10(Mathf.Max(sliderMax, 1f));
            }

            if (!fieldSpawner) fieldSpawner = FindObjectOfType<ForceFieldSpawnerArrow>();
        }

        private static GameObject FindChild(Transform root, params string[] keys)
        {
            if (!root) return null;
            Transform[] all = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < all.Length; i++)
            {
                Transform t = all[i];
                if (t == root) continue;
                string n = t.name.ToLowerInvariant();
                for (int k = 0; k < keys.Length; k++)
                {
                    if (n.Contains(keys[k])) return t.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Logs a warning for each missing reference and for a dropdown whose option count differs
        /// from the problem list, since the dropdown index is used as the problem index.
        /// </summary>
        private void ValidateReferences()
        {
            void Check(UnityEngine.Object o, string field)
            {
                if (!o) Debug.LogWarning($"[CoulombsLaw] '{field}' is not assigned.", this);
            }
            Check(chargeLeft, nameof(chargeLeft));
            Check(chargeRight, nameof(chargeRight));
            Check(fieldSpawner, nameof(fieldSpawner));
            Check(modeDropdown, nameof(modeDropdown));
            Check(exampleLabel, nameof(exampleLabel));
            Check(panelInfoTxt, nameof(panelInfoTxt));
            Check(eq1ExplanationTxt, nameof(eq1ExplanationTxt));
            Check(eq1ResultTxt, nameof(eq1ResultTxt));
            Check(graph, nameof(graph));

            if (modeDropdown && modeDropdown.options.Count != problems.Count)
                Debug.LogWarning($"[CoulombsLaw] Dropdown has {modeDropdown.options.Count} items but Problems list has {problems.Count}.", this);
        }

        /// <summary>
        /// Built-in problems used when the Inspector list is empty; each solves for force, with
        /// distances stored in metres and shown in the unit given.
        /// </summary>
        private static List<Problem> DefaultProblems() => new List<Problem>
        {
            new Problem(SolveFor.Force, 20, 30, 10, "m",
                @"{q1} C ও {q2} C মানের দুটি আধানের মধ্যবর্তী দূরত্ব {r} হলে, আধানদ্বয়ের মধ্যকার বলের মান নির্ণয় কর। [রা.বো. '১৭]"),
            new Problem(SolveFor.Force, 40, 20, 0.24, "cm",
                @"{q1} C ও {q2} C মানের দুটি চার্জের মধ্যবর্তী দূরত্ব {r} হলে, চার্জদ্বয়ের মধ্যে ক্রিয়াশীল বলের মান নির্ণয় কর। [ঢা.বো. '১৭]"),
            new Problem(SolveFor.Force, 70, -30, 1, "m",
                @"P ও Q একই উপাদানে গঠিত সমান ব্যাসার্ধের গোলক। P-এর আধান {q1} C, Q-এর আধান {q2} C, মধ্যবর্তী দূরত্ব {r}। চার্জদ্বয়ের মধ্যে ক্রিয়ারত বল নির্ণয় কর। [চ.বো. '২৪]"),
            new Problem(SolveFor.Force, 120, -90, 1.5, "cm",
                @"{q1} C ও {q2} C চার্জের দুটি বস্তু বায়ু মাধ্যমে পরস্পর {r} দূরে অবস্থিত। চার্জ দুটির মধ্যবর্তী ক্রিয়াশীল বলের মান নির্ণয় কর।"),
        };

        [ContextMenu("Load Default Book Problems")]
        private void LoadDefaultsInEditor() => problems = DefaultProblems();

        /// <summary>
        /// The index is clamped so an out-of-range index, including the initial −1, reads the
        /// nearest valid problem.
        /// </summary>
        private Problem Current => problems[Mathf.Clamp(_activeMode, 0, problems.Count - 1)];

        private SolveFor Mode => Current.solveFor;

        /// <summary>
        /// Ignores a selection equal to the loaded one, so re-picking the same entry does not reset
        /// edits; ReloadProblem is the path that forces a reload.
        /// </summary>
        private void OnModeChanged(int mode)
        {
            if (problems.Count == 0) return;
            mode = Mathf.Clamp(mode, 0, problems.Count - 1);
            if (_activeMode == mode) return;
            _activeMode = mode;
            LoadProblemValues();
        }

        private void ReloadProblem()
        {
            LoadProblemValues();
        }

        /// <summary>
        /// Restores the problem's original inputs and relabels the three input rows for the mode.
        /// It then pushes the values to the UI, rewrites the question, captures the graph baseline
        /// and resets the animation, in that order, so the baseline and reset use the restored
        /// values.
        /// </summary>
        private void LoadProblemValues()
        {
            Problem p = Current;
            _a = p.a; _b = p.b; _c = p.c;
            ClosePop();

            // In the two charge modes the third row is hidden, since _c is not read by Solve
            // there.
            switch (p.solveFor)
            {
                case SolveFor.Distance:
                    SetRow(labelA, inputA, sliderA, true, "প্রথম আধান q₁ [C]");
                    SetRow(labelB, inputB, sliderB, true, "দ্বিতীয় আধান q₂ [C]");
                    SetRow(labelC, inputC, sliderC, true, "আকর্ষণ বল F [N]");
                    break;
                case SolveFor.EqualCharge:
                case SolveFor.ChargeAndDouble:
                    SetRow(labelA, inputA, sliderA, true, "বিকর্ষণ বল F [N]");
                    SetRow(labelB, inputB, sliderB, true, "মধ্যবর্তী দূরত্ব r [m]");
                    SetRow(labelC, inputC, sliderC, false, string.Empty);
                    break;
                default:
                    SetRow(labelA, inputA, sliderA, true, "প্রথম আধান q₁ [C]");
                    SetRow(labelB, inputB, sliderB, true, "দ্বিতীয় আধান q₂ [C]");
                    SetRow(labelC, inputC, sliderC, true, "মধ্যবর্তী দূরত্ব r [m]");
                    break;
            }

            // Values are pushed without notifying listeners, so loading does not trigger a solve
            // per field before the baseline is taken.
            PushToUI(inputA, sliderA, _a);
            PushToUI(inputB, sliderB, _b);
            PushToUI(inputC, sliderC, _c);
            if (exampleLabel) exampleLabel.text = MultiLangText.Process(QuestionText());

            CaptureBaseline();
            ResetSimulation();
        }

        /// <summary>
        /// The baseline is taken from the freshly loaded inputs, so the graph's reference curve
        /// matches the original question.
        /// </summary>
        private void CaptureBaseline()
        {
            Solve(out double q1, out double q2, out double r, out double f);
            _baseQ1Q2 = Math.Abs(q1 * q2);
            _baseR = r;
            _baseF = Math.Abs(f);

            if (graph) graph.SetBaseline(K * _baseQ1Q2, _baseR);
        }

        /// <summary>
        /// Shows or hides the input and slider groups together with their caption; the caption text
        /// is replaced only when shown.
        /// </summary>
        private static void SetRow(TextMeshProUGUI label, TMP_InputField input, Slider slider, bool on, string caption)
        {
            SetGroupActive(input, slider, on);
            if (!label) return;
            label.gameObject.SetActive(on);
            if (on) label.text = MultiLangText.Process(caption);
        }

        /// <summary>
        /// Maps _a, _b and _c to q₁, q₂, r and F for the current mode. For Force, 20 C and 30 C at
        /// 10 m give F = 9e9·600/100 = 5.4e10 N; for Distance the same charges with F = 5.4e10 give
        /// r = √(9e9·600/5.4e10) = 10 m.
        /// </summary>
        private void Solve(out double q1, out double q2, out double r, out double f)
        {
            switch (Mode)
            {
                case SolveFor.Distance:
                    q1 = _a; q2 = _b;
                    // F's sign follows the product of the charges so repulsion stays positive; a
                    // zero product counts as positive.
                    f = Math.Abs(_c) * Math.Sign(q1 * q2 == 0 ? 1 : q1 * q2);
                    // Tiny stops a zero force from dividing by zero, at the cost of an enormous
                    // distance.
                    r = Math.Sqrt(K * Math.Abs(q1 * q2) / Math.Max(Math.Abs(f), Tiny));
                    break;

                case SolveFor.EqualCharge:
                    f = Math.Abs(_a);
                    r = Math.Max(Math.Abs(_b), minDistance);
                    // With F = 0.9 N and r = 1 m, q = √(0.9/9e9) = 1e-5 C; charges come out
                    // non-negative here.
                    q1 = q2 = Math.Sqrt(f * r * r / K);
                    break;

                case SolveFor.ChargeAndDouble:
                    f = Math.Abs(_a);
                    r = Math.Max(Math.Abs(_b), minDistance);
                    // Since q₁q₂ = 2q², q = √(Fr²/2k): F = 1.8 N at 1 m gives q₁ = 1e-5 C and q₂ =
                    // 2e-5 C, which solves back to 1.8 N.
                    q1 = Math.Sqrt(f * r * r / (2.0 * K));
                    q2 = 2.0 * q1;
                    break;

                default:
                    q1 = _a; q2 = _b;
                    // The distance is clamped to minDistance so r² never reaches zero.
                    r = Math.Max(Math.Abs(_c), minDistance);
                    f = K * q1 * q2 / (r * r);
                    break;
            }
        }

        /// <summary>
        /// Shared handler for every value edit: with liveScene on, the charges ease toward the new
        /// separation, and the arrows, field and text update at once.
        /// </summary>
        private void OnValuesChanged()
        {
            Solve(out _, out _, out double r, out _);
            if (liveScene) SetTarget(r);

            UpdateSceneVisuals();
            RefreshUI();
        }

        /// <summary>
        /// Play clears the idle gap before computing the target, so the charges ease from their
        /// spread-out idle position to the real separation over animationDuration; LateUpdate calls
        /// OnPlayFinished when they arrive.
        /// </summary>
        private void RunSimulation()
        {
            _played = true;
            _playing = true;
            HideResultInstant();
            Solve(out _, out _, out double r, out _);
            SetTarget(r);
            UpdateSceneVisuals();

            RefreshUI();
        }

        /// <summary>
        /// Runs once when the play glide settles; RefreshUI then shows the answer text because
        /// _played is set.
        /// </summary>
        private void OnPlayFinished()
        {
            _playing = false;
            RefreshUI();
            PunchForceArrows();
            PopResult();
        }

        /// <summary>
        /// Snaps the charges back to the idle-gap separation and clears the result, leaving the
        /// inputs unchanged.
        /// </summary>
        private void ResetSimulation()
        {
            _played = false;
            _playing = false;

            Solve(out _, out _, out double r, out _);
            SetTarget(r, instant: true);
            UpdateSceneVisuals();
            ResultPanelText.Clear(resultPanel, resultLabel);
            HideResultInstant();

            RefreshUI();
        }

        /// <summary>
        /// Eases the separation toward its target with SmoothDamp on unscaled time, so a paused
        /// time scale does not stop it. Before the first target only the label mirrors update.
        /// </summary>
        private void LateUpdate()
        {
            if (!_sepReady)
            {
                UpdateLabelMirrors();
                return;
            }
            // For a 1.2 s play the smooth time is 0.4 s; the 0.01 floor stops a zero duration from
            // giving SmoothDamp a zero time.
            float t = Mathf.Max(_playing ? animationDuration : followDuration, 0.01f) / 3f;
            _currentSep = Mathf.SmoothDamp(_currentSep, _targetSep, ref _sepVelocity, t, Mathf.Infinity, Time.unscaledDeltaTime);
            // Within 0.001 the value snaps to the target, which is what lets play finish; _playing
            // is cleared inside OnPlayFinished, so it fires only once.
            if (Mathf.Abs(_currentSep - _targetSep) < 0.001f)
            {
                _currentSep = _targetSep;
                _sepVelocity = 0f;
                if (_playing) OnPlayFinished();
            }
            ApplySeparation(_currentSep);
            UpdateLabelMirrors();
        }

        /// <summary>
        /// Returns the distance input for modes that have one; for Distance mode it returns 1, so
        /// the zero check in SeparationFor never hides the charges there.
        /// </summary>
        private double InputDistance()
        {
            switch (Mode)
            {
                case SolveFor.Force: return Math.Abs(_c);
                case SolveFor.EqualCharge:
                case SolveFor.ChargeAndDouble: return Math.Abs(_b);
                default: return 1.0;
            }
        }

        /// <summary>
        /// Maps log10(r) from the log distance range onto sepMin..sepMax and adds the idle gap
        /// before play. With a range of −2..2, r = 10 m gives 0.75 and a separation of 3.5, or 5.0
        /// before play; a zero distance input collapses the mapped part to 0.
        /// </summary>
        private float SeparationFor(double r)
        {
            float sep = InputDistance() <= 0 ? 0f
                : Mathf.Lerp(sepMin, sepMax, Mathf.InverseLerp(logDistMin, logDistMax, (float)Math.Log10(Math.Max(r, 1e-30))));
            return sep + (_played ? 0f : idleGap);
        }

        /// <summary>
        /// Only sets the target when the separation is already live and no instant change is asked;
        /// otherwise it snaps at once, which is how the first call initialises the separation.
        /// </summary>
        private void SetTarget(double r, bool instant = false)
        {
            _targetSep = SeparationFor(r);
            if (!instant && _sepReady) return;
            _currentSep = _targetSep;
            _sepVelocity = 0f;
            _sepReady = true;
            ApplySeparation(_currentSep);
        }

        /// <summary>
        /// Moves only x, keeping each charge's y and z.
        /// </summary>
        private void ApplySeparation(float sep)
        {
            if (chargeLeft) chargeLeft.position = WithX(chargeLeft.position, centerX - sep * 0.5f);
            if (chargeRight) chargeRight.position = WithX(chargeRight.position, centerX + sep * 0.5f);
        }

        /// <summary>
        /// Makes a charge's rigidbody kinematic so physics does not fight the positions written
        /// directly to its transform.
        /// </summary>
        private static void MakeKinematic(Transform t)
        {
            if (!t) return;
            Rigidbody rb = t.GetComponent<Rigidbody>();
            if (rb) rb.isKinematic = true;
        }

        private static Vector3 WithX(Vector3 p, float x) => new Vector3(x, p.y, p.z);

        /// <summary>
        /// Pushes the solved values to the scene: normalised charges to the field spawner, then the
        /// arrows' direction, size and colour.
        /// </summary>
        private void UpdateSceneVisuals()
        {
            Solve(out double q1, out double q2, out double r, out double f);

            if (fieldSpawner)
            {
                // Charges are divided by the larger magnitude so the spawner gets values in −1..1:
                // 70 and −30 give 1 and about −0.43.
                double maxQ = Math.Max(Math.Max(Math.Abs(q1), Math.Abs(q2)), Tiny);
                // The spawner is first addressed by the charge's transform and, when that returns
                // false, by index 0 or 1.
                if (!fieldSpawner.SetChargeValue(chargeLeft, (float)(q1 / maxQ))) fieldSpawner.SetChargeValue(0, (float)(q1 / maxQ));
                if (!fieldSpawner.SetChargeValue(chargeRight, (float)(q2 / maxQ))) fieldSpawner.SetChargeValue(1, (float)(q2 / maxQ));
            }

            // A zero product is treated as attraction, as in the popup.
            bool repel = (q1 * q2) > 0.0;

            // Repulsion points the arrows outward and attraction flips both by 180°, so each pair
            // always faces in opposite directions.
            if (forceArrowLeft) forceArrowLeft.localRotation = Quaternion.Euler(0, 0, repel ? 0f : 180f);
            if (forceArrowRight) forceArrowRight.localRotation = Quaternion.Euler(0, 0, repel ? 180f : 0f);

            // Log scaling keeps forces spanning many orders of magnitude inside the scale range:
            // 5.4e10 N gives log 10.73, t ≈ 0.815 over −30..20 and a scale of about 1.41.
            float logF = (float)Math.Log10(Math.Max(Math.Abs(f), 1e-99));
            float forceT = Mathf.InverseLerp(logForceMin, logForceMax, logF);
            float scale = Mathf.Lerp(forceArrowMinScale, forceArrowMaxScale, forceT);

            if (forceArrowLeft) forceArrowLeft.localScale = _arrowBaseScaleL * scale;
            if (forceArrowRight) forceArrowRight.localScale = _arrowBaseScaleR * scale;

            Color col = repel ? repulsionColor : attractionColor;
            // A shared property block tints every arrow renderer without creating material
            // instances.
            foreach (Renderer rend in _arrowRenderers)
            {
                if (!rend) continue;
                rend.GetPropertyBlock(_mpb);
                _mpb.SetColor(_colorId, col);
                rend.SetPropertyBlock(_mpb);
            }
        }

        private void TintSphere(Renderer r, Color c)
        {
            if (!r) return;
            Material m = r.sharedMaterial;
            if (m && m.HasProperty(_colorId)) c.a = m.GetColor(_colorId).a;
            r.GetPropertyBlock(_mpb);
            _mpb.SetColor(_colorId, c);
            r.SetPropertyBlock(_mpb);
        }

        /// <summary>
        /// The punch is sized from the arrows' current, force-scaled size, so larger forces get a
        /// larger pop.
        /// </summary>
        private void PunchForceArrows()
        {
            forceArrowLeft?.DOPunchScale(forceArrowLeft.localScale * 0.25f, 0.45f, 6, 1f).SetLink(gameObject);
            forceArrowRight?.DOPunchScale(forceArrowRight.localScale * 0.25f, 0.45f, 6, 1f).SetLink(gameObject);
        }

        /// <summary>
        /// Rewrites every readout from one fresh solve: distance and charge labels, graph point,
        /// result panel, info block and equations.
        /// </summary>
        private void RefreshUI()
        {
            Solve(out double q1, out double q2, out double r, out double f);

            if (distanceLabel) distanceLabel.text = MultiLangText.Process("r = " + DistanceText(r));

            if (chargeQ1) chargeQ1.text = MultiLangText.Process("q<sub>1</sub> = " + q1);
            if (chargeQ2) chargeQ2.text = MultiLangText.Process("q<sub>2</sub> = " + q2);

            if (graph) graph.SetCurrent(K * Math.Abs(q1 * q2), r);

            // The answer is shown only after play; otherwise the panel text is cleared so the
            // result is not given away.
            if (_played) ResultPanelText.Show(resultPanel, resultLabel, AnswerTitle(), AnswerValue());
            else ResultPanelText.Clear(resultPanel, resultLabel);

            if (panelInfoTxt) panelInfoTxt.text = MultiLangText.Process(InfoBlock(q1, q2, r));

            if (eq1ExplanationTxt && eq1ResultTxt) WriteEquations(q1, r, f);
        }

        /// <summary>
        /// Writes the TEXDraw working and boxed result for the mode; q1, r and f are solved values,
        /// and the raw inputs are coloured with the shared colours.
        /// </summary>
        private void WriteEquations(double q1, double r, double f)
        {
            // Inputs are printed raw, so Distance mode shows _c as the force in its denominator.
            string qa = Var(ColA, _a), qb = Var(ColB, _b), rc = Var(ColC, _c);

            switch (Mode)
            {
                case SolveFor.Distance:
                    eq1ExplanationTxt.text = @"\quad \mathbf{F = k \frac{q_1 q_2}{r^2}} \\\quad \Rightarrow r^2 = \frac{k \left| q_1 q_2 \right|}{F} \\\quad r^2 = \frac{9 \times 10^{9} \times \left| " + qa + @" \times " + qb + @" \right|}{" + rc + "}";
                    eq1ResultTxt.text = @"\quad r^2 = " + Tex(r * r) + @"\ \text{m}^2 \\\quad \therefore \boxed{r = " + Tex(r) + @"\ \text{m}}";
                    break;

                case SolveFor.EqualCharge:
                    eq1ExplanationTxt.text = @"\quad \mathbf{F = k \frac{q_1 q_2}{r^2}} \quad [q_1 = q_2 = q] \\\quad \Rightarrow q^2 = \frac{F r^2}{k} \\\quad q^2 = \frac{" + qa + " \\times (" + qb + @")^2}{9 \times 10^{9}}";
                    eq1ResultTxt.text = @"\quad q^2 = " + Tex(q1 * q1) + @"\ \text{C}^2 \\\quad \therefore \boxed{q = " + Tex(q1) + @"\ \text{C}}";
                    break;

                case SolveFor.ChargeAndDouble:
                    eq1ExplanationTxt.text = @"\quad \mathbf{F = k \frac{q_1 q_2}{r^2}} \quad [q_1 = q,\ q_2 = 2q] \\\quad \Rightarrow q^2 = \frac{F r^2}{2k} \\\quad q^2 = \frac{" + qa + " \\times (" + qb + @")^2}{2 \times 9 \times 10^{9}}";
                    eq1ResultTxt.text = @"\quad q^2 = " + Tex(q1 * q1) + @"\ \text{C}^2 \\\quad \therefore \boxed{q_1 = " + Tex(q1) + @"\ \text{C},\ q_2 = " + Tex(2.0 * q1) + @"\ \text{C}}";
                    break;

                default:
                    // Negative charges are wrapped in parentheses so a minus sign does not read as
                    // subtraction.
                    eq1ExplanationTxt.text = @"\quad \mathbf{F = k \frac{q_1 q_2}{r^2}} \\\quad F = 9 \times 10^{9} \times \frac{" + Paren(qa, _a) + @" \times " + Paren(qb, _b) + @"}{(" + Var(ColC, r) + ")^2}";
                    eq1ResultTxt.text = @"\quad \therefore \boxed{F = " + Tex(f) + @"\ \text{N}}";
                    break;
            }
        }

        /// <summary>
        /// Builds the givens-and-unknown list for the mode; the charge modes print the raw force
        /// input, and Force mode prints solved values.
        /// </summary>
        private string InfoBlock(double q1, double q2, double r)
        {
            switch (Mode)
            {
                case SolveFor.Distance:
                    return "প্রথম আধান, q₁ = " + Signed(_a) + " C\nদ্বিতীয় আধান, q₂ = " + Signed(_b) + " C\nআকর্ষণ বল, F = " + Plain(Math.Abs(_c)) + " N"
                         + "\nকুলম্ব ধ্রুবক, k = 9 × 10<sup>9</sup> Nm²C⁻²\nমধ্যবর্তী দূরত্ব, r = ?";
                case SolveFor.EqualCharge:
                    return "বিকর্ষণ বল, F = " + Plain(_a) + " N\nমধ্যবর্তী দূরত্ব, r = " + DistanceText(r) + "\nq₁ = q₂ = q\nকুলম্ব ধ্রুবক, k = 9 × 10<sup>9</sup> Nm²C⁻²\nপ্রতিটি আধান, q = ?";
                case SolveFor.ChargeAndDouble:
                    return "বিকর্ষণ বল, F = " + Plain(_a) + " N\nমধ্যবর্তী দূরত্ব, r = " + DistanceText(r) + "\nq₁ = q, q₂ = 2q\nকুলম্ব ধ্রুবক, k = 9 × 10<sup>9</sup> Nm²C⁻²\nআধান দুটি = ?";
                default:
                    return "প্রথম আধান, q₁ = " + Signed(q1) + " C\nদ্বিতীয় আধান, q₂ = " + Signed(q2) + " C"
                         + "\nমধ্যবর্তী দূরত্ব, r = " + DistanceText(r) + "\nকুলম্ব ধ্রুবক, k = 9 × 10<sup>9</sup> Nm²C⁻²\nমধ্যবর্তী বল, F = ?";
            }
        }

        /// <summary>
        /// Fills the template with values solved from the problem's stored inputs rather than the
        /// user's edits, so the question text stays fixed while values change.
        /// </summary>
        private string QuestionText()
        {
            Problem p = Current;
            // The live inputs are saved, replaced for the solve and restored right after, so Solve
            // can be reused without disturbing the user's values.
            double sa = _a, sb = _b, sc = _c;
            _a = p.a; _b = p.b; _c = p.c;
            Solve(out double q1, out double q2, out double r, out double f);
            _a = sa; _b = sb; _c = sc;

            string text = p.question ?? string.Empty;
            // When either charge is negative both are printed with a sign, so a positive one shows
            // a '+' next to the negative one.
            bool signed = q1 < 0 || q2 < 0;
            return text
                .Replace("{q1}", signed ? Signed(q1) : Plain(q1))
                .Replace("{q2}", signed ? Signed(q2) : Plain(q2))
                .Replace("{r}", DistanceInUnit(r))
                .Replace("{F}", Plain(Math.Abs(f)));
        }

        private string ChangeText(double q1, double q2, double r, double f)
        {
            if (_baseQ1Q2 < Tiny || _baseR < Tiny || _baseF < Tiny) return string.Empty;

            double rq = Math.Abs(q1 * q2) / _baseQ1Q2;
            double rr = r / _baseR;
            double rf = Math.Abs(f) / _baseF;

            if (Near1(rq) && Near1(rr))
                return "মূল প্রশ্নের মান। স্লাইডার নাড়িয়ে দেখো — q বা r বদলালে F কীভাবে বদলায়।";

            return "মূল প্রশ্নের তুলনায়:\nq₁q₂ " + Ratio(rq) + "   |   r " + Ratio(rr) + "   |   F " + Ratio(rf)
                 + "\nযাচাই: F ∝ q₁q₂ / r²"
                 + "  →  (" + RatioValue(rq) + ") / (" + RatioValue(rr) + ")² = " + RatioValue(rq / (rr * rr)) + " ✓";
        }

        private static string RealityText(double q1, double q2, double f)
        {
            double weightKg = Math.Abs(f) / G;
            string pull = "এই বল ≈ " + Plain(weightKg) + " kg ভরের বস্তুর ওজনের সমান।";

            double charge = Math.Max(Math.Abs(q1), Math.Abs(q2));
            if (charge > 1e-2)
            {
                double electrons = charge / ElementaryCharge;
                return "বাস্তবতা যাচাই: " + Plain(charge) + " C = " + Plain(electrons)
                     + " টি ইলেকট্রনের আধান — এটি বইয়ের আদর্শায়িত মান, বাস্তবে এত আধান জমানো যায় না। তাই বল এত বিশাল।\n" + pull;
            }

            return "অণু-পরমাণুর স্কেল: একটি ইলেকট্রনের আধান 1.6 × 10<sup>-19</sup> C। মাধ্যম বদলালে k → k/εᵣ হয়।\n" + pull;
        }

        /// <summary>
        /// Gives the answer heading for the mode; in Force mode it names attraction or repulsion
        /// from the charges' product.
        /// </summary>
        private string AnswerTitle()
        {
            Solve(out double q1, out double q2, out _, out double f);
            switch (Mode)
            {
                case SolveFor.Distance: return "চার্জদ্বয়ের মধ্যবর্তী দূরত্ব";
                case SolveFor.EqualCharge: return "প্রতিটি চার্জের মান";
                case SolveFor.ChargeAndDouble: return "চার্জদ্বয়ের মান";
                default: return "ক্রিয়াশীল বলের মান (" + (q1 * q2 > 0.0 ? "বিকর্ষণ" : "আকর্ষণ") + ")";
            }
        }

        /// <summary>
        /// Formats the unknown for the mode; in Force mode the force keeps its sign, so attraction
        /// reads as a negative value.
        /// </summary>
        private string AnswerValue()
        {
            Solve(out double q1, out double q2, out double r, out double f);
            switch (Mode)
            {
                case SolveFor.Distance: return Plain(r) + " m";
                case SolveFor.EqualCharge: return Plain(q1) + " C";
                case SolveFor.ChargeAndDouble: return Plain(q1) + " C,  " + Plain(q2) + " C";
                default: return Plain(f) + " N";
            }
        }

        /// <summary>
        /// Adds a CanvasGroup when missing so the panel can be faded and made click-through, then
        /// starts it hidden.
        /// </summary>
        private void CacheResultPanel()
        {
            if (!resultPanel) return;
            _resRt = resultPanel.rectTransform;
            _resCg = resultPanel.GetComponent<CanvasGroup>();
            if (!_resCg) _resCg = resultPanel.gameObject.AddComponent<CanvasGroup>();
            HideResultInstant();
        }

        /// <summary>
        /// Kills any running pop, makes the panel transparent and click-through, and resets its
        /// scale so the next pop starts from the same state.
        /// </summary>
        private void HideResultInstant()
        {
            _resSeq?.Kill();
            _resSeq = null;
            if (!_resCg) return;
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = false;
            _resRt.localScale = Vector3.one * popStartScale;
        }

        /// <summary>
        /// Scales up and fades in together, on unscaled time, with the tween tied to this object's
        /// lifetime.
        /// </summary>
        private void PopResult()
        {
            if (!_resCg) return;
            _resSeq?.Kill();
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = true;
            _resRt.localScale = Vector3.one * popStartScale;
            // The fade takes 60% of the scale time, so the panel is opaque before the overshooting
            // ease settles.
            _resSeq = DOTween.Sequence()
                .Append(_resRt.DOScale(1f, popDuration).SetEase(popEase))
                .Join(_resCg.DOFade(1f, popDuration * 0.6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        /// <summary>
        /// Formats a number for TEXDraw: exponents −2..4 print as decimals of up to four places,
        /// others as mantissa × 10^exp. For example 5.4e10 gives "5.4 \times 10^{10}" and 0.0024
        /// gives "2.4 \times 10^{-3}".
        /// </summary>
        public static string Tex(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v)) return "-";
            if (Math.Abs(v) < Tiny) return "0";

            int exp = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            // The mantissa is rounded to three places without renormalising, so a value like
            // 9.9996e10 prints a mantissa of 10.
            if (exp >= -2 && exp <= 4) return v.ToString("0.####", Inv);
            return (v / Math.Pow(10.0, exp)).ToString("0.###", Inv) + @" \times 10^{" + exp + "}";
        }

        /// <summary>
        /// Same rules as Tex but with rich-text superscripts for TextMeshPro labels, e.g. 5.4e10
        /// gives "5.4 × 10&lt;sup&gt;10&lt;/sup&gt;".
        /// </summary>
        public static string Plain(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v)) return "-";
            if (Math.Abs(v) < Tiny) return "0";

            int exp = (int)Math.Floor(Math.Log10(Math.Abs(v)));
            if (exp >= -2 && exp <= 4) return v.ToString("0.####", Inv);
            return (v / Math.Pow(10.0, exp)).ToString("0.###", Inv) + " × 10<sup>" + exp + "</sup>";
        }

        /// <summary>
        /// Adds '+' only for positive values; negatives already carry '-', and zero gets no sign.
        /// </summary>
        private static string Signed(double v) => (v > 0.0 ? "+" : "") + Plain(v);
        private static string Var(string hex, double v) => @"\color{" + hex + "}{" + Tex(v) + "}";
        /// <summary>
        /// Wraps only negative values, judged by the raw number rather than by the formatted text.
        /// </summary>
        private static string Paren(string tex, double v) => v < 0.0 ? "(" + tex + ")" : tex;

        /// <summary>
        /// Metres per display unit; any unit not listed, including "m", is treated as metres.
        /// </summary>
        private static double UnitFactor(string u)
        {
            switch (u)
            {
                case "cm": return 1e-2;
                case "mm": return 1e-3;
                case "µm": return 1e-6;
                case "nm": return 1e-9;
                case "Å": return 1e-10;
                default: return 1.0;
            }
        }

        /// <summary>
        /// Shows the distance only in the problem's unit, e.g. 0.24 m as "24 cm".
        /// </summary>
        private string DistanceInUnit(double r)
        {
            string u = Current.distanceUnit;
            double f = UnitFactor(u);
            return f == 1.0 ? Plain(r) + " m" : Plain(r / f) + " " + u;
        }

        /// <summary>
        /// Shows the problem's unit followed by the metre value, e.g. "24 cm = 0.24 m", so the
        /// conversion is visible.
        /// </summary>
        private string DistanceText(double r)
        {
            string u = Current.distanceUnit;
            double f = UnitFactor(u);
            return f == 1.0 ? Plain(r) + " m" : Plain(r / f) + " " + u + " = " + Plain(r) + " m";
        }

        private static bool Near1(double x) => Math.Abs(x - 1.0) < 1e-3;

        private static string Ratio(double x)
        {
            if (double.IsNaN(x) || double.IsInfinity(x)) return "-";
            return Near1(x) ? "অপরিবর্তিত" : ("× " + RatioValue(x));
        }

        private static string RatioValue(double x)
        {
            if (double.IsNaN(x) || double.IsInfinity(x)) return "-";
            if (Near1(x)) return "1";
            if (x >= 1.0) return x >= 1e4 ? Plain(x) : x.ToString("0.##", Inv);
            double inv = 1.0 / x;
            return "1/" + (inv >= 1e4 ? Plain(inv) : inv.ToString("0.##", Inv));
        }

        /// <summary>
        /// Input-field format: values with magnitude from 0.001 up to 100000 print as decimals,
        /// others in exponent form, e.g. 5.4e10 as "5.4e+10", which the invariant parser reads
        /// back.
        /// </summary>
        private static string FieldText(double v)
        {
            double a = Math.Abs(v);
            if (a == 0.0) return "0";
            if (a >= 1e-3 && a < 1e5) return v.ToString("0.####", Inv);
            return v.ToString("0.###e+0", Inv);
        }

        /// <summary>
        /// Also catches negative zero, whose reciprocal is negative infinity, so a sign survives
        /// even when the magnitude reaches 0.
        /// </summary>
        private static bool IsNegative(double v) => v < 0.0 || (v == 0.0 && 1.0 / v < 0.0);

        /// <summary>
        /// Skips identical text and sets it without notifying, so pushing a value does not re-enter
        /// the field's change handler.
        /// </summary>
        private static void SetInputText(TMP_InputField input, string text)
        {
            if (!input || input.text == text) return;
            input.SetTextWithoutNotify(text);
            input.ForceLabelUpdate();
        }

        /// <summary>
        /// Links a slider and an input field to one value: the slider holds the magnitude snapped
        /// to step, and the field holds the signed number. Each path updates the other without
        /// notification and then reports the signed value.
        /// </summary>
        private static void SetupLinearField(TMP_InputField input, Slider slider, float step, Action<double> onValueChange, Func<double> getCurrent)
        {
            if (slider)
            {
                slider.onValueChanged.AddListener(raw =>
                {
                    // Snaps to the step and trims floating noise: with step 0.01 a raw 0.237
                    // becomes 0.24.
                    double v = step > 0f ? Math.Round(raw / step) * step : raw;
                    v = Math.Round(v, 6);
                    slider.SetValueWithoutNotify((float)v);
                    // The sign comes from the current value, since the slider only spans
                    // magnitudes and cannot turn a charge negative.
                    double signed = (IsNegative(getCurrent()) ? -1.0 : 1.0) * v;
                    SetInputText(input, FieldText(signed));
                    onValueChange(signed);
                });
            }

            if (!input) return;

            input.onValueChanged.AddListener(text =>
            {
                // Unparsable partial text such as "-" or "1e" is ignored while typing, keeping the
                // last valid value.
                if (!double.TryParse(text, NumberStyles.Float, Inv, out double v)) return;
                if (slider) slider.SetValueWithoutNotify((float)Math.Abs(v));
                onValueChange(v);
            });

            // On finishing an edit the field is reformatted, or restored to the current value if
            // the text never parsed.
            input.onEndEdit.AddListener(text =>
            {
                if (double.TryParse(text, NumberStyles.Float, Inv, out double v)) SetInputText(input, FieldText(v));
                else SetInputText(input, FieldText(getCurrent()));
            });
        }

        /// <summary>
        /// Writes a value to both controls silently: the slider gets its magnitude, the field its
        /// signed form.
        /// </summary>
        private static void PushToUI(TMP_InputField input, Slider slider, double value)
        {
            if (slider) slider.SetValueWithoutNotify((float)Math.Abs(value));
            SetInputText(input, FieldText(value));
        }

        /// <summary>
        /// Toggles the parent of each control where one exists, so surrounding row decoration hides
        /// with it.
        /// </summary>
        private static void SetGroupActive(TMP_InputField input, Slider slider, bool state)
        {
            if (input) (input.transform.parent ? input.transform.parent.gameObject : input.gameObject).SetActive(state);
            if (slider) (slider.transform.parent ? slider.transform.parent.gameObject : slider.gameObject).SetActive(state);
        }

        /// <summary>
        /// Does not clamp the slider's current value, which Unity re-clamps itself when the limits
        /// change.
        /// </summary>
        private static void SetupSliderRange(Slider s, float min, float max)
        {
            if (!s) return;
            s.minValue = min;
            s.maxValue = max;
        }
    }
}
