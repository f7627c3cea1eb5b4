/*
 * Animates and drives two scenes of a radioactivity lab. In the agriculture scene, bugs fly, wings
 * flap, bubbles rise, and glowing tracers travel from a fertilizer granule through a root and up
 * the stem. The agriculture panels wire two sliders to SetFert and SetPest, which turn a setting
 * into meter values and a feedback note. In the decay scene, a fixed pool of nine shots is built
 * once and recycled through Kill and EmitRay rather than destroyed. Guess stores a prediction and
 * fires a test shot; UpdateDecay moves it to the single visible wall, where OnHit records the
 * outcome in _tested and ShUI redraws pills, table cells and badge.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    public partial class RadioactiveLab : MonoBehaviour
    {
        /// <summary>
        /// Per-frame agriculture animation: a pulsing water tint, bugs on closed sine paths,
        /// flapping wings and occasional rising bubbles; t drives every motion, while dt only gates
        /// and scales bubble spawning.
        /// </summary>
        private void AgriAlive(float t, float dt)
        {
            if (_waterR)
                Tint(_waterR, Hex("4dabf7", 0.32f + 0.05f * Mathf.Sin(t * 1.7f)),
                    Hex("0b2340", 1) * 0.4f + Hex("74c0fc", 1) * (0.08f + 0.06f * Mathf.Sin(t * 2.3f)));
            for (var i = 0; i < _bugs.Count; i++)
            {
                var b = _bugs[i];
                if (!b) continue;
                // Each bug gets its own speed and phase offset so the swarm never moves in
                // lockstep; for bug 2 at t = 10, u = 10 * (0.35 + 0.14) + 3.8 = 8.7.
                var u = t * (0.35f + i * 0.07f) + i * 1.9f;
                var p = new Vector3(
                    Mathf.Sin(u) * (0.9f + 0.2f * i) + Mathf.Sin(u * 2.3f) * 0.15f,
                    1.2f + 0.5f * Mathf.Sin(u * 0.8f + i) + 0.1f * Mathf.Sin(u * 5f),
                    Mathf.Cos(u * 0.9f) * (0.7f + 0.15f * i));
                // The heading comes from the step since the previous frame, so the bug faces where
                // it is going; the size check avoids a LookRotation on a zero vector when t has
                // not advanced.
                var d = p - b.localPosition;
                b.localPosition = p;
                // The +90 turns the model's native +X nose onto the local velocity.
                if (d.sqrMagnitude > 1e-8f) b.localRotation = Quaternion.LookRotation(d.normalized, Vector3.up) * Quaternion.Euler(0f, 90f, 0f);
            }
            // Sin at 70 rad/s gives a fast flap of plus or minus 35 degrees; even and odd wings
            // mirror around 90 degrees, so one sweeps 45 to 115 while its partner sweeps 65 to
            // 135.
            var ang = Mathf.Sin(t * 70f) * 35f;
            for (var i = 0; i < _wings.Count; i++)
                if (_wings[i]) _wings[i].localRotation =
                    Quaternion.Euler(i % 2 == 0 ? 80f + ang : 100f - ang, 0f, 0f);
            // The spawn chance per frame is dt * 1.5, which averages about 1.5 bubbles per second
            // at any frame rate; at 60 fps that is roughly a 2.5% chance each frame. A zero dt
            // spawns none.
            if (dt > 0 && Random.value < dt * 1.5f)
                Spawn(AgriOff + new Vector3(Random.Range(-1.5f, 1.5f), 0.07f, Random.Range(-1f, 1f)),
                    new Vector3(0f, 0.25f, 0f), Hex("d0ebff", 1f), 0.07f, 1.2f, 0.995f);
        }

        /// <summary>
        /// Sends one tracer from a random granule through its assigned root path, up the stem base,
        /// and to a random top point. The first idle entry in _flows is claimed; if every tracer is
        /// busy, the computed path is dropped and nothing launches.
        /// </summary>
        private void LaunchFlow()
        {
            var i = Random.Range(0, _grans.Count);
            var gr = _grans[i];
            if (!gr) return;
            // _granRoot2 maps the granule index to a root path; the path is walked at indices 3, 2
            // and 1, so each root path needs at least four points.
            var root = _rootPaths[_granRoot2[i]];
            Vector3 top;
            // Half the time the tracer ends on the upper stem, between 70% and 100% along
            // StemPath; otherwise it ends beside a random leaf.
            if (Random.value < 0.5f)
                top = Spline(StemPath, Random.Range(0.7f, 1f), false);
            else
            {
                var li = Random.Range(0, _leaves.Count);
                var h = Random.Range(0.8f, 1.6f);
                // The leaf endpoint sits along that leaf's yaw, 0.15 * h out and h up; for
                // example, h = 1.2 gives a point 0.18 out and 1.2 high.
                top = Quaternion.Euler(0f, _leafAngle[li], 0f) * Vector3.forward * (0.15f * h) +
                      Vector3.up * h;
            }
            var path = new[]
            {
                gr.transform.localPosition, root[3], root[2], root[1],
                new Vector3(0f, 0.2f, 0f), new Vector3(0.02f, 0.9f, 0f), top
            };
            foreach (var tr in _flows)
            {
                if (tr.on) continue;
                tr.on = true;
                tr.path = path;
                tr.u = 0f;
                tr.t.gameObject.SetActive(true);
                tr.t.localPosition = path[0];
                // The tracer takes the gamma colour, with its alpha clamped from glowStrength so
                // values above 1 still give a valid colour.
                TintColor(tr.r, new Color(CGamma.r, CGamma.g, CGamma.b, Mathf.Clamp01(glowStrength)));
                return;
            }
        }

        // =====================================================================
        //  Panel A, Agriculture controls: compound a plant will uptake, then GM reading
        // =====================================================================
        private void SetFert(int step)
        {
            // The slider reports notches, so a clamp to 0–24 times 5 gives 0–120 kg in 5 kg steps.
            var kg = Mathf.Clamp(step, 0, 24) * 5;
            // SetValueWithoutNotify keeps the slider's callback from calling SetFert again and
            // looping.
            if (_fzSlider) _fzSlider.SetValueWithoutNotify(kg / 5f);
            // Yield rises linearly up to the 60 kg target and then stays full, while spill counts
            // only the excess over 60, reaching 1 at 120 kg. For example, step 15 gives 75 kg, so
            // good = 1 and spill = 0.25.
            var good = Mathf.Min(kg, 60f) / 60f;
            var spill = Mathf.Clamp01(Mathf.Max(0f, kg - 60f) / 60f);
            SetText(_fzVal, RadioactiveContent.Bn(kg) + " কেজি");
            SetMeter(_fy, good, BnPct(good));
            // The money-waste and environment meters both show the same spill fraction.
            SetMeter(_fw, spill, BnPct(spill));
            SetMeter(_fe, spill, BnPct(spill));
            // kg is always a multiple of 5, so this branch is hit only at step 12.
            if (Mathf.Approximately(kg, 60f))
                Note(_fMsg, "<b>একদম ঠিক!</b> পুরো ফলন, কোনো অপচয় নেই, পরিবেশেরও ক্ষতি নেই।", 1);
            else if (kg < 60f) Note(_fMsg, "সার কম হলো, তাই ফলনও কম হবে।", 2);
            else
                Note(_fMsg, "দরকারের বেশি সার: টাকা নষ্ট আর অতিরিক্ত সার পানিতে মিশে পরিবেশের ক্ষতি করে। ফলন কিন্তু আর বাড়েনি।", 2);
        }

        private void SetPest(int d)
        {
            // The slider supplies a rounded value, but the clamp also keeps direct calls within
            // 0–100 ml.
            d = Mathf.Clamp(d, 0, 100);
            if (_pzSlider) _pzSlider.SetValueWithoutNotify(d);
            // The kill rate follows a logistic curve centred at 30 ml with a width of 5. At 30 ml
            // it gives 0.5, at 44 ml about 0.943, and at 45 ml about 0.953, so 45 ml is the first
            // dose at or above 95%.
            var kill = 1f / (1f + Mathf.Exp(-(d - 30f) / 5f));
            // Harm to useful insects grows linearly, at 0.9 per 100 ml, reaching 0.9 at the top of
            // the slider.
            var lossB = Mathf.Min(1f, d / 100f * 0.9f);
            SetText(_pzVal, RadioactiveContent.Bn(d) + " মিলি");
            SetMeter(_pk, kill, BnPct(kill));
            SetMeter(_pb, lossB, BnPct(lossB));
            // The success note needs both a kill rate of at least 95% and no more than 46 ml,
            // which leaves only 45 and 46 ml. Higher doses that still kill well fall through to
            // the overdose note.
            if (kill >= 0.95f && d <= 46)
                Note(_pMsg,
                    "<b>পেয়েছেন!</b> প্রায় " + RadioactiveContent.Bn(d) +
                    " মিলিতেই ক্ষতিকর পোকার ৯৫% এর বেশি মরে, আর উপকারী পোকার ক্ষতি সবচেয়ে কম।", 1);
            else if (kill < 0.95f)
                Note(_pMsg, "এত কম দিলে ক্ষতিকর পোকা পুরোপুরি মরছে না। একটু বাড়ান।", 2);
            else
                Note(_pMsg,
                    "ক্ষতিকর পোকা মরছে, কিন্তু বাড়তি কীটনাশক উপকারী পোকাও মারছে আর পরিবেশ ও শরীরের ক্ষতি করছে। কমিয়ে দেখুন।",
                    0);
        }

        private string AgriBadge()
        {
            // _gpart indexes the same PlantParts list that labels the five probe pills, so it must
            // stay within 0–4.
            return "কৃষি · কাউন্টার: " + RadioactiveContent.PlantParts[_gpart];
        }

        /// <summary>
        /// Builds the agriculture control column: a fertilizer action, time and reset pills, a
        /// counter card whose large reading text is kept in _gm, five probe pills and a sound
        /// switch. The finished root is stored in slot 2 of _ctrlRoots, the same slot that
        /// BuildAgriInfo fills in _panes.
        /// </summary>
        private void BuildAgriControls(Transform content)
        {
            var v = VBox(content, 10f, "Agriculture Panel");
            Section(v, "পরীক্ষা চালান");
            _fertPill = MakePill(v, "তেজস্ক্রিয় ফসফরাস মেশানো সার দিন", 0, AddFert);
            var row = HBox(v, 8f, TextAnchor.MiddleLeft, "Time Row");
            _timePill = MakePill(row, "সময় চালান", 0, ToggleTime);
            MakePill(row, "আবার শুরু", 1, ResetAgri);
            var card = InfoCard(v, "গাইগার মুলার কাউন্টার");
            var cnt = Card(card, "Counter Display", Hex("10151f", 1f), 12f, new RectOffset(14, 14, 8, 10), 0f);
            Txt(cnt, "প্রতি সেকেন্ডে গণনা", 14f, Hex("9cff9c", 0.7f), FontStyles.Normal,
                TextAlignmentOptions.TopLeft, "Label");
            _gm = Txt(cnt, "0", 44f, Hex("9cff9c", 1f), FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Reading");
            if (_fresh) _gm.lineSpacing = 0f;
            Txt(card, "কোথায় মাপবেন?", 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Where");
            _probePills = PillFlow(card, "Probe Buttons", 5, 1, 16f, PickProbe);
            // PillFlow is asked for five pills, and exactly five PlantParts labels are applied, by
            // index, to match the probe choice.
            for (var i = 0; i < 5; i++) SetPillText(_probePills[i], RadioactiveContent.PlantParts[i]);
            _soundSw = Switch(card, "টিক টিক শব্দ", ToggleSound);
            // The switch is set from the current _sound value, so a rebuild shows the existing
            // setting instead of a default.
            SetSwitch(_soundSw, _sound);
            NoteCard(v, out _aMsg);
            Pause(v);
            _ctrlRoots[2] = v.gameObject;
        }

        /// <summary>
        /// Builds the agriculture info pane with the fertilizer and pesticide blocks. Each slider
        /// callback rounds its value to an int before passing it on, so SetFert and SetPest always
        /// work on whole steps.
        /// </summary>
        private void BuildAgriInfo(Transform content)
        {
            var v = VBox(content, 12f, "Agriculture Info");
            InfoHeader(v, "কৃষিক্ষেত্রে", "কৃষি", "ধান গাছ কতটুকু সার নিল, গুনে দেখুন");
            var fz = Block(v, "Fertilizer Block", "কতটুকু সার দেবেন?");
            InfoText(fz,
                "কাউন্টারের হিসাবে জমিতে আরও <b>৬০ কেজি</b> ফসফরাস সার দরকার। এখন আপনি কতটুকু দেবেন?", 16f, CInk, "Body");
            // This slider's 0–24 range is in 5 kg notches, which SetFert converts to 0–120 kg.
            _fzVal = SliderRow(fz, "সার", out _fzSlider, 0f, 24f, CGood, v2 => SetFert(Mathf.RoundToInt(v2)));
            _fy = MakeMeter(fz, "ফলন", CGood);
            _fw = MakeMeter(fz, "টাকার অপচয়", Hex("ffa94d"));
            _fe = MakeMeter(fz, "পরিবেশের ক্ষতি", CBad);
            NoteCard(fz, out _fMsg);
            var pe = Block(v, "Pesticide Block", "কীটনাশক: সবচেয়ে কম কতটুকু?");
            InfoText(pe,
                "তেজস্ক্রিয় আইসোটোপ মেশানো কীটনাশক দিয়ে মাপা যায় কতটুকু দিলে ক্ষতিকর পোকা মরে। স্লাইডার সরিয়ে সবচেয়ে কম কার্যকর পরিমাণ খুঁজুন।",
                16f, CInk, "Body");
            // This slider works directly in millilitres, 0–100, matching the clamp in SetPest.
            _pzVal = SliderRow(pe, "কীটনাশক", out _pzSlider, 0f, 100f, CGood, v2 => SetPest(Mathf.RoundToInt(v2)));
            _pk = MakeMeter(pe, "ক্ষতিকর পোকা মরল", CGood);
            _pb = MakeMeter(pe, "উপকারী পোকা মরল", CBad);
            NoteCard(pe, out _pMsg);
            ExampleCards(v, RadioactiveContent.AgriExamples);
            _panes[2] = v.gameObject;
        }

        // =====================================================================
        //  Panel B, Decay stage pieces
        // =====================================================================
        private void ClearDecayRefs()
        {
            // Drops every reference into the decay stage. ShUI and PickWall null-check these
            // fields, so they skip the missing objects instead of touching stale ones.
            _dParts.Clear();
            _shots.Clear();
            _rayCards.Clear();
            // With both pill lists null, ShUI skips its pill-highlight loops entirely.
            _tRayPills = _tWallPills = null;
            for (var w = 0; w < 3; w++)
            {
                _walls[w] = null;
                _wallLabels[w] = null;
                _tblRows[w] = null;
                for (var r = 0; r < 3; r++) _tblCells[w, r] = null;
            }
        }

        /// <summary>
        /// Builds the decay bench in _dRoot: a spinning nucleus with a core glow, a source holder
        /// and bench, three barrier walls, a detector screen, a wall-hit glow, and the shot pool.
        /// Positions set under _fresh use NucX, WallX and ScreenX, the same x values that
        /// UpdateDecay tests shots against.
        /// </summary>
        private void BuildDecayStage()
        {
            NucleonMats();
            _dRoot = Node("Decay Model", _view, true).transform;
            _dNuc = Node("Nucleus", _dRoot, true).transform;
            if (_fresh) _dNuc.localPosition = new Vector3(NucX, 0f, 0f);
            // The nucleons are kept in _dParts, so EmitRay can remove or convert them and
            // ResetNucleus can restore them.
            _dParts.AddRange(MakeNucleus(_dNuc, 14, 30, DecayR));
            _dCore = Glow(_dNuc, Hex("ff6b6b", 0.42f), 3.4f, "Core Glow", true);
            var nl = Label(_dRoot, "অস্থির নিউক্লিয়াস", Hex("ffd6e2"), 3.4f, "Nucleus Label", true);
            if (_fresh) nl.transform.localPosition = new Vector3(NucX, 2.05f, 0f);
            var holder = Node("Source Holder", _dRoot, true).transform;
            if (_fresh) holder.localPosition = new Vector3(NucX, 0f, 0f);
            var baseMat = Lit("lead", Hex("5c6370"), 0.55f, 0.8f, Color.black);
            Solid(holder, "Base", CylMesh, baseMat, new Vector3(0f, -1.75f, 0f),
                new Vector3(1.7f, 0.35f, 1.7f), Quaternion.identity, true);
            Solid(holder, "Stem", CylMesh, Lit("steel", Hex("adb5bd"), 0.8f, 0.9f, Color.black),
                new Vector3(0f, -1.3f, 0f), new Vector3(0.14f, 0.6f, 0.14f), Quaternion.identity, true);
            Solid(holder, "Bench", BoxMesh, Lit("bench", Hex("243049"), 0.35f, 0.15f, Color.black),
                new Vector3(5.2f, -2.05f, 0f), new Vector3(12.8f, 0.24f, 3.2f), Quaternion.identity, true);
            var wr = Node("Walls", _dRoot, true).transform;
            Material[] wm =
            {
                Lit("paper", Hex("f1f3f5"), 0.12f, 0f, Hex("1a1a1a")),
                Lit("aluminium", Hex("c9ced6"), 0.86f, 0.95f, Color.black),
                Lit("lead_wall", Hex("5c6370"), 0.5f, 0.82f, Color.black)
            };
            for (var i = 0; i < 3; i++)
            {
                // Each wall is centred at WallX plus half its thickness, so every wall's front
                // face sits exactly at WallX, which is where UpdateDecay checks whether a shot is
                // blocked.
                var w = Solid(wr, RadioactiveContent.WallNames[i], BoxMesh, wm[i],
                    new Vector3(WallX + WallThick[i] * 0.5f, -0.25f, 0f), new Vector3(WallThick[i], 3.3f, 2.8f),
                    Quaternion.identity, true).transform;
                _walls[i] = w;
                var l = Label(wr, RadioactiveContent.WallNames[i], Hex("dbe4ff"), 3f, "Label " + i, true);
                if (_fresh) l.transform.localPosition = new Vector3(WallX, 1.85f, 0f);
                _wallLabels[i] = l;
            }
            _screenR = Solid(_dRoot, "Detector Screen", BoxMesh,
                Glass("detector", Hex("3b5bdb", 0.35f), 0.92f, Hex("0b1a4a")),
                new Vector3(ScreenX, -0.25f, 0f), new Vector3(0.08f, 3.3f, 2.8f), Quaternion.identity, true);
            _dScreen = _screenR.transform;
            var sl = Label(_dRoot, "শনাক্তকারী পর্দা", Hex("a7b4d6"), 2.6f, "Screen Label", true);
            if (_fresh) sl.transform.localPosition = new Vector3(ScreenX, 1.85f, 0f);
            _wallHit = Glow(_dRoot, Color.white, 1.4f, "Wall Hit", false);
            _wallHitR = _wallHit.GetComponent<MeshRenderer>();
            _wallHit.gameObject.SetActive(false);
            var shr = Node("Shots", _dRoot, false).transform;
            // Three rays times three copies gives nine pooled shots, so up to three shots of each
            // ray can be in flight at once.
            for (var r = 0; r < 3; r++)
            for (var el = 0; el < 3; el++)
            {
                var sh = new Shot { ray = r, root = Node(RadioactiveContent.RayShort[r], shr, false).transform };
                if (r == 0)
                {
                    // Four offsets place the alpha's two protons and two neutrons around the shot
                    // centre.
                    var off = new[]
                    {
                        new Vector3(0.17f, 0.1f, 0f), new Vector3(-0.17f, -0.1f, 0f),
                        new Vector3(0f, 0.17f, 0.15f), new Vector3(0f, -0.17f, -0.15f)
                    };
                    for (var i = 0; i < 4; i++)
                    {
                        var isP = i < 2;
                        // isP is declared inside the loop, so each material lambda captures its
                        // own value; balls 0 and 1 use _pMat and balls 2 and 3 use _nMat.
                        Ball(sh.root, isP ? "P" : "N", 0.17f, () => isP ? _pMat : _nMat, false).transform.localPosition = off[i];
                    }
                    Glow(sh.root, Fade(CAlpha, 0.65f), 1.3f, "Glow", false);
                }
                else if (r == 1)
                {
                    Ball(sh.root, "Electron", 0.09f, () => Unlit("beta_core", Hex("d0ebff")), false);
                    Glow(sh.root, Fade(CBeta, 0.9f), 0.85f, "Glow", false);
                }
                else
                {
                    Glow(sh.root, Fade(CGamma, 0.95f), 0.9f, "Glow", false);
                    // The gamma wave line is parented to the Shots node, not to the shot root, so
                    // its points share the coordinate space of s.root.localPosition and are not
                    // moved or rotated with the shot.
                    sh.line = Line(shr, "Wave", CGamma, 0.06f, false);
                    // UpdateDecay writes exactly 60 points, so this count must match that loop.
                    sh.line.positionCount = 60;
                    sh.line.gameObject.SetActive(false);
                }
                sh.root.gameObject.SetActive(false);
                _shots.Add(sh);
            }
        }

        /// <summary>
        /// Returns the decay stage to its starting state: a full nucleus, all shots back in the
        /// pool, no dimming or flash, ray 0 and wall 0 selected, and every table cell unknown.
        /// </summary>
        private void ResetDecay()
        {
            ResetNucleus(_dParts, DecayR);
            foreach (var s in _shots) Kill(s);
            _coreDim = 0f;
            _screenFlash = 0f;
            _tRay = 0;
            _tWall = 0;
            // _tested is cleared before PickWall so that the redraw it triggers shows "?" in every
            // cell.
            for (var w = 0; w < 3; w++)
                for (var r = 0; r < 3; r++)
                    _tested[w, r] = 0;
            PickWall(0);
            // PickWall has already redrawn with the note kept, so this call also clears the note.
            ShUI(true);
            Note(_dMsg, "", 0);
            ShowTip("একটি রশ্মির বোতাম চাপুন, অথবা নিচে দেয়াল দিয়ে পরীক্ষা করুন।");
        }

        private void ResetDecayNucleus()
        {
            ResetNucleus(_dParts, DecayR);
            ShowTip("নিউক্লিয়াস আবার আগের মতো। একটি রশ্মি বাছুন।");
        }

        private void PickWall(int w)
        {
            // The clamp keeps _tWall a valid index into _walls, Stops and _tested.
            _tWall = Mathf.Clamp(w, 0, 2);
            // only the selected barrier stands in the beam; it is the one that gets tested
            for (var i = 0; i < 3; i++)
            {
                if (_walls[i]) _walls[i].gameObject.SetActive(i == _tWall);
                if (_wallLabels[i]) _wallLabels[i].gameObject.SetActive(i == _tWall);
            }
            // false keeps the current feedback note visible while the selection changes.
            ShUI(false);
        }

        private void PickTestRay(int r)
        {
            _tRay = Mathf.Clamp(r, 0, 2);
            ShUI(false);
        }

        /// <summary>
        /// Redraws the decay test UI from _tRay, _tWall and _tested. Although the loop variable is
        /// named w, the first index is the ray (rows are compared with _tRay), matching OnHit,
        /// which writes _tested[ray, wall].
        /// </summary>
        private void ShUI(bool clearNote)
        {
            if (_tRayPills != null)
                for (var i = 0; i < _tRayPills.Count; i++) SetPillOn(_tRayPills[i], i == _tRay);
            if (_tWallPills != null)
                for (var i = 0; i < _tWallPills.Count; i++) SetPillOn(_tWallPills[i], i == _tWall);
            ButtonState(_gStop, false, false);
            ButtonState(_gPass, false, false);
            if (clearNote) Note(_dMsg, "", 0);
            for (var w = 0; w < 3; w++)
            {
                if (_tblRows[w])
                    _tblRows[w].color = w == _tRay ? CAccentSoft : new Color(1f, 1f, 1f, 0.03f);
                for (var r = 0; r < 3; r++)
                {
                    var c = _tblCells[w, r];
                    if (!c) continue;
                    // A cell value of 0 means not yet tested, 1 means blocked, and 2 means passed
                    // through.
                    var s = _tested[w, r];
                    var stop = s == 1;
                    SetText(c,
                        s == 0
                            ? "?"
                            : stop
                                ? (w == 2 && r == 2 ? "বেশির ভাগ আটকায়" : "আটকায়")
                                : "পার হয়");
                    c.color = s == 0 ? CMuted : stop ? CBad : CGood;
                }
            }
            UpdateBadge();
        }

        private void Guess(bool stop)
        {
            _tGuess = stop;
            ButtonState(_gStop, stop, true);
            ButtonState(_gPass, !stop, true);
            // PickWall calls ShUI, which resets both guess buttons, so their states are set again
            // afterwards.
            PickWall(_tWall);
            ButtonState(_gStop, stop, true);
            ButtonState(_gPass, !stop, true);
            // true marks the shot as a test, so OnHit will grade it against _tGuess when it
            // reaches the wall.
            EmitRay(_tRay, true);
            Note(_dMsg, "দেখুন কী হয়...", 0);
        }

        /// <summary>
        /// Fires one shot of ray r from the nucleus. It first looks for an idle shot of that ray,
        /// then recycles a live non-test shot of that ray. If all three copies are live test shots,
        /// nothing fires, and the nucleus is left unchanged as well.
        /// </summary>
        private void EmitRay(int r, bool test)
        {
            Shot s = null;
            foreach (var sh in _shots)
                if (sh.ray == r && !sh.alive)
                {
                    s = sh;
                    break;
                }
            if (s == null)
                foreach (var sh in _shots)
                    if (sh.ray == r && !sh.test)
                    {
                        Kill(sh);
                        s = sh;
                        break;
                    }
            if (s == null) return;
            if (r == 0)
            {
                // an alpha takes two protons AND two neutrons from the nucleus
                var alpha = new List<Nucleon>();
                var deeper = new List<Nucleon>();
                // The scan runs from the end of _dParts, taking the first two non-gone protons and
                // the first two non-gone neutrons it finds.
                for (var i = _dParts.Count - 1; i >= 0; i--)
                {
                    var q = _dParts[i];
                    if (q.gone) continue;
                    if (q.p && alpha.Count < 2) alpha.Add(q);
                    else if (!q.p && deeper.Count < 2) deeper.Add(q);
                }
                // If there are too few of either kind, the whole nucleus is restored and the
                // chosen shot is not launched.
                if (alpha.Count < 2 || deeper.Count < 2)
                {
                    ResetNucleus(_dParts, DecayR);
                    return; // too few of one kind left to eject a full alpha
                }
                foreach (var q in alpha) Gone(q);
                foreach (var q in deeper) Gone(q);
            }
            else if (r == 1)
            {
                // beta turns one neutron into a proton; the electron itself is created fresh
                // as the shot, it is not taken from the nucleus
                foreach (var q in _dParts)
                {
                    // Only the first remaining neutron in list order is converted. When none
                    // remain, the nucleus is unchanged but the beta shot still fires.
                    if (q.gone || q.p) continue;
                    q.p = true;
                    q.r.sharedMaterial = _pMat;
                    Tint(q.r, CProton, Hex("5a0012") * 0.6f);
                    q.flash = 1f;
                    break;
                }
            }
            else
                _coreDim = 0.7f;
            s.alive = true;
            // Clearing passed, dim and done lets a recycled shot hit the wall, be graded and reach
            // the screen again.
            s.passed = s.dim = s.done = false;
            s.test = test;
            s.x = NucX;
            s.age = 0f;
            s.root.gameObject.SetActive(true);
            s.root.localPosition = new Vector3(NucX, 0f, 0f);
            s.root.localScale = Vector3.one;
            if (s.line)
            {
                s.line.gameObject.SetActive(true);
                s.line.startColor = s.line.endColor = CGamma;
            }
            ShowTip(RadioactiveContent.RayCaps[r]);
            Burst(new Vector3(NucX, 0f, 0f), RayCol[r], 14, 1.4f, 0.28f, 0.6f);
            // Highlights only the ray card that matches the fired ray.
            for (var i = 0; i < _rayCards.Count; i++) SetPillOn(_rayCards[i], i == r);
        }

        /// <summary>
        /// Hides the nucleon rather than destroying it, and the gone flag makes later EmitRay scans
        /// skip it.
        /// </summary>
        private static void Gone(Nucleon n)
        {
            n.gone = true;
            if (n.r) n.r.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the shot to the pool: alive = false makes it eligible for reuse in EmitRay, and
        /// both its root and wave line are hidden.
        /// </summary>
        private void Kill(Shot s)
        {
            s.alive = false;
            if (s.root) s.root.gameObject.SetActive(false);
            if (s.line) s.line.gameObject.SetActive(false);
        }

        /// <summary>
        /// Per-frame decay update: it spins and jiggles the nucleus, fades the core dim, screen
        /// flash and wall-hit glow, fires ambient sparkles, and then moves every live shot along
        /// +x, resolving first the wall and then the screen.
        /// </summary>
        private void UpdateDecay(float dt, float raw)
        {
            var now = Time.time;
            // Mathf.Rad2Deg converts radians to degrees, so the nucleus spins at 0.25 rad per second.
            if (_dNuc) _dNuc.Rotate(0f, dt * 0.25f * Mathf.Rad2Deg, 0f, Space.Self);
            JiggleNucleus(_dParts, now, 0.035f, dt);
            // _coreDim counts down in seconds, and while it is above zero the core glow shrinks to
            // 60% of its pulsing 3.4 ± 0.15 scale.
            if (_coreDim > 0f) _coreDim = Mathf.Max(0f, _coreDim - dt);
            if (_dCore)
                _dCore.localScale = Vector3.one * ((3.4f + Mathf.Sin(now * 3f) * 0.15f) * (_coreDim > 0f ? 0.6f : 1f));
            if (_screenFlash > 0f)
            {
                // The flash fades at 1.5 per second, so a full flash of 1 clears in about 0.67 s.
                _screenFlash = Mathf.Max(0f, _screenFlash - dt * 1.5f);
                Tint(_screenR, Hex("3b5bdb", 0.35f), Hex("0b1a4a") + Hex("8ce99a") * _screenFlash);
            }
            StepWallHit(dt);
            Sparkle(dt);
            foreach (var s in _shots)
            {
                if (!s.alive) continue;
                s.age += dt;
                s.x += RaySpeed[s.ray] * dt;
                var pos = new Vector3(s.x, 0f, 0f);
                s.root.localPosition = pos;
                if (s.ray == 0) s.root.Rotate(dt * 230f, dt * 90f, 0f);
                if (dt > 0 && Random.value < 0.7f)
                    Spawn(pos + Random.insideUnitSphere * 0.12f, Random.insideUnitSphere * 0.25f, RayCol[s.ray],
                        s.ray == 1 ? 0.18f : 0.28f, 0.5f, 0.96f);
                if (s.line)
                {
                    for (var i = 0; i < 60; i++)
                    {
                        // Wave points trail behind the shot in steps of 0.07, spanning about 4.1
                        // units, and are clamped at NucX so the tail never extends behind the
                        // nucleus.
                        var u = Mathf.Max(NucX, s.x - i * 0.07f);
                        // The amplitude tapers linearly from 0.2 at the head toward 0 at the tail,
                        // and a dimmed gamma shrinks to 40% for the part of the wave beyond the
                        // wall.
                        var amp = 0.2f * (1f - i / 60f) * (s.dim && u > WallX ? 0.4f : 1f);
                        s.line.SetPosition(i, new Vector3(u, Mathf.Sin(u * 6f - now * 20f) * amp, 0f));
                    }
                    var alph = s.dim ? 0.3f : 0.95f;
                    s.line.startColor = new Color(CGamma.r, CGamma.g, CGamma.b, alph);
                    s.line.endColor = new Color(CGamma.r, CGamma.g, CGamma.b, 0f);
                }
                // The passed flag makes this check run once per flight, on the first frame the
                // shot's x reaches WallX, using the wall that is selected at that moment.
                if (!s.passed && s.x >= WallX)
                {
                    var blocked = RadioactiveContent.Stops[s.ray, _tWall];
                    // A blocked gamma is not removed: it is marked passed and dim, shrunk to 0.4
                    // scale, and keeps flying to the screen with a weaker flash.
                    if (blocked && s.ray == 2)
                    {
                        s.passed = s.dim = true;
                        s.root.localScale = Vector3.one * 0.4f;
                        Burst(pos, CGamma, 20, 1.5f, 0.22f, 0.6f);
                        WallHit(CGamma, 0.7f);
                    }
                    else if (blocked)
                    {
                        Burst(pos, RayCol[s.ray], 40, 2.2f, 0.26f, 0.8f);
                        WallHit(RayCol[s.ray], 1f);
                        Kill(s);
                        OnHit(s);
                        // The shot is already dead, so the loop skips the screen check for it.
                        continue;
                    }
                    else s.passed = true;
                    OnHit(s);
                }
                if (s.x >= ScreenX)
                {
                    Burst(new Vector3(ScreenX, 0f, 0f), RayCol[s.ray], s.dim ? 8 : 22, 1.4f, 0.22f, 0.6f);
                    // A dimmed shot sets the flash to 0.35 instead of 1, so the screen glows less
                    // after a partly stopped gamma.
                    _screenFlash = s.dim ? 0.35f : 1f;
                    Kill(s);
                }
            }
        }

        /// <summary>
        /// Starts the wall-impact glow with colour c and strength k. The position uses a fixed
        /// local x with a small random y and z jitter, so repeated hits do not land on exactly the
        /// same spot.
        /// </summary>
        private void WallHit(Color c, float k)
        {
            if (!_wallHit) return;
            _wallHitC = c;
            _wallHitT = k;
            _wallHit.gameObject.SetActive(true);
            _wallHit.localPosition = new Vector3(0.87f, Random.Range(-0.12f, 0.12f),
                Random.Range(-0.12f, 0.12f));
        }

        private void StepWallHit(float dt)
        {
            if (!_wallHit || _wallHitT <= 0f) return;
            // Strength drains at 0.8 per second, so k = 1 lasts 1.25 s and k = 0.7 lasts about
            // 0.875 s, while the scale shrinks from 1.8 toward 0.6.
            _wallHitT = Mathf.Max(0f, _wallHitT - dt * 0.8f);
            _wallHit.localScale = Vector3.one * (0.6f + 1.2f * _wallHitT);
            TintColor(_wallHitR, new Color(_wallHitC.r, _wallHitC.g, _wallHitC.b, _wallHitT * glowStrength));
            if (_wallHitT <= 0f) _wallHit.gameObject.SetActive(false);
        }

        private void Sparkle(float dt)
        {
            // A zero dt leaves the timer frozen, so no sparkles fire while the scene is stopped.
            if (dt <= 0f) return;
            _sparkleT -= dt;
            if (_sparkleT > 0f) return;
            // The next spark comes after a random 0.6–1.8 s. Each spark emits a coloured particle
            // and a white flash from a point 1.1 units from the nucleus centre.
            _sparkleT = Random.Range(0.6f, 1.8f);
            var dir = Random.onUnitSphere;
            var from = new Vector3(NucX, 0f, 0f) + dir * 1.1f;
            var col = RayCol[Random.Range(0, 3)];
            Spawn(from, dir * Random.Range(1.5f, 3f), col, 0.16f, 0.5f, 0.97f);
            Spawn(from, dir * 0.3f, Color.white, 0.3f, 0.25f, 0.9f);
            // Max keeps a longer gamma dim running, while an idle nucleus gets a brief dip of 0.08
            // s.
            _coreDim = Mathf.Max(_coreDim, 0.08f);
        }

        private void OnHit(Shot s)
        {
            // Only test shots are graded, and done ensures each one is graded once even though
            // UpdateDecay can reach OnHit through either branch.
            if (!s.test || s.done) return;
            s.done = true;
            var blocked = RadioactiveContent.Stops[s.ray, _tWall];
            // The result is stored as 1 for blocked and 2 for passed, the codes ShUI uses to
            // choose each cell's text and colour.
            _tested[s.ray, _tWall] = blocked ? 1 : 2;
            // The guess is correct when the stored prediction of "stops" equals the table's
            // blocked value for this ray and wall.
            var ok = _tGuess == blocked;
            var msg = (ok ? "<b>ঠিক অনুমান!</b> " : "<b>অনুমান মেলেনি।</b> ") + RadioactiveContent.RayNames[s.ray] +
                      " " + RadioactiveContent.WallNames[_tWall] + " " +
                      (blocked ? "পার হতে পারেনি" : "পার হয়ে গেছে") + "। " + RadioactiveContent.RayWhy[s.ray];
            ShUI(false);
            Note(_dMsg, msg, ok ? 1 : 2);
            if (ok) Celebrate(new Vector3(WallX, 1.2f, 0f));
        }

        private string DecayBadge()
        {
            // The badge reflects the current ray and wall selections, and ShUI refreshes it
            // through UpdateBadge after each change.
            return "পরীক্ষা · " + RadioactiveContent.RayShort[_tRay] + " → " + RadioactiveContent.WallNames[_tWall];
        }
    }
}
