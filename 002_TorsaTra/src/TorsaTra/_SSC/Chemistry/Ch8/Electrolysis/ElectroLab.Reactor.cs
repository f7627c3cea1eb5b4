/*
 * Animates a reaction between molecule groups on a Reactor, builds the question, mode and choice
 * widgets, makes glassware, flame, thermometer, dropper and ion objects, maps pH to colour and
 * sets up the side-panel canvas. ReactorLoad spawns reactant and product molecules and hides the
 * products. ReactorPlay pairs each product atom with the nearest free reactant atom of the same
 * element and builds a list of flying atoms. ReactorUpdate then plays that list against the
 * elapsed time stored on the Reactor, with t, broke, done and fly shared by all three. Meshes,
 * materials and sprites are produced through Persist or PersistSprite under fixed string keys.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    public partial class ElectroLab : MonoBehaviour
    {
        #region Reactor

        /// <summary>
        /// Each ParseSp pair yields Value molecules of species Key, so a pair with Value 3 spawns
        /// three copies. The layout string then picks one of four placements, using cx as the
        /// horizontal offset.
        /// </summary>
        void ReactorLoad(Reactor R, Rx rx)
        {
            // Clearing first lets ReactorReset call this again on the same Reactor, which rebuilds
            // the scene from rx.
            ReactorClear(R);
            R.rx = rx;
            foreach (var kv in ParseSp(rx.re)) for (int i = 0; i < kv.Value; i++) R.re.Add(MkMol(R.root, kv.Key, rx.cre));
            foreach (var kv in ParseSp(rx.pr)) for (int i = 0; i < kv.Value; i++) R.pr.Add(MkMol(R.root, kv.Key, rx.cpr));
            float cx = R.cx;
            // Takes every second molecule starting at index k. With five molecules, k = 0 gives 0,
            // 2, 4 and k = 1 gives 1, 3, which splits one list between two sides.
            List<Mol> Even(List<Mol> l, int k) { var o = new List<Mol>(); for (int i = k; i < l.Count; i += 2) o.Add(l[i]); return o; }
            // "merge" puts alternating reactants at -cx-0.3 and cx+0.3 with products in the
            // centre. "split" mirrors this for products. "same" stacks both at 0. Any other value,
            // or a list too short to split, puts reactants at -cx and products at cx.
            if (rx.lay == "merge" && R.re.Count > 1) { Arrange(R, Even(R.re, 0), -cx - 0.3f); Arrange(R, Even(R.re, 1), cx + 0.3f); Arrange(R, R.pr, 0f); }
            else if (rx.lay == "split" && R.pr.Count > 1) { Arrange(R, R.re, 0f); Arrange(R, Even(R.pr, 0), -cx - 0.3f); Arrange(R, Even(R.pr, 1), cx + 0.3f); }
            else if (rx.lay == "same") { Arrange(R, R.re, 0f); Arrange(R, R.pr, 0f); }
            else { Arrange(R, R.re, -cx); Arrange(R, R.pr, cx); }
            // Products stay hidden until ReactorUpdate reveals them at the end of the flight
            // phase.
            foreach (var m in R.pr) m.g.gameObject.SetActive(false);
        }

        /// <summary>
        /// Does nothing until some rx has been loaded.
        /// </summary>
        void ReactorReset(Reactor R) { if (R.rx != null) ReactorLoad(R, R.rx); }

        /// <summary>
        /// Returns false without changes while a run is in progress. A finished reactor is reloaded
        /// first, so the atom positions read below are fresh.
        /// </summary>
        bool ReactorPlay(Reactor R)
        {
            if (R.Running) return false;
            if (R.done) ReactorReset(R);
            var reAt = new List<KeyValuePair<MolAtom, Vector3>>();
            var reUsed = new HashSet<int>();
            var reSc = new List<float>();
            // The clamp keeps the scale divisions below finite if the root has zero scale.
            float rs = Mathf.Max(0.0001f, R.root.lossyScale.x);
            foreach (var m in R.re) foreach (var a in m.atoms)
            {
                // Positions are stored in R.root local space because the flying atoms are parented
                // to R.root and moved through localPosition.
                reAt.Add(new KeyValuePair<MolAtom, Vector3>(a, R.root.InverseTransformPoint(a.r.transform.position)));
                // World scale divided by root scale gives a localScale under R.root that matches
                // the atom's on-screen size.
                reSc.Add(a.r.transform.lossyScale.x / rs);
            }
            R.fly.Clear();
            foreach (var m in R.pr) foreach (var a in m.atoms)
                {
                    var to = R.root.InverseTransformPoint(a.r.transform.position);
                    float s = a.r.transform.lossyScale.x / rs;
                    int pick = -1; float dist = 1e9f;
                    // Greedy nearest match by squared distance among unused reactant atoms of the
                    // same element. Product O at (1,0,0) against reactant O at (0,0,0) and (3,0,0)
                    // gives 1 against 4, so it picks the first. Product atoms earlier in the loop
                    // claim their match first.
                    for (int i = 0; i < reAt.Count; i++) { if (reUsed.Contains(i) || reAt[i].Key.e != a.e) continue; var d = (reAt[i].Value - to).sqrMagnitude; if (d < dist) { dist = d; pick = i; } }
                    if (pick >= 0) reUsed.Add(pick);
                    // An unmatched product atom starts in its own colour, 3 units above its target
                    // at scale 0.02, so it appears to drop in from above.
                    var c0 = pick >= 0 ? reAt[pick].Key.c : a.c;
                    var r = AtomL(R.root, a.e, s * 0.5f, out var l);
                    var f = new Fly
                    {
                        r = r,
                        l = l,
                        to = to,
                        c1 = a.c,
                        c0 = c0,
                        s1 = s,
                        from = pick >= 0 ? reAt[pick].Value : to + new Vector3(0f, 3f, 0f),
                        s0 = pick >= 0 ? reSc[pick] : 0.02f
                    };
                    // The flying atom starts at its source pose but stays hidden until the break
                    // moment in ReactorUpdate.
                    r.transform.localPosition = f.from;
                    r.transform.localScale = Vector3.one * f.s0;
                    Tint(r, c0, c0 * 0.05f);
                    r.gameObject.SetActive(false);
                    if (l) l.gameObject.SetActive(false);
                    R.fly.Add(f);
                }
            // Clearing broke lets the burst and reveal step fire again on this run.
            R.t = 0f; R.done = false; R.broke = false;
            return true;
        }

        /// <summary>
        /// Burst positions are given in _view space, so molecule positions are converted from world
        /// space here.
        /// </summary>
        Vector3 VL(Transform t) => _view.InverseTransformPoint(t.position);
        void ReactorUpdate(Reactor R, float dt)
        {
            // Without a loaded reaction there is nothing to animate.
            if (R.rx == null) return;
            if (!R.Running)
            {
                foreach (var m in R.re) Idle(m, dt);
                foreach (var m in R.pr) Idle(m, dt);
                return;
            }
            // Timeline: 0 to 0.8 s shakes the reactants, 0.8 s breaks them, 0.8 to 2.6 s flies the
            // atoms, and from 2.6 s the products are revealed.
            R.t += dt; float t = R.t;
            if (t < 0.8f)
            {
                // Jitter around home grows linearly with time. At t = 0.4 the offset per axis
                // spans at most ±0.025.
                foreach (var m in R.re) m.g.localPosition = m.home + RndV(-1f, 1f) * (0.05f * t / 0.8f);
                return;
            }
            if (!R.broke)
            {
                // The broke flag makes the reactant burst and the fly activation happen on one
                // frame only.
                R.broke = true;
                foreach (var m in R.re) { Burst(VL(m.g), Hex("ffd43b"), 8, 1.2f, 0.12f, 0.4f); m.g.gameObject.SetActive(false); }
                foreach (var f in R.fly) { f.r.gameObject.SetActive(true); if (f.l) f.l.gameObject.SetActive(true); }
            }
            if (t < 2.6f)
            {
                // Flight progress runs from 0 to 1 over 1.6 s. At t = 1.6 the raw value is 0.5
                // before Smooth.
                float e = Smooth(Mathf.Clamp01((t - 0.8f) / 1.6f));
                foreach (var f in R.fly)
                {
                    Vector3 mid = Vector3.Lerp(f.from, f.to, 0.5f) + new Vector3(0f, 1.1f, 0f);
                    // Quadratic Bezier curve through a control point raised 1.1 above the
                    // midpoint. At e = 0.5 the weights are 0.25, 0.5 and 0.25, placing the atom
                    // 0.55 above the straight-line midpoint.
                    f.r.transform.localPosition = f.from * ((1f - e) * (1f - e)) + mid * (2f * e * (1f - e)) + f.to * (e * e);
                    var col = Color.Lerp(f.c0, f.c1, e);
                    Tint(f.r, col, col * 0.05f);
                    f.r.transform.localScale = Vector3.one * Mathf.Lerp(f.s0, f.s1, e);
                }
            }
            else
            {
                // The temporary flying atoms are destroyed and the list emptied before the real
                // product molecules are shown.
                foreach (var f in R.fly) { if (f.l) Zap(f.l.gameObject); if (f.r) Zap(f.r.gameObject); }
                R.fly.Clear();
                // Spaces are turned into commas so a space-separated precipitate list parses like
                // a comma-separated one. Matching products get fall set and a target height of
                // -1.9, which Idle then eases toward.
                var pptSp = ParseSp(R.rx.ppt.Replace(' ', ','));
                foreach (var m in R.pr)
                {
                    m.g.gameObject.SetActive(true);
                    Burst(VL(m.g), Hex("8ce99a"), 10, 1.4f, 0.12f, 0.5f);
                    foreach (var kv in pptSp)
                        if (kv.Key == m.sp) { m.fall = true; m.fy = -1.9f; }
                }
                // onDone is optional, and the null-conditional call skips it when no listener is
                // set.
                R.done = true; R.onDone?.Invoke();
            }
        }

        /// <summary>
        /// A falling molecule closes a fraction min(1, dt*1.5) of its gap to fy each frame, so dt =
        /// 0.02 covers 3% of the remaining distance. Any other molecule spins about local Y, with
        /// spinSpeed converted from radians to degrees by 180/π.
        /// </summary>
        void Idle(Mol m, float dt)
        {
            if (!m.g || !m.g.gameObject.activeSelf) return;
            if (m.fall) { var p = m.g.localPosition; p.y += (m.fy - p.y) * Mathf.Min(1f, dt * 1.5f); m.g.localPosition = p; return; }
            m.g.Rotate(0f, dt * spinSpeed * 57.2957795f, 0f, Space.Self);
        }
        #endregion

        #region UI widgets

        Ask MakeAsk(Transform parent, string objName, int count, Action<int> pick)
        {
            // The card holds an eyebrow line, a question text and count option pills. Each pill
            // reports its index through pick.
            RectTransform card = Card(parent, objName, CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            TextMeshProUGUI eyebrow = Txt(card, "আগে অনুমান করুন", 15f, CGold, FontStyles.Bold,
                TextAlignmentOptions.TopLeft, "Eyebrow");
            if (_fresh) eyebrow.lineSpacing = 0f;
            TextMeshProUGUI q = InfoText(card, "", 17f, CInk, "Question");
            List<Pill> opts = PillFlow(card, "Options", count, 1, 17f, pick);
            return new Ask { card = card, eyebrow = eyebrow, q = q, opts = opts };
        }

        void ShowAsk(Ask a, string eyebrow, string q, string[] opts, int right, int picked)
        {
            if (a == null) return;
            // An empty or null question hides the whole card, which is how a caller clears it.
            a.card.gameObject.SetActive(!string.IsNullOrEmpty(q)); SetText(a.eyebrow, eyebrow); SetText(a.q, q);
            int c = opts == null ? 0 : opts.Length;
            for (int i = 0; i < a.opts.Count; i++)
            {
                // Pills beyond the supplied options are hidden rather than destroyed, so the same
                // Ask can show fewer options later. Calling it with more options than pills leaves
                // the extra options unshown.
                bool on = i < c; a.opts[i].button.gameObject.SetActive(on);
                if (on) SetPillText(a.opts[i], opts[i]);
            }
            // A negative picked means unanswered, so MarkPills gets false, and the stroke keeps
            // the faded accent until an answer is chosen.
            MarkPills(a.opts, picked >= 0, right, picked);
            var st = a.card.Find("Stroke");
            if (st) st.GetComponent<Image>().color = picked >= 0 ? CRim : Fade(CAccent, 0.8f);
        }

        List<Pill> Modes(Transform parent, string[] names, Action<int> pick)
        {
            Section(parent, "কী দেখবেন");
            RectTransform row = ModeRow(parent);
            List<Pill> list = new List<Pill>();
            for (int i = 0; i < names.Length; i++)
            {
                // The loop variable is copied because the lambda would otherwise capture the
                // shared i. Every card would then report names.Length.
                int idx = i;
                list.Add(ModeCard(row, names[i], -1, () => pick(idx)));
            }
            return list;
        }
        /// <summary>
        /// Only index m is turned on, so passing -1 turns every mode off.
        /// </summary>
        static void MarkModes(List<Pill> l, int m) { if (l == null) return; for (int i = 0; i < l.Count; i++) SetPillOn(l[i], i == m); }

        // ════════════════ CHOICE BUTTONS ════════════════
        List<Pill> Choices(Transform parent, string title, string[] names, float size, Action<int> pick, out RectTransform box)
        {
            // The box is returned through out so the caller can show, hide or move the whole
            // group.
            box = VBox(parent, 8f, "Choices");
            Section(box, title);
            List<Pill> l = PillFlow(box, "Choice Buttons", names.Length, 1, size, pick);
            for (int i = 0; i < names.Length; i++) SetPillText(l[i], names[i]);
            return l;
        }
        static void MarkChoice(List<Pill> l, int k) { if (l == null) return; for (int i = 0; i < l.Count; i++) SetPillOn(l[i], i == k); }

        RectTransform ChoiceAt(List<Pill> l, int k)
        {
            // Returns null for a null list, an out-of-range index or a destroyed button, so
            // callers must check the result.
            if (l == null || k < 0 || k >= l.Count || !l[k].button) return null;
            return (RectTransform)l[k].button.transform;
        }
        #endregion

        #region Lab apparatus

        /// <summary>
        /// The profile is given as (radius, height) pairs. The outer wall flares from 1.72 at the
        /// base to 1.8 at 3.2, and the inner wall returns from 1.74 down to 1.66 at 0.08, leaving a
        /// base 0.08 thick.
        /// </summary>
        Mesh BeakerMesh => Persist<Mesh>("mesh_beaker_thick", () => Lathe("RxBeaker", new Vector2[] { new Vector2(0f, 0f), new Vector2(1.72f, 0f), new Vector2(1.8f, 3.2f), new Vector2(1.74f, 3.2f), new Vector2(1.66f, 0.08f), new Vector2(0f, 0.08f) }, 96));

        /// <summary>
        /// Outer quarter arc of radius 0.42 centred at height 0.42, then the wall up to WaTT. An
        /// inner arc of radius 0.385, lifted by 0.0175, closes the profile at (0, 0.0525), giving a
        /// rounded bottom 0.0525 thick.
        /// </summary>
        Mesh TubeGlassMesh => Persist<Mesh>("mesh_test_tube", () =>
        {
            var pts = new List<Vector2>();
            for (int i = 0; i <= 10; i++)
            {
                float ang = -Mathf.PI / 2f + i / 10f * Mathf.PI / 2f;
                pts.Add(new Vector2(0.42f * Mathf.Cos(ang), 0.42f + 0.42f * Mathf.Sin(ang)));
            }
            pts.Add(new Vector2(0.42f, WaTT));
            pts.Add(new Vector2(0.385f, WaTT));
            for (int i = 10; i >= 0; i--)
            {
                float ang = -Mathf.PI / 2f + i / 10f * Mathf.PI / 2f;
                pts.Add(new Vector2(0.385f * Mathf.Cos(ang), 0.42f + 0.385f * Mathf.Sin(ang) + 0.0175f));
            }
            return Lathe("RxTestTube", pts.ToArray(), 64);
        });

        /// <summary>
        /// The liquid profile has unit height with a rounded bottom of radius 0.38, so MakeTube
        /// sets its fill height through the Y scale alone.
        /// </summary>
        Mesh TubeLiquidMesh => Persist<Mesh>("mesh_tube_liquid", () =>
        {
            var pts = new List<Vector2>();
            for (int i = 0; i <= 10; i++)
            {
                float ang = -Mathf.PI / 2f + i / 10f * Mathf.PI / 2f;
                pts.Add(new Vector2(0.38f * Mathf.Cos(ang), 0.38f + 0.38f * Mathf.Sin(ang)));
            }
            pts.Add(new Vector2(0.38f, 1f));
            pts.Add(new Vector2(0f, 1f));
            return Lathe("RxTubeLiquid", pts.ToArray(), 48);
        });

        Material RealGlass => Persist<Material>("mat_real_glass", () => new Material(LabShaders.Find("WellaLio/Lab Glass")) { name = "RealGlass" });
        Material RealWater => Persist<Material>("mat_real_water", () => new Material(LabShaders.Find("WellaLio/Lab Water")) { name = "RealWater" });
        Material Wood => Lit("wood", Hex("8d5524"), 0.25f, 0f, Color.black);
        Material Steel => Lit("steel", Hex("868e96"), 0.75f, 0.85f, Color.black);

        Vessel MakeBeaker(Transform parent, string objName, float scale, float level, Color liquid)
        {
            // r and h match the inner base radius and wall height of BeakerMesh times scale, and
            // SetLevel sizes the liquid from them.
            var v = new Vessel { g = Node(objName, parent, false).transform, r = 1.66f * scale, h = 3.2f * scale };
            Solid(v.g, "Glass", BeakerMesh, RealGlass, Vector3.zero, Vector3.one * scale, Quaternion.identity, false);
            Ring(v.g, "Rim", 1.8f * scale, 0.025f * scale, Hex("e7f0ff", 0.5f), false).transform.localPosition = new Vector3(0f, 3.2f * scale, 0f);
            v.liquid = Solid(v.g, "Liquid", CylMesh, RealWater, Vector3.zero, Vector3.one, Quaternion.identity, false);
            SetLevel(v, level);
            Graduate(v, scale);
            TintColor(v.liquid, liquid);
            return v;
        }

        static void SetLevel(Vessel v, float level)
        {
            if (v == null || !v.liquid) return;
            v.level = level;
            // The 0.02 floor keeps a thin visible layer at level 0. With scale 1 and level 0.5, h
            // = 1.6 and the liquid centre sits at 0.88, so its bottom rests on the 0.08 base.
            float h = Mathf.Max(0.02f, level * v.h);
            v.liquid.transform.localPosition = new Vector3(0f, 0.08f + h * 0.5f, 0f);
            v.liquid.transform.localScale = new Vector3(v.r * 1.96f, h, v.r * 1.96f);
            // The optional top surface is placed at the liquid height only when one exists.
            if (!v.top) return;
            v.top.transform.localPosition = new Vector3(0f, 0.08f + h, 0f);
            v.top.transform.localScale = new Vector3(v.r * 1.93f, 0.012f, v.r * 1.93f);
        }

        Vessel MakeTube(Transform parent, string objName, float level, Color liquid)
        {
            var v = new Vessel { g = Node(objName, parent, false).transform, r = 0.38f, h = WaTT };
            Solid(v.g, "Glass", TubeGlassMesh, RealGlass, Vector3.zero, Vector3.one, Quaternion.identity, false);
            Ring(v.g, "Rim", 0.42f, 0.02f, Hex("e7f0ff", 0.5f), false).transform.localPosition = new Vector3(0f, WaTT, 0f);
            // The liquid is raised 0.04 and its unit-height mesh is stretched by level*3.2, so
            // level 0.5 fills 1.6 units. This tube does not use SetLevel.
            v.liquid = Solid(v.g, "Liquid", TubeLiquidMesh, RealWater, new Vector3(0f, 0.04f, 0f), new Vector3(1f, level * 3.2f, 1f), Quaternion.identity, false);
            TintColor(v.liquid, liquid);
            return v;
        }

        Flame MakeFlame(Transform parent, string objName, Vector3 pos, float size)
        {
            var f = new Flame { root = Node(objName, parent, false).transform, size = size };
            f.root.localPosition = pos;
            f.outer = Glow(f.root, Hex("ff922b"), size, "Outer", false);
            f.core = Glow(f.root, Hex("ffe066"), size * 0.5f, "Core", false);
            f.ro = f.outer.GetComponent<MeshRenderer>();
            f.rc = f.core.GetComponent<MeshRenderer>();
            // Stepping with dt 0 applies the initial brightness and visibility without moving on
            // toward target.
            StepFlame(f, 0f, 0f);
            return f;
        }

        void StepFlame(Flame f, float dt, float t)
        {
            if (f == null || !f.root) return;
            // on moves toward target at 3 per second, so going from fully off to fully on takes
            // about 0.33 s.
            f.on = Mathf.MoveTowards(f.on, f.target, dt * 3f);
            // The product of two sines lies in [-1, 1], so flicker scales on by between 0.64 and
            // 1.0.
            float k = f.on * (0.82f + 0.18f * Mathf.Sin(t * 17f) * Mathf.Sin(t * 7.3f + 1f));
            TintColor(f.ro, new Color(1f, 0.57f, 0.17f, 0.75f * k * glowStrength));
            TintColor(f.rc, new Color(1f, 0.9f, 0.4f, 0.9f * k * glowStrength));
            f.outer.localScale = Vector3.one * (f.size * (0.6f + 0.4f * k));
            f.core.localScale = Vector3.one * (f.size * 0.5f * (0.6f + 0.4f * k));
            f.outer.localPosition = new Vector3(0f, f.size * 0.18f, 0f);
            f.core.localPosition = new Vector3(0f, f.size * 0.08f, 0f);
            // The flame object is switched off once on drops to 0.01 or below.
            f.root.gameObject.SetActive(f.on > 0.01f);
        }

        Thermo MakeThermo(Transform parent, Vector3 pos)
        {
            var th = new Thermo { g = Node("Thermometer", parent, false).transform };
            th.g.localPosition = pos;
            Solid(th.g, "Tube", CylMesh, Glass("thermo_glass", Hex("ffffff", 0.22f), 0.95f, Color.black), Vector3.zero, new Vector3(0.26f, 3f, 0.26f), Quaternion.identity, false);
            Material mercMat = Lit("mercury", Hex("e03131"), 0.8f, 0.2f, Hex("e03131") * 0.4f);
            Ball(th.g, "Bulb", 0.24f, () => mercMat, false).transform.localPosition = new Vector3(0f, -1.6f, 0f);
            th.merc = Solid(th.g, "Mercury", CylMesh, mercMat, Vector3.zero, new Vector3(0.13f, 1f, 0.13f), Quaternion.identity, false).transform;
            th.label = Label(th.g, "", Color.white, 4.2f, "Reading", false);
            th.label.fontStyle = FontStyles.Bold;
            th.label.transform.localPosition = new Vector3(0f, 1.95f, 0f);
            SetThermo(th, 25f);
            return th;
        }

        static void SetThermo(Thermo th, float v)
        {
            if (th == null || !th.merc) return;
            th.value = v;
            // 50 °C maps to a column 2.6 high and 25 °C to 1.3. The 0.05 floor keeps a stub
            // visible at or below 0.
            float h = Mathf.Max(0.05f, v / 50f * 2.6f);
            th.merc.localScale = new Vector3(0.13f, h, 0.13f);
            // Centring at -1.5 + h/2 keeps the column's bottom fixed at -1.5 as it grows.
            th.merc.localPosition = new Vector3(0f, -1.5f + h * 0.5f, 0f);
            // The reading is rounded to a whole degree and formatted through ElectroContent.Bn.
            if (th.label) th.label.text = P(ElectroContent.Bn(Mathf.RoundToInt(v)) + "°C");
        }

        Transform MakeDropper(Transform parent, Vector3 pos)
        {
            Transform d = Node("Dropper", parent, false).transform;
            d.localPosition = pos;
            Solid(d, "Glass", CylMesh, Glass("dropper_glass", Hex("ffffff", 0.3f), 0.95f, Color.black), Vector3.zero, new Vector3(0.14f, 1.6f, 0.14f), Quaternion.identity, false);
            // The cone is turned 180° about X so its point faces down below the glass body.
            Solid(d, "Tip", ConeMesh, Glass("dropper_glass", Hex("ffffff", 0.3f), 0.95f, Color.black), new Vector3(0f, -0.8f, 0f), new Vector3(0.14f, 0.25f, 0.14f), Quaternion.Euler(180f, 0f, 0f), false);
            Component bulb = Ball(d, "Bulb", 0.2f, () => Lit("rubber", Hex("343a40"), 0.35f, 0f, Color.black), false);
            bulb.transform.localPosition = new Vector3(0f, 0.95f, 0f);
            bulb.transform.localScale = new Vector3(0.36f, 0.5f, 0.36f);
            return d;
        }

        void BoxEdges(Transform parent, Vector3 half, Color c, float width)
        {
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
            // Each edge joins two corners whose indices differ in exactly one bit. The first four
            // run along x, the next four along y and the last four along z.
            int[,] edges = { { 0, 1 }, { 2, 3 }, { 4, 5 }, { 6, 7 }, { 0, 2 }, { 1, 3 }, { 4, 6 }, { 5, 7 }, { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 } };
            for (int i = 0; i < 12; i++)
            {
                LineRenderer lr = Line(parent, "Edge", c, width, false);
                lr.positionCount = 2;
                lr.SetPosition(0, corners[edges[i, 0]]);
                lr.SetPosition(1, corners[edges[i, 1]]);
            }
        }

        MeshRenderer Ion(Transform parent, string text, Color c, float r)
        {
            // The material key comes from the colour, so ions of the same colour request the same
            // material key.
            MeshRenderer ball = Ball(parent, "Ion", r, () => Lit("ion_" + Key(c), c, 0.75f, 0.05f, c * 0.12f), false);
            TextMeshPro tm = Label(parent, text, Color.white, r * 7.5f, "Ion Label", false);
            tm.fontStyle = FontStyles.Bold;
            // Each label is recorded in _letters together with its ball's transform.
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(tm, ball.transform));
            return ball;
        }
        #endregion

        #region Colours and sprites

        static Color PhColor(float ph)
        {
            // Colours are linearly interpolated between breakpoints at odd pH values. pH 6 falls
            // in the 5-to-7 band at fraction 0.5, halfway between the third and fourth colours.
            // Values below 1 or above 13 clamp to the end colours.
            float[] bp = { 1f, 3f, 5f, 7f, 9f, 11f, 13f };
            string[] hx = { "e03131", "f76707", "fab005", "40c057", "1c7ed6", "5f3dc4", "862e9c" };
            if (ph <= bp[0]) return Hex(hx[0]);
            for (int i = 1; i < bp.Length; i++) if (ph <= bp[i])
                    return Color.Lerp(Hex(hx[i - 1]), Hex(hx[i]), (ph - bp[i - 1]) / (bp[i] - bp[i - 1]));
            return Hex(hx[hx.Length - 1]);
        }

        Sprite Round => PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f);
        Sprite Bevel => PersistSprite("sprite_bevel", BevelTexture, 34f);
        Sprite CardGlow => PersistSprite("sprite_card_glow", CardGlowTexture, 0f);
        /// <summary>
        /// The cache key uses mult rounded to hundredths, so 1.5 gives key 150 and a stroke width
        /// of min(12, 2.25) = 2.25. Multipliers that round to the same key share one sprite.
        /// </summary>
        Sprite StrokeSprite(float mult) => PersistSprite("sprite_stroke_" + Mathf.RoundToInt(mult * 100f), () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);

        /// <summary>
        /// Icons are painted by the RadioactiveIcons helper in CInk at size 96, one sprite per id.
        /// </summary>
        Sprite IconSprite(int id) => PersistSprite("sprite_icon_" + id, () => TorsaTra._SSC.Chemistry.Ch3.Radioactive.RadioactiveIcons.Paint(id, CInk, 96), 0f);
        #endregion

        #region Building the side panel

        void BuildUI()
        {
            RectTransform UI = UiRect(UiName, base.transform, true);
            // Canvas mode and scaler settings are applied only when _fresh holds. Otherwise the
            // existing canvas settings are kept.
            bool bot = _fresh;
            _uiRoot = UI;
            Canvas Canvas = Get<Canvas>(UI.gameObject);
            CanvasScaler Scaler = Get<CanvasScaler>(UI.gameObject);
            Get<GraphicRaycaster>(UI.gameObject);
            if (bot)
            {
                Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                Canvas.sortingOrder = canvasSortingOrder;
                Scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                Scaler.referenceResolution = new Vector2(1920f, 1080f);
                Scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                // A match of 0.5 weighs width and height equally when scaling from the 1920x1080
                // reference.
                Scaler.matchWidthOrHeight = 0.5f;
            }
            RectTransform Safe = UiRect("Safe Area", UI, true);
            // The safe area is inset by the panel margins on all four sides.
            if (_fresh) Stretch(Safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", Safe, true);
            // The model area leaves room for both side panels plus a gap on each side.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);
            // BuildInput and BuildSide both receive the safe area as their parent, and they run
            // after _mid and _uiRoot are assigned.
            BuildOverlay();
            BuildInput(Safe);
            BuildSide(Safe);
        }
        #endregion
    }
}
