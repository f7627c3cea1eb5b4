/*
 * Builds and drives a chapter screen in UI Toolkit. Once the chapter API manager reports PDF setup
 * complete, it finds the navigation scroll view, fills it with one button per section name, and
 * wires click, hover and horizontal drag-to-scroll. Clicking a nav button marks it selected and
 * calls SetASection, which subclasses fill in to switch content. Content panes are swapped by
 * loading a VisualTreeAsset from Resources and replacing the ContentsAreaRoot element, after which
 * the buttons inside it are rewired for highlighting and sounds. navButtons is kept index-aligned
 * with sectionNames, and the drag handlers share one set of pointer-state fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UI;
using UnityEngine;
using UnityEngine.UIElements;


public class ChapterUIDocManagerParent : MonoBehaviour
{
    public string ChapterName = "";

    [SerializeField] private NavButtonStyle navStyle;

    protected UIDocument uiDocument;

    protected VisualElement root;
    protected ScrollView navScrollView;
    public List<string> sectionNames;

    protected VisualElement section1Info;

    protected Label section1DistanceValue;
    protected Label section1DisplacementValue;
    protected Label sectionTitle;

    protected VisualElement contentsContainer;
    protected VisualTreeAsset contentsAreaAsset;

    public string PRECISION_TEMPLATE = "0.00";


    protected List<Button> currentDocumentButtons = new();
    protected List<Slider> currentDocumentSliders = new();

    protected readonly List<Button> navButtons = new();

    protected Camera mainCamera;

    public List<GameObject> contentSections;

    protected Button tempPreviousSelectedButton;
    protected StyleColor tempPreviousSelectedButtonBGColor;
    protected Color tempPreviousSelectedButtonColor = Color.white;

    Button currentSelectedButton;

    public ChapterAPIManager chapterAPIManager;

    protected PdfDynamicSetup _pdfDynamicSetup;

    /// <summary>
    /// Initialization waits for the PDF setup event instead of running here; the matching
    /// unsubscribe is in OnDestroy.
    /// </summary>
    private void Awake()
    {
        chapterAPIManager.OnPdfSetupComplete += HandlePdfSetup;
    }

    /// <summary>
    /// Shows the nav bar when the event reports true and hides it when false.
    /// </summary>
    private void UIManager_OnDrawingSelected(object sender, bool e)
    {
        navScrollView.style.display = e ? DisplayStyle.Flex : DisplayStyle.None;
    }

    int countB = 0;

    /// <summary>
    /// Run from the component's context menu; logs section names quoted and comma-joined, so [A, B]
    /// prints "A", "B".
    /// </summary>
    [ContextMenu("Extract Solid Bangla")]
    public void TextExtractor()
    {
        Debug.Log(string.Join(", ", sectionNames.ConvertAll(s => $"\"{s}\"")));
    }

    void OnDestroy()
    {
        chapterAPIManager.OnPdfSetupComplete -= HandlePdfSetup;
    }

    public void SetPdfDynamicSetup(PdfDynamicSetup pdfDynamicSetup)
    {
        _pdfDynamicSetup = pdfDynamicSetup;
    }

    /// <summary>
    /// Stores the setup before building the chapter, so it is in place before any section is shown.
    /// </summary>
    protected void HandlePdfSetup(PdfDynamicSetup setup)
    {
        SetPdfDynamicSetup(setup);
        InitAChapter();
    }

    /// <summary>
    /// Nav buttons are created before the drag handlers are attached, because
    /// SetPCMouseDraggingForNavigation only registers on children present at that moment.
    /// </summary>
    protected void InitAChapter()
    {
        mainCamera = Camera.main;

        // Falls back to the ScriptableObject in Resources when no style was assigned in the
        // inspector; every button repaint below needs it.
        if (navStyle == null)
        {
            navStyle = Resources.Load<NavButtonStyle>("ScriptableObj/NavButtonStyleSO");
        }

        UIManager.OnDrawingSelected += UIManager_OnDrawingSelected;

        uiDocument = GetComponent<UIDocument>();
        root = uiDocument.rootVisualElement;

        navScrollView = root.Query<ScrollView>("navScrollView");
        navScrollView.style.overflow = Overflow.Hidden;

        CreateNavigationButtons();

        var passDownContentName = root.Q<Label>("chapterName");

        // Keeps the label's authored text when ChapterName is empty.
        if (passDownContentName != null)
        {
            passDownContentName.text = ChapterName == "" ? passDownContentName.text : ChapterName;
        }

        SetPCMouseDraggingForNavigation();
    }

    /// <summary>
    /// The first button ends up selected. SetCurrentlySelectedButtonsColors records it as
    /// currentSelectedButton, so UpdateNavButtonActiveColor then skips it and paints every other
    /// button inactive.
    /// </summary>
    protected void CreateNavigationButtons()
    {
        navButtons.Clear();
        navScrollView.Clear();

        var maxCount = sectionNames.Count;
        if (maxCount > 0 && navScrollView != null)
        {
            for (var i = 0; i < maxCount; i++)
            {
                navScrollView.Add(NewButton(sectionNames[i]));
            }

            SetCurrentlySelectedButtonsColors(navButtons[0]);

            UpdateNavButtonActiveColor(sectionNames[0]);
        }
    }

    private void ApplyBackground(VisualElement ve, Texture2D tex, Color textColor)
    {
        ve.style.backgroundImage = new StyleBackground(tex);
        ve.style.color = textColor;
        ve.style.backgroundRepeat = new StyleBackgroundRepeat(StyleKeyword.Undefined);
        ve.style.backgroundSize = new StyleBackgroundSize(StyleKeyword.Null);
    }

    /// <summary>
    /// Names longer than 22 characters get auto width. Empty names are hidden but still added to
    /// navButtons, which keeps navButtons[i] matched to sectionNames[i] as
    /// UpdateNavButtonActiveColor requires.
    /// </summary>
    protected Button NewButton(string buttonName)
    {
        var newButton = new Button();
        newButton.text = buttonName;

        if (buttonName.Length > 22)
        {
            newButton.style.width = new StyleLength(StyleKeyword.Auto);
        }


        if (buttonName.Length <= 0)
        {
            newButton.style.display = new StyleEnum<DisplayStyle>(DisplayStyle.None);
        }

        newButton.AddToClassList("nav-button");

        // SetASection runs before the selection repaint, so this button always ends with the
        // selected texture whatever the override paints.
        newButton.clicked += () =>
        {
            SetASection(buttonName);

            SetCurrentlySelectedButtonsColors(newButton);

            Script.Audio.AudioManager.Instance.PlaySfx(SoundType.Click);
        };

        newButton.RegisterCallback<PointerEnterEvent>((evt)=>{
            Script.Audio.AudioManager.Instance.PlaySfx(SoundType.Hover);
        });

        // The note button gets a second click handler, added after the first, so the PDF notes
        // open after the normal section switch.
        if(newButton.text == "নোট"){
            newButton.clicked += () =>
            {
                SetPDFNote();
            };
        }

        navButtons.Add(newButton);

        ApplyBackground(newButton, navStyle.GetInactiveTex(), Color.white);

        return newButton;
    }

    /// <summary>
    /// Hides every content section, shows the last one at unit scale as the notes holder, then
    /// loads the PhysNotes layout into the contents area.
    /// </summary>
    private async Task SetPDFNote(){
        for (int i = 0; i < contentSections.Count; i++)
        {
            contentSections[i].SetActive(false);
        }
        contentSections[contentSections.Count - 1].SetActive(true);
        contentSections[contentSections.Count - 1].transform.localScale = Vector3.one;
        await ReplaceContentsAsync("PhysNotes");
    }

    void FitFontSize(Button button)
    {
        float maxFontSize = 32f;
        float minFontSize = 8f;
        float step = 0.1f;

        for (float size = maxFontSize; size >= minFontSize; size -= step)
        {
            button.style.fontSize = size;
            button.MarkDirtyRepaint();

            button.schedule.Execute(() =>
            {
                var buttonRect = button.contentRect;
                var textRect = button.contentContainer.localBound;

                float width = buttonRect.width;
                float hei = textRect.width;
            }).ExecuteLater(1);
        }
    }

    /// <summary>
    /// Empty hook; subclasses override it to show the content for the clicked section name.
    /// </summary>
    protected virtual void SetASection(string buttonName)
    {
    }

    /// <summary>
    /// Matches by index, so button i is compared against sectionNames[i]. The selected button is
    /// skipped so its selected texture is not replaced by the active one.
    /// </summary>
    protected void UpdateNavButtonActiveColor(string buttonName)
    {
        for (var i = 0; i < navButtons.Count; i++)
        {
            var button = navButtons[i];

            if (button == currentSelectedButton)continue;  

            if (sectionNames[i] == buttonName)
            {
                ApplyBackground(button, navStyle.GetActiveTex(), Color.white);
            }
            else
            {
                ApplyBackground(button, navStyle.GetInactiveTex(), Color.white);
            }
        }
    }

    /// <summary>
    /// GetContentsAreaPrefab returns an already completed task, so this await continues without
    /// yielding. The old root is removed before the new one is added, so the name lookup finds only
    /// the old element. The new buttons are then rewired, and the left, right and main panes get
    /// offsets of 20%, 5% and 3%.
    /// </summary>
    protected async Task ReplaceContentsAsync(string contentsAssetName)
    {
        contentsAreaAsset = await GetContentsAreaPrefab(contentsAssetName);

        var newContentsAreaAsset0 = contentsAreaAsset.CloneTree();

        var newContentsAreaAsset = newContentsAreaAsset0.Q<VisualElement>("ContentsAreaRoot");

        contentsContainer = uiDocument.rootVisualElement.Q<VisualElement>("ContentsArea");

        //Remove the old visual Element
        contentsContainer.Remove(uiDocument.rootVisualElement.Q<VisualElement>("ContentsAreaRoot"));

        //Then add the new Visual Element
        contentsContainer.Add(newContentsAreaAsset);


        SetCurrentDocumentButtons();


        var leftSubMenu = contentsContainer.Q<VisualElement>("subSectionArea");
        var rightSubMenu = contentsContainer.Q<VisualElement>("RightPane");
        var mainMenu = contentsContainer.Q<VisualElement>("MainPane");

        SetLeftSubMenuVisualElementOffset(leftSubMenu);
        SetRightSubMenuVisualElementOffset(rightSubMenu);
        SetMainMenuVisualElementOffset(mainMenu);
    }

    /// <summary>
    /// Wraps a synchronous Resources.Load in a completed Task. It logs an error and yields null for
    /// an empty name or a missing asset.
    /// </summary>
    Task<VisualTreeAsset> GetContentsAreaPrefab(string assetName)
    {
        // Ensure resources are properly named and loaded!

        if (string.IsNullOrEmpty(assetName))
        {
            Debug.LogError("GetContentsAreaPrefab called with null or empty assetName");
            return Task.FromResult<VisualTreeAsset>(null);
        }

        var asset = Resources.Load<VisualTreeAsset>(assetName);
        if (asset == null)
        {
            Debug.LogError($"VisualTreeAsset '{assetName}' not found in Resources. May also have string mismatch");
        }

        return Task.FromResult(asset);
    }

    protected void SetMainCameraToOrthographic()
    {
        mainCamera.orthographic = true;
    }

    protected void SetMainCameraToPerspective()
    {
        mainCamera.orthographic = false;
    }

    protected bool ISCameraProjectionOrthographic()
    {
        return mainCamera.orthographic;
    }


    /// <summary>
    /// Only the inline style is compared. An element whose visibility comes from USS alone has no
    /// inline value and counts as hidden, so the first call shows it and applies the bar styling.
    /// </summary>
    protected void ShowHideDefinition(VisualElement ve)
    {
        if (ve.style.visibility == Visibility.Visible)
        {
            ve.style.visibility = Visibility.Hidden;
        }
        else
        {
            ve.style.visibility = Visibility.Visible;
            SetDefinitionBarStyle(ve);
        }
    }

    void SetDefinitionBarStyle(VisualElement ve)
    {
        ve.style.borderBottomLeftRadius = 5;
        ve.style.borderBottomRightRadius = 5;
        ve.style.borderTopLeftRadius = 5;
        ve.style.borderTopRightRadius = 5;

        ve.style.backgroundColor = new Color(0f, 0f, 0f, 0.5f);
    }

    /// <summary>
    /// Null entries are removed in place, and i is stepped back so the element that slides into
    /// slot i is still visited. contentSectionsIndex therefore indexes the list after nulls are
    /// dropped.
    /// </summary>
    protected void SetSectionContents(int contentSectionsIndex)
    {
        //reset all first
        for (int i = 0; i < contentSections.Count; i++)
        {
            if (contentSections[i] == null)
            {
                contentSections.Remove(contentSections[i]);
                contentSections.ToList();
                i--;
            }
            else
            {
                contentSections[i].SetActive(false);
            }
        }
        //toggle only one
        contentSections[contentSectionsIndex].SetActive(true);
    }

    /// <summary>
    /// Every button in the new content gets click and hover sounds. Only buttons with a non-empty
    /// name that contains none of reset, Reset, Start or start take part in selection highlighting.
    /// The check is case-sensitive, so a name like RESETall is still highlighted.
    /// </summary>
    protected void SetCurrentDocumentButtons()
    {
        currentDocumentButtons.Clear();
        currentDocumentSliders.Clear();

        tempPreviousSelectedButton = null;

        currentDocumentButtons = contentsContainer.Query<Button>().ToList();
        currentDocumentSliders = contentsContainer.Query<Slider>().ToList();

        foreach (var button in currentDocumentButtons)
        {
            button.clicked += () =>
            {
                if (button.name != "" && !button.name.Contains("reset") && !button.name.Contains("Reset") && !button.name.Contains("Start")
                    && !button.name.Contains("start"))
                {
                    SetDocumentSubSectionSelected(button);
                }

                Script.Audio.AudioManager.Instance.PlaySfx(SoundType.Click);
            };

            button.RegisterCallback<PointerEnterEvent>((evt)=>{
                Script.Audio.AudioManager.Instance.PlaySfx(SoundType.Hover);
            });
        }

        foreach (var slider in currentDocumentSliders)
        {
            slider.pageSize = 0;
        }

        foreach (var button in currentDocumentButtons)
        {
            if (button.name != "" && !button.name.Contains("reset") && !button.name.Contains("Reset") && !button.name.Contains("Start")
              && !button.name.Contains("start"))
            {
                ApplyBackground(button, navStyle.GetInactiveTex(), Color.white);
            }
        }
    }

    /// <summary>
    /// currentSelectedButton is set first so later UpdateNavButtonActiveColor calls leave it alone.
    /// Only Button children of the nav content are repainted inactive.
    /// </summary>
    protected void SetCurrentlySelectedButtonsColors(Button button)
    {
        currentSelectedButton = button;

        // resetting color of each buttons
        foreach (var navChild in navScrollView.contentContainer.Children())
        {
            if (navChild is not Button) continue;

            ApplyBackground(navChild as Button, navStyle.GetInactiveTex(), Color.white);
        }

        //using as the same custom style for both principal and document buttons

        ApplyBackground(button, navStyle.GetSelectedTex(), Color.black);
    }

    /// <summary>
    /// Same pattern as the nav bar, limited to document buttons that pass the reset/start name
    /// filter.
    /// </summary>
    protected void SetDocumentSubSectionSelected(Button button)
    {
        foreach (var navChild in currentDocumentButtons)
        {
            if (navChild.name != "" && !navChild.name.Contains("reset") && !navChild.name.Contains("Reset") && !navChild.name.Contains("Start")
              && !navChild.name.Contains("start"))
            {
                ApplyBackground(navChild, navStyle.GetInactiveTex(), Color.white);
            }
        }

        ApplyBackground(button, navStyle.GetSelectedTex(), Color.black);
    }

    protected void SetLeftSubMenuVisualElementOffset(VisualElement leftSubMenu)
    {
        leftSubMenu.style.left = new Length(20f, LengthUnit.Percent);
    }

    protected void SetRightSubMenuVisualElementOffset(VisualElement leftSubMenu)
    {
        leftSubMenu.style.right = new Length(5f, LengthUnit.Percent);
    }

    protected void SetMainMenuVisualElementOffset(VisualElement mainMenu)
    {
        mainMenu.style.left = new Length(3f, LengthUnit.Percent);
    }

    /// <summary>
    /// Pointer travel, in panel units, before a press turns into a drag.
    /// </summary>
    private float dragThreshold = 5f;

    /// <summary>
    /// Pointer-down is registered in the trickle-down phase on each child so it is seen before the
    /// child's other handlers. The scroll view itself also gets handlers, so a press between
    /// buttons starts a drag too.
    /// </summary>
    void SetPCMouseDraggingForNavigation()
    {
        // Subscribe to mouse events for PC
        if (navScrollView == null) return;

        var root = navScrollView;

        foreach (var child in root.contentContainer.Children())
        {
            child.RegisterCallback<PointerDownEvent>(evt => OnPointerDown(evt, child), TrickleDown.TrickleDown);
            child.RegisterCallback<PointerMoveEvent>(evt => OnPointerMove(evt), TrickleDown.NoTrickleDown);
            child.RegisterCallback<PointerUpEvent>(evt => OnPointerUp(evt, child), TrickleDown.NoTrickleDown);
        }

        root.RegisterCallback<PointerDownEvent>(evt => OnPointerDown(evt, root));
        root.RegisterCallback<PointerMoveEvent>(evt => OnPointerMove(evt));
        root.RegisterCallback<PointerUpEvent>(evt => OnPointerUp(evt, root));
    }

    /// <summary>
    /// Only a primary-button press inside the element's bounds starts a drag. Capturing the pointer
    /// keeps move and up events going to this element after the cursor leaves it.
    /// </summary>
    void OnPointerDown(PointerDownEvent evt, VisualElement visualElement)
    {
        if (evt.button == 0)
        {
            if (visualElement.worldBound.Contains(evt.position))
            {
                didMove = false;
                isDragging = true;
                lastMousePosition = evt.position;
                PointerCaptureHelper.CapturePointer(visualElement, evt.pointerId);
            }
        }
    }

    bool didMove = false;

    /// <summary>
    /// lastMousePosition only advances once the threshold is crossed, so the first scroll step
    /// holds all movement since the press. Pressing at x 100 and moving to 103 then 106 gives
    /// deltas of 3 and 6, and the view scrolls by 6 at once. The offset moves against the pointer:
    /// dragging left by 6 raises the horizontal offset by 6.
    /// </summary>
    void OnPointerMove(PointerMoveEvent evt)
    {
        var delta = (Vector2)evt.position - lastMousePosition;


        if (!didMove && delta.magnitude > dragThreshold)
        {
            didMove = true;
        }

        if (!isDragging) return;

        if (didMove)
        {
            navScrollView.scrollOffset -= new Vector2(delta.x, 0);


            lastMousePosition = evt.position;

            // While a drag moves the view, children are excluded from picking; OnPointerUp
            // restores it.
            foreach (var child in navScrollView.contentContainer.Children())
            {
                child.pickingMode = PickingMode.Ignore;
            }
        }
    }

    /// <summary>
    /// Ends the drag and releases the capture taken in OnPointerDown; didMove stays set until the
    /// next press.
    /// </summary>
    void OnPointerUp(PointerUpEvent evt, VisualElement visualElement)
    {
        if (evt.button == 0)
        {
            isDragging = false;
            PointerCaptureHelper.ReleasePointer(visualElement, evt.pointerId);

            foreach (var child in navScrollView.contentContainer.Children())
            {
                child.pickingMode = PickingMode.Position;
            }
        }
    }

    bool isDragging = false;
    Vector2 lastMousePosition;
}
