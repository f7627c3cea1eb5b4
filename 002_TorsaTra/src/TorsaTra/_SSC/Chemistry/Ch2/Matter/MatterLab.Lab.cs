/*
 * Two interactive lab rooms for MatterLab: gas spreading, shown either as diffusion in a
 * partitioned box or as effusion from two pinholed balloons, and sublimation of a chosen solid in
 * a china dish under an inverted funnel. Each room builds a 3D stage, a controls panel and an info
 * pane. Its controls write shared fields (_dfMode, _dfGas, _dfTemp, _sbKind, _sbOn) and then call
 * a restart or UI method, which re-tints the scene and refreshes labels, meters and tips. In the
 * sublimation room, UpdateSublime adds heat each frame while the burner is on. It derives every
 * grain, melt, vapour and deposit visual from that heat, and records which solids have been
 * tested.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Slider = UnityEngine.UI.Slider;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    /// <summary>
    /// "পদার্থের অবস্থা ও ধর্ম · পরীক্ষণভিত্তিক মডেল" — two rooms.
    /// Gas spreading/effusion · Sublimation.
    /// </summary>
    public partial class MatterLab
    {
        /// <summary>√((T+273)/298) — how quickly a gas rushes in or out. 25 °C → 1.</summary>
        float TempFactor => Mathf.Sqrt((_dfTemp + 273f) / 298f);

        /// <summary>Graham's law: rate ∝ 1/√M.</summary>
        static float SpeedOf(float mass) => 1f / Mathf.Sqrt(mass);

        // ==================================================================
        #region Diffusion, effusion & Graham
        // ==================================================================
        void BuildSpreadStage()
        {
            _dfRoot = Node("Spread Model", _view, true).transform;

            // --- Mode 1: the partitioned box that opens -------------------
            _dfBoxRoot = Node("Diffusion Box", _dfRoot, false).transform;
            // The glass is sized at twice DfBox plus a margin, so DfBox acts as the box's
            // half-extents; SpreadRestart scatters motes within ±DfBox less a 0.15 inset.
            Part3D(_dfBoxRoot, "Glass Box", BoxMesh, GlassMat, Vector3.zero, DfBox * 2f + Vector3.one * 0.1f, Hex("cfe6ff", 0.12f));
            // A thin slab at x = 0 spanning the full height and depth, dividing the gas half
            // (negative x) from the air half (positive x).
            _dfWall = Box(_dfBoxRoot, "Partition", Vector3.zero, new Vector3(0.06f, DfBox.y * 2f, DfBox.z * 2f),
                          Hex("dee2e6")).transform;
            // Even indices are gas and odd are air, giving 22 of each; the numbering counts within
            // each kind, so i = 0 is "Gas 1", i = 1 is "Air 1" and i = 43 is "Air 22".
            for (int i = 0; i < 44; i++)
            {
                bool gas = i % 2 == 0;
                var m = Orb(_dfBoxRoot, (gas ? "Gas " : "Air ") + (i / 2 + 1), Vector3.zero, 0.11f,
                            Color.white);
                // Only the transform, renderer and side are fixed here; position, velocity and
                // colour are assigned by SpreadRestart.
                _dfMotes.Add(new GasMote { t = m.transform, r = m, left = gas });
            }

            // --- Mode 2: two balloons, one open pinhole -------------------
            _dfBalloonRoot = Node("Balloons", _dfRoot, false).transform;
            // Index 0 is balloon A on the left and index 1 is balloon B on the right;
            // SpreadRestart decides which gas each one holds.
            for (int b = 0; b < 2; b++)
            {
                var bal = new Balloon();
                bal.root = Node(b == 0 ? "Balloon A" : "Balloon B", _dfBalloonRoot, false).transform;
                bal.root.localPosition = new Vector3(b == 0 ? -1.5f : 1.5f, 0.2f, 0f);
                bal.bodyR = Ball(bal.root, "Rubber", 1f, () => Lit("balloon_rubber", Color.white, 0.75f, 0f, Color.black));
                bal.body = bal.bodyR.transform;
                Cyl(bal.root, "Knot", new Vector3(0f, -1.15f, 0f), 0.09f, 0.18f, Hex("495057"));
                Cyl(bal.root, "String", new Vector3(0f, -1.75f, 0f), 0.012f, 1.1f, Hex("adb5bd"));

                // The pinhole sits low on the side of the rubber, off-centre toward the viewer.
                bal.hole = Orb(bal.root, "Pinhole", new Vector3(0.55f, -0.75f, -0.4f), 0.04f, Hex("212529")).transform;

                // Starts blank; SpreadRestart writes the gas formula into it.
                bal.label = Label(bal.root, "", Hex("dbe4ff"), 2.4f, "Gas Label");
                bal.label.transform.localPosition = new Vector3(0f, 1.55f, 0f);
                _dfBal[b] = bal;
            }
            // A pool of 20 escaping-gas particles, created hidden; SpreadRestart hides them again
            // on every restart.
            for (int i = 0; i < 20; i++)
            {
                var p = Orb(_dfBalloonRoot, "Escaping " + (i + 1), Vector3.zero, 0.06f, Color.white);
                p.gameObject.SetActive(false);
                _dfPuffs.Add(p.transform);
            }
            _dfTitle = Label(_dfRoot, "", CLabel, 3.4f, "Name Label");
            _dfTitle.transform.localPosition = new Vector3(0f, 2.2f, 0f);

            // _result3D is a shared field, and BuildSublimeStage assigns it as well, so whichever
            // stage is built last owns it.
            _result3D = ResultLabel(_dfRoot, 1.75f, 9f);
        }

        void BuildSpreadControls(Transform content)
        {
            var stack = VBox(content, 10, "Spread Panel");
            // Pill 0 is diffusion and pill 1 is effusion; choosing either discards any run in
            // progress through SpreadRestart.
            _dfModes = PillFlow(stack, "Mode Buttons", 2, 0, 17, i =>
            {
                Done("d_mode"); _dfMode = i; SpreadRestart();
            });
            SetPillText(_dfModes[0], "ব্যাপন");
            SetPillText(_dfModes[1], "নিঃসরণ");

            Section(stack, "গ্যাস বাছুন");
            // The pill index is used directly as _dfGas, which indexes MatterContent.Gas, GasMass
            // and GasCol in step.
            _dfGases = PillFlow(stack, "Gas Buttons", MatterContent.Gas.Length, 1, 17, i =>
            {
                Done("d_gas"); _dfGas = i; SpreadRestart();
            });
            for (int i = 0; i < MatterContent.Gas.Length; i++)
                SetPillText(_dfGases[i], $"{MatterContent.Gas[i]} · {MatterContent.Bn(MatterContent.GasMass[i], 0)}");

            // The range is 0–100 °C. Moving the slider only refreshes the UI and does not restart,
            // so temperature can change mid-run; TempFactor reads _dfTemp.
            _dfTempText = SliderRow(stack, "তাপমাত্রা", out _dfSlider, 0f, 100f, Hex("ff922b"), v =>
            {
                _dfTemp = v; SpreadUI();
            });

            var row = HBox(stack, 8f, TextAnchor.MiddleLeft, "Spread Actions");
            // Go starts the current run; Again restarts it with freshly scattered particles.
            _dfGo = MakePill(row, "শুরু করুন", 0, SpreadGo, 17f);
            _dfAgain = MakePill(row, "আবার", 1, SpreadRestart, 16f);

            // Meters — one card per mode.
            _dfDiffBox = Card(stack, "Mix Card", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            _dfMix = MakeMeter(_dfDiffBox, "মিশ্রণ সম্পূর্ণ", Hex("63e6be"));
            // The mix card and the balloon card both exist, and SpreadUI switches on only the one
            // for the current mode.
            _dfEffBox = Card(stack, "Balloon Card", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            _dfMeterA = MakeMeter(_dfEffBox, $"বেলুন ক (বাছাই করা গ্যাস)", Hex("74c0fc"));
            _dfMeterB = MakeMeter(_dfEffBox, "বেলুন খ (O<sub>2</sub>)", Hex("ff8787"));

            NoteCard(stack, out _dfMsg);
            _dfAsk = MakeAsk(stack, "Spread Ask", MatterContent.DQuiz, null);
            Pause(stack);
            _ctrlRoots[Part] = stack.gameObject;
        }

        void BuildSpreadInfo(Transform content)
        {
            var stack = VBox(content, 12f, "Spread Info");
            InfoHeader(stack, "গ্যাসের ধর্ম", MatterContent.PartTags[2], "ব্যাপন বনাম নিঃসরণ");
            var intro = InfoBlock(stack, "Intro");
            InfoText(intro, "<b>ব্যাপন:</b> কোনো মাধ্যমে একটি পদার্থের কণা স্বতঃস্ফূর্তভাবে সব দিকে সমানভাবে " +
                            "ছড়িয়ে পড়া। <b>নিঃসরণ:</b> সরু ছিদ্রপথে গ্যাসের কণা উচ্চচাপ থেকে নিম্নচাপের দিকে " +
                            "বেরিয়ে আসা। দুই ক্ষেত্রেই হালকা গ্যাস দ্রুত, তাপমাত্রা বাড়লে হার বাড়ে।", 18f, CInk, "Body");
            Table(stack, "Compare Table", "ব্যাপন ও নিঃসরণের পার্থক্য", MatterContent.DHead, MatterContent.DRows, 0.9f);
            // One row per gas, giving the formula with its name, the mass, and Graham's ratio
            // against entry 3, which the header labels CO₂. A mass shows one decimal only when it
            // has a fraction, so 36.5 keeps ".5" and 32 shows none. A mass of 4 against 44 gives
            // √11 ≈ 3.3×.
            var rows = new string[MatterContent.Gas.Length][];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = new[] { $"{MatterContent.Gas[i]} {MatterContent.GasName[i]}",
                                  MatterContent.Bn(MatterContent.GasMass[i], MatterContent.GasMass[i] % 1f > 0 ? 1 : 0),
                                  $"{MatterContent.Bn(Mathf.Sqrt(MatterContent.GasMass[3] / MatterContent.GasMass[i]), 1)}×" };
            Table(stack, "Rate Table", "আণবিক ভর ও তুলনামূলক হার", new[] { "গ্যাস", "আণবিক ভর", "CO<sub>2</sub>-এর তুলনায় হার" }, rows, 1.5f);
            ExampleCards(stack, MatterContent.DExamples);
            _panes[Part] = stack.gameObject;
        }

        void ResetSpread()
        {
            // The defaults are diffusion, gas 1 and 25 °C, where TempFactor = √(298/298) = 1.
            _dfMode = 0; _dfGas = 1; _dfTemp = 25f;
            // Setting the value without notify keeps the slider callback from running SpreadUI,
            // since SpreadRestart refreshes the UI anyway.
            if (_dfSlider) _dfSlider.SetValueWithoutNotify(_dfTemp);
            AskReset(_dfAsk);
            SpreadRestart();
        }

        /// <summary>Re-poses every particle and balloon for the current setup.</summary>
        void SpreadRestart()
        {
            // A negative _dfRun means not started; SpreadGo sets it to 0, and any value ≥ 0 locks
            // the Go button and the other gas pills.
            _dfRun = -1f;
            // The partition offset and both one-time "shown" flags go back to their starting
            // values for the new run.
            _dfWallY = 0f;
            _dfMixShown = _dfRaceShown = false;
            for (int i = 0; i < _dfMotes.Count; i++)
            {
                var m = _dfMotes[i];
                // Gas motes get negative x and air motes positive x, with |x| in [0.15, DfBox.x −
                // 0.15], so none start on the partition or against a wall.
                float xl = Random.Range(0.15f, DfBox.x - 0.15f) * (m.left ? -1f : 1f);
                m.p = new Vector3(xl, Random.Range(-DfBox.y + 0.15f, DfBox.y - 0.15f), Random.Range(-DfBox.z + 0.15f, DfBox.z - 0.15f));
                // Each mote gets a random unit direction as its starting velocity.
                m.v = Random.onUnitSphere;
                // Chosen gas is coloured; everything else is air.
                var c = m.left ? Hex(MatterContent.GasCol[_dfGas]) : Hex("f1f3f5");
                // Emission is set at 35% of the base colour so the coloured gas stands out against
                // the air.
                Tint(m.r, c, c * 0.35f);
            }
            // Balloon A keeps whichever gas is chosen; B always holds oxygen.
            for (int b = 0; b < 2; b++)
            {
                var bal = _dfBal[b];
                if (bal == null) continue;
                // Index 2 is treated as oxygen, matching SpeedOf(32) in SpreadUI; if gas 2 itself
                // is chosen, both balloons hold the same gas.
                bal.gas = b == 0 ? _dfGas : 2;
                bal.mass = MatterContent.GasMass[bal.gas];
                // A full balloon has amount 1, and doneAt = −1 marks it as not yet emptied.
                bal.amount = 1f; bal.doneAt = -1f;
                var c = Hex(MatterContent.GasCol[bal.gas]);
                Tint(bal.bodyR, Color.Lerp(c, Color.white, 0.15f), c * 0.15f);
                SetLabel(bal.label, MatterContent.Gas[bal.gas], Hex("dbe4ff"));
            }
            foreach (var p in _dfPuffs) p.gameObject.SetActive(false);
            Note(_dfMsg, "", 0);
            SpreadUI();
        }

        void SpreadGo()
        {
            // Presses during a run are ignored; only SpreadRestart returns _dfRun below zero.
            if (_dfRun >= 0f) return;
            Done("d_go");
            _dfRun = 0f;
            Note(_dfMsg, _dfMode == 0
                ? "পার্টিশন সরানো হলো। কণাগুলো নিজে থেকেই অন্য পাশে ছড়িয়ে পড়ছে, কেউ ধাক্কা দিচ্ছে না।"
                : "দুটি বেলুনে একই মাপের সূক্ষ্ম ছিদ্র করা হলো। কোনটি আগে চুপসে যায় দেখুন।", 0);
            SpreadUI();
        }

        /// <summary>How evenly the two gases have mixed — balanced halves read 1.</summary>
        float SpreadMix()
        {
            // Counts the gas motes that have crossed to the right. A perfect mix puts half of them
            // there, so right/(n/2) reaches 1: with 22 gas motes, 11 across read 1 and 5 across
            // read about 0.45. Overshoot clamps to 1, and no gas motes read 0.
            int n = 0, right = 0;
            foreach (var m in _dfMotes) { if (!m.left) continue; n++; if (m.p.x > 0) right++; }
            return n == 0 ? 0f : Mathf.Clamp01(right / (n * 0.5f));
        }

        void SpreadUI()
        {
            // The null guards let this run before the controls panel exists or after it is gone.
            if (_dfModes != null)
                for (int i = 0; i < 2; i++) SetPillOn(_dfModes[i], i == _dfMode);
            if (_dfGases != null)
                for (int i = 0; i < _dfGases.Count; i++)
                {
                    SetPillOn(_dfGases[i], i == _dfGas);
                    // During a run the chosen gas pill stays enabled, so pressing it still
                    // restarts; every other gas is greyed out.
                    SetPillDisabled(_dfGases[i], _dfRun >= 0f && i != _dfGas);
                }
            SetText(_dfTempText, $"{MatterContent.Bn(Mathf.RoundToInt(_dfTemp))}°C");
            SetPillText(_dfGo, _dfMode == 0 ? "পার্টিশন সরান" : "ছিদ্র করুন");
            SetPillDisabled(_dfGo, _dfRun >= 0f);

            // Each room has its own picture, controls and meters — only the current
            // room's are switched on.
            if (_dfBoxRoot) _dfBoxRoot.gameObject.SetActive(_dfMode == 0);
            // The stage roots and the meter cards toggle together, so each mode shows only its own
            // picture and meter.
            if (_dfBalloonRoot) _dfBalloonRoot.gameObject.SetActive(_dfMode == 1);
            if (_dfDiffBox) _dfDiffBox.gameObject.SetActive(_dfMode == 0);
            if (_dfEffBox) _dfEffBox.gameObject.SetActive(_dfMode == 1);

            var gas = MatterContent.Gas[_dfGas];
            SetLabel(_dfTitle, _dfMode == 0 ? $"{gas} ও বাতাসের ব্যাপন" : $"{gas} বনাম O<sub>2</sub> · নিঃসরণ", CLabel);

            // Graham as a number: how many times faster this gas leaves than O₂.
            float rel = SpeedOf(MatterContent.GasMass[_dfGas]) / SpeedOf(32f);
            // rel = √(32/M) from Graham's law. M = 2 gives 4 "গুণ দ্রুত", while M = 44 gives about
            // 0.85 and switches the wording to "ধীরে", because the switch point is rel ≥ 1.
            ShowTip(_dfMode == 0
                ? $"রঙিন কণা {gas} (ভর {MatterContent.Bn(MatterContent.GasMass[_dfGas], 0)}), সাদা কণা বাতাস (গড় ভর ২৯)। " +
                  "ভর কম হলে আর তাপমাত্রা বেশি হলে দ্রুত মেশে।"
                : $"{gas} বের হবে O<sub>2</sub>-এর চেয়ে <b>{MatterContent.Bn(rel, 2)} গুণ</b> " +
                  $"{(rel >= 1f ? "দ্রুত" : "ধীরে")} (√(৩২/{MatterContent.Bn(MatterContent.GasMass[_dfGas], 0)}))।");
            UpdateBadge();
        }

        string SpreadBadge() => (_dfMode == 0 ? "ব্যাপন · " : "নিঃসরণ · ") + MatterContent.Gas[_dfGas];

        void SpreadGuide()
        {
            // The hints come in priority order: first the Go button until a run starts, then the
            // mode pills if the mode was never changed, then the quiz, else nothing. Putting mode
            // and gas in the Go hint's key lets the hint re-appear for each new setup.
            if (_dfRun < 0f) { Hint("d_go" + _dfMode + _dfGas, new[] { _dfGo }); return; }
            if (!_gDone.Contains("d_mode")) { Hint("d_mode", null, FlowOf(_dfModes)); return; }
            if (!AskGuide(_dfAsk)) Hint("none");
        }
        #endregion

        // ==================================================================
        #region Sublimation (ঊর্ধ্বপাতন) — solid ⇄ vapour
        // ==================================================================
        void ClearSublimeRefs()
        {
            // Object references are nulled but the three lists are only cleared, so they must
            // already exist; a later build refills them from empty.
            _sbRoot = _sbPuddle = null; _sbPuddleR = null; _sbBurner = null;
            _sbGrains.Clear(); _sbVapor.Clear(); _sbDeposit.Clear();
            _sbTitle = null; _sbPills = null; _sbFire = null; _sbMsg = null;
            _sbProgress = null; _sbTable = null; _sbAsk = null;
        }

        /// <summary>
        /// Heat grows by dt, so progress is full after 7 seconds of burner time: 3.5 s reads 0.5.
        /// </summary>
        float SubProgress => Mathf.Clamp01(_sbHeat / 7f);

        /// <summary>How wide the funnel is at height y — it tapers to a neck at the top.</summary>
        static float FunnelR(float y) => Mathf.Lerp(1.1f, 0.16f, Mathf.InverseLerp(-0.55f, 0.55f, y));

        void BuildSublimeStage()
        {
            _sbRoot = Node("Sublime Model", _view, true).transform;
            // The china dish rests in a tripod-and-gauze ring stand; the funnel
            // hangs inverted over it with cotton plugged at the neck.
            Cyl(_sbRoot, "Gauze", new Vector3(0f, -0.82f, 0f), 1.3f, 0.05f, Hex("868e96"));
            // Three legs 120° apart (2.0944 rad), on an ellipse squashed to 0.6 in z. Each leg is
            // tilted 8° so its foot splays outward.
            for (int i = 0; i < 3; i++)
            {
                var a = i * 2.0944f;
                Cyl(_sbRoot, "Tripod Leg " + (i + 1),
                    new Vector3(Mathf.Cos(a) * 1.0f, GraphY0, Mathf.Sin(a) * 0.6f),
                    0.045f, 1.75f, Hex("495057")).transform.localRotation = Quaternion.Euler(Mathf.Sin(a) * 8f, 0f, -Mathf.Cos(a) * 8f);
            }
            _sbBurner = Burner(_sbRoot, "Burner", new Vector3(0f, -2.6f, 0f));

            Part3D(_sbRoot, "China Dish", PanMesh,
                   Lit("sublime_dish", Color.white, 0.8f, 0f, Color.black),
                   new Vector3(0f, -0.79f, 0f), new Vector3(2.3f, 1.6f, 2.3f), Hex("f8f9fa"));

            var funnel = Part3D(_sbRoot, "Funnel", FunnelMesh, GlassMat,
                   new Vector3(0f, 1.45f, 0f), new Vector3(2.2f, 2f, 2.2f), Hex("cfe6ff", 0.22f));
            // Flipping the funnel 180° about x turns its wide mouth down over the dish and its
            // neck up toward the cotton.
            funnel.transform.localRotation = Quaternion.Euler(180f, 0f, 0f);

            // Five small orbs stacked upward from y = 1.5 with slight random jitter form the plug.
            for (int i = 0; i < 5; i++)                       // cotton wool plug
                Orb(_sbRoot, "Cotton " + (i + 1), new Vector3(Random.Range(-0.06f, 0.06f), 1.5f + i * 0.06f, Random.Range(-0.06f, 0.06f)), 0.1f, Hex("f8f9fa"));

            // Grains sit around the dish's base; only the salt in the mixture survives heat.
            for (int i = 0; i < 18; i++)
            {
                // The golden-angle step (2.39996 rad) and the fractional part of i·0.618 spread
                // grains evenly over radii 0.2–0.8; i = 1 gives r ≈ 0.571.
                var a = i * 2.39996f;
                float r = 0.2f + 0.6f * (i * 0.618f % 1f);
                var g = Box(_sbRoot, "Grain " + (i + 1), Vector3.zero, Vector3.one * 0.12f, Color.white);
                g.transform.localRotation = Random.rotation;
                // Odd-indexed grains are flagged as salt; the flag only changes behaviour when
                // kind 6 is selected.
                _sbGrains.Add(new Grain { t = g.transform, r = g, home = new Vector3(Mathf.Cos(a) * r, -0.66f + 0.05f * (i * 0.37f % 1f), Mathf.Sin(a) * r * 0.8f), salt = i % 2 == 1 });
            }
            // The melt disc is hidden by SublimePick, then shown and scaled by UpdateSublime only
            // for the melting kind.
            _sbPuddleR = Cyl(_sbRoot, "Melt", new Vector3(0f, -0.7f, 0f), 0.75f, 0.04f, Hex("fff9db"));
            _sbPuddle = _sbPuddleR.transform;
            // A pool of 20 vapour puffs, created hidden and animated by UpdateSublime while
            // sublimation is under way.
            for (int i = 0; i < 20; i++)
            {
                var m = Orb(_sbRoot, "Vapor " + (i + 1), Vector3.zero, 0.09f, Color.white);
                m.gameObject.SetActive(false);
                _sbVapor.Add(m.transform);
            }
            for (int i = 0; i < 46; i++)
            {
                float y = Mathf.Lerp(-0.42f, 0.45f, i * 0.618f % 1f);            // under the mouth but off the cotton
                float a = i * 2.39996f;
                // The flakes sit at 93% of the funnel radius for their height, just inside the
                // glass. The taper runs from radius 1.1 at y = −0.55 to 0.16 at y = 0.55, so y = 0
                // gives about 0.63.
                float r = FunnelR(y) * 0.93f;
                var d = Box(_sbRoot, "Deposit " + (i + 1), new Vector3(Mathf.Cos(a) * r, y, Mathf.Sin(a) * r), Vector3.one * 0.07f, Color.white);
                d.transform.localRotation = Random.rotation;
                d.gameObject.SetActive(false);
                _sbDeposit.Add(d.transform);
            }
            _sbTitle = Label(_sbRoot, "", CLabel, 3.4f, "Name Label");
            _sbTitle.transform.localPosition = new Vector3(0f, 2.4f, 0f);
            // This reassigns the shared _result3D, replacing any label the spread stage left
            // there.
            _result3D = ResultLabel(_sbRoot, 2f, 9f);
        }

        void BuildSublimeControls(Transform content)
        {
            var stack = VBox(content, 10, "Sublime Panel");
            Section(stack, "চায়না ডিশে কী রাখবেন?");
            // Every pill goes straight to SublimePick, which resets heat and visuals for the new
            // solid.
            _sbPills = PillFlow(stack, "Solid Buttons", MatterContent.Solid.Length, 1, 15, SublimePick);
            for (int i = 0; i < _sbPills.Count; i++) SetPillText(_sbPills[i], MatterContent.Solid[i]);

            // The switch only flips _sbOn; heat stays where it was when the burner is turned off,
            // and only a new pick zeroes it.
            _sbFire = Switch(stack, "বার্নার জ্বালান", () => { Done("s_fire"); _sbOn = !_sbOn; SetSwitch(_sbFire, _sbOn); SublimeUI(); });
            var box = Card(stack, "Sublime Card", CPanelCard, 12f, new RectOffset(12, 12, 10, 12), 6f);
            // The meter is fed SubProgress, which is heat over 7 s clamped to 0–1.
            _sbProgress = MakeMeter(box, "গরম করা হয়েছে", Hex("ff922b"));
            NoteCard(stack, out _sbMsg);
            _sbAsk = MakeAsk(stack, "Sublime Ask", MatterContent.SQuiz, null);
            Pause(stack);
            _ctrlRoots[Part] = stack.gameObject;
        }

        void BuildSublimeInfo(Transform content)
        {
            var stack = VBox(content, 12f, "Sublime Info");
            InfoHeader(stack, "অবস্থার পরিবর্তন", MatterContent.PartTags[4], "কঠিন থেকে সরাসরি বাষ্প");
            var intro = InfoBlock(stack, "Intro");
            InfoText(intro, "কিছু কঠিন পদার্থ তাপ দিলে তরল না হয়ে <b>সরাসরি বাষ্পে</b> পরিণত হয়, আর ঠান্ডা করলে বাষ্প থেকে সরাসরি আবার কঠিন হয়। " +
                            "এ প্রক্রিয়াকে <b>ঊর্ধ্বপাতন</b> বলে। এর সাহায্যে NaCl ও NH<sub>4</sub>Cl-এর মিশ্রণ আলাদা করা যায়।", 18f, CInk, "Body");
            // The last solid is left out of the result table, and SublimeUI also leaves it out of
            // the tested count.
            var rows = new string[MatterContent.Solid.Length - 1][];
            for (int i = 0; i < rows.Length; i++) rows[i] = new[] { MatterContent.Solid[i], "?" };
            _sbTable = Table(stack, "Result Table", "আপনার পরীক্ষার ফল", new[] { "পদার্থ", "ঊর্ধ্বপাতিত হয়?" }, rows, 1.4f);
            var sep = Block(stack, "Separation", $"NaCl ও NH<sub>4</sub>Cl আলাদা করার ধাপ");
            PointCards(sep, MatterContent.SSteps);
            ExampleCards(stack, MatterContent.SExamples);
            _panes[Part] = stack.gameObject;
        }

        void ResetSublime()
        {
            // All tested flags are cleared so the table and pill colours start blank.
            for (int i = 0; i < _sbTested.Length; i++) _sbTested[i] = false;
            AskReset(_sbAsk);
            SublimePick(0);
            // SublimePick(0) marks "s_pick" done as a side effect, so the mark is removed to keep
            // the guide treating the pick as not yet made.
            _gDone.Remove("s_pick");
        }

        void SublimePick(int i)
        {
            Done("s_pick");
            // The index is clamped so a bad argument still selects a valid solid.
            _sbKind = Mathf.Clamp(i, 0, MatterContent.Solid.Length - 1);
            // Each new pick starts cold: heat at zero, burner off, and the one-time result note
            // re-armed.
            _sbHeat = 0f; _sbOn = false; _sbNoted = false;
            SetSwitch(_sbFire, false);
            var c = Hex(MatterContent.SolidCol[_sbKind]);
            foreach (var g in _sbGrains)
            {
                g.t.gameObject.SetActive(true);
                g.t.localPosition = g.home;
                g.t.localScale = Vector3.one * 0.13f;
                // In kind 6 the salt grains are grey while the rest take the solid's colour; kind
                // 3 alone gets a purple glow.
                var gc = (_sbKind == 6 && g.salt) ? Hex("ced4da") : c;
                Tint(g.r, gc, _sbKind == 3 ? Hex("7048e8") * 0.25f : gc * 0.05f);
            }
            foreach (var d in _sbDeposit)
            {
                d.gameObject.SetActive(false);
                var vc = MatterContent.VaporCol[_sbKind];
                // Deposit flakes are re-tinted only when the solid has a vapour colour, and kind 3
                // uses a fixed dark shade instead; otherwise they keep their earlier tint.
                if (!string.IsNullOrEmpty(vc)) Tint(d.GetComponent<MeshRenderer>(), _sbKind == 3 ? Hex("3b1f74") : Hex(vc), Color.black);
            }
            foreach (var v in _sbVapor) v.gameObject.SetActive(false);
            if (_sbPuddle) _sbPuddle.gameObject.SetActive(false);
            Note(_sbMsg, $"<b>{MatterContent.Solid[_sbKind]}</b> ({MatterContent.SolidF[_sbKind]}) ডিশে রাখা হলো। এবার বার্নার জ্বালান।", 0);
            SublimeUI();
        }

        void SublimeUI()
        {
            if (_sbPills != null)
                for (int i = 0; i < _sbPills.Count; i++)
                {
                    // The current pill shows as selected, while other pills already tested get a
                    // fill coloured by whether that solid sublimes.
                    SetPillOn(_sbPills[i], i == _sbKind);
                    // Mark anything already tested: did it go up or stay put?
                    if (_sbTested[i] && i != _sbKind) _sbPills[i].fill.color = MatterContent.Sublimes[i] ? Hex("17301f") : Hex("2b1f1f");
                }
            float p = SubProgress;
            SetMeter(_sbProgress, p, BnPct(p));
            SetLabel(_sbTitle, MatterContent.Solid[_sbKind] + (_sbOn ? " · গরম হচ্ছে" : ""), CLabel);
            if (_sbTable != null)
                for (int i = 0; i < _sbTable.Count; i++)
                {
                    // Column 1 of each row holds the answer; the row index matches the solid index
                    // in _sbTested and Sublimes.
                    var cell = _sbTable[i][1];
                    SetText(cell, !_sbTested[i] ? "?" : (MatterContent.Sublimes[i] ? "হ্যাঁ" : "না"));
                    cell.color = !_sbTested[i] ? CMuted : (MatterContent.Sublimes[i] ? CGood : CBad);
                }
            int n = 0;
            // Counts tested solids among all but the last entry, matching the table's rows.
            for (int i = 0; i < MatterContent.Solid.Length - 1; i++) if (_sbTested[i]) n++;
            ShowTip($"পরীক্ষা করা হয়েছে: <b>{MatterContent.Bn(n)}/{MatterContent.Bn(MatterContent.Solid.Length - 1)}</b> · সবগুলো গরম করে টেবিল পূরণ করুন, শেষে মিশ্রণটি আলাদা করুন।");
            UpdateBadge();
        }

        void UpdateSublime(float dt, float raw)
        {
            float now = Time.time;
            // The flame is set every frame: 0.8 while on and 0 while off.
            SetBurner(_sbBurner, _sbOn ? 0.8f : 0f);
            // Heat rises only while the burner is on, time is advancing and heat is under 7, and
            // it stops at exactly 7. The UI refreshes every fifth frame rather than every frame.
            if (_sbOn && dt > 0f && _sbHeat < 7f)
            {
                _sbHeat = Mathf.Min(7f, _sbHeat + dt);
                if (Time.frameCount % 5 == 0) SublimeUI();
            }
            float k = SubProgress;
            bool subl = MatterContent.Sublimes[_sbKind];
            bool melt = _sbKind == 5;
            bool neverBurns = _sbKind == 4;
            foreach (var g in _sbGrains)
            {
                // vis is the fraction of a grain consumed. Subliming grains shrink in step with k,
                // except salt in kind 6. Kind 5 follows SmoothStep(k·1.4), so it is gone once k ≥
                // about 0.71. Every other kind stays whole.
                float vis = subl && !(_sbKind == 6 && g.salt) ? k : (melt ? Mathf.SmoothStep(0f, 1f, k * 1.4f) : 0f);
                // A grain is hidden once it is at least 98% consumed rather than left as a speck.
                g.t.gameObject.SetActive(vis < 0.98f);
                g.t.localScale = Vector3.one * (0.13f * (1f - vis));
                // While the burner is on, grains jiggle with a phase taken from their x position;
                // kind 4 never moves.
                g.t.localPosition = g.home + ((neverBurns || !_sbOn) ? Vector3.zero : new Vector3(0, Wave(now, 18f, 0.004f, g.home.x * 9f), 0));
            }
            if (_sbPuddle)
            {
                // The puddle appears for kind 5 once k > 0.05. It reaches full size at k = 0.625
                // (k·1.6 = 1) and darkens toward brown as k runs from 0.3 to 1.
                _sbPuddle.gameObject.SetActive(melt && k > 0.05f);
                if (melt)
                {
                    float spread = Mathf.Clamp01(k * 1.6f);
                    _sbPuddle.localScale = new Vector3(1.5f * spread, 0.04f, 1.2f * spread);
                    var pc = Color.Lerp(Hex("fff3bf"), Hex("8a4b12"), Mathf.SmoothStep(0.3f, 1f, k));
                    Tint(_sbPuddleR, pc, pc * 0.1f);
                }
            }

            // Vapour flows only for a subliming solid with the burner on and 0.03 < k < 0.99, so
            // it stops near full heat and whenever the burner is off.
            bool rising = subl && _sbOn && k > 0.03f && k < 0.99f;
            var vc = string.IsNullOrEmpty(MatterContent.VaporCol[_sbKind]) ? Color.white : Hex(MatterContent.VaporCol[_sbKind]);
            for (int i = 0; i < _sbVapor.Count; i++)
            {
                var v = _sbVapor[i];
                v.gameObject.SetActive(rising);
                if (!rising) continue;
                // Each puff is offset by i/count in a shared cycle that repeats about every 2.2 s
                // (1/0.45), rising from y = −0.6 to 0.35.
                float t = (now * 0.45f + (float)i / _sbVapor.Count) % 1f;   // life cycle
                float y = Mathf.Lerp(-0.6f, 0.35f, t);
                float a = i * 2.39996f + now * 0.3f;
                // The orbit grows from 30% to 90% of the funnel width at that height, while the
                // puff itself shrinks from 0.28 to 0.12.
                float r = FunnelR(y) * (0.3f + 0.6f * t);                   // widens and thins as it rises
                v.localPosition = new Vector3(Mathf.Cos(a) * r, y, Mathf.Sin(a) * r);
                v.localScale = Vector3.one * (0.12f + 0.16f * (1f - t));
                // The puff fades from alpha 0.55 at birth to 0.22 at the top of its cycle.
                TintColor(v.GetComponent<MeshRenderer>(), new Color(vc.r, vc.g, vc.b, 0.55f * (1f - t * 0.6f)));
            }
            // Flakes appear along a smoothstep of k from 0.1 to 1. At k = 0.55 half show (23 of
            // 46); at k = 1 all 46 show, or 28 for kind 6, whose count is scaled by 0.6.
            int dep = subl ? Mathf.RoundToInt(_sbDeposit.Count * Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.1f, 1f, k)) * (_sbKind == 6 ? 0.6f : 1f)) : 0;
            for (int i = 0; i < _sbDeposit.Count; i++) _sbDeposit[i].gameObject.SetActive(i < dep);

            // This fires once per pick, when k first reaches 0.7: it marks the solid tested and
            // shows its note in style 1 if it sublimes or 2 if not. Kind 6 also flashes and
            // celebrates.
            if (k >= 0.7f && !_sbNoted)
            {
                _sbNoted = true;
                _sbTested[_sbKind] = true;
                Note(_sbMsg, MatterContent.SolidNote[_sbKind], subl ? 1 : 2);
                if (_sbKind == 6)
                {
                    ShowFlash("মিশ্রণ আলাদা হলো!", "ফানেলে NH<sub>4</sub>Cl, ডিশে NaCl", 3f);
                    Celebrate(Vector3.zero);
                }
                SublimeUI();
            }
        }

        string SublimeBadge() => "ঊর্ধ্বপাতন · " + MatterContent.Solid[_sbKind];
        #endregion
    }
}
