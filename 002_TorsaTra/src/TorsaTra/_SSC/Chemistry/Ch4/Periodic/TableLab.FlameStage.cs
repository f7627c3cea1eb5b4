using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using TMPro;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        // A round tube swept along a spline, its radius going from r0 at the start to r1 at the end,
        // seg rings along the spine, sides around each ring.
        // The section frame is carried from ring to ring so the tube does not twist.
        private static Mesh TubeAlong(IList<Vector3> pts,
            float r0, float r1, int seg, int sides, bool closed = false)
        {
            var verts = new List<Vector3>();
            var nrm = new List<Vector3>();
            var tris = new List<int>();
            Vector3 prevRef = Vector3.up;
            for (int i = 0; i <= seg; i++)
            {
                float t = i / (float)seg;
                Vector3 p = Spline(pts, t, closed);
                // The tangent is a central difference over ±0.01 in t, clamped to [0,1] on an open
                // spline, so the two end rings use a one-sided difference instead of sampling past
                // the ends.
                Vector3 d = Spline(pts, Mathf.Min(1f, t + 0.01f), closed)
                          - Spline(pts, Mathf.Max(0f, t - 0.01f), closed);
                // A closed spline replaces that with an unclamped difference, because there t just
                // below 0 or above 1 wraps round to the other end of the loop.
                if (closed) d = Spline(pts, t + 0.01f, true) - Spline(pts, t - 0.01f, true);
                // A zero-length tangent, from repeated points, falls back to +y so normalising
                // never divides by zero.
                Vector3 axis = d.sqrMagnitude > 1e-10f ? d.normalized : Vector3.up;
                // With a unit axis this works out to prevRef minus its part along the axis, so
                // each ring keeps the previous ring's reference direction as closely as it can.
                // That is what stops the tube from twisting.
                Vector3 h = Vector3.Cross(axis, Vector3.Cross(prevRef, axis));
                // When the previous reference runs along the new axis, the projection vanishes, so
                // a world axis that is not near the tangent is used instead.
                if (h.sqrMagnitude < 1e-6f)
                    h = Vector3.Cross(axis, Mathf.Abs(axis.y) < 0.9f ? Vector3.up : Vector3.right);
                h.Normalize();
                prevRef = h;
                Vector3 v = Vector3.Cross(axis, h);
                float r = Mathf.Lerp(r0, r1, t);
                // Each ring has sides+1 vertices. The last one sits where the first does, and that
                // spacing is what the index stride below depends on.
                for (int k = 0; k <= sides; k++)
                {
                    float a = k / (float)sides * Mathf.PI * 2f;
                    Vector3 n = h * Mathf.Cos(a) + v * Mathf.Sin(a);
                    verts.Add(p + n * r);
                    nrm.Add(n);
                }
            }
            for (int i = 0; i < seg; i++)
                for (int k = 0; k < sides; k++)
                {
                    // The ring stride is sides+1. Vertex a is on ring i and b is the same corner
                    // on ring i+1, making two triangles per quad. For example, seg 2 and sides 4
                    // give 15 vertices and 16 triangles.
                    int a = i * (sides + 1) + k, b = a + sides + 1;
                    tris.Add(a); tris.Add(b); tris.Add(a + 1);
                    tris.Add(a + 1); tris.Add(b); tris.Add(b + 1);
                }
            // 32-bit indices let a tube pass 65535 vertices. For example, seg 256 with sides 256
            // already makes 66049.
            var m = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(verts); m.SetNormals(nrm); m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        // A tapering leaf strip along +y, narrowing to its tip and bent toward +z by bend,
        // drawn from both faces.
        private static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var tris = new List<int>();
            for (int i = 0; i <= seg; i++)
            {
                float y = len * i / seg;
                // The half-width falls with the cube of y/len: it is full at the base and zero at
                // the tip. Halfway up it is still 7/8 of the full half-width.
                float half = width * 0.5f * (1f - Mathf.Pow(y / len, 3f));
                // The offset is a parabola, so the tip ends exactly bend away in z. For example,
                // len 1 and bend 0.2 put the midpoint at z 0.05.
                float z = bend * y * y / len;
                // This is the slope dz/dy. The normal (0, -tilt, 1) is perpendicular to the
                // strip's direction (0, 1, tilt).
                float tilt = 2f * bend * y / len;
                Vector3 nm = new Vector3(0f, -tilt, 1f).normalized;
                v.Add(new Vector3(-half, y, z)); v.Add(new Vector3(half, y, z));
                n.Add(nm); n.Add(nm);
            }
            for (int i = 0; i < seg; i++)
            {
                int a = i * 2, b = a + 2;
                tris.Add(a); tris.Add(b); tris.Add(a + 1);
                tris.Add(a + 1); tris.Add(b); tris.Add(b + 1);
                // The second face reuses the same vertices and normals with the winding reversed,
                // so the back face is lit with the front's normals.
                tris.Add(a); tris.Add(a + 1); tris.Add(b);  // and the other face
                tris.Add(a + 1); tris.Add(b + 1); tris.Add(b);
            }
            var m = new Mesh { name = "RadLeaf" };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;

        }
        // A lit material drawn from both faces, without culling
        private Material TwoSided(string key, Color c, float smooth, Color emission)
        {
            return Smooth(Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", Matte(smooth));
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
                m.doubleSidedGI = true;
                SetEmission(m, emission);
                return m;
            }), Matte(smooth));
        }
        // A transparent glass material carrying a texture
        private Material TexGlass(string key, Color c, Texture tex, float smooth)
        {
            return Smooth(Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                MakeTransparent(m);
                SetColor(m, c);
                if (tex) { if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex); if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex); }
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", GlassSmooth(smooth));
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                return m;
            }), GlassSmooth(smooth));
        }
        // A mesh object with its position, rotation and scale; a kept object is only placed on a fresh build
        private MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat,
            Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            var mr = MeshObj(parent, objName, mesh, mat, scale, keep);
            // A kept object is placed only on a fresh build, so its existing placement stays
            // otherwise. A non-kept one is re-placed on every build except a bake.
            if (_fresh || (!keep && !_bake))
            {
                mr.transform.localPosition = pos;
                mr.transform.localRotation = rot;
                mr.transform.localScale = scale;
            }
            return mr;
        }
        // A slim cylinder from a to b, its +y running the line
        private void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            var d = b - a;
            // The object sits at the midpoint and is stretched in y to the full a-to-b distance. A
            // zero-length segment falls back to upright with zero height.
            t.localPosition = (a + b) * 0.5f;
            t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
            t.localScale = new Vector3(thick, d.magnitude, thick);
        }
        // A note card shows its tone in its colours: 0 plain, 1 good (green), 2 bad (red); backing and stroke both follow
        private void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t) return;
            var bg = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
            if (bg) bg.color = tone == 2 ? Hex("3a1c1c") : tone == 1 ? Hex("17301f") : CAccentSoft;
            var stroke = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (stroke) stroke.GetComponent<Image>().color = tone == 2 ? Fade(CBad, 0.7f) : tone == 1 ? Fade(CGood, 0.7f) : CRim;
        }
        // Sets an explanation card: hidden while empty, toned, and a toned one also goes to the 3D line and the result popup
        private void Note(TextMeshProUGUI t, string s, int tone = 0)
        {
            if (!t) return;
            bool has = !string.IsNullOrEmpty(s);
            // The card hides itself on an empty string. The card is the parent object of the text.
            t.transform.parent.gameObject.SetActive(has);            // no empty card shown
            SetText(t, s);
            ToneNote(t, tone);
            // A plain note (tone 0) clears the 3D line. Only a toned, non-empty note reaches it or
            // the popup.
            ResultTo3D(has && tone != 0 ? s : "", tone);
            if (has && tone != 0) ShowResult(s, tone);
        }
        // A hidden world-space result label, centred and wrapped to the given width
        private TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            var r = Label(parent, "", CGood, 2.3f, "Result Label", false);
            r.transform.localPosition = new Vector3(0f, y, 0f);
            r.textWrappingMode = TextWrappingModes.Normal;
            r.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            r.alignment = TMPro.TextAlignmentOptions.Center;
            r.gameObject.SetActive(false);
            return r;
        }
        // Only the first short clause of a result goes to the 3D line. The long explanation stays in the page
        private void ResultTo3D(string s, int tone)
        {
            if (_result3D) _result3D.gameObject.SetActive(false);    // retired: the mark is on the line now
            if (!_resultLine) return;
            string mark = s;
            int stop = mark.IndexOfAny(new[] { '।', '!' });          // the first short clause
            // The text is cut only when the mark is neither the first nor the last character. "A!
            // B" becomes "A!", while text that ends at its only mark is kept whole.
            if (stop > 0 && stop < mark.Length - 1) mark = mark.Substring(0, stop + 1);
            _resultLine.gameObject.SetActive(!string.IsNullOrEmpty(mark));
            if (string.IsNullOrEmpty(mark)) return;
            SetText(_resultLine, mark);
            // Tone 1 is green, and every other tone is shown in the red.
            _resultLine.color = tone == 1 ? Hex("8ce99a") : Hex("ff8a80");
        }

        private Meter MakeMeter(Transform parent, string label, Color fill)
        {
            var r = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");
            var lab = Txt(r, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
            if (_fresh)
            {
                var lay = Get<LayoutElement>(lab.gameObject);
                lay.minWidth = lay.preferredWidth = 122f;
                lab.textWrappingMode = TextWrappingModes.Normal;
            }
            var bar = Plain(r, "Bar", new Color(1f, 1f, 1f, .12f), 0f, 14f);
            if (_fresh) Flex(bar.gameObject);
            var xRect = UiRect("Fill", bar.transform);
            bool fx = _fresh;
            var fillImg = Get<Image>(xRect.gameObject);
            if (fx)
            {
                xRect.anchorMin = Vector2.zero;
                xRect.anchorMax = Vector2.one;
                xRect.offsetMin = xRect.offsetMax = Vector2.zero;
                fillImg.sprite = Round;                 // a pill end, not a cut edge
                fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 4.571429f; // the cap sized to the backing's, so the fill ends flush with it
                fillImg.color = fill;
                fillImg.raycastTarget = false;
            }
            var val = Txt(r, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
            if (_fresh)
            {
                var lay = Get<LayoutElement>(val.gameObject);
                lay.minWidth = lay.preferredWidth = 54f;
                val.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Meter { fill = xRect, fillImg = fillImg, value = val };
        }
        private static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || !m.fill) return;
            // The fill is a fraction from 0 to 1 that drives anchorMax.x. For example, 0.4
            // stretches the fill over the left 40% of the bar.
            f = Mathf.Clamp01(f);
            var max = new Vector2(f, 1f);
            // Each property is written only when it changes, so an unchanged meter leaves the
            // layout and text untouched every frame.
            if (m.fill.anchorMax != max) m.fill.anchorMax = max;
            // Below half a percent the fill is hidden rather than drawn as a sliver.
            bool vis = f > .005f;
            if (m.fill.gameObject.activeSelf != vis) m.fill.gameObject.SetActive(vis);
            if (m.value && !SameText(m.value, text)) m.value.text = Shaped(m.value, text);
        }
        /// <summary>
        /// The fraction is clamped, then rounded to a whole percent. For example, 0.456 becomes 46.
        /// </summary>
        private static string BnPct(float f) => TableContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";

        // A slider under a head row: the name takes the slack on the left, the live value sits at the right.
        // Returns the value text.
        private TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s,
            float min, float max, Color fill, UnityAction<float> change)
        {
            var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
            var lab = Txt(head, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
            if (_fresh) Flex(lab.gameObject);                          // the name takes the slack, pushing the number right
            var val = Txt(head, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
            if (_fresh)
            {
                val.textWrappingMode = TextWrappingModes.NoWrap;
            }
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return val;
        }
        // An info block with an optional section header at the top
        private RectTransform Block(Transform parent, string objName, string title)
        {
            var b = InfoBlock(parent, objName);
            if (!string.IsNullOrEmpty(title)) SectionHeader(b, title);
            return b;
        }
        // Sets a pill's on and disabled states in one call
        private void ButtonState(Pill p, bool on, bool disabled)
        {
            SetPillOn(p, on);
            SetPillDisabled(p, disabled);
        }
        // Fresh rebuild takes fresh handles; the objects go, but these still named the dead ones
        private void ClearFlRefs()
        {
            _flRows.Clear(); _flPath.Clear();
            _flPills = null; _flAsk = null;
            _flCleanBtn = _flDip = _flHeatBtn = _flCoBtn = _flUnkBtn = null;
            _flQ = _flUQ = null;
            _flFlame = null; _flArrive = null;
        }
        // Dish k's place on the bench: one row along x, left to right
        private static Vector3 FlDishAt(int k) => new Vector3(-3.9f + k * 0.92f, 0.02f, -1.35f);
        private void BuildFlStage()
        {
            _flRoot = Node("Flame Model", _view).transform;
            _flRoot.localPosition = FlOff;
            var L = _flRoot;

            LabBench(L, 10.6f, 4.4f, Vector3.zero);
            _flFlame = Burner(L, Vector3.zero);
            _flFlame.target = 1f; _flFlame.size = .95f;
            // The HCl beaker the wire is cleaned in
            MakeBeaker(L, "HCl Beaker", 0.35f, .55f, Hex("eef6ff", .3f)).g.localPosition =
                new Vector3(FlAcidAt.x, 0f, FlAcidAt.z);
            Tag3D(L, "গাঢ় HCl", Hex("e9ecef"), 2.2f, new Vector3(FlAcidAt.x, 1.55f, FlAcidAt.z - .3f)).fontStyle = FontStyles.Bold;
            var mWatch = Persist("mesh_watch_glass", () => Lathe("WatchGlass",
                new[] {
                    new Vector2(0f, 0f), new Vector2(.20f, .010f), new Vector2(.38f, .06f), new Vector2(.40f, .09f),
                    new Vector2(.37f, .08f), new Vector2(.19f, .03f), new Vector2(0f, .020f)
                }, 36));
            var mHeap = Persist("mesh_powder_heap", () => Lathe("Heap",      // a small pinch (r .24, h .125, no vertical side)
                new[] { new Vector2(0f, 0f), new Vector2(.24f, 0f), new Vector2(.16f, .07f), new Vector2(.05f, .12f), new Vector2(0f, .125f) }, 32));
            // There are nine dishes. Indices 0 to 6 are single salts, 7 is the KCl+NaCl mix and 8
            // is the unknown.
            for (int k = 0; k < 9; k++)
            {
                var pos = FlDishAt(k);
                Solid(L, "Watch Glass", mWatch, Glass("watch_glass", Hex("ffffff", .35f), .9f, Color.black),
                    pos, Vector3.one, Quaternion.identity, false);
                var c = k == 8 ? Hex("dee2e6") : k == 6 ? Hex("3fc1a5") : k < 3 ? Hex("f8f9fa") : Hex("f1f3f5");
                Solid(L, "Salt", mHeap, Lit("salt_" + Key(c), c, .1f, 0f, Color.black),
                    pos + new Vector3(0f, .03f, 0f), Vector3.one * .9f, Quaternion.identity, false);
                // The pick target sits 0.12 above the glass. Pick returns an index into _flDish,
                // so its order must match FlDishAt.
                _flDish[k] = Node("Dish " + k, L).transform;
                _flDish[k].localPosition = pos + new Vector3(0f, .12f, 0f);
                Tag3D(L, k == 8 ? "?" : k == 7 ? "KCl+NaCl" : FlSalt[k], Hex("e9ecef"), k == 7 ? 1.5f : 1.8f,
                    pos + new Vector3(0f, .55f, -.05f)).fontStyle = FontStyles.Bold;
            }
            _flSel = Torus(L, "Selected", .44f, .025f, Lit("flame_select", Hex("ffd43b"), .3f, 0f, Hex("ffd43b") * .9f), Vector3.zero, Quaternion.identity).transform;
            // Nichrome wire on a glass handle, both tilted 56°
            _flWire = Node("Nichrome Wire", L).transform;
            Cyl(_flWire, "Wire", Lit("nichrome", Hex("adb5bd"), .55f, .9f, Color.black),
                new Vector3(.45f, .3f, 0f), new Vector3(.02f, 1.1f, .02f), Quaternion.Euler(0f, 0f, -56f));
            Cyl(_flWire, "Handle", Glass("wire_handle", Hex("e7f5ff", .45f), .8f, Color.black),
                new Vector3(1.25f, .9f, 0f), new Vector3(.09f, 1f, .09f), Quaternion.Euler(0f, 0f, -56f));
            _flTip = Node("Loop", _flWire).transform;                                         // the loop at the tip
            _flTipR = Torus(_flTip, "Loop Ring", .06f, .012f, Lit("nichrome", Hex("adb5bd"), .55f, .9f, Color.black),
                Vector3.zero, Quaternion.Euler(90f, 0f, 0f));
            _flWire.localPosition = FlWireHome;
            // The cobalt glass on its foot and post, in front of the burner
            _flCobaltGlass = Node("Cobalt Glass", L).transform;
            Box(_flCobaltGlass, "Glass", Glass("cobalt_glass", new Color(.12f, .2f, .9f, .55f), .8f, Color.black), new Vector3(0f, 1.6f, 0f), new Vector3(1.4f, 1.3f, .04f));
            Box(_flCobaltGlass, "Foot", IronStand, new Vector3(0f, .04f, 0f), new Vector3(.6f, .08f, .3f));
            Cyl(_flCobaltGlass, "Post", Chrome, new Vector3(0f, .5f, 0f), new Vector3(.05f, .9f, .05f), Quaternion.identity);
            _flCobaltGlass.localPosition = new Vector3(0f, 0f, -1f);

            // ---- Electron jump -----------------------------------------------------------
            var atom = Node("Electron Jump", L).transform;
            atom.localPosition = new Vector3(3.6f, 2.7f, .6f);  // above the bench, to the side of the burner
            Ball(atom, "Nucleus", .16f, () => Lit("inset_nucleus", Hex("e8590c"), .35f, 0f, Hex("e8590c") * .2f), false);
            FaceRing(Ring(atom, "Shell 1", .42f, .008f, Hex("5c7cfa"), false));
            FaceRing(Ring(atom, "Shell 2", .72f, .008f, Hex("5c7cfa"), false));
            _flE = Ball(atom, "Electron", .06f, () => Lit("inset_electron", Hex("74c0fc"), .6f, 0f, Hex("4dabf7") * .9f), false).transform;
            _flPhoton = Glow(atom, Hex("ffffff"), .5f, "Photon", false);
            _flPhotonR = _flPhoton.GetComponent<MeshRenderer>();
            Tag3D(atom, "ইলেকট্রনের লাফ", Hex("dee2e6"), 1.8f, new Vector3(0f, 1f, 0f));
            Realize(L);
        }

        // ================= interaction ==============

        private void FlClick(Vector2 pos)
        {
            var k = Pick(pos, _flDish);
            if (k >= 0) FlChoose(k);
        }
        /// <summary>
        /// The unknown dish (8) stands for its secret salt. Every other index is itself.
        /// </summary>
        private int FlReal(int k) => k == 8 ? _flUnknown : k;
        private void FlChoose(int k)
        {
            if (_flBusy) return;
            // Random.Range with ints excludes the maximum, giving 0 to 6. The unknown is therefore
            // never the mix at index 7, and it is not redrawn here while it is 0 or more.
            if (k == 8 && _flUnknown < 0) _flUnknown = UnityEngine.Random.Range(0, 7);      // the answer is set ONCE, when the sample is asked for
            _flPick = k;
            MarkChoice(_flPills, k);
            // The question comes back only when there is no unknown flow, or the current one is
            // over.
            if (_flUQ == null || _flUQ.Over)       // the stage goes back to the question once it has the answer, not after every taste
                if (_flQ != null) QShow(_flQ);
            if (_flSel) _flSel.localPosition = FlDishAt(k) + new Vector3(0f, .03f, 0f);
            FlUI();
        }
        private void FlMove(System.Action arrive, params Vector3[] pts)
        {
            // The path always starts at the wire's current position, so a new move never jumps.
            _flPath.Clear(); _flPath.Add(_flWire.localPosition); _flPath.AddRange(pts);  // always from where the wire actually is
            _flPathI = 0; _flPathT = 0f; _flArrive = arrive;
            // Busy blocks FlChoose until arrival. A hot value of -1 returns the flame to its idle
            // colour.
            _flBusy = true; _flHot = -1; FlUI();
        }
        // Cleaning: the wire goes into the acid, then back over the burner, and arrives clean
        private void FlDoClean()
        {
            // The callback runs on arrival at the acid. It clears the heat and starts the second
            // leg, which leaves the wire over the burner.
            FlMove(() => { _flHeat = 0f; FlMove(() =>
            {
                // A hot value of -2 is negative, so the flame stays idle after cleaning even
                // though the wire is at the burner.
                _flClean = true; _flResidue = -1; _flLoad = -1; _flHot = -2; _flBusy = false;
                Note(_flMsg, "তার গাঢ় HCl-এ ডুবিয়ে শিখায় ধরা হলো: শিখায় আর কোনো রং আসছে না, তার <b>পরিষ্কার</b>। এবার লবণে ডোবান।", 0); FlUI();
            }, FlFlameAt + new Vector3(0f, .3f, 0f), FlFlameAt); },   // rise out, then back over the burner
            FlAcidAt + new Vector3(0f, 1f, 0f), FlAcidAt + new Vector3(0f, -.2f, 0f));
        }
        // Dipping loads the chosen salt on the tip; a tip that was not cleaned keeps the previous salt as residue
        private void FlDoDip()
        {
            var over = FlDishAt(_flPick) + new Vector3(0f, .08f, 0f);
            FlMove(() =>
            {
                // the tip keeps the salt it was carrying before this one: dip again without cleaning and both ship out, in one mixed colour
                if (!_flClean && _flLoad >= 0) _flResidue = _flLoad;
                _flLoad = _flPick; _flClean = false; _flBusy = false;
                TintColor(_flTipR, _flPick == 6 ? Hex("3fc1a5") : Hex("f1f3f5"));
                Note(_flMsg, (_flPick == 8 ? "অজানা নমুনা" : FlSalt[_flPick]) + " তারের মাথায় লাগানো হলো। এবার শিখায় ধরুন।" + (_flResidue >= 0 ? " <color=#FF8787>তবে তারে আগের লবণও লেগে আছে!</color>" : ""), 0);
                FlUI();
            }, over + new Vector3(0f, .9f, 0f), over);
        }
        private void FlDoHeat()
        {
            if (_flLoad < 0) { ShowResult("তারে কোনো লবণ লাগানো নেই। আগে \"লবণে ডোবান\" চাপুন।", 2); return; }
            FlMove(() =>
            {
                _flHot = _flLoad;
                // Mixing compares the real metals. Dipping the same salt twice, or the unknown
                // that is secretly that salt, is not a mix.
                _flMixHot = _flResidue >= 0 && FlReal(_flResidue) != FlReal(_flLoad);   // what the tip carried when it met THIS salt
                _flHeat = 0f; _flJump = 0f; _flBusy = false;
                // This resolves the unknown dish to its secret index, which is then the quiz's
                // correct option. The option order must match the salt indices 0 to 6.
                int r = FlReal(_flHot);
                if (_flMixHot)
                    Note(_flMsg, "<b>মিশ্র রং!</b> তার অপরিষ্কার ছিল, তাই আগের লবণের রংও মিশে গেছে। আগে তার পরিষ্কার করুন, তারপর আবার পরীক্ষা করুন।", 2);
                else if (_flHot == 8)
                {
                    _flUQ = NewFlow(_flAsk, _flMsg,
                        "চিনে ফেলেছেন! আরেকটা অজানা নমুনা নিয়ে আবার চেষ্টা করুন।", () => FlUI(),    // fires only for the sample that was heated, so its answer is that sample's
                        new Qs { q = "শিখার রং দেখে বলুন: অজানা লবণে কোন ধাতু আছে?",
                            o = new[] { "Li", "Na", "K", "Ca", "Sr", "Ba", "Cu" }, c = r,
                            how = "শিখার রংটা ভালো করে দেখুন।",
                            ex = "এটা ছিল <b>" + FlSalt[r] + "</b>: শিখার রং " + FlName[r] + "।" });
                    QRestart(_flUQ);
                    Note(_flMsg, "রংটা ভালো করে দেখে বাঁয়ের প্রশ্নে ধাতুটা বেছে নিন।", 0);
                }
                else
                {
                    _flSeen.Add(r);
                    // The cobalt sighting is recorded only for the mix dish, and only while the
                    // glass is up.
                    if (r == 7 && _flCobalt) _flSawCobaltMix = true;   // the two-yellow mix: he was looking through the screen when it read
                    string show = !_flCobalt ? FlName[r]
                        : r == 7 ? "বেগুনি: কোবাল্ট কাচ হলুদ আটকে দিয়েছে, K ধরা পড়ল!"
                        : r == 1 ? "প্রায় কিছুই দেখা যায় না: কোবাল্ট কাচ Na-এর হলুদ আটকে দেয়"
                        : FlName[r] + " (কোবাল্ট কাচে একটু গাঢ়)";
                    // This runs only when row r exists, so a table built with fewer rows is
                    // skipped.
                    if (_flRows.Count > r) SetText(_flRows[r][2], "<color=#" + FlHex[r] + ">" + FlName[r] + "</color>");
                    Note(_flMsg, FlSalt[r] + ": শিখার রং <b>" + show + "</b>।", 1);
                }
                FlUI();
            }, FlFlameAt + new Vector3(.4f, .6f, 0f), FlFlameAt);
        }
        // The flame's colour: idle blue, blending to the heated salt's colour (through the cobalt glass, its filtered one)
        private Color FlFlameColor()
        {
            var idle = new Color(.35f, .55f, 1f, .5f);
            if (_flHot < 0 || _flHeat <= 0f) return idle;
            int r = FlReal(_flHot);
            // With the glass up, the filtered colour is used in place of the bare flame colour.
            var m = Hex(_flCobalt ? FlCobalt[r] : FlHex[r]);
            // The residue's unfiltered colour is blended in half and half.
            if (_flMixHot && _flResidue >= 0) m = Color.Lerp(m, Hex(FlHex[FlReal(_flResidue)]), .5f);
            // Na through the glass overrides everything above, including a mix.
            if (_flCobalt && r == 1) m = Hex("120a20");          // Na through the blue glass: nothing left but the K it flags
            m.a = .95f;
            // Heat from 0 to 1 fades the flame from idle blue to the salt colour.
            return Color.Lerp(idle, m, _flHeat);
        }
        private void FlFresh()
        {
            // Resets the wire to clean and unloaded at its home position, with the tip back to
            // bare wire colour.
            _flLoad = _flResidue = -1; _flHot = -1; _flClean = true;
            _flBusy = false; _flHeat = 0f; _flPath.Clear();
            if (_flWire) _flWire.localPosition = FlWireHome;
            if (_flTipR) TintColor(_flTipR, Hex("adb5bd"));
        }
    }
}
