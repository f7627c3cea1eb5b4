/*
 * Drives the seven interactive sections of a vector chapter. When a section is chosen, either at
 * start-up or through the chapter manager's onSectionChanged event, the code clears leftover
 * vector objects, loads that section's content tree from a path under FILE_PATH, and wires the UI
 * Toolkit controls of that tree to the section's controller taken from contentSections. Sections 1
 * to 4 and 6 share the fields vectorDefinitionDimension, definitionButtons, activeDefinitionButton
 * and vectorDefinition, which each Enable method rebuilds or reuses. Sections 5 and 7 keep slider
 * state in locals captured by their event lambdas. InitAChapter runs before any section is set,
 * and content is replaced before controls are queried from root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.UIElements;

public class PhysHscPart1Ch2UIDocManager : ChapterUIDocManagerParent
{

    /// <summary>
    /// Prefix joined to each content name before loading, so ConfigSection5 asks
    /// ReplaceContentsAsync for "Ch2/PhysCh2BoatEquationContentsArea".
    /// </summary>
    static string FILE_PATH = "Ch2/";

    /// <summary>
    /// Chooses the start-up path in Start. True waits one frame and opens the section the chapter
    /// manager reports; false opens section index 0 at once through the UI Toolkit path.
    /// </summary>
    [SerializeField] bool useUGUI = true;

    /// <summary>
    /// Index into sectionNames of the section now shown, which lets SetASection ignore a repeated
    /// request for the same section. It starts at -1, so the first valid section always loads. A
    /// name missing from sectionNames also yields -1.
    /// </summary>
    int selectedButtonIndex = -1;


    /// <summary>
    /// Controller components for each section. The matching Enable method fetches section N's
    /// controller from contentSections index N-1 every time that section loads.
    /// </summary>
    PhysCh2VectorDefinitionsController section1Controller;

    PhysCh2VectorAlgebraController section2Controller;

    PhysCh2AdditionSubtractionController section3Controller;


    PhysCh2DotAndCrossProductController section4Controller;


    PhysCh2BoatEquationController section5Controller;

    PhysCh2TrippleProductController section6Controller;

    PhysCh2RainEquationController section7Controller;

    /// <summary>
    /// Position within definitionButtons of the last definition drawn by ShowVectorDefinition.
    /// Section 1's reset button restores that entry. Nothing resets it when the section changes.
    /// </summary>
    int selectedSubButtonIndex = 0;
    /// <summary>
    /// Dimension object passed to new definitions and to SetDimension. Every dimension change
    /// assigns a fresh instance instead of altering the current one. SetASection puts it back to
    /// 1D, and section 6 sets it to 3D.
    /// </summary>
    IDimension vectorDefinitionDimension = new PhysicsVector1D();

    /// <summary>
    /// Source of section-change events and of the start-up section index. When the Inspector leaves
    /// it empty, Awake falls back to a component on the same GameObject.
    /// </summary>
    [SerializeField] PhysSSCHSCChapterManager PhysSSCHSCChapterManager;



    /// <summary>
    /// Awake runs before OnEnable, so the fallback lookup finishes before OnEnable subscribes to
    /// the manager's event.
    /// </summary>
    void Awake()
    {
        if(PhysSSCHSCChapterManager == null)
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
    /// Handler for the manager's event. The index goes through the same bounds check as the
    /// start-up path.
    /// </summary>
    void OnSectionChanged(int sectionIndex)
    {
        SetASection_ByIndex(sectionIndex);
    }

    /// <summary>
    /// Start runs after Awake and OnEnable, so the manager reference and the event subscription
    /// already exist when the first section is shown.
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
    /// Opens section index 0 directly through ConfigSection1, bypassing SetASection. As a result
    /// selectedButtonIndex stays -1, no vectors are cleared, and a later request for index 0 loads
    /// the section again.
    /// </summary>
    void Start_UIToolkit()
    {
        InitAChapter();

        ConfigSection1(0);

        // The null-conditional call skips the page update when no _pdfDynamicSetup is present.
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    System.Collections.IEnumerator Start_UGUI()
    {
        yield return null; // beklesinki init olsun

        // Both start-up paths run InitAChapter before any section is set.
        InitAChapter();

        // The index passes through the bounds check in SetASection_ByIndex, so an out-of-range
        // start index leaves no section loaded.
        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex()); //default tavir PhysChapterManagerUIDoc tarafindan oluyor

        // Stops every coroutine started on this component, not just this one. This coroutine has
        // no further work after this point.
        StopAllCoroutines();
    }

    /// <summary>
    /// Turns an index from the chapter manager into a section name and hands it to SetASection.
    /// Indices outside sectionNames are ignored: with seven names, both 7 and -1 return without
    /// changing anything.
    /// </summary>
    void SetASection_ByIndex(int buttonIndex)
    {
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count)
            return;

        string buttonName = sectionNames[buttonIndex];
        SetASection(buttonName);
    }


    /// <summary>
    /// Removes the handler added in OnEnable, so a disabled component no longer reacts to section
    /// changes.
    /// </summary>
    void OnDisable()
    {
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }

    void FirstSectionSet()
    {
        InitAChapter();

        ConfigSection1(0);

        _pdfDynamicSetup?.UpdatePageInfo(0);
    }


    /// <summary>
    /// Switches to a named section. A name matching the current selection returns at once.
    /// Otherwise the method destroys active PhysicsVector objects, hides the CircleRotation object,
    /// resets the dimension to 1D and starts the matching ConfigSection method. For example, with
    /// selectedButtonIndex 2, a request for sectionNames[4] clears the scene and starts
    /// ConfigSection5(4). A name not in the list gives -1, which no case matches, so the scene is
    /// cleared and no section loads.
    /// </summary>
    protected override void SetASection(string buttonName)
    {
        int index = sectionNames.IndexOf(buttonName);

        if (selectedButtonIndex == index)
            return;


        selectedButtonIndex = index;


        ClearVectors();
        CircleRotation c;
        // The Include flag finds the object even while it is inactive, which it is after the first
        // hide.
        c = GameObject.FindFirstObjectByType<CircleRotation>(FindObjectsInactive.Include);
        c.gameObject.SetActive(false);


        vectorDefinitionDimension = new PhysicsVector1D();

        // The ConfigSection tasks are not awaited here. Each one runs until ReplaceContentsAsync
        // yields, so the audio and page updates below can run before the new section's controls
        // are wired.
        switch (index)
        {
            case 0:
                ConfigSection1(index);
                break;
            case 1:
                ConfigSection2(index);
                break;
            case 2:
                ConfigSection3(index);
                break;
            case 3:
                ConfigSection4(index);
                break;
            case 4:
                ConfigSection5(index);
                break;
            case 5:
                ConfigSection6(index);
                break;
            case 6:
                ConfigSection7(index);
                break;
        }

        // Switches the River ambient sound off on every section change that passes the guard
        // above.
        Script.Audio.AudioManager.Instance.AmbientBGMSet(SoundType.River, false);

        // Page info is keyed by the same index as the section.
        _pdfDynamicSetup?.UpdatePageInfo(index);

    }


    //Rain equation UI
    async Task ConfigSection7(int buttonIndex)
    {
        // EnableSection7UI queries its controls from root, so the new tree must be in place before
        // that call runs.
        await ReplaceContentsAsync(FILE_PATH + "PhysCh2RainEquationContentsArea");
        SetSectionContents(buttonIndex);
        EnableSection7UI();


    }

    /// <summary>
    /// Wires the rain section. Four integer sliders, two toggles and two buttons feed
    /// PhysCh2RainEquationController, and the labels show values read back from it. The flags and
    /// speeds declared below are locals captured by the event lambdas, so each load of the section
    /// gets its own copies, which live as long as the registered callbacks.
    /// </summary>
    void EnableSection7UI()
    {

        // Section 7 is the seventh entry of contentSections, at index 6.
        section7Controller = contentSections[6].GetComponent<PhysCh2RainEquationController>();



        Label definitionLabel = root.Q<Label>("definitionLabel");


        SliderInt angleSlider = root.Q<SliderInt>("angleSlider");
        SliderInt personSpeedSlider = root.Q<SliderInt>("personSpeedSlider");
        SliderInt rainSpeedSlider = root.Q<SliderInt>("rainSpeedSlider");
        SliderInt windSpeedSlider = root.Q<SliderInt>("windSpeedSlider");

        Toggle autoToggle = root.Q<Toggle>("automatic");
        Toggle directionToggle = root.Q<Toggle>("direction");



        Label thetaLabel = root.Q<Label>("alphaAngleValue");
        Label rainSpeedValue = root.Q<Label>("rainSpeedValue");
        Label windSpeedValue = root.Q<Label>("windSpeedValue");


        Button startCarButton = root.Q<Button>("startCarButton");
        Button resetButton = root.Q<Button>("resetButton");

        // The controller receives the person slider's starting value before any callback is
        // registered.
        section7Controller.SetPersonVelocity(personSpeedSlider.value);



        // veri saklayiciları 

        bool isSimulationRunning = false;
        // Sign of the person velocity. True sends the slider value as it is; false sends its
        // negative, so a speed of 4 becomes -4.
        bool isInSameDirection = true;
        // Last values seen by their slider callbacks. Each starts at 0 until its slider changes.
        float personSpeed = 0f;
        float windSpeed = 0f;
        float angle = 0f;


        // Local helper called by every slider and by the direction toggle. It asks the controller
        // for the umbrella angle and rain speed at the current manual angle and writes both to
        // labels with two decimals, so 12.5 appears as 12.50°. It then passes the angle back
        // through OnManualAngleChanged.
        void ComputeAndApplyFormula()
        {
            float angleLocal = angle;
            var (umbrallaAngle, rainSpeed) = section7Controller.ComputePremitive(angleLocal);


            rainSpeedValue.text = $"{rainSpeed:0.00} m/s";
            thetaLabel.text = $"{umbrallaAngle:0.00}°";
            section7Controller.OnManualAngleChanged(umbrallaAngle);

        }

        // eventleri kaydet
        rainSpeedSlider.RegisterCallback<ChangeEvent<int>>(evt =>
        {
            // The rain value is not stored among the locals above; the start button reads
            // rainSpeedSlider.value directly instead.
            float rainSpeed = evt.newValue;
            section7Controller.SetRainIntensity(rainSpeed);
            thetaLabel.text = $"{section7Controller.GetCalculatedUmbrellaAngle():0.00}°";

            // Rain audio follows the slider only while the simulation runs. Moving the slider to 0
            // silences the rain, and any positive value turns it on.
            if (isSimulationRunning)
                Script.Audio.AudioManager.Instance.AmbientBGMSet(SoundType.Rain, rainSpeed > 0);

            ComputeAndApplyFormula();
        });

        windSpeedSlider.RegisterCallback<ChangeEvent<int>>(evt =>
        {
            windSpeed = evt.newValue;
            // Unlike the rain slider, the wind callback also rewrites its own value label, for
            // example "10 m/s".
            section7Controller.SetWindIntensity(windSpeed);
            thetaLabel.text = $"{section7Controller.GetCalculatedUmbrellaAngle():0.00}°";
            windSpeedValue.text = $"{windSpeed} m/s";
            ComputeAndApplyFormula();
        });

        personSpeedSlider.RegisterCallback<ChangeEvent<int>>(evt =>
        {
            personSpeed = evt.newValue;
            // The stored speed gets the current direction sign before the controller sees it.
            section7Controller.SetPersonVelocity(isInSameDirection ? personSpeed : -personSpeed);
            thetaLabel.text = $"{section7Controller.GetCalculatedUmbrellaAngle():0.00}°";
            ComputeAndApplyFormula();
        });

        angleSlider.RegisterCallback<ChangeEvent<int>>(evt =>
        {
            // The angle slider feeds only the formula helper. It sends no value to the controller
            // here, because ComputeAndApplyFormula forwards the computed angle itself.
            angle = evt.newValue;
            ComputeAndApplyFormula();
        });

        autoToggle.RegisterValueChangedCallback(bVal =>
        {
            // Automatic mode disables the angle slider, and clearing the toggle enables it again.
            section7Controller.SetAutomaticMode(bVal.newValue);
            angleSlider.SetEnabled(!bVal.newValue);
        });

        directionToggle.RegisterValueChangedCallback(bVal =>
        {
            isInSameDirection = bVal.newValue;
            // Flipping the direction re-sends the stored speed with its new sign, so the
            // controller does not have to wait for the next person-slider change.
            section7Controller.SetPersonVelocity(isInSameDirection ? personSpeed : -personSpeed);
            thetaLabel.text = $"{section7Controller.GetCalculatedUmbrellaAngle():0.00}°";
            ComputeAndApplyFormula();
        });

        startCarButton.clicked += () =>
        {
            section7Controller.StartSimulation();
            isSimulationRunning = true;
            // Starting turns rain audio on only when the rain slider is above 0.
            Script.Audio.AudioManager.Instance.AmbientBGMSet(SoundType.Rain, rainSpeedSlider.value > 0);
        };

        resetButton.clicked += () =>
        {
            // Reset returns the rain and wind sliders to 0 and stops rain audio. The person and
            // angle sliders keep their values.
            section7Controller.ResetSimulation();

            rainSpeedSlider.value = 0;
            windSpeedSlider.value = 0;

            Script.Audio.AudioManager.Instance.AmbientBGMSet(SoundType.Rain, false);
            isSimulationRunning = false;
        };

        //  slider'lara degerleri turet
        rainSpeedSlider.value = 30;
        windSpeedSlider.value = 10;
        section7Controller.SetRainIntensity(rainSpeedSlider.value);
        section7Controller.SetWindIntensity(windSpeedSlider.value);

        rainSpeedValue.text = $"{rainSpeedSlider.value} m/s";
        windSpeedValue.text = $"{windSpeedSlider.value} m/s";

    }

    /// river
    async Task ConfigSection5(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysCh2BoatEquationContentsArea");

        SetSectionContents(buttonIndex);
        EnableSection5UI();
    }

    /// <summary>
    /// Wires the boat section. Five mode buttons choose a BoatMode, four sliders feed
    /// PhysCh2BoatEquationController, and UpdateMathFormula reads the resulting net velocity back
    /// into the angle and speed labels. Every mode button except Free resets the simulation and
    /// returns the sliders to angle 0, boat speed 1 and river speed 0.
    /// </summary>
    void EnableSection5UI()
    {
        // Section 5's controller sits at contentSections index 4.
        section5Controller = contentSections[4].GetComponent<PhysCh2BoatEquationController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");

        SliderInt angleSlider = root.Q<SliderInt>("angleSlider");
        SliderInt boatSpeedSlider = root.Q<SliderInt>("boatSpeedSlider");
        SliderInt riverSpeedSlider = root.Q<SliderInt>("riverSpeedSlider");
        SliderInt riverWidthSlider = root.Q<SliderInt>("riverWidthSlider");


        Label thetaLabel = root.Q<Label>("alphaAngleValue");
        Label angleLabel = root.Q<Label>("angleValue");
        Label relativeSpeedLabel = root.Q<Label>("vValue");
        Label boatSpeedLabel = root.Q<Label>("boatValue");
        Label riverSpeedLabel = root.Q<Label>("riverValue");
        Label tValue = root.Q<Label>("tValue");

        // Mode buttons are found by generic names: variableButton1 to variableButton5 map in order
        // to with-current, against-current, minimum distance, minimum time and free.
        Button currentMode = root.Q<Button>("variableButton1");
        Button againstCurrentMode = root.Q<Button>("variableButton2");
        Button minimumDistance = root.Q<Button>("variableButton3");
        Button minimumTime = root.Q<Button>("variableButton4");
        Button freeMode = root.Q<Button>("variableButton5");



        Button startCarButton = root.Q<Button>("startCarButton");
        Button resetButton = root.Q<Button>("resetButton");

        // The controller receives the time label and writes to it itself; this class never sets
        // tValue.
        section5Controller.SetTimeLabel(tValue);
        // modları ayarlayan buttonlar
        currentMode.clicked += () =>
        {
            section5Controller.SetCurrentMode(BoatMode.WithCurrent);

            // The with-current and against-current modes disable the angle slider and set it to 0.
            // The minimum-distance, minimum-time and free modes leave it enabled.
            angleSlider.SetEnabled(false);
            section5Controller.ResetSimulation();
            // These slider assignments come after the reset and can raise the change callbacks,
            // which push the values to the controller and refresh the labels.
            angleSlider.value = 0;
            boatSpeedSlider.value = 1;
            riverSpeedSlider.value = 0;
        };

        againstCurrentMode.clicked += () =>
        {
            section5Controller.SetCurrentMode(BoatMode.AgainstCurrent);

            angleSlider.SetEnabled(false);
            section5Controller.ResetSimulation();
            angleSlider.value = 0;
            boatSpeedSlider.value = 1;
            riverSpeedSlider.value = 0;
        };

        minimumDistance.clicked += () =>
        {
            section5Controller.SetCurrentMode(BoatMode.MinimumDistance);

            angleSlider.SetEnabled(true);
            section5Controller.ResetSimulation();
            angleSlider.value = 0;
            boatSpeedSlider.value = 1;
            riverSpeedSlider.value = 0;
        };

        minimumTime.clicked += () =>
        {
            section5Controller.SetCurrentMode(BoatMode.MinimumTime);

            angleSlider.SetEnabled(true);
            section5Controller.ResetSimulation();
            angleSlider.value = 0;
            boatSpeedSlider.value = 1;
            riverSpeedSlider.value = 0;
        };
        freeMode.clicked += () =>
        {
            section5Controller.SetCurrentMode(BoatMode.Free);

            angleSlider.SetEnabled(true);
            // Free mode resets the simulation but leaves every slider value as it is.
            section5Controller.ResetSimulation();
        };

        // slider eventleri kaydet
        angleSlider.RegisterCallback<ChangeEvent<int>>(evt =>
        {
            // Every slider except river width updates the controller and then recomputes the
            // displayed formula.
            section5Controller.SetBoatRotation(evt.newValue);
            angleLabel.text = $"{evt.newValue:F0}°";
            UpdateMathFormula();
        });

        boatSpeedSlider.RegisterCallback<ChangeEvent<int>>(evt =>
        {
            section5Controller.SetBoatSpeed(evt.newValue);
            boatSpeedLabel.text = $"{evt.newValue} m/s";
            UpdateMathFormula();
        });

        riverSpeedSlider.RegisterCallback<ChangeEvent<int>>(evt =>
        {
            section5Controller.SetCurrentSpeed(evt.newValue);
            riverSpeedLabel.text = $"{evt.newValue} m/s";
            UpdateMathFormula();
        });

        riverWidthSlider.RegisterCallback<ChangeEvent<int>>(evt =>
        {
            section5Controller.SetRiverWidth(evt.newValue);
            // matematiksel olmayan(equationsız)
        }
        );


        // reset ve baslat buttonlari

        startCarButton.clicked += () =>
        {
            // Start only tells the controller to begin moving; no labels are refreshed here.
            section5Controller.StartBoat();

        };

        resetButton.clicked += () =>
        {
            // Reset also writes the labels directly, because a slider assignment raises no change
            // event when the value is already the same.
            section5Controller.ResetSimulation();

            angleSlider.value = 0;
            boatSpeedSlider.value = 1;
            riverSpeedSlider.value = 0;
            boatSpeedLabel.text = $"{boatSpeedSlider.value} m/s";
            riverSpeedLabel.text = $"{riverSpeedSlider.value} m/s";
            angleLabel.text = $"{angleSlider.value:F0}°";
            UpdateMathFormula();
        };

        // slider degerlerini controllera aktar
        section5Controller.SetBoatRotation(angleSlider.value);
        section5Controller.SetBoatSpeed(boatSpeedSlider.value);
        section5Controller.SetCurrentSpeed(riverSpeedSlider.value);
        boatSpeedLabel.text = $"{boatSpeedSlider.value} m/s";
        riverSpeedLabel.text = $"{riverSpeedSlider.value} m/s";
        angleLabel.text = $"{angleSlider.value:F0}°";


        // UpdateMathFormula is a local function, so it can be called here and from the lambdas
        // above even though it is declared below.
        UpdateMathFormula();
        // Finds the direction of the controller's netVelocity with Atan2, in degrees between -180
        // and 180. A net velocity of (3, 4) gives atan2(4, 3) ≈ 0.927 rad, shown as 53.13°. The
        // speed label shows the controller's dumbMathResultantSpeed with two decimals.
        void UpdateMathFormula()
        {
            Vector2 netVelocity = section5Controller.netVelocity;

            float angleRad = Mathf.Atan2(netVelocity.y, netVelocity.x);
            float angleDeg = angleRad * Mathf.Rad2Deg;
            thetaLabel.text = $"{angleDeg:0.00}°";


            relativeSpeedLabel.text = $"{section5Controller.dumbMathResultantSpeed:0.00} m/s";
        }

    }
    ////Tripple product section
    async Task ConfigSection6(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysCh2TrippleProductContentsArea");

        SetSectionContents(buttonIndex);
        EnableSection6UI();
    }

    /// <summary>
    /// Wires the triple-product section in 3D. It creates one button per entry in the controller's
    /// vectorDefinitions, found by the names def1Button, def2Button and so on, plus a reset button.
    /// It ends by selecting the first definition, which creates the TrippleProductDefinition and
    /// fills the vector labels.
    /// </summary>
    void EnableSection6UI()
    {

        // Set before any definition is created, so the triple product is built in 3D.
        vectorDefinitionDimension = new PhysicsVector3D();

        section6Controller = contentSections[5].GetComponent<PhysCh2TrippleProductController>();

        // A new list on each load, so IndexOf in the Show methods matches only buttons of the
        // current section.
        definitionButtons = new List<Button>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Label aVectorValue = root.Q<Label>("aVectorValue");
        Label bVectorValue = root.Q<Label>("bVectorValue");
        Label cVectorValue = root.Q<Label>("cVectorValue");

        for (int i = 0; i < section6Controller.vectorDefinitions.Count; ++i)
        {
            // definitionButton and definition are declared inside the loop, so each click handler
            // captures its own button and text rather than the last ones.
            Button definitionButton = root.Q<Button>($"def{i + 1}Button");
            definitionButtons.Add(definitionButton);
            string definition = section6Controller.GetDefinition(i);
            definitionButton.clicked += () =>
            {
                OnTrippleProductButtonClicked(definitionButton, definitionLabel, definition);

            };
        }
        Button resetButton = root.Q<Button>("resetButton");
        resetButton.clicked += () =>
        {

            // Reset always goes back to the first definition in 3D and hides the definition text.
            activeDefinitionButton = definitionButtons[0];
            vectorDefinitionDimension = new PhysicsVector3D();

            string buttonName = activeDefinitionButton.name;
            UpdateDefinitionButtonsColor(buttonName);

            // The definition text is hidden after reset, and the next click on the same button
            // toggles it back to visible.
            definitionLabel.style.visibility = Visibility.Hidden;

            ShowTrippleProductDefinition(definitionButtons[0]);
        };



        // Selects the first definition as if its button had been clicked; def1Button is the same
        // element the loop placed at index 0.
        OnTrippleProductButtonClicked(root.Q<Button>("def1Button"), definitionLabel, section6Controller.GetDefinition(0));

    }

    /// <summary>
    /// Shared click logic: the definition text is always written, then the visibility is set.
    /// Clicking the active button again toggles the label between visible and hidden, clicking
    /// another button shows it, and the first click with no active button leaves the visibility
    /// untouched. Buttons are compared by name, so a same-named button from an earlier section
    /// counts as already active. A null button does nothing.
    /// </summary>
    void OnTrippleProductButtonClicked(Button button, Label label, string definition)
    {
        if (button != null)
        {

            label.text = definition;
            if (activeDefinitionButton != null)
            {
                if (activeDefinitionButton.name == button.name)
                {
                    // The comparison checks the inline style only: an inline Visible becomes
                    // Hidden, and any other value becomes Visible.
                    label.style.visibility = Visibility.Visible == label.style.visibility ? Visibility.Hidden : Visibility.Visible;
                }
                else
                {
                    label.style.visibility = Visibility.Visible;
                }

            }

            // The active button is updated after the comparison above, which needs the previous
            // one.
            activeDefinitionButton = button;

            string buttonName = activeDefinitionButton.name;
            UpdateDefinitionButtonsColor(buttonName);

            ShowTrippleProductDefinition(button);
        }
    }

    /// <summary>
    /// Only the first button creates a definition here. When vectorDefinition is already a
    /// TrippleProductDefinition, it is reused along with its vectors and event handlers. For every
    /// button the current dimension is applied at the end.
    /// </summary>
    void ShowTrippleProductDefinition(Button button)
    {
        Label resultLabel = root.Q<Label>("formulaResultLabel");
        Label aVectorValue = root.Q<Label>("aVectorValue");
        Label bVectorValue = root.Q<Label>("bVectorValue");
        Label cVectorValue = root.Q<Label>("cVectorValue");


        if (definitionButtons.IndexOf(button) == 0)
        {
            if (vectorDefinition == null || vectorDefinition is not TrippleProductDefinition)
            {

                var def = TrippleProductDefinition.Instance(vectorDefinitionDimension, section6Controller.physicsVectorPrefab);

                // Each event updates one label. Vector components show two decimals, so (1, 2.5,
                // 0) reads (1.00, 2.50, 0.00).
                def.OnTrippleProduct += r => resultLabel.text = $"A.(BxC) = {r:0.00}";
                def.OnVectorAUpdate += v => aVectorValue.text = $"({v.x:F2}, {v.y:F2}, {v.z:F2})";
                def.OnVectorBUpdate += v => bVectorValue.text = $"({v.x:F2}, {v.y:F2}, {v.z:F2})";
                def.OnVectorCUpdate += v => cVectorValue.text = $"({v.x:F2}, {v.y:F2}, {v.z:F2})";

                vectorDefinition = def;
                // The labels are filled once from the current heads, so they show values before
                // the first update event.
                aVectorValue.text = $"({def.headPositionA.x:F2}, {def.headPositionA.y:F2}, {def.headPositionA.z:F2})";
                bVectorValue.text = $"({def.headPositionB.x:F2}, {def.headPositionB.y:F2}, {def.headPositionB.z:F2})";
                cVectorValue.text = $"({def.headPositionC.x:F2}, {def.headPositionC.y:F2}, {def.headPositionC.z:F2})";
            }

        }

        vectorDefinition.SetDimension(vectorDefinitionDimension);
    }


    //dot and cross product

    async Task ConfigSection4(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysCh2DotAndCrossProductContentsArea");

        SetSectionContents(buttonIndex);
        EnableSection4UI();
    }
    /// <summary>
    /// Wires the dot and cross product section. Definition buttons choose dot (index 0) or cross
    /// (index 1), and the dimension toggle group changes vectorDefinitionDimension. Each child
    /// button of the group gets its own click handler.
    /// </summary>
    void EnableSection4UI()
    {
        section4Controller = contentSections[3].GetComponent<PhysCh2DotAndCrossProductController>();

        definitionButtons = new List<Button>();

        ToggleButtonGroup dimensionButtonGroup = root.Q<ToggleButtonGroup>("dimensionButtonGroup");
        Label definitionLabel = root.Q<Label>("definitionLabel");

        for (int i = 0; i < section4Controller.vectorDefinitions.Count; ++i)
        {
            Button definitionButton = root.Q<Button>($"def{i + 1}Button");
            definitionButtons.Add(definitionButton);
            string definition = section4Controller.GetDefinition(i);
            definitionButton.clicked += () =>
            {
                OnDotAndCrossProductButtonClicked(definitionButton, definitionLabel, definition);

            };
        }

        // The group may be absent from the loaded layout; in that case no dimension handlers are
        // added.
        if (dimensionButtonGroup is not null)
        {
            foreach (var child in dimensionButtonGroup.Children())
            {
                if (child is Button toggle)
                {
                    toggle.clicked += () =>
                    {
                        OnDotAndCrossProductDimensionChange(toggle);

                    };
                }
            }
            // SetValueWithoutNotify marks only the first option as selected without raising a
            // change event. The reset applies the same state together with the 1D dimension.
            dimensionButtonGroup.SetValueWithoutNotify(ToggleButtonGroupState.CreateFromOptions(new List<bool>() { true, false, false }));
        }

        Button resetButton = root.Q<Button>("resetButton");
        resetButton.clicked += () =>
        {

            // Reset reselects the first button but then shows whichever product the controller
            // reports as current: Dot shows definitionButtons[0] and Cross shows
            // definitionButtons[1].
            activeDefinitionButton = definitionButtons[0];
            vectorDefinitionDimension = new PhysicsVector1D();
            section4Controller.Enable2DGraph();

            dimensionButtonGroup.SetValueWithoutNotify(ToggleButtonGroupState.CreateFromOptions(new List<bool>() { true, false, false }));

            string buttonName = activeDefinitionButton.name;
            UpdateDefinitionButtonsColor(buttonName);

            definitionLabel.style.visibility = Visibility.Hidden;

            ShowDotAndCrossProductDefinition(section4Controller.DotCrossType == DotCrossType.Dot ? definitionButtons[0] : definitionButtons[1]);


        };



        OnDotAndCrossProductButtonClicked(root.Q<Button>("def1Button"), definitionLabel, section4Controller.GetDefinition(0));
    }

    /// <summary>
    /// Maps a dimension button by its name. button3D selects 3D and the 3D graph, button2D selects
    /// 2D, and any other name selects 1D; 1D and 2D both use the 2D graph. The active definition is
    /// then shown again.
    /// </summary>
    void OnDotAndCrossProductDimensionChange(Button button)
    {

        if (button.name == "button3D")
        {
            vectorDefinitionDimension = new PhysicsVector3D();
            section4Controller.Enable3DGraph();
        }
        else if (button.name == "button2D")
        {
            vectorDefinitionDimension = new PhysicsVector2D();
            section4Controller.Enable2DGraph();
        }
        else
        {
            vectorDefinitionDimension = new PhysicsVector1D();
            section4Controller.Enable2DGraph();
        }

        ShowDotAndCrossProductDefinition(activeDefinitionButton);

    }
    void OnDotAndCrossProductButtonClicked(Button button, Label label, string definition)
    {
        if (button != null)
        {
            label.text = definition;
            if (activeDefinitionButton != null)
            {
                if (activeDefinitionButton.name == button.name)
                {
                    label.style.visibility = Visibility.Visible == label.style.visibility ? Visibility.Hidden : Visibility.Visible;
                }
                else
                {
                    label.style.visibility = Visibility.Visible;
                }

            }

            activeDefinitionButton = button;

            string buttonName = activeDefinitionButton.name;
            UpdateDefinitionButtonsColor(buttonName);

            ShowDotAndCrossProductDefinition(button);
        }
    }
    /// <summary>
    /// Hides both formula elements, then the chosen case decides what appears. Dot (index 0) shows
    /// them, uses the 2D graph and always sets a 2D dimension. Cross (index 1) selects the third
    /// dimension option and the 3D graph and always sets 3D. The dimension chosen in the group
    /// therefore does not change the vectors here. A button not in definitionButtons leaves both
    /// formula elements hidden.
    /// </summary>
    void ShowDotAndCrossProductDefinition(Button button)
    {
        VisualElement formulaLabel = root.Q<VisualElement>("formulaLabel");
        formulaLabel.style.visibility = Visibility.Hidden;
        VisualElement formulaResultLabel = root.Q<VisualElement>("formulaResultLabel");
        formulaResultLabel.style.visibility = Visibility.Hidden;
        // Same element name as formulaResultLabel above, queried as a Label so its text can be
        // set.
        Label resultLabel = root.Q<Label>("formulaResultLabel");
        Label angleLabel = root.Q<Label>("angleLabel");

        switch (definitionButtons.IndexOf(button))
        {
            case 0:
                formulaLabel.style.visibility = Visibility.Visible;
                formulaResultLabel.style.visibility = Visibility.Visible;
                section4Controller.Enable2DGraph();
                if (vectorDefinition == null || vectorDefinition is not DotProductDefinition)
                {
                    var def = DotProductDefinition.Instance(new PhysicsVector2D(), section4Controller.physicsVectorPrefab, section4Controller.angleImage);

                    def.OnDotProduct += r => resultLabel.text = $"A.B = {r:F2}";
                    def.OnAngleChange += a => angleLabel.text = $"α = {a:F2}";

                    vectorDefinition = def;
                    // The first values are computed directly. Vector3.Angle returns degrees
                    // between 0 and 180, so heads (1,0,0) and (0,1,0) show α = 90.00 and A.B = 0.
                    angleLabel.text = $"α = {Vector3.Angle(def.headPosition1, def.headPosition2):F2}";
                    resultLabel.text = $"A.B = {Vector3.Dot(def.headPosition1, def.headPosition2)}";
                }

                vectorDefinition.SetDimension(new PhysicsVector2D());
                section4Controller.SetCurrentDotCrossType(DotCrossType.Dot);
                break;
            case 1:
                ToggleButtonGroup dimensionButtonGroup = root.Q<ToggleButtonGroup>("dimensionButtonGroup");
                // Assigning value, unlike SetValueWithoutNotify, raises the group's change event.
                // The click handlers on its buttons do not run from this.
                dimensionButtonGroup.value = ToggleButtonGroupState.CreateFromOptions(new List<bool>() { false, false, true });
                section4Controller.Enable3DGraph();
                if (vectorDefinition == null || vectorDefinition is not CrossProductDefinition)
                {
                    // Only the type is checked, so an existing cross definition keeps its vectors.
                    vectorDefinition = CrossProductDefinition.Instance(new PhysicsVector3D(), section4Controller.physicsVectorPrefab);
                }
                vectorDefinition.SetDimension(new PhysicsVector3D());
                section4Controller.SetCurrentDotCrossType(DotCrossType.Cross);
                break;
        }
    }


    async Task ConfigSection3(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysCh2AdditionSubtractionContentsArea");

        SetSectionContents(buttonIndex);
        EnableSection3UI();
    }
    /// <summary>
    /// Wires the vector addition and subtraction section in the same pattern as sections 2 and 4.
    /// Buttons come from the controller's definition count, dimension buttons get their own
    /// handlers, a reset is added, and def1Button is selected first.
    /// </summary>
    void EnableSection3UI()
    {
        section3Controller = contentSections[2].GetComponent<PhysCh2AdditionSubtractionController>();

        definitionButtons = new List<Button>();

        ToggleButtonGroup dimensionButtonGroup = root.Q<ToggleButtonGroup>("dimensionButtonGroup");
        Label definitionLabel = root.Q<Label>("definitionLabel");

        for (int i = 0; i < section3Controller.vectorDefinitions.Count; ++i)
        {
            Button definitionButton = root.Q<Button>($"def{i + 1}Button");
            definitionButtons.Add(definitionButton);
            string definition = section3Controller.GetDefinition(i);
            definitionButton.clicked += () =>
            {
                OnAdditionSubtractionButtonClicked(definitionButton, definitionLabel, definition);

            };
        }

        if (dimensionButtonGroup is not null)
        {
            foreach (var child in dimensionButtonGroup.Children())
            {
                if (child is Button toggle)
                {
                    toggle.clicked += () =>
                    {
                        OnAdditionSubtractionDimensionChange(toggle);

                    };
                }
            }
            dimensionButtonGroup.SetValueWithoutNotify(ToggleButtonGroupState.CreateFromOptions(new List<bool>() { true, false, false }));
        }

        Button resetButton = root.Q<Button>("resetButton");
        resetButton.clicked += () =>
        {
            // Reset passes a definition button to the dimension handler. Its name matches neither
            // button3D nor button2D, so the 1D branch runs and the first definition is redrawn in
            // 1D.
            section3Controller.Reset();
            activeDefinitionButton = definitionButtons[0];
            vectorDefinitionDimension = new PhysicsVector1D();

            OnAdditionSubtractionDimensionChange(activeDefinitionButton);

            dimensionButtonGroup.SetValueWithoutNotify(ToggleButtonGroupState.CreateFromOptions(new List<bool>() { true, false, false }));

            string buttonName = activeDefinitionButton.name;
            UpdateDefinitionButtonsColor(buttonName);

            definitionLabel.style.visibility = Visibility.Hidden;
        };



        OnAdditionSubtractionButtonClicked(root.Q<Button>("def1Button"), definitionLabel, section3Controller.GetDefinition(0));
    }

    /// <summary>
    /// Uses the same name mapping as the dot and cross handler, but here the chosen dimension does
    /// reach the vectors through ShowAdditionSubtractionDefinition.
    /// </summary>
    void OnAdditionSubtractionDimensionChange(Button button)
    {

        if (button.name == "button3D")
        {
            vectorDefinitionDimension = new PhysicsVector3D();
            section3Controller.Enable3DGraph();
        }
        else if (button.name == "button2D")
        {
            vectorDefinitionDimension = new PhysicsVector2D();
            section3Controller.Enable2DGraph();
        }
        else
        {
            vectorDefinitionDimension = new PhysicsVector1D();
            section3Controller.Enable2DGraph();
        }

        ShowAdditionSubtractionDefinition(activeDefinitionButton);

    }
    void OnAdditionSubtractionButtonClicked(Button button, Label label, string definition)
    {
        if (button != null)
        {
            label.text = definition;
            if (activeDefinitionButton != null)
            {
                if (activeDefinitionButton.name == button.name)
                {
                    label.style.visibility = Visibility.Visible == label.style.visibility ? Visibility.Hidden : Visibility.Visible;
                }
                else
                {
                    label.style.visibility = Visibility.Visible;
                }

            }

            activeDefinitionButton = button;

            string buttonName = activeDefinitionButton.name;
            UpdateDefinitionButtonsColor(buttonName);

            ShowAdditionSubtractionDefinition(button);
        }
    }

    /// <summary>
    /// Index 0 uses an addition definition and index 1 a subtraction definition, each given the
    /// controller's vector prefab and line renderer. An existing definition of the right type is
    /// kept, and SetDimension then applies the current dimension, so a switch from 2D to 3D changes
    /// the same instance.
    /// </summary>
    void ShowAdditionSubtractionDefinition(Button button)
    {
        switch (definitionButtons.IndexOf(button))
        {
            case 0:
                if (vectorDefinition == null || vectorDefinition is not VectorAdditionDefinition)
                {
                    vectorDefinition = VectorAdditionDefinition.Instance(vectorDefinitionDimension, section3Controller.physicsVectorPrefab, section3Controller.lineRenderer);
                }
                break;
            case 1:
                if (vectorDefinition == null || vectorDefinition is not VectorSubtractionDefinition)
                {
                    vectorDefinition = VectorSubtractionDefinition.Instance(vectorDefinitionDimension, section3Controller.physicsVectorPrefab, section3Controller.lineRenderer);
                }
                break;
        }

        vectorDefinition.SetDimension(vectorDefinitionDimension);

    }

    async Task ConfigSection2(int buttonIndex)
    {

        await ReplaceContentsAsync(FILE_PATH + "PhysCh2VectorAlgebraContentsArea");

        SetSectionContents(buttonIndex);
        EnableSection2UI();
    }

    /// <summary>
    /// Destroys the GameObject of every active PhysicsVector in the scene. This overload does not
    /// find inactive objects, and FindObjectsSortMode.None skips sorting. Unity removes destroyed
    /// objects at the end of the frame, not immediately.
    /// </summary>
    public void ClearVectors()
    {
        var existingVectors = UnityEngine.Object.FindObjectsByType<PhysicsVector>(FindObjectsSortMode.None);
        foreach (var vec in existingVectors)
        {
            UnityEngine.Object.Destroy(vec.gameObject);
        }
    }

    /// <summary>
    /// Wires the vector algebra section with the same button, dimension-group and reset layout as
    /// section 3, using PhysCh2VectorAlgebraController from contentSections index 1.
    /// </summary>
    void EnableSection2UI()
    {

        section2Controller = contentSections[1].GetComponent<PhysCh2VectorAlgebraController>();

        definitionButtons = new List<Button>();

        ToggleButtonGroup dimensionButtonGroup = root.Q<ToggleButtonGroup>("dimensionButtonGroup");
        Label definitionLabel = root.Q<Label>("definitionLabel");

        for (int i = 0; i < section2Controller.vectorDefinitions.Count; ++i)
        {
            Button definitionButton = root.Q<Button>($"def{i + 1}Button");
            definitionButtons.Add(definitionButton);
            string definition = section2Controller.GetDefinition(i);
            definitionButton.clicked += () =>
            {
                OnVectorAlgebraButtonClicked(definitionButton, definitionLabel, definition);

            };
        }

        if (dimensionButtonGroup is not null)
        {
            foreach (var child in dimensionButtonGroup.Children())
            {
                if (child is Button toggle)
                {
                    toggle.clicked += () =>
                    {
                        OnVectorAlgebraDimensionChange(toggle);

                    };
                }
            }
            dimensionButtonGroup.SetValueWithoutNotify(ToggleButtonGroupState.CreateFromOptions(new List<bool>() { true, false, false }));
        }

        Button resetButton = root.Q<Button>("resetButton");
        resetButton.clicked += () =>
        {
            section2Controller.Reset();
            activeDefinitionButton = definitionButtons[0];
            vectorDefinitionDimension = new PhysicsVector1D();

            // As in section 3, passing definitionButtons[0] falls into the 1D branch and redraws
            // the first definition.
            OnVectorAlgebraDimensionChange(activeDefinitionButton);

            dimensionButtonGroup.SetValueWithoutNotify(ToggleButtonGroupState.CreateFromOptions(new List<bool>() { true, false, false }));

            string buttonName = activeDefinitionButton.name;
            UpdateDefinitionButtonsColor(buttonName);

            definitionLabel.style.visibility = Visibility.Hidden;
        };



        OnVectorAlgebraButtonClicked(root.Q<Button>("def1Button"), definitionLabel, section2Controller.GetDefinition(0));
    }

    void OnVectorAlgebraButtonClicked(Button button, Label label, string definition)
    {
        if (button != null)
        {
            label.text = definition;
            if (activeDefinitionButton != null)
            {
                if (activeDefinitionButton.name == button.name)
                {
                    label.style.visibility = Visibility.Visible == label.style.visibility ? Visibility.Hidden : Visibility.Visible;
                }
                else
                {
                    label.style.visibility = Visibility.Visible;
                }

            }

            activeDefinitionButton = button;

            string buttonName = activeDefinitionButton.name;
            UpdateDefinitionButtonsColor(buttonName);

            ShowVectorAlgebraDefinition(button);
        }
    }

    void OnVectorAlgebraDimensionChange(Button button)
    {

        if (button.name == "button3D")
        {
            vectorDefinitionDimension = new PhysicsVector3D();
            section2Controller.Enable3DGraph();
        }
        else if (button.name == "button2D")
        {
            vectorDefinitionDimension = new PhysicsVector2D();
            section2Controller.Enable2DGraph();
        }
        else
        {
            vectorDefinitionDimension = new PhysicsVector1D();
            section2Controller.Enable2DGraph();
        }

        ShowVectorAlgebraDefinition(activeDefinitionButton);

    }
    /// <summary>
    /// Chooses VectorAlgebraAddition for index 0 and VectorAlgebraSubtraction for index 1. A new
    /// one is created with the current dimension only when the stored definition is missing or of
    /// the other type.
    /// </summary>
    void ShowVectorAlgebraDefinition(Button button)
    {
        switch (definitionButtons.IndexOf(button))
        {
            case 0:
                if (vectorDefinition == null || vectorDefinition is not VectorAlgebraAddition)
                {
                    vectorDefinition = VectorAlgebraAddition.Instance(vectorDefinitionDimension, section2Controller.physicsVectorPrefab);
                }
                break;
            case 1:
                if (vectorDefinition == null || vectorDefinition is not VectorAlgebraSubtraction)
                {
                    vectorDefinition = VectorAlgebraSubtraction.Instance(vectorDefinitionDimension, section2Controller.physicsVectorPrefab);
                }
                break;
        }

        vectorDefinition.SetDimension(vectorDefinitionDimension);

    }

    //First chapter
    //Define the definitionButtons

    List<Button> definitionButtons;

    /// <summary>
    /// Definition button last selected in any section. It survives section changes and drives both
    /// the toggle rule in the click handlers and the redraw after a dimension change.
    /// </summary>
    Button activeDefinitionButton;

    /// <summary>
    /// Definition object currently drawn. The Show methods replace it only when its type differs
    /// from the one needed, so repeated clicks and dimension changes reuse it. Section changes do
    /// not clear the field.
    /// </summary>
    VectorDefinition vectorDefinition;

    async Task ConfigSection1(int buttonIndex)
    {

        await ReplaceContentsAsync(FILE_PATH + "PhysCh2ContentsAreaRoot");
        SetSectionContents(buttonIndex);
        EnableSection1UI();
    }
    /// <summary>
    /// Wires the vector definitions section: one button per entry in the controller's
    /// vectorDefinitions, a dimension group and a reset. No definition is selected during setup, so
    /// ShowVectorDefinition draws nothing until a button of this section is clicked or reset runs.
    /// </summary>
    void EnableSection1UI()
    {
        section1Controller = contentSections[0].GetComponent<PhysCh2VectorDefinitionsController>();

        definitionButtons = new List<Button>();

        ToggleButtonGroup dimensionButtonGroup = root.Q<ToggleButtonGroup>("dimensionButtonGroup");
        Label definitionLabel = root.Q<Label>("definitionLabel");

        for (int i = 0; i < section1Controller.vectorDefinitions.Count; ++i)
        {
            Button definitionButton = root.Q<Button>($"def{i + 1}Button");
            definitionButtons.Add(definitionButton);
            string definition = section1Controller.GetDefinition(i);
            definitionButton.clicked += () =>
            {
                OnDefinitionButtonClicked(definitionButton, definitionLabel, definition);

            };
        }

        if (dimensionButtonGroup is not null)
        {
            foreach (var child in dimensionButtonGroup.Children())
            {
                if (child is Button toggle)
                {
                    toggle.clicked += () =>
                    {
                        OnDimensionChange(toggle);

                    };
                }
            }
            dimensionButtonGroup.SetValueWithoutNotify(ToggleButtonGroupState.CreateFromOptions(new List<bool>() { true, false, false }));
        }

        Button resetButton = root.Q<Button>("resetButton");
        resetButton.clicked += () =>
        {
            section1Controller.Reset();
            // selectedSubButtonIndex indexes the new list, so it must be smaller than the number
            // of definition buttons. It may still hold a value from an earlier load of this
            // section.
            activeDefinitionButton = definitionButtons[selectedSubButtonIndex];
            vectorDefinitionDimension = new PhysicsVector1D();

            // The definition button's name matches no dimension button, so this takes the 1D
            // branch and redraws the stored definition in 1D.
            OnDimensionChange(activeDefinitionButton);

            dimensionButtonGroup.SetValueWithoutNotify(ToggleButtonGroupState.CreateFromOptions(new List<bool>() { true, false, false }));

            string buttonName = activeDefinitionButton.name;
            UpdateDefinitionButtonsColor(buttonName);

            definitionLabel.style.visibility = Visibility.Hidden;
        };

    }

    /// <summary>
    /// Uses the same mapping as the other sections; the 1D and 2D cases share Enable2DGraph.
    /// </summary>
    void OnDimensionChange(Button button)
    {

        if (button.name == "button3D")
        {
            vectorDefinitionDimension = new PhysicsVector3D();
            section1Controller.Enable3DGraph();
        }
        else if (button.name == "button2D")
        {
            vectorDefinitionDimension = new PhysicsVector2D();
            section1Controller.Enable2DGraph();
        }
        else
        {
            vectorDefinitionDimension = new PhysicsVector1D();
            section1Controller.Enable2DGraph();
        }

        ShowVectorDefinition(activeDefinitionButton);

    }

    /// <summary>
    /// Follows the same visibility and selection rules as the other click handlers, ending in
    /// ShowVectorDefinition.
    /// </summary>
    void OnDefinitionButtonClicked(Button button, Label label, string definition)
    {
        if (button != null)
        {
            label.text = definition;
            if (activeDefinitionButton != null)
            {
                if (activeDefinitionButton.name == button.name)
                {
                    label.style.visibility = Visibility.Visible == label.style.visibility ? Visibility.Hidden : Visibility.Visible;
                }
                else
                {
                    label.style.visibility = Visibility.Visible;
                }

            }

            activeDefinitionButton = button;

            string buttonName = activeDefinitionButton.name;
            UpdateDefinitionButtonsColor(buttonName);

            ShowVectorDefinition(button);
        }
    }

    /// <summary>
    /// Hides the CircleRotation object first, so only case 15 ends with it visible. The button's
    /// position in definitionButtons selects one of sixteen definition types, indices 0 to 15. A
    /// button from another list gives -1 and returns after the hide. As elsewhere, the stored
    /// definition is replaced only when its type differs, and the current dimension is applied at
    /// the end.
    /// </summary>
    void ShowVectorDefinition(Button button)
    {
        CircleRotation c;
        c = GameObject.FindFirstObjectByType<CircleRotation>(FindObjectsInactive.Include);
        c.gameObject.SetActive(false);

        int index = definitionButtons.IndexOf(button);
        if (index < 0)
            return;
        // Stored so that reset restores this definition.
        selectedSubButtonIndex = index;
        switch (index)
        {
            case 0:
                if (vectorDefinition == null || vectorDefinition is not FreeVectorDefinition)
                {
                    vectorDefinition = FreeVectorDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 1:
                if (vectorDefinition == null || vectorDefinition is not LocalizedVectorDefinition)
                {
                    vectorDefinition = LocalizedVectorDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 2:
                if (vectorDefinition == null || vectorDefinition is not LikeVectorsDefinition)
                {
                    vectorDefinition = LikeVectorsDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 3:
                if (vectorDefinition == null || vectorDefinition is not UnlikeVectorsDefinition)
                {
                    vectorDefinition = UnlikeVectorsDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 4:
                if (vectorDefinition == null || vectorDefinition is not EqualVectorsDefinition)
                {
                    vectorDefinition = EqualVectorsDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 5:
                if (vectorDefinition == null || vectorDefinition is not NegativeVectorDefinition)
                {
                    vectorDefinition = NegativeVectorDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 6:
                if (vectorDefinition == null || vectorDefinition is not CollinearVectorsDefinition)
                {
                    vectorDefinition = CollinearVectorsDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 7:
                if (vectorDefinition == null || vectorDefinition is not CoplanerVectorsDefinition)
                {
                    vectorDefinition = CoplanerVectorsDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 8:
                if (vectorDefinition == null || vectorDefinition is not ProperVectorsDefinition)
                {
                    vectorDefinition = ProperVectorsDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 9:
                if (vectorDefinition == null || vectorDefinition is not NullVectorsDefinition)
                {
                    vectorDefinition = NullVectorsDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 10:
                if (vectorDefinition == null || vectorDefinition is not UnitVectorDefinition)
                {
                    vectorDefinition = UnitVectorDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 11:
                if (vectorDefinition == null || vectorDefinition is not PositionVectorDefinition)
                {
                    vectorDefinition = PositionVectorDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 12:
                if (vectorDefinition == null || vectorDefinition is not DisplacementVectorDefinition)
                {
                    vectorDefinition = DisplacementVectorDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 13:
                if (vectorDefinition == null || vectorDefinition is not ReciprocalVectorDefinition)
                {
                    vectorDefinition = ReciprocalVectorDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 14:
                if (vectorDefinition == null || vectorDefinition is not PolarVectorDefinition)
                {
                    vectorDefinition = PolarVectorDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
            case 15:
                CircleRotation s;
                s = GameObject.FindFirstObjectByType<CircleRotation>(FindObjectsInactive.Include);
                // Index 15 reactivates the object hidden at the top of this method before the
                // axial vector is drawn.
                s.gameObject.SetActive(true);
                if (vectorDefinition == null || vectorDefinition is not AxialVectorDefinition)
                {
                    vectorDefinition = AxialVectorDefinition.Instance(vectorDefinitionDimension, section1Controller.physicsVectorPrefab);
                }
                break;
        }
        vectorDefinition.SetDimension(vectorDefinitionDimension);

    }

    void UpdateDefinitionButtonsColor(string name)
    {
    }

}
