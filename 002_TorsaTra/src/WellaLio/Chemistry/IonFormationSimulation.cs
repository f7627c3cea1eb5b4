/*
 * Builds and drives an interactive ion-formation model for 18 elements, from lithium to calcium.
 * The view is a nucleus sphere, circular shell rings and electron spheres, rebuilt under a
 * generated child object. A single electron count per selected element is the state everything
 * derives from. Net charge, the shell split, the ion symbol and the Bengali explanation texts are
 * all computed from that count on demand. The UI buttons and dropdown, plus a coroutine that moves
 * one electron at a time toward or away from the atom, change the count. Each change is followed
 * by RebuildAtom and then RefreshUI. OnEnable must create the runtime materials before the first
 * rebuild, because RebuildAtom draws nothing while they are missing.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WellaLio.Chemistry
{
    /// <summary>
    /// ±4 আয়ন গঠন সিমুলেশন
    ///
    /// এই ফাইল runtime-এ নিজেই 3D পরমাণু মডেল তৈরি করে।
    /// প্রতিটি shell-এ আগের scene-এর মতো Line Renderer ও orbital electron থাকবে।
    /// Setup helper কল না করলেও Play করলে atom model স্বয়ংক্রিয়ভাবে তৈরি হবে।
    ///
    /// Inspector হাতে assign করলে আগে হাতে assign করা object ব্যবহার হবে।
    /// </summary>
    public class IonFormationSimulation : MonoBehaviour
    {
        /// <summary>
        /// Static per-element data. typicalCharge is the charge of the usual simple ion: positive
        /// means electrons are lost and negative means electrons are gained. Zero means the element
        /// has no ion goal, so the animate and instant buttons do nothing and are disabled. The
        /// special tag "stable" or "share" selects the wording in GetEquationText and
        /// GetExplanation.
        /// </summary>
        [System.Serializable]
        public class ElementSpec
        {
            public string symbol;
            public string nameBn;
            public int atomicNumber;
            public int[] neutralShells;
            public int typicalCharge;
            public string targetNobleGas;
            public string category;
            public string special;

            public ElementSpec(
                string symbol,
                string banglaName,
                int atomicNumber,
                int[] shells,
                int typicalCharge,
                string targetNobleGas,
                string category,
                string special = "")
            {
                this.symbol = symbol;
                this.nameBn = banglaName;
                this.atomicNumber = atomicNumber;
                this.neutralShells = shells;
                this.typicalCharge = typicalCharge;
                this.targetNobleGas = targetNobleGas;
                this.category = category;
                this.special = special;
            }
        }

        /// <summary>
        /// Ordered by atomic number from 3 to 20, so an element's index is its atomic number minus
        /// 3. For example, Na is 11 − 3 = 8. The SelectX methods, the Range(0, 17) on selectedIndex
        /// and the dropdown order all rely on this order and on there being 18 entries.
        /// </summary>
        private readonly List<ElementSpec> elements = new List<ElementSpec>
        {
            new ElementSpec("Li", "লিথিয়াম", 3, new int[] { 2, 1 }, 1, "He", "metal"),
            new ElementSpec("Be", "বেরিলিয়াম", 4, new int[] { 2, 2 }, 2, "He", "metal"),
            new ElementSpec("B", "বোরন", 5, new int[] { 2, 3 }, 3, "He", "metalloid"),
            new ElementSpec("C", "কার্বন", 6, new int[] { 2, 4 }, 0, "—", "nonmetal", "share"),
            new ElementSpec("N", "নাইট্রোজেন", 7, new int[] { 2, 5 }, -3, "Ne", "nonmetal"),
            new ElementSpec("O", "অক্সিজেন", 8, new int[] { 2, 6 }, -2, "Ne", "nonmetal"),
            new ElementSpec("F", "ফ্লোরিন", 9, new int[] { 2, 7 }, -1, "Ne", "nonmetal"),
            new ElementSpec("Ne", "নিয়ন", 10, new int[] { 2, 8 }, 0, "Ne", "noble", "stable"),

            new ElementSpec("Na", "সোডিয়াম", 11, new int[] { 2, 8, 1 }, 1, "Ne", "metal"),
            new ElementSpec("Mg", "ম্যাগনেসিয়াম", 12, new int[] { 2, 8, 2 }, 2, "Ne", "metal"),
            new ElementSpec("Al", "অ্যালুমিনিয়াম", 13, new int[] { 2, 8, 3 }, 3, "Ne", "metal"),
            new ElementSpec("Si", "সিলিকন", 14, new int[] { 2, 8, 4 }, 0, "—", "metalloid", "share"),
            new ElementSpec("P", "ফসফরাস", 15, new int[] { 2, 8, 5 }, -3, "Ar", "nonmetal"),
            new ElementSpec("S", "সালফার", 16, new int[] { 2, 8, 6 }, -2, "Ar", "nonmetal"),
            new ElementSpec("Cl", "ক্লোরিন", 17, new int[] { 2, 8, 7 }, -1, "Ar", "nonmetal"),
            new ElementSpec("Ar", "আর্গন", 18, new int[] { 2, 8, 8 }, 0, "Ar", "noble", "stable"),

            new ElementSpec("K", "পটাশিয়াম", 19, new int[] { 2, 8, 8, 1 }, 1, "Ar", "metal"),
            new ElementSpec("Ca", "ক্যালসিয়াম", 20, new int[] { 2, 8, 8, 2 }, 2, "Ar", "metal")
        };

        /// <summary>
        /// Index into the elements list. The default of 8 is sodium. OnEnable clamps it into the
        /// valid range before first use.
        /// </summary>
        [Header("Starting Element")]
        [SerializeField]
        [Range(0, 17)]
        private int selectedIndex = 8;
        /// <summary>
        /// When false, OnEnable keeps an electron count left over from a previous enable. A count
        /// of zero or less is still replaced with the neutral count.
        /// </summary>
        [SerializeField] private bool resetToNeutralOnEnable = true;

        [Header("3D Model - Position")]
        [SerializeField] private Vector3 atomLocalPosition = Vector3.zero;

        [Header("3D Model - Nucleus")]
        [SerializeField] private float nucleusScale = 1.05f;

        [Header("3D Model - Shells")]
        [SerializeField] private float firstShellRadius = 1.65f;
        /// <summary>
        /// Each shell ring sits this far outside the previous one. With the defaults, the ring
        /// radii are 1.65, 2.85, 4.05 and 5.25 for shells 1 to 4.
        /// </summary>
        [SerializeField] private float shellSpacing = 1.2f;
        [SerializeField] private float shellWidth = 0.027f;
        /// <summary>
        /// Number of points on each ring. A higher value gives a smoother circle at the cost of
        /// more vertices per shell.
        /// </summary>
        [SerializeField, Range(32, 256)] private int shellSegments = 128;

        [Header("3D Model - Electrons")]
        [SerializeField] private float electronScale = 0.28f;
        [SerializeField] private bool animateElectronOrbit = true;
        /// <summary>
        /// Orbit speed of the innermost shell. Each outer shell adds 1.2, and odd-indexed shells
        /// run in the opposite direction (see CreateElectron).
        /// </summary>
        [SerializeField] private float baseOrbitSpeed = 4f;

        [Header("Electron Transfer Animation")]
        [SerializeField] private float transferDuration = 0.9f;
        [SerializeField] private float transferArcHeight = 0.8f;
        /// <summary>
        /// How far, along the radial direction, a moving electron starts (when gained) or ends
        /// (when lost), measured from its seat on the outer shell.
        /// </summary>
        [SerializeField] private float transferDistance = 6f;
        /// <summary>
        /// Pause after each single-electron step when a charge of ±2 or ±3 is reached in several
        /// moves.
        /// </summary>
        [SerializeField] private float delayBetweenElectrons = 0.28f;

        [Header("Universal Render Pipeline")]
        [Tooltip("Universal Render Pipeline/Lit shader assign করুন।")]
        [SerializeField] private Shader urpLitShader;

        [Header("Materials - Colors")]
        [SerializeField] private Color nucleusColor = new Color(1f, 0.30f, 0.38f);
        [SerializeField] private Color electronColor = new Color(0.22f, 0.78f, 1f);
        [SerializeField] private Color transferElectronColor = new Color(1f, 0.33f, 0.62f);
        [SerializeField] private Color shellColor = new Color(0.42f, 0.72f, 0.88f);

        [Header("Materials - Emission")]
        [SerializeField] private float nucleusEmission = 0.2f;
        [SerializeField] private float electronEmission = 0.35f;
        [SerializeField] private float transferEmission = 0.45f;

        [Header("UI - Element Selection")]
        [SerializeField] private TMP_Dropdown elementDropdown;

        [Header("UI - Main Controls")]
        [SerializeField] private Button resetButton;
        [SerializeField] private Button animateIonButton;
        [SerializeField] private Button instantIonButton;
        [SerializeField] private Button addElectronButton;
        [SerializeField] private Button removeElectronButton;

        [Header("UI - Individual Element Buttons")]
        [SerializeField] private Button lithiumButton;
        [SerializeField] private Button berylliumButton;
        [SerializeField] private Button boronButton;
        [SerializeField] private Button carbonButton;
        [SerializeField] private Button nitrogenButton;
        [SerializeField] private Button oxygenButton;
        [SerializeField] private Button fluorineButton;
        [SerializeField] private Button neonButton;
        [SerializeField] private Button sodiumButton;
        [SerializeField] private Button magnesiumButton;
        [SerializeField] private Button aluminiumButton;
        [SerializeField] private Button siliconButton;
        [SerializeField] private Button phosphorusButton;
        [SerializeField] private Button sulfurButton;
        [SerializeField] private Button chlorineButton;
        [SerializeField] private Button argonButton;
        [SerializeField] private Button potassiumButton;
        [SerializeField] private Button calciumButton;

        [Header("UI - Main Information")]
        [SerializeField] private TMP_Text elementNameText;
        [SerializeField] private TMP_Text elementSymbolText;
        [SerializeField] private TMP_Text ionSymbolText;
        [SerializeField] private TMP_Text ionTypeText;

        [Header("UI - Atomic Information")]
        [SerializeField] private TMP_Text atomicNumberText;
        [SerializeField] private TMP_Text protonCountText;
        [SerializeField] private TMP_Text electronCountText;
        [SerializeField] private TMP_Text valenceElectronText;
        [SerializeField] private TMP_Text shellConfigurationText;
        [SerializeField] private TMP_Text netChargeText;

        [Header("UI - Chemistry Information")]
        [SerializeField] private TMP_Text equationText;
        [SerializeField] private TMP_Text stabilityText;
        [SerializeField] private TMP_Text nobleGasText;
        [SerializeField] private TMP_Text explanationText;

        /// <summary>
        /// The only mutable chemistry state. NetCharge, the shell configuration, valence and all
        /// texts are derived from it together with the selected element's atomic number.
        /// </summary>
        private int electronCount;
        /// <summary>
        /// True while AnimateElectronCount runs. Every mutating call except ResetNeutralAtom
        /// refuses to act while it is set, and UpdateButtonStates greys out the controls.
        /// </summary>
        private bool isAnimating;

        /// <summary>
        /// Parent of all generated visuals. Destroying it also removes atomRoot and any in-flight
        /// transfer electron, which is why DestroyGeneratedContent only clears those two
        /// references.
        /// </summary>
        private GameObject generatedRoot;
        private GameObject atomRoot;
        private GameObject transferElectron;

        /// <summary>
        /// Created once per enable by CreateRuntimeMaterials and shared by every primitive through
        /// sharedMaterial. The generated objects do not own them, so they are destroyed separately
        /// in DestroyRuntimeMaterials.
        /// </summary>
        private Material nucleusMaterial;
        private Material electronMaterial;
        private Material shellMaterial;
        private Material transferMaterial;

        /// <summary>
        /// Reads the list at selectedIndex with no bounds check. Callers depend on OnEnable's clamp
        /// and on SelectElement's range test to keep the index valid.
        /// </summary>
        public ElementSpec CurrentElement
        {
            get { return elements[selectedIndex]; }
        }

        public int ProtonCount
        {
            get { return CurrentElement.atomicNumber; }
        }

        public int ElectronCount
        {
            get { return electronCount; }
        }

        /// <summary>
        /// Protons minus electrons. For example, Cl with 18 electrons gives 17 − 18 = −1, and Mg
        /// with 10 electrons gives 12 − 10 = +2.
        /// </summary>
        public int NetCharge
        {
            get { return ProtonCount - electronCount; }
        }

        public bool IsAnimating
        {
            get { return isAnimating; }
        }

        /// <summary>
        /// Runs only in play mode. The order matters: materials first, because RebuildAtom returns
        /// early without them. Listeners are registered before the UI is refreshed, so the dropdown
        /// is already synced to selectedIndex.
        /// </summary>
        private void OnEnable()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            selectedIndex = Mathf.Clamp(selectedIndex, 0, elements.Count - 1);

            // Starts from the neutral atom, with electrons equal to protons, unless the Inspector
            // option asks to keep a positive count from the last enable.
            if (resetToNeutralOnEnable || electronCount <= 0)
            {
                electronCount = CurrentElement.atomicNumber;
            }

            CreateRuntimeMaterials();
            RegisterUIEvents();
            RebuildAtom();
            RefreshUI();
        }

        /// <summary>
        /// Teardown mirrors OnEnable in reverse: listeners come off first, then any running
        /// transfer animation is stopped, then generated objects and finally materials are
        /// destroyed.
        /// </summary>
        private void OnDisable()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            UnregisterUIEvents();
            StopSimulation();
            DestroyGeneratedContent();
            DestroyRuntimeMaterials();
        }

        /// <summary>
        /// Repeats the OnDisable teardown. A second pass is harmless because every helper returns
        /// early on null references or on listeners that are already removed.
        /// </summary>
        private void OnDestroy()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            UnregisterUIEvents();
            StopSimulation();
            DestroyGeneratedContent();
            DestroyRuntimeMaterials();
        }

        /// <summary>
        /// Each listener is registered through AddButtonListener, which removes before adding.
        /// Repeated enables therefore never stack duplicate handlers on a button.
        /// </summary>
        private void RegisterUIEvents()
        {
            RegisterDropdown();

            AddButtonListener(resetButton, ResetNeutralAtom);
            AddButtonListener(animateIonButton, AnimateTypicalIonFormation);
            AddButtonListener(instantIonButton, ShowTypicalIonInstant);
            AddButtonListener(addElectronButton, AddElectron);
            AddButtonListener(removeElectronButton, RemoveElectron);

            AddButtonListener(lithiumButton, SelectLithium);
            AddButtonListener(berylliumButton, SelectBeryllium);
            AddButtonListener(boronButton, SelectBoron);
            AddButtonListener(carbonButton, SelectCarbon);
            AddButtonListener(nitrogenButton, SelectNitrogen);
            AddButtonListener(oxygenButton, SelectOxygen);
            AddButtonListener(fluorineButton, SelectFluorine);
            AddButtonListener(neonButton, SelectNeon);
            AddButtonListener(sodiumButton, SelectSodium);
            AddButtonListener(magnesiumButton, SelectMagnesium);
            AddButtonListener(aluminiumButton, SelectAluminium);
            AddButtonListener(siliconButton, SelectSilicon);
            AddButtonListener(phosphorusButton, SelectPhosphorus);
            AddButtonListener(sulfurButton, SelectSulfur);
            AddButtonListener(chlorineButton, SelectChlorine);
            AddButtonListener(argonButton, SelectArgon);
            AddButtonListener(potassiumButton, SelectPotassium);
            AddButtonListener(calciumButton, SelectCalcium);
        }

        /// <summary>
        /// Must name exactly the same method groups as RegisterUIEvents. RemoveListener matches by
        /// delegate target and method, so a handler left out here would keep firing after disable.
        /// </summary>
        private void UnregisterUIEvents()
        {
            UnregisterDropdown();

            RemoveButtonListener(resetButton, ResetNeutralAtom);
            RemoveButtonListener(animateIonButton, AnimateTypicalIonFormation);
            RemoveButtonListener(instantIonButton, ShowTypicalIonInstant);
            RemoveButtonListener(addElectronButton, AddElectron);
            RemoveButtonListener(removeElectronButton, RemoveElectron);

            RemoveButtonListener(lithiumButton, SelectLithium);
            RemoveButtonListener(berylliumButton, SelectBeryllium);
            RemoveButtonListener(boronButton, SelectBoron);
            RemoveButtonListener(carbonButton, SelectCarbon);
            RemoveButtonListener(nitrogenButton, SelectNitrogen);
            RemoveButtonListener(oxygenButton, SelectOxygen);
            RemoveButtonListener(fluorineButton, SelectFluorine);
            RemoveButtonListener(neonButton, SelectNeon);
            RemoveButtonListener(sodiumButton, SelectSodium);
            RemoveButtonListener(magnesiumButton, SelectMagnesium);
            RemoveButtonListener(aluminiumButton, SelectAluminium);
            RemoveButtonListener(siliconButton, SelectSilicon);
            RemoveButtonListener(phosphorusButton, SelectPhosphorus);
            RemoveButtonListener(sulfurButton, SelectSulfur);
            RemoveButtonListener(chlorineButton, SelectChlorine);
            RemoveButtonListener(argonButton, SelectArgon);
            RemoveButtonListener(potassiumButton, SelectPotassium);
            RemoveButtonListener(calciumButton, SelectCalcium);
        }

        /// <summary>
        /// A null button is skipped, so any of these UI references can be left unassigned in the
        /// Inspector.
        /// </summary>
        private void AddButtonListener(Button button, UnityEngine.Events.UnityAction action)
        {
            if (button == null)
            {
                return;
            }

            // Removing first makes registration idempotent. A handler added twice would run twice
            // per click, for example adding two electrons at once.
            button.onClick.RemoveListener(action);
            button.onClick.AddListener(action);
        }

        private void RemoveButtonListener(Button button, UnityEngine.Events.UnityAction action)
        {
            if (button == null)
            {
                return;
            }

            button.onClick.RemoveListener(action);
        }

        private void RegisterDropdown()
        {
            if (elementDropdown == null)
            {
                return;
            }

            // Same remove-then-add pattern as the buttons. SetValueWithoutNotify then shows the
            // current element without firing OnElementDropdownChanged, and so without an extra
            // rebuild.
            elementDropdown.onValueChanged.RemoveListener(OnElementDropdownChanged);
            elementDropdown.onValueChanged.AddListener(OnElementDropdownChanged);
            elementDropdown.SetValueWithoutNotify(selectedIndex);
        }

        private void UnregisterDropdown()
        {
            if (elementDropdown == null)
            {
                return;
            }

            elementDropdown.onValueChanged.RemoveListener(OnElementDropdownChanged);
        }

        /// <summary>
        /// Dropdown option order must match the elements list, because the option index is passed
        /// straight through as the element index.
        /// </summary>
        private void OnElementDropdownChanged(int index)
        {
            SelectElement(index);
        }

        // -----------------------------------------------------------------
        // Runtime material
        // -----------------------------------------------------------------
        private void CreateRuntimeMaterials()
        {
            // Clears any materials from an earlier enable so that repeated enable cycles do not
            // accumulate Material instances.
            DestroyRuntimeMaterials();

            // A shader assigned in the Inspector takes priority. The lookup by name is only the
            // fallback.
            Shader targetShader = urpLitShader;

            if (targetShader == null)
            {
                targetShader = Shader.Find("Universal Render Pipeline/Lit");
            }

            // Without a shader, all four materials stay null. RebuildAtom then returns early, so
            // no atom is drawn, while the text UI still updates.
            if (targetShader == null)
            {
                Debug.LogError("Universal Render Pipeline/Lit shader পাওয়া যায়নি.", this);
                return;
            }

            nucleusMaterial = CreateURPMaterial(targetShader, nucleusColor, nucleusEmission);
            electronMaterial = CreateURPMaterial(targetShader, electronColor, electronEmission);
            transferMaterial = CreateURPMaterial(targetShader, transferElectronColor, transferEmission);
            shellMaterial = CreateURPMaterial(targetShader, shellColor, 0f);
        }

        /// <summary>
        /// Every property write is guarded with HasProperty, so a shader lacking a URP property
        /// simply keeps its default instead of being set. Smoothness is fixed at 0.55 for all four
        /// materials.
        /// </summary>
        private Material CreateURPMaterial(Shader shader, Color color, float emissionStrength)
        {
            Material material = new Material(shader);
            material.name = "Runtime_URP_Lit";

            if (material.HasProperty("_BaseColor"))
            {
                material.SetColor("_BaseColor", color);
            }

            if (material.HasProperty("_Smoothness"))
            {
                material.SetFloat("_Smoothness", 0.55f);
            }

            // Emission is switched on only for a positive strength, so the shell material
            // (strength 0) stays unlit-emissive. The emission colour is the base colour scaled
            // down. With the defaults, the nucleus gets (1, 0.30, 0.38) × 0.2 = (0.2, 0.06,
            // 0.076).
            if (emissionStrength > 0f && material.HasProperty("_EmissionColor"))
            {
                material.EnableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", color * emissionStrength);
            }

            return material;
        }

        /// <summary>
        /// References are cleared after destruction so RebuildAtom's null check sees that materials
        /// are gone.
        /// </summary>
        private void DestroyRuntimeMaterials()
        {
            DestroyRuntimeObject(nucleusMaterial);
            DestroyRuntimeObject(electronMaterial);
            DestroyRuntimeObject(shellMaterial);
            DestroyRuntimeObject(transferMaterial);

            nucleusMaterial = null;
            electronMaterial = null;
            shellMaterial = null;
            transferMaterial = null;
        }

        // -----------------------------------------------------------------
        // Public UI controls
        // -----------------------------------------------------------------
        public void SelectElement(int index)
        {
            // Ignored while disabled or mid-animation, so an element switch cannot tear down the
            // atom the coroutine is moving electrons around.
            if (!isActiveAndEnabled || isAnimating)
            {
                return;
            }

            // Out-of-range indices, for example from a dropdown with extra options, are dropped
            // without any change.
            if (index < 0 || index >= elements.Count)
            {
                return;
            }

            selectedIndex = index;
            // Switching element always resets to the neutral atom; no charge carries over from the
            // previous element.
            electronCount = CurrentElement.atomicNumber;

            if (elementDropdown != null)
            {
                // The dropdown is updated silently so that a button-driven selection does not
                // re-enter SelectElement through onValueChanged.
                elementDropdown.SetValueWithoutNotify(selectedIndex);
            }

            RebuildAtom();
            RefreshUI();
        }

        /// <summary>
        /// Fixed indices into the elements list: atomic number minus 3, so Li at 3 maps to 0 and Ca
        /// at 20 maps to 17.
        /// </summary>
        public void SelectLithium() { SelectElement(0); }
        public void SelectBeryllium() { SelectElement(1); }
        public void SelectBoron() { SelectElement(2); }
        public void SelectCarbon() { SelectElement(3); }
        public void SelectNitrogen() { SelectElement(4); }
        public void SelectOxygen() { SelectElement(5); }
        public void SelectFluorine() { SelectElement(6); }
        public void SelectNeon() { SelectElement(7); }
        public void SelectSodium() { SelectElement(8); }
        public void SelectMagnesium() { SelectElement(9); }
        public void SelectAluminium() { SelectElement(10); }
        public void SelectSilicon() { SelectElement(11); }
        public void SelectPhosphorus() { SelectElement(12); }
        public void SelectSulfur() { SelectElement(13); }
        public void SelectChlorine() { SelectElement(14); }
        public void SelectArgon() { SelectElement(15); }
        public void SelectPotassium() { SelectElement(16); }
        public void SelectCalcium() { SelectElement(17); }

        /// <summary>
        /// Unlike the other controls, this does not refuse during an animation. It stops the
        /// coroutine itself and then restores the neutral count, so it can interrupt an ion
        /// animation when called directly.
        /// </summary>
        public void ResetNeutralAtom()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            StopSimulation();
            electronCount = CurrentElement.atomicNumber;

            RebuildAtom();
            RefreshUI();
        }

        public void AddElectron()
        {
            if (!isActiveAndEnabled || isAnimating)
            {
                return;
            }

            // ±4 পর্যন্ত দেখানো যথেষ্ট।
            if (electronCount >= CurrentElement.atomicNumber + 4)
            {
                return;
            }

            electronCount++;
            RebuildAtom();
            RefreshUI();
        }

        public void RemoveElectron()
        {
            if (!isActiveAndEnabled || isAnimating)
            {
                return;
            }

            // শিক্ষার্থীদের জন্য 1 পর্যন্ত নামানো নিরাপদ.
            if (electronCount <= 1)
            {
                return;
            }

            electronCount--;
            RebuildAtom();
            RefreshUI();
        }

        public void ShowTypicalIonInstant()
        {
            if (!isActiveAndEnabled || isAnimating)
            {
                return;
            }

            // Elements with typicalCharge 0 (C, Ne, Si, Ar) have no target ion, so the call does
            // nothing.
            if (CurrentElement.typicalCharge == 0)
            {
                return;
            }

            // Target count = protons − typical charge. For example, Al gives 13 − 3 = 10 and N
            // gives 7 − (−3) = 10. The jump happens from any current count, not only from neutral.
            electronCount = CurrentElement.atomicNumber - CurrentElement.typicalCharge;
            RebuildAtom();
            RefreshUI();
        }

        /// <summary>
        /// Same target as ShowTypicalIonInstant, but reached one electron per step by the
        /// coroutine. Starting at neutral Mg (12 → 10), it runs two removal steps.
        /// </summary>
        public void AnimateTypicalIonFormation()
        {
            if (!isActiveAndEnabled || isAnimating)
            {
                return;
            }

            if (CurrentElement.typicalCharge == 0)
            {
                return;
            }

            int targetElectronCount = CurrentElement.atomicNumber - CurrentElement.typicalCharge;
            StartCoroutine(AnimateElectronCount(targetElectronCount));
        }

        private IEnumerator AnimateElectronCount(int targetElectronCount)
        {
            // The flag is set and the UI refreshed before the first yield, so all controls are
            // greyed out for the whole run.
            isAnimating = true;
            RefreshUI();

            // Each pass moves exactly one electron and re-tests, so the loop ends exactly on the
            // target whether it lies above or below the current count.
            while (electronCount != targetElectronCount)
            {
                if (!isActiveAndEnabled)
                {
                    isAnimating = false;
                    yield break;
                }

                // The direction is re-decided on every pass from the current count. A count that
                // changes mid-run therefore still converges on the target.
                bool gaining = targetElectronCount > electronCount;

                Vector3 startPosition;
                Vector3 endPosition;

                if (gaining)
                {
                    // A gained electron flies in to the seat it will occupy once the count is one
                    // higher. For neutral O (8 → 9 electrons), the shells become [2, 7], and the
                    // seat is on ring 2 (radius 2.85) at −90 + (360/7)·6 + 11 ≈ 229.6°.
                    endPosition = GetApproxOuterElectronPosition(electronCount + 1);

                    Vector3 direction = (endPosition - atomLocalPosition).normalized;

                    // If the seat coincides with the atom centre, normalising gives a near-zero
                    // vector. A fixed direction is then used so that the start point is still
                    // transferDistance away.
                    if (direction.sqrMagnitude < 0.01f)
                    {
                        direction = Vector3.left;
                    }

                    startPosition = endPosition + direction * transferDistance;
                }
                else
                {
                    // A lost electron starts from the seat of the current last electron. It then
                    // leaves radially outward, and the atom is rebuilt one electron smaller only
                    // after the flight.
                    startPosition = GetApproxOuterElectronPosition(electronCount);

                    Vector3 direction = (startPosition - atomLocalPosition).normalized;

                    if (direction.sqrMagnitude < 0.01f)
                    {
                        direction = Vector3.right;
                    }

                    endPosition = startPosition + direction * transferDistance;
                }

                CreateTransferElectron(gaining, startPosition);

                float timer = 0f;

                // Time-based tween over transferDuration. Guarding the divisor against values
                // below 0.01 keeps normalized finite if the duration is set to zero or near zero.
                while (timer < transferDuration)
                {
                    if (!isActiveAndEnabled)
                    {
                        isAnimating = false;
                        yield break;
                    }

                    timer += Time.deltaTime;

                    float normalized = Mathf.Clamp01(
                        timer / Mathf.Max(0.01f, transferDuration));

                    float eased = EaseInOutQuad(normalized);
                    // A sine bump adds upward lift that is zero at both ends and largest at the
                    // midpoint. At normalized 0.5 with the default height, the electron sits 0.8
                    // above the straight line.
                    Vector3 arcOffset = Vector3.up * Mathf.Sin(normalized * Mathf.PI) *
                                        transferArcHeight;

                    // Guards against the transfer electron being destroyed mid-flight, for example
                    // by the generated root being torn down; the timer then simply runs out.
                    if (transferElectron != null)
                    {
                        transferElectron.transform.localPosition = Vector3.Lerp(
                            startPosition,
                            endPosition,
                            eased) + arcOffset;
                    }

                    yield return null;
                }

                // The moving sphere is removed before the rebuild. The new or removed electron
                // then appears only in the rebuilt atom, never twice.
                DestroyTransferElectron();

                electronCount += gaining ? 1 : -1;
                RebuildAtom();
                RefreshUI();

                if (delayBetweenElectrons > 0f)
                {
                    yield return new WaitForSeconds(delayBetweenElectrons);
                }
            }

            // Reached only on normal completion. Early exits and StopSimulation clear the flag
            // themselves.
            isAnimating = false;
            RefreshUI();
        }

        /// <summary>
        /// At most one transfer electron exists; any previous one is destroyed first. It is
        /// parented to generatedRoot rather than atomRoot, so RebuildAtom's per-step teardown of
        /// the atom does not delete it. Its coordinates include atomLocalPosition for the same
        /// reason.
        /// </summary>
        private void CreateTransferElectron(bool incoming, Vector3 localPosition)
        {
            DestroyTransferElectron();
            EnsureGeneratedRoot();

            transferElectron = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            transferElectron.name = incoming ? "Incoming_Electron" : "Outgoing_Electron";
            transferElectron.transform.SetParent(generatedRoot.transform, false);
            transferElectron.transform.localPosition = localPosition;
            // Drawn 1.2 times the size of a shell electron, with its own material, so the moving
            // electron stands out from the orbiting ones.
            transferElectron.transform.localScale = Vector3.one * electronScale * 1.2f;

            RemoveCollider(transferElectron);
            transferElectron.GetComponent<Renderer>().sharedMaterial = transferMaterial;
        }

        private void DestroyTransferElectron()
        {
            if (transferElectron == null)
            {
                return;
            }

            DestroyRuntimeObject(transferElectron);
            transferElectron = null;
        }

        // -----------------------------------------------------------------
        // UI refresh
        // -----------------------------------------------------------------
        private void RefreshUI()
        {
            // Every text is derived afresh from selectedIndex and electronCount, so calling this
            // repeatedly is harmless. It does nothing while the component is inactive.
            if (!isActiveAndEnabled)
            {
                return;
            }

            // Resyncs the dropdown silently, without firing onValueChanged, when the selection
            // changed through a button.
            if (elementDropdown != null && elementDropdown.value != selectedIndex)
            {
                elementDropdown.SetValueWithoutNotify(selectedIndex);
            }

            SetBanglaText(elementNameText, CurrentElement.nameBn);
            SetRawText(elementSymbolText, CurrentElement.symbol);

            SetRawText(atomicNumberText, CurrentElement.atomicNumber.ToString());
            SetRawText(protonCountText, ProtonCount.ToString());
            SetRawText(electronCountText, electronCount.ToString());
            SetRawText(valenceElectronText, GetValenceElectronCount().ToString());

            int[] shells = GetShellConfiguration();
            // Shows the shell split, comma-separated. For example, 11 electrons read "2, 8, 1".
            SetRawText(shellConfigurationText, string.Join(", ", shells));
            SetRawText(netChargeText, GetChargeText());

            SetRawText(ionSymbolText, GetIonSymbol());
            SetBanglaText(ionTypeText, GetIonTypeText());
            SetBanglaText(equationText, GetEquationText());
            SetBanglaText(stabilityText, GetStabilityText());
            SetRawText(nobleGasText, CurrentElement.targetNobleGas);
            SetBanglaText(explanationText, GetExplanation());

            UpdateButtonStates();
        }

        /// <summary>
        /// Bengali strings pass through the project's multi-language text processing before
        /// assignment. Symbols and numbers go through SetRawText unprocessed.
        /// </summary>
        private void SetBanglaText(TMP_Text target, string text)
        {
            if (target == null)
            {
                return;
            }

            // Unicode text conversion.
            target.text = Utilities.TextRenderSystem.MultiLangText.Process(text);
        }

        private void SetRawText(TMP_Text target, string text)
        {
            if (target == null)
            {
                return;
            }

            target.text = text;
        }

        /// <summary>
        /// Called at the end of every RefreshUI, so the buttons track isAnimating and electronCount
        /// without separate bookkeeping.
        /// </summary>
        private void UpdateButtonStates()
        {
            SetInteractable(resetButton, !isAnimating);
            SetInteractable(addElectronButton, !isAnimating);
            SetInteractable(removeElectronButton, !isAnimating && electronCount > 1);

            // The animate and instant buttons are enabled only for elements with a non-zero
            // typical charge, matching the early returns in those two methods.
            bool hasIonGoal = !isAnimating && CurrentElement.typicalCharge != 0;
            SetInteractable(animateIonButton, hasIonGoal);
            SetInteractable(instantIonButton, hasIonGoal);

            if (elementDropdown != null)
            {
                elementDropdown.interactable = !isAnimating;
            }

            SetInteractable(lithiumButton, !isAnimating);
            SetInteractable(berylliumButton, !isAnimating);
            SetInteractable(boronButton, !isAnimating);
            SetInteractable(carbonButton, !isAnimating);
            SetInteractable(nitrogenButton, !isAnimating);
            SetInteractable(oxygenButton, !isAnimating);
            SetInteractable(fluorineButton, !isAnimating);
            SetInteractable(neonButton, !isAnimating);
            SetInteractable(sodiumButton, !isAnimating);
            SetInteractable(magnesiumButton, !isAnimating);
            SetInteractable(aluminiumButton, !isAnimating);
            SetInteractable(siliconButton, !isAnimating);
            SetInteractable(phosphorusButton, !isAnimating);
            SetInteractable(sulfurButton, !isAnimating);
            SetInteractable(chlorineButton, !isAnimating);
            SetInteractable(argonButton, !isAnimating);
            SetInteractable(potassiumButton, !isAnimating);
            SetInteractable(calciumButton, !isAnimating);
        }

        private void SetInteractable(Button button, bool value)
        {
            if (button == null)
            {
                return;
            }

            button.interactable = value;
        }

        // -----------------------------------------------------------------
        // Calculations
        // -----------------------------------------------------------------
        public int[] GetShellConfiguration()
        {
            return GetShellConfiguration(electronCount);
        }

        /// <summary>
        /// Fills shells in order with fixed capacities 2, 8, 8, 18, 18, 32, each taking as many
        /// electrons as remain. For example, 20 gives [2, 8, 8, 2] and 24 gives [2, 8, 8, 6]. Zero
        /// or negative input gives an empty array. Electrons beyond the summed capacity of 86 are
        /// not placed.
        /// </summary>
        private int[] GetShellConfiguration(int totalElectrons)
        {
            // K=2, L=8, M=8, N=18, O=18, P=32
            int[] maximumCapacity = { 2, 8, 8, 18, 18, 32 };

            List<int> shells = new List<int>();
            int remaining = Mathf.Max(0, totalElectrons);

            foreach (int capacity in maximumCapacity)
            {
                if (remaining <= 0)
                {
                    break;
                }

                int filled = Mathf.Min(capacity, remaining);
                shells.Add(filled);
                remaining -= filled;
            }

            return shells.ToArray();
        }

        /// <summary>
        /// The last non-empty shell is taken as the valence shell. For example, 10 electrons ([2,
        /// 8]) give 8. No electrons give 0.
        /// </summary>
        public int GetValenceElectronCount()
        {
            int[] shells = GetShellConfiguration();

            if (shells.Length == 0)
            {
                return 0;
            }

            return shells[shells.Length - 1];
        }

        /// <summary>
        /// Treats a single shell as full at 2 and any outer shell as full at exactly 8. For
        /// example, Na⁺ ([2, 8]) and Cl⁻ ([2, 8, 8]) are full, but Na ([2, 8, 1]) is not.
        /// </summary>
        public bool HasFilledOuterShell()
        {
            int[] shells = GetShellConfiguration();

            if (shells.Length == 0)
            {
                return false;
            }

            // K shell-এ 2টি electron দিয়ে He duplet pattern দেখানো হয়েছে.
            if (shells.Length == 1)
            {
                return shells[0] == 2;
            }

            return shells[shells.Length - 1] == 8;
        }

        /// <summary>
        /// Magnitude 1 omits the digit, so it reads "Na+" and "Cl−", while larger charges read
        /// "Mg2+" and "O2−". The negative sign here is the Unicode minus character.
        /// </summary>
        public string GetIonSymbol()
        {
            int charge = NetCharge;

            if (charge == 0)
            {
                return CurrentElement.symbol;
            }

            int magnitude = Mathf.Abs(charge);
            string number = magnitude == 1 ? "" : magnitude.ToString();
            string sign = charge > 0 ? "+" : "−";

            return CurrentElement.symbol + number + sign;
        }

        /// <summary>
        /// Positive charges get an explicit "+". Negative ones use int.ToString, which yields the
        /// ASCII hyphen, for example "-2", unlike the Unicode minus in GetIonSymbol.
        /// </summary>
        private string GetChargeText()
        {
            if (NetCharge == 0)
            {
                return "0";
            }

            if (NetCharge > 0)
            {
                return "+" + NetCharge;
            }

            return NetCharge.ToString();
        }

        private string GetIonTypeText()
        {
            if (NetCharge > 0)
            {
                return "ধনাত্মক আয়ন বা ক্যাটায়ন";
            }

            if (NetCharge < 0)
            {
                return "ঋণাত্মক আয়ন বা অ্যানায়ন";
            }

            return "নিরপেক্ষ পরমাণু";
        }

        /// <summary>
        /// Describes the element's typical ion, not the current count. For example, Na gives "Na →
        /// Na+ + e−" and O gives "O + 2 e− → O2−". Zero-charge elements get a sentence chosen by
        /// the special tag.
        /// </summary>
        public string GetEquationText()
        {
            int targetCharge = CurrentElement.typicalCharge;

            if (targetCharge > 0)
            {
                string count = targetCharge == 1 ? "" : targetCharge + " ";
                string ionSign = targetCharge == 1 ? "+" : targetCharge + "+";

                return CurrentElement.symbol + " → " +
                       CurrentElement.symbol + ionSign + " + " + count + "e−";
            }

            if (targetCharge < 0)
            {
                int magnitude = Mathf.Abs(targetCharge);
                string count = magnitude == 1 ? "" : magnitude + " ";
                string ionSign = magnitude == 1 ? "−" : magnitude + "−";

                return CurrentElement.symbol + " + " + count + "e− → " +
                       CurrentElement.symbol + ionSign;
            }

            if (CurrentElement.special == "stable")
            {
                return CurrentElement.symbol + "-এর বহিঃস্থ ইলেকট্রন স্তর পূর্ণ।";
            }

            return CurrentElement.symbol + " সাধারণত সরল একপরমাণুক ±4 আয়ন গঠন করে না।";
        }

        /// <summary>
        /// Uses the same full-shell rule as HasFilledOuterShell. Otherwise it reports the target as
        /// 2 for a single shell and 8 for any other outer shell.
        /// </summary>
        private string GetStabilityText()
        {
            int valence = GetValenceElectronCount();

            if (HasFilledOuterShell())
            {
                return "বহিঃস্থ স্তরে " + valence + "টি ইলেকট্রন রয়েছে। " +
                       "স্তরটি পূর্ণ হওয়ায় এটি তুলনামূলক স্থিতিশীল।";
            }

            int shellsCount = GetShellConfiguration().Length;
            int targetComplete = shellsCount == 1 ? 2 : 8;

            return "বহিঃস্থ স্তরে " + valence + "টি ইলেকট্রন রয়েছে। " +
                   "পূর্ণ স্তরের জন্য " + targetComplete + "টি ইলেকট্রন প্রয়োজন।";
        }

        /// <summary>
        /// Branches on the current net charge. The neutral case is worded by the special tag. The
        /// positive and negative cases report how many electrons were lost or gained, and append
        /// the noble-gas note.
        /// </summary>
        private string GetExplanation()
        {
            int valence = GetValenceElectronCount();

            if (NetCharge == 0)
            {
                if (CurrentElement.special == "stable")
                {
                    return CurrentElement.nameBn + " পরমাণুতে " +
                           ProtonCount + "টি প্রোটন এবং " +
                           electronCount + "টি ইলেকট্রন রয়েছে। " +
                           "প্রোটন ও ইলেকট্রনের সংখ্যা সমান হওয়ায় পরমাণুটি বৈদ্যুতিকভাবে নিরপেক্ষ। " +
                           "এর বহিঃস্থ স্তরে " + valence + "টি ইলেকট্রন রয়েছে এবং স্তরটি পূর্ণ।";
                }

                if (CurrentElement.special == "share")
                {
                    return CurrentElement.nameBn + " পরমাণুতে " +
                           ProtonCount + "টি প্রোটন এবং " +
                           electronCount + "টি ইলেকট্রন রয়েছে। " +
                           "বহিঃস্থ স্তরে " + valence + "টি ইলেকট্রন রয়েছে। " +
                           "এ ধরনের পরমাণু সাধারণত সরল ±4 আয়ন গঠনের পরিবর্তে " +
                           "ইলেকট্রন ভাগ করে সমযোজী বন্ধন গঠন করে।";
                }

                return CurrentElement.nameBn + " পরমাণুতে " +
                       ProtonCount + "টি প্রোটন এবং " +
                       electronCount + "টি ইলেকট্রন রয়েছে। " +
                       "প্রোটন ও ইলেকট্রনের সংখ্যা সমান হওয়ায় পরমাণুটি বৈদ্যুতিকভাবে নিরপেক্ষ। " +
                       "এর বহিঃস্থ স্তরে " + valence + "টি ইলেকট্রন রয়েছে।";
            }

            if (NetCharge > 0)
            {
                int removed = ProtonCount - electronCount;

                return CurrentElement.nameBn + " পরমাণু " +
                       removed + "টি ইলেকট্রন হারিয়েছে। " +
                       "এখন এতে " + ProtonCount + "টি প্রোটন এবং " +
                       electronCount + "টি ইলেকট্রন রয়েছে। " +
                       "প্রোটনের সংখ্যা ইলেকট্রনের সংখ্যার চেয়ে বেশি হওয়ায় " +
                       GetIonSymbol() + " একটি ধনাত্মক আয়ন বা ক্যাটায়ন।" +
                       GetNobleGasNote();
            }

            {
                int gained = electronCount - ProtonCount;

                return CurrentElement.nameBn + " পরমাণু " +
                       gained + "টি ইলেকট্রন গ্রহণ করেছে। " +
                       "এখন এতে " + ProtonCount + "টি প্রোটন এবং " +
                       electronCount + "টি ইলেকট্রন রয়েছে। " +
                       "ইলেকট্রনের সংখ্যা প্রোটনের সংখ্যার চেয়ে বেশি হওয়ায় " +
                       GetIonSymbol() + " একটি ঋণাত্মক আয়ন বা অ্যানায়ন।" +
                       GetNobleGasNote();
            }
        }

        /// <summary>
        /// The noble-gas sentence is appended only when the current charge equals the typical ion's
        /// charge. Mg at +1 gets no note; at +2 it gets the "Ne" note.
        /// </summary>
        private string GetNobleGasNote()
        {
            if (NetCharge == CurrentElement.typicalCharge &&
                CurrentElement.typicalCharge != 0)
            {
                return " এর ইলেকট্রন বিন্যাস এখন " +
                       CurrentElement.targetNobleGas +
                       "-এর মতো স্থিতিশীল ইলেকট্রন বিন্যাস অর্জন করেছে।";
            }

            return "";
        }

        // -----------------------------------------------------------------
        // Model creation
        // -----------------------------------------------------------------
        private void RebuildAtom()
        {
            // Rebuild is skipped while inactive, or while any material needed for the atom is
            // missing. The transfer material is not part of this check.
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (nucleusMaterial == null ||
                electronMaterial == null ||
                shellMaterial == null)
            {
                return;
            }

            // The whole atom is recreated from scratch on every change rather than patched, so the
            // electron layout always matches GetShellConfiguration exactly.
            DestroyAtomOnly();
            EnsureGeneratedRoot();

            atomRoot = new GameObject("Atom_" + CurrentElement.symbol);
            atomRoot.transform.SetParent(generatedRoot.transform, false);
            atomRoot.transform.localPosition = atomLocalPosition;
            atomRoot.transform.localRotation = Quaternion.identity;
            atomRoot.transform.localScale = Vector3.one;

            CreateNucleus();

            int[] currentShells = GetShellConfiguration(electronCount);

            for (int shellIndex = 0; shellIndex < currentShells.Length; shellIndex++)
            {
                float radius = firstShellRadius + shellIndex * shellSpacing;
                CreateShell(radius, shellIndex);

                int electronInShell = currentShells[shellIndex];

                for (int electronIndex = 0; electronIndex < electronInShell; electronIndex++)
                {
                    // Electrons are spread evenly, starting at −90°. For Na ([2, 8, 1]), the first
                    // ring has electrons at −90° and 90°, the 8-electron ring is spaced 45°, and
                    // the single outer electron sits at −90° on ring 3.
                    float angle = (-90f + (360f / electronInShell) * electronIndex);

                    // প্রতিটি shell-এর ইলেকট্রন যাতে একই radial line-এ overlap না করে.
                    if (shellIndex % 2 == 1)
                    {
                        // Odd-indexed rings are rotated 11°, so the 8-electron ring in Na starts
                        // at −79° instead of sharing the −90° line with the other rings.
                        angle += 11f;
                    }

                    CreateElectron(radius, angle, shellIndex, electronIndex);
                }
            }
        }

        /// <summary>
        /// Created lazily under this component's transform with an identity local transform.
        /// Generated positions are therefore relative to this object.
        /// </summary>
        private void EnsureGeneratedRoot()
        {
            if (generatedRoot != null)
            {
                return;
            }

            generatedRoot = new GameObject("Generated_IonSimulation");
            generatedRoot.transform.SetParent(transform, false);
            generatedRoot.transform.localPosition = Vector3.zero;
            generatedRoot.transform.localRotation = Quaternion.identity;
            generatedRoot.transform.localScale = Vector3.one;
        }

        private void CreateNucleus()
        {
            GameObject nucleus = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            nucleus.name = "Nucleus";
            nucleus.transform.SetParent(atomRoot.transform, false);
            nucleus.transform.localPosition = Vector3.zero;
            nucleus.transform.localScale = Vector3.one * nucleusScale;

            RemoveCollider(nucleus);
            nucleus.GetComponent<Renderer>().sharedMaterial = nucleusMaterial;
        }

        /// <summary>
        /// Draws a closed circle in the local XY plane. The line uses local space, so the ring
        /// follows atomRoot when it moves, and shadows are turned off on the thin line.
        /// </summary>
        private void CreateShell(float radius, int shellIndex)
        {
            GameObject shell = new GameObject("Shell_" + (shellIndex + 1));
            shell.transform.SetParent(atomRoot.transform, false);

            LineRenderer line = shell.AddComponent<LineRenderer>();
            line.sharedMaterial = shellMaterial;
            line.useWorldSpace = false;
            line.loop = true;
            line.widthMultiplier = shellWidth;
            line.positionCount = shellSegments;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;

            for (int i = 0; i < shellSegments; i++)
            {
                // Points are spaced 2π divided by the segment count apart. With 128 segments, that
                // is about 2.8° per point, and loop = true joins the last point back to the first.
                float angle = i * Mathf.PI * 2f / shellSegments;

                Vector3 point = new Vector3(
                    Mathf.Cos(angle) * radius,
                    Mathf.Sin(angle) * radius,
                    0f);

                line.SetPosition(i, point);
            }
        }

        private void CreateElectron(
            float radius,
            float angleDegrees,
            int shellIndex,
            int electronIndex)
        {
            GameObject electron = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            electron.name = "Electron_Shell_" + (shellIndex + 1) + "_" + electronIndex;
            electron.transform.SetParent(atomRoot.transform, false);

            float radians = angleDegrees * Mathf.Deg2Rad;

            // Placed on the ring in the XY plane, offset −0.04 along z so the sphere sits slightly
            // off the ring plane.
            electron.transform.localPosition = new Vector3(
                Mathf.Cos(radians) * radius,
                Mathf.Sin(radians) * radius,
                -0.04f);

            electron.transform.localScale = Vector3.one * electronScale;

            RemoveCollider(electron);
            electron.GetComponent<Renderer>().sharedMaterial = electronMaterial;

            // The orbit component is added only when orbiting is enabled. Shell 0 gets +4, shell 1
            // gets −5.2, and shell 2 gets +6.4, so neighbouring rings turn in opposite directions
            // at rising speed.
            if (animateElectronOrbit)
            {
                OrbitMarker orbit = electron.AddComponent<OrbitMarker>();
                orbit.center = atomRoot.transform;
                orbit.angularSpeed = (shellIndex % 2 == 0 ? 1f : -1f) *
                                     (baseOrbitSpeed + shellIndex * 1.2f);
            }
        }

        /// <summary>
        /// Repeats RebuildAtom's placement formula for the last electron of a given count, in
        /// generatedRoot space. It gives the seat before any orbiting, so during an orbit the
        /// actual sphere may be elsewhere.
        /// </summary>
        private Vector3 GetApproxOuterElectronPosition(int totalElectronCount)
        {
            int[] shells = GetShellConfiguration(totalElectronCount);

            if (shells.Length == 0)
            {
                return atomLocalPosition;
            }

            int shellIndex = shells.Length - 1;
            int electronInShell = shells[shellIndex];
            float radius = firstShellRadius + shellIndex * shellSpacing;

            // The last electron on a ring of n sits at −90 + (360/n)(n − 1). For n = 1, that is
            // −90°. The Max(1, …) keeps the divisor non-zero.
            float angle = -90f + (360f / Mathf.Max(1, electronInShell)) *
                          (electronInShell - 1);

            if (shellIndex % 2 == 1)
            {
                angle += 11f;
            }

            float radians = angle * Mathf.Deg2Rad;

            return atomLocalPosition + new Vector3(
                Mathf.Cos(radians) * radius,
                Mathf.Sin(radians) * radius,
                -0.04f);
        }

        /// <summary>
        /// Quadratic ease-in-out: slow at both ends and fastest at the middle. For example, t =
        /// 0.25 gives 0.125 and t = 0.75 gives 0.875.
        /// </summary>
        private float EaseInOutQuad(float t)
        {
            if (t < 0.5f)
            {
                return 2f * t * t;
            }

            return 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
        }

        /// <summary>
        /// Stops every coroutine on this component and clears the flag. The electron count keeps
        /// whatever value the last completed step reached.
        /// </summary>
        private void StopSimulation()
        {
            StopAllCoroutines();
            isAnimating = false;

            DestroyTransferElectron();
        }

        // -----------------------------------------------------------------
        // Destroy helpers
        // -----------------------------------------------------------------
        private void DestroyAtomOnly()
        {
            if (atomRoot == null)
            {
                return;
            }

            // Deactivated first because Destroy in play mode only takes effect at the end of the
            // frame. The old atom would otherwise render alongside the freshly built one.
            atomRoot.SetActive(false);
            DestroyRuntimeObject(atomRoot);
            atomRoot = null;
        }

        /// <summary>
        /// Child references are nulled up front. Destroying generatedRoot takes them with it, and
        /// they must not be reused after this call.
        /// </summary>
        private void DestroyGeneratedContent()
        {
            atomRoot = null;
            transferElectron = null;

            if (generatedRoot == null)
            {
                return;
            }

            generatedRoot.SetActive(false);
            DestroyRuntimeObject(generatedRoot);
            generatedRoot = null;
        }

        /// <summary>
        /// Play mode uses deferred Destroy. Edit mode needs DestroyImmediate, because Destroy is
        /// not permitted outside play mode.
        /// </summary>
        private void DestroyRuntimeObject(Object target)
        {
            if (target == null)
            {
                return;
            }

            if (Application.isPlaying)
            {
                Destroy(target);
            }
            else
            {
                DestroyImmediate(target);
            }
        }

        /// <summary>
        /// CreatePrimitive adds a collider to every sphere. Removing it leaves only the renderer on
        /// the nucleus and electron spheres.
        /// </summary>
        private void RemoveCollider(GameObject target)
        {
            if (target == null)
            {
                return;
            }

            Collider collider = target.GetComponent<Collider>();

            if (collider != null)
            {
                DestroyRuntimeObject(collider);
            }
        }
    }
}
