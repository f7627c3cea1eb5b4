/*
 * Drives a physics chapter whose section indices 0 to 11 each load their own content and wire that
 * content's UI Toolkit buttons, toggles and sliders to a simulation controller. A section is
 * chosen either by the chapter manager's onSectionChanged event or by name through SetASection.
 * SetASection is the single dispatch point: it skips a repeat of the current index, resets the
 * main camera, starts the matching ConfigSectionN and updates the PDF page info. Each
 * ConfigSectionN awaits the content swap, calls SetSectionContents, and then runs its
 * EnableSectionNUI. EnableSectionNUI fetches the controller from contentSections at the same index
 * and registers the UI callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Holds one cached controller per section and one selected index, and relies on the parent for
/// root, sectionNames, contentSections, ReplaceContentsAsync and the definition panel.
/// </summary>
public class PhysHSCPart2Ch7UIDocManager : ChapterUIDocManagerParent
{
    /// <summary>
    /// Each section controller field is assigned only inside its EnableSectionNUI and read inside
    /// the callbacks registered there, so a callback uses whatever controller the field holds at
    /// the moment it fires.
    /// </summary>
    private Sec1ElectromagneticWaveController sec1ElectromagneticWaveController;
    private Sec2PoyntingVectorController sec2PoyntingVectorController;
    private Sec3ElectromagneticSpectrumController sec3ElectromagneticSpectrumController;
    private Sec4WaveandWavefrontController sec4WaveandWavefrontController;
    private Sec5HuygensPrincipleController sec5HuygensPrincipleController;
    private Sec6HuygensPrincipleReflectionRefractionofLightController sec6HuygensPrincipleReflectionRefractionofLightController;
    private Sec7CriticalAngleandTotalInternalReflectionController sec7CriticalAngleandTotalInternalReflectionController;
    private Sec8InterferenceofLightController sec8InterferenceofLightController;
    private Sec9YoungsDoubleSlitExperimentController sec9YoungsDoubleSlitExperimentController;
    private Sec10DiffractionofLightController sec10DiffractionofLightController;
    private Sec11DiffractionGratingController sec11DiffractionGratingController;
    private Sec12CoherenceofLightController sec12CoherenceofLightController;
    /// <summary>
    /// Source of both onSectionChanged and the section index opened at startup; Awake falls back to
    /// the component on the same GameObject when the inspector leaves it empty.
    /// </summary>
    [SerializeField] private PhysSSCHSCChapterManager PhysSSCHSCChapterManager;


    /// <summary>
    /// Chooses the startup path in Start: true waits a frame and opens the chapter manager's
    /// initial section, false loads section 0 at once through the UI Toolkit path.
    /// </summary>
    [SerializeField]
    private bool useUGUI = true;
    /// <summary>
    /// Starts at -1 so the first SetASection call with a valid name passes the repeat check and
    /// loads its section.
    /// </summary>
    private int selectedButtonIndex = -1;
    /// <summary>
    /// Prefix joined to each section's content name, e.g. "Ch7/" +
    /// "PhysPart2Ch7Sec1ElectromagneticWave" gives the path handed to ReplaceContentsAsync.
    /// </summary>
    private static string FILE_PATH = "Ch7/";
    /// <summary>
    /// Awake runs before OnEnable, so the fallback lookup fills the manager field before OnEnable
    /// subscribes to its event.
    /// </summary>
    private void Awake()
    {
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
    /// Forwards the raw index; SetASection_ByIndex drops any index outside sectionNames, so the
    /// event can't select a missing section.
    /// </summary>
    private void OnSectionChanged(int sectionIndex)
    {
        SetASection_ByIndex(sectionIndex);
    }
    /// <summary>
    /// Only one startup path runs: the UGUI branch returns after starting its coroutine.
    /// </summary>
    protected void Start()
    {

        if (useUGUI)
        {
            StartCoroutine(Start_UGUI());
            return;
        }
        Start_UIToolkit();
    }

    /// <summary>
    /// Calls ConfigSection1 directly instead of going through SetASection, so selectedButtonIndex
    /// stays -1 and the camera is not reset. Its returned task is not awaited here, so
    /// UpdatePageInfo(0) can run before the content has finished loading.
    /// </summary>
    private void Start_UIToolkit()
    {
        // InitAChapter must come before any section is configured, because the section lookups
        // below read the parent's chapter data.
        InitAChapter();
        ConfigSection1(0);
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    private IEnumerator Start_UGUI()
    {
        // Defers the rest to the next frame, after the Start methods of objects present at load
        // have run, before the chapter is initialised and the manager's initial index is read.
        yield return null;
        InitAChapter();
        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());
        // StopAllCoroutines halts every coroutine running on this behaviour, not only this one,
        // which ends right after anyway.
        StopAllCoroutines();
    }

    /// <summary>
    /// Turns an index into a name and guards the range; e.g. with 12 names, 12 or -1 returns before
    /// the camera or selection is touched.
    /// </summary>
    private void SetASection_ByIndex(int buttonIndex)
    {
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count)
        {
            return;
        }
        // SetASection maps the name back through IndexOf. If sectionNames held a name twice, the
        // later index would therefore open the section at the first position.
        SetASection(sectionNames[buttonIndex]);
    }

    /// <summary>
    /// Mirrors OnEnable so a disabled manager stops reacting to section changes and each enable
    /// adds exactly one subscription.
    /// </summary>
    private void OnDisable()
    {
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }

    /// <summary>
    /// Resolves the name to an index, blocks reloading the section already shown, resets the camera
    /// and then dispatches. A name not in sectionNames gives -1, which reaches the default case.
    /// </summary>
    protected override void SetASection(string buttonName)
    {
        int buttonIndex = sectionNames.IndexOf(buttonName);
        //remove repeated button clicks, just in case. 
        if (selectedButtonIndex == buttonIndex)
        {
            return;
        }
        // The index is stored before the content loads, so a second request for the same section
        // arriving mid-load is ignored.
        selectedButtonIndex = buttonIndex;
        //reset camera
        Camera.main.transform.position = new Vector3(0f, Camera.main.transform.position.y,
          Camera.main.transform.position.z);
        Camera.main.orthographic = false;

        // The ConfigSectionN tasks are started but not awaited, so the switch moves on as soon as
        // each one reaches an await that has not yet completed.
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
            


            // Indices with no case, such as -1 from an unknown name, load nothing, yet
            // UpdatePageInfo below still receives that index.
            default:
                break;
        }
        // The null-conditional call skips the page update when no _pdfDynamicSetup is set.
        _pdfDynamicSetup?.UpdatePageInfo(buttonIndex);
    }


    /// <summary>
    /// Same order as every ConfigSectionN: swap content, set section contents for this index, then
    /// wire the UI, so the root queries run against the loaded layout.
    /// </summary>
    async Task ConfigSection1(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch7Sec1ElectromagneticWave");
        SetSectionContents(buttonIndex);
        EnableSection1UI();
        // Set after the await, so it overrides the perspective mode SetASection applied before
        // dispatching.
        Camera.main.orthographic = true;
    }

    /// <summary>
    /// Caches the section 1 controller from contentSections[0], then hooks the definition button,
    /// four visibility toggles and a start/stop button to it.
    /// </summary>
    private void EnableSection1UI()
    {
        sec1ElectromagneticWaveController = contentSections[0].GetComponent<Sec1ElectromagneticWaveController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("definitionButton");
        Button startButton = root.Q<Button>("startButton");
        // The button text doubles as the play state, with "Stop" shown while the wave moves; the
        // click handler below reads it to decide what to do.
        startButton.text = "Stop";
        Toggle emwaveToggle = root.Q<Toggle>("variableToggle");
        Toggle electricFieldToggle = root.Q<Toggle>("variableToggle2");
        Toggle magneticFieldToggle = root.Q<Toggle>("variableToggle3");
        Toggle arrowsToggle = root.Q<Toggle>("variableToggle4");

        definitionButton.clicked += () =>
        {
            Definition(definitionLabel, sec1ElectromagneticWaveController.definition);
        };

        // Each toggle passes its new checked state together with a fixed object index from 1 to 4;
        // no toggle here uses index 0.
        emwaveToggle.RegisterValueChangedCallback(bVal =>
        {
            int index = 1; //EMWaveBody
            sec1ElectromagneticWaveController.SetEMWaveObjsActiveStatus(index, bVal.newValue);
        });
        electricFieldToggle.RegisterValueChangedCallback(bVal =>
        {
            int index = 2; //ElectricField
            sec1ElectromagneticWaveController.SetEMWaveObjsActiveStatus(index, bVal.newValue);
        });
        magneticFieldToggle.RegisterValueChangedCallback(bVal =>
        {
            int index = 3; //MagneticField
            sec1ElectromagneticWaveController.SetEMWaveObjsActiveStatus(index, bVal.newValue);
        });
        arrowsToggle.RegisterValueChangedCallback(bVal =>
        {
            int index = 4; //Arrows
            sec1ElectromagneticWaveController.SetEMWaveObjsActiveStatus(index, bVal.newValue);
        });

        // Example: while the text is "Stop", a click sets wave speed to 0 and the text becomes
        // "Start". The next click sets speed 0.5 and the text returns to "Stop".
        startButton.RegisterCallback<ClickEvent>(evt =>
        {
            if (startButton.text == "Start")
            {
                sec1ElectromagneticWaveController.ElectroMagneticWaves.SetWaveSpeed(0.5f);
            }
            else
            {
                sec1ElectromagneticWaveController.ElectroMagneticWaves.SetWaveSpeed(0f);
            }
            startButton.text = startButton.text == "Start" ? "Stop" : "Start";
        });
    }


    /// <summary>
    /// Loads the content for index 1 and, like section 1, switches the camera to orthographic after
    /// loading.
    /// </summary>
    async Task ConfigSection2(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch7Sec2PoyntingVector");
        SetSectionContents(buttonIndex);
        EnableSection2UI();
        Camera.main.orthographic = true;
    }

    /// <summary>
    /// Mirrors EnableSection1UI element for element but targets the section 2 controller, taken
    /// from contentSections[1].
    /// </summary>
    private void EnableSection2UI()
    {
        sec2PoyntingVectorController = contentSections[1].GetComponent<Sec2PoyntingVectorController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("definitionButton");
        Button startButton = root.Q<Button>("startButton");
        // As in section 1, "Stop" marks a running wave, and the click handler toggles speed
        // between 0.5 and 0 from this text.
        startButton.text = "Stop";
        Toggle emwaveToggle = root.Q<Toggle>("variableToggle");
        Toggle electricFieldToggle = root.Q<Toggle>("variableToggle2");
        Toggle magneticFieldToggle = root.Q<Toggle>("variableToggle3");
        Toggle arrowsToggle = root.Q<Toggle>("variableToggle4");

        definitionButton.clicked += () =>
        {
            Definition(definitionLabel, sec2PoyntingVectorController.definition);
        };

        emwaveToggle.RegisterValueChangedCallback(bVal =>
        {
            int index = 1; //EMWaveBody
            sec2PoyntingVectorController.SetEMWaveObjsActiveStatus(index, bVal.newValue);
        });
        electricFieldToggle.RegisterValueChangedCallback(bVal =>
        {
            int index = 2; //ElectricField
            sec2PoyntingVectorController.SetEMWaveObjsActiveStatus(index, bVal.newValue);
        });
        magneticFieldToggle.RegisterValueChangedCallback(bVal =>
        {
            int index = 3; //MagneticField
            sec2PoyntingVectorController.SetEMWaveObjsActiveStatus(index, bVal.newValue);
        });
        arrowsToggle.RegisterValueChangedCallback(bVal =>
        {
            int index = 4; //Arrows
            sec2PoyntingVectorController.SetEMWaveObjsActiveStatus(index, bVal.newValue);
        });

        startButton.RegisterCallback<ClickEvent>(evt =>
        {
            if (startButton.text == "Start")
            {
                sec2PoyntingVectorController.ElectroMagneticWaves.SetWaveSpeed(0.5f);
            }
            else
            {
                sec2PoyntingVectorController.ElectroMagneticWaves.SetWaveSpeed(0f);
            }
            startButton.text = startButton.text == "Start" ? "Stop" : "Start";
        });
    }

    /// <summary>
    /// Loads the content for index 2; the camera stays in the perspective mode SetASection set.
    /// </summary>
    async Task ConfigSection3(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch7Sec3ElectromagneticSpectrum");
        SetSectionContents(buttonIndex);
        EnableSection3UI();
    }

    /// <summary>
    /// Hands the two value labels to the controller's WaveView so the controller writes wavelength
    /// and frequency itself; this method only adds the definition button.
    /// </summary>
    private void EnableSection3UI()
    {
        sec3ElectromagneticSpectrumController = contentSections[2].GetComponent<Sec3ElectromagneticSpectrumController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Label waveLengthValue = root.Q<Label>("waveLengthValue");
        Label frequencyValue = root.Q<Label>("frequencyValue");
        Button definitionButton = root.Q<Button>("defButton");

        sec3ElectromagneticSpectrumController.WaveView.InitializeLabelFields(waveLengthValue, frequencyValue);

        definitionButton.clicked += () =>
        {
            Definition(definitionLabel, sec3ElectromagneticSpectrumController.definition);
        };

    }

    /// <summary>
    /// Loads the content for index 3 and wires its UI once loading completes.
    /// </summary>
    async Task ConfigSection4(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch7Sec4WaveandWavefront");
        SetSectionContents(buttonIndex);
        EnableSection4UI();
    }

    /// <summary>
    /// Seeds two sliders from the circular wave's current values, then forwards slider changes,
    /// start/stop, reset and two definition buttons to the controller.
    /// </summary>
    private void EnableSection4UI()
    {
        sec4WaveandWavefrontController = contentSections[3].GetComponent<Sec4WaveandWavefrontController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("defButton");
        Button var1DefButton = root.Q<Button>("variable1DefButton");
        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");
        startButton.text = "Stop";

        Slider wavefrontPositionSlider = root.Q<Slider>("variableSliderR");
        Slider amplitudeSlider = root.Q<Slider>("variableSliderR2");

        (float amplitude,float dWaveFrontPosition) = sec4WaveandWavefrontController.CircularWaveController.GetAmplitudeWavefront();
        // GetAmplitudeWavefront returns amplitude first and wavefront position second. The sliders
        // are seeded before their callbacks exist, so seeding does not feed the values back into
        // the controller.
        wavefrontPositionSlider.value = dWaveFrontPosition;
        amplitudeSlider.value = amplitude;


        wavefrontPositionSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dFrontPosition = evt.newValue;
            sec4WaveandWavefrontController.CircularWaveController.SetWaveFrontPosition(dFrontPosition);
        });

        amplitudeSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dAmplitude = evt.newValue;
            sec4WaveandWavefrontController.CircularWaveController.SetAmplituden(dAmplitude);
        });

        definitionButton.RegisterCallback<ClickEvent>(evt =>
        {
            Definition(definitionLabel, sec4WaveandWavefrontController.definition);
        });

        // Text-driven toggle: "Start" resumes the wave and "Stop" pauses it, and the label flips
        // after each click, starting from "Stop".
        startButton.RegisterCallback<ClickEvent>(evt =>
        {
            if (startButton.text == "Start")
            {
                sec4WaveandWavefrontController.CircularWaveController.ResumeWave();
            }
            else
            {
                sec4WaveandWavefrontController.CircularWaveController.PauseWave();
            }
            startButton.text = startButton.text == "Start" ? "Stop" : "Start";
        });


        // Reset does not touch the start button text, so the label keeps whatever play state it
        // showed before.
        resetButton.RegisterCallback<ClickEvent>(evt =>
        {
            sec4WaveandWavefrontController.CircularWaveController.ResetWave();
        });

        var1DefButton.clicked += () =>
        {
            Definition(definitionLabel, sec4WaveandWavefrontController.definitionWaveFront);
        };
    }

    /// <summary>
    /// Loads the content for index 4 and wires its UI once loading completes.
    /// </summary>
    async Task ConfigSection5(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch7Sec5HuygensPrinciple");
        SetSectionContents(buttonIndex);
        EnableSection5UI();
    }

    /// <summary>
    /// Binds definition, start/stop and reset buttons to the Huygens particle wave simulation held
    /// by the section 5 controller.
    /// </summary>
    private void EnableSection5UI()
    {
        sec5HuygensPrincipleController = contentSections[4].GetComponent<Sec5HuygensPrincipleController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("defButton");
        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");

        definitionButton.clicked += () =>
        {
            Definition(definitionLabel, sec5HuygensPrincipleController.definition);
        };

        startButton.RegisterCallback<ClickEvent>(evt =>
        {
            // The simulation's own paused flag is read and its negation is passed on. The label is
            // flipped separately, and its first text comes from the loaded layout because it is
            // not set here.
            bool isPaused = sec5HuygensPrincipleController.ParticleWaveHuygensPrinciple.IsPaused();
            sec5HuygensPrincipleController.ParticleWaveHuygensPrinciple.SetSimulationStatus(!isPaused);
            startButton.text = startButton.text == "Start" ? "Stop" : "Start";
        });


        resetButton.RegisterCallback<ClickEvent>(evt =>
        {
            sec5HuygensPrincipleController.ParticleWaveHuygensPrinciple.ResetSimulation();
        });
    }
    /// <summary>
    /// Loads the content for index 5 and wires its UI once loading completes.
    /// </summary>
    async Task ConfigSection6(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch7Sec6HuygensPrincipleandReflectionofLight");
        SetSectionContents(buttonIndex);
        EnableSection6UI();
    }

    /// <summary>
    /// Two definition buttons share one label, and start/stop and reset go straight to the section
    /// 6 controller.
    /// </summary>
    private void EnableSection6UI()
    {
        sec6HuygensPrincipleReflectionRefractionofLightController = contentSections[5].GetComponent<Sec6HuygensPrincipleReflectionRefractionofLightController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("defButton");
        Button var1DefButton = root.Q<Button>("variable1DefButton");
        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");

        definitionButton.clicked += () =>
        {
            Definition(definitionLabel, sec6HuygensPrincipleReflectionRefractionofLightController.definition);
        };

        var1DefButton.clicked += () =>
        {
            Definition(definitionLabel, sec6HuygensPrincipleReflectionRefractionofLightController.defRefrac);
        };

        startButton.RegisterCallback<ClickEvent>(evt =>
        {
            // Passes the current paused flag as is, unlike section 5, which passes its negation;
            // the label is flipped regardless of the result.
            bool isPaused = sec6HuygensPrincipleReflectionRefractionofLightController.IsPaused();
            sec6HuygensPrincipleReflectionRefractionofLightController.PausePlay(isPaused);
            startButton.text = startButton.text == "Start" ? "Stop" : "Start";
        });


        resetButton.RegisterCallback<ClickEvent>(evt =>
        {
            sec6HuygensPrincipleReflectionRefractionofLightController.ResetSimulation();
        });
    }
    /// <summary>
    /// Loads the content for index 6 and wires its UI once loading completes.
    /// </summary>
    async Task ConfigSection7(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec7CriticalAngleandTotalInternalReflection");
        SetSectionContents(buttonIndex);
        EnableSection7UI();
    }

    /// <summary>
    /// Sets up the angle slider and two definition buttons for the section 7 controller.
    /// </summary>
    private void EnableSection7UI()
    {
        sec7CriticalAngleandTotalInternalReflectionController = contentSections[6].GetComponent<Sec7CriticalAngleandTotalInternalReflectionController>();
        
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("defButton");
        Button var1DefButton = root.Q<Button>("variable1DefButton");
        Button var2DefButton = root.Q<Button>("variable2DefButton");
        Slider thetaCritSlider = root.Q<Slider>("variableSliderR");
        // The slider range is set in code as lowValue 117 and highValue 50, and the value starts
        // at 117. Because the callback is registered afterwards, this starting value is not sent
        // to SetArcTransform.
        thetaCritSlider.lowValue = 117;
        thetaCritSlider.highValue = 50;
        thetaCritSlider.value = thetaCritSlider.lowValue;
        

        definitionButton.clicked += () =>
        {
            Definition(definitionLabel, sec7CriticalAngleandTotalInternalReflectionController.criticalAngleDefinition);
        };
        var1DefButton.clicked += () =>
        {
            Definition(definitionLabel, sec7CriticalAngleandTotalInternalReflectionController.totalReflectionDefinition);
        };

        // Each slider change sends the raw float to SetArcTransform with no clamping or rounding
        // here.
        thetaCritSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float thetaCrit = evt.newValue;
            sec7CriticalAngleandTotalInternalReflectionController.SetArcTransform(thetaCrit);
        });

    }

    /// <summary>
    /// Loads the content for index 7 and wires its UI once loading completes.
    /// </summary>
    async Task ConfigSection8(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch7Sec8InterferenceofLight");
        SetSectionContents(buttonIndex);
        EnableSection8UI();
    }

    /// <summary>
    /// Four sliders, start/stop, reset and four definition buttons for the interference demo. Wave
    /// settings go to WaveInterferenceController, while emitter spacing goes to the section
    /// controller itself.
    /// </summary>
    private void EnableSection8UI()
    {
        sec8InterferenceofLightController = contentSections[7].GetComponent<Sec8InterferenceofLightController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("defButton");
        Button var1DefButton = root.Q<Button>("variable1DefButton");
        Button var2DefButton = root.Q<Button>("variable2DefButton");
        Button var3DefButton = root.Q<Button>("variable3DefButton");
        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");

        // Starts as "Stop"; the handler below flips the text after each StartStopWaves call
        // without reading the waves' actual state.
        startButton.text = "Stop";
        Slider wavelengthSlider = root.Q<Slider>("variableSliderR");
        Slider amplitudeSlider = root.Q<Slider>("variableSliderR2");
        Slider waveSpeedSlider = root.Q<Slider>("variableSliderR3");
        Slider emitterDistanceSlider = root.Q<Slider>("variableSliderR4");

        wavelengthSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dWaveLength = evt.newValue;
            sec8InterferenceofLightController.WaveInterferenceController.SetWavelength(dWaveLength);
        });

        amplitudeSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dAmplitude = evt.newValue;
            sec8InterferenceofLightController.WaveInterferenceController.SetAmplitude(dAmplitude);
        });
        waveSpeedSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dWaveSpeed = evt.newValue;
            sec8InterferenceofLightController.WaveInterferenceController.SetWaveSpeed(dWaveSpeed);
        });

        emitterDistanceSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dEmitterDistance = evt.newValue;
            sec8InterferenceofLightController.SetEmittersDistance(dEmitterDistance);
        });


        startButton.RegisterCallback<ClickEvent>(evt =>
        {
            sec8InterferenceofLightController.WaveInterferenceController.StartStopWaves();
            startButton.text = startButton.text == "Start" ? "Stop" : "Start";
        });

        // Restarting leaves the start button label unchanged.
        resetButton.RegisterCallback<ClickEvent>(evt =>
        {
            sec8InterferenceofLightController.WaveInterferenceController.RestartWaves();
        });


        // All four definition buttons write into the same label, so the latest click decides the
        // text shown.
        definitionButton.clicked += () =>
        {
            Definition(definitionLabel, sec8InterferenceofLightController.sourceDef);
        };
        var1DefButton.clicked += () =>
        {
            Definition(definitionLabel, sec8InterferenceofLightController.interfDef);
        };

        var2DefButton.clicked += () =>
        {
            Definition(definitionLabel, sec8InterferenceofLightController.consInterfDef);
        };

        var3DefButton.clicked += () =>
        {
            Definition(definitionLabel, sec8InterferenceofLightController.desInterfDef);
        };
    }

    /// <summary>
    /// Loads the content for index 8 and wires its UI once loading completes.
    /// </summary>
    async Task ConfigSection9(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch7Sec9YoungsDoubleSlitExperiment");
        SetSectionContents(buttonIndex);
        EnableSection9UI();
    }

    /// <summary>
    /// Five sliders forward raw values to the double slit simulation; this section has no start or
    /// reset button.
    /// </summary>
    private void EnableSection9UI()
    {
        sec9YoungsDoubleSlitExperimentController = contentSections[8].GetComponent<Sec9YoungsDoubleSlitExperimentController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("defButton");

        Slider frequencySlider = root.Q<Slider>("variableSliderR");
        Slider amplitudeSlider = root.Q<Slider>("variableSliderR2");
        Slider wallPositionSlider = root.Q<Slider>("variableSliderR3");
        Slider seperationSlider = root.Q<Slider>("variableSliderR4");
        Slider widthSlider = root.Q<Slider>("variableSliderR5");

        definitionButton.clicked += () =>
        {
            Definition(definitionLabel, sec9YoungsDoubleSlitExperimentController.definition);
        };

        frequencySlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dFrequencyValue = evt.newValue;
            sec9YoungsDoubleSlitExperimentController.DoubleSlitController.SetFrequency(dFrequencyValue);
        });

        amplitudeSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dAmplitudeValue = evt.newValue;
            sec9YoungsDoubleSlitExperimentController.DoubleSlitController.SetAmplitude(dAmplitudeValue);
        });

        wallPositionSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dWallPositionValue = evt.newValue;
            sec9YoungsDoubleSlitExperimentController.DoubleSlitController.SetWallPosition(dWallPositionValue);
        });

        seperationSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dSlitSeperationValue = evt.newValue;
            sec9YoungsDoubleSlitExperimentController.DoubleSlitController.SetSlitSeperation(dSlitSeperationValue);
        });

        widthSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dSlitWidthValue = evt.newValue;
            sec9YoungsDoubleSlitExperimentController.DoubleSlitController.SetSlitWidth(dSlitWidthValue);
        });

    }

    /// <summary>
    /// Loads the content for index 9 and wires its UI once loading completes.
    /// </summary>
    async Task ConfigSection10(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch7Sec10DiffractionofLight");
        SetSectionContents(buttonIndex);
        EnableSection10UI();
    }

    /// <summary>
    /// Three sliders, for wavelength, diameter and eccentricity, feed the diffraction simulation
    /// directly, alongside one definition button.
    /// </summary>
    private void EnableSection10UI()
    {
        sec10DiffractionofLightController = contentSections[9].GetComponent<Sec10DiffractionofLightController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("defButton");

        Slider wavelengthSlider = root.Q<Slider>("variableSliderR");
        Slider diameterSlider = root.Q<Slider>("variableSliderR2");
        Slider eccentricitySlider = root.Q<Slider>("variableSliderR3");


        definitionButton.clicked += () =>
        {
            Definition(definitionLabel, sec10DiffractionofLightController.definition);
        };

        wavelengthSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dWavelengthValue = evt.newValue;
            sec10DiffractionofLightController.LightDiffractionController.SetWavelength(dWavelengthValue);
        });

        diameterSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dDiameterValue = evt.newValue;
            sec10DiffractionofLightController.LightDiffractionController.SetDiameter(dDiameterValue);

        });

        eccentricitySlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dEccentricityValue = evt.newValue;
            sec10DiffractionofLightController.LightDiffractionController.SetEccentricity(dEccentricityValue);
        });

    }

    /// <summary>
    /// Loads the content for index 10 and wires its UI once loading completes.
    /// </summary>
    async Task ConfigSection11(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch7Sec11DiffractionGrating");
        SetSectionContents(buttonIndex);
        EnableSection11UI();
    }

    /// <summary>
    /// Each grating slider updates both the DiffractionGrating simulation and the section
    /// controller, except wavelength, which only the simulation receives.
    /// </summary>
    private void EnableSection11UI()
    {
        sec11DiffractionGratingController = contentSections[10].GetComponent<Sec11DiffractionGratingController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("defButton");

        Slider N_value = root.Q<Slider>("variableSliderR");
        Slider d_value = root.Q<Slider>("variableSliderR2");
        Slider a_value = root.Q<Slider>("variableSliderR3");
        Slider wavelengthSlider = root.Q<Slider>("variableSliderR4");

       
        N_value.RegisterCallback<ChangeEvent<float>>(evt =>
        {

            float dNValue = evt.newValue;
            // The float is truncated toward zero, e.g. 3.9 becomes 3 slits; both calls get the
            // same integer.
            sec11DiffractionGratingController.DiffractionGrating.SetNumSlits((int)dNValue);
            sec11DiffractionGratingController.SetSlitNumbers((int)dNValue);
        });

        d_value.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dDValue = evt.newValue;
            sec11DiffractionGratingController.DiffractionGrating.SetSlitSeperation(dDValue);
            sec11DiffractionGratingController.SetSlitSeperation(dDValue);
        });

        a_value.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dAValue = evt.newValue;
            sec11DiffractionGratingController.DiffractionGrating.SetSlitWidth(dAValue);
            sec11DiffractionGratingController.SlitWidth(dAValue);
        });
        wavelengthSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dWavelengthValue = evt.newValue;
            sec11DiffractionGratingController.DiffractionGrating.SetWavelength(dWavelengthValue);
        });
        definitionButton.clicked += () =>
        {
            Definition(definitionLabel, sec11DiffractionGratingController.definition);
        };
    }

    /// <summary>
    /// Loads the content for index 11 and wires its UI once loading completes.
    /// </summary>
    async Task ConfigSection12(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch7Sec12CoherenceofLight");
        SetSectionContents(buttonIndex);
        EnableSection12UI();
    }

    /// <summary>
    /// Routes three polarizer angles plus wavelength and amplitude to the polarization controller.
    /// </summary>
    private void EnableSection12UI()
    {
        sec12CoherenceofLightController = contentSections[11].GetComponent<Sec12CoherenceofLightController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("defButton");

        Slider polarFilter1Slider = root.Q<Slider>("variableSliderR");
        Slider wavelengthSlider = root.Q<Slider>("variableSliderR2");
        Slider amplitudeSlider = root.Q<Slider>("variableSliderR3");
        Slider polarFilter2Slider = root.Q<Slider>("variableSliderR4");
        Slider polarFilter3Slider = root.Q<Slider>("variableSliderR5");

        // Polarizer indices follow slider order: variableSliderR drives 0, variableSliderR4 drives
        // 1 and variableSliderR5 drives 2, while sliders R2 and R3 carry wavelength and amplitude.
        polarFilter1Slider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dPolarRot1 = evt.newValue;
            sec12CoherenceofLightController.PolarizationController.RotatePolarizer(0, dPolarRot1);
        });
        polarFilter2Slider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dPolarRot2 = evt.newValue;
            sec12CoherenceofLightController.PolarizationController.RotatePolarizer(1, dPolarRot2);
        });
        polarFilter3Slider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dPolarRot3 = evt.newValue;
            sec12CoherenceofLightController.PolarizationController.RotatePolarizer(2, dPolarRot3);
        });
        wavelengthSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {

            float dWaveLenghtValue = evt.newValue;
            sec12CoherenceofLightController.PolarizationController.UpdateWavelength(dWaveLenghtValue);
        });
        amplitudeSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float dAmplitudeValue = evt.newValue;

            sec12CoherenceofLightController.PolarizationController.UpdateAmplitude(dAmplitudeValue);
        });

       
       
       
            definitionButton.clicked += () =>
            {
                Definition(definitionLabel, sec12CoherenceofLightController.definition);
            };
    }

    /// <summary>
    /// Shared by every section: the label first goes through the parent's ShowHideDefinition, and
    /// then its text is replaced with the given definition.
    /// </summary>
    void Definition(Label definitionLebel, string definition)
    {
        ShowHideDefinition(definitionLebel);
        definitionLebel.text = definition;
    }

}
