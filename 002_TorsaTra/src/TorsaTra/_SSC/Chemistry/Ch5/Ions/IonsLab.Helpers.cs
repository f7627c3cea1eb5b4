/*
 * Drives the lab's celebration confetti, builds and animates nucleus models, generates spline tube
 * and leaf meshes, and supplies material and UI helpers. Celebrate fills the shared _cfGravity,
 * _cfTerminal and _cfFlutter fields and resets each _confetti piece; StepConfetti then advances
 * the pieces every frame until their life runs out, and ClearConfetti cuts them short. MakeNucleus
 * places nucleons on Slots positions, while ResetNucleus and JiggleNucleus later work on that same
 * list in place. TubeAlong samples Spline to build its rings. Most UI builders apply layout
 * settings only when _fresh is set, so objects that are found again keep their existing layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Slider = UnityEngine.UI.Slider;
using TMPro;
using UnityEngine.Rendering;

namespace TorsaTra._SSC.Chemistry.Ch5.Ions
{
    public partial class IonsLab : MonoBehaviour
    {
        /// <summary>
        /// Resets every confetti piece to a fresh launch state near a point high above the model;
        /// sparks and flakes get separate motion.
        /// </summary>
        void Celebrate(Vector3 at)
        {
            // Runs only in play mode, so edit-mode calls leave the confetti untouched.
            if (!Application.isPlaying) return;
            // Extents are clamped to at least 1. Example: r = 0.4 and up = 3 give r = 1, up = 3
            // and R = 3, hence gravity 3.3, terminal speed 1.26 and flutter 0.06.
            ContentExtents(out float r, out float up);
            r = Mathf.Max(1f, r); up = Mathf.Max(1f, up);
            float R = Mathf.Max(r, up);   // one lengthscale for drift, size, throw
            // StepConfetti reads these three fields for the flakes, so they take effect only after
            // Celebrate has run.
            _cfGravity = up * 1.1f;
            _cfTerminal = up * 0.42f;
            _cfFlutter = r * 0.06f;
            Vector3 loc = new Vector3(0f, up * 0.82f, 0f);   // high over the model
            foreach (var a in _confetti)
            {
                a.t.gameObject.SetActive(true);
                a.t.localPosition = loc + UnityEngine.Random.insideUnitSphere * R * 0.04f;
                if (a.spark)                       // short-lived spark: thrown in every direction, fixed lifetime
                {
                    // Spark speed lies between 0.25R and 0.6R in a uniformly random direction.
                    a.v = UnityEngine.Random.onUnitSphere * R * (0.25f + UnityEngine.Random.value * 0.35f);
                    // Sparks live 0.4 to 0.7 s; max keeps the starting life so StepConfetti can
                    // compute the remaining fraction.
                    a.max = a.life = 0.4f + UnityEngine.Random.value * 0.3f;
                    a.size = Vector3.one * R * (0.07f + UnityEngine.Random.value * 0.05f);
                    a.t.localScale = a.size;
                    continue;
                }
                // Thrown sideways and upward, with a random tumble.
                a.v = new Vector3(
                    UnityEngine.Random.Range(-1f, 1f) * r * 1.05f,
                    UnityEngine.Random.Range(0.15f, 0.9f) * up * 0.9f,
                    UnityEngine.Random.Range(-0.4f, 0.4f) * R * 0.2f);
                a.axis = UnityEngine.Random.onUnitSphere;  // tumble axis set at launch
                // The flake tumbles at 240 to 620 degrees per second, with a random sign.
                a.spin = UnityEngine.Random.Range(240f, 620f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                a.phase = UnityEngine.Random.value * 6.283f;   // flutter seed (an angle)
                // Sway ranges from 0.5 to 1.5 and scales both the flutter rate and its amplitude
                // in StepConfetti.
                a.sway = 0.5f + UnityEngine.Random.value;
                // Flakes live 3.4 to 4.6 seconds, so they do not all vanish
                // together.
                a.max = a.life = 3.4f + UnityEngine.Random.value * 1.2f;
                // Flake width is 0.024R to 0.036R and its height is 50 to 70 percent of that; z
                // stays 1 because the flake is flat.
                float rr = R * (0.024f + UnityEngine.Random.value * 0.012f);
                a.size = new Vector3(rr, rr * (0.5f + UnityEngine.Random.value * 0.2f), 1f);
                a.rot = UnityEngine.Random.rotation;
                a.t.localRotation = a.rot;
                a.t.localScale = a.size;
                // The third argument is the piece's own colour scaled to 8 percent, giving the
                // flake only a faint glow.
                Tint(a.r, a.c, a.c * 0.08f);
            }
        }

        /// <summary>
        /// Advances only live pieces by dt; spent pieces are skipped until Celebrate revives them.
        /// </summary>
        void StepConfetti(float dt)
        {
            // A zero or negative dt, for example while paused, leaves everything as it is.
            if (dt <= 0f) return;
            // Horizontal speed keeps e^(-1.3) ≈ 0.27 of its value per second at any frame rate; at
            // dt = 1/60 the per-frame factor is about 0.979.
            float terminalXZ = Mathf.Exp(-dt * 1.3f);   // frame-rate independent horizontal drag
            foreach (var a in _confetti)
            {
                if (a.life <= 0f) continue;
                a.life -= dt;
                if (a.spark)
                {
                    a.t.localPosition += a.v * dt;
                    // Sparks brake much harder: after one second about 2 percent of the speed
                    // remains.
                    a.v *= Mathf.Exp(-dt * 4f);
                    // With f falling from 1 to 0, scale falls from 100 to 30 percent and alpha
                    // from glowStrength to 0. At f = 0.5, scale is 65 percent and alpha is 0.25 ×
                    // glowStrength.
                    float f = Mathf.Clamp01(a.life / a.max);   // 1→0 fade + shrink
                    a.t.localScale = a.size * (0.3f + 0.7f * f);
                    TintColor(a.r, new Color(a.c.r, a.c.g, a.c.b, f * f * glowStrength));
                    // Once hidden, the piece fails the life check above and is no longer visited.
                    if (a.life <= 0f) a.t.gameObject.SetActive(false);
                    continue;
                }
                a.v.y -= _cfGravity * dt;
                a.v.x *= terminalXZ; a.v.z *= terminalXZ;
                // Only a fall faster than terminal speed is eased back. The blend factor 1 −
                // e^(−5dt) is about 0.08 at 60 fps.
                if (a.v.y < -_cfTerminal)   // ease the fall toward terminal speed
                    a.v.y = Mathf.Lerp(a.v.y, -_cfTerminal,
                                       1f - Mathf.Exp(-dt * 5f));
                // Flutter phase advances at 3.4 to 5.0 radians per second, depending on sway.
                a.phase += dt * (2.6f + a.sway * 1.6f);
                var flutter = new Vector3(
                    Mathf.Cos(a.phase),
                    0f,
                    Mathf.Sin(a.phase * 0.8f)) * (a.sway * _cfFlutter);
                // Flutter is weighted by fall speed over terminal speed, clamped to 0 to 1, so
                // there is none while rising and full flutter at terminal speed. Example: v.y =
                // −0.63 with terminal 1.26 gives half weight. The 0.01 floor keeps the division
                // finite when _cfTerminal is zero.
                a.t.localPosition += (a.v + flutter * Mathf.Clamp01(-a.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                // The rotation accumulates, turning spin × dt degrees about the fixed launch axis
                // each step.
                a.rot = Quaternion.AngleAxis(a.spin * dt, a.axis) * a.rot;
                a.t.localRotation = a.rot;
                // Flakes shrink only in their last 0.7 s. At life 0.35 the clamped ratio is 0.5,
                // and SmoothStep gives 0.5.
                float fade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(a.life / 0.7f));
                // Only x and y fade, because the flake is flat along z.
                a.t.localScale = new Vector3(a.size.x * fade, a.size.y * fade, 1f);
                if (a.life <= 0f) a.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Zeroing life makes StepConfetti skip every piece; pieces whose transform no longer
        /// exists are skipped when hiding.
        /// </summary>
        void ClearConfetti()
        {
            foreach (var a in _confetti)
            {
                a.life = 0f;
                if (a.t) a.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Builds the proton and neutron materials with the same colours and emission that
        /// ResetNucleus and JiggleNucleus reapply.
        /// </summary>
        void NucleonMats()
        {
            _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012", 1f) * 0.6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.1f, Hex("101420", 1f) * 0.6f);
        }

        // Even packing: slot count alone sets the radius.
        static List<Vector3> Slots(int a, float r0)
        {
            var s = new List<Vector3>();
            // The outer radius grows with the cube root of the count, so volume grows with the
            // count. Example: 8 slots with r0 = 1 give 1.15 × 2 = 2.3. A count of 0 returns an
            // empty list.
            float outer = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (int i = 0; i < a; i++)   // golden-angle sphere
            {
                // A single nucleon sits at the centre.
                float z = 1f - 2f * (i + .5f) / a, th = Mathf.Acos(z),
                    ph = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i,
                    rr = a == 1 ? 0f : outer * Mathf.Pow(Mathf.Repeat((i + .5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                // cos θ steps evenly from near 1 to near −1 and the azimuth advances π(1+√5) per
                // index, spreading the directions evenly. The radius is the cube root of a
                // golden-ratio fraction, so points fill the ball's volume rather than its surface.
                // The spherical z term is placed on y.
                s.Add(rr * new Vector3(Mathf.Sin(th) * Mathf.Cos(ph), Mathf.Cos(th), Mathf.Sin(th) * Mathf.Sin(ph)));
            }
            return s;
        }

        /// <summary>
        /// Creates count balls at Slots positions and marks protons of them as protons, spread
        /// through the list.
        /// </summary>
        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var L = new List<Nucleon>();
            var home = Slots(count, r);   // even spread

            for (int i = 0; i < count; i++)
            {
                // A slot is a proton where floor(k · protons / count) steps up. Example: 3 protons
                // in 8 slots gives protons at indices 2, 5 and 7. The steps telescope to exactly
                // protons when protons ≤ count.
                bool isP = Mathf.FloorToInt((float)(i + 1) * protons / count) >
                           Mathf.FloorToInt((float)i * protons / count);   // spread P over N slots
                // The lambda captures these per-iteration copies, and it reads _pMat or _nMat only
                // when called.
                int a = i; bool p = isP;
                // Names are "Proton NN" or "Neutron NN" with a one-based, two-digit index;
                // ResetNucleus recovers the kind from this prefix.
                var b = Ball(parent, (p ? "Proton " : "Neutron ") + (a + 1).ToString("00"),
                             r, () => p ? _pMat : _nMat);
                b.transform.localPosition = home[i];
                // ph offsets each nucleon's wobble phase in JiggleNucleus by 1.7 radians per
                // index.
                L.Add(new Nucleon { r = b, home = home[i], p = isP, ph = i * 1.7f });
            }
            return L;
        }

        // Restore a nucleus to its build state, in place (no rebuild).
        void ResetNucleus(List<Nucleon> list, float r)
        {
            foreach (var n in list)
            {
                if (!n.r) continue;
                // The kind comes from the object name, so renaming a ball changes how it is reset.
                n.p = n.r.name.StartsWith("Proton");
                // Clearing gone and flash lets JiggleNucleus move the nucleon again and stop its
                // flash decay.
                n.gone = false; n.flash = 0f;
                n.r.gameObject.SetActive(true);
                n.r.sharedMaterial = n.p ? _pMat : _nMat;
                n.r.transform.localPosition = n.home;
                // Scale is reset uniformly to twice r.
                n.r.transform.localScale = Vector3.one * (r * 2f);
                Tint(n.r, n.p ? CProton : CNeutron, n.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f);
            }
        }

        // A living nucleus: every remaining nucleon drifts around its home on a
        // per-index phase; a flashed nucleon fades back to its own colour.
        void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (var n in list)
            {
                if (!n.r || n.gone) continue;
                // Each axis follows its own sine at 9, 11 or 7 radians per second, shifted by ph;
                // amp is the peak offset per axis. Gone nucleons stay where they are.
                n.r.transform.localPosition = n.home + new Vector3(Mathf.Sin(t * 9f + n.ph), Mathf.Cos(t * 11f + n.ph), Mathf.Sin(t * 7f + n.ph * 2f)) * amp;
                if (n.flash <= 0f) continue;   // decay back to the category colour
                // Flash decays at 1.4 per second, about 0.71 s from 1 to 0. Emission blends from
                // the dark base emission toward a brighter one while flash remains.
                n.flash = Mathf.Max(0f, n.flash - dt * 1.4f);
                var baseCol = n.p ? CProton : CNeutron;
                Tint(n.r, baseCol, Color.Lerp(n.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f, Hex("ff2b55", 1f) * 2.2f, n.flash));
            }
        }

        // Catmull-Rom spline through the points, optionally closed.
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // Indices wrap for a closed curve and clamp for an open one, so open ends reuse the
            // end point as their missing neighbour.
            Vector3 P(int k) => closed ? p[(k % n + n) % n] : p[Mathf.Clamp(k, 0, n - 1)];
            if (n == 0) return Vector3.zero;
            if (n == 1) return p[0];
            int segs = closed ? n : n - 1;
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            // Example: 4 open points give 3 segments; u = 0.5 gives seg 1.5, i = 1, t = 0.5
            // between p[1] and p[2]. u = 1 gives i = 2 and t = 1, ending exactly on p[3].
            float seg = u * segs;
            int i = Mathf.Min(Mathf.FloorToInt(seg), segs - 1);
            float t = seg - i;
            Vector3 p0 = P(i - 1), p1 = P(i), p2 = P(i + 1), p3 = P(i + 2);
            float t2 = t * t, t3 = t2 * t;
            // The uniform Catmull-Rom form returns p1 at t = 0 and p2 at t = 1, so the curve
            // passes through every point.
            return 0.5f * (2f * p1
                         + (-p0 + p2) * t
                         + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2
                         + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }

        // Parallel-transport tube: each frame is carried from the previous one;
        // degenerate cross products fall back to a fixed axis.
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
        {
            var vs = new List<Vector3>();
            var ns = new List<Vector3>();   // outward radial normals
            var tris = new List<int>();
            Vector3 prev = Vector3.up;
            // Builds seg + 1 rings of sides + 1 vertices; the repeated seam vertex closes each
            // ring without sharing an index.
            for (int s = 0; s <= seg; s++)
            {
                float u = (float)s / seg;
                var q = Spline(pts, u, closed);
                // The central-difference tangent is clamped to [0, 1] for open curves; closed
                // curves recompute it unclamped, because Spline wraps u.
                var du = Spline(pts, Mathf.Min(1f, u + .01f), closed) - Spline(pts, Mathf.Max(0f, u - .01f), closed);
                if (closed) du = Spline(pts, u + .01f, closed) - Spline(pts, u - .01f, closed);
                var t = du.sqrMagnitude > 1e-10f ? du.normalized : Vector3.up;
                // For a unit t this is prev − (prev·t)t, the previous normal projected onto the
                // plane across t, which keeps the frame from twisting between rings.
                var n = Vector3.Cross(t, Vector3.Cross(prev, t));
                // Used when prev is nearly parallel to t and the projection vanishes.
                if (n.sqrMagnitude < 1e-6f) n = Vector3.Cross(t, Mathf.Abs(t.y) < .9f ? Vector3.up : Vector3.right);
                n.Normalize(); prev = n;
                var b = Vector3.Cross(t, n);
                // Tube radius tapers linearly from r0 at the start to r1 at the end.
                float w = Mathf.Lerp(r0, r1, u);
                for (int i = 0; i <= sides; i++)
                {
                    float a = (float)i / sides * Mathf.PI * 2f;
                    var dir = n * Mathf.Cos(a) + b * Mathf.Sin(a);
                    vs.Add(q + dir * w); ns.Add(dir);
                }
            }
            for (int s = 0; s < seg; s++)
                for (int i = 0; i < sides; i++)
                {
                    // k is vertex i on ring s, and j is the same vertex on ring s + 1; each quad
                    // becomes two triangles.
                    int k = s * (sides + 1) + i, j = k + sides + 1;
                    tris.Add(k); tris.Add(j); tris.Add(k + 1);
                    tris.Add(k + 1); tris.Add(j); tris.Add(j + 1);
                }
            // 32-bit indices allow (seg + 1) × (sides + 1) vertices beyond the 16-bit limit.
            var m = new Mesh { name = "RadTube", indexFormat = IndexFormat.UInt32 };
            m.SetVertices(vs); m.SetNormals(ns); m.SetTriangles(tris, 0); m.RecalculateBounds();
            return m;
        }

        // Bending flat blade: width tapers to the tip, the spine curves as a parabola.
        static Mesh LeafMesh(float len, float width, float bend, int seg)
        {
            var vs = new List<Vector3>();
            var ns = new List<Vector3>();
            var tris = new List<int>();
            for (int k = 0; k <= seg; k++)
            {
                float s = len * k / seg;
                float u = s / len;
                // Half-width is scaled by 1 − u³: 87.5 percent at mid-length and zero at the tip.
                float x = width * 0.5f * (1f - Mathf.Pow(u, 3f));   // taper, sharp at the tip
                float z = bend * s * s / len;
                // a is the slope dz/ds of z = bend·s²/len, so the normal (0, −a, 1) is
                // perpendicular to the spine tangent (0, 1, a).
                float a = 2f * bend * s / len;
                var fold = new Vector3(0f, -a, 1f).normalized;
                vs.Add(new Vector3(-x, s, z)); vs.Add(new Vector3(x, s, z));
                ns.Add(fold); ns.Add(fold);
            }
            for (int k = 0; k < seg; k++)
            {
                int a = k * 2, b = a + 1, c = a + 2;
                // Each strip quad is emitted with both windings over shared vertices, so the back
                // face uses the same normals as the front.
                tris.Add(a); tris.Add(c); tris.Add(b);
                tris.Add(b); tris.Add(c); tris.Add(c + 1);
                tris.Add(a); tris.Add(b); tris.Add(c);   // reverse winding for the
                tris.Add(b); tris.Add(c + 1); tris.Add(c);   // back face
            }
            var m = new Mesh { name = "RadLeaf" };
            m.SetVertices(vs); m.SetNormals(ns); m.SetTriangles(tris, 0); m.RecalculateBounds();
            return m;
        }

        // Both-sided matte material with emission.
        Material TwoSided(string key, Color c, float smooth, Color emission)
            => Persist("mat_" + key, () =>
            {
                var m = LitBase();
                m.name = key;
                SetColor(m, c);
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);   // both sides
                m.doubleSidedGI = true;
                SetEmission(m, emission);
                return m;
            });

        // A transparent tinted material, optionally textured.
        Material TexGlass(string key, Color c, Texture tex, float smooth)
            => Persist("mat_" + key, () =>
            {
                var m = LitBase(); m.name = key; MakeTransparent(m); SetColor(m, c);
                // The texture goes into whichever of _BaseMap or _MainTex the shader has.
                if (tex)
                {
                    if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex);
                }
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smooth);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
                return m;
            });

        // The pose is applied on a fresh build or for objects that are not kept.
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat,
                           Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            // When an object is kept and this is not a fresh build, its current position, rotation
            // and scale are left unchanged.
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
        /// Centres t between a and b, turns its y axis toward b and stretches y to the distance.
        /// Example: a = (0,0,0) and b = (0,2,0) give position (0,1,0) and y scale 2. If a equals b,
        /// the object stays upright with zero length.
        /// </summary>
        void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            var d = b - a;
            t.localPosition = (a + b) * .5f;
            t.localRotation = Quaternion.FromToRotation(Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up);
            t.localScale = new Vector3(thick, d.magnitude, thick);
        }

        // Sentence feedback tint. tone: 0 neutral · 1 good · 2 fault.
        void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t) return;
            // Both the pill background and its "Stroke" outline belong to the text's parent; each
            // is tinted only if found.
            var pill = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
            if (pill) pill.color = tone == 2 ? Hex("3a1c1c", 1f) : tone == 1 ? Hex("17301f", 1f) : CAccentSoft;
            var edge = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (edge) edge.GetComponent<Image>().color = tone == 2 ? Fade(CBad, .7f) : tone == 1 ? Fade(CGood, .7f) : CRim;
        }

        // tone: 0 neutral · 1 good · 2 fault.
        void Note(TextMeshProUGUI t, string s, int tone = 0)
        {
            if (!t) return;
            bool on = !string.IsNullOrEmpty(s);
            // An empty sentence hides the whole pill.
            t.transform.parent.gameObject.SetActive(on);   // pill rides the sentence, not its text child
            SetText(t, s);
            ToneNote(t, tone);
            // Neutral or empty notes send an empty string, which hides the result line.
            ResultTo3D(on && tone != 0 ? s : "", tone);
            if (on && tone != 0) ShowResult(s, tone);
        }

        // A world-space result label.
        TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            // The label starts hidden and is shown only when a result is set on it.
            var l = Label(parent, "", CGood, 2.3f, "Result Label");
            l.transform.localPosition = new Vector3(0f, y, 0f);
            l.textWrappingMode = TextWrappingModes.Normal; l.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            l.alignment = TextAlignmentOptions.Center;
            l.gameObject.SetActive(false);
            return l;
        }

        void ResultTo3D(string s, int tone)
        {
            // The world-space label is always hidden here, and the result is shown only on
            // _resultLine.
            if (_result3D) _result3D.gameObject.SetActive(false);   // retired; the screen-space line carries the result
            if (!_resultLine) return;
            string line = s;   // first sentence only
            // The cut is made only when the danda or exclamation mark is neither first nor last.
            // Example: "Good! Next" becomes "Good!".
            int cut = line.IndexOfAny(new[] { '।', '!' });
            if (cut > 0 && cut < line.Length - 1) line = line.Substring(0, cut + 1);
            _resultLine.gameObject.SetActive(!string.IsNullOrEmpty(line));
            if (string.IsNullOrEmpty(line)) return;
            SetText(_resultLine, line);
            // Tone 1 uses the good colour; any other tone uses the fault colour.
            _resultLine.color = tone == 1 ? Hex("8ce99a", 1f) : Hex("ff8a80", 1f);
        }

        Meter MakeMeter(Transform parent, string label, Color fill)
        {
            var row = HBox(parent, 10, TextAnchor.MiddleLeft, "Meter");
            var l = Txt(row, label, 15, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            // Label width and wrapping are set only on a fresh build, so existing layout is kept
            // otherwise.
            if (_fresh) { var le = Get<LayoutElement>(l.gameObject); le.minWidth = le.preferredWidth = 122f; l.textWrappingMode = TextWrappingModes.Normal; }
            var track = Plain(row, "Bar", new Color(1f, 1f, 1f, .12f), 0f, 14f, 7f);
            if (_fresh) Flex(track.gameObject, 1f);
            var fill2 = UiRect("Fill", track.transform, true);
            var fi = Get<Image>(fill2.gameObject);
            if (_fresh)
            {
                fill2.anchorMin = Vector2.zero; fill2.anchorMax = new Vector2(1f, 1f);
                fill2.offsetMin = fill2.offsetMax = Vector2.zero;
                fi.sprite = Round; fi.type = Image.Type.Sliced; fi.pixelsPerUnitMultiplier = 64f / 14f;
                // The fill stretches over the whole track, and anchorMax.x later sets its length.
                fi.color = fill; fi.raycastTarget = false;   // fill must not eat bar clicks
            }
            var v = Txt(row, "", 15, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) { var le = Get<LayoutElement>(v.gameObject); le.minWidth = le.preferredWidth = 54f; v.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Meter { fill = fill2, fillImg = fi, value = v };
        }

        static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || !m.fill) return;
            f = Mathf.Clamp01(f);
            // With zero offsets, anchorMax.x is the filled fraction of the track. Example: f = 0.4
            // fills the left 40 percent.
            m.fill.anchorMax = new Vector2(f, 1f); m.fill.gameObject.SetActive(f > .005f);   // below 0.5% the fill is hidden
            if (m.value) m.value.text = P(text);
        }

        /// <summary>
        /// The fraction is clamped and rounded to a whole percent, for example 0.456 becomes 46,
        /// then passed through IonsContent.Bn before "%" is added.
        /// </summary>
        static string BnPct(float f) => IonsContent.Bn(Mathf.RoundToInt(Mathf.Clamp01(f) * 100f)) + "%";

        // Label and value on one row, the slider beneath.
        TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max, Color fill, UnityAction<float> change)
        {
            var hd = HBox(parent, 8, TextAnchor.MiddleLeft, "Slider Head");
            var l = Txt(hd, label, 16, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(l.gameObject, 1f);
            var v = Txt(hd, "", 18, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            if (_fresh) v.textWrappingMode = TextWrappingModes.NoWrap;   // else the value wrapped below the label row
            // Because the slider is added to parent after the head row, it sits beneath that row;
            // the caller gets back the value text to update.
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return v;
        }

        // A panel block with an optional section header.
        RectTransform Block(Transform parent, string objName, string title)
        {
            // The header is added only when a title is given.
            var view = InfoBlock(parent, objName);
            if (!string.IsNullOrEmpty(title))
                SectionHeader(view, title);
            return view;
        }

        /// <summary>
        /// Applies the on state first, then the disabled state.
        /// </summary>
        void ButtonState(Pill p, bool on, bool disabled)
        {
            SetPillOn(p, on);
            SetPillDisabled(p, disabled);
        }

        void ClearGuideRefs()
        {
            // _gDone is left untouched, so steps already finished stay finished after the
            // references are cleared.
            _gOn.Clear(); _gTargets.Clear(); _gHalos.Clear(); _gGlows.Clear();
            _gTag = null; _gTagText = null;
        }

        void BuildGuideTag()
        {
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            var ti = Get<Image>(_gTag.gameObject);
            ti.sprite = Round; ti.type = Image.Type.Sliced; ti.pixelsPerUnitMultiplier = 16f / 7f;
            ti.color = CGuide; ti.raycastTarget = false;
            // The tag is anchored and pivoted at its bottom centre, so it can sit above a target
            // point.
            _gTag.pivot = new Vector2(.5f, 0f); _gTag.anchorMin = _gTag.anchorMax = new Vector2(.5f, 0f);
            var gl = Get<HorizontalLayoutGroup>(_gTag.gameObject); gl.padding = new RectOffset(12, 12, 0, 0);
            gl.childControlWidth = true; gl.childControlHeight = false; gl.childForceExpandWidth = gl.childForceExpandHeight = false;
            gl.childAlignment = TextAnchor.MiddleCenter; var gft = Get<ContentSizeFitter>(_gTag.gameObject);
            gft.horizontalFit = ContentSizeFitter.FitMode.PreferredSize; gft.verticalFit = ContentSizeFitter.FitMode.Unconstrained;   // height stays at the explicit 30
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);
            _gTagText = Txt(_gTag, "এখানে চাপুন", 15, Hex("2b1d00"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap; _gTagText.lineSpacing = 0f; _gTagText.margin = Vector4.zero;
            _gTagText.alignment = TextAlignmentOptions.Midline;
            _gTagText.rectTransform.sizeDelta = new Vector2(_gTagText.rectTransform.sizeDelta.x, 30f);
            var ca = Get<Canvas>(_gTag.gameObject);
            // The tag's own canvas sorts 11 above canvasSortingOrder, so it draws over the panel
            // UI.
            ca.overrideSorting = true; ca.sortingOrder = canvasSortingOrder + 11;
            _gTag.gameObject.SetActive(false);
        }

        // Records the steps already passed; mutes the guide for steps already done.
        void Guide(string[] steps, int cur)
        {
            if (steps == null) steps = new string[0];   // null-guard
            // Every step before cur is recorded as done.
            for (int i = 0; i < cur && i < steps.Length; i++) _gDone.Add(steps[i]);
            // The guide is muted in edit mode, when cur is past the last step, or when the current
            // step is already done.
            _gMute = !Application.isPlaying || cur >= steps.Length || _gDone.Contains(steps[cur]);
            // Reaching the last step marks it done at once, so returning to it finds the guide
            // muted.
            if (cur == steps.Length - 1) _gDone.Add(steps[cur]);   // last step only
        }

        /// <summary>
        /// Both pointing helpers forward to PointAll, passing null for the kind of target they do
        /// not take.
        /// </summary>
        void Point(params Pill[] dock) { PointAll(dock, null); }
        void PointPanel(params RectTransform[] panel) { PointAll(null, panel); }
    }
}
