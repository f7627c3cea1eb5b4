/*
 * Builds and runs a popup created at runtime on the root canvas, used either to edit one lab value
 * (minus, value field and plus row) or to show a title, note and action buttons. It also animates
 * the result panel with a scale-and-fade pop and builds tube meshes. BuildPop creates the popup
 * hierarchy once, and OpenPop calls it when _popRt is still missing. OpenPop then lays out the
 * visible parts from the top down and places the popup near a screen point. Stepped or typed edits
 * go through ApplyPop, which clamps the value, syncs the matching row and calls OnValueEdited. The
 * shared _sel holds the key being edited, and ClosePop clears it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class ResistivityLab : MonoBehaviour
{
/// <summary>
/// Caches the panel's RectTransform and CanvasGroup, adding a CanvasGroup if it has none, and
/// returns early when no result panel is assigned.
/// </summary>
private void CacheResultPanel()
{
    if (!resultPanel) return;
    _resRt = resultPanel.rectTransform;
    _resCg = resultPanel.GetComponent<CanvasGroup>();
    if (!_resCg) _resCg = resultPanel.gameObject.AddComponent<CanvasGroup>();
    HideResultInstant();
    // Activated after hiding, so the panel stays invisible through alpha 0 rather than being
    // inactive, and later pops only need to tween alpha and scale.
    if (!resultPanel.gameObject.activeSelf) resultPanel.gameObject.SetActive(true);
}
private void HideResultInstant()
{
    // Kills any running pop so it cannot overwrite the hidden state afterwards.
    _resSeq?.Kill(); _resSeq = null;
    if (!_resCg) return;
    _resCg.alpha = 0f;
    _resCg.blocksRaycasts = false;
    _resRt.localScale = Vector3.one * popStartScale;
}
private void PopResult()
{
    // Scales from popStartScale to 1 over popDuration and fades in over the first 60% of it; with
    // popDuration 0.3 the fade lasts 0.18 s. SetUpdate(true) runs it on unscaled time, so it still
    // plays while timeScale is 0.
    if (!_resCg) return;
    _resSeq?.Kill();
    _resCg.alpha = 0f;
    // Raycasts are blocked from the start, so the panel catches clicks while it is still
    // animating.
    _resCg.blocksRaycasts = true;
    _resRt.localScale = Vector3.one * popStartScale;
    _resSeq = DOTween.Sequence()
        .Append(_resRt.DOScale(1f, popDuration).SetEase(popEase))
        .Join(_resCg.DOFade(1f, popDuration * 0.6f).SetEase(Ease.OutCubic))
        .SetUpdate(true)
        .SetLink(gameObject);
}
        // ---- popups + UI helpers ----

private static RectTransform UIBox(string boxName, Transform parent, float x, float y, float w, float h,
        Color? bg)
{
    // Anchor and pivot sit at the parent's top-left, so x runs right and y runs down from the top
    // edge, which is why y is negated. An Image is added only when bg has a value.
    var go = new GameObject(boxName, typeof(RectTransform));
    go.layer = parent.gameObject.layer;
    go.transform.SetParent(parent, false);
    var rt = (RectTransform) go.transform;
    rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
    rt.pivot = new Vector2(0f, 1f);
    rt.anchoredPosition = new Vector2(x, -y);
    rt.sizeDelta = new Vector2(w, h);
    if (bg.HasValue) go.AddComponent<Image>().color = bg.Value;
    return rt;
}
/// <summary>
/// Stretches to the parent with the full inset left and right and 30% of it top and bottom; inset
/// 10 gives 10 px sides and 3 px top and bottom. It overwrites the size UIBox set.
/// </summary>
private static RectTransform Fill(RectTransform rt, float inset)
{
    rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
    rt.pivot = new Vector2(0.5f, 0.5f);
    rt.offsetMin = new Vector2(inset, inset * 0.3f);
    rt.offsetMax = new Vector2(-inset, -inset * 0.3f);
    return rt;
}
private static TextMeshProUGUI UIText(RectTransform rt, TMP_FontAsset font, float size,
        TextAlignmentOptions align)
{
    // Text stays on one line with an ellipsis, and raycastTarget is off so clicks reach the button
    // or field underneath.
    var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
    if (font) t.font = font;
    t.fontSize = size; t.alignment = align;
    t.textWrappingMode = TextWrappingModes.NoWrap;
    t.overflowMode = TextOverflowModes.Ellipsis;
    t.color = Ink; t.raycastTarget = false;
    return t;
}
private Button UIButton(string buttonName, Transform parent, float x, float y, float w, float h,
        Color bg, Color fg, TMP_FontAsset font, string text, float size)
{
    // The box's Image becomes the button's target graphic, and a full-size centered label child
    // shows the text.
    var rt = UIBox(buttonName, parent, x, y, w, h, bg);
    var b = rt.gameObject.AddComponent<Button>();
    b.targetGraphic = rt.GetComponent<Image>();
    var t = UIText(Fill(UIBox("Text", rt, 0, 0, w, h, null), 0), font, size, TextAlignmentOptions.Center);
    t.text = text; t.color = fg;
    return b;
}
private void BuildPop()
{
    // Building needs a canvas found above the play button or the example label. Without one,
    // _popRt stays null, and OpenPop then returns without showing anything.
    Component source = playButton ? (Component) playButton : exampleLabel;
    if (!source) return;
    _canvas = source.GetComponentInParent<Canvas>();
    if (!_canvas) return;
    _canvas = _canvas.rootCanvas;
    var font = exampleLabel ? exampleLabel.font : null;
    var existing = playButton ? playButton.GetComponentInChildren<TMP_Text>(true) : null;
    var buttonFont = existing ? existing.font : font;
    var canvasRt = (RectTransform) _canvas.transform;
    // Sizes follow canvas height: a 1080 canvas gives h 81, pad 16.2, width 486 and font 29.16.
    float h = Mathf.Clamp(canvasRt.rect.height * 0.075f, 40f, 140f); _popH = h;
    float pad = h * 0.20f, w = h * 6f; _popW = w;
    float font2 = h * 0.36f;
    var bg = new Color(0.055f, 0.102f, 0.18f, 0.97f);
    var btnColor = new Color(0.07f, 0.13f, 0.227f, 1f);
    _popRt = UIBox("LabValuePopup", canvasRt, 0f, 0f, w, h * 2.2f, bg);
    // Center anchors make later anchoredPosition values relative to the canvas center. The pivot
    // stays top-left, so the position places the popup's top-left corner.
    _popRt.anchorMin = _popRt.anchorMax = new Vector2(0.5f, 0.5f);
    var ring = _popRt.gameObject.AddComponent<Outline>();
    ring.effectColor = Field; ring.effectDistance = new Vector2(2f, -2f);
    float y = pad;
    _popTitle = UIText(UIBox("Title", _popRt, pad, y, w - h * 0.7f - pad * 2f, h * 0.6f, null),
        font, font2, TextAlignmentOptions.Left);
    _popTitle.fontStyle = FontStyles.Bold;
    UIButton("Close", _popRt, w - h * 0.7f - pad * 0.5f, pad * 0.5f, h * 0.7f, h * 0.7f,
            new Color(0, 0, 0, 0), Muted, buttonFont, "x", font2 * 1.2f)
        .onClick.AddListener(ClosePop);
    y += pad + h * 0.6f;
    _popRow = UIBox("Row", _popRt, 0f, y, w, h * 0.85f, null);
    UIButton("Minus", _popRow, pad, 0f, h * 0.85f, h * 0.85f, btnColor, Ink, buttonFont, "-",
        font2 * 1.4f).onClick.AddListener(() => StepPop(-1));
    UIButton("Plus", _popRow, w - pad - h * 0.85f, 0f, h * 0.85f, h * 0.85f, btnColor, Ink, buttonFont, "+",
        font2 * 1.4f).onClick.AddListener(() => StepPop(1));
    // innerX leaves room for a pad, the minus button and another pad. The value box takes 62% of
    // the remaining width and the unit label takes the rest.
    float innerX = pad * 2f + h * 0.85f, innerW = w - innerX * 2f;
    var valueBox = UIBox("Value", _popRow, innerX, 0f, innerW * 0.62f, h * 0.85f,
        new Color(0.03f, 0.07f, 0.12f, 1f));
    var viewport = Fill(UIBox("Text Area", valueBox, 0f, 0f, 0f, 0f, null), pad * 0.6f);
    viewport.gameObject.AddComponent<RectMask2D>();
    var field = UIText(Fill(UIBox("Text", viewport, 0f, 0f, 0f, 0f, null), 0f), buttonFont,
        font2 * 1.1f,
        TextAlignmentOptions.Right);
    field.fontStyle = FontStyles.Bold;
    valueBox.gameObject.SetActive(false);
    _popInput = valueBox.gameObject.AddComponent<TMP_InputField>();
    _popInput.textViewport = viewport;
    _popInput.textComponent = field;
    _popInput.targetGraphic = valueBox.GetComponent<Image>();
    _popInput.contentType = TMP_InputField.ContentType.DecimalNumber;
    if (buttonFont) _popInput.fontAsset = buttonFont;
    _popInput.pointSize = font2 * 1.1f;
    _popInput.caretColor = Field;
    // Enable last so Awake() caches fully-initialized component references.
    valueBox.gameObject.SetActive(true);
    _popInput.onValueChanged.AddListener(OnPopTyped);
    // When editing ends, the field is rewritten from _v for the selected key. This replaces
    // partial or out-of-range text with the stored value.
    _popInput.onEndEdit.AddListener(_ => { if (_sel != null && _v.ContainsKey(_sel)) SetInput(_popInput, _v[_sel]); });
    _popUnit = UIText(UIBox("Unit", _popRow, innerX + innerW * 0.62f + pad * 0.5f, 0f,
            innerW * 0.38f - pad * 0.5f, h * 0.85f, null), font, font2,
        TextAlignmentOptions.Left);
    // The note starts at y 0; OpenPop positions it and sizes it to its text on each open.
    _popNote = UIText(UIBox("Note", _popRt, pad, 0f, w - pad * 2f, h, null), font, font2 * 0.8f,
        TextAlignmentOptions.TopLeft);
    _popNote.textWrappingMode = TextWrappingModes.Normal;
    _popNote.overflowMode = TextOverflowModes.Overflow;
    _popNote.color = Muted;
    // Seven pooled action buttons are built here. OpenPop shows one per action, so any actions
    // past seven get no button. The index is copied because a for-loop variable is shared by every
    // closure.
    for (int i = 0; i < 7; i++)
    {
        int index = i;
        var b = UIButton("Action" + i, _popRt, pad, 0f, w - pad * 2f, h * 0.62f,
            new Color(0, 0, 0, 0), Field, font, "", font2 * 0.9f);
        b.onClick.AddListener(() => RunPopAction(index));
        var ol = b.gameObject.AddComponent<Outline>(); ol.effectDistance = new Vector2(1.5f, -1.5f);
        _popButtons.Add(b); _popButtonTexts.Add(b.GetComponentInChildren<TextMeshProUGUI>(true));
        _popButtonOutlines.Add(ol);
    }
    _popRt.gameObject.SetActive(false);
}
private void RunPopAction(int index)
{
    // Indices past the current actions are ignored, and a null act does nothing.
    if (index >= _popActions.Count) return;
    _popActions[index].act?.Invoke();
}
// key == null = state popup (no value row); key = lab value popup with Minus/value/Plus row.
        private int CtrlIndex(string key) => _ctrls.FindIndex(c => c.key == key);
/// <summary>
/// y adds up the layout: title, optional value row, note, then one row per action. With h 81 it
/// starts at 81, the value row brings it to 166.05, and one action brings it to 232.47, giving a
/// height of 240.57.
/// </summary>
private void OpenPop(string key, string title, string note, List<PopAction> actions, Vector2 screen)
{
    if (!_popRt) BuildPop();
    if (!_popRt) return;
    // A key not found in _ctrls is treated like null: the row is hidden and _sel is cleared.
    int ci = key != null ? CtrlIndex(key) : -1;
    _sel = ci >= 0 ? key : null;
    float h = _popH, pad = h * 0.20f;
    float y = pad * 2f + h * 0.6f; // below the title
    if (ci >= 0)
    {
        var c = _ctrls[ci];
        _popTitle.text = MultiLangText.Process(title ?? c.label);
        _popUnit.text = MultiLangText.Process(c.unit);
        SetInput(_popInput, _v[key]);
        _popRow.gameObject.SetActive(true);
        y += h * 0.85f + pad;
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
        // The note is measured wrapped at its own width with an effectively unlimited height, and
        // the note box takes that height.
        float noteH = _popNote.GetPreferredValues(_popNote.text, _popW - pad * 2f, 9999f).y;
        var noteRt = _popNote.rectTransform;
        noteRt.anchoredPosition = new Vector2(pad, -y);
        noteRt.sizeDelta = new Vector2(_popW - pad * 2f, noteH);
        y += noteH + pad;
    }
    _popActions.Clear();
    if (actions != null) _popActions.AddRange(actions);
    for (int i = 0; i < _popButtons.Count; i++)
    {
        bool show = i < _popActions.Count;
        _popButtons[i].gameObject.SetActive(show);
        if (!show) continue;
        var action = _popActions[i];
        _popButtonTexts[i].text = MultiLangText.Process(action.label);
        _popButtonTexts[i].color = action.color;
        _popButtonOutlines[i].effectColor = action.color;
        ((RectTransform) _popButtons[i].transform).anchoredPosition = new Vector2(pad, -y);
        y += h * 0.62f + pad;
    }
    _popRt.sizeDelta = new Vector2(_popW, y + pad * 0.5f);
    var canvasRt = (RectTransform) _canvas.transform;
    // Overlay canvases need a null camera for the screen-to-canvas conversion.
    var cam = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
    RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRt, screen, cam, out var local);
    var size = _popRt.sizeDelta;
    var half = canvasRt.rect.size * 0.5f;
    // Screen y starts at the bottom. A point above 45% of the height hangs the popup half a row
    // below it; otherwise the popup's bottom sits half a row above it. It is then clamped to a 6
    // px margin inside the canvas.
    bool near = screen.y > Screen.height * 0.45f;
    float x = Mathf.Clamp(local.x - size.x * 0.5f, -half.x + 6f, half.x - size.x - 6f);
    float py = near ? local.y - h * 0.5f : local.y + h * 0.5f + size.y;
    py = Mathf.Clamp(py, -half.y + size.y + 6f, half.y - 6f);
    _popRt.anchoredPosition = new Vector2(x, py);
    _popRt.gameObject.SetActive(true);
    // Making it the last sibling draws the popup above the canvas's other children.
    _popRt.SetAsLastSibling();
}
private void ClosePop()
{
    // Clearing _sel stops later typing or stepping from applying to the old key.
    _sel = null;
    if (_popRt && _popRt.gameObject.activeSelf) _popRt.gameObject.SetActive(false);
}

private void ApplyPop(double v, bool writeBack)
{
    int ci = CtrlIndex(_sel ?? "");
    if (ci < 0) return;
    var c = _ctrls[ci];
    // The value is clamped to the control's range. A matching row, found at the same index, is
    // updated without firing its slider callback. writeBack is false for typed input, so the text
    // being typed is not rewritten.
    v = Math.Max(c.min, Math.Min(c.max, v));
    var row = ci < _rows.Count ? _rows[ci] : null;
    if (row != null)
    {
        row.slider.SetValueWithoutNotify((float) v);
        SetInput(row.input, v);
    }
    if (writeBack) SetInput(_popInput, v);
    OnValueEdited(c.key, v);
}

        private void StepPop(int dir)
{
    int ci = CtrlIndex(_sel ?? "");
    if (ci < 0) return;
    var c = _ctrls[ci];
    // Moves one step, snaps to the nearest multiple of step, then rounds to 6 decimals. For
    // example, 0.27 with step 0.1 and dir +1 gives raw 3.7, which rounds to 4, so the new value is
    // 0.4.
    double raw = (_v[c.key] + dir * c.step) / c.step;
    double snapped = Math.Round(raw) * c.step;
    ApplyPop(Math.Round(snapped, 6), true);
}
private void OnPopTyped(string text)
{
    // Text that does not parse under the invariant culture, such as "" or "-", is ignored, and the
    // value stays as it was.
    if (_sel == null || !double.TryParse(text, NumberStyles.Float, Inv, out var v)) return;
    ApplyPop(v, false);
}

private static Vector3 L(float x, float y, float z) => new Vector3(x, y, -z);

        // One tube through the given points (smooth curve, or a 2-point segment).
        private static Mesh TubeMesh(List<Vector3> pts, float radius, int sides)
{
    var vertices = new List<Vector3>();
    var tris = new List<int>();
    for (int r = 0; r < pts.Count; r++)
    {
        Vector3 dir = (r < pts.Count - 1 ? pts[r + 1] - pts[r] : pts[r] - pts[r - 1]).normalized;
        Vector3 nrm = Vector3.Cross(dir, Vector3.right);
        if (nrm.sqrMagnitude < 1e-4f) nrm = Vector3.Cross(dir, Vector3.up);
        nrm.Normalize(); Vector3 bnrm = Vector3.Cross(dir, nrm);
        for (int k = 0; k < sides; k++)
        {
            float a = k * Mathf.PI * 2f / sides;
            vertices.Add(pts[r] + (nrm * Mathf.Cos(a) + bnrm * Mathf.Sin(a)) * radius);
        }
    }
    for (int r = 0; r < pts.Count - 1; r++)
        for (int k = 0; k < sides; k++)
        {
            // Vertex k of ring r sits at r*sides+k, and the modulo wraps the last side back to
            // vertex 0 to close the ring.
            int a0 = r * sides + k, a1 = r * sides + (k + 1) % sides;
            int b0 = (r + 1) * sides + k, b1 = (r + 1) * sides + (k + 1) % sides;
            tris.Add(a0); tris.Add(b0); tris.Add(a1);
            tris.Add(a1); tris.Add(b0); tris.Add(b1);
        }
    var mesh = new Mesh { name = "LabTube" };
    // 16-bit indices cannot address more than 65535 vertices, so larger tubes switch to 32-bit
    // indices.
    mesh.indexFormat = vertices.Count > 65000 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
    mesh.SetVertices(vertices); mesh.SetTriangles(tris, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
    return mesh;
}
    }
}
