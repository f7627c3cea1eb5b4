/*
 * Builds and drives the lab-kit pieces of the measurement lab scene. It has a time-staged reactor
 * animation advanced each frame, prompt cards and pill lists for the UI, and lathed or extruded
 * meshes and materials requested from Persist under fixed keys. Builders for beakers, test tubes,
 * flames, thermometers and droppers each pair with a setter that turns a value into transforms and
 * colours. It also has a pH colour ramp and the SI unit wheel with its unit picker. ClearSiRefs
 * drops every SI panel reference, and SiPickUnit writes the selection before calling SiUI to
 * redraw.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    /// <summary>
    /// অধ্যায় ১ · ভৌত রাশি ও পরিমাপ
    /// </summary>
    public partial class MeasureLab : MonoBehaviour
    {
        /// <summary>
        /// Nulls every SI panel widget reference and empties the rung, tag, bead and year
        /// collections. The loop writes four slots, so _siModeRoots and _siInfoRoots must each have
        /// room for at least four entries, and the four collections must already exist for Clear to
        /// run.
        /// </summary>
        void ClearSiRefs()
        {
            _siModePills = _siUnitPills = _siFromPills = _siToPills = _siQtyPills = _siLadderPills = _siEraPills = null;
            for (int i = 0; i < 4; i++) { _siModeRoots[i] = _siInfoRoots[i] = null; }
            _siSpin = null;
            _siPrev = _siNext = _siConvert = _siSwap = _siPlay = null;
            _siAsk = null;
            _siQ = null;
            _siRung.Clear();
            _siRungTag.Clear();
            _siBead.Clear();
            _siBeadYear.Clear();
        }

        /// <summary>
        /// Runs as a per-frame state machine keyed on the elapsed time R.t. While R.rx is null it
        /// does nothing, and while R is not Running it only idles the Mol entries of R.re and R.pr.
        /// From 0 to 0.8 s it jitters the R.re entries, from 0.8 to 2.6 s it moves the Fly objects,
        /// and after that it removes them, shows R.pr, sets done and calls onDone.
        /// </summary>
        void ReactorUpdate(Reactor R, float dt)
        {
            if (R.rx == null)
            {
                return;
            }
            if (!R.Running)
            {
                foreach (Mol r in R.re)
                {
                    Idle(r, dt);
                }
                foreach (Mol r2 in R.pr)
                {
                    Idle(r2, dt);
                }
                return;
            }
            R.t += dt;
            float t = R.t;
            // The jitter amplitude grows linearly with time; at t = 0.4 it scales RndV by 0.025
            // around each home position, reaching 0.05 at 0.8 s.
            if (t < 0.8f)
            {
                foreach (Mol r3 in R.re)
                {
                    // ধারার আগে কম্পন — দেখা যায় মিশ্রণ "ফুটছে"
                    r3.g.localPosition = r3.home + RndV(-1f, 1f) * (0.05f * t / 0.8f);
                }
                return;
            }
            // The broke flag makes the hide-and-show step run exactly once, on the first frame
            // whose t is 0.8 or more, even when a single large dt skips straight past 2.6.
            if (!R.broke)
            {
                R.broke = true;
                foreach (Mol r4 in R.re)
                {
                    Burst(VL(r4.g), Hex("ffd43b"), 8, 1.2f, 0.12f, 0.4f);
                    r4.g.gameObject.SetActive(false);
                }
                foreach (Fly f in R.fly)
                {
                    f.r.gameObject.SetActive(true);
                    if (f.l)
                    {
                        f.l.gameObject.SetActive(true);
                    }
                }
            }
            if (t < 2.6f)
            {
                // Maps the 0.8–2.6 s window onto 0–1 before easing. At t = 1.6, for example, the
                // raw fraction is (1.6 − 0.8) / 1.6 = 0.5.
                float e = Smooth(Mathf.Clamp01((t - 0.8f) / 1.6f));
                foreach (Fly f2 in R.fly)
                {
                    // একটা প্যারাবোলা ধাপ
                    Vector3 mid = Vector3.Lerp(f2.from, f2.to, 0.5f) + new Vector3(0f, 1.1f, 0f);
                    // Quadratic Bezier curve whose control point is the midpoint lifted by 1.1. At
                    // e = 0.5 the weights are 0.25, 0.5 and 0.25, so the object sits 0.55 above
                    // the straight-line midpoint.
                    f2.r.transform.localPosition = f2.from * ((1f - e) * (1f - e)) + mid * (2f * e * (1f - e)) + f2.to * (e * e);
                    Color m3 = Color.Lerp(f2.c0, f2.c1, e);
                    // Colour and scale follow the same eased e as the position, so a Fly reaches
                    // c1 and s1 exactly as it lands on to.
                    Tint(f2.r, m3, m3 * 0.05f);
                    f2.r.transform.localScale = Vector3.one * Mathf.Lerp(f2.s0, f2.s1, e);
                }
                return;
            }
            foreach (Fly f3 in R.fly)
            {
                if (f3.l)
                {
                    Zap(f3.l.gameObject);
                }
                if (f3.r)
                {
                    Zap(f3.r.gameObject);
                }
            }
            // The list is emptied after its objects are removed, so later passes find nothing to
            // move or remove again.
            R.fly.Clear();
            // Spaces in ppt become commas before ParseSp, and each key is compared with every
            // product's sp. A matching Mol gets fall with a target y of −1.9, which Idle then
            // eases toward.
            List<KeyValuePair<string, int>> prod = ParseSp(R.rx.ppt.Replace(' ', ','));
            foreach (Mol p in R.pr)
            {
                p.g.gameObject.SetActive(true);
                Burst(VL(p.g), Hex("8ce99a"), 10, 1.4f, 0.12f, 0.5f);
                foreach (KeyValuePair<string, int> kv in prod)
                {
                    if (kv.Key == p.sp)
                    {
                        p.fall = true;
                        p.fy = -1.9f;
                    }
                }
            }
            // done is set before the callback, so onDone already sees the reactor as finished.
            R.done = true;
            if (R.onDone != null)
            {
                R.onDone();
            }
        }

        /// <summary>
        /// Skips a missing or inactive transform. A falling Mol closes min(1, 1.5·dt) of the gap to
        /// fy each frame, about 3% at dt = 0.02, so the drop slows as it nears fy; a falling Mol
        /// never spins.
        /// </summary>
        void Idle(Mol m, float dt)
        {
            if (!m.g || !m.g.gameObject.activeSelf)
            {
                return;
            }
            if (m.fall)
            {
                Vector3 lp = m.g.localPosition;
                lp.y += (m.fy - lp.y) * Mathf.Min(1f, dt * 1.5f);
                m.g.localPosition = lp;
                return;
            }
            // Rad2Deg converts radians to degrees, so spinSpeed is read as radians per second
            // because Rotate takes degrees.
            m.g.Rotate(0f, dt * spinSpeed * Mathf.Rad2Deg, 0f, Space.Self);
        }

        /// <summary>
        /// Creates the prompt card with an eyebrow line, an empty question and count option pills
        /// wired to pick. It returns them bundled as an Ask so ShowAsk can fill them in later.
        /// </summary>
        Ask MakeAsk(Transform parent, string objName, int count, Action<int> pick)
        {
            RectTransform box = Card(parent, objName, CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            TextMeshProUGUI eye = Txt(box, "আগে অনুমান করুন", 15f, CGold, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Eyebrow");
            // _fresh decides whether the eyebrow's line spacing is set to zero.
            if (_fresh)
            {
                eye.lineSpacing = 0f;
            }
            TextMeshProUGUI q = InfoText(box, "", 17f, CInk, "Question");
            List<Pill> opts = PillFlow(box, "Options", count, 1, 17f, pick);
            return new Ask { card = box, eyebrow = eye, q = q, opts = opts };
        }

        /// <summary>
        /// Hides the whole card when q is null or empty. Only the first n option pills are shown
        /// and labelled; opts entries beyond the pill count are ignored. A picked value below zero
        /// means unanswered: MarkPills gets false and the optional Stroke child is drawn in the
        /// accent colour at 0.8, and once an answer is picked the stroke switches to CRim.
        /// </summary>
        void ShowAsk(Ask a, string eyebrow, string q, string[] opts, int right, int picked)
        {
            if (a == null)
            {
                return;
            }
            a.card.gameObject.SetActive(!string.IsNullOrEmpty(q));
            SetText(a.eyebrow, eyebrow);
            SetText(a.q, q);
            int n = opts == null ? 0 : opts.Length;
            for (int i = 0; i < a.opts.Count; i++)
            {
                bool on = i < n;
                a.opts[i].button.gameObject.SetActive(on);
                if (on)
                {
                    SetPillText(a.opts[i], opts[i]);
                }
            }
            MarkPills(a.opts, picked >= 0, right, picked);
            Transform st = a.card.Find("Stroke");
            if (st)
            {
                st.GetComponent<Image>().color = picked >= 0 ? CRim : Fade(CAccent, 0.8f);
            }
        }

        /// <summary>
        /// Adds a section header and a mode row with one ModeCard per name. idx is copied inside
        /// the loop so each delegate keeps its own index instead of sharing the loop variable's
        /// final value.
        /// </summary>
        List<Pill> Modes(Transform parent, string[] names, Action<int> pick)
        {
            Section(parent, "কী দেখবেন");
            RectTransform row = ModeRow(parent);
            List<Pill> list = new List<Pill>();
            for (int i = 0; i < names.Length; i++)
            {
                int idx = i;
                list.Add(ModeCard(row, names[i], -1, delegate { pick(idx); }));
            }
            return list;
        }

        /// <summary>
        /// Turns on only the pill whose index equals m. An out-of-range m such as −1 leaves every
        /// pill off, and a null list is ignored.
        /// </summary>
        static void MarkModes(List<Pill> l, int m)
        {
            if (l == null)
            {
                return;
            }
            for (int i = 0; i < l.Count; i++)
            {
                SetPillOn(l[i], i == m);
            }
        }

        /// <summary>
        /// Wraps a titled pill flow of names.Length pills in a new vertical box, which is handed
        /// back through box so the caller can place or hide the whole group.
        /// </summary>
        List<Pill> Choices(Transform parent, string title, string[] names, float size, Action<int> pick, out RectTransform box)
        {
            box = VBox(parent, 8f, "Choices");
            Section(box, title);
            List<Pill> l = PillFlow(box, "Choice Buttons", names.Length, 1, size, pick);
            for (int i = 0; i < names.Length; i++)
            {
                SetPillText(l[i], names[i]);
            }
            return l;
        }

        /// <summary>
        /// Same one-hot rule as MarkModes: only index k lights, any other k clears them all, and a
        /// null list is ignored.
        /// </summary>
        static void MarkChoice(List<Pill> l, int k)
        {
            if (l == null)
            {
                return;
            }
            for (int i = 0; i < l.Count; i++)
            {
                SetPillOn(l[i], i == k);
            }
        }

        /// <summary>
        /// Returns null for a null list, an index outside the list, or a pill whose button is gone.
        /// Otherwise it returns the button's transform cast to RectTransform.
        /// </summary>
        RectTransform ChoiceAt(List<Pill> l, int k)
        {
            if (l == null || k < 0 || k >= l.Count || !l[k].button)
            {
                return null;
            }
            return (RectTransform)l[k].button.transform;
        }

        /// <summary>
        /// The lathe profile runs up the outer wall from radius 1.72 at the base to 1.8 at height
        /// 3.2. It then crosses the lip to 1.74 and comes back down the inner wall to 1.66 at y
        /// 0.08, leaving a floor 0.08 thick; it is revolved in 96 steps.
        /// </summary>
        Mesh BeakerMesh
        {
            get
            {
                return Persist<Mesh>("mesh_beaker_thick", delegate
                {
                    return Lathe("RxBeaker", new Vector2[]{new Vector2(0f, 0f), new Vector2(1.72f, 0f), new Vector2(1.8f, 3.2f), new Vector2(1.74f, 3.2f), new Vector2(1.66f, 0.08f), new Vector2(0f, 0.08f)}, 96);
                });
            }
        }

        /// <summary>
        /// Outer quarter circle of radius 0.42 centred at y 0.42, a straight wall to 3.4, then a
        /// lip in to 0.385. The inner quarter circle returns lifted by 0.0175, so the side wall is
        /// 0.035 thick and the floor ends at y 0.0525.
        /// </summary>
        Mesh TubeGlassMesh
        {
            get
            {
                return Persist<Mesh>("mesh_test_tube", delegate
                {
                    List<Vector2> pts = new List<Vector2>();
                    const int ar = 10;
                    // গোল তলা → হালকা বেড়ে উঠে স্ট্রেইট ওঠার
                    for (int i = 0; i <= ar; i++)
                    {
                        float a = -Mathf.PI / 2f + (float)i / ar * Mathf.PI / 2f;
                        pts.Add(new Vector2(0.42f * Mathf.Cos(a), 0.42f + 0.42f * Mathf.Sin(a)));
                    }
                    pts.Add(new Vector2(0.42f, 3.4f));
                    pts.Add(new Vector2(0.385f, 3.4f));
                    for (int i2 = ar; i2 >= 0; i2--)
                    {
                        float a2 = -Mathf.PI / 2f + (float)i2 / ar * Mathf.PI / 2f;
                        pts.Add(new Vector2(0.385f * Mathf.Cos(a2), 0.42f + 0.385f * Mathf.Sin(a2) + 0.0175f));
                    }
                    return Lathe("RxTestTube", pts.ToArray(), 64);
                });
            }
        }

        /// <summary>
        /// The profile tops out at height 1, so a y scale sets the fill height directly, though
        /// that scale also stretches the rounded bottom.
        /// </summary>
        Mesh TubeLiquidMesh
        {
            get
            {
                return Persist<Mesh>("mesh_tube_liquid", delegate
                {
                    // তলা বরাবর ভরাট তরলের প্রোফাইল
                    List<Vector2> pts = new List<Vector2>();
                    const int ar = 10;
                    for (int i = 0; i <= ar; i++)
                    {
                        float a = -Mathf.PI / 2f + (float)i / ar * Mathf.PI / 2f;
                        pts.Add(new Vector2(0.38f * Mathf.Cos(a), 0.38f + 0.38f * Mathf.Sin(a)));
                    }
                    pts.Add(new Vector2(0.38f, 1f));
                    pts.Add(new Vector2(0f, 1f));
                    return Lathe("RxTubeLiquid", pts.ToArray(), 48);
                });
            }
        }

        /// <summary>
        /// Both materials are requested from Persist under fixed keys, with a new Material built
        /// from a LabShaders shader as the factory.
        /// </summary>
        Material RealGlass { get { return Persist<Material>("mat_real_glass", () => new Material(LabShaders.Find("WellaLio/Lab Glass")) { name = "RealGlass" }); } }
        Material RealWater { get { return Persist<Material>("mat_real_water", () => new Material(LabShaders.Find("WellaLio/Lab Water")) { name = "RealWater" }); } }

        Material Wood { get { return Lit("wood", Hex("8d5524"), 0.25f, 0f, Color.black); } }
        Material Steel { get { return Lit("steel", Hex("868e96"), 0.75f, 0.85f, Color.black); } }

        /// <summary>
        /// The inner radius r = 1.66·scale and height h = 3.2·scale match the beaker mesh's inner
        /// wall. The liquid cylinder is built at unit scale and sized only by SetLevel, which runs
        /// before Graduate.
        /// </summary>
        Vessel MakeBeaker(Transform parent, string objName, float scale, float level, Color liquid)
        {
            Vessel v = new Vessel();
            v.g = Node(objName, parent, false).transform;
            v.r = 1.66f * scale;
            v.h = 3.2f * scale;
            Solid(v.g, "Glass", BeakerMesh, RealGlass, Vector3.zero, Vector3.one * scale, Quaternion.identity);
            Ring(v.g, "Rim", 1.8f * scale, 0.025f * scale, Hex("e7f0ff", 0.5f)).transform.localPosition = new Vector3(0f, 3.2f * scale, 0f);
            v.liquid = Solid(v.g, "Liquid", CylMesh, RealWater, Vector3.zero, Vector3.one, Quaternion.identity);
            SetLevel(v, level);
            Graduate(v, scale);
            TintColor(v.liquid, liquid);
            return v;
        }

        /// <summary>
        /// The height is clamped to at least 0.02, so level 0 still shows a thin disc. Placing the
        /// cylinder at 0.08 + h/2 puts the bottom of a centred, unit-height cylinder on the 0.08
        /// floor; at scale 1 and level 0.5 this gives h = 1.6 centred at 0.88. The width of 1.96·r
        /// keeps the liquid just inside the wall.
        /// </summary>
        static void SetLevel(Vessel v, float level)
        {
            if (v == null || !v.liquid)
            {
                return;
            }
            v.level = level;
            float h = Mathf.Max(0.02f, level * v.h);
            v.liquid.transform.localPosition = new Vector3(0f, 0.08f + h / 2f, 0f);
            v.liquid.transform.localScale = new Vector3(v.r * 1.96f, h, v.r * 1.96f);
            // The top surface is resized only when one has been attached, and it is 0.03·r
            // narrower than the liquid body.
            if (v.top)
            {
                v.top.transform.localPosition = new Vector3(0f, 0.08f + h, 0f);
                v.top.transform.localScale = new Vector3(v.r * 1.93f, 0.012f, v.r * 1.93f);
            }
        }

        /// <summary>
        /// Unlike MakeBeaker, the fill is fixed at build time by a y scale of level·3.2 and v.level
        /// is not written here. Level 1 gives liquid 3.2 tall in a 3.4 tube, starting 0.04 up.
        /// </summary>
        Vessel MakeTube(Transform parent, string objName, float level, Color liquid)
        {
            Vessel v = new Vessel();
            v.g = Node(objName, parent, false).transform;
            v.r = 0.38f;
            v.h = 3.4f;
            Solid(v.g, "Glass", TubeGlassMesh, RealGlass, Vector3.zero, Vector3.one, Quaternion.identity);
            Ring(v.g, "Rim", 0.42f, 0.02f, Hex("e7f0ff", 0.5f)).transform.localPosition = new Vector3(0f, 3.4f, 0f);
            v.liquid = Solid(v.g, "Liquid", TubeLiquidMesh, RealWater, new Vector3(0f, 0.04f, 0f), new Vector3(1f, level * 3.2f, 1f), Quaternion.identity);
            TintColor(v.liquid, liquid);
            return v;
        }

        /// <summary>
        /// The outer glow is orange at full size and the core is yellow at half size. The zero-dt
        /// call to StepFlame applies the current on value at once, including whether the root is
        /// active.
        /// </summary>
        Flame MakeFlame(Transform parent, string objName, Vector3 pos, float size)
        {
            Flame f = new Flame();
            f.root = Node(objName, parent, false).transform;
            f.root.localPosition = pos;
            f.size = size;
            f.outer = Glow(f.root, Hex("ff922b"), size, "Outer");
            f.core = Glow(f.root, Hex("ffe066"), size * 0.5f, "Core");
            f.ro = f.outer.GetComponent<MeshRenderer>();
            f.rc = f.core.GetComponent<MeshRenderer>();
            StepFlame(f, 0f, 0f);
            return f;
        }

        /// <summary>
        /// on moves toward target at 3 per second, so going from 0 to 1 takes about 0.33 s. The
        /// flicker multiplies two sines, so the factor stays between 0.64 and 1.0. Sizes range from
        /// 60% to 100% of size, and the root is deactivated once on falls to 0.01 or below; the
        /// root check ignores activity, so a hidden flame still ramps back up.
        /// </summary>
        void StepFlame(Flame f, float dt, float t)
        {
            if (f == null || !f.root)
            {
                return;
            }
            f.on = Mathf.MoveTowards(f.on, f.target, dt * 3f);
            float s = f.on * (0.82f + 0.18f * Mathf.Sin(t * 17f) * Mathf.Sin(t * 7.3f + 1f));
            TintColor(f.ro, new Color(1f, 0.57f, 0.17f, 0.75f * s * glowStrength));
            TintColor(f.rc, new Color(1f, 0.9f, 0.4f, 0.9f * s * glowStrength));
            f.outer.localScale = Vector3.one * (f.size * (0.6f + 0.4f * s));
            f.core.localScale = Vector3.one * (f.size * 0.5f * (0.6f + 0.4f * s));
            f.outer.localPosition = new Vector3(0f, f.size * 0.18f, 0f);
            f.core.localPosition = new Vector3(0f, f.size * 0.08f, 0f);
            f.root.gameObject.SetActive(f.on > 0.01f);
        }

        /// <summary>
        /// The bulb and the column share mercMat. The label floats at 1.95 above the tube centre,
        /// and the first reading of 25 is applied straight away.
        /// </summary>
        Thermo MakeThermo(Transform parent, Vector3 pos)
        {
            Thermo th = new Thermo();
            th.g = Node("Thermometer", parent, false).transform;
            th.g.localPosition = pos;
            Solid(th.g, "Tube", CylMesh, Glass("thermo_glass", Hex("ffffff", 0.22f), 0.95f, Color.black), Vector3.zero, new Vector3(0.26f, 3f, 0.26f), Quaternion.identity);
            Material mercMat = Lit("mercury", Hex("e03131"), 0.8f, 0.2f, Hex("e03131") * 0.4f);
            Ball(th.g, "Bulb", 0.24f, () => mercMat).transform.localPosition = new Vector3(0f, -1.6f, 0f);
            th.merc = Solid(th.g, "Mercury", CylMesh, mercMat, Vector3.zero, new Vector3(0.13f, 1f, 0.13f), Quaternion.identity).transform;
            th.label = Label(th.g, "", Color.white, 4.2f, "Reading");
            th.label.fontStyle = FontStyles.Bold;
            th.label.transform.localPosition = new Vector3(0f, 1.95f, 0f);
            SetThermo(th, 25f);
            return th;
        }

        /// <summary>
        /// The column height is v/80·2.6 with a floor of 0.05, so 25 gives about 0.81 and 80
        /// reaches 2.6. Its bottom stays fixed at y −1.5, and negative values clamp to 0.05. The
        /// label shows v rounded to a whole number.
        /// </summary>
        static void SetThermo(Thermo th, float v)
        {
            if (th == null || !th.merc)
            {
                return;
            }
            th.value = v;
            float h = Mathf.Max(0.05f, v / 80f * 2.6f);
            th.merc.localScale = new Vector3(0.13f, h, 0.13f);
            th.merc.localPosition = new Vector3(0f, -1.5f + h / 2f, 0f);
            if (th.label)
            {
                th.label.text = P(MeasureContent.Bn(Mathf.RoundToInt(v)) + "°C");
            }
        }

        /// <summary>
        /// The cone tip is flipped 180° so it points down from the bottom of the 1.6-long glass.
        /// The bulb ball is squashed to 0.36 × 0.5 × 0.36 above the top.
        /// </summary>
        Transform MakeDropper(Transform parent, Vector3 pos)
        {
            Transform t = Node("Dropper", parent, false).transform;
            t.localPosition = pos;
            Solid(t, "Glass", CylMesh, Glass("dropper_glass", Hex("ffffff", 0.3f), 0.95f, Color.black), Vector3.zero, new Vector3(0.14f, 1.6f, 0.14f), Quaternion.identity);
            Solid(t, "Tip", ConeMesh, Glass("dropper_glass", Hex("ffffff", 0.3f), 0.95f, Color.black), new Vector3(0f, -0.8f, 0f), new Vector3(0.14f, 0.25f, 0.14f), Quaternion.Euler(180f, 0f, 0f));
            Component bulb = Ball(t, "Bulb", 0.2f, () => Lit("rubber", Hex("343a40"), 0.35f, 0f, Color.black));
            bulb.transform.localPosition = new Vector3(0f, 0.95f, 0f);
            bulb.transform.localScale = new Vector3(0.36f, 0.5f, 0.36f);
            return t;
        }

        /// <summary>
        /// Bit 0 of a corner index picks the x sign, bit 1 the y sign and bit 2 the z sign; for
        /// example, corner 5 is (+x, −y, +z). Each edge pair differs in one bit: the first four
        /// edges run along x, the next four along y and the last four along z. Each edge gets its
        /// own two-point LineRenderer.
        /// </summary>
        void BoxEdges(Transform parent, Vector3 half, Color c, float width)
        {
            Vector3[] corner = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                corner[i] = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
            }
            int[,] e = new int[,]{{0, 1}, {2, 3}, {4, 5}, {6, 7}, {0, 2}, {1, 3}, {4, 6}, {5, 7}, {0, 4}, {1, 5}, {2, 6}, {3, 7}};
            for (int i2 = 0; i2 < 12; i2++)
            {
                LineRenderer lr = Line(parent, "Edge", c, width);
                lr.positionCount = 2;
                lr.SetPosition(0, corner[e[i2, 0]]);
                lr.SetPosition(1, corner[e[i2, 1]]);
            }
        }

        /// <summary>
        /// The material key is built from the colour, so ions of the same colour reuse one Lit
        /// entry. The label is not positioned here; it is added to _letters together with the
        /// ball's transform.
        /// </summary>
        MeshRenderer Ion(Transform parent, string text, Color c, float r)
        {
            MeshRenderer mr = Ball(parent, "Ion", r, () => Lit("ion_" + Key(c), c, 0.75f, 0.05f, c * 0.12f));
            TextMeshPro t = Label(parent, text, Color.white, r * 7.5f, "Ion Label");
            t.fontStyle = FontStyles.Bold;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, mr.transform));
            return mr;
        }

        /// <summary>
        /// Piecewise-linear ramp through seven stops at odd pH values. For pH 6 the code returns
        /// halfway between the 5 and 7 stop colours, and values below 1 or above 13 clamp to the
        /// end colours.
        /// </summary>
        static Color PhColor(float ph)
        {
            float[] at = { 1f, 3f, 5f, 7f, 9f, 11f, 13f };
            string[] cs = { "e03131", "f76707", "fab005", "40c057", "1c7ed6", "5f3dc4", "862e9c" };
            if (ph <= at[0])
            {
                return Hex(cs[0]);
            }
            for (int i = 1; i < at.Length; i++)
            {
                if (ph <= at[i])
                {
                    return Color.Lerp(Hex(cs[i - 1]), Hex(cs[i]), (ph - at[i - 1]) / (at[i] - at[i - 1]));
                }
            }
            return Hex(cs[cs.Length - 1]);
        }

        /// <summary>
        /// Moves the SI root 2.1 down under _view and lays a 10 × 4.2 table. The four sub-models
        /// are built next, and Realize is called on the root only after all of them exist.
        /// </summary>
        void BuildSiStage()
        {
            _siRoot = Node("SI Model", _view, false).transform;
            _siRoot.localPosition = new Vector3(0f, -2.1f, 0f);
            Transform R = _siRoot;
            WoodTable(R, 10f, 4.2f);

            BuildSiWheel(R);
            BuildSiStairs(R);
            BuildSiLadder(R);
            BuildSiTimeline(R);
            Realize(R);
        }

        /// <summary>
        /// Builds the stand and disc, then seven coloured wedges with labels and pick points. The
        /// disc is raised to 2.35 only when _fresh is set. The loop reads Units[0..6] and writes
        /// _siWedge and _siWedgePick at those indices, so all three must hold at least seven
        /// entries.
        /// </summary>
        void BuildSiWheel(Transform R)
        {
            _siWheel = Node("Unit Wheel", R, false).transform;
            Transform W = _siWheel;
            Solid(W, "Stand Foot", Persist<Mesh>("mesh_si_foot", () => Lathe("SI Foot", new Vector2[]{new Vector2(0f, 0f), new Vector2(0.9f, 0f), new Vector2(0.9f, 0.08f), new Vector2(0.55f, 0.2f), new Vector2(0f, 0.2f)}, 56)), DarkSteel, Vector3.zero, Vector3.one, Quaternion.identity);
            Cyl(W, "Stand Post", Chrome, new Vector3(0f, 0.62f, 0.24f), new Vector3(0.12f, 0.9f, 0.12f), Quaternion.identity);

            Transform disc = Node("Disc", W, false).transform;
            if (_fresh)
            {
                disc.localPosition = new Vector3(0f, 2.35f, 0f);
            }
            Solid(disc, "Back Plate", CylMesh, SteelMat, new Vector3(0f, 0f, 0.16f), new Vector3(3.75f, 0.08f, 3.75f), Quaternion.Euler(90f, 0f, 0f));
            Torus(disc, "Rim", 1.86f, 0.05f, SteelMat, new Vector3(0f, 0f, 0.05f), Quaternion.Euler(90f, 0f, 0f));

            // Each wedge spans 360/7 ≈ 51.4°, laid out clockwise from twelve o'clock. Wedge 0's
            // centre angle is 90 − 25.7 ≈ 64.3°.
            const float Slice = 360f / 7f;
            for (int i = 0; i < 7; i++)
            {
                MeasureContent.Unit u = MeasureContent.Units[i];
                float rr = (90f - Slice * (i + 0.5f)) * Mathf.Deg2Rad;
                List<Vector2> pts = new List<Vector2>();
                const int ar = 10;
                // The outer arc at radius 1.78 is inset 1.2° on each side, and the inner arc at
                // 0.5 is inset 3° and walked backward to close the polygon. The larger angular
                // inset at the smaller radius gives gaps of similar width at both ends. Prism
                // extrudes the outline from −0.09 to 0.09.
                for (int k = 0; k <= ar; k++)
                {
                    float rk = (90f - Slice * i - 1.2f - (Slice - 2.4f) * k / ar) * Mathf.Deg2Rad;
                    pts.Add(new Vector2(Mathf.Cos(rk), Mathf.Sin(rk)) * 1.78f);
                }
                for (int k2 = ar; k2 >= 0; k2--)
                {
                    float rk2 = (90f - Slice * i - 3f - (Slice - 6f) * k2 / ar) * Mathf.Deg2Rad;
                    pts.Add(new Vector2(Mathf.Cos(rk2), Mathf.Sin(rk2)) * 0.5f);
                }
                Transform seg = Node("Unit " + u.sym, disc, false).transform;
                _siWedge[i] = seg;
                // idx copies i so each Persist factory names its wedge mesh with its own index;
                // each index also has its own mesh key.
                int idx = i;
                Solid(seg, "Segment", Persist<Mesh>("mesh_si_wedge_" + i, () => Prism("SI Wedge " + idx, pts.ToArray(), -0.09f, 0.09f)),
                    Lit("si_unit_" + u.col, Hex(u.col), 0.62f, 0.15f, Hex(u.col) * 0.08f), Vector3.zero, Vector3.one, Quaternion.identity);
                Vector3 along = new Vector3(Mathf.Cos(rr), Mathf.Sin(rr), 0f);
                // Both texts sit at radius 1.18 along the wedge's centre direction, 0.1 toward −z;
                // the symbol is lifted 0.08 and the quantity dropped 0.22.
                TextMeshPro sym = Print(seg, u.sym, Color.white, 4.4f, along * 1.18f + new Vector3(0f, 80f / 1000f, -0.1f), TextAlignmentOptions.Center, "Symbol");
                sym.fontStyle = FontStyles.Bold;
                Print(seg, u.q, Hex("f8f9fa"), 1.3f, along * 1.18f + new Vector3(0f, -220f / 1000f, -0.1f), TextAlignmentOptions.Center, "Quantity");
                _siWedgePick[i] = Node("Pick", seg, false).transform;
                _siWedgePick[i].localPosition = along * 1.15f;
            }
            Solid(disc, "Hub", CylMesh, Lit("si_hub", Hex("212529"), 0.6f, 0.2f, Color.black), new Vector3(0f, 0f, -0.02f), new Vector3(0.92f, 0.24f, 0.92f), Quaternion.Euler(90f, 0f, 0f));
            TextMeshPro hub = Print(disc, "SI", Hex("ffd43b"), 5f, new Vector3(0f, 0f, -0.15f), TextAlignmentOptions.Center, "Print");
            hub.fontStyle = FontStyles.Bold;
        }

        void SiPickUnit(int k)
        {
            // Wraps any k of −7 or more into 0..6, so −1 becomes 6 and 7 becomes 0. The wrapped
            // index is then added to _siSeen.
            _siUnit = (k + 7) % 7;
            _siSeen.Add(_siUnit);
            MarkChoice(_siUnitPills, _siUnit);
            MeasureContent.Unit u = MeasureContent.Units[_siUnit];
            // Headline and body are built from the chosen unit's fields with rich-text colour and
            // bold tags; the note, click sound and SiUI redraw follow once the selection is
            // stored.
            SetText(_siUnitHead, "<color=#" + u.col + "><b>" + u.sym + "</b></color> · " + u.name + " · " + u.q);
            SetText(_siUnitBody, "<b>ধ্রুবক:</b> " + u.k + " = " + u.kv + "\n(" + u.kn + ")\n\n<b>সংজ্ঞা:</b> " + u.def + "\n\n<b>অনুভব করুন:</b> " + u.feel);
            Note(_siMsg, "<b>" + u.name + " (" + u.sym + ")</b> — " + u.q + "-এর একক। ডানের কার্ডে এর ধ্রুবক আর সংজ্ঞা দেখুন।", 0);
            Click(0.4f, 1.2f);
            SiUI();
        }

        /// <summary>
        /// Builds a rich-text power of ten; a negative exponent gets a U+2212 minus sign in front
        /// of its digits, so −3 gives 10 with a superscript −3.
        /// </summary>
        static string Pow(int e)
        {
            return "10<sup>" + (e < 0 ? "−" : "") + MeasureContent.Bn(Mathf.Abs(e)) + "</sup>";
        }
    }
}
