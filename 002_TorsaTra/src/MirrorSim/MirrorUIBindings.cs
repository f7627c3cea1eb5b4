/*
 * Connects a mirror-optics simulation to Unity UI controls. Sliders, TextMeshPro input fields,
 * toggles, dropdowns and buttons write through small setter methods into MirrorModel,
 * RayModeController, ObjectModeController and MirrorRenderer, and RefreshAllUI copies those
 * components' values back into the controls on a timer. Start sets slider ranges, binds listeners,
 * captures a snapshot for ResetSimulation, fills the dropdowns and does a first refresh. The
 * shared _suppressEvents flag is raised while a preset, a reset or a refresh writes many values,
 * so listener callbacks fired in that window return without writing back. Mirror kind is encoded
 * as surface type plus radius sign, and any radius of magnitude 1e6 or more counts as plane-sized.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace MirrorSim
{
    /// <summary>
    /// Only one instance per GameObject is allowed; AutoWire looks up all four simulation
    /// components on that same GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class MirrorUIBindings : MonoBehaviour
    {
        /// <summary>
        /// When left empty, these are filled by AutoWire. Every setter below checks its target for
        /// null, so a missing component turns its controls into no-ops instead of throwing.
        /// </summary>
        [Header("Simulation References (auto-filled in Reset)")]
        public MirrorModel model;
        /// <summary>
        /// FormerlySerializedAs keeps references that were serialized under the old field name
        /// "renderer" when scenes or prefabs load.
        /// </summary>
        [FormerlySerializedAs("renderer")] public MirrorRenderer mirrorRenderer;
        public RayModeController rayMode;
        public ObjectModeController objectMode;

        [Header("Options")]
        public bool autoBindOnStart = true;
        /// <summary>
        /// When false, controls refresh only at the end of Start, ApplyPresetIndex and
        /// ResetSimulation, so later changes made directly on the components stay invisible in the
        /// UI.
        /// </summary>
        public bool autoRefreshUI = true;
        /// <summary>
        /// Update also floors this at 0.02 seconds, so a value set below the Min attribute from
        /// script still refreshes at most about fifty times per second.
        /// </summary>
        [Min(0.02f)] public float refreshInterval = 0.1f;

        /// <summary>
        /// Besides coupling the two modes, this makes SetModeRay and SetModeObject ignore "off"
        /// events, so the only way to switch is to turn the other mode on.
        /// </summary>
        [Tooltip("If true, enabling Ray Mode disables Object Mode and vice versa.")]
        public bool enforceSingleMode = true;

        /// <summary>
        /// With population on, existing options are cleared so option i is labelled with
        /// presets[i].name; with it off, the authored options are kept and their order must match
        /// the presets list by position.
        /// </summary>
        [Tooltip("Populate preset dropdown with built-in presets if it's empty.")]
        public bool populatePresetDropdown = true;

        /// <summary>
        /// When false, changing the dropdown only moves its selection; ApplySelectedPreset, wired
        /// to applyPresetButton, then reads presetDropdown.value.
        /// </summary>
        [Tooltip("Apply preset instantly when dropdown changes (otherwise use Apply Preset button).")]
        public bool applyPresetOnDropdownChange = true;

        /// <summary>
        /// With this on, the options are rebuilt from objectSpriteOptions in the same order, so
        /// dropdown index i selects objectSpriteOptions[i].
        /// </summary>
        [Tooltip("Populate object sprite dropdown with sprites listed in objectSpriteOptions.")]
        public bool populateObjectSpriteDropdown = true;

        /// <summary>
        /// Checked in SetObjectSpriteIndex, which runs from the sprite dropdown listener and also
        /// from SetUseSprites when sprites are turned on.
        /// </summary>
        [Tooltip("When user selects a sprite from dropdown, enable sprite rendering automatically.")]
        public bool autoEnableSpritesOnSelection = true;

        /// <summary>
        /// Toggles work both ways: their events switch modes, and UpdateModePanels rewrites their
        /// state without notification. The buttons can only switch a mode on.
        /// </summary>
        [Header("Mode UI")]
        public Toggle rayModeToggle;
        public Toggle objectModeToggle;
        public Button rayModeButton;
        public Button objectModeButton;

        /// <summary>
        /// Each root is activated or deactivated by UpdateModePanels to match its controller's
        /// enabled flag, so controls placed under them hide with their mode.
        /// </summary>
        [Header("Mode Panels (optional)")]
        public GameObject rayModeUIRoot;
        public GameObject objectModeUIRoot;

        [Header("Presets UI")]
        public Dropdown presetDropdown;
        public Button applyPresetButton;

        [Header("Mirror UI")]
        [Tooltip("3 options recommended: 0=Concave, 1=Convex, 2=Plane")]
        public Dropdown mirrorTypeDropdown;

        /// <summary>
        /// With fewer than three options, the selected index is cast straight to
        /// MirrorModel.SurfaceType, so option order must match that enum's order.
        /// </summary>
        [Tooltip("Legacy: if 2 options -> 0=Spherical, 1=Plane. If you make it 3 options, it's treated like mirrorTypeDropdown.")]
        public Dropdown surfaceDropdown;

        /// <summary>
        /// The radius sign carries the mirror kind: zero or positive reads as concave, negative as
        /// convex. Start gives this slider the range -10 to 10.
        /// </summary>
        public Slider radiusSlider;
        public TMP_InputField radiusInput;

        public Slider apertureSlider;
        public TMP_InputField apertureInput;

        /// <summary>
        /// The override slider and field are hidden by RefreshMirrorUI while focalFromRadius is on
        /// or the mirror is a plane.
        /// </summary>
        public Toggle focalFromRadiusToggle;
        public Slider focalOverrideSlider;
        public TMP_InputField focalOverrideInput;

        [Header("Ray UI")]
        public Slider rayCountSlider;
        public TMP_InputField rayCountInput;

        public Slider raySpacingSlider;
        public TMP_InputField raySpacingInput;

        public Slider incomingAngleSlider;
        public TMP_InputField incomingAngleInput;

        /// <summary>
        /// The Y-offset controls are shown only while auto-centring is off; RefreshRayUI toggles
        /// their GameObjects.
        /// </summary>
        public Toggle autoCenterBundleToggle;
        public Slider bundleYOffsetSlider;
        public TMP_InputField bundleYOffsetInput;

        public Slider rayStartDistanceSlider;
        public TMP_InputField rayStartDistanceInput;

        public Slider rayDrawLengthSlider;
        public TMP_InputField rayDrawLengthInput;

        public Toggle showVirtualToggle;
        public Slider virtualLengthSlider;
        public TMP_InputField virtualLengthInput;

        public Toggle showSpecialRaysToggle;
        public Slider specialRayHeightSlider;
        public TMP_InputField specialRayHeightInput;

        [Header("Animation UI")]
        public Button playButton;
        public Button stopButton;
        public Slider animationSpeedSlider;
        public TMP_InputField animationSpeedInput;
        public Toggle loopAnimationToggle;
        public Toggle revealVirtualAfterHitToggle;

        [Header("Object UI")]
        public Slider objectDistanceSlider;
        public TMP_InputField objectDistanceInput;

        public Slider objectHeightSlider;
        public TMP_InputField objectHeightInput;

        public Toggle showConstructionRaysToggle;
        public Toggle showMeasurementsToggle;

        public Slider objectRayLengthSlider;
        public TMP_InputField objectRayLengthInput;

        [Header("Object Sprites UI")]
        public Toggle useSpritesToggle;
        public Dropdown objectSpriteDropdown;

        /// <summary>
        /// Entries may be null; they get the label "Sprite i" in the dropdown and are still passed
        /// to SetSelectedObjectSprite when chosen.
        /// </summary>
        public Sprite[] objectSpriteOptions;

        [Header("Display UI")]
        public Toggle showLabelsToggle;
        public Toggle showPrincipalAxisToggle;
        public Toggle showMirrorArcToggle;

        public Slider rayWidthSlider;
        public TMP_InputField rayWidthInput;

        public Slider axisWidthSlider;
        public TMP_InputField axisWidthInput;

        public Slider dashLengthSlider;
        public TMP_InputField dashLengthInput;

        public Slider dashGapSlider;
        public TMP_InputField dashGapInput;

        public Slider labelSizeSlider;
        public TMP_InputField labelSizeInput;

        /// <summary>
        /// Options 0 to 3 each select one fixed colour set in SetPaletteIndex; any higher index is
        /// treated as 3.
        /// </summary>
        public Dropdown paletteDropdown;

        [Header("Arrowheads UI (optional)")]
        public Toggle showArrowheadsToggle;
        public Toggle arrowheadsOnVirtualToggle;
        public Toggle arrowheadsOnConstructionToggle;

        public Slider arrowLengthSlider;
        public TMP_InputField arrowLengthInput;

        public Slider arrowAngleSlider;
        public TMP_InputField arrowAngleInput;

        [Header("Readouts (optional)")]
        public TextMeshProUGUI mirrorReadoutText;
        public TextMeshProUGUI objectReadoutText;

        [Header("Built-in Presets (editable)")]
        public List<Preset> presets = new List<Preset>();

        [Header("Reset")]
        public Button resetButton;

        /// <summary>
        /// Chooses which simulation mode a preset switches on when applied.
        /// </summary>
        [Serializable]
        public enum UIMode { Ray, Object }

        /// <summary>
        /// One stored scene setup applied in bulk by ApplyPresetIndex. Its field initialisers are
        /// the values a preset keeps for anything it does not set, and new Preset().radius also
        /// serves as the fallback spherical radius elsewhere.
        /// </summary>
        [Serializable]
        public sealed class Preset
        {
            public string name = "Preset";
            public UIMode mode = UIMode.Ray;

            // 0=Concave,1=Convex,2=Plane
            public int mirrorKind = 0;

            /// <summary>
            /// Treated as a magnitude when applied: ApplyPresetIndex takes its absolute value and
            /// negates it for kind 1. Plane presets use 1e7 so the radius counts as plane-sized.
            /// </summary>
            public float radius = 4f;
            public float aperture = 1.2f;

            /// <summary>
            /// No built-in preset sets these two, so applying any of them resets the model to
            /// focal-from-radius with an override of 1.
            /// </summary>
            public bool focalFromRadius = true;
            public float focalOverride = 1f;

            // Ray mode
            public int rayCount = 11;
            public float raySpacing = 0.12f;
            public float incomingAngleDeg = 0f;

            public bool autoCenterBundleToPole = true;
            public float bundleYOffset = 0f;

            public float rayStartDistance = 6f;
            public float rayDrawLength = 12f;

            public bool showVirtual = true;
            public float virtualLength = 6f;

            public bool showSpecialRays = true;
            public float specialRayHeight = 0.6f;

            // Object mode
            public float objectDistanceU = 3f;
            public float objectHeightH = 0.8f;

            public bool showConstructionRays = true;
            public bool showMeasurements = true;
            public float objectRayLength = 12f;

            // Animation
            public float raySpeed = 6f;
            public bool loopAnimation = false;
            public bool revealVirtualAfterHit = true;

            // Rendering
            public bool showArrowheads = true;
        }

        /// <summary>
        /// Copy of every value ResetSimulation restores, taken by CaptureSnapshot. Palette colours
        /// are not part of it, so a reset leaves the current palette as is. The sprite index comes
        /// from the dropdown, not from the object controller.
        /// </summary>
        private struct Snapshot
        {
            public MirrorModel.SurfaceType surfaceType;
            public float radius, aperture;
            public bool focalFromRadius;
            public float focalOverride;

            public bool rayEnabled;
            public int rayCount;
            public float raySpacing, incomingAngleDeg, rayStartDistance, rayDrawLength;
            public bool autoCenterBundleToPole;
            public float bundleYOffset;
            public bool showVirtual;
            public float virtualLength;
            public bool showSpecial;
            public float specialHeight;

            public bool rayAnimEnabled;
            public float raySpeed;
            public bool rayLoop;
            public bool rayRevealVirtualAfterHit;

            public bool objEnabled;
            public float objectU, objectH;
            public bool showConstruction;
            public bool showMeasurements;
            public float objRayLen;

            public bool objAnimEnabled;
            public float objRaySpeed;
            public bool objLoop;
            public bool objRevealVirtualAfterHit;

            public bool useSprites;
            public int spriteIndex;

            public bool showLabels, showAxis, showMirrorArc;
            public float rayWidth, axisWidth, dashLen, dashGap, labelSize;

            public bool showArrowheads;
            public bool arrowOnVirtual, arrowOnConstruction;
            public float arrowLength, arrowAngleDeg;
        }

        /// <summary>
        /// Re-entrancy guard. While true, every bound listener returns at once and RefreshAllUI
        /// does nothing, so bulk writes and programmatic control updates cannot feed back into the
        /// components.
        /// </summary>
        private bool _suppressEvents;
        /// <summary>
        /// Unscaled time at which Update may run the next periodic refresh.
        /// </summary>
        private float _nextRefreshTime;
        /// <summary>
        /// Meaningful only when _hasSnapshot is true.
        /// </summary>
        private Snapshot _snapshot;
        /// <summary>
        /// Stays false if CaptureSnapshot found any of the four components missing; ResetSimulation
        /// then does nothing.
        /// </summary>
        private bool _hasSnapshot;

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, so the references
        /// appear filled in the Inspector right away.
        /// </summary>
        private void Reset()
        {
            AutoWire();
        }

        /// <summary>
        /// AutoWire runs again here because Reset is editor-only; a component added at runtime
        /// would otherwise start with empty references. Defaults are created before Start builds
        /// the preset dropdown from them.
        /// </summary>
        private void Awake()
        {
            AutoWire();
            EnsureDefaultPresets();
        }

        /// <summary>
        /// Slider ranges are set before BindAll. Narrowing a range can make a slider fire
        /// onValueChanged, and at that point no listener exists to write the changed value into the
        /// simulation. The snapshot is taken before any preset is applied, and the final refresh
        /// pushes component values into every control.
        /// </summary>
        private void Start()
        {
            // Configure slider ranges
            SetupSlider(radiusSlider, -10f, 10f);
            SetupSlider(apertureSlider, 0.10f, 5f);
            SetupSlider(focalOverrideSlider, 0.10f, 10f);

            // The 1 to 31 range matches the clamp in SetRayCount and ApplyPresetIndex. BindInt
            // later sets wholeNumbers on this slider.
            SetupSlider(rayCountSlider, 1, 31);
            SetupSlider(raySpacingSlider, 0.01f, 0.50f);
            SetupSlider(incomingAngleSlider, -45f, 45f);

            SetupSlider(rayStartDistanceSlider, 1f, 15f);
            SetupSlider(rayDrawLengthSlider, 1f, 20f);
            SetupSlider(virtualLengthSlider, 0f, 15f);
            SetupSlider(specialRayHeightSlider, 0.10f, 4f);

            SetupSlider(objectDistanceSlider, 0.10f, 12f);
            SetupSlider(objectHeightSlider, 0.10f, 3f);
            SetupSlider(objectRayLengthSlider, 1f, 20f);

            SetupSlider(rayWidthSlider, 0.001f, 0.10f);
            SetupSlider(axisWidthSlider, 0.001f, 0.10f);
            SetupSlider(dashLengthSlider, 0.01f, 1.0f);
            SetupSlider(dashGapSlider, 0.01f, 1.0f);
            SetupSlider(labelSizeSlider, 0.1f, 2.0f);

            SetupSlider(animationSpeedSlider, 0.10f, 20f);

            SetupSlider(arrowLengthSlider, 0.05f, 1.0f);
            SetupSlider(arrowAngleSlider, 10f, 80f);

            // Bind events
            if (autoBindOnStart)
                BindAll();

            // Records the startup state that the Reset button returns to. It is skipped entirely
            // if any of the four components is missing.
            CaptureSnapshot();
            SetupPresetDropdown();
            SetupMirrorTypeDropdown();
            SetupObjectSpriteDropdown();
            RefreshAllUI(immediate: true);
        }

        /// <summary>
        /// Unscaled time keeps the UI refreshing even when Time.timeScale is 0. For example, with
        /// refreshInterval 0.1, a refresh at 5.00 s schedules the next one for 5.10 s; an interval
        /// of 0.01 is raised to 0.02.
        /// </summary>
        private void Update()
        {
            if (!autoRefreshUI) return;

            if (Time.unscaledTime >= _nextRefreshTime)
            {
                _nextRefreshTime = Time.unscaledTime + Mathf.Max(0.02f, refreshInterval);
                RefreshAllUI(immediate: false);
            }
        }

        /// <summary>
        /// Fills only references that are still null, and only from components on this same
        /// GameObject, so references assigned in the Inspector to other objects are kept.
        /// </summary>
        private void AutoWire()
        {
            if (model == null) model = GetComponent<MirrorModel>();
            if (mirrorRenderer == null) mirrorRenderer = GetComponent<MirrorRenderer>();
            if (rayMode == null) rayMode = GetComponent<RayModeController>();
            if (objectMode == null) objectMode = GetComponent<ObjectModeController>();
        }

        /// <summary>
        /// Each call adds another set of listeners, so calling it twice makes every control invoke
        /// its setter twice. Start calls it once when autoBindOnStart is set. Null controls are
        /// skipped, so any subset of the UI may be wired.
        /// </summary>
        public void BindAll()
        {
            // Buttons always request "on", which with enforceSingleMode also turns the other mode
            // off.
            if (rayModeButton != null)   rayModeButton.onClick.AddListener(() => SetModeRay(true));
            if (objectModeButton != null) objectModeButton.onClick.AddListener(() => SetModeObject(true));

            if (rayModeToggle != null)   rayModeToggle.onValueChanged.AddListener(SetModeRay);
            if (objectModeToggle != null) objectModeToggle.onValueChanged.AddListener(SetModeObject);

            if (applyPresetButton != null) applyPresetButton.onClick.AddListener(ApplySelectedPreset);
            // The index argument is discarded; ApplySelectedPreset reads presetDropdown.value
            // itself.
            if (presetDropdown != null) presetDropdown.onValueChanged.AddListener(_ => OnPresetDropdownChanged());

            // Option index 0, 1 or 2 is passed straight to SetMirrorKindIndex, which clamps
            // anything larger to 2.
            if (mirrorTypeDropdown != null) mirrorTypeDropdown.onValueChanged.AddListener(SetMirrorKindIndex);
            if (surfaceDropdown != null)    surfaceDropdown.onValueChanged.AddListener(SetSurfaceDropdownIndex);

            // Mirror sliders
            BindFloat(radiusSlider, radiusInput, SetRadius, () => model ? model.radius : 2f, "0.###");
            // The getter lambdas are read only when an input field's text fails to parse, to
            // restore the field. The literal after each colon applies when the component is
            // missing.
            BindFloat(apertureSlider, apertureInput, SetAperture, () => model ? model.aperture : 1f, "0.###");
            if (focalFromRadiusToggle != null) focalFromRadiusToggle.onValueChanged.AddListener(SetFocalFromRadius);
            BindFloat(focalOverrideSlider, focalOverrideInput, SetFocalOverride, () => model ? model.focalOverride : 1f, "0.###");

            // Ray sliders
            BindInt(rayCountSlider, rayCountInput, SetRayCount, () => rayMode ? rayMode.rayCount : 11);
            BindFloat(raySpacingSlider, raySpacingInput, SetRaySpacing, () => rayMode ? rayMode.raySpacing : 0.12f, "0.###");
            // The angle field shows one decimal place, so 12.345 degrees is displayed as 12.3
            // while the controller keeps the full value.
            BindFloat(incomingAngleSlider, incomingAngleInput, SetIncomingAngleDeg, () => rayMode ? rayMode.incomingAngleDeg : 0f, "0.0");

            if (autoCenterBundleToggle != null) autoCenterBundleToggle.onValueChanged.AddListener(SetAutoCenterBundle);
            BindFloat(bundleYOffsetSlider, bundleYOffsetInput, SetBundleYOffset, () => rayMode ? rayMode.bundleYOffset : 0f, "0.###");

            BindFloat(rayStartDistanceSlider, rayStartDistanceInput, SetRayStartDistance, () => rayMode ? rayMode.rayStartDistance : 6f, "0.###");
            BindFloat(rayDrawLengthSlider, rayDrawLengthInput, SetRayDrawLength, () => rayMode ? rayMode.rayDrawLength : 12f, "0.###");

            if (showVirtualToggle != null) showVirtualToggle.onValueChanged.AddListener(SetShowVirtual);
            BindFloat(virtualLengthSlider, virtualLengthInput, SetVirtualLength, () => rayMode ? rayMode.virtualLength : 6f, "0.###");

            if (showSpecialRaysToggle != null) showSpecialRaysToggle.onValueChanged.AddListener(SetShowSpecialRays);
            BindFloat(specialRayHeightSlider, specialRayHeightInput, SetSpecialRayHeight, () => rayMode ? rayMode.specialRayHeight : 0.6f, "0.###");

            // Object sliders
            BindFloat(objectDistanceSlider, objectDistanceInput, SetObjectDistanceU, () => objectMode ? objectMode.objectDistanceU : 3f, "0.###");
            BindFloat(objectHeightSlider, objectHeightInput, SetObjectHeightH, () => objectMode ? objectMode.objectHeightH : 0.8f, "0.###");

            if (showConstructionRaysToggle != null) showConstructionRaysToggle.onValueChanged.AddListener(SetShowConstructionRays);
            if (showMeasurementsToggle != null) showMeasurementsToggle.onValueChanged.AddListener(SetShowMeasurements);

            // Object-mode ray length is stored in the object controller's rayDrawLength, separate
            // from the ray controller's field of the same name.
            BindFloat(objectRayLengthSlider, objectRayLengthInput, SetObjectRayLength, () => objectMode ? objectMode.rayDrawLength : 12f, "0.###");

            // Object sprites
            if (useSpritesToggle != null) useSpritesToggle.onValueChanged.AddListener(SetUseSprites);
            if (objectSpriteDropdown != null) objectSpriteDropdown.onValueChanged.AddListener(SetObjectSpriteIndex);

            // Display
            if (showLabelsToggle != null) showLabelsToggle.onValueChanged.AddListener(SetShowLabels);
            if (showPrincipalAxisToggle != null) showPrincipalAxisToggle.onValueChanged.AddListener(SetShowAxis);
            if (showMirrorArcToggle != null) showMirrorArcToggle.onValueChanged.AddListener(SetShowMirrorArc);

            BindFloat(rayWidthSlider, rayWidthInput, SetRayWidth, () => mirrorRenderer ? mirrorRenderer.rayWidth : 0.02f, "0.###");
            BindFloat(axisWidthSlider, axisWidthInput, SetAxisWidth, () => mirrorRenderer ? mirrorRenderer.axisWidth : 0.015f, "0.###");
            BindFloat(dashLengthSlider, dashLengthInput, SetDashLength, () => mirrorRenderer ? mirrorRenderer.dashLength : 0.25f, "0.###");
            BindFloat(dashGapSlider, dashGapInput, SetDashGap, () => mirrorRenderer ? mirrorRenderer.dashGap : 0.15f, "0.###");
            BindFloat(labelSizeSlider, labelSizeInput, SetLabelSize, () => mirrorRenderer ? mirrorRenderer.labelSize : 0.25f, "0.###");

            if (paletteDropdown != null) paletteDropdown.onValueChanged.AddListener(SetPaletteIndex);

            // Arrowheads
            if (showArrowheadsToggle != null) showArrowheadsToggle.onValueChanged.AddListener(SetShowArrowheads);
            if (arrowheadsOnVirtualToggle != null) arrowheadsOnVirtualToggle.onValueChanged.AddListener(SetArrowheadsOnVirtual);
            if (arrowheadsOnConstructionToggle != null) arrowheadsOnConstructionToggle.onValueChanged.AddListener(SetArrowheadsOnConstruction);

            BindFloat(arrowLengthSlider, arrowLengthInput, SetArrowLength, () => mirrorRenderer ? mirrorRenderer.arrowLength : 0.25f, "0.###");
            BindFloat(arrowAngleSlider, arrowAngleInput, SetArrowAngle, () => mirrorRenderer ? mirrorRenderer.arrowAngleDeg : 25f, "0.###");

            // Animation
            if (playButton != null) playButton.onClick.AddListener(PlayAnimationForActiveMode);
            if (stopButton != null) stopButton.onClick.AddListener(StopAnimationForActiveMode);

            // GetAnimationSpeed reads the active mode's speed, while SetAnimationSpeed writes both
            // controllers, so one control drives both modes.
            BindFloat(animationSpeedSlider, animationSpeedInput, SetAnimationSpeed, GetAnimationSpeed, "0.###");

            if (loopAnimationToggle != null) loopAnimationToggle.onValueChanged.AddListener(SetLoopAnimation);
            if (revealVirtualAfterHitToggle != null) revealVirtualAfterHitToggle.onValueChanged.AddListener(SetRevealVirtualAfterHit);

            // Reset
            if (resetButton != null) resetButton.onClick.AddListener(ResetSimulation);
        }

        // ----------------------------
        // Presets
        // ----------------------------
        private void SetupPresetDropdown()
        {
            // Rebuilds the preset list shown in the dropdown. The dropdown's current value is not
            // changed here and no preset is applied, so the scene stays in its startup state until
            // the user picks one.
            if (presetDropdown == null) return;

            EnsureDropdownWired(presetDropdown);

            if (populatePresetDropdown)
            {
                // Clearing first means repeated calls do not pile up duplicate entries.
                presetDropdown.options.Clear();
                for (int i = 0; i < presets.Count; i++)
                    presetDropdown.options.Add(new Dropdown.OptionData(presets[i].name));
            }

            // Updates the caption text to match the current value after the options change.
            presetDropdown.RefreshShownValue();
        }

        /// <summary>
        /// Prepares the three-way kind dropdown and the surface dropdown. Neither listener fires
        /// here, because only options and captions change, not the selected value.
        /// </summary>
        private void SetupMirrorTypeDropdown()
        {
            if (mirrorTypeDropdown != null)
            {
                EnsureDropdownWired(mirrorTypeDropdown);
                // Authored options are kept. The three defaults are added only when there are
                // none, in the 0 = Concave, 1 = Convex, 2 = Plane order that SetMirrorKindIndex
                // and RefreshMirrorUI expect.
                if (mirrorTypeDropdown.options == null || mirrorTypeDropdown.options.Count == 0)
                {
                    mirrorTypeDropdown.options = new List<Dropdown.OptionData>
                    {
                        new Dropdown.OptionData("Concave"),
                        new Dropdown.OptionData("Convex"),
                        new Dropdown.OptionData("Plane")
                    };
                }
                mirrorTypeDropdown.RefreshShownValue();
            }

            // The surface dropdown's options are never generated, so its option count decides
            // whether it acts as a two-way or a three-way selector.
            if (surfaceDropdown != null)
            {
                EnsureDropdownWired(surfaceDropdown);
                surfaceDropdown.RefreshShownValue();
            }
        }

        /// <summary>
        /// Rebuilds the sprite dropdown so option positions line up with objectSpriteOptions.
        /// </summary>
        private void SetupObjectSpriteDropdown()
        {
            if (objectSpriteDropdown == null) return;

            EnsureDropdownWired(objectSpriteDropdown);

            if (populateObjectSpriteDropdown)
            {
                objectSpriteDropdown.options.Clear();

                // With no sprites configured, a single "None" option is shown.
                // SetObjectSpriteIndex returns early for an empty array, so picking it changes
                // nothing.
                if (objectSpriteOptions == null || objectSpriteOptions.Length == 0)
                {
                    objectSpriteDropdown.options.Add(new Dropdown.OptionData("None"));
                }
                else
                {
                    for (int i = 0; i < objectSpriteOptions.Length; i++)
                    {
                        // A null sprite still gets a positional label, so index i keeps matching
                        // array slot i.
                        string n = objectSpriteOptions[i] != null ? objectSpriteOptions[i].name : $"Sprite {i}";
                        objectSpriteDropdown.options.Add(new Dropdown.OptionData(n));
                    }
                }
            }

            objectSpriteDropdown.RefreshShownValue();
        }

        /// <summary>
        /// Dropdowns built without a caption reference would never show their selection. If
        /// captionText is unset, the first Text component found on the dropdown or its children
        /// becomes the caption.
        /// </summary>
        private static void EnsureDropdownWired(Dropdown dd)
        {
            if (dd == null) return;

            if (dd.captionText == null)
            {
                var t = dd.GetComponentInChildren<Text>();
                if (t != null) dd.captionText = t;
            }

            dd.RefreshShownValue();
        }

        /// <summary>
        /// Returns immediately when the list already has entries, so this only supplies a starting
        /// set for an empty component.
        /// </summary>
        private void EnsureDefaultPresets()
        {
            if (presets != null && presets.Count > 0) return;

            // Names are shown verbatim as dropdown labels. The concave object presets keep radius
            // 4 and move objectDistanceU through 6, 4, 3, 2 and 1.2, from beyond the radius
            // distance to inside half of it. Plane presets set radius 1e7, above the 1e6
            // plane-sized threshold.
            presets = new List<Preset>
            {
                // ---- CONCAVE (parallel rays + virtual)
                new Preset
                {
                    name = "AeZj `c©Y: cÖavb Aÿ eivei mgvšÍivj iwk¥",
                    mode = UIMode.Ray,
                    mirrorKind = 0,
                    radius = 4f, aperture = 1.3f,
                    rayCount = 13, raySpacing = 0.10f,
                    incomingAngleDeg = 0f,
                    autoCenterBundleToPole = true,
                    rayStartDistance = 7f, rayDrawLength = 14f,
                    showVirtual = true, virtualLength = 8f,
                    showSpecialRays = true, specialRayHeight = 0.65f,
                    raySpeed = 7f, loopAnimation = false,
                    showArrowheads = true
                },

                // ---- CONCAVE (angled)
                new Preset
                {
                    name = "AeZj `c©Y: A‡ÿi m‡½ †KŠwYKfv‡e AvMZ mgvšÍivj iwk¥",
                    mode = UIMode.Ray,
                    mirrorKind = 0,
                    radius = 4f, aperture = 1.3f,
                    rayCount = 11, raySpacing = 0.11f,
                    incomingAngleDeg = 20f,
                    autoCenterBundleToPole = true,
                    rayStartDistance = 7f, rayDrawLength = 14f,
                    showVirtual = true, virtualLength = 8f,
                    showSpecialRays = true, specialRayHeight = 0.65f,
                    raySpeed = 7f, loopAnimation = false,
                    showArrowheads = true
                },

                // ---- CONCAVE (no virtual)
                new Preset
                {
                    name = "AeZj `c©Y: †Mvjxq weK…wZ (e„nr A¨vcviPvi)",
                    mode = UIMode.Ray,
                    mirrorKind = 0,
                    radius = 3.5f, aperture = 1.8f,
                    rayCount = 21, raySpacing = 0.10f,
                    incomingAngleDeg = 0f,
                    autoCenterBundleToPole = true,
                    rayStartDistance = 7f, rayDrawLength = 14f,
                    showVirtual = false, showSpecialRays = false,
                    raySpeed = 7f, loopAnimation = false,
                    showArrowheads = true
                },

                // ---- CONVEX (parallel rays + virtual)
                new Preset
                {
                    name = "DËj `c©Y: cÖavb Aÿ eivei mgvšÍivj iwk¥",
                    mode = UIMode.Ray,
                    mirrorKind = 1,
                    radius = 4f, aperture = 1.3f,
                    rayCount = 13, raySpacing = 0.10f,
                    incomingAngleDeg = 0f,
                    autoCenterBundleToPole = true,
                    rayStartDistance = 7f, rayDrawLength = 14f,
                    showVirtual = true, virtualLength = 10f,
                    showSpecialRays = true, specialRayHeight = 0.65f,
                    raySpeed = 7f, loopAnimation = false,
                    showArrowheads = true
                },

                // ---- PLANE (reflection law demo)
                new Preset
                {
                    name = "mgZj `c©Y: cÖwZdjb m~Î cÖ`k©b",
                    mode = UIMode.Ray,
                    mirrorKind = 2,
                    radius = 10000000f, aperture = 1.4f,
                    rayCount = 9, raySpacing = 0.12f,
                    incomingAngleDeg = 25f,
                    autoCenterBundleToPole = true,
                    rayStartDistance = 7f, rayDrawLength = 14f,
                    showVirtual = false, showSpecialRays = false,
                    raySpeed = 7f, loopAnimation = false,
                    showArrowheads = true
                },

                // ---- OBJECT MODE PRESETS
                new Preset
                {
                    name = "AeZj `c©b: e¯‘ †K›`ªwe›`yi evB‡i",
                    mode = UIMode.Object,
                    mirrorKind = 0,
                    radius = 4f, aperture = 1.2f,
                    objectDistanceU = 6f, objectHeightH = 0.85f,
                    showConstructionRays = true, showMeasurements = true,
                    objectRayLength = 14f, raySpeed = 7f, loopAnimation = false,
                    showArrowheads = true
                },
                new Preset
                {
                    name = "AeZj `c©b: e¯‘ †K›`ªwe›`y‡Z",
                    mode = UIMode.Object,
                    mirrorKind = 0,
                    radius = 4f, aperture = 1.2f,
                    objectDistanceU = 4f, objectHeightH = 0.85f,
                    showConstructionRays = true, showMeasurements = true,
                    objectRayLength = 14f, raySpeed = 7f, loopAnimation = false,
                    showArrowheads = true
                },
                new Preset
                {
                    name = "AeZj `c©b: e¯‘ †K›`ªwe›`y I †dvKvm Gi gvSLv‡b",
                    mode = UIMode.Object,
                    mirrorKind = 0,
                    radius = 4f, aperture = 1.2f,
                    objectDistanceU = 3f, objectHeightH = 0.85f,
                    showConstructionRays = true, showMeasurements = true,
                    objectRayLength = 14f, raySpeed = 7f, loopAnimation = false,
                    showArrowheads = true
                },
                new Preset
                {
                    name = "AeZj `c©b: e¯‘  †dvKvm G",
                    mode = UIMode.Object,
                    mirrorKind = 0,
                    radius = 4f, aperture = 1.2f,
                    objectDistanceU = 2f, objectHeightH = 0.85f,
                    showConstructionRays = true, showMeasurements = true,
                    objectRayLength = 14f, raySpeed = 7f, loopAnimation = false,
                    showArrowheads = true
                },
                new Preset
                {
                    name = "AeZj `c©b: e¯‘  †dvKvm Gi †fZ‡i",
                    mode = UIMode.Object,
                    mirrorKind = 0,
                    radius = 4f, aperture = 1.2f,
                    objectDistanceU = 1.2f, objectHeightH = 0.85f,
                    showConstructionRays = true, showMeasurements = true,
                    objectRayLength = 14f, raySpeed = 7f, loopAnimation = false,
                    showArrowheads = true
                },
                new Preset
                {
                    name = "DËj `c©Y: KvíwbK I ÿz`ª wPÎ",
                    mode = UIMode.Object,
                    mirrorKind = 1,
                    radius = 4f, aperture = 1.2f,
                    objectDistanceU = 3f, objectHeightH = 0.85f,
                    showConstructionRays = true, showMeasurements = true,
                    objectRayLength = 14f, raySpeed = 7f, loopAnimation = false,
                    showArrowheads = true
                },
                new Preset
                {
                    name = "mgZj `c©Y: mgvb AvKv‡ii KvíwbK wPÎ",
                    mode = UIMode.Object,
                    mirrorKind = 2,
                    radius = 10000000f, aperture = 1.2f,
                    objectDistanceU = 2f, objectHeightH = 0.85f,
                    showConstructionRays = true, showMeasurements = true,
                    objectRayLength = 14f, raySpeed = 7f, loopAnimation = false,
                    showArrowheads = true
                }
            };
        }

        /// <summary>
        /// Runs on every change of the preset dropdown value; with applyPresetOnDropdownChange off,
        /// applying waits for the Apply button.
        /// </summary>
        private void OnPresetDropdownChanged()
        {
            if (!applyPresetOnDropdownChange) return;
            ApplySelectedPreset();
        }

        /// <summary>
        /// The dropdown can hold more options than presets when population is off, so its value is
        /// clamped; for example, value 15 with 12 presets applies the last one, index 11.
        /// </summary>
        public void ApplySelectedPreset()
        {
            if (presetDropdown == null || presets == null || presets.Count == 0) return;
            int idx = Mathf.Clamp(presetDropdown.value, 0, presets.Count - 1);
            ApplyPresetIndex(idx);
        }

        /// <summary>
        /// Writes a whole preset into all four components at once. Both controllers receive their
        /// full settings whichever mode is chosen, so switching modes later shows the preset's
        /// values for the other mode too. Out-of-range indices clamp to the nearest preset.
        /// </summary>
        public void ApplyPresetIndex(int idx)
        {
            if (presets == null || presets.Count == 0) return;
            idx = Mathf.Clamp(idx, 0, presets.Count - 1);
            var p = presets[idx];

            // Raised for the whole bulk write, so control callbacks caused by programmatic changes
            // do not re-enter the setters halfway through. The finally block clears it even if a
            // write throws.
            _suppressEvents = true;
            try
            {
                bool ray = (p.mode == UIMode.Ray);

                // Ray mode is always set to match the preset, so an object preset turns ray mode
                // off even when enforceSingleMode is false.
                if (rayMode != null) rayMode.enabledRayMode = ray;
                if (objectMode != null)
                {
                    // Without enforceSingleMode, a ray preset leaves object mode as it was, and an
                    // object preset only turns it on.
                    if (enforceSingleMode)
                        objectMode.enabledObjectMode = !ray;
                    else if (!ray)
                        objectMode.enabledObjectMode = true;
                }

                // Mirror type (sync both dropdowns if exist)
                SetMirrorKindIndex(p.mirrorKind);

                // Mirror model
                if (model != null)
                {
                    // SetMirrorKindIndex has already run. For a plane it leaves a plane-sized
                    // radius, which this condition keeps. Otherwise the preset's magnitude is
                    // written with the kind's sign: radius 4 with kind 1 becomes -4.
                    if (!model.IsPlane)
                        model.radius = (p.mirrorKind == 1) ? -Mathf.Abs(p.radius) : Mathf.Abs(p.radius);

                    // Aperture is floored at 0.01, the same floor SetAperture applies.
                    model.aperture = Mathf.Max(0.01f, p.aperture);
                    model.focalFromRadius = p.focalFromRadius;
                    model.focalOverride = p.focalOverride;
                }

                // Ray settings
                if (rayMode != null)
                {
                    // These limits match the individual ray setters, so a preset cannot store a
                    // value the sliders and fields could not.
                    rayMode.rayCount = Mathf.Clamp(p.rayCount, 1, 31);
                    rayMode.raySpacing = Mathf.Max(0.001f, p.raySpacing);
                    rayMode.incomingAngleDeg = Mathf.Clamp(p.incomingAngleDeg, -45f, 45f);

                    rayMode.autoCenterBundleToPole = p.autoCenterBundleToPole;
                    rayMode.bundleYOffset = p.bundleYOffset;

                    rayMode.rayStartDistance = Mathf.Max(0.10f, p.rayStartDistance);
                    rayMode.rayDrawLength = Mathf.Max(0.10f, p.rayDrawLength);

                    rayMode.showVirtualExtensions = p.showVirtual;
                    rayMode.virtualLength = Mathf.Max(0.10f, p.virtualLength);

                    rayMode.showSpecialRays = p.showSpecialRays;
                    rayMode.specialRayHeight = Mathf.Max(0.05f, p.specialRayHeight);

                    // Every preset switches animation on for both controllers and copies the same
                    // speed into each.
                    rayMode.enableRayAnimation = true;
                    rayMode.raySpeed = Mathf.Max(0.10f, p.raySpeed);
                    rayMode.loopAnimation = p.loopAnimation;
                    rayMode.revealVirtualAfterHit = p.revealVirtualAfterHit;
                }

                // Object settings
                if (objectMode != null)
                {
                    // The object floors match SetObjectDistanceU, SetObjectHeightH and
                    // SetObjectRayLength.
                    objectMode.objectDistanceU = Mathf.Max(0.05f, p.objectDistanceU);
                    objectMode.objectHeightH = Mathf.Max(0.05f, p.objectHeightH);

                    objectMode.showConstructionRays = p.showConstructionRays;
                    objectMode.showMeasurements = p.showMeasurements;

                    objectMode.rayDrawLength = Mathf.Max(0.10f, p.objectRayLength);

                    objectMode.enableRayAnimation = true;
                    objectMode.raySpeed = Mathf.Max(0.10f, p.raySpeed);
                    objectMode.loopAnimation = p.loopAnimation;
                    objectMode.revealVirtualAfterHit = p.revealVirtualAfterHit;
                }

                if (mirrorRenderer != null)
                {
                    mirrorRenderer.showArrowheads = p.showArrowheads;
                }
            }
            finally
            {
                // The flag must be cleared before RefreshAllUI below, because RefreshAllUI returns
                // without doing anything while it is set.
                _suppressEvents = false;
            }

            if (presetDropdown != null)
                presetDropdown.RefreshShownValue();

            // Pushes the new values into every control and updates the mode panels.
            RefreshAllUI(immediate: true);
        }

        // ----------------------------
        // Mode switching
        // ----------------------------
        public void SetModeRay(bool on)
        {
            // Events arriving while a preset, reset or refresh is writing values are ignored.
            if (_suppressEvents) return;
            // With enforceSingleMode, turning ray mode off by itself is refused, so at least one
            // mode stays on. The unchecked toggle is put back on the next RefreshAllUI through
            // UpdateModePanels.
            if (!on && enforceSingleMode) return;

            if (rayMode != null) rayMode.enabledRayMode = on;

            if (enforceSingleMode && objectMode != null)
                objectMode.enabledObjectMode = !on;

            // Shows and hides the panels right away instead of waiting for the next timed refresh.
            UpdateModePanels();
        }

        /// <summary>
        /// Mirror image of SetModeRay with the roles of the two controllers swapped.
        /// </summary>
        public void SetModeObject(bool on)
        {
            if (_suppressEvents) return;
            if (!on && enforceSingleMode) return;

            if (objectMode != null) objectMode.enabledObjectMode = on;

            if (enforceSingleMode && rayMode != null)
                rayMode.enabledRayMode = !on;

            UpdateModePanels();
        }

        /// <summary>
        /// Derives panel and toggle visibility solely from the controllers' enabled flags, so both
        /// modes may show at once when enforceSingleMode is off.
        /// </summary>
        private void UpdateModePanels()
        {
            bool rayOn = (rayMode != null && rayMode.enabledRayMode);
            bool objOn = (objectMode != null && objectMode.enabledObjectMode);

            // sync toggles without feedback loops
            if (rayModeToggle != null && rayMode != null)
                rayModeToggle.SetIsOnWithoutNotify(rayMode.enabledRayMode);

            if (objectModeToggle != null && objectMode != null)
                objectModeToggle.SetIsOnWithoutNotify(objectMode.enabledObjectMode);

            // A missing controller counts as off, so its panel is hidden.
            if (rayModeUIRoot != null) rayModeUIRoot.SetActive(rayOn);
            if (objectModeUIRoot != null) objectModeUIRoot.SetActive(objOn);

            // The sprite picker is only relevant to object mode and is hidden with it.
            if (objectSpriteDropdown != null)
                objectSpriteDropdown.gameObject.SetActive(objOn);
        }

        // ----------------------------
        // Mirror type sync
        // ----------------------------
        public void SetMirrorKindIndex(int idx)
        {
            // Converts a kind index into surface type plus radius sign, then mirrors the result
            // into both dropdowns without firing their listeners. It does not check
            // _suppressEvents, so ApplyPresetIndex can call it during a bulk write.
            if (model == null) return;

            // Indices outside 0 to 2 clamp, so -1 becomes concave and 5 becomes plane.
            idx = Mathf.Clamp(idx, 0, 2);

            if (idx == 2)
            {
                model.surfaceType = MirrorModel.SurfaceType.Plane;
                // A spherical radius such as 3 is replaced by 1e7; a radius already at or above
                // 1e6 in magnitude, such as 2e6, is kept.
                if (Mathf.Abs(model.radius) < 1e6f) model.radius = 1e7f;
            }
            else
            {
                model.surfaceType = MirrorModel.SurfaceType.Spherical;
                // The magnitude floor keeps the sign meaningful. A radius of 0 becomes 0.0001 for
                // concave and -0.0001 for convex, so the kind can still be read back from the
                // sign.
                // A plane-sized radius falls back to the default preset radius.
                float mag = Mathf.Abs(model.radius) >= 1e6f ? Mathf.Abs(new Preset().radius) : Mathf.Max(0.0001f, Mathf.Abs(model.radius));
                // Examples: radius 2.5 with index 1 gives -2.5; radius 1e7 with index 0 gives the
                // Preset default magnitude 4; radius -3 with index 0 gives 3.
                model.radius = (idx == 0) ? mag : -mag;
            }

            // Without-notify updates keep this sync from re-invoking SetMirrorKindIndex or
            // SetSurfaceDropdownIndex.
            if (mirrorTypeDropdown != null)
                mirrorTypeDropdown.SetValueWithoutNotify(idx);

            if (surfaceDropdown != null)
            {
                // A three-option surface dropdown uses the same index as the kind dropdown; a
                // two-option one shows the surface type cast to an int.
                if (surfaceDropdown.options != null && surfaceDropdown.options.Count >= 3)
                    surfaceDropdown.SetValueWithoutNotify(idx);
                else
                    surfaceDropdown.SetValueWithoutNotify((int)model.surfaceType);
            }
        }

        /// <summary>
        /// Handles the surface dropdown. A three-option list delegates to SetMirrorKindIndex. A
        /// two-option list changes only the surface type, keeping the radius sign and so the
        /// concave or convex choice.
        /// </summary>
        public void SetSurfaceDropdownIndex(int idx)
        {
            if (model == null) return;

            // With no dropdown or no options list it falls back to the two-option behaviour.
            int optionsCount = (surfaceDropdown != null && surfaceDropdown.options != null) ? surfaceDropdown.options.Count : 2;
            if (optionsCount >= 3)
            {
                SetMirrorKindIndex(idx);
                return;
            }

            // Indices above 1 are treated as 1 before the cast to the enum.
            idx = Mathf.Clamp(idx, 0, 1);
            model.surfaceType = (MirrorModel.SurfaceType)idx;
            // Switching to plane with radius 4 sets 1e7. Switching back from plane with radius
            // -1e7 restores the default magnitude with the kept sign, giving -4.
            if (model.surfaceType == MirrorModel.SurfaceType.Plane && Mathf.Abs(model.radius) < 1e6f)
                model.radius = 1e7f;
            else if (model.surfaceType != MirrorModel.SurfaceType.Plane && Mathf.Abs(model.radius) >= 1e6f)
                model.radius = Mathf.Sign(model.radius) * new Preset().radius;
        }

        // ----------------------------
        // Mirror handlers
        // ----------------------------
        public void SetRadius(float r)
        {
            // Near-zero radii on a spherical mirror are pushed to ±0.0001 so the sign, and
            // therefore concave or convex, is kept. For example, 0.00005 becomes 0.0001, -0.00003
            // becomes -0.0001, and exactly 0 becomes 0.0001, which reads as concave.
            if (model == null) return;
            if (!model.IsPlane && Mathf.Abs(r) < 0.0001f) r = (r >= 0f) ? 0.0001f : -0.0001f;
            model.radius = r;
        }
        /// <summary>
        /// Aperture never drops below 0.01. The focal override has no floor here; the slider's 0.1
        /// minimum limits only slider input, not typed values.
        /// </summary>
        public void SetAperture(float a) { if (model != null) model.aperture = Mathf.Max(0.01f, a); }
        public void SetFocalFromRadius(bool on) { if (model != null) model.focalFromRadius = on; }
        public void SetFocalOverride(float f) { if (model != null) model.focalOverride = f; }

        // ----------------------------
        // Ray handlers
        // ----------------------------
        public void SetRayCount(int v) { if (rayMode != null) rayMode.rayCount = Mathf.Clamp(v, 1, 31); }
        /// <summary>
        /// These floors and clamps match ApplyPresetIndex, so preset values and UI input reach the
        /// ray controller under the same limits. The bundle Y offset is left unbounded.
        /// </summary>
        public void SetRaySpacing(float v) { if (rayMode != null) rayMode.raySpacing = Mathf.Max(0.001f, v); }
        public void SetIncomingAngleDeg(float v) { if (rayMode != null) rayMode.incomingAngleDeg = Mathf.Clamp(v, -45f, 45f); }
        public void SetAutoCenterBundle(bool on) { if (rayMode != null) rayMode.autoCenterBundleToPole = on; }

        public void SetBundleYOffset(float v) { if (rayMode != null) rayMode.bundleYOffset = v; }

        public void SetRayStartDistance(float v) { if (rayMode != null) rayMode.rayStartDistance = Mathf.Max(0.10f, v); }
        public void SetRayDrawLength(float v) { if (rayMode != null) rayMode.rayDrawLength = Mathf.Max(0.10f, v); }

        public void SetShowVirtual(bool on) { if (rayMode != null) rayMode.showVirtualExtensions = on; }
        public void SetVirtualLength(float v) { if (rayMode != null) rayMode.virtualLength = Mathf.Max(0.10f, v); }

        public void SetShowSpecialRays(bool on) { if (rayMode != null) rayMode.showSpecialRays = on; }
        public void SetSpecialRayHeight(float v) { if (rayMode != null) rayMode.specialRayHeight = Mathf.Max(0.05f, v); }

        // ----------------------------
        // Object handlers
        // ----------------------------
        public void SetObjectDistanceU(float v) { if (objectMode != null) objectMode.objectDistanceU = Mathf.Max(0.05f, v); }
        /// <summary>
        /// Object distance and height are floored at 0.05, so a typed 0 or negative value becomes
        /// 0.05.
        /// </summary>
        public void SetObjectHeightH(float v) { if (objectMode != null) objectMode.objectHeightH = Mathf.Max(0.05f, v); }

        public void SetShowConstructionRays(bool on) { if (objectMode != null) objectMode.showConstructionRays = on; }
        public void SetShowMeasurements(bool on) { if (objectMode != null) objectMode.showMeasurements = on; }

        public void SetObjectRayLength(float v) { if (objectMode != null) objectMode.rayDrawLength = Mathf.Max(0.10f, v); }

        // ----------------------------
        // Sprites
        // ----------------------------
        public void SetUseSprites(bool on)
        {
            // Turning sprites on re-applies the sprite currently selected in the dropdown, or
            // index 0 when there is no dropdown. Turning them off changes only the flag.
            if (objectMode == null) return;
            objectMode.useSprites = on;

            if (on)
            {
                int idx = (objectSpriteDropdown != null) ? objectSpriteDropdown.value : 0;
                SetObjectSpriteIndex(idx);
            }
        }

        public void SetObjectSpriteIndex(int idx)
        {
            // Applies a sprite chosen from the dropdown and also re-syncs the dropdown, since
            // SetUseSprites can call it with a stale index.
            if (objectMode == null) return;
            // With no configured sprites nothing changes, not even useSprites.
            if (objectSpriteOptions == null || objectSpriteOptions.Length == 0) return;

            // Out-of-range indices clamp; for example, index 7 with three sprites selects slot 2.
            idx = Mathf.Clamp(idx, 0, objectSpriteOptions.Length - 1);
            var s = objectSpriteOptions[idx];

            // Choosing a sprite can switch sprite rendering on, so the selection becomes visible
            // without also ticking the toggle.
            if (autoEnableSpritesOnSelection)
                objectMode.useSprites = true;

            objectMode.SetSelectedObjectSprite(s);

            if (objectSpriteDropdown != null)
            {
                // Without notify, so updating the dropdown does not call this method again through
                // its listener.
                objectSpriteDropdown.SetValueWithoutNotify(idx);
                objectSpriteDropdown.RefreshShownValue();
            }
        }

        // ----------------------------
        // Display handlers
        // ----------------------------
        public void SetShowLabels(bool on) { if (mirrorRenderer != null) mirrorRenderer.showLabels = on; }
        public void SetShowAxis(bool on) { if (mirrorRenderer != null) mirrorRenderer.showPrincipalAxis = on; }
        public void SetShowMirrorArc(bool on) { if (mirrorRenderer != null) mirrorRenderer.showMirrorArc = on; }

        /// <summary>
        /// Widths, dash length, dash gap and label size are floored, so typed values of 0 or below
        /// cannot collapse lines or labels. Typed label sizes may go down to 0.05, below the
        /// slider's 0.1 minimum.
        /// </summary>
        public void SetRayWidth(float v) { if (mirrorRenderer != null) mirrorRenderer.rayWidth = Mathf.Max(0.001f, v); }
        public void SetAxisWidth(float v) { if (mirrorRenderer != null) mirrorRenderer.axisWidth = Mathf.Max(0.001f, v); }
        public void SetDashLength(float v) { if (mirrorRenderer != null) mirrorRenderer.dashLength = Mathf.Max(0.01f, v); }
        public void SetDashGap(float v) { if (mirrorRenderer != null) mirrorRenderer.dashGap = Mathf.Max(0.01f, v); }
        public void SetLabelSize(float v) { if (mirrorRenderer != null) mirrorRenderer.labelSize = Mathf.Max(0.05f, v); }

        /// <summary>
        /// Replaces all six renderer colours with one of four fixed sets chosen by index.
        /// </summary>
        public void SetPaletteIndex(int idx)
        {
            if (mirrorRenderer == null) return;

            // Negative indices clamp to palette 0 and anything above 3 to palette 3.
            idx = Mathf.Clamp(idx, 0, 3);

            switch (idx)
            {
                case 0:
                    mirrorRenderer.mirrorColor = new Color(1f, 1f, 0.2f, 1f);
                    mirrorRenderer.axisColor = new Color(1f, 1f, 1f, 0.5f);
                    mirrorRenderer.rayRealColor = new Color(1f, 0.2f, 0.2f, 1f);
                    mirrorRenderer.rayVirtualColor = new Color(0.3f, 0.6f, 1f, 1f);
                    mirrorRenderer.rayConstructionColor = new Color(1f, 0.55f, 0.15f, 1f);
                    mirrorRenderer.measureColor = new Color(1f, 1f, 1f, 0.7f);
                    break;

                case 1:
                    mirrorRenderer.mirrorColor = new Color(1f, 0.92f, 0.10f, 1f);
                    mirrorRenderer.axisColor = new Color(1f, 1f, 1f, 0.75f);
                    mirrorRenderer.rayRealColor = new Color(1f, 0.25f, 0.25f, 1f);
                    mirrorRenderer.rayVirtualColor = new Color(0.2f, 0.75f, 1f, 1f);
                    mirrorRenderer.rayConstructionColor = new Color(1f, 0.65f, 0.05f, 1f);
                    mirrorRenderer.measureColor = new Color(1f, 1f, 1f, 0.85f);
                    break;

                case 2:
                    mirrorRenderer.mirrorColor = new Color(0.95f, 0.9f, 0.5f, 1f);
                    mirrorRenderer.axisColor = new Color(0.85f, 0.9f, 0.95f, 0.45f);
                    mirrorRenderer.rayRealColor = new Color(0.95f, 0.4f, 0.45f, 1f);
                    mirrorRenderer.rayVirtualColor = new Color(0.45f, 0.7f, 1f, 1f);
                    mirrorRenderer.rayConstructionColor = new Color(1f, 0.7f, 0.25f, 1f);
                    mirrorRenderer.measureColor = new Color(0.9f, 0.95f, 1f, 0.6f);
                    break;

                // Palette 3 uses equal red, green and blue components throughout, so every element
                // is drawn in white or grey and told apart only by brightness and alpha.
                case 3:
                    mirrorRenderer.mirrorColor = new Color(0.95f, 0.95f, 0.95f, 1f);
                    mirrorRenderer.axisColor = new Color(0.95f, 0.95f, 0.95f, 0.35f);
                    mirrorRenderer.rayRealColor = new Color(0.95f, 0.95f, 0.95f, 1f);
                    mirrorRenderer.rayVirtualColor = new Color(0.7f, 0.7f, 0.7f, 1f);
                    mirrorRenderer.rayConstructionColor = new Color(0.85f, 0.85f, 0.85f, 1f);
                    mirrorRenderer.measureColor = new Color(0.95f, 0.95f, 0.95f, 0.35f);
                    break;
            }
        }

        // ----------------------------
        // Arrowheads
        // ----------------------------
        public void SetShowArrowheads(bool on) { if (mirrorRenderer != null) mirrorRenderer.showArrowheads = on; }
        public void SetArrowheadsOnVirtual(bool on) { if (mirrorRenderer != null) mirrorRenderer.showArrowheadsOnVirtual = on; }
        public void SetArrowheadsOnConstruction(bool on) { if (mirrorRenderer != null) mirrorRenderer.showArrowheadsOnConstruction = on; }

        /// <summary>
        /// Arrow length is floored at 0.01. Typed arrow angles are clamped to 10 to 70 degrees.
        /// </summary>
        public void SetArrowLength(float v) { if (mirrorRenderer != null) mirrorRenderer.arrowLength = Mathf.Max(0.01f, v); }
        public void SetArrowAngle(float v) { if (mirrorRenderer != null) mirrorRenderer.arrowAngleDeg = Mathf.Clamp(v, 10f, 70f); }

        // ----------------------------
        // Animation
        // ----------------------------
        public void PlayAnimationForActiveMode()
        {
            // Stopping first means Play on an already running animation starts over rather than
            // being ignored.
            StopAnimationForActiveMode();

            // When both modes are enabled, which is possible only without enforceSingleMode, both
            // animations start.
            if (rayMode != null && rayMode.enabledRayMode) rayMode.PlayAnimation();
            if (objectMode != null && objectMode.enabledObjectMode) objectMode.PlayAnimation();
        }

        /// <summary>
        /// Only enabled modes are stopped, so an animation left in a disabled controller is not
        /// touched here.
        /// </summary>
        public void StopAnimationForActiveMode()
        {
            if (rayMode != null && rayMode.enabledRayMode) rayMode.StopAnimation(showFullRays: true);
            if (objectMode != null && objectMode.enabledObjectMode) objectMode.StopAnimation(showFullRays: true);
        }

        /// <summary>
        /// Writes both controllers whatever mode is active, floored at 0.1, so switching modes
        /// keeps the same speed.
        /// </summary>
        public void SetAnimationSpeed(float v)
        {
            v = Mathf.Max(0.10f, v);
            if (rayMode != null) rayMode.raySpeed = v;
            if (objectMode != null) objectMode.raySpeed = v;
        }

        /// <summary>
        /// Reads the active mode first; with neither enabled it falls back to whichever controller
        /// exists. The result is floored at 0.1 to match the setter.
        /// </summary>
        public float GetAnimationSpeed()
        {
            if (rayMode != null && rayMode.enabledRayMode) return Mathf.Max(0.10f, rayMode.raySpeed);
            if (objectMode != null && objectMode.enabledObjectMode) return Mathf.Max(0.10f, objectMode.raySpeed);
            if (rayMode != null) return Mathf.Max(0.10f, rayMode.raySpeed);
            if (objectMode != null) return Mathf.Max(0.10f, objectMode.raySpeed);
            // Used only when neither controller exists, matching the Preset default speed.
            return 6f;
        }

        /// <summary>
        /// Loop and reveal settings are written to both controllers, like the speed, so the mode
        /// toggles share one state.
        /// </summary>
        public void SetLoopAnimation(bool on)
        {
            if (rayMode != null) rayMode.loopAnimation = on;
            if (objectMode != null) objectMode.loopAnimation = on;
        }

        public void SetRevealVirtualAfterHit(bool on)
        {
            if (rayMode != null) rayMode.revealVirtualAfterHit = on;
            if (objectMode != null) objectMode.revealVirtualAfterHit = on;
        }

        // ----------------------------
        // Reset
        // ----------------------------
        public void CaptureSnapshot()
        {
            // All four components are required; if any is missing, the method returns and
            // _hasSnapshot stays false.
            if (model == null || rayMode == null || objectMode == null || mirrorRenderer == null) return;

            // The sprite index is read from the dropdown, because the object controller is only
            // ever given a Sprite, never an index.
            _snapshot = new Snapshot
            {
                surfaceType = model.surfaceType,
                radius = model.radius,
                aperture = model.aperture,
                focalFromRadius = model.focalFromRadius,
                focalOverride = model.focalOverride,

                rayEnabled = rayMode.enabledRayMode,
                rayCount = rayMode.rayCount,
                raySpacing = rayMode.raySpacing,
                incomingAngleDeg = rayMode.incomingAngleDeg,
                rayStartDistance = rayMode.rayStartDistance,
                rayDrawLength = rayMode.rayDrawLength,
                autoCenterBundleToPole = rayMode.autoCenterBundleToPole,
                bundleYOffset = rayMode.bundleYOffset,
                showVirtual = rayMode.showVirtualExtensions,
                virtualLength = rayMode.virtualLength,
                showSpecial = rayMode.showSpecialRays,
                specialHeight = rayMode.specialRayHeight,
                rayAnimEnabled = rayMode.enableRayAnimation,
                raySpeed = rayMode.raySpeed,
                rayLoop = rayMode.loopAnimation,
                rayRevealVirtualAfterHit = rayMode.revealVirtualAfterHit,

                objEnabled = objectMode.enabledObjectMode,
                objectU = objectMode.objectDistanceU,
                objectH = objectMode.objectHeightH,
                showConstruction = objectMode.showConstructionRays,
                showMeasurements = objectMode.showMeasurements,
                objRayLen = objectMode.rayDrawLength,
                objAnimEnabled = objectMode.enableRayAnimation,
                objRaySpeed = objectMode.raySpeed,
                objLoop = objectMode.loopAnimation,
                objRevealVirtualAfterHit = objectMode.revealVirtualAfterHit,

                useSprites = objectMode.useSprites,
                spriteIndex = (objectSpriteDropdown != null) ? objectSpriteDropdown.value : 0,

                showLabels = mirrorRenderer.showLabels,
                showAxis = mirrorRenderer.showPrincipalAxis,
                showMirrorArc = mirrorRenderer.showMirrorArc,
                rayWidth = mirrorRenderer.rayWidth,
                axisWidth = mirrorRenderer.axisWidth,
                dashLen = mirrorRenderer.dashLength,
                dashGap = mirrorRenderer.dashGap,
                labelSize = mirrorRenderer.labelSize,

                showArrowheads = mirrorRenderer.showArrowheads,
                arrowOnVirtual = mirrorRenderer.showArrowheadsOnVirtual,
                arrowOnConstruction = mirrorRenderer.showArrowheadsOnConstruction,
                arrowLength = mirrorRenderer.arrowLength,
                arrowAngleDeg = mirrorRenderer.arrowAngleDeg
            };

            _hasSnapshot = true;
        }

        /// <summary>
        /// Restores the captured state, stops animations and re-syncs the sprite dropdown and
        /// panels. It does nothing until CaptureSnapshot has succeeded once.
        /// </summary>
        public void ResetSimulation()
        {
            if (!_hasSnapshot) return;

            // Animations are stopped before the guard is raised and while the old mode flags still
            // hold, so the controllers that were running are the ones stopped.
            StopAnimationForActiveMode();
            _suppressEvents = true;

            try
            {
                if (model != null)
                {
                    model.surfaceType = _snapshot.surfaceType;
                    model.radius = _snapshot.radius;
                    model.aperture = _snapshot.aperture;
                    model.focalFromRadius = _snapshot.focalFromRadius;
                    model.focalOverride = _snapshot.focalOverride;
                }

                if (rayMode != null)
                {
                    rayMode.enabledRayMode = _snapshot.rayEnabled;
                    rayMode.rayCount = _snapshot.rayCount;
                    rayMode.raySpacing = _snapshot.raySpacing;
                    rayMode.incomingAngleDeg = _snapshot.incomingAngleDeg;
                    rayMode.rayStartDistance = _snapshot.rayStartDistance;
                    rayMode.rayDrawLength = _snapshot.rayDrawLength;

                    rayMode.autoCenterBundleToPole = _snapshot.autoCenterBundleToPole;
                    rayMode.bundleYOffset = _snapshot.bundleYOffset;

                    rayMode.showVirtualExtensions = _snapshot.showVirtual;
                    rayMode.virtualLength = _snapshot.virtualLength;

                    rayMode.showSpecialRays = _snapshot.showSpecial;
                    rayMode.specialRayHeight = _snapshot.specialHeight;

                    rayMode.enableRayAnimation = _snapshot.rayAnimEnabled;
                    rayMode.raySpeed = _snapshot.raySpeed;
                    rayMode.loopAnimation = _snapshot.rayLoop;
                    rayMode.revealVirtualAfterHit = _snapshot.rayRevealVirtualAfterHit;
                }

                if (objectMode != null)
                {
                    objectMode.enabledObjectMode = _snapshot.objEnabled;
                    objectMode.objectDistanceU = _snapshot.objectU;
                    objectMode.objectHeightH = _snapshot.objectH;

                    objectMode.showConstructionRays = _snapshot.showConstruction;
                    objectMode.showMeasurements = _snapshot.showMeasurements;

                    objectMode.rayDrawLength = _snapshot.objRayLen;

                    objectMode.enableRayAnimation = _snapshot.objAnimEnabled;
                    objectMode.raySpeed = _snapshot.objRaySpeed;
                    objectMode.loopAnimation = _snapshot.objLoop;
                    objectMode.revealVirtualAfterHit = _snapshot.objRevealVirtualAfterHit;

                    // The sprite flag is restored here, but the sprite itself is re-sent below
                    // only when the flag is on.
                    objectMode.useSprites = _snapshot.useSprites;
                }

                if (mirrorRenderer != null)
                {
                    mirrorRenderer.showLabels = _snapshot.showLabels;
                    mirrorRenderer.showPrincipalAxis = _snapshot.showAxis;
                    mirrorRenderer.showMirrorArc = _snapshot.showMirrorArc;
                    mirrorRenderer.rayWidth = _snapshot.rayWidth;
                    mirrorRenderer.axisWidth = _snapshot.axisWidth;
                    mirrorRenderer.dashLength = _snapshot.dashLen;
                    mirrorRenderer.dashGap = _snapshot.dashGap;
                    mirrorRenderer.labelSize = _snapshot.labelSize;

                    mirrorRenderer.showArrowheads = _snapshot.showArrowheads;
                    mirrorRenderer.showArrowheadsOnVirtual = _snapshot.arrowOnVirtual;
                    mirrorRenderer.showArrowheadsOnConstruction = _snapshot.arrowOnConstruction;
                    mirrorRenderer.arrowLength = _snapshot.arrowLength;
                    mirrorRenderer.arrowAngleDeg = _snapshot.arrowAngleDeg;
                }

                // The dropdown value is restored without notify, so it cannot switch sprites on
                // through autoEnableSpritesOnSelection. The stored index is clamped in case the
                // sprite list has since shrunk.
                if (objectSpriteDropdown != null && objectSpriteOptions != null && objectSpriteOptions.Length > 0)
                {
                    int idx = Mathf.Clamp(_snapshot.spriteIndex, 0, objectSpriteOptions.Length - 1);
                    objectSpriteDropdown.SetValueWithoutNotify(idx);
                    objectSpriteDropdown.RefreshShownValue();

                    if (objectMode != null && objectMode.useSprites)
                        objectMode.SetSelectedObjectSprite(objectSpriteOptions[idx]);
                }

                // Called directly because RefreshAllUI would not call it while the guard is up,
                // and panels must match the restored mode flags.
                UpdateModePanels();
            }
            finally
            {
                _suppressEvents = false;
            }

            // Runs after the guard is cleared, for the same reason as in ApplyPresetIndex.
            RefreshAllUI(immediate: true);
        }

        // ----------------------------
        // UI Refresh
        // ----------------------------
        public void RefreshAllUI(bool immediate)
        {
            // Returns while another bulk write owns the flag, and raises it itself, so the
            // without-notify writes and any listener that still fires cannot push the displayed
            // values back into the components.
            if (_suppressEvents) return;
            _suppressEvents = true;

            try
            {
                // Panels are updated first so controls inside reactivated panels receive values in
                // the same pass.
                UpdateModePanels();
                RefreshMirrorUI();
                RefreshRayUI();
                RefreshObjectUI();
                RefreshDisplayUI();
                RefreshAnimationUI();
                RefreshReadouts();
            }
            finally
            {
                _suppressEvents = false;
            }
        }

        /// <summary>
        /// Copies the model into the mirror controls. The kind index is derived the same way
        /// everywhere: a plane gives 2, radius 0 or above gives 0, and a negative radius gives 1.
        /// </summary>
        private void RefreshMirrorUI()
        {
            if (model == null) return;

            if (mirrorTypeDropdown != null)
            {
                // For example, radius -3 on a spherical mirror shows Convex (1), and radius 0.0001
                // shows Concave (0).
                int idx = model.IsPlane ? 2 : (model.radius >= 0f ? 0 : 1);
                mirrorTypeDropdown.SetValueWithoutNotify(idx);
                mirrorTypeDropdown.RefreshShownValue();
            }

            if (surfaceDropdown != null)
            {
                int optionsCount = (surfaceDropdown.options != null) ? surfaceDropdown.options.Count : 2;
                // Same option-count rule as SetSurfaceDropdownIndex, so the displayed index always
                // matches how the dropdown's events are read.
                if (optionsCount >= 3)
                {
                    int idx = model.IsPlane ? 2 : (model.radius >= 0f ? 0 : 1);
                    surfaceDropdown.SetValueWithoutNotify(idx);
                }
                else
                {
                    surfaceDropdown.SetValueWithoutNotify((int)model.surfaceType);
                }
                surfaceDropdown.RefreshShownValue();
            }

            // Unity sliders clamp to their range, so a plane's 1e7 radius puts the radius slider
            // at 10 while the field still shows 10000000.
            SetUI(radiusSlider, radiusInput, model.radius, "0.###");
            SetUI(apertureSlider, apertureInput, model.aperture, "0.###");

            if (focalFromRadiusToggle != null) focalFromRadiusToggle.SetIsOnWithoutNotify(model.focalFromRadius);

            // The override only matters for a spherical mirror whose focal length is not derived
            // from its radius; its controls still receive the value while hidden.
            bool showFocalOverride = (!model.focalFromRadius && !model.IsPlane);
            if (focalOverrideSlider != null) focalOverrideSlider.gameObject.SetActive(showFocalOverride);
            if (focalOverrideInput != null) focalOverrideInput.gameObject.SetActive(showFocalOverride);

            SetUI(focalOverrideSlider, focalOverrideInput, model.focalOverride, "0.###");
        }

        /// <summary>
        /// Copies the ray controller into its controls and shows the bundle offset, virtual length
        /// and special-ray height controls only while the feature each one adjusts is enabled.
        /// </summary>
        private void RefreshRayUI()
        {
            if (rayMode == null) return;

            // Format "0" shows the count as a whole number.
            SetUI(rayCountSlider, rayCountInput, rayMode.rayCount, "0");
            SetUI(raySpacingSlider, raySpacingInput, rayMode.raySpacing, "0.###");
            SetUI(incomingAngleSlider, incomingAngleInput, rayMode.incomingAngleDeg, "0.0");

            if (autoCenterBundleToggle != null) autoCenterBundleToggle.SetIsOnWithoutNotify(rayMode.autoCenterBundleToPole);

            bool showBundleY = (!rayMode.autoCenterBundleToPole);
            if (bundleYOffsetSlider != null) bundleYOffsetSlider.gameObject.SetActive(showBundleY);
            if (bundleYOffsetInput != null) bundleYOffsetInput.gameObject.SetActive(showBundleY);

            SetUI(bundleYOffsetSlider, bundleYOffsetInput, rayMode.bundleYOffset, "0.###");

            SetUI(rayStartDistanceSlider, rayStartDistanceInput, rayMode.rayStartDistance, "0.###");
            SetUI(rayDrawLengthSlider, rayDrawLengthInput, rayMode.rayDrawLength, "0.###");

            if (showVirtualToggle != null) showVirtualToggle.SetIsOnWithoutNotify(rayMode.showVirtualExtensions);
            bool showVL = rayMode.showVirtualExtensions;
            if (virtualLengthSlider != null) virtualLengthSlider.gameObject.SetActive(showVL);
            if (virtualLengthInput != null) virtualLengthInput.gameObject.SetActive(showVL);

            SetUI(virtualLengthSlider, virtualLengthInput, rayMode.virtualLength, "0.###");

            if (showSpecialRaysToggle != null) showSpecialRaysToggle.SetIsOnWithoutNotify(rayMode.showSpecialRays);
            bool showSH = rayMode.showSpecialRays;
            if (specialRayHeightSlider != null) specialRayHeightSlider.gameObject.SetActive(showSH);
            if (specialRayHeightInput != null) specialRayHeightInput.gameObject.SetActive(showSH);

            SetUI(specialRayHeightSlider, specialRayHeightInput, rayMode.specialRayHeight, "0.###");
        }

        /// <summary>
        /// Copies object-controller values into the object controls. The sprite dropdown's value is
        /// left as the user set it, because the controller holds a sprite rather than an index.
        /// </summary>
        private void RefreshObjectUI()
        {
            if (objectMode == null) return;

            SetUI(objectDistanceSlider, objectDistanceInput, objectMode.objectDistanceU, "0.###");
            SetUI(objectHeightSlider, objectHeightInput, objectMode.objectHeightH, "0.###");

            if (showConstructionRaysToggle != null) showConstructionRaysToggle.SetIsOnWithoutNotify(objectMode.showConstructionRays);
            if (showMeasurementsToggle != null) showMeasurementsToggle.SetIsOnWithoutNotify(objectMode.showMeasurements);

            SetUI(objectRayLengthSlider, objectRayLengthInput, objectMode.rayDrawLength, "0.###");

            if (useSpritesToggle != null) useSpritesToggle.SetIsOnWithoutNotify(objectMode.useSprites);

            if (objectSpriteDropdown != null)
            {
                objectSpriteDropdown.RefreshShownValue();
            }
        }

        /// <summary>
        /// Copies all renderer display settings into the display and arrowhead controls; palette
        /// colours have no control to sync.
        /// </summary>
        private void RefreshDisplayUI()
        {
            if (mirrorRenderer == null) return;

            if (showLabelsToggle != null) showLabelsToggle.SetIsOnWithoutNotify(mirrorRenderer.showLabels);
            if (showPrincipalAxisToggle != null) showPrincipalAxisToggle.SetIsOnWithoutNotify(mirrorRenderer.showPrincipalAxis);
            if (showMirrorArcToggle != null) showMirrorArcToggle.SetIsOnWithoutNotify(mirrorRenderer.showMirrorArc);

            SetUI(rayWidthSlider, rayWidthInput, mirrorRenderer.rayWidth, "0.###");
            SetUI(axisWidthSlider, axisWidthInput, mirrorRenderer.axisWidth, "0.###");
            SetUI(dashLengthSlider, dashLengthInput, mirrorRenderer.dashLength, "0.###");
            SetUI(dashGapSlider, dashGapInput, mirrorRenderer.dashGap, "0.###");
            SetUI(labelSizeSlider, labelSizeInput, mirrorRenderer.labelSize, "0.###");

            if (showArrowheadsToggle != null) showArrowheadsToggle.SetIsOnWithoutNotify(mirrorRenderer.showArrowheads);
            if (arrowheadsOnVirtualToggle != null) arrowheadsOnVirtualToggle.SetIsOnWithoutNotify(mirrorRenderer.showArrowheadsOnVirtual);
            if (arrowheadsOnConstructionToggle != null) arrowheadsOnConstructionToggle.SetIsOnWithoutNotify(mirrorRenderer.showArrowheadsOnConstruction);

            SetUI(arrowLengthSlider, arrowLengthInput, mirrorRenderer.arrowLength, "0.###");
            SetUI(arrowAngleSlider, arrowAngleInput, mirrorRenderer.arrowAngleDeg, "0.###");
        }

        /// <summary>
        /// Shows the shared animation settings. Speed comes from GetAnimationSpeed, and loop and
        /// reveal come from the active mode, preferring ray mode when both are on.
        /// </summary>
        private void RefreshAnimationUI()
        {
            float sp = GetAnimationSpeed();
            SetUI(animationSpeedSlider, animationSpeedInput, sp, "0.###");

            // With neither mode enabled, the toggles show the Preset defaults: no loop, reveal on.
            bool loop = false;
            bool reveal = true;

            if (rayMode != null && rayMode.enabledRayMode)
            {
                loop = rayMode.loopAnimation;
                reveal = rayMode.revealVirtualAfterHit;
            }
            else if (objectMode != null && objectMode.enabledObjectMode)
            {
                loop = objectMode.loopAnimation;
                reveal = objectMode.revealVirtualAfterHit;
            }

            if (loopAnimationToggle != null) loopAnimationToggle.SetIsOnWithoutNotify(loop);
            if (revealVirtualAfterHitToggle != null) revealVirtualAfterHitToggle.SetIsOnWithoutNotify(reveal);
        }

        private void RefreshReadouts()
        {
            if (mirrorReadoutText != null)
                mirrorReadoutText.text = BuildMirrorReadout();

            if (objectReadoutText != null)
                objectReadoutText.text = BuildObjectReadout();
        }

        /// <summary>
        /// Builds the single-line mirror summary, using the same radius-sign rule as the kind
        /// dropdown and the model's own FocalLength.
        /// </summary>
        private string BuildMirrorReadout()
        {
            if (model == null) return "";
            if (model.IsPlane)
                return $"Plane Mirror   |   Aperture = {model.aperture:0.###} m";

            string type = (model.radius >= 0f) ? "Concave Mirror" : "Convex Mirror";
            return $"{type}   |   R = {model.radius:0.###} m   |   f = {model.FocalLength:0.###} m   |   Aperture = {model.aperture:0.###} m";
        }

        /// <summary>
        /// Builds the object summary from the image distance v and magnification m = -v / u.
        /// Positive v reads as a real image and negative m as inverted. Magnitudes within 0.95 to
        /// 1.05 count as the same size.
        /// </summary>
        private string BuildObjectReadout()
        {
            if (model == null || objectMode == null) return "";

            // The distance is floored at 0.0001 so the division below never divides by zero.
            float u = Mathf.Max(0.0001f, objectMode.objectDistanceU);
            // When the model cannot compute an image distance, only u is shown.
            if (!model.TryComputeImageDistance(u, out float v))
                return $"u = {u:0.###} m   |   (invalid)";

            if (float.IsPositiveInfinity(v))
                return $"u = {u:0.###} m   |   v = ∞   |   Image at infinity";

            // Example: u = 3 and v = 6 give m = -2, which reads "Real Image, Inverted, Enlarged".
            // u = 3 and v = -1.2 give m = 0.4, which reads "Virtual Image, Upright, Diminished".
            float m = -v / u;

            string real = (v > 0f) ? "Real Image" : "Virtual Image";
            string inv = (m < 0f) ? "Inverted" : "Upright";
            float am = Mathf.Abs(m);
            string size = (am > 1.05f) ? "Enlarged" : (am < 0.95f) ? "Diminished" : "Same size";

            return $"u = {u:0.###} m   |   v = {v:0.###} m   |   m = {m:0.###}x   |   {real}, {inv}, {size}";
        }

        // ----------------------------
        // UI bind helpers
        // ----------------------------
        private void BindFloat(Slider slider, TMP_InputField input, Action<float> set, Func<float> get, string fmt)
        {
            // Links a slider and an input field to one float setter. Slider moves call the setter
            // and echo the value into the field. A committed, parseable edit calls the setter and
            // moves the slider. An unparseable edit restores the field from the getter. Either
            // control may be null.
            if (slider != null)
            {
                slider.onValueChanged.AddListener(v =>
                {
                    if (_suppressEvents) return;
                    set?.Invoke(v);
                    // A field the user is typing in is left alone so the edit in progress is not
                    // overwritten.
                    if (input != null && !input.isFocused)
                        input.SetTextWithoutNotify(v.ToString(fmt));
                });
            }

            if (input != null)
            {
                input.onEndEdit.AddListener(s =>
                {
                    if (_suppressEvents) return;
                    // Parsed through TryParse below, which also accepts a comma as the decimal
                    // mark.
                    if (TryParse(s, out float v))
                    {
                        set?.Invoke(v);
                        // The field shows the parsed value as typed. Any clamp or floor the setter
                        // applies appears in the field on the next RefreshAllUI.
                        if (slider != null) slider.SetValueWithoutNotify(v);
                        input.SetTextWithoutNotify(v.ToString(fmt));
                    }
                    else
                    {
                        // Rejected text is replaced by the component's current value, or by 0 when
                        // no getter is given.
                        float cur = get != null ? get() : 0f;
                        input.SetTextWithoutNotify(cur.ToString(fmt));
                    }
                });
            }
        }

        /// <summary>
        /// Integer twin of BindFloat. The slider is forced to whole-number steps and slider values
        /// are rounded before calling the setter.
        /// </summary>
        private void BindInt(Slider slider, TMP_InputField input, Action<int> set, Func<int> get)
        {
            if (slider != null)
            {
                slider.wholeNumbers = true;
                slider.onValueChanged.AddListener(v =>
                {
                    if (_suppressEvents) return;
                    // Mathf.RoundToInt rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4;
                    // with wholeNumbers on, such values normally do not arrive.
                    int iv = Mathf.RoundToInt(v);
                    set?.Invoke(iv);
                    if (input != null && !input.isFocused)
                        input.SetTextWithoutNotify(iv.ToString());
                });
            }

            if (input != null)
            {
                input.onEndEdit.AddListener(s =>
                {
                    if (_suppressEvents) return;
                    // Decimal text such as "3.5" fails int parsing and falls back to the stored
                    // count.
                    if (int.TryParse(s, out int v))
                    {
                        set?.Invoke(v);
                        if (slider != null) slider.SetValueWithoutNotify(v);
                        // Echoes the parsed number. A setter clamp, such as 50 becoming 31 in
                        // SetRayCount, shows up on the next refresh.
                        input.SetTextWithoutNotify(v.ToString());
                    }
                    else
                    {
                        int cur = get != null ? get() : 0;
                        input.SetTextWithoutNotify(cur.ToString());
                    }
                });
            }
        }

        /// <summary>
        /// Writes one value into a slider and field pair without notifying listeners. A focused
        /// field is skipped so typing is not interrupted by the timed refresh.
        /// </summary>
        private void SetUI(Slider slider, TMP_InputField input, float value, string fmt)
        {
            if (slider != null) slider.SetValueWithoutNotify(value);
            if (input != null && !input.isFocused) input.SetTextWithoutNotify(value.ToString(fmt));
        }

        /// <summary>
        /// The first attempt uses the current culture. Only if it fails are commas replaced with
        /// dots and the text parsed again, so both decimal marks are accepted where the culture's
        /// own separator is the other one.
        /// </summary>
        private static bool TryParse(string s, out float v)
        {
            if (float.TryParse(s, out v)) return true;
            s = s.Replace(',', '.');
            return float.TryParse(s, out v);
        }

        /// <summary>
        /// Sets only the range; the current value is clamped by the slider itself, and step mode is
        /// left to BindInt.
        /// </summary>
        private void SetupSlider(Slider s, float min, float max)
        {
            if (s == null) return;
            s.minValue = min;
            s.maxValue = max;
        }
    }
}
