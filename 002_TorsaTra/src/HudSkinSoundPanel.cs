/*
 * Keeps the settings panel's sound controls in step with AudioManager's audible flags and its two
 * sliders. Awake wires the sfx button to toggle sfx mute. Each LateUpdate first restores the
 * stored rect layout, then folds three flags into a bitmask and repaints sprites, colours and
 * texts only when that mask changes; percent labels are rewritten only when the rounded percent
 * changes. OnEnable resets the caches so the first frame after opening always repaints. With no
 * AudioManager instance every flag reads as on.
 */
using Script.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Skins the in-game settings menu (SoundPanel.prefab) with the HUD skin.
//
// The sfx button mutes and unmutes sound effects; faces, icons, slider
// fills and thumbs, value text and labels repaint with the audio state,
// and the stored layout is reapplied every frame.

[DisallowMultipleComponent]
public class HudSkinSoundPanel : MonoBehaviour
{
    public Button  sfxButton;
    public Image   sfxFace;
    public Sprite  sfxOnSprite, sfxOffSprite;
    public Image   sfxIcon;                               // speaker only
    public Sprite  soundIcon, muteIcon;
    public Image   musicIcon;
    public Sprite  musicIconSprite, musicOffIconSprite;

    public Slider  sfxSlider, musicSlider;
    public Image   sfxFill, musicFill;
    public Image   sfxThumb, musicThumb;
    public Sprite  fillOn, fillOff, thumbOn, thumbOff;
    public TMP_Text sfxValue, musicValue;    // percent text
    public TMP_Text sfxLabel, musicLabel;    // whole label
    public TMP_Text musicOffTag;

    public TMP_Text allText;
    public string  allOffText, allOnText;
    public Graphic[] sfxInk = new Graphic[0];

    public Color valueOn  = Color.cyan, valueOff  = Color.gray;
    public Color labelOn  = Color.white, labelOff = Color.gray;
    public Color inkOn    = Color.white, inkOff   = Color.gray;

    public RectTransform[] layoutRects = new RectTransform[0];
    public Vector2[]       layoutAnchorMin = new Vector2[0], layoutAnchorMax = new Vector2[0];
    public Vector2[]       layoutPivot = new Vector2[0], layoutPos = new Vector2[0], layoutSize = new Vector2[0];
    public Vector3[] layoutScale = new Vector3[0];

    /// <summary>
    /// -1 is never a real mask (0 to 7), so the first LateUpdate after it is set always repaints.
    /// </summary>
    int _state = -1;
    int _sfxPct = -1;
    int _musicPct = -1;


    void Awake()
    {	
        if (sfxButton)
        {
            sfxButton.onClick.AddListener(() =>
            {
                AudioManager audio = AudioManager.Instance;
                if (audio != null) audio.MuteUnmuteSfx();
            });
        }
    }

    // Restores each stored rect's anchors, pivot, size, scale and position.
    void ApplyLayout()
    {
        int n = layoutRects.Length;
        for (int i = 0; i < n; i++)
        {
            RectTransform r = layoutRects[i];
            // Entries past the end of layoutPos are skipped, so a shorter position array leaves
            // the later rects untouched.
            if (!r || i >= layoutPos.Length) continue;
            // Each property is compared before it is written, so a frame where nothing moved
            // assigns nothing.
            if (r.anchorMin != layoutAnchorMin[i]) r.anchorMin = layoutAnchorMin[i];
            if (r.anchorMax != layoutAnchorMax[i]) r.anchorMax = layoutAnchorMax[i];
            if (r.pivot != layoutPivot[i]) r.pivot = layoutPivot[i];
            if (r.sizeDelta != layoutSize[i]) r.sizeDelta = layoutSize[i];
            if (r.localScale != layoutScale[i]) r.localScale = layoutScale[i];
            if (r.localRotation != Quaternion.identity) r.localRotation = Quaternion.identity;
            if (r.anchoredPosition != layoutPos[i])
                r.anchoredPosition = layoutPos[i];
        }
    }

    void OnEnable()
    {
        ApplyLayout();
        _state = -1; _sfxPct = _musicPct = -1;   // force a repaint: sfx changes apply while closed
    }

    void LateUpdate()
    {
        // Runs every frame, so anything else that moved or rotated these rects is undone before
        // the repaint.
        ApplyLayout();
        AudioManager a = AudioManager.Instance;
        bool sfxOn   = a == null || a.IsSfxAudible;
        bool musicOn = a == null || a.IsBgmAudible;   // bgm channel only
        bool all     = a == null || a.IsSoundOn;

        // sfx audible, music off, sound on gives 1 | 0 | 4 = 5; any flip in one flag gives a new
        // mask and one full repaint.
        int state = (sfxOn ? 1 : 0) | (musicOn ? 2 : 0) | (all ? 4 : 0);
        if (state != _state)
        {
            _state = state;
            if (sfxFace)  sfxFace.sprite  = sfxOn ? sfxOnSprite : sfxOffSprite;
            if (sfxIcon)  sfxIcon.sprite  = sfxOn ? soundIcon : muteIcon;

            foreach (Graphic g in sfxInk)
                if (g) g.color = sfxOn ? inkOn : inkOff;
            if (musicIcon) musicIcon.sprite = musicOn ? musicIconSprite : musicOffIconSprite;

            if (sfxFill)      sfxFill.sprite      = sfxOn   ? fillOn  : fillOff;
            if (musicFill)    musicFill.sprite    = musicOn ? fillOn  : fillOff;
            if (sfxThumb)     sfxThumb.sprite     = sfxOn   ? thumbOn : thumbOff;
            if (musicThumb)   musicThumb.sprite   = musicOn ? thumbOn : thumbOff;

            if (sfxValue)    sfxValue.color    = sfxOn   ? valueOn : valueOff;
            if (musicValue)  musicValue.color  = musicOn ? valueOn : valueOff;
            if (sfxLabel)    sfxLabel.color    = sfxOn   ? labelOn : labelOff;
            if (musicLabel)  musicLabel.color  = musicOn ? labelOn : labelOff;

            if (musicOffTag) musicOffTag.gameObject.SetActive(!musicOn);

            // While sound is on the label shows allOffText, and allOnText while it is off.
            if (allText) allText.text = all ? allOffText : allOnText;
        }

        int sp = Percent(sfxSlider);
        // The cache is only updated when the text exists, so a missing label just repeats this
        // cheap check each frame.
        if (sp != _sfxPct && sfxValue)
        {
            _sfxPct = sp; sfxValue.text = sp + "%";
        }
        int mp = Percent(musicSlider);
        if (mp != _musicPct && musicValue)
        {
            _musicPct = mp; musicValue.text = mp + "%";
        }
    }

    // Percent of the slider's own range, not a fixed 0-1.
    static int Percent(Slider s)
    {
        if (!s) return 0;
        float range = s.maxValue - s.minValue;
        // The result is relative to the slider's own range: min 0, max 10, value 2.5 gives 2.5 /
        // 10 * 100 = 25. A zero-width range returns 0 instead of dividing by it.
        return range > 1e-6f ? Mathf.RoundToInt((s.value - s.minValue) / range * 100f) : 0;
    }
}
