/*
 * Drives a BulletCore model from Unity UI and animates a 3D bullet along a muzzle-to-block track.
 * Slider and text edits go through core.SetQty, refresh the numeric widgets at once, and mark the
 * formula, problem text and graph dirty; Update rebuilds those at a throttled rate. Every edit and
 * preset change rewinds the shot. Firing arms the gun animator; an Animation Event calling
 * FireNow, or a timeout in Update, starts the clock. Update then advances simT through a straight
 * launch flight at speed u and then through the core's track time, mapping travel onto the cached
 * block geometry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MText = Utilities.TextRenderSystem.MultiLangText;
using PhysicsSim;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BulletLab
{
    public class BulletLab : MonoBehaviour
    {
        /// <summary>
        /// The id chooses which core quantity ("u", "s", "thk" or "drop") the slider and input
        /// edit; root is shown or hidden by whether the current preset lists that id.
        /// </summary>
        [Serializable] public class Row { public string id; public GameObject root; public Slider slider; public TMP_InputField input; }

        [Header("Preset UI")]
        public TMP_Dropdown presetDropdown;
        [Header("Gun animation")]
        [SerializeField] private Animator anim;
        [SerializeField] string fireStateName = "Gun";
        [SerializeField] string idleStateName = "Idle";
        [SerializeField] private ParticleSystem muzzleFlashParticle;
        [Tooltip("Animation Event (safety net)")]
        [SerializeField] float fireFallbackDelay = 0.8f;
        public Row rowU, rowS;
        [Header("Readouts")]
        public TMP_Text readT; public TMP_Text readV; public TMP_Text readDepth;
        public TEXDraw formulaText; public TMP_Text answerText; public TMP_Text problemText;
        [Header("Play controls")]
        public Button playButton; public Button resetButton;
        [Header("3D Track")]
        public Transform bullet, muzzlePoint, facePoint, backPoint;
        public GraphRenderer graph;
        // Minimum seconds between the (more expensive) formula and
        // problem-text rebuilds while values are being edited. Reading values
        // update at once; the wording follows.
        const float HeavyThrottle = 0.08f;

        /// <summary>
        /// Reused for every graph; BuildGraph resets it before each computation.
        /// </summary>
        readonly KinematicsModel _gmodel = new KinematicsModel();

        BulletCore core;
        List<Row> rows;
        /// <summary>
        /// suppress is true while RefreshValues writes widgets, armed means the fire animation is
        /// playing and waiting for FireNow, and bulletShown mirrors the last SetActive call on the
        /// bullet.
        /// </summary>
        bool running, suppress, armed, bulletShown;
        /// <summary>
        /// simT is the track-time clock since Fire, armedAt is Time.time when the gun was armed,
        /// and airLen is the world distance from muzzle to front face.
        /// </summary>
        float simT, armedAt, airLen;
        bool heavyDirty;
        float heavyAt;

        // Block geometry, cached on preset/layout change (Update-hot path).
        float blockLen = 1.4f;
        Vector3 dir = Vector3.right;
        /// <summary>
        /// Real seconds per track second for the muzzle-to-face flight, the launch counterpart of
        /// the core's own scales.
        /// </summary>
        public float launchScale = 0.02f;

        void Awake()
        {
            core = new BulletCore();
            // Only the u and s rows are wired, so thk and drop keep their preset values.
            rows = new List<Row> { rowU, rowS };

            if (presetDropdown != null)
            {
                presetDropdown.ClearOptions();
                var names = new List<string>();
                foreach (var p in core.presets) names.Add(MText.Process(p.name));
                presetDropdown.AddOptions(names);
                presetDropdown.onValueChanged.AddListener(i =>
                {
                    // Set while RefreshValues writes the dropdown, so a programmatic selection
                    // does not reload the preset.
                    if (suppress) return;
                    core.LoadPreset(i);
                    RefreshAll();
                });
            }

            foreach (var r in rows) WireRow(r);
            if (playButton) playButton.onClick.AddListener(OnPlayPressed);
            if (resetButton) resetButton.onClick.AddListener(ResetSim);
            // Only loads the values; the widgets and text are filled by RefreshAll in OnEnable,
            // which Unity calls after Awake.
            core.LoadPreset(0);
        }

        void OnEnable()
        {
            if (core == null) return; // Awake not yet run; it performs the initial RefreshAll.
            RefreshAll();
        }

        // ──────────────── Widgets ────────────────
        void WireRow(Row r)
        {
            if (r == null) return;
            ConfigRange(r);

            if (r.slider)
                r.slider.onValueChanged.AddListener(v =>
                {
                    // Ignores changes caused by RefreshValues itself, so writing the slider never
                    // feeds back into SetQty.
                    if (suppress || !r.slider.interactable) return;
                    core.SetQty(r.id, v);
                    OnValueEdited();
                });

            if (r.input == null) return;
            r.input.contentType = TMP_InputField.ContentType.DecimalNumber;
            r.input.onValueChanged.AddListener(txt =>
            {
                if (suppress || !r.input.interactable) return;
                // Tries the invariant culture first and then the current one, so both "0.5" and a
                // local "0,5" are accepted; text that fails both, such as "" or "-", leaves the
                // value unchanged.
                if (!float.TryParse(txt, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)
                    && !float.TryParse(txt, out v)) return;
                core.SetQty(r.id, v);
                OnValueEdited();
            });
        }

        static void ConfigRange(Row r)
        {
            if (r.slider == null) return;
            switch (r.id)
            {
                // These ranges are narrower than SetQty's floors: u may be 1 via the text box, but
                // the slider stops at 5.
                case "u":  r.slider.minValue = 5f;     r.slider.maxValue = 200f; break;
                case "s":  r.slider.minValue = 0.005f; r.slider.maxValue = 0.3f;  break;
                case "thk":r.slider.minValue = 0.01f;  r.slider.maxValue = 0.5f;  break;
                case "drop": r.slider.minValue = 0.05f; r.slider.maxValue = 0.95f; break;
            }
        }

        float ValueOf(string id)
        {
            switch (id)
            {
                case "u": return core.u;
                case "s": return core.s;
                case "thk": return core.thk;
                case "drop": return core.drop;
            }
            return 0f;
        }

        /// <summary>
        /// u shows one decimal; the metre-valued quantities show three, e.g. 0.020.
        /// </summary>
        int DecOf(string id) => id == "u" ? 1 : 3;

        // ──────────────── Refresh / Edit ────────────────
        void RefreshAll()
        {
            CacheGeometry();
            RefreshValues();
            RefreshHeavy();
            // Cleared because RefreshHeavy has just run.
            heavyDirty = false;
            Rewind();
        }

        void OnValueEdited()
        {
            RefreshValues();
            heavyDirty = true;             // formula/words rebuild, throttled
            // Any edit changes the flight timings, so a shot in progress is stopped and the bullet
            // returned to the muzzle.
            Rewind();
        }

        void RefreshValues()
        {
            suppress = true;
            foreach (var r in rows)
            {
                if (r == null) continue;
                bool active = core.IsActive(r.id);
                // Hidden rows skip the value writes below.
                if (r.root != null && r.root.activeSelf != active) r.root.SetActive(active);
                if (!active) continue;
                float v = ValueOf(r.id);
                if (r.slider != null && !Mathf.Approximately(r.slider.value, v))
                {
                    r.slider.interactable = true;
                    r.slider.value = v;
                }
                // A focused field is not rewritten, so the caret and partly typed text are not
                // replaced mid-edit.
                if (r.input != null && !r.input.isFocused)
                {
                    r.input.interactable = true;
                    string s = BulletCore.Fmt(v, DecOf(r.id));
                    if (r.input.text != s) r.input.text = s;
                }
            }
            // Keeps the dropdown on core.cur; suppress stops this from triggering LoadPreset.
            if (presetDropdown && presetDropdown.value != core.cur) presetDropdown.value = core.cur;
            suppress = false;
        }

        void RefreshHeavy()
        {
            if (problemText) problemText.text = MText.Process(core.ProblemText());
            if (formulaText) formulaText.text = core.FormulaText();
            if (answerText) answerText.text = MText.Process(" " + core.AnswerText());
            BuildGraph();
        }

        // ──────────────── 3D track geometry ────────────────
        void CacheGeometry()
        {
            if (facePoint && backPoint)
            {
                Vector3 to = backPoint.position - facePoint.position;
                // The floor keeps MetersPerUnit and MapToWorld from dividing by zero when both
                // points coincide.
                blockLen = Mathf.Max(to.magnitude, 0.001f);
                dir = (to.sqrMagnitude > 1e-6f) ? to.normalized : Vector3.right;
            }
            // With either point unassigned, the launch leg has zero length and LaunchDisp returns
            // 0, so the clock starts at the face.
            airLen = (muzzlePoint && facePoint)
                ? (facePoint.position - muzzlePoint.position).magnitude
                : 0f;
        }

        // Graph segment holding the penetration phase.
        const Segment PenSeg = Segment.OA;

        void BuildGraph()
        {
            if (graph == null) return;
            _gmodel.Reset();
            // Describes the penetration leg as starting at speed u, lasting PenDisp track seconds
            // and ending at the speed reached at the stopping or exit depth.
            var pen = _gmodel.Compute(PenSeg, core.u, core.PenDisp(),
                                      core.VAtDepth(core.PenDepth()));
            if (!pen.Ok) graph.Clear();
            else
            {
                var shapes = _gmodel.BuildTimeline(PenSeg);
                if (shapes.Count > 0) graph.SetSegments(shapes, false);
                else graph.Clear();
            }
            graph.HideMarker();
        }

        // Metres per world unit — the block's world length spans its thickness.
        float MetersPerUnit() => core.thk / blockLen;

        // Length of the muzzle→face run in metres.
        float LaunchMeters() => airLen * MetersPerUnit();

        float LaunchDisp()
        {
            float m = LaunchMeters();
            if (m <= 1e-5f) return 0f;
            // Converts the launch run to track seconds. For example, airLen 4 units with 0.05 m
            // per unit gives 0.2 m; at u = 30 that is 0.00667 real s, and dividing by launchScale
            // 0.02 gives 0.333 track s.
            return m / Mathf.Max(core.u, 0.0001f) / Mathf.Max(launchScale, 1e-5f);
        }

        /// <summary>
        /// The clock's end point, covering launch flight plus the core's penetration and exit
        /// phases.
        /// </summary>
        float TotalDuration() => LaunchDisp() + core.Duration();

        // World position of a travel distance measured from the front face
        // along the block axis.
        Vector3 MapToWorld(float travel) =>
            facePoint.position + dir * (travel / core.thk * blockLen);

        // ──────────────── Fire (Animation-Event driven) ────────────────
        public void OnPlayPressed()
        {
            if (armed) return;
            // Applies any throttled text rebuild now, so the wording matches the values being
            // fired.
            FlushHeavy();
            Rewind();
            // With an animator, the shot waits for FireNow or the fallback timeout in Update;
            // otherwise it fires at once with the muzzle flash.
            if (anim != null && !string.IsNullOrEmpty(fireStateName))
            {
                armed = true;
                armedAt = Time.time;
                anim.Play(fireStateName, 0, 0f);
                return;
            }
            Fire();
            PlayFireEffects();
        }

        public void FireNow()
        {
            // A FireNow event that arrives while not armed is ignored when an animator exists;
            // without an animator it fires directly.
            if (!armed && anim != null) return;
            armed = false;
            Fire();
        }

        void Fire()
        {
            // A second call during flight does not restart the clock.
            if (running) return;
            simT = 0f;
            running = true;
            ShowBullet(true);
            // Forces the next UpdateLive to rewrite every readout even if the rounded values
            // match.
            InvalidateReadouts();
            if (graph) graph.HideMarker();
        }

        // Restarts the muzzle flash; also called from the Animation Event.
        public void PlayFireEffects()
        {
            if (muzzleFlashParticle == null) return;
            if (!muzzleFlashParticle.gameObject.activeSelf)
                muzzleFlashParticle.gameObject.SetActive(true);
            // Clear before Play restarts the flash from its first frame even if the previous one
            // is still playing.
            muzzleFlashParticle.Clear(true);
            muzzleFlashParticle.Play(true);
        }

        // ──────────────── Reset / bullet visibility ────────────────
        void Rewind()
        {
            running = false;
            armed = false;
            simT = 0f;
            if (graph) graph.HideMarker();
            ShowBullet(false);
            InvalidateReadouts();
            UpdateLive(0f);                 // snap to launch if the animation
        }                                   // was interrupted mid-way

        void ResetSim()
        {
            FlushHeavy();
            Rewind();
            if (anim != null && !string.IsNullOrEmpty(idleStateName))
                anim.Play(idleStateName, 0, 0f);
        }

        void ShowBullet(bool on)
        {
            // Skips SetActive when the state already matches.
            if (bullet == null || bulletShown == on) return;
            bulletShown = on;
            bullet.gameObject.SetActive(on);
        }

        void FlushHeavy()
        {
            if (!heavyDirty) return;
            heavyDirty = false;
            RefreshHeavy();
        }

        void Update()
        {
            // Uses unscaled time, so the rebuild still runs when timeScale is zero, and at most
            // once per HeavyThrottle seconds.
            if (heavyDirty && Time.unscaledTime >= heavyAt)
            {
                heavyDirty = false;
                heavyAt = Time.unscaledTime + HeavyThrottle;
                RefreshHeavy();
            }

            // Fallback for an armed shot whose Animation Event never arrived.
            if (armed && Time.time - armedAt >= fireFallbackDelay)
            {
                armed = false;
                Fire();
            }

            if (!running) return;

            simT += Time.deltaTime;
            float dur = TotalDuration();
            // Clamps at the end so the final frame shows the exact end state before the clock
            // stops.
            if (simT >= dur) { simT = dur; running = false; }

            // The marker rides the same track-time clock as the bullet,
            // starting once the bullet reaches the block.
            float launch = LaunchDisp();
            if (graph)
            {
                // No marker during the muzzle-to-face leg, because the graph covers the block
                // only.
                if (simT < launch) graph.HideMarker();
                else
                {
                    float tau = simT - launch;
                    // The horizontal position is capped at PenDisp, while VAt gives the exit speed
                    // after the bullet leaves the block.
                    graph.SetMarker(
                        Mathf.Min(tau, core.PenDisp()),
                        core.VAt(tau));
                }
            }
            UpdateLive(simT);
        }

        // ──────────────── Live readouts ────────────────
        int _qT = int.MinValue, _qV = int.MinValue, _qD = int.MinValue;

        /// <summary>
        /// int.MinValue never equals a rounded reading, so each readout is written on the next
        /// update.
        /// </summary>
        void InvalidateReadouts() { _qT = _qV = _qD = int.MinValue; }

        void UpdateLive(float clock)
        {
            float launch = LaunchDisp();
            float v, depth;
            Vector3 pos;
            // When either end point is missing, this branch is skipped and the bullet starts at
            // tau 0 on the block track.
            if (clock < launch && muzzlePoint && facePoint)
            {
                // Gun → face: straight flight at the launch speed u.
                float f = launch <= 0f ? 1f : clock / launch;
                // f runs from 0 at the muzzle to 1 at the face, linear in time because the speed
                // is constant.
                pos = Vector3.Lerp(muzzlePoint.position, facePoint.position, f);
                v = core.u;
                depth = 0f;
            }
            else
            {
                // Clamped so a clock inside the launch leg maps to the front face instead of a
                // negative track time.
                float tau = Mathf.Max(0f, clock - launch);
                v = core.VAt(tau);
                depth = core.DepthAt(tau);
                // The 3D bullet tracks the accumulated travel position.
                pos = MapToWorld(core.TravelAt(tau));
            }
            float depthCm = depth * 100f;

            if (readT)
            {
                // Readings are compared at hundredths, so SetText runs only when the shown
                // two-decimal value changes, not every frame.
                int q = Mathf.RoundToInt(clock * 100f);
                if (q != _qT) { _qT = q; readT.SetText("t = {0:2} s", clock); }
            }
            if (readV)
            {
                int q = Mathf.RoundToInt(v * 100f);
                if (q != _qV) { _qV = q; readV.SetText("v = {0:2} ms<sup>-1</sup>", v); }
            }
            if (readDepth)
            {
                int q = Mathf.RoundToInt(depthCm * 100f);
                if (q != _qD) { _qD = q; readDepth.SetText("{0:2} cm", depthCm); }
            }
            // Also runs while the bullet is hidden, so Rewind leaves it parked at the muzzle.
            if (bullet && facePoint) bullet.position = pos;
        }
    }
}
