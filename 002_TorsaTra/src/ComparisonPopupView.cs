using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using Utilities.TextRenderSystem;

/// <summary>
/// Presentation for a comparison matrix: a scrolling table of criteria against types.
///
/// Opening and closing run on a scale-plus-fade tween, and the table sits in a ScrollRect.
/// </summary>
public class ComparisonPopupView : MonoBehaviour, IBackContext
{
    [Header("Panel")]
    [SerializeField] private RectTransform panel;
    [SerializeField] private CanvasGroup panelGroup;
    [SerializeField] private float duration = 0.2f;

    [Range(0.5f, 1f)]
    [SerializeField] private float startScale = 0.96f;

    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private Button closeButton;

    [Header("Tabs (only shown when more than one comparison is open)")]
    [SerializeField] private GameObject tabRow;

    [Tooltip("Prefab asset cloned for each tab.")]
    [SerializeField] private ComparisonTabView tabPrefab;

    [Header("Table")]
    [SerializeField] private ComparisonRowView headerRow;

    [Tooltip("Prefab asset cloned for each body row.")]
    [SerializeField] private ComparisonRowView rowPrefab;

    [SerializeField] private RectTransform rowParent;
    [SerializeField] private ScrollRect scrollRect;

    [Tooltip("Generic header of the left (criterion) column, authored in Bangla. Used when a comparison has no header of its own; the Loc key below overrides it when a registered table has that key.")]
    [SerializeField] private string criterionHeaderLabel = "বিষয়";

    /// <summary>
    /// Loc key checked first; criterionHeaderLabel is its fallback text.
    /// </summary>
    [SerializeField] private string criterionHeaderKey = "comparison.criterion";

    private readonly List<ComparisonData> _comparisons = new List<ComparisonData>();
    private readonly List<string> _textBuffer = new List<string>();
    private readonly List<Color> _colorBuffer = new List<Color>();

    private PooledCardPool<ComparisonRowView> _rowPool;
    private PooledCardPool<ComparisonTabView> _tabPool;

    /// <summary>
    /// Index into _comparisons; only meaningful while _open is true.
    /// </summary>
    private int _selected;
    private bool _open;

    /// <summary>True while the popup is showing (or animating in).</summary>
    public bool IsOpen => _open;

    /// <summary>Back press closes this popup before lower-priority contexts.</summary>
    public int BackPriority => 300;

    /// <inheritdoc cref="IBackContext.TryBack"/>
    public bool TryBack()
    {
        // Returning false lets the back press pass on to the next context.
        if (!_open)
            return false;

        Close();
        return true;
    }

    /// <summary>
    /// Fires when the close animation starts.
    /// </summary>
    public event Action Closing;

    private Tween _tween;

    /// <summary>
    /// Set only around the register/unregister loops, so redraws triggered inside them are dropped.
    /// </summary>
    private bool _suppressTextRefresh;

    private void Awake()
    {
        // Pools are created once here; rowPrefab, tabPrefab, rowParent and tabRow must be assigned
        // before Awake runs.
        _rowPool = new PooledCardPool<ComparisonRowView>(rowPrefab, rowParent);
        _tabPool = new PooledCardPool<ComparisonTabView>(tabPrefab, tabRow.transform);

        closeButton.onClick.AddListener(Close);
    }

    private void OnEnable()
    {
        BackMediator.Register(this);
        Loc.OnTextChanged += HandleTextChanged;
    }

    private void OnDisable()
    {
        BackMediator.Unregister(this);
        Loc.OnTextChanged -= HandleTextChanged;

        // Disable can come from a parent deactivating rather than a Close() call;
        // sources must not be left registered after the popup is gone.
        if (_open)
        {
            _open = false;
            UnregisterSources();
        }
    }

    private void OnDestroy()
    {
        _tween?.Kill();

        if (closeButton != null)
            closeButton.onClick.RemoveListener(Close);

        UnregisterSources();
    }

    /// <summary>
    /// Open over <paramref name="comparisons"/>.
    ///
    /// More than one offers tab buttons, in order; exactly one hides them, so a single
    /// comparison does not show a pointless one-item tab strip.
    /// </summary>
    public void Open(IReadOnlyList<ComparisonData> comparisons)
    {
        // Opening again while open is ignored; close first to show other comparisons.
        if (_open || comparisons == null || comparisons.Count == 0)
            return;

        _comparisons.Clear();
        for (int i = 0; i < comparisons.Count; i++)
        {
            if (comparisons[i] != null)
                _comparisons.Add(comparisons[i]);
        }

        // Every entry was null; nothing can be shown, so the popup stays closed.
        if (_comparisons.Count == 0)
            return;

        _open = true;
        _selected = 0;

        // Sources are registered before the first Refresh so their own translations are already
        // available to Loc.
        RegisterSources();

        // Activating runs OnEnable, which registers for back presses and text changes before
        // Refresh draws.
        gameObject.SetActive(true);
        Refresh();
        PlayIn();
    }

    /// <summary>Play the close animation and deactivate when it completes.</summary>
    public void Close()
    {
        if (!_open)
            return;

        // Flag first: the deactivation on tween completion runs OnDisable, which must not
        // unregister a second time.
        _open = false;
        UnregisterSources();

        Closing?.Invoke();

        _tween?.Kill();
        // Unscaled time so the close still plays while the game is paused; the link kills the
        // tween if the object is destroyed.
        _tween = DOTween.Sequence()
            .SetUpdate(true)
            .SetLink(gameObject)
            .Append(panelGroup.DOFade(0, duration))
            .Join(panel.DOScale(startScale, duration).SetEase(Ease.InQuad))
            .OnComplete(() => gameObject.SetActive(false));
    }

    /// <summary>
    /// Immediate version of <see cref="Close"/>.
    /// </summary>
    public void CloseImmediate()
    {
        _tween?.Kill();

        if (_open)
        {
            _open = false;
            UnregisterSources();
        }

        // activeSelf check avoids an OnDisable run on an already inactive object.
        if (gameObject.activeSelf)
            gameObject.SetActive(false);
    }

    /// <summary>Play the open animation.</summary>
    private void PlayIn()
    {
        _tween?.Kill();

        // Start values set explicitly so a reopen during a half-finished close still animates from
        // the start state.
        panelGroup.alpha = 0;
        panel.localScale = Vector3.one * startScale;

        // Unscaled like the close; no OnComplete, the popup stays active after this.
        _tween = DOTween.Sequence()
            .SetUpdate(true)
            .SetLink(gameObject)
            .Append(panelGroup.DOFade(1, duration))
            .Join(panel.DOScale(1, duration).SetEase(Ease.OutQuad));
    }

    /// <summary>
    /// Every comparison that may be on screen registers as a source, so any of them redraws
    /// when the language changes. <see cref="Refresh"/> re-resolves all of them regardless.
    /// </summary>
    private void RegisterSources()
    {
        // Registering may raise a text change; redrawing is held back until the whole loop is done.
        _suppressTextRefresh = true;
        foreach (ComparisonData comparison in _comparisons)
            Loc.RegisterSource(comparison);
        _suppressTextRefresh = false;
    }

    private void UnregisterSources()
    {
        _suppressTextRefresh = true;
        foreach (ComparisonData comparison in _comparisons)
            Loc.UnregisterSource(comparison);
        _suppressTextRefresh = false;
    }

    private void HandleTextChanged()
    {
        if (_suppressTextRefresh || !_open)
            return;

        Refresh();
    }

    private void SelectComparison(int index)
    {
        // Clamp guards against a stale tab callback after the list shrank.
        _selected = Mathf.Clamp(index, 0, _comparisons.Count - 1);
        Refresh();
    }

    private void Refresh()
    {
        // Assumes at least one comparison; Open guarantees this before any Refresh can run.
        ComparisonData comparison = _comparisons[_selected];

        headerRow.gameObject.SetActive(true);

        RefreshTabs();

        titleText.text = comparison.Resolve(comparison.Title);

        int typeCount = comparison.TypeCount;

        // Header row: the left cell names the criterion column; every type gets its own.
        _textBuffer.Clear();
        _colorBuffer.Clear();
        for (int i = 0; i < typeCount; i++)
        {
            _textBuffer.Add(comparison.Resolve(comparison.Types[i].name));
            _colorBuffer.Add(comparison.GetAccent(i));
        }

        // The comparison's own header wins; the generic label is used only when its source text is
        // empty.
        string criterionLabel = string.IsNullOrEmpty(comparison.CriterionHeader.SourceText)
            ? Loc.Resolve(criterionHeaderKey, MultiLangText.Process(criterionHeaderLabel))
            : comparison.Resolve(comparison.CriterionHeader);

        headerRow.SetHeader(criterionLabel, _textBuffer, _colorBuffer);

        IReadOnlyList<ComparisonData.Row> rows = comparison.Rows;
        for (int i = 0; i < rows.Count; i++)
        {
            // Pooled instances are reused by index, so each must be fully reset by SetGroup or
            // SetNormal.
            ComparisonRowView row = _rowPool.Get(i);
            ComparisonData.Row data = rows[i];

            if (data.kind == ComparisonData.RowKind.GroupHeader)
            {
                row.SetGroup(comparison.Resolve(data.criterion));
                continue;
            }

            _textBuffer.Clear();
            for (int c = 0; c < typeCount; c++)
            {
                // A row with fewer cells than types is padded rather than throwing.
                _textBuffer.Add(c < data.cells.Count
                    ? comparison.Resolve(data.cells[c])
                    : string.Empty);
            }

            row.SetNormal(comparison.Resolve(data.criterion), _textBuffer);
        }

        // Deactivates pooled rows left over from a longer previous table.
        _rowPool.SetActiveCount(rows.Count);

        // Rebuild the layout now so the panel's size is up to date before the tween reads it.
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(panel);

        // Always start the table at the top, including across a language change, since the
        // new text may be longer or shorter than what the reader had scrolled to.
        scrollRect.verticalNormalizedPosition = 1f;
    }

    private void RefreshTabs()
    {
        bool multiple = _comparisons.Count > 1;
        tabRow.SetActive(multiple);

        if (!multiple)
        {
            _tabPool.SetActiveCount(0);
            return;
        }

        for (int i = 0; i < _comparisons.Count; i++)
        {
            ComparisonData comparison = _comparisons[i];

            // A comparison with no title yet still gets a tab the reader can find; the
            // ordinal keeps the strip from collapsing to identical blanks.
            string title = comparison.Resolve(comparison.Title);
            if (string.IsNullOrEmpty(title))
                title = (i + 1).ToString();

            // Copy of the loop variable so each tab's callback selects its own index.
            int captured = i;
            _tabPool
                .Get(i)
                .Bind(title, i == _selected, () => SelectComparison(captured));
        }

        _tabPool.SetActiveCount(_comparisons.Count);
    }
}
