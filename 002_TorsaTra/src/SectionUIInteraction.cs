using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runtime UI for the current section: a title plus one button per active
/// subsection. Each button selects its subsection and shows its definition.
/// The button list can be collapsed with the toggle button while the title
/// stays visible.
/// </summary>
public class SectionUIInteraction : MonoBehaviour, ISubSectionButtonSource
{
    [Header("Shared button (reused from the existing SubSectionButtons prefab)")]
    [SerializeField] private Transform buttonParent;
    [SerializeField] private Transform subsectionContentsParent;
    [SerializeField] private Transform buttonPrefab;

    [Header("Scrollable button list sizing")]
    [Tooltip("The ScrollView's own RectTransform (not the Viewport child) — resized to fit the actual button count, up to Max Viewport Height, so a single subsection doesn't sit in a mostly-empty box sized for the full cap.")]
    [SerializeField] private RectTransform scrollViewRect;
    [SerializeField] private float maxViewportHeight = 440f;
    [Tooltip("Deliberately independent from SubSectionAnimator's own duration — " +
             "the two never reference each other. Set this to the same value by " +
             "hand to keep the panel resize and the button fade/scale feeling synchronized.")]
    [SerializeField] private float resizeDuration = 0.25f;

    private ScrollRect _scrollRect;
    private ScrollRect ResolvedScrollRect =>
        _scrollRect ?? (_scrollRect = scrollViewRect != null ? scrollViewRect.GetComponent<ScrollRect>() : null);
    private Tween _resizeTween;

    [Header("Step-scroll buttons (only shown when content exceeds Max Viewport Height)")]
    [SerializeField] private GameObject scrollButtonsRow;
    [SerializeField] private Button scrollUpButton;
    [SerializeField] private Button scrollDownButton;
    [SerializeField] private float scrollStepHeight = 80f;
    [SerializeField] private float scrollStepDuration = 0.2f;
    private Tween _scrollTween;

    /// <summary>
    /// Snapshot of one active subsection row.
    /// </summary>
    public readonly struct SubSectionDisplayItem
    {
        public readonly string Name;
        public readonly int Index;
        public readonly string Definition;

        public SubSectionDisplayItem(string name, int index, string definition)
        {
            Name = name;
            Index = index;
            Definition = definition;
        }
    }

    [Header("Section title (always shown above the buttons)")]
    [SerializeField] private TextMeshProUGUI sectionTitleText;

    [Header("Definition (shown for the currently selected subsection)")]
    [SerializeField] private TextMeshProUGUI definitionText;
    [Tooltip("Optional. The header band of the definition panel: shows the name " +
             "of the subsection whose definition is up.")]
    [SerializeField] private TextMeshProUGUI definitionTitleText;
    [Tooltip("Optional. Holds definitionText as its content. The panel (this " +
             "object's parent) grows with the text up to Definition Max Height, " +
             "then the text scrolls inside this viewport. Its offsets are the " +
             "panel's header and bottom space.")]
    [SerializeField] private ScrollRect definitionScroll;
    [Tooltip("Optional. Hides the definition panel, like clicking the open " +
             "subsection's button again. Clicking that button once more brings it back.")]
    [SerializeField] private Button definitionCloseButton;
    [Tooltip("Tallest the definition panel gets, header included. Matches the " +
             "label description panel.")]
    [SerializeField, Min(0f)] private float definitionMaxHeight = 560f;

    [Header("Button Visuals")]
    [SerializeField] private Color activeButtonColor = new(0.796f, 1f, 0.925f, 1f);
    [SerializeField] private Color inactiveButtonColor = new(1f, 1f, 1f, 0.569f);
    [SerializeField] private Color activeButtonTextColor = new(0.349f, 0.349f, 0.349f, 1f);
    [SerializeField] private Color inactiveButtonTextColor = Color.black;

    [Header("Collapse/expand (click to hide/show the button list, title stays visible)")]
    [SerializeField] private Button toggleButton;

    [Header("Universal timeline widget (optional, shown only when a section/subsection has one)")]
    [SerializeField] private SectionTimelineUI sectionTimelineUI;

    [Header("Comparison (optional, shown only when a section/subsection has one)")]
    [SerializeField] private ComparisonUI comparisonUI;

    private readonly List<Transform> _buttonPool = new();
    private readonly HashSet<int> _activePoolIndices = new();
    private bool _multiActive;
    private bool _visible = true;
    private int _activeButtonCount;

    /// <summary>
    /// Fires with the selected subsection's original index (not the pool
    /// index of its button).
    /// </summary>
    public event Action<int> OnSubSectionSelected;
    public event Action<List<Transform>> OnButtonsShown;
    public event Action<List<Transform>> OnButtonsHidden;

    private void Awake()
    {
        if (toggleButton != null)
        {
            toggleButton.onClick.AddListener(ToggleVisibility);
        }
        if (definitionCloseButton != null)
        {
            definitionCloseButton.onClick.AddListener(() => SetDefinition(string.Empty));
        }
        if (scrollUpButton != null)
        {
            scrollUpButton.onClick.AddListener(() => ScrollStep(true));
        }
        if (scrollDownButton != null)
        {
            scrollDownButton.onClick.AddListener(() => ScrollStep(false));
        }
    }

    /// <summary>
    /// Toggles the active-subsection button list's visibility (the title above it
    /// stays either way), animating the container's height. Collapsing only
    /// hides the buttons, so they can come back without recomputing anything.
    /// </summary>
    public void ToggleVisibility()
    {
        _visible = !_visible;
        // Only the first _activeButtonCount pool entries belong to the current section; pooled
        // buttons beyond that are left hidden and must not be re-shown or reported to listeners.
        var poolSnapshot = _buttonPool.GetRange(0, Mathf.Min(_activeButtonCount, _buttonPool.Count));
        if (_visible)
        {
            foreach (var button in poolSnapshot)
            {
                button.gameObject.SetActive(true);
            }
            OnButtonsShown?.Invoke(poolSnapshot);
            // Recomputes the height from the live layout rather than restoring a stored value, so
            // rows added while collapsed are still fitted.
            UpdateViewportHeight();
        }
        else
        {
            // Listeners hear about the hide before the container starts shrinking, while the
            // buttons are still laid out.
            OnButtonsHidden?.Invoke(poolSnapshot);
            // Collapse only hides the buttons (the title stays up), so the
            // container animates to 0 height instead of being deactivated.
            AnimateViewportHeight(0f);
            if (scrollButtonsRow != null)
            {
                scrollButtonsRow.SetActive(false);
            }
        }
    }

    /// <param name="items">Active subsections only. Carries the original index
    /// separately from the display position since gaps are possible.</param>
    /// <param name="multiActive">When true, clicking a button toggles it instead
    /// of switching to it exclusively, so several subsections stay selectable
    /// at once.</param>
    public void Populate(string sectionTitle, IReadOnlyList<SubSectionDisplayItem> items, bool multiActive)
    {
        _multiActive = multiActive;
        // An empty or null list clears the panel instead of leaving the previous section's buttons
        // and definition up.
        if (items == null || items.Count == 0)
        {
            Clear();
            return;
        }

        if (buttonParent != null)
        {
            buttonParent.gameObject.SetActive(true);
        }
        if (subsectionContentsParent != null)
        {
            subsectionContentsParent.gameObject.SetActive(true);
        }
        if (sectionTitleText != null)
        {
            sectionTitleText.text = sectionTitle;
        }

        for (int i = 0; i < items.Count; i++)
        {
            // Grows the pool on demand; buttons are never destroyed, only hidden, so a later
            // larger section reuses them.
            var buttonTransform = GetPooledButton(i);
            buttonTransform.gameObject.SetActive(true);

            var tmp = buttonTransform.GetComponentInChildren<TMP_Text>();
            if (tmp != null)
            {
                tmp.text = items[i].Name;
            }

            // Copies into locals so each lambda captures this iteration's values rather than the
            // shared loop variable.
            int dataIndex = items[i].Index;
            int poolIndex = i;
            string title = items[i].Name;
            string definition = items[i].Definition;
            var button = buttonTransform.GetComponent<Button>();
            // Pooled buttons keep their old listeners, so these are cleared first; otherwise one
            // click would also fire every earlier section's selection.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => SelectSubSection(dataIndex, poolIndex, title, definition));

            SetButtonVisual(buttonTransform, active: false);
        }

        for (int i = items.Count; i < _buttonPool.Count; i++)
        {
            _buttonPool[i].gameObject.SetActive(false);
        }

        // A new section starts scrolled to the top (1 is the top in Unity's normalized scroll
        // position).
        if (ResolvedScrollRect != null)
        {
            ResolvedScrollRect.verticalNormalizedPosition = 1f;
        }
        UpdateViewportHeight();

        // Set after the pool is filled so ToggleVisibility only sees rows for this section.
        _activeButtonCount = items.Count;
        _visible = true;
        gameObject.SetActive(true);

        // The previous section's selection is dropped before the first row is selected; otherwise
        // the exclusive path could find pool index 0 already selected and only toggle the
        // definition.
        _activePoolIndices.Clear();
        // The first item is always selected on populate, which also raises OnSubSectionSelected
        // with its original index.
        SelectSubSection(items[0].Index, poolIndex: 0, items[0].Name, items[0].Definition);
    }

    /// <summary>
    /// Hides every pooled button, the button and contents parents, the title
    /// and the definition.
    /// </summary>
    public void Clear()
    {
        foreach (var button in _buttonPool)
        {
            button.gameObject.SetActive(false);
        }
        _activePoolIndices.Clear();
        _activeButtonCount = 0;
        _visible = true;

        if (buttonParent != null)
        {
            buttonParent.gameObject.SetActive(false);
        }
        if (subsectionContentsParent != null)
        {
            subsectionContentsParent.gameObject.SetActive(false);
        }
        if (sectionTitleText != null)
        {
            sectionTitleText.text = string.Empty;
        }
        SetDefinition(string.Empty);
    }

    /// <summary>
    /// Multi-active: toggles the clicked button on or off. Otherwise switches
    /// to it exclusively; clicking the already-selected button only hides or
    /// shows its definition again.
    /// </summary>
    private void SelectSubSection(int dataIndex, int poolIndex, string title, string definition)
    {
        if (_multiActive)
        {
            // HashSet.Add returns false when the index is already present, which is the signal to
            // toggle it off.
            bool added = _activePoolIndices.Add(poolIndex);
            if (!added)
            {
                _activePoolIndices.Remove(poolIndex);
            }
            SetButtonVisual(_buttonPool[poolIndex], added);
            if (added)
            {
                SetDefinition(definition, title);
            }
            else if (_activePoolIndices.Count == 0)
            {
                SetDefinition(string.Empty);
            }
            OnSubSectionSelected?.Invoke(dataIndex);
            return;
        }

        // Re-clicking the selected button flips the definition panel without raising the event
        // again.
        if (_activePoolIndices.Contains(poolIndex))
        {
            SetDefinition(IsDefinitionShown ? string.Empty : definition, title);
            return;
        }

        SetDefinition(definition, title);
        _activePoolIndices.Clear();
        _activePoolIndices.Add(poolIndex);
        // Repaints every pooled button, including hidden ones, so no stale highlight survives to
        // the next Populate.
        for (int i = 0; i < _buttonPool.Count; i++)
        {
            SetButtonVisual(_buttonPool[i], i == poolIndex);
        }
        OnSubSectionSelected?.Invoke(dataIndex);
    }

    /// <summary>
    /// Binds the shared timeline widget to the given source and tells the
    /// comparison UI whether a timeline is shown.
    /// </summary>
    public void SetTimeline(ITimelineSource source)
    {
        if (sectionTimelineUI != null)
        {
            sectionTimelineUI.Bind(source);
        }
        if (comparisonUI != null)
        {
            comparisonUI.SetTimelineShown(source != null);
        }
    }

    /// <summary>Mutes the shared timeline widget.</summary>
    public void ClearTimeline()
    {
        if (sectionTimelineUI != null)
        {
            sectionTimelineUI.Unbind();
        }
        if (comparisonUI != null)
        {
            comparisonUI.SetTimelineShown(false);
        }
    }

    /// <summary>Binds the given comparisons to the comparison UI.</summary>
    public void SetComparisons(IReadOnlyList<ComparisonData> comparisons)
    {
        if (comparisonUI != null)
        {
            comparisonUI.Bind(comparisons);
        }
    }

    public void ClearComparisons()
    {
        if (comparisonUI != null)
        {
            comparisonUI.Unbind();
        }
    }

    /// <summary>
    /// The panel the header band, the text, and the height all belong to: the
    /// scroll's parent when a scroll is wired, else the text's parent.
    /// </summary>
    private GameObject DefinitionPanel
    {
        get
        {
            if (definitionScroll != null)
            {
                return definitionScroll.transform.parent.gameObject;
            }
            if (definitionText != null && definitionText.transform.parent != null)
            {
                return definitionText.transform.parent.gameObject;
            }
            return null;
        }
    }

    private bool IsDefinitionShown => DefinitionPanel != null && DefinitionPanel.activeSelf;

    private void SetDefinition(string definition, string title = null)
    {
        if (definitionText == null)
        {
            return;
        }
        definitionText.text = definition;
        if (definitionTitleText != null)
        {
            definitionTitleText.text = title ?? string.Empty;
        }

        var panel = DefinitionPanel;
        if (panel == null)
        {
            return;
        }
        // Deactivating first forces the panel through an enable even when it was already showing,
        // so its layout and content refresh for the new text.
        panel.SetActive(false);
        var showing = !string.IsNullOrEmpty(definition);
        panel.SetActive(showing);
        if (showing)
        {
            FitDefinitionPanel();
        }
    }

    /// <summary>
    /// Grows the panel with the text until Definition Max Height, then the
    /// text scrolls at the cap. Applied directly, without animation, and
    /// scrolled back to the top.
    /// </summary>
    private void FitDefinitionPanel()
    {
        if (definitionScroll == null || definitionScroll.viewport == null)
        {
            return;
        }
        var viewport = definitionScroll.viewport;
        // Offsets of the viewport inside the panel: offsetMin.y is the bottom inset and
        // offsetMax.y the top inset as a negative number, so the difference is header plus bottom
        // space. E.g. offsetMin.y 20 and offsetMax.y -60 give 80.
        var chrome = viewport.offsetMin.y - viewport.offsetMax.y;
        // Height the text wants at its current width with unbounded height; a zero-width rect
        // before layout will give a tall value.
        var natural = definitionText.GetPreferredValues(
            definitionText.text, definitionText.rectTransform.rect.width, 0f).y;
        // E.g. text needing 300 plus 80 chrome gives 380; text needing 600 is capped at
        // definitionMaxHeight 560 and scrolls.
        var height = Mathf.Min(natural + chrome, definitionMaxHeight);
        var panel = (RectTransform)definitionScroll.transform.parent;
        panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        definitionScroll.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Animates the ScrollView's own height to fit however many rows are
    /// actually active (capped at maxViewportHeight — beyond that the
    /// viewport scrolls).
    /// </summary>
    private void UpdateViewportHeight()
    {
        if (scrollViewRect == null || buttonParent is not RectTransform contentRect)
        {
            return;
        }
        // Forces the layout group to size the content now so rect.height reflects rows activated
        // this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
        float targetHeight = Mathf.Min(contentRect.rect.height, maxViewportHeight);
        AnimateViewportHeight(targetHeight);
        UpdateScrollButtonStates();
    }

    /// <summary>
    /// How far the content can scroll — derived from the ScrollRect's own
    /// *displayed* viewport height rather than maxViewportHeight directly, since
    /// the displayed height tweens over resizeDuration and a button press can
    /// arrive before it catches up.
    /// </summary>
    private float GetMaxScroll(RectTransform contentRect)
    {
        var scroll = ResolvedScrollRect;
        float viewportHeight = scroll != null && scroll.viewport != null
            ? scroll.viewport.rect.height
            : Mathf.Min(contentRect.rect.height, maxViewportHeight);
        return Mathf.Max(0f, contentRect.rect.height - viewportHeight);
    }

    private void UpdateScrollButtonStates()
    {
        if (scrollButtonsRow == null || buttonParent is not RectTransform contentRect)
        {
            return;
        }
        // The half-pixel slack keeps float rounding from showing the step buttons when content
        // exactly fits the cap.
        bool overflow = contentRect.rect.height > maxViewportHeight + 0.5f;
        scrollButtonsRow.SetActive(overflow);
        if (!overflow)
        {
            return;
        }
        float normalized = ResolvedScrollRect != null
            ? ResolvedScrollRect.verticalNormalizedPosition
            : 1f;
        if (scrollUpButton != null)
        {
            // Small margins at either end treat a position within half a percent of the edge as
            // already at the top or bottom.
            scrollUpButton.interactable = normalized < 0.995f;
        }
        if (scrollDownButton != null)
        {
            scrollDownButton.interactable = normalized > 0.005f;
        }
    }

    /// <summary>
    /// Advances the list one scrollStepHeight in whichever direction, animating
    /// verticalNormalizedPosition independent of time scale via DOTween rather
    /// than jumping instantly. The step's fraction of content is re-derived here
    /// from the *current* displayed height (see GetMaxScroll) so a click landing
    /// mid-resize still moves the right amount.
    /// </summary>
    private void ScrollStep(bool up)
    {
        var scroll = ResolvedScrollRect;
        if (scroll == null || buttonParent is not RectTransform contentRect)
        {
            return;
        }
        float maxScroll = GetMaxScroll(contentRect);
        // Nothing meaningful to scroll; also avoids dividing by zero below.
        if (maxScroll <= 0.5f)
        {
            return;
        }
        // Converts the pixel step to a normalized fraction. E.g. step 80 over a 400 scroll range
        // gives 0.2.
        float fraction = scrollStepHeight / maxScroll;
        float current = scroll.verticalNormalizedPosition;
        float target = Mathf.Clamp01(up ? current + fraction : current - fraction);

        // Killing the running tween lets rapid clicks retarget from the current position instead
        // of stacking tweens.
        _scrollTween?.Kill();
        _scrollTween = DOTween.To(
                () => scroll.verticalNormalizedPosition,
                x => scroll.verticalNormalizedPosition = x,
                target,
                scrollStepDuration)
            .SetUpdate(true)
            .OnUpdate(UpdateScrollButtonStates)
            .OnComplete(UpdateScrollButtonStates);
    }

    /// <summary>
    /// Tweens the ScrollView's height, rebuilding the parent container's layout
    /// on every step so the surrounding rows follow the resize, and refreshing
    /// the step-scroll buttons along the way and once it completes.
    /// </summary>
    private void AnimateViewportHeight(float targetHeight)
    {
        if (scrollViewRect == null)
        {
            return;
        }
        // A new resize supersedes any in-flight one so two tweens never fight over sizeDelta.
        _resizeTween?.Kill();
        var container = scrollViewRect.parent as RectTransform;
        _resizeTween = scrollViewRect.DOSizeDelta(
                new Vector2(scrollViewRect.sizeDelta.x, targetHeight),
                resizeDuration)
            .SetUpdate(true)
            .OnUpdate(() =>
            {
                if (container != null)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(container);
                }
                UpdateScrollButtonStates();
            })
            .OnComplete(UpdateScrollButtonStates);
    }

    private Transform GetPooledButton(int index)
    {
        while (_buttonPool.Count <= index)
        {
            _buttonPool.Add(Instantiate(buttonPrefab, buttonParent));
        }
        return _buttonPool[index];
    }

    private void SetButtonVisual(Transform button, bool active)
    {
        if (button.TryGetComponent<Image>(out var image))
        {
            image.color = active ? activeButtonColor : inactiveButtonColor;
        }

        var tmp = button.GetComponentInChildren<TMP_Text>();
        if (tmp != null)
        {
            tmp.color = active ? activeButtonTextColor : inactiveButtonTextColor;
        }
    }

    private void OnDisable()
    {
        // Stop any running tween so none keeps updating after this object is
        // disabled, then reset the panel.
        _resizeTween?.Kill();
        _scrollTween?.Kill();
        Clear();
        ClearTimeline();
        ClearComparisons();
    }
}
