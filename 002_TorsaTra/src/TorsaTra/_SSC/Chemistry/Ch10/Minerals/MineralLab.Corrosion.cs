/*
 * Runs two interactive lab stages of the mineral lesson. The first concentrates ore in one of
 * three modes: froth flotation, a magnetic belt or a washing table. The second shows rusting, as
 * nails in four test tubes and as four coated iron plates. UI refresh methods read shared fields
 * to set pills, labels, tips and notes, and per-frame Update methods turn those fields into grain
 * and speck positions or tints. The separation fraction _cnSep drives both the concentration
 * animations and the purity readout. In the rust stage, the day value _crDay drives reveal of the
 * guess and the rust level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch10.Minerals
{
    public partial class MineralLab
    {
        // ═══ খনিজ থেকে ধাতু নিষ্কাশন ══════════════════════════════════════════════════════════════════

        void ConcentrateUI()
        {
            // _cnMode indexes every per-mode array here: 0 is flotation, 1 the magnetic belt, 2
            // the table. Only the active mode's model is shown.
            if (_cnModes != null) for (int i = 0; i < 3; i++) SetPillOn(_cnModes[i], i == _cnMode);
            if (_cnFlot) _cnFlot.gameObject.SetActive(_cnMode == 0);
            if (_cnMag)  _cnMag.gameObject.SetActive(_cnMode == 1);
            if (_cnHyd)  _cnHyd.gameObject.SetActive(_cnMode == 2);
            // Flotation has an oil step and a shake step but no run button. The belt and table
            // modes hide the oil row and show the run button instead.
            if (_cnOil != null) _cnOil.button.transform.parent.gameObject.SetActive(_cnMode == 0);
            if (_cnRun != null) _cnRun.button.gameObject.SetActive(_cnMode != 0);
            SetPillDisabled(_cnOil, _cnOiled);
            // A non-negative _cnShakeT means a shake is in progress, so the shake pill stays
            // disabled until UpdateFlotation resets it to -1.
            SetPillDisabled(_cnShake, _cnShakeT >= 0f);
            SetPillText(_cnRun, _cnRunning ? "থামান" : (_cnMode == 1 ? "বেল্ট চালু করুন" : "পানি ছাড়ুন"));
            // Purity rises linearly with separation: _cnSep 0 gives 50%, 0.5 gives 72.5% and 1
            // gives 95%.
            SetMeter(_cnPure, 0.5f + 0.45f * _cnSep, MineralContent.Num(50f + 45f * _cnSep) + "%");
            if (_cnTube != null) TubeColor(_cnTube, _cnOiled ? Hex("cfe6ff", 0.5f) : CWater);
            string[] t = { "ফেনা ভাসমান পদ্ধতি", "চৌম্বকীয় পৃথকীকরণ", "হাইড্রোলাইটিক পদ্ধতি" };
            SetLabel(_cnTitle, t[_cnMode], CLabel);
            string[] tip =
            {
                _cnOiled
                    ? "তেলে ভেজা সালফাইড আকরিক (কালো) বাতাসের বুদবুদে ভেসে ফেনায় ওঠে, বালি তলায় পড়ে।"
                    : "আগে শুধু ঝাঁকিয়ে দেখুন বালি আর আকরিক আলাদা হয় কি না।",
                "চৌম্বক চাকা চৌম্বক আকরিক কণাকে কাছে টেনে রাখে, অচৌম্বক মল ছিটকে দূরে পড়ে।",
                "পানির স্রোতে হালকা খনিজমল ধুয়ে যায়, ভারী অক্সাইড আকরিক খাঁজে আটকে থাকে।"
            };
            ShowTip(tip[_cnMode]);
            UpdateBadge();
        }

        void UpdateConcentrate(float dt, float raw)
        {
            float t = Time.time;
            // Each mode has its own animation. Time.time is passed as the clock for sine-based
            // wobble, and dt drives progress.
            if (_cnMode == 0) { UpdateFlotation(dt, t); return; }
            if (_cnMode == 1) { UpdateBelt(dt, t); return; }
            UpdateTable(dt, t);
        }

        void UpdateFlotation(float dt, float t)
        {
            // The timer only advances on frames with positive dt, so a zero dt freezes the
            // experiment.
            if (_cnShakeT >= 0f && dt > 0f)
            {
                _cnShakeT += dt;
                // After 3.2 s the shake ends. Separation happens only if oil was added first; a
                // plain shake just settles and leaves _cnSep unchanged.
                if (_cnShakeT > 3.2f)
                {
                    _cnShakeT = -1f;
                    if (_cnOiled)
                    {
                        _cnSep = 1f;
                        Note(_cnMsg, "<b>আলাদা হয়েছে!</b> সালফাইড আকরিক ফেনার সাথে উপরে ভেসে উঠেছে, বালি তলায় জমেছে। স্প্যাচুলা দিয়ে ফেনা তুলে নিলেই ঘনীভূত আকরিক।", 1);
                        ShowFlash("ফেনা ভাসমান পদ্ধতি", "আকরিক উপরে, খনিজমল নিচে", 2.4f);
                        Celebrate(new Vector3(0f, 1.2f, 0f));
                    }
                    else Note(_cnMsg, "শুধু ঝাঁকালে বালি আর আকরিক দুটোই আবার তলায় জমে গেল, আলাদা হয়নি। এবার সাবান ও কেরোসিন দিয়ে দেখুন।", 2);
                    // Refreshed so the shake pill re-enables and the meter and tip match the new
                    // state.
                    ConcentrateUI();
                }
            }
            // Height of the water surface in tube space: 0.38 + 2.1316 + 0.18 = 2.6916.
            float surf = 0.38f + 2.1316f + 0.18f;
            // Visible shaking lasts only the first 2 s. Grains then spend the remaining 1.2 s
            // settling by interpolation before the result is judged.
            bool shake = _cnShakeT >= 0f && _cnShakeT < 2f;
            if (_cnTube != null && _cnTube.root)
                _cnTube.root.localRotation = Quaternion.Euler(0f, 0f, shake ? Mathf.Sin(t * 28f) * 9f : 0f);
            foreach (var g in _cnTubeG)
            {
                if (!g.t) continue;
                Vector3 goal;
                // While shaking, each grain drifts along its stored velocity. Once separated, ore
                // grains sit on a small ring just under the surface, between about 2.64 and 2.73
                // high.
                if (shake) goal = g.p + g.v * dt;
                else if (_cnSep > 0.5f && g.ore) goal = new Vector3(Mathf.Sin(g.ph) * 0.3f, surf - 0.05f + (g.u % 0.3f) * 0.3f, Mathf.Cos(g.ph) * 0.2f);
                else
                {
                    // Unseparated ore piles slightly higher (u·0.3) than sand or settled ore
                    // (u·0.25), so the two layers look mixed.
                    float h = (_cnSep > 0.5f || !g.ore) ? g.u * 0.25f : g.u * 0.3f;
                    goal = new Vector3(g.p.x, 0.08f + h, g.p.z);
                }
                if (shake)
                {
                    g.p = goal;
                    // This bounces the grain inside a box: x and z stay within ±0.38, and y within
                    // 0.06 up to the surface. A grain that crosses a wall is clamped back and has
                    // that velocity component reversed.
                    for (int k = 0; k < 3; k++)
                    {
                        float hi = k == 1 ? surf : 0.38f, lo = k == 1 ? 0.06f : -0.38f;
                        if (g.p[k] > hi || g.p[k] < lo) { g.p[k] = Mathf.Clamp(g.p[k], lo, hi); Vector3 v = g.v; v[k] = -v[k]; g.v = v; }
                    }
                }
                else
                {
                    // Moves a fraction dt·1.6 of the remaining distance each frame, so grains ease
                    // into place instead of jumping.
                    g.p = Vector3.Lerp(g.p, goal, dt * 1.6f);
                }
                // Grain coordinates are measured from the tube bottom, and the -1.62 shift maps
                // them into the tube's local space.
                g.t.localPosition = g.p + new Vector3(0f, -1.62f, 0f);
            }
            // পৃষ্ঠের ফেনা
            if (_cnFroth)
            {
                // Froth appears only with oil, either while shaking or after separation, and
                // pulses its scale by ±4%.
                bool froth = _cnOiled && (_cnShakeT >= 0f || _cnSep > 0.5f);
                _cnFroth.gameObject.SetActive(froth);
                _cnFroth.localPosition = new Vector3(0f, -1.62f + surf + 0.05f, 0f);
                _cnFroth.localScale = Vector3.one * (1f + 0.04f * Mathf.Sin(t * 4f));
            }
        }

        void UpdateBelt(float dt, float t)
        {
            if (_cnRunning && dt > 0f)
            {
                _cnRunT += dt;
                // Separation climbs by dt/10, so ten seconds of running from zero reaches full
                // separation.
                _cnSep = Mathf.Min(1f, _cnSep + dt / 10f);
                // Fires once, on the frame where the run time crosses 10 s: the previous total was
                // ≤10 and the new one is >10.
                if (_cnSep >= 1f && _cnRunT > 10f && _cnRunT - dt <= 10f)
                {
                    Note(_cnMsg, "<b>আলাদা হচ্ছে!</b> চৌম্বক আকরিক কাছের পাত্রে, অচৌম্বক খনিজমল দূরের পাত্রে জমছে।", 1);
                    ConcentrateUI();
                }
            }
            // The first rotation lays the roller on its side. The roller then turns 120° per
            // second of run time and stops when the run pauses.
            if (_cnRollerR) _cnRollerR.localRotation = Quaternion.Euler(90f, 0f, 0f) * Quaternion.Euler(0f, _cnRunT * -120f, 0f);
            for (int i = 0; i < _cnBeltG.Count; i++)
            {
                var g = _cnBeltG[i];
                if (!g.t) continue;
                // Each grain cycles along the path every 1/0.18 ≈ 5.6 s. The i/Count offset spaces
                // grains evenly along the cycle.
                float u = (_cnRunT * 0.18f + (float)i / _cnBeltG.Count) % 1f;
                Vector3 goal;
                // Path phases: u 0–0.12 drops from the hopper onto the belt, 0.12–0.62 rides the
                // belt to x = 1.2, and the rest leaves the belt end.
                if (u < 0.12f) goal = Vector3.Lerp(new Vector3(-1.6f, 0.75f, 0f), new Vector3(-1.4f, 0.42f, 0f), u / 0.12f);
                else if (u < 0.62f) goal = Vector3.Lerp(new Vector3(-1.4f, 0.42f, 0f), new Vector3(1.2f, 0.42f, 0f), (u - 0.12f) / 0.5f);
                else
                {
                    float v = (u - 0.62f) / 0.38f;
                    if (g.ore)
                    {   // চৌম্বক — রোলারের গায়ে লেগে ঘুরে তারপর কাছের পাত্রে পড়ে
                        // Magnetic grains follow the roller rim, radius 0.42 around (1.2, 0), from
                        // 90° down to -60°. At v = 0.62 that is about (1.42, -0.36), where the
                        // straight fall to the near bin begins.
                        float ang = Mathf.Lerp(90f, -60f, Mathf.Clamp01(v * 1.6f)) * Mathf.Deg2Rad;
                        goal = v < 0.62f ? new Vector3(1.2f + Mathf.Cos(ang) * 0.42f, Mathf.Sin(ang) * 0.42f, 0f)
                                         : Vector3.Lerp(new Vector3(1.4f, -0.36f, 0f), new Vector3(1.15f, -1.1f, 0f), (v - 0.62f) / 0.38f);
                    }
                    else
                    {   // অচৌম্বক — ছিটকে দূরের পাত্রে
                        // Non-magnetic grains fly on a parabola. At v = 1 they land at x = 2.5, y
                        // ≈ -1.13, further out than the ore bin.
                        float x = 1.2f + v * 1.3f;
                        goal = new Vector3(x, 0.42f + v * 0.25f - v * v * 1.8f, 0f);
                    }
                }
                // চালু করার আগে কণাগুলো শুরুর জায়গায় জমা থাকে
                if (!_cnRunning && _cnRunT <= 0f) goal = new Vector3(-1.6f + (i % 6) * 0.04f, 0.8f + (i / 6) * 0.06f, 0f);
                // A fixed per-index depth offset, ((i·37)%7 − 3)·0.08, spreads grains across ±0.24
                // so they don't overlap in one plane.
                g.t.localPosition = goal + new Vector3(0f, 0f, ((i * 37) % 7 - 3) * 0.08f);
            }
        }

        // ভারী আকরিক খাঁজে আটকে থাকে, হালকা মল ধুয়ে যায়
        void UpdateTable(float dt, float t)
        {
            if (_cnRunning && dt > 0f)
            {
                _cnRunT += dt;
                // The table finishes faster than the belt: full separation after 8 s of running,
                // with the same one-time crossing check.
                _cnSep = Mathf.Min(1f, _cnSep + dt / 8f);
                if (_cnSep >= 1f && _cnRunT > 8f && _cnRunT - dt <= 8f)
                {
                    Note(_cnMsg, "<b>ঘনীভূত হলো!</b> হালকা খনিজমল ধুয়ে পাত্রে চলে গেছে, ভারী আকরিক খাঁজে থেকে গেছে।", 1);
                    ConcentrateUI();
                }
            }
            if (_cnWater) _cnWater.gameObject.SetActive(_cnRunning);
            // Grain positions are laid out on a flat deck, then tilted by -12° around z and moved
            // to the deck top.
            var tilt = Quaternion.Euler(0f, 0f, -12f);
            Vector3 top = new Vector3(-0.2f, -0.6f, 0f);
            for (int i = 0; i < _cnTableG.Count; i++)
            {
                var g = _cnTableG[i];
                if (!g.t) continue;
                // Grains sit in eight columns from x = -1.5 to 1.16. Ore never moves from its
                // column.
                float x0 = -1.5f + (i % 8) * 0.38f;
                float x = x0;
                // Gangue slides toward x = 2.4 at a rate scaled by 0.6–1.2. For example, x0 =
                // -1.5, u = 0.5 and _cnSep = 1 gives x = -1.5 + 0.9·3.9 = 2.01, which is past the
                // 1.75 edge.
                if (!g.ore) x = Mathf.Lerp(x0, 2.4f, _cnSep * (0.6f + g.u * 0.6f));
                bool onTable = x < 1.75f;
                // Grains past the table edge are drawn in the collecting pan below the table, not
                // along the tilted deck.
                Vector3 p = onTable ? top + tilt * new Vector3(x, 0.1f, ((i * 13) % 9 - 4) * 0.1f)
                                    : new Vector3(2.3f + ((i * 7) % 5 - 2) * 0.1f, -1.35f + g.u * 0.15f, ((i * 13) % 9 - 4) * 0.08f);
                // Only gangue still on the deck bobs in the running water.
                g.t.localPosition = p + ((_cnRunning && onTable && !g.ore) ? new Vector3(0f, Wave(t, 9f, 0.01f, g.ph), 0f) : Vector3.zero);
            }
        }

        /// <summary>
        /// Uses the same 50–95% purity formula as the meter, so badge and meter agree.
        /// </summary>
        string ConcentrateBadge() => MineralContent.KModes[_cnMode] + " · বিশুদ্ধতা " + MineralContent.Num(50f + 45f * _cnSep) + "%";

        void ConcentrateGuide()
        {
            // Flotation hints step through an order: shake once plain, add oil, shake again, then
            // point to other modes once separated.
            if (_cnMode == 0)
            {
                if (_cnSep > 0.5f) Hint(_gDone.Contains("k_mode") ? "none" : "k_mode", null, FlowOf(_cnModes));
                else if (!_gDone.Contains("k_shake")) Hint("k_shake", new[] { _cnShake });
                else if (!_cnOiled) Hint("k_oil", new[] { _cnOil });
                else if (_cnShakeT < 0f) Hint("k_shake2*", new[] { _cnShake });
                else Hint("none");
                return;
            }
            // Belt and table need only the run button. Once fully separated, the follow-up quiz
            // guide is consulted.
            if (!_cnRunning && _cnSep < 1f) { Hint("k_run*", new[] { _cnRun }); return; }
            if (_cnSep >= 1f && !AskGuide(_cnAsk)) { Hint("none"); return; }
            Hint("none");
        }

        // ═══ ধাতুর ক্ষয় ════════════════════════════════════════════════════════════════════════════════

        void ClearCorrosionRefs()
        {
            // Lists are cleared rather than set to null, because BuildCorrosionStage adds to them
            // directly when it runs again.
            _crRoot = _crExp = _crProt = null;
            _crNails.Clear(); _crSpecks.Clear(); _crPlates.Clear(); _crPlateSpecks.Clear();
            _crTitle = _crDayL = null; _crModes = _crGuess = null; _crCoat = null; _crDays = null;
            _crDayT = _crMsg = null; _crGuessBox = _crCoatBox = null; _crAsk = null;
        }

        // মরিচার দাগ হিসেবে ছোট ছোট কণা এলোমেলোভাবে ছড়িয়ে দেয়
        List<Transform> Specks(Transform parent, string objName, int count, Vector3 centre, Vector3 spread)
        {
            var list = new List<Transform>();
            for (int s = 0; s < count; s++)
            {
                // Each speck lands at a uniform random point in the box centre ± spread on every
                // axis, so the layout differs on each build.
                Vector3 pos = centre + Vector3.Scale(new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)), spread);
                list.Add(Orb(parent, objName + " " + (s + 1), pos, 0.035f, CRust, CRust * 0.1f).transform);
            }
            return list;
        }

        void BuildCorrosionStage()
        {
            _crRoot = Node("Corrosion Model", _view, true).transform;
            BenchTop(_crRoot, new Vector3(0f, -1.7f, 0f), new Vector3(7.6f, 0.16f, 2.2f));
            _crExp = Node("Rust Experiment", _crRoot, false).transform;
            Rack(_crExp, new Vector3(0f, -1.6f, 0f), 5.6f);
            for (int i = 0; i < 4; i++)
            {
                float x = -2.1f + i * 1.4f;
                // Water depth per tube, as a fraction of tube height: 0, 0.95, 0.6 and 0.45.
                float depth = i == 3 ? 0.45f : (i == 0 ? 0f : (i == 2 ? 0.6f : 0.95f)); // নলে পানির পরিমাণ
                TestTube(_crExp, "Tube " + (i + 1), new Vector3(x, -1.55f, 0f), 0.32f, 2.6f, Hex("a5d8ff", 0.45f), depth);
                Cyl(_crExp, "Cork " + (i + 1), new Vector3(x, 1.1000001f, 0f), 0.34f, 0.25f, Hex("8d5a2b"));
                if (i == 0) // ১: জলশূন্য CaCl₂-এ লোহা — শুধু অক্সিজেন, পানি নেই
                    for (int s = 0; s < 10; s++) Orb(_crExp, "CaCl2 " + (s + 1), new Vector3(x + ((s % 5) - 2) * 0.09f, -1.35f + (s / 5) * 0.07f, ((s * 3) % 3 - 1) * 0.07f), 0.05f, Hex("f8f9fa"));
                // The oil film floats on the water top: -1.36 + 2.34·depth + 0.05. For tube 3,
                // with depth 0.6, that gives about 0.094.
                if (i == 2) Cyl(_crExp, "Oil Layer", new Vector3(x, -1.3599999f + 2.34f * depth + 0.05f, 0f), 0.29f, 0.1f, Hex("fab005", 0.8f)).name = "Oil Layer";
                var nail = Node("Nail " + (i + 1), _crExp, false);
                nail.transform.localPosition = new Vector3(x, -1.1f, 0f);
                nail.transform.localRotation = Quaternion.Euler(0f, 0f, i == 0 ? 18f : 8f);
                var shaft = Cyl(nail.transform, "Shaft", new Vector3(0f, 0.6f, 0f), 0.035f, 1.2f, CIron);
                var head = Cyl(nail.transform, "Head", new Vector3(0f, 1.2f, 0f), 0.09f, 0.04f, CIron);
                // Shaft and head are appended in pairs, so entries i·2 and i·2+1 belong to tube i.
                // UpdateCorrosion relies on this indexing.
                _crNails.Add(shaft); _crNails.Add(head);
                _crSpecks.Add(Specks(nail.transform, "Rust", 14, new Vector3(0f, 0.55f, 0f), new Vector3(0.05f, 0.5f, 0.05f)));
                Tag3D(_crExp, MineralContent.CTubeShort[i], new Vector3(x, 1.4f, 0f), CInk, 1.9f, "Tube Label " + (i + 1));
            }
            _crProt = Node("Protection", _crRoot, false).transform;
            // Plate colour order must match the coat array in UpdateCorrosion and the coat label
            // order, because all three share the index.
            Color[] coat = { CIron /* খালি */, Hex("1971c2"), Hex("c5ced8"), Hex("d9773a") };
            for (int i = 0; i < 4; i++)
            {
                float x = -2.4f + i * 1.6f;
                var plate = Box(_crProt, "Plate " + (i + 1), new Vector3(x, -0.4f, 0f), new Vector3(1.1f, 2.2f, 0.08f), coat[i],
                                i == 2 ? Hex("ffffff") * 0.05f : Color.black);
                _crPlates.Add(plate);
                // Specks sit just in front of each plate (z -0.06) with almost no depth spread, so
                // they read as surface rust.
                _crPlateSpecks.Add(Specks(_crProt, "Plate Rust " + (i + 1), 22, new Vector3(x, -0.4f, -0.06f), new Vector3(0.5f, 1f, 0.005f)));
                Tag3D(_crProt, MineralContent.CCoat[i], new Vector3(x, -1.85f, -0.4f), CMuted, 1.5f, "Coat Label " + (i + 1));
            }
            Box(_crProt, "Rail", new Vector3(0f, 0.75f, 0f), new Vector3(6.6f, 0.08f, 0.1f), Hex("495057"));
            _crDayL = Tag3D(_crRoot, "", new Vector3(3.2f, 1.6f, 0f), Hex("ffe066"), 2.2f, "Day Label");
            _crTitle = Label(_crRoot, "", CLabel, 3.4f, "Name Label", false); _crTitle.transform.localPosition = new Vector3(0f, 2.2f, 0f);
            _result3D = ResultLabel(_crRoot, 1.85f, 9f);
        }

        void BuildCorrosionControls(Transform content)
        {
            var t = VBox(content, 10f, "Corrosion Panel");
            // Choosing a mode always restarts the experiment, which clears the guess, day and
            // reveal state.
            _crModes = PillFlow(t, "Mode Buttons", 2, 1, 16f, i => { Done("c_mode"); _crMode = i; CorrosionRestart(); });
            for (int i = 0; i < 2; i++) SetPillText(_crModes[i], MineralContent.CModes[i]);
            _crGuessBox = Card(t, "Guess Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            InfoText(_crGuessBox, "<b>আগে অনুমান করুন:</b> কোন নলের পেরেকে মরিচা ধরবে?", 16f, CInk, "Question");
            var gr = VBox(_crGuessBox, 6f, "Guess Buttons");
            _crGuess = new List<Pill>();
            for (int i = 0; i < 4; i++)
            {
                // The loop index is copied into k so that each button's closure keeps its own tube
                // number.
                int k = i;
                var p = MakePill(gr, MineralContent.CTube[i], 1, () => CorrosionGuess(k), 15f);
                WidePill(p); _crGuess.Add(p);
            }
            _crCoatBox = VBox(t, 8f, "Coat Box");
            Section(_crCoatBox, "কোন প্লেটের কথা জানতে চান?");
            _crCoat = PillFlow(_crCoatBox, "Coat Buttons", 4, 1, 15f, i => { _crCoatSel = i; CorrosionUI(); });
            for (int i = 0; i < 4; i++) SetPillText(_crCoat[i], MineralContent.CCoat[i]);
            // The slider starts with a 0–7 range, and CorrosionRestart widens it to 30 for the
            // plate mode.
            _crDayT = SliderRow(t, "কত দিন পার হলো", out _crDays, 0f, 7f, Hex("e8590c"), v => { Done("c_day"); _crDay = v; CorrosionUI(); });
            NoteCard(t, out _crMsg);
            _crAsk = MakeAsk(t, "Corrosion Ask", MineralContent.CQuiz);
            Pause(t);
            // The panel is registered under this stage's part so it can be shown for the
            // corresponding part.
            _ctrlRoots[Part] = t.gameObject;
        }

        void BuildCorrosionInfo(Transform content)
        {
            var t = VBox(content, 12f, "Corrosion Info");
            InfoHeader(t, "ধাতুর ক্ষয়", MineralContent.PartTags[5], "মরিচা ধরতে লাগে অক্সিজেন ও পানি");
            var b = InfoBlock(t, "Intro");
            InfoText(b, "লোহা দীর্ঘদিন বাতাসে থাকলে এর উপর লালচে বাদামি <b>মরিচা</b> (আর্দ্র ফেরিক অক্সাইড, Fe<sub>2</sub>O<sub>3</sub>·nH<sub>2</sub>O) পড়ে; কপারে পড়ে সবুজ-কালো <b>তাম্রমল</b>। " +
                        "ধাতু বাতাসে ইলেকট্রন ত্যাগ করে আয়ন হয়, অর্থাৎ ক্ষয় একটি জারণ-বিজারণ বিক্রিয়া।", 18f, CInk, "Body");
            PointCards(t, MineralContent.CPoints);
            ExampleCards(t, MineralContent.CExamples);
            _panes[Part] = t.gameObject;
        }

        void ResetCorrosion()
        {
            AskReset(_crAsk);
            _crMode = 0;
            CorrosionRestart();
        }

        void CorrosionRestart()
        {
            _crPick = -1; _crDay = 0f; _crRevealed = false; _crCoatSel = 0;
            // The slider covers one week for the tubes and one month for the plates.
            // SetValueWithoutNotify resets it without firing the callback, which would mark the
            // day step done and redraw again.
            if (_crDays) { _crDays.maxValue = _crMode == 0 ? 7f : 30f; _crDays.SetValueWithoutNotify(0f); }
            Note(_crMsg, "");
            CorrosionUI();
        }

        void CorrosionGuess(int i)
        {
            // Guesses lock after the reveal, but before then a new guess replaces the old one.
            if (_crRevealed) return;
            Done("c_guess");
            _crPick = i;
            Note(_crMsg, "অনুমান: <b>" + MineralContent.CTubeShort[i] + "</b>। এবার দিন বাড়িয়ে এক সপ্তাহ পার করুন।");
            CorrosionUI();
        }

        void CorrosionUI()
        {
            if (_crModes != null) for (int i = 0; i < 2; i++) SetPillOn(_crModes[i], i == _crMode);
            if (_crExp) _crExp.gameObject.SetActive(_crMode == 0);
            if (_crProt) _crProt.gameObject.SetActive(_crMode == 1);
            if (_crGuessBox) _crGuessBox.gameObject.SetActive(_crMode == 0);
            if (_crCoatBox) _crCoatBox.gameObject.SetActive(_crMode == 1);
            // The reveal happens once, when the tube day reaches 6.5. Tube 4 (index 3) is the
            // correct answer, and with no guess only the explanation is shown.
            if (_crMode == 0 && !_crRevealed && _crDay >= 6.5f)
            {
                _crRevealed = true;
                bool ok = _crPick == 3;
                Note(_crMsg, (_crPick < 0 ? "" : (ok ? "<b>অনুমান ঠিক!</b> " : "<b>অনুমান মেলেনি।</b> ")) +
                             "শুধু ৪ নম্বর নলে মরিচা ধরেছে, কারণ সেখানেই অক্সিজেন ও পানি দুটোই আছে।", ok ? 1 : 2);
                ShowFlash("মরিচা = লোহা + O<sub>2</sub> + H<sub>2</sub>O", "Fe<sub>2</sub>O<sub>3</sub>·nH<sub>2</sub>O", 2.6f);
                if (ok) Celebrate(new Vector3(2.1f, 0f, 0f));
            }
            if (_crGuess != null) for (int i = 0; i < 4; i++)
            {
                SetPillOn(_crGuess[i], i == _crPick);
                // After the reveal, only the correct tube and the player's pick stay active. The
                // correct tube turns green, and a wrong pick turns red.
                SetPillDisabled(_crGuess[i], _crRevealed && i != _crPick && i != 3);
                if (_crRevealed && i == 3) _crGuess[i].fill.color = CRight;
                if (_crRevealed && i == _crPick && i != 3) _crGuess[i].fill.color = CWrong;
            }
            if (_crCoat != null) for (int i = 0; i < 4; i++) SetPillOn(_crCoat[i], i == _crCoatSel);
            if (_crMode == 1)
            {
                string[] say =
                {
                    "খালি লোহা বাতাসের অক্সিজেন ও পানির সংস্পর্শে থাকে, তাই দ্রুত মরিচা ধরে।",
                    "রঙের স্তর লোহাকে বাতাস ও পানি থেকে আড়াল করে রাখে।",
                    "জিংকের প্রলেপ (গ্যালভানাইজিং) লোহাকে ঢেকে রাখে; জিংক বেশি সক্রিয় বলে আঁচড় লাগলেও লোহাকে রক্ষা করে।",
                    "তড়িৎ বিশ্লেষণে দেওয়া কম সক্রিয় ধাতুর প্রলেপ লোহাকে বাতাস থেকে আলাদা রাখে।"
                };
                // The bare-iron plate gets the warning tone, and the coated plates get the
                // positive tone.
                Note(_crMsg, "<b>" + MineralContent.CCoat[_crCoatSel] + ":</b> " + say[_crCoatSel], _crCoatSel == 0 ? 2 : 1);
            }
            SetText(_crDayT, MineralContent.Bn(Mathf.RoundToInt(_crDay)) + " দিন");
            SetLabel(_crDayL, MineralContent.Bn(Mathf.RoundToInt(_crDay)) + " দিন", Hex("ffe066"));
            SetLabel(_crTitle, _crMode == 0 ? "লোহায় মরিচা সৃষ্টির পরীক্ষা" : "খোলা বাতাসে লোহার প্লেট", CLabel);
            ShowTip(_crMode == 0
                ? (_crRevealed ? MineralContent.CTubeWhy[3] : "প্রতিটি নলে লোহার তারকাঁটা; কোথায় অক্সিজেন আর কোথায় পানি আছে খেয়াল করুন।")
                : "এক মাস ধরে বৃষ্টি-রোদে রাখা চারটি প্লেট।");
            UpdateBadge();
        }

        void UpdateCorrosion(float dt, float raw)
        {
            // Progress is normalised to the active mode's span. For example, 3.5 days in the tube
            // mode gives 0.5.
            float day = _crMode == 0 ? Mathf.Clamp01(_crDay / 7f) : Mathf.Clamp01(_crDay / 30f);
            for (int i = 0; i < 4; i++)
            {
                bool moist = i == 3; // শুধু ৪ নম্বর নলে অক্সিজেন ও পানি দুটোই
                // Only tube 4 rusts. Its nail tint moves at most 85% of the way toward rust
                // colour.
                float rust = moist ? day : 0f;
                for (int k = 0; k < 2; k++)
                {
                    var part = (i * 2 + k < _crNails.Count) ? _crNails[i * 2 + k] : null;
                    if (part) Tint(part, Color.Lerp(CIron, CRust, rust * 0.85f), Color.black);
                }
                // মরিচা যত বাড়ে, তত বেশি দাগ দেখা যায়
                if (i < _crSpecks.Count) for (int s = 0; s < _crSpecks[i].Count; s++)
                    if (_crSpecks[i][s])
                    {
                        // Speck s shows once rust exceeds s/count. At rust 0.5 with 14 specks,
                        // specks 0–6 are visible. SetActive is called only when the state changes.
                        bool on = moist && rust > (float)s / _crSpecks[i].Count;
                        if (_crSpecks[i][s].gameObject.activeSelf != on) _crSpecks[i][s].gameObject.SetActive(on);
                    }
            }
            Color[] coat = { CIron, Hex("1971c2"), Hex("c5ced8"), Hex("d9773a") };
            for (int i = 0; i < _crPlates.Count; i++)
            {
                // Only the bare plate rusts. The plate selected in plate mode gets a faint
                // emission highlight.
                float rust = i == 0 ? day : 0f; // খালি লোহার প্লেট
                if (_crPlates[i]) Tint(_crPlates[i], Color.Lerp(coat[i], CRust, rust * 0.8f), i == _crCoatSel && _crMode == 1 ? Hex("ffffff") * 0.08f : Color.black);
                if (i < _crPlateSpecks.Count) for (int s = 0; s < _crPlateSpecks[i].Count; s++)
                    if (_crPlateSpecks[i][s])
                    {
                        bool on = rust > (float)s / _crPlateSpecks[i].Count;
                        if (_crPlateSpecks[i][s].gameObject.activeSelf != on) _crPlateSpecks[i][s].gameObject.SetActive(on);
                    }
            }
        }

        /// <summary>
        /// The badge shows the mode name and the rounded day count.
        /// </summary>
        string CorrosionBadge() => MineralContent.CModes[_crMode] + " · " + MineralContent.Bn(Mathf.RoundToInt(_crDay)) + " দিন";
    }
}
