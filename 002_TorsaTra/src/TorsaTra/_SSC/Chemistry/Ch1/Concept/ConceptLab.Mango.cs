/*
 * Runs two lesson parts of the concept lab: a mango-ripening simulation and a step-by-step
 * ammonium chloride research exercise. In the mango part, a day counter _mgDay from 0 to 8 is
 * changed by a stepper, an auto-run switch and an ethylene switch. MangoUI turns the ripeness read
 * from MangoRipe into meters, labels and a tip, while UpdateMango advances the day each frame and
 * animates the 3D fruit, the bits inside it and the gas particles. In the research part, the
 * guess, kit and add buttons set _rsGuessed, _rsPicked and _rsAdds, and ResearchNext checks these
 * before moving on a step.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
    /// <summary>ConceptLab — mango and research parts.</summary>
    public partial class ConceptLab
    {
        /// <summary>
        /// Builds the mango control panel and registers it under the current Part in _ctrlRoots.
        /// The six meters are paired by index with the six entries of the amount array in MangoUI,
        /// so their order here must match that array.
        /// </summary>
        private void BuildMangoControls(Transform content)
        {
            var get = VBox(content, 10f, "Mango Panel");

            Section(get, "আমের বয়স (দিন)");
            // Both stepper buttons go through MangoDay, which clamps the day, so pressing minus at
            // day 0 leaves it at 0.
            _mgStep = MakeStepper(get, "দিন", () => MangoDay(_mgDay - 1f), () => MangoDay(_mgDay + 1f));

            _mgAuto = Switch(get, "দিন নিজে নিজে চলুক", () =>
            {
                _mgRun = !_mgRun;
                // Turning auto-run on after the fruit is fully ripe rewinds to day 0. Without
                // this, UpdateMango would find the day already at 8 and stop the run again on the
                // next frame.
                if (_mgRun && _mgDay >= 8f) _mgDay = 0f;
                SetSwitch(_mgAuto, _mgRun);
                Done("m_auto");
            });
            // The ethylene flag raises the ripening rate in UpdateMango from 0.4 to 1.1 days per
            // second and enables gas spawning. The explanatory flash appears only when the switch
            // is turned on.
            _mgEth = Switch(get, "পাশে পাকা আম রাখুন (ইথিলিন)", () =>
            {
                _mgEthOn = !_mgEthOn;
                SetSwitch(_mgEth, _mgEthOn);
                if (_mgEthOn) ShowFlash("ইথিলিন গ্যাস", "পাকা আম থেকে ইথিলিন বের হয়ে কাঁচা আমকে দ্রুত পাকায়", 2.6f);
            });

            Section(get, "আমের ভেতরে কী আছে");
            var metersCard = Card(get, "Mango Meters", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _mgMeters = new[]
            {
                MakeMeter(metersCard, "ক্লোরোফিল (সবুজ)", MangoBitCol[0]),
                MakeMeter(metersCard, "ক্যারোটিনয়েড (হলুদ)", MangoBitCol[1]),
                MakeMeter(metersCard, "শ্বেতসার", Hex("ced4da")),
                MakeMeter(metersCard, "গ্লুকোজ · ফ্রুক্টোজ", MangoBitCol[3]),
                MakeMeter(metersCard, "জৈব এসিড (টক)", MangoBitCol[4]),
                MakeMeter(metersCard, "কাঠিন্য", Hex("74c0fc")),
            };

            // The quiz state is cleared by AskReset in ResetMango and read by AskGuide in
            // MangoGuide.
            _mgAsk = MakeAsk(get, "Mango Ask", ConceptContent.MQuiz);

            Pause(get);
            _ctrlRoots[Part] = get.gameObject;
        }

        /// <summary>
        /// Builds the static info pane for the mango part and registers it in _panes under Part.
        /// Nothing in it changes with the simulation.
        /// </summary>
        private void BuildMangoInfo(Transform content)
        {
            var info = VBox(content, 12f, "Mango Info");
            InfoHeader(info, "রসায়ন কী", ConceptContent.PartTags[0], "আম পাকা একটি রাসায়নিক পরিবর্তন");

            var intro = InfoBlock(info, "Intro");
            InfoText(intro, "প্রাকৃতিক বিজ্ঞানের যে শাখায় <b>পদার্থের গঠন, ধর্ম ও পরিবর্তন</b> নিয়ে আলোচনা করা হয় তাকে <b>রসায়ন</b> বলে। কাঁচা আম সবুজ, শক্ত ও টক; পাকা আম হলুদ, নরম ও মিষ্টি। আমের ভেতরের পদার্থগুলো বদলে নতুন পদার্থ তৈরি হয় বলেই এমন হয়।", 18f, CInk, "Body");
            Table(info, "Raw vs Ripe", "কাঁচা আম বনাম পাকা আম", ConceptContent.MHead, ConceptContent.MRows, 1.1f);
            PointCards(info, ConceptContent.MPoints);
            ExampleCards(info, ConceptContent.MExamples);
            _panes[Part] = info.gameObject;
        }

        /// <summary>
        /// Switch flags are cleared before SetSwitch so the visuals match the state. MangoUI runs
        /// last so the meters and labels show day 0.
        /// </summary>
        private void ResetMango()
        {
            _mgRun = false; _mgEthOn = false;
            SetSwitch(_mgAuto, false); SetSwitch(_mgEth, false);
            AskReset(_mgAsk);
            _mgDay = 0f;
            MangoUI();
        }

        /// <summary>
        /// The clamp keeps the day in 0..8: pressing plus at day 8 asks for 9 and gets 8.
        /// Done("m_day") is recorded even when the value does not change.
        /// </summary>
        private void MangoDay(float d)
        {
            _mgDay = Mathf.Clamp(d, 0f, 8f);
            Done("m_day");
            MangoUI();
        }

        /// <summary>
        /// Redraws every mango readout from the current ripeness. UpdateMango calls it only when
        /// the whole day changes, not every frame, so readouts between whole days lag the 3D model.
        /// </summary>
        private void MangoUI()
        {
            float r = MangoRipe;
            // The 0.001 margin keeps a day stored a hair below a whole number, such as 2.9999,
            // from showing as the previous day.
            int day = Mathf.FloorToInt(_mgDay + 0.001f);
            if (_mgStep != null)
            {
                SetText(_mgStep.value, ConceptContent.Bn(day));
                // Minus is disabled at day 0 and plus at day 8. The 7.999 threshold absorbs float
                // error from auto-run.
                SetPillDisabled(_mgStep.minus, _mgDay <= 0.001f);
                SetPillDisabled(_mgStep.plus, _mgDay >= 7.999f);
            }
            // Each amount is a linear blend of r, in the same order as the meters. For example, at
            // r = 0.5 they read 0.5, 0.625, 0.575, 0.55, 0.6 and 0.625.
            float[] amt = { 1f - r, 0.25f + 0.75f * r, 1f - 0.85f * r, 0.1f + 0.9f * r, 1f - 0.8f * r, 1f - 0.75f * r };
            // The loop runs over _mgMeters.Length, so amt must have at least as many entries.
            if (_mgMeters != null)
                for (int i = 0; i < _mgMeters.Length; i++) SetMeter(_mgMeters[i], amt[i], BnPct(amt[i]));

            // The stage name uses the thresholds 0.25 and 0.75, but colour, taste and texture
            // below each use their own. At r = 0.35, colour and taste have moved to their middle
            // wording while texture still reads as the first (hard) state.
            string col = r < 0.25f ? "কাঁচা আম" : r < 0.75f ? "পাকছে" : "পাকা আম";
            SetLabel(_mgTitle, "দিন " + ConceptContent.Bn(day) + " · " + col, CLabel);
            string taste = r < 0.3f ? "টক" : r < 0.7f ? "টক-মিষ্টি" : "মিষ্টি";
            string hue = r < 0.3f ? "সবুজ" : r < 0.7f ? "সবুজ-হলুদ" : "হলুদ";
            string tex = r < 0.4f ? "শক্ত" : r < 0.75f ? "একটু নরম" : "নরম";
            // The note that starch has turned to sugar is appended only once r exceeds 0.7.
            ShowTip("রং: <b>" + hue + "</b> · স্বাদ: <b>" + taste + "</b> · " + tex + (r > 0.7f ? " · শ্বেতসার ভেঙে চিনি হয়েছে" : ""));
            UpdateBadge();
        }

        /// <summary>
        /// Runs once per frame. dt drives day progress, the spin and the gas spawn timer. Gas
        /// motion uses raw instead, so it moves according to raw whatever dt is.
        /// </summary>
        private void UpdateMango(float dt, float raw)
        {
            float t = Time.time;

            if (_mgRun && dt > 0f)
            {
                // The day is floored before advancing so that MangoUI runs only when the integer
                // day changes. At 0.4 days per second, that is about once every 2.5 seconds.
                int dBefore = Mathf.FloorToInt(_mgDay);
                // From day 0, ripening takes 8 / 0.4 = 20 seconds without ethylene and 8 / 1.1 ≈
                // 7.3 seconds with it. The Min caps the day at 8.
                _mgDay = Mathf.Min(8f, _mgDay + dt * (_mgEthOn ? 1.1f : 0.4f));
                if (Mathf.FloorToInt(_mgDay) != dBefore) MangoUI();
                // On reaching day 8, auto-run turns itself off and the switch is updated before
                // the celebration, so the next toggle starts a fresh run from day 0.
                if (_mgDay >= 8f)
                {
                    _mgRun = false;
                    SetSwitch(_mgAuto, false);
                    ShowFlash("আম পেকে গেছে!", "শ্বেতসার ও এসিড ভেঙে গ্লুকোজ-ফ্রুক্টোজ তৈরি হয়েছে", 3f);
                    Celebrate(Vector3.zero);
                    MangoUI();
                }
            }

            // Ripeness is read after the day has advanced, so this frame's visuals use the new
            // value.
            float r = MangoRipe;

            // spinSpeed is multiplied by Rad2Deg because Rotate takes degrees, which treats
            // spinSpeed as radians per second.
            if (_mgFruit) _mgFruit.Rotate(0f, dt * spinSpeed * 0.6f * Mathf.Rad2Deg, 0f);
            if (_mgSkin)
            {
                Color c = Color.Lerp(CRaw, CRipe, r);
                Tint(_mgSkin, c, c * 0.08f);
                // The fruit's height shrinks by up to 3% as it ripens: at r = 1 the y scale is
                // 2.75 × 0.97 = 2.6675.
                float sq = 1f - 0.03f * r;
                _mgSkin.transform.localScale = new Vector3(2.1f, 2.75f * sq, 1.8f);
            }
            // The blush stays fully transparent until r reaches 0.45, then eases in to an alpha of
            // 0.45 at r = 1.
            if (_mgBlush) TintColor(_mgBlush, new Color(CBlush.r, CBlush.g, CBlush.b, 0.45f * Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.45f, 1f, r))));
            // The leaf sways ±6 degrees about -62 on z, driven by time so it moves even when dt is
            // 0.
            if (_mgLeaf) _mgLeaf.localRotation = Quaternion.Euler(0f, 20f, -62f + 6f * Mathf.Sin(t * 1.3f));

            // inside bits
            float[] amt = { 1f - r, r, 1f - 0.85f * r, 0.1f + 0.9f * r, 1f - 0.8f * r };
            // n counts the bits seen so far of each kind. A bit is shown only while its position
            // within its kind is below round(amt × 6). At r = 0.5, kind 3 has amt 0.55, so
            // round(3.3) = 3 and its first three bits show. This array has five entries, and kind
            // 1 uses r directly, unlike the meter array in MangoUI.
            int[] n = new int[5];
            foreach (var b in _mgBits)
            {
                bool on = n[b.kind]++ < Mathf.RoundToInt(amt[b.kind] * 6f);
                // SetActive is called only when the state differs, which avoids redundant calls
                // every frame.
                if (b.t.gameObject.activeSelf != on) b.t.gameObject.SetActive(on);
                if (!on) continue;
                float aa = b.a + t * b.sp;
                // Each bit orbits on an ellipse with radius r0 on x and 0.6 × r0 on z, bobbing
                // ±0.15 around height h, offset by its phase ph.
                b.t.localPosition = new Vector3(Mathf.Cos(aa) * b.r0, b.h + 0.15f * Mathf.Sin(t * 1.7f + b.ph), Mathf.Sin(aa) * b.r0 * 0.6f);
                // Kind 2 bits use a slightly larger base size (0.26 against 0.22), and every bit
                // pulses by ±12%.
                b.t.localScale = Vector3.one * ((b.kind == 2 ? 0.26f : 0.22f) * (1f + 0.12f * Mathf.Sin(t * 4f + b.ph)));
            }

            // ethylene gas
            if (_mgEthOn && dt > 0f)
            {
                // While ethylene is on, one gas particle is activated every 0.7 seconds, taken
                // from the first inactive one in _mgGas. If all are active, that tick spawns
                // nothing.
                _mgGasT -= dt;
                if (_mgGasT <= 0f)
                {
                    _mgGasT = 0.7f;
                    foreach (var g in _mgGas)
                        if (!g.gameObject.activeSelf)
                        {
                            g.gameObject.SetActive(true);
                            // Particles start at x = -3.4, to the left of the fruit, with a random
                            // height and depth.
                            g.localPosition = new Vector3(-3.4f, Random.Range(-1.2f, 1.6f), Random.Range(-0.6f, 0.6f));
                            break;
                        }
                }
            }
            // Active particles keep moving even after the switch is off. Each one steps toward the
            // origin by raw × 1.3. It is hidden with a burst once within 1.3 units of the centre,
            // or hidden at once, without a burst, when ethylene is off.
            foreach (var g in _mgGas)
            {
                if (!g.gameObject.activeSelf) continue;
                g.localPosition = Vector3.MoveTowards(g.localPosition, Vector3.zero, raw * 1.3f);
                g.Rotate(0f, raw * 90f, raw * 40f);
                if (g.localPosition.magnitude < 1.3f || !_mgEthOn)
                {
                    if (_mgEthOn) Burst(g.localPosition, Hex("dee2e6"), 6, 1.2f, 0.12f, 0.5f);
                    g.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Shows the whole day out of 8, using the same 0.001 margin as MangoUI so the badge and
        /// the stepper agree.
        /// </summary>
        private string MangoBadge() => "আম · দিন " + ConceptContent.Bn(Mathf.FloorToInt(_mgDay + 0.001f)) + " / " + ConceptContent.Bn(8);

        /// <summary>
        /// While the fruit is unripe and auto-run is off, the hint points at the stepper row.
        /// Otherwise the quiz guide gets a turn, and if it returns false, the hint is cleared with
        /// "none".
        /// </summary>
        private void MangoGuide()
        {
            if (_mgDay < 7.99f && !_mgRun) { Hint("m_ripe", null, RowOf(_mgStep)); return; }
            if (AskGuide(_mgAsk)) return;
            Hint("none");
        }

        // ----------------------------------------------------- stage
        private void ClearResearchRefs()
        {
            // Nulls every research stage and control reference. The lists are cleared rather than
            // replaced, so the same instances are reused. Null checks such as the one on _rsTable
            // in ResetResearch then treat the part as unbuilt.
            _rsRoot = _rsRod = _rsCrystalRoot = _rsFrost = null;
            _rsFrostR = null;
            _rsBeaker = null;
            _rsThermo = null;
            _rsTitle = _rsScale = null;
            _rsKit3D.Clear();
            _rsCrystals.Clear();
            _rsDrops.Clear();
            _rsStepBg.Clear();
            _rsStepText.Clear();
            _rsBody = _rsMsg = null;
            _rsGuessBox = _rsKitBox = _rsAddBox = null;
            _rsGuess = _rsKit = null;
            _rsNext = _rsAdd = _rsRestart = null;
            _rsAsk = null;
            _rsTable = null;
        }

        /// <summary>
        /// Builds the 3D research bench under _view. Each kit item's transform is added to
        /// _rsKit3D, and the crystal and dew pools start hidden.
        /// </summary>
        private void BuildResearchStage()
        {
            _rsRoot = Node("Research Model", _view, true).transform;
            BenchTop(_rsRoot, new Vector3(0f, -2.05f, 0f), new Vector3(7.4f, 0.18f, 2.6f));

            _rsBeaker = Beaker(_rsRoot, "Beaker", new Vector3(0f, -1.95f, 0f), 0.95f, 2.3f, 0.62f);
            _rsKit3D.Add(_rsBeaker.glass.transform);
            _rsKit3D.Add(_rsBeaker.liquid.transform);

            var jar = Node("NH4Cl Jar", _rsRoot, false).transform;
            jar.localPosition = new Vector3(2.35f, -1.95f, 0.2f);
            Part3D(jar, "Jar", BottleMesh, GlassMat, Vector3.zero, new Vector3(0.9f, 1.3f, 0.9f), CGlassTint);
            Part3D(jar, "Salt", CylMesh, SolidMat, new Vector3(0f, 0.3f, 0f), new Vector3(0.8f, 0.6f, 0.8f), Hex("f8f9fa"));
            Label(jar, "NH<sub>4</sub>Cl", Hex("dbe4ff"), 2.1f, name: "Jar Label").transform.localPosition = new Vector3(0f, 1.65f, 0f);
            _rsKit3D.Add(jar);

            _rsThermo = Thermometer(_rsRoot, "Thermometer", new Vector3(0.45f, -1.75f, -0.1f), 3.1f, 0f, 30f);
            _rsThermo.root.localRotation = Quaternion.Euler(0f, 0f, -10f);
            _rsKit3D.Add(_rsThermo.root);

            _rsRod = Part3D(_rsRoot, "Glass Rod", CylMesh, GlassMat, new Vector3(-0.35f, -0.6f, 0f), new Vector3(0.09f, 2.9f, 0.09f), Hex("e7f5ff", 0.5f)).transform;
            _rsKit3D.Add(_rsRod);

            var bal = Node("Balance", _rsRoot, false).transform;
            bal.localPosition = new Vector3(-2.5f, -1.95f, 0.2f);
            Box(bal, "Body", new Vector3(0f, 0.22f, 0f), new Vector3(1.4f, 0.45f, 1.1f), Hex("dee2e6"));
            Box(bal, "Display", new Vector3(0f, 0.25f, -0.56f), new Vector3(0.7f, 0.22f, 0.02f), Hex("0b3d2e"), Hex("38d9a9") * 0.5f);
            Cyl(bal, "Pan", new Vector3(0f, 0.5f, 0f), 0.55f, 0.05f, Hex("adb5bd"));
            (_rsScale = Label(bal, "০.০ গ্রাম", Hex("63e6be"), 1.7f, name: "Scale Label")).transform.localPosition = new Vector3(0f, 0.95f, -0.2f);
            _rsKit3D.Add(bal);

            var burner = Burner(_rsRoot, "Burner", new Vector3(-1.3f, -1.95f, 0.8f));
            _rsKit3D.Add(burner.root);

            var magnet = Node("Magnet", _rsRoot, false).transform;
            magnet.localPosition = new Vector3(1.3f, -1.75f, 0.9f);
            Box(magnet, "N", new Vector3(-0.2f, 0f, 0f), new Vector3(0.4f, 0.3f, 0.3f), Hex("e03131"));
            Box(magnet, "S", new Vector3(0.2f, 0f, 0f), new Vector3(0.4f, 0.3f, 0.3f), Hex("1c7ed6"));
            _rsKit3D.Add(magnet);

            _rsCrystalRoot = Node("Crystals", _rsRoot, false).transform;
            // Fourteen crystals are pooled inactive. ResearchAdd reactivates and scatters all of
            // them on each addition instead of creating new objects.
            for (int i = 0; i < 14; i++)
            {
                var c = Box(_rsCrystalRoot, "Crystal " + (i + 1), Vector3.zero, Vector3.one * 0.12f, Hex("f8f9fa"), Hex("ffffff") * 0.15f);
                c.gameObject.SetActive(false);
                _rsCrystals.Add(c.transform);
            }
            for (int i = 0; i < 18; i++)
            {
                // Successive drops step 2.39996 radians around a circle of radius 0.99, so
                // neighbouring indices land far apart. Their heights cycle through six levels 0.22
                // apart.
                float a = i * 2.39996f;
                var d = Orb(_rsRoot, "Dew " + (i + 1), new Vector3(Mathf.Cos(a) * 0.99f, -1.75f + (i % 6) * 0.22f, Mathf.Sin(a) * 0.99f), 0.035f, Hex("d0ebff", 0.85f), Hex("a5d8ff") * 0.3f);
                d.gameObject.SetActive(false);
                _rsDrops.Add(d.transform);
            }
            var frost = Glow(_rsRoot, Hex("74c0fc", 0.8f), 3.4f, "Cold Glow");
            frost.localPosition = new Vector3(0f, -0.9f, 0f);
            _rsFrost = frost;
            _rsFrostR = frost.GetComponent<MeshRenderer>();

            (_rsTitle = Label(_rsRoot, "", CLabel, 3.4f, name: "Name Label")).transform.localPosition = new Vector3(0f, 2.4f, 0f);
            _result3D = ResultLabel(_rsRoot, 2f, 9f);
        }

        // ----------------------------------------------------- controls
        private void BuildResearchControls(Transform content)
        {
            // Builds the research panel. Step row backgrounds and texts go into the parallel lists
            // _rsStepBg and _rsStepText, indexed by step number.
            var get = VBox(content, 10f, "Research Panel");
            Section(get, "গবেষণার ধাপ");
            var track = Card(get, "Step Track", CPanelCard, 12f, new RectOffset(10, 10, 8, 10), 4f);
            for (int i = 0; i < ConceptContent.Steps.Length; i++)
            {
                GridRow(track, new[] { ConceptContent.Bn(i + 1), ConceptContent.Steps[i] }, false, null,
                    out var cells, out var bg, 0.25f);
                cells[1].alignment = TextAlignmentOptions.MidlineLeft;
                _rsStepBg.Add(bg);
                _rsStepText.Add(cells[1]);
            }

            var card = Card(get, "Step Card", CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            _rsBody = InfoText(card, "", 17f, CInk, "Step Body");

            _rsGuessBox = VBox(card, 6f, "Guess Buttons");
            _rsGuess = new List<Pill>();
            for (int i = 0; i < ConceptContent.Guess.Length; i++)
            {
                // The loop index is copied into k so each lambda captures its own value. Capturing
                // i directly would give every button the loop's final value.
                int k = i;
                var p = MakePill(_rsGuessBox, ConceptContent.Guess[i], 1, () => ResearchGuess(k), 16f);
                WidePill(p);
                _rsGuess.Add(p);
            }
            _rsKitBox = Flow(card, 7f, 7f, "Kit Buttons");
            _rsKit = new List<Pill>();
            for (int i = 0; i < ConceptContent.Kit.Length; i++)
            {
                int k = i;
                _rsKit.Add(MakePill(_rsKitBox, ConceptContent.Kit[i], 1, () => ResearchKit(k), 15f));
            }
            _rsAddBox = VBox(card, 6f, "Add Box");
            _rsAdd = MakePill(_rsAddBox, "৫ গ্রাম NH<sub>4</sub>Cl দিন ও নাড়ুন", 0, ResearchAdd, 17f);
            _rsNext = MakePill(card, "পরের ধাপ →", 0, ResearchNext, 17f);

            NoteCard(get, out _rsMsg);
            // When the callback's first argument is 0, it jumps to step 5, which ResearchStep
            // clamps to the last step. Otherwise it does nothing unless ok is true. A guess at
            // index 1 counts as matching the result.
            _rsAsk = MakeAsk(get, "Research Ask", ConceptContent.RAnalyse, (i, ok) =>
            {
                if (i == 0) { ResearchStep(5); return; }
                if (!ok) return;
                bool same = _rsGuessed == 1;
                // If no guess was made (_rsGuessed is -1), "?" is shown instead of indexing Guess.
                Note(_rsMsg, "<b>ফলাফল:</b> অ্যামোনিয়াম ক্লোরাইড পানিতে দ্রবীভূত হলে তাপ শোষিত হয়। আপনার অনুমান ছিল \"" +
                    (_rsGuessed >= 0 ? ConceptContent.Guess[_rsGuessed] : "?") + "\"। " +
                    (same ? "অনুমান মিলে গেছে!" : "অনুমান মেলেনি, আর এটাই বিজ্ঞান: পরীক্ষার তথ্য দেখে সিদ্ধান্ত বদলাতে হয়।"), 1);
                ShowFlash("গবেষণা সম্পন্ন!", "তাপহারী দ্রবণ", 3f);
            });
            _rsRestart = MakePill(get, "নতুন করে শুরু করুন", 2, ResetResearch, 16f);

            _ctrlRoots[Part] = get.gameObject;
        }

        private void BuildResearchInfo(Transform content)
        {
            var info = VBox(content, 12f, "Research Info");
            InfoHeader(info, "অনুসন্ধান ও গবেষণা প্রক্রিয়া", ConceptContent.PartTags[3], "প্রশ্ন থেকে সিদ্ধান্ত: ৬টি ধাপ");

            var intro = InfoBlock(info, "Intro");
            InfoText(intro, "বিজ্ঞানীরা ধাপে ধাপে অনুসন্ধান করেন। প্রশ্ন: <b>পানিতে অ্যামোনিয়াম ক্লোরাইড (NH<sub>4</sub>Cl) দ্রবীভূত করলে কী হয়?</b> বিকারে ২৫০ মিলি পানি নিয়ে ৫ গ্রাম করে NH<sub>4</sub>Cl দিয়ে প্রতিবার তাপমাত্রা মাপা হলো।", 18f, CInk, "Body");

            // One table row per Grams entry is created. Only the first row gets its temperature;
            // the rest show "?", and ResetResearch later restores that "?".
            var rows = new string[ConceptContent.Grams.Length][];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = new[] { ConceptContent.Bn(ConceptContent.Grams[i]) + " গ্রাম", i == 0 ? ConceptContent.Bn(ConceptContent.Temps[0]) + "°C" : "?" };
            _rsTable = Table(info, "Table 1.03", "টেবিল ১.০৩ · অ্যামোনিয়াম ক্লোরাইড পানিতে দ্রবীভূতকরণ",
                new[] { "দ্রবীভূত NH<sub>4</sub>Cl", "দ্রবণের তাপমাত্রা" }, rows, 1f);

            var steps = new string[ConceptContent.Steps.Length];
            // StepBody must have at least Steps.Length entries, or this copy throws.
            for (int i = 0; i < steps.Length; i++) steps[i] = ConceptContent.StepBody[i];
            PointCards(info, steps);
            ExampleCards(info, ConceptContent.RExamples);
            _panes[Part] = info.gameObject;
        }

        /// <summary>
        /// Returns the research part to its start. _rsAddT = -1 means no addition is in progress,
        /// which is the state ResearchAdd requires. Table rows from index 1 get "?" again, leaving
        /// the first row's starting temperature.
        /// </summary>
        private void ResetResearch()
        {
            _rsPicked.Clear();
            _rsAdds = 0; _rsGuessed = -1; _rsTemp = ConceptContent.Temps[0]; _rsAddT = -1f;
            AskReset(_rsAsk);
            foreach (var c in _rsCrystals) c.gameObject.SetActive(false);
            if (_rsTable != null)
                for (int r = 1; r < _rsTable.Count; r++)
                {
                    SetText(_rsTable[r][1], "?");
                    _rsTable[r][1].color = CMuted;
                }
            Note(_rsMsg, "", 0);
            ResearchStep(0);
        }

        private void ResearchStep(int s)
        {
            // The clamp keeps _rsStep a valid index into Steps, so a request such as
            // ResearchStep(5) with fewer steps lands on the last one.
            _rsStep = Mathf.Clamp(s, 0, ConceptContent.Steps.Length - 1);
            ResearchUI();
        }

        private void ResearchNext()
        {
            // Done is recorded with the current step before the gates, so a blocked attempt still
            // counts. Step 1 needs a guess, and step 2 needs exactly the right kit.
            Done("r_next" + _rsStep);
            if (_rsStep == 1 && _rsGuessed < 0) return;
            if (_rsStep == 2 && !ResearchKitReady()) return;
            ResearchStep(_rsStep + 1);
        }

        private void ResearchGuess(int i)
        {
            _rsGuessed = i;
            Done("r_guess");
            Note(_rsMsg, "অনুমান লেখা হলো: <b>" + ConceptContent.Guess[i] + "</b>। এখন পরীক্ষা করে দেখতে হবে অনুমান ঠিক কি না।", 0);
            ResearchUI();
        }

        /// <summary>
        /// This requires an exact match: every needed item is picked and no unneeded one is.
        /// Picking everything fails because unneeded items are present.
        /// </summary>
        private bool ResearchKitReady()
        {
            for (int i = 0; i < ConceptContent.Kit.Length; i++)
                if (ConceptContent.KitNeeded[i] != _rsPicked.Contains(i)) return false;
            return true;
        }

        private void ResearchKit(int i)
        {
            Done("r_kit");
            // Pressing a kit item toggles it in or out of _rsPicked.
            if (_rsPicked.Contains(i)) _rsPicked.Remove(i);
            else _rsPicked.Add(i);
            // A warning about an unneeded item takes priority over the success message. Removing
            // items just clears the note unless the kit then matches.
            if (!ConceptContent.KitNeeded[i] && _rsPicked.Contains(i))
                Note(_rsMsg, "<b>" + ConceptContent.Kit[i] + "</b> এই পরীক্ষায় লাগবে না। আমরা কিছু গরম করছি না বা চুম্বকের কাজও নেই। এটি বাদ দিন।", 2);
            else if (ResearchKitReady())
                Note(_rsMsg, "<b>পরিকল্পনা ঠিক আছে!</b> বিকার, পানি, NH<sub>4</sub>Cl, থার্মোমিটার, কাচদণ্ড আর ব্যালেন্স হলেই চলবে।", 1);
            else
                Note(_rsMsg, "", 0);
            ResearchUI();
        }

        private void ResearchAdd()
        {
            // Presses are ignored while an addition is in progress (_rsAddT >= 0) or once
            // additions reach Grams.Length - 1. The first Grams entry is the starting row, so five
            // entries allow four additions.
            if (_rsAddT >= 0f || _rsAdds >= ConceptContent.Grams.Length - 1) return;
            Done("r_add");
            _rsAdds++;
            // Setting _rsAddT to 0 marks an addition in progress, and the guard above blocks
            // further adds until it goes below 0 again.
            _rsAddT = 0f;
            for (int i = 0; i < _rsCrystals.Count; i++)
            {
                var c = _rsCrystals[i];
                c.gameObject.SetActive(true);
                // Crystals are stacked above the beaker, each 0.08 higher than the last, with
                // random x and z jitter and a random rotation.
                c.localPosition = new Vector3(Random.Range(-0.35f, 0.35f), 1.1f + i * 0.08f, Random.Range(-0.3f, 0.3f));
                c.localScale = Vector3.one * 0.12f;
                c.localRotation = Random.rotation;
            }
            ResearchUI();
        }
    }
}
