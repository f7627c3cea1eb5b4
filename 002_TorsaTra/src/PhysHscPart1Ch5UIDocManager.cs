/*
 * Drives the UI for a chapter of physics sections on work and energy. It listens for section
 * changes from the chapter manager, loads the matching UI asset from the Ch5/ folder, and wires
 * that asset's buttons, sliders and fields to the scene controller for the section. Start picks
 * one of two paths: a UI Toolkit path that opens section 1 directly, or a UGUI path that waits a
 * frame and opens the chapter manager's initial section. SetASection turns a section name into an
 * index and calls one ConfigSectionN method, most of which set the camera projection, await the UI
 * asset, show the content object and then bind controls. Section N reads its controller from
 * contentSections[N - 1], so the order of sectionNames and contentSections must match the case
 * numbers.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

public class PhysHscPart1Ch5UIDocManager : ChapterUIDocManagerParent
{
    /// <summary>
    /// Folder prefix joined to every asset name passed to ReplaceContentsAsync, e.g. "Ch5/" +
    /// "PhysPart1Ch5Power" gives "Ch5/PhysPart1Ch5Power".
    /// </summary>
    private static string FILE_PATH = "Ch5/";
    /// <summary>
    /// Controllers cached by the EnableSectionNUI methods from contentSections. The button and
    /// slider lambdas read these fields when they fire, not when they are registered.
    /// </summary>
    private WorkController workController;
    private WorkByElasticForceController elasticForceController;
    private GravitationalForceAndWork gravitationalForceAndWork;
    private EnergyController energyController;
    private WorkEnergyTheorem workEnergyTheorem;
    private PotentialEnergySectionController potentialEnergySectionController;
    private ConservativeNonconservativeForceController conservativeNonconservativeForceController;
    private ConservationLawOfEnergy conservationLawOfEnergy;
    private PowerSectionController powerSectionController;
    private EfficiencyController efficiencyController;

    /// <summary>
    /// Chooses the startup path in Start: true runs the UGUI coroutine, and false opens section 1
    /// through UI Toolkit at once.
    /// </summary>
    [SerializeField]
    private bool useUGUI = true;

    /// <summary>
    /// Remembers which projection section 3 last used, so re-entering that section restores it. The
    /// 'by' button sets it true and the 'against' button sets it false; it is false before either
    /// is clicked, which gives an orthographic camera on first entry.
    /// </summary>
    private bool isCameraPerspectve;

    /// <summary>
    /// Source of section-change events and of the initial section index. Awake fills it from the
    /// same GameObject when it is not assigned in the Inspector.
    /// </summary>
    [SerializeField] private PhysSSCHSCChapterManager PhysSSCHSCChapterManager;

    private void Awake()
    {
        // This runs in Awake, and Unity calls Awake before OnEnable on the same component, so the
        // reference is resolved before OnEnable subscribes to onSectionChanged.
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
    /// Handler for the chapter manager's event; it passes the index through the range check in
    /// SetASection_ByIndex.
    /// </summary>
    private void OnSectionChanged(int sectionIndex)
    {
        SetASection_ByIndex(sectionIndex);
    }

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
    /// Opens section 1 directly instead of asking the chapter manager for an initial index, then
    /// reports page 0 to the PDF setup if one is present.
    /// </summary>
    void Start_UIToolkit()
    {
        InitAChapter();
        ConfigSection1(0);
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    System.Collections.IEnumerator Start_UGUI()
    {
        // Defers chapter initialisation and the section lookup by one frame.
        yield return null;
        InitAChapter();
        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());

        // Stops every coroutine on this component, not only this one, once the initial section has
        // been set.
        StopAllCoroutines();
    }

    void SetASection_ByIndex(int buttonIndex)
    {
        // Out-of-range indices are ignored. With 11 names, for example, an index of 11 or -1
        // returns without changing the section.
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count)
        {
            return;
        }
        SetASection(sectionNames[buttonIndex]);
    }

    void OnDisable()
    {
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }


    /// <summary>
    /// Converts the name back to an index and dispatches on it. A name that is not in sectionNames
    /// gives -1, which matches no case, but -1 is still passed to UpdatePageInfo.
    /// </summary>
    protected override void SetASection(string buttonName)
    {
        int buttonIndex = sectionNames.IndexOf(buttonName);

        // The ConfigSectionN tasks are started without being awaited. Each runs up to its first
        // pending await and then control returns here, so the page info may be updated while the
        // UI asset is still loading.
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
        }

        _pdfDynamicSetup?.UpdatePageInfo(buttonIndex);
    }

    /// <summary>
    /// Last section: it loads the notes asset and shows its content object, and binds no controls.
    /// </summary>
    private async Task ConfigSection11(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch5Note");
        SetSectionContents(buttonIndex);
    }

    /// <summary>
    /// Same order as the other async sections: camera first, then await the UI asset, then show the
    /// content object. Binding runs only after ReplaceContentsAsync has completed.
    /// </summary>
    private async Task ConfigSection8(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch5ConservationLawOfEnergy");
        SetSectionContents(buttonIndex);
        EnableSection8UI();
    }

    /// <summary>
    /// Binds section 8. Three demo buttons switch between projectile, spring and pendulum views.
    /// Only the spring view shows the start and reset buttons and the three sliders, all of which
    /// drive singleHorizontalSpring.
    /// </summary>
    private void EnableSection8UI()
    {
        conservationLawOfEnergy = contentSections[7].GetComponent<ConservationLawOfEnergy>();
        var definitionButton = root.Q<Button>("definitionButton");
        var projectButton = root.Q<Button>("projectedObjectButton");
        var harmoniButton = root.Q<Button>("harmoniObjectButton");
        var pendulumButton = root.Q<Button>("pendulumButton");
        var definitionLabel = root.Q<Label>("definitionLabel");
        var startButton = root.Q<Button>("startButton");
        var resetButton = root.Q<Button>("resetButton");
        var amplitudeSlider = root.Q<Slider>("tSlider");
        var springConstantSlider = root.Q<Slider>("gSlider");
        var massSlider = root.Q<Slider>("ySlider");

        // Local helper that shows or hides the five spring-only controls together.
        void UpdateVisibility(Visibility visibility)
        {
            startButton.style.visibility = visibility;
            resetButton.style.visibility = visibility;
            amplitudeSlider.style.visibility = visibility;
            springConstantSlider.style.visibility = visibility;
            massSlider.style.visibility = visibility;
        }

        // The spring controls start hidden because no demo has been chosen yet.
        UpdateVisibility(Visibility.Hidden);
        definitionButton.clicked += () =>
        {
            // The text is assigned after ShowHideDefinition, so the label holds the statement
            // whichever way the toggle went.
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = conservationLawOfEnergy.statement;
        };

        projectButton.clicked += () =>
        {
            SetMainCameraToPerspective();
            conservationLawOfEnergy.ShowProjectedObject();
            UpdateVisibility(Visibility.Hidden);
        };

        // Only the spring demo makes the controls visible. Both the spring and pendulum demos use
        // the orthographic camera, while the projectile demo uses perspective.
        harmoniButton.clicked += () =>
        {
            SetMainCameraToOrthographic();
            conservationLawOfEnergy.ShowSimpleHarmoni();
            UpdateVisibility(Visibility.Visible);
        };

        pendulumButton.clicked += () =>
        {
            SetMainCameraToOrthographic();
            conservationLawOfEnergy.ShowSimplePendulum();
            UpdateVisibility(Visibility.Hidden);
        };

        // Each slider value goes straight to the spring: tSlider sets the amplitude, gSlider the
        // spring constant and ySlider the box mass.
        amplitudeSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            conservationLawOfEnergy.singleHorizontalSpring.UpdateAmplitude(evt.newValue);
        });

        springConstantSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            conservationLawOfEnergy.singleHorizontalSpring.UpdateSpringConstant(evt.newValue);
        });

        massSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            conservationLawOfEnergy.singleHorizontalSpring.UpdateBoxMass(evt.newValue);

        });

        startButton.clicked += () =>
        {
            conservationLawOfEnergy.singleHorizontalSpring.StartSimulation();
        };

        resetButton.clicked += () =>
        {
            // Setting a value raises a ChangeEvent when it differs from the current one, so the
            // callbacks above push 3, 20 and 1 into the spring before ResetSimulation runs. A
            // slider already at its default sends no event.
            amplitudeSlider.value = 3f;
            springConstantSlider.value = 20f;
            massSlider.value = 1f;
            conservationLawOfEnergy.singleHorizontalSpring.ResetSimulation();
        };
    }

    private async Task ConfigSection7(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch5ConservativeNonconservativeForce");
        SetSectionContents(buttonIndex);
        EnableSection7UI();
    }

    /// <summary>
    /// Binds section 7. Each button shows its own definition text and switches the controller to
    /// that force type.
    /// </summary>
    private void EnableSection7UI()
    {
        conservativeNonconservativeForceController = contentSections[6].GetComponent<ConservativeNonconservativeForceController>();
        var conservativeForceButton = root.Q<Button>("conservativeButton");
        var nonconservativeForceButton = root.Q<Button>("nonconservativeButton");
        var definitionLabel = root.Q<Label>("definitionLabel");

        conservativeForceButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = conservativeNonconservativeForceController.conservativeForceDefinition;
            conservativeNonconservativeForceController.SetConservativeForce();
        };

        nonconservativeForceButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = conservativeNonconservativeForceController.nonconservativeForceDefinition;
            conservativeNonconservativeForceController.SetNonconservativeForce();
        };
    }

    private async Task ConfigSection6(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch5PotentialEnergy");
        SetSectionContents(buttonIndex);
        EnableSection6UI();
    }

    /// <summary>
    /// Binds section 6. The gravitational view shows the start button, which starts
    /// gravitationalPotentialEnergy; the spring view hides it.
    /// </summary>
    private void EnableSection6UI()
    {
        potentialEnergySectionController = contentSections[5].GetComponent<PotentialEnergySectionController>();
        var gravitationalPotentialEnergyButton = root.Q<Button>("gButton");
        var potentialEnergyOfSpringButton = root.Q<Button>("pButton");
        var startButton = root.Q<Button>("startButton");

        var definitionLabel = root.Q<Label>("definitionLabel");

        gravitationalPotentialEnergyButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = potentialEnergySectionController.gravitationalPotentialEnergyDefinition;
            startButton.style.visibility = Visibility.Visible;
            potentialEnergySectionController.ShowGravitationalPotentialEnergy();
        };

        potentialEnergyOfSpringButton.clicked += () =>
        {

            ShowHideDefinition(definitionLabel);
            definitionLabel.text = potentialEnergySectionController.potentialEnergyOfSpringDefinition;

            startButton.style.visibility = Visibility.Hidden;
            potentialEnergySectionController.ShowPotentialEnergyOfASpring();
        };

        startButton.clicked += () =>
        {
            potentialEnergySectionController.gravitationalPotentialEnergy.StartSimulation();
        };
    }

    private async Task ConfigSection5(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch5WorkEnergyTheorem");
        SetSectionContents(buttonIndex);
        EnableSection5UI();
    }

    /// <summary>
    /// Binds section 5. The definition button only toggles the label and leaves its text as loaded.
    /// Reset sets a public flag on WorkEnergyTheorem rather than calling a method.
    /// </summary>
    private void EnableSection5UI()
    {
        workEnergyTheorem = contentSections[4].GetComponent<WorkEnergyTheorem>();
        var definitionButton = root.Q<Button>("definitionButton");
        var resetButton = root.Q<Button>("resetButton");

        var definitionLabel = root.Q<Label>("definitionLabel");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
        };

        resetButton.clicked += () =>
        {
            workEnergyTheorem.reset = true;
        };
    }

    private async Task ConfigSection4(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch5Energy");
        SetSectionContents(buttonIndex);
        EnableSection4UI();

    }

    /// <summary>
    /// Binds section 4, where the same three sliders serve two demos. Each callback truncates to
    /// int and routes by currentState: tSlider at 4.8 sets carMass to 4 in kinetic mode or boxMass
    /// to 4 in potential mode, and does nothing in any other state.
    /// </summary>
    private void EnableSection4UI()
    {
        energyController = contentSections[3].GetComponent<EnergyController>();
        var definitionaLabel = root.Q<Label>("definitionLabel");
        var definitionButton = root.Q<Button>("definitionButton");
        var kineticEnergyButton = root.Q<Button>("kineticEnergyButton");
        var potentialEnergyButton = root.Q<Button>("potentialEnergyButton");
        var graphButton = root.Q<Button>("graphButton");
        var startButton = root.Q<Button>("startButton");
        var resetButton = root.Q<Button>("resetButton");

        var mSlider = root.Q<Slider>("tSlider");
        var fSlider = root.Q<Slider>("vSlider");
        var vSlider = root.Q<Slider>("ySlider");
        var vLabel = root.Q<Label>("vLabel");


        // The graph toggle stays hidden until the kinetic demo is chosen, and the definition and
        // potential buttons hide it again.
        graphButton.style.display = DisplayStyle.None;

        // Slider events²
        mSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            int newValue = (int)evt.newValue;
            if (energyController.currentState == EnergyController.State.KINETIC_ENERGY)
            {
                energyController.kineticEnergyController.carMass = newValue;
            }
            else if (energyController.currentState == EnergyController.State.POTENTIAL_ENERGY)
            {
                energyController.potentialEnergyController.boxMass = newValue;
            }
        });

        // Slider events³
        fSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {


            int newValue = (int)evt.newValue;
            if (energyController.currentState == EnergyController.State.KINETIC_ENERGY)
            {
                energyController.kineticEnergyController.boxFriction = newValue;

            }
            else if (energyController.currentState == EnergyController.State.POTENTIAL_ENERGY)
            {
                energyController.potentialEnergyController.springConstant = newValue;

            }
        });
        
        // Slider events⁴
        vSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            int newValue = (int)evt.newValue;

            if (energyController.currentState == EnergyController.State.KINETIC_ENERGY)
            {
                energyController.kineticEnergyController.carVelocity = newValue;
                // Only kinetic mode writes vLabel. In potential mode ySlider is floor friction and
                // the label is hidden.
                vLabel.text = $"v = {newValue}";
            }
            else if (energyController.currentState == EnergyController.State.POTENTIAL_ENERGY)
            {
                energyController.potentialEnergyController.floorFriction = newValue;
            }
        });

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionaLabel);
            definitionaLabel.text = energyController.energyDefinition;


            graphButton.style.display = DisplayStyle.None;

        };

        // Reconfigures the shared sliders for kinetic energy. vSlider (labelled "k") becomes a
        // 1..10 range feeding boxFriction, and ySlider becomes a 1..10 velocity range; both are
        // set to 1.
        kineticEnergyButton.clicked += () =>
        {
            vLabel.style.visibility = Visibility.Visible;
            fSlider.label = "k";
            fSlider.lowValue = 1;
            fSlider.highValue = 10;
            fSlider.value = 1;

            vSlider.label = "v";
            vSlider.lowValue = 1;
            vSlider.highValue = 10;
            vSlider.value = 1;

            startButton.style.visibility = Visibility.Visible;
            resetButton.style.visibility = Visibility.Visible;

            SetMainCameraToPerspective();
            ShowHideDefinition(definitionaLabel);
            definitionaLabel.text = energyController.kineticEnergyDefinition;
            energyController.ShowKineticEnergy();
            // These writes come after ShowKineticEnergy. The value changes above fired their
            // callbacks under whatever currentState held before this click, so these writes are
            // what give the kinetic controller the current slider values.
            energyController.kineticEnergyController.carMass = (int)mSlider.value;
            energyController.kineticEnergyController.boxFriction = (int)fSlider.value;
            energyController.kineticEnergyController.carVelocity = (int)vSlider.value;
            graphButton.style.display = DisplayStyle.Flex;

        };

        // Potential mode widens vSlider to 1..100 for the spring constant and reuses ySlider,
        // labelled "f", as floor friction over 0..10. It hides start, leaving only reset, and
        // switches to an orthographic camera.
        potentialEnergyButton.clicked += () =>
        {
            vLabel.style.visibility = Visibility.Hidden;
            fSlider.label = "k";
            fSlider.lowValue = 1;
            fSlider.highValue = 100;
            fSlider.value = 1;

            vSlider.label = "f";
            vSlider.lowValue = 0;
            vSlider.highValue = 10;
            vSlider.value = 1;

            startButton.style.visibility = Visibility.Hidden;
            resetButton.style.visibility = Visibility.Visible;

            SetMainCameraToOrthographic();
            ShowHideDefinition(definitionaLabel);
            definitionaLabel.text = energyController.potentialEnergyDefinition;
            energyController.ShowPotentialEnergy();


            // As in kinetic mode, these writes after ShowPotentialEnergy set the potential
            // controller from the sliders, whatever the earlier callbacks wrote.
            energyController.potentialEnergyController.boxMass = (int)mSlider.value;
            energyController.potentialEnergyController.springConstant = (int)fSlider.value;
            energyController.potentialEnergyController.floorFriction = (int)vSlider.value;
            graphButton.style.display = DisplayStyle.None;
        };

        graphButton.clicked += () =>
        {
            // Flips the kinetic controller's graph flag. The button is displayed only after the
            // kinetic demo is chosen.
            energyController.kineticEnergyController.showGraph = !energyController.kineticEnergyController.showGraph;
        };

        startButton.clicked += () =>
        {

            // Start and reset set flags on the controller for the active mode instead of calling
            // it. Any other state ignores the click.
            if (energyController.currentState == EnergyController.State.KINETIC_ENERGY)
            {
                energyController.kineticEnergyController.start = true;

            }
            else if (energyController.currentState == EnergyController.State.POTENTIAL_ENERGY)
            {
                energyController.potentialEnergyController.start = true;

            }
        };

        resetButton.clicked += () =>
        {
            if (energyController.currentState == EnergyController.State.KINETIC_ENERGY)
            {
                energyController.kineticEnergyController.reset = true;

            }
            else if (energyController.currentState == EnergyController.State.POTENTIAL_ENERGY)
            {
                energyController.potentialEnergyController.reset = true;

            }
        };

        // Seeds the sliders from the kinetic controller. Each value that differs raises a slider
        // callback, which routes by whatever currentState holds at this point.
        mSlider.value = energyController.kineticEnergyController.carMass;
        fSlider.value = energyController.kineticEnergyController.boxFriction;
        vSlider.value = energyController.kineticEnergyController.carVelocity;


    }



    /// <summary>
    /// Restores the projection that section 3 last used, from isCameraPerspectve, before loading
    /// its asset.
    /// </summary>
    private async Task ConfigSection3(int buttonIndex)
    {
        if (isCameraPerspectve)
        {
            SetMainCameraToPerspective();
        }
        else
        {
            SetMainCameraToOrthographic();
        }

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch5GravitationalForceAndWork");
        SetSectionContents(buttonIndex);
        EnableSection3UI();
    }

    /// <summary>
    /// Binds section 3. 'Against' and 'by' choose the top-level view, and four topic buttons pick a
    /// subsection of the 'by' view. Start and reset act only in the FALL_DOWN and INCLINED states.
    /// </summary>
    private void EnableSection3UI()
    {
        gravitationalForceAndWork = contentSections[2].GetComponent<GravitationalForceAndWork>();
        var againstButton = root.Q<Button>("againstButton");
        var byButton = root.Q<Button>("byButton");
        var fallingDownButton = root.Q<Button>("fallingDownButton");
        var liftUpButton = root.Q<Button>("liftUpButton");
        var inclinedButton = root.Q<Button>("inclinedButton");
        var gravityButton = root.Q<Button>("gravityButton");
        var startButton = root.Q<Button>("startButton");
        var resetButton = root.Q<Button>("resetButton");

        startButton.style.visibility = Visibility.Hidden;
        resetButton.style.visibility = Visibility.Hidden;

        var workbyGravForceArea = root.Q<VisualElement>("workByGravForceArea");
        // The topic area starts collapsed; only the 'by' button displays it, and 'against'
        // collapses it again.
        workbyGravForceArea.style.display = DisplayStyle.None;

        againstButton.clicked += () =>
        {
            SetMainCameraToOrthographic();
            isCameraPerspectve = false;
            workbyGravForceArea.style.display = DisplayStyle.None;
            gravitationalForceAndWork.ShowWorkDoneAgainstGravitationalForce();
            startButton.style.visibility = Visibility.Hidden;
            resetButton.style.visibility = Visibility.Hidden;
        };

        byButton.clicked += () =>
        {
            startButton.style.visibility = Visibility.Visible;
            // Keeps reset visible only if it already was; any other value becomes Hidden.
            resetButton.style.visibility = (resetButton.style.visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Hidden;
            SetMainCameraToPerspective();
            workbyGravForceArea.style.display = DisplayStyle.Flex;
            gravitationalForceAndWork.ShowWorkDoneByGravitationalForce();
            isCameraPerspectve = true;
        };

        // Falling-down only reveals start, and reset keeps whatever visibility it had.
        fallingDownButton.clicked += () =>
        {
            startButton.style.visibility = Visibility.Visible;
            gravitationalForceAndWork.workDoneByGravitationalForceSubsection.ShowTopic1();
        };

        liftUpButton.clicked += () =>
        {
            startButton.style.visibility = Visibility.Hidden;
            resetButton.style.visibility = Visibility.Hidden;
            gravitationalForceAndWork.workDoneByGravitationalForceSubsection.ShowTopic2();

        };

        inclinedButton.clicked += () =>
        {
            startButton.style.visibility = Visibility.Visible;
            resetButton.style.visibility = Visibility.Visible;
            gravitationalForceAndWork.workDoneByGravitationalForceSubsection.ShowTopic3();

        };

        gravityButton.clicked += () =>
        {
            startButton.style.visibility = Visibility.Hidden;
            resetButton.style.visibility = Visibility.Hidden;

            gravitationalForceAndWork.workDoneByGravitationalForceSubsection.ShowTopic4();
        };

        startButton.clicked += () =>
        {
            // The falling object is started by a method call, while the inclined plane is started
            // through a flag. Other states ignore the button.
            if (gravitationalForceAndWork.workDoneByGravitationalForceSubsection.currentState == WorkDoneByGravitationalForceSubsection.State.FALL_DOWN)
            {
                gravitationalForceAndWork.workDoneByGravitationalForceSubsection.fallingObjectController.StartSimulation();
            }
            else if (gravitationalForceAndWork.workDoneByGravitationalForceSubsection.currentState == WorkDoneByGravitationalForceSubsection.State.INCLINED)
            {
                gravitationalForceAndWork.workDoneByGravitationalForceSubsection.inclinedPlaneSlideDownController.start = true;
            }
        };

        resetButton.clicked += () =>
        {
            if (gravitationalForceAndWork.workDoneByGravitationalForceSubsection.currentState == WorkDoneByGravitationalForceSubsection.State.FALL_DOWN)
            {
                gravitationalForceAndWork.workDoneByGravitationalForceSubsection.fallingObjectController.ResetSimulation();
            }
            else if (gravitationalForceAndWork.workDoneByGravitationalForceSubsection.currentState == WorkDoneByGravitationalForceSubsection.State.INCLINED)
            {
                gravitationalForceAndWork.workDoneByGravitationalForceSubsection.inclinedPlaneSlideDownController.reset = true;
            }
        };
    }

    private async Task ConfigSection2(int buttonIndex)
    {
        SetMainCameraToOrthographic();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch5ElasticForce");
        SetSectionContents(buttonIndex);
        EnableSection2UI();
    }

    /// <summary>
    /// Binds section 2's single definition toggle to the elastic-force controller's text.
    /// </summary>
    private void EnableSection2UI()
    {
        elasticForceController = contentSections[1].GetComponent<WorkByElasticForceController>();
        var definitionButton = root.Q<Button>("definitionButton");

        var definitionLabel = root.Q<Label>("definitionLabel");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = elasticForceController.definition;
        };
    }

    private async Task ConfigSection9(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch5Power");
        SetSectionContents(buttonIndex);
        EnableSection9UI();
    }

    /// <summary>
    /// Binds section 9. The relation button shows pvtRelationDefinition and calls
    /// TogglePFVRelation, and reset calls the controller's ResetSimulation.
    /// </summary>
    private void EnableSection9UI()
    {
        powerSectionController = contentSections[8].GetComponent<PowerSectionController>();
        var definitionLabel = root.Q<Label>("definitionLabel");
        var definitionButton = root.Q<Button>("definitionButton");
        var pfvRelationButton = root.Q<Button>("pfvRelationButton");
        var resetButton = root.Q<Button>("resetButton");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = powerSectionController.definition;
        };

        pfvRelationButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = powerSectionController.pvtRelationDefinition;
            powerSectionController.TogglePFVRelation();
        };

        resetButton.clicked += () =>
        {
            powerSectionController.ResetSimulation();
        };
    }

    private async Task ConfigSection10(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch5Efficiency");
        SetSectionContents(buttonIndex);
        EnableSection10UI();
    }

    /// <summary>
    /// Binds section 10's two editable fields. On either change the controller field is updated
    /// first, then the efficiency is recomputed and shown with two decimals and a percent sign; a
    /// result of 75 shows as "75.00%". The definition button only toggles the label.
    /// </summary>
    private void EnableSection10UI()
    {
        efficiencyController = contentSections[9].GetComponent<EfficiencyController>();
        var usefulPowerOutputField = root.Q<FloatField>("usefulPowerOutputField");
        var totalPowerInputField = root.Q<FloatField>("totalPowerInputField");
        var efficiencyResultLabel = root.Q<Label>("efficiencyResult");
        var definitionLabel = root.Q<Label>("definitionLabel");
        var definitionButton = root.Q<Button>("definitionButton");

        // Enable editing of the FloatField
        usefulPowerOutputField.isReadOnly = false;
        totalPowerInputField.isReadOnly = false;

        // Event handler for changing useful power output
        usefulPowerOutputField.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            efficiencyController.usefulPowerOutput = evt.newValue;
            efficiencyResultLabel.text = $"{efficiencyController.GetEfficiency():F2}%";
        });

        // Event handler for changing total power input
        totalPowerInputField.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            efficiencyController.totalPowerInput = evt.newValue;
            efficiencyResultLabel.text = $"{efficiencyController.GetEfficiency():F2}%";
        });

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
        };

        // Initial calculation
        efficiencyResultLabel.text = $"{efficiencyController.GetEfficiency():F2}%";
    }

    /// <summary>
    /// Section 1 takes a different order. The content object is shown before the asset loads, and
    /// the UI load happens inside EnableSection1UI_WorkByConstantForce, which is started without
    /// being awaited.
    /// </summary>
    private void ConfigSection1(int buttonIndex)
    {
        SetMainCameraToPerspective();
        SetSectionContents(buttonIndex);
        EnableSection1UI_WorkByConstantForce();
        // Runs once that method returns at its first pending await. Its lambdas read
        // workController only when they fire.
        workController = contentSections[buttonIndex].GetComponent<WorkController>();
    }

    /// <summary>
    /// Binds the work section. Definition buttons show texts, a constant-force mode shows angle and
    /// force sliders with start and reset, and a variable-force mode hides them all. The
    /// constant-force controller reports distance and work back through two events.
    /// </summary>
    private async Task EnableSection1UI_WorkByConstantForce()
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch5Work");
        var workDefButton = root.Q<Button>("workDefButton");
        var constantForceButton = root.Q<Button>("constantForceButton");
        var variableForceButton = root.Q<Button>("variableForceButton");

        var definitionLabel = root.Q<Label>("definitionLabel");
        var forceLabel = root.Q<Label>("vLabel");
        var formulaLabel = root.Q<Label>("angleLabel");
        var sLabel = root.Q<Label>("xLabel");
        var angleLabel = root.Q<Label>("yLabel");
        var workLabel = root.Q<Label>("tLabel");

        var startButton = root.Q<Button>("startButton");
        var resetButton = root.Q<Button>("resetButton");
        
        var angleSlider = root.Q<Slider>("tSlider");
        var forceSlider = root.Q<Slider>("vSlider");

        // Both sliders stay hidden until the constant-force mode is chosen.
        angleSlider.style.visibility = Visibility.Hidden;
        forceSlider.style.visibility = Visibility.Hidden;

        workDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = workController.workDefinition;
        };

        constantForceButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = workController.workByConstantForceDefinition;
            formulaLabel.style.visibility = Visibility.Visible;
            forceLabel.style.visibility = Visibility.Visible;
            sLabel.style.visibility = Visibility.Visible;
            angleLabel.style.visibility = Visibility.Visible;
            workLabel.style.visibility = Visibility.Visible;
            angleSlider.style.visibility = Visibility.Visible;
            forceSlider.style.visibility = Visibility.Visible;
            startButton.style.visibility = Visibility.Visible;
            resetButton.style.visibility = Visibility.Visible;

            workController.ShowWorkByConstantForce();
        };

        variableForceButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = workController.workByVariableForceDefinition;
            formulaLabel.style.visibility = Visibility.Hidden;
            forceLabel.style.visibility = Visibility.Hidden;
            sLabel.style.visibility = Visibility.Hidden;
            angleLabel.style.visibility = Visibility.Hidden;
            workLabel.style.visibility = Visibility.Hidden;
            angleSlider.style.visibility = Visibility.Hidden;
            forceSlider.style.visibility = Visibility.Hidden;
            startButton.style.visibility = Visibility.Hidden;
            resetButton.style.visibility = Visibility.Hidden;

            workController.ShowWorkByVariableForce();
        };

        angleSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float newValue = evt.newValue;
            angleLabel.text = $"θ = {newValue:F2}";
            workController.workByConstantForceController.SetAngle(newValue);
        });

        forceSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float newValue = evt.newValue;
            workController.workByConstantForceController.SetForce(newValue);
            forceLabel.text = $"F = {newValue:F2}";
        });

        // Subscribing to the controller's events lets the S and W labels follow the simulation,
        // with two decimals; a distance of 3.456 shows as "S = 3.46".
        workController.workByConstantForceController.OnDistanceUpdate += (d) =>
        {
            sLabel.text = $"S = {d:F2}";
        };

        workController.workByConstantForceController.OnWorkUpdate += (w) =>
        {
            workLabel.text = $"W = {w:F2}";
        };
        

        // One button toggles by its caption. "Start" starts the simulation and becomes "Stop",
        // "Stop" stops it and becomes "Start", and any other caption calls nothing and becomes
        // "Start".
        startButton.clicked += () =>
        {
            if (startButton.text == "Start")
            {
                workController.workByConstantForceController.StartSimulation();
            }
            else if (startButton.text == "Stop")
            {
                workController.workByConstantForceController.StopSimulation();
            }
            startButton.text = startButton.text == "Start" ? "Stop" : "Start";
        };

        resetButton.clicked += () =>
        {
            workController.workByConstantForceController.ResetSimulation();
        };

        // Seeds both sliders from the controller. A value that differs raises the callbacks above,
        // which also write the F and θ labels.
        forceSlider.value = workController.workByConstantForceController.forceMagnitude;
        angleSlider.value = workController.workByConstantForceController.angle;
    }

    private async Task EnableSection1UI_WorkByVariableForce()
    {
    }
}
