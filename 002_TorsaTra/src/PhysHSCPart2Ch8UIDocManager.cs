/*
 * Drives one chapter of interactive physics content. The chapter manager raises section-change
 * events with an index, which is checked against sectionNames and dispatched to a per-section
 * configure routine. Each routine loads a section asset under the "Ch8/" prefix through
 * ReplaceContentsAsync, calls SetSectionContents, then fetches that section's controller from
 * contentSections at a fixed index and wires named UI Toolkit elements under root to it.
 * selectedButtonIndex holds the current section and makes a repeated request for it do nothing.
 * Before each switch the main camera goes back to perspective at a fixed position; some sections
 * then set the projection themselves.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections.Generic;
using DG.Tweening;
using System.Threading.Tasks;
using Unity.Mathematics;

public class PhysHSCPart2Ch8UIDocManager : ChapterUIDocManagerParent
{
    /// <summary>
    /// Prefix joined to every asset name passed to ReplaceContentsAsync, for example "Ch8/" +
    /// "PhysPart2Ch8Sec7TimeDilation" gives "Ch8/PhysPart2Ch8Sec7TimeDilation".
    /// </summary>
    static string FILE_PATH = "Ch8/";

    /// <summary>
    /// The per-section controller fields are set by the matching EnableSection…UI method from
    /// contentSections at that section's index. The click and slider callbacks registered in the
    /// same method read them.
    /// </summary>
    Sec1InertialandNonInertialFramesController sec1InertialandNonInertialFramesController;
    Sec2MichelsonMorleyExperimentController sec2MichelsonMorleyExperimentController;
    Sec3EinsteinsTheoryofRelativityController sec3EinsteinsTheoryofRelativityController;
    Sec4PostulatesofRelativityController sec4PostulatesofRelativityController;
    Sec5GalileanTransformationController sec5GalileanTransformationController;
    Sec6LorentzTransformationController sec6LorentzTransformationController;
    Sec7TimeDilationController sec7TimeDilationController;
    Sec8LengthContractionController sec8LengthContractionController;
    Sec9MassVariationRelativityofMassController sec9MassVariationRelativityofMassController;
    Sec10MassEnergyRelationController sec10MassEnergyRelationController;
    FundamentalForcesController fundamentalForcesController;
    Sec12BlackBodyRadiationPlancksExplanationController sec12BlackBodyRadiationPlancksExplanationController;
    Sec13XRayRadiationController sec13XRayRadiationController;
    Sec14PhotoelectricEffectController sec14PhotoelectricEffectController;
    Sec15DeBroglieWaveController sec15DeBroglieWaveController;
    Sec16ComptonEffectController sec16ComptonEffectController;

    /// <summary>
    /// Supplies the onSectionChanged event and, on the UGUI start path, the index of the first
    /// section to show.
    /// </summary>
    [SerializeField] PhysSSCHSCChapterManager PhysSSCHSCChapterManager;


    /// <summary>
    /// Chooses the startup path in Start. True runs the Start_UGUI coroutine, which picks the
    /// manager's initial section. False calls Start_UIToolkit, which always shows section 1.
    /// </summary>
    [SerializeField] bool useUGUI = true;
    /// <summary>
    /// Starts at -1, so the first valid request in SetASection is never skipped by its equality
    /// check.
    /// </summary>
    int selectedButtonIndex = -1;


    private void Awake()
    {
        // Falls back to a chapter manager on the same GameObject when none is assigned in the
        // inspector. Subscribing in OnEnable needs a non-null manager.
        if (PhysSSCHSCChapterManager == null) PhysSSCHSCChapterManager = GetComponent<PhysSSCHSCChapterManager>();
    }

    /// <summary>
    /// The handler is added here and removed in OnDisable, so a disabled component does not react
    /// to section changes.
    /// </summary>
    private void OnEnable()
    {
        PhysSSCHSCChapterManager.onSectionChanged += OnSectionChanged;
    }

    /// <summary>
    /// Passes the manager's index through the bounds check in SetASection_ByIndex before any
    /// section is configured.
    /// </summary>
    void OnSectionChanged(int sectionIndex) => SetASection_ByIndex(sectionIndex);

    protected void Start()
    {
        if (useUGUI) StartCoroutine(Start_UGUI());
        else
        {
            Start_UIToolkit();
        }
    }

    /// <summary>
    /// Goes straight to ConfigSection1 and skips SetASection. That leaves selectedButtonIndex at
    /// -1, so a later request for index 0 still configures section 1 again.
    /// </summary>
    private void Start_UIToolkit()
    {
        InitAChapter();

        //initially set book page
        ConfigSection1(0);
        // The null-conditional skips the page update when _pdfDynamicSetup is null.
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    /// <summary>
    /// Yields once so initialisation runs a frame after Start, not inside it. It then asks the
    /// chapter manager which section to show first.
    /// </summary>
    IEnumerator Start_UGUI()
    {
        yield return null;

        InitAChapter();

        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());

        // Stops every coroutine running on this component; this coroutine has no work left after
        // this call.
        StopAllCoroutines();
    }

    /// <summary>
    /// Rejects indices outside sectionNames. With 16 names, both -1 and 16 return without changing
    /// anything.
    /// </summary>
    private void SetASection_ByIndex(int buttonIndex)
    {
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count) return;
        
        SetASection(sectionNames[buttonIndex]);
    }

    private void OnDisable()
    {
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }

    /// <summary>
    /// Looks up the name's position in sectionNames and uses it as the section number for the
    /// switch and for the page info. The ConfigSectionN tasks are started without being awaited.
    /// This method returns after dispatch, and each configuration finishes its UI wiring once its
    /// content load completes.
    /// </summary>
    protected override void SetASection(string buttonName)
    {
        int buttonIndex = sectionNames.IndexOf(buttonName);
        // Re-selecting the section already shown returns here, so its content is not reloaded and
        // its UI callbacks are not registered again.
        if (selectedButtonIndex == buttonIndex) return;

        selectedButtonIndex = buttonIndex;
        // Resets the camera to perspective and its default position before every switch. Sections
        // that never set the projection stay perspective; sections 2 and 7 switch to orthographic
        // after their content loads.
        Camera.main.orthographic = false;
        ResetCameraPos();
        switch (buttonIndex)
        {
            // Section 1 also has its controller apply a background colour after its configure task
            // has been started.
            case 0:
                ConfigSection1(buttonIndex);
                sec1InertialandNonInertialFramesController.SetBGColor();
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
            // Index 10 is the fundamental-forces section. It uses FundamentalForcesController, not
            // a numbered SecN controller.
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
            case 15:
                ConfigSection16(buttonIndex);
                break;

        }
        // Always reports the index computed above to the page display, if one is present.
        _pdfDynamicSetup?.UpdatePageInfo(buttonIndex);
    }

    #region Section 1 Configuration
    /// <summary>
    /// Each ConfigSectionN follows the same order: await the asset swap, call SetSectionContents,
    /// then wire the UI. The wiring queries elements and components that exist only after the new
    /// content is in place.
    /// </summary>
    async Task ConfigSection1(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + $"PhysPart2Ch8Sec1InertialandNonInertialFrames");
        SetSectionContents(buttonIndex);
        EnableSection1UI();
        // Section 1 explicitly keeps the camera in perspective after loading.
        Camera.main.orthographic = false;
    }

    /// <summary>
    /// typeID is shared by all four closures below: 0 is the definition view, 1 the inertial frame
    /// and 2 the non-inertial frame. The throw button reads it to decide how the ball's rigidbody
    /// is constrained when it is released.
    /// </summary>
    void EnableSection1UI()
    {
        int typeID = 0;
        sec1InertialandNonInertialFramesController = contentSections[0].GetComponent<Sec1InertialandNonInertialFramesController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");

        Label speedValue = root.Q<Label>("speedValue");
        Label accValue = root.Q<Label>("accValue");
        Label breakingValue = root.Q<Label>("breakingValue");
        // Speed and acceleration labels start at "0". All three labels are then handed to the
        // train controller, which owns their later updates.
        speedValue.text = 0.ToString();
        accValue.text = 0.ToString();

        sec1InertialandNonInertialFramesController.trainController.SetLabels(accValue, speedValue, breakingValue);

        Button startButton = root.Q<Button>("startButton");
        // The shared startButton element is relabelled and shown, because other sections reuse the
        // same element with different text.
        startButton.text = "Throw Ball";
        startButton.style.visibility = Visibility.Visible;

        
        // Returning to the definition view makes the throw button visible again and resets typeID
        // to 0.
        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec1InertialandNonInertialFramesController.definition);
            startButton.style.visibility = Visibility.Visible;
            typeID = 0;
        };

        // Selecting the inertial frame resets the ball, hides the throw button and sets the train
        // moving. It freezes the ball's X position and switches the train to inertial mode. typeID
        // 1 keeps X frozen when the ball is thrown.
        variable1DefButton.clicked += () =>
        {
            sec1InertialandNonInertialFramesController.trainController.ResetBallPos();
            Definition(definitionLabel, sec1InertialandNonInertialFramesController.defInertialFrame);
            startButton.style.visibility = Visibility.Hidden;
            sec1InertialandNonInertialFramesController.trainController.SetIsMoving(true);
            sec1InertialandNonInertialFramesController.trainController.GetSphearRB().constraints = RigidbodyConstraints.FreezePositionX;
            sec1InertialandNonInertialFramesController.trainController.SetTrainType(TrainController.TrainType.Inertial);
            typeID = 1;
        };

        // Same setup as the inertial button but in non-inertial mode. typeID 2 makes the throw
        // button release every constraint.
        variable2DefButton.clicked += () =>
        {
            sec1InertialandNonInertialFramesController.trainController.ResetBallPos();
            Definition(definitionLabel, sec1InertialandNonInertialFramesController.defNonInertialFrame);
            startButton.style.visibility = Visibility.Hidden;
            sec1InertialandNonInertialFramesController.trainController.SetIsMoving(true);
            sec1InertialandNonInertialFramesController.trainController.GetSphearRB().constraints = RigidbodyConstraints.FreezePositionX;
            sec1InertialandNonInertialFramesController.trainController.SetTrainType(TrainController.TrainType.NonInertial);
            typeID = 2;
        };

        // The frame type chosen last decides the constraints: 1 keeps the X position frozen and 2
        // removes all constraints. With typeID 0 the constraints are left as they were. In every
        // case gravity is switched on, which is what lets the ball fall.
        startButton.clicked += () =>
        {
            if (typeID == 1)
            {
                sec1InertialandNonInertialFramesController.trainController.GetSphearRB().constraints = RigidbodyConstraints.FreezePositionX;
            }
            else if (typeID == 2)
            {
                sec1InertialandNonInertialFramesController.trainController.GetSphearRB().constraints = RigidbodyConstraints.None;
            }
            sec1InertialandNonInertialFramesController.trainController.GetSphearRB().useGravity = true;
        };
    }
    #endregion


    #region Section 2 Configuration
    /// <summary>
    /// Section 2 switches the camera to orthographic once its content and UI are set up.
    /// </summary>
    async Task ConfigSection2(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec2MichelsonMorleyExperiment");
        SetSectionContents(buttonIndex);
        EnableSection2UI();
        Camera.main.orthographic = true;
    }

    void EnableSection2UI()
    {
        sec2MichelsonMorleyExperimentController = contentSections[1].GetComponent<Sec2MichelsonMorleyExperimentController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");

        Button variable1DefButton = root.Q<Button>("variable1DefButton");

        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        // Section 2 reuses the shared startButton element as a "Restart" control.
        Button restart = root.Q<Button>("startButton");
        restart.text = "Restart";
        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec2MichelsonMorleyExperimentController.definition);  
        };

        // Restart makes the definition label visible, then toggles the light through
        // StartStopLight.
        restart.RegisterCallback<ClickEvent>(det =>
        {
            definitionLabel.style.visibility = Visibility.Visible;
            sec2MichelsonMorleyExperimentController.StartStopLight();
        });

        // The first variable button also makes the label visible before the controller sets the
        // hypothesis view. The second button only calls SetConviction.
        variable1DefButton.RegisterCallback<ClickEvent>(det =>
        {
            definitionLabel.style.visibility = Visibility.Visible;
            sec2MichelsonMorleyExperimentController.SetHypoThesis();
        });

        variable2DefButton.RegisterCallback<ClickEvent>(det =>
        {
            sec2MichelsonMorleyExperimentController.SetConviction();
        });
    }
    #endregion

    #region Section 3 Configuration
    async Task ConfigSection3(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec3EinsteinsTheoryofRelativity");
        SetSectionContents(buttonIndex);
        EnableSection3UI();
    }
    /// <summary>
    /// Each of the three buttons shows different controller text in the same definitionLabel
    /// through Definition.
    /// </summary>
    void EnableSection3UI()
    {
        sec3EinsteinsTheoryofRelativityController = contentSections[2].GetComponent<Sec3EinsteinsTheoryofRelativityController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec3EinsteinsTheoryofRelativityController.definition);
        };

        variable1DefButton.clicked +=() =>
        {
            Definition(definitionLabel, sec3EinsteinsTheoryofRelativityController.generalDef);
        };

        variable2DefButton.clicked += () =>
        {
             Definition(definitionLabel, sec3EinsteinsTheoryofRelativityController.specialDef);
        };
    }
    #endregion

    #region Section 4 Configuration
    async Task ConfigSection4(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec4PostulatesofRelativity");
        SetSectionContents(buttonIndex);
        EnableSection4UI();
    }

    /// <summary>
    /// Same three-text pattern as section 3, registered as ClickEvent callbacks instead of clicked
    /// handlers.
    /// </summary>
    void EnableSection4UI()
    {
        sec4PostulatesofRelativityController = contentSections[3].GetComponent<Sec4PostulatesofRelativityController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");

        Button variable1DefButton = root.Q<Button>("variable1DefButton");

        Button variable2DefButton = root.Q<Button>("variable2DefButton");

        defButton.RegisterCallback<ClickEvent>(det =>
        {
            Definition(definitionLabel, sec4PostulatesofRelativityController.definition);
        });

        variable1DefButton.RegisterCallback<ClickEvent>(det =>
        {
            Definition(definitionLabel, sec4PostulatesofRelativityController.firstDef);
        });

        variable2DefButton.RegisterCallback<ClickEvent>(det =>
        {
            Definition(definitionLabel, sec4PostulatesofRelativityController.secondDef);
        });
    }
    #endregion

    #region Section 5 Configuration
    async Task ConfigSection5(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec5GalileanTransformation");
        SetSectionContents(buttonIndex);
        EnableSection5UI();
    }
    /// <summary>
    /// Section 5 wires only the definition button.
    /// </summary>
    void EnableSection5UI()
    {
        sec5GalileanTransformationController = contentSections[4].GetComponent<Sec5GalileanTransformationController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");
 
        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec5GalileanTransformationController.definition);
        };
    }
    #endregion

    #region Section 6 Configuration
    async Task ConfigSection6(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec6LorentzTransformation");
        SetSectionContents(buttonIndex);
        EnableSection6UI();
    }

    /// <summary>
    /// Section 6 wires only the definition button.
    /// </summary>
    void EnableSection6UI()
    {
        sec6LorentzTransformationController = contentSections[5].GetComponent<Sec6LorentzTransformationController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");

        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec6LorentzTransformationController.definition);
        };
    }
    #endregion

    #region Section 7 Configuration
    /// <summary>
    /// Section 7 switches the camera to orthographic after its UI is wired.
    /// </summary>
    async Task ConfigSection7(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec7TimeDilation");
        SetSectionContents(buttonIndex);
        EnableSection7UI();
        Camera.main.orthographic = true;
    }
    void EnableSection7UI()
    {
        sec7TimeDilationController = contentSections[6].GetComponent<Sec7TimeDilationController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");
        Slider variableSlider = root.Q<Slider>("variableSliderR");

        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec7TimeDilationController.definition);
        };

        // The slider value is passed straight through as the speed expressed as a fraction of c.
        variableSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float value = evt.newValue;
            sec7TimeDilationController.TimeDialationController.SetvAsFractionOfC(value);
        });
    }
    #endregion

    #region Section 8 Configuration

    async Task ConfigSection8(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec8LengthContraction");
        SetSectionContents(buttonIndex);
        EnableSection8UI();
    }

    /// <summary>
    /// Same pattern as section 7: the slider value goes through unchanged as a fraction of c, but
    /// the projection left by SetASection is not changed.
    /// </summary>
    void EnableSection8UI()
    {
        sec8LengthContractionController = contentSections[7].GetComponent<Sec8LengthContractionController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");
        Slider variableSlider = root.Q<Slider>("variableSliderR");

        variableSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float value = evt.newValue;
            sec8LengthContractionController.LengthContractionController.SetvAsFractionOfC(value);
        });


        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec8LengthContractionController.definition);
        };
    }
    #endregion

    #region Section 9 Configuration
    async Task ConfigSection9(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec9MassVariationRelativityofMass");
        SetSectionContents(buttonIndex);
        EnableSection9UI();
        Camera.main.orthographic = false;
    }
    /// <summary>
    /// One slider drives two effects at once: the grid warp mass and the relativistic mass readout.
    /// </summary>
    void EnableSection9UI()
    {
        sec9MassVariationRelativityofMassController = contentSections[8].GetComponent<Sec9MassVariationRelativityofMassController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");
        Slider variableSlider = root.Q<Slider>("variableSliderR");

        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec9MassVariationRelativityofMassController.definition);
        };

        variableSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float value = evt.newValue;
            // Maps the slider range 0 to 0.99 linearly onto a mass of 1 to 5. For example, 0.495
            // gives InverseLerp 0.5 and mass 3. InverseLerp clamps, so any value at or above 0.99
            // gives 5.
            float mass = Mathf.Lerp(1, 5, Mathf.InverseLerp(0, 0.99f, value));
            sec9MassVariationRelativityofMassController.GridWarpController.SetMass(mass);
            // The warp uses the remapped mass, while the relativistic controller receives the raw
            // slider value as the fraction of c.
            sec9MassVariationRelativityofMassController.RelativisticMassController.SetvAsFractionOfC(value);
        });

    }
    #endregion

    #region Section 10 Configuration
    async Task ConfigSection10(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec10MassEnergyRelation");
        SetSectionContents(buttonIndex);
        EnableSection10UI();
    }
    void EnableSection10UI()
    {
        sec10MassEnergyRelationController = contentSections[9].GetComponent<Sec10MassEnergyRelationController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");
        Label energyValue = root.Q<Label>("energyValue");

        Slider variableSlider = root.Q<Slider>("variableSliderR");
        // The slider is set to 1 before the change callback is registered, so this initial value
        // never reaches the callback below.
        variableSlider.value = 1;
        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec10MassEnergyRelationController.definition);
        };


        variableSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float value = evt.newValue;
            // The raw slider value is the mass; the same value also sets the particle burst size.
            sec10MassEnergyRelationController.MassEnergySimulator.SetMass(value);
            // Maps mass 0 to 10 onto a burst of 10 to 1000, clamped at both ends. For example, 2.5
            // gives 0.25, then 257.5, which the int cast truncates to 257.
            float burstValue = Mathf.Lerp(10, 1000, Mathf.InverseLerp(0, 10, value));
            Debug.Log(burstValue);
            sec10MassEnergyRelationController.MassEnergySimulator.SetBurstValue((int)burstValue, energyValue);
        });
        // Shows the starting energy in exponent form with two decimals, for example 12345 becomes
        // "1.23e+004".
        energyValue.text = sec10MassEnergyRelationController.MassEnergySimulator.GetCurrentEnergy().ToString("e2");
    }
    #endregion

    #region Section 11 Configuration
    async Task ConfigSection11(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec11FundamentalForces");
        SetSectionContents(buttonIndex);
        EnableSection11UI();
    }

    /// <summary>
    /// Four buttons switch between the forces, with gravitation shown by default. Each button sets
    /// the definition text and the visibility of the shared areas itself, so no state from the
    /// previous force carries over.
    /// </summary>
    void EnableSection11UI()
    {
        fundamentalForcesController = contentSections[10].GetComponent<FundamentalForcesController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button gravitationalForceButton = root.Q<Button>("gravitationalForceButton");
        Button electromagneticForceButton = root.Q<Button>("electromagneticForceButton");
        Button strongNuclearForceButton = root.Q<Button>("strongNuclearForceButton");
        Button weakNuclearForceButton = root.Q<Button>("weakNuclearForceButton");

        VisualElement subsectionInputArea = root.Q<VisualElement>("subsectionInputArea");
        // The input area starts hidden because the default gravitation view does not use it.
        subsectionInputArea.style.visibility = Visibility.Hidden;

        VisualElement section1InfoArea = root.Q<VisualElement>("section1InfoArea");
        VisualElement buttonArea = root.Q<VisualElement>("buttonArea");
        ToggleButtonGroup q1ToggleButtonGroup = root.Q<ToggleButtonGroup>("q1ButtonGroup");
        ToggleButtonGroup q2ToggleButtonGroup = root.Q<ToggleButtonGroup>("q2ButtonGroup");

        q1ToggleButtonGroup.style.visibility = Visibility.Visible;
        q2ToggleButtonGroup.style.visibility = Visibility.Visible;

        #region Gravitational Force
        // Gravitation fields are wired immediately so the default view computes a force before any
        // button is pressed.
        ConfigGravitationForceUI();
        #endregion


        // The gravitation view shows the info and button areas and hides the input area. It reruns
        // ConfigGravitationForceUI so the shown force is recomputed from the current field values.
        gravitationalForceButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = fundamentalForcesController.gravitationalForceDefinition;
            buttonArea.style.visibility = Visibility.Visible;
            section1InfoArea.style.visibility = Visibility.Visible;
            fundamentalForcesController.ShowGravitationalForce();
            subsectionInputArea.style.visibility = Visibility.Hidden;
            ConfigGravitationForceUI();
            q1ToggleButtonGroup.style.visibility = Visibility.Visible;
            q2ToggleButtonGroup.style.visibility = Visibility.Visible;
        };

        // The electromagnetic view hides the info area and shows the input area.
        // ConfigElectromagneticForceUI hides the charge groups and resets their selection.
        electromagneticForceButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = fundamentalForcesController.electromagneticForceDefinition;
            buttonArea.style.visibility = Visibility.Visible;
            subsectionInputArea.style.visibility = Visibility.Visible;
            fundamentalForcesController.ShowElectromagneticForce();
            section1InfoArea.style.visibility = Visibility.Hidden;
            ConfigElectromagneticForceUI(q1ToggleButtonGroup, q2ToggleButtonGroup);
        };

        strongNuclearForceButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = fundamentalForcesController.strongNuclearForceDefinition;
            buttonArea.style.visibility = Visibility.Visible;
            subsectionInputArea.style.visibility = Visibility.Visible;
            section1InfoArea.style.visibility = Visibility.Visible;
            q1ToggleButtonGroup.style.visibility = Visibility.Visible;
            q2ToggleButtonGroup.style.visibility = Visibility.Visible;
            fundamentalForcesController.ShowStrongNuclearForce();
        };

        // Only the weak-force view hides buttonArea. It wires start and reset to the weak-force
        // animation.
        weakNuclearForceButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = fundamentalForcesController.weakNuclearForceDefinition;
            buttonArea.style.visibility = Visibility.Hidden;
            subsectionInputArea.style.visibility = Visibility.Visible;
            section1InfoArea.style.visibility = Visibility.Visible;
            fundamentalForcesController.ShowWeakNuclearForce();
            q1ToggleButtonGroup.style.visibility = Visibility.Visible;
            q2ToggleButtonGroup.style.visibility = Visibility.Visible;
            ConfigWeakNuclearForceUI();
        };
    }
    /// <summary>
    /// Start plays the weak-force animation and reset returns it to its initial state, both through
    /// the controller held by fundamentalForcesController.
    /// </summary>
    void ConfigWeakNuclearForceUI()
    {
        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");

        startButton.clicked += () =>
        {
            fundamentalForcesController.weakNuclearForceController.PlayAnimation();
        };
        resetButton.clicked += () =>
        {
            fundamentalForcesController.weakNuclearForceController.ResetAnimation();
        };
    }

    /// <summary>
    /// Holds the electromagnetic start handler last attached to startButton, so it can be detached
    /// before a new one is added.
    /// </summary>
    Action electromagneticStartHandler;

    /// <summary>
    /// The electromagnetic controller is found among the children of the fundamental-forces object.
    /// Both charge groups are hidden and preselected before the handlers are attached.
    /// </summary>
    void ConfigElectromagneticForceUI(ToggleButtonGroup q1ToggleButtonGroup, ToggleButtonGroup q2ToggleButtonGroup)
    {
        ElectromagneticForceController electromagneticForceController = fundamentalForcesController.gameObject.GetComponentInChildren<ElectromagneticForceController>();
        q1ToggleButtonGroup.style.visibility = Visibility.Hidden;
        q2ToggleButtonGroup.style.visibility = Visibility.Hidden;
        // SetValueWithoutNotify selects the first option of q1 and the second of q2 without
        // raising change events, so no charge callback runs here.
        q1ToggleButtonGroup.SetValueWithoutNotify(ToggleButtonGroupState.CreateFromOptions(new List<bool> { true, false }));
        q2ToggleButtonGroup.SetValueWithoutNotify(ToggleButtonGroupState.CreateFromOptions(new List<bool> { false, true }));

        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");

        // Removing the previous handler first keeps a single electromagnetic start handler on
        // startButton across repeated visits to this view.
        if (electromagneticStartHandler != null) startButton.clicked -= electromagneticStartHandler;
        electromagneticStartHandler = () =>
        {
            // The button text is the run state. "Start" starts the simulation and "Stop" stops it,
            // then the text flips. Any other text calls neither and becomes "Start".
            if (startButton.text == "Start")
            {
                electromagneticForceController.StartSimulation();
            }
            else if (startButton.text == "Stop")
            {
                electromagneticForceController.StopSimulation();
            }

            startButton.text = startButton.text == "Start" ? "Stop" : "Start";
        };
        startButton.clicked += electromagneticStartHandler;
        // Reset forces the text back to "Start", so the next click starts the simulation again.
        resetButton.clicked += () =>
        {
            startButton.text = "Start";
            electromagneticForceController.ResetSimulation();
        };

        // Only direct children that are Buttons get a handler. Each closure captures its own
        // toggleButton, so its text picks the charge sign.
        if (q1ToggleButtonGroup != null)
        {
            foreach (VisualElement toggle in q1ToggleButtonGroup.Children())
            {
                if (toggle is Button toggleButton)
                {
                    toggleButton.clicked += () =>
                    {
                        OnQ1ChargeChange(electromagneticForceController, toggleButton);
                    };
                }
            }
        }
        if (q2ToggleButtonGroup != null)
        {
            foreach (VisualElement toggle in q2ToggleButtonGroup.Children())
            {
                if (toggle is Button toggleButton)
                {
                    toggleButton.clicked += () =>
                    {
                        OnQ2ChargeChange(electromagneticForceController, toggleButton);
                    };
                }
            }
        }
    }

    /// <summary>
    /// "+" sets q2 positive and "-" sets it negative; any other text leaves the charge unchanged.
    /// </summary>
    void OnQ2ChargeChange(ElectromagneticForceController electromagneticForceController, Button toggle)
    {
        if (toggle.text == "+") electromagneticForceController.SetQ2Charge(true);
        else if (toggle.text == "-") electromagneticForceController.SetQ2Charge(false);
    }

    /// <summary>
    /// Same mapping as OnQ2ChargeChange, applied to the first charge.
    /// </summary>
    void OnQ1ChargeChange(ElectromagneticForceController electromagneticForceController, Button toggle)
    {
        if (toggle.text == "+")
        {
            electromagneticForceController.SetQ1Charge(true);
        }
        else if (toggle.text == "-")
        {
            electromagneticForceController.SetQ1Charge(false);
        }
    }

    /// <summary>
    /// Copies the current field values into locals that every closure below captures and updates. g
    /// is read only once, here, so later edits to the G field do not reach the calculation.
    /// </summary>
    void ConfigGravitationForceUI()
    {
        GravitationSectionController gravitationSectionController = fundamentalForcesController.gameObject.GetComponentInChildren<GravitationSectionController>();
        FloatField m1Value = root.Q<FloatField>("m1Value");
        FloatField m2Value = root.Q<FloatField>("m2Value");
        FloatField rValue = root.Q<FloatField>("rValue");
        FloatField gValue = root.Q<FloatField>("GValue");
        FloatField fValue = root.Q<FloatField>("FValue");
        float m1 = m1Value.value;
        float m2 = m2Value.value;
        float r = rValue.value;
        float g = gValue.value;
        float f = fValue.value;
        m1Value.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            m1 = evt.newValue;
            // Rounds the force to two decimals by formatting with "F2" and parsing back. For
            // example, 3.14159 becomes "3.14", then 3.14.
            fValue.value = float.Parse(CalculateGravitationalForce(m1, m2, r, g).ToString("F2"));
        });
        m2Value.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            m2 = evt.newValue;
            fValue.value = float.Parse(CalculateGravitationalForce(m1, m2, r, g).ToString("F2"));
        });

        rValue.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            r = evt.newValue;
            fValue.value = float.Parse(CalculateGravitationalForce(m1, m2, r, g).ToString("F2"));
        });

        // Distance changes reported by the scene controller update r, write the rounded distance
        // into rValue and recompute the force.
        gravitationSectionController.OnUpdateDistance += (v) =>
        {
            r = v;
            rValue.value = float.Parse(v.ToString("F2"));
            fValue.value = float.Parse(CalculateGravitationalForce(m1, m2, r, g).ToString("F2"));
        };

        // Fills the force field once with the starting values, so it matches the inputs before any
        // edit.
        fValue.value = float.Parse(CalculateGravitationalForce(m1, m2, r, g).ToString("F2"));
    }
    /// <summary>
    /// Newton's F = G·m1·m2 / r². For example, g 1, m1 2, m2 3 and r 2 give 6 / 4 = 1.5. In float
    /// arithmetic r = 0 gives Infinity, or NaN if the numerator is also 0.
    /// </summary>
    float CalculateGravitationalForce(float m1, float m2, float r, float g)
    {
        return ((g * m1 * m2) / (r * r));
    }
    #endregion

    #region Section 12 Configuration
    async Task ConfigSection12(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec12BlackBodyRadiationPlancksExplanation");
        SetSectionContents(buttonIndex);
        EnableSection12UI();
    }

    void EnableSection12UI()
    {
        sec12BlackBodyRadiationPlancksExplanationController = contentSections[11].GetComponent<Sec12BlackBodyRadiationPlancksExplanationController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");
        // Section 12 reads the slider named "variableSliderR3" and treats its value as a
        // temperature.
        Slider variableSlider = root.Q<Slider>("variableSliderR3");

        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec12BlackBodyRadiationPlancksExplanationController.definition);
        };

        variableSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float temp = evt.newValue;
            sec12BlackBodyRadiationPlancksExplanationController.OnTemperatureChange(temp);
        });
    }
    #endregion

    #region Section 13 Configuration
    async Task ConfigSection13(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec13XRayRadiation");
        SetSectionContents(buttonIndex);
        EnableSection13UI();
    }
    /// <summary>
    /// The start button text is the beam state: "Start Beam" switches particles on, any other text
    /// switches them off, and then the label flips.
    /// </summary>
    void EnableSection13UI()
    {
        sec13XRayRadiationController = contentSections[12].GetComponent<Sec13XRayRadiationController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");
        Button startButton = root.Q<Button>("startButton");
        startButton.text = "Start Beam";
        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec13XRayRadiationController.definition);
        };


        startButton.RegisterCallback<ClickEvent>(evt =>
        {
            sec13XRayRadiationController.SetParticleOnOff(startButton.text == "Start Beam" ? true : false);
            startButton.text = startButton.text == "Start Beam" ? "Stop Beam" : "Start Beam";
        });
    }
    #endregion

    #region Section 14 Configuration
    async Task ConfigSection14(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec14PhotoelectricEffect");
        SetSectionContents(buttonIndex);
        EnableSection14UI();
    }

    /// <summary>
    /// The text starts as "Stop", so the first click calls StartStopPE(false) and relabels the
    /// button "Start". The next click passes true.
    /// </summary>
    void EnableSection14UI()
    {
        sec14PhotoelectricEffectController = contentSections[13].GetComponent<Sec14PhotoelectricEffectController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");
        Button startButton = root.Q<Button>("startButton");
        startButton.text = "Stop";
        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec14PhotoelectricEffectController.definition);
        };

        startButton.RegisterCallback<ClickEvent>(evt =>
        {
            if(startButton.text == "Start") sec14PhotoelectricEffectController.StartStopPE(true);
            else sec14PhotoelectricEffectController.StartStopPE(false);
            startButton.text = startButton.text == "Start" ? "Stop" : "Start";
        });
    }
    #endregion

    #region Section 15 Configuration
    async Task ConfigSection15(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec15DeBroglieWave");
        SetSectionContents(buttonIndex);
        EnableSection15UI();
    }

    /// <summary>
    /// Four sliders map to radius, unfold, amplitude and wave count on the matter-wave controller.
    /// </summary>
    void EnableSection15UI()
    {
        sec15DeBroglieWaveController = contentSections[14].GetComponent<Sec15DeBroglieWaveController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");
        Slider variableSlider = root.Q<Slider>("variableSliderR");
        Slider variable2Slider = root.Q<Slider>("variableSliderR2");
        Slider variable3Slider = root.Q<Slider>("variableSliderR3");
        Slider variable4Slider = root.Q<Slider>("variableSliderR4");

        variableSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float value = evt.newValue;
            // The trail is cleared before the radius changes, so the previous orbit path is not
            // drawn.
            sec15DeBroglieWaveController.ClearTrail();
            sec15DeBroglieWaveController.MatterWaveController.SetOrbitalRadius(value);
        });


        variable2Slider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float value = evt.newValue;
            sec15DeBroglieWaveController.MatterWaveController.SetUnfoldOrbital(value);
        });

        variable3Slider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float value = evt.newValue;
            sec15DeBroglieWaveController.MatterWaveController.SetAmplitude(value);
        });

        variable4Slider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float value = evt.newValue;
            // The wave count is truncated to an int and the slider is snapped to match. For
            // example, 3.7 gives 3 waves and puts the slider at 3.
            sec15DeBroglieWaveController.MatterWaveController.SetWaveCount((int)value);
            variable4Slider.value = (int)value;
        });

        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec15DeBroglieWaveController.definition);
        };
    }
    #endregion

    #region Section 16 Configuration
    async Task ConfigSection16(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch8Sec16ComptonEffect");
        SetSectionContents(buttonIndex);
        EnableSection16UI();
    }

    /// <summary>
    /// Section 16 reuses the shared startButton as "Restart"; each click starts the Compton
    /// simulation through its simulator.
    /// </summary>
    void EnableSection16UI()
    {
        sec16ComptonEffectController = contentSections[15].GetComponent<Sec16ComptonEffectController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button defButton = root.Q<Button>("defButton");
        Button restart = root.Q<Button>("startButton");
        restart.text = "Restart";
        defButton.clicked += () =>
        {
            Definition(definitionLabel, sec16ComptonEffectController.definition);
        };

        restart.RegisterCallback<ClickEvent>(det =>
        {
            sec16ComptonEffectController.ComptonEffectSimulator.StartSimulation();
        });
    }
    #endregion
    /// <summary>
    /// Shared by the sections to update the definition label: ShowHideDefinition runs first, then
    /// the label text is replaced.
    /// </summary>
    void Definition(Label definitionLebel, string definition)
    {
        ShowHideDefinition(definitionLebel);
        definitionLebel.text = definition;
    }

    /// <summary>
    /// Sets the main camera's local position, not its world position, to (0, 0, -6) before every
    /// section switch.
    /// </summary>
    void ResetCameraPos()
    {
        Camera.main.transform.localPosition = new Vector3(0, 0, -6f);
    }
}
