/*
 * Base component for a lab module. On enable it finds a notebook, a theme and a UI root, builds
 * the module's scene objects and step flow through abstract hooks, and runs a LabStateMachine
 * whose events it turns into notebook phase headers, prompts and progress. OnEnable follows a
 * fixed order: resolve references, create the SpawnScope and BenchKit, find or create a canvas,
 * build or reuse the notebook, then BuildScene, BuildFlow, subscribe, OnModuleReady and Begin.
 * OnDisable undoes that order. The static Active lets scene components complete steps without
 * holding a reference, and Restart reruns the whole cycle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Ixlatia.ChemSpeedrun.Notebook;
using Ixlatia.ChemSpeedrun.Localization;
using Ixlatia.ChemSpeedrun.Build;

namespace Ixlatia.ChemSpeedrun.Flow
{
    /// <summary>
    /// Subclasses supply ModuleId, BuildScene and BuildFlow. OnEnable reads ModuleId to name the
    /// spawn root and in the missing-theme warning, so ModuleId must be valid before the component
    /// enables.
    /// </summary>
    public abstract class LabModule : MonoBehaviour
    {
        [Header("Hook up")]
        [Tooltip("Leave empty to find the LabNotebook in the scene automatically.")]
        [SerializeField] protected LabNotebook notebook;
        [Tooltip("Leave empty to take the notebook's theme.")]
        [SerializeField] protected NotebookTheme theme;
        [Tooltip("Canvas (or any RectTransform under one) that generated UI goes into. Leave empty to use the first Canvas in the scene, or to generate one.")]
        [SerializeField] protected RectTransform uiRoot;
        [Tooltip("Create a Lab Notebook automatically if the scene has none.")]
        [SerializeField] protected bool buildNotebookIfMissing = true;
        /// <summary>
        /// When false, the machine is built and wired but not started, and some other code has to
        /// call Machine.Begin.
        /// </summary>
        [SerializeField] protected bool autoBeginOnEnable = true;

        /// <summary>
        /// Set on every enable. It is cleared on disable only if it still points here, so with two
        /// modules enabled the later one wins, and disabling the earlier one leaves Active alone.
        /// </summary>
        public static LabModule Active { get; private set; }
        public LabStateMachine Machine { get; private set; }
        public LabNotebook Notebook => notebook;
        public NotebookTheme Theme => theme;

        /// <summary>
        /// Owns the generated objects. It is recreated on each enable and destroyed on disable, so
        /// anything spawned through it or Kit is gone after Restart.
        /// </summary>
        protected SpawnScope Scope { get; private set; }
        protected RectTransform UiRoot { get; private set; }
        protected BenchKit Kit { get; private set; }

        /// <summary>
        /// Null between OnDisable and the next OnEnable, because Kit is cleared.
        /// </summary>
        protected Forge Forge => Kit == null ? null : Kit.Forge;
        protected UiForge Ui => Kit == null ? null : Kit.Ui;

        protected abstract string ModuleId { get; }
        protected abstract void BuildScene();
        protected abstract LabFlow BuildFlow();
        protected virtual void OnModuleReady() { }
        protected virtual void TeardownScene() { }
        protected virtual void OnFlowCompleted() { }

        protected virtual void OnEnable()
        {
            // Assigned before BuildScene and OnModuleReady, so code running in those hooks can
            // already reach LabModule.Active.
            Active = this;

            if (notebook == null) { notebook = FindObjectOfType<LabNotebook>(); }
            // The theme falls back to the notebook's theme only when none is assigned. If neither
            // exists, props get a null theme and no notebook is generated below.
            if (theme == null && notebook != null) { theme = notebook.Theme; }
            if (theme == null) { Debug.LogWarning("[" + ModuleId + "] No NotebookTheme — generated props will be unstyled."); }

            // The scope is parented under this transform. It must exist before ResolveUiRoot,
            // which may create a canvas inside it.
            Scope = new SpawnScope("__Generated_" + ModuleId, transform);
            Kit = new BenchKit(Scope, theme);

            UiRoot = ResolveUiRoot();

            // A notebook is generated only when all four conditions hold. Otherwise notebook stays
            // null and every notebook handler below returns early.
            if (notebook == null && buildNotebookIfMissing && UiRoot != null && theme != null)
            {
                notebook = BuildNotebook();
            }
            if (notebook != null)
            {
                // Clear runs on every enable, so a reused notebook starts empty after Restart.
                notebook.EnsureBuilt();
                notebook.Clear();
            }

            // BuildScene runs before BuildFlow, so flow callbacks can capture objects the scene
            // created.
            BuildScene();

            Machine = new LabStateMachine(BuildFlow());
            // Handlers are attached before Begin so the first PhaseEntered and StepEntered events
            // reach the notebook.
            Machine.PhaseEntered += HandlePhaseEntered;
            Machine.StepEntered += HandleStepEntered;
            Machine.StepCompleted += HandleStepCompleted;
            Machine.FlowCompleted += HandleFlowCompleted;

            // At this point the machine is built and subscribed but not yet started.
            OnModuleReady();

            if (autoBeginOnEnable) { Machine.Begin(); }
        }

        protected virtual void OnDisable()
        {
            // Coroutines stop first, and the handlers are detached before teardown, so the
            // discarded machine can no longer write to the notebook.
            StopAllCoroutines();
            if (Machine != null)
            {
                Machine.PhaseEntered -= HandlePhaseEntered;
                Machine.StepEntered -= HandleStepEntered;
                Machine.StepCompleted -= HandleStepCompleted;
                Machine.FlowCompleted -= HandleFlowCompleted;
                Machine = null;
            }
            // TeardownScene runs before Scope.DestroyAll, so subclass code can still reach the
            // generated objects.
            TeardownScene();
            if (Scope != null) { Scope.DestroyAll(); Scope = null; }
            Kit = null;
            // A notebook that is itself inactive or disabled is not cleared.
            if (notebook != null && notebook.isActiveAndEnabled) { notebook.Clear(); }
            UiRoot = null;
            if (Active == this) { Active = null; }
        }

        /// <summary>
        /// Order of preference: the serialized uiRoot, then the canvas FindObjectOfType returns if
        /// it is active, and otherwise a new overlay canvas under the scope. An inactive canvas
        /// found here is not searched past; a new one is created instead.
        /// </summary>
        private RectTransform ResolveUiRoot()
        {
            if (uiRoot != null) { return uiRoot; }
            var existing = FindObjectOfType<Canvas>();
            if (existing != null && existing.isActiveAndEnabled) { return existing.transform as RectTransform; }

            var canvasGo = Scope.New("__Canvas", transform);
            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            var scaler = canvasGo.AddComponent<CanvasScaler>();
            // Scales against 1920x1080 with an even width/height blend. At 3840x2160 both ratios
            // are 2, so UI draws at twice its authored size.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            // Without the raycaster, UI elements on the generated canvas would not receive clicks.
            canvasGo.AddComponent<GraphicRaycaster>();
            return canvasGo.transform as RectTransform;
        }

        private LabNotebook BuildNotebook()
        {
            var root = Scope.CreateUiRoot("__LabNotebook", UiRoot);
            // Anchored to the right edge and stretched to full height with a right-side pivot, so
            // the panel hugs the canvas's right side. Its width is whatever CreateUiRoot sets.
            root.anchorMin = new Vector2(1f, 0f);
            root.anchorMax = new Vector2(1f, 1f);
            root.pivot = new Vector2(1f, 0.5f);
            var panel = root.gameObject.AddComponent<LabNotebook>();
            panel.ApplyTheme(theme);
            return panel;
        }

        /// <summary>
        /// Does nothing on an inactive object. Otherwise toggling enabled runs OnDisable and then
        /// OnEnable right away, rebuilding the scene and the flow from scratch.
        /// </summary>
        public void Restart()
        {
            if (!gameObject.activeInHierarchy) { return; }
            enabled = false;
            enabled = true;
        }

        /// <summary>
        /// These three return false while no machine exists, that is, before the first enable or
        /// after a disable.
        /// </summary>
        public bool IsActive(string stepId) { return Machine != null && Machine.IsActive(stepId); }
        public bool HasCompleted(string stepId) { return Machine != null && Machine.HasCompleted(stepId); }
        public bool Complete(string stepId) { return Machine != null && Machine.CompleteStep(stepId); }

        private void HandlePhaseEntered(LabPhase phase)
        {
            if (notebook == null) { return; }
            // When the phase has no subtitle key, null is passed instead of translating an empty
            // key.
            notebook.WritePhaseHeader(ChemLoc.T(phase.TitleKey), string.IsNullOrEmpty(phase.SubtitleKey) ? null : ChemLoc.T(phase.SubtitleKey));
        }

        private void HandleStepEntered(LabStep step)
        {
            if (notebook == null) { return; }
            // Progress is updated before the silent check, so a silent or prompt-less step still
            // moves the bar while clearing the previous prompt.
            notebook.SetProgress(Machine.Progress);
            if (step.Silent || string.IsNullOrEmpty(step.PromptKey)) { notebook.ClearPrompt(); return; }
            notebook.SetPrompt(ChemLoc.T(step.PromptKey));
        }

        private void HandleStepCompleted(LabStep step)
        {
            if (notebook == null) { return; }
            notebook.SetProgress(Machine.Progress);
        }

        private void HandleFlowCompleted()
        {
            // Progress is forced to 1 regardless of Machine.Progress. OnFlowCompleted runs even
            // when there is no notebook.
            if (notebook != null) { notebook.ClearPrompt(); notebook.SetProgress(1f); }
            OnFlowCompleted();
        }
    }
}
