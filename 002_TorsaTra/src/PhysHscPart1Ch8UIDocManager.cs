/*
 * Wires the chapter's fourteen navigation entries to their interactive scenes: a section index or
 * name is turned into one of the ConfigSection methods. Each of those picks a camera projection,
 * awaits ReplaceContentsAsync with a layout under FILE_PATH, calls SetSectionContents and then an
 * Enable method. The Enable method finds the section's controller in contentSections at a fixed
 * index and hooks the UI Toolkit buttons, sliders and toggles queried from root to that
 * controller. Section changes arrive either from the chapter manager's onSectionChanged event, by
 * index, or from SetSection, by name. Both routes end in SetASection, which also updates the PDF
 * page info.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Collections;
using System.Threading.Tasks;
using TMPro;

public class PhysHscPart1Ch8UIDocManager : ChapterUIDocManagerParent
{
    /// <summary>
    /// Prefix for every layout name passed to ReplaceContentsAsync, so "PhysPart1Ch8Periodicity" is
    /// requested as "Ch8/PhysPart1Ch8Periodicity".
    /// </summary>
    private static string FILE_PATH = "Ch8/";


    /// <summary>
    /// Chooses the startup path in Start. True starts from the chapter manager's initial section
    /// after one frame; false configures section 0 at once.
    /// </summary>
    [SerializeField] private bool useUGUI = true;

    /// <summary>
    /// Controller references, each cached by its Enable method from contentSections at the index
    /// that matches its switch case (section 0 uses contentSections[0], and so on).
    /// </summary>
    private PeriodicityController periodicityController;
    private TimePeriod timePeriod;
    private OscillationsController oscillationsController;
    private NonOscillatoryMotion nonOscillatoryMotion;
    private SingleHorizontalSpring singleHorizontalSpring;
    private OscillationOfVerticalSpring oscillationOfVerticalSpring;
    private SimpleOscillatoryMotionEquations simpleOscillatoryMotionEquations;
    private LawsOfSimplePendulumController lawsOfSimplePendulumController;
    private UsesOfSimplePendulum usesOfSimplePendulum;
    private SecondPendulum secondPendulum;
    private SomeFactsAboutPendulumClocks someFactsAboutPendulumClocks;
    
    /// <summary>
    /// Source of onSectionChanged and of the initial section index. It can be assigned in the
    /// Inspector; otherwise it is filled in Awake.
    /// </summary>
    [SerializeField] private PhysSSCHSCChapterManager PhysSSCHSCChapterManager;

    /// <summary>
    /// Runs before OnEnable, so the reference is resolved before the subscription there. If the
    /// Inspector left it empty and the GameObject has no such component, it stays null and OnEnable
    /// depends on it being non-null.
    /// </summary>
    private void Awake()
    {
        if (PhysSSCHSCChapterManager == null)
        {
            PhysSSCHSCChapterManager = GetComponent<PhysSSCHSCChapterManager>();
        }
    }

    /// <summary>
    /// Paired with OnDisable, so each enable/disable cycle adds and removes exactly one handler.
    /// </summary>
    private void OnEnable()
    {
        PhysSSCHSCChapterManager.onSectionChanged += OnSectionChanged;
    }

    /// <summary>
    /// Index-based entry point for the chapter manager; it shares the bounds check in
    /// SetASection_ByIndex.
    /// </summary>
    void OnSectionChanged(int sectionIndex)
    {
        SetASection_ByIndex(sectionIndex);
    }

    /// <summary>
    /// Only one of the two startup paths runs, chosen by useUGUI.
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
    /// Ignores the chapter manager's initial index and always opens the first section with PDF page
    /// 0. ConfigSection1 is started without being awaited, so the page update runs while its layout
    /// may still be loading.
    /// </summary>
    void Start_UIToolkit()
    {
        InitAChapter();
        ConfigSection1(0);

        //pdf related
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    IEnumerator Start_UGUI()
    {
        // Defers initialisation by one frame before reading CurrentInitSectionIndex.
        yield return null;
        InitAChapter();
        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());
        // Stops every coroutine on this behaviour, not only this one, because this line runs from
        // inside the coroutine it ends.
        StopAllCoroutines();
    }

    /// <summary>
    /// Translates an index into a section name and then goes through the same name lookup as button
    /// clicks.
    /// </summary>
    void SetASection_ByIndex(int buttonIndex)
    {
        // Out-of-range indices are dropped silently; with 14 names, index 14 or -1 changes nothing
        // and does not touch the PDF page.
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count)
        {
            return;
        }

        SetASection(sectionNames[buttonIndex]);
    }
    /// <summary>
    /// Removes the handler added in OnEnable, so a disabled manager no longer reacts to section
    /// changes.
    /// </summary>
    void OnDisable()
    {
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }


    /// <summary>
    /// Entry point for navigation buttons, whose names are the section headings. The section is
    /// configured first, so a failure while recolouring the nav buttons cannot stop the section
    /// change.
    /// </summary>
    public void SetSection(string buttonName) //button names = heads
    {
        SetASection(buttonName);

        // Any exception from the colour update is swallowed and the section stays as configured.
        try
        {
            UpdateNavButtonActiveColor(buttonName);
        }
        catch (System.Exception)
        {
            //Do nothing
        }
        

    }

    /// <summary>
    /// Maps a heading to its position in sectionNames and dispatches on that position. The Config
    /// tasks are not awaited here, so the method returns once each has reached its first await.
    /// </summary>
    protected override void SetASection(string buttonName) //button names = heads
    {
        // IndexOf yields -1 for an unknown name. That reaches the default branch, so an unmatched
        // heading opens the non-simple harmonic motion scene and passes -1 to UpdatePageInfo.
        int buttonIndex = sectionNames.IndexOf(buttonName);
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
            // Index 8 shares ConfigSection11 with index 10. ConfigSection11 branches on the value
            // 8 to load a different layout.
            case 8:
                ConfigSection11(buttonIndex);
                break;
            // Index 9 goes to ConfigSection10, whose controller is read from contentSections[9].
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
            // Reached for -1 and for any index from 14 up; the scene loaded here is not tied to a
            // contentSections slot.
            default:
                ConfigNonSimpleHarmonicMotion();
                break;
        }

        //pdf related
        _pdfDynamicSetup?.UpdatePageInfo(buttonIndex);
    }

    async Task ConfigSection8(int buttonIndex) //Oscillation of a vertical spring
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8OscillationOfVerticalSpring");

        SetSectionContents(buttonIndex);
        EnableSection8UI();
    }

    /// <summary>
    /// The k and m sliders are looked up under the element names "gSlider" and "ySlider", so the
    /// layout must supply sliders with those names.
    /// </summary>
    void EnableSection8UI()
    {
        oscillationOfVerticalSpring = contentSections[7].GetComponent<OscillationOfVerticalSpring>();

        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");
        Slider kSlider = root.Q<Slider>("gSlider");
        Slider mSlider = root.Q<Slider>("ySlider");

        startButton.clicked += () =>
        {
            oscillationOfVerticalSpring.StartSimulation();
        };

        // Setting a slider's value sends ChangeEvent<float> when the value changes, so UpdateK and
        // UpdateM receive 20 and 5 through the callbacks below before ResetSimulation runs.
        resetButton.clicked += () =>
        {
            kSlider.value = 20f;
            mSlider.value = 5f;
            oscillationOfVerticalSpring.ResetSimulation();
        };

        // Registered after the reset handler, but these callbacks are attached before any click
        // can happen, so reset still reaches them.
        kSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            oscillationOfVerticalSpring.UpdateK(evt.newValue);
        });
        mSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            oscillationOfVerticalSpring.UpdateM(evt.newValue);
        });

    }

    async Task ConfigSection7(int buttonIndex) //"Single horizontal spring"
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8SingleHorizontalSpring");

        SetSectionContents(buttonIndex);
        EnableSection7UI();
    }

    /// <summary>
    /// Amplitude, spring constant and mass come from "tSlider", "gSlider" and "ySlider"
    /// respectively.
    /// </summary>
    void EnableSection7UI()
    {
        singleHorizontalSpring = contentSections[6].GetComponent<SingleHorizontalSpring>();

        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");
        Slider amplitudeSlider = root.Q<Slider>("tSlider");
        Slider springConstantSlider = root.Q<Slider>("gSlider");
        Slider massSlider = root.Q<Slider>("ySlider");

        amplitudeSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            singleHorizontalSpring.UpdateAmplitude(evt.newValue);
        });
        springConstantSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            singleHorizontalSpring.UpdateSpringConstant(evt.newValue);
        });
        massSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            singleHorizontalSpring.UpdateBoxMass(evt.newValue);
        });

        startButton.clicked += () =>
        {
            singleHorizontalSpring.StartSimulation();
        };

        // Restores amplitude 3, spring constant 20 and mass 1 through the slider values. Because
        // the value setter raises the change callbacks, the controller gets those values before
        // ResetSimulation.
        resetButton.clicked += () =>
        {
            amplitudeSlider.value = 3f;
            springConstantSlider.value = 20f;
            massSlider.value = 1f;
            singleHorizontalSpring.ResetSimulation();
        };
    }

    async Task ConfigSection14(int  buttonIndex) //Some facts about pendulum clocks
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8SomeFactsAboutPendulumClocks");

        SetSectionContents(buttonIndex);
        EnableSection14UI();
    }

    /// <summary>
    /// The reset button only applies to the mountain fact, so its visibility follows which fact is
    /// shown.
    /// </summary>
    void EnableSection14UI()
    {
        someFactsAboutPendulumClocks = contentSections[13].GetComponent<SomeFactsAboutPendulumClocks>();

        Button aboveMountainButton = root.Q<Button>("aboveMountainButton");
        Button insideMineButton = root.Q<Button>("insideMineButton");
        Button resetButton = root.Q<Button>("resetButton");

        aboveMountainButton.clicked += () =>
        {
            // Shown together with the mountain fact, because ResetAboveMountainFact is the only
            // action the reset button performs.
            resetButton.style.visibility = Visibility.Visible;
            someFactsAboutPendulumClocks.ShowAboveMountainFact();
        };

        insideMineButton.clicked += () =>
        {
            // Hidden for the mine fact, which has no reset action.
            resetButton.style.visibility = Visibility.Hidden;
            someFactsAboutPendulumClocks.ShowInsideMineFact(); 
        };

        resetButton.clicked += () =>
        {
            someFactsAboutPendulumClocks.ResetAboveMountainFact();
        };
    }


    async Task ConfigSection13(int buttonIndex) //Second pendulum
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8SecondPendulum");

        SetSectionContents(buttonIndex);
        EnableSection13UI();
    }

    /// <summary>
    /// Only the definition toggle is wired; the scene has no sliders or simulation buttons here.
    /// </summary>
    void EnableSection13UI()
    {
        secondPendulum = contentSections[12].GetComponent<SecondPendulum>();

        Button definitionButton = root.Q<Button>("definitionButton");
        Label definitionLabel = root.Q<Label>("definitionLabel");

        definitionButton.clicked += () =>
        {
            // The visibility toggle comes before the text assignment, so the label text is set on
            // every click whether the toggle shows or hides it.
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = secondPendulum.definition;
        };
    }

    async Task ConfigSection12(int buttonIndex) //Uses Of Simple Pendulum
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8UsesOfSimplePendulum");

        SetSectionContents(buttonIndex);
        EnableSection12UI();
    }

    /// <summary>
    /// Three buttons map directly to controller calls: the g demonstration, the height
    /// demonstration and a reset.
    /// </summary>
    void EnableSection12UI()
    {
        usesOfSimplePendulum = contentSections[11].GetComponent<UsesOfSimplePendulum>();

        Button determinationOfG = root.Q<Button>("gDeterminationButton");
        Button DeterminationOfHeight = root.Q<Button>("heightDeterminationButton");
        Button resetButton = root.Q<Button>("resetButton");

        determinationOfG.clicked += () =>
        {
            usesOfSimplePendulum.ShowDeterminationOfG();
        };

        DeterminationOfHeight.clicked += () =>
        {
            usesOfSimplePendulum.ShowDeterminationOfHeight();
        };

        resetButton.clicked += () =>
        {
            usesOfSimplePendulum.ResetSimulation();
        };
    }

    /// <summary>
    /// Serves two headings. For index 8 it loads the simple pendulum layout and still calls
    /// SetSectionContents(10); for any other index (10 through the switch) it loads the laws layout
    /// under that index. Both then run EnableSection11UI, which reads contentSections[10].
    /// </summary>
    async Task ConfigSection11(int buttonIndex) //Simple pendulum / laws of simple pendulum
    {
        SetMainCameraToPerspective();
        if (buttonIndex == 8) //simple pendulum
        {
            await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8SimplePendulum");
            SetSectionContents(10);
        }
        else
        {
            await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8LawsOfSimplePendulum");
            SetSectionContents(buttonIndex);
        }

        EnableSection11UI();
    }

    /// <summary>
    /// Four law buttons share one label; each click toggles it and then writes that law's text, so
    /// the label ends up showing the last law clicked.
    /// </summary>
    void EnableSection11UI() //Laws of simple pendulum
    {
        lawsOfSimplePendulumController = contentSections[10].GetComponent<LawsOfSimplePendulumController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

       Button firstLaw = root.Q<Button>("firstLawButton");
        Button secondLaw = root.Q<Button>("secondLawButton");
        Button thirdLaw = root.Q<Button>("thirdLawButton");
        Button fourthLaw = root.Q<Button>("fourthLawButton");

        firstLaw.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = lawsOfSimplePendulumController.firstLaw;
        };

        secondLaw.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = lawsOfSimplePendulumController.secondLaw;
        };

        thirdLaw.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = lawsOfSimplePendulumController.thirdLaw;
        };

        fourthLaw.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = lawsOfSimplePendulumController.fourthLaw;
        };

        // Length, drag, gravity and mass come from "tSlider", "vSlider", "gSlider" and "ySlider"
        // in that order.
        Slider tSlider = root.Q<Slider>("tSlider");
        Slider vSlider = root.Q<Slider>("vSlider");
        Slider gSlider = root.Q<Slider>("gSlider");
        Slider ySlider = root.Q<Slider>("ySlider");

        tSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            lawsOfSimplePendulumController.UpdateEffectiveLength(evt.newValue);
        });

        vSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            lawsOfSimplePendulumController.UpdateDrag(evt.newValue);
        });

        gSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            lawsOfSimplePendulumController.UpdateGravity(evt.newValue);
        });

        ySlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            lawsOfSimplePendulumController.UpdateMass(evt.newValue);
        });

        // Pushes the sliders' current values once after wiring, so the controller starts from what
        // the layout displays instead of waiting for the first change event.
        lawsOfSimplePendulumController.UpdateEffectiveLength(tSlider.value);
        lawsOfSimplePendulumController.UpdateDrag(vSlider.value);
        lawsOfSimplePendulumController.UpdateGravity(gSlider.value);
        lawsOfSimplePendulumController.UpdateMass(ySlider.value);
    }

    async Task ConfigSection10(int buttonIndex) //Simple Oscillatory Motion Equations
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8SimpleOscillatoryMotionEquations");

        SetSectionContents(buttonIndex);
        EnableSection10UI();
    }

    /// <summary>
    /// Five definition buttons share one label, as in the laws section; amplitude and frequency
    /// come from "tSlider" and "vSlider".
    /// </summary>
    void EnableSection10UI()  //Simple Oscillatory Motion Equations
    {
        simpleOscillatoryMotionEquations = contentSections[9].GetComponent<SimpleOscillatoryMotionEquations>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button timePeriodButton = root.Q<Button>("timePeriodButton");
        Button cvButton = root.Q<Button>("completeVibrationButton");
        Button fButton = root.Q<Button>("frequencyButton");
        Button eButton = root.Q<Button>("expansionButton");
        Button pButton = root.Q<Button>("phaseButton");

        timePeriodButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = simpleOscillatoryMotionEquations.timePeriodDefinition;
        };
        cvButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = simpleOscillatoryMotionEquations.completeVibrationDefinition;
        };
        fButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = simpleOscillatoryMotionEquations.frequencyDefinition;
        };
        eButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = simpleOscillatoryMotionEquations.expansionDefinition;
        };
        pButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = simpleOscillatoryMotionEquations.phaseDefinition;
        };

        Slider tSlider = root.Q<Slider>("tSlider");
        Slider vSlider = root.Q<Slider>("vSlider");

        tSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            simpleOscillatoryMotionEquations.UpdateAmplitude(evt.newValue);
        });

        vSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            simpleOscillatoryMotionEquations.UpdateFrequency(evt.newValue);
        });

        // Sends the initial slider positions to the controller so the plotted motion matches the
        // UI as soon as the section opens.
        simpleOscillatoryMotionEquations.UpdateAmplitude(tSlider.value);
        simpleOscillatoryMotionEquations.UpdateFrequency(vSlider.value);
    }
    /// <summary>
    /// Default case of SetASection. Unlike the numbered sections it skips SetSectionContents and
    /// does not read contentSections.
    /// </summary>
    async Task ConfigNonSimpleHarmonicMotion()
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8NonSimpleHarmonicMotion");

        EnableNonSimpleHarmonicMotionUI();
    }

    void EnableNonSimpleHarmonicMotionUI()  //Non Simple Harmonic Motion
    {
        // Looks the component up in the scene by type rather than by contentSections index, so
        // whichever NonsimpleHarmonicMotion instance Unity finds first is used.
        NonsimpleHarmonicMotion nonsimpleHarmonicMotion = FindFirstObjectByType<NonsimpleHarmonicMotion>();

        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");

        // Both buttons are made visible explicitly before use.
        startButton.style.visibility = Visibility.Visible;
        resetButton.style.visibility = Visibility.Visible;

        // Start and reset only set public flags on the component; no method is called here.
        startButton.clicked += () =>
        {
            nonsimpleHarmonicMotion.start = true;
        };

        resetButton.clicked += () =>
        {
            nonsimpleHarmonicMotion.reset = true;
        };
    }

    async Task ConfigSection6(int buttonIndex) //Simple Harmonic Motion 
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8SimpleHarmonicMotion");

        SetSectionContents(buttonIndex);
        EnableSection6UI();
    }

    /// <summary>
    /// Has no controller lookup: the button only toggles the label, and the label's text comes from
    /// the loaded layout.
    /// </summary>
    void EnableSection6UI() //Simple Harmonic Motion
    {
        Button definitionButton = root.Q<Button>("definitionButton");
        Label definitionLabel = root.Q<Label>("definitionLabel");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
        };
    }

    async Task ConfigSection5(int buttonIndex) // Non-oscillatory motion
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8NonOscillatoryMotion");

        SetSectionContents(buttonIndex);
        EnableSection5UI();
    }

    /// <summary>
    /// Each motion-type button toggles the shared label, writes that type's definition and asks the
    /// controller to show the matching sub-scene.
    /// </summary>
    void EnableSection5UI()
    {
        nonOscillatoryMotion = contentSections[4].GetComponent<NonOscillatoryMotion>();

        Button rotationalButton = root.Q<Button>("rotationalButton");
        Button linearButton = root.Q<Button>("linearButton");
        Button translationButton = root.Q<Button>("translationButton");
        Button circularButton = root.Q<Button>("circularButton");

        Label definitionLabel = root.Q<Label>("definitionLabel");

        rotationalButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = nonOscillatoryMotion.rotationalMotionDefinition;
            nonOscillatoryMotion.ShowRotationalMotionSection();
        };

        linearButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = nonOscillatoryMotion.linearMotionDefinition;
            nonOscillatoryMotion.ShowLinearMotionSection();
        };

        translationButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = nonOscillatoryMotion.translationMotionDefinition;
            nonOscillatoryMotion.ShowTranslationMotionSection();
        };

        circularButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = nonOscillatoryMotion.circularMotionDefinition;
            nonOscillatoryMotion.ShowCircularMotionSection();
        };

        // Counts the direct children of the section's root that are active themselves
        // (activeSelf), so a parent's state does not affect the count.
        int activeCount = 0;

        foreach(Transform child in contentSections[4].transform)
        {
            if (child.gameObject.activeSelf)
            {
                activeCount++;
            }
        }

        // If every child is inactive, the first child is switched on, so the section never opens
        // blank. This relies on the section root having at least one child.
        if(activeCount == 0)
        {
            contentSections[4].transform.GetChild(0).gameObject.SetActive(true);
        }
    }

    async Task ConfigSection4(int buttonIndex) //Oscillations demo
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8Oscillations");

        SetSectionContents(buttonIndex);
        EnableSection4UI();
    }

    /// <summary>
    /// Maps the amplitude and angular-frequency controls to "tSlider" and "vSlider". Unlike
    /// sections 10 and 11, no initial values are pushed, so the controller keeps its own values
    /// until a slider moves.
    /// </summary>
    void EnableSection4UI()
    {
        oscillationsController = contentSections[3].GetComponent<OscillationsController>();

        Slider amplitudeSlider = root.Q<Slider>("tSlider");
        Slider wSlider = root.Q<Slider>("vSlider");
        Toggle posGraphToggle = root.Q<Toggle>("positionToggle");
        Toggle velGraphToggle = root.Q<Toggle>("velocityToggle");
        Toggle accGraphToggle = root.Q<Toggle>("accelerationToggle");
        Toggle masterGraphToggle = root.Q<Toggle>("graphToggle");
        Button definitionButton = root.Q<Button>("definitionButton");
        Label definitionLabel = root.Q<Label>("definitionLabel");

        posGraphToggle.RegisterCallback<ChangeEvent<bool>>(e =>
        {
            oscillationsController.PositionGraphOnOff(e.newValue);
        });

        velGraphToggle.RegisterCallback<ChangeEvent<bool>>(e =>
        {
            oscillationsController.VelocityGraphOnOff(e.newValue);
        });

        accGraphToggle.RegisterCallback<ChangeEvent<bool>>(e =>
        {
            oscillationsController.AccelerationGraphOnOff(e.newValue);
        });

        // The master graph toggle calls GraphOnOff separately from the three per-graph toggles;
        // this code does not link their states.
        masterGraphToggle.RegisterCallback<ChangeEvent<bool>>(e =>
        {
            oscillationsController.GraphOnOff(e.newValue);
        });

        amplitudeSlider.RegisterCallback<ChangeEvent<float>>(e =>
        {
            oscillationsController.UpdateAmplitude(e.newValue);
        });

        wSlider.RegisterCallback<ChangeEvent<float>>(e =>
        {
            oscillationsController.SetW(e.newValue);
        });

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = oscillationsController.definition;
        };

    }

    async Task ConfigSection3(int buttonIndex) //Time Period and Frequency
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8TimePeriod");

        SetSectionContents(buttonIndex);
        EnableSection3UI();
    }

    /// <summary>
    /// Start and reset raise public flags on the TimePeriod component, in the same way as the
    /// non-simple harmonic motion section.
    /// </summary>
    void EnableSection3UI()
    {
        timePeriod = contentSections[2].GetComponent<TimePeriod>();

        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");
        Button definitionButton = root.Q<Button>("definitionButton");
        Label definitionLabel = root.Q<Label>("definitionLabel");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = timePeriod.definition;
        };

        startButton.clicked += () =>
        {
            timePeriod.start = true;
        };

        resetButton.clicked += () =>
        {
            timePeriod.reset = true;
        };
    }
    /// <summary>
    /// Loads the layout and records the section contents only; no controls are wired and no
    /// controller reference is cached.
    /// </summary>
    async Task ConfigSection2(int buttonIndex) //Graphical analysis
    {
        SetMainCameraToOrthographic();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8Motion");

        SetSectionContents(buttonIndex);
    }

    /// <summary>
    /// Also called directly with 0 by Start_UIToolkit, so this is the first section shown on that
    /// startup path.
    /// </summary>
    async Task ConfigSection1(int buttonIndex)
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch8Periodicity");

        SetSectionContents(buttonIndex);
        EnableSection1UI();
    }

    /// <summary>
    /// The general definition button and the spatial and temporal buttons share one label; the
    /// spatial and temporal buttons also switch the controller's displayed contents.
    /// </summary>
    void EnableSection1UI()
    {
        periodicityController = contentSections[0].GetComponent<PeriodicityController>();

        Button   definitionButton = root.Q<Button>("definitionButton");
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button spatialButton = root.Q<Button>("spatialPeriodicityButton");
        Button temporalButton = root.Q<Button>("temporalPeriodicityButton");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = periodicityController.definition;
        };

        spatialButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = periodicityController.spatialPeriodicityDefinition;
            periodicityController.ShowSpatialContents();
        };

        temporalButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = periodicityController.temporalPeriodicityDefinition;
            periodicityController.ShowTemporalContents();
        };
    }

}
