/*
 * Builds and animates a seven-step view of covalent bond formation for one of nine built-in
 * molecules, all driven from one Unity component. On enable it fills the molecule table, creates
 * the shared materials, wires the optional UI controls, and generates a hierarchy under a single
 * root object. In that hierarchy each atom becomes a nucleus sphere, shell rings drawn by
 * LineRenderers and electron spheres. Each bond gets an elliptical common shell, one line per bond
 * order, and a list of electron pairs taken from the atoms' outer-shell electrons. A step counter
 * from 0 to 6 drives everything: MoveToStep walks one step at a time through ForwardTransition or
 * BackwardTransition coroutines, which move atoms, glide paired electrons to the bond midpoint and
 * back, and fade the shell and lines by changing their width. While any such walk runs,
 * isAnimating blocks navigation, reset, play-all and molecule changes, and RefreshUI rewrites the
 * text, slider and button states after each step.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WellaLio.Chemistry
{
    /// <summary>
    /// Every lifecycle hook returns at once when Application.isPlaying is false, so nothing is
    /// generated or wired outside play mode.
    /// </summary>
    public class CovalentBondSimulation1 : MonoBehaviour
    {
        #region Data Classes

        /// <summary>
        /// Static description of one atom in a molecule definition. The electrons that are drawn
        /// and shared are derived from atomicNumber through GetShellConfiguration; valenceElectrons
        /// feeds only the valence info text. bondedPosition is expressed in the local space of the
        /// generated root object.
        /// </summary>
        [System.Serializable]
        public class AtomSpec
        {
            public string symbol;
            public string nameBn;
            public int atomicNumber;
            public int valenceElectrons;
            public Vector3 bondedPosition;

            public AtomSpec(
                string symbol,
                string nameBn,
                int atomicNumber,
                int valenceElectrons,
                Vector3 bondedPosition)
            {
                this.symbol = symbol;
                this.nameBn = nameBn;
                this.atomicNumber = atomicNumber;
                this.valenceElectrons = valenceElectrons;
                this.bondedPosition = bondedPosition;
            }
        }

        /// <summary>
        /// atomA and atomB are indices into the atoms array of the same MoleculeSpec. order is both
        /// the number of electron pairs moved into the bond and the number of bond lines drawn;
        /// GetBondType recognises orders 2 and 3 and treats anything else as single.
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
        /// formula is also the lookup key in GetDetailedExplanation, so it must match one of the
        /// case strings there character for character, including the subscript digits, or the
        /// explanation comes back empty.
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
        /// Live state for one electron sphere. neutralLocalPosition is in the original owner atom's
        /// local space and is where unsharing returns the electron. currentOwner is null while the
        /// electron is shared and parented to the generated root.
        /// </summary>
        private class ElectronRuntime
        {
            public GameObject gameObject;
            public Transform transform;
            public Renderer renderer;

            public AtomRuntime originalOwner;
            public AtomRuntime currentOwner;

            /// <summary>
            /// isValence is fixed at creation and marks outer-shell electrons; isShared flips to
            /// true on entering step 3 and back to false on leaving it.
            /// </summary>
            public bool isValence;
            public bool isShared;

            public int shellIndex;
            public Vector3 neutralLocalPosition;
        }

        /// <summary>
        /// Live state for one atom. The electrons list holds every electron, including shared ones
        /// after they are reparented; valenceElectrons holds only the outer-shell electrons in slot
        /// order, and CreateBondRuntimeData consumes them from the front.
        /// </summary>
        private class AtomRuntime
        {
            public AtomSpec spec;
            public GameObject root;
            public Transform transform;

            public Vector3 separatedPosition;
            public Vector3 bondedPosition;

            public readonly List<ElectronRuntime> electrons = new List<ElectronRuntime>();
            public readonly List<ElectronRuntime> valenceElectrons = new List<ElectronRuntime>();
            public readonly List<LineRenderer> shells = new List<LineRenderer>();
        }

        /// <summary>
        /// pairIndex runs from 0 to the bond order minus one and sets the pair's sideways offset
        /// from the bond axis in GetSharedPairTargets.
        /// </summary>
        private class SharedElectronPair
        {
            public ElectronRuntime electronA;
            public ElectronRuntime electronB;
            public int pairIndex;
        }

        /// <summary>
        /// The common shell and bond lines are parented to the generated root, not to an atom.
        /// Their points are therefore in the same space as the atoms' localPosition values and can
        /// be recomputed straight from those positions whenever atoms move.
        /// </summary>
        private class BondRuntime
        {
            public BondSpec spec;
            public AtomRuntime atomA;
            public AtomRuntime atomB;

            public GameObject commonShellObject;
            public LineRenderer commonShell;

            public readonly List<SharedElectronPair> sharedPairs =
                new List<SharedElectronPair>();
            public readonly List<GameObject> bondLineObjects =
                new List<GameObject>();
            public readonly List<LineRenderer> bondLines =
                new List<LineRenderer>();
        }

        /// <summary>
        /// One computed electron position on a shell, in the owning atom's local space, tagged with
        /// the shell it belongs to.
        /// </summary>
        private struct ElectronSlot
        {
            public int shellIndex;
            public int indexOnShell;
            public Vector3 localPosition;

            public ElectronSlot(int shellIndex, int indexOnShell, Vector3 localPosition)
            {
                this.shellIndex = shellIndex;
                this.indexOnShell = indexOnShell;
                this.localPosition = localPosition;
            }
        }

        #endregion

        #region Molecule Database

        /// <summary>
        /// Filled in OnEnable. The list order fixes the indices used by the Select methods, the
        /// dropdown and the 0–8 range on selectedMolecule.
        /// </summary>
        private List<MoleculeSpec> molecules;

        /// <summary>
        /// Rebuilt on every enable with fresh spec objects, so runtime state never carries over
        /// between enables.
        /// </summary>
        private void BuildMoleculeDatabase()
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
        /// The two atoms sit symmetrically on the x axis at ±1.2, so the bond midpoint is the
        /// origin and the final separation is 2.4.
        /// </summary>
        private MoleculeSpec CreateH2()
        {
            return new MoleculeSpec(
                "H₂",
                "হাইড্রোজেন অণু",
                new[]
                {
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(-1.2f, 0f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(1.2f, 0f, 0f))
                },
                new[]
                {
                    new BondSpec(0, 1, 1)
                }
            );
        }

        /// <summary>
        /// Order 2: the two pairs take valence electrons 0 and 1 from each oxygen, which leaves
        /// four of each atom's six outer electrons to be spread around its outer ring.
        /// </summary>
        private MoleculeSpec CreateO2()
        {
            return new MoleculeSpec(
                "O₂",
                "অক্সিজেন অণু",
                new[]
                {
                    new AtomSpec("O", "অক্সিজেন", 8, 6, new Vector3(-1.45f, 0f, 0f)),
                    new AtomSpec("O", "অক্সিজেন", 8, 6, new Vector3(1.45f, 0f, 0f))
                },
                new[]
                {
                    new BondSpec(0, 1, 2)
                }
            );
        }

        /// <summary>
        /// Order 3 consumes three of each nitrogen's five outer electrons, leaving two per atom.
        /// </summary>
        private MoleculeSpec CreateN2()
        {
            return new MoleculeSpec(
                "N₂",
                "নাইট্রোজেন অণু",
                new[]
                {
                    new AtomSpec("N", "নাইট্রোজেন", 7, 5, new Vector3(-1.45f, 0f, 0f)),
                    new AtomSpec("N", "নাইট্রোজেন", 7, 5, new Vector3(1.45f, 0f, 0f))
                },
                new[]
                {
                    new BondSpec(0, 1, 3)
                }
            );
        }

        /// <summary>
        /// Chlorine maps to shells {2, 8, 7}, so each atom draws three rings. The valence electrons
        /// sit on shell index 2, which is even and so gets no 11° angle shift.
        /// </summary>
        private MoleculeSpec CreateCl2()
        {
            return new MoleculeSpec(
                "Cl₂",
                "ক্লোরিন অণু",
                new[]
                {
                    new AtomSpec("Cl", "ক্লোরিন", 17, 7, new Vector3(-1.75f, 0f, 0f)),
                    new AtomSpec("Cl", "ক্লোরিন", 17, 7, new Vector3(1.75f, 0f, 0f))
                },
                new[]
                {
                    new BondSpec(0, 1, 1)
                }
            );
        }

        /// <summary>
        /// The atoms are placed asymmetrically, so the bond centre is at x = (−1.35 + 1.6) / 2 =
        /// 0.125 rather than at the origin.
        /// </summary>
        private MoleculeSpec CreateHCl()
        {
            return new MoleculeSpec(
                "HCl",
                "হাইড্রোজেন ক্লোরাইড",
                new[]
                {
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(-1.35f, 0f, 0f)),
                    new AtomSpec("Cl", "ক্লোরিন", 17, 7, new Vector3(1.6f, 0f, 0f))
                },
                new[]
                {
                    new BondSpec(0, 1, 1)
                }
            );
        }

        /// <summary>
        /// The central oxygen is listed first and sits at the origin, so CalculateSeparatedPosition
        /// leaves it in place while only the hydrogens move outward. Both bonds reference index 0:
        /// bond one takes oxygen valence electron 0 and bond two takes electron 1.
        /// </summary>
        private MoleculeSpec CreateH2O()
        {
            return new MoleculeSpec(
                "H₂O",
                "পানি",
                new[]
                {
                    new AtomSpec("O", "অক্সিজেন", 8, 6, Vector3.zero),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(-1.65f, -1.25f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(1.65f, -1.25f, 0f))
                },
                new[]
                {
                    new BondSpec(0, 1, 1),
                    new BondSpec(0, 2, 1)
                }
            );
        }

        /// <summary>
        /// Three single bonds use nitrogen valence electrons 0, 1 and 2; the remaining two are
        /// redistributed around nitrogen's outer ring in step 3.
        /// </summary>
        private MoleculeSpec CreateNH3()
        {
            return new MoleculeSpec(
                "NH₃",
                "অ্যামোনিয়া",
                new[]
                {
                    new AtomSpec("N", "নাইট্রোজেন", 7, 5, Vector3.zero),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(-1.55f, -1.25f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(1.55f, -1.25f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(0f, 1.85f, 0f))
                },
                new[]
                {
                    new BondSpec(0, 1, 1),
                    new BondSpec(0, 2, 1),
                    new BondSpec(0, 3, 1)
                }
            );
        }

        /// <summary>
        /// Carbon's outer shell holds four electrons, one per C–H bond, so sharing leaves carbon
        /// with no unshared valence electrons.
        /// </summary>
        private MoleculeSpec CreateCH4()
        {
            return new MoleculeSpec(
                "CH₄",
                "মিথেন",
                new[]
                {
                    new AtomSpec("C", "কার্বন", 6, 4, Vector3.zero),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(-1.9f, 0f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(1.9f, 0f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(0f, 1.9f, 0f)),
                    new AtomSpec("H", "হাইড্রোজেন", 1, 1, new Vector3(0f, -1.9f, 0f))
                },
                new[]
                {
                    new BondSpec(0, 1, 1),
                    new BondSpec(0, 2, 1),
                    new BondSpec(0, 3, 1),
                    new BondSpec(0, 4, 1)
                }
            );
        }

        /// <summary>
        /// Each double bond takes two carbon electrons in order (0–1 for the first oxygen, 2–3 for
        /// the second), which uses all four. Each oxygen gives its electrons 0 and 1.
        /// </summary>
        private MoleculeSpec CreateCO2()
        {
            return new MoleculeSpec(
                "CO₂",
                "কার্বন ডাই-অক্সাইড",
                new[]
                {
                    new AtomSpec("C", "কার্বন", 6, 4, Vector3.zero),
                    new AtomSpec("O", "অক্সিজেন", 8, 6, new Vector3(-2.1f, 0f, 0f)),
                    new AtomSpec("O", "অক্সিজেন", 8, 6, new Vector3(2.1f, 0f, 0f))
                },
                new[]
                {
                    new BondSpec(0, 1, 2),
                    new BondSpec(0, 2, 2)
                }
            );
        }

        /// <summary>
        /// Only valid after BuildMoleculeDatabase has run and selectedMolecule has been clamped
        /// into range; reading it earlier fails on the list access.
        /// </summary>
        private MoleculeSpec Current
        {
            get { return molecules[selectedMolecule]; }
        }

        #endregion

        #region Serialized Fields

        /// <summary>
        /// Index into the molecule list. The 0–8 range matches the nine database entries, and
        /// OnEnable clamps it again against the actual count.
        /// </summary>
        [Header("Starting Molecule")]
        [SerializeField]
        [Range(0, 8)]
        private int selectedMolecule = 0;

        /// <summary>
        /// Scales each atom's bonded position outward for steps 0 and 1. For example, (−1.2, 0, 0)
        /// × 1.75 gives (−2.1, 0, 0); atoms at the origin are left where they are.
        /// </summary>
        [Header("Atom Layout")]
        [Tooltip("Distance multiplier used before atoms approach each other.")]
        [SerializeField]
        private float separatedPositionMultiplier = 1.75f;

        /// <summary>
        /// Interpolation factor from the separated position (0) to the bonded position (1). For the
        /// first hydrogen of H₂: −2.1 + (−1.2 − (−2.1)) × 0.72 ≈ −1.452.
        /// </summary>
        [Tooltip("Step 2 position between separated and final bonded position.")]
        [Range(0f, 1f)]
        [SerializeField]
        private float preBondPositionFactor = 0.72f;

        /// <summary>
        /// Uniform local scale of the nucleus sphere primitive, which has unit diameter before
        /// scaling.
        /// </summary>
        [Header("Atom Model")]
        [SerializeField]
        private float nucleusScale = 0.68f;

        [SerializeField]
        private float electronScale = 0.17f;

        /// <summary>
        /// Shell radius is firstShellRadius + index × shellSpacing, so with the defaults the rings
        /// are 0.9, 1.52 and 2.14.
        /// </summary>
        [SerializeField]
        private float firstShellRadius = 0.9f;

        [SerializeField]
        private float shellSpacing = 0.62f;

        [SerializeField]
        private float shellWidth = 0.021f;

        /// <summary>
        /// Point count for each closed shell ring; more points give a smoother circle.
        /// </summary>
        [SerializeField]
        [Range(48, 256)]
        private int shellSegments = 96;

        /// <summary>
        /// Used for all three atom moves (to pre-bond, to bonded and back to separated) when
        /// animating.
        /// </summary>
        [Header("Atom Movement")]
        [SerializeField]
        private float atomApproachDuration = 1.3f;

        /// <summary>
        /// Sharing and unsharing both run for the larger of this value and
        /// electronRedistributionDuration, which is 1.45 s with the defaults.
        /// </summary>
        [Header("Electron Sharing")]
        [SerializeField]
        private float electronSharingDuration = 1.45f;

        [SerializeField]
        private float electronRedistributionDuration = 1.10f;

        /// <summary>
        /// Peak displacement along z during an electron's trip, reached at the halfway point and
        /// zero at both ends.
        /// </summary>
        [SerializeField]
        private float sharingArcHeight = 0.65f;

        [SerializeField]
        private float delayBetweenSharedPairs = 0.18f;

        /// <summary>
        /// Gap between the two electrons of one pair along the bond axis; each sits half this
        /// distance from the pair's centre.
        /// </summary>
        [Header("Shared Electron Pairs")]
        [SerializeField]
        private float sharedElectronSeparation = 0.22f;

        /// <summary>
        /// Sideways distance between neighbouring pairs of a multiple bond; the pairs are centred
        /// on the axis.
        /// </summary>
        [SerializeField]
        private float multipleBondPairSpacing = 0.34f;

        /// <summary>
        /// Width the common shell reaches once sharing finishes; it is kept at 0 width, and so
        /// hidden, at other times.
        /// </summary>
        [Header("Common Bonding Shell")]
        [Tooltip("A common shell appears around each pair of bonded atoms.")]
        [SerializeField]
        private float commonShellWidth = 0.038f;

        /// <summary>
        /// Half-width of the elliptical common shell across the bond axis, independent of the
        /// atoms' distance.
        /// </summary>
        [SerializeField]
        private float commonShellMinorRadius = 0.72f;

        /// <summary>
        /// Added to half the atom distance to get the ellipse's half-length, so the shell extends
        /// past both nuclei.
        /// </summary>
        [SerializeField]
        private float commonShellEndPadding = 0.58f;

        [SerializeField]
        [Range(48, 256)]
        private int commonShellSegments = 120;

        [SerializeField]
        private float commonShellFadeDuration = 0.85f;

        /// <summary>
        /// Final width of each bond line when shown; a width of 0 is how the lines are hidden.
        /// </summary>
        [Header("Bond Line")]
        [SerializeField]
        private float bondLineWidth = 0.065f;

        /// <summary>
        /// Sideways spacing between the parallel lines of a double or triple bond.
        /// </summary>
        [SerializeField]
        private float multipleBondLineSpacing = 0.18f;

        [SerializeField]
        private float bondLineFadeDuration = 0.65f;

        /// <summary>
        /// Each colour becomes its own material in CreateMaterials, with an emission tint scaled by
        /// a per-material factor.
        /// </summary>
        [Header("Colors")]
        [SerializeField]
        private Color nucleusColor = new Color(0.95f, 0.28f, 0.35f);

        [SerializeField]
        private Color innerElectronColor = new Color(0.18f, 0.75f, 1f);

        [SerializeField]
        private Color valenceElectronColor = new Color(1f, 0.72f, 0.15f);

        [SerializeField]
        private Color sharedElectronColor = new Color(0.25f, 1f, 0.52f);

        [SerializeField]
        private Color shellColor = new Color(0.42f, 0.72f, 0.88f);

        [SerializeField]
        private Color commonShellColor = new Color(0.35f, 1f, 0.72f);

        [SerializeField]
        private Color bondLineColor = new Color(0.62f, 0.9f, 1f);

        /// <summary>
        /// Used first if assigned; otherwise CreateMaterials looks the shader up by name.
        /// </summary>
        [Header("Universal Render Pipeline")]
        [SerializeField]
        private Shader urpLitShader;

        /// <summary>
        /// When greater than 0, OnEnable steps from 0 up to this value without animation, taking
        /// about one frame per step.
        /// </summary>
        [Header("Starting Step")]
        [SerializeField]
        [Range(0, 6)]
        private int startingStep = 0;

        /// <summary>
        /// The dropdown's selected index is passed straight to SelectMolecule, so its options must
        /// be listed in database order.
        /// </summary>
        [Header("UI - Molecule Selection")]
        [SerializeField]
        private TMP_Dropdown moleculeDropdown;

        /// <summary>
        /// All buttons are optional; AddListener and RemoveListener skip null entries.
        /// </summary>
        [Header("UI - Molecule Buttons")]
        [SerializeField]
        private Button h2Button;

        [SerializeField]
        private Button o2Button;

        [SerializeField]
        private Button n2Button;

        [SerializeField]
        private Button cl2Button;

        [SerializeField]
        private Button hclButton;

        [SerializeField]
        private Button h2oButton;

        [SerializeField]
        private Button nh3Button;

        [SerializeField]
        private Button ch4Button;

        [SerializeField]
        private Button co2Button;

        [Header("UI - Navigation")]
        [SerializeField]
        private Button previousButton;

        [SerializeField]
        private Button nextButton;

        [SerializeField]
        private Button resetButton;

        [SerializeField]
        private Button playAllButton;

        /// <summary>
        /// The range is forced to 0–6 in RefreshUI and the value follows currentStep.
        /// </summary>
        [Header("UI - Progress")]
        [SerializeField]
        private Slider progressSlider;

        /// <summary>
        /// All text fields are optional; the SetBn and SetRaw helpers skip null targets.
        /// </summary>
        [Header("UI - Text")]
        [SerializeField]
        private TMP_Text sectionTitleText;

        [SerializeField]
        private TMP_Text moleculeNameText;

        [SerializeField]
        private TMP_Text stepTitleText;

        [SerializeField]
        private TMP_Text instructionText;

        [SerializeField]
        private TMP_Text valenceInfoText;

        [SerializeField]
        private TMP_Text sharedPairText;

        [SerializeField]
        private TMP_Text bondTypeText;

        [SerializeField]
        private TMP_Text formulaText;

        [SerializeField]
        private TMP_Text explanationText;

        [SerializeField]
        private TMP_Text summaryText;

        #endregion

        #region Internal State

        /// <summary>
        /// Current step, from 0 (separated atoms) to 6 (final summary). It is changed only by
        /// MoveToStep and by the rebuild paths.
        /// </summary>
        private int currentStep = 0;
        /// <summary>
        /// True while a step walk or play-all sequence runs; checked by every public entry point
        /// and used to disable the controls.
        /// </summary>
        private bool isAnimating = false;

        /// <summary>
        /// Parent of everything generated for the current molecule. Destroying it removes all
        /// atoms, electrons, shells and lines in one call.
        /// </summary>
        private GameObject generatedRoot;

        /// <summary>
        /// Indexed in parallel with Current.atoms, which is how BondSpec indices resolve to runtime
        /// atoms.
        /// </summary>
        private readonly List<AtomRuntime> atomRuntimes =
            new List<AtomRuntime>();

        private readonly List<BondRuntime> bondRuntimes =
            new List<BondRuntime>();

        /// <summary>
        /// Each material is shared by every renderer that uses it; state changes swap
        /// sharedMaterial rather than editing colours.
        /// </summary>
        private Material nucleusMaterial;
        private Material innerElectronMaterial;
        private Material valenceMaterial;
        private Material sharedMaterial;
        private Material shellMaterial;
        private Material commonShellMaterial;
        private Material bondMaterial;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Order matters here. The database must exist before the clamp and before Current is read,
        /// and the materials must exist before CreateSimulation assigns them to new renderers.
        /// </summary>
        private void OnEnable()
        {
            if (!Application.isPlaying)
                return;

            BuildMoleculeDatabase();

            // Guards against an index set in the inspector that is past the end of the list.
            selectedMolecule = Mathf.Clamp(
                selectedMolecule,
                0,
                molecules.Count - 1
            );

            CreateMaterials();
            RegisterUI();
            CreateSimulation();

            currentStep = 0;

            // CreateSimulation has already applied step 0. The coroutine then walks forward
            // without animation and refreshes the UI at each step.
            if (startingStep > 0)
            {
            StartCoroutine(MoveToStep(startingStep, false));
            }
            else
            {
                ApplyCurrentStateInstant();
                RefreshUI();
            }
        }

        /// <summary>
        /// Tears down the listeners, coroutines, generated objects and materials so a later
        /// OnEnable can rebuild them from scratch.
        /// </summary>
        private void OnDisable()
        {
            if (!Application.isPlaying)
                return;

            UnregisterUI();
            // A coroutine stopped here never reaches the line in MoveToStep that clears
            // isAnimating, so the flag is reset by hand.
            StopAllCoroutines();

            isAnimating = false;

            DestroySimulation();
            DestroyMaterials();
        }

        /// <summary>
        /// Often runs right after OnDisable. By then the lists are empty and generatedRoot is null,
        /// and Unity's null comparison treats destroyed materials as null, so the second pass has
        /// nothing left to do.
        /// </summary>
        private void OnDestroy()
        {
            if (!Application.isPlaying)
                return;

            UnregisterUI();
            StopAllCoroutines();

            DestroySimulation();
            DestroyMaterials();
        }

        #endregion

        #region Simulation Creation

        /// <summary>
        /// Rebuilds the whole hierarchy for Current and leaves it at step 0 with shells and bond
        /// lines hidden. Callers that care about the UI still call RefreshUI themselves.
        /// </summary>
        private void CreateSimulation()
        {
            DestroySimulation();

            generatedRoot = new GameObject("Generated_CovalentBond");
            generatedRoot.transform.SetParent(transform, false);

            atomRuntimes.Clear();
            bondRuntimes.Clear();

            for (int i = 0; i < Current.atoms.Length; i++)
            {
                AtomRuntime atomRuntime = CreateAtom(Current.atoms[i]);
                atomRuntimes.Add(atomRuntime);
            }

            CreateBondRuntimeData();

            currentStep = 0;
            ApplyCurrentStateInstant();
        }

        /// <summary>
        /// Builds one atom at its separated position. It creates the nucleus, one ring per shell,
        /// and one electron per slot, and marks the outermost shell's electrons as valence.
        /// </summary>
        private AtomRuntime CreateAtom(AtomSpec spec)
        {
            AtomRuntime atomRuntime = new AtomRuntime();
            atomRuntime.spec = spec;
            atomRuntime.bondedPosition = spec.bondedPosition;
            atomRuntime.separatedPosition =
                CalculateSeparatedPosition(spec.bondedPosition);

            atomRuntime.root = new GameObject(spec.symbol + "_Atom");
            atomRuntime.transform = atomRuntime.root.transform;
            atomRuntime.transform.SetParent(generatedRoot.transform, false);
            atomRuntime.transform.localPosition = atomRuntime.separatedPosition;

            GameObject nucleus =
                GameObject.CreatePrimitive(PrimitiveType.Sphere);

            nucleus.name = spec.symbol + "_Nucleus";
            nucleus.transform.SetParent(atomRuntime.transform, false);
            nucleus.transform.localScale = Vector3.one * nucleusScale;

            // CreatePrimitive adds a collider, which this display-only model does not use.
            RemoveCollider(nucleus);
            nucleus.GetComponent<Renderer>().sharedMaterial = nucleusMaterial;

            int[] shellConfiguration =
                GetShellConfiguration(spec.atomicNumber);

            for (int shellIndex = 0;
                 shellIndex < shellConfiguration.Length;
                 shellIndex++)
            {
                CreateShell(atomRuntime, shellIndex);
            }

            List<ElectronSlot> electronSlots =
                CalculateNeutralElectronSlots(spec.atomicNumber);

            // The last shell counts as the valence shell. For oxygen, {2, 6} gives outer index 1,
            // so six electrons are valence and two are inner.
            int outerShellIndex = shellConfiguration.Length - 1;

            foreach (ElectronSlot slot in electronSlots)
            {
                bool isValence =
                    slot.shellIndex == outerShellIndex;

                ElectronRuntime electron =
                    CreateElectron(
                        atomRuntime,
                        slot,
                        isValence
                    );

                atomRuntime.electrons.Add(electron);

                if (isValence)
                    atomRuntime.valenceElectrons.Add(electron);
            }

            return atomRuntime;
        }

        /// <summary>
        /// Atoms at or very near the origin (squared length under 0.001, roughly within 0.03) stay
        /// put, because scaling them would do nothing useful.
        /// </summary>
        private Vector3 CalculateSeparatedPosition(Vector3 bondedPosition)
        {
            if (bondedPosition.sqrMagnitude < 0.001f)
                return bondedPosition;

            return bondedPosition *
                   separatedPositionMultiplier;
        }

        /// <summary>
        /// Draws one closed circle in the atom's local XY plane. Because useWorldSpace is false,
        /// the ring moves with the atom.
        /// </summary>
        private void CreateShell(
            AtomRuntime atom,
            int shellIndex
        )
        {
            GameObject shellObject =
                new GameObject(
                    "Shell_" + (shellIndex + 1)
                );

            shellObject.transform.SetParent(
                atom.transform,
                false
            );

            LineRenderer line =
                shellObject.AddComponent<LineRenderer>();

            line.sharedMaterial = shellMaterial;
            line.useWorldSpace = false;
            line.loop = true;
            line.positionCount = shellSegments;
            line.widthMultiplier = shellWidth;

            float radius =
                GetShellRadius(shellIndex);

            for (int i = 0;
                 i < shellSegments;
                 i++)
            {
                // Points are evenly spaced in angle, for example 2π/96 radians apart with the
                // default segment count; loop joins the last point back to the first.
                float angle =
                    (2f * Mathf.PI * i /
                     shellSegments);

                line.SetPosition(
                    i,
                    new Vector3(
                        Mathf.Cos(angle) * radius,
                        Mathf.Sin(angle) * radius,
                        0f
                    )
                );
            }

            atom.shells.Add(line);
        }

        /// <summary>
        /// Creates one sphere at its slot as a child of the atom, gives it the valence or inner
        /// material, and records the slot position as its neutral home.
        /// </summary>
        private ElectronRuntime CreateElectron(
            AtomRuntime owner,
            ElectronSlot slot,
            bool isValence
        )
        {
            GameObject electronObject =
                GameObject.CreatePrimitive(
                    PrimitiveType.Sphere
                );

            electronObject.name =
                isValence
                ? "Valence_Electron"
                : "Inner_Electron";

            electronObject.transform.SetParent(
                owner.transform,
                false
            );

            electronObject.transform.localPosition =
                slot.localPosition;

            electronObject.transform.localScale =
                Vector3.one * electronScale;

            RemoveCollider(electronObject);

            Renderer renderer =
                electronObject.GetComponent<Renderer>();

            renderer.sharedMaterial =
                isValence
                    ? valenceMaterial
                    : innerElectronMaterial;

            return new ElectronRuntime
            {
                gameObject = electronObject,
                transform = electronObject.transform,
                renderer = renderer,

                originalOwner = owner,
                currentOwner  = owner,

                isValence = isValence,
                isShared = false,

                shellIndex = slot.shellIndex,
                neutralLocalPosition = slot.localPosition
            };
        }

        /// <summary>
        /// Assigns real electrons to every pair of every bond. A per-atom counter hands out valence
        /// electrons in order, so an atom in several bonds gives each bond a different electron.
        /// </summary>
        private void CreateBondRuntimeData()
        {
            int[] allocationCounter =
                new int[atomRuntimes.Count];

            foreach (BondSpec bondSpec in Current.bonds)
            {
                BondRuntime bond = new BondRuntime();

                bond.spec = bondSpec;
                bond.atomA = atomRuntimes[bondSpec.atomA];
                bond.atomB = atomRuntimes[bondSpec.atomB];

                for (int pairIndex = 0;
                     pairIndex < bondSpec.order;
                     pairIndex++)
                {
                    int indexA =
                        allocationCounter[bondSpec.atomA];
                    int indexB =
                        allocationCounter[bondSpec.atomB];

                    // When an atom has run out of valence electrons, that pair is logged and
                    // skipped, so the bond ends up with fewer pairs than its order. The bond lines
                    // are still created from order.
                    if (
                        indexA >=
                        bond.atomA.valenceElectrons.Count ||
                        indexB >=
                        bond.atomB.valenceElectrons.Count
                    )
                    {
                        Debug.LogError(
                            "Not enough valence electrons allocated for bond.",
                            this
                        );
                        continue;
                    }

                    SharedElectronPair pair =
                        new SharedElectronPair();

                    pair.electronA =
                        bond.atomA.valenceElectrons[indexA];

                    pair.electronB =
                        bond.atomB.valenceElectrons[indexB];

                    pair.pairIndex = pairIndex;

                    bond.sharedPairs.Add(pair);

                    // The counters advance only when a pair is actually built.
                    allocationCounter[bondSpec.atomA]++;
                    allocationCounter[bondSpec.atomB]++;
                }

                CreateCommonBondingShell(bond);
                CreateBondLines(bond);

                bondRuntimes.Add(bond);
            }
        }

        /// <summary>
        /// The common shell starts at width 0 so it stays invisible until sharing in step 3 widens
        /// it.
        /// </summary>
        private void CreateCommonBondingShell(
            BondRuntime bond
        )
        {
            bond.commonShellObject =
                new GameObject("Common_Bonding_Shell");

            bond.commonShellObject.transform.SetParent(
                generatedRoot.transform,
                false
            );

            bond.commonShell =
                bond.commonShellObject
                    .AddComponent<LineRenderer>();

            bond.commonShell.sharedMaterial =
                commonShellMaterial;

            bond.commonShell.useWorldSpace = false;
            bond.commonShell.loop = true;
            bond.commonShell.positionCount =
                commonShellSegments;

            bond.commonShell.widthMultiplier = 0f;

            UpdateCommonBondingShellGeometry(bond);
        }

        /// <summary>
        /// Recomputes the common shell as an ellipse around the current atom positions. It runs
        /// each frame while atoms move, so the shell follows them.
        /// </summary>
        private void UpdateCommonBondingShellGeometry(
            BondRuntime bond
        )
        {
            if (bond.commonShell == null)
                return;

            Vector3 a =
                bond.atomA.transform.localPosition;

            Vector3 b =
                bond.atomB.transform.localPosition;

            Vector3 center =
                (a + b) * 0.5f;

            Vector3 direction =
                (b - a).normalized;

            // Two atoms at the same point normalise to a zero vector; falling back to the x axis
            // keeps the ellipse drawable.
            if (direction.sqrMagnitude < 0.001f)
                direction = Vector3.right;

            // Rotating the bond direction 90° within the XY plane gives the ellipse's minor axis.
            Vector3 perpendicular =
                new Vector3(
                    -direction.y,
                    direction.x,
                    0f
                );

            // For H₂ at its bonded separation (distance 2.4), the half-length is 1.2 + 0.58 = 1.78
            // against a half-width of 0.72.
            float major =
                Vector3.Distance(a, b) * 0.5f +
                commonShellEndPadding;

            float minor =
                commonShellMinorRadius;

            for (int i = 0;
                 i < commonShellSegments;
                 i++)
            {
                float angle =
                    (2f * Mathf.PI * i /
                     commonShellSegments);

                // This is the standard parametric ellipse: the cosine term runs along the bond
                // axis and the sine term across it.
                Vector3 localPoint =
                    center +
                    direction *
                        Mathf.Cos(angle) *
                        major +
                    perpendicular *
                        Mathf.Sin(angle) *
                        minor;

                bond.commonShell.SetPosition(
                    i,
                    localPoint
                );
            }
        }

        /// <summary>
        /// Creates one two-point line per bond order at width 0; AnimateBondLines later makes them
        /// visible by changing their width.
        /// </summary>
        private void CreateBondLines(
            BondRuntime bond
        )
        {
            for (int i = 0;
                 i < bond.spec.order;
                 i++)
            {
                GameObject lineObject =
                    new GameObject(
                        "Bond_Line_" + (i + 1)
                    );

                lineObject.transform.SetParent(
                    generatedRoot.transform,
                    false
                );

                LineRenderer line =
                    lineObject
                        .AddComponent<LineRenderer>();

                line.sharedMaterial = bondMaterial;
                line.useWorldSpace = false;
                line.positionCount = 2;
                line.widthMultiplier = 0f;

                bond.bondLineObjects.Add(lineObject);
                bond.bondLines.Add(line);
            }

            UpdateBondLineGeometry(bond);
        }

        /// <summary>
        /// Lays the lines parallel to the axis between the two atom centres, offset sideways so
        /// that multiple lines sit symmetrically about the axis.
        /// </summary>
        private void UpdateBondLineGeometry(
            BondRuntime bond
        )
        {
            Vector3 a =
                bond.atomA.transform.localPosition;

            Vector3 b =
                bond.atomB.transform.localPosition;

            Vector3 direction =
                (b - a).normalized;

            Vector3 offsetDirection =
                new Vector3(
                    -direction.y,
                    direction.x,
                    0f
                );

            for (int i = 0;
                 i < bond.bondLines.Count;
                 i++)
            {
                // The offset is (i − (n − 1)/2) × spacing. For a triple bond with 0.18 spacing
                // that gives −0.18, 0 and +0.18; a single line has offset 0.
                float offset =
                    (i -
                     (bond.bondLines.Count - 1) *
                     0.5f) *
                    multipleBondLineSpacing;

                Vector3 localOffset =
                    offsetDirection * offset;

                bond.bondLines[i].SetPosition(
                    0,
                    a + localOffset
                );

                bond.bondLines[i].SetPosition(
                    1,
                    b + localOffset
                );
            }
        }

        /// <summary>
        /// Places each shell's electrons evenly around its ring, starting straight down (−90°).
        /// These positions are both the initial layout and each electron's neutral home.
        /// </summary>
        private List<ElectronSlot>
        CalculateNeutralElectronSlots(
            int atomicNumber
        )
        {
            List<ElectronSlot> slots =
                new List<ElectronSlot>();

            int[] shellConfiguration =
                GetShellConfiguration(atomicNumber);

            for (int shellIndex = 0;
                 shellIndex <
                 shellConfiguration.Length;
                 shellIndex++)
            {
                int count =
                    shellConfiguration[shellIndex];

                float radius =
                    GetShellRadius(shellIndex);

                for (int i = 0;
                     i < count;
                     i++)
                {
                    // For oxygen's outer shell of 6, the base angles are −90, −30, 30, 90, 150 and
                    // 210 degrees.
                    float degrees =
                        -90f +
                        360f / count * i;

                    // Odd-numbered shells are rotated by 11°, so electrons on neighbouring rings
                    // do not line up along the same rays.
                    if (shellIndex % 2 == 1)
                        degrees += 11f;

                    float radians =
                        degrees *
                        Mathf.Deg2Rad;

                    // The small z offset moves electrons off the z = 0 plane that the shell rings
                    // lie in.
                    Vector3 localPosition =
                        new Vector3(
                            Mathf.Cos(radians) * radius,
                            Mathf.Sin(radians) * radius,
                            -0.05f
                        );

                    slots.Add(
                        new ElectronSlot(
                            shellIndex,
                            i,
                            localPosition
                        )
                    );
                }
            }

            return slots;
        }

        /// <summary>
        /// Linear in the shell index; shared by ring drawing, electron slots and redistribution
        /// targets.
        /// </summary>
        private float GetShellRadius(int shellIndex)
        {
            return firstShellRadius +
                   shellIndex * shellSpacing;
        }

        /// <summary>
        /// Spreads a single atom's not-yet-shared valence electrons evenly over its outer ring,
        /// using the same angle rule as the neutral slots but dividing by the unshared count. The
        /// result is keyed by electron, in atom-local space.
        /// </summary>
        private Dictionary<
            ElectronRuntime,
            Vector3
        >
        CalculateUnsharedValenceTargets(
            AtomRuntime atom
        )
        {
            Dictionary<
                ElectronRuntime,
                Vector3
            > result =
                new Dictionary<
                    ElectronRuntime,
                    Vector3
                >();

            List<ElectronRuntime>
                unshared =
                    new List<ElectronRuntime>();

            foreach (
                ElectronRuntime electron
                in atom.valenceElectrons
            )
            {
                if (!electron.isShared)
                    unshared.Add(electron);
            }

            // An atom whose valence electrons are all shared, such as hydrogen or carbon in CH₄,
            // gets no entries.
            if (unshared.Count == 0)
                return result;

            int[] shellConfiguration =
                GetShellConfiguration(
                    atom.spec.atomicNumber
                );

            int outerShellIndex =
                shellConfiguration.Length - 1;

            float radius =
                GetShellRadius(
                    outerShellIndex
                );

            for (int i = 0;
                 i < unshared.Count;
                 i++)
            {
                // For oxygen in H₂O, four unshared electrons on odd shell 1 land at −79, 11, 101
                // and 191 degrees.
                float degrees =
                    -90f +
                    360f / unshared.Count * i;

                if (outerShellIndex % 2 == 1)
                    degrees += 11f;

                float radians =
                    degrees *
                    Mathf.Deg2Rad;

                result[unshared[i]] =
                    new Vector3(
                        Mathf.Cos(radians) * radius,
                        Mathf.Sin(radians) * radius,
                        -0.05f
                    );
            }

            return result;
        }

        /// <summary>
        /// Computes where one pair's two electrons sit, in generated-root space: around the bond
        /// midpoint, offset sideways by the pair's index and split along the bond axis.
        /// </summary>
        private void GetSharedPairTargets(
            BondRuntime bond,
            SharedElectronPair pair,
            out Vector3 targetA,
            out Vector3 targetB
        )
        {
            Vector3 atomA =
                bond.atomA.transform.localPosition;

            Vector3 atomB =
                bond.atomB.transform.localPosition;

            Vector3 bondDirection =
                (atomB - atomA).normalized;

            if (bondDirection.sqrMagnitude < 0.001f)
                bondDirection = Vector3.right;

            Vector3 perpendicular =
                new Vector3(
                    -bondDirection.y,
                    bondDirection.x,
                    0f
                );

            Vector3 center =
                (atomA + atomB) * 0.5f;

            // For a double bond with 0.34 spacing, pair 0 is offset by −0.17 and pair 1 by +0.17;
            // a single bond's only pair has offset 0.
            float pairOffset =
                (pair.pairIndex -
                 (bond.spec.order - 1) *
                 0.5f) *
                multipleBondPairSpacing;

            Vector3 sharedCenter =
                center +
                perpendicular * pairOffset;

            // Electron A stays on atom A's side and electron B on atom B's side, each 0.11 from
            // the pair centre with the default separation.
            targetA =
                sharedCenter -
                bondDirection *
                sharedElectronSeparation *
                0.5f;

            targetB =
                sharedCenter +
                bondDirection *
                sharedElectronSeparation *
                0.5f;
        }

        #endregion

        #region Animation

        /// <summary>
        /// Ignored while a walk is running or already at the last step; otherwise starts an
        /// animated move one step forward.
        /// </summary>
        public void NextStep()
        {
            if (isAnimating ||
                currentStep >= 6)
            {
                return;
            }

            StartCoroutine(
                MoveToStep(
                    currentStep + 1,
                    true
                )
            );
        }

        /// <summary>
        /// Ignored while a walk is running or already at step 0; otherwise starts an animated move
        /// one step back.
        /// </summary>
        public void PreviousStep()
        {
            if (isAnimating ||
                currentStep <= 0)
            {
                return;
            }

            StartCoroutine(
                MoveToStep(
                    currentStep - 1,
                    true
                )
            );
        }

        /// <summary>
        /// Walks from currentStep to the clamped target one step at a time, so every intermediate
        /// transition runs even on a multi-step jump. The UI refreshes after each step.
        /// </summary>
        private IEnumerator MoveToStep(
            int targetStep,
            bool animate
        )
        {
            targetStep =
                Mathf.Clamp(
                    targetStep,
                    0,
                    6
                );

            // Set before the first yield so that the controls are disabled and the entry points
            // reject input for the whole walk.
            isAnimating = true;
            RefreshUI();

            // Only one of the two loops can run, depending on which side of currentStep the target
            // lies.
            while (currentStep < targetStep)
            {
                int nextStep =
                    currentStep + 1;

                yield return ForwardTransition(
                    currentStep,
                    nextStep,
                    animate
                );

                currentStep = nextStep;
                RefreshUI();
            }

            while (currentStep > targetStep)
            {
                int nextStep =
                    currentStep - 1;

                yield return BackwardTransition(
                    currentStep,
                    nextStep,
                    animate
                );

                currentStep = nextStep;
                RefreshUI();
            }

            isAnimating = false;
            RefreshUI();
        }

        /// <summary>
        /// Maps each forward step to its effect: 1 highlights valence electrons, 2 brings atoms
        /// closer, 3 shares pairs and shows the common shell, 4 moves atoms to the bonded layout, 5
        /// shows bond lines, and 6 only changes the text.
        /// </summary>
        private IEnumerator ForwardTransition(
            int from,
            int to,
            bool animate
        )
        {
            if (from == 0 && to == 1)
            {
                SetValenceHighlight(true);
                yield return null;
                yield break;
            }

            if (from == 1 && to == 2)
            {
                yield return MoveAtomsToPreBondPosition(
                    animate
                );
                yield break;
            }

            if (from == 2 && to == 3)
            {
                yield return ShareAllBondElectrons(
                    animate
                );
                yield break;
            }

            if (from == 3 && to == 4)
            {
                yield return MoveAtomsToBondedPosition(
                    animate
                );
                yield break;
            }

            if (from == 4 && to == 5)
            {
                yield return AnimateBondLines(
                    true,
                    animate
                );
                yield break;
            }

            // Step 6 has no visual change; the single frame keeps each step transition taking at
            // least one frame.
            if (from == 5 && to == 6)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Exactly mirrors the forward mapping, so stepping back from any step undoes only what the
        /// matching forward step did.
        /// </summary>
        private IEnumerator BackwardTransition(
            int from,
            int to,
            bool animate
        )
        {
            if (from == 6 && to == 5)
            {
                yield return null;
                yield break;
            }

            if (from == 5 && to == 4)
            {
                yield return AnimateBondLines(
                    false,
                    animate
                );
                yield break;
            }

            // The atoms move back apart while the electrons stay shared; UpdateSharedBondGeometry
            // keeps each pair at the moving bond midpoint.
            if (from == 4 && to == 3)
            {
                yield return MoveAtomsToPreBondPosition(
                    animate
                );
                yield break;
            }

            if (from == 3 && to == 2)
            {
                yield return UnshareAllBondElectrons(
                    animate
                );
                yield break;
            }

            if (from == 2 && to == 1)
            {
                yield return MoveAtomsToSeparatedPosition(
                    animate
                );
                yield break;
            }

            if (from == 1 && to == 0)
            {
                SetValenceHighlight(false);
                yield return null;
            }
        }

        /// <summary>
        /// Moves each bond's paired electrons from their atoms to the bond centre while the
        /// remaining valence electrons spread out around their rings. Both motions share one eased
        /// timer, and everything is snapped to its final place at the end.
        /// </summary>
        private IEnumerator ShareAllBondElectrons(
            bool animate
        )
        {
            foreach (BondRuntime bond in bondRuntimes)
            {
                foreach (
                    SharedElectronPair pair
                    in bond.sharedPairs
                )
                {
                    // Flags are set first so that CalculateUnsharedValenceTargets leaves the
                    // paired electrons out of the redistribution.
                    pair.electronA.isShared = true;
                    pair.electronB.isShared = true;
                }
            }

            Dictionary<
                ElectronRuntime,
                Vector3
            > unsharedStarts =
                new Dictionary<
                    ElectronRuntime,
                    Vector3
                >();

            Dictionary<
                ElectronRuntime,
                Vector3
            > unsharedTargets =
                new Dictionary<
                    ElectronRuntime,
                    Vector3
                >();

            // Start positions are local to the atom, because unshared electrons stay parented to
            // their atoms.
            foreach (
                AtomRuntime atom
                in atomRuntimes
            )
            {
                Dictionary<
                    ElectronRuntime,
                    Vector3
                > targets =
                    CalculateUnsharedValenceTargets(
                        atom
                    );

                foreach (
                    KeyValuePair<
                        ElectronRuntime,
                        Vector3
                    > item
                    in targets
                )
                {
                    unsharedStarts[item.Key] =
                        item.Key.transform.localPosition;

                    unsharedTargets[item.Key] =
                        item.Value;
                }
            }

            Dictionary<
                ElectronRuntime,
                Vector3
            > sharedStarts =
                new Dictionary<
                    ElectronRuntime,
                    Vector3
                >();

            foreach (BondRuntime bond in bondRuntimes)
            {
                foreach (
                    SharedElectronPair pair
                    in bond.sharedPairs
                )
                {
                    // World positions are captured before reparenting. With worldPositionStays
                    // true, the electrons do not jump when their parent changes.
                    sharedStarts[pair.electronA] =
                        pair.electronA.transform.position;

                    sharedStarts[pair.electronB] =
                        pair.electronB.transform.position;

                    pair.electronA.transform.SetParent(
                        generatedRoot.transform,
                        true
                    );

                    pair.electronB.transform.SetParent(
                        generatedRoot.transform,
                        true
                    );

                    pair.electronA.renderer
                        .sharedMaterial =
                        sharedMaterial;

                    pair.electronB.renderer
                        .sharedMaterial =
                        sharedMaterial;

                    pair.electronA.currentOwner =
                        null;

                    pair.electronB.currentOwner =
                        null;
                }
            }

            // When not animating, a tiny duration finishes the loop in one frame, since the first
            // deltaTime already exceeds it.
            float duration =
                animate
                ? Mathf.Max(
                    electronSharingDuration,
                    electronRedistributionDuration
                )
                : 0.001f;

            float timer = 0f;

            while (timer < duration)
            {
                timer += Time.deltaTime;

                float raw =
                    Mathf.Clamp01(
                        timer / duration
                    );

                float eased =
                    EaseInOutCubic(raw);

                foreach (
                    BondRuntime bond
                    in bondRuntimes
                )
                {
                    foreach (
                        SharedElectronPair pair
                        in bond.sharedPairs
                    )
                    {
                        GetSharedPairTargets(
                            bond,
                            pair,
                            out Vector3 localA,
                            out Vector3 localB
                        );

                        // The arc uses the raw, not eased, progress. Electron A bows toward +z and
                        // B toward −z, so the two paths separate mid-flight and meet at the end.
                        Vector3 arc =
                            Vector3.forward *
                            Mathf.Sin(
                                raw *
                                Mathf.PI
                            ) *
                            sharingArcHeight;

                        // Targets are recomputed every frame through the root's transform, so the
                        // motion would still land correctly if the root moved.
                        pair.electronA.transform.position =
                            Vector3.Lerp(
                                sharedStarts[
                                    pair.electronA
                                ],
                                generatedRoot.transform
                                    .TransformPoint(localA),
                                eased
                            ) + arc;

                        pair.electronB.transform.position =
                            Vector3.Lerp(
                                sharedStarts[
                                    pair.electronB
                                ],
                                generatedRoot.transform
                                    .TransformPoint(localB),
                                eased
                            ) - arc;
                    }

                    // The common shell grows from 0 to its full width in step with the electrons,
                    // and its geometry is refreshed alongside.
                    bond.commonShell.widthMultiplier =
                        Mathf.Lerp(
                            0f,
                            commonShellWidth,
                            eased
                        );

                    UpdateCommonBondingShellGeometry(
                        bond
                    );
                }

                foreach (
                    KeyValuePair<
                        ElectronRuntime,
                        Vector3
                    > item
                    in unsharedTargets
                )
                {
                    ElectronRuntime electron =
                        item.Key;

                    electron.transform.localPosition =
                        Vector3.Lerp(
                            unsharedStarts[
                                electron
                            ],
                            item.Value,
                            eased
                        );
                }

                yield return null;
            }

            // Snapping removes any gap left by the last frame's partial progress and by the arc,
            // which is zero only at exactly t = 1.
            foreach (BondRuntime bond in bondRuntimes)
            {
                foreach (
                    SharedElectronPair pair
                    in bond.sharedPairs
                )
                {
                    GetSharedPairTargets(
                        bond,
                        pair,
                        out Vector3 localA,
                        out Vector3 localB
                    );

                    pair.electronA.transform
                        .localPosition = localA;

                    pair.electronB.transform
                        .localPosition = localB;
                }

                bond.commonShell.widthMultiplier =
                    commonShellWidth;
            }

            foreach (
                KeyValuePair<
                    ElectronRuntime,
                    Vector3
                > item
                in unsharedTargets
            )
            {
                item.Key.transform.localPosition =
                    item.Value;
            }
        }

        /// <summary>
        /// Reverses sharing. Paired electrons arc back to their original atoms' neutral slots, the
        /// other valence electrons slide back to their neutral slots, and the common shell shrinks
        /// to 0.
        /// </summary>
        private IEnumerator
        UnshareAllBondElectrons(
            bool animate
        )
        {
            Dictionary<
                ElectronRuntime,
                Vector3
            > sharedStarts =
                new Dictionary<
                    ElectronRuntime,
                    Vector3
                >();

            Dictionary<
                ElectronRuntime,
                Vector3
            > targetWorldPositions =
                new Dictionary<
                    ElectronRuntime,
                    Vector3
                >();

            foreach (
                BondRuntime bond
                in bondRuntimes
            )
            {
                foreach (
                    SharedElectronPair pair
                    in bond.sharedPairs
                )
                {
                    ElectronRuntime[] items =
                    {
                        pair.electronA,
                        pair.electronB
                    };

                    foreach (
                        ElectronRuntime
                        electron
                        in items
                    )
                    {
                        sharedStarts[electron] =
                            electron.transform
                                .position;

                        // The target is the neutral slot converted to world space through the
                        // original owner, because the electron is still parented to the root at
                        // this point.
                        targetWorldPositions[
                            electron
                        ] =
                        electron.originalOwner
                            .transform
                            .TransformPoint(
                                electron
                                    .neutralLocalPosition
                            );
                    }
                }
            }

            Dictionary<
                ElectronRuntime,
                Vector3
            > remainingStarts =
                new Dictionary<
                    ElectronRuntime,
                    Vector3
                >();

            // This is collected before the restore below, so the still-shared electrons are left
            // out and only the redistributed ones are animated back.
            foreach (
                AtomRuntime atom
                in atomRuntimes
            )
            {
                foreach (
                    ElectronRuntime electron
                    in atom.valenceElectrons
                )
                {
                    if (!electron.isShared)
                    {
                        remainingStarts[
                            electron
                        ] =
                        electron.transform
                            .localPosition;
                    }
                }
            }

            float duration =
                animate
                ? Mathf.Max(
                    electronSharingDuration,
                    electronRedistributionDuration
                )
                : 0.001f;

            float timer = 0f;

            while (timer < duration)
            {
                timer += Time.deltaTime;

                float raw =
                    Mathf.Clamp01(
                        timer / duration
                    );

                float eased =
                    EaseInOutCubic(raw);

                foreach (
                    KeyValuePair<
                        ElectronRuntime,
                        Vector3
                    > item
                    in targetWorldPositions
                )
                {
                    ElectronRuntime electron =
                        item.Key;

                    // Both electrons of a pair bow toward +z on the way back, unlike the opposite
                    // bows used when sharing.
                    Vector3 arc =
                        Vector3.forward *
                        Mathf.Sin(
                            raw *
                            Mathf.PI
                        ) *
                        sharingArcHeight;

                    electron.transform.position =
                        Vector3.Lerp(
                            sharedStarts[
                                electron
                            ],
                            item.Value,
                            eased
                        ) + arc;
                }

                foreach (
                    KeyValuePair<
                        ElectronRuntime,
                        Vector3
                    > item
                    in remainingStarts
                )
                {
                    ElectronRuntime electron =
                        item.Key;

                    electron.transform
                        .localPosition =
                        Vector3.Lerp(
                            item.Value,
                            electron
                                .neutralLocalPosition,
                            eased
                        );
                }

                foreach (
                    BondRuntime bond
                    in bondRuntimes
                )
                {
                    bond.commonShell
                        .widthMultiplier =
                        Mathf.Lerp(
                            commonShellWidth,
                            0f,
                            eased
                        );
                }

                yield return null;
            }

            // Restoring reparents each electron and sets its local position exactly, so the arc
            // and easing leave no leftover offset.
            foreach (
                BondRuntime bond
                in bondRuntimes
            )
            {
                foreach (
                    SharedElectronPair pair
                    in bond.sharedPairs
                )
                {
                    RestoreElectronToAtom(
                        pair.electronA
                    );

                    RestoreElectronToAtom(
                        pair.electronB
                    );
                }

                bond.commonShell.widthMultiplier =
                    0f;
            }

            // Reapplies step-2 colouring to every electron, which also covers the newly restored
            // ones.
            SetValenceHighlight(true);
        }

        /// <summary>
        /// Gives a shared electron back to its original atom: it keeps its world position while
        /// reparenting, then is snapped to its neutral slot, unflagged and recoloured as valence.
        /// </summary>
        private void RestoreElectronToAtom(
            ElectronRuntime electron
        )
        {
            electron.transform.SetParent(
                electron.originalOwner.transform,
                true
            );

            electron.transform.localPosition =
                electron.neutralLocalPosition;

            electron.currentOwner =
                electron.originalOwner;

            electron.isShared = false;

            electron.renderer.sharedMaterial =
                valenceMaterial;
        }

        /// <summary>
        /// Target for stepping back from step 2 to step 1.
        /// </summary>
        private IEnumerator
        MoveAtomsToSeparatedPosition(
            bool animate
        )
        {
            List<Vector3> targets =
                new List<Vector3>();

            foreach (
                AtomRuntime atom
                in atomRuntimes
            )
            {
                targets.Add(
                    atom.separatedPosition
                );
            }

            yield return AnimateAtomPositions(
                targets,
                animate
            );
        }

        /// <summary>
        /// The same target serves forward 1→2 and backward 4→3, so both land at the same
        /// intermediate layout.
        /// </summary>
        private IEnumerator
        MoveAtomsToPreBondPosition(
            bool animate
        )
        {
            List<Vector3> targets =
                new List<Vector3>();

            foreach (
                AtomRuntime atom
                in atomRuntimes
            )
            {
                Vector3 target =
                    Vector3.Lerp(
                        atom.separatedPosition,
                        atom.bondedPosition,
                        preBondPositionFactor
                    );

                targets.Add(target);
            }

            yield return AnimateAtomPositions(
                targets,
                animate
            );
        }

        /// <summary>
        /// Final layout used from step 4 onward.
        /// </summary>
        private IEnumerator
        MoveAtomsToBondedPosition(
            bool animate
        )
        {
            List<Vector3> targets =
                new List<Vector3>();

            foreach (
                AtomRuntime atom
                in atomRuntimes
            )
            {
                targets.Add(
                    atom.bondedPosition
                );
            }

            yield return AnimateAtomPositions(
                targets,
                animate
            );
        }

        /// <summary>
        /// Interpolates each atom from wherever it is now to its matching target. The targets list
        /// must be in atomRuntimes order, one entry per atom.
        /// </summary>
        private IEnumerator
        AnimateAtomPositions(
            List<Vector3> targets,
            bool animate
        )
        {
            List<Vector3> starts =
                new List<Vector3>();

            foreach (
                AtomRuntime atom
                in atomRuntimes
            )
            {
                starts.Add(
                    atom.transform
                        .localPosition
                );
            }

            float duration =
                animate
                ? atomApproachDuration
                : 0.001f;

            float timer = 0f;

            while (timer < duration)
            {
                timer += Time.deltaTime;

                float raw =
                    Mathf.Clamp01(
                        timer / duration
                    );

                float eased =
                    EaseInOutCubic(raw);

                for (int i = 0;
                     i < atomRuntimes.Count;
                     i++)
                {
                    atomRuntimes[i]
                        .transform
                        .localPosition =
                        Vector3.Lerp(
                            starts[i],
                            targets[i],
                            eased
                        );
                }

                // Keeps the shells, lines and any shared pairs attached to the atoms while they
                // move.
                UpdateSharedBondGeometry();
                yield return null;
            }

            for (int i = 0;
                 i < atomRuntimes.Count;
                 i++)
            {
                atomRuntimes[i]
                    .transform
                    .localPosition =
                    targets[i];
            }

            UpdateSharedBondGeometry();
        }

        /// <summary>
        /// Re-fits every bond's visuals to the current atom positions. Pairs not yet shared are
        /// left alone, because their electrons still ride on their atoms as children.
        /// </summary>
        private void
        UpdateSharedBondGeometry()
        {
            foreach (
                BondRuntime bond
                in bondRuntimes
            )
            {
                UpdateCommonBondingShellGeometry(
                    bond
                );

                UpdateBondLineGeometry(
                    bond
                );

                foreach (
                    SharedElectronPair pair
                    in bond.sharedPairs
                )
                {
                    // Both flags must be set, which holds only between entering step 3 and leaving
                    // it.
                    if (
                        pair.electronA.isShared &&
                        pair.electronB.isShared
                    )
                    {
                        GetSharedPairTargets(
                            bond,
                            pair,
                            out Vector3 a,
                            out Vector3 b
                        );

                        pair.electronA.transform
                            .localPosition = a;

                        pair.electronB.transform
                            .localPosition = b;
                    }
                }
            }
        }

        /// <summary>
        /// Fades every bond line in or out together by width, with a smoothstep curve instead of
        /// the cubic used for motion, and sets the exact end width afterwards.
        /// </summary>
        private IEnumerator
        AnimateBondLines(
            bool show,
            bool animate
        )
        {
            float duration =
                animate
                ? bondLineFadeDuration
                : 0.001f;

            float timer = 0f;

            while (timer < duration)
            {
                timer += Time.deltaTime;

                float raw =
                    Mathf.Clamp01(
                        timer / duration
                    );

                float eased =
                    Mathf.SmoothStep(
                        0f,
                        1f,
                        raw
                    );

                float width =
                    show
                    ? Mathf.Lerp(
                        0f,
                        bondLineWidth,
                        eased
                    )
                    : Mathf.Lerp(
                        bondLineWidth,
                        0f,
                        eased
                    );

                foreach (
                    BondRuntime bond
                    in bondRuntimes
                )
                {
                    foreach (
                        LineRenderer line
                        in bond.bondLines
                    )
                    {
                        line.widthMultiplier =
                            width;
                    }
                }

                yield return null;
            }

            foreach (
                BondRuntime bond
                in bondRuntimes
            )
            {
                foreach (
                    LineRenderer line
                    in bond.bondLines
                )
                {
                    line.widthMultiplier =
                        show
                        ? bondLineWidth
                        : 0f;
                }
            }
        }

        /// <summary>
        /// Recolours every electron of every atom. Shared electrons keep the shared material;
        /// valence electrons toggle between valence and inner materials; inner electrons always use
        /// the inner material.
        /// </summary>
        private void
        SetValenceHighlight(
            bool value
        )
        {
            foreach (
                AtomRuntime atom
                in atomRuntimes
            )
            {
                foreach (
                    ElectronRuntime electron
                    in atom.electrons
                )
                {
                    if (electron.isShared)
                    {
                        electron.renderer
                            .sharedMaterial =
                            sharedMaterial;

                        continue;
                    }

                    if (electron.isValence)
                    {
                        electron.renderer
                            .sharedMaterial =
                            value
                                ? valenceMaterial
                                : innerElectronMaterial;
                    }
                    else
                    {
                        electron.renderer
                            .sharedMaterial =
                            innerElectronMaterial;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the visual state for the current step without animation. It places atoms at their
        /// separated positions only when the step is 0 or 1, and always hides common shells and
        /// bond lines.
        /// </summary>
        private void
        ApplyCurrentStateInstant()
        {
            if (currentStep <= 1)
            {
                foreach (
                    AtomRuntime atom
                    in atomRuntimes
                )
                {
                    atom.transform
                        .localPosition =
                        atom.separatedPosition;
                }
            }

            SetValenceHighlight(
                currentStep >= 1
            );

            foreach (
                BondRuntime bond
                in bondRuntimes
            )
            {
                bond.commonShell
                    .widthMultiplier = 0f;

                foreach (
                    LineRenderer line
                    in bond.bondLines
                )
                {
                    line.widthMultiplier = 0f;
                }
            }
        }

        #endregion

        #region UI Controls

        /// <summary>
        /// Rebuilds the current molecule at step 0; ignored while a walk runs.
        /// </summary>
        public void ResetSimulation()
        {
            if (isAnimating)
                return;

            CreateSimulation();
            currentStep = 0;
            RefreshUI();
        }

        /// <summary>
        /// Starts the full automatic run from step 0; ignored while something else is animating.
        /// </summary>
        public void PlayAll()
        {
            if (isAnimating)
                return;

            StartCoroutine(
                PlayAllRoutine()
            );
        }

        /// <summary>
        /// Resets, pauses 0.6 s, then advances one step at a time with a 0.75 s pause after each,
        /// keeping the controls locked throughout.
        /// </summary>
        private IEnumerator PlayAllRoutine()
        {
            // Runs synchronously before the first yield, while isAnimating is still false, so the
            // reset is not rejected.
            ResetSimulation();
            isAnimating = true;
            RefreshUI();
            yield return new WaitForSeconds(0.6f);

            for (int target = 1;
                 target <= 6;
                 target++)
            {
                yield return MoveToStep(
                    target,
                    true
                );

                // Each MoveToStep clears the flag when it ends, so it is raised again here to keep
                // input blocked during the pauses.
                isAnimating = true;
                RefreshUI();

                yield return new WaitForSeconds(
                    0.75f
                );
            }

            isAnimating = false;
            RefreshUI();
        }

        /// <summary>
        /// Out-of-range indices and calls made during animation are ignored. Otherwise the
        /// hierarchy is rebuilt for the chosen molecule at step 0.
        /// </summary>
        public void SelectMolecule(int index)
        {
            if (isAnimating)
                return;

            if (index < 0 ||
                index >= molecules.Count)
            {
                return;
            }

            selectedMolecule = index;
            CreateSimulation();
            currentStep = 0;

            // SetValueWithoutNotify keeps the dropdown in sync without firing onValueChanged,
            // which would call SelectMolecule again.
            if (moleculeDropdown != null)
            {
                moleculeDropdown
                    .SetValueWithoutNotify(
                        selectedMolecule
                    );
            }

            RefreshUI();
        }

        /// <summary>
        /// Each of these wrappers passes a fixed database index: H₂ 0, O₂ 1, N₂ 2, Cl₂ 3, HCl 4,
        /// H₂O 5, NH₃ 6, CH₄ 7 and CO₂ 8.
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

        #endregion

        #region Educational Content

        /// <summary>
        /// Returns electron counts per shell, innermost first. The five elements used by the
        /// database are listed explicitly; any other atomic number fills shells of capacity 2, 8,
        /// 8, 18 in turn.
        /// </summary>
        private int[] GetShellConfiguration(
            int atomicNumber
        )
        {
            switch (atomicNumber)
            {
                case 1:
                    return new[] { 1 };

                case 6:
                    return new[] { 2, 4 };

                case 7:
                    return new[] { 2, 5 };

                case 8:
                    return new[] { 2, 6 };

                case 17:
                    return new[] { 2, 8, 7 };

                // For example, 11 gives {2, 8, 1} and 20 gives {2, 8, 8, 2}. Counts above 36 stop
                // after the fourth shell.
                default:
                    int[] max =
                        { 2, 8, 8, 18 };

                    List<int> result =
                        new List<int>();

                    int remaining =
                        atomicNumber;

                    foreach (int capacity in max)
                    {
                        if (remaining <= 0)
                            break;

                        int count =
                            Mathf.Min(
                                capacity,
                                remaining
                            );

                        result.Add(count);
                        remaining -= count;
                    }

                    return result.ToArray();
            }
        }

        /// <summary>
        /// The sum of bond orders, for example 4 for CO₂ and 3 for NH₃ or N₂, matching the pairs
        /// shared in step 3 when each atom has enough valence electrons.
        /// </summary>
        private int TotalSharedPairs()
        {
            int count = 0;

            foreach (
                BondSpec bond
                in Current.bonds
            )
            {
                count += bond.order;
            }

            return count;
        }

        /// <summary>
        /// Reports the highest order present: any triple wins, then any double, otherwise single.
        /// CO₂'s two double bonds report as double.
        /// </summary>
        private string GetBondType()
        {
            bool hasDouble = false;
            bool hasTriple = false;

            foreach (
                BondSpec bond
                in Current.bonds
            )
            {
                if (bond.order == 2)
                    hasDouble = true;

                if (bond.order == 3)
                    hasTriple = true;
            }

            if (hasTriple)
                return "ত্রিবন্ধন সমযোজী বন্ধন";

            if (hasDouble)
                return "দ্বিবন্ধন সমযোজী বন্ধন";

            return "একবন্ধন সমযোজী বন্ধন";
        }

        /// <summary>
        /// One title per step; the default branch covers step 6.
        /// </summary>
        private string GetStepTitle()
        {
            switch (currentStep)
            {
                case 0:
                    return "ধাপ ১ - পৃথক পরমাণু";

                case 1:
                    return "ধাপ ২ - যোজ্যতা ইলেকট্রন শনাক্তকরণ";

                case 2:
                    return "ধাপ ৩ - পরমাণু পরস্পরের নিকটে আসছে";

                case 3:
                    return "ধাপ ৪ - ইলেকট্রন ভাগাভাগি";

                case 4:
                    return "ধাপ ৫ - যৌথ ইলেকট্রন স্তর";

                case 5:
                    return "ধাপ ৬ - সমযোজী বন্ধন";

                default:
                    return "ধাপ ৭ - স্থিতিশীল অণু";
            }
        }

        /// <summary>
        /// Step 0 inserts the formula, step 3 the total pair count, and the final step the molecule
        /// name into fixed text.
        /// </summary>
        private string GetInstruction()
        {
            switch (currentStep)
            {
                case 0:
                    return Current.formula +
                           " গঠনের পূর্বে পৃথক পরমাণুগুলোর ইলেকট্রন বিন্যাস পর্যবেক্ষণ করো।";

                case 1:
                    return "হলুদ ইলেকট্রনগুলো যোজ্যতা ইলেকট্রন। কোন ইলেকট্রনগুলো বন্ধন গঠনে অংশ নেবে তা লক্ষ্য করো।";

                case 2:
                    return "পরমাণুগুলো কাছাকাছি আসছে। কিন্তু এখনও ইলেকট্রন স্থানান্তর হয়নি এবং বন্ধনও গঠিত হয়নি।";

                case 3:
                    return "দুই পরমাণু থেকে আসা ইলেকট্রনগুলো মাঝখানে এসে " +
                           TotalSharedPairs() +
                           "টি শেয়ারকৃত ইলেকট্রন জোড় তৈরি করছে।";

                case 4:
                    return "সবুজ যৌথ স্তরটি লক্ষ্য করো। শেয়ারকৃত ইলেকট্রন এখন উভয় পরমাণুর বহিঃস্থ স্তরের অংশ হিসেবে কাজ করছে।";

                case 5:
                    return "প্রতি শেয়ারকৃত ইলেকট্রন জোড়কে একটি সমযোজী বন্ধনরেখা দ্বারা প্রকাশ করা হয়।";

                default:
                    return Current.nameBn +
                           " অণুতে পরমাণুগুলো ইলেকট্রন ভাগাভাগির মাধ্যমে তুলনামূলক স্থিতিশীল বিন্যাস অর্জন করেছে।";
            }
        }

        /// <summary>
        /// Lists every atom, duplicates included, using the declared valenceElectrons count, with a
        /// separator between entries but not after the last.
        /// </summary>
        private string GetValenceInfo()
        {
            string result = "";

            for (int i = 0;
                 i < Current.atoms.Length;
                 i++)
            {
                AtomSpec atom =
                    Current.atoms[i];

                result += atom.symbol +
                          ": " +
                          atom.valenceElectrons +
                          "টি যোজ্যতা ইলেকট্রন";

                if (i < Current.atoms.Length - 1)
                    result += "   |   ";
            }

            return result;
        }

        /// <summary>
        /// Picks fixed explanatory text by exact formula match; an unknown formula yields an empty
        /// string.
        /// </summary>
        private string
        GetDetailedExplanation()
        {
            switch (Current.formula)
            {
                case "H₂":
                    return
@"প্রতিটি হাইড্রোজেন পরমাণুর একটি করে ইলেকট্রন আছে। দুইটি H পরমাণু একটি করে ইলেকট্রন শেয়ার করে একটি যৌথ ইলেকট্রন জোড় তৈরি করে। যৌথ জোড়টি উভয় হাইড্রোজেনের প্রথম স্তরের অংশ হিসেবে গণ্য হয়। ফলে উভয় H ডুপ্লেট বিন্যাস অর্জন করে এবং H-H একবন্ধন সৃষ্টি হয়।";

                case "O₂":
                    return
@"প্রতিটি অক্সিজেন পরমাণুর বহিঃস্থ স্তরে ৬টি ইলেকট্রন থাকে। প্রত্যেকের অক্টেট পূর্ণ করতে আরও ২টি ইলেকট্রন প্রয়োজন। তাই দুইটি অক্সিজেন দুই জোড় ইলেকট্রন ভাগাভাগি করে। যৌথ স্তরে দুইটি shared pair থাকার ফলে O=O দ্বিবন্ধন সৃষ্টি হয়।";

                case "N₂":
                    return
@"প্রতিটি নাইট্রোজেন পরমাণুর ৫টি যোজ্যতা ইলেকট্রন থাকে। প্রত্যেকের অক্টেট পূর্ণ করতে ৩টি ইলেকট্রন প্রয়োজন। তাই তারা তিন জোড় ইলেকট্রন ভাগাভাগি করে। ফলে N≡N ত্রিবন্ধন সৃষ্টি হয়।";

                case "Cl₂":
                    return
@"প্রতিটি ক্লোরিন পরমাণুর ৭টি যোজ্যতা ইলেকট্রন থাকে। প্রত্যেকের অক্টেট পূর্ণ করতে একটি করে ইলেকট্রন প্রয়োজন। দুইটি Cl একটি যৌথ ইলেকট্রন জোড় তৈরি করে Cl-Cl একবন্ধন গঠন করে।";

                case "HCl":
                    return
@"হাইড্রোজেনের একটি এবং ক্লোরিনের একটি যোজ্যতা ইলেকট্রন মাঝখানে ভাগাভাগি হয়। ফলে একটি shared electron pair তৈরি হয় এবং H-Cl সমযোজী বন্ধন গঠিত হয়।";

                case "H₂O":
                    return
@"অক্সিজেনের ৬টি যোজ্যতা ইলেকট্রন আছে। দুইটি হাইড্রোজেন প্রত্যেকে একটি করে ইলেকট্রন দেয়। অক্সিজেন প্রতিটি H-এর সঙ্গে একটি করে ইলেকট্রন জোড় ভাগাভাগি করে। ফলে দুইটি O-H সমযোজী বন্ধন গঠিত হয় এবং অক্সিজেনের আরও দুইটি lone pair অবশিষ্ট থাকে।";

                case "NH₃":
                    return
@"নাইট্রোজেনের ৫টি যোজ্যতা ইলেকট্রন আছে। তিনটি হাইড্রোজেনের সঙ্গে তিন জোড় ইলেকট্রন ভাগাভাগি করে তিনটি N-H বন্ধন সৃষ্টি হয়। নাইট্রোজেনের অবশিষ্ট দুইটি ইলেকট্রন একটি lone pair গঠন করে।";

                case "CH₄":
                    return
@"কার্বনের ৪টি যোজ্যতা ইলেকট্রন আছে। চারটি হাইড্রোজেনের প্রত্যেকটির সঙ্গে একটি করে ইলেকট্রন জোড় ভাগাভাগি করে কার্বন চারটি C-H সমযোজী বন্ধন তৈরি করে এবং অক্টেট পূর্ণ করে।";

                case "CO₂":
                    return
@"কার্বনের ৪টি এবং প্রতিটি অক্সিজেনের ৬টি যোজ্যতা ইলেকট্রন থাকে। কার্বন প্রতিটি অক্সিজেনের সঙ্গে দুই জোড় করে ইলেকট্রন ভাগাভাগি করে। তাই O=C=O অণুতে দুইটি দ্বিবন্ধন গঠিত হয়।";

                default:
                    return "";
            }
        }

        #endregion

        #region UI

        /// <summary>
        /// Skipped when the component is inactive. Otherwise it rewrites all text for the current
        /// molecule and step, then syncs the slider, dropdown and control states.
        /// </summary>
        private void RefreshUI()
        {
            if (!isActiveAndEnabled)
                return;

            SetBn(
                sectionTitleText,
                "৫.১১ সমযোজী বন্ধন"
            );

            SetBn(
                moleculeNameText,
                Current.nameBn
            );

            SetBn(
                stepTitleText,
                GetStepTitle()
            );

            SetBn(
                instructionText,
                GetInstruction()
            );

            SetBn(
                valenceInfoText,
                GetValenceInfo()
            );

            SetBn(
                sharedPairText,
                currentStep >= 3
                ? "শেয়ারকৃত ইলেকট্রন জোড়: " +
                  TotalSharedPairs() +
                  "টি"
                : "শেয়ারকৃত ইলেকট্রন জোড় এখনও তৈরি হয়নি"
            );

            SetBn(
                bondTypeText,
                currentStep >= 5
                ? GetBondType()
                : "সমযোজী বন্ধন এখনও সম্পূর্ণ হয়নি"
            );

            // The formula is assigned unprocessed, while every other text goes through
            // MultiLangText.Process.
            SetRaw(
                formulaText,
                Current.formula
            );

            SetBn(
                explanationText,
                GetDetailedExplanation()
            );

            SetBn(
                summaryText,
                currentStep >= 6
                ? "দুইটি পরমাণুর মধ্যে এক বা একাধিক ইলেকট্রন জোড় ভাগাভাগির মাধ্যমে যে রাসায়নিক বন্ধন সৃষ্টি হয় তাকে সমযোজী বন্ধন বলে।"
                : "পৃথক পরমাণু থেকে ইলেকট্রন ভাগাভাগি এবং যৌথ ইলেকট্রন স্তর গঠনের সম্পূর্ণ প্রক্রিয়াটি পর্যবেক্ষণ করো।"
            );

            // Step values map directly onto the slider, from 0 to 6.
            if (progressSlider != null)
            {
                progressSlider.minValue = 0;
                progressSlider.maxValue = 6;
                progressSlider.value =
                    currentStep;
            }

            if (moleculeDropdown != null)
            {
                moleculeDropdown
                    .SetValueWithoutNotify(
                        selectedMolecule
                    );
            }

            UpdateControls();
        }

        /// <summary>
        /// Previous and next also respect the ends of the step range. Reset, play-all and the
        /// dropdown depend only on isAnimating; the molecule buttons stay clickable, but
        /// SelectMolecule itself rejects calls during animation.
        /// </summary>
        private void UpdateControls()
        {
            if (previousButton != null)
            {
                previousButton.interactable =
                    !isAnimating &&
                    currentStep > 0;
            }

            if (nextButton != null)
            {
                nextButton.interactable =
                    !isAnimating &&
                    currentStep < 6;
            }

            if (resetButton != null)
            {
                resetButton.interactable =
                    !isAnimating;
            }

            if (playAllButton != null)
            {
                playAllButton.interactable =
                    !isAnimating;
            }

            if (moleculeDropdown != null)
            {
                moleculeDropdown.interactable =
                    !isAnimating;
            }
        }

        /// <summary>
        /// The dropdown listener is matched by UnregisterUI in OnDisable, so each enable leaves
        /// exactly one registration.
        /// </summary>
        private void RegisterUI()
        {
            if (moleculeDropdown != null)
            {
                moleculeDropdown
                    .onValueChanged
                    .AddListener(
                        SelectMolecule
                    );

                moleculeDropdown
                    .SetValueWithoutNotify(
                        selectedMolecule
                    );
            }

            AddListener(
                h2Button,
                SelectH2
            );

            AddListener(
                o2Button,
                SelectO2
            );

            AddListener(
                n2Button,
                SelectN2
            );

            AddListener(
                cl2Button,
                SelectCl2
            );

            AddListener(
                hclButton,
                SelectHCl
            );

            AddListener(
                h2oButton,
                SelectH2O
            );

            AddListener(
                nh3Button,
                SelectNH3
            );

            AddListener(
                ch4Button,
                SelectCH4
            );

            AddListener(
                co2Button,
                SelectCO2
            );

            AddListener(
                previousButton,
                PreviousStep
            );

            AddListener(
                nextButton,
                NextStep
            );

            AddListener(
                resetButton,
                ResetSimulation
            );

            AddListener(
                playAllButton,
                PlayAll
            );
        }

        /// <summary>
        /// Removes the same delegates that RegisterUI added.
        /// </summary>
        private void UnregisterUI()
        {
            if (moleculeDropdown != null)
            {
                moleculeDropdown
                    .onValueChanged
                    .RemoveListener(
                        SelectMolecule
                    );
            }

            RemoveListener(
                h2Button,
                SelectH2
            );

            RemoveListener(
                o2Button,
                SelectO2
            );

            RemoveListener(
                n2Button,
                SelectN2
            );

            RemoveListener(
                cl2Button,
                SelectCl2
            );

            RemoveListener(
                hclButton,
                SelectHCl
            );

            RemoveListener(
                h2oButton,
                SelectH2O
            );

            RemoveListener(
                nh3Button,
                SelectNH3
            );

            RemoveListener(
                ch4Button,
                SelectCH4
            );

            RemoveListener(
                co2Button,
                SelectCO2
            );

            RemoveListener(
                previousButton,
                PreviousStep
            );

            RemoveListener(
                nextButton,
                NextStep
            );

            RemoveListener(
                resetButton,
                ResetSimulation
            );

            RemoveListener(
                playAllButton,
                PlayAll
            );
        }

        /// <summary>
        /// Removing before adding means a repeated registration never leaves the same handler
        /// attached twice.
        /// </summary>
        private void AddListener(
            Button button,
            UnityEngine.Events.UnityAction
                action
        )
        {
            if (button == null)
                return;

            button.onClick.RemoveListener(
                action
            );

            button.onClick.AddListener(
                action
            );
        }

        private void RemoveListener(
            Button button,
            UnityEngine.Events.UnityAction
                action
        )
        {
            if (button == null)
                return;

            button.onClick.RemoveListener(
                action
            );
        }

        /// <summary>
        /// Text goes through the shared MultiLangText processor before display; a null target is
        /// skipped.
        /// </summary>
        private void SetBn(
            TMP_Text target,
            string value
        )
        {
            if (target == null)
                return;

            target.text =
                Utilities
                    .TextRenderSystem
                    .MultiLangText
                    .Process(value);
        }

        private void SetRaw(
            TMP_Text target,
            string value
        )
        {
            if (target == null)
                return;

            target.text = value;
        }

        /// <summary>
        /// Cubic ease-in-out: 0.25 maps to 0.0625, 0.5 to 0.5 and 0.75 to 0.9375, and the two
        /// halves meet at 0.5.
        /// </summary>
        private float EaseInOutCubic(
            float t
        )
        {
            if (t < 0.5f)
            {
                return 4f * t * t * t;
            }

            return 1f -
                   Mathf.Pow(
                       -2f * t + 2f,
                       3f
                   ) / 2f;
        }

        #endregion

        #region Materials And Cleanup

        /// <summary>
        /// When no shader can be resolved, it logs and returns without creating any material.
        /// </summary>
        private void CreateMaterials()
        {
            Shader shader = urpLitShader;

            if (shader == null)
            {
                shader =
                    Shader.Find(
                        "Universal Render Pipeline/Lit"
                    );
            }

            if (shader == null)
            {
                Debug.LogError(
                    "Universal Render Pipeline/Lit shader পাওয়া যায়নি.",
                    this
                );

                return;
            }

            nucleusMaterial =
                CreateMaterial(
                    shader,
                    nucleusColor,
                    0.12f
                );

            innerElectronMaterial =
                CreateMaterial(
                    shader,
                    innerElectronColor,
                    0.25f
                );

            valenceMaterial =
                CreateMaterial(
                    shader,
                    valenceElectronColor,
                    0.45f
                );

            sharedMaterial =
                CreateMaterial(
                    shader,
                    sharedElectronColor,
                    0.7f
                );

            shellMaterial =
                CreateMaterial(
                    shader,
                    shellColor,
                    0f
                );

            commonShellMaterial =
                CreateMaterial(
                    shader,
                    commonShellColor,
                    0.35f
                );

            bondMaterial =
                CreateMaterial(
                    shader,
                    bondLineColor,
                    0.35f
                );
        }

        /// <summary>
        /// Each property is set only if the shader has it. Emission is enabled only for a positive
        /// factor, with the emission colour set to the base colour times that factor; the shell
        /// material's factor of 0 skips emission.
        /// </summary>
        private Material CreateMaterial(
            Shader shader,
            Color color,
            float emission
        )
        {
            Material material =
                new Material(shader);

            if (material.HasProperty("_BaseColor"))
            {
                material.SetColor(
                    "_BaseColor",
                    color
                );
            }

            if (material.HasProperty("_Smoothness"))
            {
                material.SetFloat(
                    "_Smoothness",
                    0.55f
                );
            }

            if (
                emission > 0f &&
                material.HasProperty(
                    "_EmissionColor"
                )
            )
            {
                material.EnableKeyword(
                    "_EMISSION"
                );

                material.SetColor(
                    "_EmissionColor",
                    color * emission
                );
            }

            return material;
        }

        /// <summary>
        /// Clears runtime lists and destroys the generated hierarchy. The shared materials are
        /// untouched and stay available for the next build.
        /// </summary>
        private void DestroySimulation()
        {
            atomRuntimes.Clear();
            bondRuntimes.Clear();

            if (generatedRoot != null)
            {
                // Destroy takes effect later in the frame, so the old hierarchy is deactivated
                // first; otherwise it would still render alongside a freshly built one.
                generatedRoot.SetActive(false);
                Destroy(generatedRoot);
                generatedRoot = null;
            }
        }

        /// <summary>
        /// Materials created with new Material are not destroyed along with the scene objects, so
        /// they are released explicitly.
        /// </summary>
        private void DestroyMaterials()
        {
            DestroyMaterial(nucleusMaterial);
            DestroyMaterial(innerElectronMaterial);
            DestroyMaterial(valenceMaterial);
            DestroyMaterial(sharedMaterial);
            DestroyMaterial(shellMaterial);
            DestroyMaterial(commonShellMaterial);
            DestroyMaterial(bondMaterial);
        }

        private void DestroyMaterial(
            Material material
        )
        {
            if (material != null)
                Destroy(material);
        }

        /// <summary>
        /// Deferred removal is enough here, because nothing queries these colliders before the
        /// frame ends.
        /// </summary>
        private void RemoveCollider(
            GameObject target
        )
        {
            Collider collider =
                target.GetComponent<Collider>();

            if (collider != null)
                Destroy(collider);
        }

        #endregion
    }
}
