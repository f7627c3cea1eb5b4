using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using _SSC.Script.Chemistry.Module3;

namespace _TALTANOR.Script.Chemistry.Module3
{
    /// <summary>
    /// Module 3 (Chemistry) — Freezing Effect (Endothermic) Simulation.
    ///
    ///  - Jar = a small container poured from above into the beaker. The jar rests above the beaker,
    ///    tilts toward jarPourPoint to pour, then goes back to rest.
    ///  - Jar's own liquid mesh = shows the fill level; it shrinks after each pour.
    ///  - Pour Stream = a thin mesh stretched from the jar's spout down to the beaker's impact point
    ///    while pouring, with an optional splash VFX on impact.
    ///  - Spoon = a small rod that orbits around the beaker's central axis (keeps its height,
    ///    only its horizontal angle changes).
    ///  - Jar/Spoon motion is driven per frame by coroutines, so any Animator/Animation on those
    ///    transforms is disabled at Start() with a warning.
    ///  - Frost/Steam/Bubble intensity, temperature text, gram counter and the max-spoons lock
    ///    follow the selected reagent.
    /// </summary>
    public class FreezingBeakerController : MonoBehaviour
    {
        // -------------------- Inspector --------------------

        [Header("--- বিকার (3D) ---")]
        public Renderer beakerGlassRenderer;
        [Tooltip("বিকারের কেন্দ্র-অক্ষ বরাবর একটি পয়েন্ট (পানির উচ্চতায়) — রড এটাকে কেন্দ্র করে ঘোরে")]
        public Transform beakerCenterPoint;

        [Header("--- স্টির রড (সবসময় বিকারের ভেতরে থাকে) ---")]
        [Tooltip("রডের নিজস্ব Transform — শুরুতে তুমি নিজেই একে বিকারের ভেতরে বসিয়ে রাখবে (নিচের নোট দেখো)")]
        public Transform spoonTransform;
        [Tooltip("প্রতিবার পাউডার যোগ করলে কতক্ষণ ঘুরে নাড়া হবে (সেকেন্ড)")]
        public float stirDuration = 1.3f;
        [Tooltip("নাড়ানোর গতি (ডিগ্রি/সেকেন্ড)")]
        public float stirSpeedDegPerSec = 260f;
        [Tooltip("চালু থাকলে রড সবসময় তার ঘোরার দিকের দিকে মুখ করে থাকবে (বাস্তবসম্মত নাড়ার ভঙ্গি)")]
        public bool orientSpoonToTravelDirection = true;

        [Header("--- ছোট বয়াম (তরল ঢালে — জার) ---")]
        [Tooltip("বয়ামের নিজস্ব Transform — এটাই কাত হয় এবং সোজা হয়")]
        public Transform jarTransform;
        [Tooltip("বয়াম যেখানে বিশ্রামে/সোজা অবস্থায় থাকে")]
        public Transform jarRestPoint;
        [Tooltip("বয়াম কাত হয়ে ঢালার সময় যে পজিশন/রোটেশনে থাকবে")]
        public Transform jarPourPoint;
        [Tooltip("বয়ামের মুখ/ঠোঁট — এখান থেকেই তরলের ধারা শুরু হয় (বয়ামের CHILD হিসেবে রাখো, যাতে কাত হওয়ার সাথে সাথে এটাও নড়ে)")]
        public Transform jarSpoutPoint;
        [Tooltip("বিকারের ভেতরে তরল যেখানে গিয়ে পড়বে (স্প্ল্যাশ VFX-ও এখানেই হবে)")]
        public Transform pourImpactPoint;
        [Tooltip("প্রতিবার ঢালতে কত সেকেন্ড লাগবে (কাত হওয়া + ঢালা + সোজা হওয়া, সবটা মিলিয়ে)")]
        public float pourDuration = 1.0f;

        [Header("--- তরলের ধারা (Pour Stream) ---")]
        [Tooltip("একটি সরু, লম্বা মেশ (যেমন Cylinder) — PourLiquidStream shader ব্যবহার করবে; স্ক্রিপ্ট এটাকে স্প্রাউট ও ইমপ্যাক্ট পয়েন্টের মাঝে টেনে-লম্বা করে")]
        public Transform pourStreamTransform;
        public Renderer pourStreamRenderer;
        [Tooltip("pourStreamTransform-এর localScale.y = 1 হলে এর প্রকৃত (world) দৈর্ঘ্য কত — ক্যালিব্রেশনের জন্য")]
        public float pourStreamUnitLength = 1f;
        [Tooltip("ঐচ্ছিক — তরল বিকারে আঘাত করার মুহূর্তে একটি ছোট স্প্ল্যাশ ভিএফএক্স")]
        public ParticleSystem pourSplashVFX;

        [Header("--- বয়ামের ভেতরের তরল (fill level) ---")]
        [Tooltip("ঐচ্ছিক — বয়ামের ভেতরের তরলের ছোট মেশ (যেমন একটি চ্যাপ্টা Cylinder), রং ও পরিমাণ স্ক্রিপ্ট বদলাবে")]
        public GameObject jarLiquidRenderer;
        [Tooltip("বয়াম পূর্ণ থাকলে জারের তরলের localScale.y")]
        public float jarFullFillScaleY = 1f;
        [Tooltip("বয়াম প্রায় খালি হলে জারের তরলের localScale.y")]
        public float jarMinFillScaleY = 0.2f;

        [Header("--- UI References (মূল) ---")]
        public TextMeshProUGUI txtTemperature;
        public TextMeshProUGUI txtGramCount;
        public Button btnAddPowder;
        public Button btnReset;

        [Header("--- HUD: রিএজেন্ট গ্রিড (৬টি বোতল) ---")]
        [Tooltip("NH4Cl, NaCl, CaCl2, NaOH, HCl, Mystery — আগে থেকেই ভরা আছে, দরকার হলে সম্পাদনা করো")]
        [SerializeField] private List<ReagentDefinition> reagents = ReagentDefinition.BuildDefaultSix();
        [SerializeField] private ReagentGridUI reagentGrid;

        [Header("--- HUD: লক্ষ্য / টিপস কার্ড ---")]
        [SerializeField] private TextMeshProUGUI goalText;
        [SerializeField] private TextMeshProUGUI tipsText;

        [Header("--- HUD: গ্রাফ, গ্রেডিয়েন্ট বার, এনার্জি ফ্লো, ধাপ ট্র্যাকার ---")]
        [SerializeField] private TemperatureGraphUI temperatureGraph;
        [SerializeField] private HeatGradientBarUI heatGradientBar;
        [SerializeField] private EnergyFlowDiagramUI energyFlowDiagram;
        [SerializeField] private ExperimentStepTracker stepTracker;

        [Tooltip("বিকারের পাশে থাকা গ্লোয়িং তাপ-প্রবাহ তীর (3D scene) — নিচের HUD কার্ডের থেকে আলাদা")]
        [SerializeField] private EnergyFlowSideFX energyFlowSideFX;

        // -------------------- Simulation state --------------------

        private float currentTemperature;
        private int currentGram;
        private bool isAnimating;

        // Per-instance material of the beaker glass; drives the frost/steam/bubble amounts.
        private Material beakerMaterial;
        private static readonly int FrostAmountId = Shader.PropertyToID("_FrostAmount");
        private static readonly int SteamAmountId = Shader.PropertyToID("_SteamAmount");
        private static readonly int BubbleAmountId = Shader.PropertyToID("_BubbleAmount");
        private static readonly int LiquidColorId = Shader.PropertyToID("_LiquidColor");

        // -------------------- Visual/graph state --------------------

        [Header("--- Simulation Data (ফলব্যাক — কোনো রিএজেন্ট না থাকলে এগুলো ব্যবহৃত হয়) ---")]
        public float startTemperature = 26.3f;
        public float tempDropPerSpoon = 5f;
        public int gramPerSpoon = 5;
        public int maxSpoons = 3;

        [Tooltip("প্রতিবার পাউডার যোগ করার পর তাপমাত্রা বদলাতে কত সেকেন্ড লাগবে")]
        public float reactionDuration = 1.5f;

        private ReagentDefinition _current;
        private float _simTime;

        // -------------------- Motion state --------------------

        // Spoon orbit geometry cached from design-time placement at Start().
        private bool _stirGeometryReady;
        private float _stirRadius;
        private float _stirHeight;
        private float _stirAngleDeg;
        private float _stirAngleDegInitial;
        private Quaternion _stirTiltOffset;

        // -------------------- Lifecycle --------------------

        private void Reset()
        {
            LoadDefaultReagents();
        }

        [ContextMenu("Load Default 6 Reagents")]
        private void LoadDefaultReagents()
        {
            reagents = ReagentDefinition.BuildDefaultSix();
        }

        private void Start()
        {
            if (beakerGlassRenderer)
            {
                // Per-instance copy of the glass material.
                beakerMaterial = beakerGlassRenderer.material;
            }

            DisableConflictingAnimators(spoonTransform);
            DisableConflictingAnimators(jarTransform);

            CacheSpoonOrbitGeometry();

            // Jar starts at its resting point — don't snap to the pour pose at scene load.
            if (jarTransform && jarRestPoint)
            {
                jarTransform.position = jarRestPoint.position;
                jarTransform.rotation = jarRestPoint.rotation;
            }

            if (pourStreamRenderer)
            {
                pourStreamRenderer.enabled = false;
            }

            if (btnAddPowder) btnAddPowder.onClick.AddListener(OnAddPowderClicked);
            if (btnReset) btnReset.onClick.AddListener(ResetSimulation);

            // When a grid exists the first selection comes from its callback; otherwise reagent 0
            // is chosen directly, and with no reagents the fallback inspector values are used.
            if (reagentGrid != null && reagents.Count > 0)
            {
                reagentGrid.OnReagentSelected += HandleReagentSelected;
                reagentGrid.Build(reagents);
            }
            else if (reagents.Count > 0)
            {
                HandleReagentSelected(0);
            }
            else
            {
                ResetSimulation();
            }
        }

        private void Update()
        {
            // The sim clock runs while animating or once any powder has been added; the graph follows it.
            if (isAnimating || currentGram > 0)
            {
                _simTime += Time.deltaTime;

                if (temperatureGraph != null)
                {
                    temperatureGraph.AddSample(_simTime, currentTemperature);
                }
            }
        }

        // ==================== Reagent selection ====================

        private void HandleReagentSelected(int index)
        {
            if (index < 0 || index >= reagents.Count) return;

            _current = reagents[index];
            // The reagent is resolved again on every selection, so a randomised reagent can change
            // between attempts; ResetSimulation then applies its values.
            _current.ResolveForThisAttempt();

            // Tint the jar liquid and the pour stream with the reagent's bottle color.
            if (jarLiquidRenderer != null)
            {
                Renderer jarRenderer = jarLiquidRenderer.GetComponentInChildren<Renderer>();
                if (jarRenderer != null)
                {
                    jarRenderer.material.color = _current.bottleTint;
                }
            }

            if (pourStreamRenderer)
            {
                Color streamColor = _current.bottleTint;
                streamColor.a = 0.85f;
                pourStreamRenderer.material.SetColor(LiquidColorId, streamColor);
            }

            ResetSimulation();
        }

        // ==================== Pour / stir sequence ====================

        public void OnAddPowderClicked()
        {
            int maxAllowedSpoons = ResolvedMaxSpoons();
            int gramsPerSpoon = ResolvedGramPerSpoon();
            // The gram cap is maxSpoons × gramPerSpoon for the current reagent; clicks during an
            // animation are ignored rather than queued.
            if (isAnimating || currentGram >= maxAllowedSpoons * gramsPerSpoon) return;
            // The reagent grid is locked for the whole sequence; only ResetSimulation unlocks it
            // again.
            if (reagentGrid) reagentGrid.SetInteractable(false);
            StartCoroutine(AddPowderRoutine());
        }

        private IEnumerator AddPowderRoutine()
        {
            isAnimating = true;

            // 0 = add ingredients
            if (stepTracker) stepTracker.SetTopStep(0);

            // মিশ্রণের পদক্ষেপ শুরু = checklist step 2 "ঢেলে তাপমাত্রা পরিমাপ"
            if (stepTracker) stepTracker.SetChecklistStep(2);

            // Grams are added before the pour so the jar fill and the thermal amount already count
            // this spoon.
            currentGram += ResolvedGramPerSpoon();
            if (txtGramCount) txtGramCount.text = $"{currentGram} Gram";

            UpdateJarLiquidFill();

            // 1) Pour happens over `pourDuration` while the stir runs for the longer of the two durations.
            yield return StartCoroutine(PourAndStirRoutine());

            // 1 = result
            if (stepTracker) stepTracker.SetTopStep(1);

            // 2) Now the temperature reacts — gradually, over reactionDuration, then holds.
            float tempDrop = _current != null ? _current.ResolvedTempChangePerSpoon : -tempDropPerSpoon;
            float targetTemp = currentTemperature + tempDrop;
            yield return StartCoroutine(TempDropAndFrostRoutine(targetTemp));

            isAnimating = false;

            // The limit is checked only after the reaction finishes, so the button stays enabled
            // during the last pour but clicks are blocked by isAnimating.
            bool allSpoonsUsed = currentGram >= ResolvedMaxSpoons() * ResolvedGramPerSpoon();
            if (allSpoonsUsed)
            {
                if (btnAddPowder) btnAddPowder.interactable = false;

                if (stepTracker)
                {
                    stepTracker.SetTopStep(2);
                    stepTracker.SetChecklistStep(3);
                }
                // Mystery clue: if this reagent's identity was hidden, swap the goal line to reveal it.
                if (_current != null && _current.randomizeOnSelect && !string.IsNullOrEmpty(_current.mysteryRevealText))
                {
                    if (goalText) goalText.text = MultiLangText.Process(_current.mysteryRevealText);
                }
            }
        }

        // 1 — the jar tilts to the pour pose and back within pourDuration, while stirring continues through the full duration.
        private IEnumerator PourAndStirRoutine()
        {
            // The loop runs for the longer of the two durations so stirring can outlast the pour;
            // the jar arc itself only uses pourDuration.
            float totalDuration = Mathf.Max(pourDuration, stirDuration);
            float elapsed = 0f;
            bool splashed = false;

            // The jar lerps from wherever it is now, not from jarRestPoint; a missing jarPourPoint
            // makes the target equal the start, so the jar stays still.
            Vector3 jarFromPos = jarTransform ? jarTransform.position : Vector3.zero;
            Quaternion jarFromRot = jarTransform ? jarTransform.rotation : Quaternion.identity;
            Vector3 jarToPos = jarPourPoint ? jarPourPoint.position : jarFromPos;
            Quaternion jarToRot = jarPourPoint ? jarPourPoint.rotation : jarFromRot;

            if (pourStreamRenderer) pourStreamRenderer.enabled = false;

            while (elapsed < totalDuration)
            {
                elapsed += Time.deltaTime;
                // t saturates at 1 once pourDuration has passed, so sin(t·π) returns to 0 and the
                // jar holds its rest-side pose while the stir finishes. The 0.01 floor keeps a
                // zero pourDuration from dividing by zero.
                float t = Mathf.Clamp01(elapsed / Mathf.Max(0.01f, pourDuration));

                // 0..1..0 arc: tilt-and-back, since pourDuration is usually shorter than totalDuration (stir keeps running).
                float pourT = Mathf.Sin(t * Mathf.PI);
                if (jarTransform)
                {
                    jarTransform.position = Vector3.Lerp(jarFromPos, jarToPos, pourT);
                    jarTransform.rotation = Quaternion.Slerp(jarFromRot, jarToRot, pourT);
                }

                // The stream shows only past 15% of the arc, so it does not appear while the jar
                // is barely tilted; sin reaches 0.15 near t ≈ 0.05 and again near t ≈ 0.95.
                bool pouring = pourT > 0.15f;
                if (pourStreamRenderer) pourStreamRenderer.enabled = pouring;
                if (pouring)
                {
                    UpdatePourStreamTransform();
                    // The splash plays once per pour, on the first frame the stream turns on, not
                    // every frame it stays on.
                    if (!splashed)
                    {
                        splashed = true;
                        if (pourSplashVFX) pourSplashVFX.Play();
                    }
                }

                if (_stirGeometryReady)
                {
                    _stirAngleDeg += stirSpeedDegPerSec * Time.deltaTime;
                    UpdateSpoonOrbitPosition();
                }

                yield return null;
            }

            // Jar & stream both settle back to "off" / at-rest.
            if (jarTransform && jarRestPoint)
            {
                jarTransform.position = jarRestPoint.position;
                jarTransform.rotation = jarRestPoint.rotation;
            }
            if (pourStreamRenderer) pourStreamRenderer.enabled = false;
        }
        // ---- Spoon orbit (stirring) geometry ----

        private void CacheSpoonOrbitGeometry()
        {
            if (spoonTransform == null || beakerCenterPoint == null)
            {
                _stirGeometryReady = false;
                return;
            }

            // Orbit radius, height and starting angle come from where the rod was placed in the
            // scene, so that placement defines the stirring circle.
            Vector3 offset = spoonTransform.position - beakerCenterPoint.position;
            // Horizontal (y-ignored) delta from center, and the height to hold fixed while stirring.
            Vector3 horizDelta = new Vector3(offset.x, 0f, offset.z);
            _stirRadius = horizDelta.magnitude;
            _stirHeight = spoonTransform.position.y;
            // Atan2 is measured in the XZ plane from +X toward +Z; with a near-zero radius the
            // angle is undefined, so 0 is used.
            _stirAngleDeg = _stirRadius > 0.0001f ? Mathf.Atan2(horizDelta.z, horizDelta.x) * Mathf.Rad2Deg : 0f;
            _stirAngleDegInitial = _stirAngleDeg;

            if (orientSpoonToTravelDirection && _stirRadius > 0.0001f)
            {
                // How much the rod's own model is rotated beyond the pure world rotation we apply every frame.
                Quaternion baseLook = Quaternion.LookRotation(new Vector3(-horizDelta.z, 0f, horizDelta.x).normalized, Vector3.up);
                // Stores the rod's rotation relative to the tangent frame, so each frame baseLook
                // * offset reproduces the authored tilt while following the orbit.
                _stirTiltOffset = Quaternion.Inverse(baseLook) * spoonTransform.rotation;
            }
            else
            {
                // Without orientation the absolute rotation is stored and reapplied unchanged, so
                // the rod only translates.
                _stirTiltOffset = spoonTransform.rotation;
            }

            _stirGeometryReady = true;
        }

        private void UpdateSpoonOrbitPosition()
        {
            float rad = _stirAngleDeg * Mathf.Deg2Rad;
            Vector3 horizDelta = new Vector3(Mathf.Cos(rad), 0f, Mathf.Sin(rad)) * _stirRadius;
            // Height is fixed to the cached world y instead of following the centre point, so a
            // moving beaker would not carry the rod's height.
            spoonTransform.position = new Vector3(
                beakerCenterPoint.position.x + horizDelta.x,
                _stirHeight,
                beakerCenterPoint.position.z + horizDelta.z);

            if (orientSpoonToTravelDirection && _stirRadius > 0.0001f)
            {
                Quaternion baseLook = Quaternion.LookRotation(new Vector3(-horizDelta.z, 0f, horizDelta.x).normalized, Vector3.up);
                spoonTransform.rotation = baseLook * _stirTiltOffset;
            }
            else
            {
                spoonTransform.rotation = _stirTiltOffset;
            }
        }

        // ---- Pour stream (stretch + align between spout and impact point) ----

        private void UpdatePourStreamTransform()
        {
            if (pourStreamTransform == null || jarSpoutPoint == null || pourImpactPoint == null) return;

            Vector3 from = jarSpoutPoint.position;
            Vector3 to = pourImpactPoint.position;
            Vector3 toDelta = to - from;
            float dist = toDelta.magnitude;
            // When spout and impact nearly coincide the direction cannot be normalised, so the
            // previous transform is kept.
            if (dist < 0.001f) return;

            pourStreamTransform.position = from + toDelta * 0.5f;
            // FromToRotation aligns the mesh's local up with spout→impact, and the mesh is centred
            // at the midpoint, so it must be modelled along its Y axis with its pivot in the
            // middle.
            pourStreamTransform.rotation = Quaternion.FromToRotation(Vector3.up, toDelta.normalized);

            Vector3 s = pourStreamTransform.localScale;
            // Example: spout-to-impact distance 0.6 with pourStreamUnitLength 0.3 gives
            // localScale.y = 2.
            s.y = dist / Mathf.Max(0.001f, pourStreamUnitLength);
            pourStreamTransform.localScale = s;
        }

        // ---- Jar liquid fill level ----

        private void UpdateJarLiquidFill()
        {
            if (jarLiquidRenderer == null) return;
            // Example: 10 g of a 3 × 5 g limit gives fill 0.667, so scale y is about 0.47 with the
            // defaults of 1 and 0.2. The Max(1, …) keeps a zero product from dividing by zero.
            float fill01 = Mathf.Clamp01((float)currentGram / Mathf.Max(1, ResolvedMaxSpoons() * ResolvedGramPerSpoon()));
            float targetScaleY = Mathf.Lerp(jarFullFillScaleY, jarMinFillScaleY, fill01);
            Vector3 s = jarLiquidRenderer.transform.localScale;
            s.y = targetScaleY;
            jarLiquidRenderer.transform.localScale = s;
        }

        // 2 — over reactionDuration, temperature moves toward targetTemp (HUD text, gradient bar and the beaker frost/steam/bubble shader), then holds at targetTemp.
        private IEnumerator TempDropAndFrostRoutine(float targetTemp)
        {
            float duration = Mathf.Max(0.1f, reactionDuration);
            float elapsed = 0f;
            float initialTemp = currentTemperature;

            // With no reagent selected the reaction is treated as endothermic.
            bool isEndo = _current == null || _current.ResolvedIsEndothermic;
            // The frost or steam target scales with grams so far: 5 g of 15 g gives 0.333.
            float targetThermalAmount = Mathf.Clamp01((float)currentGram / Mathf.Max(1, ResolvedMaxSpoons() * ResolvedGramPerSpoon()));
            int activeHeatId = isEndo ? FrostAmountId : SteamAmountId;  // endo = frost builds, exo = steam builds
            int otherHeatId = isEndo ? SteamAmountId : FrostAmountId;

            // Side-FX heat-flow arrows follow the reaction type and the current amount.
            if (energyFlowSideFX)
            {
                energyFlowSideFX.SetFlowState(isEndo, targetThermalAmount);
            }

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float p = elapsed / duration;

                // Textbox + HUD move together during the same window.
                currentTemperature = Mathf.Lerp(initialTemp, targetTemp, p);
                if (txtTemperature)
                {
                    txtTemperature.text = $"{currentTemperature:F1} °C";
                }
                if (heatGradientBar != null)
                {
                    heatGradientBar.SetTemperature(currentTemperature);
                }

                // ice/frost & bubbles ramp in over the same window.
                if (beakerMaterial)
                {
                    // The start value is re-read every frame, so this lerp eases out rather than
                    // moving linearly, and it may stop short of the target before the loop ends;
                    // only temperature is snapped afterwards.
                    float startAmt = beakerMaterial.GetFloat(activeHeatId);
                    beakerMaterial.SetFloat(activeHeatId, Mathf.Lerp(startAmt, targetThermalAmount, p));
                    // The opposite effect is zeroed so frost and steam never show together after a
                    // reagent with the other reaction type.
                    beakerMaterial.SetFloat(otherHeatId, 0f);

                    float startBubbles = beakerMaterial.GetFloat(BubbleAmountId);
                    beakerMaterial.SetFloat(BubbleAmountId, Mathf.Lerp(startBubbles, targetThermalAmount, p));
                }

                yield return null;
            }

            // Snapping to targetTemp removes the overshoot or shortfall from the last frame's
            // elapsed > duration.
            currentTemperature = targetTemp;
            if (txtTemperature)
            {
                txtTemperature.text = $"{currentTemperature:F1} °C";
            }
            if (heatGradientBar != null)
            {
                heatGradientBar.SetTemperature(currentTemperature);
            }
        }

        // ==================== Reset ====================

        public void ResetSimulation()
        {
            // Stopping coroutines mid-pour can leave the jar or spoon mid-motion, so the poses
            // below are restored explicitly.
            StopAllCoroutines();
            isAnimating = false;

            currentGram = 0;
            _simTime = 0f;
            currentTemperature = startTemperature;
            if (txtTemperature) txtTemperature.text = $"{currentTemperature:F1} °C";

            if (txtGramCount) txtGramCount.text = "0 Gram";
            if (btnAddPowder) btnAddPowder.interactable = true;

            if (beakerMaterial)
            {
                beakerMaterial.SetFloat(FrostAmountId, 0f);
                beakerMaterial.SetFloat(SteamAmountId, 0f);
                beakerMaterial.SetFloat(BubbleAmountId, 0f);
            }

            if (energyFlowSideFX) energyFlowSideFX.Hide();

            // Put the spoon back to its starting angle and its design-time height/radius — only this loop's transform.
            if (_stirGeometryReady)
            {
                _stirAngleDeg = _stirAngleDegInitial;
                UpdateSpoonOrbitPosition();
            }

            // Put the jar back to its resting pose (its design-time spot above the beaker) and hide the pour stream.
            if (jarTransform && jarRestPoint)
            {
                jarTransform.position = jarRestPoint.position;
                jarTransform.rotation = jarRestPoint.rotation;
            }
            if (pourStreamRenderer) pourStreamRenderer.enabled = false;
            UpdateJarLiquidFill();

            if (reagentGrid) reagentGrid.SetInteractable(true);

            // --- Graph / tracker / HUD back to the initial state ---

            if (temperatureGraph != null)
            {
                temperatureGraph.Clear();
                // The graph is reseeded with one sample at time zero so the curve starts at the
                // starting temperature.
                temperatureGraph.AddSample(0f, currentTemperature);
            }

            if (stepTracker != null)
            {
                stepTracker.SetTopStep(0);
                stepTracker.SetChecklistStep(_current != null ? 1 : 0); // no reagent → no checklist row done yet
            }

            if (_current != null)
            {
                if (goalText) goalText.text = MultiLangText.Process(_current.goalText);
                if (tipsText) tipsText.text = MultiLangText.Process(_current.tipsText);
                if (heatGradientBar != null)
                {
                    heatGradientBar.SetTemperature(currentTemperature);
                    heatGradientBar.SetReactionType(_current.ResolvedIsEndothermic, _current.mechanismText);
                }
                if (energyFlowDiagram != null) energyFlowDiagram.SetReactionType(_current.ResolvedIsEndothermic, _current.formulaLabel);
            }
        }

        private int ResolvedMaxSpoons()
        {
            // A value of 0 or less on the reagent means use the controller's inspector value.
            return (_current != null && _current.maxSpoons > 0) ? _current.maxSpoons : maxSpoons;
        }

        private int ResolvedGramPerSpoon()
        {
            return (_current != null && _current.gramPerSpoon > 0) ? _current.gramPerSpoon : gramPerSpoon;
        }

        // ==================== Start-up Cleanup ====================

        // An Animator/Animation on the driven transforms would fight the script's per-frame transform changes.
        // Disable any found on the two transforms this controller drives directly.
        private void DisableConflictingAnimators(Transform t)
        {
            if (t == null) return;

            Animator animator = t.GetComponent<Animator>();
            if (animator != null && animator.enabled)
            {
                animator.enabled = false;
                // Only the component on the transform itself is disabled; animators on parents or
                // children are left as they are.
                Debug.LogWarning($"[{nameof(FreezingBeakerController)}] Disabled an Animator on '{t.name}' — an old animation clip there would otherwise fight this script's pour/stir motion every frame.", t);
            }

            Animation legacy = t.GetComponent<Animation>();
            if (legacy != null && legacy.enabled)
            {
                legacy.Stop();
                legacy.enabled = false;
                Debug.LogWarning($"[{nameof(FreezingBeakerController)}] Disabled a legacy Animation component on '{t.name}' — an old animation clip there would otherwise fight this script's pour/stir motion every frame.", t);
            }
        }
    }
}
