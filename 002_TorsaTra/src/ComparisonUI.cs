using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The side-by-side popup's compare button sits where today's timeline widget is (its slot) and
/// moves to the right-hand corner when the timeline widget is visible instead.
/// </summary>
public class ComparisonUI : MonoBehaviour
{
    [Header("Compare button")]
    [SerializeField] private RectTransform buttonRoot;
    [SerializeField] private CanvasGroup buttonGroup;
    [SerializeField] private Button compareButton;
    [Tooltip("Where the button sits normally: the timeline widget's position.")]
    [SerializeField] private RectTransform timelineSlot;
    [Tooltip("Where the button sits while the timeline widget is shown: the right-hand corner, above the book button.")]
    [SerializeField] private RectTransform cornerSlot;
    [SerializeField] private float hopDuration = 0.25f;
    [Header("Popup")]
    [SerializeField] private ComparisonPopupView popup;
    [Range(0.5f, 1f)]
    [SerializeField] private float popStartScale = 0.8f;
    [Tooltip("How long the button takes to fade out while the popup is open, and back in on close.")]
    [SerializeField] private float buttonFadeDuration = 0.2f;

    /// <summary>
    /// Null entries are dropped on bind, so this list only ever holds non-null comparisons in the
    /// caller's order.
    /// </summary>
    private readonly List<ComparisonData> _comparisons = new List<ComparisonData>();
    private bool _timelineShown;
    private Tween _hopTween;
    private Tween _popTween;
    private Tween _buttonFadeTween;

    // buttonRoot is a scene object another MonoBehaviour may deactivate AFTER this component's
    // OnDisable ran (unspecified sibling/parent order), and this component can be destroyed
    // without OnDisable ever running again if it is re-parented while inactive — kill here too,
    // not only on disable, or the tweens target a destroyed object and log an error on teardown.
    private void OnDestroy()
    {
        // Null checks here because OnDestroy can run on a component whose Awake never ran or whose
        // references were torn down first.
        if (compareButton != null)
        {
            compareButton.onClick.RemoveListener(Open);
        }
        if (popup != null)
        {
            popup.Closing -= HandlePopupClosing;
        }
        _hopTween?.Kill();
        _popTween?.Kill();
        _buttonFadeTween?.Kill();
    }

    private void Awake()
    {
        popup.CloseImmediate();
        compareButton.onClick.AddListener(Open);
        popup.Closing += HandlePopupClosing;
    }

    private void OnDisable()
    {
        Unbind();
    }

    /// <param name="comparisons">Unioned across every active branch (<see cref="SectionManager"/>) in
    /// declaration order — empty (or null) hides the button.</param>
    public void Bind(IReadOnlyList<ComparisonData> comparisons)
    {
        if (comparisons == null || comparisons.Count == 0)
        {
            Unbind();
            return;
        }
        // A follow-up seek or play-state refresh can repeat the exact same set — leave an
        // already-shown, unchanged button (and its scene live projections) completely alone.
        if (buttonRoot.gameObject.activeSelf && IsSameSet(comparisons))
        {
            return;
        }

        // Any open popup is shut without animation before the list it was opened with is replaced.
        CloseImmediate();
        _comparisons.Clear();
        for (int i = 0; i < comparisons.Count; i++)
        {
            if (comparisons[i] != null)
            {
                _comparisons.Add(comparisons[i]);
            }
        }
        // A list made only of nulls hides the button exactly as an empty one does.
        if (_comparisons.Count == 0)
        {
            Unbind();
            return;
        }

        // An already-visible button only hops to its slot; the scale-and-fade pop runs only when
        // it first appears.
        bool wasShown = buttonRoot.gameObject.activeSelf;
        PlaceButton(wasShown);
        if (wasShown)
        {
            return;
        }
        buttonRoot.gameObject.SetActive(true);
        PopButtonIn();
    }

    public void Unbind()
    {
        CloseImmediate();
        _hopTween?.Kill();
        _popTween?.Kill();
        _comparisons.Clear();
        if (buttonRoot != null)
        {
            buttonRoot.gameObject.SetActive(false);
        }
    }

    /// <summary>Re-snaps the button to whichever slot applies, animated.</summary>
    public void SetTimelineShown(bool shown)
    {
        // The flag is stored even while the button is hidden, so the next Bind places it in the
        // right slot.
        _timelineShown = shown;
        if (buttonRoot.gameObject.activeSelf)
        {
            PlaceButton(true);
        }
    }

    private bool IsSameSet(IReadOnlyList<ComparisonData> other)
    {
        // Comparison is by reference and by order: the same items in a different order count as a
        // new set and rebuild the button.
        if (other.Count != _comparisons.Count)
        {
            return false;
        }
        for (int i = 0; i < other.Count; i++)
        {
            if (other[i] != _comparisons[i])
            {
                return false;
            }
        }
        return true;
    }

    // Already parented to the current slot (e.g. Bind landed back in the same slot the button
    // is still hopping to): re-parenting would not move position, localScale or anything — and
    // killing the in-flight hop would strand the button mid-air with no tween left to land it.
    private void PlaceButton(bool animate)
    {
        RectTransform target = _timelineShown ? cornerSlot : timelineSlot;
        if (target == null || buttonRoot.parent == target)
        {
            return;
        }
        _hopTween?.Kill();
        // World position is captured before re-parenting; the new parent's anchoredPosition of
        // zero is the landing point, so setting the old world position back makes the tween fly
        // from where the button was to the slot.
        Vector3 fromPosition = buttonRoot.position;
        // Keep the button's own scale — no child-size animation; only its parent/position change.
        buttonRoot.SetParent(target, false);
        buttonRoot.anchoredPosition = Vector2.zero;
        if (!animate)
        {
            return;
        }
        buttonRoot.position = fromPosition;
        // SetUpdate(true) runs the hop on unscaled time, so it still lands while timeScale is 0;
        // SetLink kills it with this GameObject.
        _hopTween = buttonRoot.DOAnchorPos(Vector2.zero, hopDuration).SetEase(Ease.OutCubic).SetUpdate(true).SetLink(gameObject);
    }

    private void PopButtonIn()
    {
        _popTween?.Kill();
        // Scale starts at popStartScale, at most 1 by the Range, so OutBack overshoots past 1 and
        // settles there; with 0.8 the button grows by a fifth.
        buttonRoot.localScale = Vector3.one * popStartScale;
        buttonGroup.alpha = 0f;
        _popTween = DOTween.Sequence().SetUpdate(true).SetLink(gameObject)
            .Append(buttonRoot.DOScale(1f, 0.25f).SetEase(Ease.OutBack))
            .Join(buttonGroup.DOFade(1f, 0.2f));
    }

    public void Open()
    {
        // A second Open while the popup is showing is ignored, so the fade-out does not restart.
        if (popup.IsOpen || _comparisons.Count == 0)
        {
            return;
        }
        popup.Open(_comparisons);
        FadeButton(0f);
    }

    public void Close()
    {
        popup.Close();
    }

    private void HandlePopupClosing()
    {
        // Closing fires at the start of the popup's close, so the button fades back in alongside
        // the popup's own close.
        FadeButton(1f);
    }

    /// <summary>Bind/Unbind immediately replace the buttons underneath a still-open popup — shut
    /// the popup down with them (never the animated close), or its projections get stranded with
    /// no button left to toggle them off again.</summary>
    private void CloseImmediate()
    {
        // Read before CloseImmediate, which clears IsOpen; the button alpha only needs restoring
        // if the popup had faded it out.
        bool wasOpen = popup.IsOpen;
        popup.CloseImmediate();
        if (!wasOpen)
        {
            return;
        }
        _buttonFadeTween?.Kill();
        // The fade tween is killed first, or it would keep writing alpha after this reset.
        buttonGroup.alpha = 1f;
    }

    /// <summary>DOTween owns buttonRoot's scale during the open/close pops — clear whatever state
    /// they left mid-flight before starting, or a repeated open/close cycle before the pop
    /// completes accumulates drift away from a full, settled 1.</summary>
    private void FadeButton(float alpha)
    {
        _popTween?.Kill();
        // Scale is snapped to 1 because killing the pop mid-flight leaves whatever partial scale
        // it reached.
        buttonRoot.localScale = Vector3.one;
        _buttonFadeTween?.Kill();
        _buttonFadeTween = buttonGroup.DOFade(alpha, buttonFadeDuration).SetUpdate(true).SetLink(gameObject);
    }
}
