/*
 * Builds and animates the lab's decorative and helper parts: drifting motes, a confetti burst,
 * nucleus balls, tube and leaf meshes, shared materials, and small UI pieces such as meters,
 * slider rows and result notes. Motes and confetti pieces are created once into _motes and
 * _confetti, then moved each frame by StepMotes and StepConfetti. Celebrate re-arms the confetti,
 * and ClearConfetti stops it at once. MakeNucleus stores home slots and types that ResetNucleus
 * and JiggleNucleus read back later. Many UI and object builders set layout or transforms only
 * when _fresh is true, so a rebuild over existing objects leaves their settings alone.
 */
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    public partial class MineralLab : MonoBehaviour
    {
        /// <summary>
        /// Creates count quad motes under a new "Motes" node and adds their transforms to
        /// _billboards and their records to _motes for StepMotes. Each mote gets a random home
        /// within ±box of center, plus a random drift amplitude, phase, speed, size and base alpha.
        /// </summary>
        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            Transform parent = Node("Motes", _view).transform;
            // The fixed seed 17 gives the same mote layout on every build, unlike the confetti,
            // which draws from UnityEngine.Random.
            var rng = new System.Random(17);
            // R maps NextDouble's [0,1) linearly onto [a,h). For example, R(0.15f, 0.45f) with a
            // draw of 0.5 gives 0.3.
            float R(float a, float h) => a + (float)rng.NextDouble() * (h - a);
            for (int i = 0; i < count; i++)
            {
                var go = Node("Mote", parent);
                Get<MeshFilter>(go).sharedMesh = QuadMesh;
                var mr = Get<MeshRenderer>(go);
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _billboards.Add(go.transform);
                // Blends up to halfway toward white, so motes range from the full tint to a paler
                // shade.
                Color c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                var m = new Mote
                {
                    t = go.transform, r = mr, c = c,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f), sp = R(0.15f, 0.45f), size = R(0.04f, 0.12f), a = R(0.15f, 0.45f)
                };
                go.transform.localPosition = m.home;
                go.transform.localScale = Vector3.one * m.size;
                // The starting alpha is half the base alpha. StepMotes overwrites it every frame
                // with the twinkle and glowStrength.
                TintColor(mr, new Color(c.r, c.g, c.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }

        /// <summary>
        /// t is absolute time, not a delta. Each axis follows sine or cosine at a different
        /// multiple of w, so the three-axis loop around home does not look periodic.
        /// </summary>
        void StepMotes(float t)
        {
            foreach (Mote m in _motes)
            {
                // Skips motes whose transform has been destroyed.
                if (!m.t) { continue; }
                float w = t * m.sp + m.ph;
                m.t.localPosition = m.home + new Vector3(
                    Mathf.Sin(w) * m.amp.x,
                    Mathf.Sin(w * 0.7f + 1.3f) * m.amp.y,
                    Mathf.Cos(w * 0.9f) * m.amp.z);
                // twk swings between 0.1 and 1.0, so alpha never reaches zero. With a base a of
                // 0.3 and glowStrength 1, alpha moves between 0.03 and 0.3.
                float twk = 0.55f + 0.45f * Mathf.Sin(w * 3.1f);
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * twk * glowStrength));
            }
        }

        /// <summary>
        /// Returns one of two materials, keyed by foil, with high smoothness and metallic for foil.
        /// Setting _Cull to 0, where the shader has it, renders both faces of the tumbling quads,
        /// matching doubleSidedGI.
        /// </summary>
        Material ConfettiPaper(bool foil) => Persist<Material>(foil ? "mat_confetti_foil" : "mat_confetti_paper",
            () =>
            {
                Material m = LitBase();
                m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                SetColor(m, Color.white);
                if (m.HasProperty("_Smoothness")) { m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f); }
                if (m.HasProperty("_Metallic")) { m.SetFloat("_Metallic", foil ? 0.75f : 0f); }
                if (m.HasProperty("_Cull")) { m.SetFloat("_Cull", 0f); }
                m.doubleSidedGI = true;
                return m;
            });

        void BuildConfetti()
        {
            // Makes 56 paper quads and 10 glint quads, all hidden until Celebrate. Paper colours
            // cycle through six hex values by index.
            _confettiRoot = Node("Confetti FX", _view).transform;

            string[] cols = { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            for (int i = 0; i < 56; i++)
            {
                Color c = Hex(cols[i % cols.Length], 1f);
                // Every fifth paper piece (i = 0, 5, … 55, so 12 of the 56) uses the foil
                // material, with one of two hex colours chosen by index parity.
                bool foil = i % 5 == 0;
                if (foil) { c = (i % 2 == 0) ? Hex("f2c94c", 1f) : Hex("e3e8ef", 1f); }
                MeshRenderer mr = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one, false);
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c });
            }
            for (int i = 0; i < 10; i++) // bright glints among the paper
            {
                // Glints 0, 3, 6 and 9 take the warm hex and the other six are white. Glints use
                // the Halo material and are flagged spark, so StepConfetti runs them as a burst.
                Color c = i % 3 == 0 ? Hex("ffe9a8", 1f) : Color.white;
                MeshRenderer mr = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c, spark = true });
            }
        }

        /// <summary>
        /// Does nothing outside play mode. It respawns every piece near the top of the content area
        /// and scales gravity, terminal speed and flutter to the content extents, so the effect
        /// fits any view size.
        /// </summary>
        void Celebrate(Vector3 at)
        {
            if (!Application.isPlaying) { return; }
            ContentExtents(out float wx, out float wy);
            // Extents below 1 are raised to 1, so tiny content still moves. For example, wx 4 and
            // wy 6 give d 6, gravity 6.6, terminal speed 2.52 and flutter 0.24.
            wx = Mathf.Max(1f, wx);
            wy = Mathf.Max(1f, wy);
            float d = Mathf.Max(wx, wy);
            _cfGravity = wy * 1.1f;
            _cfTerminal = wy * 0.42f;
            _cfFlutter = wx * 0.06f;
            Vector3 birth = new Vector3(0f, wy * 0.82f, 0f);
            foreach (Piece pc in _confetti)
            {
                pc.t.gameObject.SetActive(true);
                // Pieces spawn within a ball whose radius is 4% of d around the birth point, at
                // 0.82 of the content height.
                pc.t.localPosition = birth + Random.insideUnitSphere * d * 0.04f;
                if (pc.spark)
                {
                    // Glints fly off in a random direction at 0.25 to 0.6 d per second and live
                    // 0.4 to 0.7 seconds.
                    pc.v = Random.onUnitSphere * d * (0.25f + Random.value * 0.35f);
                    pc.max = pc.life = 0.4f + Random.value * 0.3f;
                    pc.size = Vector3.one * d * (0.07f + Random.value * 0.05f);
                    pc.t.localScale = pc.size;
                }
                else
                {
                    // Paper is thrown sideways up to ±1.05 wx, upward by 0.135 to 0.81 wy, and
                    // slightly in depth. It then lives 3.4 to 4.6 seconds.
                    pc.v = new Vector3(Random.Range(-1f, 1f) * wx * 1.05f,
                                       Random.Range(0.15f, 0.9f) * wy * 0.9f,
                                       Random.Range(-0.4f, 0.4f) * d * 0.2f);
                    pc.axis = Random.onUnitSphere;
                    // Tumble rate is 240 to 620 degrees per second, with a random sign.
                    pc.spin = Random.Range(240f, 620f) * (Random.value < 0.5f ? -1f : 1f);
                    pc.phase = Random.value * 6.283f;
                    pc.sway = 0.5f + Random.value;
                    pc.max = pc.life = 3.4f + Random.value * 1.2f;
                    float s = d * (0.024f + Random.value * 0.012f);
                    // Each piece is a rectangle whose height is 50% to 70% of its width. The z
                    // scale stays 1 because the quad is flat.
                    pc.size = new Vector3(s, s * (0.5f + Random.value * 0.2f), 1f);
                    pc.rot = Random.rotation;
                    pc.t.localRotation = pc.rot;
                    pc.t.localScale = pc.size;
                    // Paper takes its colour with a faint emission at 8% of that colour.
                    Tint(pc.r, pc.c, pc.c * 0.08f);
                }
            }
        }

        /// <summary>
        /// Advances each live piece by dt. Pieces with no life left are skipped, and a piece whose
        /// life crosses zero during this step is hidden at the end of it.
        /// </summary>
        void StepConfetti(float dt)
        {
            // A zero or negative dt, as when paused, leaves everything unchanged.
            if (dt <= 0f) { return; }
            // At dt 0.016 this is about 0.979 per frame, leaving roughly 27% of the sideways speed
            // after one second.
            float flat = Mathf.Exp(-dt * 1.3f); // air drag that kills horizontal drift, not the fall
            foreach (Piece pc in _confetti)
            {
                if (pc.life <= 0f) { continue; }
                pc.life -= dt;
                if (pc.spark) // glints burst and blink out
                {
                    pc.t.localPosition += pc.v * dt;
                    // Glint speed decays at rate 4, so about 2% remains after one second.
                    pc.v *= Mathf.Exp(-dt * 4f);
                    // k falls from 1 to 0 over the glint's life. At half life the scale is 0.65 of
                    // full size and alpha is k² = 0.25 times glowStrength.
                    float k = Mathf.Clamp01(pc.life / pc.max);
                    pc.t.localScale = pc.size * (0.3f + 0.7f * k);
                    TintColor(pc.r, new Color(pc.c.r, pc.c.g, pc.c.b, k * k * glowStrength));
                    if (pc.life <= 0f) { pc.t.gameObject.SetActive(false); }
                    continue;
                }
                // gravity, clamped to a terminal descent
                pc.v.y -= _cfGravity * dt;
                pc.v.x *= flat;
                pc.v.z *= flat;
                // Once a piece falls faster than terminal speed, its vertical speed eases back
                // toward -_cfTerminal at rate 5 per second instead of snapping to it.
                if (pc.v.y < -_cfTerminal)
                {
                    pc.v.y = Mathf.Lerp(pc.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                }
                pc.phase += dt * (2.6f + pc.sway * 1.6f);
                Vector3 flutter = new Vector3(Mathf.Cos(pc.phase), 0f, Mathf.Sin(pc.phase * 0.8f)) * (pc.sway * _cfFlutter);
                // Flutter is weighted by fall speed as a fraction of terminal speed, so rising
                // pieces do not sway and pieces at terminal speed sway fully. The Max guards
                // against dividing by zero.
                pc.t.localPosition += (pc.v + flutter * Mathf.Clamp01(-pc.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                // tumble about a random axis
                pc.rot = Quaternion.AngleAxis(pc.spin * dt, pc.axis) * pc.rot;
                pc.t.localRotation = pc.rot;
                // Scale stays full until the last 0.7 seconds of life, then SmoothStep shrinks x
                // and y to zero. For example, 0.35 seconds left gives half size.
                float fade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(pc.life / 0.7f));
                pc.t.localScale = new Vector3(pc.size.x * fade, pc.size.y * fade, 1f);
                if (pc.life <= 0f) { pc.t.gameObject.SetActive(false); }
            }
        }

        /// <summary>
        /// Zeroing life makes StepConfetti skip every piece. Only pieces whose transform still
        /// exists are hidden.
        /// </summary>
        void ClearConfetti()
        {
            foreach (Piece pc in _confetti)
            {
                pc.life = 0f;
                if (pc.t) { pc.t.gameObject.SetActive(false); }
            }
        }

        /// <summary>
        /// Fills _pMat and _nMat. It must run before MakeNucleus and ResetNucleus hand those fields
        /// to balls.
        /// </summary>
        void NucleonMats()
        {
            _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012", 1f) * 0.6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.1f, Hex("101420", 1f) * 0.6f);
        }

        /// <summary>n packed positions on a Fibonacci spiral whose radius grows with the cube root of
        /// the index, so the nucleus fills a ball of radius ~ r0 · n^(1/3).</summary>
        static List<Vector3> Slots(int n, float r0)
        {
            // With n of 0 the loop does not run and an empty list is returned.
            var s = new List<Vector3>();
            // The ball radius r0·n^(1/3) with 15% slack. Max(n, 1) avoids a zero base. For
            // example, n 8 and r0 0.1 give 0.23.
            float scale = r0 * 1.15f * Mathf.Pow(Mathf.Max(n, 1), 1f / 3f);
            for (int i = 0; i < n; i++)
            {
                // Stepping cos(ph) evenly from near 1 to near -1 spreads points evenly over the
                // height. Stepping th by π(1+√5), which is 2π times the golden ratio, spirals them
                // around the axis.
                float ph = Mathf.Acos(1f - 2f * (i + 0.5f) / n);
                float th = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                // The radius grows with the cube root of a golden-ratio step of i, which gives each point an
                // equal share of volume. A single ball sits at the centre.
                float q = n == 1 ? 0f : scale * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                // Turns the two angles into a unit direction with y as the pole, then scales it by
                // q.
                s.Add(q * new Vector3(Mathf.Sin(ph) * Mathf.Cos(th), Mathf.Cos(ph), Mathf.Sin(ph) * Mathf.Sin(th)));
            }
            return s;
        }

        /// <summary>Builds a nucleus of count balls on Slots, spreading the protons evenly among them.</summary>
        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            // Balls are created in slot order, so slot i and the ball i share one index.
            var list = new List<Nucleon>();
            List<Vector3> slots = Slots(count, r);
            for (int i = 0; i < count; i++)
            {
                // A ball is a proton when floor((i+1)·protons/count) steps up from
                // floor(i·protons/count), which spreads exactly protons of them evenly when
                // protons ≤ count. For example, 2 protons in 4 balls gives floors 0, 1, 1, 2, so
                // balls 1 and 3 are protons.
                bool isP = Mathf.FloorToInt((i + 1f) * protons / count) > Mathf.FloorToInt(i * (float)protons / count);
                // Names start with "Proton" or "Neutron" plus a two-digit number from 01.
                // ResetNucleus reads that prefix back to restore each ball's type.
                MeshRenderer mr = Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"),
                    r, () => isP ? _pMat : _nMat);
                mr.transform.localPosition = slots[i];
                // A phase of i·1.7 keeps neighbouring balls from jiggling in step.
                list.Add(new Nucleon { r = mr, home = slots[i], p = isP, ph = i * 1.7f });
            }
            return list;
        }

        /// <summary>
        /// Restores every existing ball to its built state. It recomputes p from the name, clears
        /// gone and flash, shows the ball, returns it to home, and resets its diameter to 2r along
        /// with its material and colours.
        /// </summary>
        void ResetNucleus(List<Nucleon> list, float r)
        {
            foreach (Nucleon nu in list)
            {
                if (!nu.r) { continue; }
                nu.p = nu.r.name.StartsWith("Proton");
                nu.gone = false;
                nu.flash = 0f;
                nu.r.gameObject.SetActive(true);
                nu.r.sharedMaterial = nu.p ? _pMat : _nMat;
                nu.r.transform.localPosition = nu.home;
                nu.r.transform.localScale = Vector3.one * (r * 2f);
                Tint(nu.r, nu.p ? CProton : CNeutron,
                    nu.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f);
            }
        }

        /// <summary>
        /// Moves each visible ball around its home by amp, at frequencies 9, 11 and 7 on the three
        /// axes. Balls marked gone or destroyed are left where they are.
        /// </summary>
        void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (Nucleon nu in list)
            {
                if (!nu.r || nu.gone) { continue; }
                nu.r.transform.localPosition = nu.home + new Vector3(
                    Mathf.Sin(t * 9f + nu.ph), Mathf.Cos(t * 11f + nu.ph), Mathf.Sin(t * 7f + nu.ph * 2f)) * amp;
                // flash decays at 1.4 per second, so a flash of 1 fades in about 0.7 seconds.
                // Meanwhile it blends the emission from the base colour toward a bright hex scaled
                // by 2.2.
                if (nu.flash > 0f)
                {
                    nu.flash = Mathf.Max(0f, nu.flash - dt * 1.4f);
                    Color hot = Color.Lerp(nu.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f,
                                           Hex("ff2b55", 1f) * 2.2f, nu.flash);
                    Tint(nu.r, nu.p ? CProton : CNeutron, hot);
                }
            }
        }

        /// <summary>
        /// Evaluates a uniform Catmull-Rom curve at u. Open curves clamp u to [0,1] and reuse their
        /// end points as outer neighbours; closed curves wrap both u and the indices. An empty list
        /// gives zero and a single point is returned as is.
        /// </summary>
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // The double modulo maps negative indices into range, for example -1 to n-1.
            Vector3 P(int k) => closed ? p[((k % n) + n) % n] : p[Mathf.Clamp(k, 0, n - 1)];
            if (n == 0) { return Vector3.zero; }
            if (n == 1) { return p[0]; }
            int segs = closed ? n : n - 1;
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float f = u * segs;
            // Min keeps u = 1 on the last segment at t = 1. For example, 4 open points give 3
            // segments, and u 0.5 gives f 1.5, which is segment 1 at t 0.5.
            int i = Mathf.Min(Mathf.FloorToInt(f), segs - 1);
            float t = f - i, t2 = t * t, t3 = t2 * t;
            Vector3 a = P(i - 1), b = P(i), c = P(i + 1), d = P(i + 2);
            // The Catmull-Rom basis returns b at t = 0 and c at t = 1, so the curve passes through
            // every point.
            return 0.5f * (2f * b + (-a + c) * t + (2f * a - 5f * b + 4f * c - d) * t2 + (-a + 3f * b - 3f * c + d) * t3);
        }

        /// <summary>A tube swept along a Catmull-Rom spline through pts, its radius easing from r0 to r1.</summary>
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
        {
            List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            List<int> tri = new List<int>();
            // prev carries the last ring's side vector into the next ring, so the frame turns as
            // little as possible and the tube does not twist.
            Vector3 prev = Vector3.up;
            for (int s = 0; s <= seg; s++)
            {
                float u = s / (float)seg;
                Vector3 p = Spline(pts, u, closed);
                // The tangent comes from a difference at u ± 0.01, clamped to [0,1] for open
                // curves. Closed curves take the difference across the wrap instead.
                Vector3 tan = Spline(pts, Mathf.Min(1f, u + 0.01f), closed) - Spline(pts, Mathf.Max(0f, u - 0.01f), closed);
                if (closed) { tan = Spline(pts, u + 0.01f, true) - Spline(pts, u - 0.01f, true); }
                Vector3 f = tan.sqrMagnitude > 1e-10f ? tan.normalized : Vector3.up;
                // Removes the part of prev along f, keeping consecutive rings aligned. If prev is
                // parallel to f, a fixed world axis is used instead.
                Vector3 w = Vector3.Cross(f, Vector3.Cross(prev, f));
                if (w.sqrMagnitude < 1e-6f) { w = Vector3.Cross(f, Mathf.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right); }
                w.Normalize(); prev = w;
                Vector3 h = Vector3.Cross(f, w);
                float r = Mathf.Lerp(r0, r1, u);
                // Each ring has sides+1 vertices, with the last one at the same angle as the
                // first, so the quad indexing below needs no wraparound.
                for (int k = 0; k <= sides; k++)
                {
                    float ang = k / (float)sides * Mathf.PI * 2f;
                    Vector3 nrm = w * Mathf.Cos(ang) + h * Mathf.Sin(ang);
                    v.Add(p + nrm * r);
                    n.Add(nrm);
                }
            }
            for (int s = 0; s < seg; s++)
                for (int k = 0; k < sides; k++)
                {
                    // a is vertex k on ring s and b is the same vertex on ring s+1. Two triangles
                    // fill the quad between them.
                    int a = s * (sides + 1) + k, b = a + sides + 1;
                    tri.Add(a); tri.Add(b); tri.Add(a + 1);
                    tri.Add(a + 1); tri.Add(b); tri.Add(b + 1);
                }
            // 32-bit indices allow meshes above 65535 vertices, as (seg+1)(sides+1) can reach with
            // many segments and sides.
            var m = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(tri, 0); m.RecalculateBounds();
            return m;
        }

        /// <summary>A tapering, double-sided leaf strip of length len that curls forward by bend.</summary>
        static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var tri = new List<int>();
            for (int s = 0; s <= seg; s++)
            {
                float x = len * s / seg;
                // The half-width tapers by 1 - (x/len)³, so it is full at the base and zero at the
                // tip.
                float w = width * 0.5f * (1f - Mathf.Pow(x / len, 3f));
                // The rise is a parabola reaching bend at the tip, and slope is its derivative,
                // used to tilt the normal. For example, with len 1 and bend 0.2, x 0.5 gives a
                // rise of 0.05 and a slope of 0.2.
                float rise = bend * x * x / len;
                float slope = 2f * bend * x / len;
                Vector3 nrm = new Vector3(0f, -slope, 1f).normalized;
                v.Add(new Vector3(-w, x, rise)); v.Add(new Vector3(w, x, rise));
                n.Add(nrm); n.Add(nrm);
            }
            for (int s = 0; s < seg; s++)
            {
                int i = s * 2;
                // Each quad is added in both windings so it shows from either side, while every
                // vertex keeps the single normal computed above.
                tri.Add(i); tri.Add(i + 2); tri.Add(i + 1);
                tri.Add(i + 1); tri.Add(i + 2); tri.Add(i + 3);
                tri.Add(i); tri.Add(i + 1); tri.Add(i + 2);
                tri.Add(i + 1); tri.Add(i + 3); tri.Add(i + 2);
            }
            var m = new Mesh { name = "RadLeaf" };
            m.SetVertices(v); m.SetNormals(n); m.SetTriangles(tri, 0); m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Passes Persist a "mat_"-prefixed key and a builder for a lit, opaque, unculled material
        /// with the given colour, smoothness and emission.
        /// </summary>
        Material TwoSided(string key, Color c, float smooth, Color emission) =>
            Persist<Material>("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) { m.SetFloat("_Smoothness", smooth); }
                if (m.HasProperty("_Metallic")) { m.SetFloat("_Metallic", 0f); }
                if (m.HasProperty("_Cull")) { m.SetFloat("_Cull", 0f); }
                m.doubleSidedGI = true;
                SetEmission(m, emission);
                return m;
            });

        /// <summary>
        /// Builds a transparent lit material. The texture goes into whichever of _BaseMap or
        /// _MainTex the shader has, and a null texture leaves both unset.
        /// </summary>
        Material TexGlass(string key, Color c, Texture tex, float smooth) =>
            Persist<Material>("mat_" + key, () =>
            {
                Material m = LitBase();
                m.name = key;
                MakeTransparent(m);
                SetColor(m, c);
                if (tex)
                {
                    if (m.HasProperty("_BaseMap")) { m.SetTexture("_BaseMap", tex); }
                    if (m.HasProperty("_MainTex")) { m.SetTexture("_MainTex", tex); }
                }
                if (m.HasProperty("_Smoothness")) { m.SetFloat("_Smoothness", smooth); }
                if (m.HasProperty("_Metallic")) { m.SetFloat("_Metallic", 0f); }
                return m;
            });

        /// <summary>
        /// Wraps MeshObj. Position, rotation and scale are written only when _fresh is true or keep
        /// is false, so a kept object on a non-fresh build keeps its existing transform.
        /// </summary>
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos,
            Vector3 scale, Quaternion rot, bool keep = true)
        {
            MeshRenderer mr = MeshObj(parent, objName, mesh, mat, scale, keep);
            if (_fresh || !keep)
            {
                mr.transform.localPosition = pos;
                mr.transform.localRotation = rot;
                mr.transform.localScale = scale;
            }
            return mr;
        }

        /// <summary>
        /// Centres t between a and b, turns its +Y axis onto a→b, and sets its y scale to the
        /// distance between them. When the points coincide, the direction falls back to up.
        /// </summary>
        void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            Vector3 d = b - a;
            t.localPosition = (a + b) * 0.5f;
            t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
            t.localScale = new Vector3(thick, d.magnitude, thick);
        }

        /// <summary>
        /// Tone 2 and tone 1 each give the parent background Image its own hex colour and the
        /// "Stroke" child a faded CBad or CGood. Any other tone uses CAccentSoft and CRim.
        /// </summary>
        void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t) { return; }
            var bg = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
            if (bg)
            {
                bg.color = tone == 2
                    ? Hex("3a1c1c", 1f)                           // blocked
                    : tone == 1
                        ? Hex("17301f", 1f)                        // milestone
                        : CAccentSoft;                           // neutral
            }
            var st = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (st)
            {
                var sti = st.GetComponent<Image>();
                sti.color = tone == 2 ? Fade(CBad, 0.7f) :
                            tone == 1 ? Fade(CGood, 0.7f) : CRim;
            }
        }

        /// <summary>
        /// Null or empty text hides the parent box. Milestone and blocked notes are mirrored to the
        /// 3D result label, while neutral or empty notes clear it.
        /// </summary>
        void Note(TextMeshProUGUI t, string s, int tone = 0)            // tone: 0 neutral · 1 milestone · 2 blocked
        {
            if (!t) { return; }
            bool on = !string.IsNullOrEmpty(s);
            t.transform.parent.gameObject.SetActive(on);
            SetText(t, s);
            ToneNote(t, tone);
            ResultTo3D(on && tone != 0 ? s : "", tone);
        }

        /// <summary>
        /// Creates a 3D text label, centred and wrapping within width. It starts hidden.
        /// </summary>
        TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            TextMeshPro r = Label(parent, "", CGood, 2.3f, "Result Label");
            r.transform.localPosition = new Vector3(0f, y, 0f);
            r.textWrappingMode = TextWrappingModes.Normal;
            r.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            r.alignment = TextAlignmentOptions.Center;
            r.gameObject.SetActive(false);
            return r;
        }

        /// <summary>
        /// Does nothing without _result3D. Otherwise it keeps text up to and including the second
        /// "।", so "A। B। C।" becomes "A। B।". Tone 1 takes one hex colour and every other tone the
        /// other.
        /// </summary>
        void ResultTo3D(string s, int tone)
        {
            if (!_result3D) { return; }
            string shown = s;
            int first = shown.IndexOf("।");                                  // keep at most two sentences
            int second = first >= 0 ? shown.IndexOf("।", first + 1) : -1;
            if (second > 0) { shown = shown.Substring(0, second + 1); }
            if (string.IsNullOrEmpty(shown)) { _result3D.text = ""; return; }
            _result3D.text = P(shown);
            _result3D.color = tone == 1 ? Hex("8ce99a", 1f) : Hex("ff8a80", 1f);
        }

        /// <summary>
        /// Builds a row with a fixed-width label, a flexible track, a fill inside the track and a
        /// fixed-width value. The fill starts stretched across the whole track, and SetMeter later
        /// narrows its right anchor.
        /// </summary>
        Meter MakeMeter(Transform parent, string label, Color fill)
        {
            RectTransform row = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");
            var lbl = Txt(row, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
            if (_fresh)
            {
                LayoutElement le = Get<LayoutElement>(lbl.gameObject);
                le.minWidth = le.preferredWidth = 122f;
                lbl.textWrappingMode = TextWrappingModes.Normal;
            }
            Image track = Plain(row, "Bar", new Color(1f, 1f, 1f, 0.12f), 0f, 14f, 7f);
            if (_fresh) { Flex(track.gameObject, 1f); }
            RectTransform fillRt = UiRect("Fill", track.transform, true);
            bool made = _fresh;
            var fim = Get<Image>(fillRt.gameObject);
            if (made)
            {
                fillRt.anchorMin = Vector2.zero;
                fillRt.anchorMax = new Vector2(1f, 1f);
                fillRt.offsetMin = fillRt.offsetMax = Vector2.zero;
                // A 16/3.5 multiplier (about 4.57) on the sliced Round sprite sets how large its
                // rounded ends draw inside the thin track.
                fim.sprite = Round; fim.type = Image.Type.Sliced; fim.pixelsPerUnitMultiplier = 16f / 3.5f;
                fim.color = fill;
                fim.raycastTarget = false;
            }
            var val = Txt(row, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
            if (_fresh)
            {
                LayoutElement lv = Get<LayoutElement>(val.gameObject);
                lv.minWidth = lv.preferredWidth = 54f;
                val.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Meter { fill = fillRt, fillImg = fim, value = val };
        }

        /// <summary>
        /// Returns early for a null meter or a missing fill. The fraction is clamped, so 0.4 fills
        /// the left 40% of the track and values above 1 fill it all.
        /// </summary>
        static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || !m.fill) { return; }
            f = Mathf.Clamp01(f);
            m.fill.anchorMax = new Vector2(f, 1f);
            // A zero-width fill leaves a bordered 1px sliver of its sprite at the left end -- hide it
            // when empty.
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value) { m.value.text = P(text); }
        }

        /// <summary>
        /// Rounds the clamped fraction to a whole percent before MineralContent.Bn formats it. For
        /// example, 0.456 becomes 46 followed by "%".
        /// </summary>
        static string BnPct(float f) => MineralContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";

        /// <summary>A label/value head row with a slider beneath it; returns the value text.</summary>
        TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max,
            Color fill, UnityAction<float> change)
        {
            // The slider is added to parent, not to the head row, so it sits on its own line below
            // the label and value.
            RectTransform row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
            var first = Txt(row, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Left, "Label");
            if (_fresh) { Flex(first.gameObject, 1f); }
            var val = Txt(row, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.Right, "Value");
            if (_fresh) { val.textWrappingMode = TextWrappingModes.NoWrap; }
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return val;
        }

        /// <summary>
        /// With a null or empty title, the block gets no section header.
        /// </summary>
        RectTransform Block(Transform parent, string objName, string title)
        {
            RectTransform r = InfoBlock(parent, objName);
            if (!string.IsNullOrEmpty(title)) { SectionHeader(r, title); }
            return r;
        }

        /// <summary>
        /// Applies the on state first and the disabled state second.
        /// </summary>
        void ButtonState(Pill p, bool on, bool disabled)
        {
            SetPillOn(p, on);
            SetPillDisabled(p, disabled);
        }

        /// <summary>
        /// Empties the four guide lists and drops the tag and its text. The list objects themselves
        /// are kept for reuse.
        /// </summary>
        void ClearGuideRefs()
        {
            _gOn.Clear();
            _gTargets.Clear();
            _gHalos.Clear();
            _gFront.Clear();
            _gTag = null;
            _gTagText = null;
        }

        /// <summary>
        /// Returns the parent of the first pill's button as the pills' container. It returns null
        /// for a null or empty list, a missing button, or a parent that is not a RectTransform.
        /// </summary>
        static RectTransform FlowOf(List<Pill> pills) =>
            pills != null && pills.Count > 0 && pills[0].button ? pills[0].button.transform.parent as RectTransform : null;

        /// <summary>
        /// Returns the stepper's row as the parent of its minus button, or null if the stepper, its
        /// minus pill or that pill's button is missing.
        /// </summary>
        static RectTransform RowOf(Stepper s) =>
            s != null && s.minus != null && s.minus.button ? s.minus.button.transform.parent as RectTransform : null;
    }
}
