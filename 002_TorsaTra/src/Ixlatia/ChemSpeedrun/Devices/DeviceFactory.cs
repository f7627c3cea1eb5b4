/*
 * Builds the lab's interactive set pieces from primitives or supplied meshes, then hands each one
 * to a component that drives it at runtime. DeviceFactory keeps the forge, UI builder and theme
 * given to its constructor and uses them for every part. For each device it creates the 3D body
 * and a world-space UI panel with labels, adds a DigitalScale, Vessel, GasVessel or
 * DigitalReadout, and calls Bind on it with the labels it just made. DigitalReadout and
 * DigitalScale then ease their shown numbers toward a target each frame and redraw their labels,
 * and the scale also raises events as its mass changes and as the reading settles. Clickable ties
 * a prop into the step flow by adding a collider, a hint ring, a StepGate and a click target.
 */
using Ixlatia.ChemSpeedrun.Build;
using Ixlatia.ChemSpeedrun.Flow;
using Ixlatia.ChemSpeedrun.Interaction;
using Ixlatia.ChemSpeedrun.Localization;
using Ixlatia.ChemSpeedrun.Notebook;
using Ixlatia.ChemSpeedrun.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Ixlatia.ChemSpeedrun.Devices {

/// <summary>
/// Assembles the interactive devices every experiment needs - a digital balance with an LCD, a
/// beaker, a gas balloon, a numeric readout. Each one is a complete set piece: 3D body,
/// world-space UI readout, state component and (if needed) a StepGate.
/// </summary>
public class DeviceFactory
{
    /// <summary>
    /// Set once in the constructor and used by every builder below without a null check, so both
    /// must be supplied; only the theme is optional.
    /// </summary>
    private readonly Forge _f;
    private readonly UiForge _ui;
    /// <summary>
    /// May be null: the colour properties below, the caption colour in Readout, and both runtime
    /// components fall back to fixed colours when it is.
    /// </summary>
    private readonly NotebookTheme _theme;

    public DeviceFactory(Forge forge, UiForge ui, NotebookTheme theme) {
        _f = forge; _ui = ui; _theme = theme;
    }

    /// <summary>
    /// Theme colours with fixed fallbacks (white, gray, cyan), so devices still get visible text
    /// without a NotebookTheme.
    /// </summary>
    Color Ink    { get { return _theme != null ? _theme.inkPrimary   : Color.white; } }
    Color Dim    { get { return _theme != null ? _theme.inkMuted     : Color.gray;  } }
    Color Accent { get { return _theme != null ? _theme.accent       : Color.cyan;  } }

    // ------------------------------------------------------------------
    //  Digital scale - returns the scale component; its tray is `tray`
    // ------------------------------------------------------------------
    public DigitalScale Scale(Transform parent, string name, Vector3 localPos,
                              int decimals = 2, float width = 0.34f,
                              Mesh bodyMesh = null, Material bodyMaterial = null,
                              PanSide panSide = PanSide.Back) {
        // Every part below is parented under this root, so moving the returned component's
        // transform moves the whole balance.
        GameObject go = _f.Scope.New(name, parent);
        go.transform.localPosition = localPos;
        // A material passed in by the caller wins; otherwise an opaque body material is made from
        // a fixed hex colour through Hex.
        Material bodyMat = bodyMaterial != null ? bodyMaterial :
            _f.Opaque("device_body", Hex("#1A2028"), 0.35f, 0.10f);
        Material panMat  = _f.Opaque("device_pan", Hex("#2A323C"), 0.6f, 0.4f);

        // With a custom mesh, width no longer sizes the body, but it still sizes the pan and
        // places the LCD.
        if (bodyMesh != null) _f.FromMesh("Body", go.transform, bodyMesh, bodyMat);
        else _f.Cube("Body", go.transform, new Vector3(0f, 0.03f, 0f),
                     new Vector3(width, 0.06f, width * 0.82f), bodyMat);
        _f.Cylinder("Pan", go.transform, new Vector3(0f, 0.066f, 0f),
                    new Vector3(width * 0.84f, 0.006f, width * 0.84f), panMat);
        // Empty marker just above the pan. PanOf looks it up by this exact name and falls back to
        // the scale root if it is renamed.
        Transform pan = _f.Scope.New("PanAnchor", go.transform).transform;
        pan.localPosition = new Vector3(0f, 0.072f, 0f);

        // LCD back-lit panel on the rear edge of the chassis
        RectTransform screen = _ui.WorldPanel("Screen", go.transform,
            new Vector3(0f, 0.052f, (panSide == PanSide.Front ? 1f : -1f) * width * 0.44f), new Vector2(210f, 92f), 0.0011f,
            new Vector3(22f, 180f, 0f));
        // The screen panel above sits on the z edge chosen by panSide: Front gives +width*0.44 and
        // Back gives -width*0.44, so the default 0.34 width puts it 0.1496 from centre. It is
        // tilted 22 degrees about x and turned 180 degrees about y; this fill is its backing.
        _ui.Block("ScreenFill", screen, Hex("#080B0F"));
        // The offsets inset the readout 12 on the left and 62 on the right, while the unit starts
        // 152 from the left and stops 10 short of the right. On this 210-wide panel the two
        // therefore don't overlap if the labels stretch to the panel.
        TMP_Text readout = _ui.Label("Readout", screen, "0", 46f, Accent, TextAlignmentOptions.MidlineRight, true);
        readout.rectTransform.offsetMin = new Vector2(12f, 10f);
        readout.rectTransform.offsetMax = new Vector2(-62f, -10f);
        TMP_Text unit = _ui.Label("Unit", screen, "", 18f, Dim, TextAlignmentOptions.MidlineLeft);
        unit.rectTransform.offsetMin = new Vector2(152f, 10f);
        unit.rectTransform.offsetMax = new Vector2(-10f, -10f);
        // Only the lower-left offset is set, so the status keeps whatever upper edge the label
        // helper gave it. DigitalScale writes a settling marker here.
        TMP_Text status = _ui.Label("Status", screen, "", 16f, Dim, TextAlignmentOptions.BottomLeft);
        status.rectTransform.offsetMin = new Vector2(12f, 6f);
        // A 9x9 dot pinned to the top-left corner (anchor 0,1), 16 units in and 14 down.
        // DigitalScale recolours it by stability when a theme is set.
        RectTransform dotRt = _ui.Rect("Dot", screen, new Vector2(0f, 1f), new Vector2(0f, 1f),
                                       Vector2.zero, Vector2.zero);
        dotRt.sizeDelta = new Vector2(9f, 9f);
        dotRt.anchoredPosition = new Vector2(16f, -14f);
        Image dot = dotRt.gameObject.AddComponent<Image>();
        // raycastTarget is off so the dot never catches pointer raycasts.
        dot.sprite = _ui.Circle; dot.color = Accent; dot.raycastTarget = false;

        // decimals is set before the component's Start first formats the reading, so the LCD uses
        // it from the first frame. The factory default is 2, while the component's own default is
        // 3.
        DigitalScale s = go.AddComponent<DigitalScale>();
        s.decimals = decimals;
        s.Bind(readout, unit, status, dot, _theme);
        return s;
    }

    /// <summary>The scale with its pan on the given side: the LCD sits on the other edge.</summary>
    public DigitalScale Scale(Transform parent, string name, Vector3 localPos, PanSide panSide,
                              float width = 0.34f, Mesh bodyMesh = null, Material bodyMaterial = null) {
        // Forwards with two decimals. Only the argument order differs, so callers can choose the
        // pan side without giving a decimal count.
        return Scale(parent, name, localPos, 2, width, bodyMesh, bodyMaterial, panSide);
    }

    /// <summary>
    /// Transform.Find with a plain name searches only direct children. A scale without a direct
    /// PanAnchor child therefore yields the scale's own transform.
    /// </summary>
    public Transform PanOf(DigitalScale scale) {
        Transform child = scale.transform.Find("PanAnchor");
        return child != null ? child : scale.transform;
    }

    // ------------------------------------------------------------------
    //  Beaker - a capacity with a meniscus plane and a floating volume label
    // ------------------------------------------------------------------
    public Vessel Beaker(Transform parent, string name, Vector3 localPos,
                         Color contentColour, float capacityMl = 250f,
                         float radius = 0.045f, float height = 0.12f,
                         Mesh glassMesh = null, Material glassMaterial = null) {
        GameObject go = _f.Scope.New(name, parent);
        go.transform.localPosition = localPos;
        // The fallback glass colour has alpha 0.16, so it is mostly see-through.
        Material glass = glassMaterial != null ? glassMaterial :
            _f.Transparent("glass", new Color(0.75f, 0.85f, 0.91f, 0.16f), 0.92f);
        // With a custom glass mesh, radius and height still size the fill and place the label.
        if (glassMesh != null) _f.FromMesh("Glass", go.transform, glassMesh, glass);
        else _f.Cylinder("Glass", go.transform, new Vector3(0f, height * 0.5f, 0f),
                         new Vector3(radius * 2f, height * 0.5f, radius * 2f), glass);
        // The material name carries the content colour's RGB hex, with alpha left out; pure red
        // gives "fill_FF0000".
        Material fluid = _f.Transparent("fill_" + ColorUtility.ToHtmlStringRGB(contentColour),
                                        contentColour, 0.65f);
        // The fill is built on a pivot at its base, 0.004 above the floor, at 0.92 of the radius
        // and 0.94 of the height so it sits inside the glass. That pivot is what Vessel.Bind
        // receives.
        Transform fillPivot = _f.BasePivot(PrimitiveType.Cylinder, "Fill", go.transform,
            new Vector3(0f, 0.004f, 0f), radius * 0.92f, height * 0.94f, fluid);
        // The label floats 0.06 above the rim: with the default 0.12 height it sits at y 0.18.
        RectTransform label = _ui.WorldPanel("Label", go.transform,
            new Vector3(0f, height + 0.06f, 0f), new Vector2(300f, 48f), 0.0009f,
            new Vector3(0f, 180f, 0f));
        TMP_Text text = _ui.Label("Text", label, "", 26f, Ink, TextAlignmentOptions.Center);

        Vessel v = go.AddComponent<Vessel>();
        v.capacityMl = capacityMl;
        v.fullFillScale = 1f;
        // Takes the first Renderer on the pivot or beneath it.
        Renderer fillRenderer = fillPivot.GetComponentInChildren<Renderer>();
        v.Bind(fillPivot, fillRenderer, text);
        // The colour is handed to the Vessel here as well as being baked into the fill material
        // above.
        v.SetContentColor(contentColour);
        return v;
    }

    // ------------------------------------------------------------------
    //  Gas balloon - a body scaled by its volume, with a floating volume label
    // ------------------------------------------------------------------
    public GasVessel Balloon(Transform parent, string name, Vector3 localPos,
                             float diameterAtReference = 0.3f, float referenceLitres = 22.4f,
                             Mesh mesh = null, Material material = null) {
        GameObject go = _f.Scope.New(name, parent);
        go.transform.localPosition = localPos;
        Material mat = material != null ? material :
            _f.Transparent("balloon", new Color(0.91f, 0.89f, 0.85f, 0.30f), 0.55f);
        // The body is either the supplied mesh or a sphere at unit scale. Its transform goes to
        // GasVessel, together with diameterAtReference and referenceLitres.
        GameObject body = mesh != null
            ? _f.FromMesh("Body", go.transform, mesh, mat)
            : _f.Sphere("Body", go.transform, Vector3.zero, Vector3.one, mat);
        // The label sits a fixed 0.26 above the balloon's origin whatever the diameter. On its
        // 260-wide panel the value stops 76 short of the right edge and the unit starts 190 from
        // the left.
        RectTransform panel = _ui.WorldPanel("VolumeLabel", go.transform,
            new Vector3(0f, 0.26f, 0f), new Vector2(260f, 60f), 0.0011f, new Vector3(0f, 180f, 0f));
        TMP_Text val = _ui.Label("Value", panel, "0", 40f, Accent, TextAlignmentOptions.MidlineRight, true);
        val.rectTransform.offsetMax = new Vector2(-76f, 0f);
        TMP_Text u = _ui.Label("Unit", panel, "", 22f, Dim, TextAlignmentOptions.MidlineLeft);
        u.rectTransform.offsetMin = new Vector2(190f, 0f);

        GasVessel g = go.AddComponent<GasVessel>();
        g.referenceScale = diameterAtReference;
        g.referenceLitres = referenceLitres;
        g.Bind(body.transform, val, u);
        return g;
    }

    // ------------------------------------------------------------------
    //  Free-standing numeric readout panel (not a balance)
    // ------------------------------------------------------------------
    public DigitalReadout Readout(Transform parent, string name, Vector3 localPos,
                                  string captionKey, string unitKey, int decimals = 0,
                                  float valueSize = 40f, Vector2 size = default) {
        // default(Vector2) is (0,0), so an omitted size and an explicit zero size both become
        // 320x110.
        if (size == default) size = new Vector2(320f, 110f);
        RectTransform rt = _ui.WorldPanel(name, parent, localPos, size,
                                          0.0011f, new Vector3(0f, 180f, 0f));
        TMP_Text caption = _ui.Label("Caption", rt, "", 18f,
            _theme != null ? _theme.inkSecondary : Color.gray, TextAlignmentOptions.Top);
        // The rows are placed by fractions of the panel height. At 110 high, the caption's lower
        // edge is raised 60.5, the value's upper edge is lowered 38.5 and the unit's is lowered
        // 88, which stacks caption, value and unit from top to bottom.
        caption.rectTransform.offsetMin = new Vector2(0f, size.y * 0.55f);
        TMP_Text val = _ui.Label("Value", rt, "0", valueSize, Accent, TextAlignmentOptions.Center, true);
        val.rectTransform.offsetMax = new Vector2(0f, -size.y * 0.35f);
        TMP_Text unit = _ui.Label("Unit", rt, "", 18f, Dim, TextAlignmentOptions.Bottom);
        unit.rectTransform.offsetMax = new Vector2(0f, -size.y * 0.8f);
        // The keys are only stored here; DigitalReadout turns them into label text in its Start.
        DigitalReadout d = rt.gameObject.AddComponent<DigitalReadout>();
        d.decimals = decimals; d.captionKey = captionKey; d.unitKey = unitKey;
        d.Bind(val, caption, unit, _theme);
        return d;
    }

    /// <summary>Convenience - a plain floating instruction label in world space.</summary>
    public TMP_Text WorldLabel(Transform parent, string name, Vector3 localPos, string text,
                               float size = 26f, Color? colour = null, float width = 340f) {
        // A fixed 52-high panel turned 180 degrees about y like the other labels; a null colour
        // falls back to Ink.
        RectTransform rt = _ui.WorldPanel(name, parent, localPos, new Vector2(width, 52f),
                                          0.0009f, new Vector3(0f, 180f, 0f));
        return _ui.Label("Text", rt, text, size, colour ?? Ink, TextAlignmentOptions.Center);
    }

    // ------------------------------------------------------------------
    //  Make a prop a step participant
    // ------------------------------------------------------------------
    /// <summary>
    /// Attaches a box collider, a pulsing hint ring shown while the gate is open, a StepGate
    /// open during the given steps, and a ClickTarget that forwards the click to `onClick`.
    /// </summary>
    public StepGate Clickable(GameObject prop, Vector3 colliderSize, Vector3 colliderCentre,
                              string[] openDuringSteps, System.Action onClick,
                              float ringRadius = 0.075f, float ringHeight = 0.002f) {
        // The collider must exist before StepGate is added. StepGate gathers colliders, renderers
        // and selectables in Awake, which for an active prop runs inside AddComponent, so anything
        // created after it is never opened, closed or dimmed.
        _f.ClickBox(prop, colliderSize, colliderCentre);

        // The ring holder is a child placed at ringHeight and becomes the gate's openIndicator, so
        // StepGate shows it only while the gate is open. Pulse goes on the holder, not on the ring
        // mesh.
        GameObject ring = _f.Scope.New("OpenRing", prop.transform);
        ring.transform.localPosition = new Vector3(0f, ringHeight, 0f);
        _f.Circle("Ring", ring.transform, ringRadius, Accent, 0.0035f, 64, true).name = "Ring";
        ring.AddComponent<Pulse>();

        // completesStep is left empty, so StepGate.Activate completes no step for this prop.
        StepGate gate = prop.AddComponent<StepGate>();
        gate.openDuringSteps = openDuringSteps;
        gate.openIndicator = ring;
        gate.dimWhenClosed = true;
        gate.closedAlpha = 0.35f;

        ClickTarget target = prop.AddComponent<ClickTarget>();
        // A null onClick leaves the ClickTarget without a listener. The delegate wraps the Action
        // so it can be added to the UnityEvent.
        if (onClick != null) {
            target.onClick.AddListener(delegate() { onClick(); });
        }
        return gate;
    }

    /// <summary>
    /// Strings that fail to parse come back as magenta rather than throwing.
    /// </summary>
    static Color Hex(string hex) {
        Color c; return ColorUtility.TryParseHtmlString(hex, out c) ? c : Color.magenta;
    }
}

/// <summary>Which edge of a scale's chassis its pan sits on.</summary>
public enum PanSide { Back, Front }

/// <summary>A world-space LCD-style numeric readout with eased counting.</summary>
public class DigitalReadout : MonoBehaviour
{
    [SerializeField] TMP_Text valueLabel;
    [SerializeField] TMP_Text captionLabel;
    [SerializeField] TMP_Text unitLabel;
    [SerializeField] NotebookTheme theme;
    public int decimals;
    public string captionKey, unitKey;
    public bool bengaliDigits = true;
    public float countSpeed = 6f;
    /// <summary>
    /// _target is the value asked for; _shown eases toward it each frame and is the value printed.
    /// </summary>
    private float _target, _shown;

    public void Bind(TMP_Text value, TMP_Text caption, TMP_Text unit, NotebookTheme t) {
        valueLabel = value; captionLabel = caption; unitLabel = unit; theme = t;
    }
    /// <summary>
    /// Caption and unit text are set once here from their keys through ChemLoc.T. An empty key
    /// leaves that label as built, and SetCaption can overwrite the caption later.
    /// </summary>
    void Start() {
        if (captionLabel != null && !string.IsNullOrEmpty(captionKey)) {
            captionLabel.text = ChemLoc.T(captionKey);
            if (theme != null) captionLabel.color = theme.inkSecondary;
        }
        if (unitLabel != null && !string.IsNullOrEmpty(unitKey))
            unitLabel.text = ChemLoc.T(unitKey);
        Apply();
    }
    /// <summary>
    /// Without immediate, the label changes only over the following frames as Update eases toward
    /// the target. With immediate, the display jumps to the value at once.
    /// </summary>
    public void SetValue(float value, bool immediate = false) {
        _target = value;
        if (immediate) { _shown = value; Apply(); }
    }
    public void SetCaption(string text) { if (captionLabel != null) captionLabel.text = text; }

    void Update() {
        // Stops once within 0.0005 of the target, so an idle readout does no work. _shown is left
        // where the easing put it rather than snapped to the target.
        if (Mathf.Abs(_shown - _target) < 0.0005f) return;
        _shown = Ease.Damp(_shown, _target, countSpeed, Time.deltaTime);
        Apply();
    }
    private void Apply() {
        if (valueLabel == null) return;
        // Formats with a fixed number of decimals, so decimals 2 turns 3.14159 into "3.14". The
        // string then goes through BnNum.Digits when bengaliDigits is on.
        string s = _shown.ToString("F" + decimals);
        valueLabel.text = bengaliDigits ? BnNum.Digits(s) : s;
        if (theme != null) valueLabel.color = theme.accent;
    }
}

/// <summary>The shared digital balance mechanic: net mass, tare, damped settling, LCD.</summary>
public class DigitalScale : MonoBehaviour
{
    [Header("Behaviour")]
    [Tooltip("Decimal places on the LCD. 3 for an analytical balance, 1 for a bench scale.")]
    public int decimals = 3;
    [Tooltip("Bengali numerals on the LCD. Keep true for the Bangla build.")]
    public bool bengaliDigits = true;
    public float settleSpeed = 7f;
    [Tooltip("Reading is STABLE when it is within this of the true mass.")]
    public float stabilityEpsilon = 0.0015f;

    [Header("Display")]
    [SerializeField] TMP_Text readout;
    [SerializeField] TMP_Text unitLabel;
    [SerializeField] TMP_Text statusLabel;
    [SerializeField] Image stabilityDot;
    [SerializeField] NotebookTheme theme;

    [Header("State")]
    [SerializeField] float grossMass, tareOffset;
    /// <summary>
    /// _wasStable keeps last frame's stability, so Stabilised fires only on the change to stable.
    /// </summary>
    private float _displayed;
    private bool _wasStable;
    public event System.Action<float> Stabilised, MassChanged;

    public float Gross     { get { return grossMass; } }
    public float Net       { get { return grossMass - tareOffset; } }
    public float Displayed { get { return _displayed; } }
    /// <summary>
    /// Compares the eased display, not the mass, so right after a change IsStable stays false until
    /// the display settles within stabilityEpsilon.
    /// </summary>
    public bool IsStable   { get { return Mathf.Abs(_displayed - Net) <= stabilityEpsilon; } }

    public void Bind(TMP_Text readoutLabel, TMP_Text unit, TMP_Text status, Image dot, NotebookTheme t) {
        readout = readoutLabel; unitLabel = unit; statusLabel = status;
        stabilityDot = dot; theme = t;
    }
    /// <summary>
    /// Starting from Net avoids an initial climb. Because _wasStable starts false, if the reading
    /// is stable at the first Update, Stabilised fires once with the starting net mass.
    /// </summary>
    void Start() { _displayed = Net; Refresh(true); }

    /// <summary>
    /// SetMass replaces and AddMass accumulates. Both notify with Net, not gross, and fire even
    /// when the value is unchanged; the LCD catches up over later frames.
    /// </summary>
    public void SetMass(float grams) {
        grossMass = grams;
        if (MassChanged != null) MassChanged(Net);
    }
    public void AddMass(float grams) {
        grossMass += grams;
        if (MassChanged != null) MassChanged(Net);
    }
    /// <summary>
    /// Makes Net zero and snaps the display to 0 so the LCD doesn't count down from the old
    /// reading. Tare a 120 g beaker, then add 5 g, and the scale settles on 5.
    /// </summary>
    public void Tare() {
        tareOffset = grossMass;
        _displayed = 0f;
        Refresh(true);
        if (MassChanged != null) MassChanged(Net);
    }
    /// <summary>
    /// Clears both gross and tare, so Net returns to 0 and the display eases down from its last
    /// value.
    /// </summary>
    public void ClearPan() { grossMass = 0f; tareOffset = 0f; if (MassChanged != null) MassChanged(Net); }

    /// <summary>
    /// Each frame the display eases toward Net, snaps to it within 0.0001, and is then tested
    /// against stabilityEpsilon. Stabilised fires only on the frame stability is gained, so a
    /// reading that drifts out and back fires again.
    /// </summary>
    void Update() {
        float target = Net;
        _displayed = Ease.Damp(_displayed, target, settleSpeed, Time.deltaTime);
        if (Mathf.Abs(_displayed - target) < 0.0001f) _displayed = target;     // pin it dead

        bool stable = IsStable;
        Refresh(false);
        if (stable && !_wasStable && Stabilised != null) Stabilised(Net);
        _wasStable = stable;
    }

    /// <summary>
    /// Rewrites every label each frame. When stable it uses accent text and a success dot; while
    /// settling it uses secondary ink, an accentWarm dot and the dotted status. The technical font
    /// is set only when Bengali digits are off.
    /// </summary>
    private void Refresh(bool force) {
        if (readout != null) {
            string s = _displayed.ToString("F" + decimals);
            readout.text = bengaliDigits ? Ixlatia.ChemSpeedrun.Localization.BnNum.Digits(s) : s;
            if (theme != null) {
                readout.color = IsStable ? theme.accent : theme.inkSecondary;
                if (theme.technicalFont != null && !bengaliDigits) readout.font = theme.technicalFont;
            }
        }
        if (unitLabel != null) unitLabel.text = ChemLoc.T("unit.g");
        if (statusLabel != null) statusLabel.text = IsStable ? "" : "• • •";
        if (stabilityDot != null && theme != null)
            stabilityDot.color = IsStable ? theme.success : theme.accentWarm;
    }
}
}
