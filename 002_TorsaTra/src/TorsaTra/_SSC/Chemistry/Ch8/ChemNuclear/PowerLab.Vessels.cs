/*
 * Builds and animates the apparatus in one chemistry lab scene. Each frame, ReactorUpdate moves a
 * Reactor through its fission phases. Vessel, flame and thermometer helpers build scene objects
 * and then update them through SetLevel, StepFlame and SetThermo. Small UI builders create the
 * question cards, the mode and choice pills, and their highlight state. BuildUI sets up a
 * screen-space canvas, with controls on the left, information on the right and the model area
 * between them. The scaffolding steps run on every build, but most styling applies only while
 * `_fresh` was true just after the matching UiRect call.
 */
using System.Collections.Generic;
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    // Lab renderer for Ch8 > বিভাজন ও সংযোজন.
    public partial class PowerLab : MonoBehaviour
    {
        // Fission kit: ReactorUpdate is the fission animation.
        void ReactorUpdate(Reactor R, float dt)
        {
            // Nothing animates until a reaction is assigned. While the reactor is stopped, both
            // reactants and products fall back to idle motion and the clock does not advance.
            if (R.rx == null) return;
            if (!R.Running) { foreach (var a in R.re) Idle(a, dt); foreach (var a in R.pr) Idle(a, dt); return; }
            // R.t is the phase clock. The phases are a quiver for t < 0.8, a break at 0.8,
            // fragment flight until 2.6, then the product reveal.
            R.t += dt;
            float t = R.t;
            if (t < 0.8f) // atoms quiver under the squeeze
            {
                // The jitter amplitude grows linearly with time. At t = 0.4 each atom strays up to
                // 0.025 from its home position, and at t = 0.8 the amplitude reaches 0.05.
                foreach (var a in R.re) a.g.localPosition = a.home + RndV(-1, 1) * (0.05f * t / 0.8f);
                return;
            }
            if (!R.broke) // break: yellow sparks fly off, fragments take their places
            {
                // R.broke makes the burst run once. Without it, every frame between 0.8 and 2.6
                // would spawn another spark burst.
                R.broke = true;
                foreach (var a in R.re) { Burst(VL(a.g), Hex("ffd43b"), 8, 1.2f, 0.12f, 0.4f); a.g.gameObject.SetActive(false); }
                foreach (var f in R.fly) { f.r.gameObject.SetActive(true); if (f.l) f.l.gameObject.SetActive(true); }
            }
            if (t < 2.6f) // fragments arc out along a sine
            {
                // (t - 0.8) / 1.6 reaches 1 at t = 2.4. From 2.4 to 2.6 the fragments therefore
                // rest at their end points before they are removed.
                float k = Smooth(Mathf.Clamp01((t - 0.8f) / 1.6f));
                foreach (var f in R.fly)
                {
                    Vector3 peak = Vector3.Lerp(f.from, f.to, 0.5f) + new Vector3(0, 1.1f, 0);
                    // This is a quadratic Bézier curve with its control point 1.1 above the
                    // midpoint. At k = 0.5 the weights are 0.25·from + 0.5·peak + 0.25·to, which
                    // puts the fragment 0.55 above the midpoint of the straight path.
                    f.r.transform.localPosition = f.from * ((1 - k) * (1 - k)) + peak * (2 * k * (1 - k)) + f.to * (k * k);
                    Color cc = Color.Lerp(f.c0, f.c1, k);
                    Tint(f.r, cc, cc * 0.05f);
                    f.r.transform.localScale = Vector3.one * Mathf.Lerp(f.s0, f.s1, k);
                }
                return;
            }
            // Fragments and their lines are destroyed and the list is emptied. This step therefore
            // acts on the fly set only once.
            foreach (var f in R.fly) { if (f.l) Zap(f.l.gameObject); if (f.r) Zap(f.r.gameObject); }
            R.fly.Clear();
            // Spaces in ppt become commas before parsing, so a space-separated product list parses
            // the same way as a comma-separated one.
            var pp = ParseSp(R.rx.ppt.Replace(' ', ','));
            foreach (var a in R.pr)
            {
                a.g.gameObject.SetActive(true);
                Burst(VL(a.g), Hex("8ce99a"), 10, 1.4f, 0.12f, 0.5f);
                // Only a product whose species matches a parsed key gets fall set. From then on,
                // Idle slides that product down toward y = -1.9 instead of spinning it.
                foreach (var p in pp) if (p.Key == a.sp) { a.fall = true; a.fy = -1.9f; }
            }
            // done is set and onDone is invoked, so a listener can start the next step.
            R.done = true;
            R.onDone?.Invoke();
        }

        void Idle(Mol a, float dt) // idle atoms spin until a chem step takes them over with fall = true
        {
            // Atoms that are destroyed or hidden are skipped, which lets the reactant list keep
            // its hidden members after the break.
            if (!a.g || !a.g.gameObject.activeSelf) return;
            // Each frame closes the gap to fy by the fraction min(1, dt·1.5). At dt = 0.02 it
            // moves 3% of the remaining distance, which gives an ease-out approach. Otherwise
            // spinSpeed is treated as radians per second and multiplied by 57.29578, the degrees
            // in one radian, for Rotate.
            if (a.fall) { Vector3 p = a.g.localPosition; p.y += (a.fy - p.y) * Mathf.Min(1f, dt * 1.5f); a.g.localPosition = p; }
            else a.g.Rotate(0, dt * spinSpeed * 57.29578f, 0, Space.World);
        }

        // One short question with its answer buttons.
        Ask MakeAsk(Transform parent, string objName, int count, System.Action<int> pick)
        {
            // The card holds a fixed eyebrow line, an initially empty question and `count` option
            // pills. ShowAsk fills these in later, and pick receives the index of the pressed
            // pill.
            var card = Card(parent, objName, CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8);
            var eyebrow = Txt(card, "আগে অনুমান করুন", 15, CGold, TMPro.FontStyles.Bold,
                TMPro.TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) eyebrow.lineSpacing = 0;
            var q = InfoText(card, "", 17, CInk, "Question");
            var opts = PillFlow(card, "Options", count, 1, 17, pick);
            return new Ask { card = card, eyebrow = eyebrow, q = q, opts = opts };
        }

        /// <summary>
        /// When q is null or empty, the whole card is hidden. A picked value below zero means the
        /// question is still unanswered.
        /// </summary>
        void ShowAsk(Ask a, string eyebrow, string q, string[] opts, int right, int picked)
        {
            if (a == null) return;
            a.card.gameObject.SetActive(!string.IsNullOrEmpty(q));
            SetText(a.eyebrow, eyebrow);
            SetText(a.q, q);
            int n = opts == null ? 0 : opts.Length;
            // Pills beyond the length of opts are hidden rather than destroyed. One Ask built with
            // four pills can therefore show two options or four, and a null opts hides them all.
            for (int k = 0; k < a.opts.Count; k++)
            {
                bool used = k < n;
                a.opts[k].button.gameObject.SetActive(used);
                if (used) SetPillText(a.opts[k], opts[k]);
            }
            MarkPills(a.opts, picked >= 0, right, picked); // ticks only once answered
            var st = a.card.Find("Stroke");
            // After an answer, the stroke switches from the faded accent to the rim color, marking
            // the card as settled.
            if (st) st.GetComponent<Image>().color = picked >= 0 ? CRim : Fade(CAccent, 0.8f);
        }

        // Mode chooser: one large card per mode in one row.
        List<Pill> Modes(Transform parent, string[] names, System.Action<int> pick)
        {
            // The section title is added first, then a row that receives one ModeCard per name, in
            // the order of names.
            Section(parent, "কী দেখবেন");
            var row = ModeRow(parent);
            var list = new List<Pill>();
            for (int a = 0; a < names.Length; a++)
            {
                // The copy is needed because a C# for loop shares one variable across iterations.
                // Without it, every card would call pick with names.Length.
                int idx = a;
                list.Add(ModeCard(row, names[a], -1, () => pick(idx)));
            }
            return list;
        }

        static void MarkModes(List<Pill> l, int m)
        {
            if (l == null) return;
            // At most one pill is turned on. Passing -1, or any index outside the list, turns them
            // all off.
            for (int a = 0; a < l.Count; a++) SetPillOn(l[a], a == m);
        }

        // Candidate cards: a titled column of choice pills.
        List<Pill> Choices(Transform parent, string title, string[] names, float size, System.Action<int> pick,
            out RectTransform box)
        {
            // The box is returned through out so the caller can show or hide the whole column.
            // PillFlow creates exactly names.Length pills, and the loop then labels them by index.
            box = VBox(parent, 8, "Choices");
            Section(box, title);
            var list = PillFlow(box, "Choice Buttons", names.Length, 1, size, pick);
            for (int a = 0; a < names.Length; a++) SetPillText(list[a], names[a]);
            return list;
        }

        // Highlights the candidate card at index k.
        static void MarkChoice(List<Pill> l, int k)
        {
            // This follows the same rule as MarkModes: only index k lights, and an out-of-range k
            // clears the highlight on every pill.
            if (l == null) return;
            for (int a = 0; a < l.Count; a++) SetPillOn(l[a], a == k);
        }

        RectTransform ChoiceAt(List<Pill> l, int k)
        {
            // A null result covers a null list, k outside 0..Count-1 and a pill whose button has
            // been destroyed. Callers must handle null.
            return l != null && k >= 0 && k < l.Count && l[k].button
                ? (RectTransform)l[k].button.transform : null;
        }

        /// <summary>
        /// The points are (radius, height) pairs of the wall section. The outer radius flares from
        /// 1.72 at the base to 1.80 at the lip. The inner wall returns from 1.74 down to 1.66, and
        /// the glass floor is 0.08 thick.
        /// </summary>
        Mesh BeakerMesh => Persist("mesh_beaker_thick", () => Lathe("RxBeaker", new[]
        {
            new Vector2(0f, 0f),
            new Vector2(1.72f, 0f),
            new Vector2(1.80f, 3.20f),
            new Vector2(1.74f, 3.20f),
            new Vector2(1.66f, 0.08f),
            new Vector2(0f, 0.08f)
        }, 96));

        Mesh TubeGlassMesh => Persist("mesh_test_tube", () =>
        {
            var p = new List<Vector2>();
            int seg = 10;
            for (int a = 0; a <= seg; a++) // outer rounded base (quarter arc)
            {
                // th sweeps from -π/2 to 0 in ten steps. At a = 0 the point is (0, 0), the base
                // centre, and at a = 10 it is (0.42, 0.42), where the straight wall begins.
                float th = -Mathf.PI / 2 + a * (Mathf.PI / 2) / seg;
                p.Add(new Vector2(0.42f * Mathf.Cos(th), 0.42f + 0.42f * Mathf.Sin(th)));
            }
            p.Add(new Vector2(0.42f, 3.4f));
            p.Add(new Vector2(0.385f, 3.4f));
            // The inner arc is traced in reverse so the outline runs up the outside and back down
            // the inside. Its centre is lifted by 0.0175, which puts the inner floor at 0.42 -
            // 0.385 + 0.0175 = 0.0525.
            for (int a = seg; a >= 0; a--) // inner rounded base (glass wall, matches water floor)
            {
                float th = -Mathf.PI / 2 + a * (Mathf.PI / 2) / seg;
                p.Add(new Vector2(0.385f * Mathf.Cos(th), 0.42f + 0.385f * Mathf.Sin(th) + 0.0175f));
            }
            return Lathe("RxTestTube", p.ToArray(), 64);
        });

        Mesh TubeLiquidMesh => Persist("mesh_tube_liquid", () =>
        {
            var p = new List<Vector2>();
            int seg = 10;
            for (int a = 0; a <= seg; a++) // rounded floor matching the glass wall
            {
                // The arc has radius 0.38, just inside the inner glass radius of 0.385. The wall
                // then rises to a height of exactly 1, so a y scale on this mesh equals the liquid
                // height.
                float th = -Mathf.PI / 2 + a * (Mathf.PI / 2) / seg;
                p.Add(new Vector2(0.38f * Mathf.Cos(th), 0.38f + 0.38f * Mathf.Sin(th)));
            }
            p.Add(new Vector2(0.38f, 1f));
            p.Add(new Vector2(0f, 1f));
            return Lathe("RxTubeLiquid", p.ToArray(), 48);
        });

        // Pure refractive glass (see LabShaders Lab Glass).
        Material RealGlass => Persist("mat_real_glass", () =>
            new Material(LabShaders.Find("WellaLio/Lab Glass")) { name = "RealGlass" });

        /// <summary>
        /// Glass and water each come from their own named lab shader, and each material is
        /// requested through Persist under a fixed key.
        /// </summary>
        Material RealWater => Persist("mat_real_water", () =>
            new Material(LabShaders.Find("WellaLio/Lab Water")) { name = "RealWater" });

        // Shared wood/steel paint for the bench, grips, and holders
        Material Wood => Lit("wood", Hex("8d5524"), 0.25f, 0f);
        Material Steel => Lit("steel", Hex("868e96"), 0.75f, 0.85f);

        // ----- beaker/tube/burner/thermo/dropper: liquid, metal, Bunsen -----

        // Beaker: lathe glass + rim ring + liquid cylinder + graduations. `scale` sizes the whole
        // vessel; `level` is the fill fraction of its height.
        Vessel MakeBeaker(Transform parent, string objName, float scale, float level, Color liquid)
        {
            // r = 1.66·scale is the inner floor radius and h = 3.2·scale is the glass height.
            // SetLevel uses both to size the liquid.
            var v = new Vessel { g = Node(objName, parent).transform, r = 1.66f * scale, h = 3.2f * scale };
            Solid(v.g, "Glass", BeakerMesh, RealGlass, Vector3.zero, Vector3.one * scale, Quaternion.identity);
            // The rim ring sits at the lip height of 3.2·scale, with the outer radius of the lip.
            Ring(v.g, "Rim", 1.80f * scale, 0.025f * scale, Hex("e7f0ff", 0.5f)).transform.localPosition = new Vector3(0, 3.2f * scale, 0);
            v.liquid = Solid(v.g, "Liquid", CylMesh, RealWater, Vector3.zero, Vector3.one, Quaternion.identity);
            // The liquid mesh is placed with unit scale and is sized by SetLevel right afterwards.
            // SetLevel must therefore run after v.liquid is assigned.
            SetLevel(v, level);
            Graduate(v, scale);
            TintColor(v.liquid, liquid);
            return v;
        }

        static void SetLevel(Vessel v, float level)
        {
            if (v == null || !v.liquid) return;
            v.level = level;
            // Height of the liquid column. At scale 1 and level 0.5, water is 1.6, centred at 0.08
            // + 0.8 = 0.88. The 0.02 floor keeps an empty vessel from collapsing to zero height.
            float water = Mathf.Max(0.02f, level * v.h);
            v.liquid.transform.localPosition = new Vector3(0, 0.08f + water * 0.5f, 0);
            // The diameter is r·1.96. At scale 1 that is 3.25, just under the inner floor diameter
            // of 3.32, so the liquid does not poke through the glass.
            v.liquid.transform.localScale = new Vector3(v.r * 1.96f, water, v.r * 1.96f);
            if (v.top)
            {
                // When a surface disc exists, it sits exactly on top of the column and is slightly
                // narrower, at 1.93·r, with a thin 0.012 thickness.
                v.top.transform.localPosition = new Vector3(0, 0.08f + water, 0);
                v.top.transform.localScale = new Vector3(v.r * 1.93f, 0.012f, v.r * 1.93f);
            }
        }

        // Test tube: lathe glass shell with a rim ring and a liquid body inside.
        Vessel MakeTube(Transform parent, string objName, float level, Color liquid)
        {
            // r and h match the tube's inner radius and outer height so the tube works with code
            // that reads Vessel dimensions.
            var v = new Vessel { g = Node(objName, parent).transform, r = 0.38f, h = 3.4f };
            Solid(v.g, "Glass", TubeGlassMesh, RealGlass, Vector3.zero, Vector3.one, Quaternion.identity);
            Ring(v.g, "Rim", 0.42f, 0.02f, Hex("e7f0ff", 0.5f)).transform.localPosition = new Vector3(0, 3.4f, 0);
            // Because the liquid mesh is one unit tall, scaling y by level·3.2 makes the fill
            // height. For example, level 0.5 gives 1.6. The 0.04 lift lets the liquid floor clear
            // the bottom of the glass.
            v.liquid = Solid(v.g, "Liquid", TubeLiquidMesh, RealWater, new Vector3(0, 0.04f, 0), new Vector3(1, level * 3.2f, 1), Quaternion.identity);
            TintColor(v.liquid, liquid);
            return v;
        }

        // Flame: an outer and a core glow; `size` scales the flame.
        Flame MakeFlame(Transform parent, string objName, Vector3 pos, float size)
        {
            // size scales both glows. The core is half the size of the outer glow and is drawn in
            // a paler yellow.
            var f = new Flame { root = Node(objName, parent).transform, size = size };
            f.root.localPosition = pos;
            f.outer = Glow(f.root, Hex("ff922b"), size, "Outer");
            f.core = Glow(f.root, Hex("ffe066"), size * 0.5f, "Core");
            f.ro = f.outer.GetComponent<MeshRenderer>();
            f.rc = f.core.GetComponent<MeshRenderer>();
            // This first step runs with dt 0, so nothing eases. The flame is drawn, and shown or
            // hidden, according to its starting on value.
            StepFlame(f, 0, 0);
            return f;
        }

        void StepFlame(Flame f, float dt, float t)
        {
            if (f == null || !f.root) return;
            // on moves toward target at 3 units per second, so a flame goes from 0 to 1 in about a
            // third of a second.
            f.on = Mathf.MoveTowards(f.on, f.target, dt * 3f);
            // The product of the two sines ranges from -1 to 1, so flick varies between 0.64·on
            // and 1.0·on. The two frequencies do not line up, which keeps the flicker from looking
            // periodic.
            float flick = f.on * (0.82f + 0.18f * Mathf.Sin(t * 17f) * Mathf.Sin(t * 7.3f + 1f));
            TintColor(f.ro, new Color(1f, 0.57f, 0.17f, 0.75f * flick * glowStrength));
            TintColor(f.rc, new Color(1f, 0.9f, 0.4f, 0.9f * flick * glowStrength));
            // The scale follows flick. At full flicker the outer glow is 1.0·size and at the
            // dimmest it is 0.856·size. The core follows at half of those values.
            f.outer.localScale = Vector3.one * f.size * (0.6f + 0.4f * flick);
            f.core.localScale = Vector3.one * f.size * 0.5f * (0.6f + 0.4f * flick);
            f.outer.localPosition = new Vector3(0, f.size * 0.18f, 0);
            f.core.localPosition = new Vector3(0, f.size * 0.08f, 0);
            // Below 0.01 the flame is switched off entirely rather than drawn as a near-invisible
            // glow.
            f.root.gameObject.SetActive(f.on > 0.01f);
        }

        // Thermometer: glass tube + mercury bulb and column + a floating reading label.
        // SetThermo drives the column and the label.
        Thermo MakeThermo(Transform parent, Vector3 pos)
        {
            // The glass tube spans -1.5 to 1.5 around the root. The bulb sits below it at -1.6,
            // and the mercury column grows upward from -1.5.
            var t = new Thermo { g = Node("Thermometer", parent).transform };
            t.g.localPosition = pos;
            Solid(t.g, "Tube", CylMesh, Glass("thermo_glass", Hex("ffffff", 0.22f), 0.95f), Vector3.zero,
                new Vector3(0.26f, 3.0f, 0.26f), Quaternion.identity);
            var mercury = Lit("mercury", Hex("e03131"), 0.8f, 0.2f, Hex("e03131") * 0.4f);
            Ball(t.g, "Bulb", 0.24f, () => mercury).transform.localPosition = new Vector3(0, -1.6f, 0);
            t.merc = Solid(t.g, "Mercury", CylMesh, mercury, Vector3.zero,
                new Vector3(0.13f, 1f, 0.13f), Quaternion.identity).transform;
            t.label = Label(t.g, "", Color.white, 4.2f, "Reading");
            t.label.fontStyle = TMPro.FontStyles.Bold;
            t.label.transform.localPosition = new Vector3(0, 1.95f, 0);
            // This starts the reading at 25 °C. It also sets th.value, so a new thermometer never
            // shows a blank label.
            SetThermo(t, 25);
            return t;
        }

        private static void SetThermo(Thermo th, float v)
        {
            if (th == null || !th.merc) return;
            // th.value keeps the unrounded reading. The label shows the value rounded to the
            // nearest whole degree.
            th.value = v;
            // Tube: 0-80C maps across ~2.6cm.
            float h = Mathf.Max(0.05f, v / 80f * 2.6f);
            // The 80 °C reference maps to a length of 2.6, so 25 °C gives h = 0.8125. The 0.05
            // minimum keeps the column visible at about 1.5 °C and below. The position keeps the
            // column's bottom fixed at -1.5 while only its top moves.
            th.merc.localScale = new Vector3(0.13f, h, 0.13f);
            th.merc.localPosition = new Vector3(0, -1.5f + h * 0.5f, 0);
            if (th.label) th.label.text = P(PowerContent.Bn(Mathf.RoundToInt(v)) + "°C");
        }

        // Dropper: glass barrel + tip + rubber bulb in one tree so the pipette can stand as a unit.
        Transform MakeDropper(Transform parent, Vector3 pos)
        {
            // All parts are children of one node. Moving or tilting the returned transform
            // therefore carries the whole pipette.
            var d = Node("Dropper", parent).transform;
            d.localPosition = pos;
            Solid(d, "Glass", CylMesh, Glass("dropper_glass", Hex("ffffff", 0.3f), 0.95f), Vector3.zero,
                new Vector3(0.14f, 1.6f, 0.14f), Quaternion.identity);
            // The tip sits at -0.8, the bottom end of the 1.6-long barrel. It is rotated 180° so
            // the cone points downward.
            Solid(d, "Tip", ConeMesh, Glass("dropper_glass", Hex("ffffff", 0.3f), 0.95f), new Vector3(0, -0.8f, 0),
                new Vector3(0.14f, 0.25f, 0.14f), Quaternion.Euler(180f, 0, 0));
            var bulb = Ball(d, "Bulb", 0.2f, () => Lit("rubber", Hex("343a40"), 0.35f, 0f));
            // The bulb sits just above the barrel top at 0.8 and is stretched taller than wide.
            bulb.transform.localPosition = new Vector3(0, 0.95f, 0);
            bulb.transform.localScale = new Vector3(0.36f, 0.5f, 0.36f);
            return d;
        }

        // Wireframe box: twelve edge lines between the eight corners.
        void BoxEdges(Transform parent, Vector3 half, Color c, float width)
        {
            // Bits 0, 1 and 2 of the index choose the sign on x, y and z. Corner 5 (binary 101) is
            // therefore (+x, -y, +z).
            var corner = new Vector3[8];
            for (int a = 0; a < 8; a++)
            {
                corner[a] = new Vector3(
                    (a & 1) == 0 ? -half.x : half.x,
                    (a & 2) == 0 ? -half.y : half.y,
                    (a & 4) == 0 ? -half.z : half.z);
            }
            // Each pair differs in exactly one bit. The first row group changes x, the second
            // changes y and the third changes z, giving four edges along each axis.
            int[,] pair = {
                {0, 1}, {2, 3}, {4, 5}, {6, 7},
                {0, 2}, {1, 3}, {4, 6}, {5, 7},
                {0, 4}, {1, 5}, {2, 6}, {3, 7}
            };
            for (int a = 0; a < 12; a++)
            {
                var ln = Line(parent, "Edge", c, width);
                ln.positionCount = 2;
                ln.SetPosition(0, corner[pair[a, 0]]);
                ln.SetPosition(1, corner[pair[a, 1]]);
            }
        }

        // Bare colored ion sphere + floating symbol.
        MeshRenderer Ion(Transform parent, string text, Color c, float r)
        {
            // The material key includes the colour, so ions of the same colour share one material
            // entry.
            var ball = Ball(parent, "Ion", r, () => Lit("ion_" + Key(c), c, 0.75f, 0.05f, c * 0.12f));
            var tm = Label(parent, text, Color.white, r * 7.5f, "Ion Label"); // text size rides the ion size
            tm.fontStyle = TMPro.FontStyles.Bold;
            // The label is recorded together with the ball transform in _letters, pairing each
            // symbol with the sphere it belongs to.
            _letters.Add(new KeyValuePair<TMPro.TextMeshPro, Transform>(tm, ball.transform));
            return ball;
        }

        static Color PhColor(float ph)
        {
            // The seven anchors, at pH 1 through 13 in steps of 2, each map to the colour at the
            // same index. Values in between are blended linearly.
            float[] anchors = { 1f, 3f, 5f, 7f, 9f, 11f, 13f };
            string[] hex =
            {
                "e03131", // 1 deep red
                "f76707", // 3 red-orange
                "fab005", // 5 amber
                "40c057", // 7 green (neutral)
                "1c7ed6", // 9 azure
                "5f3dc4", // 11 violet-indigo
                "862e9c"  // 13 purple
            };
            // Values at or below 1 take the first colour. Above 13, and for NaN, where every
            // comparison is false, the loop falls through to the last colour.
            if (ph <= anchors[0]) return Hex(hex[0]);
            for (int i = 1; i < anchors.Length; i++)
            {
                if (ph <= anchors[i])
                    return Color.Lerp(Hex(hex[i - 1]), Hex(hex[i]), (ph - anchors[i - 1]) / (anchors[i] - anchors[i - 1]));
            }
            return Hex(hex[hex.Length - 1]);
        }

        // ---------------- card SPRITES (the geometry lives in the painter) -----
        // Why sprites, not meshes: a Mesh edge gets beveled lighting and deepens at glancing
        // angles. A pixel texture is the same flat color at every angle and in every frame.

        Sprite Round => PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34);
        Sprite Bevel => PersistSprite("sprite_bevel", BevelTexture, 34);
        Sprite CardGlow => PersistSprite("sprite_card_glow", CardGlowTexture, 0);
        Sprite StrokeSprite(float mult)
        {
            // The cache key is mult·100 rounded. Multipliers of 1.5 and 1.504 therefore share
            // sprite 150. The stroke width is 1.5·mult, capped at 12, so mult 1.5 gives 2.25.
            int key = Mathf.RoundToInt(mult * 100);
            return PersistSprite("sprite_stroke_" + key, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34);
        }
        Sprite IconSprite(int id) => PersistSprite("sprite_icon_" + id, () => TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveIcons.Paint(id, CInk, 96), 0);

        // ---------------- skin: layout scaffolding (same HTML every fractal) ----------------

        void BuildUI()
        {
            // _fresh is copied straight after the UiRect call that precedes it, and each later
            // block takes its own copy. Each block's one-time setup therefore follows the flag as
            // it stood for its own rect.
            var root = UiRect(UiName, transform, true);
            bool _fRoot = _fresh;
            _uiRoot = root;
            var cv = Get<Canvas>(root.gameObject);
            var scaler = Get<CanvasScaler>(root.gameObject);
            Get<GraphicRaycaster>(root.gameObject);
            // With a 1920×1080 reference and a match value of 0.5, the canvas scales by a blend of
            // the width and height ratios.
            if (_fRoot) { cv.renderMode = RenderMode.ScreenSpaceOverlay; cv.sortingOrder = canvasSortingOrder; scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1920, 1080); scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight; scaler.matchWidthOrHeight = 0.5f; }

            var safe = UiRect("Safe Area", root, true);
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe, true);
            // The model area is inset by each panel's width plus the gap, so it fills the space
            // between the two side panels.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);
            BuildOverlay();

            // Input Panel stays on the left, and Information Panel stays on the right.
            BuildInput(safe);
            // The overlay is built before the panels. The input and information panels are built
            // last, in that order.
            BuildSide(safe);
        }

        // LEFT panel = what you can PRESS: controls and answer buttons only.
        void BuildInput(RectTransform safe)
        {
            // The Image component is fetched on every build, but its sprite, colour and anchors
            // are written only when the panel is new.
            var side = UiRect("Input Panel", safe, true);
            bool _fs = _fresh;
            var sideImg = Get<Image>(side.gameObject);
            if (_fs)
            {
                // The panel is anchored to the left edge and stretched to full height, with its
                // width set to leftPanelWidth.
                side.anchorMin = new Vector2(0f, 0f);
                side.anchorMax = new Vector2(0f, 1f);
                side.pivot = new Vector2(0f, 0.5f);
                side.sizeDelta = new Vector2(leftPanelWidth, 0f);
                side.anchoredPosition = Vector2.zero;
                sideImg.sprite = Round;
                sideImg.type = Image.Type.Sliced;
                sideImg.pixelsPerUnitMultiplier = 2f;
                sideImg.color = CStage;
                Depth(sideImg);
            }
            Ch3.Ch3Layout.PlacePanel(side, 60f);
            StrokeChild(side, Fade(CRim, 1.5f), 16);

            // MakeScroll stores its scroll component in _inputScroll and returns the content rect.
            // Everything below is added into that content rect in order: badge, rule, then
            // controls.
            var scroll = MakeScroll(side, out _inputScroll, new RectOffset(16, 16, 16, 18), 12);
            // Badge: a faint chip holding the status text.
            var badge = UiRect("Badge", scroll, true);
            bool _fBadge = _fresh;
            var badgeImg = Get<Image>(badge.gameObject);
            if (_fBadge)
            {
                badgeImg.sprite = Round;
                badgeImg.type = Image.Type.Sliced;
                badgeImg.pixelsPerUnitMultiplier = 3.2f;
                badgeImg.color = new Color(1f, 1f, 1f, 0.06f);
                // The chip ignores raycasts, so clicks pass through it to whatever lies beneath.
                // Its fill is white at 6% opacity.
                badgeImg.raycastTarget = false;
                var bhl = Get<HorizontalLayoutGroup>(badge.gameObject);
                bhl.padding = new RectOffset(12, 12, 6, 6);
                bhl.childAlignment = TextAnchor.MiddleLeft;
                bhl.childControlWidth = true;
                bhl.childControlHeight = true;
                bhl.childForceExpandWidth = true;
                bhl.childForceExpandHeight = false;
                // The layout group sizes its text child to the full width. A minimum height of 40
                // keeps an empty badge from collapsing.
                Get<LayoutElement>(badge.gameObject).minHeight = 40;
            }
            // _badge holds this text so other code can update the status line without searching
            // for it.
            _badge = Txt(badge, "", 17, CStageInk, TMPro.FontStyles.Normal,
                TMPro.TextAlignmentOptions.MidlineLeft, "Text");
            Rule(scroll, new Color(1f, 1f, 1f, 0.1f), 1f);
            BuildControls(scroll);
        }

        // RIGHT panel = what the MODEL says: explanations, status, results.
        void BuildSide(RectTransform safe)
        {
            // This panel mirrors the input panel: anchored to the right edge at full height, with
            // a width of rightPanelWidth.
            var side = UiRect("Information Panel", safe, true);
            bool _fs = _fresh;
            var sideImg = Get<Image>(side.gameObject);
            if (_fs)
            {
                side.anchorMin = new Vector2(1f, 0f);
                side.anchorMax = new Vector2(1f, 1f);
                side.pivot = new Vector2(1f, 0.5f);
                side.sizeDelta = new Vector2(rightPanelWidth, 0f);
                side.anchoredPosition = Vector2.zero;
                sideImg.sprite = Round;
                sideImg.type = Image.Type.Sliced;
                sideImg.pixelsPerUnitMultiplier = 2f;
                sideImg.color = CStage;
                Depth(sideImg);
            }
            Ch3.Ch3Layout.PlacePanel(side, -50f);
            StrokeChild(side, Fade(CRim, 1.5f), 16);

            // The scroll component goes into _sideScroll, and BuildInfo fills the returned content
            // rect.
            var scroll = MakeScroll(side, out _sideScroll, new RectOffset(14, 14, 14, 18), 12);
            BuildInfo(scroll);
        }
    }
}
