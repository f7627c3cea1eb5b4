/*
 * Drives a chapter screen made of several content sections, showing one at a time when the bottom
 * tab bar reports a section index, and hands out pooled UI widgets for the visible section. Start
 * resolves the interaction controller and formula selector, makes sure a UIElementPoolManager sits
 * on the same object, subscribes to the tab event and pre-warms the pools. OnDestroy removes that
 * subscription and every formula subscription made by CalculationsAndUI. Subclasses react through
 * OnSectionChanged or the onSectionChanged delegate, and they call CalculationsAndUI to wire
 * sliders, a calculator and result fields for a formula type.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TelriRix;
using TelriRix.UI;
using Utilities.UI;

public class PhysSSCHSCChapterManager : ChapterInfoManager
{
    [SerializeField] protected List<GameObject> contentSections;
    [Header("UI Sections")]
    protected UIInteractions.UIInteractionController uIInteractionController;
    private FormulaSelectorInfoController formulaSelector;
    int currentContentIndex;
    string currentDefinition = "";
    private UIElementPoolManager uiElementPoolManager;
    /// <summary>
    /// Holds one unsubscribe action per CalculationsAndUI call that has a uiGetter; OnDestroy runs
    /// and clears them all.
    /// </summary>
    private readonly List<Action> _formulaCleanupActions = new List<Action>();

    public UIElementPoolManager UIPool => uiElementPoolManager;

    protected virtual void Start()
    {
        base.Start();
        uIInteractionController = UIInteractions.UIInteractionController.Instance != null
            ? UIInteractions.UIInteractionController.Instance
            : FindAnyObjectByType<UIInteractions.UIInteractionController>();
        formulaSelector = FormulaSelectorInfoController.Instance;
        // Reuses a pool manager already on this object or adds one; it is initialized here, before
        // InitializeSections asks it for widgets.
        uiElementPoolManager = GetComponent<UIElementPoolManager>();
        if (uiElementPoolManager == null)
            uiElementPoolManager = gameObject.AddComponent<UIElementPoolManager>();
        uiElementPoolManager.Initialize(uIInteractionController, formulaSelector);

        
        if (uIInteractionController == null)
            Debug.LogWarning("Missing UIInteractionController required references.");

        BottomTabController.OnSectionSet += BottomTabController_OnSectionSet;
        InitializeSections();
    }

    protected virtual void OnDestroy()
    {
        BottomTabController.OnSectionSet -= BottomTabController_OnSectionSet;

        foreach (var cleanup in _formulaCleanupActions)
            cleanup();
        _formulaCleanupActions.Clear();
    }

    #region Initialization
    /// <summary>
    /// Hides every section first, so nothing shows until a tab sets one. Each call below grows its
    /// pool to the given count and activates those widgets, and the next SetSectionContents hides
    /// them again through ResetAll.
    /// </summary>
    void InitializeSections()
    {
        foreach (GameObject content in contentSections)
        {
            if (content != null) content.SetActive(false);
        }
        if (uIInteractionController == null) return;
        GetCurrentSectionUIDropdowns(5);
        uiElementPoolManager.InitializeFormulaFields();
        uiElementPoolManager.InitializeCalculationResultFields();
        GetCurrentSectionInfoUITextFields(6);
        GetCurrentSectionUISliders(5);
        GetCurrentSectionUIInputFields(5);
        GetCurrentSectionUIButtons(5);
        GetCurrentSectionUItogglers(5);
    }
    #endregion

    #region Section Management
    void BottomTabController_OnSectionSet(int index) => SetSectionContents(index);

    /// <summary>
    /// Rejects indexes outside contentSections, then hides all pooled widgets, so a section must
    /// request its widgets again afterwards. Only entries with a non-null object and a non-empty
    /// m_SectionList name are toggled, and only up to the shorter list. For example, with 4 content
    /// sections, 3 names and index 3, the range check passes, sections 0 to 2 are hidden, and
    /// section 3 keeps its former state.
    /// </summary>
    protected void SetSectionContents(int index)
    {
        if (index < 0 || index >= contentSections.Count)
        {
            Debug.LogError("Section index out of range.");
            return;
        }

        uiElementPoolManager?.ResetAll();

        if (contentSections.Count != m_SectionList.Count)
            Debug.LogWarning($"contentSections ({contentSections.Count}) and m_SectionList ({m_SectionList.Count}) size mismatch in {gameObject.name}");

        int count = Mathf.Min(contentSections.Count, m_SectionList.Count);
        for (int i = 0; i < count; i++)
        {
            if (contentSections[i] != null && m_SectionList[i] != "")
                contentSections[i].SetActive(i == index);
        }
        currentContentIndex = index;
        // The virtual hook runs before the public delegate, so subclass setup is done by the time
        // outside listeners hear of the change.
        OnSectionChanged(index);
        onSectionChanged?.Invoke(index);
    }

    public Action<int> onSectionChanged;
    protected virtual void OnSectionChanged(int sectionIndex) { }

    protected int CurrentSectionIndex() => currentContentIndex;

    /// <summary>
    /// Returns the first index that SetSectionContents would toggle and stores it as current; when
    /// none qualifies, the stored index is returned unchanged.
    /// </summary>
    public int CurrentInitSectionIndex()
    {
        int count = Mathf.Min(contentSections.Count, m_SectionList.Count);
        for (int i = 0; i < count; i++)
        {
            if (contentSections[i] != null && m_SectionList[i] != "")
            {
                currentContentIndex = i;
                break;
            }
        }
        return currentContentIndex;
    }
    #endregion

    #region UI Section Utility Methods

    /// <summary>
    /// Null or empty text hides the definition panel. New text is shown and the panel is switched
    /// off and then on, so its components get OnDisable and OnEnable again. The same text as last
    /// time flips the panel instead: three calls with one definition show it, hide it, then show
    /// it.
    /// </summary>
    protected void SetDefinition(string definition)
    {
        if (uIInteractionController == null) return;
        if (string.IsNullOrEmpty(definition))
        {
            uIInteractionController.DefinitionTextField.transform.parent.gameObject.SetActive(false);
            return;
        }
        if (currentDefinition != definition)
        {
            uIInteractionController.DefinitionTextField.text = definition;
            currentDefinition = definition;
            uIInteractionController.DefinitionTextField.transform.parent.gameObject.SetActive(false);
            uIInteractionController.DefinitionTextField.transform.parent.gameObject.SetActive(true);
            return;
        }
        uIInteractionController.DefinitionTextField.text = definition;
        uIInteractionController.DefinitionTextField.transform.parent.gameObject.SetActive(
            !uIInteractionController.DefinitionTextField.transform.parent.gameObject.activeSelf);
    }

    #region UI Pooling Methods

    /// <summary>
    /// Each wrapper passes straight to the pool manager. The returned list is the manager's own
    /// active list, and the next call for that widget type or ResetAll clears it.
    /// </summary>
    protected List<UISliders> GetCurrentSectionUISliders(int count)
        => uiElementPoolManager.GetUISliders(count);

    protected List<UITMPTextGUIs> GetCurrentSectionInfoUITextFields(int count)
        => uiElementPoolManager.GetUITextFields(count);

    protected List<UIButtons> GetCurrentSectionUIButtons(int count)
        => uiElementPoolManager.GetUIButtons(count);

    protected List<UIInputFields> GetCurrentSectionUIInputFields(int count)
        => uiElementPoolManager.GetUIInputFields(count);

    protected List<UIDropdowns> GetCurrentSectionUIDropdowns(int count)
        => uiElementPoolManager.GetUIDropdowns(count);

    protected List<UITogglers> GetCurrentSectionUItogglers(int count)
        => uiElementPoolManager.GetUITogglers(count);

    protected List<UITMPTextGUIs> GetCurrentSectionCalcResultFields(int count)
        => uiElementPoolManager.GetCalcResultFields(count);

    protected void ResetUiInfoSectionRight() => uiElementPoolManager.ResetAll();

    #endregion

    /// <summary>
    /// Calculates and displays UI outputs for a formula given a solve type.
    /// </summary>
    /// <param name="baseFormulaType">The solve target enum value.</param>
    /// <param name="calculator">Performs the formula calculation.</param>
    /// <param name="uiGetter">Returns the UI layout for the given solve type.</param>
    /// <param name="onCalculated">Optional post-calculation callback.</param>
    protected void CalculationsAndUI<TSolveType>(TSolveType baseFormulaType, Func<TSolveType, FormulaInput, IFormatter, FormulaResult> calculator, Func<TSolveType, FormulaUIRequest> uiGetter = null, Action<TSolveType, FormulaInput, FormulaResult> onCalculated = null)
        where TSolveType : struct, Enum
    {
        // Each call builds its own renderer, formatter and current-formula state, which the
        // handler and RunCalculation capture. Without a uiGetter no renderer exists and nothing is
        // subscribed, and RunCalculation returns at once, so the call has no effect.
        Func<int, List<UISliders>> sliderGetter = GetCurrentSectionUISliders;
        Func<int, List<UITMPTextGUIs>> textGetter = GetCurrentSectionCalcResultFields;

        Action<TSolveType> formulaChangedHandler = null;
        TSolveType currentFormula = baseFormulaType;
        IFormatter formatter = new ScientificFormatterAdapter();
        MathUIRenderer uiRenderer = null;

        if (uiGetter != null)
        {
            var factory = new UIFactory(sliderGetter);
            uiRenderer = new MathUIRenderer(factory, textGetter);

            // Wire handler
            formulaChangedHandler = formulaType =>
            {
                if (uiGetter == null || uiRenderer == null) { currentFormula = formulaType; return; }
                var request = uiGetter(formulaType);
                // The reused sliders' reset during Build still runs the old formula on the old inputs;
                // the new formula is taken once its own inputs stand.
                uiRenderer.Build(request);
                currentFormula = formulaType;

                // Every input of the rebuilt layout recalculates on change; input i is read back
                // as values[i] in RunCalculation.
                for (int i = 0, count = uiRenderer.GetInputCount(); i < count; i++)
                    uiRenderer.BindValueChanged(i, _ => RunCalculation());

                // Runs once right away, so results show before any slider moves.
                RunCalculation();
            };

            // Register Unity-bound cleanup — PhysSSC owns Unity lifecycle
            _formulaCleanupActions.Add(() => Formula<TSolveType>.OnFormulaChanged -= formulaChangedHandler);
            // The queued removals run only in OnDestroy, so this handler stays subscribed for the
            // life of this object.
            Formula<TSolveType>.OnFormulaChanged -= formulaChangedHandler;
            Formula<TSolveType>.OnFormulaChanged += formulaChangedHandler;

            // Trigger initial UI build and calc for the current formula
            formulaChangedHandler(currentFormula);
        }


        // Reads every current input into a FormulaInput and runs the calculator for whichever
        // formula is current at that moment. It then renders the result and passes the same input
        // and result to onCalculated.
        void RunCalculation()
        {
            if (uiRenderer == null) return;
            int count = uiRenderer.GetInputCount();
            var values = new float[count];
            for (int i = 0; i < count; i++)
                values[i] = uiRenderer.GetValue(i);

            var input = new FormulaInput(values);
            var result = calculator(currentFormula, input, formatter);
            uiRenderer.Render(result);
            onCalculated?.Invoke(currentFormula, input, result);
        }
    }
    #endregion

    #region Utility Wrapper Methods

    /// <summary>
    /// usePower is passed through unchanged to the slider.
    /// </summary>
    protected float GetSliderValue(UISliders slider, bool usePower = false)
        => slider.GetSliderValue(usePower);

    /// <summary>
    /// Defaults to a precision of 2; a null scientific flag is handed on as null to
    /// ScientificNotationFormatter.
    /// </summary>
    protected string F(float v, bool? scientific = null, int precision = 2)
        => ScientificNotationFormatter.F(v, scientific, precision);

    /// <summary>
    /// Only shows the given panel and never hides others; a null panel just logs an error.
    /// </summary>
    protected void SetSubSectionPanel(GameObject subPanel = null)
    {
        if (subPanel == null) { Debug.LogError("Sub panel reference missing."); return; }
        subPanel.SetActive(true);
    }

    /// <summary>
    /// Acts on whichever camera Camera.main returns at call time.
    /// </summary>
    protected void SetCameraPerspective(bool isOrthographic)
        => Camera.main.orthographic = isOrthographic;

    #endregion
}
