/*
 * Runs the visual effects and holds the state of a 3D equilibrium lab scene. It keeps a fixed ring
 * of spark quads, seeded ambient motes that drift around home points, and a confetti shower of lit
 * paper cards mixed with unlit glints. It also packs nucleons into a sphere and builds element
 * atoms and bonds whose symbol labels are kept facing the camera. Each effect follows the same
 * path: a Build routine creates its objects once, Spawn, Burst or Celebrate fires them, a Step
 * routine advances them each frame with a time value, and a Clear routine zeroes their life and
 * hides them. Spark spawning and Celebrate return unless Application.isPlaying, so in the editor
 * (the class runs under ExecuteAlways) these effects stay hidden. Remaining fields hold UI,
 * vessel, guided-tour and inspector state for the other partial parts of the class.
 */
using System;
using System.Collections.Generic;
using Script.NewInputSystem;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
    [ExecuteAlways]
    [DefaultExecutionOrder(1000)]
    public partial class EquilibriumLab : MonoBehaviour
    {
        #region  Colours
        // ------------------------------------------------------------------ colours
        static readonly Color CPink = Hex("f1a7b4", 1f);
        static readonly Color CPos = Hex("ff6b6b", 1f);
        static readonly Color CNeg = Hex("74c0fc", 1f);
        static readonly Color CLeaf = Hex("8ce99a", 1f);
        static readonly Color CLabel = Hex("342025", 1f);

        // ================================================================== confetti, bang and twinkle
        static readonly Vector3[] T4 = {
            new Vector3(0f, 2.05f, 0f), new Vector3(-1.75f, -1.95f, 0.9f), new Vector3(1.75f, -1.95f, 0.9f),
            new Vector3(0f, -1.95f, -1.9f),
        };
        static readonly Vector3[] PL3 = {
            new Vector3(0f, 2.1f, 0f), new Vector3(-1.85f, -1.9f, 0f), new Vector3(1.85f, -1.9f, 0f),
        };
        static readonly Vector3[] PYR = {
            new Vector3(0f, 2.1f, 0f), new Vector3(-1.8f, -1.85f, 0.75f), new Vector3(1.8f, -1.85f, 0.75f),
            new Vector3(-1.8f, -1.85f, -0.75f), new Vector3(1.8f, -1.85f, -0.75f),
        };

        /// <summary>
        /// Size of the spark ring. Spawn reuses slots in order, so at most 220 sparks are ever lit;
        /// the 221st request restarts the oldest slot no matter how much life it had left.
        /// </summary>
        const int SparkCount = 220;

        Transform _sparkRoot;
        Transform _confettiRoot;
        /// <summary>
        /// Ring index of the slot Spawn will take next; it is kept in [0, _sparks.Count) by the
        /// modulo in Spawn.
        /// </summary>
        int _sparkNext;

        static readonly string[] ConfettiCols = {
            "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc",
        };

        /// <summary>
        /// Creates SparkCount hidden quads under _view and registers each with _billboards and
        /// _sparks. Spawn does nothing until this has filled _sparks.
        /// </summary>
        void BuildSparks()
        {
            _sparkRoot = Node("Sparks", _view).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                var go = Node("Spark", _sparkRoot);
                var mf = Get<MeshFilter>(go);
                var r = Get<MeshRenderer>(go);
                mf.sharedMesh = QuadMesh;
                r.sharedMaterial = SparkMat;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
                go.SetActive(false);
                _billboards.Add(go.transform);
                _sparks.Add(new Spark { t = go.transform, r = r });
            }
        }

        /// <summary>
        /// Evaluated on every access, so each spark and mote built here calls Unlit with the same
        /// arguments.
        /// </summary>
        Material SparkMat => Unlit("spark_white", Color.white, true, GlowTex, true);

        /// <summary>A single puff of light that cools to zero and shrinks as it dies.</summary>
        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            // With an empty pool the modulo below would divide by zero, and outside play mode
            // sparks are never shown.
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            var s = _sparks[_sparkNext];
            // Wraps the ring: with 220 slots, slot 219 is followed by slot 0.
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true);
            s.t.localPosition = local; s.t.localScale = Vector3.one * size;
            // Life is raised to at least 0.05 s so s.max is never zero and StepSparks' life / max
            // stays defined; a life of 0 becomes 0.05.
            s.v = vel; s.c = c; s.size = size; s.life = s.max = Mathf.Max(0.05f, life); s.drag = drag;
            // Starts at full glow, the same alpha StepSparks gives when life / max is 1.
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        /// <summary>A shower of <paramref name="n"/> sparks in one colour from one point.</summary>
        void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            // Each spark gets a random unit direction, 40–100% of speed and 60–100% of life; speed
            // 2 gives magnitudes between 0.8 and 2. A burst larger than the ring overwrites its
            // own earlier sparks.
            for (int i = 0; i < n; i++)
                Spawn(local, UnityEngine.Random.onUnitSphere * (speed * UnityEngine.Random.Range(0.4f, 1f)),
                    c, size, life * UnityEngine.Random.Range(0.6f, 1f));
        }

        void StepSparks(float dt)
        {
            // A zero or negative step (paused, or no time passed) leaves every spark frozen where
            // it is.
            if (dt <= 0f) return;
            foreach (var s in _sparks)
            {
                // Dead slots are skipped, so finished sparks cost nothing until Spawn revives
                // them.
                if (s.life <= 0f) continue;
                s.life -= dt;
                // On the frame life crosses zero the spark is hidden and not moved again.
                if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
                s.t.localPosition += s.v * dt;
                // Raising drag to dt * 60 applies the per-1/60 s factor at any frame rate; with
                // 0.96, speed after one second is 0.96^60 ≈ 0.086 of its start.
                s.v *= Mathf.Pow(s.drag, dt * 60f);                // viscous drag
                // Fraction of life left, running from 1 at spawn down to 0.
                float a = s.life / s.max;
                // Size falls linearly from full at spawn to 40% at death.
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * a)); // shrink as it goes out
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(a * glowStrength)));
            }
        }

        /// <summary>
        /// Setting life to zero makes StepSparks skip every slot; the null test allows for
        /// transforms already destroyed. _sparkNext is left where it was.
        /// </summary>
        void ClearSparks()
        {
            foreach (var s in _sparks)
            {
                s.life = 0f;
                if (s.t) s.t.gameObject.SetActive(false);
            }
        }

        // ------------------------------------------------------------------ ambient motes
        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            var holder = Node("Motes", _view).transform;
            // A fixed seed makes every build lay the motes out identically.
            var rng = new System.Random(17);
            // Maps a uniform double in [0, 1) onto [a, b).
            float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
            for (int i = 0; i < count; i++)
            {
                var go = Node("Mote", holder);
                Get<MeshFilter>(go).sharedMesh = QuadMesh;
                var r = Get<MeshRenderer>(go);
                r.sharedMaterial = SparkMat;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _billboards.Add(go.transform);
                // Each mote is tinted somewhere between the given tint and halfway to white.
                var c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                // home lies inside a box of half-size box around center; amp is the wander per
                // axis, ph a phase in [0, 2π), sp the angular speed and a the base alpha.
                var m = new Mote
                {
                    t = go.transform, r = r, c = c,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f), sp = R(0.15f, 0.45f), size = R(0.04f, 0.12f),
                    a = R(0.15f, 0.45f),
                };
                // place it before the first render so nothing flashes at the stage origin
                go.transform.localPosition = m.home;
                go.transform.localScale = Vector3.one * m.size;
                // Starting alpha is half the base alpha and does not involve glowStrength;
                // StepMotes replaces it on the first step.
                TintColor(r, new Color(c.r, c.g, c.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }

        /// <summary>
        /// Takes an absolute time rather than a step, so a mote's position is a pure function of t
        /// and never drifts away from home. Each axis uses a different frequency (1, 0.7 and 0.9 of
        /// w), giving a Lissajous-like wander.
        /// </summary>
        void StepMotes(float t)
        {
            foreach (var m in _motes)
            {
                // Skips motes whose object has been destroyed.
                if (!m.t) continue;
                float w = t * m.sp + m.ph;
                m.t.localPosition = m.home + new Vector3(
                    Mathf.Sin(w) * m.amp.x, Mathf.Sin(w * 0.7f + 1.3f) * m.amp.y, Mathf.Cos(w * 0.9f) * m.amp.z);
                // Twinkle swings between 0.1 and 1.0, 3.1 times faster than the drift.
                float twinkle = 0.55f + 0.45f * Mathf.Sin(w * 3.1f);
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * twinkle * glowStrength));
            }
        }

        /// <summary>
        /// Builds one lit material per variant, and the foil and paper keys differ, so the two
        /// variants never share a material.
        /// </summary>
        Material ConfettiPaper(bool foil)
        {
            return Persist("mat_confetti_" + (foil ? "foil" : "paper"), () =>
            {
                var m = LitBase();
                m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                SetColor(m, Color.white);
                // HasProperty checks let shaders without these properties pass untouched; foil is
                // smoother (0.85 vs 0.35) and metallic (0.75 vs 0).
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", foil ? 0.75f : 0f);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);            // paper reads from both sides
                // Lets the back face of a card receive global illumination as well, matching the
                // disabled culling.
                m.doubleSidedGI = true;
                return m;
            });
        }

        /// <summary>
        /// Builds 56 paper cards and 10 glints, 66 pieces in all, every one hidden until Celebrate.
        /// </summary>
        void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view).transform;
            var cols = new[] { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            for (int i = 0; i < 56; i++)
            {
                // Paper colours cycle through the six entries in order.
                var col = Hex(cols[i % cols.Length]);
                // Every fifth card (i = 0, 5, …, 55, twelve in all) is foil; even indices take the
                // first foil colour and odd ones the second.
                bool foil = i % 5 == 0;
                if (foil) col = i % 2 == 0 ? Hex("f2c94c") : Hex("e3e8ef");
                var r = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one);
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                // hidden until a burst fires it
                r.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = r.transform, r = r, c = col });
            }
            // a few unlit glints mixed in, so the shower is not all the same paper.
            for (int i = 0; i < 10; i++)
            {
                // Glints 0, 3, 6 and 9 take the tinted colour and the other six are white.
                var col = i % 3 == 0 ? Hex("ffe9a8") : Color.white;
                var r = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(col), Vector3.one);
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.gameObject.SetActive(false);
                // The spark flag sends these pieces down the glint branches in Celebrate and
                // StepConfetti.
                _confetti.Add(new Piece { t = r.transform, r = r, c = col, spark = true });
            }
        }

        /// <summary>Fire the shower from the top of the stage content.
        /// Scatters up and outwards, then falls with fronts that slide, wobble and spin.
        /// Fadeout is left to <c>StepConfetti</c> so it never cuts off mid-fall.</summary>
        void Celebrate(Vector3 at)
        {
            // Outside play mode nothing is fired, so the editor never shows a frozen shower.
            if (!Application.isPlaying) return;          // confetti is an in-play burst, never an editor pose
            // Both content sizes are raised to at least 1 so a tiny or empty stage still gives a
            // visible shower.
            ContentExtents(out float X, out float Y);
            X = Mathf.Max(1f, X);
            Y = Mathf.Max(1f, Y);
            float extent = Mathf.Max(X, Y);
            // Motion is scaled to the content: with X = 4 and Y = 5, gravity is 5.5, terminal
            // speed 2.1 and flutter 0.24.
            _cfGravity  = Y * 1.1f;                                            // fast enough to leave the frame
            _cfTerminal = Y * 0.42f;
            _cfFlutter  = X * 0.06f;
            // Every piece launches from 82% of the way up the content, jittered by up to 4% of the
            // larger extent.
            Vector3 top = new Vector3(0f, Y * 0.82f, 0f);
            foreach (var c in _confetti)
            {
                // Reactivates every piece, so one still falling from an earlier call is restarted.
                c.t.gameObject.SetActive(true);          // every card starts hidden: see BuildConfetti
                c.t.localPosition = top + UnityEngine.Random.insideUnitSphere * extent * 0.04f;
                if (c.spark)
                {
                    // Glints fly out in every direction at 25–60% of extent, live 0.4–0.7 s and
                    // are 7–12% of extent across.
                    c.v = UnityEngine.Random.onUnitSphere * extent * (0.25f + UnityEngine.Random.value * 0.35f);
                    c.max = c.life = 0.4f + UnityEngine.Random.value * 0.3f;
                    c.size = Vector3.one * extent * (0.07f + UnityEngine.Random.value * 0.05f);
                    c.t.localScale = c.size;
                    continue;
                }
                // paper: directed; up, out, then down and outside the frame.
                c.v = new Vector3(
                    UnityEngine.Random.Range(-1f, 1f) * X * 1.05f,
                    UnityEngine.Random.Range(0.15f, 0.9f) * Y * 0.9f,
                    UnityEngine.Random.Range(-0.4f, 0.4f) * extent * 0.2f);
                // Each card spins about its own random axis at 240–620 degrees per second, with a
                // random sign.
                c.axis = UnityEngine.Random.onUnitSphere;
                c.spin = UnityEngine.Random.Range(240f, 620f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                c.phase = UnityEngine.Random.value * 6.283f;
                c.sway = 0.5f + UnityEngine.Random.value;
                // Paper lives 3.4–4.6 s, long enough to fall out of frame before StepConfetti
                // shrinks it away.
                c.max = c.life = 3.4f + UnityEngine.Random.value * 1.2f;
                float size = extent * (0.024f + UnityEngine.Random.value * 0.012f);
                // Height is 50–70% of the width, so cards are oblong; z stays 1 for the flat quad.
                c.size = new Vector3(size, size * (0.5f + UnityEngine.Random.value * 0.2f), 1f);
                c.rot = UnityEngine.Random.rotation;
                c.t.localRotation = c.rot;
                c.t.localScale = c.size;
                Tint(c.r, c.c, c.c * 0.08f);
            }
        }

        void StepConfetti(float dt)
        {
            if (dt <= 0f) return;
            // air resistance as a fixed per-second fade, not a per-frame factor.
            float drag = Mathf.Exp(-dt * 1.3f);
            foreach (var c in _confetti)
            {
                // Pieces that finished or were never fired are skipped.
                if (c.life <= 0f) continue;
                c.life -= dt;
                if (c.spark)
                {
                    c.t.localPosition += c.v * dt;
                    // Glints feel no gravity; their speed decays to about 2% within one second.
                    c.v *= Mathf.Exp(-dt * 4f);
                    // Clamped because life may already be below zero on this frame.
                    float a = Mathf.Clamp01(c.life / c.max);
                    c.t.localScale = c.size * (0.3f + 0.7f * a);
                    // Squaring the fraction makes glints fade faster than they shrink.
                    TintColor(c.r, new Color(c.c.r, c.c.g, c.c.b, a * a * glowStrength));
                    if (c.life <= 0f) c.t.gameObject.SetActive(false);
                    continue;
                }
                // gravity on a card that has a speed limit: a falling card stops accelerating
                // once it meets the air.
                c.v.y -= _cfGravity * dt;
                // Only the sideways motion is damped; vertical speed is governed by gravity and
                // the terminal limit below.
                c.v.x *= drag;
                c.v.z *= drag;
                // Only falling speed is limited; while a card falls faster than terminal it is
                // eased back toward it at a rate of 5 per second, and a rising card is untouched.
                if (c.v.y < -_cfTerminal) c.v.y = Mathf.Lerp(c.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                // The phase advances at 2.6 + 1.6 × sway radians per second, between 3.4 and 5.0
                // for sway in 0.5–1.5.
                c.phase += dt * (2.6f + c.sway * 1.6f);
                var flutter = new Vector3(Mathf.Cos(c.phase), 0f, Mathf.Sin(c.phase * 0.8f)) * (c.sway * _cfFlutter);
                // Flutter is weighted by the falling speed as a fraction of terminal: none while
                // rising, half at half terminal, full at terminal. The 0.01 floor stops a division
                // by zero.
                c.t.localPosition += (c.v + flutter * Mathf.Clamp01(-c.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                // Multiplying on the left turns the card about its axis in parent space by spin
                // degrees per second.
                c.rot = Quaternion.AngleAxis(c.spin * dt, c.axis) * c.rot;
                c.t.localRotation = c.rot;
                // the card shrinks away over its last moments
                float p = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(c.life / 0.7f));
                c.t.localScale = new Vector3(c.size.x * p, c.size.y * p, 1f);
                if (c.life <= 0f) c.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same reset as ClearSparks: zero life so StepConfetti skips the piece, hide it, and
        /// tolerate destroyed transforms.
        /// </summary>
        void ClearConfetti()
        {
            foreach (var c in _confetti)
            {
                c.life = 0f;
                if (c.t) c.t.gameObject.SetActive(false);
            }
        }

        #endregion

        #region  Nuclear lab
        static readonly Color CProton;
        static readonly Color CNeutron;
        static readonly Color CAlpha;
        static readonly Color CBeta;
        static readonly Color CGamma;
        Material _pMat;
        Material _nMat;
        TextMeshPro _result3D;

        /// <summary>
        /// MakeNucleus hands Ball lambdas that read _pMat and _nMat, so these fields hold whatever
        /// was set here when the lambdas run.
        /// </summary>
        void NucleonMats()
        {
            _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012") * 0.6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.1f, Hex("101420") * 0.6f);
        }

        // a nucleus is a cluster of identical spheres: a near sphere packing (Fibonacci)
        // whose radius grows with the cube root of the nucleon count.
        static List<Vector3> Slots(int a, float r0)
        {
            var p = new List<Vector3>();
            // The cluster radius grows with the cube root of the count: a = 8 and r0 = 0.5 give
            // 0.5 × 1.15 × 2 = 1.15. The floor of 1 keeps the power defined for a = 0, which
            // returns an empty list.
            float R = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (int i = 0; i < a; i++)
            {
                // The polar angle is spaced evenly in cosine, so points spread evenly from pole to
                // pole.
                float t = Mathf.Acos(1f - 2f * (i + 0.5f) / a);
                // The azimuth steps by the golden angle, so neighbouring indices never line up in
                // columns.
                float o = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                // The radius uses a golden-ratio fraction raised to the cube root, spreading
                // points evenly through the volume rather than on its surface; a single nucleon
                // sits at the centre.
                float rr = a == 1 ? 0f : R * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                p.Add(rr * new Vector3(Mathf.Sin(t) * Mathf.Cos(o), Mathf.Cos(t), Mathf.Sin(t) * Mathf.Sin(o)));
            }
            return p;
        }

        // the protons are spread evenly over the slots, the rest are neutrons.
        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var ns = new List<Nucleon>();
            var slots = Slots(count, r);
            for (int i = 0; i < count; i++)
            {
                // A nucleon is a proton when floor(k × protons / count) steps up at k = i + 1. For
                // 2 protons in 5 slots this marks i = 2 and i = 4, giving exactly 2 protons spread
                // out. That holds whenever protons ≤ count.
                bool isP = Mathf.FloorToInt((i + 1f) * protons / count) > Mathf.FloorToInt(i * protons / (float)count);
                // isP is declared inside the loop, so each lambda captures its own value; names
                // are numbered from 01.
                var m = Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"), r, () => isP ? _pMat : _nMat, true);
                m.transform.localPosition = slots[i];
                // Each nucleon gets a phase 1.7 apart from its neighbour, plus its home slot.
                ns.Add(new Nucleon { r = m, home = slots[i], p = isP, ph = i * 1.7f });
            }
            return ns;
        }
        #endregion

        // ------------------------------------------------------------------ guided tour
        const int GuideRows = 5;
        RectTransform _gTag;
        TextMeshProUGUI _gTagText;
        TextMeshProUGUI _gTitle;
        int _gCur;
        bool _gMute;
        GameObject _gCard;
        bool _gClosed;
        RectTransform _gReveal;
        float _gRevealT;
        static readonly Color CHalo;
        static readonly Vector3[] GCorners;
        static readonly Vector3[] GCorners2;
        static readonly Vector3[] GCorners3;

        #region  State
        // ------------------------------------------------------------------ state
        const string GenFolder = "Assets/TorsaTra/_SSC/Chemistry/Ch7/Le Chatelier's principle/Generated";
        bool _fresh;
        bool _sceneChanged;
        int _layer;
        MaterialPropertyBlock _mpb;
        static readonly int ColorId;
        static readonly int LegacyColorId;
        static readonly int EmissionId;
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase;
        float[] _starSpeed;
        float[] _starBase;
        static readonly Color[] StarTints;
        const int BookRows = 8;
        static readonly string[] FreeSteps;
        List<Pill> _eqModes;
        List<Pill> _eqRxPills;
        RectTransform _eqGuideBox;
        RectTransform _eqFreeBox;
        RectTransform _eqChBox;
        RectTransform _eqBookBox;
        RectTransform _eqTagCard;
        RectTransform _eqCatRow;
        Slider _eqTempSlider;
        Slider _eqPressSlider;
        TextMeshProUGUI _eqTempVal;
        TextMeshProUGUI _eqPressVal;
        TextMeshProUGUI _eqMsg;
        TextMeshProUGUI _eqEqLine;
        TextMeshProUGUI _eqTugText;
        TextMeshProUGUI _eqTagText;
        TextMeshProUGUI _eqYieldLabel;
        SwitchRow _eqCatSw;
        Ask _eqAsk;
        Pill _bHeat;
        Pill _bCool;
        Pill _bPress;
        Pill _bRel;
        Pill _bAddA;
        Pill _bAddC;
        Pill _fAddA;
        Pill _fAddC;
        Pill _fReset;
        RectTransform _eqTugB;
        RectTransform _eqTugF;
        Meter _eqYield;
        EquilibriumGraph _eqRate;
        EquilibriumGraph _eqConc;
        TextMeshProUGUI _eqBookEmpty;
        bool _eqSync;
        static Dictionary<string, Sp> _spec;
        static readonly EqRx[] Rxs;
        const float Rad = 2f;
        const float GlassH = 4.9f;
        const float VesselY = -2.6f;
        Transform _eqRoot;
        Transform _eqMols;
        Transform _eqPiston;
        Transform _eqHand;
        Transform _eqHaze;
        Transform _eqNeedle;
        Transform _eqTherm;
        Transform _eqMerc;
        Transform _eqTagGlow;
        MeshRenderer _eqHazeR;
        MeshRenderer _eqHeatR;
        MeshRenderer _eqIceR;
        MeshRenderer _eqTagGlowR;
        TextMeshPro _eqGaugeLabel;
        TextMeshPro _eqThermLabel;
        int _rxI;
        int _eqMode;
        float _xi;
        float _T;
        float _tAcc;
        float _micro;
        float _lastChange;
        bool _cat;
        bool _eqReached;
        bool _chWon;
        bool _allTold;
        Watch _watch;
        string _askD;
        EMol _tag;
        MeshRenderer _tagAtom;
        Color _tagAtomCol;
        string _tagWhere;
        int _tagSw;
        int _tagSwEq;
        float _tagTimer;
        bool _tagTold;
        Vector3 _tagLast;
        static readonly Color CCoil;
        static readonly Color CCoilHot;
        bool _dragging;
        float _dragV;
        #endregion

        #region  Lifecycle
        // ------------------------------------------------------------------ inspector
        [Header("Part")]
        [Tooltip("0 লা-শাতেলিয়ারের নীতি")]
        [Range(0, 0)] public int part;

        [Header("Le Chatelier")]
        [Tooltip("0 N2 + 3H2 = 2NH3, 1 2NO2 = N2O4, 2 N2 + O2 = 2NO")]
        [Range(0, 2)] public int startReaction;
        [Tooltip("Open in free play and challenge mode instead of the step by step test")]
        public bool startInFreeMode;

        [SerializeField] TMP_FontAsset banglaFont;
        [SerializeField, HideInInspector] int buildVersion;
        const int BuildVersion = 1;
        bool _upgrade;
        /// <summary>
        /// Not serialized, so it is false after every load or domain reload.
        /// </summary>
        [NonSerialized] bool _built;
        #endregion

        #region  Layout
        // ------------------------------------------------------------------ layout
        const string StageName = "Equilibrium Stage";
        const string UiName = "Equilibrium UI";
        const string SkyName = "Equilibrium Sky";
        const string SutomFontPath = "Assets/TorsaTra/BootAssets/Fonts/SUTOM___ SDF.asset";
        const int TabCount = 1;

        Camera _cam;
        Transform _stage, _view, _sky;
        int _tab;
        bool _paused;
        float _flashT;
        int _fitFrames;
        Vector2 _lastScreen;

        Vector2 _downPos;

        // ------------------------------------------------------------------ object stepper
        public static readonly string[] PartObjects = { "Equilibrium Lab" };

        float _clock;
        CameraPanner _pan;
        CinemachinePositionComposer _composer;
        #endregion

        #region 3D text
        // ------------------------------------------------------------------ 3D text

        static readonly Color CGold = Hex("e6c170", 1f);

        /// <summary>Sits every label just off its atom, on the side facing the camera, where no bond
        /// can run through it. Straight off no matter how the lab is turned.</summary>
        void PlaceLetters()
        {
            // Walks backwards so RemoveAt does not skip the entry that slides into the freed
            // index.
            var cam = Cam;
            if (!cam) return;
            var at = cam.transform.position;
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                var t = _letters[i].Key;
                var a = _letters[i].Value;
                if (!t || !a) { _letters.RemoveAt(i); continue; }      // the atom or its text was destroyed
                if (!t.gameObject.activeInHierarchy) continue;          // hidden with its atom
                var p = a.position;
                // Atom sets the scale to 2r, so half of lossyScale.x is the world radius; this
                // assumes the scale is uniform.
                float r = a.lossyScale.x * 0.5f;
                // Puts the label 1.15 radii from the centre toward the camera; a world radius of
                // 0.42 puts it 0.483 away.
                t.transform.position = p + (at - p).normalized * (r * 1.15f);
            }
        }

        #endregion

        #region  Building blocks
        // ------------------------------------------------------------------ building blocks
        static Color ElColor(string s)
        {
            // Any symbol not listed falls to the default colour.
            switch (s)
            {
                case "H": return Hex("f1f3f5", 1f);
                case "Li": return Hex("cc5de8", 1f);
                case "Be": return Hex("94d82d", 1f);
                case "B": return Hex("ffc078", 1f);
                case "C": return Hex("5c636a", 1f);
                case "N": return Hex("4dabf7", 1f);
                case "O": return Hex("ff4d6d", 1f);
                case "F": return Hex("8ce99a", 1f);
                case "Ne": return Hex("ffc9c9", 1f);
                case "Na": return Hex("b197fc", 1f);
                case "Mg": return Hex("63e6be", 1f);
                case "Al": return Hex("c0c8d4", 1f);
                case "Si": return Hex("e0c097", 1f);
                case "P": return Hex("ffa94d", 1f);
                case "S": return Hex("ffd43b", 1f);
                case "Cl": return Hex("51cf66", 1f);
                case "Ar": return Hex("d0bfff", 1f);
                case "K": return Hex("9775fa", 1f);
                case "Ca": return Hex("dee2e6", 1f);
                case "He": return Hex("c3fae8", 1f);
                case "Kr": return Hex("a5d8ff", 1f);
                case "Xe": return Hex("91a7ff", 1f);
                case "Rn": return Hex("e599f7", 1f);
                case "Fe": return Hex("e8590c", 1f);
                case "Cu": return Hex("d9773a", 1f);
                case "Zn": return Hex("9fb3c8", 1f);
                case "Ag": return Hex("e9ecef", 1f);
                case "Pb": return Hex("7d8590", 1f);
                case "I": return Hex("9c36b5", 1f);
                case "Mn": return Hex("9775fa", 1f);
                case "Cr": return Hex("51cf66", 1f);
                case "Ba": return Hex("63e6be", 1f);
                default: return Hex("adb5bd", 1f);
            }
        }

        static float ElRad(string s)
        {
            switch (s)
            {
                case "H": return 0.3f;
                case "C":
                case "N":
                case "O":
                case "B": return 0.42f;
                case "F": return 0.4f;
                default: return 0.55f;
            }
        }

        Material ElMat(string s)
        {
            var c = ElColor(s);
            // The six listed symbols get different material values (0.84 and 0.85) from every
            // other element (0.8 and 0.04).
            bool metal = s == "Ag" || s == "Al" || s == "Fe" || s == "Cu" || s == "Zn" || s == "Pb";
            return Lit("atom_" + s, c, metal ? 0.84f : 0.8f, metal ? 0.85f : 0.04f, c * 0.04f);
        }

        Material BondMat => Lit("bond_dark", Hex("3a4656"), 0.6f, 0.1f, Color.black);

        MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false)
        {
            var m = Ball(parent, objName, r, () => ElMat(sym), keep);
            // Scale is twice r; PlaceLetters reads it back as lossyScale.x × 0.5 to find the
            // radius.
            m.transform.localScale = Vector3.one * (r * 2f);
            var mf = m.GetComponent<MeshFilter>();
            // Forces AtomMesh when Ball left a different mesh on the filter.
            if (mf && mf.sharedMesh != AtomMesh) mf.sharedMesh = AtomMesh;
            // dark ink on a light atom, white ink on a dark one
            var lum = ElColor(sym);
            // Weighted luminance with 0.3/0.59/0.11 weights; above 0.72 the atom counts as light
            // and gets dark ink.
            bool lightAtom = lum.r * 0.3f + lum.g * 0.59f + lum.b * 0.11f > 0.72f;
            // Two-letter symbols get a smaller font so they fit: for r = 0.5, "O" is 4.6 and "Cl"
            // is 3.9.
            var t = Label(parent, sym, lightAtom ? Hex("1b2430") : Color.white,
                r * (sym.Length > 1 ? 7.8f : 9.2f), objName + " Symbol");
            t.fontStyle = FontStyles.Bold;
            // Starts at the atom centre; PlaceLetters pulls it toward the camera.
            t.transform.localPosition = m.transform.localPosition;
            // Registering the pair is what lets PlaceLetters move this label and drop it once
            // either side is destroyed.
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, m.transform));
            return m;
        }

        Transform Bond(Transform parent, Vector3 a, Vector3 b, float thick, bool keep = false)
        {
            var r = MeshObj(parent, "Bond", CylMesh, BondMat, Vector3.one, keep);
            // Rod is given the bond's transform, both end points and the thickness.
            Rod(r.transform, a, b, thick);
            return r.transform;
        }
        #endregion

        #region  UI
        // ------------------------------------------------------------------ UI
        static readonly Color CCard;
        static readonly Color CInk;
        static readonly Color CMuted;
        static readonly Color CLine;
        static readonly Color CAccent;
        static readonly Color CAccentSoft;
        static readonly Color CStage;
        static readonly Color CStageInk;
        static readonly Color CGood;
        static readonly Color CBad;
        static readonly Color CInfoCard;
        static readonly Color CPanelCard;
        static readonly Color CTeal;
        static readonly Color CYellow;
        static readonly Color CRim;
        static readonly Color CDrop;
        static readonly Color CardIdle;
        static readonly Color CardActive;
        static readonly Color CPause;
        static readonly Color[] LCol;
        static readonly Color[] LSoft;
        RectTransform _uiRoot;
        RectTransform _mid;
        RectTransform _resultBox;
        RectTransform _actionBar;
        Image _resultBg;
        Image _resultStroke;
        CanvasGroup _resultGroup;
        TextMeshProUGUI _result;
        TextMeshProUGUI _titleLine;
        TextMeshProUGUI _resultLine;
        RectTransform _titleBlock;
        TextMeshPro _title3D;
        float _resultT;
        ScrollRect _sideScroll;
        ScrollRect _inputScroll;
        TextMeshProUGUI _badge;
        TextMeshProUGUI _flash;
        TextMeshProUGUI _tip;
        TextMeshProUGUI _hint;
        const float CaptionY = 124f;
        static readonly Color CElectron;
        static readonly Color CIsoA;
        static readonly Color CIsoB;
        static readonly Color COrange;

        #endregion
    }
}
