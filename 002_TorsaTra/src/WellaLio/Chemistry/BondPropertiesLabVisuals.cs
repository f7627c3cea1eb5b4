/*
 * Builds four animated chemistry stations at play time from primitive spheres and cubes, using
 * materials created in code, and slides between them. The first build runs when the component is
 * enabled or a station is first shown. It makes the materials first, because every station builder
 * assigns them, and then puts each station under one generated root. Disabling stops coroutines
 * and destroys the generated objects and the materials. One busy flag is shared by the station
 * slide and the three experiment coroutines, and it blocks sample changes, runs and switches until
 * the running coroutine clears it. The thermal station animates every frame toward a target level,
 * while the other three animate only inside a Run coroutine started on the current station.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WellaLio.Chemistry
{
    /// <summary>
    /// রাসায়নিক বন্ধন বিষয়ক ৪টি ল্যাব ভিজ্যুয়াল জেনেরেট করে।
    /// স্থিরচিত্র/পোস্টার/অ্যাসেট না লাগিয়ে সব visual, animation ও materials runtime-এ তৈরি হয়।
    ///
    /// Shader ব্যবহার:
    /// একটি fallback Shader দিন, অথবা প্রতিটি material type-এর জন্য আলাদা shader assign করুন।
    /// কাস্টম Shader/Shader Graph হলে inspector-এ shader property reference নাম দিন।
    /// </summary>
    public class BondPropertiesLabVisuals : MonoBehaviour
    {
        /// <summary>
        /// Holds the shader and the property and keyword names for one material type. A blank name
        /// skips its step, and a property name the shader does not declare is skipped too, so a
        /// custom shader can lack any of these.
        /// </summary>
        [System.Serializable]
        public class ShaderBinding
        {
            [Tooltip("Custom shader for this material type. Leave empty to use Default Shader.")]
            public Shader shader;
            [Header("Shader Property References")]
            [Tooltip("Usually _BaseColor for URP/Lit. For Shader Graph use the property's Reference name.")]
            public string baseColorProperty = "_BaseColor";
            /// <summary>
            /// Written only when the base colour name is blank or not a property of the shader. If
            /// neither name matches, the material keeps the shader's own default colour.
            /// </summary>
            [Tooltip("Optional fallback color property, commonly _Color.")]
            public string alternateColorProperty = "_Color";
            [Tooltip("Usually _EmissionColor.")]
            public string emissionColorProperty = "_EmissionColor";
            [Tooltip("Usually _Smoothness.")]
            public string smoothnessProperty = "_Smoothness";
            /// <summary>
            /// Enabled whenever emission is applied and this name is not blank, without checking
            /// that the shader uses it.
            /// </summary>
            [Header("Keywords")]
            public string emissionKeyword = "_EMISSION";
            [Tooltip("Only relevant if this custom shader uses the standard URP transparency keyword.")]
            public string transparentKeyword = "_SURFACE_TYPE_TRANSPARENT";
            [Header("Transparency Properties")]
            [Tooltip("Usually _Surface in URP/Lit.")]
            public string surfaceProperty = "_Surface";
            [Tooltip("Usually _ZWrite.")]
            public string zWriteProperty = "_ZWrite";
        }

        [Header("Shader - Fallback")]
        [Tooltip("Used whenever an individual shader slot is empty. If this is also empty, URP/Lit is used.")]
        [SerializeField] private Shader defaultShader;

        [Header("Shader - Positive Ion")]
        [SerializeField] private ShaderBinding positiveIonShader = new ShaderBinding();
        [Header("Shader - Negative Ion")]
        [SerializeField] private ShaderBinding negativeIonShader = new ShaderBinding();
        [Header("Shader - Neutral Molecule")]
        [SerializeField] private ShaderBinding neutralMoleculeShader = new ShaderBinding();
        [Header("Shader - Polar Molecule")]
        [SerializeField] private ShaderBinding polarMoleculeShader = new ShaderBinding();
        [Header("Shader - Non-Polar Molecule")]
        [SerializeField] private ShaderBinding nonPolarMoleculeShader = new ShaderBinding();
        [Header("Shader - Sugar")]
        [SerializeField] private ShaderBinding sugarShader = new ShaderBinding();
        [Header("Shader - Water")]
        [SerializeField] private ShaderBinding waterShader = new ShaderBinding();
        [Header("Shader - Electrode")]
        [SerializeField] private ShaderBinding electrodeShader = new ShaderBinding();
        [Header("Shader - Partial Positive")]
        [SerializeField] private ShaderBinding partialPositiveShader = new ShaderBinding();
        [Header("Shader - Partial Negative")]
        [SerializeField] private ShaderBinding partialNegativeShader = new ShaderBinding();
        [Header("Shader - Bulb")]
        [SerializeField] private ShaderBinding bulbShader = new ShaderBinding();

        [Header("Station Transition")]
        [SerializeField] private float stationTransitionDuration = 0.65f;
        /// <summary>
        /// The incoming station starts this far along +x and the outgoing one ends this far along
        /// -x, both in the generator's local space.
        /// </summary>
        [SerializeField] private float stationSlideDistance = 11f;

        [Header("Particle Scale")]
        [SerializeField] private float particleScale = 0.24f;

        [Header("Particle Colors")]
        [SerializeField] private Color positiveIonColor = new Color(0.35f, 0.65f, 1f);
        [SerializeField] private Color negativeIonColor = new Color(1f, 0.35f, 0.38f);
        [SerializeField] private Color neutralMoleculeColor = new Color(0.85f, 0.75f, 0.35f);
        [SerializeField] private Color polarMoleculeColor = new Color(0.4f, 0.9f, 0.75f);
        [SerializeField] private Color nonPolarMoleculeColor = new Color(0.75f, 0.55f, 0.9f);
        [SerializeField] private Color sugarColor = new Color(0.95f, 0.8f, 0.55f);

        [Header("Environment Colors")]
        [SerializeField] private Color waterColor = new Color(0.15f, 0.62f, 1f, 0.18f);
        [SerializeField] private Color electrodeColor = new Color(0.22f, 0.22f, 0.24f);
        /// <summary>
        /// SetBulbGlow blends between these two colours for the base colour. The emission colour
        /// uses the on colour alone.
        /// </summary>
        [SerializeField] private Color bulbOffColor = new Color(0.3f, 0.28f, 0.2f);
        [SerializeField] private Color bulbOnColor = new Color(1f, 0.8f, 0.2f);

        [Header("Material Settings")]
        [Range(0f, 1f)]
        [SerializeField] private float defaultSmoothness = 0.55f;
        /// <summary>
        /// Each emission colour is the base colour times this strength. A strength of zero skips
        /// emission setup entirely, as happens for the water, electrode and bulb materials.
        /// </summary>
        [SerializeField] private float ionEmission = 0.2f;
        [SerializeField] private float moleculeEmission = 0.05f;
        [SerializeField] private float polarEmission = 0.15f;
        /// <summary>
        /// When on, CreateRuntimeMaterial sets the water material up as transparent. No other
        /// material is affected.
        /// </summary>
        [SerializeField] private bool forceWaterTransparentSetup = true;
        /// <summary>
        /// Applied to the transparent water material. A value of 3000 is Unity's Transparent queue,
        /// so the water draws after opaque geometry.
        /// </summary>
        [SerializeField] private int transparentRenderQueue = 3000;

        /// <summary>
        /// One thermal particle or molecule. Its position is recomputed each frame from its base
        /// position, plus sine noise offset by its phase, plus a push away from its group centre.
        /// The ionic flag selects the ion thresholds and amplitudes instead of the molecule ones.
        /// </summary>
        private class ThermalNode
        {
            public Transform transform;
            public Vector3 basePosition;
            public Vector3 groupCenter;
            public float phase;
            public bool ionic;
        }

        /// <summary>
        /// One solute particle, moving between its place in the crystal block and its dissolved
        /// place. Its charge is non-zero only for the sodium chloride sample, and
        /// OrientWaterDipoles ignores uncharged solutes.
        /// </summary>
        private class SoluteNode
        {
            public Transform transform;
            public Renderer renderer;
            public Vector3 startPosition;
            public Vector3 dissolvePosition;
            public int charge;
        }

        /// <summary>
        /// One water dipole. Its base rotation is captured at build time so a reset can undo the
        /// orientation done during a run.
        /// </summary>
        private class DipoleNode
        {
            public Transform transform;
            public Quaternion baseRotation;
        }

        /// <summary>
        /// One conductivity carrier. The sign of its charge picks both its material and its drift
        /// direction, and a charge of zero makes it only jiggle in place.
        /// </summary>
        private class CarrierNode
        {
            public Transform transform;
            public Renderer renderer;
            public Vector3 basePosition;
            public int charge;
        }

        /// <summary>
        /// One crystal particle. Its delay is the fraction of the run that passes before it starts
        /// moving, and the parity of its lattice index picks the ion colour for sodium chloride.
        /// </summary>
        private class CrystalNode
        {
            public Transform transform;
            public Renderer renderer;
            public Vector3 startPosition;
            public Vector3 targetPosition;
            public float delay;
            public int latticeIndex;
        }

        /// <summary>
        /// A non-null value means the stations are built. EnsureBuilt returns early on it, and
        /// DestroyGeneratedContent sets it back to null.
        /// </summary>
        private GameObject generatedRoot;
        /// <summary>
        /// Indexed by the integer value of BondPropertyStation, so each station value must lie in
        /// 0..3.
        /// </summary>
        private readonly GameObject[] stationRoots = new GameObject[4];
        /// <summary>
        /// Every material made by CreateRuntimeMaterial, so all of them can be destroyed together.
        /// </summary>
        private readonly List<Material> runtimeMaterials = new List<Material>();

        /// <summary>
        /// Stays false until the first switch coroutine places a station, and goes back to false
        /// when the generated content is destroyed.
        /// </summary>
        private bool hasCurrentStation;
        private BondPropertyStation currentStation;
        /// <summary>
        /// Changed only through SetBusy, so BusyChanged fires on each real change.
        /// </summary>
        private bool isBusy;

        private Material positiveMaterial;
        private Material negativeMaterial;
        private Material neutralMaterial;
        private Material polarMaterial;
        private Material nonPolarMaterial;
        private Material sugarMaterial;
        private Material waterMaterial;
        private Material electrodeMaterial;
        private Material partialPositiveMaterial;
        private Material partialNegativeMaterial;
        private Material bulbMaterial;

        /// <summary>
        /// The target is clamped to 0..1 by SetThermalLevel. The current level eases toward it at
        /// 0.65 units per second in UpdateThermalVisual and drives all thermal motion.
        /// </summary>
        private float thermalTargetLevel;
        private float thermalCurrentLevel;

        private readonly List<ThermalNode> thermalNodes = new List<ThermalNode>();

        /// <summary>
        /// Read by ResetSolubilityVisual and RunSolubilityRoutine. It can change only while nothing
        /// is busy.
        /// </summary>
        private SolubilitySample currentSolubilitySample;
        private readonly List<SoluteNode> soluteNodes = new List<SoluteNode>();
        private readonly List<DipoleNode> waterDipoles = new List<DipoleNode>();

        private ConductivitySample currentConductivitySample;
        private readonly List<CarrierNode> conductivityCarriers = new List<CarrierNode>();
        private Renderer bulbRenderer;

        private CrystalSample currentCrystalSample;
        private readonly List<CrystalNode> crystalNodes = new List<CrystalNode>();
        private readonly List<Transform> crystalWaterMarkers = new List<Transform>();

        /// <summary>
        /// ProgressChanged reports values from 0 to 1 for the experiments. ExperimentCompleted
        /// fires after a run coroutine has cleared the busy flag, and never for the thermal station
        /// or a switch.
        /// </summary>
        public event Action<bool> BusyChanged;
        public event Action<float> ProgressChanged;
        public event Action<BondPropertyStation> ExperimentCompleted;

        /// <summary>
        /// Building happens only in play mode, and EnsureBuilt does nothing when the root already
        /// exists.
        /// </summary>
        private void OnEnable()
        {
            if (!Application.isPlaying) return;
            EnsureBuilt();
        }

        /// <summary>
        /// Coroutines are stopped before anything is destroyed, so none touches objects that are
        /// gone. SetBusy clears a flag a stopped run would otherwise leave set. After re-enabling,
        /// everything is rebuilt and no station shows until ShowStation is called again.
        /// </summary>
        private void OnDisable()
        {
            if (!Application.isPlaying) return;
            StopAllCoroutines();
            SetBusy(false);
            DestroyGeneratedContent();
            DestroyRuntimeMaterials();
        }

        /// <summary>
        /// The thermal animation runs every frame. UpdateThermalVisual returns early while the
        /// thermal station is inactive.
        /// </summary>
        private void Update()
        {
            if (!Application.isPlaying) return;
            UpdateThermalVisual();
        }

        /// <summary>
        /// Any previous materials are destroyed first, so rebuilding does not leave old ones alive.
        /// A slot whose shader cannot be resolved gets null.
        /// </summary>
        private void CreateMaterials()
        {
            DestroyRuntimeMaterials();

            positiveMaterial = CreateRuntimeMaterial(positiveIonShader, positiveIonColor, ionEmission, false);
            negativeMaterial = CreateRuntimeMaterial(negativeIonShader, negativeIonColor, ionEmission, false);
            neutralMaterial = CreateRuntimeMaterial(neutralMoleculeShader, neutralMoleculeColor, moleculeEmission, false);
            polarMaterial = CreateRuntimeMaterial(polarMoleculeShader, polarMoleculeColor, polarEmission, false);
            nonPolarMaterial = CreateRuntimeMaterial(nonPolarMoleculeShader, nonPolarMoleculeColor, moleculeEmission, false);
            sugarMaterial = CreateRuntimeMaterial(sugarShader, sugarColor, moleculeEmission, false);
            waterMaterial = CreateRuntimeMaterial(waterShader, waterColor, 0f, forceWaterTransparentSetup);
            electrodeMaterial = CreateRuntimeMaterial(electrodeShader, electrodeColor, 0f, false);
            partialPositiveMaterial = CreateRuntimeMaterial(partialPositiveShader, positiveIonColor, 0.10f, false);
            partialNegativeMaterial = CreateRuntimeMaterial(partialNegativeShader, negativeIonColor, 0.10f, false);
            bulbMaterial = CreateRuntimeMaterial(bulbShader, bulbOffColor, 0f, false);
        }

        /// <summary>
        /// Resolves a shader, creates a material, registers it for later destruction, then applies
        /// colour and smoothness. Emission is added only for a positive strength, and transparency
        /// only on request.
        /// </summary>
        private Material CreateRuntimeMaterial(
            ShaderBinding binding,
            Color color,
            float emissionStrength,
            bool transparent)
        {
            Shader selectedShader = ResolveShader(binding);
            if (selectedShader == null)
            {
                Debug.LogError("BondPropertiesLabVisuals: কোনো valid shader পাওয়া যায়নি.", this);
                return null;
            }

            Material runtimeMaterial = new Material(selectedShader);
            // Slashes are swapped out of the shader name, so URP/Lit gives "Runtime_Universal
            // Render Pipeline_Lit".
            runtimeMaterial.name = "Runtime_" + selectedShader.name.Replace("/", "_");

            // Registered before it is configured, so DestroyRuntimeMaterials frees it whatever the
            // later steps do.
            runtimeMaterials.Add(runtimeMaterial);

            ApplyColor(runtimeMaterial, binding, color);
            ApplySmoothness(runtimeMaterial, binding, defaultSmoothness);

            if (emissionStrength > 0f)
                ApplyEmission(runtimeMaterial, binding, color, emissionStrength);

            if (transparent)
                ConfigureTransparentMaterial(runtimeMaterial, binding);

            return runtimeMaterial;
        }

        /// <summary>
        /// Checks the binding's shader, then defaultShader, then looks up URP/Lit by name, and
        /// returns the first one found.
        /// </summary>
        private Shader ResolveShader(ShaderBinding binding)
        {
            if (binding != null && binding.shader != null)
                return binding.shader;

            if (defaultShader != null)
                return defaultShader;

            return Shader.Find("Universal Render Pipeline/Lit");
        }

        /// <summary>
        /// Writes the colour to the base property if the shader has it, otherwise to the alternate
        /// property, and otherwise leaves the colour untouched.
        /// </summary>
        private void ApplyColor(Material material, ShaderBinding binding, Color color)
        {
            if (material == null || binding == null) return;

            if (!string.IsNullOrWhiteSpace(binding.baseColorProperty) &&
                material.HasProperty(binding.baseColorProperty))
            {
                material.SetColor(binding.baseColorProperty, color);
            }
            else if (!string.IsNullOrWhiteSpace(binding.alternateColorProperty) &&
                     material.HasProperty(binding.alternateColorProperty))
            {
                material.SetColor(binding.alternateColorProperty, color);
            }
        }

        /// <summary>
        /// Sets smoothness only when the property name is non-blank and declared by the shader.
        /// </summary>
        private void ApplySmoothness(Material material, ShaderBinding binding, float value)
        {
            if (material == null || binding == null ||
                string.IsNullOrWhiteSpace(binding.smoothnessProperty))
            {
                return;
            }

            if (material.HasProperty(binding.smoothnessProperty))
                material.SetFloat(binding.smoothnessProperty, value);
        }

        /// <summary>
        /// Enables the emission keyword, then sets the emission colour to the base colour times the
        /// intensity. For example, the positive ion colour (0.35, 0.65, 1) at 0.2 gives (0.07,
        /// 0.13, 0.2).
        /// </summary>
        private void ApplyEmission(Material material, ShaderBinding binding, Color color, float intensity)
        {
            if (material == null || binding == null) return;

            if (!string.IsNullOrWhiteSpace(binding.emissionKeyword))
                material.EnableKeyword(binding.emissionKeyword);

            if (!string.IsNullOrWhiteSpace(binding.emissionColorProperty) &&
                material.HasProperty(binding.emissionColorProperty))
            {
                material.SetColor(binding.emissionColorProperty, color * intensity);
            }
        }

        /// <summary>
        /// Switches a material to alpha blending. It sets the surface type and z-write through the
        /// binding's names, sets the blend factors through fixed _SrcBlend and _DstBlend names,
        /// enables the transparent keyword and moves the material to the transparent render queue.
        /// </summary>
        private void ConfigureTransparentMaterial(Material material, ShaderBinding binding)
        {
            if (material == null || binding == null) return;

            if (!string.IsNullOrWhiteSpace(binding.surfaceProperty) &&
                material.HasProperty(binding.surfaceProperty))
            {
                // URP/Lit transparent surface type = 1.
                material.SetFloat(binding.surfaceProperty, 1f);
            }

            if (!string.IsNullOrWhiteSpace(binding.zWriteProperty) &&
                material.HasProperty(binding.zWriteProperty))
            {
                // Z-write off keeps the water box from writing depth over the particles drawn
                // inside it.
                material.SetFloat(binding.zWriteProperty, 0f);
            }

            // Source alpha and one minus source alpha give standard alpha blending, so the 0.18
            // water alpha lets about 82 percent of what is behind show through.
            if (material.HasProperty("_SrcBlend"))
                material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);

            if (material.HasProperty("_DstBlend"))
                material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);

            if (!string.IsNullOrWhiteSpace(binding.transparentKeyword))
                material.EnableKeyword(binding.transparentKeyword);

            // Set even when the shader has none of the properties above.
            material.renderQueue = transparentRenderQueue;
        }

        /// <summary>
        /// Builds everything only once. Materials are created before the station builders because
        /// each builder assigns them to the primitives it makes.
        /// </summary>
        private void EnsureBuilt()
        {
            if (generatedRoot != null) return;

            CreateMaterials();

            generatedRoot = new GameObject("Generated_BondPropertiesLab");
            // worldPositionStays is false, so every station's layout is relative to this
            // component's transform.
            generatedRoot.transform.SetParent(transform, false);

            BuildThermalStation();
            BuildSolubilityStation();
            BuildConductivityStation();
            BuildCrystalStation();

            // All stations start hidden. The first ShowStation turns one on without a slide.
            for (int i = 0; i < stationRoots.Length; i++)
            {
                if (stationRoots[i] != null)
                    stationRoots[i].SetActive(false);
            }
        }

        /// <summary>
        /// Creates the root for one station, parents it under the generated root and stores it in
        /// stationRoots by the enum value. The name follows the enum, for example
        /// "Station_Thermal".
        /// </summary>
        private GameObject CreateStationRoot(BondPropertyStation station)
        {
            GameObject root = new GameObject("Station_" + station);
            root.transform.SetParent(generatedRoot.transform, false);
            stationRoots[(int)station] = root;
            return root;
        }

        /// <summary>
        /// Builds the stations if needed, so it can be called before the component has built
        /// anything.
        /// </summary>
        public void ShowStation(
            BondPropertyStation station,
            bool animate = true)
        {
            EnsureBuilt();

            // Ignores a request for the already-shown station, and any request while a
            // transition or experiment is running.
            if (isBusy || (hasCurrentStation && currentStation == station))
                return;

            // The coroutine sets the busy flag itself on its first step, which runs immediately
            // inside StartCoroutine.
            StartCoroutine(SwitchStationRoutine(station, animate));
        }

        /// <summary>
        /// The first call only places the target station at the origin. Later calls slide the old
        /// root left and the new root in from the right over the same smoothed time, then hide the
        /// old root.
        /// </summary>
        private IEnumerator SwitchStationRoutine(
            BondPropertyStation target,
            bool animate)
        {
            SetBusy(true);

            GameObject nextRoot = stationRoots[(int)target];
            // A missing root clears the busy flag and changes nothing.
            if (nextRoot == null)
            {
                SetBusy(false);
                yield break;
            }

            // No station is shown yet, so there is nothing to slide out.
            if (!hasCurrentStation)
            {
                nextRoot.SetActive(true);
                nextRoot.transform.localPosition = Vector3.zero;
                currentStation = target;
                hasCurrentStation = true;
                SetBusy(false);
                yield break;
            }

            GameObject oldRoot = stationRoots[(int)currentStation];
            nextRoot.SetActive(true);
            nextRoot.transform.localPosition = Vector3.right * stationSlideDistance;

            Vector3 oldStart = oldRoot.transform.localPosition;
            Vector3 oldTarget = Vector3.left * stationSlideDistance;
            Vector3 newStart = nextRoot.transform.localPosition;

            // In the non-animated case, the first frame's deltaTime exceeds 0.001, so a single
            // loop step reaches t = 1.
            float duration = animate ? stationTransitionDuration : 0.001f;
            float timer = 0f;

            while (timer < duration)
            {
                timer += Time.deltaTime;
                // With a 0.65 s duration, a timer of 0.1625 gives rawT 0.25, which Smooth01 turns
                // into 0.156. A timer of 0.325 gives 0.5, which stays 0.5.
                float rawT = Mathf.Clamp01(timer / duration);
                float t = Smooth01(rawT);

                oldRoot.transform.localPosition = Vector3.Lerp(oldStart, oldTarget, t);
                nextRoot.transform.localPosition = Vector3.Lerp(newStart, Vector3.zero, t);

                yield return null;
            }

            // The hidden station goes back to the origin. When it is shown again, the routine
            // first moves it to the slide-in start.
            oldRoot.SetActive(false);
            oldRoot.transform.localPosition = Vector3.zero;
            nextRoot.transform.localPosition = Vector3.zero;

            currentStation = target;
            SetBusy(false);
        }

        /// <summary>
        /// Builds a 3×3×2 block of 18 alternating ions around x = -3.2 and a 4×3 grid of 12
        /// two-atom molecules around x = +3.2. Each one is recorded as a thermal node with its rest
        /// position and group centre.
        /// </summary>
        private void BuildThermalStation()
        {
            GameObject root = CreateStationRoot(BondPropertyStation.Thermal);
            Vector3 ionGroupCenter = new Vector3(-3.2f, 0f, 0f);
            Vector3 moleculeGroupCenter = new Vector3(3.2f, 0f, 0f);

            int counter = 0;

            for (int x = 0; x < 3; x++)
            for (int y = 0; y < 3; y++)
            for (int z = 0; z < 2; z++)
            {
                // The spacing of 0.62 gives x and y offsets of -0.62, 0 and 0.62, and z offsets of
                // -0.31 and 0.31.
                Vector3 pos =
                    ionGroupCenter +
                    new Vector3(
                        (x - 1) * 0.62f,
                        (y - 1) * 0.62f,
                        (z - 0.5f) * 0.62f);

                // The parity of x + y + z gives a checkerboard. Neighbours differ by one in a
                // single index, so cell (0,0,0) is positive and (0,0,1) is negative.
                bool positive = ((x + y + z) % 2 == 0);

                GameObject ion = CreateSphere(
                    root.transform,
                    pos,
                    particleScale,
                    positive ? positiveMaterial : negativeMaterial);

                // Spreading the phase by 0.77 per ion keeps the particles from vibrating in step.
                thermalNodes.Add(new ThermalNode
                {
                    transform = ion.transform,
                    basePosition = pos,
                    groupCenter = ionGroupCenter,
                    phase = counter * 0.77f,
                    ionic = true
                });

                counter++;
            }

            counter = 0;

            for (int x = 0; x < 4; x++)
            for (int y = 0; y < 3; y++)
            {
                // The x offsets run from -1.125 to 1.125 in steps of 0.75, and the y offsets are
                // -0.75, 0 and 0.75.
                Vector3 moleculePos =
                    moleculeGroupCenter +
                    new Vector3(
                        (x - 1.5f) * 0.75f,
                        (y - 1f) * 0.75f,
                        0f);

                // Only this parent becomes a thermal node. Both atoms move with it and stay 0.32
                // apart.
                GameObject molecule = new GameObject("Covalent_Molecule");
                molecule.transform.SetParent(root.transform, false);
                molecule.transform.localPosition = moleculePos;

                CreateSphere(
                    molecule.transform,
                    new Vector3(-0.16f, 0f, 0f),
                    particleScale * 0.8f,
                    neutralMaterial);

                CreateSphere(
                    molecule.transform,
                    new Vector3(0.16f, 0f, 0f),
                    particleScale * 0.8f,
                    neutralMaterial);

                thermalNodes.Add(new ThermalNode
                {
                    transform = molecule.transform,
                    basePosition = moleculePos,
                    groupCenter = moleculeGroupCenter,
                    phase = counter * 0.93f,
                    ionic = false
                });

                counter++;
            }
        }

        /// <summary>
        /// Sets only the target level. UpdateThermalVisual eases the shown level toward it.
        /// </summary>
        public void SetThermalLevel(float value)
        {
            thermalTargetLevel = Mathf.Clamp01(value);
        }

        /// <summary>
        /// Each frame it moves the current level toward the target, then places every thermal node
        /// at its rest position plus vibration noise plus an outward push that grows once the level
        /// passes that node's break threshold.
        /// </summary>
        private void UpdateThermalVisual()
        {
            GameObject root = stationRoots[(int)BondPropertyStation.Thermal];
            if (root == null || !root.activeInHierarchy)
                return;

            // At 0.65 per second, going from 0 to 1 takes about 1.54 s.
            thermalCurrentLevel = Mathf.MoveTowards(
                thermalCurrentLevel,
                thermalTargetLevel,
                Time.deltaTime * 0.65f);

            float time = Time.time;

            foreach (ThermalNode node in thermalNodes)
            {
                // Ions start breaking apart only above level 0.72, and molecules above 0.27. At
                // level 0.5, ions get 0 and molecules get (0.5 − 0.27) / 0.73 ≈ 0.315. At 0.86,
                // ions get 0.5.
                float breakFactor = Mathf.InverseLerp(
                    node.ionic ? 0.72f : 0.27f,
                    1f,
                    thermalCurrentLevel);

                // Vibration grows linearly with level, up to 0.07 for ions and 0.11 for molecules
                // at level 1.
                float vibrationOnly =
                    thermalCurrentLevel *
                    (node.ionic ? 0.07f : 0.11f);

                float breakOutward =
                    breakFactor *
                    (node.ionic ? 0.28f : 0.75f);

                float noiseStrength = vibrationOnly + breakOutward;

                // Three sines at unrelated rates give irregular motion. Each component's amplitude
                // is noiseStrength, for example 0.11 + 0.75 = 0.86 for a molecule at full level.
                Vector3 noise = new Vector3(
                    Mathf.Sin(time * 5.0f + node.phase),
                    Mathf.Sin(time * 6.3f + node.phase * 1.3f),
                    Mathf.Sin(time * 4.1f + node.phase * 0.7f)) * noiseStrength;

                // A node on its group centre gets no push, because the near-zero vector is left
                // unnormalised.
                Vector3 outwardDirection =
                    node.basePosition - node.groupCenter;

                if (outwardDirection.sqrMagnitude > 0.001f)
                    outwardDirection.Normalize();

                // At a break factor of 1, molecules move 1.65 units outward and ions only 0.65.
                float expansionDistance =
                    breakFactor *
                    (node.ionic ? 0.65f : 1.65f);

                // The position is rebuilt from the base position every frame, so offsets never
                // accumulate.
                node.transform.localPosition =
                    node.basePosition +
                    noise +
                    outwardDirection * expansionDistance;
            }
        }

        /// <summary>
        /// Builds a water box, 14 dipoles on a five-column grid, and 8 solute spheres in a 4×2
        /// block above the water. Each solute also records a dissolved position spread through the
        /// box.
        /// </summary>
        private void BuildSolubilityStation()
        {
            GameObject root = CreateStationRoot(BondPropertyStation.Solubility);

            CreateCube(
                root.transform,
                new Vector3(0f, -0.25f, 0f),
                new Vector3(6f, 3.6f, 3.8f),
                waterMaterial);

            for (int i = 0; i < 14; i++)
            {
                // The column is i % 5 and the row is i / 5. For i = 7 this gives x = -0.1, y =
                // -0.2 and z = ((7 % 3) − 1) × 0.55 = 0.
                float x = -2.2f + (i % 5) * 1.05f;
                float y = -1.25f + (i / 5) * 1.05f;
                float z = ((i % 3) - 1) * 0.55f;

                Transform dipole = CreateDipole(
                    root.transform,
                    new Vector3(x, y, z));

                waterDipoles.Add(new DipoleNode
                {
                    transform = dipole,
                    baseRotation = dipole.localRotation
                });
            }

            for (int i = 0; i < 8; i++)
            {
                // The block sits at heights 1.1 and 1.52, with 0.42 spacing across x.
                Vector3 crystalLocal = new Vector3(
                    ((i % 4) - 1.5f) * 0.42f,
                    1.1f + (i / 4) * 0.42f,
                    0f);

                // For i = 5, the dissolved position is x = -2.1 + 1.35 = -0.75, y = -1.25 + 1.55 =
                // 0.3 and z = 0.75.
                Vector3 dissolvedLocal = new Vector3(
                    -2.1f + (i % 4) * 1.35f,
                    -1.25f + (i / 4) * 1.55f,
                    ((i % 3) - 1) * 0.75f);

                GameObject solute = CreateSphere(
                    root.transform,
                    crystalLocal,
                    particleScale,
                    neutralMaterial);

                soluteNodes.Add(new SoluteNode
                {
                    transform = solute.transform,
                    renderer = solute.GetComponent<Renderer>(),
                    startPosition = crystalLocal,
                    dissolvePosition = dissolvedLocal,
                    charge = 0
                });
            }

            // Applies the current sample's charges and materials to the new nodes.
            ResetSolubilityVisual();
        }

        /// <summary>
        /// Ignored while busy. Otherwise the solutes return to the block with the new sample's
        /// look.
        /// </summary>
        public void SetSolubilitySample(SolubilitySample sample)
        {
            if (isBusy) return;

            currentSolubilitySample = sample;
            ResetSolubilityVisual();
        }

        /// <summary>
        /// Runs only when not busy and the solubility station is the one currently shown.
        /// </summary>
        public void RunSolubilityExperiment()
        {
            if (isBusy || !hasCurrentStation ||
                currentStation != BondPropertyStation.Solubility)
            {
                return;
            }

            StartCoroutine(RunSolubilityRoutine());
        }

        /// <summary>
        /// Puts the solutes back in the block, sets their charges and materials from the sample,
        /// and restores the dipole rotations. The default branch covers sugar and any other value.
        /// </summary>
        private void ResetSolubilityVisual()
        {
            for (int i = 0; i < soluteNodes.Count; i++)
            {
                SoluteNode node = soluteNodes[i];
                node.transform.localPosition = node.startPosition;
                node.charge = 0;

                switch (currentSolubilitySample)
                {
                    case SolubilitySample.SodiumChloride:
                        // Even indices become cations and odd ones anions, so along each row of
                        // four the charges alternate.
                        node.charge = (i % 2 == 0) ? 1 : -1;
                        node.renderer.sharedMaterial =
                            node.charge > 0 ? positiveMaterial : negativeMaterial;
                        break;

                    case SolubilitySample.Methanol:
                        node.renderer.sharedMaterial = polarMaterial;
                        break;

                    case SolubilitySample.Methane:
                        node.renderer.sharedMaterial = nonPolarMaterial;
                        break;

                    default:
                        node.renderer.sharedMaterial = sugarMaterial;
                        break;
                }
            }

            foreach (DipoleNode dipole in waterDipoles)
                dipole.transform.localRotation = dipole.baseRotation;

            ProgressChanged?.Invoke(0f);
        }

        /// <summary>
        /// Over 2.8 s, dissolving solutes glide to their dissolved positions while a non-dissolving
        /// sample only shakes in place. For sodium chloride, the dipoles turn toward the ions each
        /// frame.
        /// </summary>
        private IEnumerator RunSolubilityRoutine()
        {
            SetBusy(true);

            // Every sample except methane dissolves.
            bool dissolves =
                currentSolubilitySample != SolubilitySample.Methane;

            float duration = 2.8f;
            float timer = 0f;

            while (timer < duration)
            {
                timer += Time.deltaTime;
                float t = Mathf.Clamp01(timer / duration);
                float smooth = Smooth01(t);

                for (int i = 0; i < soluteNodes.Count; i++)
                {
                    SoluteNode node = soluteNodes[i];

                    if (dissolves)
                    {
                        node.transform.localPosition = Vector3.Lerp(
                            node.startPosition,
                            node.dissolvePosition,
                            smooth);
                    }
                    else
                    {
                        // The sin(tπ) envelope starts and ends the shake at zero, with a peak
                        // amplitude of 0.18.
                        Vector3 vibration = new Vector3(
                            Mathf.Sin(t * Mathf.PI * 2f + i),
                            Mathf.Sin(t * Mathf.PI * 3f + i),
                            0f) * Mathf.Sin(t * Mathf.PI) * 0.18f;

                        node.transform.localPosition =
                            node.startPosition + vibration;
                    }
                }

                // Only sodium chloride has charged solutes, so only this sample turns the dipoles.
                if (currentSolubilitySample ==
                    SolubilitySample.SodiumChloride)
                {
                    OrientWaterDipoles();
                }

                ProgressChanged?.Invoke(smooth);
                yield return null;
            }

            // Snaps the solutes exactly back, since sin(π) in floats is not exactly zero.
            if (!dissolves)
            {
                foreach (SoluteNode node in soluteNodes)
                    node.transform.localPosition = node.startPosition;
            }

            // Busy is cleared before ExperimentCompleted, so its handlers already see the
            // component as idle.
            ProgressChanged?.Invoke(1f);
            SetBusy(false);
            ExperimentCompleted?.Invoke(
                BondPropertyStation.Solubility);
        }

        /// <summary>
        /// For each dipole, it finds the nearest charged solute by squared distance and turns the
        /// dipole a little toward it. A factor of deltaTime × 5 is about 0.083 per frame at 60 fps,
        /// so the turn builds up over the run.
        /// </summary>
        private void OrientWaterDipoles()
        {
            foreach (DipoleNode dipole in waterDipoles)
            {
                SoluteNode nearest = null;
                float nearestDistance = float.MaxValue;

                foreach (SoluteNode solute in soluteNodes)
                {
                    if (solute.charge == 0) continue;

                    float dist =
                        (solute.transform.localPosition -
                         dipole.transform.localPosition).sqrMagnitude;

                    if (dist < nearestDistance)
                    {
                        nearestDistance = dist;
                        nearest = solute;
                    }
                }

                // With no charged solute, the dipole keeps its rotation.
                if (nearest == null) continue;

                Vector3 direction =
                    nearest.transform.localPosition -
                    dipole.transform.localPosition;

                // A solute sitting on the dipole gives no usable direction.
                if (direction.sqrMagnitude < 0.001f) continue;

                direction.Normalize();

                // positive end faces anion; negative end faces cation.
                Quaternion targetRotation =
                    nearest.charge > 0
                        ? Quaternion.FromToRotation(Vector3.down, direction)
                        : Quaternion.FromToRotation(Vector3.up, direction);

                // The partial-negative sphere sits on local -y and the partial-positive one on +y,
                // which is why cations use the down axis and anions the up axis.
                dipole.transform.localRotation = Quaternion.Slerp(
                    dipole.transform.localRotation,
                    targetRotation,
                    Time.deltaTime * 5f);
            }
        }

        /// <summary>
        /// Builds a water tank with electrodes at x = ±2.35, a bulb above them and 12 carriers on a
        /// 4×3 grid.
        /// </summary>
        private void BuildConductivityStation()
        {
            GameObject root =
                CreateStationRoot(
                    BondPropertyStation.Conductivity);

            CreateCube(
                root.transform,
                new Vector3(0f, -0.4f, 0f),
                new Vector3(6f, 3.4f, 3.6f),
                waterMaterial);

            CreateCube(
                root.transform,
                new Vector3(-2.35f, 0.15f, 0f),
                new Vector3(0.22f, 3.4f, 0.5f),
                electrodeMaterial);

            CreateCube(
                root.transform,
                new Vector3(2.35f, 0.15f, 0f),
                new Vector3(0.22f, 3.4f, 0.5f),
                electrodeMaterial);

            GameObject bulb = CreateSphere(
                root.transform,
                new Vector3(0f, 2.65f, 0f),
                0.62f,
                bulbMaterial);

            bulbRenderer =
                bulb.GetComponent<Renderer>();

            for (int i = 0; i < 12; i++)
            {
                // For i = 5, the carrier sits at x = -0.6, y = -0.2 and z = 0.55.
                Vector3 local = new Vector3(
                    -1.75f + (i % 4) * 1.15f,
                    -1.15f + (i / 4) * 0.95f,
                    ((i % 3) - 1) * 0.55f);

                GameObject particle =
                    CreateSphere(
                        root.transform,
                        local,
                        particleScale,
                        neutralMaterial);

                conductivityCarriers.Add(
                    new CarrierNode
                    {
                        transform = particle.transform,
                        renderer = particle.GetComponent<Renderer>(),
                        basePosition = local,
                        charge = 0
                    });
            }

            ResetConductivityVisual();
        }

        /// <summary>
        /// Ignored while busy. Otherwise the carriers get the new sample's charges and the bulb
        /// turns off.
        /// </summary>
        public void SetConductivitySample(
            ConductivitySample sample)
        {
            if (isBusy) return;

            currentConductivitySample = sample;
            ResetConductivityVisual();
        }

        /// <summary>
        /// Runs only when not busy and the conductivity station is current.
        /// </summary>
        public void RunConductivityExperiment()
        {
            if (isBusy || !hasCurrentStation ||
                currentStation !=
                BondPropertyStation.Conductivity)
            {
                return;
            }

            StartCoroutine(
                RunConductivityRoutine());
        }

        /// <summary>
        /// Turns the bulb off and returns each carrier to its base position, then gives it a charge
        /// from the sample and a material from the sign of that charge.
        /// </summary>
        private void ResetConductivityVisual()
        {
            SetBulbGlow(0f);

            for (int i = 0;
                 i < conductivityCarriers.Count;
                 i++)
            {
                CarrierNode node =
                    conductivityCarriers[i];

                node.transform.localPosition =
                    node.basePosition;

                node.charge = 0;

                // Sugar, and any sample not listed, leaves every charge at 0.
                switch (currentConductivitySample)
                {
                    case ConductivitySample.SodiumChlorideSolution:
                        node.charge = (i % 2 == 0) ? 1 : -1;
                        break;

                    case ConductivitySample.SugarSolution:
                        node.charge = 0;
                        break;

                    case ConductivitySample.CalciumChlorideSolution:
                    {
                        int kind = i % 3;

                        // প্রতি ৩টির ১টি Ca2+ (+2), বাকি ২টি Cl- (-1)।
                        node.charge =
                            (kind == 0) ? 2 : -1;
                        break;
                    }

                    case ConductivitySample.HydrochloricAcidSolution:
                        node.charge = (i % 2 == 0) ? 1 : -1;
                        break;
                }

                // A +2 carrier also uses the positive material, because only the sign is checked.
                if (node.charge > 0)
                    node.renderer.sharedMaterial =
                        positiveMaterial;
                else if (node.charge < 0)
                    node.renderer.sharedMaterial =
                        negativeMaterial;
                else
                    node.renderer.sharedMaterial =
                        sugarMaterial;
            }

            ProgressChanged?.Invoke(0f);
        }

        /// <summary>
        /// Over 3 s, charged carriers of a conducting sample drift toward the electrodes while the
        /// bulb brightens with progress. Sugar keeps the bulb off and only jiggles the carriers.
        /// </summary>
        private IEnumerator RunConductivityRoutine()
        {
            SetBusy(true);

            bool conducts =
                currentConductivitySample !=
                ConductivitySample.SugarSolution;

            float duration = 3f;
            float timer = 0f;

            while (timer < duration)
            {
                timer += Time.deltaTime;

                float t =
                    Mathf.Clamp01(timer / duration);

                float smooth =
                    Smooth01(t);

                for (int i = 0;
                     i < conductivityCarriers.Count;
                     i++)
                {
                    CarrierNode node =
                        conductivityCarriers[i];

                    if (conducts &&
                        node.charge != 0)
                    {
                        // Cations move toward x = -2, near the left electrode, and anions toward x
                        // = +2.
                        float direction =
                            node.charge > 0
                                ? -2f
                                :  2f;

                        Vector3 target =
                            node.basePosition;

                        // Only x changes, so carriers keep their own height and depth.
                        target.x = direction;

                        // sin(tπ·5) adds 2.5 up-and-down cycles of 0.08 over the run.
                        node.transform.localPosition =
                            Vector3.Lerp(
                                node.basePosition,
                                target,
                                smooth) +
                            Vector3.up *
                            Mathf.Sin(t * Mathf.PI * 5f + i) *
                            0.08f;
                    }
                    else
                    {
                        // This uses Time.time rather than run progress, so the jiggle does not
                        // restart from zero with each run.
                        Vector3 vibration =
                            new Vector3(
                                Mathf.Sin(
                                    Time.time * 2f + i),
                                Mathf.Cos(
                                    Time.time * 2.4f + i),
                                0f) * 0.08f;

                        node.transform.localPosition =
                            node.basePosition +
                            vibration;
                    }
                }

                // The bulb follows the same smoothed progress as the drift.
                SetBulbGlow(
                    conducts ? smooth : 0f);

                ProgressChanged?.Invoke(smooth);
                yield return null;
            }

            SetBulbGlow(
                conducts ? 1f : 0f);

            ProgressChanged?.Invoke(1f);
            SetBusy(false);

            ExperimentCompleted?.Invoke(
                BondPropertyStation.Conductivity);
        }

        /// <summary>
        /// Blends the bulb's base colour from off to on and sets its emission to the on colour
        /// times amount × 2.5. An amount of 0.5 gives (1.25, 1.0, 0.25). The emission keyword is
        /// enabled even at zero.
        /// </summary>
        private void SetBulbGlow(float amount)
        {
            amount = Mathf.Clamp01(amount);

            if (bulbMaterial == null) return;

            Color color =
                Color.Lerp(
                    bulbOffColor,
                    bulbOnColor,
                    amount);

            ApplyColor(
                bulbMaterial,
                bulbShader,
                color);

            if (!string.IsNullOrWhiteSpace(
                    bulbShader.emissionKeyword))
            {
                bulbMaterial.EnableKeyword(
                    bulbShader.emissionKeyword);
            }

            if (!string.IsNullOrWhiteSpace(
                    bulbShader.emissionColorProperty) &&
                bulbMaterial.HasProperty(
                    bulbShader.emissionColorProperty))
            {
                bulbMaterial.SetColor(
                    bulbShader.emissionColorProperty,
                    bulbOnColor * amount * 2.5f);
            }
        }

        /// <summary>
        /// Builds a tank, 27 particles that start scattered and settle into a 3×3×3 lattice with
        /// 0.55 spacing, and 10 small water markers that shrink as the crystal forms.
        /// </summary>
        private void BuildCrystalStation()
        {
            GameObject root =
                CreateStationRoot(
                    BondPropertyStation.Crystal);

            CreateCube(
                root.transform,
                new Vector3(0f, -0.3f, 0f),
                new Vector3(6f, 4f, 4f),
                waterMaterial);

            int id = 0;

            for (int x = -1; x <= 1; x++)
            for (int y = -1; y <= 1; y++)
            for (int z = -1; z <= 1; z++)
            {
                Vector3 crystalLocal =
                    new Vector3(
                        x * 0.55f,
                        y * 0.55f,
                        z * 0.55f);

                // Sines of id × 1.37 give a fixed scatter within ±2.2, ±1.45 and ±1.35, the same
                // on every build.
                float seed = id * 1.37f;

                Vector3 liquidLocal =
                    new Vector3(
                        Mathf.Sin(seed) * 2.2f,
                        Mathf.Cos(seed * 1.3f) * 1.45f,
                        Mathf.Sin(seed * 0.7f) * 1.35f);

                GameObject particle =
                    CreateSphere(
                        root.transform,
                        liquidLocal,
                        particleScale,
                        neutralMaterial);

                // Manhattan distance from the centre divided by 3 gives 0 for the centre, 1/3 for
                // faces, 2/3 for edges and 1 for corners. Times 0.38, corners start at 38 percent
                // of the run.
                float shellDelay =
                    (Mathf.Abs(x) +
                     Mathf.Abs(y) +
                     Mathf.Abs(z)) / 3f;

                crystalNodes.Add(
                    new CrystalNode
                    {
                        transform =
                            particle.transform,
                        renderer =
                            particle.GetComponent<Renderer>(),
                        startPosition =
                            liquidLocal,
                        targetPosition =
                            crystalLocal,
                        delay =
                            shellDelay * 0.38f,
                        latticeIndex = id
                    });

                id++;
            }

            for (int i = 0; i < 10; i++)
            {
                GameObject marker =
                    CreateSphere(
                        root.transform,
                        new Vector3(
                            Mathf.Sin(i * 1.2f) * 2f,
                            Mathf.Cos(i * 0.8f) * 1.3f,
                            ((i % 3) - 1) * 0.7f),
                        particleScale * 0.55f,
                        waterMaterial);

                crystalWaterMarkers.Add(marker.transform);
            }

            ResetCrystalVisual();
        }

        /// <summary>
        /// Ignored while busy. Otherwise the particles return to their scatter with the new
        /// sample's materials.
        /// </summary>
        public void SetCrystalSample(
            CrystalSample sample)
        {
            if (isBusy) return;

            currentCrystalSample = sample;
            ResetCrystalVisual();
        }

        /// <summary>
        /// Runs only when not busy and the crystal station is current.
        /// </summary>
        public void RunCrystallization()
        {
            if (isBusy || !hasCurrentStation ||
                currentStation != BondPropertyStation.Crystal)
            {
                return;
            }

            StartCoroutine(
                RunCrystallizationRoutine());
        }

        /// <summary>
        /// Returns the particles to their scattered positions and scale and restores the marker
        /// size. Sodium chloride gets alternating ion materials, and any other sample uses the
        /// sugar material.
        /// </summary>
        private void ResetCrystalVisual()
        {
            for (int i = 0; i < crystalNodes.Count; i++)
            {
                CrystalNode node =
                    crystalNodes[i];

                node.transform.localPosition =
                    node.startPosition;

                node.transform.localScale =
                    Vector3.one * particleScale;

                if (currentCrystalSample ==
                    CrystalSample.SodiumChloride)
                {
                    node.renderer.sharedMaterial =
                        node.latticeIndex % 2 == 0
                            ? positiveMaterial
                            : negativeMaterial;
                }
                else
                {
                    node.renderer.sharedMaterial =
                        sugarMaterial;
                }
            }

            foreach (Transform marker in crystalWaterMarkers)
            {
                marker.localScale =
                    Vector3.one *
                    particleScale *
                    0.55f;
            }

            ProgressChanged?.Invoke(0f);
        }

        /// <summary>
        /// Over 4.2 s, each particle moves from its scattered position to its lattice place on its
        /// own smoothed timeline, while the markers shrink to 20 percent.
        /// </summary>
        private IEnumerator RunCrystallizationRoutine()
        {
            SetBusy(true);

            float duration = 4.2f;
            float timer = 0f;

            while (timer < duration)
            {
                timer += Time.deltaTime;

                float t =
                    Mathf.Clamp01(timer / duration);

                foreach (CrystalNode node in crystalNodes)
                {
                    // A corner particle with delay 0.38 at t = 0.69 gets (0.69 − 0.38) / 0.62 =
                    // 0.5, which smooths to 0.5, so it is halfway.
                    float local =
                        Mathf.InverseLerp(
                            node.delay,
                            1f,
                            t);

                    local = Smooth01(local);

                    node.transform.localPosition =
                        Vector3.Lerp(
                            node.startPosition,
                            node.targetPosition,
                            local);
                }

                float markerScale =
                    Mathf.Lerp(1f, 0.2f, t);

                foreach (Transform marker in crystalWaterMarkers)
                {
                    marker.localScale =
                        Vector3.one *
                        particleScale *
                        0.55f *
                        markerScale;
                }

                // Reports raw t, where the other two experiments report smoothed progress.
                ProgressChanged?.Invoke(t);
                yield return null;
            }

            ProgressChanged?.Invoke(1f);
            SetBusy(false);

            ExperimentCompleted?.Invoke(
                BondPropertyStation.Crystal);
        }

        /// <summary>
        /// Ignored while busy. For the thermal station it only zeroes the target, so the particles
        /// ease back. The other stations are reset at once.
        /// </summary>
        public void ResetCurrentStation()
        {
            if (isBusy) return;

            switch (currentStation)
            {
                case BondPropertyStation.Thermal:
                    thermalTargetLevel = 0f;
                    break;

                case BondPropertyStation.Solubility:
                    ResetSolubilityVisual();
                    break;

                case BondPropertyStation.Conductivity:
                    ResetConductivityVisual();
                    break;

                case BondPropertyStation.Crystal:
                    ResetCrystalVisual();
                    break;
            }

            ProgressChanged?.Invoke(0f);
        }

        /// <summary>
        /// Makes an empty parent holding a smaller partial-positive sphere at +0.14 y and a larger
        /// partial-negative one at -0.14 y. The parent's transform is returned so both spheres
        /// rotate together.
        /// </summary>
        private Transform CreateDipole(
            Transform parent,
            Vector3 position)
        {
            GameObject dipole =
                new GameObject("Water_Dipole");

            dipole.transform.SetParent(
                parent,
                false);

            dipole.transform.localPosition = position;

            CreateSphere(
                dipole.transform,
                new Vector3(0f, 0.14f, 0f),
                particleScale * 0.42f,
                partialPositiveMaterial);

            CreateSphere(
                dipole.transform,
                new Vector3(0f, -0.14f, 0f),
                particleScale * 0.50f,
                partialNegativeMaterial);

            return dipole.transform;
        }

        /// <summary>
        /// Makes a sphere primitive in the parent's local space at a uniform scale. It assigns the
        /// shared runtime material, so every particle of a type uses one material, and removes the
        /// collider.
        /// </summary>
        private GameObject CreateSphere(
            Transform parent,
            Vector3 localPosition,
            float scale,
            Material material)
        {
            GameObject sphere =
                GameObject.CreatePrimitive(
                    PrimitiveType.Sphere);

            sphere.transform.SetParent(
                parent,
                false);

            sphere.transform.localPosition =
                localPosition;

            sphere.transform.localScale =
                Vector3.one * scale;

            Renderer renderer =
                sphere.GetComponent<Renderer>();

            renderer.sharedMaterial = material;

            RemoveCollider(sphere);

            return sphere;
        }

        /// <summary>
        /// Like CreateSphere, but with a per-axis scale for the tanks and electrodes.
        /// </summary>
        private GameObject CreateCube(
            Transform parent,
            Vector3 localPosition,
            Vector3 localScale,
            Material material)
        {
            GameObject cube =
                GameObject.CreatePrimitive(
                    PrimitiveType.Cube);

            cube.transform.SetParent(
                parent,
                false);

            cube.transform.localPosition =
                localPosition;

            cube.transform.localScale =
                localScale;

            Renderer renderer =
                cube.GetComponent<Renderer>();

            renderer.sharedMaterial = material;

            RemoveCollider(cube);

            return cube;
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so the collider is still present until
        /// then.
        /// </summary>
        private void RemoveCollider(GameObject target)
        {
            if (target == null) return;

            Collider collider =
                target.GetComponent<Collider>();

            if (collider != null)
                Destroy(collider);
        }

        /// <summary>
        /// Smoothstep, 3t² − 2t³ after clamping. It maps 0.25 to 0.156 and 0.5 to 0.5, with zero
        /// slope at both ends.
        /// </summary>
        private float Smooth01(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }

        /// <summary>
        /// Does nothing when the value is unchanged, so BusyChanged fires only on real transitions.
        /// </summary>
        private void SetBusy(bool value)
        {
            if (isBusy == value) return;

            isBusy = value;
            BusyChanged?.Invoke(isBusy);
        }

        /// <summary>
        /// Empties every node list and forgets the station roots. With hasCurrentStation cleared,
        /// the next switch takes the first-show path.
        /// </summary>
        private void DestroyGeneratedContent()
        {
            thermalNodes.Clear();
            soluteNodes.Clear();
            waterDipoles.Clear();
            conductivityCarriers.Clear();
            crystalNodes.Clear();
            crystalWaterMarkers.Clear();

            hasCurrentStation = false;

            for (int i = 0; i < stationRoots.Length; i++)
                stationRoots[i] = null;

            if (generatedRoot != null)
            {
                // Deactivating hides the objects at once, because Destroy only removes them at the
                // end of the frame.
                generatedRoot.SetActive(false);
                Destroy(generatedRoot);
                generatedRoot = null;
            }
        }

        /// <summary>
        /// Destroys every registered material and nulls each slot, so nothing refers to a destroyed
        /// material.
        /// </summary>
        private void DestroyRuntimeMaterials()
        {
            foreach (Material material in runtimeMaterials)
            {
                if (material != null)
                    Destroy(material);
            }

            runtimeMaterials.Clear();

            positiveMaterial = null;
            negativeMaterial = null;
            neutralMaterial = null;
            polarMaterial = null;
            nonPolarMaterial = null;
            sugarMaterial = null;
            waterMaterial = null;
            electrodeMaterial = null;
            partialPositiveMaterial = null;
            partialNegativeMaterial = null;
            bulbMaterial = null;
        }
    }
}
