/*
 * Drives a key's look from pointer state, an optional highlight and the audio manager. LateUpdate
 * folds on, pressed, hovered and muted into a bit mask, and resets the sprite, glyph colors and
 * sound icon only when that mask changes. It then offsets the face and content vertically from
 * heights recorded in OnEnable, writing positions only when an offset changes. Hover and press are
 * ignored while an attached Button is not interactable.
 */
using Script.Audio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The key's face plate: swaps the sprite as the key is hovered, pressed, and
/// held on for a panel that's open (the sprite is the whole look), recoloring
/// a few glyphs to match, and moving the icon and the caption on hover and
/// press.
/// </summary>
[DisallowMultipleComponent]
public class HudKeyFace : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [Tooltip("Move with the face on hover and press: the icon and the caption.")]
    public RectTransform[] content = new RectTransform[0];

    [Tooltip("The old on-ring. Kept off: the on sprite replaces it.")]
    public Outline[] outlines = new Outline[0];

    public Graphic[] ink = new Graphic[0];
    public Color inkColor = Color.white, onInkColor = Color.white;
    public Color mutedInkColor = Color.gray;

    public Image face;

    public Sprite normalSprite;

    public Sprite hoverSprite;

    [Tooltip("The face already sunk onto its lip.")]
    public Sprite pressedSprite;

    public Sprite onSprite;
    public HudKeyHighlight highlight;
    public bool soundKey;
    public Image icon;
    public Sprite soundIcon, muteIcon;

    public float hoverLift = 1f, pressDrop = 2f;

    Button _button;
    bool _hover, _press;
    float _faceBaseY;
    float[] _contentBaseY;
    /// <summary>
    /// Matches no mask, so the first LateUpdate after enabling always applies the look.
    /// </summary>
    int _state = -1;
    /// <summary>
    /// NaN never compares approximately equal, so the first LateUpdate always places.
    /// </summary>
    float _faceLift = float.NaN;
    float _contentLift = float.NaN;

    public void OnPointerEnter(PointerEventData e) => _hover = true;
    /// <summary>
    /// Leaving also drops the press, so dragging off the key doesn't leave it sunk.
    /// </summary>
    public void OnPointerExit(PointerEventData e) { _hover = false; _press = false; }
    public void OnPointerDown(PointerEventData e) => _press = true;
    public void OnPointerUp(PointerEventData e) => _press = false;

    void OnEnable()
    {
        // Without a Button the key counts as always enabled.
        TryGetComponent(out _button);

        _faceBaseY = face ? face.rectTransform.anchoredPosition.y : 0f;
        _contentBaseY = new float[content.Length];
        for (int i = 0; i < content.Length; i++)
            if (content[i]) _contentBaseY[i] = content[i].anchoredPosition.y;

        _state = -1;
        _faceLift = _contentLift = float.NaN;
    }

    void OnDisable()
    {
        _hover = _press = false;
        // Returns everything to its base so the next OnEnable records resting heights, not lifted
        // ones.
        Place(0f, 0f);
    }

    void LateUpdate()
    {
        // Rechecked every frame, so an outline enabled elsewhere goes off again.
        foreach (var o in outlines)
            if (o && o.enabled) o.enabled = false;

        bool enabled = _button == null || _button.IsInteractable();
        bool hover = _hover && enabled, press = _press && enabled;

        var sound = AudioManager.Instance;
        bool soundOn = sound != null && sound.IsSoundOn;
        // && binds tighter than ||: on when the highlight is active, or for a sound key while
        // sound is on.
        bool on = highlight && highlight.IsActive || (soundKey && soundOn);
        bool muted = soundKey && sound != null && !soundOn;

        // Example: pressed, hovered and muted gives 2 | 4 | 8 = 14.
        int state = (on ? 1 : 0) | (press ? 2 : 0) | (hover ? 4 : 0) | (muted ? 8 : 0);
        if (state != _state)
        {
            _state = state;
            // On outranks press, press outranks hover: an on key keeps its on sprite while
            // pressed.
            var sprite = on ? onSprite : press ? pressedSprite : hover ? hoverSprite : normalSprite;
            if (face && sprite) face.sprite = sprite;

            var c = on ? onInkColor : muted ? mutedInkColor : inkColor;
            foreach (var g in ink)
                if (g) g.color = new Color(c.r, c.g, c.b, g.color.a);

            if (soundKey && icon)
            {
                var want = muted ? muteIcon : soundIcon;
                if (want) icon.sprite = want;
            }
        }

        float lift = press ? -pressDrop : hover ? hoverLift : 0f;

        // With its own press sprite the face has moved already: re-seating it
        // by the drop would sink it twice.
        float faceLift = press && !on ? 0f : lift;

        if (Mathf.Approximately(faceLift, _faceLift) && Mathf.Approximately(lift, _contentLift))
            return;

        Place(faceLift, lift);
    }

    void Place(float faceLift, float contentLift)
    {
        _faceLift = faceLift;
        _contentLift = contentLift;

        if (face) SetY(face.rectTransform, _faceBaseY + faceLift);

        // There are no base positions to offset from until OnEnable has run.
        if (_contentBaseY == null) return;

        // Bounded by both lengths, since content may change size after OnEnable captured it.
        for (int i = 0; i < content.Length && i < _contentBaseY.Length; i++)
            if (content[i]) SetY(content[i], _contentBaseY[i] + contentLift);
    }

    static void SetY(RectTransform rt, float y)
    {
        var p = rt.anchoredPosition;
        p.y = y;
        rt.anchoredPosition = p;
    }
}
