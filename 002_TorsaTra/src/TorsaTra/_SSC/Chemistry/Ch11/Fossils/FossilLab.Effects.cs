using System;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    public partial class FossilLab
    {
        // ==========================================================
        //  Sparkles — tiny glowing motes that drift and fade
        //  Shared by the confetti burst and the micro-molecule dust.
        // ==========================================================

        Material SparkMat { get => Unlit("spark_white", Color.white, true, GlowTex, true); }

        void BuildSparks()
        {
            _sparkRoot = Node("Sparks", _view).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                var o = Node("Spark", _sparkRoot);
                var mf = Get<MeshFilter>(o);
                var mr = Get<MeshRenderer>(o);
                mf.sharedMesh = QuadMesh;
                // Every spark shares one material, so per-spark colour must go through the
                // property block and never through the material.
                mr.sharedMaterial = SparkMat; // shared; colour set with the prop block
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                o.SetActive(false);
                // Sparks join the billboard list so the quads keep facing the camera.
                _billboards.Add(o.transform);
                _sparks.Add(new Spark { t = o.transform, r = mr });
            }
        }
        void ClearSparks()
        {
            foreach (Spark s in _sparks)
            {
                s.life = 0f;
                if(s.t)
                {
                    s.t.gameObject.SetActive(false);
                }
            }
        }
        void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view).transform;

            var palette = new[] { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            // 56 paper pieces; every fifth one (i = 0, 5, 10…) is foil, alternating gold and
            // silver by parity.
            for (int i = 0; i < 56; i++)
            {
                Color col = Hex(palette[i % palette.Length]);
                bool foil = i % 5 == 0;
                if (foil)
                {
                    col = i % 2 == 0 ? Hex("f2c94c") : Hex("e3e8ef");
                }
                // Foil and paper use two different persisted materials; the colour comes only from
                // the tint.
                var mr = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one);
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = col });
            }

            // Small sparkle glints mixed into the shower.
            for (int i = 0; i < PmCount; i++)
            {
                Color col = i % 3 == 0 ? Hex("ffe9a8") : Color.white;
                var mr = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(col), Vector3.one);
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = col, spark = true });
            }
        }
        // Build a cloud of faint ambient dust motes scattered in a box
        // around center, each with its own drift amplitude, phase,
        // speed, size and alpha.
        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            var parent = Node("Motes", _view).transform;
            // A fixed seed gives the same mote layout on every build.
            var rng = new System.Random(17);
            float R(float a, float b)
            {
                return a + (float)rng.NextDouble() * (b - a);
            }
            for (int i = 0; i < count; i++)
            {
                var o = Node("Mote", parent);
                var mf = Get<MeshFilter>(o);
                var mr = Get<MeshRenderer>(o);
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = SparkMat; // shared; colour set with the prop block
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _billboards.Add(o.transform);
                Color col = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                var m = new Mote
                {
                    t = o.transform,
                    r = mr,
                    c = col,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f),
                    sp = R(0.15f, 0.45f),
                    size = R(0.04f, 0.12f), // small, many
                    a = R(0.15f, 0.45f)     // barely visible ambient dust
                };
                o.transform.localPosition = m.home;
                o.transform.localScale = Vector3.one * m.size;
                // The starting alpha is half of a; StepMotes overwrites it with the pulsing value
                // from the next frame on.
                TintColor(mr, new Color(col.r, col.g, col.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }

        // Drift each mote around its home point and let its glow pulse.
        void StepMotes(float t)
        {
            foreach (Mote m in _motes)
            {
                if (!m.t)
                {
                    continue;
                }
                float ph = t * m.sp + m.ph;
                m.t.localPosition = m.home + new Vector3(Mathf.Sin(ph) * m.amp.x, Mathf.Sin(ph * 0.7f + 1.3f) * m.amp.y, Mathf.Cos(ph * 0.9f) * m.amp.z);
                float pulse = 0.55f + 0.45f * Mathf.Sin(ph * 3.1f);
                // pulse runs from 0.1 to 1.0, so a mote never fully vanishes unless glowStrength
                // is zero.
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * pulse * glowStrength));
            }
        }

        // Acquire/release a spark in the pool (oldest is reused when the
        // budget is full). size is the world-space scale.
        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            // This does nothing in edit mode or before BuildSparks, so no pool slot is touched
            // outside play.
            if (_sparks.Count == 0 || !Application.isPlaying)
            {
                return;
            }
            Spark s = _sparks[_sparkNext];
            // A round-robin cursor: when all sparks are alive, the one spawned longest ago is
            // overwritten.
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true);
            s.t.localPosition = local;
            s.t.localScale = Vector3.one * size;
            s.v = vel;
            s.c = c;
            s.size = size;
            // A floor of 0.05 s keeps life positive, because StepSparks divides by max.
            s.life = s.max = Mathf.Max(0.05f, life);
            s.drag = drag;
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }
        void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            for (int i = 0; i < n; i++)
            {
                // Random direction, random speed.
                Vector3 vel = UnityEngine.Random.onUnitSphere * (speed * UnityEngine.Random.Range(0.4f, 1f));
                Spawn(local, vel, c, size, life * UnityEngine.Random.Range(0.6f, 1f));
            }
        }
        void StepSparks(float dt)
        {
            if (dt <= 0f)
            {
                return;
            }
            foreach (Spark s in _sparks)
            {
                if (s.life <= 0f)
                {
                    continue;
                }
                s.life -= dt;
                if (s.life <= 0f)
                {
                    s.t.gameObject.SetActive(false);
                    continue;
                }
                s.t.localPosition += s.v * dt;
                // The drag is given per 60 fps frame; raising it to dt*60 keeps the slowdown rate
                // the same at any frame rate. For example, 0.96 over one second gives about 0.086.
                s.v *= Mathf.Pow(s.drag, dt * 60f);
                float f = s.life / s.max;
                // A spark shrinks to 40% of its size as its life runs out.
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * f));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(f * glowStrength)));
            }
        }

        // ==========================================================
        //  Confetti — paper/foil shower, gravity + air drag + flutter
        //  Gravity and drag are derived each show from the confetti's
        //  own spawn extents, so the fall speed always matches the
        //  space size.
        // ==========================================================

        // Double-sided lit material; foil is smoother and metallic.
        Material ConfettiPaper(bool foil)
        {
            return Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
            {
                Material m = LitBase();
                m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                SetColor(m, Color.white); // colour is set via the prop block; base white
                if (m.HasProperty("_Smoothness"))
                {
                    m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
                }
                if (m.HasProperty("_Metallic"))
                {
                    m.SetFloat("_Metallic", foil ? 0.75f : 0f);
                }
                if (m.HasProperty("_Cull"))
                {
                    // Zero on _Cull turns culling off, so a tumbling sheet stays visible from
                    // behind.
                    m.SetFloat("_Cull", 0f); // both faces
                }
                m.doubleSidedGI = true;
                return m;
            });
        }

        void Celebrate(Vector3 at)
        {
            if (!Application.isPlaying)
            {
                return;
            }
            // Derive the fall speed and horizontal spread from the
            // confetti's own spawn extents, then let gravity + drag
            // produce the lifetime automatically.
            ContentExtents(out float span, out float height);
            // Extents are floored at 1 so a tiny or empty model still gets a visible shower and a
            // non-zero terminal speed.
            span = Mathf.Max(1f, span);
            height = Mathf.Max(1f, height);
            float tall = Mathf.Max(span, height);
            // All motion scales with height. For height 2: gravity 2.2, terminal speed 0.84, spawn
            // y 1.64.
            _cfGravity = height * 1.10f;  // downward acceleration
            _cfTerminal = height * 0.42f; // air-drag-limited fall speed
            _cfFlutter = span * 0.06f;    // sideways sway

            Vector3 start = new Vector3(0f, height * 0.82f, 0f); // spawn high above the model
            foreach (Piece p in _confetti)
            {
                p.t.gameObject.SetActive(true);
                p.t.localPosition = start + UnityEngine.Random.insideUnitSphere * tall * 0.04f;
                if (p.spark)
                {
                    p.v = UnityEngine.Random.onUnitSphere * tall * (0.25f + UnityEngine.Random.value * 0.35f);
                    // Glints last 0.4–0.7 s, well before the 3.4–4.6 s paper sheets.
                    p.max = p.life = 0.4f + UnityEngine.Random.value * 0.3f; // staggered fade-out
                    p.size = Vector3.one * tall * (0.07f + UnityEngine.Random.value * 0.05f);
                    p.t.localScale = p.size;
                }
                else
                {
                    // Out + up + a little sideways, with a random launch speed,
                    // tumble axis and flutter phase so each sheet shows differently.
                    p.v = new Vector3(UnityEngine.Random.Range(-1f, 1f) * span * 1.05f,
                        UnityEngine.Random.Range(0.15f, 0.9f) * height * 0.9f,
                        UnityEngine.Random.Range(-0.4f, 0.4f) * tall * 0.2f);
                    p.axis = UnityEngine.Random.onUnitSphere;
                    p.spin = UnityEngine.Random.Range(240f, 620f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f); // deg/s
                    p.phase = UnityEngine.Random.value * 6.283f;
                    p.sway = 0.5f + UnityEngine.Random.value;
                    p.max = p.life = 3.4f + UnityEngine.Random.value * 1.2f;
                    float s = tall * (0.024f + UnityEngine.Random.value * 0.012f);
                    p.size = new Vector3(s, s * (0.5f + UnityEngine.Random.value * 0.2f), 1f); // flat sheet
                    p.rot = UnityEngine.Random.rotation;
                    p.t.localRotation = p.rot;
                    p.t.localScale = p.size;
                    Tint(p.r, p.c, p.c * 0.08f);
                }
            }
        }

        void StepConfetti(float dt)
        {
            if (dt <= 0f)
            {
                return;
            }
            // The horizontal drag decays at e^(-1.3 t) and does not depend on frame rate.
            float linDrag = Mathf.Exp(-dt * 1.3f); // air drag on the horizontal slide
            foreach (Piece p in _confetti)
            {
                if (p.life <= 0f)
                {
                    continue;
                }
                p.life -= dt;
                if (p.spark)
                {
                    p.t.localPosition += p.v * dt;
                    p.v *= Mathf.Exp(-dt * 4f);
                    float f0 = Mathf.Clamp01(p.life / p.max);
                    p.t.localScale = p.size * (0.3f + 0.7f * f0);
                    TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, f0 * f0 * glowStrength));
                    if (p.life <= 0f)
                    {
                        p.t.gameObject.SetActive(false);
                    }
                    continue;
                }
                // Paper sheet: gravity accelerates it downward, air drag bleeds
                // off the sideways slide, and a gentle flutter keeps it lively.
                p.v.y -= _cfGravity * dt;
                p.v.x *= linDrag;
                p.v.z *= linDrag;
                // Cap the downfall at the air-drag terminal speed, easing the
                // velocity toward the cap so the fall rate changes smoothly.
                if (p.v.y < -_cfTerminal)
                {
                    // The fall is eased toward the cap, not clamped to it, so an overshoot settles
                    // over about 0.2 s.
                    p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                }
                p.phase += dt * (2.6f + p.sway * 1.6f);
                Vector3 flutter = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * 0.8f)) * (p.sway * _cfFlutter);
                // Flutter is weighted by the fall speed over the terminal speed, so sheets still
                // rising after launch do not sway.
                p.t.localPosition += (p.v + flutter * Mathf.Clamp01(-p.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;

                // Tumble as it falls, plus a soft fade near the end of its life.
                p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;
                p.t.localRotation = p.rot;
                // A sheet starts shrinking only in its last 0.7 s of life.
                float fade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / 0.7f));
                p.t.localScale = new Vector3(p.size.x * fade, p.size.y * fade, 1f);
                if (p.life <= 0f)
                {
                    p.t.gameObject.SetActive(false);
                }
            }
        }

        void ClearConfetti()
        {
            foreach (Piece p in _confetti)
            {
                p.life = 0f;
                if(p.t)
                {
                    p.t.gameObject.SetActive(false);
                }
            }
        }
    }
}
