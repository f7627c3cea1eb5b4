/*
 * Builds, at runtime, a value popup card on the exhibit's root canvas and the 3D stage of a
 * resistor circuit. OpenPop builds the popup on first use, then lays out a title, an optional
 * stepper row with a decimal input and unit, an optional note and up to three action buttons, and
 * places the card near a screen point. Stepper and typed edits both pass through ApplyPop, which
 * clamps to the selected control's range, syncs that control's slider row and forwards the value
 * to OnValueEdited. On the 3D side, BuildStage creates the fixed parts, GetRes and GetNode create
 * and cache per-id parts on demand, and BuildLayout computes element and node x positions. Wire
 * and Joint draw from fixed pools through running counters and skip silently once a pool is used
 * up.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11{
	public partial class ResistorLab : MonoBehaviour
	{
	    // ------------------------------------------------------------------ //
	    //  Value popup — panel and input field, built on first open.
	    // ------------------------------------------------------------------ //

	    // Top-left anchored box, with an optional background image.
	    private static RectTransform UIBox(string name, Transform parent, float x, float y, float w, float h, Color? bg)
	    {
	        // The new object takes the parent's layer and keeps its local values (SetParent with
	        // false). With anchor and pivot both at the top-left, x and y are offsets right and
	        // down from the parent's top-left corner. y is negated because UI y grows upward, so
	        // UIBox(..., 10, 20, ...) puts the box's corner 10 right of and 20 below the parent's
	        // corner.
	        var go = new GameObject(name, typeof(RectTransform));
	        go.layer = parent.gameObject.layer;
	        go.transform.SetParent(parent, false);
	        var rt = (RectTransform)go.transform;
	        rt.anchorMax = rt.anchorMin = new Vector2(0f, 1f);
	        rt.pivot = new Vector2(0f, 1f);
	        rt.anchoredPosition = new Vector2(x, -y);
	        rt.sizeDelta = new Vector2(w, h);
	        if (bg != null) go.AddComponent<Image>().color = bg.Value;
	        return rt;
	    }

	    /// <summary>
	    /// Stretches the box over its parent and replaces the size UIBox gave it, which is why
	    /// callers pass a zero size first. The vertical inset is 30% of the horizontal one: an
	    /// inset of 10 leaves 10 units left and right and 3 units top and bottom. An inset of 0
	    /// covers the parent exactly.
	    /// </summary>
	    private static RectTransform Fill(RectTransform rt, float inset)
	    {
	        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
	        rt.pivot = new Vector2(0.5f, 0.5f);
	        rt.offsetMin = new Vector2(inset, inset * 0.3f);
	        rt.offsetMax = new Vector2(-inset, -inset * 0.3f);
	        return rt;
	    }

	    /// <summary>
	    /// Labels ignore raycasts so clicks reach the button or field underneath. They never wrap;
	    /// text wider than the box ends in an ellipsis.
	    /// </summary>
	    private static TextMeshProUGUI UIText(RectTransform rt, TMP_FontAsset font, float size, TextAlignmentOptions align)
	    {
	        var tmp = rt.gameObject.AddComponent<TextMeshProUGUI>();
	        if (font) tmp.font = font;
	        tmp.fontSize = size;
	        tmp.alignment = align;
	        tmp.textWrappingMode = TextWrappingModes.NoWrap;
	        tmp.overflowMode = TextOverflowModes.Ellipsis;
	        tmp.color = Ink;
	        tmp.raycastTarget = false;
	        return tmp;
	    }

	    /// <summary>
	    /// bg is not nullable here, so UIBox always adds an Image and the button always has a
	    /// target graphic, even a fully transparent one. The label is a child stretched over the
	    /// whole button.
	    /// </summary>
	    private Button UIButton(string name, Transform parent, float x, float y, float w, float h, Color bg, Color fg,
	                            TMP_FontAsset font, string text, float size)
	    {
	        var rt = UIBox(name, parent, x, y, w, h, bg);
	        var btn = rt.gameObject.AddComponent<Button>();
	        btn.targetGraphic = rt.GetComponent<Image>();
	        var label = UIText(Fill(UIBox("Text", rt, 0, 0, w, h, null), 0f), font, size, TextAlignmentOptions.Center);
	        label.text = text;
	        label.color = fg;
	        return btn;
	    }

	    /// <summary>
	    /// If neither the play button nor the example label exists, or no canvas is found above the
	    /// probe, it returns with _popRt still unset. OpenPop then shows nothing and tries the
	    /// build again on the next open. The menu font falls back to the label font, which may
	    /// itself be null; UIText then keeps the TMP default.
	    /// </summary>
	    private void BuildPop()
	    {
	        // The popup lives on the root canvas of the exhibit's own controls.
	        Component probe = playButton ? (Component)playButton : exampleLabel;
	        if (!probe) return;
	        _canvas = probe.GetComponentInParent<Canvas>();
	        if (!_canvas) return;
	        _canvas = _canvas.rootCanvas;
	        TMP_FontAsset font = exampleLabel ? exampleLabel.font : null;
	        var pb = playButton ? playButton.GetComponentInChildren<TMP_Text>(true) : null;
	        TMP_FontAsset menuFont = pb ? pb.font : font;

	        // Row height follows the canvas height, within fixed limits.
	        var canvasRT = (RectTransform)_canvas.transform;
	        // Example: a 1080-unit canvas gives 81; a 400-unit canvas gives 30, raised to 40; a
	        // 2000-unit canvas gives 150, lowered to 140. With 81, pad is 16.2 and the card is 486
	        // wide.
	        float popH = Mathf.Clamp(canvasRT.rect.height * 0.075f, 40f, 140f);
	        _popH = popH;
	        float pad = popH * 0.2f, popW = popH * 6f;
	        _popW = popW;
	        float popFont = popH * 0.36f;
	        var panelCol = new Color(0.055f, 0.102f, 0.180f, 0.97f);
	        var btnCol = new Color(0.07f, 0.13f, 0.227f, 1f);

	        // The starting height popH*2.2 is only provisional; OpenPop sets the real height on
	        // every open. The anchors move to the canvas centre, but the pivot stays top-left, so
	        // anchoredPosition always places the card's top-left corner.
	        _popRt = UIBox("LabValuePopup", canvasRT, 0f, 0f, popW, popH * 2.2f, panelCol);
	        _popRt.anchorMin = _popRt.anchorMax = new Vector2(0.5f, 0.5f);
	        var glow = _popRt.gameObject.AddComponent<Outline>();
	        glow.effectColor = Field; glow.effectDistance = new Vector2(2f, -2f);

	        // The title width leaves room on the right for the square close button, which is 0.7
	        // rows wide.
	        _popTitle = UIText(UIBox("Title", _popRt, pad, pad, popW - popH * 0.7f - pad * 2, popH * 0.6f, null),
	                           font, popFont, TextAlignmentOptions.Left);
	        _popTitle.fontStyle = FontStyles.Bold;

	        var close = UIButton("Close", _popRt, popW - popH * 0.7f - pad * 0.5f, pad * 0.5f, popH * 0.7f, popH * 0.7f,
	                             new Color(0, 0, 0, 0), Muted, menuFont, "x", popFont * 1.2f);
	        close.onClick.AddListener(ClosePop);

	        // The row starts at pad*2 + 0.6 rows, the same offset OpenPop uses as the starting y,
	        // so the row sits directly under the title.
	        _popRow = UIBox("Row", _popRt, 0f, pad * 2 + popH * 0.6f, popW, popH * 0.85f, null);
	        var minus = UIButton("Minus", _popRow, pad, 0f, popH * 0.85f, popH * 0.85f, btnCol, Ink, menuFont, "-", popFont * 1.4f);
	        minus.onClick.AddListener(() => StepPop(-1));
	        var plus = UIButton("Plus", _popRow, popW - pad - popH * 0.85f, 0f, popH * 0.85f, popH * 0.85f, btnCol, Ink, menuFont, "+", popFont * 1.4f);
	        plus.onClick.AddListener(() => StepPop(+1));

	        // vx is the left edge of the value box after the minus button and two pads, and vw is
	        // the width between the buttons. The value box takes 62% of it and the unit label the
	        // rest. With popH 81: vx = 101.25, vw = 283.5, value box ≈ 175.8.
	        float vx = pad * 2 + popH * 0.85f, vw = popW - 2 * vx;
	        var box = UIBox("Value", _popRow, vx, 0f, vw * 0.62f, popH * 0.85f, new Color(0.03f, 0.07f, 0.12f, 1f));
	        var viewport = Fill(UIBox("Text Area", box, 0, 0, 0, 0, null), pad * 0.6f);
	        viewport.gameObject.AddComponent<RectMask2D>();
	        var vText = UIText(Fill(UIBox("Text", viewport, 0, 0, 0, 0, null), 0f), menuFont, popFont * 1.1f, TextAlignmentOptions.Right);
	        vText.fontStyle = FontStyles.Bold;
	        // The box stays inactive while the input field is added and wired, so the field's
	        // enable-time setup runs only after its viewport, text component and graphic are
	        // assigned.
	        box.gameObject.SetActive(false);
	        _popInput = box.gameObject.AddComponent<TMP_InputField>();
	        _popInput.textViewport = viewport;
	        _popInput.textComponent = vText;
	        _popInput.targetGraphic = box.GetComponent<Image>();
	        _popInput.contentType = TMP_InputField.ContentType.DecimalNumber;
	        if (menuFont) _popInput.fontAsset = menuFont;
	        _popInput.pointSize = popFont * 1.1f;
	        _popInput.caretColor = Field;
	        box.gameObject.SetActive(true);
	        // Every keystroke is applied through OnPopTyped. When editing ends, the field is
	        // rewritten with the entry stored under _sel, so partial or clamped text is replaced
	        // by what actually applies.
	        _popInput.onValueChanged.AddListener(OnPopTyped);
	        _popInput.onEndEdit.AddListener(_ =>
	        {
	            if (_sel != null && _v.ContainsKey(_sel)) SetInput(_popInput, _v[_sel]);
	        });

	        _popUnit = UIText(UIBox("Unit", _popRow, vx + vw * 0.62f + pad * 0.5f, 0f, vw * 0.38f - pad * 0.5f, popH * 0.85f, null),
	                          font, popFont, TextAlignmentOptions.Left);

	        // The note is created at y 0 with a height of one row as a placeholder; OpenPop moves
	        // it and sizes it to the measured text. Unlike the other labels, it wraps and never
	        // truncates.
	        _popNote = UIText(UIBox("Note", _popRt, pad, 0f, popW - pad * 2, popH, null), font, popFont * 0.8f, TextAlignmentOptions.TopLeft);
	        _popNote.textWrappingMode = TextWrappingModes.Normal;
	        _popNote.overflowMode = TextOverflowModes.Overflow;
	        _popNote.color = Muted;

	        // Three action buttons are pooled, and OpenPop shows only as many as there are
	        // actions, so any actions past the third get no button. idx is copied because a lambda
	        // capturing the for-loop variable would see its final value, 3, on every button.
	        for (int i = 0; i < 3; i++)
	        {
	            int idx = i;
	            var b = UIButton("Action" + i, _popRt, pad, 0f, popW - pad * 2, popH * 0.62f, new Color(0, 0, 0, 0), Field, font, "", popFont * 0.9f);
	            b.onClick.AddListener(() => RunPopAction(idx));
	            var edge = b.gameObject.AddComponent<Outline>();
	            edge.effectDistance = new Vector2(1.5f, -1.5f);
	            _popButtons.Add(b);
	            _popButtonTexts.Add(b.GetComponentInChildren<TextMeshProUGUI>(true));
	            _popButtonOutlines.Add(edge);
	        }

	        // Hidden until OpenPop positions and shows it.
	        _popRt.gameObject.SetActive(false);
	    }

	    // The closure-built actions are re-wired on every open; fixed wirings dispatch by index.
	    private void RunPopAction(int index)
	    {
	        // Guards against a button whose index has no current action; an action with a null
	        // delegate does nothing.
	        if (index >= _popActions.Count) return;
	        _popActions[index].act?.Invoke();
	    }

	    /// <summary>
	    /// Returns -1 when no control has this key; callers pass "" for a null selection, which
	    /// matches only a control whose key is empty.
	    /// </summary>
	    private int CtrlIndex(string key) => _ctrls.FindIndex(c => c.key == key);

	    // A control card. A null or unknown key opens it without a value row;
	    // title overrides the control's own label.
	    private void OpenPop(string key, string title, string note, List<PopAction> actions, Vector2 screen)
	    {
	        // A failed build leaves _popRt unset, and then nothing is shown.
	        if (!_popRt) BuildPop();
	        if (!_popRt) return;

	        // A null or unknown key clears _sel, so the stepper and typed input do nothing while
	        // this card is open.
	        int ci = key != null ? CtrlIndex(key) : -1;
	        _sel = ci >= 0 ? key : null;

	        float pad = _popH * 0.2f, H = _popH;
	        // y accumulates the card height top to bottom; each section adds its height plus pad.
	        // Example with H 81, pad 16.2: the start is 81; a value row brings it to 166.05; one
	        // action brings it to 232.47. The final height is then 240.57.
	        float y = pad * 2 + H * 0.6f; // card content starts below the title row
	        if (ci >= 0)
	        {
	            var c = _ctrls[ci];
	            _popTitle.text = MultiLangText.Process(title ?? c.label);
	            _popUnit.text = MultiLangText.Process(c.unit);
	            SetInput(_popInput, _v[key]);
	            _popRow.gameObject.SetActive(true);
	            y += H * 0.85f + pad;
	        }
	        else
	        {
	            _popTitle.text = MultiLangText.Process(title ?? "");
	            _popRow.gameObject.SetActive(false);
	        }

	        bool hasNote = !string.IsNullOrEmpty(note);
	        _popNote.gameObject.SetActive(hasNote);
	        if (hasNote)
	        {
	            _popNote.text = MultiLangText.Process(note);
	            // Measuring at the fixed note width with an unbounded height gives the wrapped
	            // text height.
	            float nh = _popNote.GetPreferredValues(_popNote.text, _popW - pad * 2, 9999f).y;
	            var rt = _popNote.rectTransform;
	            rt.anchoredPosition = new Vector2(pad, -y);
	            rt.sizeDelta = new Vector2(_popW - pad * 2, nh);
	            y += nh + pad;
	        }

	        // Actions are copied into the popup's own list, so RunPopAction uses the set given to
	        // the latest open.
	        _popActions.Clear();
	        if (actions != null) _popActions.AddRange(actions);
	        for (int i = 0; i < _popButtons.Count; i++)
	        {
	            // Buttons past the action count are hidden. Each shown button takes its action's
	            // colour for text and outline and is stacked at the running y.
	            bool on = i < _popActions.Count;
	            _popButtons[i].gameObject.SetActive(on);
	            if (!on) continue;
	            var a = _popActions[i];
	            _popButtonTexts[i].text = MultiLangText.Process(a.label);
	            _popButtonTexts[i].color = a.color;
	            _popButtonOutlines[i].effectColor = a.color;
	            ((RectTransform)_popButtons[i].transform).anchoredPosition = new Vector2(pad, -y);
	            y += H * 0.62f + pad;
	        }
	        // The final card height comes from the accumulated y plus half a pad.
	        _popRt.sizeDelta = new Vector2(_popW, y + pad * 0.5f);

	        // Below the point in the upper part of the screen, above it otherwise; kept inside the canvas.
	        var canvasRT = (RectTransform)_canvas.transform;
	        // Screen-space overlay canvases need a null camera for the screen-to-local conversion;
	        // other modes use the canvas world camera.
	        Camera cam = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
	        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRT, screen, cam, out var local);
	        Vector2 size = _popRt.sizeDelta;
	        Vector2 half = canvasRT.rect.size * 0.5f;
	        // A point above 45% of the screen height puts the card's top edge half a row below the
	        // point. Otherwise, the card's bottom edge sits half a row above it. The card is
	        // centred horizontally on the point, and both axes are clamped to keep a 6-unit margin
	        // inside the canvas.
	        bool upper = screen.y > Screen.height * 0.45f;
	        float px = Mathf.Clamp(local.x - size.x * 0.5f, -half.x + 6f, half.x - size.x - 6f);
	        float py = upper ? local.y - H * 0.5f : local.y + H * 0.5f + size.y;
	        py = Mathf.Clamp(py, -half.y + size.y + 6f, half.y - 6f);
	        _popRt.anchoredPosition = new Vector2(px, py);
	        _popRt.gameObject.SetActive(true);
	        // Moves the card to the end of the canvas children so it draws over the other UI.
	        _popRt.transform.SetAsLastSibling();
	    }

	    private void ClosePop()
	    {
	        // Clearing _sel makes later step or typing events return early.
	        _sel = null;
	        if (_popRt && _popRt.gameObject.activeSelf) _popRt.gameObject.SetActive(false);
	    }

	    // Reflect the popup's value in its slider row, and pass the edit on.
	    private void ApplyPop(double v, bool writeBack)
	    {
	        // Values are clamped to the control's range: with min 0 and max 100, 120 becomes 100.
	        // Rows match controls by index, and a missing row is skipped. SetValueWithoutNotify
	        // keeps the slider's own change event from firing again.
	        int ci = CtrlIndex(_sel ?? "");
	        if (ci < 0) return;
	        var c = _ctrls[ci];
	        v = Math.Max(c.min, Math.Min(c.max, v));
	        var r = ci < _rows.Count ? _rows[ci] : null;
	        if (r != null)
	        {
	            r.slider.SetValueWithoutNotify((float)v);
	            SetInput(r.input, v);
	        }
	        if (writeBack) SetInput(_popInput, v); // popup-side edits: show what actually applied
	        OnValueEdited(c.key, v);
	    }

	    private void StepPop(int dir)
	    {
	        int ci = CtrlIndex(_sel ?? "");
	        if (ci < 0) return;
	        var c = _ctrls[ci];
	        // Steps and snaps to the step grid. Example: step 0.5, stored value 1.3, dir +1 gives
	        // 1.8 / 0.5 = 3.6, rounded to 4, so the result is 2.0. Math.Round uses banker's
	        // rounding, so an exact half rounds to the even multiple. Rounding to 6 decimals
	        // removes float residue such as 0.30000000000000004.
	        double v = Math.Round((_v[c.key] + dir * c.step) / c.step) * c.step;
	        ApplyPop(Math.Round(v, 6), true);
	    }

	    private void OnPopTyped(string text)
	    {
	        // Parsing uses NumberStyles.Float with Inv. Text that does not parse, such as an empty
	        // field or a lone minus sign, is ignored until it becomes a number.
	        if (_sel == null || !double.TryParse(text, NumberStyles.Float, Inv, out double v)) return;
	        ApplyPop(v, false); // applied as typed; written back only on end of edit (above)
	    }

	    // ------------------------------------------------------------------ //
	    //  BUILD — everything created once, positioned per frame
	    // ------------------------------------------------------------------ //

	    // Exhibit-space coords -> local, with Z flipped.
	    private static Vector3 L(float x, float y, float z) => new Vector3(x, y, -z);

	    private void BuildStage()
	    {
	        // The stage hangs under a "TargetPoint" found by FindDeep, or under this object if
	        // there is none. The look point is a fixed 1.42 units up in that parent's space.
	        _stage = new GameObject("ResistorLab_Auto").transform;
	        Transform look = FindDeep("TargetPoint");
	        _stage.SetParent(look ? look : transform, false);
	        _look = Vector3.up * 1.42f;

	        _cone = Own(ConeMesh());
	        _torus = Own(TorusMesh(0.5f, 0.025f, 48, 8));
	        _thinTorus = Own(TorusMesh(0.25f, 0.035f, 32, 8));

	        // wires, joints
	        var wireMat = Shiny(new Color32(232, 154, 92, 255), 0.9f, 0.78f);
	        // The pool sizes come from the array lengths; Wire and Joint later draw from these
	        // pools.
	        for (int i = 0; i < _wires.Length; i++) _wires[i] = Prim(PrimitiveType.Cylinder, "Wire" + i, wireMat);
	        for (int i = 0; i < _joints.Length; i++) _joints[i] = Prim(PrimitiveType.Sphere, "Joint" + i, wireMat);

	        // battery: body, pole band, nub and two wire legs
	        _batBody = Prim(PrimitiveType.Cylinder, "BatteryBody", Shiny(new Color32(43, 58, 85, 255), 0.7f, 0.7f));
	        _batBand = Prim(PrimitiveType.Cylinder, "BatteryBand", Shiny(Pos, 0.4f, 0.7f));
	        _batNub = Prim(PrimitiveType.Cylinder, "BatteryNub", Shiny(Ink, 1f, 0.85f));
	        _batLegA = Prim(PrimitiveType.Cylinder, "BatteryLegA", wireMat);
	        _batLegB = Prim(PrimitiveType.Cylinder, "BatteryLegB", wireMat);

	        // ohmmeter: body plus a glowing screen plate
	        _ohmBody = Prim(PrimitiveType.Cube, "OhmmeterBody", Shiny(new Color32(18, 33, 58, 255), 0.4f, 0.6f));
	        _ohmScreen = Prim(PrimitiveType.Cube, "OhmmeterScreen", Glow(new Color32(13, 59, 54, 255), 1f));

	        // switch
	        var metalMat = Shiny(new Color32(201, 212, 227, 255), 1f, 0.8f);
	        _swBase = Prim(PrimitiveType.Cube, "SwitchBase", Solid(new Color32(29, 44, 69, 255)));
	        _swPostA = Prim(PrimitiveType.Cylinder, "SwitchPostA", metalMat);
	        _swPostB = Prim(PrimitiveType.Cylinder, "SwitchPostB", metalMat);
	        _lever = Prim(PrimitiveType.Cylinder, "SwitchLever", Shiny(Ink, 1f, 0.85f));
	        _knobMat = NewLit(Field, 0.1f, 0.55f);
	        _knob = Prim(PrimitiveType.Sphere, "SwitchKnob", _knobMat);

	        // fuse
	        _fuseGlass = Prim(PrimitiveType.Cylinder, "FuseGlass", Glass(new Color(0.81f, 0.91f, 1f, 0.3f), 0.95f));
	        _fuseCapA = Prim(PrimitiveType.Cylinder, "FuseCapA", metalMat);
	        _fuseCapB = Prim(PrimitiveType.Cylinder, "FuseCapB", metalMat);
	        _fuseWireMat = Glow(Force, 0.8f);
	        _fuseWire = Prim(PrimitiveType.Cylinder, "FuseWire", _fuseWireMat);
	        var scorched = Solid(new Color32(51, 51, 51, 255));
	        _fuseBrokenA = Prim(PrimitiveType.Cylinder, "FuseBrokenA", scorched);
	        _fuseBrokenB = Prim(PrimitiveType.Cylinder, "FuseBrokenB", scorched);
	        _sparks = MakeDots(8, Glow(new Color32(255, 122, 80, 255), 2.5f), Halo(new Color(1f, 0.48f, 0.31f, 0.35f)), 1.8f);

	        // meters
	        _amm = MakeMeter("Ammeter", Field);
	        _vm = MakeMeter("Voltmeter", Purple);
	        _leadMat = NewLit(Purple, 0.2f, 0.7f);
	        for (int i = 0; i < _leads.Length; i++) _leads[i] = Prim(PrimitiveType.Cylinder, "Lead" + i, _leadMat);

	        // grounds and their wire
	        var gndMat = Shiny(Ink, 0.6f, 0.7f);
	        // _gnd must hold at least four parts: three cubes, with the fourth slot used for the
	        // wire cylinder.
	        for (int i = 0; i < 3; i++) _gnd[i] = Prim(PrimitiveType.Cube, "Ground" + i, gndMat);
	        _gnd[3] = Prim(PrimitiveType.Cylinder, "GroundWire", wireMat);

	        // open-circuit terminal ring
	        _openRing = MeshPartOf("OpenEnd", _thinTorus, Shiny(Ink, 0.6f, 0.8f));

	        // flow
	        _electrons = MakeDots(180, Glow(ElectronGlow, glowStrength), Halo(new Color(0.18f, 0.7f, 1f, 0.25f)), 1.8f);
	        _curShaft = Prim(PrimitiveType.Cylinder, "CurrentArrow", Glow(Cur, 0.35f));
	        _curHead = MeshPartOf("CurrentArrowHead", _cone, Glow(Cur, 0.35f));

	        // simplify-box pool: each is a translucent fill cube plus 12 edge bars.
	        for (int b = 0; b < _boxes.Length; b++)
	        {
	            // Each pooled box gets its own fill and edge materials and one cylinder per cube
	            // edge.
	            var g = new Box3();
	            g.fillMat = Glass(new Color(0.043f, 0.086f, 0.15f, 0.5f), 0.6f);
	            g.edgeMat = Halo(new Color(1f, 0.78f, 0.34f, 1f)); // amber edges — the standard box colour
	            g.fill = Prim(PrimitiveType.Cube, "SimplifyBox" + b, g.fillMat);
	            g.edges = new Part[12];
	            for (int e = 0; e < 12; e++) g.edges[e] = Prim(PrimitiveType.Cylinder, "BoxEdge" + b + "_" + e, g.edgeMat);
	            _boxes[b] = g;
	        }

	        // The world label font falls back to the example label's font when none is assigned.
	        if (!worldLabelFont && exampleLabel) worldLabelFont = exampleLabel.font;
	        // The flag is set before the first PlaceStage, so OnValidate repositions the stage
	        // only after every part exists.
	        _stageReady = true;
	        PlaceStage();
	    }

	    // Per-resistor parts, created on first use.
	    private Res3 GetRes(string id)
	    {
	        // Parts are created once per id and returned from the cache afterwards. Both a solid
	        // and a glass body material are kept; the parts start with the solid one. Each band
	        // gets its own material, starting black, so the four bands can be coloured separately.
	        if (_res3.TryGetValue(id, out var r)) return r;
	        // A 3D resistor is a cylinder body with two end caps and four colour bands.
	        var bodyMat = NewLit(new Color32(217, 195, 154, 255), 0f, 0.45f);
	        var bodyClear = Glass(new Color32(217, 195, 154, 255), 0.45f);
	        r = new Res3
	        {
	            solid = bodyMat,
	            clear = bodyClear,
	            body = Prim(PrimitiveType.Cylinder, "Resistor_" + id, bodyMat),
	            endA = Prim(PrimitiveType.Sphere, "ResistorEndA_" + id, bodyMat),
	            endB = Prim(PrimitiveType.Sphere, "ResistorEndB_" + id, bodyMat),
	            bands = new Part[4],
	            bandMats = new Material[4],
	        };

	        for (int i = 0; i < 4; i++)
	        {
	            r.bandMats[i] = NewLit(Color.black, 0.1f, 0.5f);
	            r.bands[i] = Prim(PrimitiveType.Cylinder, "Band_" + id + "_" + i, r.bandMats[i]);
	        }
	        _res3[id] = r;
	        return r;
	    }

	    // Per-node junction: a post with a ball on top.
	    private Node3 GetNode(string id)
	    {
	        // Cached per id like GetRes; the post and the ball share one material.
	        if (_node3.TryGetValue(id, out var n)) return n;
	        var mat = NewLit(Ink, 0.6f, 0.7f);
	        n = new Node3
	        {
	            post = Prim(PrimitiveType.Cylinder, "NodePost_" + id, mat),
	            top = Prim(PrimitiveType.Sphere, "NodeTop_" + id, mat),
	            mat = mat,
	        };
	        _node3[id] = n;
	        return n;
	    }

	    private void BuildLayout()
	    {
	        // Elements are laid out between _xl = -4 and _xr = 4, and the right end pulls in to
	        // 3.1 when there is a dangling part.
	        _xl = -4f;
	        _xr = (_cur.dangling != null) ? 3.1f : 4f;
	        _zt = -0.9f; _zb = 2.0f;
	        _gz = 1.9f;
	        // A single resistor is 1 unit wide. A parallel group is its longest branch plus 0.7,
	        // and there are gaps of 0.55 between elements and at both ends. Example: three
	        // resistors in series give total = 3 + 0.55*4 = 5.2, so _sc = 8/5.2 ≈ 1.54.
	        var elW = _net.Select(e => e.r != null ? 1.0f : e.p.Max(b => b.Count) + 0.7f).ToList();
	        float total = elW.Sum() + 0.55f * (_net.Count + 1);
	        // Scale fits the total width to the span but never exceeds 1.7.
	        _sc = Mathf.Min(1.7f, (_xr - _xl) / total);
	        // Leftover span is split evenly on both sides. Example: a single resistor gives total
	        // 2.1, and _sc is capped at 1.7, so used = 3.57 and pad ≈ 2.2 each side.
	        float used = total * _sc, pad = (_xr - _xl - used) / 2f;
	        float x = _xl + pad + 0.55f * _sc;
	        _elX0.Clear(); _elX1.Clear(); _nodesX.Clear();
	        _nodesX.Add(_xl);
	        for (int i = 0; i < _net.Count; i++)
	        {
	            float w = elW[i] * _sc;
	            float x0 = x, x1 = x + w;
	            _elX0.Add(x0); _elX1.Add(x1);
	            x = x1 + 0.55f * _sc;
	            // Inner nodes sit at the middle of each gap. With the two ends added, there is
	            // always one more node than elements, and an empty circuit has only the two ends.
	            if (i < _net.Count - 1) _nodesX.Add((x1 + x) / 2f);
	        }
	        _nodesX.Add(_xr);
	        // Example: _sc 1.54 gives _lr ≈ 1.2; a large _sc is capped at 1.3.
	        _lr = Mathf.Min(1.3f, 0.78f * _sc);
	    }

	    // deepest parallel set in the circuit — 1 in a series circuit
	    private int Depth() => Math.Max(1, _net.Select(e => e.p != null ? e.p.Count : 1).DefaultIfEmpty(1).Max());

	    private void PlaceStage()
	    {
	        // Nothing happens before the stage exists.
	        if (!_stage) return;
	        // Tilt the stage, then offset it so it sits around the look point.
	        Quaternion rot = Quaternion.Euler(stageTilt, 0f, 0f);
	        _stage.localRotation = rot;
	        _stage.localScale = Vector3.one * stageScale;
	        // Position is chosen so that the exhibit-space point (0, 0, 0.5) lands exactly on
	        // _look + stageOffset after rotation and scale.
	        _stage.localPosition = _look + stageOffset - rot * L(0f, 0f, 0.5f) * stageScale;
	    }

	    /// <summary>
	    /// Inspector edits made during play mode re-place the stage, but only once BuildStage has
	    /// finished.
	    /// </summary>
	    private void OnValidate() { if (Application.isPlaying && _stageReady) PlaceStage(); }


	    // ------------------------------------------------------------------ //
	    //  FRAME
	    // ------------------------------------------------------------------ //

	    private void Wire(float x0, float z0, float x1, float z1)
	    {
	        // Once the wire pool is used up, further wires are dropped.
	        if (_wireCount >= _wires.Length) return;
	        Seg(_wires[_wireCount++], L(x0, YW, z0), L(x1, YW, z1), 0.055f);
	        // joints at both ends of wires running along z
	        if (Mathf.Abs(x0 - x1) < 1e-4f && Mathf.Abs(z0 - z1) > 0.01f) { Joint(x0, z0); Joint(x1, z1); }
	    }

	    private void Joint(float x, float z)
	    {
	        if (_jointCount >= _joints.Length) return;
	        Ball(_joints[_jointCount++], L(x, YW, z), 0.08f);
	    }

	    /// <summary>
	    /// A new ten-entry array is built on each call. The index is clamped to 0–9, so -1 returns
	    /// the first entry and 12 returns the last.
	    /// </summary>
	    private static Color BandColor(int index) => new Color[]
	    {
	        new Color32(17, 17, 17, 255), new Color32(139, 69, 19, 255), new Color32(224, 32, 32, 255), new Color32(255, 140, 0, 255), new Color32(255, 224, 0, 255),
	        new Color32(16, 160, 64, 255), new Color32(32, 96, 255, 255), new Color32(138, 43, 226, 255), new Color32(136, 136, 136, 255), new Color32(244, 244, 244, 255)
	    }[Mathf.Clamp(index, 0, 9)];

	}
}
