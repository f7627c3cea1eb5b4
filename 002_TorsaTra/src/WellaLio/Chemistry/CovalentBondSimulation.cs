/*
 * Shows a step-by-step covalent-bond lesson in Unity for nine fixed molecules, rebuilding the
 * whole scene from data each time the step or molecule changes. OnEnable builds the molecule
 * table, materials and UI listeners, then BuildCurrentState draws atoms, shells and electrons
 * under one generated root, and RefreshUI fills the Bengali text and button states. currentStep (0
 * to 6) is the shared state: steps 4 and up remove bonded electrons from each atom and add shared
 * pairs, and steps 5 and up add bond lines. Coroutines animate the electron sharing and the
 * play-all sequence, holding isAnimating true so that the navigation, selection and step methods
 * ignore input until they finish.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WellaLio.Chemistry
{
    /// <summary>
    /// Scene objects are regenerated rather than edited in place, so any per-step visual change
    /// belongs in BuildCurrentState and the Create methods it calls.
    /// </summary>
    public class CovalentBondSimulation : MonoBehaviour
    {
        /// <summary>
        /// One atom of a molecule; position is local to the generated root, and valenceElectrons
        /// sets both how many valence dots are drawn and their angular spacing.
        /// </summary>
        [System.Serializable]
        public class AtomSpec
        {
            public string symbol;
            public string nameBn;
            public int atomicNumber;
            public int valenceElectrons;
            public Vector3 position;

            public AtomSpec(string symbol, string nameBn, int atomicNumber, int valenceElectrons, Vector3 position)
            {
                this.symbol = symbol;
                this.nameBn = nameBn;
                this.atomicNumber = atomicNumber;
                this.valenceElectrons = valenceElectrons;
                this.position = position;
            }
        }

        /// <summary>
        /// A bond between two atoms given as indices into the owning MoleculeSpec.atoms array;
        /// order is the number of shared electron pairs and drives pair count, bond-line count and
        /// each atom's electron reduction.
        /// </summary>
        [System.Serializable]
        public class BondSpec
        {
            public int atomA;
            public int atomB;
            public int order;

            public BondSpec(int atomA, int atomB, int order)
            {
                this.atomA = atomA;
                this.atomB = atomB;
                this.order = order;
            }
        }

        /// <summary>
        /// Static description of one molecule; formula doubles as the key for
        /// GetDetailedExplanation, so it must match those case labels exactly, subscript characters
        /// included.
        /// </summary>
        [System.Serializable]
        public class MoleculeSpec
        {
            public string formula;
            public string nameBn;
            public AtomSpec[] atoms;
            public BondSpec[] bonds;

            public MoleculeSpec(
                string formula,
                string nameBn,
                AtomSpec[] atoms,
                BondSpec[] bonds)
            {
                this.formula = formula;
                this.nameBn = nameBn;
                this.atoms = atoms;
                this.bonds = bonds;
            }
        }

        /// <summary>
        /// Filled in OnEnable; a molecule's position in this list is its index for SelectMolecule,
        /// the dropdown value and the Select* shortcuts.
        /// </summary>
        List<MoleculeSpec> molecules;

        /// <summary>
        /// Index into molecules; the 0 to 8 range matches the nine entries, and OnEnable clamps it
        /// again against the list count.
        /// </summary>
        [Header("Starting Molecule")]
        [SerializeField] [Range(0, 8)] int selectedMolecule = 0;
        /// <summary>
        /// Lesson step 0 to 6; geometry only differs at 4 (shared pairs, fewer valence dots) and 5
        /// (bond lines), the rest changes text only.
        /// </summary>
        [SerializeField] [Range(0, 6)] int currentStep = 0;

        /// <summary>
        /// Shell ring s is drawn at radius firstShellRadius + s * shellSpacing, e.g. ring 0 at 0.95
        /// and ring 2 at 0.95 + 2 * 0.62 = 2.19 with these defaults.
        /// </summary>
        [Header("Atom Model")]
        [SerializeField] float nucleusScale = 0.68f;
        [SerializeField] float valenceElectronScale = 0.18f;
        [SerializeField] float shellWidth = 0.022f;
        [SerializeField] float firstShellRadius = 0.95f;
        [SerializeField] float shellSpacing = 0.62f;
        [SerializeField] int shellSegments = 80;

        /// <summary>
        /// sharedElectronSeparation is the gap between the two electrons of one pair across the
        /// bond axis.
        /// </summary>
        [Header("Shared Electron Pair")]
        [SerializeField] float sharedElectronSeparation = 0.22f;
        [SerializeField] float sharedPairOffset = 0.18f;

        /// <summary>
        /// Each pair flies for sharingDuration seconds, bowing up to sharingArc units off the
        /// straight path at the halfway point.
        /// </summary>
        [Header("Sharing Animation")]
        [SerializeField] float sharingDuration = 1.2f;
        [SerializeField] float sharingArc = 0.75f;
        /// <summary>
        /// Set by the coroutines; while true, molecule selection, Next, Previous and PlayAll return
        /// early and UpdateControls disables the controls.
        /// </summary>
        bool isAnimating;

        /// <summary>
        /// Optional; CreateMaterials falls back to looking the URP Lit shader up by name when this
        /// is left empty.
        /// </summary>
        [Header("URP")]
        [SerializeField] Shader urpLitShader;

        [Header("Colors")]
        [SerializeField] Color nucleusColor = new Color(0.95f, 0.28f, 0.35f);
        [SerializeField] Color shellColor = new Color(0.42f, 0.72f, 0.88f);
        [SerializeField] Color valenceColor = new Color(1f, 0.70f, 0.15f);
        [SerializeField] Color sharedElectronColor = new Color(0.25f, 1f, 0.55f);
        [SerializeField] Color bondColor = new Color(0.55f, 0.85f, 1f);

        [Header("UI - Molecule Selection")]
        [SerializeField] TMP_Dropdown moleculeDropdown;

        [Header("UI - Example Buttons")]
        [SerializeField] Button h2Button;
        [SerializeField] Button o2Button;
        [SerializeField] Button n2Button;
        [SerializeField] Button cl2Button;
        [SerializeField] Button hclButton;
        [SerializeField] Button h2oButton;
        [SerializeField] Button nh3Button;
        [SerializeField] Button ch4Button;
        [SerializeField] Button co2Button;

        [Header("UI - Navigation")]
        [SerializeField] Button previousButton;
        [SerializeField] Button nextButton;
        [SerializeField] Button resetButton;
        [SerializeField] Button playAllButton;

        [Header("UI - Progress")]
        [SerializeField] Slider progressSlider;

        [Header("UI - Text")]
        [SerializeField] TMP_Text sectionTitleText;
        [SerializeField] TMP_Text moleculeNameText;
        [SerializeField] TMP_Text stepTitleText;
        [SerializeField] TMP_Text instructionText;
        [SerializeField] TMP_Text valenceInfoText;
        [SerializeField] TMP_Text sharedPairText;
        [SerializeField] TMP_Text bondTypeText;
        [SerializeField] TMP_Text formulaText;
        [SerializeField] TMP_Text explanationText;
        [SerializeField] TMP_Text summaryText;

        /// <summary>
        /// Parent of everything drawn for the current state; destroying it clears the scene in one
        /// call.
        /// </summary>
        GameObject generatedRoot;
        /// <summary>
        /// These lists only hold references to children of generatedRoot and are cleared whenever
        /// that root is destroyed.
        /// </summary>
        readonly List<GameObject> atomRoots = new List<GameObject>();
        readonly List<GameObject> temporaryElectrons = new List<GameObject>();
        readonly List<GameObject> sharedElectrons = new List<GameObject>();
        readonly List<GameObject> bondLines = new List<GameObject>();

        /// <summary>
        /// Runtime-created materials owned by this component, shared by all generated renderers and
        /// destroyed in OnDisable.
        /// </summary>
        Material nucleusMaterial;
        Material shellMaterial;
        Material valenceMaterial;
        Material sharedMaterial;
        Material bondMaterial;

        /// <summary>
        /// The list order here fixes the indices used by the Select* methods, so reordering entries
        /// changes which button shows which molecule.
        /// </summary>
        void BuildMoleculeDatabase()
        {
            molecules = new List<MoleculeSpec>
            {
                CreateH2(),
                CreateO2(),
                CreateN2(),
                CreateCl2(),
                CreateHCl(),
                CreateH2O(),
                CreateNH3(),
                CreateCH4(),
                CreateCO2()
            };
        }

        /// <summary>
        /// Positions spread each atom along x; bond geometry is computed from these same positions,
        /// so moving an atom moves its pairs and lines too.
        /// </summary>
        MoleculeSpec CreateH2()
        {
            return new MoleculeSpec(
                "H₂",
                "হাইড্রোজেন অণু",
                new AtomSpec[]
                {
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(-2f, 0f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(2f, 0f, 0f))
                },
                new BondSpec[]
                {
                    new BondSpec(0, 1, 1)
                });
        }

        MoleculeSpec CreateO2()
        {
            return new MoleculeSpec(
                "O₂",
                "অক্সিজেন অণু",
                new AtomSpec[]
                {
                    new AtomSpec("O", "অক্সিজেন", 8, 6, new Vector3(-2.1f, 0f, 0f)),
                    new AtomSpec("O", "অক্সিজেন", 8, 6, new Vector3(2.1f, 0f, 0f))
                },
                new BondSpec[]
                {
                    new BondSpec(0, 1, 2)
                });
        }

        MoleculeSpec CreateN2()
        {
            return new MoleculeSpec(
                "N₂",
                "নাইট্রোজেন অণু",
                new AtomSpec[]
                {
                    new AtomSpec("N", "নাইট্রোজেন", 7, 5, new Vector3(-2.1f, 0f, 0f)),
                    new AtomSpec("N", "নাইট্রোজেন", 7, 5, new Vector3(2.1f, 0f, 0f))
                },
                new BondSpec[]
                {
                    new BondSpec(0, 1, 3)
                });
        }

        MoleculeSpec CreateCl2()
        {
            return new MoleculeSpec(
                "Cl₂",
                "ক্লোরিন অণু",
                new AtomSpec[]
                {
                    new AtomSpec("Cl", "ক্লোরিন", 17, 7, new Vector3(-2.5f, 0f, 0f)),
                    new AtomSpec("Cl", "ক্লোরিন", 17, 7, new Vector3(2.5f, 0f, 0f))
                },
                new BondSpec[]
                {
                    new BondSpec(0, 1, 1)
                });
        }

        MoleculeSpec CreateHCl()
        {
            return new MoleculeSpec(
                "HCl",
                "হাইড্রোজেন ক্লোরাইড",
                new AtomSpec[]
                {
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(-2f, 0f, 0f)),
                    new AtomSpec("Cl", "ক্লোরিন", 17, 7, new Vector3(2.2f, 0f, 0f))
                },
                new BondSpec[]
                {
                    new BondSpec(0, 1, 1)
                });
        }

        /// <summary>
        /// The central atom sits at index 0 at the origin and every bond references it, so its bond
        /// contribution is the sum of all bond orders.
        /// </summary>
        MoleculeSpec CreateH2O()
        {
            return new MoleculeSpec(
                "H₂O",
                "পানি",
                new AtomSpec[]
                {
                    new AtomSpec("O", "অক্সিজেন", 8, 6, Vector3.zero),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(-2.1f, -1.4f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(2.1f, -1.4f, 0f))
                },
                new BondSpec[]
                {
                    new BondSpec(0, 1, 1),
                    new BondSpec(0, 2, 1)
                });
        }

        MoleculeSpec CreateNH3()
        {
            return new MoleculeSpec(
                "NH₃",
                "অ্যামোনিয়া",
                new AtomSpec[]
                {
                    new AtomSpec("N", "নাইট্রোজেন", 7, 5, Vector3.zero),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(-2f, -1.5f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(2f, -1.5f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(0f, 2.2f, 0f))
                },
                new BondSpec[]
                {
                    new BondSpec(0, 1, 1),
                    new BondSpec(0, 2, 1),
                    new BondSpec(0, 3, 1)
                });
        }

        MoleculeSpec CreateCH4()
        {
            return new MoleculeSpec(
                "CH₄",
                "মিথেন",
                new AtomSpec[]
                {
                    new AtomSpec("C", "কার্বন", 6, 4, Vector3.zero),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(-2.2f, 0f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(2.2f, 0f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(0f, 2.2f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(0f, -2.2f, 0f))
                },
                new BondSpec[]
                {
                    new BondSpec(0, 1, 1),
                    new BondSpec(0, 2, 1),
                    new BondSpec(0, 3, 1),
                    new BondSpec(0, 4, 1)
                });
        }

        /// <summary>
        /// Carbon takes part in two double bonds, so at step 4 its contribution is 2 + 2 = 4 and it
        /// shows 4 - 4 = 0 valence dots.
        /// </summary>
        MoleculeSpec CreateCO2()
        {
            return new MoleculeSpec(
                "CO₂",
                "কার্বন ডাই-অক্সাইড",
                new AtomSpec[]
                {
                    new AtomSpec("C", "কার্বন", 6, 4, Vector3.zero),
                    new AtomSpec("O", "অক্সিজেন", 8, 6, new Vector3(-2.8f, 0f, 0f)),
                    new AtomSpec("O", "অক্সিজেন", 8, 6, new Vector3(2.8f, 0f, 0f))
                },
                new BondSpec[]
                {
                    new BondSpec(0, 1, 2),
                    new BondSpec(0, 2, 2)
                });
        }

        /// <summary>
        /// Valid only after BuildMoleculeDatabase has run and selectedMolecule is in range.
        /// </summary>
        MoleculeSpec Current => molecules[selectedMolecule];

        /// <summary>
        /// Does nothing outside play mode; the order matters because BuildCurrentState needs the
        /// materials and the molecule table, and RefreshUI needs the built state.
        /// </summary>
        void OnEnable()
        {
            if (!Application.isPlaying)
                return;

            BuildMoleculeDatabase();
            selectedMolecule = Mathf.Clamp(selectedMolecule, 0, molecules.Count - 1);

            CreateMaterials();
            RegisterUI();
            BuildCurrentState();
            RefreshUI();
        }

        /// <summary>
        /// Listeners are removed and coroutines stopped before the generated objects and materials
        /// are destroyed, so no callback or animation touches destroyed content.
        /// </summary>
        void OnDisable()
        {
            if (!Application.isPlaying)
                return;

            UnregisterUI();
            StopAllCoroutines();
            isAnimating = false;
            DestroyGeneratedContent();
            DestroyMaterials();
        }

        /// <summary>
        /// The dropdown is synced without notification so that setting its value does not call
        /// SelectMolecule back and reset the step.
        /// </summary>
        void RegisterUI()
        {
            if (moleculeDropdown != null)
            {
                moleculeDropdown.onValueChanged.AddListener(SelectMolecule);
                moleculeDropdown.SetValueWithoutNotify(selectedMolecule);
            }

            Add(h2Button, SelectH2);
            Add(o2Button, SelectO2);
            Add(n2Button, SelectN2);
            Add(cl2Button, SelectCl2);
            Add(hclButton, SelectHCl);
            Add(h2oButton, SelectH2O);
            Add(nh3Button, SelectNH3);
            Add(ch4Button, SelectCH4);
            Add(co2Button, SelectCO2);

            Add(previousButton, PreviousStep);
            Add(nextButton, NextStep);
            Add(resetButton, ResetSimulation);
            Add(playAllButton, PlayAll);
        }

        void UnregisterUI()
        {
            if (moleculeDropdown != null)
                moleculeDropdown.onValueChanged.RemoveListener(SelectMolecule);

            Remove(h2Button, SelectH2);
            Remove(o2Button, SelectO2);
            Remove(n2Button, SelectN2);
            Remove(cl2Button, SelectCl2);
            Remove(hclButton, SelectHCl);
            Remove(h2oButton, SelectH2O);
            Remove(nh3Button, SelectNH3);
            Remove(ch4Button, SelectCH4);
            Remove(co2Button, SelectCO2);

            Remove(previousButton, PreviousStep);
            Remove(nextButton, NextStep);
            Remove(resetButton, ResetSimulation);
            Remove(playAllButton, PlayAll);
        }

        /// <summary>
        /// Removing before adding keeps repeated registration from stacking the same listener;
        /// method-group delegates for the same method and target compare equal, so RemoveListener
        /// finds the earlier one.
        /// </summary>
        void Add(Button button, UnityEngine.Events.UnityAction action)
        {
            if (button == null)
                return;

            button.onClick.RemoveListener(action);
            button.onClick.AddListener(action);
        }

        void Remove(Button button, UnityEngine.Events.UnityAction action)
        {
            if (button != null)
                button.onClick.RemoveListener(action);
        }

        /// <summary>
        /// Ignored during animation and for out-of-range indices; a valid choice always restarts
        /// the lesson at step 0.
        /// </summary>
        public void SelectMolecule(int index)
        {
            if (isAnimating)
                return;

            if (index < 0 || index >= molecules.Count)
                return;

            selectedMolecule = index;
            currentStep = 0;

            BuildCurrentState();
            RefreshUI();
        }

        /// <summary>
        /// Fixed-index shortcuts; each number must match the order of BuildMoleculeDatabase.
        /// </summary>
        public void SelectH2()
        {
            SelectMolecule(0);
        }

        public void SelectO2()
        {
            SelectMolecule(1);
        }

        public void SelectN2()
        {
            SelectMolecule(2);
        }

        public void SelectCl2()
        {
            SelectMolecule(3);
        }

        public void SelectHCl()
        {
            SelectMolecule(4);
        }

        public void SelectH2O()
        {
            SelectMolecule(5);
        }

        public void SelectNH3()
        {
            SelectMolecule(6);
        }

        public void SelectCH4()
        {
            SelectMolecule(7);
        }

        public void SelectCO2()
        {
            SelectMolecule(8);
        }

        /// <summary>
        /// From step 2 the sharing animation runs instead of a plain increment, and it finishes at
        /// step 4, so stepping forward goes 2 to 4 while PreviousStep still walks through 3.
        /// </summary>
        public void NextStep()
        {
            if (isAnimating || currentStep >= 6)
                return;

            // Stage 3 leads directly into the animation stage.
            if (currentStep == 2)
            {
                // The step is not changed here; AnimateSharing sets it when the flights are done.
                StartCoroutine(AnimateSharing());
                return;
            }

            currentStep++;
            BuildCurrentState();
            RefreshUI();
        }

        /// <summary>
        /// Stepping back never animates; it rebuilds the static state of the lower step, e.g. going
        /// from 4 to 3 restores the full valence dots and removes the shared pairs.
        /// </summary>
        public void PreviousStep()
        {
            if (isAnimating || currentStep <= 0)
                return;

            currentStep--;
            BuildCurrentState();
            RefreshUI();
        }

        /// <summary>
        /// Unlike the other controls this is not blocked by isAnimating; stopping coroutines and
        /// rebuilding discards any electrons still in flight.
        /// </summary>
        public void ResetSimulation()
        {
            StopAllCoroutines();
            isAnimating = false;

            currentStep = 0;

            BuildCurrentState();
            RefreshUI();
        }

        /// <summary>
        /// ResetSimulation first puts the lesson at step 0 so the sequence always starts from the
        /// beginning.
        /// </summary>
        public void PlayAll()
        {
            if (isAnimating)
                return;

            ResetSimulation();
            StartCoroutine(PlayAllRoutine());
        }

        /// <summary>
        /// Runs steps 1 to 3 at 1.1 s each, then the sharing animation, then steps 5 and 6 at 1.1 s
        /// each, e.g. H₂ takes about 3.3 + 1.45 + 2.2 seconds plus frame time.
        /// </summary>
        IEnumerator PlayAllRoutine()
        {
            isAnimating = true;
            UpdateControls();

            for (int i = 0; i < 3; i++)
            {
                yield return new WaitForSeconds(1.1f);

                currentStep++;
                BuildCurrentState();
                RefreshUI();
            }

            // Yielding the IEnumerator runs AnimateSharing to completion inside this routine,
            // which leaves currentStep at 4 and isAnimating false.
            yield return AnimateSharing();
            // AnimateSharing clears the flag when it ends, so it is raised again to keep the
            // controls locked for the remaining steps.
            isAnimating = true;
            UpdateControls();

            while (currentStep < 6)
            {
                yield return new WaitForSeconds(1.1f);

                currentStep++;
                BuildCurrentState();
                RefreshUI();
            }

            isAnimating = false;
            RefreshUI();
        }

        /// <summary>
        /// Each call discards and rebuilds the whole scene from Current and currentStep, so the
        /// result depends only on those two values.
        /// </summary>
        void BuildCurrentState()
        {
            DestroyGeneratedContent();

            generatedRoot = new GameObject("Generated_CovalentBond");
            generatedRoot.transform.SetParent(transform, false);

            for (int i = 0; i < Current.atoms.Length; i++)
                CreateAtom(Current.atoms[i], i);

            // Shared pairs and bond lines are added only from their steps onward, matching the
            // reduced valence dots drawn by CreateValenceElectrons.
            if (currentStep >= 4)
                CreateSharedElectronPairs();

            if (currentStep >= 5)
                CreateBondLines();
        }

        /// <summary>
        /// Builds one atom under its own root at atom.position: a nucleus sphere, one ring per
        /// neutral shell and the outer valence dots.
        /// </summary>
        void CreateAtom(AtomSpec atom, int atomIndex)
        {
            GameObject root = new GameObject(atom.symbol + "_" + atomIndex);
            root.transform.SetParent(generatedRoot.transform, false);
            root.transform.localPosition = atom.position;
            atomRoots.Add(root);

            GameObject nucleus = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            nucleus.name = atom.symbol + "_Nucleus";
            nucleus.transform.SetParent(root.transform, false);
            nucleus.transform.localScale = Vector3.one * nucleusScale;
            RemoveCollider(nucleus);
            nucleus.GetComponent<Renderer>().sharedMaterial = nucleusMaterial;

            // Only the length of this array is used, as the ring count; e.g. chlorine yields three
            // rings.
            int[] shells = GetNeutralShells(atom.atomicNumber);

            for (int s = 0; s < shells.Length; s++)
            {
                float radius = firstShellRadius + s * shellSpacing;
                CreateShell(root.transform, radius, s);
            }

            CreateValenceElectrons(atom, root.transform, atomIndex);
        }

        /// <summary>
        /// Draws a closed circle in the local xy plane; with 80 segments the points are 4.5 degrees
        /// apart and loop closes the last gap.
        /// </summary>
        void CreateShell(Transform parent, float radius, int index)
        {
            GameObject shell = new GameObject("Shell_" + (index + 1));
            shell.transform.SetParent(parent, false);

            LineRenderer line = shell.AddComponent<LineRenderer>();
            line.sharedMaterial = shellMaterial;
            line.useWorldSpace = false;
            line.loop = true;
            line.positionCount = shellSegments;
            line.widthMultiplier = shellWidth;

            for (int i = 0; i < shellSegments; i++)
            {
                float angle = Mathf.PI * 2f * i / shellSegments;

                line.SetPosition(i, new Vector3(
                    Mathf.Cos(angle) * radius,
                    Mathf.Sin(angle) * radius,
                    0f));
            }
        }

        /// <summary>
        /// Valence dots sit on the outermost ring, evenly spaced by the atom's full valence count
        /// starting at the bottom (-90 degrees).
        /// </summary>
        void CreateValenceElectrons(AtomSpec atom, Transform root, int atomIndex)
        {
            int[] shells = GetNeutralShells(atom.atomicNumber);
            int outerShellCount = shells.Length;

            // Same radius formula as CreateAtom uses for its last ring, e.g. oxygen with two
            // shells gives 0.95 + 0.62 = 1.57.
            float valenceRadius = firstShellRadius + (outerShellCount - 1) * shellSpacing;

            // Before step 4 every valence electron is drawn; from step 4 the electrons now drawn
            // in shared pairs are taken off.
            int bondContribution = currentStep >= 4
                ? GetBondContribution(atomIndex)
                : 0;

            // Clamped at zero so an atom with more bonded electrons than valence electrons draws
            // nothing rather than a negative count; e.g. nitrogen in NH₃ shows 5 - 3 = 2.
            int displayedValence = Mathf.Max(0, atom.valenceElectrons - bondContribution);

            for (int i = 0; i < displayedValence; i++)
            {
                // Spacing uses the full valence count, not displayedValence, so remaining dots
                // keep their slots; oxygen in O₂ keeps 4 of 6 slots at -90, -30, 30 and 90
                // degrees.
                float angle = (-90f) + (360f / Mathf.Max(1, atom.valenceElectrons)) * i;

                GameObject electron =
                    GameObject.CreatePrimitive(PrimitiveType.Sphere);

                electron.name = "Valence_Electron";
                electron.transform.SetParent(root, false);
                electron.transform.localScale =
                    Vector3.one * valenceElectronScale;

                electron.transform.localPosition = new Vector3(
                    Mathf.Cos(angle * Mathf.Deg2Rad) * valenceRadius,
                    Mathf.Sin(angle * Mathf.Deg2Rad) * valenceRadius,
                    -0.05f);

                RemoveCollider(electron);
                electron.GetComponent<Renderer>().sharedMaterial = valenceMaterial;
            }
        }

        /// <summary>
        /// Sums the orders of every bond that touches the atom, i.e. one electron per shared pair
        /// it takes part in.
        /// </summary>
        int GetBondContribution(int atomIndex)
        {
            int result = 0;

            foreach (BondSpec bond in Current.bonds)
            {
                if (bond.atomA == atomIndex || bond.atomB == atomIndex)
                    result += bond.order;
            }

            return result;
        }

        /// <summary>
        /// For every bond and every pair in it, two electrons fly one after another from the bonded
        /// atoms' centres to the positions CreateSharedElectronPairs later uses, then the scene is
        /// rebuilt at step 4.
        /// </summary>
        IEnumerator AnimateSharing()
        {
            isAnimating = true;
            UpdateControls();

            foreach (BondSpec bond in Current.bonds)
            {
                Vector3 atomAPosition = Current.atoms[bond.atomA].position;
                Vector3 atomBPosition = Current.atoms[bond.atomB].position;

                for (int pair = 0; pair < bond.order; pair++)
                {
                    // The perpendicular lies in the xy plane; for a bond pointing along +x,
                    // Cross((1,0,0),(0,0,1)) gives (0,-1,0).
                    Vector3 middle = (atomAPosition + atomBPosition) * 0.5f;
                    Vector3 perpendicular = Vector3.Cross(
                        (atomBPosition - atomAPosition).normalized,
                        Vector3.forward);

                    // Centres the pairs around the bond axis 0.38 apart, e.g. order 3 gives
                    // offsets -0.38, 0 and 0.38, and order 2 gives -0.19 and 0.19.
                    float offset = (pair - (bond.order - 1) * 0.5f) * 0.38f;
                    middle += perpendicular * offset;

                    GameObject electronA = CreateTemporaryElectron(atomAPosition);
                    GameObject electronB = CreateTemporaryElectron(atomBPosition);

                    // The two electrons end on opposite sides of the pair's midpoint,
                    // sharedElectronSeparation apart.
                    Vector3 target1 = middle + perpendicular * sharedElectronSeparation * 0.5f;
                    Vector3 target2 = middle - perpendicular * sharedElectronSeparation * 0.5f;

                    float timer = 0f;

                    while (timer < sharingDuration)
                    {
                        timer += Time.deltaTime;

                        // Clamping makes the last frame land exactly at progress 1, so the
                        // electrons stop on their targets even when the frame overshoots the
                        // duration.
                        float rawProgress = Mathf.Clamp01(timer / sharingDuration);
                        float progress = Mathf.SmoothStep(0f, 1f, rawProgress);

                        // The bow follows sin over 0 to pi, so it is zero at both ends and
                        // sharingArc at the middle; electron A bows up and electron B down.
                        Vector3 arc =
                            Vector3.up * Mathf.Sin(rawProgress * Mathf.PI) * sharingArc;

                        // These objects sit under generatedRoot, so the null checks cover them
                        // having been destroyed along with it.
                        if (electronA != null)
                        {
                            electronA.transform.localPosition =
                                Vector3.Lerp(atomAPosition, target1, progress) + arc;
                        }

                        if (electronB != null)
                        {
                            electronB.transform.localPosition =
                                Vector3.Lerp(atomBPosition, target2, progress) - arc;
                        }

                        yield return null;
                    }

                    // The flying electrons are removed once they arrive; the static pair appears
                    // only when the scene is rebuilt at step 4.
                    if (electronA != null)
                        Destroy(electronA);

                    if (electronB != null)
                        Destroy(electronB);

                    // Short pause between pairs, so each pair costs about sharingDuration + 0.25
                    // s, e.g. about 5.8 s for the four pairs of CO₂.
                    yield return new WaitForSeconds(0.25f);
                }
            }

            // Entered from step 2 or 3, the animation always ends at step 4, where the shared
            // pairs and reduced valence dots are drawn.
            currentStep = 4;
            BuildCurrentState();
            isAnimating = false;
            RefreshUI();
        }

        /// <summary>
        /// Slightly larger than a normal valence dot and uses the shared-electron material, so the
        /// moving electrons stand out.
        /// </summary>
        GameObject CreateTemporaryElectron(Vector3 position)
        {
            GameObject electron =
                GameObject.CreatePrimitive(PrimitiveType.Sphere);

            electron.name = "Sharing_Electron";
            electron.transform.SetParent(generatedRoot.transform, false);
            electron.transform.localPosition = position;
            electron.transform.localScale =
                Vector3.one * valenceElectronScale * 1.15f;

            RemoveCollider(electron);
            electron.GetComponent<Renderer>().sharedMaterial = sharedMaterial;

            temporaryElectrons.Add(electron);

            return electron;
        }

        /// <summary>
        /// Uses the same 0.38 offset and separation as AnimateSharing, so each static pair appears
        /// exactly where its animated electrons stopped.
        /// </summary>
        void CreateSharedElectronPairs()
        {
            foreach (BondSpec bond in Current.bonds)
            {
                Vector3 atomAPosition = Current.atoms[bond.atomA].position;
                Vector3 atomBPosition = Current.atoms[bond.atomB].position;

                Vector3 perpendicular =
                    Vector3.Cross((atomBPosition - atomAPosition).normalized, Vector3.forward);

                for (int pair = 0; pair < bond.order; pair++)
                {
                    // Worked example: for a single bond the offset is 0, so the pair straddles the
                    // bond midpoint.
                    float offset = (pair - (bond.order - 1) * 0.5f) * 0.38f;
                    Vector3 middle = (atomAPosition + atomBPosition) * 0.5f + perpendicular * offset;

                    CreateSharedElectron(middle + perpendicular * sharedElectronSeparation * 0.5f);
                    CreateSharedElectron(middle - perpendicular * sharedElectronSeparation * 0.5f);
                }
            }
        }

        /// <summary>
        /// One electron of a shared pair, same size as a valence dot.
        /// </summary>
        void CreateSharedElectron(Vector3 position)
        {
            GameObject electron =
                GameObject.CreatePrimitive(PrimitiveType.Sphere);

            electron.name = "Shared_Electron";
            electron.transform.SetParent(generatedRoot.transform, false);
            electron.transform.localPosition = position;
            electron.transform.localScale =
                Vector3.one * valenceElectronScale;

            RemoveCollider(electron);
            electron.GetComponent<Renderer>().sharedMaterial = sharedMaterial;

            sharedElectrons.Add(electron);
        }

        /// <summary>
        /// Draws one line per shared pair, e.g. three parallel lines for N₂ and one line for each
        /// O—H bond.
        /// </summary>
        void CreateBondLines()
        {
            foreach (BondSpec bond in Current.bonds)
            {
                Vector3 atomAPosition = Current.atoms[bond.atomA].position;
                Vector3 atomBPosition = Current.atoms[bond.atomB].position;

                Vector3 perpendicular =
                    Vector3.Cross((atomBPosition - atomAPosition).normalized, Vector3.forward);

                for (int pair = 0; pair < bond.order; pair++)
                {
                    // Lines are spread 0.24 apart, closer than the 0.38 pair spacing; order 3
                    // gives -0.24, 0 and 0.24.
                    float offset = (pair - (bond.order - 1) * 0.5f) * 0.24f;
                    Vector3 shift = perpendicular * offset;

                    CreateBondLine(
                        atomAPosition + shift,
                        atomBPosition + shift);
                }
            }
        }

        /// <summary>
        /// Line endpoints are the atom centres, so each line runs through both nuclei in
        /// generatedRoot's local space.
        /// </summary>
        void CreateBondLine(Vector3 a, Vector3 b)
        {
            GameObject line = new GameObject("Covalent_Bond");
            line.transform.SetParent(generatedRoot.transform, false);

            LineRenderer renderer = line.AddComponent<LineRenderer>();
            renderer.sharedMaterial = bondMaterial;
            renderer.useWorldSpace = false;
            renderer.positionCount = 2;
            renderer.widthMultiplier = 0.075f;
            renderer.SetPosition(0, a);
            renderer.SetPosition(1, b);

            bondLines.Add(line);
        }

        /// <summary>
        /// Electron counts per shell for the elements used in the table; callers only read the
        /// number of shells.
        /// </summary>
        int[] GetNeutralShells(int atomicNumber)
        {
            switch (atomicNumber)
            {
                case 1:
                    return new int[] { 1 };

                case 6:
                    return new int[] { 2, 4 };

                case 7:
                    return new int[] { 2, 5 };

                case 8:
                    return new int[] { 2, 6 };

                case 17:
                    return new int[] { 2, 8, 7 };

                // Any other atomic number is treated as a single shell.
                default:
                    return new int[] { atomicNumber };
            }
        }

        /// <summary>
        /// Total shared pairs is the sum of bond orders, e.g. 4 for CH₄ and 4 for CO₂.
        /// </summary>
        int TotalSharedPairs()
        {
            int result = 0;

            foreach (BondSpec bond in Current.bonds)
                result += bond.order;

            return result;
        }

        /// <summary>
        /// The highest order present decides the label, triple over double over single, so a
        /// molecule with mixed orders is named by its strongest bond.
        /// </summary>
        string GetBondType()
        {
            bool triple = false;
            bool double_ = false;

            foreach (BondSpec bond in Current.bonds)
            {
                if (bond.order == 3)
                    triple = true;

                if (bond.order == 2)
                    double_ = true;
            }

            // Bengali label for the triple-bond case.
            if (triple)
                return "ত্রিবন্ধন সমযোজী বন্ধন";

            if (double_)
                return "দ্বিবন্ধন সমযোজী বন্ধন";

            return "একবন্ধন সমযোজী বন্ধন";
        }

        /// <summary>
        /// Maps steps 0 to 5 to their titles; step 6 and anything above it falls to the final
        /// title.
        /// </summary>
        string GetStepTitle()
        {
            switch (currentStep)
            {
                case 0:
                    return "ধাপ ১ — পৃথক পরমাণু";

                case 1:
                    return "ধাপ ২ — যোজ্যতা ইলেকট্রন";

                case 2:
                    return "ধাপ ৩ — স্থিতিশীলতার প্রয়োজন";

                case 3:
                    return "ধাপ ৪ — ইলেকট্রন ভাগাভাগি";

                case 4:
                    return "ধাপ ৫ — শেয়ারকৃত ইলেকট্রন জোড়";

                case 5:
                    return "ধাপ ৬ — সমযোজী বন্ধন";

                default:
                    return "ধাপ ৭ — স্থিতিশীল অণু";
            }
        }

        /// <summary>
        /// Step 0 embeds the formula, step 4 the live pair count and the final step the Bengali
        /// molecule name; the other steps use fixed text.
        /// </summary>
        string GetInstruction()
        {
            switch (currentStep)
            {
                case 0:
                    return Current.formula + " গঠনের আগে পৃথক পরমাণুগুলোর অবস্থান এবং বহিঃস্থ স্তর পর্যবেক্ষণ করো।";

                case 1:
                    return "হলুদ বিন্দুগুলো যোজ্যতা ইলেকট্রন। প্রতিটি পরমাণু কতটি যোজ্যতা ইলেকট্রন বহন করছে তা লক্ষ্য করো।";

                case 2:
                    return "প্রতিটি পরমাণু ডুপ্লেট অথবা অক্টেট পূর্ণ করতে কতটি ইলেকট্রন প্রয়োজন তা চিন্তা করো।";

                case 3:
                    return "এখানে কোনো পরমাণু স্থায়ীভাবে ইলেকট্রন হারাচ্ছে না। দুই পরমাণু তাদের ইলেকট্রন ভাগাভাগি করছে।";

                case 4:
                    // Uses TotalSharedPairs, so the number matches the pairs drawn at this step.
                    return "মোট " + TotalSharedPairs() + "টি শেয়ারকৃত ইলেকট্রন জোড় লক্ষ্য করো। প্রতিটি জোড়ে দুটি ইলেকট্রন আছে।";

                case 5:
                    return "শেয়ারকৃত প্রতি ইলেকট্রন জোড়কে একটি সমযোজী বন্ধন হিসেবে দেখানো হয়েছে।";

                default:
                    return Current.nameBn + " অণুতে শেয়ারকৃত ইলেকট্রনের মাধ্যমে পরমাণুগুলো তুলনামূলক স্থিতিশীল বিন্যাস লাভ করেছে।";
            }
        }

        /// <summary>
        /// Lists every atom in array order with its valence count, joined by a separator placed
        /// only between entries, e.g. three entries and two separators for H₂O.
        /// </summary>
        string GetValenceInfo()
        {
            string text = "";

            for (int i = 0; i < Current.atoms.Length; i++)
            {
                AtomSpec atom = Current.atoms[i];

                text +=
                    atom.symbol + ": " +
                    atom.valenceElectrons + "টি যোজ্যতা ইলেকট্রন";

                if (i < Current.atoms.Length - 1)
                    text += "   |   ";
            }

            return text;
        }

        /// <summary>
        /// Keyed on the formula string, so a molecule whose formula matches no case gets an empty
        /// explanation.
        /// </summary>
        string GetDetailedExplanation()
        {
            switch (Current.formula)
            {
                case "H₂":
                    return "প্রতিটি হাইড্রোজেন পরমাণুর একটি করে ইলেকট্রন আছে। দুটি H পরমাণু একটি করে ইলেকট্রন শেয়ার করলে উভয়েই শেয়ারকৃত দুটি ইলেকট্রন ব্যবহার করতে পারে। ফলে প্রত্যেক H হিলিয়ামের মতো ডুপ্লেট বিন্যাস লাভ করে এবং একটি একবন্ধন সমযোজী বন্ধন সৃষ্টি হয়।";

                case "O₂":
                    return "প্রতিটি অক্সিজেন পরমাণুর বহিঃস্থ স্তরে ৬টি ইলেকট্রন থাকে। অক্টেট পূর্ণ করতে প্রত্যেকের আরও ২টি প্রয়োজন। তাই দুটি অক্সিজেন পরমাণু দুই জোড় ইলেকট্রন ভাগাভাগি করে। ফলে O=O দ্বিবন্ধন সৃষ্টি হয়।";

                case "N₂":
                    return "প্রতিটি নাইট্রোজেন পরমাণুর ৫টি যোজ্যতা ইলেকট্রন থাকে। অক্টেট পূর্ণ করতে প্রত্যেকের ৩টি ইলেকট্রন প্রয়োজন। তাই তারা তিন জোড় ইলেকট্রন ভাগাভাগি করে N≡N ত্রিবন্ধন সৃষ্টি করে।";

                case "Cl₂":
                    return "প্রতিটি ক্লোরিন পরমাণুর ৭টি যোজ্যতা ইলেকট্রন থাকে। প্রত্যেকের অক্টেট পূর্ণ করতে একটি করে ইলেকট্রন প্রয়োজন। তাই তারা এক জোড় ইলেকট্রন ভাগাভাগি করে Cl—Cl একবন্ধন গঠন করে।";

                case "HCl":
                    return "হাইড্রোজেন তার একটি ইলেকট্রন এবং ক্লোরিন তার একটি যোজ্যতা ইলেকট্রন শেয়ার করে। ফলে একটি শেয়ারকৃত জোড় সৃষ্টি হয় এবং H—Cl সমযোজী বন্ধন গঠিত হয়।";

                case "H₂O":
                    return "অক্সিজেনের ৬টি যোজ্যতা ইলেকট্রন আছে। দুইটি হাইড্রোজেনের প্রত্যেকের একটি করে ইলেকট্রন আছে। অক্সিজেন দুইটি H পরমাণুর সঙ্গে পৃথকভাবে একটি করে ইলেকট্রন জোড় শেয়ার করে। ফলে দুইটি O—H সমযোজী বন্ধন গঠিত হয়।";

                case "NH₃":
                    return "নাইট্রোজেনের ৫টি যোজ্যতা ইলেকট্রন। তিনটি হাইড্রোজেনের সঙ্গে তিন জোড় ইলেকট্রন শেয়ার করে তিনটি N—H সমযোজী বন্ধন সৃষ্টি হয়। নাইট্রোজেনের একটি lone pair অবশিষ্ট থাকে।";

                case "CH₄":
                    return "কার্বনের ৪টি যোজ্যতা ইলেকট্রন। চারটি হাইড্রোজেনের সঙ্গে চারটি শেয়ারকৃত জোড় গঠন করে কার্বন চারটি C—H সমযোজী বন্ধন সৃষ্টি করে এবং অক্টেট পূর্ণ করে।";

                case "CO₂":
                    return "কার্বনের ৪টি এবং প্রতিটি অক্সিজেনের ৬টি যোজ্যতা ইলেকট্রন থাকে। কার্বন প্রতিটি অক্সিজেনের সঙ্গে দুই জোড় করে ইলেকট্রন শেয়ার করে। ফলে O=C=O গঠনে দুটি দ্বিবন্ধন সৃষ্টি হয়।";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Rewrites every text, the slider and the dropdown from current state, then refreshes
        /// control availability.
        /// </summary>
        void RefreshUI()
        {
            SetBn(sectionTitleText, "৫.১১ সমযোজী বন্ধন");
            SetBn(moleculeNameText, Current.nameBn);
            SetBn(stepTitleText, GetStepTitle());
            SetBn(instructionText, GetInstruction());
            SetBn(valenceInfoText, GetValenceInfo());

            SetBn(
                sharedPairText,
                "শেয়ারকৃত ইলেকট্রন জোড়: " + TotalSharedPairs() + "টি");

            // The bond type is shown only once bond lines are drawn at step 5; before that a
            // placeholder is shown.
            SetBn(
                bondTypeText,
                currentStep >= 5 ? GetBondType() : "বন্ধন এখনও সম্পূর্ণভাবে দেখানো হয়নি");

            // The formula is assigned without the MultiLangText processing applied to the Bengali
            // strings.
            SetRaw(formulaText, Current.formula);

            SetBn(explanationText, GetDetailedExplanation());

            SetBn(
                summaryText,
                currentStep >= 6
                ? "দুটি পরমাণুর মধ্যে এক বা একাধিক ইলেকট্রন জোড় ভাগাভাগির মাধ্যমে যে রাসায়নিক বন্ধন সৃষ্টি হয় তাকে সমযোজী বন্ধন বলে।"
                : "ধাপে ধাপে এগিয়ে ইলেকট্রন ভাগাভাগি থেকে সমযোজী বন্ধন গঠনের প্রক্রিয়া পর্যবেক্ষণ করো।");

            // Range 0 to 6 matches the step count, so the slider fills one notch per step.
            if (progressSlider != null)
            {
                progressSlider.minValue = 0f;
                progressSlider.maxValue = 6f;
                progressSlider.value = currentStep;
            }

            // Without notification, so syncing the dropdown never calls SelectMolecule and resets
            // the step.
            if (moleculeDropdown != null)
                moleculeDropdown.SetValueWithoutNotify(selectedMolecule);

            UpdateControls();
        }

        /// <summary>
        /// Previous needs a step above 0 and Next a step below 6; the molecule example buttons are
        /// not disabled here, as SelectMolecule ignores calls during animation.
        /// </summary>
        void UpdateControls()
        {
            if (previousButton != null)
                previousButton.interactable = !isAnimating && currentStep > 0;

            if (nextButton != null)
                nextButton.interactable = !isAnimating && currentStep < 6;

            if (resetButton != null)
                resetButton.interactable = !isAnimating;

            if (playAllButton != null)
                playAllButton.interactable = !isAnimating;

            if (moleculeDropdown != null)
                moleculeDropdown.interactable = !isAnimating;
        }

        /// <summary>
        /// Does nothing for unassigned text fields, so the UI references are optional.
        /// </summary>
        void SetBn(TMP_Text target, string value)
        {
            if (target == null)
                return;

            target.text = Utilities.TextRenderSystem.MultiLangText.Process(value);
        }

        void SetRaw(TMP_Text target, string value)
        {
            if (target == null)
                return;

            target.text = value;
        }

        /// <summary>
        /// Uses the assigned shader, else looks the URP Lit shader up by name; if both fail it logs
        /// and leaves every material unset.
        /// </summary>
        void CreateMaterials()
        {
            Shader shader = urpLitShader;

            if (shader == null)
                shader = Shader.Find("Universal Render Pipeline/Lit");

            // Returning here skips all five materials, since each is made from the same shader.
            if (shader == null)
            {
                Debug.LogError("URP/Lit shader পাওয়া যায়নি.", this);
                return;
            }

            nucleusMaterial = MakeMaterial(shader, nucleusColor, 0.15f);
            shellMaterial = MakeMaterial(shader, shellColor, 0f);
            valenceMaterial = MakeMaterial(shader, valenceColor, 0.45f);
            sharedMaterial = MakeMaterial(shader, sharedElectronColor, 0.65f);
            bondMaterial = MakeMaterial(shader, bondColor, 0.3f);
        }

        /// <summary>
        /// Each property is set only if the shader exposes it; emission is enabled only for a
        /// positive strength, so the shell material gets none.
        /// </summary>
        Material MakeMaterial(Shader shader, Color color, float emission)
        {
            Material material = new Material(shader);

            if (material.HasProperty("_BaseColor"))
                material.SetColor("_BaseColor", color);

            if (material.HasProperty("_Smoothness"))
                material.SetFloat("_Smoothness", 0.55f);

            // Emission is the base colour scaled by the strength, e.g. 0.65 times the
            // shared-electron colour.
            if (emission > 0f &&
                material.HasProperty("_EmissionColor"))
            {
                material.EnableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", color * emission);
            }

            return material;
        }

        /// <summary>
        /// Clears the reference lists first; the objects themselves go away with generatedRoot.
        /// </summary>
        void DestroyGeneratedContent()
        {
            atomRoots.Clear();
            temporaryElectrons.Clear();
            sharedElectrons.Clear();
            bondLines.Clear();

            if (generatedRoot != null)
            {
                // Destroy takes effect only at the end of the frame, so the old hierarchy is
                // hidden at once and never shows alongside the new one built in the same frame.
                generatedRoot.SetActive(false);
                Destroy(generatedRoot);
                generatedRoot = null;
            }
        }

        /// <summary>
        /// Materials made with new Material at runtime belong to this component and are released
        /// here.
        /// </summary>
        void DestroyMaterials()
        {
            if (nucleusMaterial != null)
                Destroy(nucleusMaterial);

            if (shellMaterial != null)
                Destroy(shellMaterial);

            if (valenceMaterial != null)
                Destroy(valenceMaterial);

            if (sharedMaterial != null)
                Destroy(sharedMaterial);

            if (bondMaterial != null)
                Destroy(bondMaterial);
        }

        /// <summary>
        /// Primitives come with a collider, which the scene does not use, so it is destroyed.
        /// </summary>
        void RemoveCollider(GameObject target)
        {
            Collider collider = target.GetComponent<Collider>();

            if (collider != null)
                Destroy(collider);
        }
    }
}
