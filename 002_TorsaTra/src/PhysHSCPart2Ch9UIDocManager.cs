/*
 * Drives chapter 9 of the physics course. It follows the chapter manager's section changes, or
 * picks a starting section itself, and for each section sets the camera projection, loads that
 * section's content asset from the "Ch9/" folder, and shows it. For sections that have their own
 * buttons, it then takes the controller component from the loaded content object and attaches
 * click handlers to named buttons in root. Those handlers pass definition text to the shared label
 * and call the controller. selectedButtonIndex keeps the same section from being configured twice
 * in a row.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;
public class PhysHSCPart2Ch9UIDocManager : ChapterUIDocManagerParent
{
    /// <summary>
    /// Prefix joined to every section asset name in the ConfigSection methods.
    /// </summary>
    private static string FILE_PATH = "Ch9/";

    //==============================================================//
    #region Section Controllers
    private ThompsonModelController thompsonModelController; 
    private RutherfordsModelController rutherfordsModelController; 
    private BohrsAtomModelController  bohrsAtomModelController; 
    private RadioactiveDecayGraph2  radioactiveDecayGraph; 
    private RadioactivityController   radioactivityController; 
    private TypesOfRadioActiveRay   typesOfRadioActiveRay; 
    private NuclearEnergeticsController nuclearEnergeticsController;
    private NuclearReactionController nuclearReactionController;
    private ChainReactionController chainReactionController;
    private NuclearReactorController nuclearReactorController;
    #endregion
    //==============================================================//

    [SerializeField] private PhysSSCHSCChapterManager PhysSSCHSCChapterManager;
    /// <summary>
    /// Chooses the start path: true waits a frame and opens the chapter manager's initial section,
    /// false configures section 1 directly.
    /// </summary>
    [SerializeField] private bool useUGUI = true;

    //==============================================================//

    private int selectedButtonIndex = -1;
    //==============================================================//

    #region Supporting MonoBehaviour Callbacks
    private void Awake()
    {
        // Falls back to a component on the same GameObject. OnEnable and OnDisable use the field
        // without a null check, so one must exist by then.
        if (PhysSSCHSCChapterManager == null)
        {
            PhysSSCHSCChapterManager = GetComponent<PhysSSCHSCChapterManager>();
        }
    }

    private void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable, so a disabled manager stops reacting to
        // section changes.
        PhysSSCHSCChapterManager.onSectionChanged += OnSectionChanged;
    }

    /// <summary>
    /// The chapter manager reports sections by index; SetASection_ByIndex turns the index into a
    /// name before SetASection runs.
    /// </summary>
    private void OnSectionChanged(int sectionIndex)
    {
        SetASection_ByIndex(sectionIndex);
    }
    #endregion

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
    /// Calls ConfigSection1 directly, skipping SetASection, so selectedButtonIndex stays -1. A
    /// later SetASection for index 0 therefore loads section 1 again.
    /// </summary>
    private void Start_UIToolkit()
    {
        InitAChapter();
        ConfigSection1(0);
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    private System.Collections.IEnumerator Start_UGUI()
    {
        // One frame lets other components finish their own Start before the initial section index
        // is read.
        yield return null; // wait 1 frame

        InitAChapter();
        SetASection_ByIndex(PhysSSCHSCChapterManager.CurrentInitSectionIndex());
        // Stops every coroutine started on this component, this one included.
        StopAllCoroutines();
    }
    
    /// <summary>
    /// Out-of-range indices are ignored. With 13 section names, index 13 or -1 changes nothing.
    /// </summary>
    private void SetASection_ByIndex(int buttonIndex)
    {
        if (buttonIndex < 0 || buttonIndex >= sectionNames.Count)
        {
            return;
        }

        SetASection(sectionNames[buttonIndex]);
    }

    private void OnDisable()
    {
        PhysSSCHSCChapterManager.onSectionChanged -= OnSectionChanged;
    }

    /// <summary>
    /// IndexOf gives -1 for an unknown name. At first that equals the initial selectedButtonIndex
    /// and returns early. After a real section is chosen, -1 is stored and no case matches.
    /// </summary>
    protected override void SetASection(string buttonName)
    {
        var buttonIndex = sectionNames.IndexOf(buttonName);
        if (selectedButtonIndex == buttonIndex)
        {
            return;
        }
        selectedButtonIndex = buttonIndex;

        // Index n runs ConfigSection n+1. The returned Task is not awaited, so this method returns
        // while the content is still loading, and the steps after each await run later.
        switch (buttonIndex)
        {
            case 0:     ConfigSection1(buttonIndex);    break;
            case 1:     ConfigSection2(buttonIndex);    break;
            case 2:     ConfigSection3(buttonIndex);    break;
            case 3:     ConfigSection4(buttonIndex);    break;
            case 4:     ConfigSection5(buttonIndex);    break;
            case 5:     ConfigSection6(buttonIndex);    break;
            case 6:     ConfigSection7(buttonIndex);    break;
            case 7:     ConfigSection8(buttonIndex); break;
            case 8:     ConfigSection9(buttonIndex); break;
            case 9:     ConfigSection10(buttonIndex); break;
            case 10:    ConfigSection11(buttonIndex); break;
            case 11:    ConfigSection12(buttonIndex); break;
            case 12:    ConfigSection13(buttonIndex); break;
        }
    }
    //=========================================================//
    #region Contextual Behaviours
    private async Task ConfigSection1(int buttonIndex)
    {
        // Section 1 is the only one using an orthographic camera; every other section switches to
        // perspective.
        SetMainCameraToOrthographic();
        // SetSectionContents and the UI wiring come after the await because they use the replaced
        // contents and contentSections[buttonIndex].
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec1ThompsonModel");
        SetSectionContents(buttonIndex);
    }

    private async Task ConfigSection2(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec2AlphaRaysScatteringExperiment");
        SetSectionContents(buttonIndex);
    }

    private async Task ConfigSection3(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec3RutherfordsModel");
        SetSectionContents(buttonIndex);
        ConfigSection3UI(buttonIndex);
    }

    /// <summary>
    /// The solar and atomic buttons hide the start button. Only the drawback button shows it,
    /// together with the atomic model, and the start button runs the drawback animation.
    /// </summary>
    private void ConfigSection3UI(int buttonIndex)
    {
        rutherfordsModelController = contentSections[buttonIndex].GetComponent<RutherfordsModelController>();
        Button solarBtn = root.Q<Button>("solarModelButton");
        Button modelBtn = root.Q<Button>("atomicModelButton");
        Button drawbackBtn = root.Q<Button>("drawbackShowButton");
        Button startButton = root.Q<Button>("startButton");

        solarBtn.clicked += () =>
        {
            rutherfordsModelController.ShowSolarModel();
            startButton.style.visibility = Visibility.Hidden;
        };

        modelBtn.clicked += () =>
        {
            startButton.style.visibility = Visibility.Hidden;
            rutherfordsModelController.ShowAtomicModel();
        };

        drawbackBtn.clicked += () =>
        {
            startButton.style.visibility = Visibility.Visible;
            rutherfordsModelController.ShowAtomicModel();
        };

        startButton.clicked += () =>
        {
            rutherfordsModelController.StartRutherfordsModelDrawbackAnimation();
        };

        // Starts hidden, so the animation can only be started after choosing the drawback view.
        startButton.style.visibility = Visibility.Hidden;
    }

    private async Task ConfigSection4(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec4BohrsAtomicModel");
        SetSectionContents(buttonIndex);
        ConfigSection4UI(buttonIndex);
    }

    /// <summary>
    /// Each postulate button calls ShowHideDefinition, then has the controller show that postulate,
    /// then puts its text in the shared label.
    /// </summary>
    private void ConfigSection4UI(int buttonIndex)
    {
        bohrsAtomModelController = contentSections[buttonIndex].GetComponent<BohrsAtomModelController>();
        Button firstPostulateButton         = root.Q<Button>("firstPostulateButton");
        Button secPostulateButton           = root.Q<Button>("secondPostulateButton");
        Button thirdPostulateButton         = root.Q<Button>("thirdPostulateButton");

        Label definitionLabel = root.Q<Label>("definitionLabel");

        firstPostulateButton.clicked += () =>
        {
            // ShowHideDefinition runs before the label text changes, in every definition handler
            // in this class.
            ShowHideDefinition(definitionLabel);
            bohrsAtomModelController.ShowFirstPostulate();
            definitionLabel.text = bohrsAtomModelController.postulate1;
        };

        secPostulateButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            bohrsAtomModelController.ShowSecondPostulate();
            definitionLabel.text = bohrsAtomModelController.postulate2;
        };

        thirdPostulateButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            bohrsAtomModelController.ShowThirdPostulate();
            definitionLabel.text = bohrsAtomModelController.postulate3;
        };
    }

    private async Task ConfigSection5(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec5EnergyLevels");
        SetSectionContents(buttonIndex);
    }

    private async Task ConfigSection6(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec6StructureOfTheNucleus");
        SetSectionContents(buttonIndex);
    }

    private async Task ConfigSection7(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec7Radioactivity");
        SetSectionContents(buttonIndex);
        ConfigSection7UI(buttonIndex);
    }

    /// <summary>
    /// Three buttons share one label: the general definition, the natural and the artificial
    /// definition texts from the radioactivity controller.
    /// </summary>
    private void ConfigSection7UI(int buttonIndex)
    {
        radioactivityController = contentSections[buttonIndex].GetComponent<RadioactivityController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button definitionButton = root.Q<Button>("definition");
        Button naturalDefButton = root.Q<Button>("naturalDef");
        Button artificialDefButton = root.Q<Button>("artificialDef");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = radioactivityController.definition;
        };
        
        naturalDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = radioactivityController.naturalDef;
        };

        artificialDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = radioactivityController.artificialDef;
        };
    }


    private async Task ConfigSection8(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec8TypesOfRadioactiveRay");
        SetSectionContents(buttonIndex);
        ConfigSection8UI(buttonIndex);
    }

    /// <summary>
    /// Same pattern as section 7 with a fourth button. The alpha, beta and gamma buttons each show
    /// their own definition text.
    /// </summary>
    private void ConfigSection8UI(int buttonIndex)
    {
        typesOfRadioActiveRay = contentSections[buttonIndex].GetComponent<TypesOfRadioActiveRay>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button definitionButton = root.Q<Button>("definition");
        Button alphaDefButton = root.Q<Button>("alphaDef");
        Button betaDefButton = root.Q<Button>("betaDef");
        Button gammaDefButton = root.Q<Button>("gammaDef");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = typesOfRadioActiveRay.definition;
        };
        
        alphaDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = typesOfRadioActiveRay.alphaDef;
        };

        betaDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = typesOfRadioActiveRay.betaDef;
        };

        gammaDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = typesOfRadioActiveRay.gammaDef;
        };
    }

    private async Task ConfigSection9(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec9RadioactiveDecayGraph");
        SetSectionContents(buttonIndex);
        ConfigSection9UI(buttonIndex);
    }

    /// <summary>
    /// This layout names its general button "definitionButton" rather than "definition"; the
    /// half-life and average-life buttons show their texts from the decay graph component.
    /// </summary>
    private void ConfigSection9UI(int buttonIndex)
    {
        radioactiveDecayGraph = contentSections[buttonIndex].GetComponent<RadioactiveDecayGraph2>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button definitionButton = root.Q<Button>("definitionButton");
        Button halfLifeButton = root.Q<Button>("halfLifeButton");
        Button avgLifeButton = root.Q<Button>("avgLifeButton");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = radioactiveDecayGraph.radioactiveDecayDefinition;
        };
        
        halfLifeButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = radioactiveDecayGraph.halfLifeDefinition;
        };

        avgLifeButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = radioactiveDecayGraph.avgLifeDefinition;
        };
    }
    

    private async Task ConfigSection10(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec10NuclearEnergetics");
        SetSectionContents(buttonIndex);
        ConfigSection10UI(buttonIndex);
    }

    /// <summary>
    /// Two buttons show the mass-defect and binding-energy texts from the energetics controller.
    /// </summary>
    private void ConfigSection10UI(int buttonIndex)
    {
        nuclearEnergeticsController = contentSections[buttonIndex].GetComponent<NuclearEnergeticsController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button massDefButton = root.Q<Button>("massDefectDef");
        Button bindEnergyDefButton = root.Q<Button>("bindingEnergyDef");

        massDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = nuclearEnergeticsController.massDefectDef;
        };
        
        bindEnergyDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = nuclearEnergeticsController.bindingEnergyDef;
        };
    }
    

    private async Task ConfigSection11(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec11NuclearReaction");
        SetSectionContents(buttonIndex);
        ConfigSection11UI(buttonIndex);
    }

    /// <summary>
    /// In this layout the buttons named "massDefectDef" and "bindingEnergyDef" act as the fission
    /// and fusion buttons. "reactionButton" shows the general reaction definition.
    /// </summary>
    private void ConfigSection11UI(int buttonIndex)
    {
        nuclearReactionController = contentSections[buttonIndex].GetComponent<NuclearReactionController>();

        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button massDefButton = root.Q<Button>("massDefectDef");
        Button bindEnergyDefButton = root.Q<Button>("bindingEnergyDef");

        Button definitionButton = root.Q<Button>("reactionButton");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = nuclearReactionController.definiton;
        };

        massDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = nuclearReactionController.fissionDef;
            // Also switches the model: 0 shows fission and 1 shows fusion, as SetNuclearReaction
            // maps them.
            nuclearReactionController.SetNuclearReaction(0);
        };
        
        bindEnergyDefButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = nuclearReactionController.fusionDef;
            nuclearReactionController.SetNuclearReaction(1);
        };
    }

    private async Task ConfigSection12(int buttonIndex)
    {
        SetMainCameraToPerspective();
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec12ChainReaction");
        SetSectionContents(buttonIndex);
        ConfigSection12UI(buttonIndex);
    }

    /// <summary>
    /// This section has one button, which shows the chain-reaction definition.
    /// </summary>
    private void ConfigSection12UI(int buttonIndex)
    {
        chainReactionController = contentSections[buttonIndex].GetComponent<ChainReactionController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");
        Button definitionButton = root.Q<Button>("chainReactionDef");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = chainReactionController.chainReactionDef;
        };
    }

    private async Task ConfigSection13(int buttonIndex)
    {
        await ReplaceContentsAsync(FILE_PATH + "PhysPart2Ch9Sec13NuclearReactor");
        SetSectionContents(buttonIndex);
        ConfigSection13UI(buttonIndex);
        // Unlike the other sections, the perspective switch comes after the await and the wiring,
        // so it happens only once loading finishes.
        SetMainCameraToPerspective();
    }

    /// <summary>
    /// The buttons are looked up by names that other sections also use. "massDefectDef" shows the
    /// general text, "bindingEnergyDef" shows the power plant (id 0), and "avgLifeButton" shows the
    /// reactor (id 1).
    /// </summary>
    private void ConfigSection13UI(int buttonIndex)
    {
        nuclearReactorController = contentSections[buttonIndex].GetComponent<NuclearReactorController>();
        Label definitionLabel = root.Q<Label>("definitionLabel");

        Button definitionButton = root.Q<Button>("massDefectDef");
        Button powerPlantButton = root.Q<Button>("bindingEnergyDef");
        Button reactorButton = root.Q<Button>("avgLifeButton");

        definitionButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = nuclearReactorController.definition;
        };

        powerPlantButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = nuclearReactorController.nuclearPowerPlant;
            nuclearReactorController.SetNuclearObjectTransform(0);
        };

        reactorButton.clicked += () =>
        {
            ShowHideDefinition(definitionLabel);
            definitionLabel.text = nuclearReactorController.nuclearReactor;
            nuclearReactorController.SetNuclearObjectTransform(1);
        };
    }
    #endregion
}
