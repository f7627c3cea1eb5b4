/*
 * Runs the seven sections of one physics chapter. The chapter manager's section-change event and
 * the start-up path both pass a section index to SetASection, which maps it to one of seven
 * ConfigSection methods. Each of those calls SetMainCameraToPerspective, awaits
 * ReplaceContentsAsync with a layout path, calls SetSectionContents with the index, and then calls
 * its Enable method. The Enable method takes a controller component from contentSections, finds
 * named UI Toolkit elements under root, and links buttons, fields and sliders to that controller's
 * methods and events. The first section switches between three layouts, and each layout's wiring
 * can reload one of the other two.
 */
using System.Collections;
using System.Threading.Tasks;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Video; 
using Slider = UnityEngine.UIElements.Slider;
using Toggle = UnityEngine.UIElements.Toggle;

public class PhysHscPart1Ch6UIDocManager : ChapterUIDocManagerParent
{
    #region Variables

    /// <summary>
    /// Prefix for section layout paths, e.g. "Ch6/" + "PhysPart1Ch6EscapeVelocity". Section 1 uses
    /// its own "Ch3/" paths and does not use this prefix.
    /// </summary>
    private static string FILE_PATH = "Ch6/";

    /// <summary>
    /// Set by EnableSection1UI from contentSections[0]. All three falling-bodies layouts share it,
    /// so its sub-controllers stay the same while the layouts are swapped.
    /// </summary>
    private Section8Controller fallingBodiesSectionController;

    private GravitationSectionController gravitationSectionController;

    private KeplarsLawSectionController keplarsLawSectionController;

    private GravitationalAccelerationSectionController gravitationalAccelerationSectionController;

    private CentreOfGravityController centreOfGravityController;

    private GravitationalFieldSectionController gravitationalFieldSectionController;

    private EscapeVelocitySectionController escapeVelocitySectionController;

    /// <summary>
    /// Chooses the start-up path in Start: the UGUI coroutine when true, the direct UI Toolkit
    /// setup when false.
    /// </summary>
    [SerializeField] private bool useUGUI = true;

    /// <summary>
    /// Supplies both the section-change event and the section index used at start-up. If it is left
    /// empty in the inspector, Awake fills it.
    /// </summary>
    [SerializeField] private PhysSSCHSCChapterManager PhysSSCHSCChapterManager;
    #endregion

    /// <summary>
    /// A reference assigned in the inspector is kept; otherwise the manager is looked up on the
    /// same GameObject. This happens in Awake so the field is set before OnEnable subscribes to its
    /// event.
    /// </summary>
    private void Awake()
    {
        if (PhysSSCHSCChapterManager == null) PhysSSCHSCChapterManager = GetComponent<PhysSSCHSCChapterManager>();
    }

    /// <summary>
    /// Depends on Awake having resolved PhysSSCHSCChapterManager; if neither the inspector nor
    /// GetComponent supplied one, this line fails.
    /// </summary>
    private void OnEnable()
    {
        // The subscription is made on every enable and removed again in OnDisable.
        PhysSSCHSCChapterManager.onSectionChanged += OnSectionChanged;
    }

    /// <summary>
    /// Passes the index on without checking it; SetASection_ByIndex ignores values that are out of
    /// range.
    /// </summary>
    void OnSectionChanged(int sectionIndex) { SetASection_ByIndex(sectionIndex); }

    /// <summary>
    /// Runs once, after Awake and OnEnable. Both paths call InitAChapter before any section is
    /// configured.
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
    /// Always opens section index 0, without asking the chapter manager for a starting index.
    /// </summary>
    private void Start_UIToolkit()
    {
        InitAChapter();

        ConfigSection1(0);

        // ConfigSection1 is not awaited, so this page update can run before the section's layout
        // has finished loading. The ?. skips the call when _pdfDynamicSetup is null.
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    /// <summary>
    /// The UGUI start-up path. It differs from the UI Toolkit path in waiting one frame and in
    /// taking the starting section from the chapter manager.
    /// </summary>
    IEnumerator Start_UGUI()
    {
        // Waits one frame before InitAChapter, so that other components' Start methods in that
        // frame run first.
        yield return null;

        InitAChapter();
        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());

        // Stops every coroutine this component has started, including this one; the yield break
        // that follows ends it in any case.
        StopAllCoroutines();
        yield break;
    }
    
    /// <summary>
    /// Turns an index into a section name so that the name-based SetASection override can be
    /// reused. SetASection then finds the index again with IndexOf.
    /// </summary>
    private void SetASection_ByIndex(int buttonIndex)
    {
        // Guards the list lookup. For example, with seven names, -1 or 7 returns with nothing
        // changed.
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count) return;

        SetASection(sectionNames[buttonIndex]);
    }
    #region Click-Methods

    private void OnDisable()
    {
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }

    /// <summary>
    /// Overrides the parent's name-based entry point. Index i runs ConfigSection(i+1): 0 runs
    /// ConfigSection1 and 6 runs ConfigSection7.
    /// </summary>
    protected override void SetASection(string buttonName)
    {
        // IndexOf returns -1 for an unknown name. That falls to the default case, so no section is
        // configured.
        int buttonIndex = sectionNames.IndexOf(buttonName);
        
        // The ConfigSection tasks are started without being awaited. Control comes back here once
        // each one reaches its first incomplete await, which is the layout load.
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
            default:
                break;
        }

        // Runs for every name, including an unknown one, which passes -1.
        _pdfDynamicSetup?.UpdatePageInfo(buttonIndex);
    }

    #endregion

    /// <summary>
    /// Every ConfigSection follows the same order. The Enable step must come after the awaited
    /// layout load, because it queries root and contentSections for what was just loaded.
    /// </summary>
    private async Task ConfigSection7(int buttonIndex)
    {
        SetMainCameraToPerspective();

        // Takes the path "Ch6/PhysPart1Ch6EscapeVelocity" from FILE_PATH.
        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch6EscapeVelocity");
        
        SetSectionContents(buttonIndex);

        EnableSection7UI();
    }

    /// <summary>
    /// Links the escape-velocity layout to EscapeVelocitySectionController. Velocity typed in the
    /// field goes to the controller, and the controller's height and velocity events update the h
    /// field and the v label.
    /// </summary>
    private void EnableSection7UI()
    {
        // Index 6 matches this section's buttonIndex. The layout load must place the controller
        // there or GetComponent returns null.
        escapeVelocitySectionController = contentSections[6].GetComponent<EscapeVelocitySectionController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("definitionButton");
        Button startButton = root.Q<Button>("startButton");
        Button resetButton = root.Q<Button>("resetButton");

        FloatField veInputField = root.Q<FloatField>("veInputField");
        // One-way: the typed value goes into the controller's v field, and nothing here writes v
        // back to this input.
        veInputField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            escapeVelocitySectionController.v = evt.newValue;
        });
        FloatField hInputField = root.Q<FloatField>("hInputField");
        Label vValue = root.Q<Label>("vValue");

        // ShowHideDefinition is called on the label first, and the definition text is assigned
        // after it.
        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            
            definitionLabel.text = escapeVelocitySectionController.definition;
        };

        startButton.clicked += () =>
        {
            escapeVelocitySectionController.StartSimulation();
        };

        // Controller heights go straight into the h field with no rounding; velocities are
        // formatted with PRECISION_TEMPLATE.
        escapeVelocitySectionController.OnHeightUpdate += (h) =>
        {
            hInputField.value = h;
        };
        
        escapeVelocitySectionController.OnVelocityUpdate += (v) =>
        {
            vValue.text = v.ToString(PRECISION_TEMPLATE);
        };

        // Clears both fields before resetting the controller. Setting veInputField to 0 raises its
        // change callback above when the value was not already 0, which also sets the controller's
        // v to 0.
        resetButton.clicked += () =>
        {
            hInputField.value = 0;
            veInputField.value = 0;
            escapeVelocitySectionController.ResetSimulation();
        };
    }
    
    private async Task ConfigSection6(int buttonIndex)
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch6GravitationalField");
        
        SetSectionContents(buttonIndex);
        
        EnableSection6UI();
    }
    
    /// <summary>
    /// Three definition buttons share one label. Each click toggles the label, replaces its text
    /// with the matching controller string, and asks the controller to show contents.
    /// </summary>
    private void EnableSection6UI()
    {
        gravitationalFieldSectionController = contentSections[5].GetComponent<GravitationalFieldSectionController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button gravitationalFieldButton = root.Q<Button>("fieldDefButton");
        Button gravitationalFieldIntensityButton = root.Q<Button>("intensityDefButton");
        Button gravitationalFieldPotentialButton = root.Q<Button>("potentialDefButton");
        
        gravitationalFieldButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            
            definitionLabel.text = gravitationalFieldSectionController.gravitationalFieldDefinition;
            gravitationalFieldSectionController.ShowFieldContents();
        };

        gravitationalFieldIntensityButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            
            definitionLabel.text = gravitationalFieldSectionController.gravitationalFieldIntensityDefinition;
            gravitationalFieldSectionController.ShowIntensityContents();
        };

        gravitationalFieldPotentialButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            
            definitionLabel.text = gravitationalFieldSectionController.gravitationalFieldPotentialDefinition;
            gravitationalFieldSectionController.ShowIntensityContents();
        };
    }

    private async Task ConfigSection5(int buttonIndex)
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch6CentreOfGravity");
        
        SetSectionContents(buttonIndex);
        
        EnableSection5UI();
    }
    
    /// <summary>
    /// Links the two centre-of-gravity views. The reset button is made visible only by the
    /// vorkendro view and is hidden again by the varkendro view.
    /// </summary>
    private void EnableSection5UI()
    {
        centreOfGravityController = contentSections[4].GetComponent<CentreOfGravityController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button varkendroButton = root.Q<Button>("varkendroButton");
        Button vorkendroButton = root.Q<Button>("vorkendroButton");
        Button resetButton = root.Q<Button>("resetButton");
        
        // Shows the vorkendro definition and makes the reset button visible, since ResetVorkendro
        // only applies to these contents.
        vorkendroButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);

            definitionLabel.text = centreOfGravityController.vorkendroDefinition;
            resetButton.style.visibility = Visibility.Visible;
            centreOfGravityController.ShowVorkendroContents();
        };
        
        // Shows the centre-of-gravity definition and hides the reset button again.
        varkendroButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            
            definitionLabel.text = centreOfGravityController.centreOfGravityDefinition;
            resetButton.style.visibility = Visibility.Hidden;
            centreOfGravityController.ShowVarkendroContents();
        };

        // Only calls ResetVorkendro; it changes no UI state.
        resetButton.clicked += () =>
        {
            centreOfGravityController.ResetVorkendro();
        };
    }

    private async Task ConfigSection4(int buttonIndex)
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch6GravitationalAcceleration");
        
        SetSectionContents(buttonIndex);
        
        EnableSection4UI();
    }

    /// <summary>
    /// Links the gravitational-acceleration views. Local values g, R and h are captured by every
    /// handler below, so a value written by one event is seen by the others. The altitude views
    /// switch between a surface case (inputs hidden), an above-surface case and a below-surface
    /// case, while the latitude and rotational views hide everything that belongs to altitude.
    /// </summary>
    private void EnableSection4UI()
    {
        gravitationalAccelerationSectionController = contentSections[3].GetComponent<GravitationalAccelerationSectionController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        
        Button altitudeEffectButton = root.Q<Button>("altitudeEffectButton");
        Button latitudeEffectButton = root.Q<Button>("latitudeEffectButton");
        Button rotationalEffectButton = root.Q<Button>("rotationalEffectButton");
        VisualElement altitudeArea = root.Q<VisualElement>("altitudeArea");
        // The altitude area starts shown, while its input controls start hidden until an
        // above-surface or below-surface button is chosen.
        altitudeArea.style.display = DisplayStyle.Flex;
        
        Button onSurfaceButton = root.Q<Button>("onSurfaceButton");
        Button aboveSurfaceButton = root.Q<Button>("aboveSurfaceButton");
        Button underSurfaceButton = root.Q<Button>("underSurfaceButton");
        // The altitude inputs and readouts use Visibility.Hidden, which keeps their layout space.
        // The altitude area itself uses DisplayStyle.None, which takes it out of the layout.
        VisualElement altitudeEffect2Element = root.Q<VisualElement>("section1InfoArea");
        altitudeEffect2Element.style.visibility = Visibility.Hidden;
        Button startButton = root.Q<Button>("startButton");
        startButton.style.visibility = Visibility.Hidden;
        FloatField hInputField = root.Q<FloatField>("hInputField");
        // Resetting to 0 before h is read gives h a starting value of 0.
        hInputField.value = 0;
        Label hUnitLabel = root.Q<Label>("hUnit");
        Label ghValue = root.Q<Label>("ghValue");
        Label ghLabel = root.Q<Label>("ghLabel");
        Label ghUnit = root.Q<Label>("ghUnit");
        hInputField.style.visibility = Visibility.Hidden;
        ghValue.style.visibility = Visibility.Hidden;
        hUnitLabel.style.visibility = Visibility.Hidden;
        ghLabel.style.visibility = Visibility.Hidden;
        ghUnit.style.visibility = Visibility.Hidden;

        // The two update handlers assign g from the event before they use it, and R stays at 6400
        // for both formulas.
        float g = -9.81f;
        float R = 6400f;
        float h = hInputField.value;

        // Shows the altitude area again after the latitude or rotational view has collapsed it. It
        // does not change the visibility of the inputs.
        altitudeEffectButton.clicked += () =>
        {
            altitudeArea.style.display = DisplayStyle.Flex;
            gravitationalAccelerationSectionController.ShowAltitudeContents();
        };

        // The on-surface case needs no height, so every input and readout is hidden.
        onSurfaceButton.clicked += () =>
        {
            altitudeEffect2Element.style.visibility = Visibility.Hidden;
            startButton.style.visibility = Visibility.Hidden;
            hInputField.style.visibility = Visibility.Hidden;
            ghValue.style.visibility = Visibility.Hidden;
            hUnitLabel.style.visibility = Visibility.Hidden;
            ghLabel.style.visibility = Visibility.Hidden;
            ghUnit.style.visibility = Visibility.Hidden;

            gravitationalAccelerationSectionController.ShowAltitudeEffect1();
        };
        
        // Above-surface case: the same field is labelled "h = ". The start button later picks the
        // simulation from the controller's currentAltitudeEffect, not from this label.
        aboveSurfaceButton.clicked += () =>
        {
            gravitationalAccelerationSectionController.ShowAltitudeEffect2();
            altitudeEffect2Element.style.visibility = Visibility.Visible;
            startButton.style.visibility = Visibility.Visible;
            hInputField.label = "h = ";
            hInputField.style.visibility = Visibility.Visible;
            hUnitLabel.style.visibility = Visibility.Visible;
            ghValue.style.visibility = Visibility.Visible;
            ghLabel.style.visibility = Visibility.Visible;
            ghUnit.style.visibility = Visibility.Visible;
        };
        
        // Below-surface case: the field is reused as a depth and labelled "d = ".
        underSurfaceButton.clicked += () =>
        {
            gravitationalAccelerationSectionController.ShowAltitudeEffect3();
            altitudeEffect2Element.style.visibility = Visibility.Visible;
            startButton.style.visibility = Visibility.Visible;
            hInputField.label = "d = ";
            hInputField.style.visibility = Visibility.Visible;
            hUnitLabel.style.visibility = Visibility.Visible;
            ghValue.style.visibility = Visibility.Visible;
            ghLabel.style.visibility = Visibility.Visible;
            ghUnit.style.visibility = Visibility.Visible;
        };
        
        // Height is measured from the falling object's first start position. For example, a
        // constraint of 10 with a start y of 2 gives h = 8. Only the field is updated here; the g
        // readout changes only on the simulation update events.
        gravitationalAccelerationSectionController.OnFallingObjectHeightChange += (heightConstraint) =>
        {
            h = heightConstraint - gravitationalAccelerationSectionController.fallingObjectInitPosition.y;

            hInputField.value = h;
        };
        
        // Each simulation tick brings a time, a g, a velocity and a position. Only g and the
        // position are used: the position becomes h relative to the first start position.
        gravitationalAccelerationSectionController.OnUpdateAltitudeEffect2 += (t, newG, v, newH) =>
        {
            h = newH - gravitationalAccelerationSectionController.fallingObjectInitPosition.y;
            hInputField.value = h;
            g = newG;

            // g is the latest value from the controller and R is fixed at 6400, so h must be in
            // the same unit as R. For example, g = -9.81 and h = 64 give -9.81 × (1 - 0.02) =
            // -9.6138, shown as "-9.61". The sign of g carries through to the readout.
            float ghValu = g * (1f - 2f * h / R);

            ghValue.text = string.Format("{0:F2}", ghValu);
        };
        
        // Uses the second start position. For example, g = -9.81, h = 640 and R = 6400 give -9.81
        // × 0.9 = -8.829, shown as "-8.83".
        gravitationalAccelerationSectionController.OnUpdateAltitudeEffect3 += (t, newG, v, newH) =>
        {
            h = newH - gravitationalAccelerationSectionController.fallingObjectInitPosition2.y;
            hInputField.value = h;
            g = newG;

            // Below the surface the readout is g(1 - h/R), where h is the depth measured
            // from the second start position.
            float ghValu = g * (1f - h / R);

            ghValue.text = string.Format("{0:F2}", ghValu);
        };

        // Starts only the Two or Three simulation. For any other currentAltitudeEffect, such as
        // after the on-surface button, the click does nothing.
        startButton.clicked += () =>
        {
            if (gravitationalAccelerationSectionController.currentAltitudeEffect == AltitudeEffect.Two)
            {
                gravitationalAccelerationSectionController.StartAltitudeEffect2Simulation();
            }
            else if (gravitationalAccelerationSectionController.currentAltitudeEffect == AltitudeEffect.Three)
            {
                gravitationalAccelerationSectionController.StartAltitudeEffect3Simulation();
            }
        };
        // Latitude and rotational views remove the altitude area from the layout and hide every
        // altitude input, so none stays visible from an earlier altitude choice.
        latitudeEffectButton.clicked += () =>
        {
            altitudeArea.style.display = DisplayStyle.None;
            altitudeEffect2Element.style.visibility = Visibility.Hidden;
            startButton.style.visibility = Visibility.Hidden;
            hInputField.style.visibility = Visibility.Hidden;
            ghValue.style.visibility = Visibility.Hidden;
            hUnitLabel.style.visibility = Visibility.Hidden;
            ghLabel.style.visibility = Visibility.Hidden;
            ghUnit.style.visibility = Visibility.Hidden;

            gravitationalAccelerationSectionController.ShowLongitudeContents();
        };
        rotationalEffectButton.clicked += () =>
        {
            altitudeArea.style.display = DisplayStyle.None;
            altitudeEffect2Element.style.visibility = Visibility.Hidden;
            startButton.style.visibility = Visibility.Hidden;
            hInputField.style.visibility = Visibility.Hidden;
            ghValue.style.visibility = Visibility.Hidden;
            hUnitLabel.style.visibility = Visibility.Hidden;
            ghLabel.style.visibility = Visibility.Hidden;
            ghUnit.style.visibility = Visibility.Hidden;
            
            gravitationalAccelerationSectionController.ShowRotationalContents();
        };
    }

    private async Task ConfigSection3(int buttonIndex)
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch6KeplarsLaw");
        
        SetSectionContents(buttonIndex);
        
        EnableSection3UI();
    }

    /// <summary>
    /// Links the three Kepler's-law buttons to their definitions and contents, and uses a sky
    /// button to switch the orbit camera between skybox and background.
    /// </summary>
    private void EnableSection3UI()
    {
        keplarsLawSectionController = contentSections[2].GetComponent<KeplarsLawSectionController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button firstLawButton = root.Q<Button>("firstLawButton");
        Button secondLawButton = root.Q<Button>("secondLawButton");
        Button thirdLawButton = root.Q<Button>("thirdLawButton");
        // The text is cleared so the button shows only its background image, whose tint reports
        // the skybox state.
        Button skyButton = root.Q<Button>("skystartButton");
        skyButton.text = "";
        
        firstLawButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            
            definitionLabel.text = keplarsLawSectionController.firstLaw;
            keplarsLawSectionController.ShowFirstLawContents();
        };
        
        secondLawButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            
            definitionLabel.text = keplarsLawSectionController.secondLaw;
            keplarsLawSectionController.ShowSecondLawContents();
        };

        thirdLawButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);

            definitionLabel.text = keplarsLawSectionController.thirdLaw;
            keplarsLawSectionController.ShowThirdLawContents();
        };
        
        // Flips useSkybox, applies it, and then tints the button green when the skybox is on and
        // white when it is off, so the tint always matches the new state.
        skyButton.clicked += () =>
                {
                    // The camera controller is looked up on the Kepler controller's own GameObject
                    // on each click, not cached.
                    var camOrbitController = keplarsLawSectionController.gameObject.GetComponent<PhysicsCameraOrbitController>();
                    camOrbitController.useSkybox = !camOrbitController.useSkybox;
                    camOrbitController.ApplySkyboxOrBackground();
                    
                    if (camOrbitController.useSkybox)
                    {
                        skyButton.style.unityBackgroundImageTintColor = Color.green;
                    }
                    else
                    {
                        skyButton.style.unityBackgroundImageTintColor = Color.white;
                    }
        };
    }

    private async Task ConfigSection2(int buttonIndex)
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync(FILE_PATH + "PhysPart1Ch6GravitationAndGravity");
        
        SetSectionContents(buttonIndex);
        
        EnableSection2UI();
    }

    /// <summary>
    /// Links the law-of-gravitation fields. The starting values are copied into locals captured by
    /// the callbacks, and any change to m1, m2 or r, or a distance event from the controller,
    /// recalculates F into the F field.
    /// </summary>
    private void EnableSection2UI()
    {
        gravitationSectionController = contentSections[1].GetComponent<GravitationSectionController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("definitionButton");
        FloatField m1InputField = root.Q<FloatField>("m1Value");
        FloatField m2InputField = root.Q<FloatField>("m2Value");
        FloatField rInputField = root.Q<FloatField>("rValue");
        FloatField gInputField = root.Q<FloatField>("GValue");
        FloatField fInputField = root.Q<FloatField>("FValue");
        
        // These locals hold the state the callbacks share. Each callback writes its own input and
        // then recalculates F from all four values.
        float m1 = m1InputField.value;
        float m2 = m2InputField.value;
        float r = rInputField.value;
        float g = gInputField.value;
        float f = fInputField.value;

        // F is rounded to two decimals by formatting with "F2" and parsing the text back, so the
        // field shows the rounded number.
        m1InputField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            m1 = evt.newValue;
            fInputField.value = float.Parse(CalculateGravitationalForce(m1, m2, r, g).ToString("F2"));
        });
        
        m2InputField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            m2 = evt.newValue;
            fInputField.value = float.Parse(CalculateGravitationalForce(m1, m2, r, g).ToString("F2"));
        });

        rInputField.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            r = evt.newValue;
            fInputField.value = float.Parse(CalculateGravitationalForce(m1, m2, r, g).ToString("F2"));
        });

        // A distance event from the controller sets r and the r field to two decimals. Writing
        // rInputField.value can also raise the r change callback, which recalculates F again with
        // the same r.
        gravitationSectionController.OnUpdateDistance += (v) =>
        {
            r = v;
            rInputField.value = float.Parse(v.ToString("F2"));
            fInputField.value = float.Parse(CalculateGravitationalForce(m1, m2, r, g).ToString("F2"));
        };
        // Sets F once from the starting field values, so the readout is right before any edit.
        fInputField.value = float.Parse(CalculateGravitationalForce(m1, m2, r, g).ToString("F2"));
        
        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);

            definitionLabel.text = gravitationSectionController.definition;
        };
    }

    /// <summary>
    /// Returns G·m1·m2/r². For example, g = 1, m1 = 10, m2 = 20 and r = 2 give 200 / 4 = 50. With r
    /// = 0 the float division gives infinity or NaN rather than throwing.
    /// </summary>
    float CalculateGravitationalForce(float m1, float m2, float r, float g)
    {
        return g * m1 * m2 / (r * r);
    }

    #region Falling Bodies Section1Contents

    /// <summary>
    /// The falling-bodies section loads a "Ch3/" layout, not a FILE_PATH one, and starts on the
    /// first-law view.
    /// </summary>
    private async Task ConfigSection1(int buttonIndex)
    {
        SetMainCameraToPerspective();

        await ReplaceContentsAsync("Ch3/ContentsAreaRootCh3Sec8");
      
        SetSectionContents(buttonIndex);
        
        EnableSection1UI();
    }

    /// <summary>
    /// Index 0 matches this section. The controller is cached so that all three law views and the
    /// reset helpers can reach its sub-controllers.
    /// </summary>
    private void EnableSection1UI()
    {
        fallingBodiesSectionController = contentSections[0].GetComponent<Section8Controller>();

        EnableFallingBodiesFirstLaw();
    }

    /// <summary>
    /// Links the first-law layout. Its second-law and third-law buttons activate that law on the
    /// controller, await the matching "Ch3" layout, and then link it. Each law view links buttons
    /// to the other two in the same way, so the three views switch among themselves.
    /// </summary>
    void EnableFallingBodiesFirstLaw()
    {
        Button secondLawButton = root.Q<Button>("secondLawButton");
        Button thirdLawButton = root.Q<Button>("thirdLawButton");
        Button firstLawButton = root.Q<Button>("firstLawButton");
        // The definition label starts visible and shows this law's text; the first-law button here
        // only toggles it.
        Label firstLawLabel = root.Q<Label>("definitionLabel");
        firstLawLabel.text = fallingBodiesSectionController.firstLaw;
        firstLawLabel.style.visibility = Visibility.Visible;

        firstLawButton.clicked += () =>
        {
            ShowHideDefinition(firstLawLabel);
        };
        
        // Activation comes before the layout swap, and the Enable call comes after it, so the new
        // layout's elements are the ones queried from root.
        secondLawButton.clicked += async () =>
        {
            fallingBodiesSectionController.ActivateSecondLawContents();
            
            await ReplaceContentsAsync("Ch3/ContentsAreaRootCh3Sec8_1");
            
            EnableFallingBodiesSecondLaw();
        };
        
        thirdLawButton.clicked += async () =>
        {
            fallingBodiesSectionController.ActivateThirdLawContents();
            
            await ReplaceContentsAsync("Ch3/ContentsAreaRootCh3Sec8_2");
            
            EnableFallingBodiesThirdLaw();
        };
        
        // The element names are used as the layout defines them: "angleValue" receives the light
        // body's velocity, and "xValue" and "yValue" receive the light and heavy body heights.
        Label tValue = root.Q<Label>("tValue");
        Label v1Value = root.Q<Label>("angleValue");
        Label v2Value = root.Q<Label>("vValue");
        Label h1Value = root.Q<Label>("xValue");
        Label h2Value = root.Q<Label>("yValue");
        Toggle vacuumToggle = root.Q<Toggle>("vacuumToggle");
        Slider hSlider = root.Q<Slider>("ySlider");
        // The toggle's new value is passed to ToggleVacuum, and the toggle's text colour is set to
        // white.
        vacuumToggle.RegisterValueChangedCallback((evt) =>
        {
            vacuumToggle.style.color = Color.white;
            fallingBodiesSectionController.fallingBodiesFirstLawController.ToggleVacuum(evt.newValue);
        }); 
        Button startButton = root.Q<Button>("startCarButton");
        // The height slider is disabled during the fall so the start height cannot change mid-run;
        // the reset button enables it again.
        startButton.RegisterCallback<ClickEvent>((evt) =>
        {
            fallingBodiesSectionController.fallingBodiesFirstLawController.Fall();
            hSlider.enabledSelf = false;
        });
        Button resetButton = root.Q<Button>("resetButton");
        // Resets the controller and slider first, then sets time and both velocities to 0 and both
        // heights to the slider's highValue.
        resetButton.RegisterCallback<ClickEvent>((evt) =>
        {
            ResetFallingBodiesFirstLaw(vacuumToggle, startButton, hSlider);

            tValue.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
            v1Value.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
            v2Value.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
            h1Value.text = PhysicsUtils.GetEnToBnNum(hSlider.highValue.ToString(PRECISION_TEMPLATE));
            h2Value.text = PhysicsUtils.GetEnToBnNum(hSlider.highValue.ToString(PRECISION_TEMPLATE));
        }); 
        
        // The slider is in display units. The body height sent to the controller is slider /
        // heightFactor + 0.5; for example, if heightFactor were 10, a slider value of 50 would set
        // 5.5.
        hSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float newHValue = evt.newValue;
            h1Value.text = PhysicsUtils.GetEnToBnNum(newHValue.ToString(PRECISION_TEMPLATE));
            h2Value.text = PhysicsUtils.GetEnToBnNum(newHValue.ToString(PRECISION_TEMPLATE));
            // The same slider value is written to both height labels, because both bodies start
            // from one height.
            fallingBodiesSectionController.fallingBodiesFirstLawController.SetHeight(newHValue / fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor + .5f);
        }); 

        // The labels are first set from the slider's current value. The reset that follows moves
        // the slider to highValue, which raises the change callback registered above when the
        // value changes.
        h1Value.text = PhysicsUtils.GetEnToBnNum(hSlider.value.ToString(PRECISION_TEMPLATE));
        h2Value.text = PhysicsUtils.GetEnToBnNum(hSlider.value.ToString(PRECISION_TEMPLATE));
        
        // Runs after the slider callback is registered, so moving the slider to highValue also
        // passes that height to the controller through the callback.
        ResetFallingBodiesFirstLaw(vacuumToggle, startButton, hSlider);
        
        // Live values from the controller are written with PRECISION_TEMPLATE only.
        fallingBodiesSectionController.fallingBodiesFirstLawController.OnTimeUpdate += (t) =>
        {
            tValue.text = t.ToString(PRECISION_TEMPLATE);
        };

        fallingBodiesSectionController.fallingBodiesFirstLawController.OnLightBodyHeightUpdate += (h) =>
        {
            h1Value.text = h.ToString(PRECISION_TEMPLATE);
        };
        
        fallingBodiesSectionController.fallingBodiesFirstLawController.OnLightBodyVelocityUpdate += (v) =>
        {
            v1Value.text = v.ToString(PRECISION_TEMPLATE);
        };

        fallingBodiesSectionController.fallingBodiesFirstLawController.OnHeavyBodyHeightUpdate += (h) =>
        {
            h2Value.text = h.ToString(PRECISION_TEMPLATE);
        };
        
        fallingBodiesSectionController.fallingBodiesFirstLawController.OnHeavyBodyVelocityUpdate += (v) =>
        {
            v2Value.text = v.ToString(PRECISION_TEMPLATE);
        };
        
        // A height dragged in the scene is written into the slider as it arrives, and the slider's
        // change callback then updates the labels and the controller.
        fallingBodiesSectionController.fallingBodiesFirstLawController.OnFallingBodyHeightUpdateByDrag += (v) =>
        {
            hSlider.value = v;
        };
    }

    /// <summary>
    /// Links the second-law layout, which has a single body. The velocity, x and vacuum areas are
    /// hidden, and slider values are converted with the first-law controller's heightFactor.
    /// </summary>
    void EnableFallingBodiesSecondLaw()
    {
        Button firstLawButton = root.Q<Button>("firstLawButton");
        Button thirdLawButton = root.Q<Button>("thirdLawButton");
        Button secondLawButton = root.Q<Button>("secondLawButton");
        Label secondLawLabel = root.Q<Label>("definitionLabel");
        secondLawLabel.text = fallingBodiesSectionController.secondLaw;
        secondLawLabel.style.visibility = Visibility.Visible;

        secondLawButton.clicked += () =>
        {
            ShowHideDefinition(secondLawLabel);
        };
        
        // Goes back to the first-law layout, in the same order: activate, await the layout, then
        // link.
        firstLawButton.clicked += async () =>
        {
            fallingBodiesSectionController.ActivateFirstLawContents();

            await ReplaceContentsAsync("Ch3/ContentsAreaRootCh3Sec8");
            
            EnableFallingBodiesFirstLaw();
        };
        
        thirdLawButton.clicked += async () =>
        {
            fallingBodiesSectionController.ActivateThirdLawContents();

            await ReplaceContentsAsync("Ch3/ContentsAreaRootCh3Sec8_2");
            
            EnableFallingBodiesThirdLaw();
        };

        Label tValue = root.Q<Label>("tValue");
        Label vValue = root.Q<Label>("vValue");
        Label hValue = root.Q<Label>("yValue");

        // Hidden with Visibility so their layout space is kept.
        VisualElement v1ValueArea = root.Q<VisualElement>("v1ValueArea");
        v1ValueArea.style.visibility = Visibility.Hidden;
        
        VisualElement xValueArea = root.Q<VisualElement>("xValueArea");
        xValueArea.style.visibility = Visibility.Hidden;
        
        Slider hSlider = root.Q<Slider>("ySlider");
        
        Button startButton = root.Q<Button>("startCarButton");
        startButton.RegisterCallback<ClickEvent>((evt) =>
        {
            fallingBodiesSectionController.fallingBodiesSecondLawController.Fall();
            hSlider.enabledSelf = false;
        });
        
        Button resetButton = root.Q<Button>("resetButton");
        resetButton.RegisterCallback<ClickEvent>((evt) =>
        {
            ResetFallingBodiesSecondLawUI(tValue, vValue, hValue, startButton, hSlider);
        });

        // The vacuum toggle appears only in the first-law view.
        Toggle vacuumToggle = root.Q<Toggle>("vacuumToggle");
        vacuumToggle.style.visibility = Visibility.Hidden;
        
        // Same conversion as the first law: body height = slider / heightFactor + 0.5, using the
        // first-law controller's factor.
        hSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float newHValue = evt.newValue;
            hValue.text = newHValue.ToString(PRECISION_TEMPLATE);
            fallingBodiesSectionController.fallingBodiesSecondLawController.SetHeight(newHValue / fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor + .5f);
        }); 

        ResetFallingBodiesSecondLawUI(tValue, vValue, hValue, startButton, hSlider);

        fallingBodiesSectionController.fallingBodiesSecondLawController.OnTimeUpdate += (t) =>
        {
            tValue.text = PhysicsUtils.GetEnToBnNum(t.ToString(PRECISION_TEMPLATE));
        };

        fallingBodiesSectionController.fallingBodiesSecondLawController.OnFallingBodyHeightUpdate += (h) =>
        {
            hValue.text = PhysicsUtils.GetEnToBnNum(h.ToString(PRECISION_TEMPLATE));
        };

        fallingBodiesSectionController.fallingBodiesSecondLawController.OnFallingBodyVelocityUpdate += (v) =>
        {
            vValue.text = PhysicsUtils.GetEnToBnNum(v.ToString(PRECISION_TEMPLATE));
        };

        // Scene height is turned into slider units by multiplying by heightFactor, the inverse of
        // the slider callback's division.
        fallingBodiesSectionController.fallingBodiesSecondLawController.OnFallingBodyHeightChangeByDrag += (h) =>
        {
            hSlider.value = h * fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor;
        };
    }

    /// <summary>
    /// Links the third-law layout. It follows the second-law wiring but uses
    /// fallingBodiesThirdLawController.
    /// </summary>
    void EnableFallingBodiesThirdLaw()
    {
        Button firstLawButton = root.Q<Button>("firstLawButton");
        Button secondLawButton = root.Q<Button>("secondLawButton");
        Button thirdLawButton = root.Q<Button>("thirdLawButton");
        Label thirdLawLabel = root.Q<Label>("definitionLabel");
        thirdLawLabel.text = fallingBodiesSectionController.thirdLaw;
        thirdLawLabel.style.visibility = Visibility.Visible;

        thirdLawButton.clicked += () =>
        {
            ShowHideDefinition(thirdLawLabel);
        };

        firstLawButton.clicked += async () =>
        {
            fallingBodiesSectionController.ActivateFirstLawContents();

            await ReplaceContentsAsync("Ch3/ContentsAreaRootCh3Sec8");
            
            EnableFallingBodiesFirstLaw();
        };
        
        secondLawButton.clicked += async () =>
        {
            fallingBodiesSectionController.ActivateSecondLawContents();

            await ReplaceContentsAsync("Ch3/ContentsAreaRootCh3Sec8_1");
            
            EnableFallingBodiesSecondLaw();
        };

        Label tValue = root.Q<Label>("tValue");
        Label vValue = root.Q<Label>("vValue");
        Label hValue = root.Q<Label>("yValue");

        VisualElement v1ValueArea = root.Q<VisualElement>("v1ValueArea");
        v1ValueArea.style.visibility = Visibility.Hidden;
        
        VisualElement xValueArea = root.Q<VisualElement>("xValueArea");
        xValueArea.style.visibility = Visibility.Hidden;

        Slider hSlider = root.Q<Slider>("ySlider");

        Button startButton = root.Q<Button>("startCarButton");
        startButton.RegisterCallback<ClickEvent>((evt) =>
        {
            fallingBodiesSectionController.fallingBodiesThirdLawController.Fall();
            hSlider.enabledSelf = false;
        });
        
        Button resetButton = root.Q<Button>("resetButton");
        resetButton.RegisterCallback<ClickEvent>((evt) =>
        {
            ResetFallingBodiesThirdLawUI(tValue, vValue, hValue, startButton, hSlider);
        });

        Toggle vacuumToggle = root.Q<Toggle>("vacuumToggle");
        vacuumToggle.style.visibility = Visibility.Hidden;
        
        hSlider.RegisterCallback<ChangeEvent<float>>((evt) =>
        {
            float newHValue = evt.newValue;
            hValue.text = PhysicsUtils.GetEnToBnNum(newHValue.ToString(PRECISION_TEMPLATE));
            fallingBodiesSectionController.fallingBodiesThirdLawController.SetHeight(newHValue / fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor + .5f);
        }); 

        ResetFallingBodiesThirdLawUI(tValue, vValue, hValue, startButton, hSlider);

        fallingBodiesSectionController.fallingBodiesThirdLawController.OnTimeUpdate += (t) =>
        {
            tValue.text = PhysicsUtils.GetEnToBnNum(t.ToString(PRECISION_TEMPLATE));
        };

        fallingBodiesSectionController.fallingBodiesThirdLawController.OnFallingBodyHeightUpdate += (h) =>
        {
            hValue.text = PhysicsUtils.GetEnToBnNum(h.ToString(PRECISION_TEMPLATE));
        };

        fallingBodiesSectionController.fallingBodiesThirdLawController.OnFallingBodyVelocityUpdate += (v) =>
        {
            vValue.text = PhysicsUtils.GetEnToBnNum(v.ToString(PRECISION_TEMPLATE));
        };
        
        fallingBodiesSectionController.fallingBodiesThirdLawController.OnFallingBodyHeightChangeByDrag += (h) =>
        {
            hSlider.value = h * fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor;
        };
    }

    /// <summary>
    /// Resets the first-law controller to the slider's top height and limits dragging to the
    /// slider's range, both in scene units. For example, a slider range of 0–100 with heightFactor
    /// 10 gives a reset height of 10 and a range of 0–10.
    /// </summary>
    void ResetFallingBodiesFirstLaw(Toggle vacuumToggle, Button startButton, Slider hSlider)
    {
        // The reset height is highValue in scene units; it matches the slider being set to
        // highValue at the end.
        fallingBodiesSectionController.fallingBodiesFirstLawController.ResetFirstLaw(hSlider.highValue / fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor);
        fallingBodiesSectionController.fallingBodiesFirstLawController.SetFallingBodyHeightRange(hSlider.lowValue / fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor, hSlider.highValue / fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor);
        vacuumToggle.value = false;
        startButton.text = "Start";
        hSlider.enabledSelf = true;
        // Set last, after the slider is enabled again. The value change raises the slider's change
        // callback, which updates the labels and the controller height.
        hSlider.value = hSlider.highValue;
    }

    /// <summary>
    /// Same controller reset as the first law, for the single-body view, and also zeroes time and
    /// velocity and shows the top height.
    /// </summary>
    void ResetFallingBodiesSecondLawUI(Label tValue, Label vValue, Label hValue, Button startButton, Slider hSlider)
    {
        fallingBodiesSectionController.fallingBodiesSecondLawController.ResetSecondLaw(hSlider.highValue / fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor);
        fallingBodiesSectionController.fallingBodiesSecondLawController.SetFallingBodyHeightRange(hSlider.lowValue / fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor, hSlider.highValue / fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor);
        startButton.text = "Start";
        hSlider.enabledSelf = true;
        hSlider.value = hSlider.highValue;
        tValue.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
        vValue.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
        hValue.text = PhysicsUtils.GetEnToBnNum(hSlider.highValue.ToString(PRECISION_TEMPLATE));
    }
    
    /// <summary>
    /// Resets the third-law controller the same way, with the same slider-to-scene conversion and
    /// label values.
    /// </summary>
    void ResetFallingBodiesThirdLawUI(Label tValue, Label vValue, Label hValue, Button startButton, Slider hSlider)
    {
        fallingBodiesSectionController.fallingBodiesThirdLawController.ResetSecondLaw(hSlider.highValue / fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor);
        fallingBodiesSectionController.fallingBodiesThirdLawController.SetFallingBodyHeightRange(hSlider.lowValue / fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor, hSlider.highValue / fallingBodiesSectionController.fallingBodiesFirstLawController.heightFactor);
        startButton.text = "Start";
        hSlider.enabledSelf = true;
        hSlider.value = hSlider.highValue;
        tValue.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
        vValue.text = PhysicsUtils.GetEnToBnNum(0.ToString(PRECISION_TEMPLATE));
        hValue.text = PhysicsUtils.GetEnToBnNum(hSlider.highValue.ToString(PRECISION_TEMPLATE));
    }

    #endregion
    
    
}
