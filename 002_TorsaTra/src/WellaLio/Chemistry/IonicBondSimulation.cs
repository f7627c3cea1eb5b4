/*
 * Drives a step-by-step view of ionic bond formation for the NaCl and MgO examples: it builds
 * nucleus spheres, shell rings and electron spheres at runtime, then moves through steps 0 to 5
 * with coroutines. Steps 0 to 1 highlight outer-shell electrons, step 3 transfers electrons from
 * donor to acceptor and redraws both shells, and step 4 moves the ions together and shows an
 * attraction line; going backward reverses each of these. Each atom's electronCount is the shared
 * state that the shell layout, slot positions, charge text and valence highlight are all derived
 * from. The isAnimating flag blocks input and keeps the buttons disabled while a transition
 * coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace WellaLio.Chemistry
{
    /// <summary>
    /// Chapter 5.10: Ionic Bond / Electrovalent Bond
    /// URP visualization with Bangla text.
    ///
    /// This script generates sodium chloride (NaCl) and magnesium oxide (MgO)
    /// from code.
    /// </summary>
    public class IonicBondSimulation : MonoBehaviour
    {
        /// <summary>
        /// Static data for one example: the donor gives transferredElectrons electrons to the
        /// acceptor, and both atoms start neutral with as many electrons as their atomic number.
        /// </summary>
        [System.Serializable]
        public class IonicExample
        {
            public string formula;
            public string donorSymbol;
            public string donorNameBn;
            public int donorAtomicNumber;
            public string acceptorSymbol;
            public string acceptorNameBn;
            public int acceptorAtomicNumber;
            public int transferredElectrons;
            public string productNameBn;

            public IonicExample(string formula, string donorSymbol, string donorNameBn, int donorAtomicNumber, string acceptorSymbol, string acceptorNameBn, int acceptorAtomicNumber, int transferredElectrons, string productNameBn)
            {
                this.formula = formula;
                this.donorSymbol = donorSymbol;
                this.donorNameBn = donorNameBn;
                this.donorAtomicNumber = donorAtomicNumber;
                this.acceptorSymbol = acceptorSymbol;
                this.acceptorNameBn = acceptorNameBn;
                this.acceptorAtomicNumber = acceptorAtomicNumber;
                this.transferredElectrons = transferredElectrons;
                this.productNameBn = productNameBn;
            }
        }

        /// <summary>
        /// The two built-in examples; selectedExampleIndex indexes this list, so its 0..1 range
        /// matches the two entries.
        /// </summary>
        private readonly List<IonicExample> examples = new List<IonicExample>
        {
            new IonicExample("NaCl", "Na", "সোডিয়াম", 11, "Cl", "ক্লোরিন", 17, 1, "সোডিয়াম ক্লোরাইড"),
            new IonicExample("MgO", "Mg", "ম্যাগনেসিয়াম", 12, "O", "অক্সিজেন", 8, 2, "ম্যাগনেসিয়াম অক্সাইড")
        };

        [Header("Example")]
        [SerializeField, Range(0, 1)] private int selectedExampleIndex = 0;

        [Header("Starting Step")]
        [SerializeField, Range(0, 5)] private int startingStep = 0;

        [Header("Atom Positions - Separated")]
        [SerializeField] private Vector3 donorSeparatedPosition = new Vector3(-4f, 0f, 0f);
        [SerializeField] private Vector3 acceptorSeparatedPosition = new Vector3(4f, 0f, 0f);

        [Header("Atom Positions - Bonded")]
        [SerializeField] private Vector3 donorBondedPosition = new Vector3(-1.65f, 0f, 0f);
        [SerializeField] private Vector3 acceptorBondedPosition = new Vector3(1.65f, 0f, 0f);

        [Header("Atom Model")]
        [SerializeField] private float nucleusScale = 0.82f;
        [SerializeField] private float electronScale = 0.22f;
        /// <summary>
        /// Shell n has radius firstShellRadius + n * shellSpacing, for example 1.12, 1.87 and 2.62
        /// for the first three shells.
        /// </summary>
        [SerializeField] private float firstShellRadius = 1.12f;
        [SerializeField] private float shellSpacing = 0.75f;
        [SerializeField] private float shellWidth = 0.025f;
        /// <summary>
        /// Number of points in each shell circle; more points give a smoother ring.
        /// </summary>
        [SerializeField, Range(48, 256)] private int shellSegments = 96;

        [Header("Electron Animation")]
        [SerializeField] private float electronTransferDuration = 1.5f;
        [SerializeField] private float redistributionDuration = 1.15f;
        /// <summary>
        /// Peak upward offset of the moving electron, reached halfway through its flight.
        /// </summary>
        [SerializeField] private float transferArcHeight = 1.2f;
        /// <summary>
        /// Pause between consecutive electrons when more than one is transferred, as in MgO; it is
        /// skipped after the last electron and when not animating.
        /// </summary>
        [SerializeField] private float delayBetweenElectrons = 0.3f;

        [Header("Ion Movement")]
        [SerializeField] private float ionMovementDuration = 1.4f;

        [Header("Shell Animation")]
        [SerializeField] private float shellFadeDuration = 0.7f;

        [Header("URP")]
        [SerializeField] private Shader urpLitShader;

        [Header("Colors")]
        [SerializeField] private Color nucleusColor = new Color(0.95f, 0.28f, 0.34f);
        [SerializeField] private Color electronColor = new Color(0.18f, 0.75f, 1f);
        /// <summary>
        /// Material colour used for outer-shell electrons while the highlight is on, and for an
        /// electron that has just landed.
        /// </summary>
        [SerializeField] private Color valenceElectronColor = new Color(1f, 0.72f, 0.12f);
        [SerializeField] private Color transferringElectronColor = new Color(1f, 0.3f, 0.6f);
        [SerializeField] private Color shellColor = new Color(0.42f, 0.72f, 0.88f);
        [SerializeField] private Color attractionColor = new Color(0.30f, 1.00f, 0.55f);

        [Header("UI - Example Selection")]
        [SerializeField] private TMP_Dropdown exampleDropdown;
        [SerializeField] private Button sodiumChlorideButton;
        [SerializeField] private Button magnesiumOxideButton;

        [Header("UI - Navigation")]
        [SerializeField] private Button previousStepButton;
        [SerializeField] private Button nextStepButton;
        [SerializeField] private Button resetButton;
        [SerializeField] private Button playAllButton;

        [Header("UI - Progress")]
        [SerializeField] private Slider progressSlider;

        [Header("UI - Text")]
        [SerializeField] private TMP_Text sectionTitleText;
        [SerializeField] private TMP_Text exampleNameText;
        [SerializeField] private TMP_Text stepTitleText;
        [SerializeField] private TMP_Text instructionText;
        [SerializeField] private TMP_Text explanationText;

        [Header("UI - Atom Data")]
        [SerializeField] private TMP_Text donorNameText;
        [SerializeField] private TMP_Text donorConfigurationText;
        [SerializeField] private TMP_Text donorChargeText;
        [SerializeField] private TMP_Text acceptorNameText;
        [SerializeField] private TMP_Text acceptorConfigurationText;
        [SerializeField] private TMP_Text acceptorChargeText;

        [Header("UI - Chemistry")]
        [SerializeField] private TMP_Text equationText;
        [SerializeField] private TMP_Text bondTypeText;
        [SerializeField] private TMP_Text summaryText;

        /// <summary>
        /// Index of the step currently shown, 0 to 5; it is advanced only after each transition
        /// coroutine finishes.
        /// </summary>
        private int currentStep;
        /// <summary>
        /// True while a step transition or play-all sequence runs; every public entry point returns
        /// early while it is set.
        /// </summary>
        private bool isAnimating;

        /// <summary>
        /// Parent of all generated objects, so DestroySimulation removes the whole scene with one
        /// Destroy call.
        /// </summary>
        private GameObject generatedRoot;
        private AtomRuntime donor;
        private AtomRuntime acceptor;
        private GameObject attractionObject;
        private LineRenderer attractionLine;

        private Material nucleusMaterial;
        private Material electronMaterial;
        private Material valenceMaterial;
        private Material transferMaterial;
        private Material shellMaterial;
        private Material attractionMaterial;

        /// <summary>
        /// Valid only while selectedExampleIndex is in range; OnEnable clamps it and SelectExample
        /// rejects out-of-range values.
        /// </summary>
        private IonicExample CurrentExample => examples[selectedExampleIndex];

        private void OnEnable()
        {
            // The simulation is built only in play mode, so enabling the component in the editor
            // creates no objects.
            if (!Application.isPlaying)
                return;

            // Materials must exist before CreateSimulation, because CreateAtom and CreateShell
            // assign them to new renderers.
            CreateMaterials();
            RegisterUI();

            selectedExampleIndex = Mathf.Clamp(selectedExampleIndex, 0, examples.Count - 1);
            CreateSimulation();
            // Set after CreateSimulation so the step counter matches the freshly built neutral
            // atoms.
            currentStep = 0;

            if (startingStep > 0)
                StartCoroutine(MoveToStep(startingStep, false));
            else
            {
                ApplyStepVisualState();
                RefreshUI();
            }
        }

        private void OnDisable()
        {
            if (!Application.isPlaying)
                return;

            UnregisterUI();
            // Coroutines are stopped before the objects are destroyed so no running transition
            // touches destroyed transforms; isAnimating is cleared so the next OnEnable starts
            // with input enabled.
            StopAllCoroutines();
            isAnimating = false;
            DestroySimulation();
            DestroyMaterials();
        }

        private void CreateSimulation()
        {
            // Removes any previous atoms so rebuilding on reset or example change does not leave
            // copies behind.
            DestroySimulation();

            generatedRoot = new GameObject("Generated_IonicBond");
            generatedRoot.transform.SetParent(transform, false);

            donor = CreateAtom(CurrentExample.donorSymbol, CurrentExample.donorAtomicNumber, donorSeparatedPosition);
            acceptor = CreateAtom(CurrentExample.acceptorSymbol, CurrentExample.acceptorAtomicNumber, acceptorSeparatedPosition);

            CreateAttractionLine();
            // New atoms start with the highlight off and the attraction line hidden, which is the
            // step 0 look.
            SetValenceHighlight(false);
        }

        /// <summary>
        /// Builds a neutral atom: electronCount equals atomicNumber, so the charge is 0. For Na
        /// (11), GetShellConfiguration gives {2,8,1}, so three shell rings are drawn and 11
        /// electron spheres are placed on them.
        /// </summary>
        private AtomRuntime CreateAtom(string symbol, int atomicNumber, Vector3 position)
        {
            AtomRuntime atom = new AtomRuntime();
            atom.symbol = symbol;
            atom.atomicNumber = atomicNumber;
            atom.electronCount = atomicNumber;
            atom.root = new GameObject(symbol + "_Atom");
            atom.transform = atom.root.transform;
            atom.transform.SetParent(generatedRoot.transform, false);
            atom.transform.localPosition = position;

            GameObject nucleus = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            nucleus.name = symbol + "_Nucleus";
            nucleus.transform.SetParent(atom.transform, false);
            nucleus.transform.localScale = Vector3.one * nucleusScale;
            // CreatePrimitive adds a collider; it is removed because the spheres are only visual.
            RemoveCollider(nucleus);
            nucleus.GetComponent<Renderer>().sharedMaterial = nucleusMaterial;

            int[] config = GetShellConfiguration(atomicNumber);
            for (int shell = 0; shell < config.Length; shell++)
                CreateShell(atom, shell);

            List<ElectronSlot> slots = CalculateSlots(atomicNumber);
            foreach (ElectronSlot slot in slots)
            {
                ElectronRuntime electron = CreateElectron(atom, slot);
                // Electrons are added in slot order, innermost shell first, so the last list entry
                // is always an outer-shell electron; TransferSingleElectron depends on this.
                atom.electrons.Add(electron);
            }

            return atom;
        }

        /// <summary>
        /// Draws one shell as a closed circle in the atom's local XY plane; with useWorldSpace off
        /// the ring moves with the atom when the ion is animated.
        /// </summary>
        private void CreateShell(AtomRuntime atom, int shellIndex)
        {
            GameObject shellObject = new GameObject("Shell_" + (shellIndex + 1));
            shellObject.transform.SetParent(atom.transform, false);

            LineRenderer line = shellObject.AddComponent<LineRenderer>();
            line.sharedMaterial = shellMaterial;
            line.loop = true;
            line.useWorldSpace = false;
            line.positionCount = shellSegments;
            line.widthMultiplier = shellWidth;

            float radius = GetShellRadius(shellIndex);
            for (int i = 0; i < shellSegments; i++)
            {
                // Evenly spaced angles around the full circle; loop = true joins the last point to
                // the first.
                float angle = Mathf.PI * 2f * i / shellSegments;
                line.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f));
            }

            // The shell's index in atom.shells equals shellIndex, which UpdateShellVisibility
            // relies on when comparing against the required shell count.
            atom.shells.Add(line);
        }

        /// <summary>
        /// Adds missing shells only; a shell that was hidden earlier is still in the list, so it is
        /// reactivated by UpdateShellVisibility rather than created again.
        /// </summary>
        private void EnsureShellCount(AtomRuntime atom, int required)
        {
            while (atom.shells.Count < required)
                CreateShell(atom, atom.shells.Count);
        }

        private ElectronRuntime CreateElectron(AtomRuntime owner, ElectronSlot slot)
        {
            GameObject electronObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            electronObject.name = "Electron";
            electronObject.transform.SetParent(owner.transform, false);
            electronObject.transform.localPosition = slot.localPosition;
            electronObject.transform.localScale = Vector3.one * electronScale;
            RemoveCollider(electronObject);
            electronObject.GetComponent<Renderer>().sharedMaterial = electronMaterial;

            return new ElectronRuntime
            {
                gameObject = electronObject,
                transform = electronObject.transform,
                owner = owner,
                shellIndex = slot.shellIndex,
                indexOnShell = slot.indexOnShell
            };
        }

        /// <summary>
        /// Returns one slot per electron in shell order. Each shell spreads its electrons evenly
        /// starting at the top (−90°), and odd-indexed shells are turned 11° so their electrons do
        /// not line up with the inner shell's. Example: Cl has {2,8,7}; the outer shell (index 2,
        /// radius 2.62) gets 7 slots about 51.4° apart, starting at −90°.
        /// </summary>
        private List<ElectronSlot> CalculateSlots(int totalElectrons)
        {
            List<ElectronSlot> slots = new List<ElectronSlot>();
            int[] config = GetShellConfiguration(totalElectrons);

            for (int shell = 0; shell < config.Length; shell++)
            {
                int count = config[shell];
                float radius = GetShellRadius(shell);

                for (int index = 0; index < count; index++)
                {
                    float angle = -90f + (360f / count) * index;
                    if (shell % 2 == 1)
                        angle += 11f;

                    float radians = angle * Mathf.Deg2Rad;
                    // The small negative z puts the electrons slightly off the shell plane, in
                    // front of the ring.
                    Vector3 position = new Vector3(Mathf.Cos(radians) * radius, Mathf.Sin(radians) * radius, -0.05f);
                    slots.Add(new ElectronSlot(shell, index, count, position));
                }
            }

            return slots;
        }

        private float GetShellRadius(int shellIndex)
        {
            return firstShellRadius + shellIndex * shellSpacing;
        }

        public void NextStep()
        {
            // Step 5 is the last step, so Next does nothing there; PreviousStep likewise stops at
            // 0.
            if (isAnimating || currentStep >= 5)
                return;

            StartCoroutine(MoveToStep(currentStep + 1, true));
        }

        public void PreviousStep()
        {
            if (isAnimating || currentStep <= 0)
                return;

            StartCoroutine(MoveToStep(currentStep - 1, true));
        }

        /// <summary>
        /// Walks one step at a time toward the target so every intermediate transition runs, then
        /// updates currentStep and the UI after each. Only one of the two loops runs, depending on
        /// direction.
        /// </summary>
        private IEnumerator MoveToStep(int targetStep, bool animate)
        {
            targetStep = Mathf.Clamp(targetStep, 0, 5);
            isAnimating = true;
            // Refreshed once at the start so the buttons are disabled before the first transition
            // yields.
            RefreshUI();

            while (currentStep < targetStep)
            {
                int next = currentStep + 1;
                yield return ForwardTransition(currentStep, next, animate);
                currentStep = next;
                RefreshUI();
            }

            while (currentStep > targetStep)
            {
                int next = currentStep - 1;
                yield return BackwardTransition(currentStep, next, animate);
                currentStep = next;
                RefreshUI();
            }

            isAnimating = false;
            RefreshUI();
        }

        /// <summary>
        /// Step 1 turns on the valence highlight, step 2 changes only the text, step 3 transfers
        /// the electrons, step 4 moves the ions together and shows the attraction line, and step 5
        /// keeps that line visible.
        /// </summary>
        private IEnumerator ForwardTransition(int from, int to, bool animate)
        {
            if (from == 0 && to == 1)
            {
                SetValenceHighlight(true);
                yield return null;
            }
            else if (from == 1 && to == 2)
            {
                yield return null;
            }
            else if (from == 2 && to == 3)
            {
                yield return TransferAllElectrons(donor, acceptor, CurrentExample.transferredElectrons, animate);
            }
            else if (from == 3 && to == 4)
            {
                yield return AnimateIonPositions(donorBondedPosition, acceptorBondedPosition, animate);
                SetAttractionVisible(true);
            }
            else if (from == 4 && to == 5)
            {
                SetAttractionVisible(true);
                yield return null;
            }
        }

        /// <summary>
        /// Mirror of ForwardTransition: 4 to 3 hides the line and moves the ions apart, 3 to 2
        /// sends the same number of electrons back from acceptor to donor, and 1 to 0 removes the
        /// highlight.
        /// </summary>
        private IEnumerator BackwardTransition(int from, int to, bool animate)
        {
            if (from == 5 && to == 4)
            {
                yield return null;
            }
            else if (from == 4 && to == 3)
            {
                SetAttractionVisible(false);
                yield return AnimateIonPositions(donorSeparatedPosition, acceptorSeparatedPosition, animate);
            }
            else if (from == 3 && to == 2)
            {
                yield return TransferAllElectrons(acceptor, donor, CurrentExample.transferredElectrons, animate);
            }
            else if (from == 2 && to == 1)
            {
                yield return null;
            }
            else if (from == 1 && to == 0)
            {
                SetValenceHighlight(false);
                yield return null;
            }
        }

        /// <summary>
        /// Transfers electrons one at a time; each transfer finishes, including its shell updates,
        /// before the next begins. For MgO, amount is 2, so two flights run with one delay between
        /// them.
        /// </summary>
        private IEnumerator TransferAllElectrons(AtomRuntime fromAtom, AtomRuntime toAtom, int amount, bool animate)
        {
            for (int i = 0; i < amount; i++)
            {
                yield return TransferSingleElectron(fromAtom, toAtom, animate);
                if (animate && i < amount - 1)
                    yield return new WaitForSeconds(delayBetweenElectrons);
            }
        }

        private IEnumerator TransferSingleElectron(AtomRuntime fromAtom, AtomRuntime toAtom, bool animate)
        {
            // An atom with no electrons has nothing to give, so the transfer is skipped and both
            // counts stay unchanged.
            if (fromAtom.electrons.Count == 0)
                yield break;

            // Takes the last electron, which lies in the outermost shell because the list is in
            // slot order.
            ElectronRuntime movingElectron = fromAtom.electrons[fromAtom.electrons.Count - 1];
            fromAtom.electrons.Remove(movingElectron);

            // The new counts are computed ahead of time so the target slots can be laid out while
            // the counts themselves are changed only after the animation.
            int donorNewCount = fromAtom.electronCount - 1;
            int receiverNewCount = toAtom.electronCount + 1;
            int requiredReceiverShells = GetShellConfiguration(receiverNewCount).Length;
            // The receiver may need an extra shell before the electron lands, for example O going
            // from {2,6} to {2,7} needs none, but a donor regaining an electron needs its outer
            // shell back.
            EnsureShellCount(toAtom, requiredReceiverShells);

            Vector3 startWorld = movingElectron.transform.position;
            // Reparenting to the root while keeping the world position lets the electron fly
            // between atoms independently of either one.
            movingElectron.transform.SetParent(generatedRoot.transform, true);
            movingElectron.transferring = true;
            movingElectron.gameObject.GetComponent<Renderer>().sharedMaterial = transferMaterial;

            List<ElectronSlot> donorSlots = CalculateSlots(donorNewCount);
            List<ElectronSlot> receiverSlots = CalculateSlots(receiverNewCount);
            // Receiver slots hold one more entry than the receiver's current list, so the last
            // slot is free for the incoming electron, while indices 0..count−1 match the existing
            // electrons.
            ElectronSlot incomingSlot = receiverSlots[receiverSlots.Count - 1];
            Vector3 incomingTargetWorld = toAtom.transform.TransformPoint(incomingSlot.localPosition);

            List<Vector3> donorStarts = new List<Vector3>();
            foreach (ElectronRuntime electron in fromAtom.electrons)
                donorStarts.Add(electron.transform.localPosition);

            List<Vector3> receiverStarts = new List<Vector3>();
            foreach (ElectronRuntime electron in toAtom.electrons)
                receiverStarts.Add(electron.transform.localPosition);

            // Without animation the very short duration makes the loop end after its first frame,
            // so the move finishes at once.
            float duration = animate ? Mathf.Max(electronTransferDuration, redistributionDuration) : 0.001f;
            float timer = 0f;

            while (timer < duration)
            {
                timer += Time.deltaTime;
                float t = Mathf.Clamp01(timer / duration);
                float eased = Mathf.SmoothStep(0f, 1f, t);

                // The sine term is 0 at both ends and transferArcHeight at t = 0.5, so the
                // electron leaves and lands on its slots while arcing upward in between.
                Vector3 arc = Vector3.up * Mathf.Sin(t * Mathf.PI) * transferArcHeight;
                movingElectron.transform.position = Vector3.Lerp(startWorld, incomingTargetWorld, eased) + arc;

                // The donor's remaining electrons slide from their current positions to the slots
                // for the reduced count; index i lines up because both lists are in shell order.
                for (int i = 0; i < fromAtom.electrons.Count; i++)
                    fromAtom.electrons[i].transform.localPosition = Vector3.Lerp(donorStarts[i], donorSlots[i].localPosition, eased);

                for (int i = 0; i < toAtom.electrons.Count; i++)
                    toAtom.electrons[i].transform.localPosition = Vector3.Lerp(receiverStarts[i], receiverSlots[i].localPosition, eased);

                yield return null;
            }

            // The electron becomes part of the receiver, keeping its world position, and is then
            // snapped to the reserved slot in local space.
            movingElectron.transform.SetParent(toAtom.transform, true);
            movingElectron.transform.localPosition = incomingSlot.localPosition;
            movingElectron.owner = toAtom;
            movingElectron.shellIndex = incomingSlot.shellIndex;
            movingElectron.indexOnShell = incomingSlot.indexOnShell;
            movingElectron.transferring = false;
            movingElectron.gameObject.GetComponent<Renderer>().sharedMaterial = valenceMaterial;
            toAtom.electrons.Add(movingElectron);

            // Counts change only now, so the charge and configuration text stay at their old
            // values until the electron has arrived.
            fromAtom.electronCount--;
            toAtom.electronCount++;

            // Snaps every electron exactly onto its slot, removing any gap left by the last
            // partial frame.
            ApplyElectronSlotsInstant(fromAtom);
            ApplyElectronSlotsInstant(toAtom);
            // Shells are updated after the counts change. Example: Na going from 11 to 10
            // electrons needs two shells instead of three, so its outer ring fades out.
            yield return UpdateShellVisibility(fromAtom, animate);
            yield return UpdateShellVisibility(toAtom, animate);
            // Re-applies the highlight for the new layout, replacing the landing material and
            // marking the new outer shell. During the forward transfer currentStep is still 2, so
            // the highlight stays on.
            SetValenceHighlight(currentStep >= 1);
            RefreshUI();
        }

        /// <summary>
        /// Positions are based on electronCount, so this is meant to be called after the count and
        /// the electron list have been updated together.
        /// </summary>
        private void ApplyElectronSlotsInstant(AtomRuntime atom)
        {
            List<ElectronSlot> slots = CalculateSlots(atom.electronCount);

            for (int i = 0; i < atom.electrons.Count; i++)
            {
                ElectronRuntime electron = atom.electrons[i];
                ElectronSlot slot = slots[i];
                electron.shellIndex = slot.shellIndex;
                electron.indexOnShell = slot.indexOnShell;
                electron.transform.localPosition = slot.localPosition;
            }
        }

        /// <summary>
        /// Shows exactly the first N shells, where N is the length of the configuration for the
        /// current count. Shells are handled in order, and each fade is awaited before the next
        /// shell is handled.
        /// </summary>
        private IEnumerator UpdateShellVisibility(AtomRuntime atom, bool animate)
        {
            int[] required = GetShellConfiguration(atom.electronCount);
            int requiredShells = required.Length;
            EnsureShellCount(atom, requiredShells);

            for (int shell = 0; shell < atom.shells.Count; shell++)
            {
                LineRenderer line = atom.shells[shell];
                bool shouldShow = shell < requiredShells;

                if (shouldShow && !line.gameObject.activeSelf)
                {
                    line.gameObject.SetActive(true);
                    // A shell that reappears starts with zero width so it grows from nothing
                    // instead of popping in at full width.
                    line.widthMultiplier = 0f;
                    if (animate)
                        yield return AnimateShellWidth(line, 0f, shellWidth);
                    else
                        line.widthMultiplier = shellWidth;
                }
                else if (!shouldShow && line.gameObject.activeSelf)
                {
                    if (animate)
                        yield return AnimateShellWidth(line, line.widthMultiplier, 0f);
                    // The shell is only deactivated, not destroyed, so a later reverse transfer
                    // can show it again.
                    line.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Eases the line width over shellFadeDuration; SmoothStep clamps its input, and the final
        /// assignment sets the exact end width even if the last frame overshot.
        /// </summary>
        private IEnumerator AnimateShellWidth(LineRenderer line, float from, float to)
        {
            float timer = 0f;
            while (timer < shellFadeDuration)
            {
                timer += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, timer / shellFadeDuration);
                line.widthMultiplier = Mathf.Lerp(from, to, t);
                yield return null;
            }

            line.widthMultiplier = to;
        }

        private void SetValenceHighlight(bool highlight)
        {
            HighlightAtomValence(donor, highlight);
            HighlightAtomValence(acceptor, highlight);
        }

        /// <summary>
        /// Colours only the electrons in the highest occupied shell. Na with 11 electrons
        /// highlights one electron on shell 2; after giving it away, Na with 10 has shell 1 as its
        /// highest, so all 8 electrons there light up.
        /// </summary>
        private void HighlightAtomValence(AtomRuntime atom, bool highlight)
        {
            // Guards against calls made before the atoms exist or after DestroySimulation has
            // cleared them.
            if (atom == null)
                return;

            List<ElectronSlot> slots = CalculateSlots(atom.electronCount);
            if (slots.Count == 0)
                return;

            int highestShell = slots[slots.Count - 1].shellIndex;

            for (int i = 0; i < atom.electrons.Count; i++)
            {
                ElectronRuntime electron = atom.electrons[i];
                bool valence = slots[i].shellIndex == highestShell;
                Renderer renderer = electron.gameObject.GetComponent<Renderer>();
                renderer.sharedMaterial = highlight && valence ? valenceMaterial : electronMaterial;
            }
        }

        /// <summary>
        /// Moves both atoms together over one timer, updating the attraction line every frame so it
        /// follows them. The final assignments land the atoms exactly on their targets.
        /// </summary>
        private IEnumerator AnimateIonPositions(Vector3 donorTarget, Vector3 acceptorTarget, bool animate)
        {
            Vector3 donorStart = donor.transform.localPosition;
            Vector3 acceptorStart = acceptor.transform.localPosition;
            float duration = animate ? ionMovementDuration : 0.001f;
            float timer = 0f;

            while (timer < duration)
            {
                timer += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, timer / duration);
                donor.transform.localPosition = Vector3.Lerp(donorStart, donorTarget, t);
                acceptor.transform.localPosition = Vector3.Lerp(acceptorStart, acceptorTarget, t);
                UpdateAttractionLine();
                yield return null;
            }

            donor.transform.localPosition = donorTarget;
            acceptor.transform.localPosition = acceptorTarget;
            UpdateAttractionLine();
        }

        /// <summary>
        /// The line is built hidden and uses local coordinates under the root, the same space as
        /// the atoms' localPosition that UpdateAttractionLine writes into it.
        /// </summary>
        private void CreateAttractionLine()
        {
            attractionObject = new GameObject("Ionic_Attraction");
            attractionObject.transform.SetParent(generatedRoot.transform, false);
            attractionLine = attractionObject.AddComponent<LineRenderer>();
            attractionLine.sharedMaterial = attractionMaterial;
            attractionLine.useWorldSpace = false;
            attractionLine.positionCount = 2;
            attractionLine.widthMultiplier = 0.055f;
            attractionObject.SetActive(false);
        }

        private void SetAttractionVisible(bool value)
        {
            // Null after DestroySimulation, so calls made during teardown are ignored.
            if (attractionObject == null)
                return;

            attractionObject.SetActive(value);
            if (value)
                UpdateAttractionLine();
        }

        private void UpdateAttractionLine()
        {
            if (attractionLine == null)
                return;

            attractionLine.SetPosition(0, donor.transform.localPosition);
            attractionLine.SetPosition(1, acceptor.transform.localPosition);
        }

        /// <summary>
        /// Sets the highlight and line visibility for the current step without animation; electron
        /// positions are not touched, so this only fits freshly built atoms.
        /// </summary>
        private void ApplyStepVisualState()
        {
            SetValenceHighlight(currentStep >= 1);
            SetAttractionVisible(currentStep >= 4);
        }

        public void ResetSimulation()
        {
            // Ignored during a transition; PlayAllRoutine calls it before setting isAnimating, so
            // the call there goes through.
            if (isAnimating)
                return;

            CreateSimulation();
            currentStep = 0;
            ApplyStepVisualState();
            RefreshUI();
        }

        public void PlayAll()
        {
            if (isAnimating)
                return;

            StartCoroutine(PlayAllRoutine());
        }

        /// <summary>
        /// Rebuilds the example, waits briefly, then plays each step with animation and a pause
        /// between steps.
        /// </summary>
        private IEnumerator PlayAllRoutine()
        {
            ResetSimulation();
            isAnimating = true;
            RefreshUI();
            yield return new WaitForSeconds(0.6f);

            for (int target = 1; target <= 5; target++)
            {
                yield return MoveToStep(target, true);
                // MoveToStep clears isAnimating when it finishes, so it is set again here to keep
                // input blocked during the pause between steps.
                isAnimating = true;
                RefreshUI();
                yield return new WaitForSeconds(0.75f);
            }

            isAnimating = false;
            RefreshUI();
        }

        public void SelectExample(int index)
        {
            if (isAnimating)
                return;
            if (index < 0 || index >= examples.Count)
                return;

            // Changing the example rebuilds the atoms from neutral and returns to step 0;
            // CreateSimulation already leaves the step 0 look in place.
            selectedExampleIndex = index;
            CreateSimulation();
            currentStep = 0;

            if (exampleDropdown != null)
                exampleDropdown.SetValueWithoutNotify(index);

            RefreshUI();
        }

        public void SelectSodiumChloride() => SelectExample(0);
        public void SelectMagnesiumOxide() => SelectExample(1);

        // =============================
        // CONFIGURATION HELPERS
        // =============================

        private int[] GetShellConfiguration(int totalElectrons)
        {
            // Fills shells in order up to 2, 8, 8 and 18 electrons. Examples: 11 gives {2,8,1}, 17
            // gives {2,8,7}, 8 gives {2,6}, and 18 gives {2,8,8}. Zero or negative input gives an
            // empty array, and electrons beyond 36 are not placed in any shell.
            int[] maxPerShell = { 2, 8, 8, 18 };
            List<int> distribution = new List<int>();

            int remaining = Mathf.Max(0, totalElectrons);
            foreach (int max in maxPerShell)
            {
                if (remaining <= 0)
                    break;

                int amount = Mathf.Min(remaining, max);
                distribution.Add(amount);
                remaining -= amount;
            }

            return distribution.ToArray();
        }

        /// <summary>
        /// Positive when electrons have been lost: Na with 10 electrons gives 11 − 10 = 1. O with
        /// 10 electrons gives 8 − 10 = −2.
        /// </summary>
        private int DonorCharge => donor.atomicNumber - donor.electronCount;
        private int AcceptorCharge => acceptor.atomicNumber - acceptor.electronCount;

        /// <summary>
        /// Formats a charge as a superscript-style suffix: 1 gives "+", 2 gives "2+", −1 gives "−",
        /// and −2 gives "2−" using the minus sign character.
        /// </summary>
        private string ChargeString(int charge)
        {
            if (charge == 0) return "0";
            if (charge == 1) return "+";
            if (charge == -1) return "−";
            if (charge > 1) return charge + "+";
            return Mathf.Abs(charge) + "−";
        }

        /// <summary>
        /// currentStep 5 falls through to the default case.
        /// </summary>
        private string StepTitle()
        {
            switch (currentStep)
            {
                case 0: return "ধাপ ১ - নিরপেক্ষ পরমাণু";
                case 1: return "ধাপ ২ - যোজ্যতা ইলেকট্রন";
                case 2: return "ধাপ ৩ - ইলেকট্রন স্থানান্তরের প্রস্তুতি";
                case 3: return "ধাপ ৪ - ধনায়ন ও ঋণায়ন";
                case 4: return "ধাপ ৫ - তড়িৎস্থির আকর্ষণ";
                default: return "ধাপ ৬ - আয়নিক যৌগ";
            }
        }

        private string Instruction()
        {
            switch (currentStep)
            {
                case 0: return CurrentExample.donorNameBn + " ও " + CurrentExample.acceptorNameBn + " পরমাণুর ইলেকট্রন বিন্যাস পর্যবেক্ষণ করো।";
                case 1: return "হলুদ রঙে দেখানো বহিঃস্থ স্তরের ইলেকট্রনগুলো লক্ষ্য করো।";
                case 2: return CurrentExample.donorNameBn + " তার বহিঃস্থ ইলেকট্রন " + CurrentExample.acceptorNameBn + "-কে প্রদান করবে।";
                case 3: return "ইলেকট্রন স্থানান্তরের ফলে একটি ধনায়ন এবং একটি ঋণায়ন তৈরি হয়েছে।";
                case 4: return "বিপরীত আধানযুক্ত আয়ন দুটি এখন পরস্পরকে আকর্ষণ করছে।";
                default: return "এই তড়িৎস্থির আকর্ষণের ফলে " + CurrentExample.productNameBn + " গঠিত হয়েছে।";
            }
        }

        /// <summary>
        /// Any formula other than "NaCl" gets the second set of texts.
        /// </summary>
        private string Explanation()
        {
            if (CurrentExample.formula == "NaCl")
            {
                switch (currentStep)
                {
                    case 0: return "সোডিয়ামের ইলেকট্রন বিন্যাস ২,৮,১ এবং ক্লোরিনের ২,৮,৭।";
                    case 1: return "সোডিয়ামের বহিঃস্থ স্তরে একটি ইলেকট্রন। ক্লোরিনের অক্টেট পূর্ণ করতে একটি ইলেকট্রন প্রয়োজন।";
                    case 2: return "সোডিয়াম তার বহিঃস্থ একটি ইলেকট্রন ক্লোরিনকে প্রদান করে।";
                    case 3: return "সোডিয়াম ইলেকট্রন হারিয়ে Na⁺ এবং ক্লোরিন ইলেকট্রন গ্রহণ করে Cl⁻ হয়েছে।";
                    case 4: return "Na⁺ এবং Cl⁻ বিপরীত আধানযুক্ত হওয়ায় তাদের মধ্যে তড়িৎস্থির আকর্ষণ সৃষ্টি হয়।";
                    default: return "এই তড়িৎস্থির আকর্ষণই আয়নিক বা তড়িৎযোজী বন্ধন।";
                }
            }

            switch (currentStep)
            {
                case 0: return "ম্যাগনেসিয়ামের ইলেকট্রন বিন্যাস ২,৮,২ এবং অক্সিজেনের ২,৬।";
                case 1: return "ম্যাগনেসিয়ামের বহিঃস্থ স্তরে দুটি ইলেকট্রন এবং অক্সিজেনের অক্টেট পূর্ণ করতে দুটি ইলেকট্রন প্রয়োজন।";
                case 2: return "ম্যাগনেসিয়াম তার বহিঃস্থ দুটি ইলেকট্রন একে একে অক্সিজেনকে প্রদান করে।";
                case 3: return "ম্যাগনেসিয়াম Mg²⁺ এবং অক্সিজেন O²⁻ আয়নে পরিণত হয়েছে।";
                case 4: return "Mg²⁺ ও O²⁻-এর বিপরীত আধানের কারণে শক্তিশালী তড়িৎস্থির আকর্ষণ সৃষ্টি হয়।";
                default: return "এই আকর্ষণের ফলে MgO আয়নিক যৌগ গঠিত হয়।";
            }
        }

        /// <summary>
        /// Returns text written with chemical notation; RefreshUI sends it through SetRaw, without
        /// the Bangla processing.
        /// </summary>
        private string Equation()
        {
            if (CurrentExample.formula == "NaCl")
            {
                if (currentStep <= 1) return "Na : 2,8,1     Cl : 2,8,7";
                if (currentStep == 2) return "Na → Na⁺ + e⁻";
                if (currentStep == 3) return "Na⁺ + Cl⁻";
                return "Na⁺ + Cl⁻ → NaCl";
            }

            if (currentStep <= 1) return "Mg : 2,8,2     O : 2,6";
            if (currentStep == 2) return "Mg → Mg²⁺ + 2e⁻";
            if (currentStep == 3) return "Mg²⁺ + O²⁻";
            return "Mg²⁺ + O²⁻ → MgO";
        }

        private void RefreshUI()
        {
            // Skipped while the component is disabled. The configuration and charge lines below
            // read donor and acceptor, so this also relies on the atoms having been created.
            if (!isActiveAndEnabled)
                return;

            SetBn(sectionTitleText, "৫.১০ আয়নিক বন্ধন বা তড়িৎযোজী বন্ধন");
            SetRaw(exampleNameText, CurrentExample.formula);
            SetBn(stepTitleText, StepTitle());
            SetBn(instructionText, Instruction());
            SetBn(explanationText, Explanation());

            SetBn(donorNameText, CurrentExample.donorNameBn + " (" + CurrentExample.donorSymbol + ")");
            // Built from the live electronCount, so it changes from "2,8,1" to "2,8" for Na once
            // the transfer finishes.
            SetRaw(donorConfigurationText, string.Join(",", GetShellConfiguration(donor.electronCount)));
            SetRaw(donorChargeText, ChargeString(DonorCharge));

            SetBn(acceptorNameText, CurrentExample.acceptorNameBn + " (" + CurrentExample.acceptorSymbol + ")");
            SetRaw(acceptorConfigurationText, string.Join(",", GetShellConfiguration(acceptor.electronCount)));
            SetRaw(acceptorChargeText, ChargeString(AcceptorCharge));

            SetRaw(equationText, Equation());
            SetBn(bondTypeText, currentStep >= 4 ? "আয়নিক বা তড়িৎযোজী বন্ধন" : "আয়নিক বন্ধন এখনও গঠিত হয়নি");
            SetBn(summaryText, currentStep >= 5 ? CurrentExample.productNameBn + "-এ বিপরীত আধানযুক্ত আয়নের তড়িৎস্থির আকর্ষণই আয়নিক বন্ধন।" : "ধাপে ধাপে ইলেকট্রন স্থানান্তর, আয়ন সৃষ্টি এবং তড়িৎস্থির আকর্ষণ পর্যবেক্ষণ করো।");

            // The slider range is set on every refresh so it always matches the six steps, 0 to 5.
            if (progressSlider != null)
            {
                progressSlider.minValue = 0f;
                progressSlider.maxValue = 5f;
                progressSlider.value = currentStep;
            }

            UpdateControls();
        }

        /// <summary>
        /// Matches the guards in NextStep and PreviousStep, so buttons are disabled in exactly the
        /// cases where their handlers would return early.
        /// </summary>
        private void UpdateControls()
        {
            if (nextStepButton != null) nextStepButton.interactable = !isAnimating && currentStep < 5;
            if (previousStepButton != null) previousStepButton.interactable = !isAnimating && currentStep > 0;
            if (resetButton != null) resetButton.interactable = !isAnimating;
            if (playAllButton != null) playAllButton.interactable = !isAnimating;
            if (exampleDropdown != null) exampleDropdown.interactable = !isAnimating;
        }

        private void RegisterUI()
        {
            if (exampleDropdown != null)
            {
                // The dropdown's option index is passed straight to SelectExample, so option order
                // must match the examples list.
                exampleDropdown.onValueChanged.AddListener(SelectExample);
                exampleDropdown.SetValueWithoutNotify(selectedExampleIndex);
            }

            AddListener(sodiumChlorideButton, SelectSodiumChloride);
            AddListener(magnesiumOxideButton, SelectMagnesiumOxide);
            AddListener(previousStepButton, PreviousStep);
            AddListener(nextStepButton, NextStep);
            AddListener(resetButton, ResetSimulation);
            AddListener(playAllButton, PlayAll);
        }

        private void UnregisterUI()
        {
            if (exampleDropdown != null)
                exampleDropdown.onValueChanged.RemoveListener(SelectExample);

            RemoveListener(sodiumChlorideButton, SelectSodiumChloride);
            RemoveListener(magnesiumOxideButton, SelectMagnesiumOxide);
            RemoveListener(previousStepButton, PreviousStep);
            RemoveListener(nextStepButton, NextStep);
            RemoveListener(resetButton, ResetSimulation);
            RemoveListener(playAllButton, PlayAll);
        }

        /// <summary>
        /// Removing the handler before adding it means that enabling the component again never
        /// registers the same handler twice.
        /// </summary>
        private void AddListener(Button button, UnityAction action)
        {
            if (button == null)
                return;

            button.onClick.RemoveListener(action);
            button.onClick.AddListener(action);
        }

        private void RemoveListener(Button button, UnityAction action)
        {
            if (button == null)
                return;

            button.onClick.RemoveListener(action);
        }

        /// <summary>
        /// Bangla strings go through MultiLangText.Process before being assigned to the text
        /// component.
        /// </summary>
        private void SetBn(TMP_Text target, string text)
        {
            if (target == null)
                return;

            target.text = MultiLangText.Process(text);
        }

        private void SetRaw(TMP_Text target, string text)
        {
            if (target == null)
                return;

            target.text = text;
        }

        /// <summary>
        /// Each material is created at runtime from the same shader, with its own colour and
        /// emission strength; DestroyMaterials releases them in OnDisable.
        /// </summary>
        private void CreateMaterials()
        {
            Shader shader = urpLitShader;
            if (shader == null)
                shader = Shader.Find("Universal Render Pipeline/Lit");

            if (shader == null)
            {
                Debug.LogError("Universal Render Pipeline/Lit shader পাওয়া যায়নি.", this);
                // On failure the materials stay null, and the objects created afterwards get no
                // material.
                return;
            }

            nucleusMaterial = CreateMaterial(shader, nucleusColor, 0.15f);
            electronMaterial = CreateMaterial(shader, electronColor, 0.30f);
            valenceMaterial = CreateMaterial(shader, valenceElectronColor, 0.50f);
            transferMaterial = CreateMaterial(shader, transferringElectronColor, 0.70f);
            shellMaterial = CreateMaterial(shader, shellColor, 0f);
            attractionMaterial = CreateMaterial(shader, attractionColor, 0.45f);
        }

        /// <summary>
        /// Property checks let the code run with shaders that lack these properties, and emission
        /// is switched on only when a positive strength is given.
        /// </summary>
        private Material CreateMaterial(Shader shader, Color color, float emission)
        {
            Material material = new Material(shader);
            if (material.HasProperty("_BaseColor"))
                material.SetColor("_BaseColor", color);
            if (material.HasProperty("_Smoothness"))
                material.SetFloat("_Smoothness", 0.55f);

            if (emission > 0f && material.HasProperty("_EmissionColor"))
            {
                material.EnableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", color * emission);
            }

            return material;
        }

        private void DestroySimulation()
        {
            // References are cleared first so methods with null guards, such as the highlight and
            // attraction line helpers, do nothing until new objects exist.
            donor = null;
            acceptor = null;
            attractionLine = null;
            attractionObject = null;

            if (generatedRoot != null)
            {
                // Destroy runs at the end of the frame, so the root is deactivated first to hide
                // it at once while a replacement is built in the same frame.
                generatedRoot.SetActive(false);
                Destroy(generatedRoot);
                generatedRoot = null;
            }
        }

        private void DestroyMaterials()
        {
            DestroyMaterial(nucleusMaterial);
            DestroyMaterial(electronMaterial);
            DestroyMaterial(valenceMaterial);
            DestroyMaterial(transferMaterial);
            DestroyMaterial(shellMaterial);
            DestroyMaterial(attractionMaterial);
        }

        private void DestroyMaterial(Material material)
        {
            if (material != null)
                Destroy(material);
        }

        private void RemoveCollider(GameObject target)
        {
            // Destroy is deferred, so the collider is gone only at the end of the frame.
            Collider collider = target.GetComponent<Collider>();
            if (collider != null)
                Destroy(collider);
        }

        /// <summary>
        /// Runtime record of one electron sphere; its shell and index values are rewritten each
        /// time its atom's slots are recalculated.
        /// </summary>
        private class ElectronRuntime
        {
            public GameObject gameObject;
            public Transform transform;
            public AtomRuntime owner;
            public int shellIndex;
            public int indexOnShell;
            public bool transferring;
        }

        /// <summary>
        /// Runtime state of one atom; electrons is kept in slot order and electronCount is the
        /// authority for layout and charge, updated together with the list in
        /// TransferSingleElectron.
        /// </summary>
        private class AtomRuntime
        {
            public string symbol;
            public int atomicNumber;
            public int electronCount;
            public GameObject root;
            public Transform transform;
            public readonly List<ElectronRuntime> electrons = new List<ElectronRuntime>();
            public readonly List<LineRenderer> shells = new List<LineRenderer>();
        }

        /// <summary>
        /// Target position of one electron in its atom's local space, with the shell it belongs to
        /// and its place on that shell.
        /// </summary>
        private struct ElectronSlot
        {
            public int shellIndex;
            public int indexOnShell;
            public int electronsOnShell;
            public Vector3 localPosition;

            public ElectronSlot(int shell, int index, int count, Vector3 position)
            {
                shellIndex = shell;
                indexOnShell = index;
                electronsOnShell = count;
                localPosition = position;
            }
        }
    }
}
