using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class SectionTimelineUI : MonoBehaviour
{
    [SerializeField] private Button toggleButton;
    [SerializeField] private Slider timelineSlider;
    [SerializeField] private TextMeshProUGUI timeText;
    [SerializeField] private TextMeshProUGUI totalTimeText;
    [SerializeField] private Sprite playSprite;
    [SerializeField] private Sprite pauseSprite;

    private Image _toggleButtonImage;
    private ITimelineSource _source;
    // Duration currently shown; NaN forces the next refresh to redraw.
    private float _shownDuration = float.NaN;

    // Every component currently BOUND, regardless of GameObject/component activeness — the set
    // PlayableDirectorSafeguard must scan.
    // Static because PlayableDirectorSafeguard has no natural reference to any particular widget.
    private static readonly List<SectionTimelineUI> Bound = new List<SectionTimelineUI>();

    /// <summary>Raised when the bound set changes (or an already-bound SectionTimelineUI is
    /// enabled while still bound) — PlayableDirectorSafeguard's cue to re-evaluate
    /// which directors are driven.</summary>
    public static event Action BoundChanged;

    /// <summary>True when any bound, enabled widget is driving <paramref name="director"/> — lets
    /// PlayableDirectorSafeguard's warnings stand down exactly while a widget is actually
    /// driving that specific director, without tracking driven directors across subsections
    /// itself.</summary>
    public static bool IsDriving(PlayableDirector director)
    {
        if (director == null)
        {
            return false;
        }
        foreach (SectionTimelineUI widget in Bound)
        {
            // A bound widget that is disabled does not count as driving, though it stays in Bound.
            if (widget == null || !widget.isActiveAndEnabled)
            {
                continue;
            }
            // Matched by the director object, so a freshly built source wrapping the same director
            // still counts.
            if (widget._source is PlayableDirectorTimelineSource drive && drive.Director == director)
            {
                return true;
            }
        }
        return false;
    }

    private void Awake()
    {
        if (toggleButton != null)
        {
            _toggleButtonImage = toggleButton.GetComponent<Image>();
        }
    }

    private void OnEnable()
    {
        if (toggleButton != null)
        {
            toggleButton.onClick.AddListener(TogglePlayPause);
        }
        if (timelineSlider != null)
        {
            timelineSlider.onValueChanged.AddListener(OnSliderValueChanged);
        }
        if (_source != null)
        {
            // Bind can run BEFORE this component's own OnEnable (order the calling code
            // controls, so it may even predate the component's first activation) — report the
            // already-bound source here, too, so a plain enable/disable toggle does not leave
            // the bound set stale for PlayableDirectorSafeguard.
            BoundChanged?.Invoke();
        }
    }

    private void OnDisable()
    {
        if (toggleButton != null)
        {
            toggleButton.onClick.RemoveListener(TogglePlayPause);
        }
        if (timelineSlider != null)
        {
            timelineSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }
        // Unbind here, not just on swap/click-outside: the slider must not scrub one object
        // after its source pair has gone stale with scene reloads or fullscreen exits.
        Unbind();
    }

    private void Update()
    {
        if (!HasLiveSource)
        {
            return;
        }

        // Both display values pass through Sanitize once, here — every later use gets an
        // already-clean value (NaN/Infinity read as 0).
        float duration = RefreshDuration();
        float time = Sanitize(_source.CurrentTime);
        if (timelineSlider != null)
        {
            timelineSlider.SetValueWithoutNotify(time);
        }
        if (timeText != null)
        {
            timeText.text = FormatTime(time);
        }
        // duration above 0 stops a zero-length timeline from pausing on the very first frame.
        if (_source.IsPlaying && duration > 0f && time >= duration)
        {
            // Builder timelines do not self-pause at their normal last frame, but the widget
            // has always exposed only play/pause — pause at the end so Play restarts from
            // zero and a later scrub-back resumes.
            _source.Pause();
            UpdateButtonImage(false);
        }
    }

    /// <summary>NaN, Infinity and non-positive values read as 0.</summary>
    private static float Sanitize(float value)
    {
        return float.IsFinite(value) && value > 0f ? value : 0f;
    }

    private bool HasLiveSource => _source != null && _source.IsValid;

    /// <summary>Called once <see cref="SectionManager.ResolveActiveTimelineSource"/> has settled
    /// which source this widget should currently drive. The previously bound source is never
    /// paused here — a section change can leave its outgoing director mid-fade, and pausing it
    /// would freeze that section-activation animation the moment the new source bound.
    /// </summary>
    public void Bind(ITimelineSource source)
    {
        if (_source != null)
        {
            _source.StateChanged -= OnSourceStateChanged;
        }
        _source = source;
        // The widget shows itself only while bound, so a null source hides it.
        gameObject.SetActive(source != null);
        // Called after SetActive, whose OnEnable may fire BoundChanged before this widget is in
        // Bound; TrackBound then fires again with it added.
        TrackBound(source != null);
        if (source == null)
        {
            return;
        }

        // Subscribed only after the old source was unhooked, so a stop from the outgoing director
        // no longer touches the button image.
        source.StateChanged += OnSourceStateChanged;
        // Re-bind may well change the duration (a different director) or keep the very same
        // value (PlayableDirector timelines routinely share one length) — forget the shown
        // display values unconditionally, so the refresh below redraws totalTimeText from
        // the new source instead of trusting an old Approximately match.
        _shownDuration = float.NaN;
        RefreshDuration();
        float time = Sanitize(source.CurrentTime);
        if (timelineSlider != null)
        {
            timelineSlider.SetValueWithoutNotify(time);
        }
        if (timeText != null)
        {
            timeText.text = FormatTime(time);
        }
        UpdateButtonImage(source.IsPlaying);
    }

    public void Unbind()
    {
        if (_source != null)
        {
            _source.StateChanged -= OnSourceStateChanged;
        }
        _source = null;
        gameObject.SetActive(false);
        TrackBound(false);
    }

    private void TrackBound(bool bound)
    {
        if (bound)
        {
            if (!Bound.Contains(this))
            {
                Bound.Add(this);
            }
        }
        else if (!Bound.Remove(this))
        {
            // Never registered as bound (e.g. a second Unbind on an already unbound widget,
            // or OnDisable's own Unbind after an earlier Unbind) — nothing to report; avoid a
            // spurious event.
            return;
        }
        BoundChanged?.Invoke();
    }

    public void TogglePlayPause()
    {
        if (!HasLiveSource)
        {
            return;
        }

        if (_source.IsPlaying)
        {
            _source.Pause();
            UpdateButtonImage(false);
            return;
        }

        // At (or past) the end: scrub back to zero so Play restarts rather than resuming at
        // the end.
        float duration = Sanitize(_source.Duration);
        // Compared after sanitizing, so a NaN current time reads 0 and never triggers the rewind.
        if (duration > 0f && Sanitize(_source.CurrentTime) >= duration)
        {
            _source.Scrub(0f);
        }
        _source.Play();
        UpdateButtonImage(true);
    }

    private void OnSliderValueChanged(float value)
    {
        if (!HasLiveSource || !float.IsFinite(value))
        {
            return;
        }
        _source.Scrub(value);
    }

    /// <summary>
    /// Refreshes maxValue/totalTimeText whenever the source's duration differs from what's
    /// currently shown.
    /// </summary>
    private float RefreshDuration()
    {
        float duration = Sanitize(_source.Duration);
        if (Mathf.Approximately(duration, _shownDuration))
        {
            return duration;
        }

        _shownDuration = duration;
        if (timelineSlider != null)
        {
            // Reset the handle with the bounds: reusing the widget for another section
            // timeline must cost no frame below the old maxValue or above the new one.
            timelineSlider.SetValueWithoutNotify(0f);
            timelineSlider.minValue = 0f;
            timelineSlider.maxValue = duration;
        }
        if (totalTimeText != null)
        {
            totalTimeText.text = $"/ {FormatTime(duration)}";
        }
        return duration;
    }

    private void UpdateButtonImage(bool isPlaying)
    {
        if (_toggleButtonImage == null)
        {
            return;
        }
        _toggleButtonImage.sprite = isPlaying ? pauseSprite : playSprite;
    }

    /// <summary>
    /// Seconds to two decimals.
    /// </summary>
    private static string FormatTime(double time)
    {
        // F2 uses the current culture, so the decimal separator follows the device locale: 3.5
        // shows as 3.50 or 3,50.
        return $"{time:F2}";
    }

    /// <summary>
    /// Keeps the play/pause image in step when the source stops by itself.
    /// </summary>
    private void OnSourceStateChanged()
    {
        UpdateButtonImage(HasLiveSource && _source.IsPlaying);
    }
}
