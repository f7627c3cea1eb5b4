/*
 * Builds the dry-cell info pane with its three-question guided flow, and a set of pooled visual
 * effects: sparks, drifting motes, confetti, nucleus balls, procedural tube and leaf meshes, and
 * key-cached materials. Each effect's Build method creates its GameObjects once, inactive or at
 * rest, and stores them in a list field (_sparks, _motes, _confetti) or a returned list. Spawn,
 * Burst and Celebrate reuse those pooled objects by rewriting their fields, and the Step methods
 * advance them each frame and deactivate the ones whose life runs out. The Clear methods zero
 * every life and hide the objects. Slots supplies positions that MakeNucleus, ResetNucleus and
 * JiggleNucleus use. Spline feeds TubeAlong.
 */
using System.Collections.Generic;
using TorsaTra._SSC.SublimeText;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using TorsaTra._SSC.AnimationSystem;
using System;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{

    public partial class PowerLab : MonoBehaviour
    {
        #region Dry Info

        /// <summary>
        /// The dry-cell info pane: header, body, reactions, usage meters, the environment note
        /// and the three-question guided flow.
        /// </summary>
        private void BuildDrInfo(Transform content)
        {
            // det is the pane container; every block below is parented to it, and its GameObject
            // is stored as pane 1 at the end.
            var det = VBox(content, 12f, "Dry Info");
            InfoHeader(det,
                "৮.৪ · Dry cell (চিত্র ৮.১০)",
                PowerContent.PartTags[1],
                "টর্চের ব্যাটারির ভেতরে কী আছে?");

            var body = InfoBlock(det, "Body");
            InfoText(body, "<b>দস্তার কৌটা</b> অ্যানোড (−), মাঝের <b>কার্বন দণ্ড</b> ক্যাথোড (+)। " +
                "দুইয়ের মাঝে MnO<sub>2</sub>, NH<sub>4</sub>Cl, ZnCl<sub>2</sub> আর পানির <b>কাই</b> " +
                "(তরল নয়, তাই নাম \"ড্রাই\" সেল)। এটাও একধরনের গ্যালভানিক কোষ।",
                16f, CInk, "Body");

            var rx = Block(det, "Reactions", "ভেতরের বিক্রিয়া");
            InfoText(rx, "<color=#FF8787><b>অ্যানোড:</b></color> Zn → Zn<sup>2+</sup> + 2e<sup>−</sup>\n" +
                "<color=#74C0FC><b>ক্যাথোড:</b></color> 2NH<sub>4</sub><sup>+</sup> + 2MnO<sub>2</sub> + 2e<sup>−</sup> → 2NH<sub>3</sub> + Mn<sub>2</sub>O<sub>3</sub> + H<sub>2</sub>O\n" +
                "<b>সামগ্রিক:</b> Zn + 2NH<sub>4</sub><sup>+</sup> + 2MnO<sub>2</sub> → Zn<sup>2+</sup> + 2NH<sub>3</sub> + Mn<sub>2</sub>O<sub>3</sub> + H<sub>2</sub>O",
                15f, CInk, "Reactions");

            // The three meters go into fields rather than locals so they outlive this builder; no
            // meter value is set here.
            var gaugeP = Block(det, "Meters", "টর্চ চালালে কী কমে");
            _drMV = MakeMeter(gaugeP, "ভোল্টেজ", Hex("ffd43b"));
            _drMZn = MakeMeter(gaugeP, "দস্তা (Zn) বাকি", Hex("aeb8c2"));
            _drMMn = MakeMeter(gaugeP, "MnO<sub>2</sub> বাকি", Hex("868e96"));

            var env = Block(det, "Environment", "পরিবেশের ঝুঁকি");
            InfoText(env, "ড্রাই সেলে দস্তা (Zn) ও ম্যাঙ্গানিজ ডাই-অক্সাইড (MnO<sub>2</sub>), " +
                "লেড-স্টোরেজ ব্যাটারিতে সিসা (Pb) ও সিসার অক্সাইড (PbO<sub>2</sub>) থাকে। " +
                "এগুলো বিষাক্ত ও ক্যানসার সৃষ্টিকারী। যেখানে-সেখানে ফেললে মাটি আর পানি দূষিত হয়।",
                15f, CInk, "Env");

            Memo(det);

            // _drMsg is copied into msg now, so if the field is reassigned later, the flow keeps
            // the object it held at build time.
            TextMeshProUGUI msg = _drMsg;
            const string doneText = "সব অনুমান যাচাই শেষ! ব্যাটারির অংশগুলোতে চাপ দিয়ে কোনটা কী পড়ে নিন।";
            // DrUI is bound to this instance as a delegate and handed to the flow together with
            // the closing text.
            Action onDone = DrUI;
            // In all three questions the correct option index c is 0. The chk, panel and dock
            // lambdas capture this, so they read the fields each time they are invoked, not at
            // build time. The second dock returns _drFastBtn once _drOn is true and _drSw before
            // that, and its check passes only when _drU exceeds 0.85. The third check reads
            // _drQ.tA from the flow stored by this very assignment, so during the NewFlow call
            // itself _drQ still holds its earlier value.
            _drQ = NewFlow(_drAsk, msg, doneText, onDone, new PowerLab.Qs[] {
                new PowerLab.Qs { q = "ড্রাই সেলের অ্যানোড (−) কোনটি?",
                    o = new[] { "দস্তার কৌটা", "কার্বন দণ্ড", "পিতলের টুপি" }, c = 0,
                    how = "ব্যাটারির \"দস্তার কৌটা\" অংশে চাপ দিন।",
                    chk = () => _drPickedZn,
                    panel = () => new[] { _drPartBox },
                    ex = "দস্তার কৌটা নিজেই জারিত হয় (Zn → Zn<sup>2+</sup> + 2e<sup>−</sup>), তাই এটা অ্যানোড, আর নিচের প্লেট দিয়ে ঋণাত্মক প্রান্ত হয়। মাঝের কার্বন দণ্ড ক্যাথোড, তার মাথার পিতলের টুপি ধনাত্মক প্রান্ত।"
                    },

                new PowerLab.Qs { q = "অনেকক্ষণ টর্চ জ্বালালে ব্যাটারি ফুরিয়ে যায় কেন?",
                    o = new[] { "Zn আর MnO<sub>2</sub> খরচ হয়ে যায়",
                                "ভেতরের জমা বিদ্যুৎ বেরিয়ে যায়",
                                "কার্বন দণ্ড গলে যায়" }, c = 0,
                    how = "সুইচ চালু করে \"দ্রুত ব্যবহার\" চাপুন, মিটার দেখুন।",
                    chk = () => _drU > 0.85f,
                    dock = () => new[] { _drOn ? _drFastBtn : _drSw },
                    ex = "ব্যাটারিতে বিদ্যুৎ জমা থাকে না, থাকে বিক্রিয়ক। দস্তা আর MnO<sub>2</sub> বিক্রিয়া করে যত খরচ হয়, ভোল্টেজ তত কমে। দুটো শেষ হলে আর ইলেকট্রন আসে না।"
                    },

                new PowerLab.Qs { q = "পুরনো ব্যাটারি কী করা উচিত?",
                    o = new[] { "আলাদা করে রিসাইক্লিং কেন্দ্রে দেওয়া",
                                "সাধারণ ময়লার সাথে ফেলা",
                                "মাটিতে পুঁতে রাখা" }, c = 0,
                    how = "ডানের \"পরিবেশের ঝুঁকি\" অংশটা পড়ুন।",
                    chk = () => _drQ.tA > 1.5f,
                    ex = "ব্যাটারিতে দস্তা, MnO<sub>2</sub>, সিসার মতো বিষাক্ত পদার্থ থাকে। ময়লার সাথে বা মাটিতে ফেললে তা মাটি আর পানিতে মিশে দূষণ ছড়ায়। তাই আলাদা করে রিসাইক্লিং করতে হয়।"
                    },
            });

            // Index 1 matches the PartTags[1] tag used in the header above.
            _panes[1] = det.gameObject;
        }

        #endregion

        #region Dry Set

        /// <summary>
        /// A property, so Unlit runs on every access; sparks and motes both assign it as their
        /// sharedMaterial.
        /// </summary>
        UnityEngine.Material SparkMat
        => Unlit("spark_white", Color.white, true, GlowTex, true);

        /// <summary>
        /// Creates SparkCount quads under one root, all inactive. Each is registered in _billboards
        /// and wrapped in a Spark record that Spawn later reuses.
        /// </summary>
        void BuildSparks()
        {
            _sparkRoot = Node("Sparks", _view).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                var go = Node("Spark", _sparkRoot);
                var mf = Get<MeshFilter>(go);
                var mr = Get<MeshRenderer>(go);
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                go.SetActive(false);
                _billboards.Add(go.transform);
                _sparks.Add(new Spark { t = go.transform, r = mr });
            }
        }

        /// <summary>
        /// Takes the next pooled spark in ring order and restarts it. When every spark is live, the
        /// one at _sparkNext is overwritten mid-flight; with 8 sparks and _sparkNext at 7, spark 7
        /// is used and the index wraps to 0. drag is a per-1/60-second factor that StepSparks
        /// applies.
        /// </summary>
        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            // An empty pool returns here, which also keeps the modulo below from dividing by zero.
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            var s = _sparks[_sparkNext];
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true);
            s.t.localPosition = local;
            s.t.localScale = Vector3.one * size;
            s.v = vel;
            s.c = c;
            s.size = size;
            // The life floor of 0.05 keeps max above zero, because StepSparks divides by it for
            // the fade ratio.
            s.life = s.max = Mathf.Max(0.05f, life);
            s.drag = drag;
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        /// <summary>
        /// Sends n sparks in random directions at 40–100% of speed, each with 60–100% of life;
        /// speed 2 gives 0.8 to 2 units per second. If n exceeds the pool size, the later sparks
        /// overwrite earlier ones from the same burst.
        /// </summary>
        void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            for (int i = 0; i < n; i++)
                Spawn(local, UnityEngine.Random.onUnitSphere * speed * UnityEngine.Random.Range(0.4f, 1f),
                    c, size, life * UnityEngine.Random.Range(0.6f, 1f));
        }

        void StepSparks(float dt)
        {
            // A zero or negative dt leaves every spark frozen where it is.
            if (dt <= 0f) return;
            foreach (var s in _sparks)
            {
                if (s.life <= 0f) continue;
                s.life -= dt;
                if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
                s.t.localPosition += s.v * dt;
                // Raising drag to dt*60 keeps decay per second the same at any frame rate: at 30
                // fps, dt = 1/30 gives 0.96² ≈ 0.92, the same as two 60 fps frames.
                s.v *= Mathf.Pow(s.drag, dt * 60f);
                // k falls from 1 to 0 over the life, so scale shrinks from full size to 40%; with
                // half the life left, k = 0.5 and scale is 0.7 of size.
                float k = s.life / s.max;
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * k));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(k * glowStrength)));
            }
        }

        void ClearSparks()
        {
            // Zero life makes StepSparks skip them; the transform check skips destroyed objects.
            // _sparkNext is left where it was.
            foreach (var s in _sparks) { s.life = 0; if (s.t) s.t.gameObject.SetActive(false); }
        }

        #endregion
        #region Buble

        /// <summary>
        /// Glowing motes scattered through a box around a center, billboarded and drifting on staggered sines.
        /// </summary>
        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            // Each call makes a new root and a new generator with the fixed seed 17, so the same
            // arguments give the same layout every run. R returns a uniform value in [a, h).
            var root = Node("Motes", _view).transform;
            var rng = new System.Random(17);
            float R(float a, float h) => a + (float)rng.NextDouble() * (h - a);
            for (int i = 0; i < count; i++)
            {
                var go = Node("Mote", root);
                Get<MeshFilter>(go).sharedMesh = QuadMesh;
                var mr = Get<MeshRenderer>(go);
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _billboards.Add(go.transform);
                // Each mote's colour is moved up to halfway from tint toward white.
                Color c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                var m = new Mote
                {
                    t = go.transform, r = mr, c = c,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f), sp = R(0.15f, 0.45f),
                    size = R(0.04f, 0.12f), a = R(0.15f, 0.45f),
                };
                go.transform.localPosition = m.home;
                go.transform.localScale = Vector3.one * m.size;
                // Starts at half its base alpha; StepMotes takes over on the next frame.
                TintColor(mr, new Color(c.r, c.g, c.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }

        /// <summary>
        /// Takes absolute time, not a delta, so each position is a pure function of t and nothing
        /// accumulates between frames.
        /// </summary>
        void StepMotes(float t)
        {
            foreach (var m in _motes)
            {
                if (!m.t) continue;
                // The three axes run at frequencies 1, 0.7 and 0.9 of p, so the path does not
                // close into a simple loop.
                float p = t * m.sp + m.ph;
                m.t.localPosition = m.home + new Vector3(
                    Mathf.Sin(p) * m.amp.x,
                    Mathf.Sin(p * 0.7f + 1.3f) * m.amp.y,
                    Mathf.Cos(p * 0.9f) * m.amp.z);
                // each mote swells and dims on its own sine, staggered by its own phase
                float swell = 0.55f + 0.45f * Mathf.Sin(p * 3.1f);
                // swell spans 0.1 to 1.0, so with a = 0.3 and glowStrength 1, alpha moves between
                // 0.03 and 0.3.
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * swell * glowStrength));
            }
        }

        #endregion
        #region Confetti

        /// <summary>
        /// Two cached variants keyed by foil. Foil gets higher smoothness and metallic values. The
        /// HasProperty guards skip properties the base shader lacks.
        /// </summary>
        Material ConfettiPaper(bool foil)
        => this.Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
        {
            var m = LitBase();
            m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
            SetColor(m, Color.white);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", foil ? 0.75f : 0f);
            if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);   // draw both faces
            m.doubleSidedGI = true;
            return m;
        });

        /// <summary>
        /// The pool holds 56 paper pieces followed by 10 glints, 66 in all, every one inactive
        /// until Celebrate.
        /// </summary>
        void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view).transform;
            string[] paper = { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            for (int i = 0; i < 56; i++)
            {
                // Colours cycle through the six entries by index. Every fifth piece (0, 5, 10, …)
                // is foil instead, alternating by parity: 0 takes the first foil colour, 5 the
                // second, 10 the first again.
                var c = Hex(paper[i % paper.Length]);
                bool foil = i % 5 == 0;   // a little gold and silver foil, not all rainbow
                if (foil) c = i % 2 == 0 ? Hex("f2c94c") : Hex("e3e8ef");
                var mr = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one);
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c });
            }
            for (int i = 0; i < 10; i++)
            {
                // Glints 0, 3, 6 and 9 take the warm colour and the rest white. spark = true
                // routes them through the short-lived branch of Celebrate and StepConfetti.
                var c = i % 3 == 0 ? Hex("ffe9a8") : Color.white;
                var mr = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one);
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c, spark = true });
            }
        }

        /// <summary>
        /// Releases the confetti from near the top of the content, sized to its extents,
        /// with a few glints flashing out ahead of the paper.
        /// </summary>
        void Celebrate(Vector3 at)
        {
            // Every piece is restarted, including any still falling from an earlier call.
            if (!Application.isPlaying) return;
            ContentExtents(out var wide, out var tall);
            // Both extents are floored at 1 so gravity, terminal speed and flutter are never zero.
            // With wide 0.5 and tall 3: wide becomes 1, size 3, gravity 3.3, terminal 1.26,
            // flutter 0.06.
            wide = Mathf.Max(1f, wide); tall = Mathf.Max(1f, tall);
            float size = Mathf.Max(wide, tall);
            _cfGravity = tall * 1.1f;
            _cfTerminal = tall * 0.42f;
            _cfFlutter = wide * 0.06f;
            // Launch point at 82% of the height, with a scatter radius of 4% of size.
            Vector3 cap = new Vector3(0f, tall * 0.82f, 0f);
            foreach (var p in _confetti)
            {
                p.t.gameObject.SetActive(true);
                p.t.localPosition = cap + UnityEngine.Random.insideUnitSphere * size * 0.04f;
                if (p.spark)
                {
                    // Glints fly at 25–60% of size per second, live 0.4–0.7 s, and are scaled to
                    // 7–12% of size.
                    p.v = UnityEngine.Random.onUnitSphere * size * (0.25f + UnityEngine.Random.value * 0.35f);
                    p.max = p.life = 0.4f + UnityEngine.Random.value * 0.3f;
                    p.size = Vector3.one * size * (0.07f + UnityEngine.Random.value * 0.05f);
                    p.t.localScale = p.size;
                }
                else
                {
                    // Paper goes sideways up to ±1.05 × wide and upward from 0.135 to 0.81 × tall,
                    // with only a small depth component.
                    p.v = new Vector3(
                        UnityEngine.Random.Range(-1f, 1f) * wide * 1.05f,
                        UnityEngine.Random.Range(0.15f, 0.9f) * tall * 0.9f,
                        UnityEngine.Random.Range(-0.4f, 0.4f) * size * 0.2f);
                    p.axis = UnityEngine.Random.onUnitSphere;
                    // Spin is 240–620 degrees per second, with a random sign.
                    p.spin = UnityEngine.Random.Range(240f, 620f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                    p.phase = UnityEngine.Random.value * 6.283f;
                    p.sway = 0.5f + UnityEngine.Random.value;
                    // Paper lifetime starts at 3.4 and adds up to 1.2 seconds, so pieces do not
                    // all vanish together.
                    p.max = p.life = 3.4f + UnityEngine.Random.value * 1.2f;
                    // Width is 2.4–3.6% of size and height 50–70% of that width; the z scale stays
                    // 1 for a flat quad.
                    float side = size * (0.024f + UnityEngine.Random.value * 0.012f);
                    p.size = new Vector3(side, side * (0.5f + UnityEngine.Random.value * 0.2f), 1f);
                    p.rot = UnityEngine.Random.rotation;
                    p.t.localRotation = p.rot;
                    p.t.localScale = p.size;
                    // Emission is 8% of the piece colour.
                    Tint(p.r, p.c, p.c * 0.08f);
                }
            }
        }

        void StepConfetti(float dt)
        {
            if (dt <= 0f) return;
            // Horizontal speed keeps e^-1.3 ≈ 27% of its value per second.
            float drag = Mathf.Exp(-dt * 1.3f);   // frame-rate independent
            foreach (var p in _confetti)
            {
                if (p.life <= 0f) continue;
                p.life -= dt;
                if (p.spark)
                {
                    p.t.localPosition += p.v * dt;
                    // Glints lose speed faster than paper, at rate 4 per second.
                    p.v *= Mathf.Exp(-dt * 4f);
                    float fade = Mathf.Clamp01(p.life / p.max);
                    p.t.localScale = p.size * (0.3f + 0.7f * fade);
                    // Alpha falls with the square of the life ratio: at half life it is 0.25 ×
                    // glowStrength.
                    TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, fade * fade * glowStrength));
                    // Deactivated after its final update, so the last frame still draws it small
                    // and faint.
                    if (p.life <= 0f) p.t.gameObject.SetActive(false);
                    continue;
                }
                // Gravity is applied before drag, and drag touches only x and z, so the fall is
                // limited solely by the terminal blend below.
                p.v.y -= _cfGravity * dt;
                p.v.x *= drag; p.v.z *= drag;
                if (p.v.y < -_cfTerminal)   // asymptotic fall: it SETTLES instead of plummeting
                    p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                p.phase += dt * (2.6f + p.sway * 1.6f);
                var flut = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * 0.8f)) * (p.sway * _cfFlutter);
                // Flutter is weighted by downward speed over terminal speed: a rising piece (v.y ≥
                // 0) gets none, and a piece at terminal speed gets all of it.
                p.t.localPosition += (p.v + flut * Mathf.Clamp01(-p.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;   // tumbles about its own axis
                p.t.localRotation = p.rot;
                // k stays 1 until the last 0.7 s, then eases to 0.
                float k = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / 0.7f));  // shrinks away at the end
                p.t.localScale = new Vector3(p.size.x * k, p.size.y * k, 1f);
                if (p.life <= 0f) p.t.gameObject.SetActive(false);
            }
        }

        void ClearConfetti()
        {
            // Zero life makes StepConfetti skip every piece; the transform check skips destroyed
            // objects.
            foreach (var p in _confetti) { p.life = 0; if (p.t) p.t.gameObject.SetActive(false); }
        }
        #endregion
        #region Nucli & Paths

        void NucleonMats()
        {
            // These emission colours must match the ones ResetNucleus and JiggleNucleus rebuild by
            // hand. Both fields must be set before MakeNucleus's material lambda or ResetNucleus
            // reads them.
            _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012") * 0.6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.1f, Hex("101420") * 0.6f);
        }

        /// <summary>Evenly packed slots (golden-angle sphere), inside a ball that grows like N^(1/3).</summary>
        static List<Vector3> Slots(int a, float r0)
        {
            var s = new List<Vector3>();
            // The ball radius grows with the cube root of the count: a = 8 and r0 = 0.1 give R =
            // 0.1 × 1.15 × 2 = 0.23. With a = 0 the loop never runs and the list is empty.
            float R = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (int i = 0; i < a; i++)
            {
                // Polar angle from evenly spaced cosines, so directions cover the sphere evenly
                // from top to bottom. The azimuth steps by π(1+√5) per point.
                float t = Mathf.Acos(1f - 2f * (i + .5f) / a);
                float f = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                // Radius uses the fractional part of (i + 0.5) × 0.618, cube-rooted so points fill
                // the volume evenly rather than crowding the centre. A single point sits at the
                // centre.
                float rr = a == 1 ? 0f : R * Mathf.Pow(Mathf.Repeat((i + .5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                s.Add(rr * new Vector3(Mathf.Sin(t) * Mathf.Cos(f), Mathf.Cos(t), Mathf.Sin(t) * Mathf.Sin(f)));
            }
            return s;
        }

        /// <summary>Build a nucleus of <paramref name="count"/> nucleons, with the protons spread evenly among the slots.</summary>
        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var list = new List<Nucleon>();
            // Slot i becomes nucleon i's home, so the order of Slots decides where protons land.
            var slots = Slots(count, r);
            for (int i = 0; i < count; i++)
            {
                // A slot is a proton when floor(i × protons / count) steps up at i+1. With 2
                // protons in 5: i = 2 (0.8 → 1.2) and i = 4 (1.6 → 2.0), so exactly 2 protons,
                // spread out. count 0 runs no iterations.
                bool isP = Mathf.FloorToInt((i + 1) * (float)protons / count) > Mathf.FloorToInt(i * (float)protons / count);
                // the material is chosen for this nucleon's kind when it is created
                var mr = Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"), r, () => isP ? _pMat : _nMat);
                // The name prefix and two-digit index set above are how ResetNucleus later
                // recovers each nucleon's kind.
                mr.transform.localPosition = slots[i];
                // ph = i × 1.7 staggers each nucleon's jiggle phase.
                list.Add(new Nucleon { r = mr, home = slots[i], p = isP, ph = i * 1.7f });
            }
            return list;
        }

        /// <summary>Show every nucleon again in its home slot, back at its original kind and size.</summary>
        void ResetNucleus(List<Nucleon> list, float r)
        {
            foreach (var n in list)
            {
                if (!n.r) continue;
                // Kind comes from the object name, not the stored flag, so renaming a nucleon
                // changes what it resets to.
                n.p = n.r.name.StartsWith("Proton");
                n.gone = false; n.flash = 0f;
                n.r.gameObject.SetActive(true);
                n.r.sharedMaterial = n.p ? _pMat : _nMat;
                n.r.transform.localPosition = n.home;
                // Scale is set to r × 2.
                n.r.transform.localScale = Vector3.one * (r * 2f);
                Tint(n.r, n.p ? CProton : CNeutron, n.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f);
            }
        }

        void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (var n in list)
            {
                // Hidden (gone) or destroyed nucleons are skipped. Offsets use absolute time t; dt
                // only drives the flash decay.
                if (!n.r || n.gone) continue;
                n.r.transform.localPosition = n.home + new Vector3(
                    Mathf.Sin(t * 9f + n.ph), Mathf.Cos(t * 11f + n.ph), Mathf.Sin(t * 7f + n.ph * 2f)) * amp;
                if (n.flash > 0f)
                {
                    // flash falls by 1.4 per second, so a full flash of 1 fades in about 0.71 s.
                    // Emission blends from the base emission toward the flash emission by the
                    // remaining flash.
                    n.flash = Mathf.Max(0f, n.flash - dt * 1.4f);
                    var baseCol = n.p ? CProton : CNeutron;
                    Tint(n.r, baseCol, Color.Lerp(n.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f, Hex("ff2b55") * 2.2f, n.flash));
                }
            }
        }

        #endregion
        #region Meshes

        /// <summary>
        /// Catmull-Rom through the control points. With <paramref name="closed"/> the curve is a
        /// LOOP: segment i runs P(i) to P(i+1) all the way round and the last point's successor
        /// is the FIRST.
        /// </summary>
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // Closed curves wrap indices with a double modulo so negatives work: k = −1 with n = 4
            // gives 3. Open curves clamp, repeating the end points.
            Vector3 P(int k) => closed ? p[((k % n) + n) % n] : p[Mathf.Clamp(k, 0, n - 1)];
            // Zero or one control point returns before P is ever called.
            if (n == 0) return Vector3.zero;
            if (n == 1) return p[0];
            int segs = closed ? n : n - 1;   // a loop of n points has n segments
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float f = u * segs;
            // Clamping i keeps u = 1 on the last segment: open with n = 4, segs = 3, f = 3, so i =
            // 2 and s = 1, which lands on p[3].
            int i = Mathf.Min(Mathf.FloorToInt(f), segs - 1);
            float s = f - i;
            var p0 = P(i - 1); var p1 = P(i); var p2 = P(i + 1); var p3 = P(i + 2);
            float s2 = s * s, s3 = s2 * s;
            // Uniform Catmull-Rom: it passes through p1 at s = 0 and p2 at s = 1, using p0 and p3
            // only for the slopes.
            return 0.5f * (2f * p1 + (-p0 + p2) * s + (2f * p0 - 5f * p1 + 4f * p2 - p3) * s2
                + (-p0 + 3f * p1 - 3f * p2 + p3) * s3);
        }

        /// <summary>
        /// A round tube swept along a spline, its radius running from r0 to r1.
        /// The previous frame's normal is CARRIED from ring to ring, not rebuilt from `up`.
        /// </summary>
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
        {
            // Builds seg+1 rings of sides+1 vertices, duplicating the seam vertex so the ring
            // closes. seg 20 with sides 8 gives 189 vertices and 320 triangles.
            var v = new List<Vector3>(); var nm = new List<Vector3>(); var tri = new List<int>();
            Vector3 carried = Vector3.up;
            for (int i = 0; i <= seg; i++)
            {
                float u = (float)i / seg;
                Vector3 c = Spline(pts, u, closed);
                Vector3 tg = Spline(pts, Mathf.Min(1f, u + .01f), closed) - Spline(pts, Mathf.Max(0f, u - .01f), closed);
                // For closed curves the end-clamped difference is replaced by a wrapped one, so
                // the tangents at u = 0 and u = 1 see both neighbours.
                if (closed) tg = Spline(pts, u + .01f, true) - Spline(pts, u - .01f, true);
                Vector3 T = tg.sqrMagnitude > 1e-10f ? tg.normalized : Vector3.up;
                // Transport the carried normal, then re-project it onto the plane. Cross against
                // ANY fixed "up" flips the frame as soon as the tangent passes it and the loop
                // creases; transporting the previous normal does not, because the new normal
                // varies continuously along the curve.
                Vector3 normal = Vector3.Cross(T, Vector3.Cross(carried, T));
                if (normal.sqrMagnitude < 1e-6f)   // carried normal was parallel to T
                    normal = Vector3.Cross(T, Mathf.Abs(T.y) < 0.9f ? Vector3.up : Vector3.right);
                normal.Normalize();
                carried = normal;
                // The binormal completes the frame with the tangent and the carried normal. Radius
                // then varies linearly from r0 to r1 along u.
                Vector3 bin = Vector3.Cross(T, normal);
                float rr = Mathf.Lerp(r0, r1, u);
                for (int k = 0; k <= sides; k++)
                {
                    float a = (float)k / sides * Mathf.PI * 2f;
                    Vector3 d = normal * Mathf.Cos(a) + bin * Mathf.Sin(a);
                    v.Add(c + d * rr); nm.Add(d);
                }
            }
            for (int i = 0; i < seg; i++) for (int k = 0; k < sides; k++)
                {
                    // r is vertex k in ring i and s2 the same vertex in ring i+1. Each quad
                    // between them becomes two triangles.
                    int r = i * (sides + 1) + k, s2 = r + sides + 1;
                    tri.Add(r); tri.Add(s2); tri.Add(r + 1);
                    tri.Add(r + 1); tri.Add(s2); tri.Add(s2 + 1);
                }
            // 32-bit indices allow more than 65,535 vertices for long or finely sided tubes.
            var m = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(v); m.SetNormals(nm); m.SetTriangles(tri, 0);
            m.RecalculateBounds(); return m;
        }

        /// <summary>A leaf: a flat double-sided ribbon that tapers to the tip and bends along Z.</summary>
        static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            // Two vertices per row along Y. Half-width shrinks as 1 − (u/len)³, reaching zero at
            // the tip; at half length it is 0.875 of the base half-width. The Z offset bend ×
            // u²/len reaches bend at the tip. ny is its slope, tilting the normal to match.
            var v = new List<Vector3>(); var nm = new List<Vector3>(); var tri = new List<int>();
            for (int i = 0; i <= seg; i++)
            {
                float u = len * i / seg;
                float w = width * 0.5f * (1f - Mathf.Pow(u / len, 3f));
                float y = bend * u * u / len;                 // bent along Z
                float ny = 2f * bend * u / len;               // so the front slopes the right way
                Vector3 n = new Vector3(0f, -ny, 1f).normalized;
                v.Add(new Vector3(-w, u, y)); v.Add(new Vector3(w, u, y));
                nm.Add(n); nm.Add(n);
            }
            for (int i = 0; i < seg; i++)
            {
                int a = i * 2;
                tri.Add(a); tri.Add(a + 2); tri.Add(a + 1); tri.Add(a + 1); tri.Add(a + 2); tri.Add(a + 3);
                // Each quad is emitted twice with opposite winding, so both faces draw even when
                // back faces are culled. Both copies share the same normals.
                tri.Add(a); tri.Add(a + 1); tri.Add(a + 2); tri.Add(a + 1); tri.Add(a + 3); tri.Add(a + 2);
            }
            // The default 16-bit index format is used.
            var m = new Mesh { name = "RadLeaf" };
            m.SetVertices(v); m.SetNormals(nm); m.SetTriangles(tri, 0); m.RecalculateBounds();
            return m;
        }

        /// <summary>Double-sided lit material with emission, cached by key.</summary>
        Material TwoSided(string key, Color c, float smooth, Color emission)
        => Smooth(this.Persist("mat_" + key, () =>
        {
            // Only key identifies the cache entry: a later call with the same key gets the first
            // material, and its c, smooth and emission arguments do not change it.
            var m = LitBase();
            m.name = key;
            SetColor(m, c);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", Matte(smooth));
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);   // draw both faces
            m.doubleSidedGI = true;
            SetEmission(m, emission);
            return m;
        }), Matte(smooth));

        /// <summary>Transparent textured glass material, cached by key.</summary>
        Material TexGlass(string key, Color c, Texture tex, float smooth)
        => Smooth(this.Persist("mat_" + key, () =>
        {
            // The cache is keyed by key alone, as in TwoSided. The texture goes into whichever of
            // _BaseMap and _MainTex the shader has; a missing texture leaves both untouched.
            var m = LitBase();
            m.name = key;
            MakeTransparent(m, false);
            SetColor(m, c);
            if (tex)
            {
                if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
            }
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", GlassSmooth(smooth));
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            return m;
        }), GlassSmooth(smooth));

        #endregion
    }

}
