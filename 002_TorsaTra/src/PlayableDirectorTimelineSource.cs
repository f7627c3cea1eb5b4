using System;
using UnityEngine.Playables;

/// <summary>
/// The TimelineSection adapter: drives one <see cref="PlayableDirector"/> as a subsection's own
/// timeline. Cheap enough to build fresh on every resolve — it is only a holder for the
/// director's <see cref="ITimelineSource.StateChanged"/> subscription.
/// </summary>
public sealed class PlayableDirectorTimelineSource : ITimelineSource
{
    private readonly PlayableDirector _director;
    private Action _stateChanged;

    public PlayableDirectorTimelineSource(PlayableDirector director)
    {
        _director = director;
    }

    /// <summary>The driven director itself — lets a widget report which director it is
    /// currently driving.</summary>
    public PlayableDirector Director => _director;

    /// <summary>
    /// Other members assume IsValid was checked; they dereference the director with no null check.
    /// </summary>
    public bool IsValid => _director != null;
    public float Duration => (float)_director.duration;
    public float CurrentTime => (float)_director.time;
    // Not `time < duration`: the director's own play state is the authority.
    public bool IsPlaying => _director.state == PlayState.Playing;

    public void Play() => _director.Play();
    public void Pause() => _director.Pause();

    public void Scrub(float time)
    {
        // NaN or infinite times are dropped before they reach the director's time.
        if (!float.IsFinite(time))
        {
            return;
        }
        _director.time = time;
        // Scrubbing does not evaluate the graph by itself while paused.
        _director.Evaluate();
    }

    public event Action StateChanged
    {
        add
        {
            // The director's stopped event is hooked only for the first subscriber and released
            // after the last, so one handler is ever attached however many subscribe.
            if (_stateChanged == null)
            {
                _director.stopped += OnDirectorStopped;
            }
            _stateChanged += value;
        }
        remove
        {
            _stateChanged -= value;
            // The null check covers a director destroyed while subscribers remained; its stopped
            // event is then left alone.
            if (_stateChanged == null && _director != null)
            {
                _director.stopped -= OnDirectorStopped;
            }
        }
    }

    private void OnDirectorStopped(PlayableDirector _)
    {
        // Only stop is forwarded; Play and Pause called through this source raise nothing.
        _stateChanged?.Invoke();
    }
}
