/*
 * Runs the reaction-direction activity, its heat mode, and the particle effects the lab uses.
 * UpdateDir is the per-frame step. In mode 1 it advances a reactor and ramps the heat graph and
 * thermometer until HeatDone sets the final result. Otherwise it moves molecules in a box, turns
 * close pairs into reactions, counts forward and backward events, and every half second samples,
 * graphs and posts one-time notes. DirUI works out the guide step and pointer again after these
 * changes, reading _drPick, _drMsgDone and _drHeatDone. Sparks and confetti are fixed pools built
 * once, reused by Spawn and Celebrate, and aged by StepSparks and StepConfetti; motes and nucleus
 * slots are laid out once from stored values.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    public partial class ReactionLab
    {
        /// <summary>
        /// Ends a heat run: draws the graph at its end point, sets the thermometer to _drTarget,
        /// and shows the sign and magnitude of dh for the HT entry at _drHi.
        /// </summary>
        private void HeatDone()
        {
            var h = HT[_drHi];
            // Set before DirUI at the end, so the guide moves to its last step instead of pointing
            // back at the play button.
            _drHeatDone = true;
            HeatGraph(1f);
            SetThermo(_drTh, _drTarget);
            // Only the sign is taken here; the magnitude is printed from Mathf.Abs, so a dh of
            // -92.3 shows as the minus sign followed by the formatted 92.3.
            var sign = h.dh > 0 ? "+" : "−";
            SetTitle(h.n + " · " + (h.ex ? "তাপোৎপাদী" : "তাপহারী"), h.ex ? Hex("ff8787") : Hex("74c0fc"));
            ShowTip("ΔH = " + sign + ReactionContent.Bn(Mathf.Abs(h.dh), "0.##") + " kJ");
            Note(_drMsg, h.ex
                ? "<b>তাপোৎপাদী বিক্রিয়া!</b> তাপ বেরিয়ে এলো, থার্মোমিটার উঠল। উৎপাদের শক্তি বিক্রিয়কের চেয়ে কম, তাই ΔH <b>ঋণাত্মক</b> (" + ReactionContent.Bn(Mathf.Abs(h.dh), "0.##") + " kJ)।"
                : "<b>তাপহারী বিক্রিয়া!</b> তাপ শোষিত হলো, থার্মোমিটার নামল। উৎপাদের শক্তি বেশি, তাই ΔH <b>ধনাত্মক</b> (+" + ReactionContent.Bn(h.dh, "0.##") + " kJ)। এটা ঘটাতে বাইরে থেকে শক্তি দিতে হয়।");
            Burst(new Vector3(-0.7f, 0f, 0f), h.ex ? Hex("ff922b") : Hex("74c0fc"), 26, 2.2f, 0.18f, 0.8f);
            DirUI();
        }

        // ================================================================ flow per mode

        private void DirUI()
        {
            // The ask card counts as answered once _drPick holds DrAskKey; until then both modes
            // keep their guide on the first step.
            var askDone = _drPick.ContainsKey(DrAskKey);

            if (_drMode == 0)
            {
                ShowActions(_drRestart);
                string[] steps = { "ওপরের প্রশ্নের উত্তর দিন", "কিছুক্ষণ দেখুন, লেখচিত্রও দেখুন", "অন্য পরিস্থিতি বাছুন" };
                // Maps the scenario index to the note key that UpdateDir records: 0 to hi, 1 to
                // hi2, 2 to cao, and anything higher to cac. Step 2 waits until that key is in
                // _drMsgDone.
                var scKey = _drSc == 0 ? "hi" : _drSc == 1 ? "hi2" : _drSc == 2 ? "cao" : "cac";
                // Direction mode points at the first three answers, heat mode at the first two.
                // Once the note is done, it points to the next scenario pill, wrapping from the
                // last index to 0.
                if (!askDone) { Guide(steps, 0); PointPanel(AskTargets(_drAsk, 3)); }
                else if (!_drMsgDone.Contains(scKey)) { Guide(steps, 1); PointPanel(_drGraphBox); }
                else { Guide(steps, 2); var nxt = (_drSc + 1) % DrScen.Length; PointPanel(ChoiceAt(_drScPills, nxt)); }
            }
            else
            {
                ShowActions(_drPlay, _drHReset);
                SetPillText(_drPlay, _drHeatDone ? "আবার ঘটান" : "বিক্রিয়া ঘটান");
                string[] steps = { "ওপরের প্রশ্নের উত্তর দিন", "\"বিক্রিয়া ঘটান\" চাপুন", "অন্য বিক্রিয়া বাছুন" };
                if (!askDone) { Guide(steps, 0); PointPanel(AskTargets(_drAsk, 2)); }
                else if (!_drHeatDone)
                {
                    Guide(steps, 1);
                    // A null reactor falls through to pointing at the play button; a running one
                    // gets PointAll(null, null) instead.
                    if (_drR != null && _drR.Running) PointAll(null, null); else Point(_drPlay);
                }
                else { Guide(steps, 2); PointPanel(ChoiceAt(_drHtPills, (_drHi + 1) % HT.Length)); }
            }
            UpdateBadge();
        }

        // The first n answer buttons of the given ask card.
        private static RectTransform[] AskTargets(Ask a, int n)
        {
            // Returns an empty array for a null card. The loop stops at n or the option count,
            // whichever is smaller, and skips options without a button, so the result can be
            // shorter than n.
            var list = new List<RectTransform>();
            if (a != null)
                for (var i = 0; i < n && i < a.opts.Count; i++)
                    if (a.opts[i].button) list.Add((RectTransform)a.opts[i].button.transform);
            return list.ToArray();
        }

        private void UpdateDir(float dt)
        {
            // _clock, not dt, drives the aura pulse and the flame.
            var now = _clock;
            // Heat mode only advances the reactor and its visuals, then returns before the
            // molecule simulation below.
            if (_drMode == 1)
            {
                ReactorUpdate(_drR, dt);
                if (_drR.Running)
                {
                    // Maps reactor time to a 0–1 ramp that starts at 0.8 s and spans 1.8 s. At t =
                    // 1.7, k = 0.5, so with a target of 45 the thermometer reads 25 + 20 × 0.5 =
                    // 35.
                    float k = Mathf.Clamp01((_drR.t - 0.8f) / 1.8f);
                    HeatGraph(k);
                    SetThermo(_drTh, 25f + (_drTarget - 25f) * k);
                }
                var rc = HT[_drHi].ex ? CHot : CCold;
                // Aura alpha pulses between 0.10 and 0.40 while running, holds at 0.12 after the
                // run, and is 0 before it; glowStrength scales all three.
                float a = _drR.Running ? 0.25f + 0.15f * Mathf.Sin(now * 8f) : _drHeatDone ? 0.12f : 0f;
                TintColor(_drAuraR, new Color(rc.r, rc.g, rc.b, a * glowStrength));
                return;
            }

            StepFlame(_drFlame, dt, now);
            // Zero or negative dt stops here, after the flame has stepped, so molecules, reactions
            // and sampling all freeze.
            if (dt <= 0f) return;
            _drRun += dt;

            // drift inside the box
            foreach (var m in _drP)
            {
                if (m.dead || m.stat) continue;
                // DrLim gives per-axis half extents from m.r. A position past one of them is
                // clamped to that wall, and that velocity component is reversed.
                var hb = DrLim(m.r);
                var p = m.m.g.localPosition + m.v * dt;
                m.m.g.Rotate(dt * 86f, dt * 69f, 0f, Space.Self);
                for (var a = 0; a < 3; a++)
                {
                    if (Mathf.Abs(p[a]) <= hb[a]) continue;
                    // In scenario 2 only, a CO2 crossing the top wall is neither clamped nor
                    // reflected, so it keeps rising until the removal check below.
                    if (a == 1 && p.y > 0f && _drSc == 2 && m.sp == "CO2") continue; // CO₂ escapes
                    p[a] = Mathf.Sign(p[a]) * hb[a];
                    var vv = m.v; vv[a] *= -1f; m.v = vv;
                }
                m.m.g.localPosition = p;
            }
            // Escaped CO2 is removed once it is above y 2.5; this runs only in scenario 2, the one
            // case that lets CO2 pass the top wall.
            if (_drSc == 2)
                foreach (var m in _drP) if (!m.dead && m.sp == "CO2" && m.m.g.localPosition.y > 2.5f) DrRemove(m);

            // n is read once, so the pair pass covers only the entries present when it starts.
            // Dead entries stay in the list until the RemoveAll below, which keeps indices stable
            // through both passes.
            int n = _drP.Count;
            for (int i = 0; i < n; i++)
            {
                var pa = _drP[i]; if (pa.dead) continue;
                for (int j = i + 1; j < n; j++)
                {
                    // pa is checked again because DrRemove may already have run on it for an
                    // earlier j.
                    var pb = _drP[j]; if (pb.dead || pa.dead) continue;
                    // Pairs farther apart than 0.75 (0.5625 squared) cannot react.
                    if ((pa.m.g.localPosition - pb.m.g.localPosition).sqrMagnitude > 0.75f * 0.75f) continue;
                    // Species are joined in ordinal order, so an I2 and an H2 give the key H2+I2
                    // whichever one is pa.
                    var key = string.CompareOrdinal(pa.sp, pb.sp) < 0 ? pa.sp + "+" + pb.sp : pb.sp + "+" + pa.sp;
                    // Chances are per pair per frame while in range: 0.18 to form HI, 0.035 to
                    // split two HI, and 0.2 for CaO with CO2, the last only in scenario 3.
                    if (key == "H2+I2" && Random.value < 0.18f)
                    {
                        var at = pa.m.g.localPosition;
                        DrRemove(pa); DrRemove(pb);
                        // The second product is offset 0.3 on x so the two new molecules do not
                        // start on the same point.
                        DrAdd("HI", at); DrAdd("HI", at + new Vector3(0.3f, 0f, 0f));
                        _drFwd++;
                        // _drView converts the box-local point into the view space that Burst is
                        // given.
                        Burst(_drView(at), Hex("a78bfa"), 8, 1f, 0.1f, 0.4f);
                    }
                    else if (key == "HI+HI" && Random.value < 0.035f)
                    {
                        var at = pa.m.g.localPosition;
                        DrRemove(pa); DrRemove(pb);
                        DrAdd("H2", at); DrAdd("I2", at + new Vector3(0.3f, 0f, 0f));
                        _drBwd++;
                        Burst(_drView(at), Hex("4dabf7"), 8, 1f, 0.1f, 0.4f);
                    }
                    else if (key == "CaO+CO2" && _drSc == 3 && Random.value < 0.2f)
                    {
                        // The new CaCO3 takes the CaO's position, whichever of the pair it was.
                        var at = (pa.sp == "CaO" ? pa : pb).m.g.localPosition;
                        DrRemove(pa); DrRemove(pb);
                        DrAdd("CaCO3", at, true);
                        _drBwd++;
                    }
                }
            }

            // Decomposition runs in scenarios 2 and 3 with chance dt × 0.22 per CaCO3 per frame,
            // about 0.22 per second; at dt = 1/60 that is roughly 0.0037 each frame.
            if (_drSc >= 2)
                for (int i = _drP.Count, k = 0; k < i; k++)
                {
                    var m = _drP[k];
                    if (!m.dead && m.sp == "CaCO3" && Random.value < dt * 0.22f)
                    {
                        var at = m.m.g.localPosition;
                        DrRemove(m);
                        DrAdd("CaO", at, true);
                        // The CO2 starts 0.5 higher with an upward speed of 1.5 and random
                        // sideways drift, so in scenario 2 it heads for the open top.
                        DrAdd("CO2", at + new Vector3(0f, 0.5f, 0f)).v = new Vector3(Rnd(-0.5f, 0.5f), 1.5f, Rnd(-0.5f, 0.5f));
                        _drFwd++;
                        Burst(_drView(at), Hex("ffd43b"), 8, 1f, 0.1f, 0.4f);
                    }
                }
            // Removes everything marked dead during the drift, escape, reaction and decomposition
            // steps.
            _drP.RemoveAll(m => m.dead);

            _drAcc += dt;
            // Sampling, the graph and the counter tip run at most once per 0.5 s of accumulated
            // dt; any remainder is dropped when _drAcc resets to 0.
            if (_drAcc < 0.5f) return;
            _drAcc = 0f;
            DrSample();
            DrGraph();
            ShowTip("সম্মুখমুখী (→): <b>" + ReactionContent.Bn(_drFwd) + "</b> বার · পশ্চাৎমুখী (←): <b>" + ReactionContent.Bn(_drBwd) + "</b> বার");

            // Each note fires once, because Add doubles as the test: a key already in _drMsgDone
            // adds nothing and the block is skipped. The two HI scenarios also need more than 14 s
            // of run time. DirUI follows so the guide can advance.
            if (_drSc < 2 && _drRun > 14f && _drMsgDone.Add(_drSc == 0 ? "hi" : "hi2"))
            {
                Note(_drMsg, _drSc == 0
                    ? "<b>উভমুখী বিক্রিয়া!</b> অনেকক্ষণ পরও H<sub>2</sub>, I<sub>2</sub> আর HI তিনটাই আছে। HI তৈরি হচ্ছে, আবার ভেঙেও যাচ্ছে। এবার \"শুধু HI দিয়ে শুরু\" বেছে দেখুন।"
                    : "<b>পশ্চাৎমুখী বিক্রিয়াও চলে!</b> শুধু HI দিয়ে শুরু করলেও কিছু H<sub>2</sub> আর I<sub>2</sub> তৈরি হলো। H<sub>2</sub> + I<sub>2</sub> <voffset=0.16em>→</voffset><space=-0.95em><voffset=-0.2em>←</voffset> 2HI");
                DirUI();
            }
            // Scenario 2 ends once no CaCO3 and no CO2 remain, that is, when all the CO2 has left;
            // it has no time condition.
            if (_drSc == 2 && DrCount("CaCO3") == 0 && DrCount("CO2") == 0 && _drMsgDone.Add("cao"))
            {
                Note(_drMsg, "<b>একমুখী বিক্রিয়া!</b> সব CO<sub>2</sub> পাত্র থেকে বেরিয়ে গেছে, পড়ে আছে শুধু CaO (চুন)। আর CaCO<sub>3</sub> হওয়ার উপায় নেই।");
                DirUI();
            }
            if (_drSc == 3 && _drRun > 14f && _drMsgDone.Add("cac"))
            {
                Note(_drMsg, "<b>শর্ত বদলালে দিকও বদলায়!</b> ঢাকনা বন্ধ থাকলে CO<sub>2</sub> আটকে থাকে, কিছু CaO আবার CaCO<sub>3</sub> হয়ে যায়। আসলে সব বিক্রিয়াই উভমুখী, কোনোটায় পশ্চাৎমুখী অংশ এত কম যে একমুখী মনে হয়।");
                DirUI();
            }
        }

        /// <summary>
        /// Box-local to world space through _drMols, then world into _view's local space.
        /// </summary>
        private Vector3 _drView(Vector3 boxLocal) => _view.InverseTransformPoint(_drMols.TransformPoint(boxLocal));

        private string DirBadge()
        {
            // Heat mode labels with the n of the selected HT entry. Direction mode names the first
            // pair for scenarios 0 and 1, and the carbonate for 2 and above.
            if (_drMode != 0) return "বিক্রিয়ায় তাপ · " + HT[_drHi].n;
            return "বিক্রিয়ার দিক · " + (_drSc < 2 ? "H<sub>2</sub> + I<sub>2</sub>" : "CaCO<sub>3</sub>");
        }

        // ================================================================ panels

        private void BuildDirControls(Transform content)
        {
            // Builds the direction panel; its root goes into slot 1 of _ctrlRoots, matching pane
            // slot 1 set in BuildDirInfo.
            var p = VBox(content, 10f, "Direction Panel");
            _drModes = Modes(p, new[] { "বিক্রিয়ার দিক", "বিক্রিয়ায় তাপ" }, SetDrMode);
            _drScPills = Choices(p, "পরিস্থিতি বাছুন", DrScen, 17f, DrLoad, out _drScBox);
            var hn = new string[HT.Length];
            for (int i = 0; i < HT.Length; i++) hn[i] = HT[i].n;
            _drHtPills = Choices(p, "বিক্রিয়া বাছুন", hn, 17f, HeatLoad, out _drHtBox);
            _drAsk = MakeAsk(p, "Ask Card", 3, DirPick);
            NoteCard(p, out _drMsg);
            Pause(p);
            // The lambda reads _drSc at click time, so restart reloads whichever scenario is
            // current then.
            _drRestart = ActionButton("আবার শুরু", () => DrLoad(_drSc));
            _drPlay = ActionButton("বিক্রিয়া ঘটান", HeatPlay);
            _drHReset = ActionButton("আবার শুরু", HeatReset);
            _ctrlRoots[1] = p.gameObject;
        }

        private void BuildDirInfo(Transform content)
        {
            var p = VBox(content, 12f, "Direction Info");
            InfoHeader(p, "৭.২.১ – ৭.২.২ · বিক্রিয়ার দিক ও তাপ", ReactionContent.PartTags[1], "একমুখী না উভমুখী? তাপ দেয় না নেয়?");

            var intro = InfoBlock(p, "Intro");
            _drBody = InfoText(intro, "<b>একমুখী বিক্রিয়ায়</b> (→) উৎপাদ আর বিক্রিয়কে ফেরে না। <b>উভমুখী বিক্রিয়ায়</b> (<voffset=0.16em>→</voffset><space=-0.95em><voffset=-0.2em>←</voffset>) সম্মুখমুখী আর পশ্চাৎমুখী দুটোই একসাথে চলে।", 18f, CInk, "Body");

            _drGraphBox = Block(p, "Count Graph", "অণুর সংখ্যা বনাম সময়");
            var leg = Flow(_drGraphBox, 12f, 4f, "Legend");
            // Cleared first so a rebuild does not keep old legend labels; three are then created
            // with empty text.
            _drLegend.Clear();
            for (int i = 0; i < 3; i++) _drLegend.Add(Txt(leg, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Legend Item"));
            _drGraph = MakeGraph(_drGraphBox, "Graph", 170f);
            Txt(_drGraphBox, "সময় →", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Axis");

            _drEnergyBox = Block(p, "Energy Graph", "শক্তি চিত্র");
            _drEnergy = MakeGraph(_drEnergyBox, "Graph", 190f);
            _drReText = GraphText(_drEnergy, "Reactant", 14f, CMuted);
            _drPrText = GraphText(_drEnergy, "Product", 14f, CMuted);
            _drDhText = GraphText(_drEnergy, "Delta H", 16f, CInk);
            _drEnergyCap = InfoText(_drEnergyBox, "", 15f, CMuted, "Caption");

            var next = Block(p, "Next Question", "পরের প্রশ্ন");
            InfoText(next, "অনেক বিক্রিয়ায় ইলেকট্রন এক পরমাণু থেকে আরেক পরমাণুতে যায়। কে দেয়, কে নেয়? \"জারণ-বিজারণ\" অংশে দেখুন।", 17f, CMuted, "Body");

            _panes[1] = p.gameObject;
        }

        private Material SparkMat
        {
            // Fetched through Unlit on every read, using a fixed name, white, and GlowTex.
            get { return Unlit("spark_white", Color.white, true, GlowTex, true); }
        }

        private void BuildSparks()
        {
            // A pool of SparkCount inactive quads under _view; Spawn reuses them, so this count
            // caps how many sparks show at once.
            _sparkRoot = Node("Sparks", _view, false).transform;
            for (var i = 0; i < SparkCount; i++)
            {
                var go = Node("Spark", _sparkRoot, false);
                var mf = Get<MeshFilter>(go);
                var mr = Get<MeshRenderer>(go);
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = SparkMat;
                // Sparks/motes are flat additive billboards: no shadows cast or received.
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
                go.SetActive(false);
                _billboards.Add(go.transform);
                _sparks.Add(new Spark { t = go.transform, r = mr });
            }
        }

        private void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            // Nothing happens with an empty pool or outside play mode.
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            var s = _sparks[_sparkNext];
            // Ring index: each call takes the next slot and wraps, so once every slot is in use
            // the oldest spark is reused even if it is still alive.
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true);
            s.t.localPosition = local;
            s.t.localScale = Vector3.one * size;
            s.v = vel;
            s.c = c;
            s.size = size;
            // Life is floored at 0.05 s, so StepSparks never divides by a zero max.
            s.life = s.max = Mathf.Max(0.05f, life);
            s.drag = drag;
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        private void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            for (var i = 0; i < n; i++)
                Spawn(local, Random.onUnitSphere * (speed * Random.Range(0.4f, 1f)), c, size, life * Random.Range(0.6f, 1f));
        }

        private void StepSparks(float dt)
        {
            if (dt <= 0f) return;
            foreach (var s in _sparks)
            {
                if (s.life <= 0f) continue;
                s.life -= dt;
                if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
                s.t.localPosition += s.v * dt;
                // Pow(drag, dt × 60) applies drag per 1/60 s, so slowing does not depend on frame
                // rate: at drag 0.96 and dt 1/30, velocity is scaled by 0.9216.
                s.v *= Mathf.Pow(s.drag, dt * 60f);
                var k = s.life / s.max;
                // Size shrinks linearly from full to 40% as life runs out, and alpha fades with k.
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * k));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(k * glowStrength)));
            }
        }

        private void ClearSparks()
        {
            foreach (var s in _sparks)
            {
                s.life = 0f;
                // s.t is tested because a destroyed Transform converts to false in Unity.
                if (s.t) s.t.gameObject.SetActive(false);
            }
        }

        // A soft dust of tiny glints around a subject.
        private void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            var root = Node("Motes", _view, false).transform;
            // Fixed seed 17, so every build lays the motes out the same way, independent of
            // UnityEngine.Random.
            var rng = new System.Random(17);
            // Returns a uniform float in [a, b).
            Func<float, float, float> R = (a, b) => a + (float)rng.NextDouble() * (b - a);
            for (var i = 0; i < count; i++)
            {
                var go = Node("Mote", root, false);
                Get<MeshFilter>(go).sharedMesh = QuadMesh;
                var mr = Get<MeshRenderer>(go);
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = ShadowCastingMode.Off; // see BuildSparks(): sparks/motes are shadow-caster-free
                _billboards.Add(go.transform);
                // The colour is the tint moved up to halfway toward white.
                var c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                var m = new Mote
                {
                    t = go.transform,
                    r = mr,
                    c = c,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f), sp = R(0.15f, 0.45f), size = R(0.04f, 0.12f), a = R(0.15f, 0.45f)
                };
                go.transform.localPosition = m.home;
                go.transform.localScale = Vector3.one * m.size;
                // Starting alpha is half of a until StepMotes takes over.
                TintColor(mr, new Color(c.r, c.g, c.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }

        private void StepMotes(float t)
        {
            foreach (var m in _motes)
            {
                if (!m.t) continue;
                // Each mote has its own speed and phase, and the three axes use different
                // frequencies and offsets, so they drift out of step.
                var f = t * m.sp + m.ph;
                m.t.localPosition = m.home + new Vector3(
                    Mathf.Sin(f) * m.amp.x,
                    Mathf.Sin(f * 0.7f + 1.3f) * m.amp.y,
                    Mathf.Cos(f * 0.9f) * m.amp.z);
                // The twinkle factor ranges from 0.10 to 1.00.
                var tw = 0.55f + 0.45f * Mathf.Sin(f * 3.1f);
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * tw * glowStrength));
            }
        }

        // One shared lit paper material per kind (paper or foil); base colour is
        // white and each piece gets its hue through Tint.
        private Material ConfettiPaper(bool foil)
        {
            // Persist is given one key per kind, with a factory that builds a white lit material.
            // The HasProperty checks skip settings the shader lacks.
            return Persist(
                foil ? "mat_confetti_foil" : "mat_confetti_paper",
                () =>
                {
                    var m = LitBase();
                    m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                    SetColor(m, Color.white);
                    if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
                    if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", foil ? 0.75f : 0f);
                    if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f); // Off: both faces shade
                    m.doubleSidedGI = true;
                    return m;
                });
        }

        // Pool of flat paper quads + additive spark glints, reused across
        // celebrations (no per-play Instantiate).
        private void BuildConfetti()
        {
            _confettiRoot = Node("Confetti FX", _view, false).transform;
            var palette = new[] { "f783ac", "ffd43b", "8ce99a", "74c0fc", "ffffff", "b197fc" };
            // SparkCount here is the local constant, not the spark-pool size. Of the 56 papers, i
            // % 5 == 0 picks 12 foil pieces: even i (0, 10 … 50) takes the gold hex and odd i (5,
            // 15 … 55) the silver.
            const int PaperCount = 56, SparkCount = 10, SparkEvery = 5; // 1 in 5 is gold/silver foil
            for (var i = 0; i < PaperCount; i++)
            {
                // Non-foil colours cycle through the six palette entries by index.
                var c = Hex(palette[i % palette.Length]);
                var foil = i % SparkEvery == 0;
                if (foil) c = (i % 2 == 0) ? Hex("f2c94c") : Hex("e3e8ef"); // gold or silver
                var mr = MeshObj(_confettiRoot, "Paper", QuadMesh, ConfettiPaper(foil), Vector3.one, false);
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c });
            }
            for (var i = 0; i < SparkCount; i++)
            {
                // Glints 0, 3, 6 and 9 use the first hex; the other six are white.
                var c = (i % 3 == 0) ? Hex("ffe9a8") : Color.white;
                var mr = MeshObj(_confettiRoot, "Glint", QuadMesh, Halo(c), Vector3.one, false);
                mr.shadowCastingMode = ShadowCastingMode.Off; // additive billboard: no shadow casting
                mr.gameObject.SetActive(false);
                _confetti.Add(new Piece { t = mr.transform, r = mr, c = c, spark = true });
            }
        }

        // Launch from near the top of the content, spread scaled by its visible extents.
        private void Celebrate(Vector3 at)
        {
            // Runs only in play mode. Every piece in the pool is launched again, including ones
            // still in flight.
            if (!Application.isPlaying) return;
            float halfW, halfH;
            ContentExtents(out halfW, out halfH);
            // Extents are floored at 1, so tiny or zero content still gets visible motion. With
            // halfW 4 and halfH 3, ext is 4, gravity is 3.3, terminal speed 1.26, flutter 0.24,
            // and the origin sits at y 2.46.
            halfW = Mathf.Max(1f, halfW); halfH = Mathf.Max(1f, halfH);
            var ext = Mathf.Max(halfW, halfH);
            // Gravity, terminal speed and flutter scale with the content extents.
            _cfGravity = halfH * 1.1f;
            _cfTerminal = halfH * 0.42f;
            _cfFlutter = halfW * 0.06f;
            var origin = new Vector3(0f, halfH * 0.82f, 0f);
            foreach (var p in _confetti)
            {
                p.t.gameObject.SetActive(true);
                // Start positions jitter within 4% of ext around the origin.
                p.t.localPosition = origin + Random.insideUnitSphere * ext * 0.04f;
                if (p.spark)
                {
                    p.v = Random.onUnitSphere * ext * Random.Range(0.25f, 0.6f); // burst outward, drag slows it
                    p.max = p.life = Random.Range(0.4f, 0.7f);
                    p.size = Vector3.one * ext * Random.Range(0.07f, 0.12f);
                    p.t.localScale = p.size;
                }
                else
                {
                    // Upward with a wide sideways spread; gravity arcs it back down.
                    p.v = new Vector3(Random.Range(-1f, 1f) * halfW * 1.05f,
                                      Random.Range(0.15f, 0.9f) * halfH * 0.9f,
                                      Random.Range(-0.4f, 0.4f) * ext * 0.2f);
                    p.axis = Random.onUnitSphere;
                    p.spin = Random.Range(240f, 620f) * (Random.value < 0.5f ? -1f : 1f);
                    p.phase = Random.value * 6.283f;
                    p.sway = Random.Range(0.5f, 1.5f);
                    // Paper lives for 3.4 s plus up to 1.2 s; sparks live only 0.4 to 0.7 s.
                    p.max = p.life = 3.4f + Random.value * 1.2f;
                    var wd = ext * Random.Range(0.024f, 0.036f);
                    p.size = new Vector3(wd, wd * Random.Range(0.5f, 0.7f), 1f);
                    p.rot = Random.rotation;
                    p.t.localRotation = p.rot;
                    p.t.localScale = p.size;
                    Tint(p.r, p.c, p.c * 0.08f);
                }
            }
        }

        private void StepConfetti(float dt)
        {
            if (dt <= 0f) return;
            // Horizontal drag factor exp(-1.3 dt) for this frame, independent of frame rate.
            var drag = Mathf.Exp(-dt * 1.3f);
            foreach (var p in _confetti)
            {
                if (p.life <= 0f) continue;
                p.life -= dt;
                if (p.spark)
                {
                    p.t.localPosition += p.v * dt;
                    p.v *= Mathf.Exp(-dt * 4f); // slows quickly then just hovers out the rest of its short life
                    // Sparks shrink to 30% and fade with the square of their remaining life.
                    var k = Mathf.Clamp01(p.life / p.max);
                    p.t.localScale = p.size * (0.3f + 0.7f * k);
                    TintColor(p.r, new Color(p.c.r, p.c.g, p.c.b, k * k * glowStrength));
                    if (p.life <= 0f) p.t.gameObject.SetActive(false);
                    continue;
                }
                p.v.y -= _cfGravity * dt;
                p.v.x *= drag; p.v.z *= drag; // gentle air drag
                // Past terminal speed, the fall is eased back toward it rather than snapped,
                // closing about 1 − exp(−5 dt) of the gap each frame.
                if (p.v.y < -_cfTerminal) p.v.y = Mathf.Lerp(p.v.y, -_cfTerminal, 1f - Mathf.Exp(-dt * 5f));
                p.phase += dt * (2.6f + p.sway * 1.6f);
                // Lateral flutter (x/z), faded in as the piece falls.
                var sway = new Vector3(Mathf.Cos(p.phase), 0f, Mathf.Sin(p.phase * 0.8f)) * (p.sway * _cfFlutter);
                // The flutter weight is fall speed as a fraction of terminal, clamped to 0–1, so a
                // rising piece does not sway and one at terminal speed sways fully.
                p.t.localPosition += (p.v + sway * Mathf.Clamp01(-p.v.y / Mathf.Max(0.01f, _cfTerminal))) * dt;
                p.rot = Quaternion.AngleAxis(p.spin * dt, p.axis) * p.rot;
                p.t.localRotation = p.rot;
                // Scale eases down to zero over the last 0.7 s of life; z scale stays 1.
                var gate = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(p.life / 0.7f));
                p.t.localScale = new Vector3(p.size.x * gate, p.size.y * gate, 1f);
                if (p.life <= 0f) p.t.gameObject.SetActive(false);
            }
        }

        private void ClearConfetti()
        {
            foreach (var p in _confetti)
            {
                p.life = 0f;
                if (p.t) p.t.gameObject.SetActive(false);
            }
        }

        private void NucleonMats()
        {
            // Sets the two fields that MakeNucleus's material callback chooses between.
            _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012") * 0.6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.1f, Hex("101420") * 0.6f);
        }

        // Fibonacci-sphere directions with cube-root radii, so the nucleons fill a ball evenly.
        private static List<Vector3> Slots(int a, float r0)
        {
            var s = new List<Vector3>();
            // The ball radius grows with the cube root of the count: a = 8 and r0 = 0.5 give 0.5 ×
            // 1.15 × 2 = 1.15.
            var scale = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (var i = 0; i < a; i++)
            {
                // Latitude is spaced evenly in cosine: for a = 8, i = 0 gives acos(0.875) near the
                // top and i = 7 gives acos(−0.875) near the bottom. th advances by π(1 + √5) per
                // step, which is the golden angle in the opposite direction modulo 2π.
                var phi = Mathf.Acos(1f - 2f * (i + 0.5f) / a);
                var th = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                // Cube-root radius keeps equal volume per nucleon; a linear radius would crowd the
                // centre. A single nucleon (a == 1) sits at the origin.
                // The radius fraction steps by the golden ratio conjugate, so it does not follow
                // the latitude order.
                var u = a == 1 ? 0f : scale * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                s.Add(u * new Vector3(Mathf.Sin(phi) * Mathf.Cos(th), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(th)));
            }
            return s;
        }

        private List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var l = new List<Nucleon>();
            var sl = Slots(count, r);
            for (var i = 0; i < count; i++)
            {
                // Spreads protons evenly: a nucleon is a proton when floor(i · protons / count)
                // steps up at i + 1. For protons 2 and count 4 the order is neutron, proton,
                // neutron, proton. When protons is at most count, the steps add up to exactly that
                // many protons.
                bool isP = Mathf.FloorToInt((i + 1f) * protons / count) > Mathf.FloorToInt(i * protons / (float)count);
                var m = Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"), r, () => isP ? _pMat : _nMat, true);
                m.transform.localPosition = sl[i];
                l.Add(new Nucleon { r = m, home = sl[i], p = isP, ph = i * 1.7f });
            }
            return l;
        }
    }
}
