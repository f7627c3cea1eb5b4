/*
 * Animates the equation balance scale and runs pooled particle effects: sparks, drifting motes and
 * confetti with glints. It also builds and animates nucleon clusters, and generates spline tube
 * and leaf meshes and lit materials. The Build methods create inactive objects once. Spawn, Burst
 * and Celebrate reactivate them, the Step methods advance them each frame until their life runs
 * out, and the Clear methods zero their life and hide them. Celebrate sets _cfGravity, _cfTerminal
 * and _cfFlutter, which StepConfetti reads. _sparkNext cycles through the _sparks pool.
 * glowStrength scales the alpha of sparks, motes and glints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch6.Mole
{
    public partial class MoleLab : MonoBehaviour
    {
        /// <summary>
        /// Tilts the beam toward the side EqBalanced reports as larger, hangs the pans and rods off
        /// the beam ends, then shows and lays out molecules. raw is a blend factor: Mathf.Lerp
        /// clamps it, so raw*3 ≥ 1 snaps straight to the target.
        /// </summary>
        void UpdateEquation(float dt, float raw)
        {
            float t = Time.time;
            var r = EqCur;
            EqBalanced(out float nl, out float nr);
            // The difference is normalised by the larger side, with the divisor at least 1, and
            // mapped to ±12°. For example, nl=4 and nr=2 give (4-2)/4 = 0.5, which is a 6° tilt.
            // Zero on both sides gives 0.
            float targetTilt = Mathf.Clamp((nl - nr) / Mathf.Max(1f, Mathf.Max(nl, nr)), -1f, 1f) * 12f;
            _eqTilt = Mathf.Lerp(_eqTilt, targetTilt, raw * 3f);
            if (_eqBeam) _eqBeam.localRotation = Quaternion.Euler(0, 0, _eqTilt);
            for (int side = 0; side < 2; side++)
            {
                if (!_eqPan[side] || !_eqBeam) continue;
                // The pivot is the beam end, rotated with the beam. Each pan hangs a fixed 1.6
                // below its pivot without rotation, so it stays level, and its rod sits midway
                // between them.
                var pivot = _eqBeam.localPosition
                    + _eqBeam.localRotation * new Vector3(side == 0 ? -BeamHalf : BeamHalf, 0, 0);
                var pan = pivot + new Vector3(0, -1.6f, 0);
                _eqPan[side].localPosition = pan;
                if (_eqRod[side])
                {
                    _eqRod[side].localPosition = (pivot + pan) * 0.5f;
                    _eqRod[side].localScale = new Vector3(0.04f, 1.6f, 0.04f);
                }
            }
            // Collects the visible molecules per side. Species with an index below r.split go
            // left, the rest go right.
            var sides = new[] { new List<Transform>(), new List<Transform>() };
            for (int si = 0; si < _eqMols.Count && si < r.sp.Length; si++)
            {
                int coef = EqCoef(si);
                for (int k = 0; k < _eqMols[si].Count; k++)
                {
                    var m = _eqMols[si][k];
                    if (!m) continue;
                    // Only the first coef molecules of each species are shown, so raising a
                    // coefficient reveals more of the prebuilt molecules instead of creating any.
                    bool show = k < coef;
                    if (m.gameObject.activeSelf != show) m.gameObject.SetActive(show);
                    if (show) sides[si < r.split ? 0 : 1].Add(m);
                }
            }
            for (int side = 0; side < 2; side++)
            {
                var list = sides[side];
                // Up to four molecules sit in a single row. More wrap into rows of four: with 6
                // molecules, k=5 lands in row 5/4=1, at y = 0.4+0.72.
                int cols = list.Count <= 4 ? Mathf.Max(1, list.Count) : 4;
                for (int k = 0; k < list.Count; k++)
                {
                    // Only the x of Slot is used; the height comes from the row index k/cols.
                    var p = Slot(k, list.Count, cols, 0.76f, Vector3.zero);
                    var pos = new Vector3(p.x, 0.4f + (k / cols) * 0.72f, 0);
                    list[k].localPosition = Vector3.Lerp(list[k].localPosition, pos, raw * 8f);
                    // Each molecule spins about Y at 25°/s, offset 40° from its neighbour.
                    list[k].localRotation = Quaternion.Euler(0f, t * 25f + k * 40f, 0f);
                }
            }
        }

        /// <summary>
        /// In mode 1 the label is fixed. In mode 0 it is one of two labels, chosen by the balance
        /// result.
        /// </summary>
        string EquationBadge()
        {
            bool ok = EqBalanced(out _, out _);
            return EqCur.name + " · " + (_eqMode == 1 ? "মোল অনুপাত" : ok ? "সমতা হয়েছে" : "সমতা করুন");
        }

        /// <summary>
        /// Checks guide steps in priority order and hints only the first unmet one: balance first,
        /// then switching mode, then the amount row. When all are done it falls back to AskGuide,
        /// showing the "none" hint if that returns false.
        /// </summary>
        void EquationGuide()
        {
            bool ok = EqBalanced(out _, out _);
            if (_eqMode == 0 && !ok)
            {
                // Once "e_coef" is recorded in _gDone, the follow-up hint key is used instead.
                Hint(_gDone.Contains("e_coef") ? "e_coef2" : "e_coef", null, RowOf(_eqCoef[0]));
                return;
            }
            if (_eqMode == 0 && !_gDone.Contains("e_mode")) { Hint("e_mode", new[] { _eqModes[1] }); return; }
            if (_eqMode == 1 && !_gDone.Contains("e_amt")) { Hint("e_amt", null, RowOf(_eqAmt)); return; }
            if (!AskGuide(_eqAsk)) Hint("none");
        }

        Material SparkMat => Unlit("spark_white", Color.white, true, GlowTex, true);

        /// <summary>
        /// Preallocates SparkCount inactive unlit quads with shadows off. They are registered as
        /// billboards so they face the camera, and Spawn recycles them.
        /// </summary>
        void BuildSparks()
        {
            _sparkRoot = Node("Sparks", _view, false).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                var go = Node("Spark", _sparkRoot, false);
                var mf = Get<MeshFilter>(go);
                var mr = Get<MeshRenderer>(go);
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
                go.SetActive(false);
                _billboards.Add(go.transform);
                _sparks.Add(new Spark { t = go.transform, r = mr });
            }
        }

        /// <summary>
        /// Reuses pool entries round-robin. When every spark is alive, the next one is overwritten
        /// whatever life it has left. Nothing happens outside play mode or with an empty pool. The
        /// default drag of 0.96 is the per-frame factor at 60 fps.
        /// </summary>
        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            var s = _sparks[_sparkNext];
            // Ring index: with 3 sparks and _sparkNext=2, the next call starts again at 0.
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true);
            s.t.localPosition = local;
            s.t.localScale = Vector3.one * size;
            s.v = vel;
            s.c = c;
            s.size = size;
            // Life is floored at 0.05 s, and max keeps the starting life so StepSparks can compute
            // the fade ratio.
            s.life = s.max = Mathf.Max(0.05f, life);
            s.drag = drag;
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            // Each of the n sparks gets a random direction, 40–100% of speed and 60–100% of life.
            for (int i = 0; i < n; i++)
                Spawn(local, UnityEngine.Random.onUnitSphere * (speed * UnityEngine.Random.Range(0.4f, 1f)),
                    c, size, life * UnityEngine.Random.Range(0.6f, 1f));
        }

        /// <summary>
        /// Moves live sparks and fades them by u = life/max. Drag is raised to dt*60 so damping
        /// matches per-frame drag at 60 fps: 0.96 at dt=1/60, 0.9216 at dt=1/30.
        /// </summary>
        void StepSparks(float dt)
        {
            if (dt <= 0f) return;
            foreach (var s in _sparks)
            {
                if (s.life <= 0f) continue;
                s.life -= dt;
                // A spark whose life crosses zero this frame is hidden and not moved again.
                if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
                s.t.localPosition += s.v * dt;
                s.v *= Mathf.Pow(s.drag, dt * 60f);
                float u = s.life / s.max;
                // Size shrinks linearly from 100% to 40%; at u=0.5 it is 0.7 of size.
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * u));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(u * glowStrength)));
            }
        }

        /// <summary>
        /// Zeroed life makes StepSparks skip each spark. _sparkNext is left where it was.
        /// </summary>
        void ClearSparks()
        {
            foreach (var s in _sparks)
            {
                s.life = 0f;
                if (s.t) s.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Motes are not pooled or hidden; they drift forever. The fixed seed 17 gives the same
        /// colours, homes and motion each time this is built with the same arguments.
        /// </summary>
        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            var root = Node("Motes", _view, false).transform;
            var rng = new System.Random(17);
            // Uniform random value in [a, b) from the seeded generator.
            float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
            for (int i = 0; i < count; i++)
            {
                var go = Node("Mote", root, false);
                Get<MeshFilter>(go).sharedMesh = QuadMesh;
                var mr = Get<MeshRenderer>(go);
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                _billboards.Add(go.transform);
                // Each mote's colour is the tint blended up to 50% toward white.
                var c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                var m = new Mote
                {
                    t = go.transform, r = mr, c = c,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f), sp = R(0.15f, 0.45f),
                    size = R(0.04f, 0.12f), a = R(0.15f, 0.45f)
                };
                go.transform.localPosition = m.home;
                go.transform.localScale = Vector3.one * m.size;
                // Starting alpha is half of m.a; StepMotes replaces it on the first step.
                TintColor(mr, new Color(c.r, c.g, c.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }

        /// <summary>
        /// Position is computed from absolute time t, not dt, so motes never drift from home. Each
        /// axis uses a different frequency and phase, so the paths do not repeat simply.
        /// </summary>
        void StepMotes(float t)
        {
            foreach (var m in _motes)
            {
                if (!m.t) continue;
                float f = t * m.sp + m.ph;
                m.t.localPosition = m.home + new Vector3(
                    Mathf.Sin(f) * m.amp.x, Mathf.Sin(f * 0.7f + 1.3f) * m.amp.y, Mathf.Cos(f * 0.9f) * m.amp.z);
                // Shimmer ranges over 0.1–1.0 of the mote's alpha.
                float shimmer = 0.55f + 0.45f * Mathf.Sin(f * 3.1f);
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * shimmer * glowStrength));
            }
        }

        /// <summary>
        /// Builds one of two white lit materials, glossy metallic foil or matte paper. The Persist
        /// key depends only on foil. Each property is set only if the shader has it, and _Cull 0
        /// turns culling off so quads show both faces.
        /// </summary>
        Material ConfettiPaper(bool foil)
        {
            return this.Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
            {
                var m = LitBase();
                m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                SetColor(m, Color.white);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", foil ? 0.75f : 0f);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
                m.doubleSidedGI = true;
                return m;
            });
        }

        /// <summary>
        /// Creates 66 hidden pieces: 56 paper quads and 10 glow glints. Every fifth paper (i % 5 ==
        /// 0) is foil, alternating by parity: i=0 gold, i=5 silver, i=10 gold. The other papers
        /// cycle the six-colour palette.
        /// </summary>
        void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view, false).transform;
            string[] pal = { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            string[] foil = { "f2c94c", "e3e8ef" };
            for (int i = 0; i < 56; i++)
            {
                bool fl = i % 5 == 0;
                Color c = fl ? (i % 2 == 0 ? Hex(foil[0]) : Hex(foil[1])) : Hex(pal[i % pal.Length]);
                var mr = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(fl), Vector3.one, false);
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c });
            }
            for (int i = 0; i < 10; i++)
            {
                // Glints 0, 3, 6 and 9 are warm tinted; the rest are white.
                Color c = i % 3 == 0 ? Hex("ffe9a8") : Color.white;
                var mr = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c, spark = true });
            }
        }

        /// <summary>
        /// Relaunches every piece from a point near the top of the content, scaling physics to the
        /// content extents, with each extent at least 1. With hd=2: gravity 2.2, terminal speed
        /// 0.84, launch height 1.64.
        /// </summary>
        void Celebrate(Vector3 at)
        {
            if (!Application.isPlaying) return;
            ContentExtents(out float hw, out float hd);
            hw = Mathf.Max(1f, hw);
            hd = Mathf.Max(1f, hd);
            float span = Mathf.Max(hw, hd);
            _cfGravity = hd * 1.1f;
            _cfTerminal = hd * 0.42f;
            _cfFlutter = hw * 0.06f;
            var mark = new Vector3(0, hd * 0.82f, 0);
            foreach (var p in _confetti)
            {
                p.t.gameObject.SetActive(true);
                // Start positions are jittered within 4% of span so pieces don't overlap exactly.
                p.t.localPosition = mark + UnityEngine.Random.insideUnitSphere * span * 0.04f;
                if (p.spark)
                {
                    // Glints burst in all directions and live 0.4–0.7 s.
                    p.v = UnityEngine.Random.onUnitSphere * span * (0.25f + UnityEngine.Random.value * 0.35f);
                    p.max = p.life = 0.4f + UnityEngine.Random.value * 0.3f;
                    p.size = Vector3.one * span * (0.07f + UnityEngine.Random.value * 0.05f);
                    p.t.localScale = p.size;
                    continue;
                }
                // The upward speed is Range(0.15, 0.9)·hd·0.9.
                p.v = new Vector3(UnityEngine.Random.Range(-1f, 1f) * hw * 1.05f,
                                  UnityEngine.Random.Range(0.15f, 0.9f) * hd * 0.9f,
                                  UnityEngine.Random.Range(-0.4f, 0.4f) * span * 0.2f);
                p.axis = UnityEngine.Random.onUnitSphere;
                // Spin runs at 240–620°/s about a random axis, with a random sign.
                p.spin = UnityEngine.Random.Range(240f, 620f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                p.phase = UnityEngine.Random.value * 6.283f;
                p.sway = 0.5f + UnityEngine.Random.value;
                // Paper lives 3.4–4.6 s.
                p.max = p.life = 3.4f + UnityEngine.Random.value * 1.2f;
                float s = span * (0.024f + UnityEngine.Random.value * 0.012f);
                // Height is 50–70% of width; z is kept at 1 because the quad is flat.
                p.size = new Vector3(s, s * (0.5f + UnityEngine.Random.value * 0.2f), 1f);
                p.rot = UnityEngine.Random.rotation;
                p.t.localRotation = p.rot;
                p.t.localScale = p.size;
                // Emission is 8% of the piece colour.
                Tint(p.r, p.c, p.c * 0.08f);
            }
        }

        /// <summary>
        /// Glints slow by exp(-4·dt) and fade with u². Paper falls under gravity with
        /// frame-rate-independent sideways drag, eases toward terminal speed, flutters and tumbles.
        /// </summary>
        void StepConfetti(float dt)
        {
            if (dt <= 0f) return;
            float drag = Mathf.Exp(-dt * 1.3f);
            foreach (var p in _confetti)
            {
                if (p.life <= 0f) continue;
                p.life -= dt;
                if (p.spark)
                {
                    p.t.localPosition += p.v * dt;
                    p.v *= Mathf.Exp(-dt * 4f);
                    float u = Mathf.Clamp01(p.life / p.max);
                    p.t.localScale = p.size * (0.3f + 0.7f * u);
                    TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, u * u * glowStrength));
                    if (p.life <= 0f) p.t.gameObject.SetActive(false);
                    continue;
                }
                p.v.y -= _cfGravity * dt;
                p.v.x *= drag;
                p.v.z *= drag;
                if (p.v.y < -_cfTerminal)
                    p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                p.phase += dt * (2.6f + p.sway * 1.6f);
                var osc = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * 0.8f)) * (p.sway * _cfFlutter);
                // Flutter is scaled by descent speed: none while rising, half at v.y =
                // -terminal/2, full at terminal.
                float plane = Mathf.Clamp01(-p.v.y / Mathf.Max(0.01f, _cfTerminal));
                p.t.localPosition += (p.v + osc * plane) * dt;
                p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;
                p.t.localRotation = p.rot;
                // Pieces shrink over their last 0.7 s; with 0.35 s left, SmoothStep(0.5) gives
                // half size.
                float f = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / 0.7f));
                p.t.localScale = new Vector3(p.size.x * f, p.size.y * f, 1f);
                if (p.life <= 0f) p.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Zeroed life makes StepConfetti skip each piece until Celebrate relaunches it.
        /// </summary>
        void ClearConfetti()
        {
            foreach (var p in _confetti)
            {
                p.life = 0f;
                if (p.t) p.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Must run before ResetNucleus, which assigns _pMat and _nMat directly.
        /// </summary>
        void NucleonMats()
        {
            _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012") * 0.6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.1f, Hex("101420") * 0.6f);
        }

        /// <summary>
        /// Places a points in a ball. Directions follow a golden-angle spiral that is even in cos
        /// φ. Radial distance uses the cube root of a golden-ratio sequence in [0,1), so density
        /// stays even through the volume. Zero gives an empty list; one gives the origin.
        /// </summary>
        static List<Vector3> Slots(int a, float r0)
        {
            var s = new List<Vector3>();
            // Ball radius grows with the cube root of count: a=8 and r0=1 give 1.15·2 = 2.3.
            float r = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (int i = 0; i < a; i++)
            {
                float phi = Mathf.Acos(1f - 2f * (i + 0.5f) / a), th = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                float rr = a == 1 ? 0 : r * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                s.Add(rr * new Vector3(Mathf.Sin(phi) * Mathf.Cos(th), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(th)));
            }
            return s;
        }

        /// <summary>
        /// Spreads protons evenly: slot i is a proton when floor((i+1)·protons/count) steps up.
        /// With 2 protons in 4 slots, slots 1 and 3 become protons. Count 0 returns an empty list
        /// without dividing.
        /// </summary>
        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var list = new List<Nucleon>();
            var slots = Slots(count, r);
            for (int i = 0; i < count; i++)
            {
                bool p = Mathf.FloorToInt((i + 1f) * protons / count) > Mathf.FloorToInt(i * (float)protons / count);
                // The name prefix records the type, which ResetNucleus reads back; the index is
                // zero-padded to two digits.
                var mr = this.Ball(parent, (p ? "Proton " : "Neutron ") + (i + 1).ToString("00"), r, () => p ? _pMat : _nMat, true);
                mr.transform.localPosition = slots[i];
                list.Add(new Nucleon { r = mr, home = slots[i], p = p, ph = i * 1.7f });
            }
            return list;
        }

        /// <summary>
        /// Restores each nucleon's type from its name, then its material, home position, scale r·2
        /// and base tint. Hidden or gone nucleons are reactivated.
        /// </summary>
        void ResetNucleus(List<Nucleon> list, float r)
        {
            foreach (var n in list)
            {
                if (!n.r) continue;
                n.p = n.r.name.StartsWith("Proton");
                n.gone = false;
                n.flash = 0f;
                n.r.gameObject.SetActive(true);
                n.r.sharedMaterial = n.p ? _pMat : _nMat;
                n.r.transform.localPosition = n.home;
                n.r.transform.localScale = Vector3.one * (r * 2f);
                Tint(n.r, n.p ? CProton : CNeutron, n.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f);
            }
        }

        /// <summary>
        /// Shakes each nucleon about home with per-nucleon phase ph. A flash decays at 1.4 per
        /// second, about 0.71 s from 1, while emission blends toward bright red. Gone nucleons are
        /// skipped.
        /// </summary>
        void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (var n in list)
            {
                if (!n.r || n.gone) continue;
                n.r.transform.localPosition = n.home + new Vector3(
                    Mathf.Sin(t * 9f + n.ph), Mathf.Cos(t * 11f + n.ph), Mathf.Sin(t * 7f + n.ph * 2f)) * amp;
                if (n.flash > 0f)
                {
                    n.flash = Mathf.Max(0f, n.flash - dt * 1.4f);
                    var c = n.p ? CProton : CNeutron;
                    var e = Color.Lerp(n.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f, Hex("ff2b55") * 2.2f, n.flash);
                    Tint(n.r, c, e);
                }
            }
        }

        /// <summary>
        /// Uniform Catmull–Rom curve, where u covers the whole path. Open curves clamp indices,
        /// repeating the end points; closed curves wrap. With 4 open points, u=0.5 gives m=1.5 and
        /// blends p[1] to p[2] at f=0.5. u=1 clamps i to 2 with f=1, which returns p[3].
        /// </summary>
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // The double modulo keeps negative indices in range: k=-1 with n=4 gives 3.
            Vector3 P(int k) => closed ? p[((k % n) + n) % n] : p[Mathf.Clamp(k, 0, n - 1)];
            if (n == 0) return Vector3.zero;
            if (n == 1) return p[0];
            int segs = closed ? n : n - 1;
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float m = u * segs;
            int i = Mathf.Min(Mathf.FloorToInt(m), segs - 1);
            float f = m - i;
            var p0 = P(i - 1);
            var p1 = P(i);
            var p2 = P(i + 1);
            var p3 = P(i + 2);
            float f2 = f * f, f3 = f2 * f;
            return 0.5f * (2f * p1 + (-p0 + p2) * f + (2f * p0 - 5f * p1 + 4f * p2 - p3) * f2
                           + (-p0 + 3f * p1 - 3f * p2 + p3) * f3);
        }

        /// <summary>
        /// Builds seg+1 rings of sides+1 vertices; the seam vertex is duplicated so indices need no
        /// wrap. The radius lerps r0 to r1. Each ring's frame reuses the previous binormal as up to
        /// limit twist. Nothing closes the ends and no UVs are set. seg=64 with sides=12 gives 845
        /// vertices.
        /// </summary>
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
        {
            var v = new List<Vector3>();
            var nrm = new List<Vector3>();
            var tri = new List<int>();
            var up = Vector3.up;
            for (int s = 0; s <= seg; s++)
            {
                float u = s / (float)seg;
                var p = Spline(pts, u, closed);
                // Central-difference tangent. Open curves clamp the samples at the ends; closed
                // curves recompute without clamping because Spline wraps u.
                var tg = Spline(pts, Mathf.Min(1f, u + 0.01f), closed) - Spline(pts, Mathf.Max(0f, u - 0.01f), closed);
                if (closed) tg = Spline(pts, u + 0.01f, true) - Spline(pts, u - 0.01f, true);
                var T = tg.sqrMagnitude > 1e-10f ? tg.normalized : Vector3.up;
                // Keeps the part of the previous frame's up that is perpendicular to the tangent.
                // If that vanishes, a world axis not parallel to T is used instead.
                var bi = Vector3.Cross(T, Vector3.Cross(up, T));
                if (bi.sqrMagnitude < 1e-6f) bi = Vector3.Cross(T, Mathf.Abs(T.y) < 0.9f ? Vector3.up : Vector3.right);
                bi.Normalize();
                up = bi;
                var bn = Vector3.Cross(T, bi);
                float pr = Mathf.Lerp(r0, r1, u);
                for (int k = 0; k <= sides; k++)
                {
                    float a = k / (float)sides * Mathf.PI * 2f;
                    var dir = bi * Mathf.Cos(a) + bn * Mathf.Sin(a);
                    v.Add(p + dir * pr);
                    nrm.Add(dir);
                }
            }
            for (int s = 0; s < seg; s++)
            {
                for (int k = 0; k < sides; k++)
                {
                    // a is on the current ring and b on the next; the ring stride is sides+1.
                    int a = s * (sides + 1) + k, b = a + (sides + 1);
                    tri.Add(a); tri.Add(b); tri.Add(a + 1);
                    tri.Add(a + 1); tri.Add(b); tri.Add(b + 1);
                }
            }
            // 32-bit indices allow more than 65,535 vertices for large seg·sides.
            var m = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(v);
            m.SetNormals(nrm);
            m.SetTriangles(tri, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Builds a strip of seg+1 vertex pairs up +Y. Half-width tapers by 1-(y/len)³: full at the
        /// base, zero at the tip; at y = len/2 it is 87.5%. The strip curves by z = bend·y²/len,
        /// and each normal tilts by its slope 2·bend·y/len.
        /// </summary>
        static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            var v = new List<Vector3>();
            var nrm = new List<Vector3>();
            var tri = new List<int>();
            for (int i = 0; i <= seg; i++)
            {
                float y = len * i / seg;
                float half = width * 0.5f * (1f - Mathf.Pow(y / len, 3f));
                float z = bend * y * y / len;
                float lean = 2f * bend * y / len;
                var n = new Vector3(0, -lean, 1f).normalized;
                v.Add(new Vector3(-half, y, z));
                nrm.Add(n);
                v.Add(new Vector3(half, y, z));
                nrm.Add(n);
            }
            for (int i = 0; i < seg; i++)
            {
                int a = i * 2;
                tri.Add(a); tri.Add(a + 2); tri.Add(a + 1);
                tri.Add(a + 1); tri.Add(a + 2); tri.Add(a + 3);
                // The same quad is added again with reversed winding so the leaf renders from both
                // sides; both faces share one normal.
                tri.Add(a); tri.Add(a + 1); tri.Add(a + 2);
                tri.Add(a + 1); tri.Add(a + 3); tri.Add(a + 2);
            }
            var m = new Mesh { name = "RadLeaf" };
            m.SetVertices(v);
            m.SetNormals(nrm);
            m.SetTriangles(tri, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Builds a lit, matte-metal, double-sided material with emission. The Persist key is
        /// "mat_"+key alone, so it does not vary with the colour, smoothness or emission arguments.
        /// </summary>
        Material TwoSided(string key, Color c, float smooth, Color emission)
        {
            return this.Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
                m.doubleSidedGI = true;
                SetEmission(m, emission);
                return m;
            });
        }

        /// <summary>
        /// Makes a transparent lit material. The texture is set under both base-map property names,
        /// whichever the shader has.
        /// </summary>
        Material TexGlass(string key, Color c, Texture tex, float smooth)
        {
            return this.Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                MakeTransparent(m, false);
                SetColor(m, c);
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

        /// <summary>
        /// Applies position, rotation and scale only when _fresh is set or keep is false. Otherwise
        /// the renderer's transform is left as MeshObj returned it.
        /// </summary>
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            var mr = MeshObj(parent, objName, mesh, mat, scale, keep);
            if (_fresh || !keep)
            {
                mr.transform.localPosition = pos;
                mr.transform.localRotation = rot;
                mr.transform.localScale = scale;
            }
            return mr;
        }

        /// <summary>
        /// Points local Y from a to b, centred between them, with Y scaled to the distance.
        /// a=(0,0,0) and b=(0,2,0) give position (0,1,0) and Y scale 2. When a equals b, the
        /// rotation falls back to identity and the length is 0.
        /// </summary>
        void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            var d = b - a;
            t.localPosition = (a + b) * 0.5f;
            t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
            t.localScale = new Vector3(thick, d.magnitude, thick);
        }
    }
}
