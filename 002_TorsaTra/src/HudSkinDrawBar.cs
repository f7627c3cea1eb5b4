using Drawing;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the Hand-Skin drawing bar at the bottom of the screen on every screen size,
/// because the baked position only fit the design resolution. Also shows the current
/// tool, colour and brush size on its keys.
/// </summary>
[DisallowMultipleComponent]
public class HudSkinDrawBar : MonoBehaviour
{
    /// <summary>
    /// Read every frame for pen, eraser, colour and brush size; with no canvas the keys keep
    /// whatever state they last had.
    /// </summary>
    public DrawingCanvas canvas;

    public HudSkinKey penKey;
    public HudSkinKey eraserKey;

    [Header("Screen Fit")]
    [Tooltip("Keep the drawing bar at the bottom of the screen on every screen size, with its buttons sitting on it")]
    public bool fitToScreen = true;

    [Tooltip("Gap between the bar and the bottom edge (or the phone's safe area), in bar units")]
    public float bottomMargin = 18f;

    [Tooltip("Gap between the bar and the colour / thickness pop-ups above it, in bar units")]
    public float popupGap = 18f;

    public HudSkinKey colorKey;
    public GameObject colorPanel;
    public Image colorSwatch;
    public GameObject[] swatchMarks = new GameObject[0];
    public Color[] swatchColors = new Color[0];

    public HudSkinKey sizeKey;
    public GameObject sizePanel;
    public HudSkinKey[] sizeKeys = new HudSkinKey[0];
    public int[] sizeValues = new int[0];

    public Button closeButton;
    public Button closeTarget;

    RectTransform _bar;
    RectTransform[] _keys;
    float[] _keyX;
    float _colorX;
    float _sizeX;
    bool _measured;
    int _fitFrames;
    Vector2Int _screen;
    Rect _safe;
    HudSkinLayout[] _layouts;

    static readonly Vector3[] Corners = new Vector3[4];

    void Awake()
    {
        if (closeButton)
            closeButton.onClick.AddListener(() =>
            {
                if (closeTarget) closeTarget.onClick.Invoke();
            });
    }

    void OnEnable()
    {
        // Six frames of fitting after each enable give the canvas and safe area time to settle
        // before the bar stops moving.
        _fitFrames = 6;
    }

    void Update()
    {
        if (!canvas) return;

        // The eraser is checked separately so the pen key is only on while painting and not
        // erasing.
        bool painting = canvas.IsPenActive;
        bool erasing = canvas.IsErasing;
        if (penKey) penKey.forceOn = painting && !erasing;
        if (eraserKey) eraserKey.forceOn = erasing;

        if (colorKey) colorKey.forceOpen = colorPanel && colorPanel.activeSelf;
        if (sizeKey) sizeKey.forceOpen = sizePanel && sizePanel.activeSelf;

        Color color = canvas.drawColor;
        // Alpha is forced to 1 so a translucent draw colour still shows as a solid swatch and
        // compares only on RGB below.
        color.a = 1f;
        if (colorSwatch && colorSwatch.color != color) colorSwatch.color = color;
        for (int i = 0; i < swatchMarks.Length && i < swatchColors.Length; i++)
        {
            if (!swatchMarks[i]) continue;
            Color c = swatchColors[i];
            // A mark shows when each channel is within 0.01, so a colour that went through float
            // rounding still matches its swatch.
            bool pick = Mathf.Abs(c.r - color.r) < 0.01f &&
                        Mathf.Abs(c.g - color.g) < 0.01f &&
                        Mathf.Abs(c.b - color.b) < 0.01f;
            if (swatchMarks[i].activeSelf != pick) swatchMarks[i].SetActive(pick);
        }

        for (int i = 0; i < sizeKeys.Length && i < sizeValues.Length; i++)
        {
            if (!sizeKeys[i]) continue;
            // Sizes below 1 are treated as 1, so a 0 entry lights up when the brush is at size 1.
            sizeKeys[i].forceOn = Mathf.Max(1, sizeValues[i]) == canvas.brushSize;
        }
    }

    void LateUpdate()
    {
        if (!fitToScreen) return;

        // Re-fit a couple of frames after anything changes the screen: on phones the first
        // layout pass runs before the safe area / orientation has settled, leaving the bar
        // drawn with its design-time spot under the new resolution.
        var screen = new Vector2Int(Screen.width, Screen.height);
        // A change raises the count to at least 2 without cutting short a longer run already
        // queued by OnEnable.
        if (screen != _screen || Screen.safeArea != _safe)
            _fitFrames = Mathf.Max(_fitFrames, 2);
        if (_fitFrames <= 0) return;
        _fitFrames--;
        // Stored only once a fit runs; a change while frames are still counting down is still
        // caught on a later frame.
        _screen = screen;
        _safe = Screen.safeArea;

        Fit();
    }

    // The height of a key's picture centre in bar space, measured from the artwork itself.
    float FaceY(HudSkinKey k)
    {
        // NaN marks "no picture to measure", and the caller then leaves that key at the bar's
        // middle line.
        if (!k) return float.NaN;
        var face = k.face ? k.face.rectTransform : k.lift;
        if (!face) return float.NaN;
        face.GetWorldCorners(Corners);
        // Corners 0 and 2 are bottom-left and top-right, so their midpoint is the picture's centre
        // whatever its pivot.
        return _bar.InverseTransformPoint((Corners[0] + Corners[2]) * 0.5f).y;
    }

    static RectTransform Host(Component c)
    {
        if (!c) return null;
        // Searches inactive parents too, so a key inside a hidden button still finds its button.
        var b = c.GetComponentInParent<Button>(true);
        return b ? b.transform as RectTransform : null;
    }

    void Fit()
    {
        if (!_bar)
            _bar = transform.Find("SkinDrawBar") as RectTransform;
        if (!_bar) return;

        var canvasUi = GetComponentInParent<UnityEngine.Canvas>();
        if (!canvasUi) return;
        var root = canvasUi.rootCanvas.transform as RectTransform;

        // Measured once, from the authored layout; later fits reuse these spots so repeated fits
        // never drift.
        if (!_measured)
        {
            // The keys and pop-ups keep their design-time horizontal spots along the bar;
            // the bar itself moves to sit on the bottom of the screen or the phone's safe
            // area at any resolution and aspect ratio.
            _keys = new[]
            {
                canvas ? canvas.penButton.transform as RectTransform : null,
                Host(colorKey),
                Host(sizeKey),
                canvas ? canvas.eraseButton.transform as RectTransform : null,
                canvas ? canvas.clearButton.transform as RectTransform : null
            };
            _keyX = new float[_keys.Length];
            for (int i = 0; i < _keys.Length; i++)
                if (_keys[i]) _keyX[i] = _bar.InverseTransformPoint(_keys[i].position).x;
            if (colorPanel) _colorX = _bar.InverseTransformPoint(colorPanel.transform.position).x;
            if (sizePanel) _sizeX = _bar.InverseTransformPoint(sizePanel.transform.position).x;
            _measured = true;
        }

        var corners = new Vector3[4];
        root.GetWorldCorners(corners);
        Vector3 bottomLeft = corners[0], topLeft = corners[1];
        // Safe-area bottom as a fraction of screen height, e.g. 34 px on an 844 px screen gives
        // about 0.04 of the way up the root canvas.
        float safeBottom = Screen.height > 0 ? Screen.safeArea.yMin / Screen.height : 0f;
        var bottom = Vector3.Lerp(bottomLeft, topLeft, safeBottom);

        float s = Mathf.Abs(_bar.lossyScale.y);
        float half = _bar.rect.height * 0.5f;
        var pos = _bar.position;
        // Margin and half height are in bar units, so scaling by the bar's world scale turns them
        // into world units; the bar's centre then sits half its height above the margin.
        pos.y = bottom.y + (bottomMargin + half) * s;
        _bar.position = pos;

        for (int i = 0; i < _keys.Length; i++)
        {
            if (!_keys[i]) continue;
            _keys[i].position = _bar.TransformPoint(new Vector3(_keyX[i], 0f, 0f));

            // Shift each button so its picture is centred on the bar's middle line.
            float face = FaceY(_keys[i].GetComponentInChildren<HudSkinKey>(true));
            if (float.IsNaN(face)) continue;
            // The key's picture sits at y = face, so moving it by -face puts the picture on the
            // bar's middle line (y 0).
            float lift = 0f - face;
            if (Mathf.Abs(lift) > 0.01f)
                _keys[i].position = _bar.TransformPoint(new Vector3(_keyX[i], lift, 0f));
        }

        // Pop-up centres sit popupGap above the bar's top edge, in bar units.
        float above = half + popupGap;
        if (colorPanel) colorPanel.transform.position = _bar.TransformPoint(new Vector3(_colorX, above, 0f));
        if (sizePanel) sizePanel.transform.position = _bar.TransformPoint(new Vector3(_sizeX, above, 0f));

        // A HudSkinLayout above would move these straight back every frame, so its stored
        // positions follow the fitted ones.
        Keep(_bar);
        // Must run after every move above; a layout restored from the old stored spots would undo
        // this fit.
        foreach (var rt in _keys) Keep(rt);
        if (colorPanel) Keep(colorPanel.transform as RectTransform);
        if (sizePanel) Keep(sizePanel.transform as RectTransform);
    }

    void Keep(RectTransform rt)
    {
        if (!rt) return;
        // Found once and cached, so layouts added above the bar later are not updated.
        if (_layouts == null)
            _layouts = GetComponentsInParent<HudSkinLayout>(true);
        foreach (var l in _layouts)
        {
            if (!l || l.layoutRects == null) continue;
            // Only entries present in both arrays are matched, so a shorter position list leaves
            // the extra rects alone.
            for (int i = 0; i < l.layoutRects.Length && i < l.layoutPos.Length; i++)
                if (l.layoutRects[i] == rt)
                    l.layoutPos[i] = rt.anchoredPosition;
        }
    }

}
