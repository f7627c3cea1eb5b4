/*
 * Drives a PlayableDirector with a play/pause button, swaps the button sprite, and shows the
 * current time. Update refreshes the readout each frame and pauses playback once time reaches
 * duration. TogglePlayPause then rewinds to 0 before playing again.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using TMPro;

public class TimeLineController : MonoBehaviour
{
    // Fields
    public PlayableDirector playableDirector;
    public Button toggleButton;
    public Sprite playSprite;
    public Sprite pauseSprite;
    public TextMeshProUGUI timeDisplay;
    private Image _buttonImage;

    // Methods
    void Start()
    {
        if (playableDirector)
            playableDirector.stopped += OnTimelineStopped;
        if (toggleButton)
            _buttonImage = toggleButton.GetComponent<Image>();
    }

    void Update()
    {
        if (!playableDirector) return;
        UpdateTimeDisplay();
        // Pausing at the end and showing the play sprite lets the next toggle go through the
        // rewind branch.
        if (playableDirector.state == PlayState.Playing && playableDirector.time >= playableDirector.duration)
        {
            playableDirector.Pause();
            UpdateButtonImage(false);
        }
    }

    public void TogglePlayPause()
    {
        if (!playableDirector) return;
        if (playableDirector.state == PlayState.Playing)
        {
            playableDirector.Pause();
            UpdateButtonImage(false);
        }
        else
        {
            // Evaluate applies frame 0 before Play, so playback restarts from the beginning
            // instead of past the end.
            if (playableDirector.time >= playableDirector.duration)
            {
                playableDirector.time = 0;
                playableDirector.Evaluate();
            }
            playableDirector.Play();
            UpdateButtonImage(true);
        }
    }

    public void SetTimelinePosition(float time)
    {
        if (!playableDirector) return;
        // The value is not clamped. Evaluate shows the new frame at once, even while paused.
        playableDirector.time = time;
        playableDirector.Evaluate();
    }

    public float GetTimelinePosition()
    {
        // Returns 0 when no director is assigned.
        return playableDirector ? (float)playableDirector.time : 0f;
    }

    private void UpdateButtonImage(bool isPlaying)
    {
        if (!_buttonImage) return;
        _buttonImage.sprite = isPlaying ? pauseSprite : playSprite;
    }

    private void UpdateTimeDisplay()
    {
        // F2 keeps two decimals, so 3.14159 shows as "3.14".
        if (timeDisplay && playableDirector)
            timeDisplay.text = $"{playableDirector.time:F2}";
    }

    private void OnTimelineStopped(PlayableDirector director)
    {
        UpdateButtonImage(false);
    }
}
