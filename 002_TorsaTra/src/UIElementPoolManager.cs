/*
 * Keeps reusable pools of UI widgets, cloned from prefabs the interaction controller supplies, and
 * shows exactly as many of each type as a section asks for. Initialize must run first. Each Get
 * method then grows its pool through EnsurePoolSize and shows the first count entries through
 * ActivateRequested, while ResetAll hides everything between sections. Formula and calculation
 * result fields are a separate fixed set, created once and registered with the formula selector as
 * TEXDraw texts. All widgets are parented under the controller's UI section and stay there,
 * hidden, when not in use.
 */
using System.Collections.Generic;
using TexDrawLib;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utilities.UI;

/// <summary>
/// Manages pooling and activation of all UI elements.
/// </summary>
public class UIElementPoolManager : MonoBehaviour
{
    // ── Pools ─────────────────────────────────────────────────────────────
    private readonly List<UISliders> pooledUISliders = new List<UISliders>();
    private readonly List<UITMPTextGUIs> pooledUITMPTextGUIs = new List<UITMPTextGUIs>();
    private readonly List<UIButtons> pooledUIButtons = new List<UIButtons>();
    private readonly List<UIInputFields> pooledUIInputFields = new List<UIInputFields>();
    private readonly List<UIDropdowns> pooledUIDropdowns = new List<UIDropdowns>();
    private readonly List<UITogglers> pooledUITogglers = new List<UITogglers>();
    // ── Active lists ──────────────────────────────────────────────────────
    private readonly List<UISliders> currentActiveUISliders = new List<UISliders>();
    private readonly List<UITMPTextGUIs> currentActiveUITMPTextGUIs = new List<UITMPTextGUIs>();
    private readonly List<UIButtons> currentActiveUIButtons = new List<UIButtons>();
    private readonly List<UIInputFields> currentActiveUIInputFields = new List<UIInputFields>();
    private readonly List<UIDropdowns> currentActiveUIDropdowns = new List<UIDropdowns>();
    private readonly List<UITogglers> currentActiveUITogglers = new List<UITogglers>();
    // ── Calc result fields ────────────────────────────────────────────────
    private readonly List<UITMPTextGUIs> formulaFields = new List<UITMPTextGUIs>();
    private readonly List<UITMPTextGUIs> calcResultFields = new List<UITMPTextGUIs>();
    private readonly List<UITMPTextGUIs> currentActiveCalcResultFields = new List<UITMPTextGUIs>();
    /// <summary>
    /// These sizes are fixed, and GetCalcResultFields never grows past calcResultFieldsCount, so
    /// asking it for 5 fields still returns 3.
    /// </summary>
    private int formulaFieldsCount = 5;
    private int calcResultFieldsCount = 3;
    // ── Dependencies ──────────────────────────────────────────────────────
    private UIInteractions.UIInteractionController uIInteractionController;
    private FormulaSelectorInfoController formulaSelector;
    /// <summary>
    /// Set once the matching fields exist, so repeated initialize calls add no duplicates;
    /// OnDestroy clears both flags.
    /// </summary>
    private bool formulaInitialized;
    private bool calcResultInitialized;

    /// <summary>
    /// Only stores the two references. A null controller makes EnsurePoolSize do nothing, and a
    /// null selector makes both field initializers return at once.
    /// </summary>
    public void Initialize(UIInteractions.UIInteractionController controller, FormulaSelectorInfoController selector)
    {
        uIInteractionController = controller;
        formulaSelector = selector;
    }

    // ── Public API ────────────────────────────────────────────────────────
    public void InitializeFormulaFields()
    {
        // Clones the controller's text prefab, so the controller must be set by then. Each clone's
        // TEXDraw text is passed on in creation order.
        if (formulaInitialized || formulaSelector == null) return;
        for (int i = 0; i < formulaFieldsCount; i++)
        {
            var field = Object.Instantiate(
                uIInteractionController.GetUITMPTextGUI(),
                uIInteractionController.GetUISection().transform);
            field.gameObject.name = $"FormulaField_{i}";
            formulaFields.Add(field);
        }
        var texDrawFields = new System.Collections.Generic.List<TEXDraw>();
        foreach (var f in formulaFields)
            texDrawFields.Add(f.GetTexDrawText());
        formulaSelector.RegisterFormulaFields(texDrawFields);
        formulaInitialized = true;
    }

    public void InitializeCalculationResultFields()
    {
        // Follows the same steps as the formula fields, but uses the result count and registers
        // the texts as calculation result fields.
        if (calcResultInitialized || formulaSelector == null) return;
        for (int i = 0; i < calcResultFieldsCount; i++)
        {
            var field = Object.Instantiate(
                uIInteractionController.GetUITMPTextGUI(),
                uIInteractionController.GetUISection().transform);
            field.gameObject.name = $"CalcResultField_{i}";
            calcResultFields.Add(field);
        }
        var texDrawFields = new System.Collections.Generic.List<TEXDraw>();
        foreach (var f in calcResultFields)
            texDrawFields.Add(f.GetTexDrawText());
        formulaSelector.RegisterCalculationResultFields(texDrawFields);
        calcResultInitialized = true;
    }

    /// <summary>
    /// Only grows a pool and never shrinks it. Destroyed entries are dropped first, then new clones
    /// are made hidden under the UI section and named by their index. For example, a pool of 2 with
    /// one destroyed and required 4 drops to 1 and gains clones numbered 1, 2 and 3. A missing
    /// prefab logs an error and leaves the pool short.
    /// </summary>
    private void EnsurePoolSize<T>(
        List<T> pool,
        int required,
        System.Func<T> prefabGetter)
        where T : Component
    {
        if (uIInteractionController == null) return;

        // Guard against negative values
        required = Mathf.Max(0, required);

        // Nothing to pool for zero required count
        if (required == 0) return;

        // Purge destroyed references
        pool.RemoveAll(item => item == null);

        if (pool.Count >= required) return;

        T prefab = prefabGetter();
        if (prefab == null)
        {
            Debug.LogError($"Prefab not found for {typeof(T)}");
            return;
        }

        while (pool.Count < required)
        {
            T instance = Object.Instantiate(prefab, uIInteractionController.GetUISection().transform);
            instance.gameObject.name = $"{prefab.name}_Pooled_{pool.Count}";
            instance.gameObject.SetActive(false);
            pool.Add(instance);
        }
    }

    /// <summary>
    /// Shows the first requested entries in pool order, hides the rest and runs onActivate or
    /// onDeactivate on each. The returned list is activeList itself, so a caller's reference is
    /// cleared and refilled by the next call for that type. A shorter pool returns fewer items. A
    /// non-empty result turns the UI section on, but an empty one does not turn it off.
    /// </summary>
    private List<T> ActivateRequested<T>(
        List<T> pool,
        List<T> activeList,
        int requested,
        System.Action<T> onActivate = null,
        System.Action<T> onDeactivate = null) where T : Component
    {
        activeList.Clear();
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i] == null) continue;
            bool shouldActivate = i < requested;
            pool[i].gameObject.SetActive(shouldActivate);
            // Listener clearing on both activate and deactivate means a reused button, dropdown,
            // toggle or slider never fires handlers left by an earlier section.
            if (shouldActivate) { onActivate?.Invoke(pool[i]); activeList.Add(pool[i]); }
            else onDeactivate?.Invoke(pool[i]);
        }
        if (activeList.Count > 0)
            uIInteractionController?.SetUISectionActiveStatus(true);
        return activeList;
    }

    // ── Public API ────────────────────────────────────────────────────────
    public List<UISliders> GetUISliders(int count)
    {
        EnsurePoolSize(pooledUISliders, count, () => uIInteractionController.GetUISlider());
        return ActivateRequested(pooledUISliders, currentActiveUISliders, count,
        onActivate: s =>
        {
            // Reused sliders lose old listeners, become interactable and get a 0 to 1 range before
            // the caller sets them up.
            s.GetSlider().onValueChanged.RemoveAllListeners();
            s.GetSlider().interactable = true;
            s.SetSliderMinMaxValueNumType(0f, 1f);
        },
        onDeactivate: s => s.GetSlider().onValueChanged.RemoveAllListeners());
    }

    public List<UITMPTextGUIs> GetUITextFields(int count)
    {
        // Text and input fields get no listener clearing, so they are only shown or hidden.
        EnsurePoolSize(pooledUITMPTextGUIs, count, () => uIInteractionController.GetUITMPTextGUI());
        return ActivateRequested(pooledUITMPTextGUIs, currentActiveUITMPTextGUIs, count);
    }

    public List<UIButtons> GetUIButtons(int count)
    {
        EnsurePoolSize(pooledUIButtons, count, () => uIInteractionController.GetUIButton());
        return ActivateRequested(pooledUIButtons, currentActiveUIButtons, count,
            onActivate: b => b.GetButton().onClick.RemoveAllListeners(),
            onDeactivate: b => b.GetButton().onClick.RemoveAllListeners());
    }

    public List<UIInputFields> GetUIInputFields(int count)
    {
        EnsurePoolSize(pooledUIInputFields, count, () => uIInteractionController.GetUIInputField());
        return ActivateRequested(pooledUIInputFields, currentActiveUIInputFields, count);
    }

    public List<UIDropdowns> GetUIDropdowns(int count)
    {
        EnsurePoolSize(pooledUIDropdowns, count, () => uIInteractionController.GetUIDropdown());
        return ActivateRequested(pooledUIDropdowns, currentActiveUIDropdowns, count,
            onActivate: d => d.GetTMP_Dropdown().onValueChanged.RemoveAllListeners(),
            onDeactivate: d => d.GetTMP_Dropdown().onValueChanged.RemoveAllListeners());
    }

    public List<UITogglers> GetUITogglers(int count)
    {
        EnsurePoolSize(pooledUITogglers, count, () => uIInteractionController.GetUIToggler());
        return ActivateRequested(pooledUITogglers, currentActiveUITogglers, count,
            onActivate: t => t.GetToggler().onValueChanged.RemoveAllListeners(),
            onDeactivate: t => t.GetToggler().onValueChanged.RemoveAllListeners());
    }

    /// <summary>
    /// Only toggles the fixed set built by InitializeCalculationResultFields, so before that runs
    /// it returns an empty list. Each call returns the same shared list.
    /// </summary>
    public List<UITMPTextGUIs> GetCalcResultFields(int count)
    {
        currentActiveCalcResultFields.Clear();
        for (int i = 0; i < calcResultFields.Count; i++)
        {
            bool shouldActivate = i < count;
            calcResultFields[i].gameObject.SetActive(shouldActivate);
            if (shouldActivate) currentActiveCalcResultFields.Add(calcResultFields[i]);
        }
        return currentActiveCalcResultFields;
    }

    /// <summary>
    /// Hides every pooled widget and every result field, empties all active lists and turns the UI
    /// section off, while the pools keep their items for reuse. The untyped IList loop covers all
    /// six pool types in one pass, and the null check skips destroyed items.
    /// </summary>
    public void ResetAll()
    {
        foreach (var pool in new System.Collections.IList[]
        {
            pooledUIButtons, pooledUISliders, pooledUITMPTextGUIs,
            pooledUIInputFields, pooledUIDropdowns, pooledUITogglers
        })
            foreach (var item in pool)
                if (item is Component c && c != null) c.gameObject.SetActive(false);

        currentActiveUIButtons.Clear();
        currentActiveUISliders.Clear();
        currentActiveUITMPTextGUIs.Clear();
        currentActiveUIInputFields.Clear();
        currentActiveUIDropdowns.Clear();
        currentActiveUITogglers.Clear();

        foreach (var f in calcResultFields)
            if (f != null) f.gameObject.SetActive(false);
        currentActiveCalcResultFields.Clear();

        uIInteractionController?.SetUISectionActiveStatus(false);
    }

    /// <summary>
    /// Drops destroyed entries and clears both init flags; it destroys no widgets itself.
    /// </summary>
    private void OnDestroy()
    {
        pooledUISliders.RemoveAll(x => x == null);
        pooledUITMPTextGUIs.RemoveAll(x => x == null);
        pooledUIButtons.RemoveAll(x => x == null);
        pooledUIInputFields.RemoveAll(x => x == null);
        pooledUIDropdowns.RemoveAll(x => x == null);
        pooledUITogglers.RemoveAll(x => x == null);
        formulaFields.RemoveAll(x => x == null);
        calcResultFields.RemoveAll(x => x == null);
        formulaInitialized = false;
        calcResultInitialized = false;
    }
}
