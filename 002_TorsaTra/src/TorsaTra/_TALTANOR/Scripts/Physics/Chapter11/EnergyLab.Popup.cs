/*
 * Builds and runs the lab's value popup and its result pop-in, along with the helpers that create
 * UI boxes, text, buttons, materials, textures, meshes, lights and the bulb and fan part groups at
 * runtime. The first call to OpenPop builds the popup through BuildPop. OpenPop then stacks the
 * title, the optional control row, the note and the action buttons from top to bottom, adding up
 * their heights in y, and places the popup next to a screen point inside the root canvas. The
 * minus and plus buttons go through StepPop, and typed text goes through OnPopTyped; both end in
 * ApplyPop, which clamps the value to the selected control's range, updates that control's row and
 * calls OnValueEdited. The shared field _sel holds the selected control key: OpenPop sets it,
 * ClosePop clears it, and ApplyPop and StepPop do nothing while it is null or not found in _ctrls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class EnergyLab : MonoBehaviour
    {
        private void PopResult()
        {
            // Without the result canvas group there is nothing to animate, so the call is ignored.
            if (!_resCg) return;

            // Killing the previous sequence first stops repeated calls from stacking tweens that
            // fight over the same scale and alpha.
            _resSeq?.Kill();
            _resCg.alpha = 0f;
            _resCg.blocksRaycasts = true;
            _resRt.localScale = Vector3.one * popStartScale;

            // The scale goes to 1 over popDuration while the fade finishes in 60% of that time.
            // SetUpdate(true) runs the sequence on unscaled time, and SetLink ties its lifetime to
            // this GameObject.
            _resSeq = DOTween.Sequence()
                .Append(_resRt.DOScale(1f, popDuration).SetEase(popEase))
                .Join(_resCg.DOFade(1f, popDuration * .6f).SetEase(Ease.OutQuad))
                .SetUpdate(true)
                .SetLink(gameObject);
        }

        // ---- UI helpers --------------------------------------------------------

        /// <summary>Top-left anchored box at (x, y) from the parent's top-left corner.</summary>
        private static RectTransform UIBox(string boxName, Transform parent, float x, float y, float w, float h, Color? bg)
        {
            // Copying the parent's layer keeps the new box visible to the same cameras and culling
            // masks as its parent.
            var go = new GameObject(boxName, typeof(RectTransform));
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot            = new Vector2(0f, 1f);
            // Y grows downward from the top-left anchor, so it is negated. For example, x=10 and
            // y=20 give anchoredPosition (10, -20).
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta        = new Vector2(w, h);
            // An Image is added only when a background colour is given. UIButton relies on this
            // Image as its target graphic.
            if (bg.HasValue) go.AddComponent<Image>().color = bg.Value;
            return rt;
        }

        private static RectTransform Fill(RectTransform rt, float inset)
        {
            // Stretches the rect over its parent. The full inset applies to the left and right and
            // 30% of it to the top and bottom, so an inset of 10 leaves 10 at the sides and 3 at
            // the top and bottom.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot     = new Vector2(.5f, .5f);
            rt.offsetMin = new Vector2(inset, inset * .3f);
            rt.offsetMax = new Vector2(-inset, -inset * .3f);
            return rt;
        }

        private static TextMeshProUGUI UIText(RectTransform rt, TMP_FontAsset font, float size, TextAlignmentOptions align)
        {
            // The font is only replaced when one is given; otherwise TMP's default stays.
            TextMeshProUGUI t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            if (font) t.font = font;
            t.fontSize         = size;
            t.alignment        = align;
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.overflowMode     = TextOverflowModes.Ellipsis;
            t.color            = Ink;
            // Text is not a raycast target, so clicks pass through to the button or input
            // underneath.
            t.raycastTarget    = false;
            return t;
        }

        private Button UIButton(string buttonName, Transform parent, float x, float y, float w, float h,
                                Color bg, Color fg, TMP_FontAsset font, string text, float size)
        {
            // The background colour is always passed, so UIBox adds the Image that becomes the
            // button's target graphic.
            RectTransform rt = UIBox(buttonName, parent, x, y, w, h, bg);
            Button b = rt.gameObject.AddComponent<Button>();
            b.targetGraphic = rt.GetComponent<Image>();
            // The label is a child box stretched over the whole button with no inset.
            TextMeshProUGUI t = UIText(Fill(UIBox("Text", rt, 0, 0, w, h, null), 0f), font, size, TextAlignmentOptions.Center);
            t.text  = text;
            t.color = fg;
            return b;
        }

        // ---- Chip popup ------------------------------------------------------

        private int CtrlIndex(string key) => _ctrls.FindIndex(c => c.key == key);

        private void OpenPop(string key, string title, string note, List<PopAction> actions, Vector2 screen)
        {
            // BuildPop can fail when there is no anchor component or canvas. In that case _popRt
            // stays unset and the call returns.
            if (!_popRt) BuildPop();
            if (!_popRt) return;

            // A null or unknown key gives no control row and leaves _sel null, so stepping and
            // typing are ignored.
            int row = key != null ? CtrlIndex(key) : -1;
            _sel    = row >= 0 ? key : null;

            float h   = _popH;
            float pad = h * .2f;

            // Layout starts below the title, which BuildPop places at y=pad with height 0.6H.
            // Starting at 2·pad+0.6H leaves one pad of gap and matches where BuildPop placed the
            // row.
            float y = pad * 2f + h * .6f;
            if (row >= 0)
            {
                Ctrl k = _ctrls[row];
                _popTitle.text = (title ?? k.label).Process();
                _popUnit.text  = k.unit.Process();
                SetInput(_popInput, _v[key]);
                _popRow.gameObject.SetActive(true);
                // Moves down past the row (0.85H) plus one pad.
                y += h * .85f + pad;
            }
            else
            {
                _popTitle.text = (title ?? "").Process();
                _popRow.gameObject.SetActive(false);
            }

            bool hasNote = !string.IsNullOrEmpty(note);
            _popNote.gameObject.SetActive(hasNote);
            if (hasNote)
            {
                _popNote.text = note.Process();
                // The note is measured at the popup's inner width with an effectively unbounded
                // height, so its wrapped height sets its box and pushes the buttons down.
                float nh = _popNote.GetPreferredValues(_popNote.text, _popW - pad * 2f, 9999f).y;
                RectTransform nrt = _popNote.rectTransform;
                nrt.anchoredPosition = new Vector2(pad, -y);
                nrt.sizeDelta        = new Vector2(_popW - pad * 2f, nh);
                y += nh + pad;
            }

            _popActions.Clear();
            // AddRange copies the entries, so later changes to the caller's list do not alter the
            // popup's actions.
            if (actions != null) _popActions.AddRange(actions);
            // Buttons without a matching action are hidden. Actions beyond the number of built
            // buttons get no button.
            for (int i = 0; i < _popButtons.Count; i++)
            {
                bool on = i < _popActions.Count;
                _popButtons[i].gameObject.SetActive(on);
                if (!on) continue;
                PopAction a = _popActions[i];
                _popButtonTexts[i].text                 = a.label.Process();
                _popButtonTexts[i].color                = a.color;
                _popButtonOutlines[i].effectColor       = a.color;
                ((RectTransform)_popButtons[i].transform).anchoredPosition = new Vector2(pad, -y);
                y += h * .62f + pad;
            }

            // The final height is the stacked content plus half a pad of bottom margin.
            _popRt.sizeDelta = new Vector2(_popW, y + pad * .5f);

            RectTransform canvasRt = (RectTransform)_canvas.transform;
            // ScreenPointToLocalPointInRectangle takes a null camera for overlay canvases and the
            // canvas camera for the other modes.
            Camera cam = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRt, screen, cam, out Vector2 lp);

            Vector2 sz   = _popRt.sizeDelta;
            Vector2 half = canvasRt.rect.size * .5f;
            // Screen y counts up from the bottom, so a point in the upper 55% of the screen puts
            // the popup's top edge half a row below the point. Otherwise its bottom edge sits half
            // a row above the point.
            bool above = screen.y > Screen.height * .45f;
            // Centres the popup horizontally on the point and keeps it 6 units inside the canvas.
            // With a canvas half-width of 960 and W=480, px stays in -954..474.
            float px = Mathf.Clamp(lp.x - sz.x * .5f, -half.x + 6f, half.x - sz.x - 6f);
            float py = above ? lp.y - h * .5f : lp.y + h * .5f + sz.y;
            // The pivot is the top-left corner, so clamping py between -half.y+height+6 and
            // half.y-6 keeps both the top and bottom edges on the canvas.
            py = Mathf.Clamp(py, -half.y + sz.y + 6f, half.y - 6f);

            _popRt.anchoredPosition = new Vector2(px, py);
            _popRt.gameObject.SetActive(true);
            // Making it the last sibling draws the popup above the other children of its parent.
            _popRt.SetAsLastSibling();
        }

        private void ClosePop()
        {
            // Clearing _sel first makes any later typing or stepping on the hidden popup do
            // nothing.
            _sel = null;
            if (_popRt && _popRt.gameObject.activeSelf) _popRt.gameObject.SetActive(false);
        }

        private void BuildPop()
        {
            // The play button is the preferred anchor, with the example label as the fallback.
            // Without either one, the popup is not built.
            Component anchor = playButton ? (Component)playButton : exampleLabel;
            if (!anchor) return;
            _canvas = anchor.GetComponentInParent<Canvas>();
            if (!_canvas) return;
            // Using the root canvas means sizing and the clamping in OpenPop work against the
            // whole screen-level canvas.
            _canvas = _canvas.rootCanvas;

            TMP_FontAsset font  = exampleLabel ? exampleLabel.font : null;
            TMP_Text      btnTxt = playButton ? playButton.GetComponentInChildren<TMP_Text>(true) : null;
            TMP_FontAsset fontB  = btnTxt ? btnTxt.font : font;

            RectTransform canvasRt = (RectTransform)_canvas.transform;
            // The base row height H is 7.5% of the canvas height, kept within 40..140. A 1080-high
            // canvas gives H=81, W=486, pad≈16 and a font size of about 29.
            float H = Mathf.Clamp(canvasRt.rect.height * .075f, 40f, 140f);
            _popH = H;
            float pad = H * .2f;
            float W   = H * 6f;
            _popW = W;
            float fz  = H * .36f;

            Color bg   = new Color (.055f, .102f, .18f,  .97f);
            Color fill = new Color (.07f,  .13f,  .227f, 1f);

            _popRt = UIBox("LabValuePopup", canvasRt, 0, 0, W, H * 2.2f, bg);
            // Anchoring to the centre makes OpenPop's positions relative to the canvas centre. The
            // pivot stays top-left from UIBox.
            _popRt.anchorMin = _popRt.anchorMax = new Vector2(.5f, .5f);
            var ol = _popRt.gameObject.AddComponent<Outline>();
            ol.effectColor    = Field;
            ol.effectDistance = new Vector2(2f, -2f);

            // The title width leaves room for the 0.7H close button at the right edge.
            _popTitle = UIText(UIBox("Title", _popRt, pad, pad, W - H * .7f - pad * 2f, H * .6f, null), font, fz, TextAlignmentOptions.Left);
            _popTitle.fontStyle = FontStyles.Bold;
            UIButton("Close", _popRt, W - H * .7f - pad * .5f, pad * .5f, H * .7f, H * .7f,
                     new Color(0, 0, 0, 0), Muted, fontB, "x", fz * 1.2f)
                .onClick.AddListener(ClosePop);

            // The row's y (2·pad+0.6H) must match the starting y that OpenPop uses.
            _popRow = UIBox("Row", _popRt, 0, pad * 2f + H * .6f, W, H * .85f, null);

            UIButton("Minus", _popRow, pad, 0, H * .85f, H * .85f, fill, Ink, fontB, "-", fz * 1.4f)
                .onClick.AddListener(() => StepPop(-1));
            UIButton("Plus",  _popRow, W - pad - H * .85f, 0, H * .85f, H * .85f, fill, Ink, fontB, "+", fz * 1.4f)
                .onClick.AddListener(() => StepPop(+1));

            // bw is the width of a minus or plus button plus a pad on each side. The value box
            // takes 62% of the space between them and the unit label takes the rest.
            float bw        = pad * 2f + H * .85f;
            float fieldW    = W - 2f * bw;
            float valueW    = fieldW * .62f;
            RectTransform box = UIBox("Value", _popRow, bw, 0, valueW, H * .85f,
                                      new Color(.03f, .07f, .12f, 1f));

            // RectMask2D clips the input text to the padded area.
            RectTransform area = Fill(UIBox("Text Area", box, 0, 0, 0, 0, null), pad * .6f);
            area.gameObject.AddComponent<RectMask2D>();

            TextMeshProUGUI txt = UIText(Fill(UIBox("Text", area, 0, 0, 0, 0, null), 0f), fontB,
                                         fz * 1.1f, TextAlignmentOptions.Right);
            txt.fontStyle = FontStyles.Bold;

            // The box stays inactive while the input field is added and given its viewport, text
            // component and graphic, and it is reactivated only afterwards.
            box.gameObject.SetActive(false);
            _popInput = box.gameObject.AddComponent<TMP_InputField>();
            _popInput.textViewport  = area;
            _popInput.textComponent = txt;
            _popInput.targetGraphic = box.GetComponent<Image>();
            _popInput.contentType   = TMP_InputField.ContentType.DecimalNumber;
            if (fontB) _popInput.fontAsset = fontB;
            _popInput.pointSize  = fz * 1.1f;
            _popInput.caretColor = Field;
            box.gameObject.SetActive(true);

            _popInput.onValueChanged.AddListener(OnPopTyped);
            // When editing ends, the field is rewritten from the stored value of the selected
            // control, so partial or out-of-range text is replaced by what ApplyPop kept.
            _popInput.onEndEdit.AddListener(_ => { if (_sel != null && _v.ContainsKey(_sel)) SetInput(_popInput, _v[_sel]); });

            _popUnit = UIText(UIBox("Unit", _popRow, bw + valueW + pad * .5f, 0, fieldW * .38f - pad * .5f, H * .85f, null),
                              font, fz, TextAlignmentOptions.Left);

            // The note's y and size here are placeholders. OpenPop repositions it and sizes it to
            // its wrapped text.
            _popNote = UIText(UIBox("Note", _popRt, pad, 0, W - pad * 2f, H, null),
                              font, fz * .8f, TextAlignmentOptions.TopLeft);
            _popNote.textWrappingMode = TextWrappingModes.Normal;
            _popNote.overflowMode     = TextOverflowModes.Overflow;
            _popNote.color            = Muted;

            for (int i = 0; i < 3; i++)
            {
                // Each listener captures its own copy of the index, so every action button runs
                // its own action.
                int index = i;
                Button b = UIButton("Action" + i, _popRt, pad, 0, W - pad * 2f, H * .62f,
                                    new Color(0, 0, 0, 0), Field, font, "", fz * .9f);
                b.onClick.AddListener(() => RunPopAction(index));
                Outline o = b.gameObject.AddComponent<Outline>();
                o.effectDistance = new Vector2(1.5f, -1.5f);
                _popButtons.Add(b);
                _popButtonTexts.Add(b.GetComponentInChildren<TextMeshProUGUI>(true));
                _popButtonOutlines.Add(o);
            }

            // The popup starts hidden until OpenPop shows it.
            _popRt.gameObject.SetActive(false);
        }

        private void RunPopAction(int index)
        {
            // A button whose index is past the current actions, or an action with no delegate,
            // does nothing.
            if (index >= _popActions.Count) return;
            _popActions[index].act?.Invoke();
        }

        private void ApplyPop(double v, bool writeBack)
        {
            int i = CtrlIndex(_sel ?? "");
            if (i < 0) return;
            Ctrl k = _ctrls[i];
            // Clamps to the control's range. For example, with min 0 and max 10, a value of 12
            // becomes 10.
            v = Math.Max(k.min, Math.Min(k.max, v));

            // Rows are matched to controls by index. A control without a row only updates the
            // popup and the stored value.
            Row row = i < _rows.Count ? _rows[i] : null;
            if (row != null)
            {
                // Setting the slider without notifying keeps its change callback from firing a
                // second edit.
                row.slider.SetValueWithoutNotify((float)v);
                SetInput(row.input, v);
            }
            // Typed input passes writeBack=false so the field's text is not rewritten while the
            // user is still typing.
            if (writeBack) SetInput(_popInput, v);
            OnValueEdited(k.key, v);
        }

        private void StepPop(int dir)
        {
            int i = CtrlIndex(_sel ?? "");
            if (i < 0) return;
            Ctrl k = _ctrls[i];
            // Snaps the stepped value to a multiple of the step. With 0.37 and a step of 0.1, +1
            // gives 0.47, which rounds to 0.5.
            double v = Math.Round((_v[k.key] + dir * k.step) / k.step) * k.step;
            // Rounding to six decimals removes floating-point residue such as 0.30000000000000004.
            ApplyPop(Math.Round(v, 6), true);
        }

        private void OnPopTyped(string text)
        {
            if (_sel == null) return;
            // Text that does not parse as a number in the invariant culture (for example a lone
            // "-") is ignored until it does.
            if (!double.TryParse(text, NumberStyles.Float, Inv, out double v)) return;
            ApplyPop(v, false);
        }

        // ---- Geometry ---------------------------------------------------------

        private static Vector3 L(float x, float y, float z) => new Vector3(x, y, -z);

        // ---- Materials & primitives ------------------------------------------

        private Material Unlit(Color c)
        {
            // If the URP unlit shader is not found, NewLit is used with both extra arguments at
            // zero.
            Shader s = LabShaders.Find("Universal Render Pipeline/Unlit");
            if (s == null) return NewLit(c, 0f, 0f);
            Material m = new Material(s);
            SetColor(m, c);
            return Own(m);
        }

        private Material Sprite(Color c, bool additive)
        {
            Shader s = LabShaders.Find("Universal Render Pipeline/Unlit");
            Material m;
            if (s != null)
            {
                m = new Material(s);
                // Transparent setup; additive blending is chosen by the flag.
                MakeTransparent(m, additive);
                // The radial texture is set under both the URP and legacy texture property names,
                // whichever the shader has.
                if (m.HasProperty("_BaseMap"))  m.SetTexture("_BaseMap", _radial);
                if (m.HasProperty("_MainTex"))  m.SetTexture("_MainTex", _radial);
                // A _Cull value of 0 turns culling off, so the quad shows from both sides.
                if (m.HasProperty("_Cull"))     m.SetFloat("_Cull", 0f);
            }
            else
            {
                // Without URP unlit, the built-in Sprites/Default shader with the radial texture
                // is used instead.
                m = new Material(LabShaders.Find("Sprites/Default")) { mainTexture = _radial };
            }
            SetColor(m, c);
            return Own(m);
        }

        private static Texture2D RadialTexture()
        {
            const int N = 64;
            var tex  = new Texture2D(N, N, TextureFormat.RGBA32, false)
                       { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            Color[] px = new Color[N * N];
            const float half = N * .5f;
            for (int y = 0; y < N; y++)
                for (int x = 0; x < N; x++)
                {
                    // r is a pixel centre's distance from the texture centre divided by 32, so it
                    // is about 0 at the middle and reaches 1 at the edges.
                    float r = Vector2.Distance(new Vector2(x + .5f, y + .5f), new Vector2(half, half)) / half;
                    float a = Mathf.Clamp01(1f - r);
                    // Alpha is (1-r)³, which falls off steeply. The centre pixel has r≈0.022 and
                    // alpha≈0.93; anything at r≥1, such as the corners, is 0.
                    px[y * N + x] = new Color(1f, 1f, 1f, a * a * a);
                }
            tex.SetPixels(px);
            tex.Apply();
            return tex;
        }

        /// <summary>-0.5 .. 0.5 square in XY, facing -Z.</summary>
        private static Mesh QuadMesh()
        {
            Mesh m = new Mesh { name = "LabQuad" };
            m.vertices  = new[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0),
                                  new Vector3(.5f, .5f, 0),   new Vector3(-.5f, .5f, 0) };
            m.uv        = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            // The triangles wind clockwise when seen from -Z, so the recalculated normals point
            // toward -Z.
            m.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Profile (radius, height) spun about Y.</summary>
        private static Mesh LatheMesh(string meshName, Vector2[] profile, int segments)
        {
            List<Vector3> v = new List<Vector3>();
            List<int>     t = new List<int>();
            int rings = profile.Length;
            // There are segments+1 columns, so the seam at 2π repeats the first column. Normals
            // are not averaged across that seam.
            for (int s = 0; s <= segments; s++)
            {
                float th = s * Mathf.PI * 2f / segments;
                float cos = Mathf.Cos(th), sin = Mathf.Sin(th);
                for (int i = 0; i < rings; i++)
                    v.Add(new Vector3(profile[i].x * cos, profile[i].y, profile[i].x * sin));
            }
            // Each quad between neighbouring profile points and columns becomes two triangles.
            // With 24 segments and 5 profile points, that makes 125 vertices and 192 triangles.
            for (int s = 0; s < segments; s++)
                for (int i = 0; i < rings - 1; i++)
                {
                    int a0 = s * rings + i, a1 = (s + 1) * rings + i;
                    t.Add(a0); t.Add(a0 + 1); t.Add(a1);
                    t.Add(a1); t.Add(a0 + 1); t.Add(a1 + 1);
                }
            Mesh m = new Mesh { name = meshName };
            m.SetVertices(v);
            m.SetTriangles(t, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        private Light MakeLight(string lightName)
        {
            var go = new GameObject(lightName);
            // The light hangs under _stage and is created disabled, with a warm colour, no shadows
            // and per-pixel rendering.
            go.transform.SetParent(_stage, false);
            var lt = go.AddComponent<Light>();
            lt.type       = LightType.Point;
            lt.color      = new Color32(255, 210, 138, 255);
            lt.shadows    = LightShadows.None;
            lt.renderMode = LightRenderMode.ForcePixel;
            lt.enabled    = false;
            return lt;
        }

        private Bulb3 MakeBulb(string id, Material metal, Material cord)
        {
            // The glow starts at zero alpha and the coil's glow at intensity 0, so a new bulb
            // looks unlit.
            Color coilHot = new Color32(119,119,119, 255);
            Bulb3 b = new Bulb3
            {
                glassMat = Glass(new Color(1f, .97f, .9f, .32f), .98f),
                glowMat  = Sprite(new Color(1f, .8f, .45f, 0f), true),
                coilMat  = Glow(coilHot, 0f),
                threads  = new Part[3],
                coil     = new Part[6]
            };
            b.cord   = Prim(PrimitiveType.Cylinder, "BulbCord" + id,  cord);
            b.holder = Prim(PrimitiveType.Cylinder, "BulbHolder" + id, Shiny(new Color32(42,42,46,255), .2f, .55f));
            b.screw  = Prim(PrimitiveType.Cylinder, "BulbScrew" + id,  metal);
            for (int i = 0; i < 3; i++) b.threads[i] = MeshPartOf("BulbThread" + id + i, _thinTorus, metal);
            b.tip    = Prim(PrimitiveType.Sphere,   "BulbTip" + id,    Shiny(new Color32(48,48,48,255), .4f, .5f));
            // The glass, threads and glow use the shared _glassMesh, _thinTorus and _quad meshes,
            // which must exist before this is called.
            b.glass  = MeshPartOf("BulbGlass" + id, _glassMesh, b.glassMat);

            Material wire = Shiny(new Color32(153,153,153,255), .7f, .6f);
            b.suppA  = Prim(PrimitiveType.Cylinder, "BulbWireA" + id, wire);
            b.suppB  = Prim(PrimitiveType.Cylinder, "BulbWireB" + id, wire);
            for (int i = 0; i < b.coil.Length; i++)
                b.coil[i] = Prim(PrimitiveType.Cylinder, "BulbCoil" + id + i, b.coilMat);

            b.glow   = MeshPartOf("BulbGlow" + id, _quad, b.glowMat);
            b.light  = MakeLight("BulbLight" + id);
            return b;
        }

        private Fan3 MakeFan(int i, Material metal, Material blade, Material dark)
        {
            // Each fan starts at a different angle (i·0.7, so fan 2 starts at 1.4) and has three
            // blades, each with a holder.
            Fan3 f = new Fan3
            {
                canopy  = Prim(PrimitiveType.Cylinder, "FanCanopy" + i, metal),
                rod     = Prim(PrimitiveType.Cylinder, "FanRod" + i,    metal),
                motor   = MeshPartOf("FanMotor" + i, _motorMesh,        metal),
                cap     = Prim(PrimitiveType.Sphere,   "FanCap" + i,    dark),
                blades  = new Part[3],
                holders = new Part[3],
                angle   = i * .7f
            };
            for (int b = 0; b < 3; b++)
            {
                f.blades[b]  = Prim(PrimitiveType.Cube, "FanBlade" + i + "_" + b, blade);
                f.holders[b] = Prim(PrimitiveType.Cube, "FanHolder" + i + "_" + b, dark);
            }
            return f;
        }
    }
}
