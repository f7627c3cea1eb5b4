/*
 * Builds and drives pieces of a Unity reaction-lab scene: it resets and wobbles nucleon spheres,
 * makes procedural meshes (Catmull-Rom spline tubes and bent two-sided strips), makes lit
 * materials through Persist, and builds UI parts such as meters, slider rows, notes and a
 * step-guide card with a floating tag. Many builders apply layout and styling only while _fresh is
 * set; otherwise an existing object keeps its earlier settings. The guide shares state through the
 * _g fields: BuildGuideCard fills _gRows and _gTag, Guide recolours the rows and recomputes
 * _gMute, and CloseGuide sets _gClosed so that every later Guide call stays muted. Note routes a
 * message through ToneNote, ResultTo3D and ShowResult.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    public partial class ReactionLab : MonoBehaviour
    {
        /// <summary>
        /// Puts every nucleon that has a renderer back to its starting state: proton or neutron by
        /// object name, not gone, no flash, active, its own material, home position, a uniform
        /// scale of r * 2 (r = 0.1 gives 0.2) and its base tint. Entries without a renderer are
        /// skipped.
        /// </summary>
        void ResetNucleus(System.Collections.Generic.List<Nucleon> list, float r)
        {
            foreach (var e in list)
            {
                if (!e.r) continue;
                // p is read again from the name on each reset, so a flag changed during a run is
                // restored here.
                e.p = e.r.name.StartsWith("Proton"); e.gone = false; e.flash = 0f;
                e.r.gameObject.SetActive(true); e.r.sharedMaterial = e.p ? _pMat : _nMat;
                e.r.transform.localPosition = e.home;
                e.r.transform.localScale = Vector3.one * (r * 2f);
                Tint(e.r, e.p ? CProton : CNeutron, e.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f);
            }
        }

        /// <summary>
        /// Sets each live nucleon's position from home, never from its current position, so the
        /// wobble cannot drift. The three axes use frequencies 9, 11 and 7 with the per-nucleon
        /// phase ph, so nucleons do not move in step; amp scales the offset.
        /// </summary>
        void JiggleNucleus(System.Collections.Generic.List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (var e in list)
            {
                if (!e.r || e.gone) continue;
                e.r.transform.localPosition = e.home + new Vector3(Mathf.Sin(t * 9f + e.ph), Mathf.Cos(t * 11f + e.ph), Mathf.Sin(t * 7f + e.ph * 2f)) * amp;
                // The check comes before the decay, so the frame on which flash reaches 0 still
                // runs Tint with flash 0 and puts back the base emission.
                if (e.flash <= 0f) continue;
                // Flash falls by 1.4 per second, so a flash of 1 fades out in about 0.71 s.
                e.flash = Mathf.Max(0f, e.flash - dt * 1.4f);
                var cb = e.p ? CProton : CNeutron;
                // Lerp weight is flash: 1 gives the bright highlight emission and 0 gives the
                // darkened base emission that ResetNucleus also uses.
                Tint(e.r, cb, Color.Lerp(e.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f, Hex("ff2b55") * 2.2f, e.flash));
            }
        }

        /// <summary>
        /// Uniform Catmull-Rom curve through the control points, with u from 0 to 1 spread evenly
        /// over all segments. Example, open with n = 4: segs = 3, u = 0.5 gives t = 1.5, i = 1, m =
        /// 0.5, blending points 0 to 3; u = 1 gives t = 3, i clamped to 2, m = 1, returning p[3].
        /// </summary>
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // Closed curves wrap indices, and the double modulo keeps -1 at n - 1; open curves
            // clamp, so an end point stands in for its missing neighbour. The local function is
            // only called after the count checks below.
            Vector3 P(int k) => closed ? p[((k % n) + n) % n] : p[Mathf.Clamp(k, 0, n - 1)];
            if (n == 0) return Vector3.zero;
            if (n == 1) return p[0];
            int segs = closed ? n : n - 1;
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float t = u * segs;
            // The Min keeps u = 1 inside the last segment with m = 1 instead of starting a segment
            // past the end.
            int i = Mathf.Min(Mathf.FloorToInt(t), segs - 1);
            float m = t - i;
            var p0 = P(i - 1); var p1 = P(i); var p2 = P(i + 1); var p3 = P(i + 2);
            float m2 = m * m, m3 = m2 * m;
            // At m = 0 this gives p1 and at m = 1 it gives p2, so the curve passes through every
            // control point.
            return 0.5f * (2f * p1 + (-p0 + p2) * m + (2f * p0 - 5f * p1 + 4f * p2 - p3) * m2 + (-p0 + 3f * p1 - 3f * p2 + p3) * m3);
        }

        /// <summary>
        /// Sweeps a ring of sides + 1 vertices along the spline at seg + 1 even steps of u, with
        /// the radius going from r0 to r1. Each ring is oriented from the previous ring's axis so
        /// the tube does not twist. There are (seg + 1) * (sides + 1) vertices, and the 32-bit
        /// index format allows more than 65535 of them.
        /// </summary>
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<int>();
            Vector3 last = Vector3.up;
            for (int s = 0; s <= seg; s++)
            {
                float u = (float)s / seg;
                Vector3 c = Spline(pts, u, closed);
                Vector3 tan = Spline(pts, Mathf.Min(1f, u + 0.01f), closed) - Spline(pts, Mathf.Max(0f, u - 0.01f), closed);
                if (closed) tan = Spline(pts, u + 0.01f, true) - Spline(pts, u - 0.01f, true);
                // A zero-length tangent, for example from repeated points, falls back to up so the
                // frame stays defined.
                Vector3 tn = tan.sqrMagnitude > 1e-10f ? tan.normalized : Vector3.up;
                // parallel transport: project the previous frame axis off the new tangent
                Vector3 e0 = Vector3.Cross(tn, Vector3.Cross(last, tn));
                // When the previous axis lies along the tangent the cross product vanishes, so a
                // new axis comes from up, or from right when the tangent is close to vertical.
                if (e0.sqrMagnitude < 1e-6f) e0 = Vector3.Cross(tn, Mathf.Abs(tn.y) < 0.9f ? Vector3.up : Vector3.right);
                e0.Normalize(); last = e0;
                Vector3 e1 = Vector3.Cross(tn, e0);
                float rad = Mathf.Lerp(r0, r1, u);
                // k runs up to sides inclusive, so the first and last vertex of each ring sit at
                // the same spot as separate vertices.
                for (int k = 0; k <= sides; k++)
                {
                    float a = (float)k / sides * Mathf.PI * 2f;
                    Vector3 dir = e0 * Mathf.Cos(a) + e1 * Mathf.Sin(a);
                    v.Add(c + dir * rad); n.Add(dir);
                }
            }
            for (int s = 0; s < seg; s++) for (int k = 0; k < sides; k++)
                {
                    // a is vertex k of ring s and b the same vertex on ring s + 1; each quad
                    // becomes two triangles. With sides = 8 the ring stride is 9, so s = 1, k = 0
                    // gives a = 9, b = 18.
                    int a = s * (sides + 1) + k, b = a + sides + 1;
                    t.Add(a); t.Add(b); t.Add(a + 1); t.Add(a + 1); t.Add(b); t.Add(b + 1);
                }
            var m = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(t, 0); m.RecalculateBounds();
            return m;
        }

        // two-sided flat strip along +Y, bent toward +Z; width tapers toward the tip
        static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            // Each of the seg + 1 rows adds a left and a right vertex, so row s starts at index
            // 2s.
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<int>();
            for (int s = 0; s <= seg; s++)
            {
                // Half-width shrinks by a cube: at half length it is 0.875 of width / 2, and at
                // the tip it is zero.
                float u = len * s / seg, w = width * 0.5f * (1f - Mathf.Pow(u / len, 3f));
                // The centre line bends on the parabola off = bend * u² / len, reaching bend at
                // the tip; tilt is its slope, and (0, -tilt, 1) is perpendicular to the tangent
                // (0, 1, tilt).
                float off = bend * u * u / len, tilt = 2f * bend * u / len;
                Vector3 nm = new Vector3(0f, -tilt, 1f).normalized;
                v.Add(new Vector3(-w, u, off)); v.Add(new Vector3(+w, u, off));
                n.Add(nm); n.Add(nm);
            }
            for (int s = 0; s < seg; s++)
            {
                int a = s * 2;
                // Front triangles of the quad between rows s and s + 1.
                t.Add(a + 0); t.Add(a + 2); t.Add(a + 1); t.Add(a + 1); t.Add(a + 2); t.Add(a + 3);
                // The same quad with reversed winding, so the strip is drawn from both sides even
                // when back faces are culled.
                t.Add(a + 0); t.Add(a + 1); t.Add(a + 2); t.Add(a + 1); t.Add(a + 3); t.Add(a + 2);
            }
            var m = new Mesh { name = "RadLeaf" };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(t, 0); m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Lit material built in a factory passed to Persist under "mat_" + key. Each property is
        /// set only when the shader has it, so the same code runs on shaders that lack some of
        /// them.
        /// </summary>
        Material TwoSided(string key, Color c, float smooth, Color emission)
        {
            return Persist("mat_" + key, () =>
            {
                var m = LitBase(); m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                // _Cull 0 matches Unity's CullMode.Off, so both faces render.
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
                m.doubleSidedGI = true;
                SetEmission(m, emission);
                return m;
            });
        }

        // tinted transparent lit material, optionally textured
        Material TexGlass(string key, Color c, Texture tex, float smooth)
        {
            // Same pattern as TwoSided, keyed "mat_" + key; the texture goes to both _BaseMap and
            // _MainTex where they exist, so either naming convention picks it up.
            return Persist("mat_" + key, () =>
            {
                var m = LitBase(); m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);
                if (tex) { if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex); if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex); }
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                return m;
            });
        }

        /// <summary>
        /// On a fresh build, or when keep is false, position, rotation and scale are set here;
        /// otherwise an existing object keeps the transform it already has.
        /// </summary>
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            var mr = MeshObj(parent, objName, mesh, mat, scale, keep);
            if (_fresh || !keep) { mr.transform.localPosition = pos; mr.transform.localRotation = rot; mr.transform.localScale = scale; }
            return mr;
        }

        /// <summary>
        /// Stretches a Y-aligned object between a and b: midpoint for position, up turned onto the
        /// direction, and Y scale equal to the distance. Example a = (0,0,0), b = (0,2,0): position
        /// (0,1,0), no rotation, scale (thick, 2, thick). When a equals b the rotation is identity
        /// and the Y scale is 0.
        /// </summary>
        void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            var dir = b - a;
            t.localPosition = (a + b) * 0.5f;
            t.localRotation = Quaternion.FromToRotation(Vector3.up, dir.sqrMagnitude > 1e-8f ? dir.normalized : Vector3.up);
            t.localScale = new Vector3(thick, dir.magnitude, thick);
        }

        // tone: 0 = guidance line, 1 = solved, 2 = wrong.
        void ToneNote(TextMeshProUGUI t, int tone)
        {
            // Colours the Image on the note's parent and a sibling named "Stroke"; any tone other
            // than 1 or 2 gets the guidance colours.
            if (!t) return;
            var back = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
            if (back) back.color = tone == 1 ? Hex("17301f") : tone == 2 ? Hex("3a1c1c") : CAccentSoft;
            var stroke = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (stroke) stroke.GetComponent<Image>().color = tone == 1 ? Fade(CGood, 0.7f) : tone == 2 ? Fade(CBad, 0.7f) : CRim;
        }

        // sets a note's text (empty hides it) and fires the 3D toss for solved/wrong beats.
        void Note(TextMeshProUGUI t, string s, int tone)
        {
            // Hides the note's parent when s is empty, then applies the text and the tone.
            if (!t) return;
            bool any = !string.IsNullOrEmpty(s);
            t.transform.parent.gameObject.SetActive(any);
            SetText(t, s);
            ToneNote(t, tone);
            // Guidance or empty notes send an empty string, which hides the result line.
            ResultTo3D(any && tone != 0 ? s : "", tone);   // never a stale toss from an earlier beat
            // Only solved and wrong notes reach ShowResult.
            if (any && tone != 0) ShowResult(s, tone);
        }

        /// <summary>
        /// Centred, wrapping 3D label in a width by 1.2 box at height y, hidden until ResultTo3D
        /// shows it.
        /// </summary>
        TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            var l = Label(parent, "", CGood, 2.3f, "Result Label");
            l.transform.localPosition = new Vector3(0f, y, 0f);
            l.textWrappingMode = TextWrappingModes.Normal;
            l.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            l.alignment = TextAlignmentOptions.Center;
            l.gameObject.SetActive(false);
            return l;
        }

        void ResultTo3D(string s, int tone)
        {
            if (_result3D) _result3D.gameObject.SetActive(false);   // the small 3D line never read — hidden everywhere
            if (!_resultLine) return;
            var text = s;
            // Keeps the text up to and including the first '।' or '!', so "A। B" becomes "A।". A
            // break at index 0 or at the last character leaves the text unchanged.
            int brk = text.IndexOfAny(new[] { '।', '!' });   // keep only the first sentence
            if (brk > 0 && brk < text.Length - 1) text = text.Substring(0, brk + 1);
            _resultLine.gameObject.SetActive(!string.IsNullOrEmpty(text));
            if (string.IsNullOrEmpty(text)) return;
            SetText(_resultLine, text);
            // Tone 1 gets one colour and every other tone the other; tone 0 only arrives here with
            // empty text from Note.
            _resultLine.color = tone == 1 ? Hex("8ce99a") : Hex("ff8a80");
        }

        // label | rounded bar | value; SetMeter drives the fill.
        Meter MakeMeter(Transform parent, string label, Color fill)
        {
            // Row of label, track and value text. The fill starts stretched across the whole
            // track, and SetMeter then narrows it by moving anchorMax.x.
            var row = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");
            var l = Txt(row, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) { var le = Get<LayoutElement>(l.gameObject); le.minWidth = le.preferredWidth = 122f; l.textWrappingMode = TextWrappingModes.Normal; }
            var track = Plain(row, "Bar", new Color(1f, 1f, 1f, 0.12f), 0f, 14f, 7f);
            if (_fresh) Flex(track.gameObject, 1f);
            var fillRect = UiRect("Fill", track.transform, true);
            // isNew holds _fresh as it stands after the fill rect is made, and gates the fill
            // styling below.
            var isNew = _fresh;
            var fillImg = Get<Image>(fillRect.gameObject);
            if (isNew)
            {
                fillRect.anchorMin = Vector2.zero; fillRect.anchorMax = new Vector2(1f, 1f);
                fillRect.offsetMin = fillRect.offsetMax = Vector2.zero;
                fillImg.sprite = Round; fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 4.571429f;   // keep the 7px corner off the 14px bar's mid fill
                fillImg.color = fill; fillImg.raycastTarget = false;
            }
            var v = Txt(row, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) { var le = Get<LayoutElement>(v.gameObject); le.minWidth = le.preferredWidth = 54f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Meter { fill = fillRect, fillImg = fillImg, value = v };
        }

        // fill runs from the left edge to f; a near-empty fill is hidden
        static void SetMeter(Meter m, float f, string text)
        {
            // Clamps f to [0, 1] and anchors the fill's right edge at f, so 0.37 covers 37% of the
            // track. At 0.005 or less the fill is deactivated. A null meter or missing fill does
            // nothing.
            if (m == null || !m.fill) return;
            f = Mathf.Clamp01(f);
            m.fill.anchorMax = new Vector2(f, 1f);
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value) m.value.text = P(text);
        }

        static string BnPct(float f)
        {
            // Clamps, scales to 0–100, rounds with Mathf.RoundToInt (0.456 gives 46), formats
            // through ReactionContent.Bn and appends "%".
            return ReactionContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";
        }

        /// <summary>
        /// Label and value share a header row, and the slider is added to parent below it. The
        /// value text is returned and the slider comes out through s.
        /// </summary>
        TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max, Color fill, UnityAction<float> change)
        {
            var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
            var l = Txt(head, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(l.gameObject, 1f);
            var v = Txt(head, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) v.textWrappingMode = TextWrappingModes.NoWrap;
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return v;
        }

        RectTransform Block(Transform parent, string objName, string title)
        {
            var g = InfoBlock(parent, objName);
            // A section header is added only when a title is given.
            if (!string.IsNullOrEmpty(title)) SectionHeader(g, title, "");
            return g;
        }

        void ButtonState(Pill p, bool on, bool disabled)
        {
            SetPillOn(p, on);
            SetPillDisabled(p, disabled);
        }

        // closes the guide card; also the handler of its ✖ button
        void CloseGuide()
        {
            // Setting _gClosed keeps _gMute true in every later Guide call; PointAll gets no dock
            // or panel targets.
            _gClosed = true;
            if (_gCard) _gCard.SetActive(false);
            _gMute = true;
            PointAll(null, null);
        }

        /// <summary>
        /// Only these lists and the tag are cleared; _gDone, _gClosed and _gCard keep their values.
        /// </summary>
        void ClearGuideRefs()
        {
            _gRows.Clear();
            _gOn.Clear();
            _gTargets.Clear();
            _gHalos.Clear();
            _gTag = null;
        }

        // the step list card (top-left of the middle area) and the floating "press here" tag
        void BuildGuideCard(Transform content)
        {
            // On a fresh build the card is pinned to the top-left of _mid with an 8 px inset, 340
            // px wide, with height taken from its content.
            var card = Card(_mid, "Guide Card", Hex("141a3a", 0.96f), 12f, new RectOffset(12, 12, 10, 12), 6f);
            if (_fresh)
            {
                card.anchorMin = card.anchorMax = new Vector2(0f, 1f);
                card.pivot = new Vector2(0f, 1f);
                card.anchoredPosition = new Vector2(8f, -8f);
                card.sizeDelta = new Vector2(340f, 0f);
                Get<ContentSizeFitter>(card.gameObject).verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _gCard = card.gameObject;
            var head = HBox(card, 8f, TextAnchor.MiddleLeft, "Guide Head");
            _gTitle = Txt(head, "এখন কী করবেন", 17f, CGold, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            if (_fresh) Flex(_gTitle.gameObject, 1f);
            var close = UiRect("Close", head, true);
            var isNew = _fresh;
            var closeImg = Get<Image>(close.gameObject);
            if (isNew)
            {
                var le = Get<LayoutElement>(close.gameObject);
                le.minWidth = le.preferredWidth = le.minHeight = le.preferredHeight = 32f;
                le.flexibleWidth = 0f;
                closeImg.sprite = Round;
                closeImg.color = new Color(1f, 1f, 1f, 0.1f);
                // Two 16 × 2.6 bars turned ±45° form the cross of the close button; they ignore
                // layout so they stay centred.
                for (int k = 0; k < 2; k++)
                {
                    var bar = UiRect(k == 0 ? "Bar A" : "Bar B", close, true);
                    var barImg = Get<Image>(bar.gameObject);
                    bar.anchorMin = bar.anchorMax = new Vector2(0.5f, 0.5f);
                    bar.pivot = new Vector2(0.5f, 0.5f);
                    bar.sizeDelta = new Vector2(16f, 2.6f);
                    bar.anchoredPosition = Vector2.zero;
                    bar.localRotation = Quaternion.Euler(0f, 0f, k == 0 ? 45f : -45f);
                    barImg.color = CInk; barImg.raycastTarget = false;
                    Get<LayoutElement>(bar.gameObject).ignoreLayout = true;
                }
            }
            var btn = Get<Button>(close.gameObject);
            if (isNew)
            {
                btn.targetGraphic = closeImg;
                var cb = btn.colors;
                cb.highlightedColor = new Color(2.5f, 2.5f, 2.5f);
                cb.colorMultiplier = 3f;
                btn.colors = cb;
                btn.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // The listener is added on every build, not only on fresh ones.
            btn.onClick.AddListener(CloseGuide);

            // Exactly five step rows are made; Guide hides the ones past the step count, and steps
            // past the fifth get no row.
            for (int i = 0; i < 5; i++)
            {
                var row = UiRect("Step", card, true);
                var rowNew = _fresh;
                var bg = Get<Image>(row.gameObject);
                if (rowNew)
                {
                    bg.sprite = Round; bg.type = Image.Type.Sliced;
                    bg.pixelsPerUnitMultiplier = 3.5555556f;
                    bg.raycastTarget = false;
                    var h = Get<HorizontalLayoutGroup>(row.gameObject);
                    h.padding = new RectOffset(8, 8, 6, 6);
                    h.spacing = 10f;
                    h.childAlignment = TextAnchor.MiddleLeft;
                    h.childControlWidth = h.childControlHeight = true;
                    h.childForceExpandWidth = h.childForceExpandHeight = false;
                }
                var badge = Plain(row, "Number", CMuted, 28f, 28f, 14f);
                var num = Txt(badge.transform, ReactionContent.Bn(i + 1), 15f, Hex("0b0f22"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (_fresh)
                {
                    Stretch(num.rectTransform, 0f, 0f, 0f, 0f);
                    num.textWrappingMode = TextWrappingModes.NoWrap;
                    Get<LayoutElement>(num.gameObject).ignoreLayout = true;
                }
                var text = Txt(row, "", 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
                if (_fresh) { Flex(text.gameObject, 1f); text.lineSpacing = 6f; }
                _gRows.Add(new GuideRow { go = row.gameObject, bg = bg, badge = badge, num = num, text = text });
            }

            // Unlike the card, the tag's settings below are applied on every build, not only when
            // _fresh is set.
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            var tagImg = Get<Image>(_gTag.gameObject);
            tagImg.sprite = Round; tagImg.type = Image.Type.Sliced;
            tagImg.pixelsPerUnitMultiplier = 2.2857144f;
            tagImg.color = CGold; tagImg.raycastTarget = false;
            _gTag.pivot = new Vector2(0.5f, 0f);
            _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0f);
            var tagRow = Get<HorizontalLayoutGroup>(_gTag.gameObject);
            tagRow.padding = new RectOffset(12, 12, 2, 4);
            tagRow.childControlWidth = tagRow.childControlHeight = true;
            tagRow.childForceExpandWidth = tagRow.childForceExpandHeight = false;
            tagRow.childAlignment = TextAnchor.MiddleCenter;
            // This overrides the true set two lines up, so the row does not control child height;
            // with vertical fit unconstrained the tag stays at the 30 px set below.
            tagRow.childControlHeight = false;
            var fit = Get<ContentSizeFitter>(_gTag.gameObject);
            fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);
            _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
            _gTagText.lineSpacing = 0f;
            _gTagText.margin = Vector4.zero;
            _gTagText.alignment = TextAlignmentOptions.Midline;
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);
            _gTag.gameObject.SetActive(false);
        }

        // fills the step rows: done steps green, the current one highlighted, the rest muted
        void Guide(string[] steps, int cur)
        {
            // A null step list counts as empty, so no rows show and the title reports completion.
            _gSteps = steps ?? new string[0];
            _gCur = cur;
            // Steps are recorded in _gDone by their text, so a step with the same wording in
            // another list counts as done too.
            for (int i = 0; i < cur && i < _gSteps.Length; i++) _gDone.Add(_gSteps[i]);
            bool allDone = true;
            foreach (var s in _gSteps) allDone &= _gDone.Contains(s);
            _gMute = _gClosed || allDone || cur >= _gSteps.Length || _gDone.Contains(_gSteps[cur]);
            // The card is hidden on every call here.
            if (_gCard) _gCard.SetActive(false);
            if (cur == _gSteps.Length - 1) _gDone.Add(_gSteps[cur]);
            for (int i = 0; i < _gRows.Count; i++)
            {
                var row = _gRows[i];
                bool shown = i < _gSteps.Length;
                row.go.SetActive(shown);
                if (!shown) continue;
                SetText(row.text, _gSteps[i]);
                // With cur = 2 and four steps, rows 0 and 1 are done, row 2 is current and row 3
                // is pending.
                bool done = i < cur, now = i == cur;
                row.bg.color = now ? Hex("2e2463") : new Color(1f, 1f, 1f, done ? 0.03f : 0f);
                row.badge.color = done ? CGood : now ? CGold : Hex("343a66");
                row.num.color = done || now ? Hex("0b0f22") : CMuted;
                row.text.color = now ? Color.white : done ? Fade(CGood, 0.85f) : CMuted;
                row.text.fontStyle = now ? FontStyles.Bold : FontStyles.Normal;
            }
            if (_gTitle)
                SetText(_gTitle, cur >= _gSteps.Length
                    ? "সব ধাপ শেষ! আবার করে দেখতে পারেন"
                    : "এখন কী করবেন · ধাপ " + ReactionContent.Bn(Mathf.Min(cur + 1, _gSteps.Length)) + "/" + ReactionContent.Bn(_gSteps.Length));
        }

        void Point(params Pill[] dock)
        {
            // Forwards pill targets to PointAll with no panel targets; PointPanel below does the
            // reverse.
            PointAll(dock, null);
        }

        void PointPanel(params RectTransform[] panel)
        {
            PointAll(null, panel);
        }
    }
}
