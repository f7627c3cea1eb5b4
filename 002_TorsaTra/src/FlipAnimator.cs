using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// A 3D-flip open/close: the object squashes along one axis about a pivot (like a coin
/// being edge-on) down to zero, then springs back out. Plays on demand via Play() - hook it
/// to a button, call it from code, whatever - and finishes fully open again so it is ready
/// for the next one. Pivots on the object's own transform.
/// </summary>
public class FlipAnimator : MonoBehaviour
{
  [SerializeField] private FlipAxis axis;

  [Tooltip("Seconds Collapse() takes to turn edge-on.")]
  [SerializeField] private float collapseDuration = 0.15f;
  [Tooltip("Seconds Expand() takes to turn back open.")]
  [SerializeField] private float expandDuration = 0.15f;
  [SerializeField] private Ease collapseEase = Ease.InSine;
  [SerializeField] private Ease expandEase = Ease.OutBack;    // flick it back open

  [Tooltip("Where the flip pivots. Center spins about the middle; Left/Right (Horizontal) or Top/Bottom (Vertical) turns like a page about that edge.")]
  [SerializeField] private ScaleAnchor pivotAnchor;

  [Tooltip("Components that also write this object's scale (e.g. a continuous ObjectAnimatorAuto pulse). Disabled for as long as the object is collapsed or turning, and re-enabled once it is fully open again, so they don't fight the tween.")]
  [FormerlySerializedAs("pauseWhilePlaying")] [SerializeField] private Behaviour[] pauseWhileFlipped;

  /// <summary>Seconds the collapse half of a flip takes.</summary>
  public float CollapseDuration => collapseDuration;

  private Vector3 _restScale;
  private Tween _tween;
  private bool _initialized;
  private bool _collapsed;
  private bool _paused;

  private void Awake()
  {
    Init();
  }

  private void OnDisable()
  {
    // Killing the tween without completing it skips OnComplete, so the state is settled by hand
    // below.
    _tween?.Kill(false);
    _tween = null;
    // Turning off can leave the object mid-flip - snap it to its end state, or the next
    // activation starts from a stale scale.
    if (_collapsed)
    {
      SetAxisScale(0f);
    }
    else
    {
      transform.localScale = _restScale;
      SetPaused(false);
    }
  }

  /// <summary>
  /// Play the flip once: collapse to zero along the chosen axis, then expand back out to the
  /// scale the object had before. Kills anything already in flight (including a Collapse()
  /// that was holding it shut).
  /// </summary>
  public void Play()
  {
    Init();
    _tween?.Kill(false);
    // Set before the sequence starts so that Expand() during the flip does not return early.
    _collapsed = true; // stays shut until this whole play-and-reopen finishes
    SetPaused(true);

    Sequence seq = DOTween.Sequence();
    seq.Append(AxisTween(0f, collapseDuration).SetEase(collapseEase));
    // The target is taken when the sequence is built, from the scale recorded at Init.
    seq.Append(AxisTween(AxisRest(), expandDuration).SetEase(expandEase));
    // Only a completed flip re-enables the paused components; a flip that is killed leaves that to
    // whichever call replaces it.
    seq.OnComplete(() => { _collapsed = false; SetPaused(false); });

    _tween = seq;
  }

  /// <summary>Flip shut and stay shut (the first half of Play() only). Pair with Expand().</summary>
  public void Collapse()
  {
    Init();
    _tween?.Kill(false);
    _collapsed = true;
    SetPaused(true);
    _tween = AxisTween(0f, collapseDuration).SetEase(collapseEase);
  }

  /// <summary>
  /// Re-open from Collapse()'s held-shut state (the expand half of Play() only). No-op if
  /// nothing is collapsed. Runs from whatever scale the object is currently at, so it picks up
  /// cleanly even if something else nudged it.
  /// </summary>
  public void Expand()
  {
    Init();
    if (!_collapsed)
    {
      return;
    }
    _tween?.Kill(false);
    _tween = AxisTween(AxisRest(), expandDuration).SetEase(expandEase)
      .OnComplete(() => { _collapsed = false; SetPaused(false); });
  }

  /// <summary>Jump straight to fully open without animating (kills anything in flight).</summary>
  public void SetOpen()
  {
    Init();
    _tween?.Kill(false);
    _collapsed = false;
    transform.localScale = _restScale;
    SetPaused(false);
  }

  /// <summary>Jump straight to fully collapsed without animating (kills anything in flight).</summary>
  public void SetCollapsed()
  {
    Init();
    _tween?.Kill(false);
    _collapsed = true;
    SetPaused(true);
    SetAxisScale(0f);
  }

  private void Init()
  {
    if (_initialized)
    {
      return;
    }
    _initialized = true;
    // The rest scale is captured once, on first use. A scale changed later by other code is not
    // picked up.
    _restScale = transform.localScale;

    if (pivotAnchor != ScaleAnchor.Center
        && transform is RectTransform rect)
    {
      // RectTransform scales (and rotates) around its pivot, so choosing a Left/Right
      // (Horizontal) or Top/Bottom (Vertical) pivot turns the object like a page about
      // that edge instead of both edges pulling inward. Nudge anchoredPosition by the
      // pixel delta the new pivot would have at the current resting scale and rotation,
      // so the object stays exactly where it is - only HOW it scales changes, nothing
      // else about its layout.
      ApplyPivot(rect);
    }
  }

  private float AxisRest()
  {
    return axis == FlipAxis.Horizontal ? _restScale.x : _restScale.y;
  }

  private Tween AxisTween(float to, float time)
  {
    return axis == FlipAxis.Horizontal
      ? transform.DOScaleX(to, time)
      : transform.DOScaleY(to, time);
  }

  private void SetAxisScale(float value)
  {
    Vector3 s = transform.localScale;
    if (axis == FlipAxis.Horizontal) { s.x = value; }
    else { s.y = value; }
    transform.localScale = s;
  }

  /// <summary>
  /// Disable (or re-enable) every assigned pauseWhileFlipped component, at most once per
  /// transition in whichever direction - the state is tracked, so calling this again
  /// for the same direction is a cheap no-op.
  /// </summary>
  private void SetPaused(bool paused)
  {
    // The state flag makes repeated calls in the same direction cheap.
    if (_paused == paused || pauseWhileFlipped == null)
    {
      return;
    }
    _paused = paused;
    foreach (Behaviour b in pauseWhileFlipped)
    {
      if (b != null)
      {
        b.enabled = !paused;
      }
    }
  }

  private void ApplyPivot(RectTransform rect)
  {
    // The rect size must be current before it is used in the offset below.
    LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
    Vector2 newPivot;
    switch (pivotAnchor)
    {
      case ScaleAnchor.Top:         newPivot = new Vector2(0.5f, 1f); break;
      case ScaleAnchor.Bottom:      newPivot = new Vector2(0.5f, 0f); break;
      case ScaleAnchor.Left:        newPivot = new Vector2(0f, 0.5f); break;
      case ScaleAnchor.Right:       newPivot = new Vector2(1f, 0.5f); break;
      case ScaleAnchor.TopLeft:     newPivot = new Vector2(0f, 1f); break;
      case ScaleAnchor.TopRight:    newPivot = new Vector2(1f, 1f); break;
      case ScaleAnchor.BottomLeft:  newPivot = new Vector2(0f, 0f); break;
      case ScaleAnchor.BottomRight: newPivot = new Vector2(1f, 0f); break;
      default:                      newPivot = new Vector2(0.5f, 0.5f); break;
    }
    Vector2 delta = newPivot - rect.pivot;
    // Example: moving the pivot from 0.5 to 0 on a 200 px wide rect at scale 1 gives -100 px,
    // which is added to anchoredPosition so the rect stays where it is.
    Vector3 offset = Vector3.Scale(
      new Vector3(delta.x * rect.rect.size.x, delta.y * rect.rect.size.y, 0f),
      rect.localScale);
    rect.anchoredPosition += (Vector2)(rect.localRotation * offset);
    rect.pivot = newPivot;
  }
}
