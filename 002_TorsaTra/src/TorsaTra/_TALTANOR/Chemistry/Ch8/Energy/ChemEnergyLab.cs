/*
 * Builds one chemistry energy lab's bond-energy calculation panel, pooled visual effects, nucleus
 * models and procedural mesh and material helpers. The panel code stores its texts, graphs and
 * meters in fields. Sparks form a fixed ring pool filled by BuildSparks, emitted by Spawn or Burst
 * and advanced by StepSparks. Motes follow closed paths driven by absolute time. Confetti pieces
 * are pooled by BuildConfetti, launched together by Celebrate (which also sets the gravity,
 * terminal speed and flutter that StepConfetti reads) and hidden when their life runs out.
 * NucleonMats must run before MakeNucleus or ResetNucleus, which read _pMat and _nMat.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    public partial class ChemEnergyLab : MonoBehaviour
    {
        /// <summary>
        /// Builds pane 3 of _panes from top to bottom: header, intro equation, three step lines, a
        /// graph with its ΔH label and two meters, a second graph with explanation, and the bond
        /// table.
        /// </summary>
        void BuildCalcInfo(Transform content)
        {
            var root = VBox(content, 12f, "Calc Info");
            InfoHeader(root, "৮.১.৩ · বন্ধন শক্তি থেকে বিক্রিয়া তাপ", EnergyContent.PartTags[3], "ΔH = B<sub>1</sub> − B<sub>2</sub>");

            var intro = InfoBlock(root, "Intro");
            // The equation text starts empty; only the reference is kept in _ccEq.
            _ccEq = Big(intro, "", 22f, CGold, "Equation");
            InfoText(intro, "<b>B<sub>1</sub></b> = বিক্রিয়কের যে বন্ধনগুলো <b>ভাঙে</b>, তাদের মোট শক্তি (শক্তি দিতে হয়)। <b>B<sub>2</sub></b> = উৎপাদে যে বন্ধনগুলো <b>গড়ে</b>, তাদের মোট শক্তি (শক্তি বেরোয়)। B<sub>2</sub> > B<sub>1</sub> হলে তাপোৎপাদী, B<sub>1</sub> > B<sub>2</sub> হলে তাপহারী।", 17f, CInk, "Body");

            var stepsBlk = Block(root, "Steps", "তিন ধাপ");
            // _ccStepText must have at least three slots; the three step lines are stored by index
            // 0 to 2.
            _ccStepText[0] = InfoText(stepsBlk, "১. ভাঙুন: গোলাপি বন্ধনে চাপ দিয়ে মান বলুন (B<sub>1</sub> জমবে)", 16f, CMuted, "Step 1");
            _ccStepText[1] = InfoText(stepsBlk, "২. গড়ুন: সবুজ ভূত-বন্ধনে চাপ দিন (B<sub>2</sub> জমবে)", 16f, CMuted, "Step 2");
            _ccStepText[2] = InfoText(stepsBlk, "৩. হিসাব: ΔH = B<sub>1</sub> − B<sub>2</sub>", 16f, CMuted, "Step 3");

            var stairsBlk = Block(root, "Energy Steps", "শক্তির সিঁড়ি: ভাঙলে ওপরে, গড়লে নিচে");
            _ccGraph = MakeGraph(stairsBlk, "Graph", 190f);
            _ccDhText = GraphText(_ccGraph, "Delta H", 16f, CInk);
            _ccM1 = MakeMeter(stairsBlk, "B<sub>1</sub> (ভাঙা)", CPink);
            _ccM2 = MakeMeter(stairsBlk, "B<sub>2</sub> (গড়া)", Hex("40c057"));

            _ccLinkBox = Block(root, "Link", "দুই সূত্র আসলে একই কথা: H<sub>2</sub> − H<sub>1</sub> = B<sub>1</sub> − B<sub>2</sub>");
            _ccLink = MakeGraph(_ccLinkBox, "Link Graph", 170f);
            _ccLinkText = InfoText(_ccLinkBox, "বিক্রিয়ক (H<sub>1</sub>) থেকে সব বন্ধন ভাঙলে শক্তি <b>B<sub>1</sub></b> বাড়ে, পরমাণুগুলো মুক্ত হয়। তারপর নতুন বন্ধন গড়লে <b>B<sub>2</sub></b> বেরিয়ে যায়, উৎপাদ (H<sub>2</sub>) পাই। তাই H<sub>2</sub> = H<sub>1</sub> + B<sub>1</sub> − B<sub>2</sub>, অর্থাৎ <b>ΔH = H<sub>2</sub> − H<sub>1</sub> = B<sub>1</sub> − B<sub>2</sub></b>।", 15f, CInk, "Body");

            var tableBlk = Block(root, "Bond Table", "টেবিল ৮.০১: বন্ধন শক্তি (kJ/mol)");
            var tableFlow = Flow(tableBlk, 14f, 6f, "Table");
            // Clearing first keeps a rebuild from piling new table entries on top of stale ones.
            _ccTable.Clear();
            // BeKeys and BeVals are read by the same index, so BeVals must be at least as long as
            // BeKeys.
            for (int i = 0; i < BeKeys.Length; i++)
                _ccTable.Add(Txt(tableFlow, BeKeys[i] + "  " + EnergyContent.Bn(BeVals[i]), 16f, CMuted,
                    TMPro.FontStyles.Normal, TextAlignmentOptions.Left, "Bond " + BeKeys[i]));
            // Registers the panel at index 3, the same index used for EnergyContent.PartTags in
            // its header.
            _panes[3] = root.gameObject;
        }

        // ---- sparks (pre-pooled) ---------------------------------------------

        Material SparkMat => Unlit("spark_white", Color.white, true, GlowTex, true);

        /// <summary>
        /// Creates SparkCount inactive quads that share QuadMesh and SparkMat. Each one goes into
        /// both _billboards and _sparks. Spark must stay a reference type, because Spawn and
        /// StepSparks change entries through local variables and foreach.
        /// </summary>
        void BuildSparks()
        {
            _sparkRoot = Node("Sparks", _view, false).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                var o = Node("Spark", _sparkRoot, false);
                var mf = Get<MeshFilter>(o); var mr = Get<MeshRenderer>(o);
                mf.sharedMesh = QuadMesh; mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
                o.SetActive(false);
                _billboards.Add(o.transform);
                _sparks.Add(new Spark { t = o.transform, r = mr });
            }
        }

        /// <summary>Emit one camera-facing spark (skipped if the pool is empty or outside play mode).</summary>
        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            // The empty-pool check also keeps the modulo on the next line from dividing by zero.
            if (_sparks.Count == 0 || !Application.isPlaying) return; // play-mode burst effect only
            // Ring buffer: with 3 sparks, _sparkNext goes 0, 1, 2, 0. When every spark is alive,
            // the next slot is reused even if it is still fading.
            var s = _sparks[_sparkNext]; _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true);
            s.t.localPosition = local; s.t.localScale = Vector3.one * size;
            // Life is held at 0.05 s or more so max is never zero, which keeps k = life / max in
            // StepSparks defined.
            s.v = vel; s.c = c; s.size = size; s.life = s.max = Mathf.Max(0.05f, life); s.drag = drag;
            // The spark starts at full glow, with alpha glowStrength clamped to 0..1.
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            // Each of the n sparks flies in a random direction at 40–100% of speed and lives
            // 60–100% of life.
            for (int i = 0; i < n; i++)
                Spawn(local, UnityEngine.Random.onUnitSphere * (speed * UnityEngine.Random.Range(0.4f, 1f)),
                    c, size, life * UnityEngine.Random.Range(0.6f, 1f));
        }

        void StepSparks(float dt)
        {
            // A zero or negative step (for example while paused) leaves every spark frozen.
            if (dt <= 0f) return;
            foreach (var s in _sparks)
            {
                // Sparks with life at or below zero are free slots and are skipped.
                if (s.life <= 0f) continue;
                s.life -= dt;
                // A spark is hidden on the step its life crosses zero, so it never moves or tints
                // on that step.
                if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
                s.t.localPosition += s.v * dt;
                // drag is a per-frame factor at 60 fps, raised to dt*60 so the slowdown does not
                // depend on frame rate: drag 0.96 with dt 1/30 gives 0.96² ≈ 0.92.
                s.v *= Mathf.Pow(s.drag, dt * 60f);
                // Fade-and-shrink: alpha rides the same k as the scale so the halo dies down as it shrinks.
                float k = s.life / s.max;
                // Scale runs from 100% at spawn down to 40% at death; at k = 0.5 it is 0.7 × size.
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * k));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(k * glowStrength)));
            }
        }

        /// <summary>Expire every spark and hide it.</summary>
        void ClearSparks()
        {
            // Setting life to 0 makes StepSparks skip each spark; _sparkNext is left where it is.
            // The null check on s.t covers destroyed objects.
            foreach (var s in _sparks)
            {
                s.life = 0f;
                if (s.t) s.t.gameObject.SetActive(false);
            }
        }

        // ---- motes -----------------------------------------------------------

        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            // The fixed seed 17 gives the same mote layout, colours and motion on every build.
            var holder = Node("Motes", _view, false).transform;
            var rng = new System.Random(17);
            // R returns a uniform value in [a, b).
            float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
            for (int i = 0; i < count; i++)
            {
                var o = Node("Mote", holder, false);
                Get<MeshFilter>(o).sharedMesh = QuadMesh;
                var mr = Get<MeshRenderer>(o); mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                _billboards.Add(o.transform);
                // Each mote's colour lies between the tint and halfway to white.
                var c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                // home falls inside ±box around center. amp sets the sway per axis, ph is a phase
                // in 0..2π, sp is the speed, size is the quad scale and a is the base alpha.
                var m = new Mote { t = o.transform, r = mr, c = c,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)), ph = R(0f, 6.28f),
                    sp = R(0.15f, 0.45f), size = R(0.04f, 0.12f), a = R(0.15f, 0.45f) };
                o.transform.localPosition = m.home; o.transform.localScale = Vector3.one * m.size;
                // Before the first StepMotes, motes show at half their base alpha.
                TintColor(mr, new Color(c.r, c.g, c.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }

        /// <summary>
        /// Takes absolute time, not a step, so each position is a pure function of t and motes
        /// never drift from home.
        /// </summary>
        void StepMotes(float t)
        {
            foreach (var m in _motes)
            {
                // Skips motes whose object has been destroyed.
                if (!m.t) continue;
                float q = t * m.sp + m.ph;
                // Different frequencies and offsets per axis trace a looping path around home, at
                // most amp away on each axis.
                m.t.localPosition = m.home + new Vector3(Mathf.Sin(q) * m.amp.x, Mathf.Sin(q * 0.7f + 1.3f) * m.amp.y,
                    Mathf.Cos(q * 0.9f) * m.amp.z);
                // k swings between 0.1 and 1.0, three times faster than the motion, so motes
                // twinkle as they drift.
                float k = 0.55f + 0.45f * Mathf.Sin(q * 3.1f);
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * k * glowStrength));
            }
        }

        // ---- ribbon confetti -------------------------------------------------

        /// <summary>Double-sided lit material for the confetti pieces, cached per kind (paper or foil).</summary>
        Material ConfettiPaper(bool foil)
        {
            // One material per kind, under two fixed keys. Colour is left white so each piece's
            // own tint shows.
            return this.Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
            {
                var m = LitBase();
                m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                SetColor(m, Color.white); // per-piece colour comes from Tint()
                // Each HasProperty guard lets shaders without that property pass through
                // unchanged.
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", foil ? 0.75f : 0f);
                // Unity's CullMode.Off is 0, so both faces render; tumbling pieces show their
                // backs.
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
                m.doubleSidedGI = true;
                return m;
            });
        }

        void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view, false).transform;
            // Six hex colours, cycled by index across the paper pieces.
            var papers = new[] { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            // 56 paper pieces. Indices 0, 5, …, 55 (12 pieces) are foil; their colour is replaced
            // on the next lines.
            for (int i = 0; i < 56; i++)
            {
                // Every 5th piece is a foil strip.
                var tint = Hex(papers[i % papers.Length]);
                bool foil = i % 5 == 0;
                // (i / 5) % 2 alternates the two foil colours: i = 0 takes the first, i = 5 the
                // second, i = 10 the first again.
                if (foil) tint = (i / 5) % 2 == 0 ? Hex("f2c94c") : Hex("e3e8ef"); // gold / silver foil
                var mr = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one, false);
                mr.shadowCastingMode = ShadowCastingMode.Off;
                // Pieces start hidden; Celebrate activates them.
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = tint });
            }
            // Small glints.
            for (int i = 0; i < 10; i++)
            {
                // 10 glints; indices 0, 3, 6 and 9 take the first colour. spark = true sends them
                // down the short-lived branch in Celebrate and StepConfetti.
                var c = i % 3 == 0 ? Hex("ffe9a8") : Color.white;
                var mr = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c, spark = true });
            }
        }

        /// <summary>Launches every confetti piece from above the content, sized off the content extents.</summary>
        void Celebrate(Vector3 at)
        {
            // Runs in play mode only; all 66 pieces are relaunched at once, including any still in
            // flight.
            if (!Application.isPlaying) return;
            ContentExtents(out float hN, out float hP);
            // Both extents are held at 1 or more so sizes and speeds stay positive; box is the
            // larger of the two.
            float span = Mathf.Max(1f, hN), height = Mathf.Max(1f, hP), box = Mathf.Max(span, height);
            // Motion scales with the content: height 2 gives gravity 2.2, terminal fall speed 0.84
            // and, with span 2, flutter 0.12.
            _cfGravity = height * 1.1f; _cfTerminal = height * 0.42f; _cfFlutter = span * 0.06f;
            // Every piece launches from 82% of the content height, jittered within 4% of box.
            var heart = new Vector3(0f, height * 0.82f, 0f);
            foreach (var p in _confetti)
            {
                p.t.gameObject.SetActive(true);
                p.t.localPosition = heart + UnityEngine.Random.insideUnitSphere * box * 0.04f;
                if (p.spark)
                {
                    // Glints burst outward at 0.25–0.6 box per second, live 0.4–0.7 s and measure
                    // 7–12% of box.
                    p.v = UnityEngine.Random.onUnitSphere * box * (0.25f + UnityEngine.Random.value * 0.35f);
                    p.max = p.life = 0.40f + UnityEngine.Random.value * 0.3f;
                    p.size = Vector3.one * box * (0.07f + UnityEngine.Random.value * 0.05f);
                    p.t.localScale = p.size;
                    continue;
                }
                // Paper flies sideways up to ±1.05 span, upward at 0.135–0.81 height and only
                // slightly in depth.
                p.v = new Vector3(UnityEngine.Random.Range(-1f, 1f) * span * 1.05f, UnityEngine.Random.Range(0.15f, 0.9f) * height * 0.9f,
                    UnityEngine.Random.Range(-0.4f, 0.4f) * box * 0.2f);
                // Spin runs 240–620 degrees per second about a random axis, with a random sign.
                p.axis = UnityEngine.Random.onUnitSphere; p.spin = UnityEngine.Random.Range(240f, 620f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                p.phase = UnityEngine.Random.value * 6.283f; p.sway = 0.5f + UnityEngine.Random.value;
                // Paper lives 3.4–4.6 s.
                p.max = p.life = 3.4f + UnityEngine.Random.value * 1.2f;
                float cs = box * (0.024f + UnityEngine.Random.value * 0.012f);
                // Width is 2.4–3.6% of box and height 50–70% of the width; z stays 1 for the flat
                // quad.
                p.size = new Vector3(cs, cs * (0.5f + UnityEngine.Random.value * 0.2f), 1f);
                p.rot = UnityEngine.Random.rotation;
                p.t.localRotation = p.rot;
                p.t.localScale = p.size;
                // Emission is 8% of the piece colour. Glints are not tinted here; StepConfetti
                // sets their alpha.
                Tint(p.r, p.c, p.c * 0.08f); // a touch of self-glow
            }
        }

        void StepConfetti(float dt)
        {
            if (dt <= 0f) return;
            // exp(-1.3·dt) keeps the slowdown independent of frame rate; at 60 fps it is about
            // 0.979 per frame.
            float drag = Mathf.Exp(-dt * 1.3f); // gentle air resistance on the lateral motion
            foreach (var p in _confetti)
            {
                if (p.life <= 0f) continue;
                p.life -= dt;
                if (p.spark)
                {
                    // Glints decay faster, by exp(-4·dt).
                    p.t.localPosition += p.v * dt; p.v *= Mathf.Exp(-dt * 4f);
                    float k = Mathf.Clamp01(p.life / p.max);
                    p.t.localScale = p.size * (0.3f + 0.7f * k);
                    // Alpha follows k², so glints fade faster than they shrink (at k = 0.5, alpha
                    // 0.25, scale 0.65).
                    TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, k * k * glowStrength));
                    if (p.life <= 0f) p.t.gameObject.SetActive(false);
                    continue;
                }
                // Gravity only affects paper; glints returned above.
                p.v.y -= _cfGravity * dt;
                p.v.x *= drag; p.v.z *= drag;
                // Ease the fall speed toward the terminal velocity.
                if (p.v.y < -_cfTerminal) p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                // The flutter phase runs at 3.4–5.0 radians per second, as sway ranges from 0.5 to
                // 1.5.
                p.phase += dt * (2.6f + p.sway * 1.6f);
                // A sideways wobble in the xz plane with size sway × _cfFlutter.
                var d = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * 0.8f)) * (p.sway * _cfFlutter);
                // The wobble grows with fall speed: zero while rising, half at half the terminal
                // speed, full at or beyond it. The 0.01 floor guards the division.
                p.t.localPosition += (p.v + d * Mathf.Clamp01(-p.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                // Multiplying on the left turns the piece about its fixed axis in the parent's
                // space.
                p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;
                p.t.localRotation = p.rot;
                // s stays 1 until the last 0.7 s of life.
                float s = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / 0.7f)); // shrink to nothing over the last 0.7 s
                // Only x and y shrink; z stays 1 for the flat quad.
                p.t.localScale = new Vector3(p.size.x * s, p.size.y * s, 1f);
                if (p.life <= 0f) p.t.gameObject.SetActive(false);
            }
        }

        void ClearConfetti()
        {
            // Same as ClearSparks: zero life skips each piece in StepConfetti and hides it,
            // guarding destroyed objects.
            foreach (var p in _confetti)
            {
                p.life = 0f;
                if (p.t) p.t.gameObject.SetActive(false);
            }
        }

        // ---- nuclei ----------------------------------------------------------

        void NucleonMats()
        {
            // Must run before MakeNucleus or ResetNucleus. The emission colours here are repeated
            // in ResetNucleus and JiggleNucleus, so a change must be made in all three.
            _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012") * 0.6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.10f, Hex("101420") * 0.6f);
        }

        /// <summary>Fibonacci-spiral close-pack: evenly spread, never overlapping, crisp silhouette.</summary>
        static List<Vector3> Slots(int n, float r0)
        {
            var slots = new List<Vector3>();
            // The outer radius grows with the cube root of n, keeping about the same volume per
            // ball: n = 8, r0 = 1 gives R = 2.3.
            float R = r0 * 1.15f * Mathf.Pow(Mathf.Max(n, 1), 1f / 3f);
            for (int i = 0; i < n; i++)
            {
                // Even steps in cos(phi) spread directions evenly over the sphere.
                float phi = Mathf.Acos(1f - 2f * (i + 0.5f) / n);
                // π(1+√5)·i equals i times 2π times the golden ratio, so directions spiral without
                // lining up.
                float th = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                // The radius comes from the fractional part of i·0.618…, cube-rooted so points
                // fill the ball evenly by volume. A single slot sits at the centre.
                float rr = n == 1 ? 0f : R * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                slots.Add(rr * new Vector3(Mathf.Sin(phi) * Mathf.Cos(th), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(th)));
            }
            return slots;
        }

        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var list = new List<Nucleon>();
            var slots = Slots(count, r);
            for (int i = 0; i < count; i++)
            {
                // Spreads protons evenly among the slots: protons 2, count 4 marks i = 1 and i =
                // 3. This gives exactly protons protons when protons ≤ count.
                bool isP = Mathf.FloorToInt((i + 1f) * protons / count) > Mathf.FloorToInt(i * (float)protons / count);
                // The name prefix is what ResetNucleus later reads to recover the kind. Numbers
                // are two-digit; the material is passed as a delegate.
                var rend = this.Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"), r, () => isP ? _pMat : _nMat, true);
                rend.transform.localPosition = slots[i];
                // ph = i·1.7 offsets each nucleon's jiggle so neighbours do not move in step.
                list.Add(new Nucleon { r = rend, home = slots[i], p = isP, ph = i * 1.7f });
            }
            return list;
        }

        void ResetNucleus(List<Nucleon> list, float r)
        {
            foreach (var nu in list)
            {
                if (!nu.r) continue;
                // The kind comes back from the object name, so renaming the Proton prefix breaks
                // resets.
                nu.p = nu.r.name.StartsWith("Proton");
                nu.gone = false; nu.flash = 0f;
                var n = nu.r.gameObject;
                n.SetActive(true);
                // Restores shared material, home pose and scale 2r, then the resting tint.
                nu.r.sharedMaterial = nu.p ? _pMat : _nMat;
                nu.r.transform.localPosition = nu.home;
                nu.r.transform.localScale = Vector3.one * (r * 2f);
                Tint(nu.r, nu.p ? CProton : CNeutron, nu.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f);
            }
        }

        /// <summary>Unstable nucleus breathing within its close-pack slot.</summary>
        void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (var nu in list)
            {
                // Skips destroyed nucleons and those flagged gone.
                if (!nu.r || nu.gone) continue;
                // Frequencies 9, 11 and 7 per axis, offset by ph, keep the motion within amp of
                // home on each axis.
                nu.r.transform.localPosition = nu.home + new Vector3(Mathf.Sin(t * 9f + nu.ph), Mathf.Cos(t * 11f + nu.ph), Mathf.Sin(t * 7f + nu.ph * 2f)) * amp;
                // Fade a pending flash back to the resting emission.
                if (nu.flash > 0f)
                {
                    // Flash drops 1.4 per second, so a flash of 1 fades in about 0.71 s.
                    nu.flash = Mathf.Max(0f, nu.flash - dt * 1.4f);
                    var baseE = nu.p ? CProton : CNeutron;
                    // Emission moves from the resting glow toward a bright flash colour in
                    // proportion to flash.
                    Tint(nu.r, baseE, Color.Lerp(nu.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f,
                        Hex("ff2b55") * 2.2f, nu.flash));
                }
            }
        }

        // ---- mesh and material helpers ---------------------------------------

        /// <summary>Catmull-Rom point at u (0..1) along the control points, optionally closed.</summary>
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // Closed curves wrap indices, including negative ones (n = 4, k = -1 gives 3). Open
            // curves clamp, repeating the end points.
            Vector3 P(int k) => closed ? p[(k % n + n) % n] : p[Mathf.Clamp(k, 0, n - 1)];
            // Empty input returns the origin; one point returns itself.
            if (n == 0) return Vector3.zero;
            if (n == 1) return p[0];
            // An open curve through n points has n − 1 segments; a closed one adds the segment
            // back to the start.
            int segs = closed ? n : n - 1;
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float x = u * segs;
            // The clamp keeps u = 1 in the last segment: open, n = 4, u = 1 gives x = 3, i = 2, f
            // = 1, which lands on the last point.
            int i = Mathf.Min(Mathf.FloorToInt(x), segs - 1);
            float f = x - i;
            Vector3 p0 = P(i - 1), p1 = P(i), p2 = P(i + 1), p3 = P(i + 2);
            float f2 = f * f, f3 = f2 * f;
            // Uniform Catmull-Rom form; the curve passes through p1 at f = 0 and p2 at f = 1.
            return 0.5f * (2f * p1 + (-p0 + p2) * f + (2f * p0 - 5f * p1 + 4f * p2 - p3) * f2 + (-p0 + 3f * p1 - 3f * p2 + p3) * f3);
        }

        /// <summary>Tube mesh swept along a spline, radius tapering from r0 to r1.</summary>
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tris = new List<int>();
            Vector3 prevN = Vector3.up;
            // Builds seg + 1 rings; seg and sides must be at least 1, since both are divisors.
            for (int i = 0; i <= seg; i++)
            {
                float u = (float)i / seg;
                Vector3 pos = Spline(pts, u, closed);
                // Central difference around u; at open ends it clamps to a one-sided difference.
                Vector3 d = Spline(pts, Mathf.Min(1f, u + 0.01f), closed) - Spline(pts, Mathf.Max(0f, u - 0.01f), closed);
                // Closed tubes use the wrapped difference instead, so the tangent stays smooth
                // across the join.
                if (closed) d = Spline(pts, u + 0.01f, true) - Spline(pts, u - 0.01f, true);
                Vector3 tan = d.sqrMagnitude > 1e-10f ? d.normalized : Vector3.up;
                // Carries the previous ring's normal over, made perpendicular to the new tangent,
                // so rings do not twist along the tube.
                Vector3 nrm = Vector3.Cross(tan, Vector3.Cross(prevN, tan));
                // If the carried normal collapses (tangent along it), a fallback is built from up,
                // or right when the tangent is near vertical.
                if (nrm.sqrMagnitude < 1e-6f) nrm = Vector3.Cross(tan, Mathf.Abs(tan.y) < 0.9f ? Vector3.up : Vector3.right);
                nrm.Normalize();
                prevN = nrm;
                Vector3 bin = Vector3.Cross(tan, nrm);
                float rad = Mathf.Lerp(r0, r1, u);
                // sides + 1 vertices per ring; the seam vertex at 2π repeats the first, so the
                // ring closes without sharing indices.
                for (int s = 0; s <= sides; s++)
                {
                    float a = (float)s / sides * Mathf.PI * 2f;
                    Vector3 o = nrm * Mathf.Cos(a) + bin * Mathf.Sin(a);
                    verts.Add(pos + o * rad);
                    norms.Add(o);
                }
            }
            for (int i = 0; i < seg; i++)
            {
                for (int s = 0; s < sides; s++)
                {
                    // v0 is on ring i and v1 is the same side on ring i + 1; each pair of
                    // triangles fills one quad.
                    int v0 = i * (sides + 1) + s;
                    int v1 = v0 + sides + 1;
                    tris.Add(v0); tris.Add(v1); tris.Add(v0 + 1);
                    tris.Add(v0 + 1); tris.Add(v1); tris.Add(v1 + 1);
                }
            }
            // 32-bit indices allow more than 65 535 vertices for dense tubes.
            var mesh = new Mesh { name = "RadTube", indexFormat = IndexFormat.UInt32 };
            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>Double-faced leaf strip along +y, narrowing to the tip and bending toward +z.</summary>
        static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tris = new List<int>();
            for (int i = 0; i <= seg; i++)
            {
                float y = len * i / seg;
                // Half-width falls cubically to zero at the tip: at y = len/2 it is 0.4375 ×
                // width.
                float hw = width * 0.5f * (1f - Mathf.Pow(y / len, 3f));
                // Parabolic bend z = bend·y²/len reaches bend at the tip; dz is its slope, used
                // for the normal.
                float z = bend * y * y / len;
                float dz = 2f * bend * y / len;
                // Normal perpendicular to the bent centreline in the yz plane, shared by both edge
                // vertices.
                var n = new Vector3(0f, -dz, 1f).normalized;
                verts.Add(new Vector3(-hw, y, z));
                verts.Add(new Vector3(hw, y, z));
                norms.Add(n);
                norms.Add(n);
            }
            for (int i = 0; i < seg; i++)
            {
                int v = i * 2;
                // Each quad is written twice with opposite winding, so both faces render with any
                // cull mode.
                tris.Add(v); tris.Add(v + 2); tris.Add(v + 1);
                tris.Add(v + 1); tris.Add(v + 2); tris.Add(v + 3);
                tris.Add(v); tris.Add(v + 1); tris.Add(v + 2);
                tris.Add(v + 1); tris.Add(v + 3); tris.Add(v + 2);
            }
            var mesh = new Mesh { name = "RadLeaf" };
            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        Material TwoSided(string key, Color c, float smooth, Color emission)
        {
            // TwoSided and TexGlass both build the Persist key as "mat_" plus key, so their keys
            // must not overlap.
            return this.Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
                m.doubleSidedGI = true;
                // Unlike ConfettiPaper, metallic is forced to 0 and emission is set from the
                // argument.
                SetEmission(m, emission);
                return m;
            });
        }

        Material TexGlass(string key, Color c, Texture tex, float smooth)
        {
            return this.Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                // Made transparent before colour and texture are set.
                MakeTransparent(m, false);
                SetColor(m, c);
                // A null texture leaves the maps untouched. Setting both _BaseMap and _MainTex
                // covers shaders that use either name.
                if (tex)
                {
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                return m;
            });
        }

        /// <summary>Mesh object whose pose is only applied on a fresh build or when not kept.</summary>
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            // scale also goes to MeshObj; position and rotation are only applied below.
            var mr = MeshObj(parent, objName, mesh, mat, scale, keep);
            if (_fresh || !keep)
            {
                mr.transform.localPosition = pos;
                mr.transform.localRotation = rot;
                mr.transform.localScale = scale;
            }
            return mr;
        }

        /// <summary>Stretches a y-up unit shape between two local points.</summary>
        void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            // Midpoint, y-axis turned onto b − a, y scaled by length: a = (0,0,0), b = (0,2,0)
            // gives centre (0,1,0) and scale (thick, 2, thick).
            var d = b - a;
            t.localPosition = (a + b) * 0.5f;
            // A zero-length rod falls back to up so FromToRotation gets a valid direction.
            t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
            t.localScale = new Vector3(thick, d.magnitude, thick);
        }
    }
}
