/*
 * Builds and runs a four-phase lab on the mole. BuildScene creates the bench, lights, camera
 * settings and three rigs, then fills in any unassigned control with a generated one. BuildFlow
 * declares phases p1 to p4 with ordered step keys, and OnModuleReady subscribes handlers to rig
 * and question events. Those handlers write notebook entries and call Complete with the matching
 * step key. Entering a phase shows only that phase's rig and control bar and moves the camera to
 * the framing of the same name. TeardownScene unsubscribes, restores the camera's clear flags and
 * background, and drops the rig references.
 */
using System;
using Ixlatia.ChemSpeedrun.Chem;
using Ixlatia.ChemSpeedrun.Flow;
using Ixlatia.ChemSpeedrun.Interaction;
using Ixlatia.ChemSpeedrun.Localization;
using Ixlatia.ChemSpeedrun.Notebook;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Ixlatia.ChemSpeedrun.M01
{
    /// <summary>
    /// M-01 The Mole, built as a throwaway lab. Attach to an empty GameObject and enter play
    /// mode; everything except the camera, fonts and optional art material slots is generated.
    /// </summary>
    public class MoleModuleController : LabModule
    {
        /// <summary>
        /// Holds the material, colour and build switches; buildBench, buildLighting and driveCamera
        /// decide which parts of the environment and camera setup run, and StationSpecs reads the
        /// station colours from here.
        /// </summary>
        [Header("Art (optional — all procedural by default)")]
        [SerializeField] private M01Visuals art = new M01Visuals();

        /// <summary>
        /// Both BuildCamera and TeardownScene resolve the camera the same way, falling back to
        /// Camera.main when this is empty.
        /// </summary>
        [Header("Camera (optional — leave empty for Camera.main)")]
        [SerializeField] private Camera moduleCamera;

        [Header("Controls (optional — anything left empty is generated)")]
        [SerializeField] private Button btnPlaceDozen;
        [SerializeField] private Button btnPlaceMole;
        [SerializeField] private Button btnContinue;
        [SerializeField] private Slider moleSlider;
        [SerializeField] private TMP_Text moleValueLabel;
        [SerializeField] private Image moleLockDot;
        [SerializeField] private Toggle stpToggle;
        [SerializeField] private TMP_Text stpConditionLabel;
        [SerializeField] private Button btnNoteRoomVolume;
        [SerializeField] private Button btnReadStpVolume;
        [SerializeField] private CheckQuestion checkQuestion;

        // ------------------------------------------------------------------ step keys

        public const string StepDozen = "p1.dozen";
        public const string StepMole = "p1.mole";
        public const string StepCompare = "p1.compare";
        public const string StepOneMole = "p2.one_mole";
        public const string StepReadC = "p2.read_c";
        public const string StepReadH2O = "p2.read_h2o";
        public const string StepReadCO2 = "p2.read_co2";
        public const string StepRoomVol = "p3.observe_room";
        public const string StepToggleStp = "p3.toggle";
        public const string StepReadVol = "p3.read";
        public const string StepAnswer = "p4.answer";

        // ------------------------------------------------------------------ rigs

        private DozenVsMoleStation _analogy;
        private MolarMassBench _bench;
        private StpVolumeRig _stpRig;
        private BenchCameraRig _cameraRig;
        private MolecularFormula _oxygenGas;
        /// <summary>
        /// There is one control bar per phase for phases 1 to 3; phase 4 uses the check question
        /// instead.
        /// </summary>
        private RectTransform _bar1, _bar2, _bar3;
        /// <summary>
        /// The camera state is captured before BuildCamera changes it; _savedCamera makes
        /// TeardownScene restore it only when the state was actually captured.
        /// </summary>
        private CameraClearFlags _savedClearFlags;
        private Color _savedBackground;
        private bool _savedCamera;

        protected override string ModuleId => "M01";

        // ------------------------------------------------------------------ scene

        protected override void BuildScene()
        {
            // The string table must be registered before any ChemLoc.T call, and BuildControls
            // uses ChemLoc.T for generated labels.
            ChemLoc.Register(M01Strings.Table, true);
            // Parsed once here; HandleAnswerCorrect uses its Tex for the answer line.
            _oxygenGas = MolecularFormula.Parse("O2");

            // The event system is ensured before any UI control or physics raycaster can need
            // input routing.
            EnsureEventSystem();
            BuildEnvironment();
            BuildCamera();

            _analogy = DozenVsMoleStation.Build(Kit, Scope.Root, art);
            // OnReadStation is passed as the bench's read callback, and it gates reads on an exact
            // one-mole selection.
            _bench = MolarMassBench.Build(Kit, Scope.Root, art, StationSpecs(), OnReadStation);
            _stpRig = StpVolumeRig.Build(Kit, Scope.Root, art);

            // BuildControls runs after the rigs because it binds the slider to _bench and the
            // toggle to _stpRig.
            BuildControls();
            // Passing null hides every rig and bar until a phase's Enter method shows its own.
            ShowOnly(null);
        }

        /// <summary>C, H2O and CO2 as displayed, in left-to-right order.</summary>
        private MolarMassBench.StationSpec[] StationSpecs() => new[]
        {
            new MolarMassBench.StationSpec
            {
                // The X offsets set the left-to-right order. CO2 is marked IsGas and leaves
                // FillAtOneMole at its default.
                Id = "c", Formula = "C", X = -0.62f, Colour = art.carbonColour,
                LabelKey = "m01.p2.label.c", DataKey = "m01.p2.data.c", ObservationKey = "m01.p2.obs.c",
                OpenStep = StepReadC, FillAtOneMole = 0.45f
            },
            new MolarMassBench.StationSpec
            {
                Id = "h2o", Formula = "H2O", X = 0f, Colour = art.waterColour,
                LabelKey = "m01.p2.label.h2o", DataKey = "m01.p2.data.h2o", ObservationKey = "m01.p2.obs.h2o",
                OpenStep = StepReadH2O, FillAtOneMole = 0.55f
            },
            new MolarMassBench.StationSpec
            {
                Id = "co2", Formula = "CO2", X = 0.62f, Colour = art.co2Colour, IsGas = true,
                LabelKey = "m01.p2.label.co2", DataKey = "m01.p2.data.co2", ObservationKey = "m01.p2.obs.co2",
                OpenStep = StepReadCO2
            }
        };

        private void BuildEnvironment()
        {
            if (art.buildBench)
            {
                var bench = Scope.New("Bench", Scope.Root).transform;
                // A supplied bench material takes priority over the generated one.
                var benchMat = art.benchMaterial != null ? art.benchMaterial : Forge.Opaque("bench_top", Hex("#141A21"), 0.18f);
                Forge.Cube("BenchTop", bench, new Vector3(0f, -0.02f, 0f), new Vector3(3.2f, 0.04f, 1.6f), benchMat);
                // The bench top is 0.04 high and centred at -0.02, so its surface sits at y 0. The
                // grid quad at 0.001 lies just above it, rotated 90° about X to lie flat.
                var gridMat = Forge.GridMaterial("bench", 4, Theme.gridLine, new Color(0, 0, 0, 0), new Vector2(32f, 16f));
                Forge.Quad("BenchGrid", bench, new Vector3(0f, 0.001f, 0f), new Vector3(3.2f, 1.6f, 1f), gridMat, new Vector3(90f, 0f, 0f));
                // The bench is 1.6 deep, so it spans z -0.8 to 0.8, and the wall at z 1.10 stands
                // behind it.
                Forge.Cube("BackWall", bench, new Vector3(0f, 1.2f, 1.10f), new Vector3(4.0f, 2.4f, 0.05f), benchMat);
            }

            if (art.buildLighting)
            {
                var lighting = Scope.New("Lighting", Scope.Root).transform;
                Forge.Directional("KeyLight", lighting, new Vector3(48f, -34f, 0f), 1.1f, Hex("#FFF4E2"), LightShadows.Soft);
                Forge.Directional("FillLight", lighting, new Vector3(24f, 62f, 0f), 0.25f, Hex("#8FB6D8"), LightShadows.None);
                Forge.Directional("RimLight", lighting, new Vector3(-8f, 176f, 0f), 0.4f, Theme.accent, LightShadows.None);
            }
        }

        private void BuildCamera()
        {
            // With no camera found, nothing here runs: _savedCamera stays false, so teardown
            // restores nothing, and _cameraRig stays null, so phase changes skip camera moves.
            var cam = moduleCamera != null ? moduleCamera : Camera.main;
            if (cam == null) return;

            // The raycaster is added only if missing. Components this class adds to an object it
            // didn't create are passed to Scope.TrackForeign.
            if (cam.GetComponent<PhysicsRaycaster>() == null)
                Scope.TrackForeign(cam.gameObject.AddComponent<PhysicsRaycaster>());

            _savedClearFlags = cam.clearFlags;
            _savedBackground = cam.backgroundColor;
            _savedCamera = true;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = Theme.benchBackground;

            // With driveCamera off, the background is still themed but no framings are registered.
            if (!art.driveCamera) return;

            // An existing rig on the camera is reused instead of adding a second one.
            _cameraRig = cam.GetComponent<BenchCameraRig>();
            if (_cameraRig == null)
                _cameraRig = Scope.TrackForeign(cam.gameObject.AddComponent<BenchCameraRig>());
            _cameraRig.SetCamera(cam);
            // Framing keys match the phase ids that EnterPhase1 to EnterPhase4 pass to GoTo.
            _cameraRig.AddFraming("p1", new Vector3(0f, 1.05f, -1.45f), new Vector3(18f, 0f, 0f), 38f);
            _cameraRig.AddFraming("p2", new Vector3(0f, 0.92f, -1.15f), new Vector3(16f, 0f, 0f), 38f);
            _cameraRig.AddFraming("p3", new Vector3(0f, 1.05f, -1.30f), new Vector3(18f, 0f, 0f), 34f);
            _cameraRig.AddFraming("p4", new Vector3(0f, 1.10f, -1.60f), new Vector3(14f, 0f, 0f), 38f);
        }

        private void EnsureEventSystem()
        {
            // If any EventSystem already exists in the scene, a second one is not created.
            if (UnityEngine.Object.FindObjectOfType<EventSystem>() != null) return;
            var go = Scope.New("__EventSystem", transform);
            go.AddComponent<EventSystem>();
            go.AddComponent<StandaloneInputModule>();
        }

        // ------------------------------------------------------------------ controls

        private void BuildControls()
        {
            // Without a UiRoot no bars or controls are built, and every control field keeps
            // whatever was assigned in the inspector.
            if (UiRoot == null) return;
            var host = Scope.CreateUiRoot("__M01_UI", UiRoot);
            _bar1 = Ui.ControlBar("M01_Phase1Controls", host);
            _bar2 = Ui.ControlBar("M01_Phase2Controls", host);
            _bar3 = Ui.ControlBar("M01_Phase3Controls", host);

            // Each button is gated to the step it performs; its click handler also checks IsActive
            // before acting.
            btnPlaceDozen = Resolve(btnPlaceDozen, _bar1, "m01.p1.step.dozen", StepDozen, null, OnPlaceDozenPressed);
            btnPlaceMole = Resolve(btnPlaceMole, _bar1, "m01.p1.step.mole", StepMole, null, OnPlaceMolePressed);
            // Continue gets no click listener. Its gate's completesStep is set to StepCompare, so
            // completing that step is left to StepGate.
            btnContinue = Resolve(btnContinue, _bar1, "ui.continue", StepCompare, StepCompare, null);

            // The flag records whether the slider was generated, which decides whether GateControl
            // tracks the gate it adds.
            var generatedSlider = moleSlider == null;
            // The slider spans 0 to 2 and stays open for all four phase 2 steps.
            if (generatedSlider) moleSlider = Ui.Slider("MoleSlider", _bar2, 0f, 2f, 420f, 34f);
            GateControl(moleSlider.gameObject, generatedSlider, StepOneMole, StepReadC, StepReadH2O, StepReadCO2);

            if (moleValueLabel == null)
            {
                // Generated labels and the lock dot get centred anchors with zero size, then an
                // explicit sizeDelta.
                var vr = Ui.Rect("MoleValue", _bar2, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
                vr.sizeDelta = new Vector2(150f, 52f);
                moleValueLabel = Ui.Label("Text", vr, "", 24, Theme.inkPrimary, TextAlignmentOptions.Center, true);
            }
            if (moleLockDot == null)
            {
                var lr = Ui.Rect("LockDot", _bar2, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
                lr.sizeDelta = new Vector2(14f, 14f);
                moleLockDot = lr.gameObject.AddComponent<Image>();
                moleLockDot.sprite = Ui.Circle;
                moleLockDot.color = Theme.inkMuted;
            }
            // The bench takes ownership of the slider, value label and lock dot, and uses them to
            // drive the selected amount.
            _bench.BindSelector(moleSlider, moleValueLabel, moleLockDot);

            var generatedToggle = stpToggle == null;
            if (generatedToggle) stpToggle = Ui.Toggle("StpToggle", _bar3, ChemLoc.T("m01.p3.step.toggle"), 320f, 44f);
            GateControl(stpToggle.gameObject, generatedToggle, StepToggleStp);

            if (stpConditionLabel == null)
            {
                var cr = Ui.Rect("Condition", _bar3, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
                cr.sizeDelta = new Vector2(280f, 52f);
                stpConditionLabel = Ui.Label("Text", cr, "", 20, Theme.accentWarm, TextAlignmentOptions.Center, false);
            }
            // The rig receives the toggle and condition label, and raises StpChanged when the
            // toggle is switched.
            _stpRig.BindControls(stpToggle, stpConditionLabel);

            btnNoteRoomVolume = Resolve(btnNoteRoomVolume, _bar3, "m01.p3.step.observe", StepRoomVol, null, OnObserveRoomVolume);
            btnReadStpVolume = Resolve(btnReadStpVolume, _bar3, "m01.p3.step.read", StepReadVol, null, OnReadStpVolume);

            // This question is built only when none is supplied; the last argument marks answer
            // index 0 as correct.
            if (checkQuestion == null)
                checkQuestion = CheckQuestion.Build(Ui, Scope.CreateUiRoot("__M01_Check", UiRoot), Theme,
                    "m01.p4.q", new[] { "m01.p4.a0", "m01.p4.a1", "m01.p4.a2", "m01.p4.a3" }, 0);
        }

        /// <summary>
        /// Ensures a control gates itself to the given steps. Generated controls get the
        /// component added silently; on a supplied control the added component is tracked
        /// by the scope.
        /// </summary>
        private void GateControl(GameObject control, bool generated, params string[] openSteps)
        {
            var gate = control.GetComponent<StepGate>();
            if (gate == null)
            {
                gate = control.AddComponent<StepGate>();
                if (!generated) Scope.TrackForeign(gate);
            }
            // This assignment replaces any open steps already set on an existing gate.
            gate.openDuringSteps = openSteps;
        }

        /// <summary>
        /// Returns the supplied button, or a generated one labelled from labelKey. The button is
        /// gated to gatedStep, may be set to complete completesStep, and gets onClick as a listener
        /// when onClick is given.
        /// </summary>
        private Button Resolve(Button supplied, RectTransform bar, string labelKey, string gatedStep,
            string completesStep, UnityEngine.Events.UnityAction onClick)
        {
            var button = supplied;
            if (button == null) button = Ui.Button(labelKey, bar, ChemLoc.T(labelKey));
            var gate = button.GetComponent<StepGate>();
            if (gate == null)
            {
                gate = button.gameObject.AddComponent<StepGate>();
                // Mirrors GateControl: a gate added to a supplied button is tracked, while one on
                // a generated button is not.
                if (supplied != null) Scope.TrackForeign(gate);
            }
            gate.openDuringSteps = new[] { gatedStep };
            // When completesStep is null or empty, any value already on a supplied button's gate
            // is left unchanged.
            if (!string.IsNullOrEmpty(completesStep)) gate.completesStep = completesStep;
            // TeardownScene removes the four listeners added here by their method groups.
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        // ------------------------------------------------------------------ flow

        protected override LabFlow BuildFlow()
        {
            var flow = new LabFlow("M01");
            // The steps of a phase are declared in order; ConcludePhase1 runs when StepCompare
            // completes.
            flow.Phase("p1", "m01.p1.title", "m01.p1.sub", EnterPhase1)
                .Step(StepDozen, "m01.p1.step.dozen")
                .Step(StepMole, "m01.p1.step.mole")
                .Step(StepCompare, "m01.p1.step.compare", onComplete: ConcludePhase1);

            flow.Phase("p2", "m01.p2.title", "m01.p2.sub", EnterPhase2)
                .Step(StepOneMole, "m01.p2.step.slider")
                .Step(StepReadC, "m01.p2.step.read_c")
                .Step(StepReadH2O, "m01.p2.step.read_h2o")
                .Step(StepReadCO2, "m01.p2.step.read_co2", onComplete: ConcludePhase2);

            flow.Phase("p3", "m01.p3.title", "m01.p3.sub", EnterPhase3)
                .Step(StepRoomVol, "m01.p3.step.observe")
                .Step(StepToggleStp, "m01.p3.step.toggle")
                .Step(StepReadVol, "m01.p3.step.read", onComplete: ConcludePhase3);

            // Phase 4 has no onComplete; its wrap-up happens in OnFlowCompleted.
            flow.Phase("p4", "m01.p4.title", "m01.p4.sub", EnterPhase4)
                .Step(StepAnswer, "m01.p4.step");

            return flow;
        }

        /// <summary>
        /// This method subscribes to the rigs and checkQuestion without null checks, so BuildScene
        /// must have created them.
        /// </summary>
        protected override void OnModuleReady()
        {
            _analogy.DozenPlaced += HandleDozenPlaced;
            _analogy.MolePlaced += HandleMolePlaced;
            _bench.OneMoleReached += HandleOneMoleReached;
            _bench.StationRead += HandleStationRead;
            _stpRig.StpChanged += HandleStpChanged;
            checkQuestion.Correct += HandleAnswerCorrect;
            checkQuestion.Wrong += HandleAnswerWrong;

            // Notebook can be null; every notebook write in this class is guarded and the step
            // logic runs either way.
            if (Notebook != null)
            {
                Notebook.Write(ChemLoc.T("m01.objective"), EntryStyle.Objective);
                Notebook.WriteReference(ChemLoc.T("m01.ref"));
            }
        }

        protected override void TeardownScene()
        {
            // Each unsubscription is guarded by a null check, so teardown tolerates a partial
            // build.
            if (_analogy != null) { _analogy.DozenPlaced -= HandleDozenPlaced; _analogy.MolePlaced -= HandleMolePlaced; }
            if (_bench != null) { _bench.OneMoleReached -= HandleOneMoleReached; _bench.StationRead -= HandleStationRead; }
            if (_stpRig != null) _stpRig.StpChanged -= HandleStpChanged;
            if (checkQuestion != null) { checkQuestion.Correct -= HandleAnswerCorrect; checkQuestion.Wrong -= HandleAnswerWrong; }
            if (btnPlaceDozen != null) btnPlaceDozen.onClick.RemoveListener(OnPlaceDozenPressed);
            if (btnPlaceMole != null) btnPlaceMole.onClick.RemoveListener(OnPlaceMolePressed);
            if (btnNoteRoomVolume != null) btnNoteRoomVolume.onClick.RemoveListener(OnObserveRoomVolume);
            if (btnReadStpVolume != null) btnReadStpVolume.onClick.RemoveListener(OnReadStpVolume);

            // The camera is resolved again the same way BuildCamera resolved it.
            var cam = moduleCamera != null ? moduleCamera : Camera.main;
            if (_savedCamera && cam != null)
            {
                cam.clearFlags = _savedClearFlags;
                cam.backgroundColor = _savedBackground;
                _savedCamera = false;
            }

            // Clearing the rig fields makes ShowOnly and the phase methods skip them after
            // teardown.
            _analogy = null;
            _bench = null;
            _stpRig = null;
            _cameraRig = null;
            _bar1 = _bar2 = _bar3 = null;
        }

        // ------------------------------------------------------------------ phase events

        private void EnterPhase1()
        {
            // This shows the analogy rig and phase 1 bar and hides every other rig and bar.
            ShowOnly(_analogy != null ? _analogy.gameObject : null, _bar1);
            if (_cameraRig != null) _cameraRig.GoTo("p1");
        }

        /// <summary>
        /// An IsActive guard makes presses outside the matching step do nothing.
        /// </summary>
        public void OnPlaceDozenPressed() { if (IsActive(StepDozen)) _analogy.PlaceOneDozenEggs(); }
        public void OnPlaceMolePressed() { if (IsActive(StepMole)) _analogy.PlaceOneMoleCarbon(); }

        private void HandleDozenPlaced()
        {
            if (Notebook != null)
            {
                // This records the count 12 under key p1.eggs; SetData is keyed, so a repeated
                // placement writes to the same key.
                Notebook.SetData("p1.eggs", ChemLoc.T("m01.p1.data.eggs"), BnNum.Digits("12"), ChemLoc.T("unit.items"));
                Notebook.Write(ChemLoc.T("m01.p1.obs.dozen"), EntryStyle.Body);
            }
            // The step is completed from the placement event, not from the button press, so it
            // finishes only once the rig reports the dozen placed.
            Complete(StepDozen);
        }

        private void HandleMolePlaced()
        {
            if (Notebook != null)
            {
                // Avogadro's number is shown in scientific form to 3 digits.
                Notebook.SetData("p1.atoms", ChemLoc.T("m01.p1.data.atoms"), BnNum.Scientific(ChemConstants.AvogadroNumber, 3), ChemLoc.T("unit.atoms"));
                Notebook.Write(ChemLoc.T("m01.p1.obs.mole"), EntryStyle.Body);
                Notebook.WriteMath(@"1\ mol\ C\ =\ 6.023 \times 10^{23}\ atoms\ =\ 12\ g");
            }
            Complete(StepMole);
        }

        private void ConcludePhase1()
        {
            if (Notebook != null) Notebook.WriteConclusion(ChemLoc.T("m01.p1.conclusion"));
        }

        private void EnterPhase2()
        {
            ShowOnly(_bench != null ? _bench.gameObject : null, _bar2);
            if (_cameraRig != null) _cameraRig.GoTo("p2");
        }

        /// <summary>
        /// The bench may report one mole more than once as the slider moves, and the guard makes
        /// only the first report complete the step.
        /// </summary>
        private void HandleOneMoleReached()
        {
            if (!IsActive(StepOneMole)) return;
            if (Notebook != null) Notebook.Write(ChemLoc.T("m01.p2.locked"), EntryStyle.Result);
            Complete(StepOneMole);
        }

        /// <summary>
        /// A read needs an exact one-mole selection. Otherwise the "not locked" prompt flashes, and
        /// a refused TryRead flashes fb.locked instead. HandleStationRead handles the StationRead
        /// event the bench raises.
        /// </summary>
        public void OnReadStation(string stationId)
        {
            if (_bench == null) return;
            if (!_bench.IsExactlyOneMole)
            {
                if (Notebook != null) Notebook.FlashPrompt(ChemLoc.T("m01.p2.notlocked"));
                return;
            }
            if (!_bench.TryRead(stationId) && Notebook != null)
                Notebook.FlashPrompt(ChemLoc.T("fb.locked"));
        }

        private void HandleStationRead(MolarMassBench.Station station)
        {
            if (Notebook != null)
            {
                // The data key is the phase prefix plus the station id, and the molar mass is
                // shown with 0 decimals.
                Notebook.SetData("p2." + station.Id, ChemLoc.T(station.Spec.DataKey),
                    BnNum.Fixed(station.Parsed.MolarMass, 0), ChemLoc.T("unit.g"));
                Notebook.WriteMath(station.Parsed.Tex + " : " + station.Parsed.MolarMassWorkingTex());
                if (!string.IsNullOrEmpty(station.Spec.ObservationKey))
                    Notebook.Write(ChemLoc.T(station.Spec.ObservationKey), EntryStyle.Body);
            }

            // Station ids map to steps; an id not listed here completes nothing.
            switch (station.Id)
            {
                case "c": Complete(StepReadC); break;
                case "h2o": Complete(StepReadH2O); break;
                case "co2": Complete(StepReadCO2); break;
            }
        }

        private void ConcludePhase2()
        {
            // This conclusion is skipped entirely without a notebook, but the flow still advances.
            if (Notebook == null) return;
            Notebook.WriteConclusion(ChemLoc.T("m01.p2.conclusion"));
            Notebook.WriteMath(@"n\ =\ \frac{W}{M}");
        }

        private void EnterPhase3()
        {
            ShowOnly(_stpRig != null ? _stpRig.gameObject : null, _bar3);
            if (_cameraRig != null) _cameraRig.GoTo("p3");
        }

        public void OnObserveRoomVolume()
        {
            if (!IsActive(StepRoomVol)) return;
            if (Notebook != null)
            {
                // The current rig volume is recorded with one decimal before STP is switched on.
                Notebook.SetData("p3.v_room", ChemLoc.T("m01.p3.data.v_room"),
                    BnNum.Fixed(_stpRig.CurrentLitres, 1), ChemLoc.T("unit.l"));
                Notebook.Write(ChemLoc.T("m01.p3.obs.room"), EntryStyle.Body);
            }
            Complete(StepRoomVol);
        }

        private void HandleStpChanged(bool on)
        {
            // Only switching to STP while the toggle step is active counts; switching off is
            // ignored.
            if (!on || !IsActive(StepToggleStp)) return;
            Complete(StepToggleStp);
        }

        public void OnReadStpVolume()
        {
            if (!IsActive(StepReadVol)) return;
            // If the rig is not at STP, the toggle prompt is reused as a hint and the step stays
            // open.
            if (!_stpRig.IsStp)
            {
                if (Notebook != null) Notebook.FlashPrompt(ChemLoc.T("m01.p3.step.toggle"));
                return;
            }
            if (Notebook != null)
            {
                // The logged STP volume comes from ChemConstants, not from the rig.
                Notebook.SetData("p3.v_stp", ChemLoc.T("m01.p3.data.v_stp"),
                    BnNum.Fixed(ChemConstants.MolarVolumeStpLitres, 1), ChemLoc.T("unit.l"));
                Notebook.Write(ChemLoc.T("m01.p3.obs.stp"), EntryStyle.Body);
            }
            Complete(StepReadVol);
        }

        private void ConcludePhase3()
        {
            if (Notebook == null) return;
            Notebook.WriteConclusion(ChemLoc.T("m01.p3.conclusion"));
            // This final relation links the mass, particle count and gas volume forms of n.
            Notebook.WriteMath(@"n\ =\ \frac{W}{M}\ =\ \frac{N}{6.023 \times 10^{23}}\ =\ \frac{V}{22.4}");
        }

        private void EnterPhase4()
        {
            // Phase 4 hides all rigs and bars; only the question is shown.
            ShowOnly(null);
            if (_cameraRig != null) _cameraRig.GoTo("p4");
            if (checkQuestion != null) checkQuestion.Show();
        }

        private void HandleAnswerCorrect()
        {
            if (Notebook != null)
            {
                Notebook.Write(ChemLoc.T("m01.p4.right"), EntryStyle.Result);
                // The backslashes are doubled because this string is not verbatim, unlike the @
                // strings above.
                Notebook.WriteMath(_oxygenGas.Tex + " : n\\ =\\ \\frac{32}{32}\\ =\\ 1\\ mol");
            }
            Complete(StepAnswer);
        }

        private void HandleAnswerWrong(int index)
        {
            // A wrong answer flashes a prompt and does not complete StepAnswer, so the question
            // can be tried again; the index is not used.
            if (Notebook != null) Notebook.FlashPrompt(ChemLoc.T("m01.p4.wrong"), 2.4f);
        }

        protected override void OnFlowCompleted()
        {
            // The question is hidden when the whole flow ends.
            if (checkQuestion != null) checkQuestion.Hide();
            if (Notebook == null) return;
            Notebook.WriteDivider();
            Notebook.WriteConclusion(ChemLoc.T("m01.done"));
        }

        // ------------------------------------------------------------------ phase visibility

        private void ShowOnly(GameObject rig, RectTransform bar = null)
        {
            // Each rig and bar is active only if it is the one passed in, so passing null hides
            // them all. References to destroyed or missing parts are skipped.
            if (_analogy != null) _analogy.gameObject.SetActive(rig == _analogy.gameObject);
            if (_bench != null) _bench.gameObject.SetActive(rig == _bench.gameObject);
            if (_stpRig != null) _stpRig.gameObject.SetActive(rig == _stpRig.gameObject);
            if (_bar1 != null) _bar1.gameObject.SetActive(bar == _bar1);
            if (_bar2 != null) _bar2.gameObject.SetActive(bar == _bar2);
            if (_bar3 != null) _bar3.gameObject.SetActive(bar == _bar3);
        }

        private static Color Hex(string hex)
        {
            // An unparseable hex string yields magenta instead of throwing.
            return ColorUtility.TryParseHtmlString(hex, out var c) ? c : Color.magenta;
        }
    }
}
