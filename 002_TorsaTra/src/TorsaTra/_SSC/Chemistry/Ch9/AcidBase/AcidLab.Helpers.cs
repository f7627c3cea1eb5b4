/*
 * Supplies the shared building blocks of the lab: a nucleus of nucleon balls that is built, reset
 * and jiggled; procedural meshes (Catmull-Rom tubes and bowed leaf strips); lit and glass
 * materials; UI pieces such as meters, slider rows and sticky notes that echo verdicts to a 3D
 * result line; a predict-then-check question flow; and a pooled puff effect. Scene pieces read the
 * `_fresh` and `_bake` flags to decide whether a rebuild may overwrite layout and transforms. A
 * `QFlow` carries its state across `QRestart`, `QPick`, `QTick` and `QShow`. The puff pool must be
 * filled by `BuildPuffs` before `PuffAt` or `StepPuffs` can do anything.
 */
using System.Collections.Generic;
using TorsaTra._SSC.Chemistry;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    // ACID & BASE - the ways to detect them.
    public partial class AcidLab : MonoBehaviour
    {
        // A nucleus of nucleons in a ball; protons are spread evenly among the
        // neutrons so the two kinds mix and read as one mass.
        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var list = new List<Nucleon>();
            List<Vector3> p = Slots(count, r);
            for (int i = 0; i < count; i++)
            {
                // A nucleon is a proton when floor(k·protons/count) steps up between i and i+1,
                // which spreads protons evenly. With protons=2 and count=5, the steps fall at i=2
                // and i=4, giving N N P N P.
                bool isP = Mathf.FloorToInt((i+1f)*protons/count) > Mathf.FloorToInt((float)i*protons/count);
                // The "Proton "/"Neutron " name prefix matters, because `ResetNucleus` reads the
                // kind back from it.
                MeshRenderer m = Ball(parent, (isP ? "Proton " : "Neutron ") + (i+1).ToString("00"), r,
                    () => isP ? _pMat : _nMat, true);
                m.transform.localPosition = p[i];
                // Each nucleon's jiggle phase is its index times 1.7, so neighbouring nucleons
                // start at different points of the motion.
                list.Add(new Nucleon { r = m, home = p[i], p = isP, ph = i * 1.7f });
            }
            return list;
        }

        // Restore every nucleon to its true kind/home WITHOUT respawning
        // the renderers.
        void ResetNucleus(List<Nucleon> list, float r)
        {
            foreach (var q in list)
            {
                // Skips renderers that Unity has destroyed.
                if (!q.r) continue;
                // Recovers the original kind from the name, so any change to `p` made during play
                // is undone.
                q.p = q.r.name.StartsWith("Proton");
                q.gone = false; q.flash = 0f;
                q.r.gameObject.SetActive(true);
                q.r.sharedMaterial = q.p ? _pMat : _nMat;
                q.r.transform.localPosition = q.home;
                // Scale is the diameter 2r for a ball of radius r.
                q.r.transform.localScale = Vector3.one * (r * 2f);
                // Uses the same rest emission that `JiggleNucleus` lerps from at flash 0, so a
                // reset nucleon matches an idle one.
                Tint(q.r, q.p ? CProton : CNeutron, q.p ? Hex("5a0012",1f)*0.6f : Hex("101420",1f)*0.6f);
            }
        }

        // Restless enclosed-crowd motion, phase-offset so nucleons never sync.
        // `amp` is in LOCAL units.
        void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (var q in list)
            {
                // Nucleons marked gone are neither moved nor faded.
                if (!q.r || q.gone) continue;
                // Each axis runs at its own frequency (9, 11, 7), so the offset wanders instead of
                // tracing a simple loop. The position is rebuilt from `home` every frame, so it
                // never drifts.
                q.r.transform.localPosition = q.home + new Vector3(
                    Mathf.Sin(t*9f + q.ph), Mathf.Cos(t*11f + q.ph), Mathf.Sin(t*7f + q.ph*2f)) * amp;
                if (q.flash > 0f)
                {
                    // The flash drains at 1.4 per second, so a flash of 1 fades out in about 0.71
                    // s.
                    q.flash = Mathf.Max(0f, q.flash - dt * 1.4f);
                    var c = q.p ? CProton : CNeutron;
                    // As `flash` rises toward 1, the emission moves from the rest value toward a
                    // brighter colour scaled by 2.2.
                    Tint(q.r, c, Color.Lerp(q.p ? Hex("5a0012",1f)*0.6f : Hex("101420",1f)*0.6f, Hex("ff2b55",1f)*2.2f, q.flash));
                }
            }
        }

        // Catmull-Rom — the cubic path through the points.
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // Fetches neighbour points. When closed, the double modulo wraps negative indices too:
            // k=-1 with n=4 gives 3. When open, clamping reuses the end point as its own phantom
            // neighbour.
            Vector3 P(int k)
            {
                return closed
                    ? p[((k % n) + n) % n]
                    : p[Mathf.Clamp(k, 0, n - 1)]; // clamp tangents at the ENDS only
            }
            if (n == 0) return Vector3.zero;
            if (n == 1) return p[0];
            // Worked example, open with n=4: seg=3, and u=0.5 gives f=1.5, so segment i=1 at
            // t=0.5. With u=1, f=3 is clamped to i=2, t=1, which lands exactly on p[3].
            int seg = closed ? n : n - 1;             // closed: one extra segment wraps back to the start
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float f = u * seg;
            int i = Mathf.Min(Mathf.FloorToInt(f), seg - 1);
            float t = f - i;
            Vector3 a = P(i - 1), b = P(i), c = P(i + 1), d = P(i + 2);
            float t2 = t * t, t3 = t2 * t;
            // Catmull-Rom basis: the result equals b at t=0 and c at t=1, with tangents set by the
            // neighbours a and d.
            return 0.5f * (2f*b + (-a + c) * t + (2f*a - 5f*b + 4f*c - d) * t2 + (-a + 3f*b - 3f*c + d) * t3);
        }

        // Swept tube along a polyline — radius lerps from r0 to r1 along the hose.
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides = 8, bool closed = false)
        {
            var v = new List<Vector3>(); var nrm = new List<Vector3>(); var tri = new List<int>();
            Vector3 prevN = Vector3.up;
            // Builds seg+1 rings, so both ends get a ring.
            for (int s = 0; s <= seg; s++)
            {
                float f = s / (float)seg;
                Vector3 c = Spline(pts, f, closed);
                // The tangent comes from a central difference at ±0.01, clamped into [0,1] for
                // open paths. The closed case replaces it on the next line because Spline wraps u
                // there.
                Vector3 tg = Spline(pts, Mathf.Min(1f, f + 0.01f), closed) - Spline(pts, Mathf.Max(0f, f - 0.01f), closed);
                if (closed) tg = Spline(pts, f + 0.01f, true) - Spline(pts, f - 0.01f, true);
                Vector3 T = tg.sqrMagnitude > 1e-10f ? tg.normalized : Vector3.up;
                // T × (prevN × T) projects the previous normal onto the plane perpendicular to T.
                // This carries the frame from ring to ring without sudden twisting.
                Vector3 N = Vector3.Cross(T, Vector3.Cross(prevN, T));   // parallel-transport frame
                // Fallback for when the previous normal is parallel to the tangent and the
                // projection vanishes.
                if (N.sqrMagnitude < 1e-6f) N = Vector3.Cross(T, Mathf.Abs(T.y) < 0.9f ? Vector3.up : Vector3.right);
                N.Normalize(); prevN = N;
                Vector3 B = Vector3.Cross(T, N);
                // Radius varies linearly with the path parameter, from r0 at the start to r1 at
                // the end.
                float r = Mathf.Lerp(r0, r1, f);
                // Each ring has sides+1 vertices; the last one, at 2π, repeats the first position
                // so the seam has its own vertices.
                for (int i = 0; i <= sides; i++)
                {
                    float th = i / (float)sides * Mathf.PI * 2f;
                    Vector3 radial = N * Mathf.Cos(th) + B * Mathf.Sin(th);
                    v.Add(c + radial * r); nrm.Add(radial);
                }
            }
            for (int s = 0; s < seg; s++)
                for (int i = 0; i < sides; i++)
                {
                    // a is vertex i on ring s and b is the same angle on ring s+1, using a ring
                    // stride of sides+1.
                    int a = s * (sides + 1) + i, b = a + sides + 1;
                    tri.Add(a); tri.Add(b); tri.Add(a + 1);
                    tri.Add(a + 1); tri.Add(b); tri.Add(b + 1);
                }
            // UInt32 indices let the tube exceed 65,535 vertices.
            var m = new Mesh { name = "RadTube", indexFormat = IndexFormat.UInt32 };
            m.SetVertices(v); m.SetNormals(nrm); m.SetTriangles(tri, 0);
            m.RecalculateBounds();
            return m;
        }

        // A double-sided leaf strip along local +Y, widest at the base,
        // tapering to a point, bowed by a QUADRATIC.
        static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            var v = new List<Vector3>(); var nrm = new List<Vector3>(); var tri = new List<int>();
            for (int s = 0; s <= seg; s++)
            {
                // Each row holds two vertices (left and right edge) at height ty.
                float ty = len * s / seg;
                // Half-width shrinks with the cube of the height fraction: 1 at the base, 0.875 at
                // mid-height, 0 at the tip.
                float hw = width * 0.5f * (1f - Mathf.Pow(ty / len, 3f));
                // foreN is the forward offset bend·ty²/len. foreS is its slope 2·bend·ty/len,
                // which is used for the normal.
                float foreN = bend * ty * ty / len, foreS = 2f * bend * ty / len;
                // (0,-slope,1) is perpendicular to the curve's tangent (0,1,slope), so the normal
                // follows the bow.
                Vector3 nl = new Vector3(0f, -foreS, 1f).normalized;
                v.Add(new Vector3(-hw, ty, foreN));
                v.Add(new Vector3( hw, ty, foreN));
                nrm.Add(nl); nrm.Add(nl);
            }
            for (int s = 0; s < seg; s++)
            {
                int a = s * 2;
                // Front-facing quad between row s and row s+1, where a is the left vertex of row
                // s.
                tri.Add(a); tri.Add(a + 2); tri.Add(a + 1); tri.Add(a + 1); tri.Add(a + 2); tri.Add(a + 3);
                // The same quad with reversed winding, so the back face also gets triangles.
                tri.Add(a); tri.Add(a + 1); tri.Add(a + 2); tri.Add(a + 1); tri.Add(a + 3); tri.Add(a + 2);
            }
            var m = new Mesh { name = "RadLeaf" };
            m.SetVertices(v); m.SetNormals(nrm); m.SetTriangles(tri, 0);
            m.RecalculateBounds();
            return m;
        }

        // Opaque lit material with culling off, so both faces render.
        Material TwoSided(string key, Color c, float smooth, Color emission)
        {
            // Each shader property is set only when the shader has it. Cull is set to Off and
            // double-sided GI is enabled so both faces render and light.
            return Smooth(Persist("mat_" + key, () => { var m = LitBase(); m.name = key; SetColor(m, c); if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", Matte(smooth, 0f)); if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f); if (m.HasProperty("_Cull")) m.SetFloat("_Cull", (float)CullMode.Off); m.doubleSidedGI = true; SetEmission(m, emission); return m; }), Matte(smooth, 0f));
        }
        // Transparent glass pane, optionally textured.
        Material TexGlass(string key, Color c, Texture tex, float smooth)
        {
            return Smooth(Persist("mat_" + key, () => {
                var m = LitBase(); m.name = key; MakeTransparent(m, false); SetColor(m, c);
                // The texture goes to both `_BaseMap` and `_MainTex` when present, covering
                // shaders that use either name.
                if (tex) { if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex); if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex); }
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", GlassSmooth(smooth));
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                return m; }), GlassSmooth(smooth));
        }

        // Mesh piece: placed on a fresh build, and on every build for pieces
        // that are not kept, unless baking.
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            MeshRenderer m = MeshObj(parent, objName, mesh, mat, scale, keep);
            // On a rebuild, kept pieces keep their current transform. Non-kept pieces are
            // re-placed unless baking.
            if (_fresh || (!keep && !_bake)) { m.transform.localPosition = pos; m.transform.localRotation = rot; m.transform.localScale = scale; }
            return m;
        }

        // Stretches a unit rod from a to b with the given thickness.
        void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            Vector3 d = b - a;
            t.localPosition = (a + b) * 0.5f;
            // The rod's +Y axis is aimed along a→b. A zero-length span falls back to up to avoid
            // normalizing a zero vector.
            t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
            // Y scale is the length: a=(0,0,0) and b=(0,2,0) give position (0,1,0) and scale
            // (thick,2,thick).
            t.localScale = new Vector3(thick, d.magnitude, thick);
        }

        // ───────── shared cores ─────────

        // Sticky note tones: 0 neutral, 1 good, 2 bad.
        void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t) return;
            var box = (t.transform.parent ? t.transform.parent.GetComponent<Image>() : null);
            // Any tone other than 1 or 2 gets the neutral colours.
            if (box) box.color = tone == 2 ? Hex("3a1c1c", 1f) : tone == 1 ? Hex("17301f", 1f) : CAccentSoft;
            // The stroke is a child named "Stroke" of the note's parent.
            var stroke = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (stroke) stroke.GetComponent<Image>().color = tone == 2 ? Fade(CBad, 0.7f) : tone == 1 ? Fade(CGood, 0.7f) : CRim;
        }

        // Shows a message on the sticky note; a verdict is also echoed as a 3D
        // result line and a result toast.
        void Note(TextMeshProUGUI t, string s, int tone = 0)
        {
            if (!t) return;
            bool on = !string.IsNullOrEmpty(s);
            // The note's parent frame is shown only when there is text.
            t.transform.parent.gameObject.SetActive(on);      // hide the sticky frame when empty
            SetText(t, s);
            ToneNote(t, tone);
            // Neutral or empty messages pass "", which clears the 3D result line.
            ResultTo3D(on && tone != 0 ? s : "", tone);
            if (on && tone != 0) ShowResult(s, tone);
        }

        // Hidden 3D result label at `y`, wrapping within `width`.
        TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            var t = Label(parent, "", CGood, 2.3f, "Result Label", false);
            t.transform.localPosition = new Vector3(0f, y, 0f);
            t.textWrappingMode = TextWrappingModes.Normal;
            t.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            t.alignment = TextAlignmentOptions.Center;
            t.gameObject.SetActive(false);
            return t;
        }

        void ResultTo3D(string s, int tone)
        {
            // `_result3D` is hidden whenever the result line changes.
            if (_result3D) _result3D.gameObject.SetActive(false);
            if (!_resultLine) return;
            string one = s;
            // Keeps only the first sentence: "A! B" becomes "A!". It cuts at the first U+0964
            // danda or '!', but only when that mark is neither the first nor the last character.
            int cut = one.IndexOfAny(new[] { '\u0964', '!' });
            if (cut > 0 && cut < one.Length - 1) one = one.Substring(0, cut + 1);
            _resultLine.gameObject.SetActive(!string.IsNullOrEmpty(one));
            if (string.IsNullOrEmpty(one)) return;
            SetText(_resultLine, one);
            // Tone 1 gets one colour; every other tone gets the second.
            _resultLine.color = tone == 1 ? Hex("8ce99a", 1f) : Hex("ff8a80", 1f);
        }

        // ───── horizontal meter: label · rounded trough · value ─────
        // Layout is set up on a fresh build only.
        Meter MakeMeter(Transform parent, string label, Color fill)
        {
            var row = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");
            var L = Txt(row, label, 15, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
            // On rebuilds the label's layout settings are left as they are.
            if (_fresh)
            {
                var le = Get<LayoutElement>(L.gameObject);
                le.minWidth = le.preferredWidth = 122f;
                L.textWrappingMode = TextWrappingModes.Normal;
            }
            Image trough = Plain(row, "Bar", new Color(1,1,1,0.12f), 0f, 14f, 7f);
            if (_fresh) Flex(trough.gameObject, 1f);
            var fillRt = UiRect("Fill", trough.transform, true);
            bool fresh = _fresh;
            var ff = Get<Image>(fillRt.gameObject);
            if (fresh)
            {
                // The fill starts stretched across the whole trough; `SetMeter` later narrows
                // `anchorMax.x` to the fraction.
                fillRt.anchorMin = Vector2.zero; fillRt.anchorMax = new Vector2(1f, 1f);
                fillRt.offsetMin = fillRt.offsetMax = Vector2.zero;
                ff.sprite = Round; ff.type = Image.Type.Sliced; ff.pixelsPerUnitMultiplier = 128f/28f;
                ff.color = fill; ff.raycastTarget = false;
            }
            var V = Txt(row, "", 15, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
            if (_fresh)
            {
                var ve = Get<LayoutElement>(V.gameObject);
                ve.minWidth = ve.preferredWidth = 54f;
                V.textWrappingMode = TextWrappingModes.NoWrap;
            }
            // The returned Meter holds the fill rect, its image and the value text that `SetMeter`
            // updates.
            return new Meter { fill = fillRt, fillImg = ff, value = V };
        }

        static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || !m.fill) return;
            // The fraction is clamped to 0..1.
            f = Mathf.Clamp01(f);
            var want = new Vector2(f, 1f);
            // Anchors are written only when they differ, so unchanged frames do not touch the
            // RectTransform.
            if (m.fill.anchorMax != want) m.fill.anchorMax = want;
            // Fractions at or below 0.005 hide the fill: 0.004 is hidden, 0.01 is shown.
            bool show = f > 0.005f;
            if (m.fill.gameObject.activeSelf != show) m.fill.gameObject.SetActive(show);   // an empty bar is hidden
            if (m.value && !SameText(m.value, text)) m.value.text = Shaped(m.value, text); // reshape only when the text changes
        }

        /// <summary>
        /// For example, 0.456 becomes 45.6, rounds to 46, is passed through `AcidContent.Bn`, and
        /// gets "%" appended. Inputs outside 0..1 are clamped first.
        /// </summary>
        static string BnPct(float f) => AcidContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";

        // Slider with a label/value head row above it.
        TMPro.TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s,
            float min, float max, Color fill, UnityEngine.Events.UnityAction<float> change)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
            var L = Txt(row, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
            if (_fresh) Flex(L.gameObject, 1f);           // grow so the value hugs the slider's right edge
            var V = Txt(row, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
            if (_fresh) V.textWrappingMode = TextWrappingModes.NoWrap;
            // The slider is added to `parent` after the head row, so it sits beneath it. The
            // caller receives the value label as the return value and the slider through `s`.
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return V;
        }

        // Info block with an optional section header.
        RectTransform Block(Transform parent, string objName, string title)
        {
            var block = InfoBlock(parent, objName);
            if (!string.IsNullOrEmpty(title)) SectionHeader(block, title, "");
            return block;
        }

        // Pill on/disabled state in one call.
        void ButtonState(Pill p, bool on, bool disabled) { SetPillOn(p, on); SetPillDisabled(p, disabled); }

        // ───── multiple-choice engine: ASK → check → verdict ─────
        // The learner predicts first; once the question's check holds, the
        // verdict is revealed, and after a short wait the next question follows.
        QFlow NewFlow(Ask ask, TextMeshProUGUI msg, string fin, System.Action changed, params Qs[] list)
        {
            // The flow starts with default state; call `QRestart` to reset it and draw the first
            // question.
            return new QFlow { ask = ask, msg = msg, fin = fin, changed = changed, list = list };
        }

        void QRestart(QFlow f)
        {
            if (f == null) return;
            // pick = -1 means no prediction yet. rev = false means the verdict is still hidden.
            f.i = 0; f.pick = -1; f.rev = false; f.tA = f.tWait = 0f;
            QShow(f);
        }

        void QShow(QFlow f)
        {
            if (f == null || f.ask == null) return;
            // Once all questions are done, the final screen shows `fin` and no options.
            if (f.Over) { ShowAsk(f.ask, "সব অনুমান যাচাই শেষ!", f.fin, null, -1, -1); return; }
            var cq = f.Cur;
            // The counter is 1-based: i=0 of 3 shows 1/3, passed through `AcidContent.Bn`.
            string sub = "আগে অনুমান করুন · " + AcidContent.Bn(f.i + 1) + "/" + AcidContent.Bn(f.list.Length);
            // After reveal, the correct option `c` and the learner's pick are both passed for
            // display.
            if (f.rev) { ShowAsk(f.ask, sub, cq.q, cq.o, cq.c, f.pick); return; }
            ShowAsk(f.ask, sub, cq.q, cq.o, -1, -1);
            // Before reveal, the chosen option stays lit and every option button is disabled so
            // the prediction cannot change.
            if (f.pick >= 0) for (int k = 0; k < f.ask.opts.Count; k++) { SetPillOn(f.ask.opts[k], k == f.pick); if (f.ask.opts[k].button) f.ask.opts[k].button.interactable = false; }
        }

        void QPick(QFlow f, int k)
        {
            // A second pick, or a pick after the end, is ignored.
            if (f == null || f.Over || f.pick >= 0) return;
            f.pick = k; f.tA = 0f;
            QShow(f);
            Note(f.msg, "অনুমান জমা হলো। এবার যাচাই করুন: " + f.Cur.how, 0);
            f.changed?.Invoke();
        }

        void QTick(QFlow f, float dt)
        {
            if (f == null || f.Over) return;
            // During the wait after a verdict, the timer counts down. When it reaches zero, the
            // flow moves to the next question and clears the pick and reveal.
            if (f.tWait > 0f)                       // dwell on the end note, then advance
            {
                f.tWait -= dt;
                if (f.tWait > 0f) return;
                f.i++; f.pick = -1; f.rev = false;
                QShow(f);
                f.changed?.Invoke();
                return;
            }
            // There is nothing to check before a pick is made or while a verdict is already shown.
            if (f.pick < 0 || f.rev) return;
            f.tA += dt;
            var c = f.Cur;
            // Without a `chk`, the verdict is revealed on the first tick after the pick.
            if (c.chk != null && !c.chk()) return;  // wait until the check holds
            f.rev = true;
            // `hit` decides the green or red note and whether `Celebrate` runs.
            bool hit = (f.pick == c.c);
            QShow(f);
            Note(f.msg, (hit ? "<b>ঠিক অনুমান!</b> " : "<b>অনুমান মেলেনি।</b> ") + c.ex, hit ? 1 : 2);
            if (hit) Celebrate(new Vector3(0f, 1.2f, 0f));
            c.after?.Invoke();
            // The wait lasts at least 0.5 s: a question with wait 0 still waits 0.5 s.
            f.tWait = Mathf.Max(0.5f, c.wait);
            f.changed?.Invoke();
        }

        // Guide card and pointer for the current step.
        void QGuide(QFlow f)
        {
            if (f == null) return;
            if (f.Over) { Guide(new[] { "সব অনুমান যাচাই শেষ" }, 1); PointAll(null, null); return; }
            var c = f.Cur;
            var steps = new[] { "ওপরের প্রশ্নের উত্তর দিন", c.how, "ফলাফল পড়ুন" };
            // The guide highlights step 0 with the option buttons before a pick, step 1 with the
            // question's dock and panel targets while checking, and step 2 once the verdict is
            // shown.
            if (f.pick < 0) { Guide(steps, 0); PointPanel(AskTargets(f.ask, c.o.Length)); }
            else if (!f.rev) { Guide(steps, 1); PointAll(c.dock?.Invoke(), c.panel?.Invoke()); }
            else { Guide(steps, 2); PointAll(null, null); }
        }

        static RectTransform[] AskTargets(Ask a, int n)
        {
            var list = new List<RectTransform>();
            // Collects at most n targets, and only option buttons that exist and are active.
            if (a != null) for (int k = 0; k < n && k < a.opts.Count; k++)
                if (a.opts[k].button && a.opts[k].button.gameObject.activeSelf)
                    list.Add((RectTransform)a.opts[k].button.transform);
            return list.ToArray();
        }

        // A pool of cheap puff spheres that drift, grow and fade.
        void BuildPuffs(Transform parent, int n)
        {
            var root = Node("Puffs", parent, false).transform;
            var m = Unlit("puff", Color.white, false, null, true);
            for (int i = 0; i < n; i++)
            {
                // Every puff shares the one material `m`, and each starts inactive.
                var r = Ball(root, "Puff", 0.5f, () => m, false);
                var mf = r.GetComponent<MeshFilter>(); if (mf) mf.sharedMesh = AtomMesh;
                r.gameObject.SetActive(false);
                _puffs.Add(new Puff { r = r });
            }
        }

        void PuffAt(Vector3 p, Vector3 v, Color c, float size, float life,
            float drag = 0.99f, float grow = 1.6f)
        {
            if (_puffs.Count == 0) return;
            Puff slot = null;
            // Searches from the cursor for an inactive slot.
            for (int i = 0; i < _puffs.Count && slot == null; i++)
            {
                var q = _puffs[(_puffNext + i) % _puffs.Count];
                if (!q.on) slot = q;
            }
            // If all slots are busy, the puff at the cursor is reused.
            if (slot == null) slot = _puffs[_puffNext % _puffs.Count];
            // The cursor advances by one per call, whichever slot was taken. In a pool of 4 with
            // the cursor at 1 and slots 1 and 2 busy, slot 3 is used and the cursor moves to 2.
            _puffNext = (_puffNext + 1) % _puffs.Count;
            if (!slot.r) return;
            slot.on = true; slot.v = v; slot.c = c;
            slot.size = size; slot.life = slot.max = life; slot.drag = drag; slot.grow = grow;
            slot.r.transform.localPosition = p; slot.r.transform.localScale = Vector3.one * size;
            slot.r.gameObject.SetActive(true);
            TintColor(slot.r, c);
        }

        // Advances the puffs by dt; dt may legitimately be 0.
        void StepPuffs(float dt)
        {
            // With dt of zero or less, nothing changes, so paused frames leave puffs untouched.
            if (dt <= 0f) return;
            foreach (var q in _puffs)
            {
                if (!q.on || !q.r) continue;
                q.life -= dt;
                // Expired puffs are switched off and become free for `PuffAt` again.
                if (q.life <= 0f) { q.on = false; q.r.gameObject.SetActive(false); continue; }
                q.r.transform.localPosition += q.v * dt;
                // Drag is given per 1/60 s frame and scaled to dt: with drag 0.99 and dt=1/30,
                // velocity is multiplied by 0.99², which is 0.9801.
                q.v *= Mathf.Pow(q.drag, dt * 60f);
                float t = q.life / q.max;
                // Scale grows from size at birth to size·(1+grow) at death; the default grow of
                // 1.6 ends at 2.6×.
                q.r.transform.localScale = Vector3.one * (q.size * (1f + q.grow * (1f - t)));
                // Alpha stays full until the remaining-life fraction t drops below 1/1.6 (0.625),
                // then falls linearly to 0.
                TintColor(q.r, Fade(q.c, Mathf.Min(1f, t * 1.6f)));
            }
        }

        void ClearPuffs()
        {
            foreach (var q in _puffs)
            {
                q.on = false;
                if (q.r) q.r.gameObject.SetActive(false);
            }
        }

        // Table-kit pieces on shared primitive meshes.
        MeshRenderer Box(Transform parent, string objName, Material mat, Vector3 pos, Vector3 scale) { return Solid(parent, objName, BoxMesh, mat, pos, scale, Quaternion.identity, false); }
        /// <summary>
        /// `keep` is false, so these pieces are re-placed on every build that is not baking.
        /// </summary>
        MeshRenderer Cyl(Transform parent, string objName, Material mat, Vector3 pos, Vector3 scale, Quaternion rot) { return Solid(parent, objName, CylMesh, mat, pos, scale, rot, false); }
        void Rods(Transform parent, string objName, Material mat, float thick, params Vector3[] pts)
        {
            // One cylinder per consecutive pair of points; fewer than two points draw nothing.
            for (int i = 0; i < pts.Length - 1; i++)
            {
                MeshRenderer seg = MeshObj(parent, objName, CylMesh, mat, Vector3.one, false);
                Rod(seg.transform, pts[i], pts[i + 1], thick);
                // Joint balls go only at interior points, which hides the seams where segments
                // meet.
                if (i != 0) Ball(parent, objName + " Joint", thick * 0.5f, () => mat, false).transform.localPosition = pts[i];
            }
        }
        // Always-on 3D tag, placed on a fresh build.
        TextMeshPro Tag3D(Transform parent, string text, Color c, float size, Vector3 pos)
        {
            // Text size is scaled by 1.3, and position is set only on a fresh build.
            TextMeshPro t = Label(parent, text, c, size * 1.3f, "Tag", false);
            if (_fresh) t.transform.localPosition = pos;
            return t;
        }
        MeshRenderer Glowing(Transform parent, string objName, float r, Color c, float emission)
        {
            // The material key includes the colour key, so balls of the same colour look up the
            // same material key.
            MeshRenderer m = Ball(parent, objName, r, () => Lit("glowball_" + Key(c), c, 0.6f, 0f, c * emission), false);
            var mf = m.GetComponent<MeshFilter>(); if (mf) mf.sharedMesh = AtomMesh;
            return m;
        }

        // ───────── small math helpers ─────────
        static float Ease01(float t) { return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f; }
        // Local-space point at arc-length s along a polyline.
        static Vector3 Along(IList<Vector3> pts, float s, out float total)
        {
            // First pass sums the total length of the polyline.
            total = 0f;
            for (int i = 0; i < pts.Count - 1; i++) total += Vector3.Distance(pts[i], pts[i + 1]);
            if (total <= 0f) return pts[0];
            // Wraps s into [0,total), including negative values: with total 10, s=-3 becomes 7.
            s = ((s % total) + total) % total;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                float d = Vector3.Distance(pts[i], pts[i + 1]);
                // Walks the segments, subtracting each length until s falls inside one, then lerps
                // within it.
                if (s <= d) return Vector3.Lerp(pts[i], pts[i + 1], s / d);
                s -= d;
            }
            return pts[pts.Count - 1];
        }

        void ClearGsRefs()
        {
            // The row list is cleared in place rather than replaced; every other cached reference
            // is set to null.
            _gsRows.Clear();
            _gsPills = null; _gsAsk = null;
            _gsAdd = _gsSplintBtn = _gsLime = _gsFresh = null;
            _gsQ = null;
            _gsFizzA = _gsFizzB = null; _gsA = _gsB = null;
            _gsSplintFlame = _gsBurner = null;
        }
    }
}
