/*
 * Helpers for a measuring lab scene: procedural meshes (a tube swept along a spline, a bent
 * tapering leaf), material and object builders, UI builders for notes, meters and sliders, a
 * guess-then-verify question flow, a pooled puff effect and path sampling. Many builders apply
 * layout and transform settings only when _fresh is set; otherwise they leave the object as found.
 * The question flow runs QRestart, then QPick when a guess is made, then QTick every frame until
 * the question's check passes, reveals the answer, waits, and advances; QShow and QGuide redraw
 * the prompt and the pointers from the same QFlow state. Puffs are a fixed pool filled by
 * BuildPuffs, lent out by PuffAt, aged by StepPuffs and hidden by ClearPuffs.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using Newtonsoft.Json.Linq;
using DG.Tweening;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        /// <summary>
        /// Samples seg+1 rings along the spline, each with sides+1 vertices, and joins neighbouring
        /// rings with quads; the radius goes linearly from r0 to r1. Example: seg=4, sides=3 gives
        /// 5 rings of 4 vertices (20) and 4*3*6=72 indices. The 32-bit index format lets dense
        /// tubes pass 65535 vertices.
        /// </summary>
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var idx = new List<int>();
            // Previous ring's normal, carried forward so the frame twists as little as possible;
            // the first ring starts from world up.
            Vector3 rn = Vector3.up;
            for (int i = 0; i <= seg; i++)
            {
                float t = (float)i / seg;
                Vector3 p = Spline(pts, t, closed);
                // Tangent by central difference at t±0.01, clamped to [0,1] so an open curve is
                // never sampled past its ends.
                Vector3 tg = Spline(pts, Mathf.Min(1f, t + 0.01f), closed) - Spline(pts, Mathf.Max(0f, t - 0.01f), closed);
                // For a closed curve the samples are not clamped, so t-0.01 and t+0.01 go to
                // Spline outside [0,1] with closed set.
                if (closed) tg = Spline(pts, t + 0.01f, true) - Spline(pts, t - 0.01f, true);
                Vector3 tang = tg.sqrMagnitude > 1e-10f ? tg.normalized : Vector3.up;
                // For a unit tangent this equals rn minus its tangent component, i.e. the previous
                // normal projected onto the plane across the curve.
                Vector3 nn = Vector3.Cross(tang, Vector3.Cross(rn, tang));
                // If the previous normal was almost parallel to the tangent the projection
                // vanishes; pick any perpendicular instead, using right when the tangent is near
                // vertical.
                if (nn.sqrMagnitude < 1e-6f) nn = Vector3.Cross(tang, Mathf.Abs(tang.y) < 0.9f ? Vector3.up : Vector3.right);
                nn.Normalize(); rn = nn;
                Vector3 bn = Vector3.Cross(tang, nn);
                float rad = Mathf.Lerp(r0, r1, t);
                for (int k = 0; k <= sides; k++)
                {
                    // k runs to sides inclusive, so the last vertex repeats the first at 2π and
                    // the ring has a seam of two coincident vertices.
                    float a = (float)k / sides * Mathf.PI * 2f;
                    Vector3 off = nn * Mathf.Cos(a) + bn * Mathf.Sin(a);
                    // The unit offset doubles as the outward normal.
                    v.Add(p + off * rad); n.Add(off);
                }
            }
            for (int i = 0; i < seg; i++)
                for (int k = 0; k < sides; k++)
                {
                    // a is vertex k on ring i, b the same vertex on ring i+1. Example: sides=3
                    // gives a ring stride of 4, so i=1, k=2 yields a=6, b=10.
                    int a = i * (sides + 1) + k, b = a + sides + 1;
                    idx.Add(a); idx.Add(b); idx.Add(a + 1); idx.Add(a + 1); idx.Add(b); idx.Add(b + 1);
                }
            Mesh m = new Mesh { name = "RadTube", indexFormat = IndexFormat.UInt32 };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(idx, 0); m.RecalculateBounds();
            return m;
        }
        /// <summary>
        /// Flat strip along +y of length len, bent toward +z. Half-width is width/2*(1-(x/len)^3),
        /// narrowing to zero at the tip; the height is bend*x²/len, and tilt is its slope, so
        /// (0,-tilt,1) is perpendicular to the curve. Example: len=1, bend=0.2, x=0.5 gives lift
        /// 0.05, tilt 0.2 and half-width 0.4375*width.
        /// </summary>
        static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var idx = new List<int>();
            for (int i = 0; i <= seg; i++)
            {
                float x = len * i / seg, w = width * 0.5f * (1f - Mathf.Pow(x / len, 3f));
                float lift = bend * x * x / len, tilt = 2f * bend * x / len;
                Vector3 nd = new Vector3(0f, -tilt, 1f).normalized;
                v.Add(new Vector3(-w, x, lift)); v.Add(new Vector3(w, x, lift));
                n.Add(nd); n.Add(nd);
            }
            for (int i = 0; i < seg; i++)
            {
                int k = i * 2;
                idx.Add(k); idx.Add(k + 2); idx.Add(k + 1); idx.Add(k + 1); idx.Add(k + 2); idx.Add(k + 3);
                // Each quad is added again with reversed winding, so both faces draw even under
                // back-face culling; both faces share the one normal.
                idx.Add(k); idx.Add(k + 1); idx.Add(k + 2); idx.Add(k + 1); idx.Add(k + 3); idx.Add(k + 2);
            }
            Mesh m = new Mesh { name = "RadLeaf" };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(idx, 0); m.RecalculateBounds();
            return m;
        }
        /// <summary>
        /// The builder runs through Persist under "mat_"+key, and Smooth is applied to the result
        /// outside it. Each property is set only if the shader has it.
        /// </summary>
        Material TwoSided(string key, Color c, float smooth, Color emission)
        {
            return Smooth(Persist("mat_" + key, () =>
            {
                Material m = LitBase(); m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", Matte(smooth));
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                // A cull value of 0 is CullMode.Off, so both faces of the leaf and other open
                // meshes render.
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
                m.doubleSidedGI = true;
                SetEmission(m, emission);
                return m;
            }), Matte(smooth));
        }
        Material TexGlass(string key, Color c, Texture tex, float smooth)
        {
            return Smooth(Persist("mat_" + key, () =>
            {
                Material m = LitBase(); m.name = key;
                MakeTransparent(m);
                SetColor(m, c);
                if (tex)
                {
                    // The texture goes to both _BaseMap and _MainTex so shaders that use either
                    // name pick it up.
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", GlassSmooth(smooth));
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                return m;
            }), GlassSmooth(smooth));
        }
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale) => Solid(parent, objName, mesh, mat, pos, scale, Quaternion.identity);
        /// <summary>
        /// The transform is written only for a freshly built object, or for one made with keep
        /// false while _bake is unset; otherwise the existing placement is left in place.
        /// </summary>
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat,
            Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            MeshRenderer r = MeshObj(parent, objName, mesh, mat, scale, keep);
            if (_fresh || (!keep && !_bake)) { r.transform.localPosition = pos; r.transform.localRotation = rot; r.transform.localScale = scale; }
            return r;
        }
        /// <summary>
        /// Centres t between a and b, turns its up axis toward b-a and stretches y to the distance,
        /// so a mesh one unit tall along y runs from a to b. Example: a=(0,0,0), b=(0,2,0) gives
        /// position (0,1,0), no rotation, scale (thick,2,thick). A zero-length rod keeps up as its
        /// direction.
        /// </summary>
        void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            Vector3 d = b - a;
            t.localPosition = (a + b) * 0.5f;
            t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
            t.localScale = new Vector3(thick, d.magnitude, thick);
        }
        /// <summary>
        /// Tone 1 colours the parent pill and its Stroke child as good, tone 2 as bad, any other
        /// value as neutral.
        /// </summary>
        void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t) return;
            var pill = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
            if (pill) pill.color = tone == 1 ? Hex("17301f") : tone == 2 ? Hex("3a1c1c") : CAccentSoft;
            var stroke = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (stroke) stroke.GetComponent<Image>().color = tone == 2 ? Fade(CBad, 0.7f) : tone == 1 ? Fade(CGood, 0.7f) : CRim;
        }
        /// <summary>
        /// Empty text hides the parent pill. A non-zero tone also copies the text to the 3D result
        /// line and ShowResult; tone 0 passes an empty string, which hides the 3D line.
        /// </summary>
        void Note(TextMeshProUGUI t, string s, int tone = 0)
        {
            if (!t) return;
            bool has = !string.IsNullOrEmpty(s);
            t.transform.parent.gameObject.SetActive(has);
            SetText(t, s);
            ToneNote(t, tone);
            ResultTo3D(has && tone != 0 ? s : "", tone);
            if (has && tone != 0) ShowResult(s, tone);
        }
        TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            TextMeshPro t = Label(parent, "", CGood, 2.3f, "Result Label");
            t.transform.localPosition = new Vector3(0f, y, 0f);
            t.textWrappingMode = TextWrappingModes.Normal;
            t.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            t.alignment = TextAlignmentOptions.Center;
            // Starts hidden until a result is shown.
            t.gameObject.SetActive(false);
            return t;
        }
        void ResultTo3D(string s, int tone)
        {
            if (_result3D) _result3D.gameObject.SetActive(false);
            if (!_resultLine) return;
            string one = s;
            // Keeps only the first sentence, cut after the first '।' or '!'. Example: "ঠিক! আরও"
            // becomes "ঠিক!". A terminator at index 0 or at the very end leaves the text whole.
            int end = one.IndexOfAny(new char[] { '।', '!' });
            if (end > 0 && end < one.Length - 1) one = one.Substring(0, end + 1);
            _resultLine.gameObject.SetActive(!string.IsNullOrEmpty(one));
            if (string.IsNullOrEmpty(one)) return;
            SetText(_resultLine, one);
            // Tone 1 shows green; any other tone shows red.
            _resultLine.color = tone == 1 ? Hex("8ce99a") : Hex("ff8a80");
        }
        /// <summary>
        /// Label (fixed 122 wide), a flexible bar and a value text (54 wide) in one row. The fill
        /// stretches over the whole bar here; SetMeter then narrows it through anchorMax.x.
        /// </summary>
        Meter MakeMeter(Transform parent, string label, Color fill)
        {
            RectTransform row = HBox(parent, ActionGap, TextAnchor.MiddleLeft, "Meter");
            TextMeshProUGUI t0 = Txt(row, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
            if (_fresh) { var lle = Get<LayoutElement>(t0.gameObject); lle.minWidth = lle.preferredWidth = 122f; t0.textWrappingMode = TextWrappingModes.Normal; }
            Image bg = Plain(row, "Bar", new Color(1, 1, 1, 0.12f), 0f, ActionPad, 7f);
            if (_fresh) Flex(bg.gameObject, 1f);
            RectTransform fill_ = UiRect("Fill", bg.transform, true);
            bool setup = _fresh; var img = Get<Image>(fill_.gameObject);
            if (setup)
            {
                fill_.anchorMin = Vector2.zero; fill_.anchorMax = new Vector2(1f, 1f);
                fill_.offsetMin = fill_.offsetMax = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 4.571429f;
                img.color = fill; img.raycastTarget = false;
            }
            TextMeshProUGUI val = Txt(row, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
            if (_fresh) { var v = Get<LayoutElement>(val.gameObject); v.minWidth = v.preferredWidth = 54f; val.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Meter { fill = fill_, fillImg = img, value = val };
        }
        static void SetMeter(Meter m, float f, string text)
        {
            // Writes anchors, active state and text only when they differ from the current ones,
            // so calling it every frame changes nothing while the reading is steady.
            if (m == null || !m.fill) return;
            f = Mathf.Clamp01(f);
            var anchor = new Vector2(f, 1f);
            if (m.fill.anchorMax != anchor) m.fill.anchorMax = anchor;
            // Below 0.5% the fill is hidden rather than drawn as a sliver of the rounded sprite.
            // Example: f=0.003 hides it.
            bool show = f > 0.005f;
            if (m.fill.gameObject.activeSelf != show) m.fill.gameObject.SetActive(show);
            if (m.value && !SameText(m.value, text)) m.value.text = Shaped(m.value, text);
        }
        /// <summary>
        /// Clamps and rounds to a whole percent in Bengali digits. Example: 0.456 gives Bn(46)+"%",
        /// and 1.2 gives 100%.
        /// </summary>
        static string BnPct(float f) { return MeasureContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%"; }
        /// <summary>
        /// Returns the value text for the caller to update; the slider comes back through s and
        /// sits below the label row.
        /// </summary>
        TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max, Color fill,
            UnityEngine.Events.UnityAction<float> change)
        {
            RectTransform head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
            TextMeshProUGUI l = Txt(head, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
            if (_fresh) Flex(l.gameObject, 1f);
            TextMeshProUGUI v = Txt(head, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
            if (_fresh) v.textWrappingMode = TextWrappingModes.NoWrap;
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return v;
        }
        RectTransform Block(Transform parent, string objName, string title)
        {
            RectTransform b = InfoBlock(parent, objName);
            if (!string.IsNullOrEmpty(title)) SectionHeader(b, title, "");
            return b;
        }
        void ButtonState(Pill p, bool hot = false, bool dim = false)
        {
            SetPillOn(p, hot);
            SetPillDisabled(p, dim);
        }
        QFlow NewFlow(Ask ask, TextMeshProUGUI msg, string fin, Action changed, params Qs[] list)
        {
            // The flow starts at question 0 with default fields; call QRestart to reset pick to -1
            // before use.
            return new QFlow { ask = ask, msg = msg, fin = fin, changed = changed, list = list };
        }
        void QRestart(QFlow f)
        {
            if (f == null) return;
            // pick -1 means no guess yet; rev marks the answer revealed; tA and tWait are the
            // timers QTick uses.
            f.i = 0; f.pick = -1; f.rev = false; f.tA = f.tWait = 0f;
            QShow(f);
        }
        void QShow(QFlow f)
        {
            if (f == null || f.ask == null) return;
            // Once the flow is over, shows the finishing message with no options.
            if (f.Over) { ShowAsk(f.ask, "সব অনুমান যাচাই শেষ!", f.fin, null, -1, -1); return; }
            Qs q = f.Cur;
            string head = "আগে অনুমান করুন · " + MeasureContent.Bn(f.i + 1) + "/" + MeasureContent.Bn(f.list.Length);
            // After the reveal, the correct option q.c and the guess are both passed so the prompt
            // can mark them.
            if (f.rev) { ShowAsk(f.ask, head, q.q, q.o, q.c, f.pick); return; }
            ShowAsk(f.ask, head, q.q, q.o, -1, -1);
            if (f.pick < 0) return;
            // Before the reveal a made guess stays highlighted and every option is locked, so a
            // second guess cannot be clicked.
            for (int i = 0; i < f.ask.opts.Count; i++)
            {
                SetPillOn(f.ask.opts[i], i == f.pick);
                if (f.ask.opts[i].button) f.ask.opts[i].button.interactable = false;
            }
        }
        void QPick(QFlow f, int k)
        {
            // Ignores picks after the end or once a guess exists; only the first guess per
            // question counts.
            if (f == null || f.Over || f.pick >= 0) return;
            f.pick = k; f.tA = 0f;
            QShow(f);
            // Tone 0 keeps the note neutral and clears the 3D result line.
            Note(f.msg, "অনুমান জমা হলো। এবার যাচাই করুন: " + f.Cur.how, 0);
            if (f.changed != null) f.changed();
        }
        void QTick(QFlow f, float dt)
        {
            if (f == null || f.Over) return;
            // Phase two: after a reveal, count down tWait, then move to the next question and
            // clear the guess.
            if (f.tWait > 0f)
            {
                f.tWait -= dt;
                if (f.tWait > 0f) return;
                f.i++; f.pick = -1; f.rev = false;
                QShow(f);
                if (f.changed != null) f.changed();
                return;
            }
            // Phase one runs only between a guess and the reveal. A null check reveals on the
            // first tick after the guess; otherwise q.chk is polled every tick until it returns
            // true.
            if (f.pick < 0 || f.rev) return;
            f.tA += dt;
            Qs q = f.Cur;
            if (q.chk != null && !q.chk()) return;
            f.rev = true;
            bool ok = f.pick == q.c;
            QShow(f);
            Note(f.msg, (ok ? "<b>ঠিক অনুমান!</b> " : "<b>অনুমান মেলেনি।</b> ") + q.ex, ok ? 1 : 2);
            if (ok) Celebrate(new Vector3(0f, 1.2f, 0f));
            if (q.after != null) q.after();
            // The pause before the next question is at least half a second. Example: q.wait=0
            // gives 0.5 s.
            f.tWait = Mathf.Max(0.5f, q.wait);
            if (f.changed != null) f.changed();
        }
        /// <summary>
        /// Step 0 points at the answer buttons until a guess is made, step 1 at the dock and panel
        /// targets supplied by the question, and step 2 clears the pointers after the reveal.
        /// </summary>
        void QGuide(QFlow f)
        {
            if (f == null) return;
            if (f.Over) { Guide(new[] { "সব অনুমান যাচাই শেষ" }, 1); PointAll(null, null); return; }
            Qs q = f.Cur;
            string[] st = new[] { "ওপরের প্রশ্নের উত্তর দিন", q.how, "ফলাফল পড়ুন" };
            if (f.pick < 0)
            {
                Guide(st, 0);
                PointPanel(AskTargets(f.ask, q.o.Length));
            }
            else if (!f.rev)
            {
                Guide(st, 1);
                PointAll(q.dock != null ? q.dock() : null, q.panel != null ? q.panel() : null);
            }
            else
            {
                Guide(st, 2);
                PointAll(null, null);
            }
        }
        /// <summary>
        /// Collects the first n options whose buttons exist and are active; a null ask gives an
        /// empty array.
        /// </summary>
        static RectTransform[] AskTargets(Ask a, int n)
        {
            var l = new List<RectTransform>();
            if (a != null) for (int i = 0; i < n && i < a.opts.Count; i++)
                    if (a.opts[i].button && a.opts[i].button.gameObject.activeSelf)
                        l.Add((RectTransform)a.opts[i].button.transform);
            return l.ToArray();
        }
        /// <summary>
        /// Builds n hidden balls that share one unlit material and the atom mesh, to be reused by
        /// PuffAt.
        /// </summary>
        void BuildPuffs(Transform parent, int n)
        {
            Transform pfr = Node("Puffs", parent, false).transform;
            Material mat = Unlit("puff", Color.white, false, null, true);
            for (int i = 0; i < n; i++)
            {
                MeshRenderer r = Ball(pfr, "Puff", 0.5f, () => mat, false);
                MeshFilter f = r.GetComponent<MeshFilter>();
                if (f) f.sharedMesh = AtomMesh;
                r.gameObject.SetActive(false);
                _puffs.Add(new Puff { r = r });
            }
        }
        void PuffAt(Vector3 p, Vector3 v, Color c, float size, float life,
            float drag = 0.99f, float grow = 1.6f)
        {
            if (_puffs.Count == 0) return;
            Puff f = null;
            // Searches from _puffNext for a free puff. If every puff is busy, the one at _puffNext
            // is restarted. The cursor advances by one each call either way. Example: pool of 4,
            // _puffNext=2, slots 2 and 3 busy and 0 free: slot 0 is used and the cursor becomes 3.
            for (int i = 0; i < _puffs.Count && f == null; i++)
            {
                var q = _puffs[(_puffNext + i) % _puffs.Count];
                if (!q.on) f = q;
            }
            if (f == null) f = _puffs[_puffNext % _puffs.Count];
            _puffNext = (_puffNext + 1) % _puffs.Count;
            if (!f.r) return;
            f.on = true; f.v = v; f.c = c; f.size = size; f.life = f.max = life; f.drag = drag; f.grow = grow;
            f.r.transform.localPosition = p; f.r.transform.localScale = Vector3.one * size;
            f.r.gameObject.SetActive(true); TintColor(f.r, c);
        }
        void StepPuffs(float dt)
        {
            if (dt <= 0f) return;
            foreach (Puff f in _puffs)
            {
                if (!f.on || !f.r) continue;
                f.life -= dt;
                if (f.life <= 0f) { f.on = false; f.r.gameObject.SetActive(false); continue; }
                f.r.transform.localPosition += f.v * dt;
                // The drag is given per 1/60 s, so raising it to dt*60 keeps the slowdown
                // independent of frame rate. Example: drag 0.99 at dt=1/30 multiplies v by 0.9801.
                f.v *= Mathf.Pow(f.drag, dt * 60f);
                float t = f.life / f.max;
                // t falls from 1 to 0 over the life. The scale grows from size to size*(1+grow),
                // e.g. 2.6 times with the default grow. Opacity min(1, t*1.6) stays full until
                // t=0.625, then fades to zero.
                f.r.transform.localScale = Vector3.one * (f.size * (1f + f.grow * (1f - t)));
                TintColor(f.r, Fade(f.c, Mathf.Min(1f, t * 1.6f)));
            }
        }
        void ClearPuffs()
        {
            foreach (Puff f in _puffs)
            {
                f.on = false; if (f.r) f.r.gameObject.SetActive(false);
            }
        }
        MeshRenderer Box(Transform parent, string objName, Material mat, Vector3 pos, Vector3 scale)
        {
            // keep false lets Solid reposition the box on each call while not baking.
            return Solid(parent, objName, BoxMesh, mat, pos, scale, Quaternion.identity, false);
        }
        MeshRenderer Cyl(Transform parent, string objName, Material mat, Vector3 pos, Vector3 scale) => Cyl(parent, objName, mat, pos, scale, Quaternion.identity);
        MeshRenderer Cyl(Transform parent, string objName, Material mat, Vector3 pos, Vector3 scale, Quaternion rot)
        {
            return Solid(parent, objName, CylMesh, mat, pos, scale, rot, false);
        }
        void Rods(Transform parent, string objName, Material mat, float thick, params Vector3[] pts)
        {
            // One cylinder per consecutive pair of points, with a ball at each inner point to fill
            // the gap at the bend. Fewer than two points draws nothing.
            for (int i = 0; i < pts.Length - 1; i++)
            {
                MeshRenderer r = MeshObj(parent, objName, CylMesh, mat, Vector3.one, false);
                Rod(r.transform, pts[i], pts[i + 1], thick);
                if (i != 0) { MeshRenderer jr = Ball(parent, objName + " Joint", thick * 0.5f, () => mat, false); jr.transform.localPosition = pts[i]; }
            }
        }
        TextMeshPro Tag3D(Transform parent, string text, Color c, float size, Vector3 pos)
        {
            TextMeshPro t = Label(parent, text, c, size * 1.3f, "Tag");
            // Position is set only on a fresh label; the size is always 1.3 times the request.
            if (_fresh) t.transform.localPosition = pos;
            return t;
        }
        MeshRenderer Glowing(Transform parent, string objName, float r, Color c, float emission)
        {
            // The material key comes from the colour, so balls of equal colour share one material.
            MeshRenderer g = Ball(parent, objName, r, () => Lit("glowball_" + Key(c), c, 0.6f, 0f, c * emission), false);
            MeshFilter f = g.GetComponent<MeshFilter>();
            if (f) f.sharedMesh = AtomMesh;
            return g;
        }
        /// <summary>
        /// Quadratic ease-in-out. Example: 0.25 gives 0.125 and 0.75 gives 0.875.
        /// </summary>
        static float Ease01(float t) { return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f; }
        /// <summary>
        /// Returns the point at arc length s along the polyline and reports its total length. s
        /// wraps with a double modulo, so negative values count back from the end. Example:
        /// (0,0,0),(3,0,0),(3,4,0) has total 7; s=-1 becomes 6, passes the first segment with 3
        /// left and lands at (3,3,0). A zero total returns the first point.
        /// </summary>
        static Vector3 Along(IList<Vector3> pts, float s, out float total)
        {
            total = 0f;
            for (int i = 0; i < pts.Count - 1; i++) total += Vector3.Distance(pts[i], pts[i + 1]);
            if (total <= 0f) return pts[0];
            s = ((s % total) + total) % total;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                float seg = Vector3.Distance(pts[i], pts[i + 1]);
                if (s <= seg) return Vector3.Lerp(pts[i], pts[i + 1], s / seg);
                s -= seg;
            }
            return pts[pts.Count - 1];
        }
        /// <summary>
        /// Sets the closed and mute flags, hides the card and drops all pointers.
        /// </summary>
        void CloseGuide()
        {
            _gClosed = true;
            if (_gCard) _gCard.SetActive(false);
            _gMute = true;
            PointAll(null, null);
        }
        /// <summary>
        /// Drops every cached guide row, target and halo reference so none outlives the objects it
        /// points at.
        /// </summary>
        void ClearGuideRefs()
        {
            _gRows.Clear(); _gOn.Clear(); _gTargets.Clear(); _gTagTargets.Clear(); _gHalos.Clear();
            _gTag = null;
        }

        // A labelled bar: fill is scaled by SetMeter, value shows its reading.
        class Meter { public RectTransform fill; public Image fillImg; public TextMeshProUGUI value; }
    }
}
