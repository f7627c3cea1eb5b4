/*
 * Drives a short reaction animation for each reactor, builds and refreshes prediction cards, mode
 * and choice pill rows and graph labels, and assembles lab props (beakers, test tubes, flames,
 * thermometer, dropper, ions, box outlines) from procedural meshes. Meshes and materials are
 * created lazily through Persist under fixed keys, so each one is built once and then reused.
 * Several UI builders apply layout settings only while _fresh is set and otherwise return the
 * existing objects unchanged. ReactorUpdate is meant to be called every frame with that frame's
 * delta time.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
    public partial class EquilibriumLab : MonoBehaviour
    {
        /// <summary>
        /// Runs one reactor through a timed sequence measured by R.t. Before Running is set,
        /// molecules only idle. From 0 to 0.8 s the reactants jitter. Past 0.8 s they burst and are
        /// hidden, and the flying pieces appear. Until 2.6 s the pieces fly along arcs. After that
        /// the pieces are destroyed, the products appear, done is set and onDone is invoked.
        /// Without an assigned rx nothing happens.
        /// </summary>
        void ReactorUpdate(Reactor R, float dt)
        {
            if (R.rx == null) return;
            if (!R.Running)
            {
                foreach (var m in R.re) Idle(m, dt);
                foreach (var m in R.pr) Idle(m, dt);
                return;
            }
            R.t += dt;
            float t = R.t;
            // Jitter amplitude grows linearly with time: at t = 0.4 the offset is RndV(-1,1)
            // scaled by 0.05 * 0.4 / 0.8 = 0.025 around each home position.
            if (t < 0.8f) { foreach (var m in R.re) m.g.localPosition = m.home + RndV(-1f, 1f) * (0.05f * t / 0.8f); return; }
            // broke makes the break step happen exactly once, on the first frame past 0.8 s.
            if (!R.broke)
            {
                R.broke = true;
                foreach (var m in R.re)
                {
                    Burst(VL(m.g), Hex("ffd43b", 1f), 8, 1.2f, 0.12f, 0.4f);
                    m.g.gameObject.SetActive(false);
                }
                foreach (var f in R.fly)
                {
                    f.r.gameObject.SetActive(true);
                    if (f.l) f.l.gameObject.SetActive(true);
                }
            }
            if (t < 2.6f)
            {
                // u is eased progress over the 1.6 s flight, and h is the middle quadratic Bezier
                // weight 2u(1-u). At u = 0.5 the weights are 0.25, 0.5, 0.25, so with the control
                // point 1.1 above the midpoint, each piece peaks 0.55 above the straight from-to
                // midpoint.
                float u = Smooth(Mathf.Clamp01((t - 0.8f) / 1.6f)), h = 2f * u * (1f - u);
                foreach (var f in R.fly)
                {
                    Vector3 ctl = Vector3.Lerp(f.from, f.to, 0.5f) + new Vector3(0f, 1.1f, 0f);
                    f.r.transform.localPosition = f.from * ((1f - u) * (1f - u)) + ctl * h + f.to * (u * u);
                    Color c = Color.Lerp(f.c0, f.c1, u);
                    Tint(f.r, c, c * 0.05f);
                    f.r.transform.localScale = Vector3.one * Mathf.Lerp(f.s0, f.s1, u);
                }
            }
            else
            {
                foreach (var f in R.fly) { if (f.l) Zap(f.l.gameObject); if (f.r) Zap(f.r.gameObject); }
                R.fly.Clear();
                // Spaces in ppt are turned into commas before parsing. Any product whose species
                // matches a parsed key is set to fall toward y = -1.9.
                var outp = ParseSp(R.rx.ppt.Replace(' ', ','));
                foreach (var m in R.pr)
                {
                    m.g.gameObject.SetActive(true);
                    Burst(VL(m.g), Hex("8ce99a", 1f), 10, 1.4f, 0.12f, 0.5f);
                    foreach (var o in outp) if (o.Key == m.sp) { m.fall = true; m.fy = -1.9f; }
                }
                R.done = true;
                if (R.onDone != null) R.onDone();
            }
        }
        /// <summary>
        /// Skips destroyed or inactive molecules. A falling molecule closes min(1, 1.5*dt) of its
        /// remaining gap to fy each frame: at dt = 0.02 that is 3%, so it slows as it nears the
        /// target. Any other molecule spins about its own Y axis, with spinSpeed read in radians
        /// per second and converted to degrees.
        /// </summary>
        void Idle(Mol m, float dt)
        {
            if (!m.g || !m.g.gameObject.activeSelf) return;
            if (m.fall)
            {
                Vector3 p = m.g.localPosition; p.y += (m.fy - p.y) * Mathf.Min(1f, dt * 1.5f); m.g.localPosition = p;
            }
            else m.g.Rotate(0f, dt * spinSpeed * Mathf.Rad2Deg, 0f, Space.Self);
        }
        /// <summary>
        /// Builds a prediction card containing an eyebrow text, an empty question text and count
        /// option pills in a single column. Each pill reports its index through pick. The eyebrow
        /// line spacing is changed only when _fresh is set.
        /// </summary>
        Ask MakeAsk(Transform parent, string objName, int count, Action<int> pick)
        {
            RectTransform card = Card(parent, objName, CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            TextMeshProUGUI eyebrow = Txt(card, "আগে অনুমান করুন", 15f, CGold, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) eyebrow.lineSpacing = 0f;
            TextMeshProUGUI q = InfoText(card, "", 17f, CInk, "Question");
            List<Pill> opts = PillFlow(card, "Options", count, 1, 17f, pick);
            return new Ask { card = card, eyebrow = eyebrow, q = q, opts = opts };
        }

        /// <summary>
        /// Hides the whole card when q is null or empty. Pills beyond opts.Length are hidden, and
        /// options beyond the pill count are ignored. Answers are marked as revealed only once
        /// picked is 0 or more. The Stroke outline switches from a faded accent to CRim at that
        /// point.
        /// </summary>
        void ShowAsk(Ask a, string eyebrow, string q, string[] opts, int right, int picked)
        {
            if (a == null) return;
            a.card.gameObject.SetActive(!string.IsNullOrEmpty(q));
            SetText(a.eyebrow, eyebrow);
            SetText(a.q, q);
            int n = opts == null ? 0 : opts.Length;
            for (int k = 0; k < a.opts.Count; k++)
            {
                bool on = k < n;
                a.opts[k].button.gameObject.SetActive(on);
                if (on) SetPillText(a.opts[k], opts[k]);
            }
            MarkPills(a.opts, picked >= 0, right, picked);
            Transform stroke = a.card.Find("Stroke");
            if (stroke) stroke.GetComponent<Image>().color = picked >= 0 ? CRim : Fade(CAccent, 0.8f);
        }

        /// <summary>
        /// idx copies the loop variable so each lambda captures its own index; capturing i directly
        /// would make every button report names.Length.
        /// </summary>
        List<Pill> Modes(Transform parent, string[] names, Action<int> pick)
        {
            Section(parent, "কী দেখবেন");
            RectTransform row = ModeRow(parent);
            List<Pill> btns = new List<Pill>();
            for (int i = 0; i < names.Length; i++)
            {
                int idx = i;
                btns.Add(ModeCard(row, names[i], -1, () => pick(idx)));
            }
            return btns;
        }
        /// <summary>
        /// Turns on only the pill at index m. An out-of-range m, such as -1, leaves every pill off.
        /// </summary>
        static void MarkModes(List<Pill> l, int m)
        {
            if (l == null) return;
            for (int i = 0; i < l.Count; i++) SetPillOn(l[i], i == m);
        }

        /// <summary>
        /// Adds a titled vertical box holding one single-column pill per name. The box is returned
        /// through the out parameter so callers can show or position it.
        /// </summary>
        List<Pill> Choices(Transform parent, string title, string[] names, float size, Action<int> pick, out RectTransform box)
        {
            box = VBox(parent, 8f, "Choices");
            Section(box, title);
            List<Pill> btns = PillFlow(box, "Choice Buttons", names.Length, 1, size, pick);
            for (int i = 0; i < names.Length; i++) SetPillText(btns[i], names[i]);
            return btns;
        }
        static void MarkChoice(List<Pill> l, int k)
        {
            if (l == null) return;
            for (int i = 0; i < l.Count; i++) SetPillOn(l[i], i == k);
        }
        /// <summary>
        /// Returns null for a null list, an out-of-range index, or a pill without a button;
        /// otherwise returns the button's RectTransform.
        /// </summary>
        RectTransform ChoiceAt(List<Pill> l, int k)
        {
            if (l == null || k < 0 || k >= l.Count || !l[k].button) return null;
            return (RectTransform)l[k].button.transform;
        }

        /// <summary>
        /// Adds a CanvasRenderer and an EquilibriumGraph to the node. Only while _fresh is set does
        /// it fix both min and preferred height and turn off raycasting so the graph does not block
        /// input.
        /// </summary>
        EquilibriumGraph MakeGraph(Transform parent, string objName, float height)
        {
            RectTransform rt = UiRect(objName, parent, true);
            bool isNew = _fresh;
            Get<CanvasRenderer>(rt.gameObject);
            EquilibriumGraph g = Get<EquilibriumGraph>(rt.gameObject);
            if (isNew)
            {
                LayoutElement le = Get<LayoutElement>(rt.gameObject);
                le.minHeight = le.preferredHeight = height;
                g.raycastTarget = false;
            }
            return g;
        }
        /// <summary>
        /// When _fresh is set, the label is taken out of layout, anchored at the graph's center,
        /// given a fixed 220x26 box and kept on one line. Its position is then controlled by
        /// PlaceText.
        /// </summary>
        TextMeshProUGUI GraphText(EquilibriumGraph g, string objName, float size, Color c)
        {
            TextMeshProUGUI t = Txt(g.transform, "", size, c, FontStyles.Bold, TextAlignmentOptions.Center, objName);
            if (_fresh)
            {
                Get<LayoutElement>(t.gameObject).ignoreLayout = true;
                t.rectTransform.anchorMin = t.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                t.rectTransform.sizeDelta = new Vector2(220f, 26f);
                t.textWrappingMode = TextWrappingModes.NoWrap;
                t.lineSpacing = 0f;
            }
            return t;
        }
        /// <summary>
        /// Sets the pivot's x to match the alignment so the text grows away from the point that
        /// g.ToLocal(n) returns. For example, MidlineRight gives pivot x = 1, so the text ends at
        /// the point plus offset. Alignments other than left and right center on it.
        /// </summary>
        static void PlaceText(EquilibriumGraph g, TextMeshProUGUI t, Vector2 n, Vector2 offset, TextAlignmentOptions align)
        {
            if (!g || !t) return;
            t.alignment = align;
            float align_x = (align == TextAlignmentOptions.MidlineLeft || align == TextAlignmentOptions.Left) ? 0f
                : (align == TextAlignmentOptions.MidlineRight || align == TextAlignmentOptions.Right) ? 1f : 0.5f;
            t.rectTransform.pivot = new Vector2(align_x, 0.5f);
            t.rectTransform.anchoredPosition = g.ToLocal(n) + offset;
        }

        // ---- Prefab parts (persistent, procedurally generated) -------------
        Mesh BeakerMesh { get { return Persist<Mesh>("mesh_beaker_thick", () => Lathe("RxBeaker",
            new[] { new Vector2(0f, 0f), new Vector2(1.72f, 0f), new Vector2(1.8f, 3.2f), new Vector2(1.74f, 3.2f),
                    new Vector2(1.66f, 0.08f), new Vector2(0f, 0.08f) }, 96)); } }
        /// <summary>
        /// Profile of the glass wall, revolved by Lathe. The outer wall runs from a quarter circle
        /// of radius 0.42 at the bottom up to 3.4, then back down an inner wall of radius 0.385.
        /// The inner arc is raised by 0.0175, so its lowest point sits at 0.42 - 0.385 + 0.0175 =
        /// 0.0525. That makes the floor thicker than the 0.035 side wall.
        /// </summary>
        Mesh TubeGlassMesh { get { return Persist<Mesh>("mesh_test_tube", () => {
            var pr = new List<Vector2>();
            for (int i = 0; i <= 10; i++) { float a = -Mathf.PI / 2f + i / 10f * Mathf.PI / 2f; pr.Add(new Vector2(0.42f * Mathf.Cos(a), 0.42f + 0.42f * Mathf.Sin(a))); }
            pr.Add(new Vector2(0.42f, 3.4f)); pr.Add(new Vector2(0.385f, 3.4f));
            for (int i = 10; i >= 0; i--) { float a = -Mathf.PI / 2f + i / 10f * Mathf.PI / 2f; pr.Add(new Vector2(0.385f * Mathf.Cos(a), 0.42f + 0.385f * Mathf.Sin(a) + 0.0175f)); }
            return Lathe("RxTestTube", pr.ToArray(), 64); }); } }
        /// <summary>
        /// The liquid profile is one unit tall, so MakeTube sets the fill height through the Y
        /// scale.
        /// </summary>
        Mesh TubeLiquidMesh { get { return Persist<Mesh>("mesh_tube_liquid", () => {
            var pr = new List<Vector2>();
            for (int i = 0; i <= 10; i++) { float a = -Mathf.PI / 2f + i / 10f * Mathf.PI / 2f; pr.Add(new Vector2(0.38f * Mathf.Cos(a), 0.38f + 0.38f * Mathf.Sin(a))); }
            pr.Add(new Vector2(0.38f, 1f)); pr.Add(new Vector2(0f, 1f));
            return Lathe("RxTubeLiquid", pr.ToArray(), 48); }); } }
        /// <summary>
        /// Persist caches each material under its key, so every vessel shares the same RealGlass
        /// and RealWater instances.
        /// </summary>
        Material RealGlass { get { return Persist<Material>("mat_real_glass", () => new Material(LabShaders.Find("WellaLio/Lab Glass")) { name = "RealGlass" }); } }
        Material RealWater { get { return Persist<Material>("mat_real_water", () => new Material(LabShaders.Find("WellaLio/Lab Water")) { name = "RealWater" }); } }
        Material Wood { get { return Lit("wood", Hex("8d5524", 1f), 0.25f, 0f, Color.black); } }
        Material Steel { get { return Lit("steel", Hex("868e96", 1f), 0.75f, 0.85f, Color.black); } }

        Vessel MakeBeaker(Transform parent, string objName, float scale, float level, Color liquid)
        {
            // r and h are the beaker's inner radius and wall height (1.66 and 3.2 in the lathe
            // profile) times scale. SetLevel relies on both.
            Vessel v = new Vessel { g = Node(objName, parent).transform, r = 1.66f * scale, h = 3.2f * scale };
            Solid(v.g, "Glass", BeakerMesh, RealGlass, Vector3.zero, Vector3.one * scale, Quaternion.identity);
            Ring(v.g, "Rim", 1.8f * scale, 0.025f * scale, Hex("e7f0ff", 0.50f)).transform.localPosition = new Vector3(0f, 3.2f * scale, 0f);
            v.liquid = Solid(v.g, "Liquid", CylMesh, RealWater, Vector3.zero, Vector3.one, Quaternion.identity);
            SetLevel(v, level); TintColor(v.liquid, liquid);
            return v;
        }
        /// <summary>
        /// The liquid column has a minimum height of 0.02 and is centered at 0.08 + h/2, so its
        /// base rests on the 0.08 floor of the beaker profile. For example, level 0.5 with r = 1.66
        /// and h = 3.2 gives h = 1.6, center y = 0.88 and X/Z scale 1.96 * 1.66 ≈ 3.25.
        /// </summary>
        static void SetLevel(Vessel v, float level)
        {
            if (v == null || !v.liquid) return;
            float h = Mathf.Max(0.02f, level * v.h);
            v.liquid.transform.localPosition = new Vector3(0f, 0.08f + h * 0.5f, 0f);
            v.liquid.transform.localScale = new Vector3(v.r * 1.96f, h, v.r * 1.96f);
        }
        Vessel MakeTube(Transform parent, string objName, float level, Color liquid)
        {
            Vessel v = new Vessel { g = Node(objName, parent).transform, r = 0.38f, h = 3.4f };
            Solid(v.g, "Glass", TubeGlassMesh, RealGlass, Vector3.zero, Vector3.one, Quaternion.identity);
            Ring(v.g, "Rim", 0.42f, 0.02f, Hex("e7f0ff", 0.50f)).transform.localPosition = new Vector3(0f, 3.4f, 0f);
            // Fill height comes only from the Y scale: level 0.5 stretches the unit-high liquid
            // profile to 1.6, raised 0.04.
            v.liquid = Solid(v.g, "Liquid", TubeLiquidMesh, RealWater, new Vector3(0f, 0.04f, 0f), new Vector3(1f, level * 3.2f, 1f), Quaternion.identity);
            TintColor(v.liquid, liquid);
            return v;
        }
        Flame MakeFlame(Transform parent, string objName, Vector3 pos, float size)
        {
            Flame f = new Flame { root = Node(objName, parent).transform, size = size };
            f.root.localPosition = pos;
            f.outer = Glow(f.root, Hex("ff922b", 1f), size, "Outer");
            f.core = Glow(f.root, Hex("ffe066", 1f), size * 0.50f, "Core");
            f.ro = f.outer.GetComponent<MeshRenderer>(); f.rc = f.core.GetComponent<MeshRenderer>();
            StepFlame(f, 0f, 0f);
            return f;
        }
        /// <summary>
        /// on moves toward target at 3 units per second, so a full ignite from 0 to 1 takes about
        /// 0.33 s. The flicker factor stays between 0.64 and 1.0 times on, because the product of
        /// the two sines stays in -1..1. The flame object is hidden once on drops to 0.01 or below.
        /// MakeFlame calls this with dt = 0 to apply the initial state.
        /// </summary>
        void StepFlame(Flame f, float dt, float t)
        {
            if (f == null || !f.root) return;
            f.on = Mathf.MoveTowards(f.on, f.target, dt * 3f);
            float flick = f.on * (0.82f + 0.18f * Mathf.Sin(t * 17f) * Mathf.Sin(t * 7.3f + 1f));
            TintColor(f.ro, new Color(1f, 0.57f, 0.17f, 0.75f * flick * glowStrength));
            TintColor(f.rc, new Color(1f, 0.9f, 0.4f, 0.9f * flick * glowStrength));
            f.outer.localScale = Vector3.one * f.size * (0.6f + 0.4f * flick);
            f.core.localScale = Vector3.one * f.size * 0.50f * (0.6f + 0.4f * flick);
            f.outer.localPosition = new Vector3(0f, f.size * 0.18f, 0f);
            f.core.localPosition = new Vector3(0f, f.size * 0.08f, 0f);
            f.root.gameObject.SetActive(f.on > 0.01f);
        }
        Thermo MakeThermo(Transform parent, Vector3 pos)
        {
            Thermo th = new Thermo { g = Node("Thermometer", parent).transform };
            th.g.localPosition = pos;
            Solid(th.g, "Tube", CylMesh, Glass("thermo_glass", Hex("ffffff", 0.22f), 0.95f), Vector3.zero, new Vector3(0.26f, 3f, 0.26f), Quaternion.identity);
            Material mercMat = Lit("mercury", Hex("e03131", 1f), 0.8f, 0.2f, Hex("e03131", 1f) * 0.4f);
            Ball(th.g, "Bulb", 0.24f, () => mercMat).transform.localPosition = new Vector3(0f, -1.6f, 0f);
            th.merc = Solid(th.g, "Mercury", CylMesh, mercMat, Vector3.zero, new Vector3(0.13f, 1f, 0.13f), Quaternion.identity).transform;
            th.label = Label(th.g, "", Color.white, 4.2f, "Reading"); th.label.fontStyle = FontStyles.Bold;
            th.label.transform.localPosition = new Vector3(0f, 1.95f, 0f);
            SetThermo(th, 25f);
            return th;
        }
        /// <summary>
        /// The mercury column length is v/50 * 2.6, with a minimum of 0.05. The default 25 °C gives
        /// 1.3. The column's bottom stays fixed at y = -1.5 because its center moves up by half its
        /// length.
        /// </summary>
        static void SetThermo(Thermo th, float v)
        {
            if (th == null || !th.merc) return;
            th.value = v;
            float x = Mathf.Max(0.05f, v / 50f * 2.6f);
            th.merc.localScale = new Vector3(0.13f, x, 0.13f);
            th.merc.localPosition = new Vector3(0f, -1.5f + x * 0.5f, 0f);
            if (th.label) th.label.text = P(EquilibriumContent.Bn(Mathf.RoundToInt(v)) + "°C");
        }
        Transform MakeDropper(Transform parent, Vector3 pos)
        {
            Transform d = Node("Dropper", parent).transform;
            d.localPosition = pos;
            Solid(d, "Glass", CylMesh, Glass("dropper_glass", Hex("ffffff", 0.30f), 0.95f), Vector3.zero, new Vector3(0.14f, 1.6f, 0.14f), Quaternion.identity);
            Solid(d, "Tip", ConeMesh, Glass("dropper_glass", Hex("ffffff", 0.30f), 0.95f), new Vector3(0f, -0.8f, 0f), new Vector3(0.14f, 0.25f, 0.14f), Quaternion.Euler(180f, 0f, 0f));
            var b = Ball(d, "Bulb", 0.2f,
                () => Lit("rubber", Hex("343a40", 1f), 0.35f, 0f, Color.black));
            b.transform.localPosition = new Vector3(0f, 0.95f, 0f); b.transform.localScale = new Vector3(0.36f, 0.5f, 0.36f);
            return d;
        }
        /// <summary>
        /// Each bit of a corner index selects the sign on one axis (bit 0 for X, bit 1 for Y, bit 2
        /// for Z). Each of the 12 pairs joins two corners that differ in exactly one bit, giving
        /// one line per box edge.
        /// </summary>
        void BoxEdges(Transform parent, Vector3 half, Color c, float width)
        {
            Vector3[] v = new Vector3[8];
            for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
            int[,] e = { { 0, 1 }, { 2, 3 }, { 4, 5 }, { 6, 7 }, { 0, 2 }, { 1, 3 }, { 4, 6 }, { 5, 7 }, { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 } };
            for (int i = 0; i < 12; i++)
            {
                LineRenderer l = Line(parent, "Edge", c, width);
                l.positionCount = 2; l.SetPosition(0, v[e[i, 0]]); l.SetPosition(1, v[e[i, 1]]);
            }
        }
        /// <summary>
        /// The ion's material is shared per color through Key(c). The label is stored in _letters
        /// together with the ball's transform, so the two can be linked later.
        /// </summary>
        MeshRenderer Ion(Transform parent, string text, Color c, float r)
        {
            MeshRenderer m = Ball(parent, "Ion", r, () => Lit("ion_" + Key(c), c, 0.75f, 0.05f, c * 0.12f));
            TextMeshPro tmp = Label(parent, text, Color.white, r * 7.5f, "Ion Label"); tmp.fontStyle = FontStyles.Bold;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(tmp, m.transform));
            return m;
        }
        /// <summary>
        /// Blends linearly between seven color stops at pH 1, 3, ..., 13 and clamps outside that
        /// range. For example, pH 4 gives the color halfway between the stops at 3 and 5.
        /// </summary>
        static Color PhColor(float ph)
        {
            float[] at = { 1f, 3f, 5f, 7f, 9f, 11f, 13f };
            string[] hex = { "e03131", "f76707", "fab005", "40c057", "1c7ed6", "5f3dc4", "862e9c" };
            if (ph <= at[0]) return Hex(hex[0], 1f);
            for (int i = 1; i < at.Length; i++) if (ph <= at[i]) return Color.Lerp(Hex(hex[i - 1], 1f), Hex(hex[i], 1f), (ph - at[i - 1]) / (at[i] - at[i - 1]));
            return Hex(hex[hex.Length - 1], 1f);
        }
        /// <summary>
        /// Empties every list of equilibrium scene references and nulls the tag references, so
        /// nothing points at objects from a scene that has been removed.
        /// </summary>
        void ClearEqRefs()
        {
            _eqCoils.Clear(); _eqFrost.Clear(); _eqDial.Clear(); _eqM.Clear(); _eqPool.Clear(); _eqQ.Clear();
            _tag = null; _tagAtom = null; ClearPanelRefs();
        }
        /// <summary>
        /// A thin open cylinder wall with outer radius 2 and inner radius 1.96, height GlassH,
        /// built with 96 segments.
        /// </summary>
        Mesh VesselMesh { get { return Persist<Mesh>("mesh_eq_vessel", () => Lathe("EqVessel",
            new[] { new Vector2(2f, 0f), new Vector2(2f, GlassH), new Vector2(1.96f, GlassH), new Vector2(1.96f, 0f), new Vector2(2f, 0f) }, 96)); } }
        Mesh BandMesh { get { return Persist<Mesh>("mesh_eq_band", () => TubeMesh(2.02f, 2.02f, 0.07f, 128, 14)); } }
        Mesh SealMesh { get { return Persist<Mesh>("mesh_eq_seal", () => TubeMesh(1.95f, 1.95f, 0.045f, 128, 10)); } }
        Mesh BezelMesh { get { return Persist<Mesh>("mesh_eq_bezel", () => TubeMesh(0.5f, 0.5f, 0.05f, 96, 12)); } }
        Mesh DiscMesh { get { return Persist<Mesh>("mesh_eq_disc", BuildDisc); } }
        /// <summary>
        /// Builds a unit-diameter disc in the XY plane as a fan of N triangles around a center
        /// vertex. UVs map the circle onto the 0..1 square. The winding (0, i+2, i+1) with % N
        /// makes the last triangle wrap back to vertex 1, which closes the fan.
        /// </summary>
        static Mesh BuildDisc()
        {
            const int N = 64;
            Vector3[] v = new Vector3[N + 1];
            Vector2[] u = new Vector2[N + 1];
            int[] t = new int[N * 3];
            v[0] = Vector3.zero; u[0] = new Vector2(0.5f, 0.5f);
            for (int i = 0; i < N; i++)
            {
                float a = i / (float)N * Mathf.PI * 2f;
                v[i + 1] = new Vector3(Mathf.Cos(a) * 0.5f, Mathf.Sin(a) * 0.5f, 0f);
                u[i + 1] = new Vector2(0.5f + Mathf.Cos(a) * 0.5f, 0.5f + Mathf.Sin(a) * 0.5f);
                t[i * 3] = 0; t[i * 3 + 1] = 1 + (i + 1) % N; t[i * 3 + 2] = 1 + i;
            }
            var m = new Mesh { name = "EqDisc", vertices = v, uv = u, triangles = t };
            m.RecalculateNormals(); m.RecalculateBounds(); return m;
        }
    }
}
