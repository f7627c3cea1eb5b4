/*
 * Binds the UI Toolkit controls of eleven physics sections to per-section controller components
 * and writes the values those controllers report back into labels. A section change comes from the
 * chapter manager's onSectionChanged event or from startup. It passes through SetASection_ByIndex
 * and SetASection to a ConfigSectionN method, which sets the camera mode, awaits that section's
 * layout under the Ch3/ path, activates the section contents and then calls the section's Enable
 * method. Each Enable method finds elements by name in the newly loaded root, so it must run after
 * that load. Section 8 also swaps among three layouts as its laws are chosen.
 */
using System;
using System.Threading.Tasks;
using System.Collections;
using Script.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;
using DG.Tweening;
public class PhysHscPart1Ch3UIDocManager : ChapterUIDocManagerParent
{
    //Section1
    Section1Controller section1Controller;

    //Section2
    Section2Controller section2Controller;
    Button section2StartCarButton;
    /// <summary>
    /// Holds the section 2 topic between section loads. SetASection copies the controller's
    /// currentTopic here before switching, and the velocity and speed buttons update it. The start
    /// button then writes it back, so a reloaded section 2 gets the last choice again. The initial
    /// string is the value used until the first copy happens.
    /// </summary>
    string section2CurrentTopic = "বেগ";

    //Section3
    Section3Controller section3Controller;
    Button section3StartCarButton;

    //Section4
    Section4Controller section4Controller;
    Button section4StartCarButton;

    //Section5
    Section5Controller section5Controller;
    Button section5ResetButton;

    //Section6
    Section6Controller section6Controller;
    /// <summary>
    /// Keep the exact delegates registered on the section 6 sliders so UnregisterSection6Callbacks
    /// can remove them. A lambda written anew would be a different delegate, and UnregisterCallback
    /// would find nothing to remove. Each field is null until the first equation graph is set up.
    /// </summary>
    EventCallback<ChangeEvent<float>> section6TCallback;
    EventCallback<ChangeEvent<float>> section6VCallback;
    EventCallback<ChangeEvent<float>> section6ACallback;
    EventCallback<ChangeEvent<float>> section6XCallback;
    /// <summary>
    /// Reset handler of the equation section 6 currently shows. It is removed with -= before the
    /// next equation adds its own, so one reset click restores only the sliders of the equation on
    /// screen.
    /// </summary>
    Action section6ResetCallback;

    //Section7
    Section7Controller section7Controller;

    //Section8
    Section8Controller section8Controller;

    //Section9
    Section9Controller section9Controller;

    //Section10
    Section10Controller section10Controller;

    //Section11
    Section11Controller section11Controller;

    /// <summary>
    /// Chooses the startup path in Start. True waits a frame and opens the section the chapter
    /// manager asks for. False opens section 1 at once and updates the page info for index 0.
    /// </summary>
    [SerializeField] bool useUGUI = true;
    /// <summary>
    /// Chapter manager that raises onSectionChanged and supplies the initial section index. Awake
    /// fills it from the same GameObject when the inspector leaves it empty.
    /// </summary>
    [SerializeField] PhysSSCHSCChapterManager PhysSSCHSCChapterManager;
    /// <summary>
    /// Folder prefix joined to each layout name given to ReplaceContentsAsync; for example
    /// FILE_PATH + "ContentsAreaRootCh3Sec5" gives "Ch3/ContentsAreaRootCh3Sec5".
    /// </summary>
    static string FILE_PATH = "Ch3/";
    /// <summary>
    /// Awake runs before OnEnable on the same component, so this fallback lookup is in place when
    /// OnEnable subscribes to onSectionChanged. The subscription needs a component to be found here
    /// or assigned in the inspector.
    /// </summary>
    private void Awake()
    {
        if (PhysSSCHSCChapterManager == null)
        {
            PhysSSCHSCChapterManager = GetComponent<PhysSSCHSCChapterManager>();
        }
    }

    /// <summary>
    /// Handler for the chapter manager's event. The index goes through the range check in
    /// SetASection_ByIndex, so an out-of-range index from the manager changes nothing.
    /// </summary>
    void OnSectionChanged(int sectionIndex)
    {
        SetASection_ByIndex(sectionIndex);
    }

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    protected void Start()
    {
        // The inspector flag picks one of two startup paths, and both call InitAChapter before any
        // section is configured.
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
    /// ConfigSection1 is not awaited here, so UpdatePageInfo(0) runs as soon as ConfigSection1
    /// reaches its first await, before the section 1 layout has finished loading and EnableSection1
    /// has run.
    /// </summary>
    void Start_UIToolkit()
    {
        InitAChapter();
        ConfigSection1(0);
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    /// <summary>
    /// Yields one frame first, so InitAChapter and the CurrentInitSectionIndex read happen after
    /// the Start calls of the first frame have run.
    /// </summary>
    IEnumerator Start_UGUI()
    {
        yield return null;
        InitAChapter();
        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());
        // StopAllCoroutines ends every coroutine started on this component, not only this one, and
        // this coroutine has no work left after this line.
        StopAllCoroutines();
    }

    /// <summary>
    /// Guards indexes that come from outside. With a list of 11 names, -1 and 11 both return
    /// without changing anything. Indexes 0 to 10 map to a name that SetASection turns back into
    /// the same index.
    /// </summary>
    void SetASection_ByIndex(int buttonIndex)
    {
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count)
        {
            return;
        }
        SetASection(sectionNames[buttonIndex]);
    }

    private void OnEnable()
    {
        // The subscription is made on every enable and removed again in OnDisable.
        PhysSSCHSCChapterManager.onSectionChanged += OnSectionChanged;
    }

    /// <summary>
    /// Removes the handler added in OnEnable, so a disabled component no longer reacts to section
    /// changes. Pairing += with -= keeps exactly one subscription while the component is enabled.
    /// </summary>
    private void OnDisable()
    {
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }

    /// <summary>
    /// async void, so callers cannot await it. A second section change can start while an earlier
    /// one is still awaiting its layout. The section 2 topic is copied before any reload, from
    /// whichever section 2 controller EnableSection2 last stored.
    /// </summary>
    protected override async void SetASection(string buttonName)
    {
        if (section2Controller != null)
        {
            section2CurrentTopic = section2Controller.currentTopic;
        }
        
        // Turns the name back into its list position. A name not in the list gives -1, which falls
        // through to the default case.
        int buttonIndex = sectionNames.IndexOf(buttonName);
        switch (buttonIndex)
        {
            case 0: // Position, Time, and Displacement
                await ConfigSection1(buttonIndex);
                break;
            case 1: // Velocity and Speed
                await ConfigSection2(buttonIndex);
                break;
            case 2:
                await ConfigSection3(buttonIndex);
                break;
            case 3:
                await ConfigSection4(buttonIndex);
                break;
            case 4:
                await ConfigSection5(buttonIndex);
                break;
            case 5:
                await ConfigSection6(buttonIndex);
                break;
            case 6:
                await ConfigSection7(buttonIndex);
                break;
            case 7:
                await ConfigSection8(buttonIndex);
                break;
            case 8:
                await ConfigSection9(buttonIndex);
                break;
            case 9:
                await ConfigSection10(buttonIndex);
                break;
            case 10:
                await ConfigSection11(buttonIndex);
                break;
            // An unknown name loads section 1 with index -1 and returns early. That skips the car
            // sound reset and the page info update below.
            default:
                await ConfigSection1(buttonIndex);
                return;
        }
        // Every listed case reaches this point. Switching sections turns off the car ambient sound
        // that sections 2 and 3 switch on, then passes the section index to _pdfDynamicSetup when
        // one is set.
        AudioManager.Instance.AmbientBGMSet(SoundType.Car, false);
        _pdfDynamicSetup?.UpdatePageInfo(buttonIndex);
    }

    /// <summary>
    /// Same four steps as every ConfigSectionN: set the camera mode, await the layout, call
    /// SetSectionContents with the section's index, then call the Enable method that looks up the
    /// new elements. Most sections use the perspective camera, as this one does.
    /// </summary>
    protected async Task ConfigSection11(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec11");
        SetSectionContents(buttonIndex);

        EnableSection11();
    }

    /// <summary>
    /// Wires the section 11 circular-motion controls. In this layout the radius slider is the
    /// element named vSlider and the velocity slider is the one named ySlider. sValue and
    /// thetaValue are captured locals that no code here changes, so the formula label shows 0.00
    /// for both until the controller's OnUpdateS reports values.
    /// </summary>
    void EnableSection11()
    {
        // Three fixed-point slots hold s, r and theta. With s = 15.7, r = 10 and theta = 1.57 the
        // label reads "15.70 = 10.00 x 1.57".
        string sRThetaFormula = "{0:0.00} = {1:0.00} x {2:0.00}";
        // contentSections is zero-based, so section 11 sits at index 10. Every EnableSectionN
        // reads index N - 1.
        section11Controller = contentSections[10].GetComponent<Section11Controller>();
        Slider rSlider = root.Q<Slider>("vSlider");
        Slider vSlider = root.Q<Slider>("ySlider");
        Button startButton = root.Q<Button>("startCarButton");
        Button resetButton = root.Q<Button>("resetButton");

        Label sRThetaResult = root.Q<Label>("vLabel");
        Label wResult = root.Q<Label>("yLabel");
        Label vResult = root.Q<Label>("tLabel2");
        Label aResult = root.Q<Label>("tLabel4");
        Label alphaResult = root.Q<Label>("tLabel6");
        Label aRAlphaResult = root.Q<Label>("tLabel8");

        float sValue = 0;
        // Captured by the radius callback and the reset handler, so both format the latest radius
        // the slider reported.
        float rValue = rSlider.value;
        float thetaValue = 0;

        // A radius change sends the new radius together with the current theta, 0 here, to the
        // controller and rewrites the formula label with the new r.
        rSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            rValue = evt.newValue;
            section11Controller.SetCircleRadius(rValue,thetaValue);
            sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);
        });

        vSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float newVelocity = evt.newValue;
            section11Controller.SetVelocity(newVelocity);
        });

        // The button text is the only record of the running state, and "Start" means stopped. Any
        // other text is treated as running, so the click stops the simulation.
        startButton.clicked += () =>
        {
            if (startButton.text == "Start")
            {
                section11Controller.StartSimulation();
                startButton.text = "Stop";
            }
            else
            {
                section11Controller.StopSimulation();
                startButton.text = "Start";
            }
        };

        // Setting a slider value sends its ChangeEvent when the value actually changes. The
        // controller therefore receives radius 10 and velocity 1 through the callbacks above
        // before ResetSimulation runs.
        resetButton.clicked += () =>
        {
            rSlider.value = 10f;
            vSlider.value = 1f;
            startButton.text = "Start";
            section11Controller.ResetSimulation();
            sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);
        };

        // Recomputes s as theta times r from the reported values; r = 4 and theta = 0.5 give "2.00
        // = 4.00 x 0.50".
        section11Controller.OnUpdateS += (r, theta) =>
        {
            sRThetaResult.text = string.Format(sRThetaFormula, (theta * r), r, theta);
        };

        // Derives linear speed from the reported angular speed and the slider radius, each rounded
        // to two places first. Radius 10.004 becomes 10 and w = 0.456 becomes 0.46, so v = 4.6.
        // The radius comes from the slider, not from the controller.
        section11Controller.OnUpdateW += w =>
        {
            float newR = (float)Math.Round(rSlider.value, 2);
            float newW = (float)Math.Round(w, 2);
            float newV = (float)Math.Round(newW * newR, 2);
            wResult.text = string.Format(" \u03C9 = {0} rad/s", newW);
            vResult.text = string.Format(" v = {0} m/s", newV);
        };

        // Of the three reported values, only the first is shown, rounded to two places; this
        // handler ignores the other two.
        section11Controller.OnUpdateA += (a, v, t) =>
        {
            aResult.text = string.Format(" a = {0} m/s\u00B2", Math.Round(a, 2));
        };

        // Same pattern for alpha: only the first reported value is shown, rounded to two places,
        // with the same unit string used for a.
        section11Controller.OnUpdateAlpha += (a, v, t) =>
        {
            alphaResult.text = string.Format(" \u03B1 = {0} m/s\u00B2", Math.Round(a, 2));
        };

        // Third acceleration readout, again taking only the first reported value and rounding it
        // to two places.
        section11Controller.OnUpdateARAlpha += (a, v, t) =>
        {
            aRAlphaResult.text = string.Format(" a = {0} m/s\u00B2", Math.Round(a, 2));
        };

        // Initial text before any slider change or controller event: "0.00 = r x 0.00", with r the
        // slider's starting radius.
        sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);
    }

    /// <summary>
    /// Same steps as section 11, loading the section 10 layout.
    /// </summary>
    async Task ConfigSection10(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec10");
        SetSectionContents(buttonIndex);

        EnableSection10();
    }

    /// <summary>
    /// Repeats the section 11 wiring without the acceleration labels: radius, velocity, start/stop,
    /// reset, the s = theta x r readout and the omega-to-v derivation. The element names are the
    /// same ones section 11 uses.
    /// </summary>
    void EnableSection10()
    {
        string sRThetaFormula = "{0:0.00} = {1:0.00} x {2:0.00}";
        section10Controller = contentSections[9].GetComponent<Section10Controller>();
        Slider rSlider = root.Q<Slider>("vSlider");
        Slider vSlider = root.Q<Slider>("ySlider");
        Button startButton = root.Q<Button>("startCarButton");
        Button resetButton = root.Q<Button>("resetButton");

        Label sRThetaResult = root.Q<Label>("vLabel");
        Label wResult = root.Q<Label>("yLabel");
        Label vResult = root.Q<Label>("tLabel2");

        float sValue = 0;
        float rValue = rSlider.value;
        float thetaValue = 0;

        rSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            rValue = evt.newValue;
            section10Controller.SetCircleRadius(rValue,thetaValue);
            sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);
        });

        vSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float newVelocity = evt.newValue;
            section10Controller.SetVelocity(newVelocity);
        });

        startButton.clicked += () =>
        {
            if (startButton.text == "Start")
            {
                section10Controller.StartSimulation();
                startButton.text = "Stop";
            }
            else
            {
                section10Controller.StopSimulation();
                startButton.text = "Start";
            }
        };

        resetButton.clicked += () =>
        {
            rSlider.value = 10f;
            vSlider.value = 1f;
            startButton.text = "Start";
            section10Controller.ResetSimulation();
            sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);
        };

        section10Controller.OnUpdateS += (r, theta) =>
        {
            sRThetaResult.text = string.Format(sRThetaFormula, (theta * r), r, theta);
        };

        // Same derivation as section 11: v is the rounded omega times the rounded slider radius,
        // so omega 0.25 with radius 8 gives v = 2.
        section10Controller.OnUpdateW += w =>
        {
            float newR = (float)Math.Round(rSlider.value, 2);
            float newW = (float)Math.Round(w, 2);
            float newV = (float)Math.Round(newW * newR, 2);
            Debug.Log(newV.ToString()+" ??");
            wResult.text = string.Format(" \u03C9 = {0} rad/s", newW);
            vResult.text = string.Format(" v = {0} m/s", newV);
        };

        sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);
    }

    async Task ConfigSection9(int buttonIndex)
    {
        // Loads the section 9 layout with the perspective camera.
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec9");
        SetSectionContents(buttonIndex);

        EnableSection9();
    }

    /// <summary>
    /// Wires the same radius, velocity, start and reset controls as sections 10 and 11. It adds two
    /// buttons that switch between the angular displacement formula areas and the angular velocity
    /// ones, and each button also toggles its own definition label.
    /// </summary>
    void EnableSection9()
    {
        string sRThetaFormula = "{0:0.00} = {1:0.00} x {2:0.00}";
        section9Controller = contentSections[8].GetComponent<Section9Controller>();
        Slider rSlider = root.Q<Slider>("vSlider");
        Slider vSlider = root.Q<Slider>("ySlider");
        Button startButton = root.Q<Button>("startCarButton");
        Button resetButton = root.Q<Button>("resetButton");
        Button angularDisplacementButton = root.Q<Button>("angularDisplacementButton");
        Button angularVelocityButton = root.Q<Button>("angularVelocityButton");

        Label sRThetaResult = root.Q<Label>("vLabel");
        Label wResult = root.Q<Label>("yLabel");
        VisualElement sFormulaArea1 = root.Q("v1ValueArea");
        VisualElement sFormulaArea2 = root.Q("v2ValueArea");
        VisualElement wFormulaArea1 = root.Q("xValueArea");
        VisualElement wFormulaArea2 = root.Q("yValueArea");

        Label angularDisplacementLabel = root.Q<Label>("angularDisplacementDefinitionLabel");
        Label angularVelocityLabel = root.Q<Label>("angularVelocityDefinitionLabel");

        // Both definitions come from the controller and start hidden. ShowHideDefinition toggles
        // them when a button is clicked.
        angularDisplacementLabel.text = section9Controller.angularDisplacementDefinition;
        angularVelocityLabel.text = section9Controller.angularVelocityDefinition;

        angularDisplacementLabel.style.visibility = Visibility.Hidden;
        angularVelocityLabel.style.visibility = Visibility.Hidden;

        float sValue = 0;
        float rValue = rSlider.value;
        float thetaValue = 0;

        rSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            rValue = evt.newValue;
            section9Controller.SetCircleRadius(rValue,thetaValue);
            sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);
        });

        vSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float newVelocity = evt.newValue;
            section9Controller.SetVelocity(newVelocity);
        });

        // Besides starting or stopping the controller, this calls the static
        // PhysicsCar.OnCarStarted or OnCarStopped in step with the button text.
        startButton.clicked += () =>
        {
            if (startButton.text == "Start")
            {
                section9Controller.StartSimulation();
                startButton.text = "Stop";
                PhysicsCar.OnCarStarted();
            }
            else
            {
                section9Controller.StopSimulation();
                startButton.text = "Start";
                PhysicsCar.OnCarStopped();
            }
        };

        // Reset also hides the angular velocity formula areas and calls PhysicsCar.OnCarStopped,
        // whatever the running state was.
        resetButton.clicked += () =>
        {
            rSlider.value = 10f;
            vSlider.value = 1f;
            startButton.text = "Start";
            section9Controller.ResetSimulation();
            sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);

            wFormulaArea1.style.visibility = Visibility.Hidden;
            wFormulaArea2.style.visibility = Visibility.Hidden;
            PhysicsCar.OnCarStopped();
        };

        // One formula pair is visible at a time. This button shows the displacement areas, hides
        // the velocity areas and hides the other definition.
        angularDisplacementButton.clicked += () =>
        {
            wFormulaArea1.style.visibility = Visibility.Hidden;
            wFormulaArea2.style.visibility = Visibility.Hidden;
            sFormulaArea1.style.visibility = Visibility.Visible;
            sFormulaArea2.style.visibility = Visibility.Visible;
            ShowHideDefinition(angularDisplacementLabel);
            angularVelocityLabel.style.visibility = Visibility.Hidden;
        };

        angularVelocityButton.clicked += () =>
        {
            sFormulaArea1.style.visibility = Visibility.Hidden;
            sFormulaArea2.style.visibility = Visibility.Hidden;
            wFormulaArea1.style.visibility = Visibility.Visible;
            wFormulaArea2.style.visibility = Visibility.Visible;
            ShowHideDefinition(angularVelocityLabel);
            angularDisplacementLabel.style.visibility = Visibility.Hidden;
        };

        section9Controller.OnUpdateS += (r, theta) =>
        {
            sRThetaResult.text = string.Format(sRThetaFormula, (theta * r), r, theta);
        };

        // Section 9 shows only omega, rounded to two places, without deriving v.
        section9Controller.OnUpdateW += w =>
        {
            float newW = (float)Math.Round(w, 2);
            wResult.text = string.Format(" \u03C9 = {0} rad/s", newW);
        };

        // The angular velocity areas start hidden, so the displacement formula is the one shown
        // first.
        sRThetaResult.text = string.Format(sRThetaFormula, sValue, rValue, thetaValue);
        wFormulaArea1.style.visibility = Visibility.Hidden;
        wFormulaArea2.style.visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Loads the first section 8 layout. The other two laws bring in their own layouts later
    /// through the law buttons.
    /// </summary>
    async Task ConfigSection8(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec8");
        SetSectionContents(buttonIndex);

        EnableSection8();
        
    }

    /// <summary>
    /// Caches the section 8 controller, which holds the three falling-body law controllers, and
    /// starts on the first law using the layout ConfigSection8 has just loaded.
    /// </summary>
    void EnableSection8()
    {
        this.section8Controller = contentSections[7].GetComponent<Section8Controller>();

        EnableFallingBodiesFirstLaw();
    }

    /// <summary>
    /// Sets up the second-law layout. Its own button toggles the definition. The first- and
    /// third-law buttons call the controller's Activate method, await their layout and rebind, so
    /// each switch redoes every element lookup on the new root.
    /// </summary>
    void EnableFallingBodiesSecondLaw()
    {
        Button firstLawButton = root.Q<Button>("firstLawButton");
        Button thirdLawButton = root.Q<Button>("thirdLawButton");

        Button showHideDefinitionButton = root.Q<Button>("secondLawButton");
        Label secondLawLabel = root.Q<Label>("definitionLabel");

        secondLawLabel.text = section8Controller.secondLaw;

        secondLawLabel.style.visibility = Visibility.Hidden;

        showHideDefinitionButton.clicked += () =>
        {
            ShowHideDefinition(secondLawLabel);
        };

        // The controller switches before the await, and the UI lookups in
        // EnableFallingBodiesFirstLaw wait until the new layout has been loaded.
        firstLawButton.clicked += async () =>
        {
            section8Controller.ActivateFirstLawContents();
            await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec8");
            EnableFallingBodiesFirstLaw();
        };

        thirdLawButton.clicked += async () =>
        {
            section8Controller.ActivateThirdLawContents();
            await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec8_2");
            EnableFallingBodiesThirdLaw();
        };

        Label tValue = root.Q<Label>("tValue");
        Label vValue = root.Q<Label>("vValue");
        Label hValue = root.Q<Label>("yValue");
        VisualElement hFormulaArea = root.Q("v1ValueArea");
        VisualElement vFormulaArea = root.Q("xValueArea");
        // Both formula areas and the vacuum toggle are hidden here; only
        // EnableFallingBodiesFirstLaw wires the vacuum toggle.
        hFormulaArea.style.visibility = Visibility.Hidden;
        vFormulaArea.style.visibility = Visibility.Hidden;

        Button fallingButton = root.Q<Button>("startCarButton");
        Button resetButton = root.Q<Button>("resetButton");
        Slider hSlider = root.Q<Slider>("ySlider");
        Toggle vacuumToggle = root.Q<Toggle>("vacuumToggle");
        vacuumToggle.style.visibility = Visibility.Hidden;

        // Dropping locks the height slider until a reset enables it again.
        fallingButton.RegisterCallback<ClickEvent>(evt =>
        {
            section8Controller.fallingBodiesSecondLawController.Fall();
            hSlider.enabledSelf = false;
        });

        resetButton.RegisterCallback<ClickEvent>(evt =>
        {
            ResetFallingBodiesSecondLawUI(tValue, vValue, hValue, fallingButton, hSlider);
        });

        // temp cancels out: highValue - (highValue - newValue) is newValue, so the label shows the
        // slider value. The controller gets that value divided by the first-law controller's
        // heightFactor, plus 0.5. For example, slider 20 with heightFactor 2 sends 10.5.
        hSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float temp = hSlider.highValue - evt.newValue;
            hValue.text = (hSlider.highValue - temp).ToString(PRECISION_TEMPLATE);
            section8Controller.fallingBodiesSecondLawController.SetHeight((hSlider.highValue - temp) / (section8Controller.fallingBodiesFirstLawController.heightFactor) + 0.5f);
        });

        // Runs before the controller events are subscribed, so the slider change made by this
        // reset reaches only the slider callback registered above.
        ResetFallingBodiesSecondLawUI(tValue, vValue, hValue, fallingButton, hSlider);

        section8Controller.fallingBodiesSecondLawController.OnTimeUpdate += t =>
        {
            tValue.text = PhysicsUtils.GetEnToBnNum(t.ToString(PRECISION_TEMPLATE));
        };

        // Reported heights are shown as the slider's highValue minus h. With highValue 50 and h
        // 30, the label shows 20 in the PRECISION_TEMPLATE format.
        section8Controller.fallingBodiesSecondLawController.OnFallingBodyHeightUpdate += h =>
        {
            hValue.text = PhysicsUtils.GetEnToBnNum((hSlider.highValue - h).ToString(PRECISION_TEMPLATE));
        };

        section8Controller.fallingBodiesSecondLawController.OnFallingBodyVelocityUpdate += v =>
        {
            vValue.text = PhysicsUtils.GetEnToBnNum(v.ToString(PRECISION_TEMPLATE));
        };

        // Dragging the body reports a height that is multiplied by heightFactor and written to the
        // slider. That fires the slider callback, which sends the height to the controller again.
        section8Controller.fallingBodiesSecondLawController.OnFallingBodyHeightChangeByDrag += h =>
        {
            hSlider.value = h * (section8Controller.fallingBodiesFirstLawController.heightFactor);
        };
    }

    /// <summary>
    /// Mirror of the second-law setup for the third-law layout, driving
    /// fallingBodiesThirdLawController. It still scales heights by the first-law controller's
    /// heightFactor.
    /// </summary>
    void EnableFallingBodiesThirdLaw()
    {
        Button firstLawButton = root.Q<Button>("firstLawButton");
        Button secondLawButton = root.Q<Button>("secondLawButton");


        Button showHideDefinitionButton = root.Q<Button>("thirdLawButton");
        Label thirdLawLabel = root.Q<Label>("definitionLabel");

        thirdLawLabel.text = section8Controller.thirdLaw;

        thirdLawLabel.style.visibility = Visibility.Hidden;

        showHideDefinitionButton.clicked += () =>
        {
            ShowHideDefinition(thirdLawLabel);
        };

        firstLawButton.clicked += async () =>
        {
            section8Controller.ActivateFirstLawContents();
            await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec8");
            EnableFallingBodiesFirstLaw();
        };

        secondLawButton.clicked += async () =>
        {
            section8Controller.ActivateSecondLawContents();
            await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec8_1");
            EnableFallingBodiesSecondLaw();
        };

        Label tValue = root.Q<Label>("tValue");
        Label vValue = root.Q<Label>("vValue");
        Label hValue = root.Q<Label>("yValue");
        VisualElement hFormulaArea = root.Q("v1ValueArea");
        VisualElement vFormulaArea = root.Q("xValueArea");
        hFormulaArea.style.visibility = Visibility.Hidden;
        vFormulaArea.style.visibility = Visibility.Hidden;

        Button fallingButton = root.Q<Button>("startCarButton");
        Button resetButton = root.Q<Button>("resetButton");
        Slider hSlider = root.Q<Slider>("ySlider");
        Toggle vacuumToggle = root.Q<Toggle>("vacuumToggle");
        vacuumToggle.style.visibility = Visibility.Hidden;

        fallingButton.RegisterCallback<ClickEvent>(evt =>
        {
            section8Controller.fallingBodiesThirdLawController.Fall();
            hSlider.enabledSelf = false;
        });

        resetButton.RegisterCallback<ClickEvent>(evt =>
        {
            ResetFallingBodiesThirdLawUI(tValue, vValue, hValue, fallingButton, hSlider);
        });

        hSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float temp = hSlider.highValue - evt.newValue;
            // The height label is passed through GetEnToBnNum, like the labels driven by the
            // controller below.
            hValue.text = PhysicsUtils.GetEnToBnNum((hSlider.highValue - temp).ToString(PRECISION_TEMPLATE));
            section8Controller.fallingBodiesThirdLawController.SetHeight((hSlider.highValue - temp) / (section8Controller.fallingBodiesFirstLawController.heightFactor) + 0.5f);
        });

        ResetFallingBodiesThirdLawUI(tValue, vValue, hValue, fallingButton, hSlider);

        section8Controller.fallingBodiesThirdLawController.OnTimeUpdate += t =>
        {
            tValue.text = PhysicsUtils.GetEnToBnNum(t.ToString(PRECISION_TEMPLATE));
        };

        section8Controller.fallingBodiesThirdLawController.OnFallingBodyHeightUpdate += h =>
        {
            hValue.text = PhysicsUtils.GetEnToBnNum((hSlider.highValue - h).ToString(PRECISION_TEMPLATE));
        };

        section8Controller.fallingBodiesThirdLawController.OnFallingBodyVelocityUpdate += v =>
        {
            vValue.text = PhysicsUtils.GetEnToBnNum(v.ToString(PRECISION_TEMPLATE));
        };

        section8Controller.fallingBodiesThirdLawController.OnFallingBodyHeightChangeByDrag += h =>
        {
            hSlider.value = h * (section8Controller.fallingBodiesFirstLawController.heightFactor);
        };
    }

    /// <summary>
    /// Puts the second-law body and UI back in their start state. The controller reset gets
    /// highValue + 0.5 and the height range is the slider's own range. The slider is enabled again
    /// and moved to lowValue, and all three readouts show zero. If the slider value changes, its
    /// callback sends a new height to the controller after the reset.
    /// </summary>
    void ResetFallingBodiesSecondLawUI(Label tValue, Label vValue, Label hValue, Button startButton, Slider hSlider)
    {
        section8Controller.fallingBodiesSecondLawController.ResetSecondLaw(hSlider.highValue + 0.5f);
        section8Controller.fallingBodiesSecondLawController.SetFallingBodyHeightRange(hSlider.lowValue, hSlider.highValue);
        startButton.text = "Start";
        hSlider.enabledSelf = true;
        hSlider.value = hSlider.lowValue;
        tValue.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
        vValue.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
        hValue.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
    }

    /// <summary>
    /// Same reset for the third law. It calls ResetSecondLaw on the third-law controller with
    /// highValue + 0.5 and uses the slider's range.
    /// </summary>
    void ResetFallingBodiesThirdLawUI(Label tValue, Label vValue, Label hValue, Button startButton, Slider hSlider)
    {   
        section8Controller.fallingBodiesThirdLawController.ResetSecondLaw(hSlider.highValue + 0.5f);
        section8Controller.fallingBodiesThirdLawController.SetFallingBodyHeightRange(hSlider.lowValue, hSlider.highValue);
        startButton.text = "Start";
        hSlider.enabledSelf = true;
        hSlider.value = hSlider.lowValue;
        tValue.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
        vValue.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
        hValue.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
    }

    /// <summary>
    /// Sets up the first-law layout, where a light and a heavy body each report their own height
    /// and velocity, along with a shared time and a vacuum toggle. The first-law button toggles the
    /// definition, and the other two switch layouts.
    /// </summary>
    void EnableFallingBodiesFirstLaw()
    {
        Button secondLawButton = root.Q<Button>("secondLawButton");
        Button thirdLawButton = root.Q<Button>("thirdLawButton");

        Button showHideDefinitionButton = root.Q<Button>("firstLawButton");
        Label firstLawLabel = root.Q<Label>("definitionLabel");

        firstLawLabel.text = section8Controller.firstLaw;

        firstLawLabel.style.visibility = Visibility.Hidden;

        showHideDefinitionButton.clicked += () =>
        {
            ShowHideDefinition(firstLawLabel);
        };

        secondLawButton.clicked += async () =>
        {
            section8Controller.ActivateSecondLawContents();
            await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec8_1");
            EnableFallingBodiesSecondLaw();
        };

        thirdLawButton.clicked += async () =>
        {
            section8Controller.ActivateThirdLawContents();
            await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec8_2");
            EnableFallingBodiesThirdLaw();
        };

        Label tValue = root.Q<Label>("tValue");
        Label v1Value = root.Q<Label>("angleValue");
        Label v2Value = root.Q<Label>("vValue");
        Label h1Value = root.Q<Label>("xValue");
        Label h2Value = root.Q<Label>("yValue");
        Toggle vacuumToggle = root.Q<Toggle>("vacuumToggle");
        Button fallingButton = root.Q<Button>("startCarButton");
        Button resetButton = root.Q<Button>("resetButton");
        Slider hSlider = root.Q<Slider>("ySlider");

        // Each toggle change goes to the controller. The reset sets the toggle to false, which
        // fires this handler when it was on.
        vacuumToggle.RegisterValueChangedCallback(evt =>
        {
            vacuumToggle.style.color = Color.white;
            section8Controller.fallingBodiesFirstLawController.ToggleVacuum(evt.newValue);
        });

        fallingButton.RegisterCallback<ClickEvent>(evt =>
        {
            section8Controller.fallingBodiesFirstLawController.Fall();
            hSlider.enabledSelf = false;
        });

        // Clears the five readouts after the controller reset, because ResetFallingBodiesFirstLaw
        // does not touch labels.
        resetButton.RegisterCallback<ClickEvent>(evt =>
        {
            ResetFallingBodiesFirstLaw(vacuumToggle, fallingButton, hSlider);
            tValue.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
            v1Value.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
            v2Value.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
            h1Value.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
            h2Value.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
        });

        // Both bodies start from the same height, so both height labels show the slider value. The
        // controller gets value / heightFactor + 0.5.
        hSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float temp = hSlider.highValue - evt.newValue;
            h1Value.text = PhysicsUtils.GetEnToBnNum((hSlider.highValue - temp).ToString(PRECISION_TEMPLATE));
            h2Value.text = PhysicsUtils.GetEnToBnNum((hSlider.highValue - temp).ToString(PRECISION_TEMPLATE));
            section8Controller.fallingBodiesFirstLawController.SetHeight((hSlider.highValue - temp) / (section8Controller.fallingBodiesFirstLawController.heightFactor) + 0.5f);
        });

        // Shows the starting height before the reset below moves the slider to lowValue. If that
        // changes the value, the slider callback rewrites both labels.
        h1Value.text = PhysicsUtils.GetEnToBnNum(hSlider.value.ToString(PRECISION_TEMPLATE));
        h2Value.text = PhysicsUtils.GetEnToBnNum(hSlider.value.ToString(PRECISION_TEMPLATE));

        ResetFallingBodiesFirstLaw(vacuumToggle, fallingButton, hSlider);

        //----------------------------------------------
        section8Controller.fallingBodiesFirstLawController.OnTimeUpdate += t =>
        {
            tValue.text = t.ToString(PRECISION_TEMPLATE);
        };

        //----------------------------------------------
        section8Controller.fallingBodiesFirstLawController.OnLightBodyHeightUpdate += h =>
        {
            // Each body's height is shown as highValue minus the reported h; highValue 50 and h
            // 12.5 show 37.5.
            h1Value.text = (hSlider.highValue - h).ToString(PRECISION_TEMPLATE);
        };
        
        section8Controller.fallingBodiesFirstLawController.OnLightBodyVelocityUpdate += v =>
        {
            v1Value.text = v.ToString(PRECISION_TEMPLATE);
        };

        //----------------------------------------------
        section8Controller.fallingBodiesFirstLawController.OnHeavyBodyHeightUpdate += h =>
        {
            h2Value.text = (hSlider.highValue - h).ToString(PRECISION_TEMPLATE);
        };
        
        section8Controller.fallingBodiesFirstLawController.OnHeavyBodyVelocityUpdate += v =>
        {
            v2Value.text = v.ToString(PRECISION_TEMPLATE);
        };

        //----------------------------------------------
        section8Controller.fallingBodiesFirstLawController.OnFallingBodyHeightUpdateByDrag += h =>
        {
            // Unlike the other two laws, the dragged height is written to the slider unchanged,
            // without heightFactor.
            hSlider.value = h;
        };
    }

    /// <summary>
    /// Resets the first-law controller to the slider's highValue and gives it the range lowValue to
    /// highValue + 0.5. It then clears the vacuum toggle, restores the button text and re-enables
    /// the slider at lowValue.
    /// </summary>
    void ResetFallingBodiesFirstLaw(Toggle vacuumToggle, Button startButton, Slider hSlider)
    {
        section8Controller.fallingBodiesFirstLawController.ResetFirstLaw(hSlider.highValue);
        Debug.Log(hSlider.lowValue.ToString()+" fsf "+hSlider.highValue.ToString());
        section8Controller.fallingBodiesFirstLawController.SetFallingBodyHeightRange(hSlider.lowValue, hSlider.highValue + .5f);
        vacuumToggle.value = false;
        startButton.text = "Start";
        hSlider.enabledSelf = true;
        hSlider.value = hSlider.lowValue;
    }

    /// <summary>
    /// Loads the section 7 layout with the perspective camera before EnableSection7 looks up its
    /// elements.
    /// </summary>
    async Task ConfigSection7(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec7");
        SetSectionContents(buttonIndex);

        EnableSection7();
        
    }

    /// <summary>
    /// Section 6 uses the orthographic camera, as section 1 does.
    /// </summary>
    async Task ConfigSection6(int buttonIndex)
    {
        SetMainCameraToOrthographic();
        await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec6");
        SetSectionContents(buttonIndex);

        EnableSection6();
    }

    /// <summary>
    /// Loads the section 5 layout with the perspective camera.
    /// </summary>
    async Task ConfigSection5(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec5");
        SetSectionContents(buttonIndex);

        EnableSection5();
    }

    /// <summary>
    /// Loads the section 4 layout with the perspective camera.
    /// </summary>
    async Task ConfigSection4(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec4");
        SetSectionContents(buttonIndex);

        EnableSection4();
    }

    /// <summary>
    /// Loads the section 3 layout with the perspective camera.
    /// </summary>
    async Task ConfigSection3(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec3");
        SetSectionContents(buttonIndex);

        EnableSection3();
    }

    /// <summary>
    /// Loads the section 2 layout with the perspective camera.
    /// </summary>
    async Task ConfigSection2(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRootCh3Sec2");
        SetSectionContents(buttonIndex);

        EnableSection2();
    }

    /// <summary>
    /// Section 1 uses the layout name with no section suffix, and the orthographic camera.
    /// </summary>
    async Task ConfigSection1(int buttonIndex)
    {
        SetMainCameraToOrthographic();
        await ReplaceContentsAsync(FILE_PATH+"ContentsAreaRoot");
        SetSectionContents(buttonIndex);

        EnableSection1();
    }

    /// <summary>
    /// Caches the section 7 controller and fills a definition label from its projectileDefinition.
    /// The label starts hidden and a click on the section title toggles it, before the graph
    /// controls are wired.
    /// </summary>
    void EnableSection7()
    {
        section7Controller = contentSections[6].GetComponent<Section7Controller>();
        Label sectionTitle = root.Q<Label>("sectionTitle");
        Label projectileDefLabel = root.Q<Label>("definitionLabel");
        projectileDefLabel.text = section7Controller.projectileDefinition;
        projectileDefLabel.style.visibility = Visibility.Hidden;

        sectionTitle.RegisterCallback<ClickEvent>(evt =>
        {
            ShowHideDefinition(projectileDefLabel);
        });

        EnableSection7Graph1();
    }

    void EnableSection7Graph1()
    {
        // Binds the t, angle, v, g and y sliders to UpdateGraph1, which takes them in that order.
        // The graph controller's events fill the V, Vx, Vy, X, Y and maximum height labels. The
        // time slider's range is passed to SetGraphTRange before any graph update.
        Label tValue = root.Q<Label>("tValue");
        Label angleValue = root.Q<Label>("angleValue");
        Label vValue = root.Q<Label>("vValue");
        Label gValue = root.Q<Label>("xValue");
        Label yValue = root.Q<Label>("yValue");
        Label v2Value = root.Q<Label>("vInfoLabel");
        Label vxValue = root.Q<Label>("vxInfoLabel");
        Label vyValue = root.Q<Label>("vyInfoLabel");
        Label xValue = root.Q<Label>("xInfoLabel");
        Label y2Value = root.Q<Label>("yInfoLabel");
        Label hMaxValue = root.Q<Label>("hInfoLabel");
        Slider tSlider = root.Q<Slider>("tSlider");
        Slider angleSlider = root.Q<Slider>("angleSlider");
        Slider vSlider = root.Q<Slider>("vSlider");
        Slider gSlider = root.Q<Slider>("gSlider");
        Slider ySlider = root.Q<Slider>("ySlider");
        Button stepPrevButton = root.Q<Button>("stepPrevButton");
        Button stepNextButton = root.Q<Button>("stepNextButton");

        //----------------------------------------------
        section7Controller.SetGraphTRange(tSlider.lowValue, tSlider.highValue);

        //----------------------------------------------
        tSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float newValue = evt.newValue;
            tValue.text = PhysicsUtils.GetEnToBnNum(newValue.ToString(PRECISION_TEMPLATE));
            // When this event is sent, tSlider.value already equals evt.newValue, so the redraw
            // uses the new time and the current values of the other sliders.
            section7Controller.UpdateGraph1(tSlider.value, angleSlider.value, vSlider.value, gSlider.value, ySlider.value);
        });

        //----------------------------------------------
        angleSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float newValue = evt.newValue;
            angleValue.text = newValue.ToString(PRECISION_TEMPLATE);
            section7Controller.UpdateGraph1(tSlider.value, newValue, vSlider.value, gSlider.value, ySlider.value);
            Debug.Log("Alpha Up");
        });

        //----------------------------------------------
        vSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float newValue = evt.newValue;
            vValue.text = newValue.ToString(PRECISION_TEMPLATE);
            section7Controller.UpdateGraph1(tSlider.value, angleSlider.value, newValue, gSlider.value, ySlider.value);
            Debug.Log("Velo Up");
        });
        
        //----------------------------------------------
        gSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float newValue = evt.newValue;
            // The g slider only updates its label. A new g reaches the graph on the next
            // UpdateGraph1 call, made by another slider or by a step button.
            gValue.text = newValue.ToString(PRECISION_TEMPLATE);
        });

        //----------------------------------------------
        ySlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float newValue = evt.newValue;
            yValue.text = newValue.ToString(PRECISION_TEMPLATE);
            section7Controller.UpdateGraph1(tSlider.value, angleSlider.value, vSlider.value, gSlider.value, newValue);
        });

        //----------------------------------------------
        tValue.text = PhysicsUtils.GetEnToBnNum(tSlider.value.ToString(PRECISION_TEMPLATE));
        // The starting labels and one UpdateGraph1 call with the layout's initial values, so the
        // graph matches the sliders before any input.
        angleValue.text = PhysicsUtils.GetEnToBnNum(angleSlider.value.ToString(PRECISION_TEMPLATE));
        vValue.text = PhysicsUtils.GetEnToBnNum(vSlider.value.ToString(PRECISION_TEMPLATE));
        gValue.text = PhysicsUtils.GetEnToBnNum(gSlider.value.ToString(PRECISION_TEMPLATE));
        yValue.text = PhysicsUtils.GetEnToBnNum(ySlider.value.ToString(PRECISION_TEMPLATE));
        section7Controller.UpdateGraph1(tSlider.value, angleSlider.value, vSlider.value, gSlider.value, ySlider.value);

        //----------------------------------------------
        Button startStopButton = root.Q<Button>("startCarButton");
        // Either click, start or stop, disables the v and angle sliders, and only reset enables
        // them again.
        startStopButton.clicked += () =>
        {
            if (startStopButton.text == "Start")
            {
                section7Controller.StartGraph1Simulation();
                startStopButton.text = "Stop";
            }
            else
            {
                section7Controller.StopGraph1Simulation();
                startStopButton.text = "Start";
            }
            vSlider.SetEnabled(false);
            angleSlider.SetEnabled(false);
        };

        //----------------------------------------------
        Button resetButton = root.Q<Button>("resetButton");
        // Each slider assignment fires that slider's handler when its value changes, so the graph
        // is redrawn with partly reset values until the last one. tSlider is set last, so when t
        // changes its handler draws with all five reset values: y 0, g 9.8, v 15, angle 45, t 0.
        resetButton.clicked += () =>
        {
            ySlider.value = 0;
            gSlider.value = 9.8f;
            vSlider.value = 15;
            angleSlider.value = 45;
            tSlider.value = 0;
            section7Controller.projectileMotionGraph1Controller.Reset();
            
            startStopButton.text = "Start";
            v2Value.text = "V = ";
            vxValue.text = "Vx = ";
            vyValue.text = "Vy = ";
            xValue.text = "X = ";
            y2Value.text = "Y = ";

            vSlider.SetEnabled(true);
            angleSlider.SetEnabled(true);
        };

        //----------------------------------------------
        section7Controller.projectileMotionGraph1Controller.OnTChange += t =>
        {
            // While running, the graph controller moves the time slider. The assignment fires the
            // t handler, so the graph is redrawn by the same path as a manual drag.
            tSlider.value = t;
        };

        //----------------------------------------------
        section7Controller.projectileMotionGraph1Controller.OnVChange += v =>
        {
            v2Value.text = "V = " + (v).ToString(PRECISION_TEMPLATE) + "m/s";
        };

        //----------------------------------------------
        section7Controller.projectileMotionGraph1Controller.OnVxChange += vx =>
        {
            vxValue.text = "Vx = " + (vx).ToString(PRECISION_TEMPLATE) + "m/s";
        };
        
        //----------------------------------------------
        section7Controller.projectileMotionGraph1Controller.OnVyChange += vy =>
        {
            vyValue.text = "Vy = " + (vy).ToString(PRECISION_TEMPLATE) + "m/s";
        };

        //----------------------------------------------
        section7Controller.projectileMotionGraph1Controller.OnXChange += x =>
        {
            xValue.text = "X = " + (x).ToString(PRECISION_TEMPLATE) + "m";
        };
        
        //----------------------------------------------
        section7Controller.projectileMotionGraph1Controller.OnYChange += y =>
        {
            y2Value.text = "Y = " + (y).ToString(PRECISION_TEMPLATE) + "m";
        };

        section7Controller.projectileMotionGraph1Controller.OnUpdateMaxHeight += h =>
        {
            hMaxValue.text = "Maximum Height = " + (h).ToString(PRECISION_TEMPLATE);
        };

        // Steps time by 0.1 either way and redraws. The tSlider assignment already redraws through
        // its handler when t changes, so such a click draws twice.
        stepPrevButton.clicked += () =>
        {
            tSlider.value = tSlider.value - 0.1f;
            section7Controller.UpdateGraph1(tSlider.value, angleSlider.value, vSlider.value, gSlider.value, ySlider.value);
        };

        stepNextButton.clicked += () =>
        {
            tSlider.value = tSlider.value + 0.1f;
            section7Controller.UpdateGraph1(tSlider.value, angleSlider.value, vSlider.value, gSlider.value, ySlider.value);
        };

        // Readouts start as bare prefixes until the controller reports values.
        v2Value.text = "V = ";
        vxValue.text = "Vx = ";
        vyValue.text = "Vy = ";
        xValue.text = "X = ";
        y2Value.text = "Y = ";
    }

    /// <summary>
    /// Sets up four equation buttons that share one set of t, v, a and x sliders. selectedSection
    /// records which equation the sliders drive. A click on the selected equation's button toggles
    /// its definition, while a click on another button switches the controller's graph and rebinds
    /// the sliders. Starting from section1, one click on the third button enables the third
    /// equation, and a second click shows its definition.
    /// </summary>
    void EnableSection6()
    {
        section6Controller = contentSections[5].GetComponent<Section6Controller>();
        Button firstEquationButton = root.Q<Button>("firstEquationButton");
        Button secondEquationButton = root.Q<Button>("secondEquationButton");
        Button thirdEquationButton = root.Q<Button>("thirdEquationButton");
        Button fourthEquationButton = root.Q<Button>("fourthEquationButton");

        Label firstEquationLabel = root.Q<Label>("firstEquationLabel");
        Label secondEquationLabel = root.Q<Label>("secondEquationLabel");
        Label thirdEquationLabel = root.Q<Label>("thirdEquationLabel");
        Label fourthEquationLabel = root.Q<Label>("fourthEquationLabel");

        firstEquationLabel.text = section6Controller.motionEquation1;
        secondEquationLabel.text = section6Controller.motionEquation2;
        thirdEquationLabel.text = section6Controller.motionEquation3;
        fourthEquationLabel.text = section6Controller.motionEquation4;

        firstEquationLabel.style.visibility = Visibility.Hidden;
        secondEquationLabel.style.visibility = Visibility.Hidden;
        thirdEquationLabel.style.visibility = Visibility.Hidden;
        fourthEquationLabel.style.visibility = Visibility.Hidden;

        string selectedSection = "section1";

        firstEquationButton.clicked += () =>
        {
            if (selectedSection == "section1")
            {
                ShowHideDefinition(firstEquationLabel);
            }
            else
            {
                section6Controller.EnableFirstEquation();
                UpdateFirstMotionEquationGraph();
                selectedSection = "section1";
            }
        };

        secondEquationButton.clicked += () =>
        {
            if (selectedSection == "section2")
            {
                ShowHideDefinition(secondEquationLabel);
            }
            else
            {
                section6Controller.EnableSecondEquation();
                UpdateSecondMotionEquationGraph();
                selectedSection = "section2";
            }
        };

        thirdEquationButton.clicked += () =>
        {
            if (selectedSection == "section3")
            {
                ShowHideDefinition(thirdEquationLabel);
            }
            else
            {
                section6Controller.EnableThirdEquation();
                UpdateThirdMotionEquationGraph();
                selectedSection = "section3";
            }
        };

        fourthEquationButton.clicked += () =>
        {
            if (selectedSection == "section4")
            {
                ShowHideDefinition(fourthEquationLabel);
            }
            else
            {
                section6Controller.EnableFourthEquation();
                UpdateFourthMotionEquationGraph();
                selectedSection = "section4";
            }
        };

        // The first equation is bound at start, matching the initial value of selectedSection.
        UpdateFirstMotionEquationGraph();
    }

    /// <summary>
    /// Removes whatever slider and reset handlers the previous equation left. Each equation's graph
    /// method calls it before registering its own, so only one equation drives the sliders at a
    /// time. On the first call the fields are null, and removing a null delegate with -= does
    /// nothing.
    /// </summary>
    private void UnregisterSection6Callbacks()
    {
        if (section6TCallback != null) root.Q<Slider>("tSlider").UnregisterCallback(section6TCallback);
        if (section6VCallback != null) root.Q<Slider>("vSlider").UnregisterCallback(section6VCallback);
        if (section6ACallback != null) root.Q<Slider>("aSlider").UnregisterCallback(section6ACallback);
        if (section6XCallback != null) root.Q<Slider>("xSlider").UnregisterCallback(section6XCallback);
        root.Q<Button>("resetButton").clicked -= section6ResetCallback;
    }

    /// <summary>
    /// Fourth equation: shows the x label and slider and sends all four slider values to
    /// UpdateFourthEquationGraph in the order t, v, a, x.
    /// </summary>
    void UpdateFourthMotionEquationGraph()
    {
        Label tValue = root.Q<Label>("tValue");
        Label aValue = root.Q<Label>("aValue");
        Label vValue = root.Q<Label>("vValue");
        Label xValue = root.Q<Label>("xValue");
        xValue.style.visibility = Visibility.Visible;
        root.Q<Label>("xLabel").style.visibility = Visibility.Visible;

        Slider tSlider = root.Q<Slider>("tSlider");
        Slider vSlider = root.Q<Slider>("vSlider");
        Slider aSlider = root.Q<Slider>("aSlider");
        Slider xSlider = root.Q<Slider>("xSlider");
        xSlider.style.visibility = Visibility.Visible;

        UnregisterSection6Callbacks();
        // Assigning inside the call stores the same delegate that gets registered, which is what
        // UnregisterSection6Callbacks needs to remove it later.
        tSlider.RegisterCallback<ChangeEvent<float>>(section6TCallback = evt =>
        {
            float newValue = evt.newValue;
            tValue.text = newValue.ToString(PRECISION_TEMPLATE);
            section6Controller.UpdateFourthEquationGraph(newValue, vSlider.value, aSlider.value, xSlider.value);
        });

        vSlider.RegisterCallback<ChangeEvent<float>>(section6VCallback = evt =>
        {
            float newValue = evt.newValue;
            vValue.text = newValue.ToString("0.00");
            section6Controller.UpdateFourthEquationGraph(tSlider.value, newValue, aSlider.value, xSlider.value);
        });

        aSlider.RegisterCallback<ChangeEvent<float>>(section6ACallback = evt =>
        {
            float newValue = evt.newValue;
            aValue.text = newValue.ToString("0.00");
            section6Controller.UpdateFourthEquationGraph(tSlider.value, vSlider.value, newValue, xSlider.value);
        });

        xSlider.RegisterCallback<ChangeEvent<float>>(section6XCallback = evt =>
        {
            float newValue = evt.newValue;
            xValue.text = newValue.ToString("0.00");
            section6Controller.UpdateFourthEquationGraph(tSlider.value, vSlider.value, aSlider.value, newValue);
        });




        Button resetButton = root.Q<Button>("resetButton");
        // Zeroing the sliders fires the handler of each slider whose value changes. The final call
        // draws the graph with all zeros even if no slider changed.
        resetButton.clicked += section6ResetCallback = () =>
        {
            vSlider.value = 0;
            aSlider.value = 0;
            xSlider.value = 0;
            tSlider.value = 0;
            section6Controller.UpdateFourthEquationGraph(0, 0, 0, 0);
        };

        section6Controller.UpdateFourthEquationGraph(tSlider.value, vSlider.value, aSlider.value, xSlider.value);
    }
    
    /// <summary>
    /// Third equation: same binding pattern as the fourth, with all four values going to
    /// UpdateThirdEquationGraph in the order t, v, a, x.
    /// </summary>
    void UpdateThirdMotionEquationGraph()
    {
        Label tValue = root.Q<Label>("tValue");
        Label aValue = root.Q<Label>("aValue");
        Label vValue = root.Q<Label>("vValue");
        Label xValue = root.Q<Label>("xValue");
        xValue.style.visibility = Visibility.Visible;
        root.Q<Label>("xLabel").style.visibility = Visibility.Visible;

        Slider tSlider = root.Q<Slider>("tSlider");
        Slider vSlider = root.Q<Slider>("vSlider");
        Slider aSlider = root.Q<Slider>("aSlider");
        Slider xSlider = root.Q<Slider>("xSlider");
        xSlider.style.visibility = Visibility.Visible;

        UnregisterSection6Callbacks();
        tSlider.RegisterCallback<ChangeEvent<float>>(section6TCallback = evt =>
        {
            float newValue = evt.newValue;
            tValue.text = newValue.ToString(PRECISION_TEMPLATE);
            section6Controller.UpdateThirdEquationGraph(newValue, vSlider.value, aSlider.value, xSlider.value);
        });

        vSlider.RegisterCallback<ChangeEvent<float>>(section6VCallback = evt =>
        {
            float newValue = evt.newValue;
            vValue.text = newValue.ToString("0.00");
            section6Controller.UpdateThirdEquationGraph(tSlider.value, newValue, aSlider.value, xSlider.value);
        });

        aSlider.RegisterCallback<ChangeEvent<float>>(section6ACallback = evt =>
        {
            float newValue = evt.newValue;
            aValue.text = newValue.ToString("0.00");
            section6Controller.UpdateThirdEquationGraph(tSlider.value, vSlider.value, newValue, xSlider.value);
        });

        xSlider.RegisterCallback<ChangeEvent<float>>(section6XCallback = evt =>
        {
            float newValue = evt.newValue;
            xValue.text = newValue.ToString("0.00");
            section6Controller.UpdateThirdEquationGraph(tSlider.value, vSlider.value, aSlider.value, newValue);
        });




        Button resetButton = root.Q<Button>("resetButton");
        resetButton.clicked += section6ResetCallback = () =>
        {
            vSlider.value = 0;
            aSlider.value = 0;
            xSlider.value = 0;
            tSlider.value = 0;
            section6Controller.UpdateThirdEquationGraph(0, 0, 0, 0);
        };

        section6Controller.UpdateThirdEquationGraph(tSlider.value, vSlider.value, aSlider.value, xSlider.value);
    }

    /// <summary>
    /// Second equation: same pattern again, sending t, v, a and x to UpdateSecondEquationGraph.
    /// </summary>
    void UpdateSecondMotionEquationGraph()
    {
        Label tValue = root.Q<Label>("tValue");
        Label aValue = root.Q<Label>("aValue");
        Label vValue = root.Q<Label>("vValue");
        Label xValue = root.Q<Label>("xValue");
        xValue.style.visibility = Visibility.Visible;
        root.Q<Label>("xLabel").style.visibility = Visibility.Visible;

        Slider tSlider = root.Q<Slider>("tSlider");
        Slider vSlider = root.Q<Slider>("vSlider");
        Slider aSlider = root.Q<Slider>("aSlider");
        Slider xSlider = root.Q<Slider>("xSlider");
        xSlider.style.visibility = Visibility.Visible;

        UnregisterSection6Callbacks();
        tSlider.RegisterCallback<ChangeEvent<float>>(section6TCallback = evt =>
        {
            float newValue = evt.newValue;
            tValue.text = newValue.ToString(PRECISION_TEMPLATE);
            section6Controller.UpdateSecondEquationGraph(newValue, vSlider.value, aSlider.value, xSlider.value);
        });

        vSlider.RegisterCallback<ChangeEvent<float>>(section6VCallback = evt =>
        {
            float newValue = evt.newValue;
            vValue.text = PhysicsUtils.GetEnToBnNum(newValue.ToString("0.00"));
            section6Controller.UpdateSecondEquationGraph(tSlider.value, newValue, aSlider.value, xSlider.value);
        });

        aSlider.RegisterCallback<ChangeEvent<float>>(section6ACallback = evt =>
        {
            float newValue = evt.newValue;
            aValue.text = PhysicsUtils.GetEnToBnNum(newValue.ToString("0.00"));
            section6Controller.UpdateSecondEquationGraph(tSlider.value, vSlider.value, newValue, xSlider.value);
        });

        xSlider.RegisterCallback<ChangeEvent<float>>(section6XCallback = evt =>
        {
            float newValue = evt.newValue;
            xValue.text = PhysicsUtils.GetEnToBnNum(newValue.ToString("0.00"));
            section6Controller.UpdateSecondEquationGraph(tSlider.value, vSlider.value, aSlider.value, newValue);
        });




        Button resetButton = root.Q<Button>("resetButton");
        resetButton.clicked += section6ResetCallback = () =>
        {
            vSlider.value = 0;
            aSlider.value = 0;
            xSlider.value = 0;
            tSlider.value = 0;
            section6Controller.UpdateSecondEquationGraph(0, 0, 0, 0);
        };

        section6Controller.UpdateSecondEquationGraph(tSlider.value, vSlider.value, aSlider.value, xSlider.value);
    }

    /// <summary>
    /// The first equation uses only t, v and a. The x label, its caption and its slider are hidden,
    /// and UpdateGraph takes three values. After UnregisterSection6Callbacks no handler is left on
    /// the x slider, because none is added here.
    /// </summary>
    void UpdateFirstMotionEquationGraph()
    {
        Label tValue = root.Q<Label>("tValue");
        Label aValue = root.Q<Label>("aValue");
        Label vValue = root.Q<Label>("vValue");
        root.Q<Label>("xValue").style.visibility = Visibility.Hidden;
        root.Q<Label>("xLabel").style.visibility = Visibility.Hidden;

        Slider tSlider = root.Q<Slider>("tSlider");
        Slider vSlider = root.Q<Slider>("vSlider");
        Slider aSlider = root.Q<Slider>("aSlider");
        root.Q<Slider>("xSlider").style.visibility = Visibility.Hidden;

        UnregisterSection6Callbacks();
        tSlider.RegisterCallback<ChangeEvent<float>>(section6TCallback = evt =>
        {
            float newValue = evt.newValue;
            tValue.text = newValue.ToString(PRECISION_TEMPLATE);
            section6Controller.UpdateGraph(newValue, vSlider.value, aSlider.value);
        });

        vSlider.RegisterCallback<ChangeEvent<float>>(section6VCallback = evt =>
        {
            float newValue = evt.newValue;
            vValue.text = newValue.ToString(PRECISION_TEMPLATE);
            section6Controller.UpdateGraph(tSlider.value, newValue, aSlider.value);
        });

        aSlider.RegisterCallback<ChangeEvent<float>>(section6ACallback = evt =>
        {
            float newValue = evt.newValue;
            aValue.text = newValue.ToString(PRECISION_TEMPLATE);
            section6Controller.UpdateGraph(tSlider.value, vSlider.value, newValue);
        });

        Button resetButton = root.Q<Button>("resetButton");
        resetButton.clicked += section6ResetCallback = () =>
        {
            vSlider.value = 0;
            aSlider.value = 0;
            tSlider.value = 0;
            section6Controller.UpdateGraph(0, 0, 0);
        };

        section6Controller.UpdateGraph(tSlider.value, vSlider.value, aSlider.value);
    }

    /// <summary>
    /// Binds the t, a, v and x sliders to the controller's setters, and wires a start/stop toggle,
    /// a reset, two step buttons and two definition labels.
    /// </summary>
    void EnableSection5()
    {
        section5Controller = contentSections[4].GetComponent<Section5Controller>();
        
        Label tValue = root.Q<Label>("tValue");
        Label aValue = root.Q<Label>("aValue");
        Label vValue = root.Q<Label>("vValue");
        Label xValue = root.Q<Label>("xValue");
        Slider tSlider = root.Q<Slider>("tSlider");
        // Every time change reaches SetTime. The position is recomputed here only when the
        // controller is not simulating, for example while dragging or stepping when stopped.
        tSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float newValue = evt.newValue;
            tValue.text = PhysicsUtils.GetEnToBnNum(newValue.ToString("0.00"));
            section5Controller.SetTime(newValue);
            if (!section5Controller.simulate)
            {
                section5Controller.UpdatePositionEveryStep();
            }
        });
        Slider aSlider = root.Q<Slider>("aSlider");
        aSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float newValue = evt.newValue;
            aValue.text = PhysicsUtils.GetEnToBnNum(newValue.ToString("0.00"));
            section5Controller.SetAcceleration(newValue);
        });
        Slider vSlider = root.Q<Slider>("vSlider");
        vSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float newValue = evt.newValue;
            vValue.text = PhysicsUtils.GetEnToBnNum(newValue.ToString("0.00"));
            section5Controller.SetInitVelocity(newValue);
        });
        Slider xSlider = root.Q<Slider>("xSlider");
        xSlider.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float newValue = evt.newValue;
            xValue.text = PhysicsUtils.GetEnToBnNum(newValue.ToString("0.00"));
            section5Controller.SetInitPosition(newValue);
        });

        Button startStopButton = root.Q<Button>("startCarButton");
        Button resetButton = root.Q<Button>("resetButton");
        Button stepPrevButton = root.Q<Button>("stepPrevButton");
        Button stepNextButton = root.Q<Button>("stepNextButton");

        startStopButton.clicked += () =>
        {
            if (startStopButton.text == "Start")
            {
                section5Controller.StartSimulation();
                startStopButton.text = "Stop";
            }
            else
            {
                section5Controller.StopSimulation();
                startStopButton.text = "Start";
            }
        };

        // Stops the simulation first, then zeroes the sliders, and each change passes through the
        // setters above. The labels are rewritten explicitly, so they show 0.00 even for sliders
        // whose value did not change and so sent no event.
        resetButton.clicked += () =>
        {
            section5Controller.StopSimulation();
            startStopButton.text = "Start";
            tSlider.value = 0;
            aSlider.value = 0;
            vSlider.value = 0;
            xSlider.value = 0;
            tValue.text = PhysicsUtils.GetEnToBnNum(tSlider.value.ToString("0.00"));
            aValue.text = PhysicsUtils.GetEnToBnNum(aSlider.value.ToString("0.00"));
            vValue.text = PhysicsUtils.GetEnToBnNum(vSlider.value.ToString("0.00"));
            xValue.text = PhysicsUtils.GetEnToBnNum(xSlider.value.ToString("0.00"));
            section5Controller.ResetPlanePosition();
        };

        stepPrevButton.clicked += () =>
        {
            // Clamped to the slider's range: t = 0.1 with a step of 0.25 and lowValue 0 gives 0,
            // not -0.15.
            tSlider.value = Mathf.Clamp(tSlider.value - section5Controller.simulationStepSize, tSlider.lowValue, tSlider.highValue);
        };

        stepNextButton.clicked += () =>
        {
            tSlider.value = Mathf.Clamp(tSlider.value + section5Controller.simulationStepSize, tSlider.lowValue, tSlider.highValue);
        };

        tValue.text = PhysicsUtils.GetEnToBnNum(tSlider.value.ToString("0.00"));
        aValue.text = PhysicsUtils.GetEnToBnNum(aSlider.value.ToString("0.00"));
        vValue.text = PhysicsUtils.GetEnToBnNum(vSlider.value.ToString("0.00"));
        xValue.text = PhysicsUtils.GetEnToBnNum(xSlider.value.ToString("0.00"));

        // The controller's tMin and tMax come from the time slider's range.
        section5Controller.tMin = tSlider.lowValue;
        section5Controller.tMax = tSlider.highValue;

        // The value the controller reports is written to the time slider. Its handler then calls
        // SetTime with it and skips UpdatePositionEveryStep while simulate is true.
        section5Controller.OnPositionUpdate += v =>
        {
            tSlider.value = v;
        };

        Label accelerationDefLabel = root.Q<Label>("accelerationDefinitionLabel");
        Label decelerationDefLabel = root.Q<Label>("decelerationDefinitionLabel");

        accelerationDefLabel.text = section5Controller.accelerationDefinition;
        decelerationDefLabel.text = section5Controller.decelerationDefinition;

        accelerationDefLabel.style.visibility = Visibility.Hidden;
        decelerationDefLabel.style.visibility = Visibility.Hidden;

        Button accelerationButton = root.Q<Button>("accelerationButton");
        Button decelerationButton = root.Q<Button>("decelerationButton");

        accelerationButton.clicked += () =>
        {
            ShowHideDefinition(accelerationDefLabel);
        };

        decelerationButton.clicked += () =>
        {
            ShowHideDefinition(decelerationDefLabel);
        };
    }

    /// <summary>
    /// Two cars with per-car speed sliders and three direction modes; the angle slider is enabled
    /// only in any-direction mode. Two dropdowns pick which car is measured against which, and
    /// every mode's result goes to one label. These elements are looked up on
    /// uiDocument.rootVisualElement.
    /// </summary>
    void EnableSection4()
    {
        section4Controller = contentSections[3].GetComponent<Section4Controller>();
        VisualElement rootElement = uiDocument.rootVisualElement;
        SliderInt angleSlider = rootElement.Q<SliderInt>("angleSlider");
        Label alphaAngleLabel = rootElement.Q<Label>("alphaAngleValue");
        Label vValue = rootElement.Q<Label>("vValue");
        Button sameDirectionButton = rootElement.Q<Button>("sameDirectionButton");
        Button inverseDirectionButton = rootElement.Q<Button>("inverseDirectionButton");
        Button anyDirectionButton = rootElement.Q<Button>("anyDirectionButton");
        Button resetButton = rootElement.Q<Button>("resetButton");

        // Opens stopped in same-direction mode, which matches the angle slider being disabled at
        // the end of this method.
        section4Controller.StopCars();
        section4Controller.SetCarsSameDirection();
        sameDirectionButton.clicked += () =>
        {
            // SetValueWithoutNotify keeps the angle handler from running, so the controller is not
            // sent angle 1. The label shows the fixed angle of the mode instead.
            angleSlider.SetValueWithoutNotify(1);
            angleSlider.enabledSelf = false;
            alphaAngleLabel.text = PhysicsUtils.GetEnToBnNum("0");
            section4Controller.SetCarsSameDirection();
        };

        inverseDirectionButton.clicked += () =>
        {
            angleSlider.SetValueWithoutNotify(1);
            angleSlider.enabledSelf = false;
            alphaAngleLabel.text = PhysicsUtils.GetEnToBnNum("180");
            section4Controller.SetCarsInverseDirection();
        };

        anyDirectionButton.clicked += () =>
        {
            angleSlider.enabledSelf = true;
            // Enables the slider and sets it to 45. When the value was not already 45, this fires
            // the angle handler and sends 45 to the controller before SetCarsAnyDirection runs.
            angleSlider.value = 45;
            section4Controller.SetCarsAnyDirection();
        };

        bool isDecreasing = false;
        angleSlider.RegisterCallback<ChangeEvent<int>>(evt =>
            {
                // Compares with the previous value: 30 to 40 gives false, while 40 to 30 or an
                // unchanged value gives true.
                isDecreasing = evt.newValue <= evt.previousValue;
                section4Controller.UpdateAngleBetweenCars(evt.newValue, isDecreasing);
                alphaAngleLabel.text = PhysicsUtils.GetEnToBnNum(evt.newValue.ToString());
            });

        section4StartCarButton = rootElement.Q<Button>("startCarButton");
        section4StartCarButton.clicked += () =>
        {
            if(section4StartCarButton.text == "Start")
            {
                section4Controller.StartCars();
                section4StartCarButton.text = "Stop";
            }
            else
            {
                section4Controller.StopCars();
                section4StartCarButton.text = "Start";
            }
        };

        SliderInt car1SpeedSlider = rootElement.Q<SliderInt>("car1SpeedSlider");
        car1SpeedSlider.RegisterCallback<ChangeEvent<int>>(evt =>
            {
                section4Controller.UpdateSpeed(evt.newValue, 0);
            });

        SliderInt car2SpeedSlider = rootElement.Q<SliderInt>("car2SpeedSlider");
        car2SpeedSlider.RegisterCallback<ChangeEvent<int>>(evt =>
            {
                section4Controller.UpdateSpeed(evt.newValue, 1);
            });

        // Reset sets both speeds to 10 and the angle to 0 through their handlers, then stops the
        // cars and returns to same-direction mode.
        resetButton.clicked += () =>
        {
            car1SpeedSlider.value = 10;
            car2SpeedSlider.value = 10;
            angleSlider.value = 0;
            section4Controller.StopCars();
            section4Controller.SetCarsSameDirection();
        };

        section4Controller.UpdateSpeed(car1SpeedSlider.value, 0);
        section4Controller.UpdateSpeed(car2SpeedSlider.value, 1);

        // All four events write the same label, so it shows whichever value the controller
        // reported last.
        section4Controller.OnUpdateAlphaAngle += v =>
        {
            vValue.text = PhysicsUtils.GetEnToBnNum(v.ToString("0.00"));
        };

        section4Controller.OnUpdateSameDirectionV += v =>
        {
            vValue.text = PhysicsUtils.GetEnToBnNum(v.ToString("0.00"));
        };

        section4Controller.OnUpdateInverseDirectionV += v =>
        {
            vValue.text = PhysicsUtils.GetEnToBnNum(v.ToString("0.00"));
        };

        section4Controller.OnUpdateAnyDirectionV += v =>
        {
            vValue.text = PhysicsUtils.GetEnToBnNum(v.ToString("0.00"));
        };

        // The two dropdowns always name different cars. Choosing one sets the other to the
        // opposite car and sets isCar2RelativeToCar1. SetValueWithoutNotify keeps the mirrored
        // change from firing the other dropdown's callback and bouncing back.
        DropdownField relatedDropdown = rootElement.Q<DropdownField>("relatedCarDropdown");
        DropdownField relativeDropdown = rootElement.Q<DropdownField>("relativeCarDropdown");
        relatedDropdown.choices = new System.Collections.Generic.List<string> { "Car 1", "Car 2" };
        relativeDropdown.choices = new System.Collections.Generic.List<string> { "Car 1", "Car 2" };
        // Set before the callbacks are registered, so this first value leaves isCar2RelativeToCar1
        // unchanged.
        relatedDropdown.value = "Car 1";

        //----------------------------------------------
        relatedDropdown.RegisterValueChangedCallback(evt =>
        {
            // Car 1 here pairs with Car 2 in the other dropdown and sets the flag true. Car 2 does
            // the reverse, and any other value is ignored.
            string newValue = evt.newValue;
            if (newValue == "Car 1")
            {
                relativeDropdown.SetValueWithoutNotify("Car 2");
                section4Controller.isCar2RelativeToCar1 = true;
            }
            else if (newValue == "Car 2")
            {
                relativeDropdown.SetValueWithoutNotify("Car 1");
                section4Controller.isCar2RelativeToCar1 = false;
            }
        });

        //----------------------------------------------
        relativeDropdown.RegisterValueChangedCallback(evt =>
        {
            string newValue = evt.newValue;
            if (newValue == "Car 1")
            {
                relatedDropdown.SetValueWithoutNotify("Car 2");
                section4Controller.isCar2RelativeToCar1 = false;
            }
            else if (newValue == "Car 2")
            {
                relatedDropdown.SetValueWithoutNotify("Car 1");
                section4Controller.isCar2RelativeToCar1 = true;
            }
        });

        angleSlider.enabledSelf = false;

        Label sectionTitle = rootElement.Q<Label>("sectionTitle");
        Label relativeVelocityDefLabel = rootElement.Q<Label>("definitionLabel");
        relativeVelocityDefLabel.text = section4Controller.relativeVelocityDefinition;
        relativeVelocityDefLabel.style.visibility = Visibility.Hidden;

        sectionTitle.RegisterCallback<ClickEvent>(evt =>
        {
            ShowHideDefinition(relativeVelocityDefLabel);
        });
    }

    /// <summary>
    /// Two cars with integer speed sliders. Start/stop switches the car ambient sound on and off
    /// with the button, and the info label shows one of two texts depending on whether the speeds
    /// are equal.
    /// </summary>
    void EnableSection3()
    {
        section3Controller = contentSections[2].GetComponent<Section3Controller>();
        VisualElement rootElement = uiDocument.rootVisualElement;
        Label infoLabel = rootElement.Q<Label>("infoLabel");
        section3StartCarButton = rootElement.Q<Button>("startCarButton");

        // Reset before wiring, so the section opens stopped.
        section3Controller.ResetSimulation();
        section3StartCarButton.clicked += () =>
        {
            if(section3StartCarButton.text == "Start")
            {
                section3Controller.StartCars();
                section3StartCarButton.text = "Stop";
                infoLabel.style.visibility = Visibility.Visible;
                AudioManager.Instance.AmbientBGMSet(SoundType.Car, true);
            }
            else
            {
                section3Controller.StopCars();
                section3StartCarButton.text = "Start";
                infoLabel.style.visibility = Visibility.Hidden;
                AudioManager.Instance.AmbientBGMSet(SoundType.Car, false);
            }
        };

        SliderInt car1SpeedSlider = rootElement.Q<SliderInt>("car1SpeedSlider");
        SliderInt car2SpeedSlider = rootElement.Q<SliderInt>("car2SpeedSlider");
        // Each speed change updates that car's speed and info (index 0 or 1) and re-evaluates the
        // equal/unequal label.
        car1SpeedSlider.RegisterCallback<ChangeEvent<int>>(evt =>
            {
                section3Controller.UpdateSpeed(evt.newValue, 0);
                section3Controller.UpdateInfo(evt.newValue, 0);
                UpdateUniformNonuniformVelocityInfo(infoLabel, car1SpeedSlider, car2SpeedSlider);
            });

        car2SpeedSlider.RegisterCallback<ChangeEvent<int>>(evt =>
            {
                section3Controller.UpdateSpeed(evt.newValue, 1);
                section3Controller.UpdateInfo(evt.newValue, 1);
                UpdateUniformNonuniformVelocityInfo(infoLabel, car1SpeedSlider, car2SpeedSlider);
            });

        // Sends the layout's initial speeds once, because no change event has fired yet.
        section3Controller.UpdateSpeed(car1SpeedSlider.value, 0);
        section3Controller.UpdateSpeed(car2SpeedSlider.value, 1);
        section3Controller.UpdateInfo(car1SpeedSlider.value, 0);
        section3Controller.UpdateInfo(car2SpeedSlider.value, 1);

        Label uniformVelocityDefLabel = rootElement.Q<Label>("uniformVelocityDefinitionLabel");
        Label nonuniformVelocityDefLabel = rootElement.Q<Label>("nonuniformVelocityDefinitionLabel");
        uniformVelocityDefLabel.text = section3Controller.uniformVelocityDefinition;
        nonuniformVelocityDefLabel.text = section3Controller.nonuniformVelocityDefinition;
        uniformVelocityDefLabel.style.visibility = Visibility.Hidden;
        nonuniformVelocityDefLabel.style.visibility = Visibility.Hidden;

        Button showHideDefinitionButton1 = rootElement.Q<Button>("uniformVelocityButton");
        Button showHideDefinitionButton2 = rootElement.Q<Button>("nonuniformVelocityButton");
        showHideDefinitionButton1.clicked += () =>
        {
            ShowHideDefinition(uniformVelocityDefLabel);
        };
        showHideDefinitionButton2.clicked += () =>
        {
            ShowHideDefinition(nonuniformVelocityDefLabel);
        };

        Button resetButton = rootElement.Q<Button>("resetButton");
        // Speeds return to 10 through the slider handlers, which also refresh the info text.
        resetButton.clicked += () =>
        {
            section3Controller.ResetSimulation();
            car1SpeedSlider.value = 10;
            car2SpeedSlider.value = 10;
            section3StartCarButton.text = "Start";
            infoLabel.style.visibility = Visibility.Hidden;
            AudioManager.Instance.AmbientBGMSet(SoundType.Car, false);
        };
    }

    /// <summary>
    /// Equal integer speeds select the first text and any difference the second; 10 and 10 give the
    /// first, 10 and 12 the second.
    /// </summary>
    static void UpdateUniformNonuniformVelocityInfo(Label infoLabel, SliderInt car1SpeedSlider, SliderInt car2SpeedSlider)
    {
        
        if(car2SpeedSlider.value == car1SpeedSlider.value)
        {
            infoLabel.text = "সমবেগ";
        }
        else
        {
            infoLabel.text = "অসমবেগ";
        }
    }

    /// <summary>
    /// Writes the two section 1 readouts. It needs EnableSection1 to have run first, since that
    /// method fills both label fields.
    /// </summary>
    public void UpdateSection1Info(string distance, string displacement)
    {
        section1DistanceValue.text = distance;
        section1DisplacementValue.text = displacement;
    }

    /// <summary>
    /// Shows the info area, the subsection area and the right pane, fills both definition labels
    /// from the controller and leaves them visible, unlike other sections, where definitions start
    /// hidden. Reset clears the controller's line graph.
    /// </summary>
    public void EnableSection1()
    {
        section1Controller = contentSections[0].GetComponent<Section1Controller>();

        section1Info = uiDocument.rootVisualElement.Q("section1InfoArea");
        section1Info.style.visibility = Visibility.Visible;

        //distance and displacement values
        section1DistanceValue = uiDocument.rootVisualElement.Q("distanceValue") as Label;
        section1DisplacementValue = uiDocument.rootVisualElement.Q("displacementValue") as Label;

        Button resetButton = uiDocument.rootVisualElement.Q<Button>("resetButton");
        Button displacementBtn = uiDocument.rootVisualElement.Q<Button>("displacementButton");
        Button distanceBtn = uiDocument.rootVisualElement.Q<Button>("distanceButton");

        Label displacementDefLabel = uiDocument.rootVisualElement.Q<Label>("displacementDefLabel");
        Label distanceDefLabel = uiDocument.rootVisualElement.Q<Label>("distanceDefLabel");

        // Both panes are set to Flex here so they are displayed while section 1 is active.
        var subSectionArea = root.Q<VisualElement>("subSectionArea");
        var rightSectionParent = root.Q<VisualElement>("RightPane");
        subSectionArea.style.display = DisplayStyle.Flex;
        rightSectionParent.style.display = DisplayStyle.Flex;
        displacementDefLabel.style.visibility = Visibility.Visible;
        distanceDefLabel.style.visibility = Visibility.Visible;

        displacementDefLabel.text = section1Controller.displacementDefinition;
        distanceDefLabel.text = section1Controller.distanceDefinition;

        resetButton.clicked += () =>
        {
            section1Controller.lineManager.ResetGraph();
        };

        displacementBtn.clicked += () =>
        {
            ShowHideDefinition(displacementDefLabel);
        };

        distanceBtn.clicked += () =>
        {
            ShowHideDefinition(distanceDefLabel);
        };
    }
    /// <summary>
    /// Hides the info area that EnableSection1 looked up and made visible.
    /// </summary>
    public void DisableSection1()
    {
        section1Info.style.visibility = Visibility.Hidden;
    }
    /// <summary>
    /// Start/stop runs the car with the car ambient sound. Two buttons select velocity or speed,
    /// show their own definition and hide the other, and record the controller's resulting topic.
    /// </summary>
    void EnableSection2()
    {
        section2Controller = contentSections[1].GetComponent<Section2Controller>();
        section2StartCarButton = uiDocument.rootVisualElement.Q<Button>("startCarButton");
        
        section2StartCarButton.clicked += () =>
        {
            // Applies the saved topic before each start or stop, so the choice holds across
            // section reloads.
            section2Controller.currentTopic = section2CurrentTopic;
            if (section2StartCarButton.text == "Start")
            {
                section2Controller.StartCar();
                section2StartCarButton.text = "Stop";
                AudioManager.Instance.AmbientBGMSet(SoundType.Car, true);
            }
            else
            {
                section2Controller.StopCar();
                section2StartCarButton.text = "Start";
                AudioManager.Instance.AmbientBGMSet(SoundType.Car, false);
            }
        };

        Button resetButton = root.Q<Button>("resetButton");
        // Reset restores the button text and switches the car sound off. It leaves the saved topic
        // as it is.
        resetButton.clicked += () =>
        {
            section2StartCarButton.text = "Start";
            section2Controller.ResetSimulation();
            AudioManager.Instance.AmbientBGMSet(SoundType.Car, false);
        };

        Button button1 = root.Q<Button>("velocityButton");
        Button button2 = root.Q<Button>("speedButton");
        Label definitionLabel1 = root.Q<Label>("velocityDefinitionLabel");
        Label definitionLabel2 = root.Q<Label>("speedDefinitionLabel");

        definitionLabel1.text = section2Controller.velocityDefinition;
        definitionLabel2.text = section2Controller.speedDefinition;
        definitionLabel1.style.visibility = Visibility.Hidden;
        definitionLabel2.style.visibility = Visibility.Hidden;

        // SetVelocityOrSpeed(true) picks velocity and false picks speed. The topic the controller
        // reports afterwards is saved, so SetASection and the start button can restore it.
        button1.clicked += () =>
        {
            ShowHideDefinition(definitionLabel1);
            definitionLabel2.style.visibility = Visibility.Hidden;
            section2Controller.SetVelocityOrSpeed(true);
            section2CurrentTopic = section2Controller.currentTopic;
        };

        button2.clicked += () =>
        {
            ShowHideDefinition(definitionLabel2);
            definitionLabel1.style.visibility = Visibility.Hidden;
            section2Controller.SetVelocityOrSpeed(false);
            section2CurrentTopic = section2Controller.currentTopic;
        };
    }

    /// <summary>
    /// Lowers the font one point at a time while the button's world bound is taller than its
    /// resolved height, stopping at 8. A 14-point font can drop to 8 at most, which is six steps.
    /// </summary>
    void AdjustFontSize(Button button)
    {
        float width = button.resolvedStyle.width;
        float height = button.resolvedStyle.height;
        float fontSize = button.resolvedStyle.fontSize;
        while (button.worldBound.height > height && fontSize > 8)
        {
            fontSize--;
            button.style.fontSize = fontSize; 
        }
    }

    /// <summary>
    /// Handler for GeometryChangedEvent. The event's currentTarget must be a Button, or the cast
    /// throws InvalidCastException.
    /// </summary>
    void OnGeometryChanged(GeometryChangedEvent evt)
    {
        var button = (Button)evt.currentTarget;
        AdjustFontSize(button);
    }
}
