/*
 * Builds and animates the apparatus for a periodic-table lab scene: reaction playback, prediction
 * cards and choice pills, lathed glassware, flames, a thermometer, a dropper, labelled ions, pH
 * colours and generated sprites. ReactorUpdate is stepped each frame with a time delta and moves a
 * Reactor through shake, break, flight and product phases, then sets done and calls onDone.
 * Meshes, materials and sprites are built lazily through Persist and PersistSprite under string
 * keys. SetLevel, SetThermo and StepFlame rebuild transforms from stored fields, so they can be
 * called again at any time. The last members reset and rebuild the references used by the table
 * view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch4.Periodic
{
    public partial class TableLab : MonoBehaviour
    {
        /// <summary>
        /// Plays one reaction on a timeline in R.t seconds: 0 to 0.8 reactants jitter, at 0.8 they
        /// burst and hide and the flying pieces appear, 0.8 to 2.6 the pieces arc to their targets,
        /// and from 2.6 on products are shown.
        /// </summary>
        void ReactorUpdate(Reactor R, float dt)
        {
            // With no reaction assigned nothing moves, not even idle motion.
            if (R.rx == null) return;
            if (!R.Running)
            {
                // A reactor that is not running only idles its molecules, spinning them or letting
                // falling ones settle.
                foreach (var m in R.re) Idle(m, dt);
                foreach (var m in R.pr) Idle(m, dt);
                return;
            }
            R.t += dt;
            float s = R.t;
            if (s < 0.8f)
            {
                foreach (var m in R.re)
                    m.g.localPosition = m.home + RndV(-1f, 1f) * (0.05f * s / 0.8f);
                return;
            }
            if (!R.broke)
            {
                // Setting broke first makes the burst and the visibility swap happen in a single
                // frame even though every later frame passes through here.
                R.broke = true;
                foreach (var m in R.re)
                { Burst(VL(m.g), Hex("ffd43b"), 8, 1.2f, 0.12f, 0.4f); m.g.gameObject.SetActive(false); }
                foreach (var f in R.fly)
                { f.r.gameObject.SetActive(true); if (f.l) f.l.gameObject.SetActive(true); }
            }
            if (s < 2.6f)
            {
                // Maps 0.8 to 2.6 seconds onto 0 to 1 before easing; at s = 1.6 the raw value is
                // 0.5.
                float k = Smooth(Mathf.Clamp01((s - 0.8f) / 1.6f));
                foreach (var f in R.fly)
                {
                    // The control point sits 1.1 above the midpoint, so at k = 0.5 the piece
                    // passes 0.55 above the straight line between from and to.
                    Vector3 ctrl = Vector3.Lerp(f.from, f.to, 0.5f) + new Vector3(0f, 1.1f, 0f);
                    // Quadratic Bezier: weights (1-k)², 2k(1-k) and k² always sum to 1, so k = 0
                    // gives from and k = 1 gives to.
                    f.r.transform.localPosition = f.from * ((1f - k) * (1f - k)) + ctrl * (2f * k * (1f - k)) + f.to * (k * k);
                    Color c = Color.Lerp(f.c0, f.c1, k);
                    Tint(f.r, c, c * 0.05f);
                    f.r.transform.localScale = Vector3.one * Mathf.Lerp(f.s0, f.s1, k);
                }
                return;
            }
            // Clearing fly after destroying the pieces leaves nothing to destroy on later frames
            // that reach this point.
            foreach (var f in R.fly)
            { if (f.l) Zap(f.l.gameObject); if (f.r) Zap(f.r.gameObject); }
            R.fly.Clear();
            // rx.ppt lists species separated by spaces; they are turned into commas so ParseSp can
            // split them.
            var prods = ParseSp(R.rx.ppt.Replace(' ', ','));
            foreach (var m in R.pr)
            {
                m.g.gameObject.SetActive(true);
                Burst(VL(m.g), Hex("8ce99a"), 10, 1.4f, 0.12f, 0.5f);
                // Products whose species appears in rx.ppt are sent falling toward y = -1.9; the
                // rest are shown in place and spin in Idle.
                foreach (var kv in prods) if (kv.Key == m.sp) { m.fall = true; m.fy = -1.9f; }
            }
            R.done = true;
            if (R.onDone != null) R.onDone();
        }
        void Idle(Mol m, float dt)
        {
            // Skips molecules whose transform is destroyed or whose object is inactive.
            if (!m.g || !m.g.gameObject.activeSelf) return;
            if (m.fall)
            {
                Vector3 p = m.g.localPosition;
                // Closes part of the gap to fy each frame at a rate of 1.5 per second; with dt =
                // 0.02 it moves 3% of the remaining distance, and a dt of 2/3 second or more snaps
                // straight to fy.
                p.y += (m.fy - p.y) * Mathf.Min(1f, dt * 1.5f);
                m.g.localPosition = p;
            }
            else m.g.Rotate(0f, dt * spinSpeed * Mathf.Rad2Deg, 0f, Space.Self);
        }

        /// <summary>
        /// Builds a prediction card holding an eyebrow line, an empty question and count option
        /// pills; pick receives the pressed option's index.
        /// </summary>
        Ask MakeAsk(Transform parent, string objName, int count, Action<int> pick)
        {
            var card = Card(parent, objName, CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            var ey = Txt(card, "আগে অনুমান করুন", 15f, CGold, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) ey.lineSpacing = 0f;
            var q = InfoText(card, "", 17f, CInk, "Question");
            var opts = PillFlow(card, "Options", count, 1, 17f, pick);
            return new Ask { card = card, eyebrow = ey, q = q, opts = opts };
        }
        /// <summary>
        /// An empty question hides the whole card; picked below zero means nothing is chosen yet,
        /// and once picked is set the right answer is marked and the outline switches from a faded
        /// accent to the rim colour.
        /// </summary>
        void ShowAsk(Ask a, string eyebrow, string q, string[] opts, int right, int picked)
        {
            if (a == null) return;
            a.card.gameObject.SetActive(!string.IsNullOrEmpty(q));
            SetText(a.eyebrow, eyebrow);
            SetText(a.q, q);
            // A null opts array hides every pill; options beyond the pills that exist are ignored.
            int cnt = opts == null ? 0 : opts.Length;
            for (int i = 0; i < a.opts.Count; i++)
            {
                bool used = i < cnt;
                a.opts[i].button.gameObject.SetActive(used);
                if (used) SetPillText(a.opts[i], opts[i]);
            }
            MarkPills(a.opts, picked >= 0, right, picked);
            Transform stroke = a.card.Find("Stroke");
            if (stroke) stroke.GetComponent<Image>().color = picked >= 0 ? CRim : Fade(CAccent, .8f);
        }

        List<Pill> Modes(Transform parent, string[] names, Action<int> pick)
        {
            Section(parent, "কী দেখবেন");
            var row = ModeRow(parent);
            var pills = new List<Pill>();
            for (int i = 0; i < names.Length; i++)
            {
                // Copies the loop index so each card's callback keeps its own value instead of
                // sharing the final i.
                int idx = i;
                pills.Add(ModeCard(row, names[i], -1, () => pick(idx)));
            }
            return pills;
        }
        /// <summary>
        /// Turns on only pill m; passing -1 or any out-of-range value turns all of them off.
        /// </summary>
        static void MarkModes(List<Pill> l, int m)
        {
            if (l == null) return;
            for (int i = 0; i < l.Count; i++) SetPillOn(l[i], i == m);
        }

        /// <summary>
        /// Pill texts are set by index, so PillFlow must return at least names.Length pills; box
        /// returns the wrapper for later layout use.
        /// </summary>
        List<Pill> Choices(Transform parent, string title, string[] names, float size, Action<int> pick, out RectTransform box)
        {
            box = VBox(parent, 8f, "Choices");
            Section(box, title);
            var chs = PillFlow(box, "Choice Buttons", names.Length, 1, size, pick);
            for (int i = 0; i < names.Length; i++) SetPillText(chs[i], names[i]);
            return chs;
        }
        static void MarkChoice(List<Pill> l, int k)
        {
            if (l == null) return;
            for (int i = 0; i < l.Count; i++) SetPillOn(l[i], i == k);
        }
        /// <summary>
        /// Returns null for a null list, an index outside the list, or a pill whose button has been
        /// destroyed.
        /// </summary>
        RectTransform ChoiceAt(List<Pill> l, int k)
        {
            if (l == null || k < 0 || k >= l.Count || !l[k].button) return null;
            return (RectTransform)l[k].button.transform;
        }

        /// <summary>
        /// Revolved profile with 96 segments: outer wall widens from radius 1.72 at the base to
        /// 1.80 at the 3.2 rim, inner wall goes from 1.74 down to 1.66, over a floor 0.08 thick.
        /// </summary>
        Mesh BeakerMesh
            => Persist("mesh_beaker_thick", () => Lathe("RxBeaker",
                   new Vector2[]
                   {
                       new(0f, 0f), new(1.72f, 0f), new(1.80f, 3.2f), new(1.74f, 3.2f),
                       new(1.66f, 0.08f), new(0f, 0.08f)
                   }, 96));
        /// <summary>
        /// Profile runs from the bottom centre round a 0.42 quarter circle up the outer wall to
        /// 3.40, across the lip to 0.385, then down the inner wall and back round; the inner curve
        /// is raised 0.0175, so the inside bottom is at y = 0.0525.
        /// </summary>
        Mesh TubeGlassMesh
        => Persist("mesh_test_tube", () =>
        {
            var pts = new List<Vector2>();
            int seg = 10;
            for (int i = 0; i <= seg; i++)
            {
                float a = -Mathf.PI * 0.5f + i / (float)seg * (Mathf.PI * 0.5f);
                pts.Add(new Vector2(0.42f * Mathf.Cos(a), 0.42f + 0.42f * Mathf.Sin(a)));
            }
            pts.Add(new Vector2(0.42f, 3.40f));
            pts.Add(new Vector2(0.385f, 3.40f));
            for (int i = seg; i >= 0; i--)
            {
                float a = -Mathf.PI * 0.5f + i / (float)seg * (Mathf.PI * 0.5f);
                pts.Add(new Vector2(0.385f * Mathf.Cos(a), 0.42f + 0.385f * Mathf.Sin(a) + 0.0175f));
            }
            return Lathe("RxTestTube", pts.ToArray(), 64);
        });
        /// <summary>
        /// Unit-height liquid with a 0.38 rounded bottom; callers scale y to set the fill, which
        /// stretches the round bottom along with it.
        /// </summary>
        Mesh TubeLiquidMesh
        => Persist("mesh_tube_liquid", () =>
        {
            var pts = new List<Vector2>();
            int seg = 10;
            for (int i = 0; i <= seg; i++)
            {
                float a = -Mathf.PI * 0.5f + i / (float)seg * (Mathf.PI * 0.5f);
                pts.Add(new Vector2(0.38f * Mathf.Cos(a), 0.38f + 0.38f * Mathf.Sin(a)));
            }
            pts.Add(new Vector2(0.38f, 1f));
            pts.Add(new Vector2(0f, 1f));
            return Lathe("RxTubeLiquid", pts.ToArray(), 48);
        });

        /// <summary>
        /// Shader and material are looked up once and then reused under the Persist key.
        /// </summary>
        Material RealGlass
        => Persist("mat_real_glass", () =>
        {
            var m = new Material(LabShaders.Find("WellaLio/Lab Glass"));
            m.name = "RealGlass";
            return m;
        });
        Material RealWater
        => Persist("mat_real_water", () =>
        {
            var m = new Material(LabShaders.Find("WellaLio/Lab Water"));
            m.name = "RealWater";
            return m;
        });
        Material Wood    => Lit("wood",  Hex("8d5524"), .25f, 0f);
        Material Steel   => Lit("steel", Hex("868e96"), .75f, .85f);

        /// <summary>
        /// r is the inner radius at the floor and h the full height, both already scaled, so
        /// SetLevel sizes the liquid in unscaled child space.
        /// </summary>
        Vessel MakeBeaker(Transform parent, string objName, float scale, float level, Color liquid)
                {
                    var v = new Vessel { g = Node(objName, parent).transform, r = 1.66f * scale, h = 3.2f * scale };
                    Solid(v.g, "Glass", BeakerMesh, RealGlass, Vector3.zero, Vector3.one * scale, Quaternion.identity);
                    Ring(v.g, "Rim", 1.8f * scale, .025f * scale, Hex("e7f0ff", .5f)).transform.localPosition = new(0, 3.2f * scale, 0);
                    v.liquid = Solid(v.g, "Liquid", CylMesh, RealWater, Vector3.zero, Vector3.one);
                    SetLevel(v, level);
                    Graduate(v, scale);
                    TintColor(v.liquid, liquid);
                    return v;
                }

        /// <summary>
        /// level is a fraction of v.h; the liquid column starts at y = 0.08 and is kept at least
        /// 0.02 tall so an empty vessel still shows a film.
        /// </summary>
        static void SetLevel(Vessel v, float level)
            {
                if (v == null || !v.liquid) return;
                v.level = level;
                // For r = 1.66, h = 3.2 and level 0.5: wh = 1.6, the centre is placed at 0.88, and
                // the diameter is 1.96 × 1.66 ≈ 3.25, just inside the glass.
                float wh = Mathf.Max(.02f, level * v.h);
                v.liquid.transform.localPosition = new Vector3(0, .08f + wh * .5f, 0);
                v.liquid.transform.localScale = new Vector3(v.r * 1.96f, wh, v.r * 1.96f);
                // The optional surface disc sits on top of the column and is slightly narrower
                // than the liquid.
                if (v.top)
                {
                    v.top.transform.localPosition = new Vector3(0, .08f + wh, 0);
                    v.top.transform.localScale = new Vector3(v.r * 1.93f, .012f, v.r * 1.93f);
                }
            }

            Vessel MakeTube(Transform parent, string objName, float level, Color liquid)
                {
                    var v = new Vessel { g = Node(objName, parent).transform, r = .38f, h = 3.4f };
                    Solid(v.g, "Glass", TubeGlassMesh, RealGlass, Vector3.zero, Vector3.one);
                    Ring(v.g, "Rim", .42f, .02f, Hex("e7f0ff", .5f)).transform.localPosition = new(0, 3.4f, 0);
                    // Fill is set by stretching the liquid mesh to level × 3.2 tall, lifted 0.04
                    // off the tube bottom.
                    v.liquid = Solid(v.g, "Liquid", TubeLiquidMesh, RealWater, new(0, .04f, 0), new(1f, level * 3.2f, 1f));
                    TintColor(v.liquid, liquid);
                    return v;
                }

                Flame MakeFlame(Transform parent, string objName, Vector3 pos, float size)
                {
                    var f = new Flame { root = Node(objName, parent).transform, size = size };
                    f.root.localPosition = pos;
                    f.outer = Glow(f.root, Hex("ff922b"), size, "Outer");
                    f.core = Glow(f.root, Hex("ffe066"), size * .5f, "Core");
                    f.ro = f.outer.GetComponent<MeshRenderer>();
                    f.rc = f.core.GetComponent<MeshRenderer>();
                    // Stepping with zero time applies the starting on value, so the flame may
                    // begin hidden.
                    StepFlame(f, 0f, 0f);
                    return f;
                }
                void StepFlame(Flame f, float dt, float t)
                {
                    if (f == null || !f.root) return;
                    // on moves toward target at 3 per second, so a full 0 to 1 change takes about
                    // a third of a second.
                    f.on = Mathf.MoveTowards(f.on, f.target, dt * 3f);
                    // The product of two sines stays in ±1, so flicker keeps k between 64% and
                    // 100% of on.
                    float k = f.on * (0.82f + 0.18f * Mathf.Sin(t * 17f) * Mathf.Sin(t * 7.3f + 1f));
                    TintColor(f.ro, new Color(1f, 0.57f, 0.17f, 0.75f * k * glowStrength));
                    TintColor(f.rc, new Color(1f, 0.90f, 0.40f, 0.90f * k * glowStrength));
                    // Both glows grow from 60% to 100% of their base size as k rises.
                    f.outer.localScale = Vector3.one * (f.size * (0.6f + 0.4f * k));
                    f.core.localScale = Vector3.one * (f.size * .5f * (0.6f + 0.4f * k));
                    f.outer.localPosition = new Vector3(0, f.size * .18f, 0);
                    f.core.localPosition = new Vector3(0, f.size * .08f, 0);
                    // The flame object is deactivated once on falls to 0.01 or below.
                    f.root.gameObject.SetActive(f.on > .01f);
                }

                Thermo MakeThermo(Transform parent, Vector3 pos)
                {
                    var th = new Thermo { g = Node("Thermometer", parent).transform };
                    th.g.localPosition = pos;
                    Solid(th.g, "Tube", CylMesh, Glass("thermo_glass", Hex("ffffff", .22f), .95f), Vector3.zero, new(.26f, 3f, .26f));
                    var merc = Lit("mercury", Hex("e03131"), .8f, .2f, Hex("e03131") * .4f);
                    Ball(th.g, "Bulb", .24f, () => merc).transform.localPosition = new(0, -1.6f, 0);
                    th.merc = Solid(th.g, "Mercury", CylMesh, merc, Vector3.zero, new(.13f, 1f, .13f)).transform;
                    th.label = Label(th.g, "", Color.white, 4.2f, "Reading");
                    th.label.fontStyle = FontStyles.Bold;
                    th.label.transform.localPosition = new(0, 1.95f, 0);
                    // The mercury and reading start at 25 °C.
                    SetThermo(th, 25f);
                    return th;
                }
                static void SetThermo(Thermo th, float v)
                {
                    if (th == null || !th.merc) return;
                    th.value = v;
                    // 80 °C fills 2.6 units, so 25 °C gives about 0.81; values are not clamped
                    // above, and 0.05 is the floor for low or negative readings.
                    float h = Mathf.Max(.05f, v / 80f * 2.6f);
                    th.merc.localScale = new Vector3(.13f, h, .13f);
                    // Offsetting by half the height keeps the column's bottom fixed at y = -1.5 as
                    // it grows.
                    th.merc.localPosition = new Vector3(0, -1.5f + h * .5f, 0);
                    if (th.label) th.label.text = P(TableContent.Bn(Mathf.RoundToInt(v)) + "°C");
                }
                Transform MakeDropper(Transform parent, Vector3 pos)
                {
                    var t = Node("Dropper", parent).transform;
                    t.localPosition = pos;
                    Solid(t, "Glass", CylMesh, Glass("dropper_glass", Hex("ffffff", .30f), .95f), Vector3.zero, new Vector3(.14f, 1.6f, .14f));
                    // The tip cone is flipped 180° to point down and placed at the bottom of the
                    // 1.6-tall body.
                    Solid(t, "Tip", ConeMesh,  Glass("dropper_glass", Hex("ffffff", .30f), .95f), new Vector3(0, -0.8f, 0), new Vector3(.14f, .25f, .14f), Quaternion.Euler(180, 0, 0));
                    var b = Ball(t, "Bulb", .20f, () => Lit("rubber", Hex("343a40"), .35f));
                    b.transform.localPosition = new Vector3(0, .95f, 0);
                    b.transform.localScale = new Vector3(.36f, .5f, .36f);
                    return t;
                }
                /// <summary>
                /// Draws the 12 edges of an axis-aligned box centred on the parent with one
                /// LineRenderer per edge.
                /// </summary>
                void BoxEdges(Transform parent, Vector3 half, Color c, float width)
                {
                    var v = new Vector3[8];
                    for (int i = 0; i < 8; i++)
                        v[i] = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                    // Each pair joins corners that differ in exactly one bit, giving four edges
                    // per axis.
                    int[,] e = { { 0, 1 }, { 2, 3 }, { 4, 5 }, { 6, 7 }, { 0, 2 }, { 1, 3 }, { 4, 6 }, { 5, 7 }, { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 } };
                    for (int i = 0; i < 12; i++)
                    {
                        var l = Line(parent, "Edge", c, width);
                        l.positionCount = 2;
                        l.SetPosition(0, v[e[i, 0]]);
                        l.SetPosition(1, v[e[i, 1]]);
                    }
                }
                MeshRenderer Ion(Transform parent, string text, Color c, float r)
                {
                    var m = Ball(parent, "Ion", r, () => Lit("ion_" + Key(c), c, .75f, .05f, c * .12f));
                    // Label text size scales with the sphere radius.
                    var lab = Label(parent, text, Color.white, r * 7.5f, "Ion Label");
                    lab.fontStyle = FontStyles.Bold;
                    // The label is stored with the sphere's transform in _letters.
                    _letters.Add(new KeyValuePair<TextMeshPro, Transform>(lab, m.transform));
                    return m;
                }
                /// <summary>
                /// Interpolates linearly between seven colour stops at pH 1, 3, ..., 13; pH 8 is
                /// halfway between the 7 and 9 colours, and values outside 1 to 13 take the end
                /// colours.
                /// </summary>
                static Color PhColor(float ph)
                {
                    float[] p = { 1, 3, 5, 7, 9, 11, 13 };
                    string[] h = { "e03131", "f76707", "fab005", "40c057", "1c7ed6", "5f3dc4", "862e9c" };
                    if (ph <= p[0]) return Hex(h[0]);
                    for (int i = 1; i < p.Length; i++)
                        if (ph <= p[i])
                            return Color.Lerp(Hex(h[i - 1]), Hex(h[i]), (ph - p[i - 1]) / (p[i] - p[i - 1]));
                    return Hex(h[h.Length - 1]);
                }
                /// <summary>
                /// Renders a 64×64 lit ball: a fixed ambient share plus diffuse from light L, a
                /// Blinn highlight using the half vector between L and the view axis, and
                /// transparent corners.
                /// </summary>
                Sprite Sphere => PersistSprite("sprite_sphere", () =>
                                {
                                    const int N = 64;
                                    var tex = new Texture2D(N, N, TextureFormat.RGBA32, false);
                                    tex.wrapMode = TextureWrapMode.Clamp;
                                    tex.filterMode = FilterMode.Bilinear;
                                    tex.name = "Sphere";
                                    var px = new Color[N * N];
                                    Vector3 L = new Vector3(-.45f, .55f, .7f).normalized;
                                    Vector3 hv = (L + Vector3.forward).normalized;
                                    for (int y = 0; y < N; y++)
                                        for (int x = 0; x < N; x++)
                                        {
                                            // Pixel centres are mapped to -1 to 1, so the disc
                                            // touches the texture edges.
                                            float u = (x + .5f) / N * 2f - 1f, v = (y + .5f) / N * 2f - 1f;
                                            float r2 = u * u + v * v;
                                            if (r2 > 1f) { px[y * N + x] = new Color(1, 1, 1, 0); continue; }
                                            Vector3 n = new Vector3(u, v, Mathf.Sqrt(1f - r2));
                                            float key = 0.42f + 0.58f * Mathf.Max(0f, Vector3.Dot(n, L));
                                            float spec = Mathf.Pow(Mathf.Max(0f, Vector3.Dot(n, hv)), 28f) * .9f;
                                            float L_ = Mathf.Clamp01(key + spec);
                                            // Distance to the rim in pixels, since the radius is
                                            // N/2 pixels; alpha fades over the last pixel for a
                                            // smooth edge.
                                            float a = Mathf.Clamp01((1f - Mathf.Sqrt(r2)) * N * .5f);
                                            px[y * N + x] = new Color(L_, L_, L_ + spec * .1f, a);
                                        }
                                    tex.SetPixels(px); tex.Apply(false, false);
                                    return tex;
                                }, 0.0f);
                Sprite SoftDot => PersistSprite("sprite_soft_dot", () =>
                {
                    const int N = 64;
                    var tex = new Texture2D(N, N, TextureFormat.RGBA32, false);
                    tex.wrapMode = TextureWrapMode.Clamp;
                    tex.filterMode = FilterMode.Bilinear;
                    tex.name = "SoftDot";
                    var px = new Color[N * N];
                    for (int y = 0; y < N; y++)
                        for (int x = 0; x < N; x++)
                        {
                            // d is the distance from the centre as a fraction of the radius,
                            // reaching 1 at the edge midpoints.
                            float d = new Vector2(x + .5f - N / 2f, y + .5f - N / 2f).magnitude / (N / 2f);
                            float f = Mathf.Clamp01(1f - d);
                            // Smoothstep falloff: at d = 0.5, f = 0.5 and alpha = 0.25 × 2 = 0.5;
                            // corners beyond the radius are fully transparent.
                            px[y * N + x] = new Color(1f, 1f, 1f, f * f * (3f - 2f * f));
                        }
                    tex.SetPixels(px);
                    tex.Apply(false, false);
                    return tex;
                }, 0f);

                void ClearTbRefs()
                {
                    // Empties every table-view list and nulls its object references, then sets
                    // _pxSnap.
                    _pxTiles.Clear(); _pxHeads.Clear(); _pxModes.Clear(); _pxLeg.Clear();
                    _pxFactL.Clear(); _pxFactV.Clear(); _pxRings.Clear(); _pxDots.Clear(); _pxDotOrbit.Clear();
                    _px = _pxGrid = _pxDetail = _pxTempRow = _pxYearRow = _pxGrad = _pxPlaneBack = _pxPlaneFront = null;
                    _pxSpot = null; _pxDetailCg = null;
                    _pxSnap = true;
                }

                void BuildTbStage()
                {
                    _tbRoot = Node("Table Model", _view).transform;
                }
                void BuildTbControls(Transform content)
                {
                    // Slot 1 of _ctrlRoots holds the table panel; BuildPx runs only when the UI
                    // root has a Safe Area child.
                    _ctrlRoots[1] = VBox(content, 10f, "Table Panel").gameObject;
                    var area = _uiRoot ? _uiRoot.Find("Safe Area") as RectTransform : null;
                    if (area) BuildPx(area);
                }
                void BuildTbInfo(Transform content)
                {
                    // Slot 1 of _panes holds the table info pane.
                    _panes[1] = VBox(content, 10f, "Table Info").gameObject;
                }
                /// <summary>
                /// PxShow(true) runs before PxPaint.
                /// </summary>
                void ResetTb() { PxShow(true); PxPaint(); }
                void TbClick(Vector2 pos) { }
                string TbBadge()
                {
                    // Clamps the selection to 1 to 118 before the 0-based lookup, so a selection
                    // of 0 shows the first symbol.
                    return TableContent.Sym[Mathf.Clamp(_pxSel, 1, 118) - 1];
                }
    }
}
