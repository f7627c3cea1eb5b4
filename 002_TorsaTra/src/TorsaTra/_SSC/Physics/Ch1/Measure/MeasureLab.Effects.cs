/*
 * Drives the lab's animated effects: an electrochemical cell with hopping markers, rising bubbles,
 * drifting ions and current dots, a pooled spark system, drifting motes, a confetti burst, a
 * jiggling nucleus, a speed picker and a Catmull-Rom spline helper. The Build methods create
 * pooled, inactive objects once. Spawn, Burst, Bubble, CellEvent and Celebrate activate or add
 * them, and the Step methods advance them each frame. Sparks, motes and confetti share the
 * glowStrength value for alpha. NucleonMats must run before MakeNucleus or ResetNucleus, because
 * both read _pMat and _nMat.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    /// <summary>১.৭.৩ নিজে করি — মাত্রা পরিমাপের ল্যাব। স্লাইড ক্যালিপার্স VC 0.1 mm ও স্ক্রু-গজ
    /// LC 0.01 mm।</summary>
    public partial class MeasureLab : MonoBehaviour
    {
        void CellEvent(ECell c, int side, Vector3 pos, string txt)
        {
            // Throttles events per side against the scaled clock c.clk: 0.9 units when spd is
            // below 1, otherwise 1.6. At spd 0.3 a 0.9 gap in c.clk is 3 real seconds.
            if (c.clk - c.last[side] < (c.spd < 1f ? 0.9f : 1.6f)) return;
            c.last[side] = c.clk;
            // far sits 0.17 from near toward zero. For example, near = -1.2 gives far = -1.03, and
            // the tag below lands at x = -0.25.
            float near = side == 0 ? c.AX : c.CX, far = near + (near < 0 ? 0.17f : -0.17f);
            var up = new Vector3(near, c.ET, 0f);
            var over = new Vector3(far, pos.y, pos.z);
            var e = Glowing(c.g, "Hop Electron", 0.07f, Hex("ffe066", 1f), 1.6f);
            var anim = new EAnim { e = e };
            // StepCell moves the marker a→b in the first half of its life and b→c in the second.
            // Side 0 therefore ends at `up` and side 1 starts there.
            if (side == 0) { anim.a = pos; anim.b = over; anim.c = up; }
            else { anim.a = up; anim.b = over; anim.c = pos; }
            e.transform.localPosition = anim.a;
            c.anims.Add(anim);
            var tag = Tag3D(c.g, txt, side == 0 ? Hex("ffc9c9", 1f) : Hex("a5d8ff", 1f), 3.6f,
                new Vector3(near + (near < 0 ? 0.95f : -0.95f), pos.y + 0.35f, 0.55f));
            tag.fontStyle = FontStyles.Bold;
            // y0 records the label's starting height; StepCell raises it from there and fades it.
            c.anims.Add(new EAnim { l = tag, y0 = tag.transform.localPosition.y });
        }

        void Bubble(ECell c, int side, Color col, float size, System.Action<Vector3> cb)
        {
            // Takes the first inactive pooled bubble. If every bubble is busy or its mesh is gone,
            // the request is dropped without calling cb.
            EBub b = null;
            foreach (var q in c.bubs) if (!q.on) { b = q; break; }
            if (b == null || !b.m) return;
            float near = side == 0 ? c.AX : c.CX;
            b.on = true; b.side = side; b.cb = cb; b.v = Rnd(0.7f, 1.1f);
            // Spawns 0.21 from the side's x toward zero with ±0.05 jitter, and at a random height
            // within the lower 90% of the c.eH band above c.eY0.
            b.m.transform.localPosition = new Vector3(
                near + (near < 0 ? 1f : -1f) * 0.21f + Rnd(-0.05f, 0.05f), c.eY0 + Random.value * c.eH * 0.9f, Rnd(-0.08f, 0.08f));
            b.m.transform.localScale = Vector3.one * size * 2f;
            Tint(b.m, Fade(col, 0.75f), col * 0.25f);
            b.m.gameObject.SetActive(true);
        }

        void StepCell(ECell c, float dt)
        {
            if (c == null || !c.g) return;
            // Scaling dt by spd once makes every cell animation, plus c.clk used by CellEvent's
            // throttle, run at the chosen speed.
            dt *= c.spd; c.clk += dt;
            float dir = c.rev ? -1f : 1f;
            // Walks backwards so RemoveAt does not skip the next entry.
            for (int i = c.anims.Count - 1; i >= 0; i--)
            {
                var a = c.anims[i];
                if (a.e)
                {
                    // A marker finishes in about 0.91 scaled seconds (1/1.1), and f is capped at 1
                    // so the last frame lands exactly on c.
                    a.u += dt * 1.1f;
                    float f = Mathf.Min(1f, a.u);
                    a.e.transform.localPosition = f < 0.5f
                        ? Vector3.Lerp(a.a, a.b, f * 2f)
                        : Vector3.Lerp(a.b, a.c, (f - 0.5f) * 2f);
                    if (a.u >= 1f) { Zap(a.e.gameObject); c.anims.RemoveAt(i); }
                }
                else if (a.l)
                {
                    // Labels live about 1.82 scaled seconds and rise 0.4 in total. Alpha stays 1
                    // until u = 0.7, then falls linearly: u = 0.85 gives 0.5.
                    a.u += dt * 0.55f;
                    var p = a.l.transform.localPosition; p.y = a.y0 + a.u * 0.4f; a.l.transform.localPosition = p;
                    a.l.alpha = a.u < 0.7f ? 1f : Mathf.Max(0f, 1f - (a.u - 0.7f) / 0.3f);
                    if (a.u >= 1f) { Zap(a.l.gameObject); c.anims.RemoveAt(i); }
                }
                else c.anims.RemoveAt(i);
            }
            // Below 0.02 the dots and label are hidden, though the dots' positions still advance.
            bool flow = c.I > 0.02f;
            for (int i = 0; i < c.dots.Count; i++)
            {
                // Dot speed is proportional to c.I, and rev flips the direction along c.wire.
                c.dotS[i] += dt * 1.7f * c.I * dir;
                c.dots[i].transform.localPosition = Along(c.wire, c.dotS[i], out _);
                c.dots[i].gameObject.SetActive(flow);
            }
            if (c.eLab)
            {
                c.eLab.gameObject.SetActive(flow);
                // Placed 0.32 beyond -c.ex, halfway between c.ET and c.BY.
                c.eLab.transform.localPosition = new Vector3(-c.ex - 0.32f, (c.ET + c.BY) * 0.5f, 0f);
            }
            float AX = c.AX, CX = c.CX;
            float walkR = c.R * 0.82f;
            // dis কলব্যাক তালিকা থেকে আয়ন সরাতে পারে — সূচক তালিকার বাইরে গেলে বাদ।
            for (int i = c.list.Count - 1; i >= 0; i--)
            {
                if (i >= c.list.Count) continue;
                var ion = c.list[i];
                if (!ion.t) continue;
                // born ramps from 0 to 1 in a third of a second; only ions without a mol are
                // scaled by it.
                if (ion.born < 1f)
                {
                    ion.born = Mathf.Min(1f, ion.born + dt * 3f);
                    if (ion.mol == null) ion.t.localScale = Vector3.one * Smooth(ion.born);
                }
                var v = ion.v;
                // Random jitter scaled by dt gives the ions a Brownian wander.
                v += new Vector3(Rnd(-1f, 1f), Rnd(-1f, 1f), Rnd(-1f, 1f)) * (dt * 1.2f);
                if (c.on && ion.q != 0)
                {
                    // Positive ions head for CX and negative ones for AX. Only the sign of the
                    // offset is used, so the pull is a constant acceleration of c.pull·c.I.
                    float dest = ion.q > 0 ? CX : AX;
                    v.x += Mathf.Sign(dest - ion.t.localPosition.x) * dt * c.pull * c.I;
                }
                // Damping factor per step; at dt = 0.02 it is 0.968.
                v *= 1f - dt * 1.6f;
                // Ions being drawn may move at 0.6, and idle ones at 0.3.
                float maxv = c.on && ion.q != 0 ? 0.6f : 0.3f;
                if (v.magnitude > maxv) v = v.normalized * maxv;
                var cand = ion.t.localPosition + v * dt;
                // Dividing z by 0.6 makes the boundary an ellipse whose z half-width is 0.6·walkR;
                // x = 0, z = 0.3 gives rr = 0.5.
                float rr = Mathf.Sqrt(cand.x * cand.x + cand.z / 0.6f * (cand.z / 0.6f));
                if (rr > walkR)
                {
                    // rr scales linearly with x and z, so multiplying both by k puts the point
                    // exactly on the ellipse. The horizontal velocity is then reflected at half
                    // strength.
                    float k = walkR / rr;
                    cand.x *= k; cand.z *= k;
                    v.x *= -0.5f; v.z *= -0.5f;
                }
                // The surface comes from yTop(x) when set, otherwise the flat liqTop, with a 0.18
                // margin below it; 0.3 is the floor.
                float top = (c.yTop != null ? c.yTop(cand.x) : c.liqTop) - 0.18f;
                if (cand.y < 0.3f) { cand.y = 0.3f; v.y = Mathf.Abs(v.y); }
                if (cand.y > top) { cand.y = top; v.y = -Mathf.Abs(v.y); }
                // atElec is the vertical band from c.eY0 - 0.05 to c.eY0 + c.eH + 0.1 where the
                // obstacles and discharge apply.
                bool atElec = cand.y > c.eY0 - 0.05f && cand.y < c.eY0 + c.eH + 0.1f;
                foreach (float ox in new[] { -c.ex, c.ex })
                {
                    // While attracted, an ion ignores the obstacle whose x matches its
                    // destination, so it can get within discharge range.
                    if (c.on && ion.q != 0 && Mathf.Approximately(ox, ion.q > 0 ? CX : AX)) continue;
                    if (atElec && Mathf.Abs(cand.x - ox) < 0.27f)
                    {
                        // Pushes the ion back to 0.27 from the obstacle on the side it came from
                        // and damps its x speed.
                        cand.x = ox + (cand.x < ox ? -0.27f : 0.27f);
                        v.x *= -0.3f;
                    }
                }
                ion.v = v;
                ion.t.localPosition = cand;
                // Ions with a mol spin 40 degrees per scaled second about their own Y axis.
                if (ion.mol != null) ion.t.Rotate(0f, dt * 40f, 0f, Space.Self);
                if (c.on && ion.q != 0 && c.dis != null && c.I > 0f)
                {
                    float near = ion.q > 0 ? CX : AX;
                    // Within 0.34 of its destination, dis receives 1 for positive ions (CX, the x
                    // CellEvent and Bubble use for side 1) and 0 for negative ions (AX, side 0).
                    // dis may remove the ion, hence the index guard above.
                    if (Mathf.Abs(cand.x - near) < 0.34f && atElec) c.dis(ion.q > 0 ? 1 : 0, ion);
                }
            }
            foreach (var b in c.bubs)
            {
                if (!b.on || !b.m) continue;
                var p = b.m.transform.localPosition;
                p.y += b.v * dt;
                p.x += Mathf.Sin(c.clk * 6f + b.v * 10f) * 0.002f;
                b.m.transform.localPosition = p;
                float top = c.bubTop != null ? c.bubTop(b.side) : c.liqTop;
                // The bubble is freed before cb runs, so the callback can immediately reuse it
                // through Bubble.
                if (p.y >= top) { b.on = false; b.m.gameObject.SetActive(false); b.cb?.Invoke(p); }
            }
        }

        void SpeedChoices(Transform root, System.Action<float> set, out List<Pill> pills)
        {
            var spd = new[] { 0.3f, 1f, 2.5f };
            List<Pill> choice = null;
            // choice is declared first so the click lambda can mark the list that Choices returns.
            choice = Choices(root, "গতি", new[] { "ধীরগতি", "স্বাভাবিক", "দ্রুত" }, 17f, k =>
            {
                MarkChoice(choice, k);
                set(spd[k]);
            }, out _);
            // Marks the middle pill without calling set; the caller's initial speed is not changed
            // here.
            MarkChoice(choice, 1);
            pills = choice;
        }

        void Memo(Transform pane)
        {
            var memo = Block(pane, "Memo", "মনে রাখুন");
            InfoText(memo,
                "<b>পাঠ = প্রধান স্কেল পাঠ + (সমপাতন × ধ্রুবক)</b>\n" +
                "স্লাইড ক্যালিপার্স: VC = 0.1 mm · স্ক্রু-গজ: LC = 0.01 mm\n" +
                "<color=#AEB4D4>সঠিক মান = পাঠ − শূন্য ত্রুটি। একাধিকবার মেপে গড় নিলে ত্রুটি কমে।</color>",
                16f, CInk, "Body");
        }

        Material SparkMat => Unlit("spark_white", Color.white, true, GlowTex, true);

        void BuildSparks()
        {
            // Every spark is an inactive quad using SparkMat, with shadows off, and is registered
            // in _billboards.
            _sparkRoot = Node("Sparks", _view, false).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                var n = Node("Spark", _sparkRoot, false);
                var mf = Get<MeshFilter>(n);
                var mr = Get<MeshRenderer>(n);
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                n.SetActive(false);
                _billboards.Add(n.transform);
                _sparks.Add(new Spark { t = n.transform, r = mr });
            }
        }

        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            // Ring buffer: when all sparks are live, the oldest slot is overwritten. With 3
            // sparks, _sparkNext 2 wraps to 0.
            var p = _sparks[_sparkNext];
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            p.t.gameObject.SetActive(true);
            p.t.localPosition = local;
            p.t.localScale = Vector3.one * size;
            p.v = vel;
            p.c = c;
            p.size = size;
            // Life is floored at 0.05 so max is never zero in StepSparks' life/max.
            p.life = p.max = Mathf.Max(0.05f, life);
            p.drag = drag;
            TintColor(p.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            // Each spark gets a random direction, 40–100% of speed and 60–100% of life.
            for (int i = 0; i < n; i++)
                Spawn(local, Random.onUnitSphere * (speed * Random.Range(0.4f, 1f)), c, size, life * Random.Range(0.6f, 1f));
        }

        void StepSparks(float dt)
        {
            if (dt <= 0f) return;
            foreach (var p in _sparks)
            {
                if (p.life <= 0f) continue;
                p.life -= dt;
                if (p.life <= 0f) { p.t.gameObject.SetActive(false); continue; }
                p.t.localPosition += p.v * dt;
                // Drag is defined per 1/60 s; at dt = 1/30 the velocity keeps 0.96² ≈ 0.92.
                p.v *= Mathf.Pow(p.drag, dt * 60f);
                float f = p.life / p.max;
                // Shrinks from full size to 40% as life runs out, while alpha fades with
                // f·glowStrength.
                p.t.localScale = Vector3.one * (p.size * (0.4f + 0.6f * f));
                TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, Mathf.Clamp01(f * glowStrength)));
            }
        }

        void ClearSparks()
        {
            foreach (var p in _sparks)
            {
                // Zeroing life makes StepSparks skip the spark until Spawn reuses it.
                p.life = 0f;
                if (p.t) p.t.gameObject.SetActive(false);
            }
        }

        /// <summary>ভাসমান উজ্জ্বল ধুলিকণা — বাক্সের ভিতরে বিলবোর্ড করা বিন্দুকণা।</summary>
        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            var root = Node("Motes", _view, false).transform;
            // The fixed seed gives the same mote layout on every build.
            var rng = new System.Random(17);
            float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
            for (int i = 0; i < count; i++)
            {
                var n = Node("Mote", root, false);
                Get<MeshFilter>(n).sharedMesh = QuadMesh;
                var mr = Get<MeshRenderer>(n);
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _billboards.Add(n.transform);
                // Each mote's color is the tint blended up to 50% toward white.
                var c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                var mote = new Mote
                {
                    t = n.transform, r = mr, c = c,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f), sp = R(0.15f, 0.45f),
                    size = R(0.04f, 0.12f), a = R(0.15f, 0.45f)
                };
                n.transform.localPosition = mote.home;
                n.transform.localScale = Vector3.one * mote.size;
                TintColor(mr, new Color(c.r, c.g, c.b, mote.a * 0.5f));
                _motes.Add(mote);
            }
        }

        void StepMotes(float t)
        {
            float s = glowStrength;
            foreach (var m in _motes)
            {
                if (!m.t) continue;
                // t is absolute time, not a delta. Each axis uses a different frequency, so motes
                // loop around home without obvious repetition.
                float u = t * m.sp + m.ph;
                var p = m.home + new Vector3(Mathf.Sin(u) * m.amp.x, Mathf.Sin(u * 0.7f + 1.3f) * m.amp.y, Mathf.Cos(u * 0.9f) * m.amp.z);
                m.t.localPosition = p;
                // The twinkle factor swings between 0.1 and 1.0.
                float tw = 0.55f + 0.45f * Mathf.Sin(u * 3.1f);
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * tw * s));
            }
        }

        Material ConfettiPaper(bool foil) => Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
        {
            var m = LitBase();
            m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
            SetColor(m, Color.white);
            // These properties are set only if the shader has them. Foil is smoother and metallic,
            // and culling is off so both faces of the quad render.
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", foil ? 0.75f : 0f);
            if (m.HasProperty("_Cull")) m.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Off);
            m.doubleSidedGI = true;
            return m;
        });

        void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view, false).transform;
            string[] hues = { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            for (int i = 0; i < 56; i++)
            {
                var c = Hex(hues[i % hues.Length], 1f);
                // Every fifth piece is foil (12 of 56), split 6 and 6 between the two foil colors
                // by even or odd index.
                bool foil = i % 5 == 0;
                if (foil) c = i % 2 == 0 ? Hex("f2c94c", 1f) : Hex("e3e8ef", 1f);
                var mr = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one, false);
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c });
            }
            // ঝিলিক (অ্যাডিটিভ কণা)।
            for (int i = 0; i < 10; i++)
            {
                // Four of the ten glints (indices 0, 3, 6, 9) get the warm tint.
                var c = (i % 3 == 0) ? Hex("ffe9a8", 1f) : Color.white;
                var mr = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c, spark = true });
            }
        }

        void Celebrate(Vector3 at)
        {
            if (!Application.isPlaying) return;
            ContentExtents(out float hx, out float hy);
            // Extents are floored at 1 so the motion never collapses. With hx = 4 and hy = 3: S =
            // 4, gravity 3.3, terminal 1.26, flutter 0.24, and spawn height 2.46.
            hx = Mathf.Max(1f, hx); hy = Mathf.Max(1f, hy);
            float S = Mathf.Max(hx, hy);
            _cfGravity = hy * 1.1f;
            _cfTerminal = hy * 0.42f;
            _cfFlutter = hx * 0.06f;
            var spawn = new Vector3(0f, hy * 0.82f, 0f);
            foreach (var p in _confetti)
            {
                p.t.gameObject.SetActive(true);
                // Calling Celebrate again restarts every piece, including ones still in flight.
                p.t.localPosition = spawn + Random.insideUnitSphere * S * 0.04f;
                if (p.spark)
                {
                    p.v = Random.onUnitSphere * S * (0.25f + Random.value * 0.35f);
                    // Glints live 0.4–0.7 s, while paper below lives 3.4–4.6 s.
                    p.max = p.life = 0.4f + Random.value * 0.3f;
                    p.size = Vector3.one * S * (0.07f + Random.value * 0.05f);
                    p.t.localScale = p.size;
                }
                else
                {
                    p.v = new Vector3(Random.Range(-1f, 1f) * hx * 1.05f, Random.Range(0.15f, 0.9f) * hy * 0.9f, Random.Range(-0.4f, 0.4f) * S * 0.2f);
                    p.axis = Random.onUnitSphere;
                    p.spin = Random.Range(240f, 620f) * (Random.value < 0.5f ? -1f : 1f);
                    p.phase = Random.value * 6.283f;
                    p.sway = 0.5f + Random.value;
                    p.max = p.life = 3.4f + Random.value * 1.2f;
                    float w = S * (0.024f + Random.value * 0.012f);
                    // Paper width is 2.4–3.6% of S, and height is 50–70% of the width.
                    p.size = new Vector3(w, w * (0.5f + Random.value * 0.2f), 1f);
                    p.rot = Random.rotation;
                    p.t.localRotation = p.rot;
                    p.t.localScale = p.size;
                    Tint(p.r, p.c, p.c * 0.08f);
                }
            }
        }

        void StepConfetti(float dt)
        {
            if (dt <= 0f) return;
            // Per-frame decay of horizontal paper speed; glints use their own faster decay.
            float tail = Mathf.Exp(-dt * 1.3f);
            foreach (var p in _confetti)
            {
                if (p.life <= 0f) continue;
                p.life -= dt;
                if (p.spark)
                {
                    p.t.localPosition += p.v * dt;
                    p.v *= Mathf.Exp(-dt * 4f);
                    float k = Mathf.Clamp01(p.life / p.max);
                    p.t.localScale = p.size * (0.3f + 0.7f * k);
                    TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, k * k * glowStrength));
                    if (p.life <= 0f) p.t.gameObject.SetActive(false);
                    continue;
                }
                p.v.y -= _cfGravity * dt;
                p.v.x *= tail; p.v.z *= tail;
                // Once falling faster than terminal, the speed eases toward -_cfTerminal instead
                // of snapping.
                if (p.v.y < -_cfTerminal) p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                p.phase += dt * (2.6f + p.sway * 1.6f);
                var flut = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * 0.8f)) * (p.sway * _cfFlutter);
                // Flutter scales with downward speed as a fraction of terminal, so it is zero
                // while rising and full at terminal speed.
                p.t.localPosition += (p.v + flut * Mathf.Clamp01(-p.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;
                p.t.localRotation = p.rot;
                // Pieces shrink smoothly over their last 0.7 s of life.
                float squash = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / 0.7f));
                p.t.localScale = new Vector3(p.size.x * squash, p.size.y * squash, 1f);
                if (p.life <= 0f) p.t.gameObject.SetActive(false);
            }
        }

        void ClearConfetti()
        {
            foreach (var p in _confetti) { p.life = 0f; if (p.t) p.t.gameObject.SetActive(false); }
        }

        void NucleonMats()
        {
            _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012", 1f) * 0.6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.1f, Hex("101420", 1f) * 0.6f);
        }

        /// <summary>ফিবোনাচি গোলকে a-টি বিন্দু — ঘন গোলকীয় ঠাসাঠাসি।</summary>
        static List<Vector3> Slots(int a, float r0)
        {
            var outp = new List<Vector3>();
            // The outer radius grows with the cube root of the count; a = 8 and r0 = 0.1 give R =
            // 0.23. Max(a, 1) keeps a = 0 valid and returns an empty list.
            float R = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (int j = 0; j < a; j++)
            {
                // theta spaces points evenly in cos, and phi advances by 2π times the golden
                // ratio. The cube-root radius fills the volume evenly and puts index 0 innermost.
                float theta = Mathf.Acos(1f - 2f * (j + 0.5f) / a);
                float phi = Mathf.PI * (1f + Mathf.Sqrt(5f)) * j;
                float rr = a == 1 ? 0f : R * Mathf.Pow((j + 0.5f) / a, 1f / 3f);
                outp.Add(rr * new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi)));
            }
            return outp;
        }

        /// <summary>নিউক্লিয়াস: protons-টি প্রোটন + (count − protons) নিউট্রন।</summary>
        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var list = new List<Nucleon>();
            var homes = Slots(count, r);
            for (int j = 0; j < count; j++)
            {
                // The floor difference spreads exactly `protons` protons evenly. With protons 2
                // and count 4, indices 1 and 3 become protons.
                bool isP = Mathf.FloorToInt((j + 1f) * protons / count) > Mathf.FloorToInt(j * (float)protons / count);
                // The "Proton " or "Neutron " name prefix is what ResetNucleus later reads to
                // restore p.
                var m = Ball(parent, (isP ? "Proton " : "Neutron ") + (j + 1).ToString("00"), r, () => isP ? _pMat : _nMat, true);
                m.transform.localPosition = homes[j];
                list.Add(new Nucleon { r = m, home = homes[j], p = isP, ph = j * 1.7f });
            }
            return list;
        }

        void ResetNucleus(List<Nucleon> list, float r)
        {
            foreach (var nu in list)
            {
                if (!nu.r) continue;
                // p is restored from the name, undoing any change made during play; scale is r·2,
                // as set by Ball.
                nu.p = nu.r.name.StartsWith("Proton");
                nu.gone = false;
                nu.flash = 0f;
                nu.r.gameObject.SetActive(true);
                nu.r.sharedMaterial = nu.p ? _pMat : _nMat;
                nu.r.transform.localPosition = nu.home;
                nu.r.transform.localScale = Vector3.one * r * 2f;
                Tint(nu.r, nu.p ? CProton : CNeutron, nu.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f);
            }
        }

        /// <summary>নিউক্লিয়াস একচুল নড়ে — ঝলকানো নিউক্লিয়ন লাল আভা দেয়।</summary>
        void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (var nu in list)
            {
                if (!nu.r || nu.gone) continue;
                // Different frequencies per axis, offset by ph = j·1.7, keep the nucleons from
                // moving in step.
                nu.r.transform.localPosition = nu.home + new Vector3(
                    Mathf.Sin(t * 9f + nu.ph), Mathf.Cos(t * 11f + nu.ph), Mathf.Sin(t * 7f + nu.ph * 2f)) * amp;
                if (nu.flash > 0f)
                {
                    // flash decays at 1.4 per second (1 to 0 in about 0.71 s), and the emission
                    // blends from the base color toward the bright red. Tinting only happens while
                    // flash is above 0.
                    nu.flash = Mathf.Max(0f, nu.flash - dt * 1.4f);
                    var baseE = nu.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f;
                    Tint(nu.r, nu.p ? CProton : CNeutron, Color.Lerp(baseE, Hex("ff2b55", 1f) * 2.2f, nu.flash));
                }
            }
        }

        /// <summary>ক্যাটমুল–রম স্প্লাইন — u ∈ [0,1], সব বিন্দু জুড়ে (closed=true হলে বন্ধ লুপ)।</summary>
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // Open curves clamp indices, repeating endpoints; closed curves wrap, with the double
            // modulo handling -1.
            Vector3 P(int j) => closed ? p[((j % n) + n) % n] : p[Mathf.Clamp(j, 0, n - 1)];
            if (n == 0) return Vector3.zero;
            if (n == 1) return p[0];
            // A closed curve has n segments because the last point joins the first.
            int span = closed ? n : n - 1;
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float f = u * span;
            // i is capped so u = 1 on an open curve stays in the last segment. With n = 4, span is
            // 3, so u = 1 gives i = 2, t = 1 and returns p[3]; u = 0.5 gives i = 1, t = 0.5.
            int i = Mathf.Min(Mathf.FloorToInt(f), span - 1); float t = f - i, t2 = t * t, t3 = t2 * t;
            Vector3 p0 = P(i - 1), p1 = P(i), p2 = P(i + 1), p3 = P(i + 2);
            return 0.5f * ((2f * p1) + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }
    }
}
