/*
 * Builds the decay part of the radioactivity lab and its visual effects. It creates the controls
 * for emitting rays, a ray-and-wall test with guess buttons, and an info pane whose results table
 * is recorded in `_tblCells` and `_tblRows`. Sparks, confetti and motes are pooled: the Build
 * methods create their objects once, inactive. Spawn, Burst and Celebrate then activate pieces and
 * set their state, the Step methods advance them by elapsed time and hide them when their life
 * runs out, and the Clear methods zero every life. The file also builds nucleon balls, moves them,
 * and meshes tubes along Catmull-Rom splines.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    public partial class RadioactiveLab : MonoBehaviour
    {
        void BuildDecayControls(Transform content)
        {
            RectTransform sim = VBox(content, 10f, "Decay Panel");
            Section(sim, "রশ্মি ছাড়ুন");

            RectTransform modes = ModeRow(sim);
            // `_rayCards` is cleared before the three cards are added, so rebuilding the panel
            // does not leave cards from an earlier build in the list.
            _rayCards.Clear();
            // Each card calls `EmitRay` with its index (0, 1 and 2 in the order α, β, γ) and
            // `false` as the second argument.
            _rayCards.Add(ModeCard(modes, "α আলফা", -1, () => EmitRay(0, false)));
            _rayCards.Add(ModeCard(modes, "β বিটা", -1, () => EmitRay(1, false)));
            _rayCards.Add(ModeCard(modes, "γ গামা", -1, () => EmitRay(2, false)));

            MakePill(sim, "নিউক্লিয়াস আগের মতো করুন", 1, ResetDecayNucleus, 17f);

            RectTransform test = InfoCard(sim, "পরীক্ষা: কোন দেয়াল কোন রশ্মি আটকায়?");
            Txt(test, "১. রশ্মি বাছুন", 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Step 1");
            // Three pills are requested here, and the loop below labels each of them from
            // `RayNames`, so both need at least three entries. The wall pills below work the same
            // way with `WallNames`.
            _tRayPills = PillFlow(test, "Ray Buttons", 3, 1, 17f, PickTestRay);
            for (int i = 0; i < 3; i++) SetPillText(_tRayPills[i], RadioactiveContent.RayNames[i]);

            Txt(test, "২. দেয়াল বাছুন", 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Step 2");
            _tWallPills = PillFlow(test, "Wall Buttons", 3, 1, 17f, PickWall);
            for (int i = 0; i < 3; i++) SetPillText(_tWallPills[i], RadioactiveContent.WallNames[i]);

            _askCard = Card(test, "Ask Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            InfoText(_askCard, "<b>৩. আগে অনুমান করুন:</b> রশ্মিটি কি দেয়াল পার হবে?", 16f, CInk, "Question");
            RectTransform g = HBox(_askCard, 8f, TextAnchor.MiddleLeft, "Guess Buttons");
            // The two guess buttons differ only in the flag they pass: `Guess(true)` for the first
            // and `Guess(false)` for the second.
            _gStop = MakePill(g, "আটকে যাবে", 0, () => Guess(true), 17f);
            _gPass = MakePill(g, "পার হয়ে যাবে", 0, () => Guess(false), 17f);

            NoteCard(test, out _dMsg);
            Pause(sim);
            // Slot 0 of `_ctrlRoots` holds this panel's root, next to slot 0 of `_panes`, which
            // `BuildDecayInfo` fills.
            _ctrlRoots[0] = sim.gameObject;
        }

        void BuildDecayInfo(Transform content)
        {
            RectTransform info = VBox(content, 12f, "Decay Info");
            InfoHeader(info, "তেজস্ক্রিয় আইসোটোপ", "তেজস্ক্রিয়তা", "নিজে নিজে ভাঙা নিউক্লিয়াস");

            RectTransform intro = InfoBlock(info, "Intro");
            InfoText(intro, "কিছু আইসোটোপের নিউক্লিয়াস অস্থির। এরা <b>নিজে নিজেই</b> ভেঙে আলফা (α), বিটা (β) বা গামা (γ) রশ্মি বের করে। এদের বলে তেজস্ক্রিয় আইসোটোপ। বাম দিকের বোতামে চেপে দেখুন, প্রতিটি রশ্মি বের হলে নিউক্লিয়াসের কী হয়।", 18f, CInk, "Body");

            RectTransform table = Block(info, "Ray Table", "রশ্মি আর দেয়ালের ফলাফল");
            TableRow(table, new[] { "রশ্মি", "কাগজ", "অ্যালুমিনিয়াম", "সীসা" }, true, -1);
            // Each ray row passes its index as `r`, so `TableRow` stores that row's three wall
            // cells in `_tblCells[i, 0..2]` and its background in `_tblRows[i]`. All of those
            // cells start as "?".
            for (int i = 0; i < 3; i++) TableRow(table, new[] { RadioactiveContent.RayNames[i], "?", "?", "?" }, false, i);
            InfoText(table, "পরীক্ষা করলে ঘরগুলো পূরণ হবে। বিস্তারিত আপনার পদার্থবিজ্ঞান বইয়ে।", 14f, CMuted, "Note");

            ExampleCards(info, RadioactiveContent.DecayExamples);

            RectTransform use = Block(info, "Uses", "কোথায় কাজে লাগে (চাপলে সেই অংশে যাবে)");
            RectTransform rown = ModeRow(use);
            // Each use card calls `JumpToPart` with 1 to 4, following the order of `UseNames`. The
            // numbers 25, 26, 30 and 27 go to `ModeCard` unchanged.
            ModeCard(rown, RadioactiveContent.UseNames[0], 25, () => JumpToPart(1));
            ModeCard(rown, RadioactiveContent.UseNames[1], 26, () => JumpToPart(2));
            RectTransform rowmm = ModeRow(use);
            ModeCard(rowmm, RadioactiveContent.UseNames[2], 30, () => JumpToPart(3));
            ModeCard(rowmm, RadioactiveContent.UseNames[3], 27, () => JumpToPart(4));
            InfoText(use, "এছাড়া খাদ্য ও বীজ সংরক্ষণে আর কোনো কিছুর বয়স নির্ণয়েও তেজস্ক্রিয় আইসোটোপ ব্যবহার হয়।", 15f, CMuted, "More");

            RectTransform facts = HBox(info, 8f, TextAnchor.UpperLeft, "Facts");
            // Forcing the fact boxes to expand in height is done only on a `_fresh` build, like
            // the other layout settings in this file.
            if (_fresh) facts.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = true;
            for (int i = 0; i < 3; i++)
                SetText(MakeFact(facts, RadioactiveContent.FactLabels[i], CAccent, 22f).value, RadioactiveContent.FactValues[i]);

            _panes[0] = info.gameObject;
        }

        /// <summary>
        /// Header rows (called with `r` = -1) store nothing. Data rows store their background in
        /// `_tblRows[r]`, and every cell after the first in `_tblCells[r, c - 1]`. For example, row
        /// `r` = 1 with cell `c` = 2 goes to `_tblCells[1, 1]`.
        /// </summary>
        void TableRow(Transform parent, string[] cells, bool header, int r)
        {
            RectTransform row = UiRect(header ? "Header" : "Row", parent, true);
            var bg = Get<Image>(row.gameObject);
            // Sprite, colour and layout are set only when `_fresh` is true; otherwise the row
            // keeps the components it already has.
            if (_fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 3.5555556f;
                // The header background is fully transparent; data rows get a faint white band.
                bg.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, 0.03f);
                bg.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(row.gameObject);
                hl.padding = new RectOffset(8, 8, 6, 6);
                hl.spacing = 4f;
                hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = true;
                hl.childForceExpandHeight = false;
            }
            for (int c = 0; c < cells.Length; c++)
            {
                // Font size, colour and style: header cells are 13, muted and bold. The first data
                // column is 16, white and bold. The remaining data columns are 14, muted and
                // normal.
                var tx = Txt(row, cells[c], header ? 13f : (c == 0 ? 16f : 14f), header ? CMuted : (c == 0 ? Color.white : CMuted), header || c == 0 ? FontStyles.Bold : FontStyles.Normal, TextAlignmentOptions.Midline, "Cell");
                if (_fresh) { tx.lineSpacing = 0f; Flex(tx.gameObject, 1f); }
                if (!header && c > 0) _tblCells[r, c - 1] = tx;
            }
            if (!header) _tblRows[r] = bg;
        }

        /// <summary>
        /// One material is shared by the sparks and the motes, and each piece's alpha is later set
        /// through `TintColor`.
        /// </summary>
        Material SparkMat => Unlit("spark_white", Color.white, true, GlowTex, true);

        /// <summary>
        /// Creates `SparkCount` quads under one root, each inactive, with no shadows, and
        /// registered both as a billboard and as a `Spark` entry in the pool.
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
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                go.SetActive(false);
                _billboards.Add(go.transform);
                _sparks.Add(new Spark { t = go.transform, r = mr });
            }
        }

        /// <summary>
        /// The pool works as a ring. `_sparkNext` advances modulo the pool size, so with 4 sparks
        /// the slots are handed out 0, 1, 2, 3, 0, and a spark still alive is simply overwritten.
        /// The empty-pool check also prevents a modulo by zero.
        /// </summary>
        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            var s = _sparks[_sparkNext];
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true);
            s.t.localPosition = local;
            s.t.localScale = Vector3.one * size;
            s.v = vel;
            s.c = c;
            s.size = size;
            // Life is clamped to at least 0.05, so `max` is never zero when `StepSparks` divides
            // `life` by it.
            s.life = s.max = Mathf.Max(0.05f, life);
            s.drag = drag;
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            // Each spark gets a random direction, a speed between 40% and 100% of `speed`, and a
            // life between 60% and 100% of `life`.
            for (int i = 0; i < n; i++)
                Spawn(local, Random.onUnitSphere * (speed * Random.Range(0.4f, 1f)), c, size, life * Random.Range(0.6f, 1f), 0.96f);
        }

        /// <summary>
        /// Dead sparks are skipped. A spark is hidden on the step its life crosses zero and is then
        /// left untouched until `Spawn` reuses it.
        /// </summary>
        void StepSparks(float dt)
        {
            if (dt <= 0f) return;
            foreach (var s in _sparks)
            {
                if (s.life <= 0f) continue;
                s.life -= dt;
                if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
                s.t.localPosition += s.v * dt;
                // `drag` is the velocity factor per 1/60 s, and raising it to `dt * 60` keeps the
                // slowdown independent of frame rate. For example, drag 0.96 over dt = 1/30 gives
                // 0.96² ≈ 0.9216.
                s.v *= Mathf.Pow(s.drag, dt * 60f);
                float k = s.life / s.max;
                // As `k` falls from 1 to 0, the size shrinks from full to 40% and the alpha fades
                // to zero.
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * k));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(k * glowStrength)));
            }
        }

        void ClearSparks()
        {
            // Setting `life` to 0 makes `StepSparks` skip every spark. The `if (s.t)` test is
            // Unity's destroyed-object check.
            foreach (var s in _sparks) { s.life = 0f; if (s.t) s.t.gameObject.SetActive(false); }
        }

        /// <summary>
        /// The fixed seed 17 makes every build place the motes the same way. `R(a, h)` returns a
        /// uniform value between `a` and `h`. Each mote gets a home inside ±`box` around `center`,
        /// plus a random drift amplitude, phase, speed, size and alpha. Its starting alpha is half
        /// of `a`.
        /// </summary>
        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            var root = Node("Motes", _view, false).transform;
            System.Random rng = new System.Random(17);
            float R(float a, float h) => a + (float)rng.NextDouble() * (h - a);
            for (int i = 0; i < count; i++)
            {
                var go = Node("Mote", root, false);
                Get<MeshFilter>(go).sharedMesh = QuadMesh;
                var mr = Get<MeshRenderer>(go);
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _billboards.Add(go.transform);
                Color tc = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                var m = new Mote
                {
                    t = go.transform,
                    r = mr,
                    c = tc,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f),
                    sp = R(0.15f, 0.45f),
                    size = R(0.04f, 0.12f),
                    a = R(0.15f, 0.45f),
                };
                go.transform.localPosition = m.home;
                go.transform.localScale = Vector3.one * m.size;
                TintColor(mr, new Color(tc.r, tc.g, tc.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }

        /// <summary>
        /// Takes absolute time rather than a delta, so each mote's position depends only on `t`.
        /// Different sine and cosine rates on each axis make it wander around its home.
        /// </summary>
        void StepMotes(float t)
        {
            foreach (var m in _motes)
            {
                if (!m.t) continue;
                float ph = t * m.sp + m.ph;
                m.t.localPosition = m.home + new Vector3(Mathf.Sin(ph) * m.amp.x, Mathf.Sin(ph * 0.7f + 1.3f) * m.amp.y, Mathf.Cos(ph * 0.9f) * m.amp.z);
                // The pulse swings between 0.1 and 1.0 and multiplies the mote's own alpha.
                float pulse = 0.55f + 0.45f * Mathf.Sin(ph * 3.1f);
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * pulse * glowStrength));
            }
        }

        /// <summary>
        /// The physics scales with the content size, which is floored at 1. For example, `spanY` =
        /// 2 gives gravity 2.2 and terminal speed 0.84. All pieces start in a small cluster at 82%
        /// of `spanY` above the local origin.
        /// </summary>
        void Celebrate(Vector3 at)
        {
            if (!Application.isPlaying) return;
            ContentExtents(out float spanX, out float spanY);
            spanX = Mathf.Max(1f, spanX);
            spanY = Mathf.Max(1f, spanY);
            float ext = Mathf.Max(spanX, spanY);
            _cfGravity = spanY * 1.1f;
            _cfTerminal = spanY * 0.42f;
            _cfFlutter = spanX * 0.06f;
            Vector3 top = new Vector3(0f, spanY * 0.82f, 0f);
            foreach (var p in _confetti)
            {
                p.t.gameObject.SetActive(true);
                p.t.localPosition = top + Random.insideUnitSphere * ext * 0.04f;
                if (p.spark)
                {
                    // Glints fly out in a random direction at 0.25 to 0.6 × `ext` and live 0.4 to
                    // 0.7 s.
                    p.v = Random.onUnitSphere * ext * (0.25f + Random.value * 0.35f);
                    p.max = p.life = 0.4f + Random.value * 0.3f;
                    p.size = Vector3.one * ext * (0.07f + Random.value * 0.05f);
                    p.t.localScale = p.size;
                }
                else
                {
                    // Paper pieces get a horizontal speed of ±1.05 × `spanX` and are thrown upward
                    // at 0.135 to 0.81 × `spanY`, with a small depth spread. They spin 240 to 620
                    // degrees per second in a random direction, live 3.4 to 4.6 s, and are 0.024
                    // to 0.036 × `ext` wide with a height of 50% to 70% of the width.
                    p.v = new Vector3(Random.Range(-1f, 1f) * spanX * 1.05f, Random.Range(0.15f, 0.9f) * spanY * 0.9f, Random.Range(-0.4f, 0.4f) * ext * 0.2f);
                    p.axis = Random.onUnitSphere;
                    p.spin = Random.Range(240f, 620f) * (Random.value < 0.5f ? -1f : 1f);
                    p.phase = Random.value * 6.283f;
                    p.sway = 0.5f + Random.value * 1.0f;
                    p.max = p.life = 3.4f + Random.value * 1.2f;
                    float w = ext * (0.024f + Random.value * 0.012f);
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
            // Computed once per step and shared by every paper piece: horizontal velocity loses
            // about 1.3 of its value per second, exponentially.
            float damp = Mathf.Exp(-dt * 1.3f);
            foreach (var p in _confetti)
            {
                if (p.life <= 0f) continue;
                p.life -= dt;
                if (p.spark)
                {
                    p.t.localPosition += p.v * dt;
                    p.v *= Mathf.Exp(-dt * 4f);
                    // The clamp is needed because `life` goes slightly negative on the final step.
                    // Glints shrink to 30% of their size and fade with k².
                    float k = Mathf.Clamp01(p.life / p.max);
                    p.t.localScale = p.size * (0.3f + 0.7f * k);
                    TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, k * k * glowStrength));
                    if (p.life <= 0f) p.t.gameObject.SetActive(false);
                    continue;
                }
                p.v.y -= _cfGravity * dt;
                p.v.x *= damp;
                p.v.z *= damp;
                // Once a piece falls faster than terminal speed, its vertical velocity eases
                // toward −`_cfTerminal` at rate 5 per second instead of being cut off sharply.
                if (p.v.y < -_cfTerminal) p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                p.phase += dt * (2.6f + p.sway * 1.6f);
                Vector3 flutter = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * 0.8f)) * (p.sway * _cfFlutter);
                // The flutter weight is zero while a piece rises and reaches full strength at
                // terminal speed. For example, v.y = −0.42 with terminal 0.84 gives half flutter.
                p.t.localPosition += (p.v + flutter * Mathf.Clamp01(-p.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;
                p.t.localRotation = p.rot;
                // The scale stays full until the last 0.7 s of life and then shrinks smoothly to
                // zero.
                float kk = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / 0.7f));
                p.t.localScale = new Vector3(p.size.x * kk, p.size.y * kk, 1f);
                if (p.life <= 0f) p.t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Two materials are built, keyed by the foil flag. Each property is set only if the shader
        /// has it. `_Cull` = 0 is Unity's CullMode.Off, so both faces of the confetti quad are
        /// drawn.
        /// </summary>
        Material ConfettiPaper(bool foil) => Persist<Material>(foil ? "mat_confetti_foil" : "mat_confetti_paper", () =>
        {
            Material m = LitBase();
            m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
            SetColor(m, Color.white);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", foil ? 0.75f : 0f);
            if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
            m.doubleSidedGI = true;
            return m;
        });

        /// <summary>
        /// Fills `_confetti` with 56 paper pieces followed by 10 glints, 66 pieces in all, each
        /// inactive until `Celebrate` runs.
        /// </summary>
        void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view, false).transform;
            string[] palette = {
                "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc"
            };
            for (int i = 0; i < 56; i++)
            {
                Color base_ = Hex(palette[i % palette.Length], 1f);
                // Every fifth piece (i = 0, 5, 10, …) is foil, and its colour alternates by
                // parity: i = 0 takes the first foil colour, i = 5 the second.
                bool foil = (i % 5 == 0);
                if (foil) base_ = (i % 2 == 0) ? Hex("f2c94c", 1f) : Hex("e3e8ef", 1f);
                var bar = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one, false);
                bar.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                bar.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = bar.transform, r = bar, c = base_ });
            }
            for (int i = 0; i < 10; i++)
            {
                // Glints 0, 3, 6 and 9 use the alternate colour; the other six are white.
                Color base_ = (i % 3 == 0) ? Hex("ffe9a8", 1f) : Color.white;
                var dot = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(base_), Vector3.one, false);
                dot.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                dot.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = dot.transform, r = dot, c = base_, spark = true });
            }
        }

        void ClearConfetti()
        {
            // Zeroing each life makes `StepConfetti` skip every piece until the next `Celebrate`.
            foreach (var p in _confetti) { p.life = 0f; if (p.t) p.t.gameObject.SetActive(false); }
        }

        /// <summary>
        /// Sets `_pMat` and `_nMat`, which `MakeNucleus` and `ResetNucleus` assign to the nucleon
        /// balls.
        /// </summary>
        void NucleonMats()
        {
            _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012", 1f) * 0.6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.1f, Hex("101420", 1f) * 0.6f);
        }

        /// <summary>
        /// Places `a` points inside a ball of radius r0 × 1.15 × ∛a; for example, a = 8 and r0 = 1
        /// gives 2.3. Directions follow a Fibonacci sphere: the polar angle is evenly spread in
        /// cosine and the azimuth steps by π(1 + √5) for each point. If `a` ≤ 0 the list is empty;
        /// `Max(a, 1)` only guards the cube root.
        /// </summary>
        static List<Vector3> Slots(int a, float r0)
        {
            var list = new List<Vector3>();
            float Rr = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (int i = 0; i < a; i++)
            {
                float f = Mathf.Acos(1f - 2f * (i + 0.5f) / a), th = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                // The cube root of a golden-ratio step of i makes the points fill the ball at even density rather
                // than crowding the centre. A single nucleon (a == 1) sits at the origin.
                float d = a == 1 ? 0f : Rr * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                list.Add(d * new Vector3(Mathf.Sin(f) * Mathf.Cos(th), Mathf.Cos(f), Mathf.Sin(f) * Mathf.Sin(th)));
            }
            return list;
        }

        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var list = new List<Nucleon>();
            var slots = Slots(count, r);
            for (int k = 0; k < count; k++)
            {
                // This spreads the protons evenly along the slot order. Slot k is a proton when
                // floor((k + 1)p / count) rises. With 2 protons and count 4, that gives N, P, N,
                // P. When 0 ≤ protons ≤ count, exactly `protons` balls are protons.
                bool isP = Mathf.FloorToInt((k + 1f) * protons / count) > Mathf.FloorToInt(k * (float)protons / count);
                // The "Proton " and "Neutron " name prefixes are what `ResetNucleus` reads back to
                // restore each ball's type.
                MeshRenderer mr = Ball(parent, (isP ? "Proton " : "Neutron ") + (k + 1).ToString("00"), r, () => isP ? _pMat : _nMat, true);
                mr.transform.localPosition = slots[k];
                list.Add(new Nucleon { r = mr, home = slots[k], p = isP, ph = k * 1.7f });
            }
            return list;
        }

        /// <summary>
        /// Restores every surviving nucleon: its type (from its name), visibility, home position
        /// and base tint. The scale r × 2 makes `r` the ball's radius.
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
                Tint(n.r, n.p ? CProton : CNeutron, n.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f);
            }
        }

        void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (var n in list)
            {
                if (!n.r || n.gone) continue;
                // Uses absolute time with rates 9, 11 and 7 on the three axes, plus each nucleon's
                // own phase offset, so neighbouring balls do not move together.
                n.r.transform.localPosition = n.home + new Vector3(Mathf.Sin(t * 9f + n.ph), Mathf.Cos(t * 11f + n.ph), Mathf.Sin(t * 7f + n.ph * 2f)) * amp;
                if (n.flash > 0f)
                {
                    // A flash fades at 1.4 per second, so a flash of 1 lasts about 0.71 s.
                    // Meanwhile the emission eases from the base colour toward a brighter one.
                    n.flash = Mathf.Max(0f, n.flash - dt * 1.4f);
                    Color baseE = n.p ? Hex("5a0012", 1f) * 0.6f : Hex("101420", 1f) * 0.6f;
                    Tint(n.r, n.p ? CProton : CNeutron, Color.Lerp(baseE, Hex("ff2b55", 1f) * 2.2f, n.flash));
                }
            }
        }

        /// <summary>
        /// Uniform Catmull-Rom spline over the whole list, with `u` from 0 to 1 split evenly across
        /// the segments. For example, 4 points in open mode give 3 segments, and u = 0.5 gives s =
        /// 1.5, i = 1, t = 0.5, halfway between p[1] and p[2].
        /// </summary>
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // Open curves repeat their end points by clamping. Closed curves wrap, with negative
            // indices handled too: k = −1 and n = 4 gives 3.
            Vector3 P(int k) => closed ? p[((k % n) + n) % n] : p[Mathf.Clamp(k, 0, n - 1)];
            if (n == 0) return Vector3.zero;
            if (n == 1) return p[0];
            int segs = closed ? n : n - 1;
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float s = u * segs;
            // The cap keeps u = 1 in the last segment with t = 1, so the curve ends exactly on its
            // final point.
            int i = Mathf.Min(Mathf.FloorToInt(s), segs - 1);
            float t = s - i;
            Vector3 p0 = P(i - 1), p1 = P(i), p2 = P(i + 1), p3 = P(i + 2);
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        /// <summary>
        /// Builds seg + 1 rings of sides + 1 vertices, duplicating the seam so each ring's last
        /// vertex sits on its first. The radius blends from `r0` to `r1` along the tube. Each
        /// ring's frame comes from the previous ring to limit twisting. Normals are the unit radial
        /// offsets, and 32-bit indices allow more than 65,535 vertices.
        /// </summary>
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg = 24, int sides = 8, bool closed = false)
        {
            var v = new List<Vector3>();
            var nm = new List<Vector3>();
            var tr = new List<int>();
            Vector3 prev = Vector3.up;
            for (int i = 0; i <= seg; i++)
            {
                float u = i / (float)seg;
                Vector3 q = Spline(pts, u, closed);
                // The tangent is a central difference over ±0.01 of `u`, clamped at the ends of an
                // open curve. The next line replaces it with a wrapped difference for closed
                // curves.
                Vector3 dNext = Spline(pts, Mathf.Min(1f, u + 0.01f), closed) - Spline(pts, Mathf.Max(0f, u - 0.01f), closed);
                if (closed) dNext = Spline(pts, u + 0.01f, true) - Spline(pts, u - 0.01f, true);
                Vector3 t = dNext.sqrMagnitude > 1e-10f ? dNext.normalized : Vector3.up;
                // Removes the tangent component from the previous normal. If the result is nearly
                // zero, a fixed axis not parallel to the tangent is used instead.
                Vector3 bn = Vector3.Cross(t, Vector3.Cross(prev, t));
                if (bn.sqrMagnitude < 1e-6f) bn = Vector3.Cross(t, Mathf.Abs(t.y) < 0.9f ? Vector3.up : Vector3.right);
                bn.Normalize();
                prev = bn;
                Vector3 bm = Vector3.Cross(t, bn);
                float rr = Mathf.Lerp(r0, r1, u);
                for (int j = 0; j <= sides; j++)
                {
                    float a = j / (float)sides * Mathf.PI * 2f;
                    Vector3 o = bn * Mathf.Cos(a) + bm * Mathf.Sin(a);
                    v.Add(q + o * rr);
                    nm.Add(o);
                }
            }
            for (int i = 0; i < seg; i++)
                for (int j = 0; j < sides; j++)
                {
                    // `a` is a vertex on ring `i` and `b` the same column on ring `i + 1`. Each
                    // quad becomes two triangles; for example, with 8 sides, i = 1 and j = 0 give
                    // a = 9 and b = 18.
                    int a = i * (sides + 1) + j, b = a + sides + 1;
                    tr.Add(a); tr.Add(b); tr.Add(a + 1);
                    tr.Add(a + 1); tr.Add(b); tr.Add(b + 1);
                }
            var m = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(v);
            m.SetNormals(nm);
            m.SetTriangles(tr, 0);
            m.RecalculateBounds();
            return m;
        }
    }
}
