/*
 * Drives the sixteen sections of a wave and sound physics chapter. A section index, from the
 * chapter manager's onSectionChanged event or from startup, is mapped through sectionNames to one
 * of sixteen ConfigSection methods. Each of those awaits ReplaceContentsAsync with a "Ch9/" asset
 * path, calls SetSectionContents, then runs a matching EnableSectionUI method. That method takes
 * the simulation controller from contentSections at the same index and wires named UI Toolkit
 * buttons, sliders, float fields and toggles under root to lambdas that show definition text and
 * push values into that controller. Startup takes either a coroutine, deferred by one frame, that
 * opens the manager's initial section, or a direct path that always opens the first section,
 * depending on useUGUI.
 */
using DG.Tweening;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;


/// <summary>
/// root, sectionNames, contentSections, _pdfDynamicSetup, ReplaceContentsAsync, SetSectionContents,
/// ShowHideDefinition and InitAChapter are used here but not declared in this class, so they come
/// from ChapterUIDocManagerParent.
/// </summary>
public class PhysHscPart1Ch9UIDocManager : ChapterUIDocManagerParent
{
    /// <summary>
    /// Read once in Start. True runs the coroutine path that opens the chapter manager's initial
    /// section. False runs the direct path that opens index 0 and sets page info 0.
    /// </summary>
    [SerializeField] bool useUGUI = true;
    /// <summary>
    /// Folder prefix joined to each section's asset name. For example, "Ch9/" + "PhysPart1Ch9Wave"
    /// gives "Ch9/PhysPart1Ch9Wave". Because the field is static, changing it affects every
    /// instance of this manager.
    /// </summary>
    static string FILE_PATH = "Ch9/";

    /// <summary>
    /// One cached controller per section, assigned from contentSections when that section's UI is
    /// enabled. Handlers reference these fields rather than locals, so they read whatever the field
    /// holds at the moment the event fires.
    /// </summary>
    WaveController waveController;
    WaveAndEnergyController waveAndEnergyController;
    WaveVelocityandWavelengthController waveVelocityandWavelengthController;
    TypesofWavesController typesofWavesController;
    ProgressiveWaveController progressiveWaveController;
    WaveReflectionController waveReflectionController;
    StationaryWaveController stationaryWaveController;
    FreeandForcedVibrationsController freeandForcedVibrationsController;
    ResonanceController resonanceController;
    WaveIntensityController waveIntensityController;
    MediumIntensityandIntensityIndexController mediumIntensityandIntensityIndexController;
    PitchofSoundController pitchofSoundController;
    BeatFormationTechniqueController beatFormationTechniqueController;
    AudibleSoundController audibleSoundController;
    HarmonicsandMusicalScaleController harmonicsandMusicalScaleController;
    VibrationofAirColumnController vibrationofAirColumnController;
    /// <summary>
    /// Source of section-change events and of the initial section index. If it is left empty in the
    /// Inspector, Awake looks for the component on the same GameObject.
    /// </summary>
    [SerializeField] PhysSSCHSCChapterManager PhysSSCHSCChapterManager;

    /// <summary>
    /// Unity runs Awake before OnEnable, so this fallback lookup has finished before OnEnable
    /// subscribes. If neither the Inspector nor GetComponent supplies the manager, the subscription
    /// in OnEnable hits a null reference.
    /// </summary>
    void Awake()
    {
        if (PhysSSCHSCChapterManager == null)
        {
            PhysSSCHSCChapterManager = GetComponent<PhysSSCHSCChapterManager>();
        }
    }

    void OnEnable()
    {
        // The subscription is made on every enable and removed again in OnDisable.
        PhysSSCHSCChapterManager.onSectionChanged += OnSectionChanged;
    }

    /// <summary>
    /// Forwards the event's index unchanged, so the range check in SetASection_ByIndex also covers
    /// indices raised by the chapter manager.
    /// </summary>
    private void OnSectionChanged(int sectionIndex)
    {
        SetASection_ByIndex(sectionIndex);
    }

    protected  void Start()
    {
       
        // Only one of the two startup paths runs. Both call InitAChapter before any section is
        // configured.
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
    /// Runs synchronously inside Start: InitAChapter first, then section 1 at index 0, then page
    /// info 0. The task from ConfigSection1 is not awaited, so UpdatePageInfo(0) runs as soon as
    /// that method first yields at its await.
    /// </summary>
    private void Start_UIToolkit()
    {        
        InitAChapter();
        ConfigSection1(0);
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    /// <summary>
    /// yield return null resumes the coroutine on the next frame, so InitAChapter and the first
    /// section run one frame after Start rather than within it.
    /// </summary>
    IEnumerator Start_UGUI()
    {      
        yield return null;
        InitAChapter();
        // Opens whichever section the chapter manager reports as initial. An index outside
        // sectionNames is dropped by the range check, leaving no section configured.
        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());
        // StopAllCoroutines stops every coroutine started on this MonoBehaviour, including this
        // one, which has no steps left after this line.
        StopAllCoroutines();
    }

    /// <summary>
    /// Accepts 0 through sectionNames.Count - 1. With 16 names, both 16 and -1 return at once
    /// without loading content or touching page info.
    /// </summary>
    void SetASection_ByIndex(int buttonIndex)
    {
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count)
        {
            return;
        }
        // The index is turned back into a name here, and SetASection turns it into an index again
        // with IndexOf. If sectionNames holds a duplicate name, IndexOf picks the first
        // occurrence, which can differ from the index passed in.
        SetASection(sectionNames[buttonIndex]);
    }

    /// <summary>
    /// Removes the handler added in OnEnable. A disabled manager therefore gets no section changes,
    /// and repeated enable and disable cycles keep a single subscription.
    /// </summary>
    void OnDisable()
    {
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }

    /// <summary>
    /// Maps the name to its position in sectionNames and runs the ConfigSection numbered one
    /// higher. For example, position 9 runs ConfigSection10, which loads the wave intensity asset
    /// and uses contentSections[9]. An unknown name gives -1 from IndexOf, which matches no case,
    /// and UpdatePageInfo is still called with -1.
    /// </summary>
    protected override void SetASection(string buttonName)
    {       
        int buttonIndex =  sectionNames.IndexOf(buttonName);
        // The ConfigSection tasks are started but not awaited. The switch therefore continues once
        // each method first yields, and the page-info update below can run before that section's
        // UI is wired.
        switch (buttonIndex)
        {
            case 0:
                ConfigSection1(buttonIndex);break;           
            case 1:
                ConfigSection2(buttonIndex); break;
            case 2:
                ConfigSection3(buttonIndex); break;
            case 3:
                ConfigSection4(buttonIndex);break;
            case 4:
                ConfigSection5(buttonIndex); break;
            case 5:
                ConfigSection6(buttonIndex); break;
            case 6:
                ConfigSection7(buttonIndex); break;
            case 7:
                ConfigSection8(buttonIndex); break;
            case 8:
                ConfigSection9(buttonIndex); break;
            case 9:
                ConfigSection10(buttonIndex); break;
            case 10:
                ConfigSection11(buttonIndex); break;
            case 11:
                ConfigSection12(buttonIndex); break;
            case 12:
                ConfigSection13(buttonIndex); break;
            case 13:
                ConfigSection14(buttonIndex); break;
            case 14:
                ConfigSection15(buttonIndex); break;
            case 15:
                ConfigSection16(buttonIndex); break;

        }
      
        // The null-conditional skips the page update when _pdfDynamicSetup is null.
        _pdfDynamicSetup?.UpdatePageInfo(buttonIndex);
    }


    /// <summary>
    /// All sixteen ConfigSection methods follow this shape: load the section asset, call
    /// SetSectionContents with the index, then wire the UI. Wiring comes after the await, so its
    /// root queries and its contentSections lookup run only once the load has completed.
    /// </summary>
    private async Task ConfigSection1(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9Wave");
        // The index is passed through unchanged. The EnableSection method then reads
        // contentSections at the same position, here 0.
        SetSectionContents(buttonIndex);
        EnableSection1UI();
    }


    void EnableSection1UI()
    {
        waveController = contentSections[0].GetComponent<WaveController>();
        // The element names are looked up in the content just loaded. A missing name makes Q
        // return null, and the handler registration that follows fails.
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("definitionButton");

        // ShowHideDefinition runs before the text is assigned. The definition is read from the
        // controller on each click rather than once at setup.
        definitionButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = waveController.definition;
        };
    }

    private async Task ConfigSection2(int buttonIndex)
    {

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9WaveAndEnergy");
        SetSectionContents(buttonIndex);   
        EnableSection2UI();

    }

    /// <summary>
    /// Nine subsections share one screen. Each local handler first hides every optional widget
    /// through InitilizeUI. It then shows the definition string at its own index (0 to 8), sets the
    /// controller's WaveAndEnergyStates value and reveals only its own widgets. Because of this,
    /// switching subsections never leaves the previous subsection's widgets visible.
    /// </summary>
    void EnableSection2UI()
    {
        waveAndEnergyController = contentSections[1].GetComponent<WaveAndEnergyController>();

        // Despite its variable name, this is the shared definitionLabel element, the same one the
        // other sections use for definitions.
        Label subsectionTitleLabel = root.Q<Label>("definitionLabel");

        // The otValue and ocValue labels are not written here. They are handed to the sim
        // definitions, which write time and count into them.
        Label timeLabel = root.Q<Label>("otValue");
        Label countLabel = root.Q<Label>("ocValue");
        Label phValue = root.Q<Label>("phValue");
        Label aWValue = root.Q<Label>("aWValue");
        Button oscillationButton = root.Q<Button>("oscillationButton");
        Button oscillationPeriodButton = root.Q<Button>("oscillationPeriodButton");
        Button frequencyButton = root.Q<Button>("frequencyButton");
        Button amplitudeButton = root.Q<Button>("amplitudeButton");
        Button picButton = root.Q<Button>("phaseButton");
        Button wavelengthButton = root.Q<Button>("wavelengthButton");
        Button waveVelocityButton = root.Q<Button>("waveVelocityButton");
        Button angularFrequencyButton = root.Q<Button>("angularFrequencyButton");
        Button waveFrontButton = root.Q<Button>("waveFrontButton");
        Button ssButton = root.Q<Button>("ssButton");
        Slider wavelengthSliderB = root.Q<Slider>("waveLengthSliderB");

        VisualElement pVisualElement = root.Q<VisualElement>("pVisualElement");
        VisualElement fVisualElement = root.Q<VisualElement>("fVisualElement");
        VisualElement ocVisualElement = root.Q<VisualElement>("ocVisualElement");
        VisualElement otVisualElement = root.Q<VisualElement>("otVisualElement");
        VisualElement phVisualElement = root.Q<VisualElement>("phVisualElement");
        VisualElement aWVisualElement = root.Q<VisualElement>("aWVisualElement");

        // Oscillation, amplitude, wavelength and wave-front show only the definition and set their
        // state. They leave every optional widget hidden after the reset.
        void OscillationSection()
        {
            InitilizeUI();
            ShowHideDefinition(subsectionTitleLabel);
            subsectionTitleLabel.text = waveAndEnergyController.definition[0];
            waveAndEnergyController.SetCurrentSubSection(WaveAndEnergyStates.Oscillation);
        }

        // Shows the count panel, time panel, start/stop button and p panel. It then gives
        // OscilationTImeSimDefinition the count and time labels to write into.
        void OscillationTimeSection()
        {
            InitilizeUI();
            ShowHideDefinition(subsectionTitleLabel);
            subsectionTitleLabel.text = waveAndEnergyController.definition[1];
            waveAndEnergyController.SetCurrentSubSection(WaveAndEnergyStates.Oscillation_Time);
            ocVisualElement.style.visibility = Visibility.Visible;
            // Visibility is set rather than display, so hidden widgets keep their layout space and
            // the panels do not shift between subsections.
            otVisualElement.style.visibility = Visibility.Visible;
            ssButton.style.visibility = Visibility.Visible;
            pVisualElement.style.visibility = Visibility.Visible;
            waveAndEnergyController.OscilationTImeSimDefinition.SetCountLabel( countLabel);
            waveAndEnergyController.OscilationTImeSimDefinition.SetTimeLabel( timeLabel);
        }

        // Same layout as the oscillation-time case, except that the f panel replaces the p panel
        // and the labels go to FrequencySimDefinition.
        void FrequencySection()
        {
            InitilizeUI();
            ShowHideDefinition(subsectionTitleLabel);
            subsectionTitleLabel.text = waveAndEnergyController.definition[2];
            waveAndEnergyController.SetCurrentSubSection(WaveAndEnergyStates.Frequency);
            ocVisualElement.style.visibility = Visibility.Visible;
            otVisualElement.style.visibility = Visibility.Visible;
            ssButton.style.visibility = Visibility.Visible;
            fVisualElement.style.visibility = Visibility.Visible;
            waveAndEnergyController.FrequencySimDefinition.SetCountLabel( countLabel);
            waveAndEnergyController.FrequencySimDefinition.SetTimeLabel( timeLabel);

        }

        void AmlitudeSection()
        {
            InitilizeUI();
            ShowHideDefinition(subsectionTitleLabel);
            subsectionTitleLabel.text = waveAndEnergyController.definition[3];
            waveAndEnergyController.SetCurrentSubSection(WaveAndEnergyStates.Amplitude);
        }

        // Only the ph panel is revealed. phValue is passed as the time label of
        // SubPhaseSimDefinition, not the shared timeLabel.
        void PhaseSection()
        {
            InitilizeUI();
            ShowHideDefinition(subsectionTitleLabel);
            subsectionTitleLabel.text = waveAndEnergyController.definition[4];
            waveAndEnergyController.SetCurrentSubSection(WaveAndEnergyStates.Phase);
            phVisualElement.style.visibility = Visibility.Visible;
            waveAndEnergyController.SubPhaseSimDefinition.SetTimeLabel( phValue);
        }

        void WavelengthSection()
        {
            InitilizeUI();
            ShowHideDefinition(subsectionTitleLabel);
            subsectionTitleLabel.text = waveAndEnergyController.definition[5];
            waveAndEnergyController.SetCurrentSubSection(WaveAndEnergyStates.Wavelength);
        }

        // The only subsection that reveals the B wavelength slider, relabelled here as wave
        // velocity. Its change callback below sets wave speed B on SubWaveVelocitySimDefinition.
        void WaveVelocitySection()
        {
            InitilizeUI();
            ShowHideDefinition(subsectionTitleLabel);
            subsectionTitleLabel.text = waveAndEnergyController.definition[6];
            waveAndEnergyController.SetCurrentSubSection(WaveAndEnergyStates.WaveVelocity);
            wavelengthSliderB.style.visibility = Visibility.Visible;
            wavelengthSliderB.label = " Wave Velocity (m/s)";
        }

        // Shows the time panel and start/stop button but not the count panel. It also reveals both
        // the aW panel and the aWValue label, which InitilizeUI hides separately. The shared
        // timeLabel goes to AngularFrequencySimDefination.
        void AngularFrequencySection()
        {
            InitilizeUI();
            ShowHideDefinition(subsectionTitleLabel);
            subsectionTitleLabel.text = waveAndEnergyController.definition[7];
            waveAndEnergyController.SetCurrentSubSection(WaveAndEnergyStates.AngularFrequency);
            otVisualElement.style.visibility = Visibility.Visible;
            ssButton.style.visibility = Visibility.Visible;
            aWVisualElement.style.visibility = Visibility.Visible;
            aWValue.style.visibility = Visibility.Visible;
            waveAndEnergyController.AngularFrequencySimDefination.SetTimeLabel( timeLabel);
        }

        void WaveFrontSection()
        {
            InitilizeUI();
            ShowHideDefinition(subsectionTitleLabel);
            subsectionTitleLabel.text = waveAndEnergyController.definition[8];
            waveAndEnergyController.SetCurrentSubSection(WaveAndEnergyStates.WaveFront);
        }

        // Resets all nine optional widgets to hidden. definitionLabel is not touched here and is
        // left to ShowHideDefinition.
        void InitilizeUI()
        {
            wavelengthSliderB.style.visibility = Visibility.Hidden;
            pVisualElement.style.visibility = Visibility.Hidden;
            fVisualElement.style.visibility = Visibility.Hidden;
            ocVisualElement.style.visibility = Visibility.Hidden;
            otVisualElement.style.visibility = Visibility.Hidden;
            phVisualElement.style.visibility = Visibility.Hidden;
            aWVisualElement.style.visibility = Visibility.Hidden;
            aWValue.style.visibility = Visibility.Hidden;
            ssButton.style.visibility = Visibility.Hidden;
        }

        // Initial state before any subsection button is pressed: every optional widget is hidden,
        // including the start/stop button.
        InitilizeUI();

        oscillationButton.clicked += () => OscillationSection();
        oscillationPeriodButton.clicked += () => OscillationTimeSection();
        frequencyButton.clicked += () => FrequencySection();
        amplitudeButton.clicked += () => AmlitudeSection();
        picButton.clicked += () => PhaseSection();
        wavelengthButton.clicked += () => WavelengthSection();
        waveVelocityButton.clicked += () => WaveVelocitySection();
        angularFrequencyButton.clicked += () => AngularFrequencySection();
        waveFrontButton.clicked += () => WaveFrontSection();
        // Sets speed B directly from the slider. The callback does not check the current
        // subsection, but the slider is visible only in the wave-velocity one.
        wavelengthSliderB.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;
            waveAndEnergyController.SubWaveVelocitySimDefinition.SuperPositionofWaves.SetWaveSpeedB(sliderValue);
           
        });

        // The toggle is driven by the button's own text. When it reads "Stop", true is passed and
        // the text becomes "Start". When it reads "Start", false is passed and the text becomes
        // "Stop". Any other text passes false and sets "Stop".
        ssButton.clicked += () =>
        {
            bool startSim = ssButton.text == "Stop";
            waveAndEnergyController.StartStopSimulation(startSim);
            ssButton.text = ssButton.text == "Stop" ? "Start" : "Stop";
        };

    }

    private async Task ConfigSection3(int buttonIndex)
    {

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9WaveVelocityWaveLength");
        SetSectionContents(buttonIndex);
        EnableSection3UI();

    }


    /// <summary>
    /// Four sliders drive the R and B waves of the controller's SuperPositionofWaves. After each
    /// change, the matching label shows the speed read back from that object, so the label reflects
    /// whatever speed the wave computes.
    /// </summary>
    void EnableSection3UI()
    {
        waveVelocityandWavelengthController = contentSections[2].GetComponent<WaveVelocityandWavelengthController>();

        Label definitionLabelRules = root.Q<Label>("definitionLabelRules");
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button wVFLDefButton = root.Q<Button>("wVFLDefButton");
        Label displacementValue = root.Q<Label>("displacementValue");
        Label longitudinalValueB = root.Q<Label>("longitudinalValueB");
        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");
        // This section has no start or reset action, so both buttons are hidden.
        startButton.style.visibility = Visibility.Hidden;
        resetButton.style.visibility = Visibility.Hidden;


        Slider transverseWavelengthSlider = root.Q<Slider>("waveLengthSliderR");
        // Looked up under an amplitude name, but it is seeded from and drives the R wave
        // frequency. The B slider below follows the same pattern.
        Slider transverseAmplitudeSlider = root.Q<Slider>("aplitudeSliderR");
        Slider longitudinalWavelengthSlider = root.Q<Slider>("waveLengthSliderB");
        Slider longitudinalAmplitudeSlider = root.Q<Slider>("aplitudeSliderB");

        // Seeding happens before the change callbacks are registered, so these assignments do not
        // push values back into the waves or write the speed labels.
        transverseWavelengthSlider.value = waveVelocityandWavelengthController.SuperPositionofWaves.GetWavelengthR();
        transverseAmplitudeSlider.value = waveVelocityandWavelengthController.SuperPositionofWaves.GetWaveFrequencyR();
        longitudinalWavelengthSlider.value = waveVelocityandWavelengthController.SuperPositionofWaves.GetWavelengthB();
        longitudinalAmplitudeSlider.value = waveVelocityandWavelengthController.SuperPositionofWaves.GetWaveFrequencyB();

        // Toggles both labels together and fills them with the definition and the rule text,
        // keeping the two labels shown or hidden in step.
        wVFLDefButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            ShowHideDefinition(definitionLabelRules);
            definitionLabel.text = waveVelocityandWavelengthController.definition;
            definitionLabelRules.text = waveVelocityandWavelengthController.definitionRule;
        };

        // A change to either R wavelength or R frequency refreshes displacementValue with
        // GetWaveSpeedR, so the label follows whichever input changed last.
        transverseWavelengthSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;
            waveVelocityandWavelengthController.SuperPositionofWaves.SetWavelengthRSpeed(sliderValue);
            displacementValue.text = waveVelocityandWavelengthController.SuperPositionofWaves.GetWaveSpeedR().ToString();
        });

        transverseAmplitudeSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;
            waveVelocityandWavelengthController.SuperPositionofWaves.SetFrequencyR(sliderValue);
            displacementValue.text = waveVelocityandWavelengthController.SuperPositionofWaves.GetWaveSpeedR().ToString();
        });

        // The B side mirrors the R side and writes the resulting speed to longitudinalValueB.
        longitudinalWavelengthSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;
            waveVelocityandWavelengthController.SuperPositionofWaves.SetWavelengthBSpeed(sliderValue);
            longitudinalValueB.text = waveVelocityandWavelengthController.SuperPositionofWaves.GetWaveSpeedB().ToString();
        });

        longitudinalAmplitudeSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;
            waveVelocityandWavelengthController.SuperPositionofWaves.SetFrequencyB(sliderValue);
            longitudinalValueB.text = waveVelocityandWavelengthController.SuperPositionofWaves.GetWaveSpeedB().ToString();
        });

    }

    private async Task ConfigSection4(int buttonIndex)
    {

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9TypesofWaves");
        SetSectionContents(buttonIndex);
        EnableSection4UI();

    }


    /// <summary>
    /// Holds only definitions. Two buttons swap transverse or longitudinal text into one label, and
    /// the start and reset buttons are hidden.
    /// </summary>
    void EnableSection4UI()
    {
        typesofWavesController = contentSections[3].GetComponent<TypesofWavesController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button transverseWaveButton = root.Q<Button>("transverseWaveButton");
        Button longBitidunalWaveDefinition = root.Q<Button>("longiWaveButton");
        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");
        startButton.style.visibility = Visibility.Hidden;
        resetButton.style.visibility = Visibility.Hidden;

        // Uses a ClickEvent callback instead of the clicked action. Both fire on a press, so the
        // two buttons respond alike.
        transverseWaveButton.RegisterCallback<ClickEvent>((evt) =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = typesofWavesController.transverseWaveDefinition;
        });

        longBitidunalWaveDefinition.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = typesofWavesController.longiWaveDefinition;
        };


    }

    private async Task ConfigSection5(int buttonIndex)
    {


        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9ProgressiveWave");
        SetSectionContents(buttonIndex);
        EnableSection5UI();

    }


    /// <summary>
    /// Wavelength and amplitude sliders drive the progressive-wave renderer. Each change also calls
    /// ClearDynamicValuesOnValueChanged on the sim definition after the renderer is updated.
    /// </summary>
    void EnableSection5UI()
    {
        progressiveWaveController = contentSections[4].GetComponent<ProgressiveWaveController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button pWDefButton = root.Q<Button>("pWDefButton");
        Label speedLabel = root.Q<Label>("speedlLabel");
        Label speedValue = root.Q<Label>("speedValue");


        Slider wavelengthSlider = root.Q<Slider>("waveLengthSliderR");
        Slider amplitudeSlider = root.Q<Slider>("aplitudeSliderR");

        // Seeded from the renderer before the callbacks exist, so opening the section does not
        // clear the dynamic values.
        wavelengthSlider.value = progressiveWaveController.ProgressiveWaveRenderar.GetWavelength();
        amplitudeSlider.value = progressiveWaveController.ProgressiveWaveRenderar.GetWaveAmplitude();
        // The speed label is fixed text, "2 m/s". Neither slider below updates it.
        speedValue.text = (2).ToString() + " m/s";
        pWDefButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = progressiveWaveController.progressiveWaveDefinition;
        };

        wavelengthSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;
            progressiveWaveController.ProgressiveWaveRenderar.SetWaveLength(sliderValue);
            // The clear runs after the new value is set, so the renderer already holds the new
            // shape when the sim definition is cleared.
            progressiveWaveController.ProgressiveWaveSimDefinition.ClearDynamicValuesOnValueChanged();
        } );

        amplitudeSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;
            progressiveWaveController.ProgressiveWaveRenderar.SetAmplitude(sliderValue);
            progressiveWaveController.ProgressiveWaveSimDefinition.ClearDynamicValuesOnValueChanged();
        } );

    }

    private async Task ConfigSection6(int buttonIndex)
    {


        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9WaveReflection");
        SetSectionContents(buttonIndex);
        EnableSection6UI();

    }


    /// <summary>
    /// Same four-slider layout as section 3, on the reflection controller. Here the amplitude-named
    /// sliders call SetAmplitudeR and SetAmplitudeB, and no speed labels are written.
    /// </summary>
    void EnableSection6UI()
    {
        waveReflectionController = contentSections[5].GetComponent<WaveReflectionController>();

        // Called once on entry, before any slider is wired or seeded.
        waveReflectionController.SetGetResultantPoint();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button wVFLDefButton = root.Q<Button>("wVFLDefButton");
        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");
        startButton.style.visibility = Visibility.Hidden;
        resetButton.style.visibility = Visibility.Hidden;


        Slider transverseWavelengthSlider = root.Q<Slider>("waveLengthSliderR");
        Slider transverseAmplitudeSlider = root.Q<Slider>("aplitudeSliderR");
        Slider longitudinalWavelengthSlider = root.Q<Slider>("waveLengthSliderB");
        Slider longitudinalAmplitudeSlider = root.Q<Slider>("aplitudeSliderB");

        // Seeded before the callbacks are registered, as in section 3, so setup sends nothing back
        // to the waves.
        transverseWavelengthSlider.value = waveReflectionController.SuperPositionofWaves.GetWavelengthR();
        transverseAmplitudeSlider.value = waveReflectionController.SuperPositionofWaves.GetWaveFrequencyR();
        longitudinalWavelengthSlider.value = waveReflectionController.SuperPositionofWaves.GetWavelengthB();
        longitudinalAmplitudeSlider.value = waveReflectionController.SuperPositionofWaves.GetWaveFrequencyB();

        wVFLDefButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = waveReflectionController.definition;
        };

        transverseWavelengthSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;
            waveReflectionController.SuperPositionofWaves.SetWavelengthRSpeed(sliderValue);
        });

        transverseAmplitudeSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;
            waveReflectionController.SuperPositionofWaves.SetAmplitudeR(sliderValue);
          
        });

        longitudinalWavelengthSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;
            waveReflectionController.SuperPositionofWaves.SetWavelengthBSpeed(sliderValue);
           
        });

        longitudinalAmplitudeSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;
            waveReflectionController.SuperPositionofWaves.SetAmplitudeB(sliderValue);
          
        });

    }

    private async Task ConfigSection7(int buttonIndex)
    {


        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9StationaryWave");
        SetSectionContents(buttonIndex);
        EnableSection7UI();

    }


    /// <summary>
    /// Three definition buttons share one label. The fourth button toggles node and antinode
    /// display through the controller and leaves the label alone.
    /// </summary>
    void EnableSection7UI()
    {
        stationaryWaveController = contentSections[6].GetComponent<StationaryWaveController>();

        Button antiNodeButton = root.Q<Button>("antiNodeButton");
        Button nodeButton = root.Q<Button>("nodeButton");
        Button stationaryWaveButton = root.Q<Button>("stationaryWaveButton");
        Button shownanstartButton = root.Q<Button>("shownanstartButton");
        Button resetButton = root.Q<Button>("resetButton");
        // Only reset is hidden here. shownanstartButton is the section's action button.
        resetButton.style.visibility = Visibility.Hidden;
        Label definitionLabel = root.Q<Label>("definitionLabel");

        antiNodeButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = stationaryWaveController.antiNodeDefinition;
        };
        nodeButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = stationaryWaveController.nodeDefinition;
        };
        stationaryWaveButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = stationaryWaveController.stationaryWaveDefinition;
        };

        // Each press calls ShowHideNodeAntinode. The show or hide state is kept by the controller,
        // not by this UI.
        shownanstartButton.clicked += () => {
            stationaryWaveController.ShowHideNodeAntinode();
        };

    }

    private async Task ConfigSection8(int buttonIndex)
    {


        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9FreeandForcedVibrations");
        SetSectionContents(buttonIndex);  
        EnableSection8UI();

    }


    /// <summary>
    /// The two buttons set both the definition text and the controller's FreeForceVibrationState.
    /// The frequency fields are hidden, so no frequency can be edited in this section.
    /// </summary>
    void EnableSection8UI()
    {
        freeandForcedVibrationsController = contentSections[7].GetComponent<FreeandForcedVibrationsController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button freegButton = root.Q<Button>("freeButton");
        Button forcedButton = root.Q<Button>("forcedButton");
        Button startButton = root.Q<Button>("startButton");
        FloatField leftTFFrequencyField = root.Q<FloatField>("frequencyFieldL");
        FloatField rightTFFrequencyField = root.Q<FloatField>("frequencyFieldR");
        leftTFFrequencyField.style.visibility = Visibility.Hidden;
        rightTFFrequencyField.style.visibility = Visibility.Hidden;

        freegButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = freeandForcedVibrationsController.freeDefinition;
            // The state is set after the label text, on every press, even when the same button is
            // pressed twice in a row.
            freeandForcedVibrationsController.SetCurrentSubSection(FreeForceVibrationState.Free);
        };
        forcedButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = freeandForcedVibrationsController.forcedDefinition;
            freeandForcedVibrationsController.SetCurrentSubSection(FreeForceVibrationState.Forced);
        };

    }

    private async Task ConfigSection9(int buttonIndex)
    {


        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9Resonance");
        SetSectionContents(buttonIndex);
        EnableSection9UI();

    }


    /// <summary>
    /// Two float fields show and set the hit and listening fork frequencies. Any edit sets the new
    /// frequency and then calls StopVibrations.
    /// </summary>
    void EnableSection9UI()
    {
        resonanceController = contentSections[8].GetComponent<ResonanceController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        FloatField leftTFFrequencyField = root.Q<FloatField>("frequencyFieldL");
        FloatField rightTFFrequencyField = root.Q<FloatField>("frequencyFieldR");

        // Fields are filled from the forks before the callbacks exist, so opening the section does
        // not stop vibrations.
        leftTFFrequencyField.value = resonanceController.HitTuningFork.GetFrequency();
        rightTFFrequencyField.value = resonanceController.ListeningTuningFork.GetFrequency();

        defButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = resonanceController.definition;
        };

        // Runs on every change to the field value. The new frequency is applied first, then the
        // vibrations are stopped.
        leftTFFrequencyField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float fValue = evt.newValue;
            resonanceController.SetHitFrequency(fValue);
            resonanceController.StopVibrations();
        });

        rightTFFrequencyField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float fValue = evt.newValue;
            resonanceController.SetListeningFrequency(fValue);
            resonanceController.StopVibrations();
        });


    }

    private async Task ConfigSection10(int buttonIndex)
    {


        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9WaveIntensity");
        SetSectionContents(buttonIndex);
        EnableSection10UI();

    }


    /// <summary>
    /// Nine buttons each set a WaveIntensityStates value through
    /// GetCurrentDefinitionSetCurrentState, which also returns the text to show. Each button also
    /// picks which of three visuals is active: WaveRenderar for source amplitude and source
    /// frequency, ParticleSystem for medium density, ResonanceColumn for pre-resonant object, and
    /// none for the rest.
    /// </summary>
    void EnableSection10UI()
    {
        waveIntensityController = contentSections[9].GetComponent<WaveIntensityController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button siButton = root.Q<Button>("siButton");
        Button sAButton = root.Q<Button>("sAButton");
        Button sSfButton = root.Q<Button>("sSfButton");
        Button sldButton = root.Q<Button>("sldButton");
        Button sfButton = root.Q<Button>("sfButton");
        Button mdButton = root.Q<Button>("mdButton");
        Button proButton = root.Q<Button>("proButton");
        Button mbButton = root.Q<Button>("mbButton");
        Button ssButton = root.Q<Button>("ssButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");
        Slider variableSliderB = root.Q<Slider>("variableSliderB");
        Toggle vdToggle = root.Q<Toggle>("vdToggle");
        // Starting state: slider, toggle and start/stop button are hidden, and all three visuals
        // are switched off until a button picks a state. variableSliderB is only ever hidden in
        // this section.
        variableSliderR.style.visibility = Visibility.Hidden;
        variableSliderB.style.visibility = Visibility.Hidden;
        vdToggle.style.visibility = Visibility.Hidden;
        ssButton.style.visibility = Visibility.Hidden;

        waveIntensityController.ParticleSystem.gameObject.SetActive(false);
        waveIntensityController.ResonanceColumn.gameObject.SetActive(false);
        waveIntensityController.WaveRenderar.gameObject.SetActive(false);
       

        // Description and sound intensity also stop the AudioSource and hide the start/stop
        // button, so neither has a runnable simulation.
        defButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = waveIntensityController.GetCurrentDefinitionSetCurrentState(WaveIntensityStates.Description);
            variableSliderR.style.visibility = Visibility.Hidden;
            waveIntensityController.WaveRenderar.gameObject.SetActive(false);
            waveIntensityController.AudioSource.Stop();
            waveIntensityController.ResonanceColumn.gameObject.SetActive(false);
            waveIntensityController.ParticleSystem.gameObject.SetActive(false);
            ssButton.style.visibility = Visibility.Hidden;
        };
        siButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = waveIntensityController.GetCurrentDefinitionSetCurrentState(WaveIntensityStates.SoundIntensity);
            variableSliderR.style.visibility = Visibility.Hidden;
            waveIntensityController.ResonanceColumn.gameObject.SetActive(false);
            waveIntensityController.WaveRenderar.gameObject.SetActive(false);
            waveIntensityController.AudioSource.Stop();
            waveIntensityController.ParticleSystem.gameObject.SetActive(false);
            ssButton.style.visibility = Visibility.Hidden;
        };
        sAButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = waveIntensityController.GetCurrentDefinitionSetCurrentState(WaveIntensityStates.SourceAmplitude);
            variableSliderR.style.visibility = Visibility.Visible;
            variableSliderR.label = "Amplitude A";
            // Set after the state changes above. In UI Toolkit, assigning value raises a
            // ChangeEvent when the value differs, so the slider callback below can run for the
            // newly chosen state.
            variableSliderR.value = waveIntensityController.SuperPositionofWaves.GetAmplitudeB();
            waveIntensityController.WaveRenderar.gameObject.SetActive(true);
            waveIntensityController.ResonanceColumn.gameObject.SetActive(false);
            waveIntensityController.ParticleSystem.gameObject.SetActive(false);
            ssButton.style.visibility = Visibility.Visible;
        };
        sSfButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = waveIntensityController.GetCurrentDefinitionSetCurrentState(WaveIntensityStates.SourceSize);
            variableSliderR.style.visibility = Visibility.Visible;
            // Fixed starting values: 0.5 for source size, 0 for distance and 0.5 for density. Only
            // amplitude and frequency read the current wave.
            variableSliderR.value = 0.5f;
            variableSliderR.label = "Source Size";
            waveIntensityController.WaveRenderar.gameObject.SetActive(false);
            waveIntensityController.ResonanceColumn.gameObject.SetActive(false);
            waveIntensityController.ParticleSystem.gameObject.SetActive(false);
            ssButton.style.visibility = Visibility.Visible;
        };
        sldButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = waveIntensityController.GetCurrentDefinitionSetCurrentState(WaveIntensityStates.SourceListenerDistance);
            variableSliderR.style.visibility = Visibility.Visible;
            variableSliderR.value = 0;
            variableSliderR.label = "Distance";
            waveIntensityController.WaveRenderar.gameObject.SetActive(false);
            waveIntensityController.ResonanceColumn.gameObject.SetActive(false);
            waveIntensityController.ParticleSystem.gameObject.SetActive(false);
            ssButton.style.visibility = Visibility.Visible;
        };
        sfButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = waveIntensityController.GetCurrentDefinitionSetCurrentState(WaveIntensityStates.SourceFrequency);
            variableSliderR.style.visibility = Visibility.Visible;
            variableSliderR.label = "Frequency(f) Hz";
            variableSliderR.value = waveIntensityController.SuperPositionofWaves.GetWaveFrequencyB();
            waveIntensityController.WaveRenderar.gameObject.SetActive(true);
            waveIntensityController.ResonanceColumn.gameObject.SetActive(false);
            waveIntensityController.ParticleSystem.gameObject.SetActive(false);
            ssButton.style.visibility = Visibility.Visible;
        };
        mdButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = waveIntensityController.GetCurrentDefinitionSetCurrentState(WaveIntensityStates.MediumDensity);
            variableSliderR.style.visibility = Visibility.Visible;
            variableSliderR.label = "Low  <Density>  High";
            variableSliderR.value = 0.5f;
            waveIntensityController.ResonanceColumn.gameObject.SetActive(false);
            waveIntensityController.WaveRenderar.gameObject.SetActive(false);
            waveIntensityController.ParticleSystem.gameObject.SetActive(true);
            ssButton.style.visibility = Visibility.Visible;
        };
        // Pre-resonant object turns on the resonance column and resets the distance slider to 0.
        proButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = waveIntensityController.GetCurrentDefinitionSetCurrentState(WaveIntensityStates.PreResonantObject);
            variableSliderR.style.visibility = Visibility.Visible;
            variableSliderR.value = 0;
            variableSliderR.label = "Distance of Resonant Objects";
            waveIntensityController.WaveRenderar.gameObject.SetActive(false);
            waveIntensityController.ParticleSystem.gameObject.SetActive(false);
            waveIntensityController.ResonanceColumn.gameObject.SetActive(true);
            ssButton.style.visibility = Visibility.Visible;
        };
        // Medium velocity uses the direction toggle instead of the slider and shows the start/stop
        // button.
        mbButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = waveIntensityController.GetCurrentDefinitionSetCurrentState(WaveIntensityStates.MediumVelocity);
            waveIntensityController.ResonanceColumn.gameObject.SetActive(false);
            waveIntensityController.WaveRenderar.gameObject.SetActive(false);
            waveIntensityController.ParticleSystem.gameObject.SetActive(false);
            vdToggle.style.visibility = Visibility.Visible;
            variableSliderR.style.visibility = Visibility.Hidden;
            ssButton.style.visibility = Visibility.Visible;
        };


        // Any slider change first calls StartStopSimulation(false) and sets the text to "Stop".
        // This is the same pairing the start/stop button produces when pressed from "Start". The
        // value is then passed to the controller, which applies it according to the current state.
        variableSliderR.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            waveIntensityController.StartStopSimulation(false);
            ssButton.text = "Stop";
            float value = evt.newValue;
            waveIntensityController.SetVariableSliderValueAction(value);
        });

        // A direction change resets the run the same way as a slider change, then passes the new
        // bool to SetVelocityDirection.
        vdToggle.RegisterValueChangedCallback(bVal => {
            waveIntensityController.StartStopSimulation(false);
            ssButton.text = "Stop";
            waveIntensityController.SetVelocityDirection(bVal.newValue);
        });

        // Same text-driven toggle as in section 2. The slider and toggle handlers above set the
        // text to "Stop", which this handler reads on the next press.
        ssButton.clicked += () => {
            bool startSim = ssButton.text == "Stop";
            waveIntensityController.StartStopSimulation(startSim);
            ssButton.text = ssButton.text == "Stop" ? "Start" : "Stop";
           
        };

    }

    private async Task ConfigSection11(int buttonIndex)
    {


        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9MediumIntensityandIntensityIndex");
        SetSectionContents(buttonIndex);
        EnableSection11UI();

    }


    /// <summary>
    /// Starts the intensity and frequency readout into freqValue as soon as the section opens.
    /// Restart starts it again with the same label, and reset stops it.
    /// </summary>
    void EnableSection11UI()
    {
        mediumIntensityandIntensityIndexController = contentSections[10].GetComponent<MediumIntensityandIntensityIndexController>();

        Button mediumIntButton = root.Q<Button>("mediumIntButton");
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Label freqValue = root.Q<Label>("freqValue");
        Label freqUnit = root.Q<Label>("freqUnit");
        Button restartButton = root.Q<Button>("restartButton");
        Button resetButton = root.Q<Button>("resetButton");

        // Called before the buttons are wired, so the readout runs even if neither button is ever
        // pressed.
        mediumIntensityandIntensityIndexController.StartIntenseFreq(freqValue);
        
        mediumIntButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = mediumIntensityandIntensityIndexController.definition;
        };
        restartButton.clicked += () => {
            mediumIntensityandIntensityIndexController.StartIntenseFreq(freqValue);
        };

        resetButton.clicked += () => {          
            mediumIntensityandIntensityIndexController.StopIntenseFreq();
            
        };

    }

    private async Task ConfigSection12(int buttonIndex)
    {


        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9PitchOfSound");
        SetSectionContents(buttonIndex);
        EnableSection12UI();

    }


    /// <summary>
    /// Same as section 11 but on the pitch controller, plus a StartDec readout into decValue.
    /// StartDec runs only at entry, and restart re-runs only the frequency readout.
    /// </summary>
    void EnableSection12UI()
    {
        pitchofSoundController = contentSections[11].GetComponent<PitchofSoundController>();

        Button mediumIntButton = root.Q<Button>("mediumIntButton");
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Label freqValue = root.Q<Label>("freqValue");
        Label freqUnit = root.Q<Label>("freqUnit");
        Label decValue = root.Q<Label>("decValue");
        Label decUnit = root.Q<Label>("decUnit");
        Button restartButton = root.Q<Button>("restartButton");
        Button resetButton = root.Q<Button>("resetButton");


        // Both readouts start on entry, frequency first, before any button handler exists.
        pitchofSoundController.StartIntenseFreq(freqValue);
        pitchofSoundController.StartDec(decValue);

        mediumIntButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = pitchofSoundController.definition;
        };
        restartButton.clicked += () => {
            pitchofSoundController.StartIntenseFreq(freqValue);
        };

        resetButton.clicked += () => {          
            pitchofSoundController.StopIntenseFreq();         
        };

    }
    private async Task ConfigSection13(int buttonIndex)
    {

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9BeatFormation");
        SetSectionContents(buttonIndex);
        EnableSection13UI();
    }


    /// <summary>
    /// Two fork frequency fields are seeded from BeatFormation, and sound starts on entry. Edits
    /// set the left or right frequency, and no stop call is made.
    /// </summary>
    void EnableSection13UI()
    {
        beatFormationTechniqueController = contentSections[12].GetComponent<BeatFormationTechniqueController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button utunedButton = root.Q<Button>("defButton");
        Button ssButton = root.Q<Button>("ssButton");

        FloatField leftTFFrequencyField = root.Q<FloatField>("frequencyFieldL");
        FloatField rightTFFrequencyField = root.Q<FloatField>("frequencyFieldR");
        // Seeded before the callbacks are registered, so filling the fields does not call the
        // setters.
        leftTFFrequencyField.value = beatFormationTechniqueController.BeatFormation.GetFrequenciesL();
        rightTFFrequencyField.value = beatFormationTechniqueController.BeatFormation.GetFrequenciesR();

        // Playback starts when the section opens, before any handler is attached.
        beatFormationTechniqueController.BeatFormation.PlaySound();

        utunedButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = beatFormationTechniqueController.definition;
        };
      

        leftTFFrequencyField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float fValue1= evt.newValue;
            beatFormationTechniqueController.BeatFormation.SetLeftFrequency(fValue1);       
        });

        rightTFFrequencyField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float fValue2= evt.newValue;         
            beatFormationTechniqueController.BeatFormation.SetRightFrequency(fValue2);       
        });


        ssButton.clicked += () => {
            bool startSim = ssButton.text == "Stop";
            beatFormationTechniqueController.StartStopSimulation(startSim);
            ssButton.text = ssButton.text == "Stop" ? "Start" : "Stop";

        };


    }

    private async Task ConfigSection14(int buttonIndex)
    {

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9AudibleSoundController");
        SetSectionContents(buttonIndex);
        EnableSection14UI();
    }


    /// <summary>
    /// 250 Hz is set before L and R are read back into the fields, so the fields hold the values
    /// after that set. The fields are hidden, so this section never edits them.
    /// </summary>
    void EnableSection14UI()
    {
        audibleSoundController = contentSections[13].GetComponent<AudibleSoundController>();
      
        audibleSoundController.BeatFormation.SetFrequency(250f);

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button tunedButton = root.Q<Button>("tunedButton");
        Button untunedButton = root.Q<Button>("untunedButton");
        Button ssButton = root.Q<Button>("ssButton");


        FloatField leftTFFrequencyField = root.Q<FloatField>("frequencyFieldL");
        FloatField rightTFFrequencyField = root.Q<FloatField>("frequencyFieldR");
        leftTFFrequencyField.style.visibility = Visibility.Hidden;
        rightTFFrequencyField.style.visibility = Visibility.Hidden;

        leftTFFrequencyField.value = audibleSoundController.BeatFormation.GetFrequenciesL();
        rightTFFrequencyField.value = audibleSoundController.BeatFormation.GetFrequenciesR();

        // Sound starts on entry. The tuned and untuned handlers below switch the waveform and
        // reset 250 Hz without calling PlaySound again.
        audibleSoundController.BeatFormation.PlaySound();

        tunedButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = audibleSoundController.tunedDefinition;
            audibleSoundController.SetWaveForTuned();
            // The frequency is reset to 250 after the waveform switch, so both buttons leave the
            // same pitch and differ only in waveform.
            audibleSoundController.BeatFormation.SetFrequency(250f);
        };

        untunedButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = audibleSoundController.unTunedDefinition;
            audibleSoundController.SetWaveForUnTuned();
            audibleSoundController.BeatFormation.SetFrequency(250f);
        };

        // Same text-driven start/stop toggle as the other sections, on the audible-sound
        // controller.
        ssButton.clicked += () => {
            bool startSim = ssButton.text == "Stop";
            audibleSoundController.StartStopSimulation(startSim);
            ssButton.text = ssButton.text == "Stop" ? "Start" : "Stop";

        };


    }

    private async Task ConfigSection15(int buttonIndex)
    {

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9HarmonicsandMusicalScale");
        SetSectionContents(buttonIndex);
        EnableSection15UI();
    }


    /// <summary>
    /// Two BeatFormation objects are used: Tuned is set to 256 Hz in every case, and UnTuned
    /// carries the second tone. The red and blue labels are set from literals that match the
    /// frequencies passed in each case; they are not read back.
    /// </summary>
    void EnableSection15UI()
    {
        harmonicsandMusicalScaleController = contentSections[14].GetComponent<HarmonicsandMusicalScaleController>();

        // Set before L and R are read into the hidden fields, so the fields reflect 256 Hz.
        harmonicsandMusicalScaleController.BeatFormationTuned.SetFrequency(256.0f);

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button tunedButton = root.Q<Button>("tunedButton");
        Button untunedButton = root.Q<Button>("untunedButton");
        Button subtunedButton = root.Q<Button>("subtunedButton");
        Button eighthButton = root.Q<Button>("eighthButton");
        Button ssButton = root.Q<Button>("ssButton");

        Label redFreqLvl = root.Q<Label>("rfValue");
        Label blueFreqLvl = root.Q<Label>("bfValue");

        FloatField leftTFFrequencyField = root.Q<FloatField>("frequencyFieldL");
        FloatField rightTFFrequencyField = root.Q<FloatField>("frequencyFieldR");
        leftTFFrequencyField.style.visibility = Visibility.Hidden;
        rightTFFrequencyField.style.visibility = Visibility.Hidden;

        leftTFFrequencyField.value = harmonicsandMusicalScaleController.BeatFormationTuned.GetFrequenciesL();
        rightTFFrequencyField.value = harmonicsandMusicalScaleController.BeatFormationTuned.GetFrequenciesR();

        // Entry state matches what the tuned button sets: red 0, blue 256.
        redFreqLvl.text = (0).ToString();
        blueFreqLvl.text = (256).ToString();

        harmonicsandMusicalScaleController.BeatFormationTuned.PlaySound();

        tunedButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = harmonicsandMusicalScaleController.tunedDefinition;
            harmonicsandMusicalScaleController.SetWaveForTuned();
            harmonicsandMusicalScaleController.BeatFormationTuned.SetFrequency(256f);
            // Tuned sets and replays only the 256 Hz tone. UnTuned is neither set nor played here.
            harmonicsandMusicalScaleController.BeatFormationTuned.PlaySound();
            redFreqLvl.text = (0).ToString();
            blueFreqLvl.text = (256).ToString();

        };

        // Adds a 300 Hz tone beside 256, plays both, and sets the R wave frequency to 300.
        untunedButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = harmonicsandMusicalScaleController.unTunedDefinition;
            harmonicsandMusicalScaleController.SetWaveForComplexTuned();
            harmonicsandMusicalScaleController.BeatFormationTuned.SetFrequency(256f);
            harmonicsandMusicalScaleController.BeatFormationUnTuned.SetFrequency(300f);          
            harmonicsandMusicalScaleController.BeatFormationTuned.PlaySound();
            harmonicsandMusicalScaleController.BeatFormationUnTuned.PlaySound();
            harmonicsandMusicalScaleController.SuperPositionofWaves.SetFrequencyR(300);
            redFreqLvl.text = (300).ToString();
            blueFreqLvl.text = (256).ToString();


        };

        // Same frequencies as untuned, 256 and 300, with different definition text. SetFrequencyR
        // is called before playback rather than after.
        subtunedButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = harmonicsandMusicalScaleController.unTunedSubDefinition;
            harmonicsandMusicalScaleController.SetWaveForComplexTuned();           
            harmonicsandMusicalScaleController.BeatFormationTuned.SetFrequency(256f);
            harmonicsandMusicalScaleController.BeatFormationUnTuned.SetFrequency(300f);
            harmonicsandMusicalScaleController.SuperPositionofWaves.SetFrequencyR(300);            
            harmonicsandMusicalScaleController.BeatFormationTuned.PlaySound();
            harmonicsandMusicalScaleController.BeatFormationUnTuned.PlaySound();
            redFreqLvl.text = (300).ToString();
            blueFreqLvl.text = (256).ToString();

        };

        // The second tone is 512 Hz, twice 256. The R wave and the red label use the same 512.
        eighthButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = harmonicsandMusicalScaleController.unTunedEighthSubDefinition;
            harmonicsandMusicalScaleController.SetWaveForComplexTuned();
            harmonicsandMusicalScaleController.BeatFormationTuned.SetFrequency(256f);
            harmonicsandMusicalScaleController.BeatFormationUnTuned.SetFrequency(512f);
            harmonicsandMusicalScaleController.SuperPositionofWaves.SetFrequencyR(512);
            harmonicsandMusicalScaleController.BeatFormationTuned.PlaySound();
            harmonicsandMusicalScaleController.BeatFormationUnTuned.PlaySound();
            redFreqLvl.text = (512).ToString();
            blueFreqLvl.text = (256).ToString();

        };



        // Same text-driven start/stop toggle, on the harmonics controller.
        ssButton.clicked += () => {
            bool startSim = ssButton.text == "Stop";
            harmonicsandMusicalScaleController.StartStopSimulation(startSim);
            ssButton.text = ssButton.text == "Stop" ? "Start" : "Stop";

        };


    }

    private async Task ConfigSection16(int buttonIndex)
    {

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch9AirColulmResonance");
        SetSectionContents(buttonIndex);
        EnableSection16UI();
    }

    /// <summary>
    /// Two sliders set wavelength and column length. Three toggles show the first, reflected and
    /// sum waves, and the open and close buttons pick the pipe type together with its valve state.
    /// </summary>
    void EnableSection16UI()
    {
        vibrationofAirColumnController = contentSections[15].GetComponent<VibrationofAirColumnController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button acfDefButton = root.Q<Button>("acfDefButton");
        Button openButton = root.Q<Button>("openButton");
        Button closeButton = root.Q<Button>("closeButton");
        Button startButton = root.Q<Button>("startButton");

        Toggle acofwToggle = root.Q<Toggle>("acOWToggle");
        Toggle acfrToggle = root.Q<Toggle>("acFrToggle");
        Toggle acsToggle = root.Q<Toggle>("acSToggle");

        Slider wlSlider = root.Q<Slider>("waveLengthSliderR");
        Slider acSlider = root.Q<Slider>("aircolulmSliderR");

        // Both sliders are seeded from AirColulmResonance before their callbacks exist.
        wlSlider.value = vibrationofAirColumnController.AirColulmResonance.GetWaveLength();
        acSlider.value = vibrationofAirColumnController.AirColulmResonance.GetACLength();


        // Toggles are reset to false before the callbacks are registered, so the controller gets
        // no deactivate calls at setup.
        acofwToggle.value = false;
        acfrToggle.value = false;
        acsToggle.value = false;

        acfDefButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = vibrationofAirColumnController.definition;
        };

        // OpenOpen pairs with OpenCloseValve(false). The close button pairs ClosedOpen with true.
        // The type and the valve are set together in each handler.
        openButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = vibrationofAirColumnController.openDefinition;
            vibrationofAirColumnController.AirColulmResonance.SetColulmType(PipeType.OpenOpen);
            vibrationofAirColumnController.OpenCloseValve(false);
            

        };
        closeButton.clicked += () => {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = vibrationofAirColumnController.closeDefinition;
            vibrationofAirColumnController.AirColulmResonance.SetColulmType(PipeType.ClosedOpen);
            vibrationofAirColumnController.OpenCloseValve(true);
        };


        // Each toggle maps one-to-one to a controller switch and passes the toggle's new value.
        acofwToggle.RegisterValueChangedCallback(bVal => {
            vibrationofAirColumnController.SetFirstWaveActDeact(bVal.newValue);        
        });

        acfrToggle.RegisterValueChangedCallback(bVal => {
            vibrationofAirColumnController.SetFirstReflactionWaveActDeact(bVal.newValue);
        });

        acsToggle.RegisterValueChangedCallback(bVal => {
            vibrationofAirColumnController.SetSumWaveActDeact(bVal.newValue);
        });

        wlSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;
            vibrationofAirColumnController.AirColulmResonance.SetWaveLength(sliderValue);

        });

        // The column length is passed both to AirColulmResonance and to the controller itself, in
        // that order.
        acSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float sliderValue = evt.newValue;

            vibrationofAirColumnController.AirColulmResonance.SetAirColulmLength(sliderValue);
            vibrationofAirColumnController.SetAirColumnLength(sliderValue);
           
        });
    }




}
