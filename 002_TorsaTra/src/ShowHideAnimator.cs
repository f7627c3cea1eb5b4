using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays a show or hide tween on the GameObject this component is attached to.
/// Supports scale, fade, and slide combined in any of the four
/// <see cref="ShowHideAnimationType"/> presets. Drives the GameObject's
/// active state — the show tween plays on enable, and the GameObject is
/// disabled when a hide tween completes.
/// </summary>
public class ShowHideAnimator : MonoBehaviour
{
    [SerializeField] private ShowHideAnimationType animationType
        = ShowHideAnimationType.ScaleAndFade;
    [SerializeField] private float duration = 0.25f;
    [SerializeField] private Ease showEase = Ease.OutBack;
    [SerializeField] private Ease hideEase = Ease.InBack;
    [SerializeField] private Vector3 hiddenScale = Vector3.zero;
    [SerializeField] private SlideDirection slideDirection = SlideDirection.Bottom;
    [SerializeField] private float slideDistance = 50f;

    [SerializeField] private ScaleAnchor scaleAnchor = ScaleAnchor.Center;

    /// <summary>
    /// Fade needs a CanvasGroup and Slide needs a RectTransform; when either is absent that part of
    /// the tween is silently skipped.
    /// </summary>
    private CanvasGroup _canvasGroup;
    private RectTransform _rectTransform;
    private Vector3 _shownScale;
    private Vector2 _shownAnchoredPosition;
    private Sequence _tween;
    private bool _hiding;

    private void Awake()
    {
        _canvasGroup   = GetComponent<CanvasGroup>();
        _rectTransform = GetComponent<RectTransform>();
        // Captured in Awake, before any hide state is applied, so it is the scale returned to on
        // every show.
        _shownScale    = transform.localScale;

        if (_rectTransform != null)
        {
            // Scale anchor only applies to scale-driven presets — Fade has no
            // spatial axis and Slide already collapses to a single edge, so
            // moving the pivot for those would just add a stray offset.
            bool scaleBased = animationType == ShowHideAnimationType.Scale
                           || animationType == ShowHideAnimationType.ScaleAndFade;
            if (scaleBased && scaleAnchor != ScaleAnchor.Center)
                ApplyScaleAnchor();
            // Recorded after the pivot shift, so the compensated position is the one slides return
            // to.
            _shownAnchoredPosition = _rectTransform.anchoredPosition;
        }
    }

    private void OnEnable()
    {
        // Each activation restarts from the hidden state and plays the show tween, killing any
        // tween left from before.
        _hiding = false;
        _tween?.Kill();
        ApplyHiddenState();
        PlayShowTween();
    }

    private void OnDisable() => _tween?.Kill();

    public void Show()
    {
        // An inactive panel is activated instead; OnEnable then applies the
        // hidden state and plays the show tween.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            return;
        }

        // A visible panel that is not hiding is already shown; re-playing would restart from its
        // current pose.
        if (!_hiding) return;
        _hiding = false;
        _tween?.Kill();
        PlayShowTween();
    }

    public void Hide()
    {
        // Ignores repeated hides and inactive objects so OnComplete never fires for a panel that
        // is already off.
        if (_hiding || !gameObject.activeSelf) return;
        _hiding = true;
        _tween?.Kill();
        PlayHideTween();
    }

    private void PlayShowTween()
    {
        // The sequence starts from the current values, so a show interrupting a hide reverses from
        // wherever the hide stopped.
        _tween = DOTween.Sequence();
        switch (animationType)
        {
            case ShowHideAnimationType.Fade:
                JoinFade(1f, showEase);
                break;
            case ShowHideAnimationType.Scale:
                JoinScale(_shownScale, showEase);
                break;
            case ShowHideAnimationType.ScaleAndFade:
                JoinScale(_shownScale, showEase);
                JoinFade(1f, showEase);
                break;
            case ShowHideAnimationType.Slide:
                JoinSlide(_shownAnchoredPosition, showEase);
                break;
        }
    }

    private void PlayHideTween()
    {
        _tween = DOTween.Sequence();
        switch (animationType)
        {
            case ShowHideAnimationType.Fade:
                JoinFade(0f, hideEase);
                break;
            case ShowHideAnimationType.Scale:
                JoinScale(hiddenScale, hideEase);
                break;
            case ShowHideAnimationType.ScaleAndFade:
                JoinScale(hiddenScale, hideEase);
                JoinFade(0f, hideEase);
                break;
            case ShowHideAnimationType.Slide:
                JoinSlide(_shownAnchoredPosition + GetSlideOffset(), hideEase);
                break;
        }
        // Deactivating on completion means the next Show goes through OnEnable and replays the
        // full entrance.
        _tween.OnComplete(() => gameObject.SetActive(false));
    }

    private void ApplyHiddenState()
    {
        switch (animationType)
        {
            case ShowHideAnimationType.Fade:
                if (_canvasGroup != null) _canvasGroup.alpha = 0f;
                break;
            case ShowHideAnimationType.Scale:
                transform.localScale = hiddenScale;
                break;
            case ShowHideAnimationType.ScaleAndFade:
                transform.localScale = hiddenScale;
                if (_canvasGroup != null) _canvasGroup.alpha = 0f;
                break;
            case ShowHideAnimationType.Slide:
                if (_rectTransform != null)
                    _rectTransform.anchoredPosition = _shownAnchoredPosition + GetSlideOffset();
                break;
        }
    }

   

    private Vector2 GetSlideOffset()
    {
        switch (slideDirection)
        {
            // With slideDistance 50 and Left, the panel sits 50 units left of its shown position
            // while hidden.
            case SlideDirection.Left:   return new Vector2(-slideDistance, 0f);
            case SlideDirection.Right:  return new Vector2(slideDistance, 0f);
            case SlideDirection.Top:    return new Vector2(0f, slideDistance);
            case SlideDirection.Bottom: return new Vector2(0f, -slideDistance);
            default:                    return Vector2.zero;
        }
    }

    // ------------ Scale Anchor ---------
    // Moves the rect's pivot to the chosen anchor point while compensating
    // anchoredPosition so the panel's geometry doesn't visibly move. Runs
    // once at Awake before the shown anchored position is recorded.
    private void ApplyScaleAnchor()
    {
        // Rebuild first so rect.size reflects the current layout state.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);

        Vector2 newPivot = GetAnchorPivot();
        Vector2 size = _rectTransform.rect.size;

        // delta = (newPivot - oldPivot) * size is the shift the visual
        // center makes when the pivot moves by that fraction. It is rotated
        // by the panel's localRotation and added to anchoredPosition.
        Vector2 delta = newPivot - _rectTransform.pivot;
        // Moving the pivot from 0.5 to 1 on a 200-wide rect gives a 100-unit shift, which is added
        // back to anchoredPosition.
        Vector3 localDelta = new Vector3(delta.x * size.x, delta.y * size.y, 0f);
        Vector3 worldDelta = _rectTransform.localRotation * localDelta;
        _rectTransform.anchoredPosition += (Vector2)worldDelta;
        // Pivot is set after the position is compensated, so both changes land in the same frame.
        _rectTransform.pivot = newPivot;
    }
    // Maps the ScaleAnchor enum to the equivalent rect.pivot fraction.
    private Vector2 GetAnchorPivot()
    {
        switch (scaleAnchor)
        {
            case ScaleAnchor.Top:         return new Vector2(0.5f, 1f);
            case ScaleAnchor.Bottom:      return new Vector2(0.5f, 0f);
            case ScaleAnchor.Left:        return new Vector2(0f, 0.5f);
            case ScaleAnchor.Right:       return new Vector2(1f, 0.5f);
            case ScaleAnchor.TopLeft:     return new Vector2(0f, 1f);
            case ScaleAnchor.TopRight:    return new Vector2(1f, 1f);
            case ScaleAnchor.BottomLeft:  return new Vector2(0f, 0f);
            case ScaleAnchor.BottomRight: return new Vector2(1f, 0f);
            default:                      return new Vector2(0.5f, 0.5f);
        }
    }

    // Helpers, each adds  a tween to seqence
    private void JoinFade(float target, Ease ease)
    {
        if (_canvasGroup == null) return;
        _tween.Join(_canvasGroup.DOFade(target, duration).SetEase(ease));
    }

    private void JoinScale(Vector3 target, Ease ease)
    {
        // Scale has no component requirement and is always joined.
        _tween.Join(transform.DOScale(target, duration).SetEase(ease));
    }

    private void JoinSlide(Vector2 target, Ease ease)
    {
        if (_rectTransform == null) return;
        _tween.Join(_rectTransform.DOAnchorPos(target, duration).SetEase(ease));
    }
}
