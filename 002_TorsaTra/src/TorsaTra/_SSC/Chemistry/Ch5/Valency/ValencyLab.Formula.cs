/*
 * Builds the pieces of the valency lab: a nucleus of proton and neutron balls, curved tube and
 * leaf meshes, cached materials, info-panel widgets, and the stage where a formula is built from
 * one positive and one negative ion. MakeNucleus places balls on the Slots lattice; ResetNucleus
 * and JiggleNucleus then work on the same Nucleon list, which keeps each ball's home slot. Spline
 * supplies both the centre line and the tangents that TubeAlong sweeps its rings along. In the
 * formula stage, the ion indices _pi and _ni and the counts _ua and _ub are the shared state. Each
 * pick or stepper change re-runs BuildUIState and BuildScene, and CheckFormula compares the counts
 * with the reduced cross-multiplied answer from Answer. Note shows each message in the panel and
 * copies toned results to the 3-D label.
 */
namespace TorsaTra._SSC.Chemistry.Ch5.Valency
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    // ValencyLab.cs · 5.5.3-4 শব্দমালা, যোজনী ও রাসায়নিক সংকেত
    public partial class ValencyLab : MonoBehaviour
    {
        // ---------- geometry ----------
        // nucleon lattice: golden-ratio sphere with a spiral outward, evenly dense
        static List<Vector3> Slots(int a, float r0)
        {
            var s = new List<Vector3>();
            // The ball radius grows with the cube root of the count, so volume tracks nucleon
            // number. For example, a = 8 and r0 = 1 give R = 1.15 × 2 = 2.3. Max(a, 1) keeps the
            // root defined when a is 0.
            float R = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (int i = 0; i < a; i++)
            {
                // The cosines 1 − 2(i + 0.5)/a are evenly spaced and stop half a step short of ±1,
                // so no point sits exactly on a pole. With a = 0 the loop never runs and the list
                // comes back empty.
                float t = Mathf.Acos(1f - 2f * (i + 0.5f) / a);
                // Each index turns the azimuth by 2π times the golden ratio, which keeps
                // neighbouring indices far apart around the axis.
                float p = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                // The radius follows the cube root of a golden-ratio step of i, so points fill the ball at even
                // density. A single nucleon sits at the centre.
                float rr = a == 1 ? 0 : R * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                // Spherical to Cartesian with y as the polar axis, scaled by the per-point radius
                // rr.
                s.Add(rr * new Vector3(Mathf.Sin(t) * Mathf.Cos(p), Mathf.Cos(t), Mathf.Sin(t) * Mathf.Sin(p)));
            }
            return s;
        }

        // ---------- nucleus ----------
        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var outp = new List<Nucleon>();
            var p = Slots(count, r);
            for (int i = 0; i < count; i++)
            {
                // This spreads `protons` evenly through the indices, because a slot is a proton
                // exactly where floor(k·protons/count) steps up. For protons = 2 and count = 4,
                // the floors for i = 0..3 go 0→0, 0→1, 1→1, 1→2, giving neutron, proton, neutron,
                // proton.
                bool isP = Mathf.FloorToInt((i + 1) * (float)protons / count) > Mathf.FloorToInt(i * (float)protons / count);
                // The "Proton " / "Neutron " name prefix matters: ResetNucleus reads the type back
                // from it.
                var nr = Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"), r, () => isP ? _pMat : _nMat, true);
                nr.transform.localPosition = p[i];
                // The phase i·1.7 staggers each nucleon's wobble so they don't move in step.
                outp.Add(new Nucleon { r = nr, home = p[i], p = isP, ph = i * 1.7f });
            }
            return outp;
        }

        // Restore nucleons to their home slots.
        void ResetNucleus(List<Nucleon> list, float r)
        {
            foreach (var n in list)
            {
                if (!n.r) continue;
                // The proton flag is rebuilt from the object name, so a renamed ball would change
                // type on reset.
                n.p = n.r.name.StartsWith("Proton");
                n.gone = false;
                n.flash = 0;
                n.r.gameObject.SetActive(true);
                n.r.sharedMaterial = n.p ? _pMat : _nMat;
                n.r.transform.localPosition = n.home;
                // Scale is the diameter, twice the ball radius r passed in.
                n.r.transform.localScale = Vector3.one * (r * 2f);
                Tint(n.r, n.p ? CProton : CNeutron, n.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f);
            }
        }

        // Lock the nucleon to its slot except for a touch of motion.
        void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (var n in list)
            {
                // Missing objects and nucleons marked gone are skipped, so they stay wherever they
                // were left.
                if (!n.r || n.gone) continue;
                n.r.transform.localPosition = n.home +
                    new Vector3(Mathf.Sin(t * 9f + n.ph), Mathf.Cos(t * 11f + n.ph), Mathf.Sin(t * 7f + n.ph * 2f)) * amp;
                if (n.flash > 0)
                {
                    // The flash fades at 1.4 per second, so a full flash of 1 lasts about 0.71 s.
                    // Meanwhile the emission blends from the dark base toward a bright red.
                    n.flash = Mathf.Max(0, n.flash - dt * 1.4f);
                    Color baseE = n.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f;
                    Tint(n.r, n.p ? CProton : CNeutron, Color.Lerp(baseE, Hex("ff2b55", 1f) * 2.2f, n.flash));
                }
            }
        }

        // ---------- curves & radical geometry ----------
        // Uniform Catmull-Rom through the control points (u in 0..1, open curve by default).
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // On an open curve, indices are clamped, so the end points repeat and the curve starts
            // and ends exactly on them. On a closed curve they wrap with a double modulo, so −1
            // maps to n − 1.
            Vector3 P(int k) { if (!closed) return p[Mathf.Clamp(k, 0, n - 1)]; return p[((k % n) + n) % n]; }
            if (n == 0) return Vector3.zero;
            if (n == 1) return p[0];
            // A closed curve has one extra segment that joins the last point back to the first.
            int segs = closed ? n : n - 1;
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float x = u * segs;
            // Example: with 4 open points, segs = 3. u = 0.5 gives x = 1.5, so i = 1 and t = 0.5.
            // u = 1 gives x = 3, which is capped to i = 2 with t = 1, so the curve ends on the
            // last point.
            int i = Mathf.Min(Mathf.FloorToInt(x), segs - 1);
            float t = x - i;
            Vector3 p0 = P(i - 1), p1 = P(i), p2 = P(i + 1), p3 = P(i + 2);
            float t2 = t * t, t3 = t2 * t;
            // At t = 0 this returns p1 and at t = 1 it returns p2; p0 and p3 only shape the
            // tangents.
            return 0.5f * (2f * p1 + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }

        // A tapering tube that actually follows `pts`. Frames are transported along the path so
        // the cross-section never flips and never draws the straight chord; `closed` loops it.
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
        {
            // The mesh has seg + 1 rings of sides + 1 vertices each. The seam vertex is repeated
            // so the ring's last quad has its own end column.
            var vs = new List<Vector3>(); var nm = new List<Vector3>(); var tri = new List<int>();
            Vector3 up = Vector3.up;
            for (int i = 0; i <= seg; i++)
            {
                float f = i / (float)seg;
                Vector3 c = Spline(pts, f, closed);
                // The tangent is a central difference of ±0.01 in u. On an open curve it is
                // clamped to 0..1, so it turns one-sided at the ends.
                Vector3 tg = Spline(pts, Mathf.Min(1f, f + 0.01f), closed) - Spline(pts, Mathf.Max(0f, f - 0.01f), closed);
                // A closed curve wraps u inside Spline, so the difference is taken again without
                // clamping.
                if (closed) tg = Spline(pts, f + 0.01f, true) - Spline(pts, f - 0.01f, true);
                Vector3 t = tg.sqrMagnitude > 1e-10f ? tg.normalized : Vector3.up;
                // For a unit t, t × (up × t) equals up minus its component along t. This carries
                // the previous ring's direction forward, and that is what stops the cross-section
                // from twisting.
                Vector3 e = Vector3.Cross(t, Vector3.Cross(up, t));
                // If the carried direction is nearly parallel to the tangent, the projection
                // vanishes, and a world axis not close to t is used instead.
                if (e.sqrMagnitude < 1e-6f) e = Vector3.Cross(t, Mathf.Abs(t.y) < 0.9f ? Vector3.up : Vector3.right);
                e.Normalize(); up = e;
                Vector3 b = Vector3.Cross(t, e);
                float rad = Mathf.Lerp(r0, r1, f);
                for (int s = 0; s <= sides; s++)
                {
                    float a = s / (float)sides * Mathf.PI * 2;
                    Vector3 d = e * Mathf.Cos(a) + b * Mathf.Sin(a);
                    vs.Add(c + d * rad); nm.Add(d);
                }
            }
            for (int i = 0; i < seg; i++)
                for (int s = 0; s < sides; s++)
                {
                    // q is vertex s on ring i and qq is the same vertex on ring i + 1; each quad
                    // between them becomes two triangles.
                    int q = i * (sides + 1) + s, qq = q + sides + 1;
                    tri.Add(q); tri.Add(qq); tri.Add(q + 1);
                    tri.Add(q + 1); tri.Add(qq); tri.Add(qq + 1);
                }
            // The 32-bit index format allows more than 65,535 vertices when seg × sides is large.
            var m = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(vs); m.SetNormals(nm); m.SetTriangles(tri, 0);
            m.RecalculateBounds();
            return m;
        }

        // An unpaired electron's lobe: a flat blade that narrows and bends toward its partner,
        // two-sided, so it never reads as a pasted-on shape.
        static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            var vs = new List<Vector3>(); var nm = new List<Vector3>(); var tri = new List<int>();
            for (int i = 0; i <= seg; i++)
            {
                // u runs from 0 to len. The half-width shrinks by (u/len)³, so the blade stays
                // broad and then closes to a point at the tip.
                float u = len * i / seg;
                float v = width * 0.5f * (1f - Mathf.Pow(u / len, 3f));
                float z = bend * u * u / len;                     // swept toward the other atom
                // dz is the derivative of z = bend·u²/len. The normal (0, −dz, 1) is therefore
                // perpendicular to the blade's direction (0, 1, dz) at every row.
                float dz = 2f * bend * u / len;
                Vector3 n = new Vector3(0, -dz, 1f).normalized;
                vs.Add(new Vector3(-v, u, z)); vs.Add(new Vector3(v, u, z)); nm.Add(n); nm.Add(n);
            }
            for (int i = 0; i < seg; i++)
            {
                // Each row adds two vertices. Every quad is emitted twice with opposite winding,
                // so the blade shows from both faces while sharing one set of normals.
                int q = i * 2;
                tri.Add(q); tri.Add(q + 2); tri.Add(q + 1); tri.Add(q + 1); tri.Add(q + 2); tri.Add(q + 3);
                tri.Add(q); tri.Add(q + 1); tri.Add(q + 2); tri.Add(q + 1); tri.Add(q + 3); tri.Add(q + 2);
            }
            var m = new Mesh { name = "RadLeaf" };
            m.SetVertices(vs); m.SetNormals(nm); m.SetTriangles(tri, 0);
            m.RecalculateBounds();
            return m;
        }

        // Two-sided translucent material for organic chalk lines and radical lobes. Cached.
        Material TwoSided(string key, Color c, float smooth, Color emission)
        {
            // Each property is written only when the shader has it, so the same setup serves
            // whichever lit shader LitBase returns. A _Cull of 0 turns back-face culling off.
            return Persist("mat_" + key, () => {
                var m = LitBase(); m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0);
                m.doubleSidedGI = true;
                SetEmission(m, emission);
                return m;
            });
        }

        /// <summary>
        /// A transparent lit material; the optional texture goes into both _BaseMap and _MainTex,
        /// whichever the shader exposes.
        /// </summary>
        Material TexGlass(string key, Color c, Texture tex, float smooth)
        {
            return Persist("mat_" + key, () => {
                var m = LitBase(); m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);
                if (tex)
                {
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0);
                return m;
            });
        }

        // Structural mesh, only placed once; on later refreshes the geometry keeps whatever
        // size or position the animation just gave it.
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            var r = MeshObj(parent, objName, mesh, mat, scale, keep);
            // Placement is applied only on a fresh build, or when keep is false; otherwise the
            // renderer keeps its current transform.
            if (_fresh || !keep) { r.transform.localPosition = pos; r.transform.localRotation = rot; r.transform.localScale = scale; }
            return r;
        }

        /// <summary>
        /// Sets t at the midpoint of a and b, turns its local y axis toward b, and sets its y scale
        /// to the distance a–b. A near-zero length falls back to pointing up.
        /// </summary>
        void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            Vector3 d = b - a;
            t.localPosition = (a + b) * 0.5f;
            t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
            t.localScale = new Vector3(thick, d.magnitude, thick);
        }

        /// <summary>
        /// Tone 1 colours the note panel and its "Stroke" outline green, tone 2 red, and any other
        /// value uses the neutral accent.
        /// </summary>
        void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t) return;
            var parent = t.transform.parent;
            var bg = parent ? parent.GetComponent<Image>() : null;
            if (bg) bg.color = tone == 1 ? Hex("17301f", 1f) : tone == 2 ? Hex("3a1c1c", 1f) : CAccentSoft;
            var stroke = parent ? parent.Find("Stroke") : null;
            if (stroke) stroke.GetComponent<Image>().color = tone == 1 ? Fade(CGood, 0.7f) : tone == 2 ? Fade(CBad, 0.7f) : CRim;
        }

        /// <summary>
        /// An empty string hides the whole note panel. Only toned messages (1 or 2) reach the 3-D
        /// label; tone 0 clears it.
        /// </summary>
        void Note(TextMeshProUGUI t, string s, int tone = 0)
        {
            if (!t) return;
            bool has = !string.IsNullOrEmpty(s);
            t.transform.parent.gameObject.SetActive(has);
            SetText(t, s);
            ToneNote(t, tone);
            ResultTo3D(has && tone != 0 ? s : "", tone);
        }

        // 3-D result line
        TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            var t = Label(parent, "", CGood, 2.3f, "Result Label", false);
            t.transform.localPosition = new Vector3(0, y, 0);
            t.textWrappingMode = TextWrappingModes.Normal;
            t.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            t.alignment = TextAlignmentOptions.Center;
            t.gameObject.SetActive(false);
            return t;
        }

        // keeps the text up to its second sentence mark
        void ResultTo3D(string s, int tone)
        {
            if (!_result3D) return;
            string first = s;
            // i is the first danda and j the second. "A। B। C" keeps "A। B।", while a string with
            // fewer than two dandas is kept whole.
            int i = first.IndexOf("।");
            int j = i >= 0 ? first.IndexOf("।", i + 1) : -1;
            string text = j > 0 ? first.Substring(0, j + 1) : s;
            if (string.IsNullOrEmpty(text)) { _result3D.text = ""; return; }
            _result3D.text = P(text);
            // Tone 1 is shown green; every other tone reaching here is shown red.
            _result3D.color = tone == 1 ? Hex("8ce99a", 1f) : Hex("ff8a80", 1f);
        }

        // ---------- labelled bar inside the info panel (never overlaps the question) ----------
        Meter MakeMeter(Transform parent, string label, Color fill)
        {
            // The widgets are fetched or created on every call, but their layout and styling are
            // set only on a fresh build.
            var row = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");
            var t = Txt(row, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
            if (_fresh)
            {
                var le = Get<LayoutElement>(t.gameObject);
                le.minWidth = le.preferredWidth = 122f;
                t.textWrappingMode = TextWrappingModes.Normal;   // long names wrap inside the row
            }
            var track = Plain(row, "Bar", new Color(1, 1, 1, 0.12f), 0, 14f, 7f);
            if (_fresh) Flex(track.gameObject, 1f);
            var fillR = UiRect("Fill", track.transform, true);
            var fimg = Get<Image>(fillR.gameObject);
            if (_fresh)
            {
                // The fill first stretches across the whole track; SetMeter then changes only
                // anchorMax.x.
                fillR.anchorMin = Vector2.zero; fillR.anchorMax = new Vector2(1, 1);
                fillR.offsetMin = fillR.offsetMax = Vector2.zero;
                fimg.sprite = Round; fimg.type = Image.Type.Sliced; fimg.pixelsPerUnitMultiplier = 4.571429f; fimg.color = fill; fimg.raycastTarget = false;
            }
            var v = Txt(row, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
            if (_fresh)
            {
                var le = Get<LayoutElement>(v.gameObject);
                le.minWidth = le.preferredWidth = 54f;
                v.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Meter { fill = fillR, fillImg = fimg, value = v };
        }

        static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || !m.fill) return;
            f = Mathf.Clamp01(f);
            // The fill's width is set by its right anchor as a fraction of the track. It is hidden
            // at 0.005 (0.5%) or less.
            m.fill.anchorMax = new Vector2(f, 1f);
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value) m.value.text = P(text);
        }

        /// <summary>
        /// A fraction is rounded to a whole percent in Bangla digits; for example, 0.456 becomes
        /// 46%. Values outside 0..1 are clamped.
        /// </summary>
        static string BnPct(float f) => ValencyContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";

        // stat + native slider
        TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max,
            Color fill, UnityEngine.Events.UnityAction<float> change)
        {
            // The value text is returned and the slider comes out through s, so the caller can
            // update the text from the slider's change handler.
            var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
            var l = Txt(head, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
            if (_fresh) Flex(l.gameObject, 1f);
            var v = Txt(head, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
            if (_fresh) v.textWrappingMode = TextWrappingModes.NoWrap;
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return v;
        }

        RectTransform Block(Transform parent, string objName, string title)
        {
            var b = InfoBlock(parent, objName);
            if (!string.IsNullOrEmpty(title))
                SectionHeader(b, title, "");
            return b;
        }

        void ButtonState(Pill p, bool on, bool disabled)
        {
            SetPillOn(p, on);
            SetPillDisabled(p, disabled);
        }

        // Drop every cached cluster/pill/stepper reference.
        void ClearFormulaRefs()
        {
            // After this call every cached UI reference is null, and the null checks in
            // BuildUIState skip the pills and steppers until they are rebuilt.
            _cluUnits.Clear(); _cluHome.Clear();
            _posPills = _negPills = _rvPills = _rvOpts = null;
            _stA = _stB = null;
            _fm0 = _fm1 = null;
        }

        // ---------- formula: build and balance ----------
        ValencyContent.Ion PIon => ValencyContent.Pos[_pi];
        ValencyContent.Ion NIon => ValencyContent.Neg[_ni];

        static bool Allowed(ValencyContent.Ion p, ValencyContent.Ion n)
        {
            // The rules are checked in order: C only pairs with O; B only with N or Cl; N only
            // with B, and since B is handled first, that line just rejects every other partner.
            if (p.key == "C") return n.key == "O";
            if (p.key == "B") return n.key == "N" || n.key == "Cl";
            if (n.key == "N") return p.key == "B";
            // H does not pair with OH or HCO3
            return !(p.key == "H" && (n.key == "OH" || n.key == "HCO3"));
        }

        static string PartStr(ValencyContent.Ion x, int c)
        {
            // A radical with a count above 1 gets brackets, as in (X)<sub>3</sub>. Non-radicals
            // and single counts get only the subscript, and a count of 1 is left out.
            if (!x.rad || c <= 1) return ValencyContent.Sub(x.s) + (c > 1 ? "<sub>" + c + "</sub>" : "");
            return "(" + ValencyContent.Sub(x.s) + ")<sub>" + c + "</sub>";
        }

        // water (two H, one O) is always written as H2O
        string FStr(int a, int b)
        {
            // Every other pair prints the positive part first and then the negative part.
            if (PIon.key == "H" && NIon.key == "O" && a == 2 && b == 1) return "H<sub>2</sub>O";
            return PartStr(PIon, a) + PartStr(NIon, b);
        }

        void Answer(out int a, out int b, out int g)
        {
            // This is cross-multiplication in reduced form. Valencies 3 and 2 give g = 1, a = 2, b
            // = 3; valencies 2 and 2 give g = 2, a = b = 1.
            g = Gcd(NIon.v, PIon.v);
            a = NIon.v / g; b = PIon.v / g;
        }

        // ---------- formula stage ----------
        void BuildFormulaStage()
        {
            _fRoot = Node("Formula Model", _view, true).transform;
            // The balance label sits at height 3.4, above the 3-D result label at 2.7.
            _balLabel = Label(_fRoot, "", CLeaf, 4.2f, "Balance Label", false);
            _balLabel.transform.localPosition = new Vector3(0, 3.4f, 0);
            _result3D = ResultLabel(_fRoot, 2.7f, 8.5f);   // 3-D answer
        }

        /// <summary>
        /// The indices go back to positive 10, negative 5 and reverse exercise 0. Build mode is
        /// then entered, which rebuilds the scene.
        /// </summary>
        void ResetFormula() { _pi = 10; _ni = 5; _rvi = 0; SetFMode(0); }

        void SetFMode(int m)
        {
            _fMode = m;
            SetPillOn(_fm0, m == 0); SetPillOn(_fm1, m == 1);
            if (_fBuildRoot) _fBuildRoot.SetActive(m == 0);
            if (_fRevRoot) _fRevRoot.SetActive(m == 1);
            // Mode 0 starts a fresh build; any other mode loads reverse exercise _rvi.
            if (m == 0) ResetBuild(); else LoadReverse(_rvi);
        }

        // ---------- mode 1 of 2: build a formula from ion picks ----------
        void PickPos(int i) { _pi = i; if (!Allowed(PIon, NIon)) for (int k = 0; k < ValencyContent.Neg.Length; k++) { if (Allowed(PIon, ValencyContent.Neg[k])) { _ni = k; break; } } ResetBuild(); }
        /// <summary>
        /// A disallowed pick is ignored, so _ni only ever holds a pair that Allowed accepts.
        /// </summary>
        void PickNeg(int i) { if (!Allowed(PIon, ValencyContent.Neg[i])) return; _ni = i; ResetBuild(); }

        void ResetBuild()
        {
            // Both counts go back to 1, which matches the lower bound of the steppers.
            _ua = _ub = 1;
            if (_fSteps) _fSteps.gameObject.SetActive(false);
            Note(_fMsg, "সংখ্যা ঠিক করে \"মিলিয়ে দেখুন\" চাপুন। 3D-তে আধান সমান হলো কিনা সাথে সাথে দেখবেন।", 0);
            BuildUIState(); BuildScene();
        }

        /// <summary>
        /// Counts are clamped to 1..4. This matches BuildUIState, which disables minus at 1 and
        /// plus at 4.
        /// </summary>
        void Step(bool first, int d) { _gDone.Add("f1"); if (first) _ua = Mathf.Clamp(_ua + d, 1, 4); else _ub = Mathf.Clamp(_ub + d, 1, 4); BuildUIState(); BuildScene(); }

        void BuildUIState()
        {
            var P = PIon; var N = NIon;
            if (_posPills != null) for (int i = 0; i < _posPills.Count; i++) SetPillOn(_posPills[i], i == _pi);
            // A negative pill is disabled whenever the current positive ion can't pair with it.
            if (_negPills != null) for (int i = 0; i < _negPills.Count; i++) { SetPillOn(_negPills[i], i == _ni); SetPillDisabled(_negPills[i], !Allowed(P, ValencyContent.Neg[i])); }
            SetText(_fQ, "<b>" + P.name + "</b> (যোজনী " + ValencyContent.Bn(P.v) + ") আর <b>" + N.name + "</b> (যোজনী " + ValencyContent.Bn(N.v) + ") মিলে যৌগের সংকেত কী হবে? প্রতিটি অংশ কয়টি লাগবে বসান।");
            if (_stA != null) { SetText(_stA.value, ValencyContent.Bn(_ua)); SetText(_stA.value.transform.parent.Find("Label")?.GetComponent<TextMeshProUGUI>(), ValencyContent.Sub(P.s) + " কয়টি"); SetPillDisabled(_stA.minus, _ua <= 1); SetPillDisabled(_stA.plus, _ua >= 4); }
            if (_stB != null) { SetText(_stB.value, ValencyContent.Bn(_ub)); SetText(_stB.value.transform.parent.Find("Label")?.GetComponent<TextMeshProUGUI>(), ValencyContent.Sub(N.s) + " কয়টি"); SetPillDisabled(_stB.minus, _ub <= 1); SetPillDisabled(_stB.plus, _ub >= 4); }
            SetText(_fPrev, "= " + FStr(_ua, _ub));
            UpdateBadge();
        }

        void CheckFormula()
        {
            Done("f2");
            var P = PIon; var N = NIon;
            int A, B, g; Answer(out A, out B, out g);
            // ocp and ocn are the total valency on each side; the counts balance when they are
            // equal.
            int ocp = _ua * P.v, ocn = _ub * N.v;
            // Only the exact reduced answer counts as correct. For valencies 2 and 2, the counts 2
            // and 2 give 4 = 4, which falls to the next branch with a hint to divide by the common
            // factor.
            if (_ua == A && _ub == B)
            {
                var sp = ValencyContent.Real(P.key + "-" + N.key);
                Note(_fMsg, "<b>ঠিক! " + FStr(A, B) + "</b> · " + P.name + " " + N.name + "।" + (sp != null ? " কোথায় দেখি: " + sp : ""), 1);
                Burst(Vector3.zero, CLeaf, 40, 3f, 0.3f, 1f);
                ShowFlash("সংকেত ঠিক!", FStr(A, B), 2.2f);
                Celebrate(Vector3.zero);
            }
            else if (ocp == ocn) Note(_fMsg, "যোজনী মিলেছে (" + ValencyContent.Bn(ocp) + " = " + ValencyContent.Bn(ocn) + "), কিন্তু সংখ্যাগুলো আরও ছোট করা যায়। সাধারণ উৎপাদক দিয়ে ভাগ করুন (নিয়ম ৩)।", 2);
            else Note(_fMsg, "মেলেনি। " + ValencyContent.Sub(P.s) + ": " + ValencyContent.Bn(_ua) + " × " + ValencyContent.Bn(P.v) + " = " + ValencyContent.Bn(ocp) + ", কিন্তু " + ValencyContent.Sub(N.s) + ": " + ValencyContent.Bn(_ub) + " × " + ValencyContent.Bn(N.v) + " = " + ValencyContent.Bn(ocn) + "। দুই দিক সমান হতে হবে। \"ধাপে ধাপে দেখান\" চাপলে ক্রস-গুণ দেখবেন।", 2);
        }

        void ShowSteps()
        {
            Done("f3");
            var P = PIon; var N = NIon;
            int A, B, g; Answer(out A, out B, out g);
            var sb = new System.Text.StringBuilder();
            sb.Append("<b>" + ValencyContent.Sub(P.s) + "<sup>" + P.v + "</sup>   ×   " + ValencyContent.Sub(N.s) + "<sup>" + N.v + "</sup></b>\n");
            sb.Append("১. যোজনী লিখুন: " + ValencyContent.Sub(P.s) + " = " + ValencyContent.Bn(P.v) + ", " + ValencyContent.Sub(N.s) + " = " + ValencyContent.Bn(N.v) + "।\n");
            sb.Append("২. আড়াআড়ি বদলান: " + ValencyContent.Sub(P.s) + "-এর নিচে " + ValencyContent.Bn(N.v) + ", " + ValencyContent.Sub(N.s) + "-এর নিচে " + ValencyContent.Bn(P.v) + " → " + PartStr(P, N.v) + PartStr(N, P.v) + "\n");
            // Steps 3 and 4 are optional, and n advances past each one that is added. With g = 1
            // and no bracketed radical, the final step is numbered 3.
            int n = 3;
            if (g > 1) sb.Append(ValencyContent.Bn(n++) + ". দুটি সংখ্যাকেই " + ValencyContent.Bn(g) + " দিয়ে ভাগ করা যায় → " + ValencyContent.Bn(A) + " আর " + ValencyContent.Bn(B) + "।\n");
            // A bracket step is added when a radical ends up with a count above 1.
            if ((P.rad && A > 1) || (N.rad && B > 1)) sb.Append(ValencyContent.Bn(n++) + ". যৌগমূলক একাধিক হলে বন্ধনী দিতে হয়।\n");
            sb.Append(ValencyContent.Bn(n) + ". ১ লেখা হয় না। সংকেত: <b><size=125%>" + FStr(A, B) + "</size></b>");
            if (_fSteps) _fSteps.gameObject.SetActive(true);
            SetText(_fStepsText, sb.ToString());
            ShowTip("ক্রস-গুণ: " + ValencyContent.Sub(P.s) + " পাবে " + ValencyContent.Bn(N.v) + ", " + ValencyContent.Sub(N.s) + " পাবে " + ValencyContent.Bn(P.v) + "। তারপর সংক্ষেপ করে <b>" + FStr(A, B) + "</b>");
        }

        // Drop the old ion cluster and start a fresh one under the formula root.
        void ClearCluster()
        {
            // The old cluster object is destroyed and its cached units and home positions are
            // dropped. A new "Ions" node is made only when the formula root exists.
            if (_clu) Zap(_clu.gameObject);
            _cluUnits.Clear(); _cluHome.Clear();
            if (_fRoot) _clu = Node("Ions", _fRoot, false).transform;
        }
    }
}
