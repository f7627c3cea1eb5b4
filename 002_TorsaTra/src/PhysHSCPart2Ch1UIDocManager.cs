/*
 * Routes section changes for one chapter: a section index comes from startup or from the chapter
 * manager's onSectionChanged event, SetASection maps it to one of fourteen ConfigSection methods,
 * and each of those sets the camera projection, loads that section's content from the Ch1 folder,
 * then wires the loaded UI buttons to a component on the loaded content section. Start picks
 * between a one-frame-delayed coroutine and a direct path, depending on useUGUI. Most button
 * handlers toggle one definition label and fill it with text held by the section's component.
 * Pause, start and reset buttons keep their state in the button's own text. Each section's UI
 * wiring runs only after its awaited content load, so it can look up elements and components from
 * the new content.
 */
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Builds on ChapterUIDocManagerParent, whose members root, contentSections, sectionNames,
/// navButtons, _pdfDynamicSetup and the content and camera helpers are used here without being
/// declared in this class.
/// </summary>
public class PhysHSCPart2Ch1UIDocManager : ChapterUIDocManagerParent
{
    /// <summary>
    /// Each of these fields is set when its section is configured and is read by that section's
    /// click handlers at the moment of the click, not when the handler is added.
    /// </summary>
    PrincipleOfMeasurementOfTemperature principleOfMeasurementOfTemperature;
    SystemController systemController;
    ReversibleAndIrreversibleProcessController reversibleAndIrreversibleProcess;
    FirstLawOfThermodynamics firstLawOfThermodynamics;
    HeatEngineEfficiency heatEngineEfficiency;
    EntropyController entropyController;
    CarnotCycleController carnotCycleController;
    SecondLawOfThermodynamics secondLawOfThermodynamics;
    InternalEnergyController internalEnergyController;
    RelationAmongHeatInternalEnergyAndWork relationAmongHeatInternalEnergyAndWork;
    RefrigeratorController refrigeratorController;
    AdiabaticVsIsothermalCurve adiabaticVsIsothermalCurve;
    RelativeTemperature relativeTemperature;
    /// <summary>
    /// Same component type as relationAmongHeatInternalEnergyAndWork, but this field is filled only
    /// by section 6, so sections 5 and 6 each drive their own instance.
    /// </summary>
    RelationAmongHeatInternalEnergyAndWork relativeTemperatureWork;
    /// <summary>
    /// True runs the coroutine startup that waits a frame and asks the chapter manager for the
    /// first section; false runs Start_UIToolkit, which always opens section 0.
    /// </summary>
    [SerializeField] private bool useUGUI = true;

    /// <summary>
    /// Can be set in the Inspector; otherwise Awake looks for it on the same GameObject. OnEnable,
    /// OnDisable and Start_UGUI dereference it, so a null here throws there.
    /// </summary>
    [SerializeField] private PhysSSCHSCChapterManager PhysSSCHSCChapterManager;
    /// <summary>
    /// -1 means no section has gone through SetASection yet, so the first real index (0 or more)
    /// always passes the repeat check.
    /// </summary>
    private int selectedButtonIndex = -1;

    /// <summary>
    /// Prefix joined to each content name, for example "Ch1/" + "PhysPart2Ch1Principle" gives
    /// "Ch1/PhysPart2Ch1Principle".
    /// </summary>
    private static string FILE_PATH = "Ch1/";

    /// <summary>
    /// Runs before OnEnable, so the fallback lookup is done before the event subscription needs the
    /// reference.
    /// </summary>
    void Awake()
    {
        if (PhysSSCHSCChapterManager == null)
            PhysSSCHSCChapterManager = GetComponent<PhysSSCHSCChapterManager>();
    }

    /// <summary>
    /// Paired with the unsubscribe in OnDisable so that a disabled component does not keep
    /// receiving section changes; each enable adds exactly one handler.
    /// </summary>
    void OnEnable()
    {
        PhysSSCHSCChapterManager.onSectionChanged += OnSectionChanged;
    }

    /// <summary>
    /// Handler for the chapter manager's event; the index goes through the same bounds check and
    /// repeat check as the startup path.
    /// </summary>
    void OnSectionChanged(int sectionIndex)
    {
        SetASection_ByIndex(sectionIndex);
    }

    /// <summary>
    /// Start runs after Awake and OnEnable, so the chapter manager reference and the event
    /// subscription are already in place.
    /// </summary>
    protected void Start()
    {
        if (useUGUI)
        {
            StartCoroutine(Start_UGUI());
        }
        else
        {
            Start_UIToolkit();
        }
    }

    /// <summary>
    /// Opens section 0 by calling ConfigSection1 directly instead of going through SetASection, so
    /// selectedButtonIndex stays -1 and a later request for section 0 is not treated as a repeat.
    /// The returned task is not awaited, so UpdatePageInfo(0) may run before the content has
    /// loaded.
    /// </summary>
    private void Start_UIToolkit()
    {
        InitAChapter();
        ConfigSection1(0);
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    /// <summary>
    /// Coroutine startup used when useUGUI is true.
    /// </summary>
    private IEnumerator Start_UGUI()
    {
        // Wait until next frame for scroll rect to init.
        yield return null;
        // InitAChapter runs before any section is chosen; SetASection_ByIndex then relies on
        // sectionNames for its bounds check.
        InitAChapter();
        // The first section comes from the chapter manager rather than being fixed at 0; an index
        // outside sectionNames selects nothing.
        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());
        // Halts every coroutine on this component, not only this one; by this point this coroutine
        // has no work left.
        StopAllCoroutines();
    }

    /// <summary>
    /// Turns an index into a section name for SetASection, which turns it back into an index with
    /// IndexOf. With duplicate names, IndexOf returns the first match, so a later duplicate
    /// resolves to the earlier index.
    /// </summary>
    private void SetASection_ByIndex(int buttonIndex)
    {
        // Negative or too-large indices are ignored, for example 14 when sectionNames holds 14
        // entries.
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count)
            return;
        SetASection(sectionNames[buttonIndex]);
    }

    void OnDisable()
    {
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }

    /// <summary>
    /// Maps a section name to its position in sectionNames and runs the matching setup: position i
    /// calls ConfigSection(i + 1), so position 4 loads the RelationAmongHeatInternalEnergyAndWork
    /// content through ConfigSection5.
    /// </summary>
    protected override void SetASection(string buttonName)
    {
        // A name not in sectionNames gives -1. Before any selection that equals the initial
        // selectedButtonIndex and returns at once; later it is stored, falls through to the
        // default case and is passed to UpdatePageInfo.
        int buttonIndex = sectionNames.IndexOf(buttonName);

        // Picking the section already shown does nothing, so its content is not reloaded and its
        // handlers are not wired again.
        if (selectedButtonIndex == buttonIndex)
            return;
        else
            selectedButtonIndex = buttonIndex;

        // The ConfigSection tasks are not awaited, so this method returns once each load reaches
        // its first pending await, and the UI wiring finishes later.
        switch (buttonIndex)
        {
            case 0:
                ConfigSection1(buttonIndex);
                break;
            case 1:
                ConfigSection2(buttonIndex);
                break;
            case 2:
                ConfigSection3(buttonIndex);
                break;
            case 3:
                ConfigSection4(buttonIndex);
                break;
            case 4:
                ConfigSection5(buttonIndex);
                break;
            case 5:
                ConfigSection6(buttonIndex);
                break;
            case 6:
                ConfigSection7(buttonIndex);
                break;
            case 7:
                ConfigSection8(buttonIndex);
                break;
            case 8:
                ConfigSection9(buttonIndex);
                break;
            case 9:
                ConfigSection10(buttonIndex);
                break;
            case 10:
                ConfigSection11(buttonIndex);
                break;
            case 11:
                ConfigSection12(buttonIndex);
                break;
            case 12:
                ConfigSection13(buttonIndex);
                break;
            case 13:
                ConfigSection14(buttonIndex);
                break;
            default:
                break;
        }
        // Called with the same index on every path through the switch, including -1 and positions
        // beyond 13.
        _pdfDynamicSetup?.UpdatePageInfo(buttonIndex);
    }

    /// <summary>
    /// Section 6: orthographic camera, then content load, then wiring. This order is needed because
    /// SetSection6UI reads components and elements that exist only after the awaited load.
    /// </summary>
    async Task ConfigSection6(int buttonIndex)
    {
        SetMainCameraToOrthographic();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1RelativeTemperature");
        SetSectionContents(buttonIndex);
        SetSection6UI(buttonIndex);
    }

    /// <summary>
    /// Takes two components from the same content section: RelativeTemperature supplies the label
    /// texts and RelationAmongHeatInternalEnergyAndWork runs the simulation.
    /// </summary>
    void SetSection6UI(int index)
    {
        // contentSections is indexed by the same section index that selected this setup, so
        // position 5 reads contentSections[5].
        relativeTemperature = contentSections[index].GetComponent<RelativeTemperature>();
        relativeTemperatureWork = contentSections[index].GetComponent<RelationAmongHeatInternalEnergyAndWork>();

        // UI Toolkit's Q returns null when no element has the given name, and adding a clicked
        // handler to null throws, so every name queried below must exist in the loaded layout.
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button definitionButton = root.Q<Button>("definitionButton");
        Button constantPressureButton = root.Q<Button>("constantPressureButton");
        Button constantVolumeButton = root.Q<Button>("constantVolumeButton");
        Button cpcvButton = root.Q<Button>("cpcvButton");
        Button pauseButton = root.Q<Button>("pauseButton");
        Button resetButton = root.Q<Button>("resetButton");

        // The four definition buttons share one label. Each calls ShowHideDefinition first and
        // then replaces the text, so the label always shows the text of the last button pressed.
        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = relativeTemperature.definition;
        };

        constantPressureButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = relativeTemperature.definition2;
        };

        constantVolumeButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = relativeTemperature.definition3;
        };

        cpcvButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = relativeTemperature.definitionCpCv;
        };

        // A two-state toggle keyed on the button text: "Pause" pauses and shows "Resume", "Resume"
        // resumes and shows "Pause". Any other text makes a click do nothing.
        pauseButton.clicked += () =>
        {
            if (pauseButton.text == "Pause")
            {
                pauseButton.text = "Resume";
                relativeTemperatureWork.PauseSimulation();
            }
            else if (pauseButton.text == "Resume")
            {
                pauseButton.text = "Pause";
                relativeTemperatureWork.ResumeSimulation();
            }
        };
        // Resets the simulation and sets the text back to "Pause", so the toggle's next click
        // pauses again.
        resetButton.clicked += () =>
        {
            pauseButton.text = "Pause";
            relativeTemperatureWork.ResetSimulation();
        };
    }

    /// <summary>
    /// Section 7 loads its content and wires no buttons.
    /// </summary>
    async Task ConfigSection7(int buttonIndex)
    {
        SetMainCameraToOrthographic();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1ThermodynamicVariables");
        SetSectionContents(buttonIndex);
    }

    /// <summary>
    /// Section 8 needs the orthographic camera, like the other sections that draw in 2D.
    /// </summary>
    async Task ConfigSection8(int buttonIndex)
    {
        SetMainCameraToOrthographic();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1AdiabaticVsIsothermalCurve");
        SetSectionContents(buttonIndex);
        SetSection8UI(buttonIndex);
    }

    /// <summary>
    /// The buttons here have no label; they only start and clear curve drawings.
    /// </summary>
    void SetSection8UI(int index)
    {
        adiabaticVsIsothermalCurve = contentSections[index].GetComponent<AdiabaticVsIsothermalCurve>();

        Button isothermalButton = root.Q<Button>("isothermalButton");
        Button adiabaticButton = root.Q<Button>("adiabaticButton");

        //Reset button
        Button resetButton = root.Q<Button>("resetButton");

        // Stopping before starting restarts a curve that is already drawing instead of starting a
        // second one beside it.
        isothermalButton.clicked += () =>
        {
            adiabaticVsIsothermalCurve.StopIsothermalDrawing();
            adiabaticVsIsothermalCurve.StartIsothermalDrawing();
        };
        adiabaticButton.clicked += () =>
        {
            adiabaticVsIsothermalCurve.StopAdiabaticCurveDrawing();
            adiabaticVsIsothermalCurve.StartAdiabaticCurveDrawing();
        };
        // Clears drawn lines and resets gamma but leaves any running drawing alone; that is up to
        // the component.
        resetButton.clicked += () =>
        {
            adiabaticVsIsothermalCurve.ClearLines();
            adiabaticVsIsothermalCurve.ResetGamma();
        };
    }

    /// <summary>
    /// Section 13 loads the refrigerator content and wires a start/pause button and a reset button.
    /// </summary>
    async Task ConfigSection13(int buttonIndex)
    {
        SetMainCameraToOrthographic();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1Refrigerator");
        SetSectionContents(buttonIndex);
        SetSection13UI(buttonIndex);
    }

    /// <summary>
    /// Unlike the two-state pause toggles, this button has three texts: "Start", "Pause" and
    /// "Resume".
    /// </summary>
    void SetSection13UI(int index)
    {
        refrigeratorController = contentSections[index].GetComponent<RefrigeratorController>();

        //Pause and Reset buttons
        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");

        // "Start" starts the animation and shows "Pause"; "Pause" pauses it and shows "Resume";
        // "Resume" calls StartAnimation again and shows "Pause". So after the first click the text
        // alternates between "Pause" and "Resume" and "Start" comes back only through reset.
        startButton.clicked += () =>
        {
            if (startButton.text == "Start")
            {
                startButton.text = "Pause";
                refrigeratorController.StartAnimation();
            }
            else if (startButton.text == "Pause")
            {
                startButton.text = "Resume";
                refrigeratorController.PauseAnimation();
            }
            else if (startButton.text == "Resume")
            {
                startButton.text = "Pause";
                refrigeratorController.StartAnimation();
            }
        };
        // Sets the text back to "Start" before resetting, so the next click goes through the first
        // branch again.
        resetButton.clicked += () =>
        {
            startButton.text = "Start";
            refrigeratorController.ResetAnimation();
        };
    }

    /// <summary>
    /// Section 5 uses the same component type as section 6, stored in its own field.
    /// </summary>
    async Task ConfigSection5(int buttonIndex)
    {
        SetMainCameraToOrthographic();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1RelationAmongHeatInternalEnergyAndWork");
        SetSectionContents(buttonIndex);
        SetSection5UI(buttonIndex);
    }

    /// <summary>
    /// Wires one pause toggle and one reset button to relationAmongHeatInternalEnergyAndWork.
    /// </summary>
    void SetSection5UI(int index)
    {
        relationAmongHeatInternalEnergyAndWork = contentSections[index].GetComponent<RelationAmongHeatInternalEnergyAndWork>();

        //Pause and Reset buttons
        Button pauseButton = root.Q<Button>("pauseButton");
        Button resetButton = root.Q<Button>("resetButton");

        // Same two-state text toggle as in section 6.
        pauseButton.clicked += () =>
        {
            if (pauseButton.text == "Pause")
            {
                pauseButton.text = "Resume";
                relationAmongHeatInternalEnergyAndWork.PauseSimulation();
            }
            else if (pauseButton.text == "Resume")
            {
                pauseButton.text = "Pause";
                relationAmongHeatInternalEnergyAndWork.ResumeSimulation();
            }
        };
        // This reset does not touch the button text, so after a reset while paused the button
        // still reads "Resume" and its next click calls ResumeSimulation.
        resetButton.clicked += () =>
        {
            relationAmongHeatInternalEnergyAndWork.ResetSimulation();
        };
    }

    /// <summary>
    /// Section 9 uses the perspective camera.
    /// </summary>
    async Task ConfigSection9(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1SecondLawOfThermodynamics");
        SetSectionContents(buttonIndex);
        SetSection9UI(buttonIndex);
    }
    /// <summary>
    /// Four statement buttons share one definition label; reset goes through the component's
    /// billiardController.
    /// </summary>
    void SetSection9UI(int index)
    {
        secondLawOfThermodynamics = contentSections[index].GetComponent<SecondLawOfThermodynamics>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

        //Buttons to show/hide each popup/definition/explanation
        Button carnotsStatementButton = root.Q<Button>("carnotsStatementButton");
        Button plancksStatementButton = root.Q<Button>("plancksStatementButton");
        Button clausiusStatementButton = root.Q<Button>("clausiusStatementButton");
        Button kelvinsStatementButton = root.Q<Button>("kelvinsStatementButton");

        //Reset button
        Button resetButton = root.Q<Button>("resetButton");

        // Each statement button toggles the label with ShowHideDefinition and then sets the
        // matching statement text.
        carnotsStatementButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = secondLawOfThermodynamics.carnotsStatement;
        };
        plancksStatementButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = secondLawOfThermodynamics.plancksStatement;
        };
        clausiusStatementButton.clicked += () =>
        {

            ShowHideDefinition(definitionLabel);
            definitionLabel.text = secondLawOfThermodynamics.clausiusStatement;
        };
        kelvinsStatementButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = secondLawOfThermodynamics.kelvinsStatement;
        };
        // Resets only the billiard board; the label's visibility and text stay as they are.
        resetButton.clicked += () =>
        {
            secondLawOfThermodynamics.billiardController.ResetBoard();
        };
    }

    /// <summary>
    /// Section 11 loads the Carnot cycle content.
    /// </summary>
    async Task ConfigSection11(int buttonIndex)
    {
        SetMainCameraToOrthographic();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1CarnotCycle");
        SetSectionContents(buttonIndex);
        SetSection11UI(buttonIndex);
    }

    /// <summary>
    /// The label here is used both for the definition buttons and for the current cycle step, so
    /// whichever writes last sets the text.
    /// </summary>
    void SetSection11UI(int index)
    {
        carnotCycleController = contentSections[index].GetComponent<CarnotCycleController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

        //Start and Reset buttons
        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");

        //Buttons to show/hide each popup/definition/explanation
        Button carnotsHeatEngineDefinitionButton = root.Q<Button>("heatEngineDefinition");
        Button carnotEngineDefinitionButton = root.Q<Button>("carnotEngineDefinition");
        Button carnotCycleDefinitionButton = root.Q<Button>("carnotCycleDefinition");

        carnotsHeatEngineDefinitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = carnotCycleController.heatEngineDefinition;
        };
        carnotEngineDefinitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = carnotCycleController.carnotEngineDefinition;
        };
        carnotCycleDefinitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = carnotCycleController.carnotCycleDefinition;
        };

        // Start makes the label visible directly instead of toggling it, so the step texts from
        // OnPhaseChange can be seen.
        startButton.clicked += () =>
        {
            definitionLabel.style.visibility = Visibility.Visible;
            carnotCycleController.StartSimulation();
        };
        // Reset hides the label and then resets, so a step text set during the reset stays hidden.
        resetButton.clicked += () =>
        {
            definitionLabel.style.visibility = Visibility.Hidden;
            carnotCycleController.ResetSimulation();
        };

        // Subscribed once per setup and never removed in this class. Each phase writes its step
        // text into the label, and the default case writes "Unknown Phase!".
        carnotCycleController.OnPhaseChange += (phase) =>
        {
            switch (phase)
            {
                case CarnotCycleController.Phase.One:
                    definitionLabel.text = carnotCycleController.step1IsothermalExpansion;
                    break;
                case CarnotCycleController.Phase.Two:
                    definitionLabel.text = carnotCycleController.step2AdiabaticExpansion;
                    break;
                case CarnotCycleController.Phase.Three:
                    definitionLabel.text = carnotCycleController.step3IsothermalCompression;
                    break;
                case CarnotCycleController.Phase.Four:
                    definitionLabel.text = carnotCycleController.step4AdiabaticCompression;
                    break;
                default:
                    definitionLabel.text = "Unknown Phase!";
                    break;
            }
        };
    }

    /// <summary>
    /// Section 14 uses the perspective camera and wires one definition button.
    /// </summary>
    async Task ConfigSection14(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1Entropy");
        SetSectionContents(buttonIndex);
        SetSection14UI(buttonIndex);
    }

    /// <summary>
    /// One button toggles the label and fills it with entropyController.definition.
    /// </summary>
    void SetSection14UI(int index)
    {
        entropyController = contentSections[index].GetComponent<EntropyController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button definitionButton = root.Q<Button>("definitionButton");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = entropyController.definition;
        };
    }

    /// <summary>
    /// Section 12 uses the perspective camera and wires one definition button.
    /// </summary>
    async Task ConfigSection12(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1HeatEngineEfficiency");
        SetSectionContents(buttonIndex);
        SetSection12UI(buttonIndex);
    }
    /// <summary>
    /// Same single-definition wiring as section 14, reading heatEngineEfficiency.definition.
    /// </summary>
    void SetSection12UI(int index)
    {
        heatEngineEfficiency = contentSections[index].GetComponent<HeatEngineEfficiency>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button definitionButton = root.Q<Button>("definitionButton");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = heatEngineEfficiency.definition;
        };
    }

    /// <summary>
    /// Section 2 loads the first-law content with the orthographic camera.
    /// </summary>
    async Task ConfigSection2(int buttonIndex)
    {
        SetMainCameraToOrthographic();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1FirstLawOfThermodynamics");
        SetSectionContents(buttonIndex);
        SetSection2UI(buttonIndex);
    }

    /// <summary>
    /// Four process buttons share the definition label, and a pause toggle and a reset drive
    /// firstLawOfThermodynamics.
    /// </summary>
    void SetSection2UI(int index)
    {
        firstLawOfThermodynamics = contentSections[index].GetComponent<FirstLawOfThermodynamics>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button isothermalProcessButton = root.Q<Button>("isothermalButton");
        Button adiabaticProcessButton = root.Q<Button>("adiabaticButton");
        Button isochoricProcessButton = root.Q<Button>("isochoricButton");
        Button isobaricProcessButton = root.Q<Button>("isobaricButton");

        Button pauseButton = root.Q<Button>("pauseButton");
        Button resetButton = root.Q<Button>("resetButton");

        isothermalProcessButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = firstLawOfThermodynamics.isothermalProcessDefinition;
        };
        adiabaticProcessButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = firstLawOfThermodynamics.adiabaticProcessDefinition;
        };
        isochoricProcessButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = firstLawOfThermodynamics.isochoricProcessDefinition;
        };
        isobaricProcessButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = firstLawOfThermodynamics.isobaricProcessDefinition;
        };

        // Same two-state text toggle as sections 5 and 6.
        pauseButton.clicked += () =>
        {
            if (pauseButton.text == "Pause")
            {
                pauseButton.text = "Resume";
                firstLawOfThermodynamics.PauseSimulation();
            }
            else if (pauseButton.text == "Resume")
            {
                pauseButton.text = "Pause";
                firstLawOfThermodynamics.ResumeSimulation();
            }
        };
        // Like section 5, this reset leaves the pause button's text unchanged.
        resetButton.clicked += () =>
        {
            firstLawOfThermodynamics.ResetSimulation();
        };
    }

    /// <summary>
    /// Section 10 uses the perspective camera.
    /// </summary>
    async Task ConfigSection10(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1ReversibleAndIrreversibleProcess");
        SetSectionContents(buttonIndex);
        SetSection10UI(buttonIndex);
    }

    /// <summary>
    /// The two process buttons change the label and the scene together; reset goes through the
    /// component's SlidingFrictionController.
    /// </summary>
    void SetSection10UI(int index)
    {
        reversibleAndIrreversibleProcess = contentSections[index].GetComponent<ReversibleAndIrreversibleProcessController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button reversibleButton = root.Q<Button>("reversibleButton");
        Button irreversibleButton = root.Q<Button>("irreversibleButton");
        Button resetButton = root.Q<Button>("resetButton");

        // Toggles the label, sets the reversible text, then asks the component to show the
        // reversible process; the irreversible button does the same with its own text and method.
        reversibleButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);

            definitionLabel.text = reversibleAndIrreversibleProcess.reversibleProcessDefinition;
            reversibleAndIrreversibleProcess.ShowReversibleProcess();
        };
        irreversibleButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = reversibleAndIrreversibleProcess.irreversibleProcessDefinition;
            reversibleAndIrreversibleProcess.ShowIrreversibleProcess();
        };
        // Only puts the friction object back in place; the label and the process shown are not
        // changed.
        resetButton.clicked += () =>
        {
            reversibleAndIrreversibleProcess.SlidingFrictionController.ResetStaticFrictionObjPosition();
        };
    }

    /// <summary>
    /// Section 4 uses the perspective camera and one definition button.
    /// </summary>
    async Task ConfigSection4(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1InternalEnergy");
        SetSectionContents(buttonIndex);
        SetSection4UI(buttonIndex);
    }
    /// <summary>
    /// Fills the shared label with internalEnergyController.definition after toggling it.
    /// </summary>
    void SetSection4UI(int index)
    {
        internalEnergyController = contentSections[index].GetComponent<InternalEnergyController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button definitionButton = root.Q<Button>("definitionButton");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = internalEnergyController.definition;

        };
    }

    /// <summary>
    /// Section 3 uses the perspective camera.
    /// </summary>
    async Task ConfigSection3(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1System");
        SetSectionContents(buttonIndex);
        SetSection3UI(buttonIndex);
    }

    /// <summary>
    /// Four definition buttons share one label, each showing one of the system component's
    /// definition strings.
    /// </summary>
    void SetSection3UI(int index)
    {
        systemController = contentSections[index].GetComponent<SystemController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button definitionButton = root.Q<Button>("definitionButton");
        Button openSystemButton = root.Q<Button>("openSystemButton");
        Button closedSystemButton = root.Q<Button>("closedSystemButton");
        Button isolatedSytemButton = root.Q<Button>("isolatedSytemButton");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = systemController.systemDefinition;
        };
        openSystemButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = systemController.openSystemDefinition;
        };
        closedSystemButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = systemController.closedSystemDefinition;
        };
        isolatedSytemButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = systemController.isolatedSystemDefinition;
        };
    }

    /// <summary>
    /// Section 1 starts orthographic, but its buttons switch the projection per topic after
    /// loading.
    /// </summary>
    async Task ConfigSection1(int buttonIndex)
    {
        SetMainCameraToOrthographic();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch1Principle");
        SetSectionContents(buttonIndex);
        SetSection1UI(buttonIndex);
    }

    /// <summary>
    /// Sixteen topic buttons each set the camera projection, toggle and fill the shared label, and
    /// call the matching method on the component. Four choose orthographic (mercury thermometer,
    /// temperature scale, thermal equilibrium, zeroth law) and the other twelve choose perspective.
    /// </summary>
    void SetSection1UI(int index)
    {
        principleOfMeasurementOfTemperature = contentSections[index].GetComponent<PrincipleOfMeasurementOfTemperature>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button thermalEquilibriumButton = root.Q<Button>("thermalEquilibriumButton");
        Button thermometersButton = root.Q<Button>("thermometerButton");
        Button zerothLawOfThermodynamicsButton = root.Q<Button>("zeroLawButton");
        Button heatMeterButton = root.Q<Button>("heatMeterButton");
        Button thermoplasticMaterialButton = root.Q<Button>("thermoplasticMaterialButton");
        Button temperatureScaleButton = root.Q<Button>("temperatureScaleButton");
        Button lowerFixedPointButton = root.Q<Button>("lowerFixedPointButton");
        Button upperFixedPointButton = root.Q<Button>("upperFixedPointButton");
        Button mercuryThermometerButton = root.Q<Button>("mercuryThermometerButton");
        Button resistanceThermometerButton = root.Q<Button>("resistanceThermometerButton");
        Button clinicalThermometerButton = root.Q<Button>("clinicalThermometerButton");
        Button tripplePointButton = root.Q<Button>("tripplePointButton");
        Button waterTripplePointButton = root.Q<Button>("waterTripplePointButton");
        Button kelvinsScaleButton = root.Q<Button>("kelvinButton");
        Button absoluteScaleButton = root.Q<Button>("absoluteScaleButton");
        Button intlStandardButton = root.Q<Button>("internationalScaleButton");

        // The camera is set first, then the label, then the component method, so each topic's
        // scene runs under the projection picked for it.
        intlStandardButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.internationalScaleDefinition;
            principleOfMeasurementOfTemperature.InternationalScale();
        };

        absoluteScaleButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.absoluteScaleDefinition;
            principleOfMeasurementOfTemperature.AbsoluteScale();
        };

        kelvinsScaleButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.kelvinDefinition;
            principleOfMeasurementOfTemperature.KelvinScale();
        };

        waterTripplePointButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.waterTripplePointDefinition;
            principleOfMeasurementOfTemperature.WaterTripplePoint();
        };

        tripplePointButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.tripplePointDefinition;
            principleOfMeasurementOfTemperature.TripplePoint();
        };

        clinicalThermometerButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.clinicalThermometerDefinition;
            principleOfMeasurementOfTemperature.ClinicalThermometer();
        };

        resistanceThermometerButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.resistanceThermometerDefinition;
            principleOfMeasurementOfTemperature.ResistanceThermometer();
        };

        // One of the four orthographic topics; the projection chosen by the last button pressed
        // stays in effect.
        mercuryThermometerButton.clicked += () =>
        {
            SetMainCameraToOrthographic();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.mercuryThermometerDefinition;
            principleOfMeasurementOfTemperature.MercuryThermometer();
        };

        upperFixedPointButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.upperFixedPointDefinition;
            principleOfMeasurementOfTemperature.UpperFixedPoint();
        };

        lowerFixedPointButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.lowerFixedPointDefinition;
            principleOfMeasurementOfTemperature.LowerFixedPoint();
        };

        temperatureScaleButton.clicked += () =>
        {
            SetMainCameraToOrthographic();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.temperatureScaleDefinition;
            principleOfMeasurementOfTemperature.TemperatureScale();
        };

        thermoplasticMaterialButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.thermoplasticMaterialDefinition;
            principleOfMeasurementOfTemperature.ThermoplasticMaterial();
        };

        thermalEquilibriumButton.clicked += () =>
        {
            SetMainCameraToOrthographic();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.thermalEquilibriumDefinition;
            principleOfMeasurementOfTemperature.ThermalEquilibrium();
        };
        thermometersButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.thermometerDefinition;
            principleOfMeasurementOfTemperature.Thermometers();
        };

        zerothLawOfThermodynamicsButton.clicked += () =>
        {
            SetMainCameraToOrthographic();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.zeroLawDefinition;
            principleOfMeasurementOfTemperature.ZerothLawOfThermodynamics();
        };
        heatMeterButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = principleOfMeasurementOfTemperature.heatMeterDefinition;
            principleOfMeasurementOfTemperature.HeatMeter();
        };
    }

    /// <summary>
    /// Sets five navigation buttons to font size 24 by fixed position, so navButtons needs at least
    /// ten entries or the index at position 9 is out of range.
    /// </summary>
    private void AdjustNavButtonFontSize()
    {
        navButtons[1].style.fontSize = 24;
        navButtons[4].style.fontSize = 24;
        navButtons[6].style.fontSize = 24;
        navButtons[7].style.fontSize = 24;
        navButtons[9].style.fontSize = 24;
    }
}
