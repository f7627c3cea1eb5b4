/*
 * Runs one optics chapter: it listens for section changes from a chapter manager, loads the
 * content for the chosen section, and wires that section's buttons, sliders and toggles to the
 * scene controller on the loaded content. Control flows from Start or a section-change event into
 * SetASection, which resets the main camera and dispatches by index to one of nineteen
 * ConfigSection methods. Each of these awaits ReplaceContentsAsync, calls SetSectionContents, then
 * runs its EnableSection method. Those methods look up named elements under root and attach
 * handlers that call the cached controller. selectedButtonIndex remembers the current section, and
 * every section shares the Definition helper to show or hide the definition label and fill it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

#region Getting a chapter start
public class PhysHSCPart2Ch6UIDocManager : ChapterUIDocManagerParent
{
    /// <summary>
    /// Folder prefix joined to each section's content name before it goes to ReplaceContentsAsync,
    /// e.g. "Ch6/" + "PhysPart2Ch6Sec2Mirror".
    /// </summary>
    private static string FILE_PATH = "Ch6/";

    /// <summary>
    /// Per-section scene controllers. Each is fetched with GetComponent from contentSections at
    /// position section number minus one, inside that section's EnableSection method after its
    /// content has loaded. A field is overwritten every time its section is entered again.
    /// </summary>
    private Sec1ReflectionofLightController sec1ReflectionofLightController;
    private Sec2MirrorController sec2MirrorController;
    private Sec3RefractionofLightController sec3RefractionofLightController;
    private Sec4ImageController sec4ImageController;
    private Sec5RefractiveIndexController sec5RefractiveIndexController;
    private Sec6SnellOrIbnSahlIsLawController sec6SnellOrIbnSahlIsLawController;
    private Sec7CriticalAngleandTotalInternalReflectionController sec7CriticalAngleandTotalInternalReflectionController;
    private Sec8FermatsPrincipleController sec8FermatsPrincipleController;
    private Sec9PrismController sec9PrismController;
    private Sec10LensController sec10LensController;
    private Sec11SomeEssentialQuantitiesRelatedtoLensController sec11SomeEssentialQuantitiesRelatedtoLensController;
    private Sec12SignConventionController sec12SignConventionController;
    private Sec13RefractionoflightatasphericalsurfaceController sec13RefractionoflightatasphericalsurfaceController;
    private Sec14LensMakersFormulaController sec14LensMakersFormulaController;
    private Sec15RayDiagramofLensController sec15RayDiagramofLensController;
    private Sec16ImageFormedbyLensController sec16ImageFormedbyLensController;
    private Sec17GeneralLensEquationController sec17GeneralLensEquationController;
    private Sec18PowerofaLensController sec18PowerofaLensController;
    private Sec19VisionAidsandOpticalInstrumentsController sec19VisionAidsandOpticalInstrumentsController;

    /// <summary>
    /// Chapter-level manager that raises onSectionChanged and supplies the initial section index;
    /// if it is left unassigned in the Inspector, Awake looks for it on the same GameObject.
    /// </summary>
    [SerializeField] private PhysSSCHSCChapterManager PhysSSCHSCChapterManager;
    /// <summary>
    /// Awake runs before OnEnable, so this fallback lookup gives OnEnable a manager to subscribe to
    /// when none was set in the Inspector.
    /// </summary>
    void Awake()
    {
        // Only a null Inspector reference triggers the lookup; if the component is also absent
        // from this GameObject, the field stays null and the subscription in OnEnable throws a
        // NullReferenceException.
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
    /// Bridges the manager's index-based notification to the bounds-checked SetASection_ByIndex.
    /// </summary>
    void OnSectionChanged(int sectionIndex)
    {
        SetASection_ByIndex(sectionIndex);
    }
    /// <summary>
    /// Picks one of two start paths by useUGUI: the UGUI path runs as a coroutine so it can wait a
    /// frame, while the UI Toolkit path initializes at once and opens section 1.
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
    /// Opens section 1 by calling ConfigSection1 directly rather than through SetASection, so
    /// selectedButtonIndex stays at -1 and the camera reset in SetASection is not applied on this
    /// path; page info is set for index 0.
    /// </summary>
    void Start_UIToolkit()
    {
        InitAChapter();
        // Index 0 matches the zero-based mapping that SetASection uses for section 1.
        ConfigSection1(0); 
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    /// <summary>
    /// Waits one frame with yield return null before InitAChapter, then opens whichever section the
    /// chapter manager reports as the initial one. StopAllCoroutines afterwards ends every
    /// coroutine started on this component, including this one.
    /// </summary>
    System.Collections.IEnumerator Start_UGUI()
    {
        yield return null;
        InitAChapter();
        // The manager's initial index goes through the same range check as event-driven changes,
        // so an out-of-range value opens nothing.
        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());
        StopAllCoroutines();
    }

    /// <summary>
    /// Rejects indices outside sectionNames, such as -1 or a value equal to Count, before mapping
    /// the index to its name; out-of-range input is silently ignored.
    /// </summary>
    void SetASection_ByIndex(int buttonIndex)
    {
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count) return;
        SetASection(sectionNames[buttonIndex]);
    }
    void OnDisable()
    {
        // Mirrors the subscription in OnEnable, so a disabled component stops receiving section
        // changes and each enable adds exactly one handler.
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }

    /// <summary>
    /// Selects the Start path. It defaults to true, so the UGUI coroutine path runs unless the
    /// Inspector turns it off.
    /// </summary>
    [SerializeField] bool useUGUI = true;
    
    /// <summary>
    /// Index of the section currently shown. It starts at -1, a value no real section has, so the
    /// first SetASection call with any valid index is never skipped.
    /// </summary>
    int selectedButtonIndex = -1;
    /// <summary>
    /// Maps a section name to its position in sectionNames and dispatches to the matching
    /// ConfigSection method. IndexOf returns -1 for an unknown name, and -1 matches no switch case.
    /// Choosing the section already shown returns at once, so a repeated click neither reloads
    /// content nor adds handlers again.
    /// </summary>
    protected override void SetASection(string buttonName)
    {
        int nextButtonIndex = sectionNames.IndexOf(buttonName);
        if (selectedButtonIndex == nextButtonIndex) return;

        // The index is recorded before loading starts, so a second request for the same section
        // that arrives while it is still loading is ignored as well.
        selectedButtonIndex = nextButtonIndex;
        
        // Every section change first puts the main camera back at x = 0 in perspective mode.
        // Sections that need something else, such as the x offset in section 2 or orthographic
        // mode in several lens sections, change it again after this reset.
        Camera.main.transform.position = new Vector3(0, Camera.main.transform.position.y, Camera.main.transform.position.z);
        Camera.main.orthographic = false;
        // Case k calls the ConfigSection method for section k+1. The returned Task is not awaited,
        // so execution reaches the page-info update as soon as the loader first yields.
        switch (nextButtonIndex)
        {
            case 0: ConfigSection1(nextButtonIndex); break;
            case 1: ConfigSection2(nextButtonIndex); break;
            case 2: ConfigSection3(nextButtonIndex); break;
            case 3: ConfigSection4(nextButtonIndex); break;
            case 4: ConfigSection5(nextButtonIndex); break;
            case 5: ConfigSection6(nextButtonIndex); break;
            case 6: ConfigSection7(nextButtonIndex); break;
            case 7: ConfigSection8(nextButtonIndex); break;
            case 8: ConfigSection9(nextButtonIndex); break;
            case 9: ConfigSection10(nextButtonIndex); break;
            case 10: ConfigSection11(nextButtonIndex); break;
            case 11: ConfigSection12(nextButtonIndex); break;
            case 12: ConfigSection13(nextButtonIndex); break;
            case 13: ConfigSection14(nextButtonIndex); break;
            case 14: ConfigSection15(nextButtonIndex); break;
            case 15: ConfigSection16(nextButtonIndex); break;
            case 16: ConfigSection17(nextButtonIndex); break;
            case 17: ConfigSection18(nextButtonIndex); break;
            case 18: ConfigSection19(nextButtonIndex); break;
        }

        // Page info uses the same zero-based index as the switch; for example, the mirror section
        // (case 1) updates page info with 1.
        _pdfDynamicSetup?.UpdatePageInfo(nextButtonIndex);
    }
    /// <summary>
    /// Each ConfigSection method keeps this order: await the content swap, call SetSectionContents
    /// with the index, then wire the UI. Wiring has to follow the await because the controller is
    /// read from contentSections and the named elements are queried from root after the new content
    /// is in place.
    /// </summary>
    async Task ConfigSection1(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec1ReflectionofLight");       
        SetSectionContents(buttonIndex);
        EnableSection1UI();
    }
    /// <summary>
    /// Reflection section: one angle slider drives both the drawn arc and the reflection
    /// controller, and a single button toggles the definition.
    /// </summary>
    void EnableSection1UI()
    {
        sec1ReflectionofLightController = contentSections[0].GetComponent<Sec1ReflectionofLightController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("definitionButton");
        Slider angleSliderR = root.Q<Slider>("angleSliderR");
        // The sign flip maps the arc's z value onto the slider; for example, an arc z of -30 shows
        // as 30. The same value is pushed to the reflection controller, so the slider, the arc and
        // the ray start out in agreement.
        angleSliderR.value = -sec1ReflectionofLightController.GetArcTransform().z;
        sec1ReflectionofLightController.ReflectionController.SetAngleZ(angleSliderR.value);

        definitionButton.clicked += () => Definition(definitionLabel, sec1ReflectionofLightController.definition);
        // Each slider change sends the new angle to both the arc and the reflection controller,
        // which keeps the two in step.
        angleSliderR.RegisterCallback<ChangeEvent<float> >(evt =>
        {
            float angleValue = evt.newValue;
            sec1ReflectionofLightController.SetArcTransform(angleValue);
            sec1ReflectionofLightController.ReflectionController.SetAngleZ(angleValue);
        });
    }

    async Task ConfigSection2(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec2Mirror"); 
        SetSectionContents(buttonIndex);
        EnableSection2UI();
    }
    /// <summary>
    /// Mirror section: switches among straight, curved concave and curved convex mirrors. A main
    /// slider sets the object's distance, with a range that depends on the mirror type, and a
    /// second slider sets the object's height on the straight mirror.
    /// </summary>
    void EnableSection2UI()
    {
        // Shifts the camera to x = -4 for this section only; SetASection puts it back to 0 on the
        // next section change.
        Camera.main.transform.position = new Vector3(-4, Camera.main.transform.position.y, Camera.main.transform.position.z);
        sec2MirrorController = contentSections[1].GetComponent<Sec2MirrorController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button straightButton = root.Q<Button>("straightButton");
        Button curvedButton = root.Q<Button>("curvedButton");
        Button concaveButton = root.Q<Button>("concaveButton");
        Button convexButton = root.Q<Button>("convexButton");
        Toggle variableToggle = root.Q<Toggle>("variableToggle");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");
        Slider variableSliderR2 = root.Q<Slider>("variableSliderR2");

        // Initialize
        ExecuteMirrorTypeButton();   
        // The height slider spans the straight mirror's two point y positions, with Item1 as the
        // high bound and Item2 as the low bound, and starts at the low bound. It stays hidden
        // until the toggle turns it on.
        variableSliderR2.highValue = sec2MirrorController.StraightMirror.GetFirstSecondPointYPos().Item1;   
        variableSliderR2.lowValue = sec2MirrorController.StraightMirror.GetFirstSecondPointYPos().Item2; 
        variableSliderR2.value = variableSliderR2.lowValue; 
        variableSliderR2.style.visibility = Visibility.Hidden;
        // The concave and convex sub-buttons start collapsed with DisplayStyle.None and appear
        // only after the curved button opens its definition.
        HideCurvedMirrorButtons();

        // The distance is routed by the current mirror type. Curved mirrors also receive the
        // slider's current bounds and a flag that is true for concave and false for convex.
        variableSliderR.RegisterCallback<ChangeEvent<float> >(evt =>
        {
            float dstFromMirrorValue = evt.newValue;
            switch (this.sec2MirrorController.MirrorType)
            {
                case MirrorType.Straight: this.sec2MirrorController.StraightMirror.SetObjectDistanceFromStraightMirror(dstFromMirrorValue); break;
                case MirrorType.CurvedConcave: this.sec2MirrorController.CurvedMirror.SetObjectDistanceFromCurvedMirror(dstFromMirrorValue,variableSliderR.lowValue, variableSliderR.highValue, true); break;
                case MirrorType.CurvedConvex: this.sec2MirrorController.CurvedMirror.SetObjectDistanceFromCurvedMirror(dstFromMirrorValue, variableSliderR.lowValue, variableSliderR.highValue, false); break;
            };
            
        });
        // Moves only the straight mirror's object vertically; this slider is visible only while
        // the toggle is on in straight mode.
        variableSliderR2.RegisterCallback<ChangeEvent<float> >(evt =>
        {
            float yPos = evt.newValue;
            sec2MirrorController.StraightMirror.SetObjectYPos(yPos);

        });
        // Showing the general definition also collapses the concave and convex sub-buttons.
        defButton.clicked += () =>
        {
            HideCurvedMirrorButtons();
            Definition(definitionLabel, sec2MirrorController.definition);
        };

        // Straight mode shows the toggle again, deactivates the curved mirror object, activates
        // the straight one, and resets the distance slider to the straight range.
        straightButton.clicked += () =>
        {
            variableToggle.style.visibility = Visibility.Visible;
            HideCurvedMirrorButtons();
            Definition(definitionLabel, sec2MirrorController.straightDef);
            this.sec2MirrorController.SetCurrentMirrorType(MirrorType.Straight);
            this.sec2MirrorController.CurvedMirror.gameObject.SetActive(false);
            this.sec2MirrorController.StraightMirror.gameObject.SetActive(true);
            ExecuteMirrorTypeButton();
        };

        // Curved mode defaults to concave, hides the height slider and the toggle, and swaps which
        // mirror object is active.
        curvedButton.clicked += () =>
        {
            variableSliderR2.style.visibility = Visibility.Hidden;
            variableToggle.style.visibility = Visibility.Hidden;
            Definition(definitionLabel, sec2MirrorController.curvedDef);

            // Visibility is read after Definition has run ShowHideDefinition, so the concave and
            // convex buttons use Flex when the label is now visible and None otherwise.
            HideCurvedMirrorButtons(definitionLabel.style.visibility == Visibility.Visible ? DisplayStyle.Flex : DisplayStyle.None);

            // The type is set before ExecuteMirrorTypeButton runs, so the slider receives the
            // concave range of -15 to 5.
            this.sec2MirrorController.SetCurrentMirrorType(MirrorType.CurvedConcave);
            this.sec2MirrorController.StraightMirror.gameObject.SetActive(false);
            this.sec2MirrorController.CurvedMirror.gameObject.SetActive(true);
            this.sec2MirrorController.Sec2SubSecCurvedMirrorController.SetCurrentCurvedMirror(true);

            ExecuteMirrorTypeButton();
        }; 

        // The concave and convex buttons change only the type and the curved controller's flag
        // (true for concave, false for convex), then reset the distance slider to that type's
        // range.
        concaveButton.clicked += () =>
        {
            this.sec2MirrorController.SetCurrentMirrorType(MirrorType.CurvedConcave);
            Definition(definitionLabel, sec2MirrorController.concaveDef);
            this.sec2MirrorController.Sec2SubSecCurvedMirrorController.SetCurrentCurvedMirror(true);
            ExecuteMirrorTypeButton();
        };

        convexButton.clicked += () =>
        {
            this.sec2MirrorController.SetCurrentMirrorType(MirrorType.CurvedConvex);
            Definition(definitionLabel, sec2MirrorController.convexDef);
            this.sec2MirrorController.Sec2SubSecCurvedMirrorController.SetCurrentCurvedMirror(false);
            ExecuteMirrorTypeButton();  
        };

        // The toggle sets the straight mirror's second point and shows or hides the height slider
        // to match.
        variableToggle.RegisterValueChangedCallback( (bVal) =>
        {
            this.sec2MirrorController.StraightMirror.SetSecondPoint(newValue: bVal.newValue);
            variableSliderR2.style.visibility = bVal.newValue ? Visibility.Visible : Visibility.Hidden;
        });

        // Local helper: the default None hides both curved sub-buttons, and passing Flex shows
        // them.
        void HideCurvedMirrorButtons(DisplayStyle visibility = DisplayStyle.None)
        {
            concaveButton.style.display = visibility;
            convexButton.style.display = visibility;

        }

        // Chooses the distance range from the current mirror type: straight -10 to 0, concave -15
        // to 5, and any other type (convex) -17 to 2. The value then returns to 0, which lies
        // inside all three ranges.
        void ExecuteMirrorTypeButton()
        {
            (variableSliderR.lowValue, variableSliderR.highValue) = this.sec2MirrorController.MirrorType switch
            {
                MirrorType.Straight => (-10f, 0f),
                MirrorType.CurvedConcave => (-15f, 5f),
                _ => (-17f, 2f)
            };
            variableSliderR.value = 0;
        }
    }

    async Task ConfigSection3(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec3RefractionofLight");        
        SetSectionContents(buttonIndex);
        EnableSection3UI();
    }
    /// <summary>
    /// Refraction section: two buttons each set a pair of media and a matching slider range, and
    /// the slider rotates the laser arc.
    /// </summary>
    void EnableSection3UI()
    {
        sec3RefractionofLightController = contentSections[2].GetComponent<Sec3RefractionofLightController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");
        // The slider starts at the controller's current laser arc value until one of the medium
        // buttons resets it.
        variableSliderR.value = sec3RefractionofLightController.GetLazerArcVal();

        defButton.clicked += () => Definition(definitionLabel, sec3RefractionofLightController.definition);
        variable1DefButton.clicked += () =>
        { 
            // First medium pair: the slider spans -40 to 20 and starts at -40, and the refractive
            // indices are 1.0 into 1.5.
            variableSliderR.lowValue = -40f;
            variableSliderR.highValue = 20f;
            variableSliderR.value = variableSliderR.lowValue;
            sec3RefractionofLightController.RefractionController.SetMediumRefractionIndexValue(1.0f, 1.5f);
        };
        variable2DefButton.clicked += () =>
        {
            // The second pair reverses the media, 1.5 into 1.0, and the slider range runs from 117
            // toward 50, starting at 117.
            variableSliderR.lowValue = 117f;
            variableSliderR.highValue = 50f;
            variableSliderR.value = variableSliderR.lowValue;
            sec3RefractionofLightController.RefractionController.SetMediumRefractionIndexValue(1.5f, 1.0f);
        };
        // Slider changes only rotate the arc; the refractive indices stay as the last medium
        // button left them.
        variableSliderR.RegisterCallback<ChangeEvent<float> >(evt =>
        {
            float value = evt.newValue;
            sec3RefractionofLightController.SetArcTransform(value);
        });
    }

    async Task ConfigSection4(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec4Image");        
        SetSectionContents(buttonIndex);
        EnableSection4UI();       
    }

    /// <summary>
    /// Image section: two buttons switch between a real-image setup and a virtual-image setup, each
    /// with its own slider range. The slider moves the object for whichever type is current.
    /// </summary>
    void EnableSection4UI()
    {
        
        sec4ImageController = contentSections[3].GetComponent<Sec4ImageController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");
        variableSliderR.RegisterCallback<ChangeEvent<float> >(evt =>
        {
            float value = evt.newValue;
            // Virtual images accept every slider value. Real images accept a value only while it
            // is below half the high bound; with the real range -15 to 5 the cutoff is 2.5, so 2
            // moves the object and 3 is ignored.
            if (this.sec4ImageController.ImageType == ImageType.Virtual ) this.sec4ImageController.VirtualImage.SetObjectDistanceFromStraightMirror(value);
            if (value < variableSliderR.highValue/2 && this.sec4ImageController.ImageType == ImageType.Real) this.sec4ImageController.RealImage.SetObjectDistanceFromCurvedMirror(value,variableSliderR.lowValue,variableSliderR.highValue,true);
        });
        // Registers a ClickEvent callback instead of using the clicked event, but it still routes
        // through the shared Definition helper.
        defButton.RegisterCallback<ClickEvent>(evt => Definition(definitionLabel, sec4ImageController.definition));
        // Real mode activates the real-image object, deactivates the virtual one and sets the
        // slider to -15 to 5; the slider's current value is left as it was.
        variable1DefButton.clicked += () => {
            Definition(definitionLabel, sec4ImageController.realImageDef);
            this.sec4ImageController.SetCurrentImageType(ImageType.Real);
            this.sec4ImageController.RealImage.gameObject.SetActive(true);
            this.sec4ImageController.VirtualImage.gameObject.SetActive(false);
            // Sets the min and max slider value for real image controller
            variableSliderR.lowValue = -15f;
            variableSliderR.highValue = 5f;

            };
        // Virtual mode swaps the active objects the other way and uses a range of -10 to 0.
        variable2DefButton.clicked += () => {
            Definition(definitionLabel, sec4ImageController.virtualImageDef);
            this.sec4ImageController.SetCurrentImageType(ImageType.Virtual);
            this.sec4ImageController.RealImage.gameObject.SetActive(false);
            this.sec4ImageController.VirtualImage.gameObject.SetActive(true);
            // Sets the min and max slider value for virtual image controller
            variableSliderR.lowValue = -10f;
            variableSliderR.highValue = 0f;
        };
    }

    async Task ConfigSection5(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec5RefractiveIndex");        
        SetSectionContents(buttonIndex);
        EnableSection5UI();
    }
    /// <summary>
    /// Refractive index section: one slider rotates the laser arc, and three extra buttons each
    /// show a different text without changing the scene.
    /// </summary>
    void EnableSection5UI()
    {
        sec5RefractiveIndexController = contentSections[4].GetComponent<Sec5RefractiveIndexController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        Button variable3DefButton = root.Q<Button>("variable3DefButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");
		variableSliderR.value = sec5RefractiveIndexController.GetLazerArcVal();
        // The range runs from 110 toward 80, and the slider starts at 110, its low end.
        variableSliderR.lowValue = 110;
        variableSliderR.highValue = 80;
        variableSliderR.value = variableSliderR.lowValue;

        variableSliderR.RegisterCallback<ChangeEvent<float> >(evt =>
        {
            float value = evt.newValue;
            sec5RefractiveIndexController.SetArcTransform(value);
        });
        defButton.clicked += () => Definition(definitionLabel, sec5RefractiveIndexController.definition);
        variable1DefButton.clicked += () => Definition(definitionLabel, sec5RefractiveIndexController.relativeRefractionDef);
        variable2DefButton.clicked += () => Definition(definitionLabel, sec5RefractiveIndexController.absoluteRefractionDef);
        variable3DefButton.clicked += () => Definition(definitionLabel, sec5RefractiveIndexController.refractivenSpeedofLightDef);
    }

    async Task ConfigSection6(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec6SnellOrIbnSahlIsLaw");        
        SetSectionContents(buttonIndex);
        EnableSection6UI();
    }
    /// <summary>
    /// Snell's law section: uses the same arc slider setup as the refractive index section, running
    /// from 110 toward 80 and starting at 110, plus a single definition button.
    /// </summary>
    void EnableSection6UI()
    {
        sec6SnellOrIbnSahlIsLawController = contentSections[5].GetComponent<Sec6SnellOrIbnSahlIsLawController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");
        variableSliderR.value = sec6SnellOrIbnSahlIsLawController.GetLazerArcVal();
        variableSliderR.lowValue = 110;
        variableSliderR.highValue = 80;
        variableSliderR.value = variableSliderR.lowValue;

        variableSliderR.RegisterCallback<ChangeEvent<float> >(evt =>
        {
            float value = evt.newValue;
            sec6SnellOrIbnSahlIsLawController.SetArcTransform(value);
        });

        defButton.clicked += () => Definition(definitionLabel, sec6SnellOrIbnSahlIsLawController.definition);

    }

    async Task ConfigSection7(int buttonIndex) 
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec7CriticalAngleandTotalInternalReflection");        
        SetSectionContents(buttonIndex);
        EnableSection7UI();
    }
    /// <summary>
    /// Critical angle section: the slider runs from 117 toward 50, starts at 117 and rotates the
    /// arc. The two buttons show the critical-angle and total-reflection texts.
    /// </summary>
    void EnableSection7UI()
    {
        sec7CriticalAngleandTotalInternalReflectionController = contentSections[6].GetComponent<Sec7CriticalAngleandTotalInternalReflectionController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");
        variableSliderR.lowValue = 117;
        variableSliderR.highValue = 50;
        variableSliderR.value = variableSliderR.lowValue;

        defButton.clicked += () => Definition(definitionLabel, sec7CriticalAngleandTotalInternalReflectionController.criticalAngleDefinition);
        variable1DefButton.clicked += () => Definition(definitionLabel, sec7CriticalAngleandTotalInternalReflectionController.totalReflectionDefinition);
        variableSliderR.RegisterCallback<ChangeEvent<float> >(evt =>
        {
            float value = evt.newValue;
            sec7CriticalAngleandTotalInternalReflectionController.SetArcTransform(value);  
        });
    }

    async Task ConfigSection8(int buttonIndex) 
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec8FermatsPrinciple");        
        SetSectionContents(buttonIndex);
        EnableSection8UI();
    }
    /// <summary>
    /// Fermat's principle section: only the definition button is wired.
    /// </summary>
    void EnableSection8UI()
    {
        sec8FermatsPrincipleController = contentSections[7].GetComponent<Sec8FermatsPrincipleController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");

        defButton.clicked += () => Definition(definitionLabel, sec8FermatsPrincipleController.definition);
    }

    async Task ConfigSection9(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec9Prism");
        SetSectionContents(buttonIndex);
        EnableSection9UI();
    }
    /// <summary>
    /// Prism section: the slider is hidden, and five buttons each show a text without changing the
    /// scene.
    /// </summary>
    void EnableSection9UI()
    {
        sec9PrismController = contentSections[8].GetComponent<Sec9PrismController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        Button variable3DefButton = root.Q<Button>("variable3DefButton");
        Button variable4DefButton = root.Q<Button>("variable4DefButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");
        variableSliderR.style.visibility = Visibility.Hidden;

        defButton.clicked += () => Definition(definitionLabel, sec9PrismController.definition);
        variable1DefButton.clicked += () => Definition(definitionLabel, sec9PrismController.minimumDeviationAnglePrismDef);
        variable2DefButton.clicked += () => Definition(definitionLabel, sec9PrismController.dispersonOfLightPrismDef);
        variable3DefButton.clicked += () => Definition(definitionLabel, sec9PrismController.spectrumOfPrismDef);
        variable4DefButton.clicked += () => Definition(definitionLabel, sec9PrismController.refractionOfLightOnPrismDef);

    }
    
    async Task ConfigSection10(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec10Lens");        
        SetSectionContents(buttonIndex);
        EnableSection10UI();
    }
    
    /// <summary>
    /// Lens section: two parent buttons, convex and concave, each reveal three sub-type buttons.
    /// Every button selects a lens status index: 0 to 2 for the convex family and 3 to 5 for the
    /// concave family.
    /// </summary>
    void EnableSection10UI()
    {
        sec10LensController = contentSections[9].GetComponent<Sec10LensController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable3DefButton = root.Q<Button>("variable3DefButton");
        Button variable4DefButton = root.Q<Button>("variable4DefButton");
        Button variable5DefButton = root.Q<Button>("variable5DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        Button variable6DefButton = root.Q<Button>("variable6DefButton");
        Button variable7DefButton = root.Q<Button>("variable7DefButton");
        Button variable8DefButton = root.Q<Button>("variable8DefButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");

        //Initialize
        RulebasedExecute(DisplayStyle.None, DisplayStyle.None);
        

        defButton.clicked += () => Definition(definitionLabel, sec10LensController.definition);
        // The convex parent selects status 0, the same as the bi-convex sub-button, and opens only
        // the convex sub-buttons while closing the concave ones.
        variable1DefButton.clicked += () => {
            Definition(definitionLabel, sec10LensController.convexLensDef);
            // This is used to make the convex specific button visible and hide
            DisplayStyle whichDefButtonToSee = definitionLabel.style.visibility == Visibility.Visible ? DisplayStyle.Flex : DisplayStyle.None;
            RulebasedExecute(whichDefButtonToSee, DisplayStyle.None);
            sec10LensController.SetLensesStatus(0);
        };
        variable3DefButton.clicked += () => {
            Definition(definitionLabel, sec10LensController.biConvexLensDef);
            sec10LensController.SetLensesStatus(0);
        };
        variable4DefButton.clicked += () => {
            Definition(definitionLabel, sec10LensController.planoConvexLensDef);
            sec10LensController.SetLensesStatus(1);
        };
        variable5DefButton.clicked += () => {
            Definition(definitionLabel, sec10LensController.concavoConvexLensDef);
            sec10LensController.SetLensesStatus(2);
        };
        // The concave parent selects status 3, the same as the bi-concave sub-button, and opens
        // only the concave sub-buttons while closing the convex ones.
        variable2DefButton.clicked += () => {
            Definition(definitionLabel, sec10LensController.concaveLensDef);
            // This is used to make the concave specific button visible and hide
            DisplayStyle whichDefButtonToSee = definitionLabel.style.visibility == Visibility.Visible ? DisplayStyle.Flex : DisplayStyle.None;
            RulebasedExecute(DisplayStyle.None, whichDefButtonToSee);
            sec10LensController.SetLensesStatus(3);
        };
        variable6DefButton.clicked += () => {
            Definition(definitionLabel, sec10LensController.biConcaveLensDef);
            sec10LensController.SetLensesStatus(3);
        };
        variable7DefButton.clicked += () => {
            Definition(definitionLabel, sec10LensController.planoConcaveLensDef);
            sec10LensController.SetLensesStatus(4);
        };
        variable8DefButton.clicked += () => {
            Definition(definitionLabel, sec10LensController.convexoConcaveLensDef);
            sec10LensController.SetLensesStatus(5);
        };

        // Calling this with None for both groups, as at setup, collapses all six sub-buttons. Each
        // parent click opens its own group only when the label is visible after the toggle.
        void RulebasedExecute(DisplayStyle dStyleID1, DisplayStyle dStyleID2)
        {
            //dStyleID1 is used to show the convex lens and dStyleID2 is used to show concave lens
            variable3DefButton.style.display = dStyleID1;
            variable4DefButton.style.display = dStyleID1;
            variable5DefButton.style.display = dStyleID1;
            variable6DefButton.style.display = dStyleID2;
            variable7DefButton.style.display = dStyleID2;
            variable8DefButton.style.display = dStyleID2;
        }

    }
    
    /// <summary>
    /// The camera turns orthographic only after the content is loaded and wired, which overrides
    /// the perspective reset done in SetASection.
    /// </summary>
    async Task ConfigSection11(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec11SomeEssentialQuantitiesRelatedtoLens");
        SetSectionContents(buttonIndex);
        EnableSection11UI();
        Camera.main.orthographic = true;
    }

    /// <summary>
    /// Lens quantities section: ten buttons each show a text and select property status 0 to 9, in
    /// the order the handlers are listed. The first and second principal focus buttons stay hidden
    /// until the principal-focus button reveals them.
    /// </summary>
    void EnableSection11UI()
    {
        sec11SomeEssentialQuantitiesRelatedtoLensController = contentSections[10].GetComponent<Sec11SomeEssentialQuantitiesRelatedtoLensController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable3DefButton = root.Q<Button>("variable3DefButton");
        Button variable4DefButton = root.Q<Button>("variable4DefButton");
        Button variable5DefButton = root.Q<Button>("variable5DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        // These two local names differ from the element names: they hold the elements named
        // variable6DefButton and variable7DefButton.
        Button before_variable6DefButton = root.Q<Button>("variable6DefButton");
        Button before_variable7DefButton = root.Q<Button>("variable7DefButton");
        Button variable8DefButton = root.Q<Button>("variable8DefButton");
        Button variable9DefButton = root.Q<Button>("variable9DefButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");

        RuleBaseExecute(DisplayStyle.None);

        defButton.clicked += () => {
            Definition(definitionLabel, sec11SomeEssentialQuantitiesRelatedtoLensController.sidesOfLens);
            sec11SomeEssentialQuantitiesRelatedtoLensController.SetLensesPropertyStatus(0);
        };
        variable1DefButton.clicked += () => {
            Definition(definitionLabel, sec11SomeEssentialQuantitiesRelatedtoLensController.centerOfCurveture);
            sec11SomeEssentialQuantitiesRelatedtoLensController.SetLensesPropertyStatus(1);
        };
        variable3DefButton.clicked += () => {
            Definition(definitionLabel, sec11SomeEssentialQuantitiesRelatedtoLensController.radiusofCurvature);
            sec11SomeEssentialQuantitiesRelatedtoLensController.SetLensesPropertyStatus(2);
        };
        variable4DefButton.clicked += () => { 
            Definition(definitionLabel, sec11SomeEssentialQuantitiesRelatedtoLensController.principalAxis);
            sec11SomeEssentialQuantitiesRelatedtoLensController.SetLensesPropertyStatus(3);
        };
        // Principal focus (status 4) shows the first and second focus buttons (statuses 5 and 6)
        // while the label is visible after the toggle, and hides them otherwise.
        variable5DefButton.clicked += () => 
        {
            Definition(definitionLabel, sec11SomeEssentialQuantitiesRelatedtoLensController.principalFocus);
            DisplayStyle whichDefButtonToSee = definitionLabel.style.visibility == Visibility.Visible ? DisplayStyle.Flex : DisplayStyle.None;
            RuleBaseExecute(whichDefButtonToSee);
            sec11SomeEssentialQuantitiesRelatedtoLensController.SetLensesPropertyStatus(4);
        };
        variable2DefButton.clicked += () => {
            Definition(definitionLabel, sec11SomeEssentialQuantitiesRelatedtoLensController.firstPrincipalFocus);
            sec11SomeEssentialQuantitiesRelatedtoLensController.SetLensesPropertyStatus(5);
        };
        before_variable6DefButton.clicked += () => {
            Definition(definitionLabel, sec11SomeEssentialQuantitiesRelatedtoLensController.secondPrincipalFocus);
            sec11SomeEssentialQuantitiesRelatedtoLensController.SetLensesPropertyStatus(6);
        };
        before_variable7DefButton.clicked += () => {
            Definition(definitionLabel, sec11SomeEssentialQuantitiesRelatedtoLensController.aperture);
            sec11SomeEssentialQuantitiesRelatedtoLensController.SetLensesPropertyStatus(7);
        };
        variable8DefButton.clicked += () => {
            Definition(definitionLabel, sec11SomeEssentialQuantitiesRelatedtoLensController.opticalCenter);
            sec11SomeEssentialQuantitiesRelatedtoLensController.SetLensesPropertyStatus(8);
        };
        variable9DefButton.clicked += () => {
            Definition(definitionLabel, sec11SomeEssentialQuantitiesRelatedtoLensController.focalLength);
            sec11SomeEssentialQuantitiesRelatedtoLensController.SetLensesPropertyStatus(9);
        };

        // Controls only two buttons: variable2DefButton and the element named variable6DefButton.
        void RuleBaseExecute(DisplayStyle visibility)
        {
            variable2DefButton.style.display = visibility;
            before_variable6DefButton.style.display = visibility;
        }
    }
    
    async Task ConfigSection12(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec12SignConvention");
        SetSectionContents(buttonIndex);
        EnableSection12UI();
    }
    /// <summary>
    /// Sign convention section: six buttons, each showing one text (the definition and rules 1 to
    /// 5); no scene state changes.
    /// </summary>
    void EnableSection12UI()
    {
        sec12SignConventionController = contentSections[11].GetComponent<Sec12SignConventionController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        Button variable3DefButton = root.Q<Button>("variable3DefButton");
        Button variable4DefButton = root.Q<Button>("variable4DefButton");
        Button variable5DefButton = root.Q<Button>("variable5DefButton");

        defButton.clicked += () => Definition(definitionLabel, sec12SignConventionController.definition);
        variable1DefButton.clicked += () => Definition(definitionLabel, sec12SignConventionController.rulesDef1);
        variable2DefButton.clicked += () => Definition(definitionLabel, sec12SignConventionController.rulesDef2);
        variable3DefButton.clicked += () => Definition(definitionLabel, sec12SignConventionController.rulesDef3);
        variable4DefButton.clicked += () => Definition(definitionLabel, sec12SignConventionController.rulesDef4);
        variable5DefButton.clicked += () => Definition(definitionLabel, sec12SignConventionController.rulesDef5);

    }
   
    async Task ConfigSection13(int buttonIndex)
    {
       
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec13Refractionoflightatasphericalsurface");
        SetSectionContents(buttonIndex);
        EnableSection13UI();
        Camera.main.orthographic = true;
    }
    /// <summary>
    /// Spherical surface section: the slider starts at 1.5, and each change sets the lens radius.
    /// </summary>
    void EnableSection13UI()
    {
        sec13RefractionoflightatasphericalsurfaceController = contentSections[12].GetComponent<Sec13RefractionoflightatasphericalsurfaceController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");
        variableSliderR.value = 1.5f;

        defButton.clicked += () => Definition(definitionLabel, sec13RefractionoflightatasphericalsurfaceController.definition);
        variableSliderR.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float value = evt.newValue;
            sec13RefractionoflightatasphericalsurfaceController.SetLensRadius(value);
        });
    }

    /// <summary>
    /// The |= with a local that is always true leaves orthographic mode on after loading, the same
    /// result as the plain assignment used in sections 15, 16 and 18.
    /// </summary>
    async Task ConfigSection14(int buttonIndex)
    {
        bool sectionSpecificActiveStatus = true;
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec14LensMakersFormula");
        SetSectionContents(buttonIndex);
        EnableSection14UI();
        Camera.main.orthographic |= sectionSpecificActiveStatus;
    }
    /// <summary>
    /// Lens maker's formula section: the slider starts at 4 and sets the lens radius, and the
    /// toggle's new value is passed as whether the object is at infinity.
    /// </summary>
    void EnableSection14UI()
    {
        sec14LensMakersFormulaController = contentSections[13].GetComponent<Sec14LensMakersFormulaController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Toggle variableToggle = root.Q<Toggle>("variableToggle");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");
        variableSliderR.value = 4f;

        defButton.clicked += () => Definition(definitionLabel, sec14LensMakersFormulaController.definition);
        variableSliderR.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float value = evt.newValue;
            sec14LensMakersFormulaController.SetLensRadius(value);
        });
        variableToggle.RegisterValueChangedCallback((bVal) =>
        {
            sec14LensMakersFormulaController.SetObjAtInfinity(isAtInfinity: bVal.newValue);
        });

    }

    async Task ConfigSection15(int buttonIndex) 
    {
        bool sectionSpecificActiveStatus = true;
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec15RayDiagramofLens");
        SetSectionContents(buttonIndex);
        EnableSection15UI();
        Camera.main.orthographic = sectionSpecificActiveStatus;
    }
    /// <summary>
    /// Ray diagram section: the four buttons show their texts and select ray diagrams 0 to 3, in
    /// the order the handlers are listed.
    /// </summary>
    void EnableSection15UI()
    {
        sec15RayDiagramofLensController = contentSections[14].GetComponent<Sec15RayDiagramofLensController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        Button variable3DefButton = root.Q<Button>("variable3DefButton");
        defButton.clicked += () => {
            Definition(definitionLabel, sec15RayDiagramofLensController.definition);
            sec15RayDiagramofLensController.SetRayDiagram(rayID: 0);
        };
        variable1DefButton.clicked += () =>
        {
            Definition(definitionLabel, sec15RayDiagramofLensController.centralDef);
            sec15RayDiagramofLensController.SetRayDiagram(rayID: 1);
        };
        variable2DefButton.clicked += () =>
        {
            Definition(definitionLabel, sec15RayDiagramofLensController.mainAxisDef);
            sec15RayDiagramofLensController.SetRayDiagram(rayID: 2);
        };
        variable3DefButton.clicked += () =>
        {
            Definition(definitionLabel, sec15RayDiagramofLensController.focalPointDef);
            sec15RayDiagramofLensController.SetRayDiagram(rayID: 3);
        };
    }

    async Task ConfigSection16(int buttonIndex)
    {
        bool sectionSpecificActiveStatus = true;

        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec16ImageFormedbyLens");        
        SetSectionContents(buttonIndex);
        EnableSection16UI();
        Camera.main.orthographic = sectionSpecificActiveStatus;
    }
    /// <summary>
    /// Image by lens section: the concave (variable2) and convex (variable3) buttons set the lens
    /// type, reset to ray diagram 0 and reveal their own ray buttons. Concave reveals two buttons
    /// (rays 1 and 2) and convex reveals six (rays 3 to 8).
    /// </summary>
    void EnableSection16UI()
    {
        sec16ImageFormedbyLensController = contentSections[15].GetComponent<Sec16ImageFormedbyLensController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable12DefButton = root.Q<Button>("variable12DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        Button variable5DefButton = root.Q<Button>("variable5DefButton");
        Button variable6DefButton = root.Q<Button>("variable6DefButton");
        Button variable3DefButton = root.Q<Button>("variable3DefButton");
        Button variable4DefButton = root.Q<Button>("variable4DefButton");
        Button variable7DefButton = root.Q<Button>("variable7DefButton");
        Button variable8DefButton = root.Q<Button>("variable8DefButton");
        Button variable9DefButton = root.Q<Button>("variable9DefButton");
        Button variable10DefButton = root.Q<Button>("variable10DefButton");
        Button variable11DefButton = root.Q<Button>("variable11DefButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");

        RuleBaseExecute(DisplayStyle.None,DisplayStyle.None);

        defButton.clicked += () => Definition(definitionLabel, sec16ImageFormedbyLensController.definition);
        variable1DefButton.clicked += () => Definition(definitionLabel, sec16ImageFormedbyLensController.imagePosDef);
        variable12DefButton.clicked += () => Definition(definitionLabel, sec16ImageFormedbyLensController.genLawOfLens);
        variable2DefButton.clicked += () => { 
            Definition(definitionLabel, sec16ImageFormedbyLensController.concaveDef);
            // Visibility is read after Definition, so the concave ray buttons appear only while
            // the label is shown; the convex group is collapsed either way.
            DisplayStyle whichDefButtonToSee = definitionLabel.style.visibility == Visibility.Visible ? DisplayStyle.Flex : DisplayStyle.None;
            RuleBaseExecute(whichDefButtonToSee, DisplayStyle.None);
            sec16ImageFormedbyLensController.SetCurrentLensType(LensType.Concave);
            sec16ImageFormedbyLensController.SetRayDiagram(rayID:0);
        };
        // Ray buttons change only the diagram, not the lens type. They can be reached only after
        // their lens button has revealed them.
        variable5DefButton.clicked += () => sec16ImageFormedbyLensController.SetRayDiagram(rayID:1);
        variable6DefButton.clicked += () => sec16ImageFormedbyLensController.SetRayDiagram(rayID:2);
        variable3DefButton.clicked += () => {
            Definition(definitionLabel, sec16ImageFormedbyLensController.convexDef);
            DisplayStyle whichDefButtonToSee = definitionLabel.style.visibility == Visibility.Visible ? DisplayStyle.Flex : DisplayStyle.None;
            RuleBaseExecute(DisplayStyle.None, whichDefButtonToSee);
            sec16ImageFormedbyLensController.SetCurrentLensType(LensType.Convex);
            sec16ImageFormedbyLensController.SetRayDiagram(rayID: 0);
        };
        variable4DefButton.clicked += () =>  sec16ImageFormedbyLensController.SetRayDiagram(rayID: 3);
        variable7DefButton.clicked += () =>  sec16ImageFormedbyLensController.SetRayDiagram(rayID: 4);
        variable8DefButton.clicked += () =>  sec16ImageFormedbyLensController.SetRayDiagram(rayID: 5);
        variable9DefButton.clicked += () =>  sec16ImageFormedbyLensController.SetRayDiagram(rayID: 6);
        variable10DefButton.clicked += () => sec16ImageFormedbyLensController.SetRayDiagram(rayID: 7);
        variable11DefButton.clicked += () => sec16ImageFormedbyLensController.SetRayDiagram(rayID: 8);


        // The first argument controls the concave ray buttons 5 and 6, and the second controls the
        // convex ones, 4 and 7 to 11. Passing None for both at setup hides all of them.
        void RuleBaseExecute(DisplayStyle dStyleID1, DisplayStyle dStyleID2)
        {
            variable5DefButton.style.display = dStyleID1;
            variable6DefButton.style.display = dStyleID1;
            variable4DefButton.style.display = dStyleID2;
            variable7DefButton.style.display = dStyleID2;
            variable8DefButton.style.display = dStyleID2;
            variable9DefButton.style.display = dStyleID2;
            variable10DefButton.style.display = dStyleID2;
            variable11DefButton.style.display = dStyleID2;
        }
    }
   
    async Task ConfigSection17(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec17GeneralLensEquation");
        SetSectionContents(buttonIndex);
        EnableSection17UI();
    }
    
    /// <summary>
    /// General lens equation section: only the definition button is wired.
    /// </summary>
    void EnableSection17UI()
    {
        sec17GeneralLensEquationController = contentSections[16].GetComponent<Sec17GeneralLensEquationController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");

        defButton.clicked += () => Definition(definitionLabel, sec17GeneralLensEquationController.definition);
    }

    async Task ConfigSection18(int buttonIndex)
    {
        bool sectionSpecificActiveStatus = true;
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec18PowerofaLens");
        SetSectionContents(buttonIndex);
        EnableSection18UI();
        Camera.main.orthographic = sectionSpecificActiveStatus;
    }
    /// <summary>
    /// Power of a lens section: the definition button here is named definitionButton, as in section
    /// 1, not defButton. The slider starts at 4 and sets the lens radius.
    /// </summary>
    void EnableSection18UI()
    {
        sec18PowerofaLensController = contentSections[17].GetComponent<Sec18PowerofaLensController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("definitionButton");
        Slider variableSliderR = root.Q<Slider>("variableSliderR");
        variableSliderR.value = 4f;

        definitionButton.clicked += () => Definition(definitionLabel, sec18PowerofaLensController.definition);
        variableSliderR.RegisterCallback<ChangeEvent<float>>(evt =>
        {
            float value = evt.newValue;
            sec18PowerofaLensController.SetLensRadius(value);
        });
    }
    
    async Task ConfigSection19(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch6Sec19VisionAidsandOpticalInstruments");        
        SetSectionContents(buttonIndex);
        EnableSection19UI();
    }

    /// <summary>
    /// Vision aids section: five buttons each show a text and select aid object 0 to 4, in the
    /// order the handlers are listed.
    /// </summary>
    void EnableSection19UI()
    {
        sec19VisionAidsandOpticalInstrumentsController = contentSections[18].GetComponent<Sec19VisionAidsandOpticalInstrumentsController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button defButton = root.Q<Button>("defButton");
        Button variable1DefButton = root.Q<Button>("variable1DefButton");
        Button variable2DefButton = root.Q<Button>("variable2DefButton");
        Button variable3DefButton = root.Q<Button>("variable3DefButton");
        Button variable4DefButton = root.Q<Button>("variable4DefButton");

        defButton.clicked += () => {
            Definition(definitionLabel, sec19VisionAidsandOpticalInstrumentsController.simpleMicroDef);
            sec19VisionAidsandOpticalInstrumentsController.SetCurrentAidObj(0);
        };
        variable1DefButton.clicked += () => {
            Definition(definitionLabel, sec19VisionAidsandOpticalInstrumentsController.complexMicroDef);
            sec19VisionAidsandOpticalInstrumentsController.SetCurrentAidObj(1);
        };
        variable2DefButton.clicked += () => {
            Definition(definitionLabel, sec19VisionAidsandOpticalInstrumentsController.teliscopeDef);
            sec19VisionAidsandOpticalInstrumentsController.SetCurrentAidObj(2);
            };
        variable3DefButton.clicked += () => {
            Definition(definitionLabel, sec19VisionAidsandOpticalInstrumentsController.astronomicTeliscopeDef);
            sec19VisionAidsandOpticalInstrumentsController.SetCurrentAidObj(3);
            };
        variable4DefButton.clicked += () => {
            Definition(definitionLabel, sec19VisionAidsandOpticalInstrumentsController.reflectingTeliscopeDef);
            sec19VisionAidsandOpticalInstrumentsController.SetCurrentAidObj(4);
            };
    }
    
    /// <summary>
    /// Shared by every section. ShowHideDefinition runs on the label before its text is set, so
    /// callers that read the label's visibility afterwards see the state this call produced.
    /// </summary>
    private void Definition(Label definitionLebel, string definition)
    {
        ShowHideDefinition(definitionLebel);
        definitionLebel.text = definition;
    }    
}
#endregion
