/*
 * Builds the animated reaction scene and the UI and 3D props around it. ReactorLoad turns the
 * reaction's species strings into reactant and product molecules and lays them out with Arrange.
 * ReactorPlay pairs each product atom with the nearest unused reactant atom of the same element
 * and prepares a hidden flying copy of it. ReactorUpdate is then stepped every frame with dt and
 * advances R.t through four phases: seek jitter up to 0.8 s, a one-time break, a curved flight up
 * to 2.6 s, and a finish that reveals the products and calls R.onDone. The remaining methods build
 * answer cards, pill choices, graph labels and lab objects (beaker, tube, flame, thermometer,
 * dropper, ions), and map a pH value to a colour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    public partial class ReactionLab
    {
        // ---------- reaction playback: seek -> break -> fly -> land -> spectate ----------
        bool ReactorPlay(Reactor R)
        {
            // Returning false tells the caller the request was ignored, so the playback already in
            // progress keeps its clock and fliers.
            if (R.Running) return false;          // already in motion
            // After a finished run the reactants are hidden and the products are shown.
            // ReactorReset rebuilds both lists from R.rx, so matching starts again from the
            // original layout.
            if (R.done) ReactorReset(R);          // played before: start over
            // match every product atom to a reactant atom of the same element (nearest first)
            var srcs = new List<KeyValuePair<MolAtom, Vector3>>();
            // and remember each source atom's size relative to the reactor root
            var srsc = new List<float>();
            // Clamping to 1e-4 keeps the divisions below finite if the root is collapsed. Dividing
            // an atom's lossy scale by the root's turns it into a root-relative size. For example,
            // atom 0.3 under root 1.5 gives 0.2.
            float gs0 = Mathf.Max(1e-4f, R.root.lossyScale.x); // renderer scale -> transform scale
            foreach (var m in R.re)
                foreach (var a in m.atoms)
                {
                    // Positions are stored in R.root's local space so they can be compared with
                    // product positions in the same space and later written straight to a flier's
                    // localPosition.
                    srcs.Add(new KeyValuePair<MolAtom, Vector3>(a,
                        R.root.InverseTransformPoint(a.r.transform.position)));
                    // srsc stays parallel to srcs by index, so srsc[best] is the size of the atom
                    // at srcs[best].
                    srsc.Add(a.r.transform.lossyScale.x / gs0);
                }
            // used holds indexes into srcs that are already claimed, so each reactant atom feeds
            // at most one product atom.
            var used = new HashSet<int>();
            R.fly.Clear();
            foreach (var m in R.pr)
                foreach (var a in m.atoms)
                {
                    var tp = R.root.InverseTransformPoint(a.r.transform.position);
                    float ts = a.r.transform.lossyScale.x / gs0;
                    // Greedy nearest match. best stays -1 when no unused reactant atom has element
                    // a.e. Squared distances keep the same ordering without a square root. Product
                    // atoms earlier in R.pr claim first: with same-element reactants at distances
                    // 1 and 2, the first product takes the one at distance 1 and the next gets the
                    // other.
                    int best = -1; float bd = 1e9f;
                    for (int i = 0; i < srcs.Count; i++)
                    {
                        if (used.Contains(i) || srcs[i].Key.e != a.e) continue;
                        float d = (srcs[i].Value - tp).sqrMagnitude;
                        if (d < bd) { bd = d; best = i; }
                    }
                    if (best >= 0) used.Add(best);
                    // A matched flier changes colour from the reactant atom's to the product
                    // atom's. An unmatched one stays in the product colour throughout.
                    var col = best >= 0 ? srcs[best].Key.c : a.c;
                    var ar = AtomL(R.root, a.e, ts * 0.50f, out var al);
                    // An unmatched atom has no source, so it drops in from 3 units above its
                    // target and grows from scale 0.02. A matched atom starts at its reactant's
                    // position and size.
                    var fly = new Fly
                    {
                        r = ar, l = al,
                        from = best >= 0 ? srcs[best].Value : tp + new Vector3(0f, 3f, 0f),
                        s0 = best >= 0 ? srsc[best] : 0.02f / 1f, to = tp, c0 = col, c1 = a.c, s1 = ts,
                    };
                    // The start pose is set now, so the first frame it is visible already sits on
                    // the reactant atom.
                    ar.transform.localPosition = fly.from;
                    ar.transform.localScale = Vector3.one * fly.s0;
                    // The second argument is a dim copy of the colour at 5% strength.
                    // ReactorUpdate passes the same ratio while recolouring in flight.
                    Tint(ar, col, col * 0.05f);
                    // Fliers stay hidden until the break step shows them, at the moment the
                    // reactant molecules are hidden.
                    ar.gameObject.SetActive(false);
                    if (al) al.gameObject.SetActive(false);
                    R.fly.Add(fly);
                }
            // broke = false makes the break step run exactly once, on the first update at or after
            // 0.8 s.
            R.t = 0f; R.done = false; R.broke = false;
            return true;
        }

        /// <summary>
        /// Converts a world position into _view's local space. The burst effects are placed with
        /// it.
        /// </summary>
        Vector3 VL(Transform t) => _view.InverseTransformPoint(t.position); // beaker-local

        void ReactorUpdate(Reactor R, float dt)
        {
            // With no reaction loaded there is nothing to animate or idle.
            if (R.rx == null) return;
            // This branch also runs after a finished play, so products flagged to fall keep
            // sinking in Idle.
            if (!R.Running)
            {
                foreach (var m in R.re) Idle(m, dt);
                foreach (var m in R.pr) Idle(m, dt);
                return;
            }
            // t accumulates over frames. Below 0.8 s is seek, below 2.6 s is flight, and the
            // finish block runs on the first frame at or past 2.6 s.
            R.t += dt;
            float t = R.t;
            // seek: reactants jitter toward the centre
            if (t < 0.8f)
            {
                // Each frame re-places a molecule at home plus a fresh random offset instead of
                // adding to the last one, so nothing drifts. The amplitude ramps linearly from 0
                // to 0.05 at t = 0.8.
                foreach (var m in R.re)
                    m.g.localPosition = m.home + RndV(-1f, 1f) * (0.05f * t / 0.8f);
                return;
            }
            if (!R.broke)
            {
                // The latch is set first so the bursts and visibility swaps below happen once per
                // play, not every frame.
                R.broke = true;
                foreach (var m in R.re)
                {
                    // Each reactant bursts at its beaker-local position, then hides. From here the
                    // fliers stand in for its atoms.
                    Burst(VL(m.g), Hex("ffd43b"), 8, 1.2f, 0.12f, 0.4f);
                    m.g.gameObject.SetActive(false);
                }
                foreach (var f in R.fly)
                {
                    f.r.gameObject.SetActive(true);
                    if (f.l) f.l.gameObject.SetActive(true);
                }
            }
            float dur = 2.6f;
            if (t < dur)
            {
                // The flight is eased over t = 0.8 to 2.4. e stays at 1 for any time left before
                // 2.6 s, so atoms rest on their targets until the products take over.
                float e = Smooth(Mathf.Clamp01((t - 0.8f) / 1.6f));
                foreach (var f in R.fly)
                {
                    // A quadratic Bézier with the control point 1.1 above the midpoint. At e = 0.5
                    // the atom sits at 0.25·from + 0.5·c + 0.25·to, which is the midpoint raised
                    // by 0.55.
                    var c = Vector3.Lerp(f.from, f.to, 0.5f) + new Vector3(0f, 1.1f, 0f); // arc via control point
                    f.r.transform.localPosition = f.from * ((1f - e) * (1f - e))
                        + c * (2f * e * (1f - e)) + f.to * (e * e);
                    // Colour and scale follow the same eased e as position, so an atom reaches the
                    // product colour and size as it lands.
                    var col = Color.Lerp(f.c0, f.c1, e);
                    Tint(f.r, col, col * 0.05f);
                    f.r.transform.localScale = Vector3.one * Mathf.Lerp(f.s0, f.s1, e);
                }
                return;
            }
            foreach (var f in R.fly)
            {
                // Both the label and the sphere of every flier are removed before the list is
                // emptied, so no orphan objects remain in the scene.
                if (f.l) Zap(f.l.gameObject);
                if (f.r) Zap(f.r.gameObject);
            }
            R.fly.Clear();
            // Spaces in R.rx.ppt are turned into commas before ParseSp reads it.
            var ppt = ParseSp(R.rx.ppt.Replace(' ', ','));
            foreach (var m in R.pr)
            {
                m.g.gameObject.SetActive(true);
                Burst(VL(m.g), Hex("8ce99a"), 10, 1.4f, 0.12f, 0.5f);
                // A product whose species m.sp appears among the parsed keys is flagged to fall
                // toward y = -1.9. Idle then eases it down. A repeated key just sets the same
                // values again.
                foreach (var kv in ppt) if (kv.Key == m.sp) { m.fall = true; m.fy = -1.9f; }
            }
            // done is set before onDone runs, so the callback already sees a finished reactor. A
            // later ReactorPlay will reset first.
            R.done = true;
            if (R.onDone != null) R.onDone();
        }

        void Idle(Mol m, float dt)
        {
            // Missing or inactive molecules are skipped, which covers products before they form
            // and reactants after the break.
            if (!m.g || !m.g.gameObject.activeSelf) return;
            if (m.fall)
            {
                // Each frame, y closes a fraction min(1, 1.5·dt) of the gap to fy. At 60 fps that
                // is 2.5% per frame. The clamp keeps a long frame from overshooting. Falling
                // molecules do not spin.
                var lp = m.g.localPosition; lp.y = Mathf.Lerp(lp.y, m.fy, Mathf.Min(1f, dt * 1.5f));
                m.g.localPosition = lp; return;
            }
            // spinSpeed is converted from radians to degrees, so each molecule turns spinSpeed
            // radians per second about its own y axis.
            m.g.Rotate(0f, dt * spinSpeed * Mathf.Rad2Deg, 0f, Space.Self);
        }

        // ---------- reactor: the input molecules as loose rest-grids, A left / B right ----------
        void ReactorLoad(Reactor R, Rx rx)
        {
            ReactorClear(R);
            R.rx = rx;
            // ParseSp yields species with counts, and each count becomes that many molecules.
            // Reactants get rx.cre and products get rx.cpr.
            foreach (var kv in ParseSp(rx.re))
                for (int k = 0; k < kv.Value; k++) R.re.Add(MkMol(R.root, kv.Key, rx.cre));
            foreach (var kv in ParseSp(rx.pr))
                for (int k = 0; k < kv.Value; k++) R.pr.Add(MkMol(R.root, kv.Key, rx.cpr));
            float x = R.cx;
            // Even takes every second item starting at k. k = 0 gives indexes 0, 2, 4 and k = 1
            // gives 1, 3, 5, so three reactants split two left and one right.
            List<Mol> Even(List<Mol> l, int k) { var r = new List<Mol>(); for (int i = k; i < l.Count; i += 2) r.Add(l[i]); return r; }
            // "merge" needs at least two reactants. With one it falls through to the default
            // left/right layout. The side groups sit 0.30 further out than the default ±cx.
            if (rx.lay == "merge" && R.re.Count > 1)
            {
                Arrange(R, Even(R.re, 0), -x - 0.30f);
                Arrange(R, Even(R.re, 1), x + 0.30f);
                Arrange(R, R.pr, 0f);       // the result, centred
            }
            else if (rx.lay == "split" && R.pr.Count > 1)
            {
                // "split" mirrors "merge": reactants centred, products alternated to the two
                // sides. It needs at least two products.
                Arrange(R, R.re, 0f);
                Arrange(R, Even(R.pr, 0), -x - 0.30f);
                Arrange(R, Even(R.pr, 1), x + 0.30f);
            }
            else if (rx.lay == "same")      // the reaction changes nothing: same beaker
            {
                // Both groups share the centre. This works because the products stay hidden until
                // the finish step shows them.
                Arrange(R, R.re, 0f);
                Arrange(R, R.pr, 0f);
            }
            else
            {
                // Default layout: reactants on the left at -cx, products on the right at +cx.
                Arrange(R, R.re, -x);
                Arrange(R, R.pr, x);
            }
            // Products stay hidden here. ReactorUpdate's finish step is what activates them.
            foreach (var m in R.pr) m.g.gameObject.SetActive(false); // appear only when they form
        }
        /// <summary>
        /// Rebuilds every molecule from the stored reaction. It does nothing when no reaction has
        /// been loaded.
        /// </summary>
        void ReactorReset(Reactor R) { if (R.rx != null) ReactorLoad(R, R.rx); }

        // Every cell of a grid carries its own molecule; each is centred in
        // its own cell.
        static void Arrange(Reactor R, List<Mol> list, float x0)
        {
            // near-square grid centred on its anchor, one shared scale for the
            // whole group so it fits the zone.
            int n = list.Count; if (n == 0) return;
            // Near-square grid. For example, n = 5 gives 3 columns and 2 rows, and n = 4 gives 2
            // by 2.
            int cols = Mathf.CeilToInt(Mathf.Sqrt(n)), rows = Mathf.CeilToInt((float)n / cols);
            // The largest molecule radius sets one cell pitch px = 2·rad + 0.5 for every cell, so
            // cells never overlap.
            float rad = 0f; foreach (var x in list) rad = Mathf.Max(rad, x.rad);
            float px = 2f * rad + 0.5f;
            // The shared scale fits the grid into 4.2 by 3.8 units and is capped at 1.5. For
            // example, rad 0.5 and n = 5 give px 1.5, width factor 4.2/4.5 = 0.93 and height
            // factor 3.8/3.0 = 1.27, so f = 0.93.
            float f = Mathf.Min(1.50f, Mathf.Min(4.2f / (cols * px), 3.8f / (rows * px)));
            for (int i = 0; i < n; i++)
            {
                int c = i % cols, r = i / cols;
                var m = list[i];
                // Offsets are centred on the anchor. Rows are negated so index 0 is top-left.
                // Spacing is scaled by f to match the molecule scale.
                m.g.localPosition = new Vector3(x0 + (c - (cols - 1) * 0.5f) * px * f,
                    -(r - (rows - 1) * 0.5f) * px * f, 0f);
                m.g.localScale = Vector3.one * f;
                // home records the grid slot, so the seek jitter in ReactorUpdate centres on it.
                m.home = m.g.localPosition;
                // The random tilt is not stored in home, so a reload gives a new tilt.
                m.g.localRotation = Quaternion.Euler(Rnd(-23f, 23f), Rnd(0f, 360f), Rnd(-17f, 17f));
            }
        }

        // ---------- answer cards ----------
        Ask MakeAsk(Transform parent, string objName, int count, Action<int> pick)
        {
            // The card stacks an eyebrow, a question text and a flow of count option pills. pick
            // goes to PillFlow for the pill clicks.
            var card = Card(parent, objName,
                CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            var eb = Txt(card, "আগে অনুমান করুন", 15f, CGold, FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Eyebrow");
            // lineSpacing is forced to 0 only when _fresh is set. Otherwise the text keeps its
            // current value.
            if (_fresh) eb.lineSpacing = 0f;
            var q = InfoText(card, "", 17f, CInk, "Question");
            var opts = PillFlow(card, "Options", count, 1, 17f, pick);
            return new Ask { card = card, eyebrow = eb, q = q, opts = opts };
        }

        void ShowAsk(Ask a, string eyebrow, string q, string[] opts, int right, int picked)
        {
            if (a == null) return;
            // A null or empty question hides the whole card, while the texts below are still
            // written.
            bool has = !string.IsNullOrEmpty(q);
            a.card.gameObject.SetActive(has);
            SetText(a.eyebrow, eyebrow);
            SetText(a.q, q);
            int n = opts == null ? 0 : opts.Length;
            // Only the first n pills are shown and labelled. If opts has more entries than there
            // are pills, the extras are ignored.
            for (int i = 0; i < a.opts.Count; i++)
            {
                bool on = i < n;
                a.opts[i].button.gameObject.SetActive(on);
                if (on) SetPillText(a.opts[i], opts[i]);
            }
            // picked >= 0 means an answer was given. The same test switches the stroke from a
            // faded accent to CRim.
            MarkPills(a.opts, picked >= 0, right, picked);
            var st = a.card.Find("Stroke");
            if (st) st.GetComponent<Image>().color = picked >= 0 ? CRim : Fade(CAccent, 0.8f);
        }

        // Labelled overview modes, one card each in a mode row.
        List<Pill> Modes(Transform parent, string[] names, Action<int> pick)
        {
            Section(parent, "কী দেখবেন");
            var row = ModeRow(parent);
            var k = new List<Pill>();
            for (int i = 0; i < names.Length; i++)
            {
                // Each lambda needs its own copy of the index. Capturing i directly would hand
                // every callback names.Length.
                int idx = i;
                k.Add(ModeCard(row, names[i], -1, () => pick(idx)));
            }
            return k;
        }

        static void MarkModes(List<Pill> l, int m)
        {
            if (l == null) return;
            // Only pill m is turned on. An out-of-range m such as -1 turns every pill off.
            for (int i = 0; i < l.Count; i++) SetPillOn(l[i], i == m);
        }

        // ---------- reusable choice card ----------
        List<Pill> Choices(Transform parent, string title, string[] names, float size, Action<int> pick, out RectTransform box)
        {
            box = VBox(parent, 8f, "Choices");
            Section(box, title);
            var l = PillFlow(box, "Choice Buttons", names.Length, 1, size, pick);
            // Labels are applied in the same order as the pills PillFlow created, so pill i shows
            // names[i].
            for (int i = 0; i < names.Length; i++) SetPillText(l[i], names[i]);
            return l;
        }

        static void MarkChoice(List<Pill> l, int k)
        {
            if (l == null) return;
            for (int i = 0; i < l.Count; i++)
                SetPillOn(l[i], i == k);
        }

        // The rendered card behind pill k.
        RectTransform ChoiceAt(List<Pill> l, int k)
        {
            // Returns null for a null list, an index out of range, or a pill whose button is gone.
            if (l == null || k < 0 || k >= l.Count || !l[k].button) return null;
            return (RectTransform)l[k].button.transform;
        }

        // ---------- labelled graph ----------
        ReactionGraph MakeGraph(Transform parent, string objName, float height)
        {
            var rt = UiRect(objName, parent, true);
            bool fresh = _fresh;
            Get<CanvasRenderer>(rt.gameObject);
            var g = Get<ReactionGraph>(rt.gameObject);
            // Height and raycast settings are applied only when _fresh was set as the graph was
            // fetched.
            if (fresh)
            {
                var le = Get<LayoutElement>(rt.gameObject);
                le.minHeight = le.preferredHeight = height;
                // With raycasting off, the graph does not block pointer events meant for the UI
                // around it.
                g.raycastTarget = false;
            }
            return g;
        }

        // Labels live as children of the graph, positioned relative to each
        // node.
        TextMeshProUGUI GraphText(ReactionGraph g, string objName, float size, Color c)
        {
            var t = Txt(g.transform, "", size, c, FontStyles.Bold,
                TextAlignmentOptions.Center, objName);
            if (_fresh)
            {
                // ignoreLayout keeps any layout group from moving the label. Centre anchors
                // measure anchoredPosition from the graph's centre, which PlaceText sets.
                Get<LayoutElement>(t.gameObject).ignoreLayout = true;
                t.rectTransform.anchorMin = t.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                t.rectTransform.sizeDelta = new Vector2(220f, 26f);
                // graph labels are single lines
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.lineSpacing = 0f;
            }
            return t;
        }

        // label anchors: left / centre / right.
        static void PlaceText(ReactionGraph g, TextMeshProUGUI t, Vector2 n, Vector2 offset, TextAlignmentOptions align)
        {
            if (!g || !t) return;
            t.alignment = align;
            // The pivot follows the alignment: 0 for left, 1 for right, 0.5 otherwise. The text
            // then extends away from the anchor point on its aligned side.
            float px = align == TextAlignmentOptions.MidlineLeft || align == TextAlignmentOptions.Left ? 0f
                : align == TextAlignmentOptions.MidlineRight || align == TextAlignmentOptions.Right ? 1f : 0.5f;
            t.rectTransform.pivot = new Vector2(px, 0.5f);
            // The point n goes through g.ToLocal, then offset nudges the label off that point.
            t.rectTransform.anchoredPosition = g.ToLocal(n) + offset;
        }

        // ---------- reaction vessels: exact-profile beaker + tube ----------
        Mesh BeakerMesh => this.Persist("mesh_beaker_thick", () => Lathe("RxBeaker", new[] {
            new Vector2(0f, 0f), new Vector2(1.72f, 0f), new Vector2(1.80f, 3.2f),
            new Vector2(1.74f, 3.2f), new Vector2(1.66f, 0.08f), new Vector2(0f, 0.08f)
        }, 96));

        /// <summary>
        /// Lathed tube profile: outer quarter-circle bowl of radius 0.42, straight wall to 3.4, a
        /// rim step inward to 0.385, then the inner bowl back down to the axis.
        /// </summary>
        Mesh TubeGlassMesh => this.Persist("mesh_test_tube", () =>
        {
            var cross = new List<Vector2>();
            const int n = 10;
            for (int i = 0; i <= n; i++) // bowl
            {
                // a sweeps from -π/2 to 0 in ten steps, so the points run from (0, 0) on the axis
                // out to (0.42, 0.42) where the wall starts.
                float a = -Mathf.PI * 0.5f + (float)i / n * Mathf.PI * 0.5f;
                cross.Add(new Vector2(0.42f * Mathf.Cos(a), 0.42f + 0.42f * Mathf.Sin(a)));
            }
            cross.Add(new Vector2(0.42f, 3.4f));
            cross.Add(new Vector2(0.385f, 3.4f));          // rim return
            for (int i = n; i >= 0; i--)
            {
                float a = -Mathf.PI * 0.5f + (float)i / n * Mathf.PI * 0.5f;
                // The inner bowl is walked in reverse so the profile goes out and back. Its bottom
                // sits at 0.42 - 0.385 + 0.0175 = 0.0525, leaving a floor thickness.
                cross.Add(new Vector2(0.385f * Mathf.Cos(a), 0.42f + 0.385f * Mathf.Sin(a) + 0.0175f));
            }
            return Lathe("RxTestTube", cross.ToArray(), 64);
        });

        /// <summary>
        /// The liquid profile tops out at y = 1, so a y scale sets the liquid height directly. It
        /// uses a 0.38 bowl, inside the glass's 0.385 inner radius.
        /// </summary>
        Mesh TubeLiquidMesh => this.Persist("mesh_tube_liquid", () =>
        {
            var cross = new List<Vector2>();
            const int n = 10;
            for (int i = 0; i <= n; i++)
            {
                float a = -Mathf.PI * 0.5f + (float)i / n * Mathf.PI * 0.5f;
                cross.Add(new Vector2(0.38f * Mathf.Cos(a), 0.38f + 0.38f * Mathf.Sin(a)));
            }
            cross.Add(new Vector2(0.38f, 1f));
            cross.Add(new Vector2(0f, 1f));
            return Lathe("RxTubeLiquid", cross.ToArray(), 48);
        });

        Material Wood => Lit("wood", Hex("8d5524"), 0.25f);
        Material Steel => Lit("steel", Hex("868e96"), 0.75f, 0.85f);

        // Runtime materials on the lab glass / water shaders.
        Material RealGlass => this.Persist("mat_real_glass", () =>
            new Material(LabShaders.Find("WellaLio/Lab Glass")) { name = "RealGlass" });

        Material RealWater => this.Persist("mat_real_water", () =>
            new Material(LabShaders.Find("WellaLio/Lab Water")) { name = "RealWater" });

        Vessel MakeBeaker(Transform parent, string objName, float scale, float level, Color liquid)
        {
            // r and h reuse the beaker profile's inner radius 1.66 and height 3.2 times scale, so
            // SetLevel fills the inside of this glass.
            var v = new Vessel { g = Node(objName, parent).transform, r = 1.66f * scale, h = 3.2f * scale };
            Solid(v.g, "Glass", BeakerMesh, RealGlass, Vector3.zero,
                Vector3.one * scale, Quaternion.identity);
            // The rim ring uses the outer lip radius 1.80 and sits at the profile's top height.
            Ring(v.g, "Rim", 1.80f * scale, 0.025f * scale, Hex("e7f0ff", 0.5f)).transform.localPosition = new Vector3(0f, 3.2f * scale, 0f);
            v.liquid = Solid(v.g, "Liquid", CylMesh, RealWater, Vector3.zero, Vector3.one, Quaternion.identity);
            SetLevel(v, level);
            TintColor(v.liquid, liquid);
            return v;
        }

        static void SetLevel(Vessel v, float level)
        {
            if (v == null || !v.liquid) return;
            // Height is level·h with a 0.02 floor, so an empty vessel still shows a thin film.
            // Centring at 0.08 + w/2 starts it at the inner floor height 0.08 of the beaker
            // profile. Width is 98% of the inner diameter.
            float w = Mathf.Max(0.02f, level * v.h);
            v.liquid.transform.localPosition = new Vector3(0f, 0.08f + w * 0.5f, 0f);
            v.liquid.transform.localScale = new Vector3(v.r * 1.96f, w, v.r * 1.96f);
        }

        Vessel MakeTube(Transform parent, string objName, float level, Color liquid)
        {
            var v = new Vessel { g = Node(objName, parent).transform, r = 0.38f, h = 3.4f };
            Solid(v.g, "Glass", TubeGlassMesh, RealGlass, Vector3.zero,
                Vector3.one, Quaternion.identity);
            Ring(v.g, "Rim", 0.42f, 0.02f, Hex("e7f0ff", 0.5f)).transform.localPosition = new Vector3(0f, 3.4f, 0f);
            v.liquid = Solid(v.g, "Liquid", TubeLiquidMesh, RealWater,
                new Vector3(0f, 0.04f, 0f), new Vector3(1f, level * 3.2f, 1f), Quaternion.identity);
            TintColor(v.liquid, liquid);
            return v;
        }

        Flame MakeFlame(Transform parent, string objName, Vector3 pos, float size)
        {
            var f = new Flame { root = Node(objName, parent).transform, size = size };
            f.root.localPosition = pos;
            f.outer = Glow(f.root, Hex("ff922b"), size, "Outer");
            f.core = Glow(f.root, Hex("ffe066"), size * 0.5f, "Core");
            f.ro = f.outer.GetComponent<MeshRenderer>(); f.rc = f.core.GetComponent<MeshRenderer>();
            // StepFlame with dt = 0 applies the current on value without easing, so the new flame
            // starts in a consistent state.
            StepFlame(f, 0f, 0f);
            return f;
        }

        void StepFlame(Flame f, float dt, float t)
        {
            if (f == null || !f.root) return;
            // on moves toward target at 3 per second, so a full switch from 0 to 1 takes about a
            // third of a second.
            f.on = Mathf.MoveTowards(f.on, f.target, dt * 3f);
            // The two sines multiply to a value in [-1, 1], so the flicker stays between 0.64 and
            // 1.0 times on.
            float flk = f.on * (0.82f + 0.18f * Mathf.Sin(t * 17f) * Mathf.Sin(t * 7.3f + 1f));
            TintColor(f.ro, new Color(1f, 0.57f, 0.17f, 0.75f * flk * glowStrength));
            TintColor(f.rc, new Color(1f, 0.9f, 0.4f, 0.9f * flk * glowStrength));
            // Both glows scale from 60% to 100% of their base size with the flicker, and the core
            // is always half the outer size.
            f.outer.localScale = Vector3.one * (f.size * (0.6f + 0.4f * flk));
            f.core.localScale = Vector3.one * (f.size * 0.5f * (0.6f + 0.4f * flk));
            f.outer.localPosition = new Vector3(0f, f.size * 0.18f, 0f);
            f.core.localPosition = new Vector3(0f, f.size * 0.08f, 0f);
            // The root is hidden once on drops to 0.01 or below. StepFlame still eases on when
            // called, so raising target turns it back on.
            f.root.gameObject.SetActive(f.on > 0.01f);
        }

        Thermo MakeThermo(Transform parent, Vector3 pos)
        {
            var th = new Thermo { g = Node("Thermometer", parent).transform };
            th.g.localPosition = pos;
            Solid(th.g, "Tube", CylMesh, Glass("thermo_glass", Hex("ffffff", 0.22f)), Vector3.zero, new Vector3(0.26f, 3f, 0.26f), Quaternion.identity);
            var mercMat = Lit("mercury", Hex("e03131"), 0.8f, 0.2f, Hex("e03131") * 0.4f);
            this.Ball(th.g, "Bulb", 0.24f, () => mercMat).transform.localPosition = new Vector3(0f, -1.6f, 0f);
            th.merc = Solid(th.g, "Mercury", CylMesh, mercMat, Vector3.zero, new Vector3(0.13f, 1f, 0.13f), Quaternion.identity).transform;
            th.label = Label(th.g, "", Color.white, 4.2f, "Reading");
            th.label.fontStyle = FontStyles.Bold;
            th.label.transform.localPosition = new Vector3(0f, 1.95f, 0f);
            SetThermo(th, 25f);
            return th;
        }

        static void SetThermo(Thermo th, float v)
        {
            if (th == null || !th.merc) return;
            th.value = v;
            // 50 degrees maps to a column 2.6 units tall, with a minimum of 0.05. At 25 degrees w
            // = 1.3 and the centre is at -0.85, so the column's bottom stays at -1.5 near the
            // bulb.
            float w = Mathf.Max(0.05f, v / 50f * 2.6f);
            th.merc.localScale = new Vector3(0.13f, w, 0.13f);
            th.merc.localPosition = new Vector3(0f, -1.5f + w * 0.5f, 0f);
            // The reading is rounded to a whole degree and formatted through ReactionContent.Bn
            // and P.
            if (th.label) th.label.text = P(ReactionContent.Bn(Mathf.RoundToInt(v)) + "°C");
        }

        Transform MakeDropper(Transform parent, Vector3 pos)
        {
            var d = Node("Dropper", parent).transform;
            d.localPosition = pos;
            Solid(d, "Glass", CylMesh, Glass("dropper_glass", Hex("ffffff", 0.30f)), Vector3.zero, new Vector3(0.14f, 1.6f, 0.14f), Quaternion.identity);
            // The cone is flipped 180 degrees to point down and placed at -0.8, half the glass's
            // 1.6 length below its centre.
            Solid(d, "Tip", ConeMesh, Glass("dropper_glass", Hex("ffffff", 0.30f)), new Vector3(0f, -0.8f, 0f), new Vector3(0.14f, 0.25f, 0.14f), Quaternion.Euler(180f, 0f, 0f));
            var bulb = this.Ball(d, "Bulb", 0.2f, () => Lit("rubber", Hex("343a40"), 0.35f));
            bulb.transform.localPosition = new Vector3(0f, 0.95f, 0f);
            // The bulb's sphere is stretched taller than it is wide.
            bulb.transform.localScale = new Vector3(0.36f, 0.5f, 0.36f);
            return d;
        }

        // a box wireframe as 12 lines between 8 corners, in the parent's space
        void BoxEdges(Transform parent, Vector3 half, Color c, float width)
        {
            // corner i = (bit0 ? half : -half, bit1 ? half : -half, bit2 ? half : -half)
            var p = new Vector3[8];
            // Bits 0, 1 and 2 of i pick the sign on x, y and z, so corners that differ in one bit
            // share an edge.
            for (int i = 0; i < 8; i++) p[i] = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
            // Pairs differing in bit 0 run along x, then bit 1 along y, then bit 2 along z, giving
            // the 12 edges.
            int[,] e = { { 0, 1 }, { 2, 3 }, { 4, 5 }, { 6, 7 }, { 0, 2 }, { 1, 3 }, { 4, 6 }, { 5, 7 }, { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 } };
            for (int i = 0; i < 12; i++)
            {
                var l = Line(parent, "Edge", c, width);
                l.positionCount = 2; l.SetPosition(0, p[e[i, 0]]); l.SetPosition(1, p[e[i, 1]]);
            }
        }

        // one ion: a solid sphere and a white label that always faces the camera
        MeshRenderer Ion(Transform parent, string text, Color c, float r)
        {
            var m = this.Ball(parent, "Ion", r, () => Lit("ion_" + Key(c), c, 0.75f, 0.05f, c * 0.12f));
            // The label's font size is 7.5 times the sphere radius, so it scales with the ion.
            var t = Label(parent, text, Color.white, r * 7.5f, "Ion Label");
            t.fontStyle = FontStyles.Bold;
            // Registering the label with the sphere's transform lets the code that reads _letters
            // keep the label tied to its ion.
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, m.transform));
            return m;
        }

        static Color PhColor(float ph)
        {
            // seven stops: red → purple, smoothly
            float[] k = { 1f, 3f, 5f, 7f, 9f, 11f, 13f };
            string[] h = { "e03131", "f76707", "fab005", "40c057", "1c7ed6", "5f3dc4", "862e9c" };
            // pH at or below 1 takes the first colour, and above 13 the loop ends and the last one
            // is used. In between, the colour blends linearly between the bracketing stops: pH 6
            // sits halfway between the stops at 5 and 7.
            if (ph <= k[0]) return Hex(h[0]);
            for (int i = 1; i < k.Length; i++)
                if (ph <= k[i]) return Color.Lerp(Hex(h[i - 1]), Hex(h[i]), (ph - k[i - 1]) / (k[i] - k[i - 1]));
            return Hex(h[h.Length - 1]);
        }

        // =========================== the reaction catalogue ===========================
        static TyRx T(int ty, string eq, string re, string pr, string x, params string[] po)
        { return new TyRx { ty = ty, eq = eq, re = re, pr = pr, x = x, po = po, ppt = "" }; }

    }
}
