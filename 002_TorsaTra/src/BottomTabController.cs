/*
 * Builds and drives the bottom section bar from chapter data published by ChapterInfoManager. On
 * enable it subscribes to chapter, dev-mode and PDF-setup events, hides the bar in dev mode, and
 * replays cached data only when its Version is newer than the last one applied. Chapter data sets
 * the title and colors, rebuilds one button per section, and selects section 0. A click raises
 * OnSectionSet, updates the PDF page info, and locks all buttons for the section transition time
 * before highlighting the chosen one.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using Unity.Collections;
using UnityEngine;

public class BottomTabController : MonoBehaviour
{
    [Header("Button Color Settings"),
     Tooltip("This settings are/should be controlled from ChapterInfoManager")]
    [SerializeField] private NavButtonColorSettings buttonColorSettings;
    [Header("Text Color Settings"),
     Tooltip("This settings are/should be controlled from ChapterInfoManager")]
    [SerializeField] private NavTextColorSettings textColorSettings;
    [Header("Temporary(To be copied to new section list- not in use)")]
    [SerializeField] protected List<string> m_SectionList;
    [SerializeField, Tooltip("Use scene-authored buttons instead of creating navigation at runtime.")]
    private bool useAuthoredButtons;
    /// <summary>
    /// UpdateButtonStates compares against this to ignore repeat clicks, and SetFirstSection
    /// re-points it to the first button after every rebuild.
    /// </summary>
    private BottomPanelButton _currentButton;
    [ReadOnly, SerializeField] protected List<BottomPanelButton> m_ButtonList = new();
    [SerializeField] protected BottomPanelButton m_BottomPanelButtonPrefab;
    [SerializeField] private ChapterAPIManager chapterAPIManager;
    [Tooltip("Hidden when ChapterInfoManager.devMode is on. Defaults to this GameObject if left unset.")]
    [SerializeField] private GameObject barRoot;
    private PdfDynamicSetup _pdfDynamicSetup;
    [SerializeField] private TextMeshProUGUI chapterTitleTextField;
    public static event Action<int> OnSectionSet;
    public bool IsTransitioning { get; private set; }

    public TextMeshProUGUI ChapterTitleTextField => chapterTitleTextField;
    private ChapterData chapterDataTemp;
    private Tween _transitionTween;
    // Version of the data the section buttons were last rebuilt from. The
    // -1 start is what lets OnEnable catch data that is already cached when
    // this object subscribes.
    private int _appliedVersion = -1;

    private void OnEnable()
    {
        ChapterInfoManager.OnChapterReady += HandleChapterReady;
        ChapterInfoManager.OnDevModeActive += HandleDevModeActive;
        chapterAPIManager.OnPdfSetupComplete += HandlePdfSetup;

        // Dev mode hides the bar and skips the cached-data replay; the subscriptions above stay
        // until OnDisable.
        if (ChapterInfoManager.DevModeActive)
        {
            HandleDevModeActive();
            return;
        }

        // Re-apply cached data only when it is newer than what was applied:
        // this bar can also be toggled back on after its data was already
        // applied, and the check keeps the rebuild from tearing down buttons
        // when nothing changed.
        ChapterData cached = ChapterInfoManager.Current;
        if (cached != null && cached.Version > _appliedVersion)
            HandleChapterReady(cached);
    }

    private void OnDisable()
    {
        ChapterInfoManager.OnChapterReady -= HandleChapterReady;
        ChapterInfoManager.OnDevModeActive -= HandleDevModeActive;
        chapterAPIManager.OnPdfSetupComplete -= HandlePdfSetup;
    }

    private void HandleDevModeActive()
    {
        // When root is this object, deactivating it runs OnDisable, which drops the event
        // subscriptions.
        GameObject root = barRoot != null ? barRoot : gameObject;
        root.SetActive(false);
    }

    private void HandleChapterReady(ChapterData data)
    {
        chapterDataTemp = data;
        // Recording the version here is what stops a later OnEnable from replaying the same data
        // and rebuilding the buttons again.
        _appliedVersion = data.Version;
        ApplyChapterName(data.ChapterName);

        // A null color in the data keeps the current setting, so the Inspector's or an earlier
        // chapter's color stays in force.
        buttonColorSettings.ActiveColor = data.ActiveColor ?? buttonColorSettings.ActiveColor;
        buttonColorSettings.InactiveColor = data.InactiveColor ?? buttonColorSettings.InactiveColor;
        buttonColorSettings.InteractableColor =
            data.InteractableColor ?? buttonColorSettings.InteractableColor;

        textColorSettings.ActiveColor = data.TextActiveColor ?? textColorSettings.ActiveColor;
        textColorSettings.InactiveColor = data.TextInactiveColor ?? textColorSettings.InactiveColor;

        // The buttons are rebuilt before SetFirstSection so it finds them; if the authored count
        // check fails, SetFirstSection still runs over the existing buttons.
        InitSectionButtons(data.Sections);
        SetFirstSection();
    }

    // The chapter name replaces the title when it is not empty, or when no
    // title is shown yet.
    private static bool ShouldShowChapterName(string currentText, string chapterName)
    {
        // Worked cases: title "Intro" with chapter name "" stays "Intro"; title "" with "" stays
        // ""; any non-empty chapter name replaces the title.
        return currentText == "" || chapterName != "";
    }

    private void ApplyChapterName(string chapterName)
    {
        if (chapterTitleTextField == null)
            return;
        if (!ShouldShowChapterName(chapterTitleTextField.text, chapterName))
            return;
        chapterTitleTextField.text = chapterName;
    }

    public void SetPdfDynamicSetup(PdfDynamicSetup pdfDynamicSetup) => _pdfDynamicSetup = pdfDynamicSetup;

    private void HandlePdfSetup(PdfDynamicSetup setup)
    {
        SetPdfDynamicSetup(setup);
        // A new PDF setup resets selection to section 0 and raises OnSectionSet(0) again, so
        // listeners and the page info match the first button.
        SetFirstSection();
    }

    public void SetFirstSection()
    {
        // With no buttons there is nothing to select, and neither OnSectionSet nor the page update
        // fires.
        if (m_ButtonList.Count == 0)
            return;
        // After SetAllButtonStatus(true) every button has the interactable color; only the first
        // is repainted active, and its text color is left unchanged.
        m_ButtonList[0].SetActiveState(true, buttonColorSettings.ActiveColor);
        _currentButton = m_ButtonList[0];
        OnSectionSet?.Invoke(0);
        _pdfDynamicSetup?.UpdatePageInfo(0);
    }

    protected virtual void InitSectionButtons(List<string> sections)
    {
        if (useAuthoredButtons)
        {
            // Authored buttons map to sections by index, so a count mismatch aborts without
            // touching them.
            if (m_ButtonList.Count != sections.Count)
            {
                Debug.LogError("Authored navigation button count must match chapter sections.", this);
                return;
            }
            // Killing a pending transition keeps its delayed callback from re-enabling or
            // highlighting buttons of the old layout.
            _transitionTween?.Kill();
            _transitionTween = null;
            IsTransitioning = false;
            for (int index = 0; index < m_ButtonList.Count; index++)
            {
                BottomPanelButton button = m_ButtonList[index];
                // Unsubscribing first leaves one handler per button when the same authored buttons
                // are reused; an empty section hides its button but keeps the handler.
                button.OnButtonClicked -= UpdateButtonStates;
                button.SetText(sections[index]);
                button.gameObject.SetActive(!string.IsNullOrEmpty(sections[index]));
                button.OnButtonClicked += UpdateButtonStates;
            }
            SetAllButtonStatus(true);
            return;
        }
        _transitionTween?.Kill();
        _transitionTween = null;
        IsTransitioning = false;
        foreach (var button in m_ButtonList)
        {
            button.OnButtonClicked -= UpdateButtonStates;
            // Destroy only takes effect at the end of the frame, but the list is cleared right
            // away, so the old buttons are no longer reached through it.
            Destroy(button.gameObject);
        }

        m_ButtonList.Clear();

        foreach (var section in sections)
        {
            var tabButton = Instantiate(m_BottomPanelButtonPrefab, transform);
            tabButton.SetText(section);
            m_ButtonList.Add(tabButton);
            // An empty section still takes a slot, keeping button indices equal to section
            // indices, but it is hidden and never wired to a click.
            if (section != "")
                tabButton.OnButtonClicked += UpdateButtonStates;
            else
                tabButton.gameObject.SetActive(false);
        }

        SetAllButtonStatus(true);
    }

    public RectTransform SectionRect(int index)
    {
        // The ! test also catches a button destroyed while still in the list; the caller then gets
        // null.
        if (index < 0 || index >= m_ButtonList.Count || !m_ButtonList[index])
            return null;
        return m_ButtonList[index].transform as RectTransform;
    }

    public void SelectSection(int index)
    {
        if (index < 0 || index >= m_ButtonList.Count || !m_ButtonList[index])
            return;
        // Going through UpdateButtonStates means selecting the current section does nothing, just
        // as a repeat click would.
        UpdateButtonStates(m_ButtonList[index]);
    }

    protected void UpdateButtonStates(BottomPanelButton bottomPanelButton)
    {
        // Selecting the section that is already active does nothing.
        if (_currentButton == bottomPanelButton)
            return;

        _currentButton = bottomPanelButton;

        // The list index is the section index, because empty sections keep their slots.
        int currentIndex = m_ButtonList.IndexOf(bottomPanelButton);
        ChapterInfoManager.ResetSectionTransition();
        OnSectionSet?.Invoke(currentIndex);

        // Every button turns non-interactable until the delayed call below re-enables them,
        // blocking further clicks during the transition.
        SetAllButtonStatus(false);
        IsTransitioning = true;
        // The delayed call is killed if the buttons are rebuilt or this bar is destroyed first.
        _transitionTween?.Kill();
        // Example: with SectionTransitionSeconds 0.5, a click disables the bar, and half a second
        // later all buttons return interactable and the chosen one gets the active fill and text
        // colors.
        _transitionTween = DOVirtual.DelayedCall(ChapterInfoManager.SectionTransitionSeconds, () =>
        {
            _transitionTween = null;
            IsTransitioning = false;
            SetAllButtonStatus(true);
            bottomPanelButton.SetActiveState(true, buttonColorSettings.ActiveColor);
            bottomPanelButton.SetTextColor(textColorSettings.ActiveColor);
        });

        // The page info changes at once, not after the delay.
        _pdfDynamicSetup?.UpdatePageInfo(currentIndex);
    }

    private void SetAllButtonStatus(bool state)
    {
        // The two states swap roles: enabled buttons get the interactable fill with inactive text,
        // while locked ones get the inactive fill with active-colored text.
        var buttonColor = state ? buttonColorSettings.InteractableColor : buttonColorSettings.InactiveColor;
        var textColor = state ? textColorSettings.InactiveColor : textColorSettings.ActiveColor;
        foreach (var button in m_ButtonList)
        {
            button.SetActiveState(state, buttonColor);
            button.SetTextColor(textColor);
        }
    }

    private void OnDestroy()
    {
        // Killing the tween keeps its callback from touching the buttons once this bar is gone.
        _transitionTween?.Kill();
        _transitionTween = null;
        foreach (var button in m_ButtonList)
            button.OnButtonClicked -= UpdateButtonStates;
    }
}
