/*
 * Drives a chapter UI with fourteen sections. A chapter manager's section-change event, or the
 * startup path, supplies an index, and SetASection maps it to one ConfigSection method. Each of
 * those loads a layout under FILE_PATH, marks the section, and then wires that layout's buttons,
 * sliders and labels to the controller component on the matching contentSections entry. Section N
 * uses sectionNames[N-1] and contentSections[N-1], so both lists must keep the same order as the
 * switch. Startup either waits one frame and uses the chapter manager's initial index, or opens
 * the first section directly.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using static PhysHscPart1Ch4UIDocManager;
using static PhysHscPart1Ch5UIDocManager;
using static PhysHscPart1Ch8UIDocManager;

public class PhysHscPart1Ch7UIDocManager : ChapterUIDocManagerParent
{
    /// <summary>
    /// Prefix joined to every layout name below: "Ch7/" + "PhysPart1Ch7BondingArea" gives
    /// "Ch7/PhysPart1Ch7BondingArea".
    /// </summary>
    static string FILE_PATH = "Ch7/";
    /// <summary>
    /// Each controller field is reassigned by its EnableSectionNUI call from the freshly loaded
    /// section object, so it holds whatever the latest load found; a section object lacking the
    /// component yields null here.
    /// </summary>
    private IntermolecularForcesController intermolecularForcesController;
    private BondingSectionController bondingSectionController;
    private ElasticitySectionController elasticitySectionController;
    private StrainAndStressController strainAndStressController;
    private HookesLawContentsController hookesLawContentsController;
    private PoissonsRationContentsController poissonsRationContentsController;
    private FlowOfFluidsController flowOfFluidsController;
    private ViscosityController viscosityController;
    private FrictionAndViscosityController frictionAndViscosityController;
    private CoefficientOfViscosityController coefficientOfViscosityController;
    private StokesLawSectionController stokesLawSectionController;
    private SurfaceTensionContentsController surfaceTensionContentsController;
    private CapillarityController capillarityController;
    /// <summary>
    /// Can be assigned in the Inspector; Awake falls back to a component on the same GameObject,
    /// and OnEnable, OnDisable and Start_UGUI all dereference it.
    /// </summary>
    [SerializeField]
    private PhysSSCHSCChapterManager PhysSSCHSCChapterManager;

    private void Awake()
    {
        // Unity null check: only when nothing was assigned does it search this GameObject, and
        // OnEnable relies on the result being non-null.
        if (PhysSSCHSCChapterManager == null)
        {
            PhysSSCHSCChapterManager = GetComponent<PhysSSCHSCChapterManager>();
        }
        // The subscription is made in OnEnable and removed in OnDisable, so each enable
        // re-subscribes.
    }

    private void OnEnable()
    {
        PhysSSCHSCChapterManager.onSectionChanged += OnSectionChanged;
    }

    /// <summary>
    /// Forwards the event's index through the bounds-checked path rather than calling SetASection
    /// directly.
    /// </summary>
    private void OnSectionChanged(int sectionIndex)
    {
        SetASection_ByIndex(sectionIndex);
    }

    /// <summary>
    /// Selects the startup path in Start; it defaults to the UGUI coroutine.
    /// </summary>
    [SerializeField]
    private bool useUGUI = true;
    protected void Start()
    {
        if (useUGUI)
        {
            // The return keeps the UI Toolkit path from also running.
            StartCoroutine(Start_UGUI());
            return;
        }
        Start_UIToolkit();
    }
    /// <summary>
    /// Opens section 0 directly and sets page info for index 0 itself. ConfigSection1 is called
    /// outside SetASection here, so the camera setting and the UpdatePageInfo call in SetASection
    /// do not run on this path.
    /// </summary>
    private void Start_UIToolkit()
    {
        InitAChapter();
        // Not awaited: the UpdatePageInfo call on the next line runs while the layout load may
        // still be pending.
        ConfigSection1(0);
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }
    private IEnumerator Start_UGUI()
    {
        // Defers the rest by one frame, so InitAChapter and the section choice run on the next
        // frame rather than during Start.
        yield return null;
        InitAChapter();
        // Goes through SetASection_ByIndex, so an out-of-range initial index opens nothing.
        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());
        // Stops every coroutine on this component, not only this one; this coroutine ends right
        // after in any case.
        StopAllCoroutines();
    }

    private void SetASection_ByIndex(int buttonIndex)
    {
        // Range rule: 0 ≤ index < sectionNames.Count. For example, with 14 names, both 14 and -1
        // return without changing anything, not even the camera.
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count)
        {
            return;
        }
        SetASection(sectionNames[buttonIndex]);
    }

    /// <summary>
    /// Removes the handler added in OnEnable, keeping one subscription per enabled period.
    /// </summary>
    private void OnDisable()
    {
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }

    /// <summary>
    /// Maps a section name to its position in sectionNames and runs the matching loader. IndexOf
    /// returns the first match, so duplicate names would always open the earlier section.
    /// </summary>
    protected override void SetASection(string buttonName)
    {
        // Every section change puts the main camera back into perspective mode before loading,
        // whatever state it was left in.
        Camera.main.orthographic = false;
        // An unknown name gives -1, which matches no case, yet UpdatePageInfo below still receives
        // -1.
        int buttonIndex = sectionNames.IndexOf(buttonName);

        // Case k calls ConfigSection(k+1). Each loader is started without await, so this method
        // returns before the new layout is in place.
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

        }
        // Runs right after the loader starts, not after it finishes.
        _pdfDynamicSetup?.UpdatePageInfo(buttonIndex);
    }
    /// <summary>
    /// The order holds in every loader: the await completes the layout swap, then
    /// SetSectionContents runs, then the Enable step queries root, so the queries see the new
    /// layout.
    /// </summary>
    private async Task ConfigSection14(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7CapillarityArea");
        // SetSectionContents receives the same zero-based index that chose this loader.
        SetSectionContents(buttonIndex);
        EnableSection14UI();
    }

    private void EnableSection14UI()
    {
        // Section 14 reads index 13, because contentSections is zero-based while method numbers
        // start at 1.
        capillarityController = contentSections[13].GetComponent<CapillarityController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button definitionButton = root.Q<Button>("definitionButton");
        Button modelButton = root.Q<Button>("modelButton");
        Button illustrationButton = root.Q<Button>("illustrationButton");

        // Each definition handler calls ShowHideDefinition and then writes the controller's text
        // into one label. That label is shared by every definition button in a section, and this
        // pattern repeats in all sections.
        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = capillarityController.definition;
        };

        modelButton.clicked += () =>
        {
            capillarityController.ShowModel();
        };

        illustrationButton.clicked += () =>
        {
            capillarityController.ShowIllustration();
        };
    }

    private async Task ConfigSection11(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7CoefficientOfViscosityArea");
        SetSectionContents(buttonIndex);
        EnableSection11UI();
    }

    private void EnableSection11UI()
    {
        coefficientOfViscosityController = contentSections[10].GetComponent<CoefficientOfViscosityController>();

        Button viscosityDefButton = root.Q<Button>("viscosityDefButton");
        Label definitionLabel = root.Q<Label>("definitionLabel");

        // The local is named vValue but the element is looked up as "dvValue"; only the query
        // string has to match the layout.
        Label vValue = root.Q<Label>("dvValue");
        Label cValue = root.Q<Label>("cValue");
        Label fValue = root.Q<Label>("fValue");

        Button resetButton = root.Q<Button>("resetButton");

        viscosityDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = coefficientOfViscosityController.coefficientOfViscosityDefinition;
        };

        // The controller reports a velocity, and the handler derives the other two displayed
        // values from it. Example: v = 6.4 shows 6.40; c = 6.4 / 3.2 = 2 shows 2.00; f = 2 ×
        // 0.00089 = 0.00178 shows 0.00178.
        coefficientOfViscosityController.OnShowVelocity += (float v) =>
        {
            vValue.text = string.Format("{0:F2}", v);
            float c = v / 3.2f;
            cValue.text = string.Format("{0:F2}", c);
            float f = c * 0.00089f;
            // G3 keeps three significant digits; F2 would print 0.00178 as 0.00.
            fValue.text = string.Format("{0:G3}", f);
        };

        resetButton.clicked += () =>
        {
            coefficientOfViscosityController.ResetDragObj();
        };
    }

    private async Task ConfigSection3(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7BondingArea");
        SetSectionContents(buttonIndex);
        EnableSection3UI();
    }

    private void EnableSection3UI()
    {
        // The bonding view has four modes, and only ionic and covalent expose the start and reset
        // buttons.
        bondingSectionController = contentSections[2].GetComponent<BondingSectionController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button ionicBondButton = root.Q<Button>("ionicBondButton");
        Button covalentBondButton = root.Q<Button>("covalentBondButton");
        Button metallicBondButton = root.Q<Button>("metallicBondButton");
        Button vanderWaalsBondButton = root.Q<Button>("vanderWaalsBondButton");

        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");

        ionicBondButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = bondingSectionController.ionicBondDefinition;
            bondingSectionController.ShowIonicBond();
            // Ionic and covalent make start and reset visible, because those are the only states
            // the handlers below act on.
            startButton.style.visibility = Visibility.Visible;
            resetButton.style.visibility = Visibility.Visible;
        };

        covalentBondButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = bondingSectionController.covalentBondDefinition;
            bondingSectionController.ShowCovalentBond();
            startButton.style.visibility = Visibility.Visible;
            resetButton.style.visibility = Visibility.Visible;
        };

        metallicBondButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = bondingSectionController.metallicBondDefinition;
            bondingSectionController.ShowMetallicBond();
            // Metallic and van der Waals hide start and reset, which fits the handlers below doing
            // nothing in those states.
            startButton.style.visibility = Visibility.Hidden;
            resetButton.style.visibility = Visibility.Hidden;
        };

        vanderWaalsBondButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = bondingSectionController.vanderWaalsBondDefinition;
            bondingSectionController.ShowVanderWaalsBond();
            startButton.style.visibility = Visibility.Hidden;
            resetButton.style.visibility = Visibility.Hidden;
        };

        // Reads currentState at click time, so it follows whichever bond the controller reports.
        // Any state other than IONIC_BOND or COVALENT_BOND makes the click do nothing.
        startButton.clicked += () =>
        {
            if (bondingSectionController.currentState == BondingSectionController.States.IONIC_BOND)
            {
                bondingSectionController.ionicBondController.StartSimulation();
            }
            else if (bondingSectionController.currentState == BondingSectionController.States.COVALENT_BOND)
            {
                bondingSectionController.covalentBondController.StartSimulation();
            }
        };

        resetButton.clicked += () =>
        {
            // Uses the same state dispatch as start, so reset reaches the same sub-controller that
            // was started.
            if (bondingSectionController.currentState == BondingSectionController.States.IONIC_BOND)
            {
                bondingSectionController.ionicBondController.ResetSimulation();
            }
            else if (bondingSectionController.currentState == BondingSectionController.States.COVALENT_BOND)
            {
                bondingSectionController.covalentBondController.ResetSimulation();
            }
        };
    }

    private async Task ConfigSection13(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7SurfaceTensionArea");
        SetSectionContents(buttonIndex);
        EnableSection13UI();
    }

    private void EnableSection13UI()
    {
        // The cohesive and adhesive buttons both set text and call a controller Show method.
        surfaceTensionContentsController = contentSections[12].GetComponent<SurfaceTensionContentsController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button cohesiveForceButton = root.Q<Button>("cohesiveForceButton");
        Button adhesiveForceButton = root.Q<Button>("adhesiveForceButton");
        Button surfaceEnergyButton = root.Q<Button>("surfaceEnergyButton");

        cohesiveForceButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = surfaceTensionContentsController.cohesiveForceDefinition;
            surfaceTensionContentsController.ShowCohesiveForceContents();
        };

        adhesiveForceButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = surfaceTensionContentsController.adhesiveForceDefinition;
            surfaceTensionContentsController.ShowAdhesiveForceContents();
        };

        // Surface energy only swaps the definition text and calls no controller method, unlike the
        // two force buttons.
        surfaceEnergyButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = surfaceTensionContentsController.surfaceEnergyDefinition;
        };
    }

    private async Task ConfigSection12(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7StokesLawArea");
        SetSectionContents(buttonIndex);
        EnableSection12UI();
    }

    private void EnableSection12UI()
    {
        stokesLawSectionController = contentSections[11].GetComponent<StokesLawSectionController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button stokesLawButton = root.Q<Button>("stokesLawButton");
        Button terminalVelocityButton = root.Q<Button>("terminalVelocityButton");

        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");

        stokesLawButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = stokesLawSectionController.stokesLaw;
        };

        terminalVelocityButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = stokesLawSectionController.terminalVelocity;
        };

        // Start and reset go straight to the controller with no state check, unlike section 3.
        startButton.clicked += () =>
        {
            stokesLawSectionController.StartSimulation();
        };

        resetButton.clicked += () =>
        {
            stokesLawSectionController.ResetSimulation();
        };
    }

    private async Task ConfigSection10(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7FrictionAndViscosityArea");
        SetSectionContents(buttonIndex);
        EnableSection10UI();
    }

    private void EnableSection10UI()
    {
        frictionAndViscosityController = contentSections[9].GetComponent<FrictionAndViscosityController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button frictionDefButton = root.Q<Button>("frictionDefButton");
        Button viscosityDefButton = root.Q<Button>("viscosityDefButton");
        Button resetButton = root.Q<Button>("resetButton");
        // This local is captured by the three lambdas below. It stays null until a definition
        // button is clicked, so reset does nothing before then.
        System.Action resetAction = null;

        frictionDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = frictionAndViscosityController.frictionDefinition;
            frictionAndViscosityController.ShowFrictionContents();
            // The click chooses the friction reset as the one run by the shared reset button.
            resetAction = () =>
            {
                frictionAndViscosityController.ResetFriction();
            };
        };

        viscosityDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = frictionAndViscosityController.viscosityDefinition;
            frictionAndViscosityController.ShowViscosityContents();
            // The click chooses the viscosity reset for the same button as the friction one.
            resetAction = () =>
            {
                frictionAndViscosityController.ResetViscosity();
            };
        };

        // Runs whichever reset the last definition click stored; for example, clicking friction
        // and then viscosity makes it call ResetViscosity.
        resetButton.clicked += () =>
        {
            resetAction?.Invoke();
        };
    }

    private async Task ConfigSection9(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7ViscosityArea");
        SetSectionContents(buttonIndex);
        EnableSection9UI();
    }

    private void EnableSection9UI()
    {
        viscosityController = contentSections[8].GetComponent<ViscosityController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button viscosityDefButton = root.Q<Button>("viscosityDefButton");
        Button resetButton = root.Q<Button>("resetButton");

        viscosityDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = viscosityController.viscosityDefinition;
        };

        resetButton.clicked += () =>
        {
            // A single reset for the viscosity drag objects, with no mode to choose from.
            viscosityController.ResetViscosityDragObjs();
        };
    }

    private async Task ConfigSection8(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7FlowOfFluidsArea");
        SetSectionContents(buttonIndex);
        EnableSection8UI();
    }

    private void EnableSection8UI()
    {
        flowOfFluidsController = contentSections[7].GetComponent<FlowOfFluidsController>();

        // Shows the slider value; F2 formats 1.5 as 1.50.
        Label reValue = root.Q<Label>("reValue");

        Slider xSlider = root.Q<Slider>("xSlider");
        // ChangeEvent fires only when the value changes, so the label and the flow move together
        // on every change.
        xSlider.RegisterCallback<ChangeEvent<float>>((ChangeEvent<float> evt) =>
        {
            float value = evt.newValue;
            reValue.text = value.ToString("F2");
            flowOfFluidsController.SetFlow(value);
        });

        // Initial sync: without it, the label and the flow stay unset until the slider is first
        // moved.
        reValue.text = xSlider.value.ToString("F2");
        flowOfFluidsController.SetFlow(xSlider.value);
    }

    private async Task ConfigSection7(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7PoissonsRatioContentsArea");
        SetSectionContents(buttonIndex);
        EnableSection7UI();

    }

    private void EnableSection7UI()
    {
        poissonsRationContentsController = contentSections[6].GetComponent<PoissonsRationContentsController>();

        Button weightIncrementButton = root.Q<Button>("weightIncrementButton");
        Button weightDecrementButton = root.Q<Button>("weightDecrementButton");

        // The query uses "definationLabel", as sections 4 to 6 do, while the other sections use
        // "definitionLabel"; the string must match the layout.
        Label definitinLabel = root.Q<Label>("definationLabel");
        Button poissonsRatioDefButton = root.Q<Button>("poissonsRatioDefButton");

        // Weight steps go straight to the controller, and any bounds on the weight are left to it.
        weightIncrementButton.clicked += () =>
        {
            poissonsRationContentsController.IncrementWeightBy1();
        };

        weightDecrementButton.clicked += () =>
        {
            poissonsRationContentsController.DecrementWeightBy1();
        };

        poissonsRatioDefButton.clicked += () =>
        {
            ShowHideDefinition(definitinLabel);
            definitinLabel.text = poissonsRationContentsController.poissonsRatioDefinition;
        };
    }

    private async Task ConfigSection6(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7HookesLawContentsArea");
        SetSectionContents(buttonIndex);
        EnableSection6UI();
    }

    private void EnableSection6UI()
    {
        // Section 6 wires weight stepping, three definitions and a graph toggle to one controller.
        hookesLawContentsController = contentSections[5].GetComponent<HookesLawContentsController>();

        Button weightIncrementButton = root.Q<Button>("weightIncrementButton");
        Button weightDecrementButton = root.Q<Button>("weightDecrementButton");

        Label definitinLabel = root.Q<Label>("definationLabel");
        Button hookesLawDefButton = root.Q<Button>("hookesLawDefButton");
        Button strainStressGraphButton = root.Q<Button>("strainStressGraphButton");
        Button youngsModulusButton = root.Q<Button>("youngsModulusButton");
        Button rigidityModulusDefButton = root.Q<Button>("rigidityModulusDefButton");

        weightIncrementButton.clicked += () =>
        {
            hookesLawContentsController.IncrementWeightBy1();
        };

        weightDecrementButton.clicked += () =>
        {
            hookesLawContentsController.DecrementWeightBy1();
        };

        // Hides the graph before showing the Hooke's law definition; the Young's modulus and
        // rigidity buttons leave the graph as it is.
        hookesLawDefButton.clicked += () =>
        {
            hookesLawContentsController.HideStrainVsStressGraph();
            ShowHideDefinition(definitinLabel);
            definitinLabel.text = hookesLawContentsController.hookesLawDefinition;
        };

        strainStressGraphButton.clicked += () =>
        {
            // Hides the label by setting its visibility directly rather than through
            // ShowHideDefinition, then shows the graph.
            definitinLabel.style.visibility = Visibility.Hidden;
            hookesLawContentsController.ShowStrainVsStressGraph();
        };

        youngsModulusButton.clicked += () =>
        {
            ShowHideDefinition(definitinLabel);
            definitinLabel.text = hookesLawContentsController.youngsModulusDefinition;
        };

        rigidityModulusDefButton.clicked += () =>
        {
            ShowHideDefinition(definitinLabel);
            definitinLabel.text = hookesLawContentsController.rigidityModulusDefinition;
        };
    }

    private async Task ConfigSection5(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7StrainAndStressArea");
        SetSectionContents(buttonIndex);
        EnableSection5UI();
    }

    private void EnableSection5UI()
    {
        strainAndStressController = contentSections[4].GetComponent<StrainAndStressController>();

        // This section also queries "definationLabel".
        Label definitionLabel = root.Q<Label>("definationLabel");

        Button strainDefButton = root.Q<Button>("strainDefButton");
        Button stressDefButton = root.Q<Button>("stressDefButton");
        Button resetButton = root.Q<Button>("resetButton");

        Label longitudinalValue = root.Q<Label>("longitudinalValue");
        Label volumetricValue = root.Q<Label>("volumetricValue");
        Label shearingLabel = root.Q<Label>("shearingLabel");
        Label shearingValue = root.Q<Label>("shearingValue");

        VisualElement strainsDefArea = root.Q<VisualElement>("strainsDefArea");
        // The local stressesDefArea is found under the name "stressDefArea".
        VisualElement stressesDefArea = root.Q<VisualElement>("stressDefArea");
        Button longitudinalStrainDefButton = root.Q<Button>("longitudinalStrainDefButton");
        Button volumeStrainDefButton = root.Q<Button>("volumeStrainDefButton");
        Button shearingStrainDefButton = root.Q<Button>("shearingStrainDefButton");
        Button longitudinalStressDefButton = root.Q<Button>("longitudinalStressDefButton");
        Button volumeStressDefButton = root.Q<Button>("volumeStressDefButton");
        Button shearingStressDefButton = root.Q<Button>("shearingStressDefButton");

        // Reset is made visible on every load of this section.
        resetButton.style.visibility = Visibility.Visible;

        // Strain and stress work as tabs: each shows its own sub-definition area with display Flex
        // and sets the other to None, which also removes that area from the layout.
        strainDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = strainAndStressController.strainDefinition;
            strainsDefArea.style.display = DisplayStyle.Flex;
            stressesDefArea.style.display = DisplayStyle.None;
        };

        stressDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = strainAndStressController.stressDefinition;
            strainsDefArea.style.display = DisplayStyle.None;
            stressesDefArea.style.display = DisplayStyle.Flex;
        };

        longitudinalStrainDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = strainAndStressController.longitudinalStrainDefinition;
        };

        volumeStrainDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = strainAndStressController.volumetricStrainDefinition;
        };

        shearingStrainDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = strainAndStressController.shearingStrainDefinition;
        };

        longitudinalStressDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = strainAndStressController.longitudinalStressDefinition;
        };

        volumeStressDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = strainAndStressController.volumetricStressDefinition;
        };

        shearingStressDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = strainAndStressController.shearingStressDefinition;
        };

        // The sub-controllers push values through events, and each handler formats to two
        // decimals; for example, strain 0.126 shows l/L=0.13.
        strainAndStressController.longitudinalStrainController.OnLongitudinalStrainChange += (float strain) =>
        {
            longitudinalValue.text = string.Format("l/L={0:F2}", strain);
        };

        strainAndStressController.volumetricStrainController.OnVolumetricStrainChange += (float strain) =>
        {
            volumetricValue.text = string.Format("v/V={0:F2}", strain);
        };

        strainAndStressController.shearingStrainController.OnShearAngleChange += (float t) =>
        {
            shearingValue.text = string.Format("θ={0:F2}", t);
        };

        // Writes to shearingLabel, not shearingValue, so the angle and the X value land in
        // separate labels, each with two decimals; for example, x = 0.5 ends in =0.50.
        strainAndStressController.shearingStrainController.OnShearXChange += (float x) =>
        {
            shearingLabel.text = string.Format("আকার বিকৃতি={0:F2}", x);
        };

        resetButton.clicked += () =>
        {
            strainAndStressController.ResetObjs();
        };

    }

    private async Task ConfigSection4(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7ElasticityArea");
        SetSectionContents(buttonIndex);
        EnableSection4UI();
    }

    private void EnableSection4UI()
    {
        elasticitySectionController = contentSections[3].GetComponent<ElasticitySectionController>();

        Label definitionLabel = root.Q<Label>("definationLabel");

        Label sectionTitle = root.Q<Label>("sectionTitle");
        Button fullyElasticDefButton = root.Q<Button>("fullyElasticDefButton");
        Button elasticLimitDefButton = root.Q<Button>("elasticLimitDefButton");
        Button resetButton = root.Q<Button>("resetButton");

        // A Label has no clicked event, so the title uses a ClickEvent callback to show the
        // overall elasticity definition.
        sectionTitle.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = elasticitySectionController.elasticityDefinition;
        });

        fullyElasticDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = elasticitySectionController.fullyElasticDefinition;
        };

        elasticLimitDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = elasticitySectionController.elasticLimitDefinition;
        };

        resetButton.clicked += () =>
        {
            // The section's single reset goes to the controller, independent of which definition
            // is shown.
            elasticitySectionController.ResetElasticity();
        };
    }

    private async Task ConfigSection1(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7IntermolecularForcesArea");
        SetSectionContents(buttonIndex);
        EnableSection1UI();
    }

    private void EnableSection1UI()
    {
        intermolecularForcesController = contentSections[0].GetComponent<IntermolecularForcesController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("definitionButton");
        Slider xSlider = root.Q<Slider>("xSlider");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = intermolecularForcesController.definition;
        };

        // The int cast truncates toward zero, so 3.7 gives 3 and -0.5 gives 0. Unlike section 8,
        // no initial UpdateForce is sent, so the controller gets a value only after the slider
        // first changes.
        xSlider.RegisterCallback<ChangeEvent<float>>((ChangeEvent<float> evt) =>
        {
            float value = evt.newValue;
            intermolecularForcesController.UpdateForce((int)value);
        });
    }

    /// <summary>
    /// Section 2 loads and marks its contents but wires no UI and fetches no controller.
    /// </summary>
    private async Task ConfigSection2(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch7StateOfMattersContentsArea");
        SetSectionContents(buttonIndex);
    }
}
