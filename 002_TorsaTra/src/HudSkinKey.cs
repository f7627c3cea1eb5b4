using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One key of the hand-drawn HUD skin: the face image lifts on hover and drops on press,
/// the shadows under it shift with it, and the key's own glow comes on while the key is on.
/// </summary>
[DisallowMultipleComponent]
public class HudSkinKey : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public Image face;          // the key face: normal / hover / on pictures
    public Image drop;          // the soft shadow under the face
    /// <summary>
    /// The face and its shadows move here, never in Update, so they win over other animation.
    /// </summary>
    public RectTransform lift;  // moved by the hover / press offset (the face)
    public RectTransform soft;  // the drawn paper shadow, kept softOffset below the face

    public GameObject glow;        // the key's own glow (active while it is on)
    public Sprite normalSprite;
    public Sprite hoverSprite;     // optional
    public Sprite onSprite;
    public Sprite openSprite;      // the picture held while this key's own menu is open
    public bool forceOn;           // shows the "on" picture (held, not only hovered)
    public bool forceOpen;         // shows the "open" picture

    public HudKeyHighlight highlight;   // the key is on while this highlight is active

    public float hoverLift = 1f;
    public float pressDrop = 2f;
    public float dropOffset = 3f;       // how far the face sits above the shadow when raised
    public float softOffset = 5f;       // same, for the separately drawn paper shadow

    bool _hover;
    bool _press;
    int _state = -1;    // the picture+shadow combination last applied (-1 = not yet)
    float _offset = float.NaN;  // the lift last applied, so the position writes are not redone every frame

    // The shadow's colour while the key is off and while it is on.
    public Color dropColor = Color.black;
    public Color onDropColor = Color.black;

    // Outlines on the key that are kept switched off.
    public Outline[] outlines = new Outline[0];

    // Graphics tinted with the key's ink colour; their alpha is kept.
    public Graphic[] ink = new Graphic[0];
    public Color inkColor = Color.white;         // off state
    public Color onInkColor = Color.white;       // on state

    // The ink colour for a sound key while the game is silent.
    public Color mutedInkColor = Color.gray;

    // The speaker key: its icon switches to the mute picture while the game is silent -
    // muted or volume at zero.
    public bool soundKey;
    public Image icon;
    public Sprite soundIcon;
    public Sprite muteIcon;

    public void OnPointerEnter(PointerEventData e) { _hover = true; }
    public void OnPointerExit(PointerEventData e) { _hover = false; _press = false; }
    public void OnPointerDown(PointerEventData e) { _press = true; }
    public void OnPointerUp(PointerEventData e) { _press = false; }

    void OnDisable()
    {
        _hover = _press = false;
        // Reset so the first frame after re-enabling rewrites the picture and positions even if
        // the state matches the old one.
        _state = -1;
        _offset = float.NaN;
    }

    // A late update, after any generic button animation, so the skin picture always wins.
    void LateUpdate()
    {
        foreach (var o in outlines)
            if (o && o.enabled) o.enabled = false;

        // On wins over open and hover; open shows only when an open picture is assigned.
        bool on = (highlight && highlight.IsActive) || forceOn;
        bool opened = !on && forceOpen && openSprite;

        // The game counts as silent when audio is paused or the volume is at zero.
        bool silent = soundKey && (AudioListener.pause || AudioListener.volume <= 0.001f);

        // Codes: 0 normal, 1 hover, 2 on; +10 silent, +20 open. They are kept apart so each
        // combination gets its own code.
        int state = on ? 2 : (_hover ? 1 : 0);
        if (soundKey) state += silent ? 10 : 0;
        if (opened) state += 20;
        if (state != _state)
        {
            _state = state;
            if (face)
                face.sprite = on ? onSprite
                            : opened ? openSprite
                            : (_hover && hoverSprite) ? hoverSprite : normalSprite;
            if (drop) drop.color = on ? onDropColor : dropColor;
            if (glow) glow.SetActive(on);

            // The ink graphics take the on, muted or normal ink colour.
            var c = on ? onInkColor : (silent ? mutedInkColor : inkColor);
            foreach (var g in ink)
                if (g) g.color = new Color(c.r, c.g, c.b, g.color.a);

            // The speaker key shows the mute icon while the game is silent.
            if (soundKey && icon) icon.sprite = silent ? muteIcon : soundIcon;
        }

        // Press wins over hover, so the face drops by pressDrop below rest.
        float offset = _press ? -pressDrop : (_hover ? hoverLift : 0f);
        if (Mathf.Approximately(offset, _offset))
            return;
        _offset = offset;
        if (lift)
            lift.anchoredPosition = new Vector2(0f, offset);
        if (drop)
            drop.rectTransform.anchoredPosition = new Vector2(0f, _press ? -dropOffset + pressDrop : offset - dropOffset);
        if (soft)
            soft.anchoredPosition = new Vector2(0f, offset - softOffset);
    }
}
