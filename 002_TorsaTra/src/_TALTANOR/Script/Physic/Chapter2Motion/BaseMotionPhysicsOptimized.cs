using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PhysicsSim;
using TexDrawLib;
using System;
using System.Collections.Generic;
using _SSC.Script.Physic.Chapter2Motion;

namespace _TALTANOR.Script.Physic.Chapter2Motion
{
    /// <summary>
    /// Optimized Base class for Motion Physics simulations.
    /// Handles simulation state, the velocity graph and the common UI.
    /// </summary>
    public abstract class BaseMotionPhysicsOptimized : MonoBehaviour
    {
        [Header("--- Core ---")]
        [SerializeField] protected Transform carTransform;
        [SerializeField] protected GraphRenderer velocityGraph;
        private ISetableCinemachineCamera _cam;

        [Header("--- Visuals ---")]
        [SerializeField] protected Transform[] carWheels;
        /// <summary>Ground/road plane. If assigned, it is shifted by <see cref="roadSegmentLength"/> whenever the car gets that far from it, so the ground stays under the car.</summary>
        [SerializeField] protected Transform road;
        [SerializeField] protected float wheelRadius = 0.35f;
        /// <summary>Scroll distance before the road tile wraps.</summary>
        [SerializeField] protected float roadSegmentLength = 100f;
        /// <summary>Direction multiplier for wheel rotation (1, -1).</summary>
        public float dir = 1f;

        [Header("--- UI Common ---")]
        [SerializeField] protected TMP_Dropdown problemMode;
        [SerializeField] protected Button simulateButton;
        [SerializeField] protected Button restartButton;
        [SerializeField] protected TEXDraw feedbackText;
        [SerializeField] protected TextMeshProUGUI liveStatsText;
        [SerializeField] protected TextMeshProUGUI velocityLiveStatsText;
        [SerializeField] protected TextMeshProUGUI graphVelocityLiveStatsText;
        [SerializeField] protected GameObject[] equations;

        [Header("--- Touch Performance ---")]
        [Tooltip("While a finger drags a slider, the question / steps / graph are rebuilt at most this many times per second (rebuilding Bangla text + TEXDraw every frame made slider drags stutter on phones). Released = exact update.")]
        [Range(5f, 60f)] public float previewRateWhileDragging = 20f;
        /// <summary>
        /// Negative so the first throttled refresh after start is never held back by the rate
        /// check.
        /// </summary>
        private float _lastPreviewTime = -1f;

        // Core State
        protected float val_u, val_v, val_a, val_t, val_s; // Standard motion variables
        /// <summary>
        /// Keyed by the dropdown index; a mode with no solver still redraws the graph with the
        /// current values.
        /// </summary>
        protected Dictionary<int, Action> _solvers = new Dictionary<int, Action>();
        
        // Simulation State
        private float currentTime;
        private bool isSimulating;
        private Vector3 _initialPos;
        private Vector3 _roadInitialPos;

        // Slider changes only refresh the preview (question, steps, graph);
        // OnSimulate/OnReset own the simulation state.
        private bool _hasInitialized;
        /// <summary>
        /// Re-entrancy guard: a solver writes computed values back into sliders, whose callbacks
        /// would otherwise start a nested refresh.
        /// </summary>
        private bool _isRefreshing;
        /// <summary>
        /// Set while defaults or properties are pushed in bulk, so the many slider callbacks
        /// collapse into one rebuild afterwards.
        /// </summary>
        private bool _suppressRefresh;
        /// <summary>
        /// Set when a throttled drag skipped a rebuild; LateUpdate must then force one, or the
        /// display keeps a stale value.
        /// </summary>
        private bool _previewDirty;

        protected abstract void InitializeProperties();
        protected abstract void RegisterSolvers();
        protected abstract void SetupUIForMode(int mode);
        protected abstract void ResetDefaults();

        protected virtual void OnEnable()
        {
            // Skipped on the first enable because Start has not yet cached the positions or
            // registered solvers.
            if (_hasInitialized) OnReset();
        }

        protected virtual void Start()
        {
            _cam = GetComponent<ISetableCinemachineCamera>();
            // Captured once; every simulate and reset snaps the car back here.
            _initialPos = carTransform.position;

            // Capture road's authored position.
            if (road != null) _roadInitialPos = road.position;

            simulateButton.onClick.AddListener(OnSimulate);
            restartButton.onClick.AddListener(OnReset);
            problemMode.onValueChanged.AddListener(OnModeChanged);

            // One real build for the initial state instead of a rebuild per property at boot.
            _suppressRefresh = true;
            // Slider initialization fires change callbacks; suppression keeps them from rebuilding
            // before the solvers exist.
            InitializeProperties();
            RegisterSolvers();
            _suppressRefresh = false;
            _hasInitialized = true;
            // Performs the single real build of question, steps and graph.
            OnReset();
        }

        protected void RefreshPreview()
        {
            RefreshPreview(force: false);
        }

        private void RefreshPreview(bool force)
        {
            if (!_hasInitialized || _isRefreshing || _suppressRefresh) return;

            // Throttled while ANY finger drags: question + steps + graph only (simulation
            // untouched). Released = forced exact update in LateUpdate.
            if (!force && MotionSliderTouch.AnyDragging &&
                Time.unscaledTime - _lastPreviewTime < 1f / Mathf.Max(1f, previewRateWhileDragging))
            {
                _previewDirty = true;
                return;
            }
            _previewDirty = false;
            _lastPreviewTime = Time.unscaledTime;
            _isRefreshing = true;
            try
            {
                // The solver runs before DrawGraph because it fills in the unknown (u, v, s or t)
                // that the graph uses.
                if (_solvers.TryGetValue(problemMode.value, out Action solve)) solve();
                DrawGraph();

                // Do NOT reset the timer here — only OnReset / OnSimulate own it.
                // The live stats are left alone while a simulation is running.
                if (isSimulating) return;

                if (liveStatsText) liveStatsText.SetText("t = {0:1}s", 0f);
                if (velocityLiveStatsText) velocityLiveStatsText.SetText("v = {0:1} ms<sup>-1</sup>", val_u);
                if (graphVelocityLiveStatsText) graphVelocityLiveStatsText.SetText("v = {0:1} ms<sup>-1</sup>", val_u);
            }
            finally
            {
                _isRefreshing = false;
            }
        }

        private void DrawGraph()
        {
            if (!velocityGraph) return;

            var segments = new List<SegmentResult>();
            segments.Add(new SegmentResult
            {
                T = val_t,
                U = val_u,
                V = val_v,
                Segment = Segment.OA
            });
            // One constant-acceleration segment from u to v over t.
            velocityGraph.SetSegments(segments, false);
            velocityGraph.SetMarker(0f, val_u);
        }

        private void OnSimulate()
        {
            // Camera index 0 is used while driving and 1 at rest; which view each means is set on
            // the camera component.
            _cam.SetupCamera(0);
            carTransform.position = _initialPos;
            if (road != null) road.position = _roadInitialPos;
            currentTime = 0f;
            // Forced so the solved values are exact even if a drag was throttled; it runs before
            // isSimulating is set so the labels reset to t = 0.
            RefreshPreview(force: true);
            isSimulating = true;
        }

        protected virtual void LateUpdate()
        {
            // Pick up slider changes that were deferred while dragging.
            // Released sliders apply the new value within a frame.
            if (_previewDirty && (!MotionSliderTouch.AnyDragging ||
                Time.unscaledTime - _lastPreviewTime >= 1f / Mathf.Max(1f, previewRateWhileDragging)))
            {
                RefreshPreview(force: true);
            }
        }

        protected virtual void Update()
        {
            if (!isSimulating) return;
            currentTime += Time.deltaTime;
          
            // Standard kinematic integration
            float currentVelocity = val_u + val_a * currentTime;
            _cam.CameraRotateController(currentVelocity);
            if (velocityGraph) velocityGraph.SetMarker(currentTime, currentVelocity);

            float distanceTraveled = currentVelocity * Time.deltaTime;
            carTransform.Translate(distanceTraveled, 0, 0);

            // Track the car: shift the road with it (wrapped tiling) so the ground never runs out.
            if (road != null)
            {
                float offset = carTransform.position.x - road.position.x;
                // Moves a whole segment so the tiling pattern lines up; with 100 m segments the
                // road jumps when the car is 100 m ahead.
                if (offset >= roadSegmentLength) road.position += Vector3.right * roadSegmentLength;
                else if (offset <= -roadSegmentLength) road.position -= Vector3.right * roadSegmentLength;
            }

            // Degrees = distance / circumference × 360; with radius 0.35, 0.22 m of travel is
            // about 36°.
            float rotationSpeed = (distanceTraveled / (2f * Mathf.PI * wheelRadius)) * 360f;
            foreach (Transform wheel in carWheels)
                if (wheel) wheel.Rotate(dir * rotationSpeed, 0, 0);

            liveStatsText.SetText("t = {0:1}s", currentTime);
            velocityLiveStatsText.SetText("v = {0:1} ms<sup>-1</sup>", currentVelocity);
            graphVelocityLiveStatsText.SetText("v = {0:1} ms<sup>-1</sup>", currentVelocity);

            // The last frame can pass val_t by up to one deltaTime, so the car may go a little
            // beyond s. With t ≤ 0 the run stops after one frame.
            if (currentTime >= val_t) isSimulating = false;
        }

        private void OnReset()
        {
            isSimulating = false;
            currentTime = 0f;
            _cam.SetupCamera(1);
            carTransform.position = _initialPos;
            if (road != null) road.position = _roadInitialPos;
            foreach (Transform wheel in carWheels)
                if (wheel) wheel.localRotation = Quaternion.identity;

            // One rebuild for the whole reset (defaults + mode).
            _suppressRefresh = true;
            ResetDefaults();
            _suppressRefresh = false;
            OnModeChanged(problemMode.value);
        }

        private void OnModeChanged(int mode)
        {
            // All equations are hidden first, so exactly one shows after SetupUIForMode activates
            // its own.
            if (equations != null)
                foreach (var eq in equations) if (eq) eq.SetActive(false);
            
            SetupUIForMode(mode);
            RefreshPreview(force: true);
        }

        protected void ActivateEquation(int index)
        {
            // Out-of-range or unassigned indices are ignored.
            if (index >= 0 && index < equations.Length && equations[index])
                equations[index].SetActive(true);
        }
    }
}
