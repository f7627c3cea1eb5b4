/*
 * Switches a gas-physics chapter between fifteen sections. Each section's content is loaded by
 * Addressables key under a shared path prefix and then wired to UI Toolkit controls. A section is
 * requested by index, either from the chapter manager's onSectionChanged event or at start-up.
 * That index is turned into a name from sectionNames and then back into an index that selects one
 * of the ConfigSection methods. Each ConfigSection method switches the camera to orthographic,
 * awaits the content swap and marks the section active; all but the fifth then call an
 * EnableSection method. That method takes the section's component from contentSections at the same
 * index and hooks buttons, fields, sliders or toggles to it. Start calls InitAChapter before
 * requesting the first section, and the event subscription only exists between OnEnable and
 * OnDisable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;
using System.Threading.Tasks;
using System.Collections.Generic;

/// <summary>
/// Manages the UI Document, Scenario Canvas and setting the sections for the current chapter
/// </summary>
public class PhysHscPart1Ch10UIDocManager : ChapterUIDocManagerParent
{
    /// <summary>
    /// The controller references below are assigned inside the EnableSection methods from
    /// contentSections, so each stays null until its section has been shown. The click and change
    /// handlers read these fields when they fire, not when they were registered, so they use
    /// whatever reference the field holds at that moment.
    /// </summary>
    private GasLawsController gasLawsController;
    private StpController stpController;
    private IdealGasEquationController idealGasEquationController;
    private MagnitudeOfGasConstant magnitudeOfGasConstant;
    private VariationOfDensityWithTemperatureAndPressure densityGraph;
    private BasicPostulatesOfMolecules basicPostulatesOfMolecules;
    private KineticTheoryOfGases kineticTheoryOfGases;
    private MeanVelocity meanVelocity;
    private ExpressionForPerfectGasController expressionForPerfectGas;
    private KineticTheoryOfGasIdealGasController kineticTheoryOfGasController;
    private MeanFreePath meanFreePath;
    private DegreesOfFreedom degreesOfFreedom;
    private RelationBetweenVapourPressureAndAirPressure relationBetweenVapourPressure;
    private Humidity humidity;
    private FewPhenomenaRelatedToHygrometry relatedToHygrometry;
    /// <summary>
    /// Supplies the onSectionChanged event and CurrentInitSectionIndex. When it is left unassigned
    /// in the Inspector, Awake looks it up on the same GameObject.
    /// </summary>
    [SerializeField] private PhysSSCHSCChapterManager PhysSSCHSCChapterManager;
    /// <summary>
    /// Joined to each section's content name to form the Addressables key, e.g. "Ch10/" +
    /// "PhysPart1Ch10Stp" gives "Ch10/PhysPart1Ch10Stp".
    /// </summary>
    private static string FILE_PATH = "Ch10/"; //Set file path here according to chapter name
    /// <summary>
    /// Selects the start-up path. True runs the one-frame-deferred coroutine that opens the chapter
    /// manager's initial section; false opens section 0 immediately in Start.
    /// </summary>
    [SerializeField] private bool useUGUI = true;

    private void Awake()
    {
        // Awake runs before OnEnable, so this fallback lookup happens before the subscription.
        // When the field is unassigned, the component must exist on this GameObject, because
        // OnEnable dereferences it without a check.
        if (PhysSSCHSCChapterManager == null)
        {
            PhysSSCHSCChapterManager = GetComponent<PhysSSCHSCChapterManager>();
        }
    }

    private void OnEnable()
    {
        // The subscription is made on every enable and removed again in OnDisable.
        PhysSSCHSCChapterManager.onSectionChanged += OnSectionChanged;
    }

    /// <summary>
    /// Event handler for a section change; the index goes through the same bounds check used at
    /// start-up before any content is replaced.
    /// </summary>
    private void OnSectionChanged(int sectionIndex)
    {
        SetASection_ByIndex(sectionIndex);
    }

    /// <summary>
    /// Both start-up paths call InitAChapter before any section is configured. Only the UGUI path
    /// uses the chapter manager's initial section index; the UI Toolkit path always begins at
    /// section 0.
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
    /// Opens section 0 directly. ConfigSection1 is not awaited, so UpdatePageInfo(0) runs as soon
    /// as ConfigSection1 returns at its first pending await, possibly before the new contents are
    /// set.
    /// </summary>
    private void Start_UIToolkit()
    {
        InitAChapter();
        ConfigSection1(0);//Start with a section
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    private IEnumerator Start_UGUI()
    {
        // Waits one frame, so initialisation runs after the current frame's Start calls rather
        // than inside this one.
        yield return null;
        InitAChapter();
        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());
        // Stops every coroutine running on this component, this one included, once the initial
        // section has been requested.
        this.StopAllCoroutines();
    }

    /// <summary>
    /// Converts an index to a section name and hands it to SetASection, which converts the name
    /// back to an index. For example, with fifteen names, index 3 reaches ConfigSection4, while 15
    /// or -1 return here without changing anything.
    /// </summary>
    private void SetASection_ByIndex(int buttonIndex)
    {
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count)
        {
            return;
        }
        // If sectionNames held the same name twice, the later index would resolve to the earlier
        // one in SetASection through IndexOf.
        string buttonName = sectionNames[buttonIndex];
        SetASection(buttonName);
    }


    //Never forget to unsubscribe events
    private void OnDisable()
    {
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }

    /// <summary>
    /// Sets contents for the active button
    /// Because button index remain same ascendingly, we match button name with index number
    /// </summary>
    /// <param name="buttonName"></param>
    protected override void SetASection(string buttonName)
    {
        // IndexOf returns -1 for a name not in sectionNames. In that case no case matches, but the
        // PDF page update after the switch still runs with -1.
        int buttonIndex = sectionNames.IndexOf(buttonName);

        // Case k calls the ConfigSection method numbered k+1. The order of sectionNames must
        // therefore match the order of these methods and of contentSections. The returned tasks
        // are not awaited, so this method returns while the content may still be loading.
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
            case 14:
                ConfigSection15(buttonIndex);
                break;
        }
        // Update PDF page info
        _pdfDynamicSetup?.UpdatePageInfo(buttonIndex);
    }

    /// <summary>
    /// Every ConfigSection keeps this order: camera first, then the awaited content swap, then
    /// SetSectionContents, and the UI wiring last. The UI wiring comes last because it reads
    /// contentSections and queries root for the elements of the newly loaded section.
    /// </summary>
    private async Task ConfigSection15(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10Hygrometry"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection15UI();
    }

    private void EnableSection15UI()
    {
        // Index 14 matches this section's buttonIndex. GetComponent returns null if that content
        // object lacks the component.
        relatedToHygrometry = contentSections[14].GetComponent<FewPhenomenaRelatedToHygrometry>();
        // All six buttons share this one label. Each click replaces the label's text with the
        // matching phenomena string, so the label shows the latest choice.
        var definitionLabel = root.Q<Label>("definitionLabel");
        var postulate1Button = root.Q<Button>("postulate1Button");
        var postulate2Button = root.Q<Button>("postulate2Button");
        var postulate3Button = root.Q<Button>("postulate3Button");
        var postulate4Button = root.Q<Button>("postulate4Button");
        var postulate5Button = root.Q<Button>("postulate5Button");
        var postulate6Button = root.Q<Button>("postulate6Button");
        // The lambda reads the relatedToHygrometry field when clicked, so it picks up the current
        // reference rather than the one seen at registration.
        postulate1Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = relatedToHygrometry.phenomena1; };
        postulate2Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = relatedToHygrometry.phenomena2; };
        postulate3Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = relatedToHygrometry.phenomena3; };
        postulate4Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = relatedToHygrometry.phenomena4; };
        postulate5Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = relatedToHygrometry.phenomena5; };
        postulate6Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = relatedToHygrometry.phenomena6; };
    }

    private async Task ConfigSection14(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10Humidity"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection14UI();
    }

    private void EnableSection14UI()
    {
        // Index 13 matches this section's buttonIndex.
        humidity = contentSections[13].GetComponent<Humidity>();
        var definitionLabel = root.Q<Label>("definitionLabel");
        var humidityButton = root.Q<Button>("humidityButton");
        var absoluteHumidityButton = root.Q<Button>("absoluteHumidityButton");
        var relativeHumidityButton = root.Q<Button>("relativeHumidityButton");
        var dewpointButton = root.Q<Button>("dewpointButton");
        // The slider's new value goes straight to the Humidity component on every change. No
        // initial call is made, so the scene keeps its own starting state until the slider first
        // moves.
        var tSlider = root.Q<Slider>("tSlider");
        tSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            humidity.SetParticleNumberForHumidity(evt.newValue);
        });
        // Each of the four buttons writes one of the Humidity component's definition strings into
        // the shared label.
        humidityButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = humidity.humidityDefinition; };
        absoluteHumidityButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = humidity.absoluteHumidityDefinition; };
        relativeHumidityButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = humidity.relativeHumidityDefinition; };
        dewpointButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = humidity.dewpointDefinition; };
    }

    private async Task ConfigSection13(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10VapourAndAirPressureRelation"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection13UI();
    }

    private void EnableSection13UI()
    {
        // Index 12 matches this section's buttonIndex.
        relationBetweenVapourPressure = contentSections[12].GetComponent<RelationBetweenVapourPressureAndAirPressure>();
        var resultLabel = root.Q<Label>("resultLabel");
        var pFloatField = root.Q<FloatField>("pFloatField");
        var daFloatField = root.Q<FloatField>("daFloatField");
        var tFloatField = root.Q<FloatField>("tFloatField");
        var doFloatField = root.Q<FloatField>("doFloatField");
        var toFloatField = root.Q<FloatField>("toFloatField");
        var poFloatField = root.Q<FloatField>("poFloatField");
        // Each of the six fields triggers the same full recompute, which reads every field's
        // current value rather than only evt.newValue.
        pFloatField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            UpdateVapourPressure(resultLabel, pFloatField, daFloatField, tFloatField, doFloatField, toFloatField, poFloatField);
        });
        daFloatField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            UpdateVapourPressure(resultLabel, pFloatField, daFloatField, tFloatField, doFloatField, toFloatField, poFloatField);
        });
        tFloatField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            UpdateVapourPressure(resultLabel, pFloatField, daFloatField, tFloatField, doFloatField, toFloatField, poFloatField);
        });
        doFloatField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            UpdateVapourPressure(resultLabel, pFloatField, daFloatField, tFloatField, doFloatField, toFloatField, poFloatField);
        });
        toFloatField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            UpdateVapourPressure(resultLabel, pFloatField, daFloatField, tFloatField, doFloatField, toFloatField, poFloatField);
        });
        poFloatField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            UpdateVapourPressure(resultLabel, pFloatField, daFloatField, tFloatField, doFloatField, toFloatField, poFloatField);
        });
        // Fills the result label once from the fields' starting values, so a result is shown
        // before the first edit.
        UpdateVapourPressure(resultLabel, pFloatField, daFloatField, tFloatField, doFloatField, toFloatField, poFloatField);
    }

    /// <summary>
    /// Passes the six values in the order p, da, t, do, to, po and writes the result with two
    /// decimals, e.g. 7.4 becomes " = 7.40".
    /// </summary>
    private void UpdateVapourPressure(Label resultLabel, FloatField pFloatField, FloatField daFloatField, FloatField tFloatField, FloatField doFloatField,
        FloatField toFloatField, FloatField poFloatField)
    {
        float vapourPressure = relationBetweenVapourPressure.GetVapourPressure(pFloatField.value, daFloatField.value, tFloatField.value, doFloatField.value,
            toFloatField.value, poFloatField.value);
        resultLabel.text = $" = {vapourPressure:F2}";
    }

    private async Task ConfigSection12(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10DegreesOfFreedom"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection12UI();
    }

    private void EnableSection12UI()
    {
        // Index 11 matches this section's buttonIndex.
        degreesOfFreedom = contentSections[11].GetComponent<DegreesOfFreedom>();
        var definitionLabel = root.Q<Label>("definitionLabel");
        var degreesOfFreedomButton = root.Q<Button>("degreesOfFreedomButton");
        var equalDivisionOfPowerButton = root.Q<Button>("equalDivisionOfPowerButton");
        var steamAndGasButton = root.Q<Button>("steamAndGasButton");
        var vapourPressureButton = root.Q<Button>("vapourPressureButton");
        // Each of the four buttons first hides all three scene objects with DisableAll and then
        // shows its own, so only the objects of the latest click are active.
        degreesOfFreedomButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = degreesOfFreedom.degreesOfFreedomDefinition;
            DisableAll();
            degreesOfFreedom.DegreeOfFreedom.SetActive(true);
        };
        // Equal division shows the DegreeOfFreedom object together with Equipartition, after both
        // have been hidden by DisableAll.
        equalDivisionOfPowerButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = degreesOfFreedom.equalDivisionOfPowerDifinition;
            DisableAll();
            degreesOfFreedom.DegreeOfFreedom.SetActive(true);
            degreesOfFreedom.Equipartition.SetActive(true);
        };
        steamAndGasButton.clicked += () => 
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = degreesOfFreedom.steamAndGasDefinition;
            DisableAll();
            degreesOfFreedom.SteamnGas.SetActive(true);
        };
        // Vapour pressure only changes the text and leaves all three scene objects hidden.
        vapourPressureButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = degreesOfFreedom.saturatedAndUnsaturatedVapourPressureDefinition;
            DisableAll();
        };
    }

    /// <summary>
    /// Reads the degreesOfFreedom field, so it must only be called after EnableSection12UI has
    /// assigned it.
    /// </summary>
    private void DisableAll()
    {
        degreesOfFreedom.Equipartition.SetActive(false);
        degreesOfFreedom.DegreeOfFreedom.SetActive(false);
        degreesOfFreedom.SteamnGas.SetActive(false);
    }

    private async Task ConfigSection11(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10MeanFreePath"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection11UI();
    }

    private void EnableSection11UI()
    {
        // Index 10 matches this section's buttonIndex; this section wires a single definition
        // button.
        meanFreePath = contentSections[10].GetComponent<MeanFreePath>();
        var definitionLabel = root.Q<Label>("definitionLabel");
        var definitionButton = root.Q<Button>("definitionButton");
        definitionButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = meanFreePath.definition; };
    }

    private async Task ConfigSection10(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10KineticTheoryOfGasIdealGas"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection10UI();
    }

    private void EnableSection10UI()
    {
        // Index 9 matches this section's buttonIndex.
        kineticTheoryOfGasController = contentSections[9].GetComponent<KineticTheoryOfGasIdealGasController>();
        var definitionLabel = root.Q<Label>("definitionLabel");
        var boylesLawButton = root.Q<Button>("boylesLawButton");
        var charlesLawButton = root.Q<Button>("charlesLawButton");
        var pressureLawButton = root.Q<Button>("pressureLawButton");
        var idealGasEquationButton = root.Q<Button>("idealGasEquationButton");
        var avogadrosLawButton = root.Q<Button>("avogadrosLawButton");
        var pauseButton = root.Q<Button>("pauseButton");
        var resetButton = root.Q<Button>("resetButton");
        boylesLawButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = kineticTheoryOfGasController.boylesLaw; };
        charlesLawButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = kineticTheoryOfGasController.charlesLaw; };
        pressureLawButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = kineticTheoryOfGasController.lawOfPressure; };
        idealGasEquationButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = kineticTheoryOfGasController.idealGasEquation; };
        avogadrosLawButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = kineticTheoryOfGasController.avogadrosLaw; };
        // The button's own text holds the state. "Pause" becomes "Resume" and pauses the
        // simulation; "Resume" becomes "Pause" and resumes it. Any other text makes the click do
        // nothing, so the layout must start the button with one of these two strings.
        pauseButton.clicked += () =>
        {
            if (pauseButton.text == "Pause")
            {
                pauseButton.text = "Resume";
                kineticTheoryOfGasController.PauseSimulation();
            }
            else if (pauseButton.text == "Resume")
            {
                pauseButton.text = "Pause";
                kineticTheoryOfGasController.ResumeSimulation();
            }
        };
        // Reset only calls the controller and leaves the pause button's text as it is, so after a
        // reset while paused the button still reads "Resume".
        resetButton.clicked += () => { kineticTheoryOfGasController.ResetSimulation(); };
    }

    private async Task ConfigSection9(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10ExpressionForPerfectGas"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection9UI();
    }

    private void EnableSection9UI()
    {
        // Definitions and the pause button in this section both use the
        // ExpressionForPerfectGasController.
        expressionForPerfectGas = contentSections[8].GetComponent<ExpressionForPerfectGasController>();
        var definitionLabel = root.Q<Label>("definitionLabel");
        var meanVelocityButton = root.Q<Button>("meanVelocityButton");
        var meanSquareVelocityButton = root.Q<Button>("meanSquareVelocityButton");
        var pauseButton = root.Q<Button>("pauseButton");
        // The mean velocity button shows the controller's areaDefinition, and the mean square
        // velocity button shows its tempDefinition.
        meanVelocityButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = expressionForPerfectGas.areaDefinition; };
        meanSquareVelocityButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = expressionForPerfectGas.tempDefinition; };
        // Same text-driven Pause/Resume rule as the other sections, applied to the
        // ExpressionForPerfectGasController.
        pauseButton.clicked += () =>
        {
            if (pauseButton.text == "Pause")
            {
                pauseButton.text = "Resume";
                expressionForPerfectGas.PauseSimulation();
            }
            else if (pauseButton.text == "Resume")
            {
                pauseButton.text = "Pause";
                expressionForPerfectGas.ResumeSimulation();
            }
        };
    }

    private async Task ConfigSection8(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10MeanVelocity"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection8UI();
    }

    private void EnableSection8UI()
    {
        // Index 7 matches this section's buttonIndex.
        meanVelocity = contentSections[7].GetComponent<MeanVelocity>();
        var definitionLabel = root.Q<Label>("definitionLabel");
        var meanVelocityButton = root.Q<Button>("meanVelocityButton");
        var meanSquareVelocityButton = root.Q<Button>("meanSquareVelocityButton");
        var rootMeanSquareVelocityButton = root.Q<Button>("rootMeanSquareVelocityButton");
        var mostProbableVelocityButton = root.Q<Button>("mostProbableVelocityButton");
        var pauseButton = root.Q<Button>("pauseButton");
        meanVelocityButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = meanVelocity.meanVelocityDifinition; };
        meanSquareVelocityButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = meanVelocity.meanSquareVelocityDefinition; };
        rootMeanSquareVelocityButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = meanVelocity.rootMeanSquareVelocityDefinition; };
        mostProbableVelocityButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = meanVelocity.mostProbableVelocity; };
        // Same text-driven Pause/Resume rule, applied to the MeanVelocity component.
        pauseButton.clicked += () =>
        {
            if (pauseButton.text == "Pause")
            {
                pauseButton.text = "Resume";
                meanVelocity.PauseSimulation();
            }
            else if (pauseButton.text == "Resume")
            {
                pauseButton.text = "Pause";
                meanVelocity.ResumeSimulation();
            }
        };
    }

    private async Task ConfigSection7(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10KineticTheoryOfGases"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection7UI();
    }

    private void EnableSection7UI()
    {
        // Index 6 matches this section's buttonIndex.
        kineticTheoryOfGases = contentSections[6].GetComponent<KineticTheoryOfGases>();
        var definitionLabel = root.Q<Label>("definitionLabel");
        var definitionButton = root.Q<Button>("definitionButton");
        var resumeButton = root.Q<Button>("resumeButton");
        definitionButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = kineticTheoryOfGases.theory; };
        // This section's toggle button is named resumeButton in the layout, but it follows the
        // same text-driven rule. Its text must start as "Pause" or "Resume" for clicks to have any
        // effect.
        resumeButton.clicked += () =>
        {
            if (resumeButton.text == "Pause")
            {
                resumeButton.text = "Resume";
                kineticTheoryOfGases.PauseSimulation();
            }
            else if (resumeButton.text == "Resume")
            {
                resumeButton.text = "Pause";
                kineticTheoryOfGases.ResumeSimulation();
            }
        };
    }

    private async Task ConfigSection6(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10BasicPostulatesOfMolecules"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection6UI();
    }

    private void EnableSection6UI()
    {
        // Index 5 matches this section's buttonIndex; seven postulate buttons share one label.
        basicPostulatesOfMolecules = contentSections[5].GetComponent<BasicPostulatesOfMolecules>();
        var definitionLabel = root.Q<Label>("definitionLabel");
        var postulate1Button = root.Q<Button>("postulate1Button");
        var postulate2Button = root.Q<Button>("postulate2Button");
        var postulate3Button = root.Q<Button>("postulate3Button");
        var postulate4Button = root.Q<Button>("postulate4Button");
        var postulate5Button = root.Q<Button>("postulate5Button");
        var postulate6Button = root.Q<Button>("postulate6Button");
        var postulate7Button = root.Q<Button>("postulate7Button");
        var pauseButton = root.Q<Button>("pauseButton");
        postulate1Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = basicPostulatesOfMolecules.postulate1; };
        postulate2Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = basicPostulatesOfMolecules.postulate2; };
        postulate3Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = basicPostulatesOfMolecules.postulate3; };
        postulate4Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = basicPostulatesOfMolecules.postulate4; };
        postulate5Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = basicPostulatesOfMolecules.postulate5; };
        postulate6Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = basicPostulatesOfMolecules.postulate6; };
        postulate7Button.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = basicPostulatesOfMolecules.postulate7; };
        // Same text-driven Pause/Resume rule, applied to the BasicPostulatesOfMolecules component.
        pauseButton.clicked += () =>
        {
            if (pauseButton.text == "Pause")
            {
                pauseButton.text = "Resume";
                basicPostulatesOfMolecules.PauseSimulation();
            }
            else if (pauseButton.text == "Resume")
            {
                pauseButton.text = "Pause";
                basicPostulatesOfMolecules.ResumeSimulation();
            }
        };
    }

    /// <summary>
    /// Loads the density content and marks it active with no UI wiring, so nothing is fetched from
    /// contentSections[4] and the densityGraph field is not set here.
    /// </summary>
    private async Task ConfigSection5(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10DensityGraph"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents
    }

    private async Task ConfigSection4(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10GasConstant"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection4UI();
    }

    private void EnableSection4UI()
    {
        // Index 3 matches this section's buttonIndex.
        magnitudeOfGasConstant = contentSections[3].GetComponent<MagnitudeOfGasConstant>();
        var resultLabel = root.Q<Label>("resultLabel");
        var pFloatField = root.Q<FloatField>("pFloatField");
        var vFloatField = root.Q<FloatField>("vFloatField");
        var nFloatField = root.Q<FloatField>("nFloatField");
        var tFloatField = root.Q<FloatField>("tFloatField");
        // Each handler passes evt.newValue for the field that changed and the current values of
        // the others. CalculateR takes its arguments in the order p, v, t, n, so t comes before n
        // even though the fields are queried n then t.
        pFloatField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            resultLabel.text = $" = {magnitudeOfGasConstant.CalculateR(evt.newValue, vFloatField.value, tFloatField.value, nFloatField.value):F4}";
        });
        vFloatField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            resultLabel.text = $" = {magnitudeOfGasConstant.CalculateR(pFloatField.value, evt.newValue, tFloatField.value, nFloatField.value):F4}";
        });
        nFloatField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            resultLabel.text = $" = {magnitudeOfGasConstant.CalculateR(pFloatField.value, vFloatField.value, tFloatField.value, evt.newValue):F4}";
        });
        tFloatField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            resultLabel.text = $" = {magnitudeOfGasConstant.CalculateR(pFloatField.value, vFloatField.value, evt.newValue, nFloatField.value):F4}";
        });
        // Fills the label once from the starting values, formatted with four decimals, e.g. 2.5
        // becomes " = 2.5000".
        resultLabel.text = $" = {magnitudeOfGasConstant.CalculateR(pFloatField.value, vFloatField.value, tFloatField.value, nFloatField.value):F4}";
    }

    private async Task ConfigSection3(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10IdealGasEquation"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection3UI();
    }

    private void EnableSection3UI()
    {
        // Index 2 matches this section's buttonIndex.
        idealGasEquationController = contentSections[2].GetComponent<IdealGasEquationController>();
        var definitionLabel = root.Q<Label>("definitionLabel");
        var idealGasButton = root.Q<Button>("idealGasButton");
        var isobarsToggle = root.Q<Toggle>("isobarsToggle");
        var isothermsToggle = root.Q<Toggle>("isothermsToggle");
        var isochorsToggle = root.Q<Toggle>("isochorsToggle");
        idealGasButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = idealGasEquationController.idealGasDefinition; };
        // Each toggle forwards its new boolean straight to the matching setter, so the curves
        // follow the toggle state. No initial call is made, so the controller's own starting state
        // stands until a toggle changes.
        isobarsToggle.RegisterCallback<ChangeEvent<bool>>((evt) =>
        {
            idealGasEquationController.SetIsobars(evt.newValue);
        });
        isothermsToggle.RegisterCallback<ChangeEvent<bool>>((evt) =>
        {
            idealGasEquationController.SetIsotherms(evt.newValue);
        });
        isochorsToggle.RegisterCallback<ChangeEvent<bool>>((evt) =>
        {
            idealGasEquationController.SetIsochors(evt.newValue);
        });
    }

    private async Task ConfigSection2(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10Stp"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection2UI();
    }

    private void EnableSection2UI()
    {
        // Index 1 matches this section's buttonIndex.
        stpController = contentSections[1].GetComponent<StpController>();
        var definitionLabel = root.Q<Label>("definitionLabel");
        var definitionButton = root.Q<Button>("definitionButton");
        var pauseButton = root.Q<Button>("pauseButton");
        var resetButton = root.Q<Button>("resetButton");
        var stpButton = root.Q<Button>("stpButton");
        definitionButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = stpController.stpDefinition; };
        // Same text-driven Pause/Resume rule, applied to the StpController.
        pauseButton.clicked += () =>
        {
            if (pauseButton.text == "Pause")
            {
                pauseButton.text = "Resume";
                stpController.PauseSimulation();
            }
            else if (pauseButton.text == "Resume")
            {
                pauseButton.text = "Pause";
                stpController.ResumeSimulation();
            }
        };
        resetButton.clicked += () => { stpController.ResetSimulation(); };
        // SetStp and ResetSimulation call the controller directly and do not change the pause
        // button's text.
        stpButton.clicked += () => { stpController.SetStp(); };
    }

    /// <summary>
    /// Besides handling index 0, this is the section the UI Toolkit start-up path opens directly.
    /// </summary>
    private async Task ConfigSection1(int buttonIndex)
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch10GasLaws"); //Set Contents using Addressables
        SetSectionContents(buttonIndex);  //Set the active button and the recently made visual contents

        //Set UI
        EnableSection1UI();
    }

    private void EnableSection1UI()
    {
        // Index 0 matches this section's buttonIndex.
        gasLawsController = contentSections[0].GetComponent<GasLawsController>();
        var definitionLabel = root.Q<Label>("definitionLabel");
        var boylesLawButton = root.Q<Button>("boylesLawButton");
        var charlesLawButton = root.Q<Button>("charlesLawButton");
        var pressureLawButton = root.Q<Button>("pressureLawButton");
        var idealGasEquationButton = root.Q<Button>("idealGasEquationButton");
        var avogadrosLawButton = root.Q<Button>("avogadrosLawButton");
        var pauseButton = root.Q<Button>("pauseButton");
        var resetButton = root.Q<Button>("resetButton");
        boylesLawButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = gasLawsController.boylesLaw; };
        charlesLawButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = gasLawsController.charlesLaw; };
        pressureLawButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = gasLawsController.lawOfPressure; };
        idealGasEquationButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = gasLawsController.idealGasEquation; };
        avogadrosLawButton.clicked += () => { ShowHideDefinition(definitionLabel); definitionLabel.text = gasLawsController.avogadrosLaw; };
        // Same text-driven Pause/Resume rule, applied to the GasLawsController; the reset handler
        // below leaves the button text unchanged.
        pauseButton.clicked += () =>
        {
            if (pauseButton.text == "Pause")
            {
                pauseButton.text = "Resume";
                gasLawsController.PauseSimulation();
            }
            else if (pauseButton.text == "Resume")
            {
                pauseButton.text = "Pause";
                gasLawsController.ResumeSimulation();
            }
        };
        resetButton.clicked += () => { gasLawsController.ResetSimulation(); };
    }
}
