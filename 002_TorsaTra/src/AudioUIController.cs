/*
 * Connects the toolbar's sliders, keys and icons to the shared AudioManager in both directions.
 * Start binds each assigned control to a manager call, then subscribes Refresh to the manager's
 * Changed event and runs it once, so input goes out through the manager and every displayed state
 * comes back only through Refresh. Most controls are optional and skipped when unassigned. The
 * effects slider and the manager are required: without either, Start returns before binding
 * anything and the controller does nothing.
 */
using Script.Audio;
using UnityEngine;
using UnityEngine.UI;

public class AudioUIController : MonoBehaviour
{
    [Header("UI Buttons")]
    [SerializeField] private Button bgmButton;
    // Optional: the sound (effects) key. Assign it only on toolbars where a
    // tap on the key mutes the effects directly. Leave it empty when the key
    // just opens the volume panel (sliders) and never mutes by itself.
    [Tooltip("Optional. Assign it only where a tap on the sound key should mute the effects (older toolbars). Leave empty when the key just opens the volume panel.")]
    [SerializeField] private Button sfxButton;

    [Header("UI Sliders")]
    [Tooltip("Sound volume (the effects).")]
    [SerializeField] private Slider slider;
    [Tooltip("Optional. Music volume, behaves like the sound slider. Leave empty on toolbars without a music slider.")]
    [SerializeField] private Slider musicSlider;

    [Header("UI IMAGE")]
    [SerializeField] private Sprite onImage;
    [SerializeField] private Sprite offImage;
    [SerializeField] private Image soundButtonImage;
    [Tooltip("Outline of the music key, lit while the music is on.")]
    [SerializeField] private HudKeyHighlight musicHighlight;
    [Tooltip("Older toolbars: tint of the music key. Ignored when Music Highlight is assigned.")]
    [SerializeField] private ButtonColorControll buttonColorControll;

    [Header("Sound on/off key (optional)")]
    [Tooltip("Switches all sound off and on in one tap, like dragging the slider to 0 and back, without moving the slider.")]
    [SerializeField] private Button soundToggleButton;
    [Tooltip("Speaker icon of the sound on/off key. Uses the same On / Off sprites as the sound icon above.")]
    [SerializeField] private Image soundToggleIcon;
    [Tooltip("Outline of the sound on/off key, lit while sound is on.")]
    [SerializeField] private HudKeyHighlight soundToggleHighlight;

    /// <summary>
    /// Set once in Start and null when no manager instance exists then, which is the case OnDestroy
    /// checks before unsubscribing.
    /// </summary>
    private AudioManager _audio;

    private void Start()
    {
        _audio = AudioManager.Instance;

        // Returning here also skips the Changed subscription, which is what lets Refresh use
        // slider without its own null check.
        if (!slider || _audio == null)
            return;

        slider.minValue = 0f;
        // Removing before adding keeps exactly one OnSliderChanged listener on the slider.
        slider.onValueChanged.RemoveListener(OnSliderChanged);
        slider.onValueChanged.AddListener(OnSliderChanged);

        if (musicSlider)
        {
            musicSlider.minValue = 0f;
            musicSlider.onValueChanged.RemoveListener(OnMusicSliderChanged);
            musicSlider.onValueChanged.AddListener(OnMusicSliderChanged);
        }

        Bind(sfxButton, OnSfxButton);
        Bind(bgmButton, OnBgmButton);
        Bind(soundToggleButton, OnSoundToggleButton);
        _audio.Changed += Refresh;
        Refresh();
    }

    private void OnDestroy()
    {
        if (_audio != null)
            _audio.Changed -= Refresh;
    }

    /// <summary>
    /// Null-safe binding for optional keys; binding the same action twice still leaves a single
    /// listener.
    /// </summary>
    private static void Bind(Button button, UnityEngine.Events.UnityAction action)
    {
        if (!button)
            return;
        button.onClick.RemoveListener(action);
        button.onClick.AddListener(action);
    }

    private void OnSliderChanged(float value)
    {
        _audio.SetUserVolume(value);
    }

    private void OnMusicSliderChanged(float value)
    {
        _audio.SetUserMusicVolume(value);
    }

    // Mutes the effects only.
    private void OnSfxButton()
    {
        _audio.MuteUnmuteSfx();
    }

    private void OnBgmButton()
    {
        _audio.MuteUnmuteBGM();
    }

    private void OnSoundToggleButton()
    {
        _audio.ToggleSound();
    }

    private void Refresh()
    {
        // SetValueWithoutNotify keeps the refresh from firing OnSliderChanged and writing the
        // value back to the manager. A muted channel reads 0 while its stored volume is kept, so
        // with SfxVolume 0.7 the slider shows 0 while muted and 0.7 again after unmuting.
        slider.SetValueWithoutNotify(_audio.IsSfxAudible ? _audio.SfxVolume : 0f);
        if (musicSlider)
            musicSlider.SetValueWithoutNotify(_audio.IsBgmAudible ? _audio.MusicVolume : 0f);

        if (soundButtonImage)
            soundButtonImage.sprite = _audio.IsSfxAudible ? onImage : offImage;

        // When both music indicators are assigned, musicHighlight wins and the tint is left alone.
        bool musicOn = _audio.IsBgmAudible;
        if (musicHighlight)
            musicHighlight.SetActive(musicOn);
        else if (buttonColorControll)
            buttonColorControll.SetSelected(musicOn);

        // The on/off key follows IsSoundOn, a separate flag from the IsSfxAudible used by the
        // effects icon, so the two icons can show different sprites at once.
        bool soundOn = _audio.IsSoundOn;
        if (soundToggleIcon)
            soundToggleIcon.sprite = soundOn ? onImage : offImage;
        if (soundToggleHighlight)
            soundToggleHighlight.SetActive(soundOn);
    }
}
