using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab : MonoBehaviour
    {
        #region Presentation

        // Directions follow a Fibonacci spiral. The radius grows with the cube root of the index, so each
        // slot gets an equal share of volume and the cloud reads as a filled sphere, not a hollow shell.
        private static List<Vector3> Slots(int a, float r0)
        {
            var v = new List<Vector3>();
            // Scale grows with the cube root of the count, so the cloud's volume grows linearly
            // with the number of particles; eight particles give a radius of r0 * 1.15 * 2. The
            // Max keeps a count of zero from producing a zero scale, although the loop then adds
            // nothing and the list comes back empty.
            float scale = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (int i = 0; i < a; i++)
            {
                // The cosine of theta steps evenly from about 1 to about -1. The half-index offset
                // keeps the first and last points off the exact poles.
                float theta = Mathf.Acos(1f - 2f * (i + 0.5f) / a); // polar angle, pole to pole, no clumping
                float azim = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i; // golden-angle azimuth spiral
                // r^3 proportional to i gives each slot an equal volume; a single particle sits at the centre.
                float radius = a == 1 ? 0f : scale * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                v.Add(radius * new Vector3(Mathf.Sin(theta) * Mathf.Cos(azim), Mathf.Cos(theta),
                                            Mathf.Sin(theta) * Mathf.Sin(azim)));
            }
            return v;
        }

        // Protons and neutrons are spread evenly over the slot list; each ball gets its name and
        // material once.
        private List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var list = new List<Nucleon>();
            var home = Slots(count, r);
            for (int i = 0; i < count; i++)
            {
                // A slot is a proton when floor(i * protons / count) steps up at i+1. This spreads
                // exactly `protons` protons evenly through the count; for example, 2 protons among
                // 4 balls land at indices 1 and 3.
                bool isP = Mathf.FloorToInt((i + 1f) * protons / count) > Mathf.FloorToInt(i * (float)protons / count);
                var rend = Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"), r,
                                () => isP ? _pMat : _nMat);
                rend.transform.localPosition = home[i];
                // The phase offset of 1.7 per index keeps neighbouring balls from jiggling in
                // step.
                list.Add(new Nucleon { r = rend, home = home[i], p = isP, ph = i * 1.7f });
            }
            return list;
        }

        // For a replay, every ball returns to its home slot with its original charge, scale and colour.
        private void ResetNucleus(List<Nucleon> list, float r)
        {
            foreach (var n in list)
            {
                if (!n.r) continue;
                // Charge is read back from the object's name, because `p` may have been flipped
                // during play. This relies on the naming done in MakeNucleus.
                n.p = n.r.name.StartsWith("Proton");
                n.gone = false;
                n.flash = 0f;
                n.r.gameObject.SetActive(true);
                n.r.sharedMaterial = n.p ? _pMat : _nMat;
                n.r.transform.localPosition = n.home;
                // The scale is restored to the diameter, twice the radius, which undoes any
                // shrinking done during a run.
                n.r.transform.localScale = Vector3.one * (r * 2f);
                Tint(n.r, n.p ? CProton : CNeutron,
                    n.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f);
            }
        }

        // Shakes each nucleon around its home slot and fades out any flash highlight.
        private void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (var n in list)
            {
                if (!n.r || n.gone) continue;
                n.r.transform.localPosition = n.home + new Vector3(
                    Mathf.Sin(t * 9f + n.ph), Mathf.Cos(t * 11f + n.ph), Mathf.Sin(t * 7f + n.ph * 2f)) * amp;
                if (n.flash <= 0f) continue;
                // At 1.4 per second, a full flash of 1 fades out in about 0.7 s.
                n.flash = Mathf.Max(0f, n.flash - dt * 1.4f);
                var off = n.p ? CProton : CNeutron;
                Tint(n.r, off, Color.Lerp(n.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f,
                    Hex("ff2b55", 1f) * 2.2f, n.flash));
            }
        }

        /// <summary>
        /// A Catmull-Rom spline through <paramref name="p"/> at parameter u in [0,1]. Every
        /// interior point lies ON the curve, so a path actually passes through each point.
        /// Closed splines wrap modularly; open splines clamp their end points.
        /// </summary>
        private static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // Closed splines use a double modulo, so negative indices wrap too: -1 maps to n-1.
            Vector3 P(int k) => closed ? p[((k % n) + n) % n] : p[Mathf.Clamp(k, 0, n - 1)];
            // The local function is only declared above, so an empty list reaches this guard
            // before any index is read.
            if (n == 0) return Vector3.zero;
            if (n == 1) return p[0];
            int segs = closed ? n : n - 1;
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float f = u * segs;
            // The Min keeps u = 1 inside the last segment, giving t = 1 there instead of stepping
            // into a segment that does not exist.
            int k1 = Mathf.Min(Mathf.FloorToInt(f), segs - 1);
            float t = f - k1, t2 = t * t, t3 = t2 * t;
            Vector3 p0 = P(k1 - 1), p1 = P(k1), p2 = P(k1 + 1), p3 = P(k1 + 2);
            return 0.5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 +
                           (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }

        /// <summary>
        /// An open-ended tube following a spline, its radius eased from r0 to r1 along it. Each ring is
        /// oriented by a parallel-transport frame, so the tube does not twist along the curve.
        /// </summary>
        private static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<int>();
            const float eps = 0.01f; // finite difference for the tangent, in u
            Vector3 prev = Vector3.up;
            for (int i = 0; i <= seg; i++)
            {
                float u = i / (float)seg;
                Vector3 c = Spline(pts, u, closed);
                // The open tangent clamps to [0,1], which makes the difference one-sided at the
                // ends rather than zero.
                Vector3 tan = Spline(pts, Mathf.Min(1f, u + eps), closed) -
                              Spline(pts, Mathf.Max(0f, u - eps), closed);
                // A closed path replaces the clamped tangent with a wrapped central difference, so
                // the seam at u = 0/1 stays smooth.
                if (closed) tan = Spline(pts, u + eps, true) - Spline(pts, u - eps, true);
                Vector3 T = tan.sqrMagnitude > 1e-10f ? tan.normalized : Vector3.up;
                // Parallel transport: rotate the previous normal as little as the tangent allows.
                Vector3 N = Vector3.Cross(T, Vector3.Cross(prev, T));
                // When the previous normal is parallel to the tangent, the cross product
                // collapses, so any axis not close to T is used to rebuild the frame.
                if (N.sqrMagnitude < 1e-6f) N = Vector3.Cross(T, Mathf.Abs(T.y) < 0.9f ? Vector3.up : Vector3.right);
                N.Normalize();
                prev = N;
                Vector3 B = Vector3.Cross(T, N);
                float r = Mathf.Lerp(r0, r1, u);
                // Each ring has sides+1 vertices. The first and last sit at the same place, so the
                // seam can carry its own vertices.
                for (int s = 0; s <= sides; s++)
                {
                    float a = s / (float)sides * Mathf.PI * 2f;
                    Vector3 dir = N * Mathf.Cos(a) + B * Mathf.Sin(a);
                    v.Add(c + dir * r);
                    n.Add(dir);
                }
            }
            for (int i = 0; i < seg; i++)
                for (int s = 0; s < sides; s++)
                {
                    // q is a vertex in ring i and w is the same vertex in ring i+1. The ring
                    // stride is sides+1 because of the duplicated seam vertex.
                    int q = i * (sides + 1) + s, w = q + sides + 1;
                    t.Add(q); t.Add(w); t.Add(q + 1);
                    t.Add(q + 1); t.Add(w); t.Add(w + 1);
                }
            // 32-bit indices let a dense tube exceed 65535 vertices without corrupting the
            // triangles.
            var m = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(t, 0); m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// A leaf strip `len` long along +Y, `width` across, tapering towards the tip and bent towards +Z
        /// with quadratic curvature along its length. Both faces are triangulated.
        /// </summary>
        private static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t = new List<int>();
            for (int i = 0; i <= seg; i++)
            {
                float u = len * i / seg;
                // The half-width falls as 1 - (u/len)^3, so the leaf stays broad for most of its
                // length and narrows to zero at the tip.
                float half = width * 0.5f * (1f - Mathf.Pow(u / len, 3f));
                float bx = bend * u * u / len;       // bends more towards the tip
                // The normal is perpendicular to the slope of the bend.
                float slope = 2f * bend * u / len;
                // The slope is the derivative of bend * u^2 / len, which keeps the shading in line
                // with the curve.
                var nm = new Vector3(0f, -slope, 1f).normalized;
                v.Add(new Vector3(-half, u, bx)); v.Add(new Vector3(half, u, bx));
                n.Add(nm); n.Add(nm);
            }
            for (int i = 0; i < seg; i++)
            {
                int q = i * 2; // front face
                t.Add(q); t.Add(q + 2); t.Add(q + 1);
                t.Add(q + 1); t.Add(q + 2); t.Add(q + 3);
                // The back face repeats the same quad with the opposite winding. Both faces share
                // the front normal.
                t.Add(q); t.Add(q + 1); t.Add(q + 2); // and back
                t.Add(q + 1); t.Add(q + 3); t.Add(q + 2);
            }
            var m = new Mesh { name = "RadLeaf" };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(t, 0); m.RecalculateBounds();
            return m;
        }

        // A lit material with culling off, so both faces render.
        private Material TwoSided(string key, Color c, float smooth, Color emission) => Persist("mat_" + key, () =>
        {
            var m = LitBase(); m.name = key;
            SetColor(m, c);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f); // both faces, not the back-cull default
            m.doubleSidedGI = true; SetEmission(m, emission);
            return m;
        });

        // A transparent lit material with an optional texture.
        private Material TexGlass(string key, Color c, Texture tex, float smooth) => Persist("mat_" + key, () =>
        {
            var m = LitBase(); m.name = key; MakeTransparent(m, false); SetColor(m, c);
            if (tex)
            {
                if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
            }
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            return m;
        });

        // A solid that keeps its last transform on a rebuild unless it is fresh or not kept.
        private MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat,
            Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            // MeshObj creates or reuses the object. Only a fresh build or an unkept object has its
            // transform overwritten, so kept objects hold whatever layout they already have.
            var r = MeshObj(parent, objName, mesh, mat, scale, keep);
            if (_fresh || !keep)
            {
                r.transform.localPosition = pos; r.transform.localRotation = rot; r.transform.localScale = scale;
            }
            return r;
        }

        // Places a unit rod so it spans from a to b with the given thickness.
        private void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            var d = b - a;
            t.localPosition = (a + b) * 0.5f;
            t.localRotation = Quaternion.FromToRotation(Vector3.up,
                d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
            // Y carries the length, which assumes a unit-tall cylinder mesh centred on its
            // midpoint.
            t.localScale = new Vector3(thick, d.magnitude, thick);
        }

        // A soft tinted card with a rim that turns green for a correct answer and red for a miss.
        private void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t) return;
            var plate = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
            // Tone 2 means a miss, tone 1 means correct, and any other value is neutral.
            if (plate) plate.color = tone == 2 ? Hex("3a1c1c", 1f) : tone == 1 ? Hex("17301f", 1f) : CAccentSoft;
            var stroke = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (stroke) { var s = stroke.GetComponent<Image>(); s.color = tone == 2 ? Fade(CBad, 0.7f) : tone == 1 ? Fade(CGood, 0.7f) : CRim; }
        }

        private void Note(TextMeshProUGUI t, string s, int tone = 0)
        {
            if (!t) return;
            bool show = !string.IsNullOrEmpty(s);
            // This assumes the text has a parent card, which is hidden entirely when the message
            // is empty.
            t.transform.parent.gameObject.SetActive(show);
            SetText(t, s); ToneNote(t, tone);
            // The result line mirrors the message only for a right or wrong answer.
            ResultTo3D(show && tone != 0 ? s : "", tone);
            if (show && tone != 0) ShowResult(s, tone);
        }

        // A centred, hidden 3D result label at height y.
        private TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            var t = Label(parent, "", CGood, 2.3f, "Result Label", false);
            t.transform.localPosition = new Vector3(0f, y, 0f);
            t.textWrappingMode = TextWrappingModes.Normal;
            t.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            t.alignment = TextAlignmentOptions.Center;
            t.gameObject.SetActive(false);
            return t;
        }

        // Hides the 3D label and shows the first sentence of a result on the result line, green for a
        // right answer and red otherwise; an empty result hides the line.
        private void ResultTo3D(string s, int tone)
        {
            if (_result3D) _result3D.gameObject.SetActive(false);
            if (!_resultLine) return;
            // Cut the text after its first sentence mark.
            string line = s;
            int end = line.IndexOfAny(new[] { '।', '!' });
            // The cut only happens when the mark is neither the first character nor the last, so a
            // single sentence stays whole.
            if (end > 0 && end < line.Length - 1) line = line.Substring(0, end + 1);
            _resultLine.gameObject.SetActive(!string.IsNullOrEmpty(line));
            if (string.IsNullOrEmpty(line)) return;
            SetText(_resultLine, line);
            // Any tone other than 1 shows in the miss colour.
            _resultLine.color = tone == 1 ? Hex("8ce99a", 1f) : Hex("ff8a80", 1f);
        }

        private Meter MakeMeter(Transform parent, string label, Color fill)
        {
            var row = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");
            var l = Txt(row, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) { var le = Get<LayoutElement>(l.gameObject); le.minWidth = le.preferredWidth = 122f; l.textWrappingMode = TextWrappingModes.Normal; }
            var track = Plain(row, "Bar", new Color(1f, 1f, 1f, 0.12f), 0f, 14f, 7f);
            if (_fresh) Flex(track.gameObject, 1f);
            // A thin track with a rounded fill; the multiplier widens the sliced corners into capsule ends.
            var fr = UiRect("Fill", track.transform, true);
            var fi = Get<Image>(fr.gameObject);
            if (_fresh)
            {
                fr.anchorMin = Vector2.zero; fr.anchorMax = Vector2.one;
                fr.offsetMin = fr.offsetMax = Vector2.zero;
                fi.sprite = Round;
                // 16/3.5 scales the sprite's corner radius to fit the 7-unit-high track, so the
                // ends are fully round.
                fi.type = Image.Type.Sliced; fi.pixelsPerUnitMultiplier = 16f / 3.5f;
                fi.color = fill; fi.raycastTarget = false;
            }
            var v = Txt(row, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) { var le = Get<LayoutElement>(v.gameObject); le.minWidth = le.preferredWidth = 54f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Meter { fill = fr, fillImg = fi, value = v };
        }

        private static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || !m.fill) return;
            f = Mathf.Clamp01(f);
            m.fill.anchorMax = new Vector2(f, 1f);
            // A fill under half a percent is hidden, because the sliced sprite would still draw
            // its corner caps at near-zero width.
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value) m.value.text = P(text);
        }

        /// <summary>
        /// The fraction is clamped before rounding, so the label always shows between 0% and 100%.
        /// </summary>
        private static string BnPct(float f) => UseContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";

        private TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s,
            float min, float max, Color fill, UnityEngine.Events.UnityAction<float> change)
        {
            var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
            var txt = Txt(head, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(txt.gameObject, 1f);
            var v = Txt(head, "", 18, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) v.textWrappingMode = TextWrappingModes.NoWrap;
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return v;
        }

        // An info block with an optional section header.
        private RectTransform Block(Transform parent, string objName, string title)
        {
            var b = InfoBlock(parent, objName);
            if (!string.IsNullOrEmpty(title)) SectionHeader(b, title);
            return b;
        }

        // The SAME on/off and disabled treatment SetPillOn/SetPillDisabled apply to an answer button, so
        // a toggle and an answer never diverge in look.
        private void ButtonState(Pill p, bool on, bool disabled)
        {
            SetPillOn(p, on);
            SetPillDisabled(p, disabled);
        }

        // One "first estimate, then check" flow over the given questions.
        private QFlow NewFlow(Ask ask, TextMeshProUGUI msg, string fin, Action changed, params Qs[] list) =>
            new QFlow { ask = ask, msg = msg, fin = fin, changed = changed, list = list };

        private void QRestart(QFlow f) { if (f == null) return; f.i = 0; f.pick = -1; f.rev = false; f.tA = f.tWait = 0f; QShow(f); }

        private void QShow(QFlow f)
        {
            if (f == null || f.ask == null) return;
            // When the flow is finished, the closing text is shown with no options and no right or
            // picked index.
            if (f.Over) { ShowAsk(f.ask, "সব অনুমান যাচাই শেষ!", f.fin, null, -1, -1); return; }
            var c = f.Cur;
            string head = "আগে অনুমান করুন · " + UseContent.Bn(f.i + 1) + "/" + UseContent.Bn(f.list.Length);
            // Once revealed, both the correct index and the pick are passed so the options can be
            // marked.
            if (f.rev) { ShowAsk(f.ask, head, c.q, c.o, c.c, f.pick); return; }
            ShowAsk(f.ask, head, c.q, c.o, -1, -1);
            // After a pick, the chosen option stays lit and every button is locked, which prevents
            // a second answer.
            if (f.pick >= 0)
            {
                for (int k = 0; k < f.ask.opts.Count; k++)
                {
                    SetPillOn(f.ask.opts[k], k == f.pick);

                    if (f.ask.opts[k].button)
                        f.ask.opts[k].button.interactable = false;
                }
            }
        }

        private void QPick(QFlow f, int k)
        {
            // Only the first pick counts, because later taps are ignored until the flow advances.
            if (f == null || f.Over || f.pick >= 0) return;
            f.pick = k; f.tA = 0f; QShow(f);
            // Record the participant's estimate without exposing a derived "correct" key.
            Note(f.msg, "অনুমান জমা হলো। এবার যাচাই করুন: " + f.Cur.how, 0);
            f.changed?.Invoke();
        }

        private void QTick(QFlow f, float dt)
        {
            if (f == null || f.Over) return;
            // During the wait after a reveal, nothing else runs. When the wait expires, the flow
            // moves to the next question and clears the pick.
            if (f.tWait > 0f) { f.tWait -= dt; if (f.tWait <= 0f) { f.i++; f.pick = -1; f.rev = false; QShow(f); f.changed?.Invoke(); } return; }
            if (f.pick < 0 || f.rev) return;
            f.tA += dt;
            var cur = f.Cur;
            // A staged reveal: the narration waits for `chk` to pass first.
            if (cur.chk != null && !cur.chk.Invoke()) return;
            f.rev = true;
            bool ok = (f.pick == cur.c);
            QShow(f);
            Note(f.msg, (ok ? "<b>ঠিক অনুমান!</b> " : "<b>অনুমান মেলেনি।</b> ") + cur.ex, ok ? 1 : 2);
            if (ok) Celebrate(new Vector3(0f, 1.2f, 0f));
            cur.after?.Invoke();
            // Non-negative, so QTick knows how long to keep showing the result.
            f.tWait = Mathf.Max(0.5f, cur.wait);
            f.changed?.Invoke();
        }

        private void QGuide(QFlow f)
        {
            if (f == null) return;
            if (f.Over) { Guide(new[] { "সব অনুমান যাচাই শেষ" }, 1); PointAll(null, null); return; }
            var c = f.Cur;
            var steps = new[] { "ওপরের প্রশ্নের উত্তর দিন", c.how, "ফলাফল পড়ুন" };
            // The step shown follows the flow state: waiting for a pick, picked but unchecked, or
            // revealed.
            if (f.pick < 0) { Guide(steps, 0); PointPanel(AskTargets(f.ask, c.o.Length)); }
            else if (!f.rev) { Guide(steps, 1); PointAll(c.dock?.Invoke(), c.panel?.Invoke()); }
            else { Guide(steps, 2); PointAll(null, null); }
        }

        // The visible option buttons of a question, for the focus cues while an answer is awaited.
        private static RectTransform[] AskTargets(Ask a, int n)
        {
            var list = new List<RectTransform>();
            if (a != null)
                for (int k = 0; k < n && k < a.opts.Count; k++)
                    if (a.opts[k].button && a.opts[k].button.gameObject.activeSelf)
                        list.Add((RectTransform)a.opts[k].button.transform);
            return list.ToArray();
        }

        // --- particles --------------------------------------------------------
        // A fixed pool of puffs with ballistic motion, drag, growth and fade.

        // One pool sphere per slot, all sharing one unlit material.
        private void BuildPuffs(Transform parent, int n)
        {
            var root = Node("Puffs", parent, false).transform;
            var mat = Unlit("puff", Color.white);
            for (int i = 0; i < n; i++)
            {
                var r = Ball(root, "Puff", 0.5f, () => mat, false);
                var mf = r.GetComponent<MeshFilter>();
                if (mf) mf.sharedMesh = AtomMesh;
                r.gameObject.SetActive(false);
                _puffs.Add(new Puff { r = r });
            }
        }

        // Takes the next free slot; when all are busy, the next slot in turn is overwritten.
        private void PuffAt(Vector3 p, Vector3 v, Color c, float size, float life,
            float drag = 0.99f, float grow = 1.6f)
        {
            // With an empty pool, no request can spawn a puff.
            if (_puffs.Count == 0) return;
            Puff x = null;
            for (int t = 0; t < _puffs.Count && x == null; t++)
            {
                var q = _puffs[(_puffNext + t) % _puffs.Count];
                if (!q.on) x = q;
            }
            // With every puff in use, the slot at the cursor is taken over and its old puff is cut
            // short.
            if (x == null) x = _puffs[_puffNext % _puffs.Count];
            // The cursor advances on every call, whether or not a free slot was found.
            _puffNext = (_puffNext + 1) % _puffs.Count;
            if (!x.r) return;
            x.on = true; x.v = v; x.c = c; x.size = size; x.life = x.max = life; x.drag = drag; x.grow = grow;
            x.r.transform.localPosition = p; x.r.transform.localScale = Vector3.one * size;
            x.r.gameObject.SetActive(true); TintColor(x.r, c);
        }

        private void StepPuffs(float dt)
        {
            if (dt <= 0f) return;
            foreach (var x in _puffs)
            {
                if (!x.on || !x.r) continue;
                x.life -= dt;
                if (x.life <= 0f) { x.on = false; x.r.gameObject.SetActive(false); continue; }
                x.r.transform.localPosition += x.v * dt;
                // Drag is a per-frame factor at 60 fps raised to dt*60, so damping is the same at
                // any frame rate: 0.99 per 1/60 s.
                x.v *= Mathf.Pow(x.drag, dt * 60f);
                float f = x.life / x.max;
                // Size grows linearly from `size` at birth to size * (1 + grow) at death.
                x.r.transform.localScale = Vector3.one * (x.size * (1f + x.grow * (1f - f)));
                // The alpha follows the remaining life times 1.6, capped at 1, so a puff stays
                // opaque until late and then fades.
                TintColor(x.r, Fade(x.c, Mathf.Min(1f, f * 1.6f)));
            }
        }

        private void ClearPuffs()
        {
            foreach (var x in _puffs) { x.on = false; if (x.r) x.r.gameObject.SetActive(false); }
        }

        // --- three-dimensional structure parts -------------------------------

        // A box placed, scaled and reset on every build.
        private MeshRenderer Box(Transform parent, string objName, Material mat, Vector3 pos, Vector3 scale)
            => Solid(parent, objName, BoxMesh, mat, pos, scale, Quaternion.identity, keep: false);

        // A cylinder placed, scaled, rotated and reset on every build.
        private MeshRenderer Cyl(Transform parent, string objName, Material mat, Vector3 pos,
            Vector3 scale, Quaternion rot)
            => Solid(parent, objName, CylMesh, mat, pos, scale, rot, keep: false);

        // One rod per leg of a polyline, with a small ball at each bend so the joint also shows.
        // The rods are rebuilt on every call.
        private void Rods(Transform parent, string objName, Material mat, float thick, params Vector3[] pts)
        {
            for (int i = 0; i < pts.Length - 1; i++)
            {
                var b = MeshObj(parent, objName, CylMesh, mat, Vector3.one, keep: false);
                Rod(b.transform, pts[i], pts[i + 1], thick);
                // The first point has no joint ball, and neither does the last, since the loop
                // never reaches it; only interior bends get one.
                if (i != 0) // a joint ball at each bend
                    Ball(parent, objName + " Joint", thick * 0.5f, () => mat, keep: false)
                        .transform.localPosition = pts[i];
            }
        }

        // A small 3D text tag at a given position.
        private TextMeshPro Tag3D(Transform parent, string text, Color c, float size, Vector3 pos)
        {
            var t = Label(parent, text, c, size, "Tag", false);
            t.transform.localPosition = pos;
            return t;
        }

        // A glowing ball with a base and an emission colour, drawn with the shared atom mesh.
        private MeshRenderer Glowing(Transform parent, string objName, float r, Color c, float emission)
        {
            // The material is keyed by colour, so glowing balls of the same colour share one
            // material.
            var rend = Ball(parent, objName, r, () => Lit("glowball_" + Key(c), c, 0.6f, 0f, c * emission), keep: false);
            var mf = rend.GetComponent<MeshFilter>();
            if (mf) mf.sharedMesh = AtomMesh;
            return rend;
        }

        // Quadratic ease-in-out on [0,1].
        private static float Ease01(float t)
        {
            // At t = 0.5 both branches give 0.5, so the curve is continuous.
            return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f;
        }
        #endregion
    }
}
