/*
 * Keeps a slider in step with a TimeLineController and hides the slider's canvas while
 * SectionTimelineUI reports that it is driving the same director. Update copies the position into
 * the slider each frame, and OnSliderValueChanged writes the slider value back.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeLineUI : MonoBehaviour
{
    // Fields
    public Slider timelineSlider;
    public TimeLineController timelineControl;
    Canvas _canvas;
    bool _hidden;

    // Methods
    void OnEnable()
    {
        // Passing true finds the parent Canvas even when it is inactive.
        _canvas = timelineSlider ? timelineSlider.GetComponentInParent<Canvas>(true) : null;
        SectionTimelineUI.BoundChanged += Refresh;
        Refresh();
    }

    void OnDisable()
    {
        SectionTimelineUI.BoundChanged -= Refresh;
        // Disabling always restores the canvas so it is not left hidden.
        Hide(false);
    }

    void Update()
    {
        if (_hidden || !timelineSlider || !timelineControl) return;
        timelineSlider.value = timelineControl.GetTimelinePosition();
    }

    void Refresh() => Hide(SectionTimelineUI.IsDriving(timelineControl ? timelineControl.playableDirector : null));

    void Hide(bool hide)
    {
        // Repeating the same state does nothing, and without a canvas there is nothing to toggle.
        if (hide == _hidden || !_canvas) return;
        if (hide && !_canvas.enabled) return; // never drove a Director this session - nothing was shown to take away
        _hidden = hide;
        _canvas.enabled = !hide;
        // The raycaster follows the canvas so a hidden slider cannot take clicks.
        if (_canvas.TryGetComponent<GraphicRaycaster>(out var raycaster)) raycaster.enabled = !hide;
    }

    public void OnSliderValueChanged()
    {
        if (!timelineSlider || !timelineControl) return;
        timelineControl.SetTimelinePosition(timelineSlider.value);
    }
}
