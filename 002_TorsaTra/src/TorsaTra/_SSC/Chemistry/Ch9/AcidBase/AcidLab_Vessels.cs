/*
 * Animates reaction vessels and builds the lab's 3D glassware, instruments and quiz or choice
 * widgets. ReactorUpdate moves a reactor through timed phases: reactants shake, burst and hide
 * while atoms fly along arcs, then products appear and matching species are flagged to sink. Idle
 * spins or settles molecules outside a run. Meshes and materials come from Persist under fixed
 * string keys. The vessel, flame and thermometer builders call SetLevel, StepFlame or SetThermo
 * once, so each object matches its starting state before callers update it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
        /// <summary>
        /// Works from the run clock R.t: shake until 0.8 s, a one-time burst at the first frame
        /// past 0.8 s, flying atoms until 2.6 s, then cleanup, product reveal and onDone.
        /// </summary>
        private void ReactorUpdate(Reactor R, float dt)
        {
            if (R.rx == null) return;
            // A stopped reactor neither advances its clock nor animates its phases; reactants and
            // products just idle.
            if (!R.Running)
            {
                foreach (var m in R.re) Idle(m, dt);
                foreach (var m in R.pr) Idle(m, dt);
                return;
            }
            // The clock advances only while running, so stopping freezes the timeline where it is.
            R.t += dt;
            var t = R.t;

            if (t < 0.8f)
            {
                foreach (var m in R.re)
                    m.g.localPosition = m.home + RndV(-1, 1) * (0.05f * t / 0.8f);
                return;
            }

            // The broke flag makes the burst, the hiding of reactants and the showing of flyers
            // happen once, not on every frame after 0.8 s.
            if (!R.broke)
            {
                R.broke = true;
                foreach (var m in R.re)
                {
                    Burst(VL(m.g), Hex("ffd43b"), 8, 1.2f, 0.12f, 0.4f);
                    m.g.gameObject.SetActive(false);
                }
                foreach (var f in R.fly)
                {
                    f.r.gameObject.SetActive(true);
                    if (f.l) f.l.gameObject.SetActive(true);
                }
            }

            const float dur = 2.6f;
            if (t < dur)
            {
                // k reaches 1 at t = 2.4, so flyers rest at their targets for the last 0.2 s
                // before they are removed at 2.6 s.
                var k = Smooth(Mathf.Clamp01((t - 0.8f) / 1.6f));
                foreach (var f in R.fly)
                {
                    // The control point is the midpoint raised by 1.1, which bends each path into
                    // an upward arc.
                    var mid = Vector3.Lerp(f.from, f.to, 0.5f) + new Vector3(0, 1.1f, 0);
                    // Quadratic Bezier from, mid, to. At k = 0.5 the weights are 0.25, 0.5 and
                    // 0.25, which puts the atom halfway along the line and 0.55 above it.
                    f.r.transform.localPosition = f.from * ((1 - k) * (1 - k)) + mid * (2 * k * (1 - k)) + f.to * (k * k);
                    var c = Color.Lerp(f.c0, f.c1, k);
                    Tint(f.r, c, c * 0.05f);
                    f.r.transform.localScale = Vector3.one * Mathf.Lerp(f.s0, f.s1, k);
                }
                return;
            }

            foreach (var f in R.fly)
            {
                if (f.l) Zap(f.l.gameObject);
                if (f.r) Zap(f.r.gameObject);
            }
            R.fly.Clear();

            // Spaces in ppt become commas before parsing; each product whose sp matches a parsed
            // key is marked to sink toward y = -1.9.
            var sp = ParseSp(R.rx.ppt.Replace(' ', ','));
            foreach (var m in R.pr)
            {
                m.g.gameObject.SetActive(true);
                Burst(VL(m.g), Hex("8ce99a"), 10, 1.4f, 0.12f, 0.5f);
                foreach (var p in sp)
                    if (p.Key == m.sp) { m.fall = true; m.fy = -1.9f; }
            }
            R.done = true;
            // done is set before the callback, so a handler that reads it sees the reactor as
            // finished.
            R.onDone?.Invoke();
        }

        /// <summary>
        /// Inactive or missing molecules are skipped. A falling molecule closes min(1, 1.5·dt) of
        /// its gap to fy each frame: 3% at dt = 0.02, and a snap once dt ≥ 0.667. Any other
        /// molecule spins about its local Y, with spinSpeed treated as radians per second.
        /// </summary>
        private void Idle(Mol m, float dt)
        {
            if (!m.g || !m.g.gameObject.activeSelf) return;
            if (m.fall)
            {
                var p = m.g.localPosition;
                p.y += (m.fy - p.y) * Mathf.Min(1f, dt * 1.5f);
                m.g.localPosition = p;
                return;
            }
            m.g.Rotate(0, dt * spinSpeed * Mathf.Rad2Deg, 0, Space.Self);
        }

        /// <summary>
        /// Builds the card with an empty question and count option pills that pass their index to
        /// pick; ShowAsk fills in the text later.
        /// </summary>
        private Ask MakeAsk(Transform parent, string objName, int count, System.Action<int> pick)
        {
            var card = Card(parent, objName, CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8);
            var eyebrow = Txt(card, "আগে অনুমান করুন", 15, CGold, FontStyles.Bold, TextAlignmentOptions.Left, "Eyebrow");
            if (_fresh) eyebrow.lineSpacing = 0;
            var q = InfoText(card, "", 17, CInk, "Question");
            var opts = PillFlow(card, "Options", count, 1, 17, i => pick(i));
            return new Ask { card = card, eyebrow = eyebrow, q = q, opts = opts };
        }

        /// <summary>
        /// An empty or null q hides the whole card. Pills past the end of opts are hidden, and
        /// entries past the pill count are ignored. picked &lt; 0 means unanswered: MarkPills gets
        /// false and the stroke uses the faded accent, and after a pick it uses CRim.
        /// </summary>
        private void ShowAsk(Ask a, string eyebrow, string q, string[] opts, int right, int picked)
        {
            if (a == null) return;
            a.card.gameObject.SetActive(!string.IsNullOrEmpty(q));
            SetText(a.eyebrow, eyebrow);
            SetText(a.q, q);
            var n = opts == null ? 0 : opts.Length;
            for (int i = 0; i < a.opts.Count; i++)
            {
                var on = i < n;
                a.opts[i].button.gameObject.SetActive(on);
                if (on) SetPillText(a.opts[i], opts[i]);
            }
            MarkPills(a.opts, picked >= 0, right, picked);
            var stroke = a.card.Find("Stroke");
            if (stroke) stroke.GetComponent<Image>().color = picked >= 0 ? CRim : Fade(CAccent, 0.8f);
        }

        private List<Pill> Modes(Transform parent, string[] names, System.Action<int> pick)
        {
            Section(parent, "কী দেখবেন");
            var row = ModeRow(parent);
            var pills = new List<Pill>();
            for (int i = 0; i < names.Length; i++)
            {
                // A separate copy per iteration is needed; the lambda would otherwise capture the
                // shared loop variable and report names.Length for every card.
                var idx = i;
                pills.Add(ModeCard(row, names[i], -1, () => pick(idx)));
            }
            return pills;
        }

        /// <summary>
        /// Turns on only the pill at index m; an index out of range, such as -1, leaves them all
        /// off.
        /// </summary>
        private static void MarkModes(List<Pill> l, int m)
        {
            if (l == null) return;
            for (int i = 0; i < l.Count; i++) SetPillOn(l[i], i == m);
        }

        /// <summary>
        /// Returns the whole group as box, so the caller can place or hide the title and pills
        /// together; one pill is made per name and labelled at once.
        /// </summary>
        private List<Pill> Choices(Transform parent, string title, string[] names, float size, System.Action<int> pick, out RectTransform box)
        {
            box = VBox(parent, 8, "Choices");
            Section(box, title);
            var pills = PillFlow(box, "Choice Buttons", names.Length, 1, size, i => pick(i));
            for (int i = 0; i < names.Length; i++) SetPillText(pills[i], names[i]);
            return pills;
        }

        /// <summary>
        /// Same rule as MarkModes: only index k lights up, and an out-of-range k clears all of
        /// them.
        /// </summary>
        private static void MarkChoice(List<Pill> l, int k)
        {
            if (l == null) return;
            for (int i = 0; i < l.Count; i++) SetPillOn(l[i], i == k);
        }

        /// <summary>
        /// Returns null for a null list, an index out of range or a destroyed button, so callers
        /// can test the result instead of the index.
        /// </summary>
        private RectTransform ChoiceAt(List<Pill> l, int k)
        {
            if (l == null || k < 0 || k >= l.Count || !l[k].button) return null;
            return (RectTransform)l[k].button.transform;
        }

        /// <summary>
        /// Profile of radius and height pairs: outer wall flaring from 1.72 to 1.80, inner wall at
        /// 1.66, a floor 0.08 thick and a rim at 3.2. MakeBeaker and SetLevel rely on these
        /// figures.
        /// </summary>
        private Mesh BeakerMesh => Persist("mesh_beaker_thick", () => Lathe("RxBeaker", new[]
        {
            new Vector2(0f, 0f), new Vector2(1.72f, 0f), new Vector2(1.80f, 3.2f),
            new Vector2(1.74f, 3.2f), new Vector2(1.66f, 0.08f), new Vector2(0f, 0.08f),
        }, 96));

        /// <summary>
        /// Outer radius 0.42 and wall 0.035. Each quarter-circle loop adds 11 points from the
        /// bottom centre up to the side, which rounds the base; the inner arc is raised by 0.0175.
        /// </summary>
        private Mesh TubeGlassMesh => Persist("mesh_test_tube", () =>
        {
            var p = new List<Vector2>();
            const float r = 0.38f + 0.04f, top = 3.4f;
            for (int i = 0; i <= 10; i++) { float a = -Mathf.PI / 2 + i / 10f * Mathf.PI / 2; p.Add(new Vector2(r * Mathf.Cos(a), r + r * Mathf.Sin(a))); }
            p.Add(new Vector2(r, top)); p.Add(new Vector2(r - 0.035f, top));
            for (int i = 10; i >= 0; i--) { float a = -Mathf.PI / 2 + i / 10f * Mathf.PI / 2; p.Add(new Vector2((r - 0.035f) * Mathf.Cos(a), r + 0.0175f + (r - 0.035f) * Mathf.Sin(a))); }
            return Lathe("RxTestTube", p.ToArray(), 64);
        });

        /// <summary>
        /// Liquid profile of radius 0.38 and height 1, so MakeTube sets its height through the Y
        /// scale.
        /// </summary>
        private Mesh TubeLiquidMesh => Persist("mesh_tube_liquid", () =>
        {
            var p = new List<Vector2>();
            const float r = 0.38f;
            for (int i = 0; i <= 10; i++) { float a = -Mathf.PI / 2 + i / 10f * Mathf.PI / 2; p.Add(new Vector2(r * Mathf.Cos(a), r + r * Mathf.Sin(a))); }
            p.Add(new Vector2(r, 1f)); p.Add(new Vector2(0f, 1f));
            return Lathe("RxTubeLiquid", p.ToArray(), 48);
        });

        private Material RealGlass => Persist("mat_real_glass", () => new Material(LabShaders.Find("WellaLio/Lab Glass")) { name = "RealGlass" });
        private Material RealWater => Persist("mat_real_water", () => new Material(LabShaders.Find("WellaLio/Lab Water")) { name = "RealWater" });
        private Material Wood => Lit("wood", Hex("8d5524"), 0.25f);
        private Material Steel => Lit("steel", Hex("868e96"), 0.75f, 0.85f);

        /// <summary>
        /// r and h are the inner radius and height of BeakerMesh times scale, so SetLevel fills the
        /// inside of the glass. The liquid starts at unit scale until SetLevel sizes it.
        /// </summary>
        private Vessel MakeBeaker(Transform parent, string objName, float scale, float level, Color liquid)
        {
            var v = new Vessel { g = Node(objName, parent).transform, r = 1.66f * scale, h = 3.2f * scale };
            Solid(v.g, "Glass", BeakerMesh, RealGlass, Vector3.zero, Vector3.one * scale);
            Ring(v.g, "Rim", 1.80f * scale, 0.025f * scale, Hex("e7f0ff", 0.5f)).transform.localPosition = new Vector3(0, 3.2f * scale, 0);
            v.liquid = Solid(v.g, "Liquid", CylMesh, RealWater, Vector3.zero, Vector3.one);
            SetLevel(v, level);
            Graduate(v, scale);
            TintColor(v.liquid, liquid);
            return v;
        }

        /// <summary>
        /// level is a fraction of v.h. The height is floored at 0.02, so an empty vessel keeps a
        /// thin layer instead of a zero scale. The centre sits at 0.08 + top/2 to keep the base on
        /// the beaker floor. For example, h = 3.2 and level 0.5 give top 1.6 and a centre at y
        /// 0.88. The width is 1.96·r, just under the inner diameter.
        /// </summary>
        private static void SetLevel(Vessel v, float level)
        {
            if (v == null || !v.liquid) return;
            v.level = level;
            float top = Mathf.Max(0.02f, level * v.h);
            v.liquid.transform.localPosition = new Vector3(0, 0.08f + top * 0.5f, 0);
            v.liquid.transform.localScale = new Vector3(v.r * 1.96f, top, v.r * 1.96f);
            if (v.top)
            {
                v.top.transform.localPosition = new Vector3(0, 0.08f + top, 0);
                v.top.transform.localScale = new Vector3(v.r * 1.93f, 0.012f, v.r * 1.93f);
            }
        }

        private Vessel MakeTube(Transform parent, string objName, float level, Color liquid)
        {
            var v = new Vessel { g = Node(objName, parent).transform, r = 0.38f, h = 3.4f };
            Solid(v.g, "Glass", TubeGlassMesh, RealGlass, Vector3.zero, Vector3.one);
            Ring(v.g, "Rim", 0.42f, 0.02f, Hex("e7f0ff", 0.5f)).transform.localPosition = new Vector3(0, 3.4f, 0);
            // The liquid height is level·3.2, so level 0.5 gives 1.6. The tube never calls
            // SetLevel, so v.level stays unset.
            v.liquid = Solid(v.g, "Liquid", TubeLiquidMesh, RealWater, new Vector3(0, 0.04f, 0), new Vector3(1f, level * 3.2f, 1f));
            TintColor(v.liquid, liquid);
            return v;
        }

        /// <summary>
        /// StepFlame runs at once with zero time so the new flame's size, colour and visibility
        /// match its on value before the first update.
        /// </summary>
        private Flame MakeFlame(Transform parent, string objName, Vector3 pos, float size)
        {
            var f = new Flame { root = Node(objName, parent).transform, size = size };
            f.root.localPosition = pos;
            f.outer = Glow(f.root.transform, Hex("ff922b"), size, "Outer");
            f.core = Glow(f.root.transform, Hex("ffe066"), size * 0.5f, "Core");
            f.ro = f.outer.GetComponent<MeshRenderer>();
            f.rc = f.core.GetComponent<MeshRenderer>();
            StepFlame(f, 0, 0);
            return f;
        }

        private void StepFlame(Flame f, float dt, float t)
        {
            if (f == null || !f.root) return;
            // on eases toward target at 3 units per second, so a full ignite or fade takes about a
            // third of a second.
            f.on = Mathf.MoveTowards(f.on, f.target, dt * 3f);
            // The product of sines lies in [-1, 1], so the flicker factor ranges from 0.64 to 1.0
            // times on.
            float flick = f.on * (0.82f + 0.18f * Mathf.Sin(t * 17) * Mathf.Sin(t * 7.3f + 1));
            TintColor(f.ro, new Color(1f, 0.57f, 0.17f, 0.75f * flick * glowStrength));
            TintColor(f.rc, new Color(1f, 0.9f, 0.4f, 0.9f * flick * glowStrength));
            f.outer.localScale = Vector3.one * (f.size * (0.6f + 0.4f * flick));
            f.core.localScale = Vector3.one * (f.size * 0.5f * (0.6f + 0.4f * flick));
            f.outer.localPosition = new Vector3(0, f.size * 0.18f, 0);
            f.core.localPosition = new Vector3(0, f.size * 0.08f, 0);
            // The flame hides once on falls to 0.01 or below, so a flame that is out draws
            // nothing.
            f.root.gameObject.SetActive(f.on > 0.01f);
        }

        private Thermo MakeThermo(Transform parent, Vector3 pos)
        {
            var th = new Thermo { g = Node("Thermometer", parent).transform };
            th.g.localPosition = pos;
            Solid(th.g, "Tube", CylMesh, Glass("thermo_glass", Hex("ffffff", 0.22f), 0.95f), Vector3.zero, new Vector3(0.26f, 3.0f, 0.26f));
            var mercMat = Lit("mercury", Hex("e03131"), 0.8f, 0.2f, Hex("e03131") * 0.4f);
            Ball(th.g, "Bulb", 0.24f, () => mercMat).transform.localPosition = new Vector3(0, -1.6f, 0);
            th.merc = Solid(th.g, "Mercury", CylMesh, mercMat, Vector3.zero, new Vector3(0.13f, 1f, 0.13f)).transform;
            th.label = Label(th.g, "", Color.white, 4.2f, "Reading");
            th.label.fontStyle = FontStyles.Bold;
            th.label.transform.localPosition = new Vector3(0, 1.95f, 0);
            SetThermo(th, 25);
            return th;
        }

        /// <summary>
        /// Maps 0 to 80 °C onto a column height of 0 to 2.6, with a floor of 0.05; the base stays
        /// at y -1.5, just above the bulb. For 40 °C the top is 1.3 and the centre is at -0.85.
        /// There is no upper clamp, so values above 80 rise past the span. The label rounds to a
        /// whole degree.
        /// </summary>
        private static void SetThermo(Thermo th, float v)
        {
            if (th == null || !th.merc) return;
            th.value = v;
            const float span = 2.60f;
            float top = Mathf.Max(0.05f, (v / 80f) * span);
            th.merc.localScale = new Vector3(0.13f, top, 0.13f);
            th.merc.localPosition = new Vector3(0, -1.5f + top * 0.5f, 0);
            if (th.label) th.label.text = P(AcidContent.Bn(Mathf.RoundToInt(v)) + "°C");
        }

        private Transform MakeDropper(Transform parent, Vector3 pos)
        {
            var root = Node("Dropper", parent).transform;
            root.localPosition = pos;
            Solid(root, "Glass", CylMesh, Glass("dropper_glass", Hex("ffffff", 0.3f), 0.95f), Vector3.zero, new Vector3(0.14f, 1.6f, 0.14f));
            Solid(root, "Tip", ConeMesh, Glass("dropper_glass", Hex("ffffff", 0.3f), 0.95f), new Vector3(0, -0.8f, 0), new Vector3(0.14f, 0.25f, 0.14f), Quaternion.Euler(180, 0, 0));
            var bulb = Ball(root, "Bulb", 0.2f, () => Lit("rubber", Hex("343a40"), 0.35f));
            bulb.transform.localPosition = new Vector3(0, 0.95f, 0);
            bulb.transform.localScale = new Vector3(0.36f, 0.5f, 0.36f);
            return root;
        }

        /// <summary>
        /// Corner i takes its x, y and z signs from bits 0, 1 and 2. Each edge joins two corners
        /// that differ in one bit: four edges along each axis, twelve in all.
        /// </summary>
        private void BoxEdges(Transform parent, Vector3 half, Color c, float width)
        {
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
            int[,] e = { { 0, 1 }, { 2, 3 }, { 4, 5 }, { 6, 7 }, { 0, 2 }, { 1, 3 }, { 4, 6 }, { 5, 7 }, { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 } };
            for (int i = 0; i < 12; i++)
            {
                var l = Line(parent, "Edge", c, width);
                l.positionCount = 2;
                l.SetPosition(0, v[e[i, 0]]);
                l.SetPosition(1, v[e[i, 1]]);
            }
        }

        /// <summary>
        /// The material key comes from the colour, so ions of the same colour request the same
        /// material. The label size grows with r, and each label is stored in _letters together
        /// with its sphere's transform.
        /// </summary>
        private MeshRenderer Ion(Transform parent, string text, Color c, float r)
        {
            var m = Ball(parent, "Ion", r, () => Lit("ion_" + Key(c), c, 0.75f, 0.05f, c * 0.12f));
            var t = Label(parent, text, Color.white, r * 7.5f, "Ion Label");
            t.fontStyle = FontStyles.Bold;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, m.transform));
            return m;
        }

        /// <summary>
        /// Piecewise linear gradient over seven stops at pH 1, 3, 5, …, 13, clamped to the end
        /// colours outside that range. For pH 6 the colour lies halfway between the pH 5 and pH 7
        /// stops.
        /// </summary>
        private static Color PhColor(float ph)
        {
            float[] t = { 1f, 3f, 5f, 7f, 9f, 11f, 13f };
            string[] h = { "e03131", "f76707", "fab005", "40c057", "1c7ed6", "5f3dc4", "862e9c" };
            if (ph <= t[0]) return Hex(h[0]);
            for (int i = 1; i < t.Length; i++)
                if (ph <= t[i]) return Color.Lerp(Hex(h[i - 1]), Hex(h[i]), (ph - t[i - 1]) / (t[i] - t[i - 1]));
            return Hex(h[h.Length - 1]);
        }

        /// <summary>
        /// Empties the two lists in place and nulls every other Nt widget reference.
        /// </summary>
        private void ClearNtRefs()
        {
            _ntPts.Clear();
            _ntRows.Clear();
            _ntPills = null; _ntAsk = null;
            _ntDropBtn = _ntMlBtn = _ntCockBtn = _ntAgain = null;
            _ntQ = null; _ntDrops = null; _ntFlask = null;
        }

        /// <summary>
        /// NtAcidMl is doubled when _ntAcid is non-zero: 10 gives 20, while _ntAcid = 0 keeps 10.
        /// </summary>
        private float NtVeq => NtAcidMl * (_ntAcid == 0 ? 1f : 2f);
    }
}
