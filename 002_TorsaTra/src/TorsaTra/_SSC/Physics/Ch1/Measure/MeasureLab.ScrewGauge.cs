/*
 * Builds the ruler exercise's controls, info pane and prediction quiz, then assembles a procedural
 * 3D micrometer screw gauge and runs its reading logic. Gauge state is kept in integer hundredths
 * of a millimetre: `_sgSize` holds each specimen's thickness, `_sgG100` is the spindle gap, and an
 * optional zero error shifts what the scales show. Drag input turns pixels into hundredths and
 * passes them to `SgSetG`, which clamps the gap at the specimen and plays clicks. `SgCheck` splits
 * the shown reading into whole millimetres L and thimble divisions C, and compares them with what
 * the learner entered. `BuildRuInfo` passes `_ruAsk` and `_ruMsg` to the quiz flow as they stand,
 * so `BuildRuControls` has to run before it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        #region Ruler controls + info + Q&A

        /// <summary>
        /// Fills the scale panel: mode pills, length spinner, uncertainty and eye pills, an
        /// optional prediction ask, a note card and five action buttons. It registers the panel as
        /// control root 2, matching `_panes[2]` in `BuildRuInfo`.
        /// </summary>
        void BuildRuControls(Transform content)
        {
            RectTransform box = VBox(content, ActionGap, "Scale Panel");
            _ruModePills = Choices(box, "কোন স্কেল দিয়ে মাপবেন", new[] { "শুধু cm দাগ", "mm দাগ" }, 16, RuChooseMode, out _);
            _ruSpin = MakeSpin(box, "দৈর্ঘ্য (cm, কাছের দাগ পর্যন্ত)", new[] { -10, -1, 1, 10 }, k =>
            {
                // Length stays a whole number from 0 to 300. For example, 295 plus the +10 step
                // gives 300, and 4 plus the −10 step gives 0.
                _ruValue = Mathf.Clamp(_ruValue + k, 0, 300);
                SetText(_ruSpin.value, MeasureContent.Bn(_ruValue));
                RuUI();
            });
            _ruUncPills = Choices(box, "অনিশ্চয়তা", RuUncName, 16, k =>
            {
                _ruUnc = k;
                MarkChoice(_ruUncPills, k);
                RuUI();
            }, out _);
            _ruEyePills = Choices(box, "চোখের অবস্থান (লম্বন)", RuEyeName, 15, RuSetEye, out _);
            // Without predictions the ask widget is not created, so `_ruAsk` keeps whatever it
            // already held when the flow is built.
            if (showPredictions)
                _ruAsk = MakeAsk(box, "Scale Ask", 3, k => QPick(_ruQ, k));
            NoteCard(box, out _ruMsg);

            // Moves the rod start by one division, rounded to an int so `_ruStart` stays integral.
            // The right button does the same in the other direction.
            _ruLeft = ActionButton("দণ্ড বাঁয়ে", () => RuSetStart(_ruStart - Mathf.RoundToInt(RuDivMm)));
            _ruRight = ActionButton("দণ্ড ডানে", () => RuSetStart(_ruStart + Mathf.RoundToInt(RuDivMm)));
            // Cycles the eye position through indices 0, 1, 2 and back to 0.
            _ruEyeBtn = ActionButton("চোখ বদলান", () => RuSetEye((_ruEyeI + 1) % 3));
            _ruCheckBtn = ActionButton("পাঠ যাচাই", RuCheck);
            // A new rod is placed before the note and refresh, so `RuUI` shows the new rod.
            _ruNewBtn = ActionButton("নতুন দণ্ড", () => { RuNewRod(); Note(_ruMsg, "নতুন দণ্ড রাখা হলো। আবার মাপুন।", 0); RuUI(); });
            _ctrlRoots[2] = box.gameObject;
        }

        void BuildRuInfo(Transform content)
        {
            RectTransform box = VBox(content, 12f, "Scale Info");
            InfoHeader(box, "পরিমাপের ত্রুটি ও নির্ভুলতা", MeasureContent.PartTags[2], "স্কেলে পরিমাপ, ত্রুটি ও নির্ভুলতা");
            _ruCap = InfoText(InfoBlock(box, "Caption"), "", 15, CMuted, "Caption");
            // Observation table with five columns and eight rows.
            _ruRows = TableRows(Block(box, "Notebook", "পর্যবেক্ষণ ছক"), new[] { "নং", "স্কেল", "দৈর্ঘ্য", "অনিশ্চয়তা", "আপেক্ষিক ত্রুটি" }, 8);

            // Each question carries its options and correct index `c`. `chk` is a predicate over
            // state flags set while measuring, and `panel` and `dock` point to controls to
            // highlight. These are lambdas, so they read the fields only when the flow asks for
            // them.
            _ruQ = NewFlow(_ruAsk, _ruMsg, "চমৎকার! সব অনুমান যাচাই শেষ। এবার নিজের মতো করে আরও মেপে দেখুন।", RuUI, new[]
            {
                new Qs
                {
                    q = "শুধু cm দাগের স্কেলে মাপলে অনিশ্চয়তা কত?", o = new[] { "± ০.৫ cm", "± ০.৫ mm", "শূন্য" }, c = 0,
                    how = "\"শুধু cm দাগ\" স্কেলে দণ্ড মেপে সঠিক উত্তর যাচাই করুন।", chk = () => _ruOkCm,
                    panel = () => new[] { ChoiceAt(_ruModePills, 0) }, dock = () => new[] { _ruCheckBtn },
                    ex = "ক্ষুদ্রতম ঘর ১ cm, তাই অনিশ্চয়তা তার অর্ধেক = <b>± ০.৫ cm</b>।"
                },
                new Qs
                {
                    q = "mm দাগের স্কেলে মাপলে আপেক্ষিক ত্রুটি কেমন হবে?", o = new[] { "অনেক কমে যাবে", "বেড়ে যাবে", "একই থাকবে" }, c = 0,
                    how = "\"mm দাগ\" স্কেলে মেপে যাচাই করুন, তারপর ছকের শেষ কলাম তুলনা করুন।", chk = () => _ruOkMm,
                    panel = () => new[] { ChoiceAt(_ruModePills, 1) }, dock = () => new[] { _ruCheckBtn },
                    ex = "অনিশ্চয়তা ০.৫ cm থেকে ০.৫ mm — দশ ভাগের এক ভাগ, তাই আপেক্ষিক ত্রুটিও প্রায় দশ গুণ কম।"
                },
                new Qs
                {
                    q = "বাঁ দিক থেকে তাকিয়ে পাঠ নিলে কী হবে?", o = new[] { "পাঠ বেশি মনে হবে", "পাঠ কম মনে হবে", "কোনো পার্থক্য হবে না" }, c = 0,
                    how = "\"চোখ বদলান\" চেপে বাঁ ও ডান দিক থেকে আতশ কাচে দেখুন।", chk = () => _ruSawParallax,
                    dock = () => new[] { _ruEyeBtn },
                    ex = "দণ্ডের প্রান্ত স্কেলের তল থেকে একটু ওপরে, তাই বাঁ দিক থেকে তাকালে দৃষ্টিরেখা ডানের দাগে পড়ে — পাঠ বেশি আসে। এটাই <b>লম্বন ত্রুটি</b>।"
                },
            });
            // The flow is built in every case and then dropped when predictions are off. Code that
            // tests `_ruQ` for null therefore sees no quiz.
            if (!showPredictions) _ruQ = null;
            _panes[2] = box.gameObject;
        }
        #endregion

        #region Screw-gauge build
        /// <summary>
        /// Sets every screw-gauge UI reference and each specimen slot to null. The `_sgObjs` array
        /// itself is kept, with its length unchanged.
        /// </summary>
        void ClearSgRefs()
        {
            _sgRows = null; _sgObjPills = null; _sgSpL = _sgSpC = null;
            _sgRecordBtn = _sgRatchetBtn = _sgMinus1 = _sgPlus1 = _sgPlusRev = _sgCheckBtn = null;
            _sgMagSw = _sgHintSw = _sgZeroSw = _sgTeachSw = null;
            _sgAsk = null; _sgQ = null;
            for (int i = 0; i < _sgObjs.Length; i++) _sgObjs[i] = null;
        }

        // --- materials ----------------------------------------------------------------
        Material FrameEnamel => Lit("gauge_frame_blue4", Hex("3b5675"), 0.35f, 0.05f);
        Material PlateBlue => Lit("gauge_plate_blue4", Hex("41607f"), 0.25f, 0f);
        Material LabelBlue => Lit("gauge_label_blue2", Hex("5a7796"), 0.25f, 0f);
        Material GripMat => Lit("gauge_grip_steel", Hex("6d747d"), 0.45f, 0.85f);
        Material CarbideMat => Lit("gauge_carbide", Hex("8d949c"), 0.75f, 0.9f);

        /// <summary>
        /// The sleeve scale is one long datum line plus 26 millimetre ticks from 0 to 25; every
        /// fifth tick is taller (2 against 1.4). A Rect's y is an angle on the cylinder, as the
        /// thimble scale's use of radians shows, so tick lengths are divided by `SgSleeveR`.
        /// </summary>
        Mesh SgSleeveScale => Persist("mesh_sg_sleeve_scale5", () =>
        {
            // The datum line starts at x = 38.8, runs 27.4 units and is ±0.018 rad thick.
            var list = new List<Rect> { new Rect(38.8f, -0.018f, 27.4f, 0.036f) };
            for (int mm = 0; mm <= 25; mm++)
            {
                float h = mm % 5 == 0 ? 2f : 1.4f;
                list.Add(new Rect(SgZ0 + mm - 0.09f, 0f, 0.18f, h / SgSleeveR));
            }
            return WrapStrokes("Screw Gauge Sleeve Scale", list, 4.26f);
        });

        Mesh SgThimbleScale => Persist("mesh_sg_thimble_scale5", () =>
        {
            var list = new List<Rect>();
            // Half a stroke's angular width in radians; each tick spans twice this value.
            float halfU = 0.010714286f;
            for (int k = 0; k < 100; k++)
            {
                // There are 100 divisions, each 2π/100 rad. For example, k = 25 sits at π/2.
                float a = k / 100f * Mathf.PI * 2f;
                // Tick lengths: every tenth tick is 3, every fifth is 2.3 and the rest are 1.5.
                // For example, k = 15 gives 2.3.
                float h = k % 10 == 0 ? 3f : k % 5 == 0 ? 2.3f : 1.5f;
                list.Add(new Rect(42.6f, a - halfU, h, halfU * 2f));
            }
            return WrapStrokes("Screw Gauge Thimble Scale", list, 5.66f);
        });

        void BuildSgStage()
        {
            _sgRoot = Node("Screw Gauge Model", _view).transform;
            _sgRoot.localPosition = new Vector3(0f, -1.85f, 0f);
            var root = _sgRoot;
            WoodTable(root, 8.4f, 3.6f);
            ShadowBlob(root, new Vector3(-0.2f, 0.004f, 0f), 6.6f, 1.6f);

            _sgGauge = Node("Gauge", root).transform;
            // Position and scale are applied only when `_fresh` is set.
            if (_fresh)
            {
                _sgGauge.localPosition = new Vector3(-2.3f, 3f, 0f);
                _sgGauge.localScale = Vector3.one * 0.075f;
            }
            var gauge = _sgGauge;

            // ---- frame ------------------------------------------------------------------
            var frame = new List<Vector2> { new Vector2(-14, 6), new Vector2(-14, -28f) };
            // `Arc` appends points to the outline. The points trace the outer U of the frame, then
            // the inner U back the other way, and `Prism` extrudes the result from z = −4 to 4.
            Arc(frame, new Vector2(-2f, -28f), 12f, 180f, 270f, 10);
            Arc(frame, new Vector2(26f, -28f), 12f, 270f, 360f, 10);
            frame.Add(new Vector2(38, 6));
            frame.Add(new Vector2(26, 6));
            // The inner arcs run from the higher angle to the lower so the outline keeps going in
            // one direction around the shape.
            Arc(frame, new Vector2(20f, -23f), 6f, 360f, 270f, 10);
            Arc(frame, new Vector2(4f, -23f), 6f, 270f, 180f, 10);
            frame.Add(new Vector2(-2, 6));
            // `Persist` takes a key and a builder, and the builder reads the `frame` list captured
            // here.
            Part3(gauge, "Frame", Persist("mesh_sg_frame2", () => Prism("Screw Gauge Frame", frame.ToArray(), -4, 4)),
                  FrameEnamel, default, default);

            // ---- insulator plate --------------------------------------------------------
            var plate = new List<Vector2> { new Vector2(-11, -12), new Vector2(-11, -28f) };
            Arc(plate, new Vector2(-2f, -28f), 9f, 180f, 270f, 10);
            Arc(plate, new Vector2(26f, -28f), 9f, 270f, 360f, 10);
            plate.Add(new Vector2(35, -12));
            plate.Add(new Vector2(29, -12));
            Arc(plate, new Vector2(20f, -23f), 9f, 360f, 270f, 10);
            Arc(plate, new Vector2(4f, -23f), 9f, 270f, 180f, 10);
            plate.Add(new Vector2(-5, -12));
            Part3(gauge, "Insulator Plate", Persist("mesh_sg_plate2", () => Prism("Screw Gauge Plate",
                  plate.ToArray(), -4.5f, -3.95f)), PlateBlue, default, default);
            // Label strip
            Box(gauge, "Label Plate", LabelBlue, new Vector3(12f, -34.4f, -4.53f),
                new Vector3(21f, 3.6f, 0.04f));
            {
                var lab = Print(gauge, "0-25 mm   0.01 mm", Hex("f1f3f5"), 24, new Vector3(12f, -34.6f, -4.56f), TextAlignmentOptions.Center);
                lab.fontStyle = FontStyles.Bold;
            }

            // ---- anvil ------------------------------------------------------------------
            Part3(gauge, "Anvil", Persist("mesh_sg_anvil", () => XCyl("Screw Gauge Anvil", 3f, -4f, -0.8f, 40, true)), SteelMat, default, default);
            // The anvil face spans x from −0.8 to 0 and the spindle face from 0 to 0.8, so the two
            // faces meet at x = 0 while the spindle node sits at its origin.
            Part3(gauge, "Anvil Face", Persist("mesh_sg_anvil_face", () => XCyl("Screw Gauge Anvil Face", 3f, -0.8f, 0f, 40, true)), CarbideMat, default, default);

            // ---- spindle bush -----------------------------------------------------------
            Part3(gauge, "Spindle Bush", Persist("mesh_sg_bush", () => XCyl("Screw Gauge Bush", 4.6f, 24f, 26.2f, 40, true)), SatinMat, default, default);

            // ---- sleeve -----------------------------------------------------------------
            Part3(gauge, "Sleeve", Persist("mesh_sg_sleeve", () => XCyl("Screw Gauge Sleeve", SgSleeveR, 37.8f, 64f, 56, true)), SatinMat, default, default);
            Part3(gauge, "Sleeve Scale", SgSleeveScale, Engrave, default, default);
            // Sleeve numerals go at 0, 5, …, 25 mm. They sit 0.8 rad around a radius of 4.28.
            for (int mm = 0; mm <= 25; mm += 5)
            {
                var l = Print(gauge, mm.ToString(), engraveColor, 19, new Vector3(
                    SgZ0 + mm, Mathf.Sin(0.8f) * 4.28f, -Mathf.Cos(0.8f) * 4.28f), TextAlignmentOptions.Center, "Sleeve Digit");
                l.fontStyle = FontStyles.Bold;
                // Each numeral is tilted by the same 0.8 rad about x so it lies along the sleeve
                // surface.
                l.transform.localRotation = Quaternion.Euler(Mathf.Rad2Deg * 0.8f, 0, 0);
            }
            Print(gauge, "mm", engraveColor, 12, new Vector3(36.7f, 1.3f, -4.05f), TextAlignmentOptions.Center);
            // The lock ring mesh is rotated 90° about z.
            Part3(gauge, "Lock Ring", Persist("mesh_sg_lock", () => Knurl("Screw Gauge Lock", 2.4f, 0f, 2.6f, 16)), DarkSteel, new Vector3(31f, 6f, 0), Quaternion.Euler(0, 0, 90));
            Box(gauge, "Lock Lever", DarkSteel, new Vector3(31f, 9.2f, -2.8f), new Vector3(1.4f, 1.2f, 5.5f));

            // ---- spindle ----------------------------------------------------------------
            _sgSpindle = Node("Spindle", gauge).transform;
            // Rod and face are children of `_sgSpindle`, so moving that node moves both together.
            Part3(_sgSpindle, "Spindle Rod", Persist("mesh_sg_spindle", () => XCyl("Screw Gauge Spindle", 3f, 0.8f, SgZ0, 40, true)), SteelMat, default, default);
            Part3(_sgSpindle, "Spindle Face", Persist("mesh_sg_spindle_face", () => XCyl("Screw Gauge Spindle Face", 3f, 0f, 0.8f, 40, true)), CarbideMat, default, default);

            // ---- thimble: cup, grip, ratchet --------------------------------------------
            _sgThimble = Node("Thimble", gauge).transform;
            var th = _sgThimble;
            // The profile is a list of (radius, axial) pairs spun by `Lathe` with 72 segments. The
            // −90° z rotation in the next call turns its axis onto the gauge's x axis.
            var prof = new[]
            {
                new Vector2(4.25f, SgZ0), new Vector2(5f, SgZ0),
                new Vector2(SgThimbleR, 42.4f), new Vector2(SgThimbleR, 49.4f),
                new Vector2(6.2f, 50f), new Vector2(6.2f, 62f),
                new Vector2(3.4f, 62.4f), new Vector2(0f, 62.4f)
            };
            Part3(th, "Thimble Body", Persist("mesh_sg_thimble2", () => Lathe("Screw Gauge Thimble", prof, 72)), SatinMat, Vector3.zero, Quaternion.Euler(0, 0, -90)).transform.localScale = Vector3.one;
            Part3(th, "Thimble Grip", Persist("mesh_sg_grip2", () => Knurl("Screw Gauge Grip", 6.3f, 50.3f, 61.7f, 64)), GripMat, default, default);
            // Fourteen grooves are spaced 0.78 apart from x = 50.9; the last sits at 50.9 + 13 ×
            // 0.78 = 61.04, inside the grip's 50.3 to 61.7 span. All of them use one `Persist`
            // key.
            for (int gi = 0; gi < 14; gi++)
            {
                Part3(th, "Grip Groove", Persist("mesh_sg_groove", () => XCyl("Screw Gauge Groove", 6.32f, 0, 0.18f, 64, true)),
                      Engrave, new Vector3(50.9f + gi * 0.78f, 0, 0), Quaternion.identity);
            }
            Part3(th, "Ratchet", Persist("mesh_sg_ratchet2", () => Knurl("Screw Gauge Ratchet", 3.4f, 62.4f, 67.6f, 18)), SteelMat, default, default);
            Part3(th, "Ratchet Cap", Persist("mesh_sg_ratchet_cap2", () => XCyl("Screw Gauge Ratchet Cap", 3.1f, 67.6f, 68.6f, 32, true)), SatinMat, default, default);
            Part3(th, "Thimble Scale", SgThimbleScale, Engrave, default, default);
            // Twenty thimble numerals go at every fifth of the 100 divisions. `a` is in degrees,
            // so k = 25 gives 90°, which drives both the placement and the tilt.
            for (int k = 0; k < 100; k += 5)
            {
                float a = k / 100f * 360f;
                float r = a * Mathf.Deg2Rad;
                var l2 = Print(th, k.ToString(), engraveColor, 15, new Vector3(47.2f, Mathf.Sin(r) * 5.68f, -Mathf.Cos(r) * 5.68f), TextAlignmentOptions.Center, "Thimble Digit");
                l2.fontStyle = FontStyles.Bold;
                l2.transform.localRotation = Quaternion.Euler(a, 0, 0);
            }
            _sgHintL = Box(gauge, "Hint Linear", HintMat, new Vector3(SgZ0, 1.3f, -4.25f), new Vector3(0.3f, 2.6f, 0.05f)).transform;
            _sgHintC = Box(gauge, "Hint Circular", HintMat, new Vector3(44.2f, 0, -5.72f), new Vector3(3.2f, 0.18f, 0.05f)).transform;
            _sgHandle = Node("Drag Handle", gauge).transform;

            // ---- specimens ----------------------------------------------------------------
            var specs = Node("Specimens", gauge).transform;
            _sgObjs[0] = Node("Wire", specs).transform;
            _sgWire = Solid(_sgObjs[0], "Copper", CylMesh, Lit("copper_wire", Hex("c77b47"), 0.7f, 0.95f), Vector3.zero, Vector3.one, Quaternion.Euler(90, 0, 0), false).transform;
            _sgObjs[1] = Node("Paper", specs).transform;
            _sgPaper = Box(_sgObjs[1], "Sheet", PaperWhite, Vector3.zero, Vector3.one).transform;
            _sgObjs[2] = Node("Coin", specs).transform;
            _sgCoin = Solid(_sgObjs[2], "Disc", CylMesh, Lit("coin_steel", Hex("ced4da"), 0.75f, 0.9f), Vector3.zero, Vector3.one, Quaternion.Euler(0, 0, 90), false).transform;
            _sgObjs[3] = Node("Ball", specs).transform;
            _sgBall = Ball(_sgObjs[3], "Steel Ball", 0.5f, () => Chrome, false).transform;

            // `Realize` is called once on the whole stage root after every part has been added.
            Realize(root);
        }
        #endregion

        #region Screw-gauge math, placement and input
        int SgD100 => _sgSize[_sgObjI];                       // hundredths of a mm
        int SgE100 => _sgZero ? _sgE100 : 0;                  // shown spindle position
        /// <summary>
        /// The reading a learner computes. For example, a gap of 153 with a zero error of −3 gives
        /// 150, which is 1.50 mm.
        /// </summary>
        int SgR100 => _sgG100 + SgE100;                       // what the reader computes
        /// <summary>
        /// The widest gap allowed: 2200 hundredths, or 22.00 mm.
        /// </summary>
        int SgMax100 => Mathf.RoundToInt(2200f);
        /// <summary>
        /// `SgSetG` clamps the gap to at least the specimen size, so equality is the touching case.
        /// </summary>
        bool SgTouch => _sgG100 <= SgD100;
        /// <summary>
        /// Formats hundredths as millimetres with two decimals; 153 becomes 1.53.
        /// </summary>
        static string Mm2(int h) => MeasureContent.Bn(h / 100f, "0.00");

        void SgPlace()
        {
            // Only the selected specimen stays active.
            for (int k = 0; k < _sgObjs.Length; k++) if (_sgObjs[k]) _sgObjs[k].gameObject.SetActive(k == _sgObjI);
            // The specimen is centred at half its thickness, so it spans from the anvil face at 0
            // to x. That is where the spindle face stops when the gap equals the size.
            float x = SgD100 / 100f, cx = x * 0.5f;
            var obj = _sgObjs[_sgObjI];
            if (!obj) return;
            switch (_sgObjI)
            {
                // Thickness goes on the wire's x and z, the paper's x, the coin's y (its mesh is
                // turned 90° about z) and the ball's uniform scale.
                case 0: obj.localPosition = new Vector3(cx, 0f, 0); _sgWire.localScale = new Vector3(x, 46f, x); break;
                case 1: obj.localPosition = new Vector3(cx, -6f, 0); _sgPaper.localScale = new Vector3(x, 22f, 24f); break;
                case 2: obj.localPosition = new Vector3(cx, -5f, 0); _sgCoin.localScale = new Vector3(24f, x, 24f); break;
                default: obj.localPosition = new Vector3(cx, 0f, 0); _sgBall.localScale = Vector3.one * x; break; // r = d/2 = x/2
            }
        }

        void SgNewSize(int k)
        {
            // Picks a random size in millimetres and rounds it to hundredths. For example, 0.4237
            // becomes 42.
            int R(float a, float b) => Mathf.RoundToInt(UnityEngine.Random.Range(a, b) * 100);
            switch (k)
            {
                case 0: _sgSize[0] = R(0.42f, 1.2f); break;
                case 1: _sgSize[1] = R(0.08f, 0.12f); break;
                case 2: _sgSize[2] = R(1.5f, 2.2f); break;
                default: _sgSize[3] = R(2.5f, 6.4f); break;
            }
            // Only a new wire clears the stored wire readings.
            if (k == 0) _sgWireReads.Clear();
        }

        // Open out past the object, to something readable but never all the way.
        void SgOpenUp()
        {
            _sgAuto = false;
            // The gap opens to the size plus 2.50 to 5.49 mm, since the int `Random.Range`
            // excludes its maximum, and is capped at 22.00 mm. For example, size 180 with a draw
            // of 100 gives 530.
            _sgG100 = Mathf.Min(SgMax100, SgD100 + 250 + UnityEngine.Random.Range(0, 300));
            _sgCheckedOk = false;
        }

        void SgChoose(int k)
        {
            // Order matters here: the index is set first so that `SgOpenUp` and `SgPlace` use the
            // new specimen's size.
            _sgObjI = k; MarkChoice(_sgObjPills, k); SgOpenUp(); SgPlace();
            Note(_sgMsg, "<b>" + SgObjName[k] + "</b> অ্যানভিলে লাগিয়ে রাখা হলো। থিম্বল ঘুরিয়ে স্পিন্ডল এগিয়ে আনুন, শেষে র\u200D্যাচেট দিয়ে থামান।", 0);
            SgUI();
        }

        /// <summary>
        /// Clamps the requested gap to the range from specimen size to maximum, and plays feedback.
        /// </summary>
        bool SgSetG(int g100, bool ratchet)
        {
            int lock100 = SgD100;
            int read100 = g100;
            g100 = Mathf.Clamp(g100, lock100, SgMax100);
            // `read100` keeps the unclamped request, so `stop` is true when the request pushes
            // past the specimen.
            bool stop = read100 < lock100;
            if (g100 != _sgG100)
            {
                // `first` is true only when this move lands on the specimen coming from an open
                // gap.
                bool first = g100 == lock100 && _sgG100 > lock100;
                // Counts whole-millimetre lines crossed. For example, moving from 205 to 198 gives
                // floor values 2 and 1, so one line is crossed and a tick plays.
                int stepCross = Mathf.Abs(FloorDiv(g100, 100) - FloorDiv(_sgG100, 100));
                _sgG100 = g100;
                _sgCheckedOk = false;
                // A contact click uses different arguments depending on whether the ratchet made
                // the move.
                if (first) Click(ratchet ? 1.2f : 1.6f, ratchet ? 1.4f : 0.7f);
                else if (stepCross > 0 || Mathf.Abs(read100 - g100) == 0) Click(0.25f, 1.7f);
                if (first && !ratchet) ShowResult("স্পিন্ডল বস্তুতে লেগেছে। আরও ঘোরালে চাপ বেশি পড়বে — শেষটুকু সবসময় র\u200D্যাচেট দিয়ে ঘোরান।", 0);
                SgUI();
            }
            else if (stop && ratchet) Click(1f, 1.35f);
            // Returns true when the spindle rests on the specimen.
            return g100 == lock100;
        }

        // Finger pixels → mm → hundredths of a mm.
        void SgDragMove(Vector2 from, Vector2 to)
        {
            // The first move of a drag records the starting gap, resets the accumulator and turns
            // off auto mode.
            if (!_sgDragOn) { _sgDragOn = true; _sgDragG0 = _sgG100; _sgDragAcc = 0; _sgAuto = false; }
            // Scales movement to a 1080-pixel-high screen; `Max(1, …)` avoids dividing by zero.
            float s = 1080f / Mathf.Max(1, Screen.height);
            // Dragging up shrinks the gap. For example, 10 px up on a 1080 screen with 0.01 mm per
            // pixel adds −10 hundredths.
            _sgDragAcc += -(to.y - from.y) * s * screwDragMmPerPixel * 100f;
            int g = _sgDragG0 + Mathf.RoundToInt(_sgDragAcc);
            // When the drag pushes past contact while already touching, a click plays at most
            // every 0.12 s. The drag base is reset to contact so that reversing opens the gap at
            // once.
            if (g < SgD100 && _sgG100 == SgD100) { _sgClickT -= Time.deltaTime; if (_sgClickT <= 0) { Click(0.9f, 1.35f); _sgClickT = 0.12f; } _sgDragG0 = SgD100; _sgDragAcc = 0; return; }
            SgSetG(g, false);
        }
        /// <summary>
        /// Ends the drag; the next move records a new base.
        /// </summary>
        void SgDragEnd() => _sgDragOn = false;

        void SgCheck()
        {
            // Splits the reading into L and C. For example, 537 gives L = 5 and C = 37, and
            // because `FloorDiv` rounds down, −3 gives L = −1 and C = 97.
            int r = SgR100, l = FloorDiv(r, 100), c = r - l * 100;
            _sgCheckedOk = _sgL == l && _sgC == c;
            if (_sgCheckedOk)
            {
                string m = $"<b>সঠিক!</b> পাঠ = L + C × LC = {MeasureContent.Bn(l)} + {MeasureContent.Bn(c)} × ০.০১ = <b>{Mm2(r)} mm</b>";
                // The true value removes the zero error from the shown reading.
                if (SgE100 != 0) m += $"\nশূন্য ত্রুটি {(SgE100 > 0 ? "+" : "−")}{Mm2(Mathf.Abs(SgE100))} mm, তাই প্রকৃত মান = <b>{Mm2(r - SgE100)} mm</b>";
                if (!SgTouch) m += "\n<color=#FFD43B>তবে স্পিন্ডল এখনো বস্তু ছোঁয়নি — এটা বস্তুর মাপ নয়।</color>";
                Note(_sgMsg, m, 1);
                // The celebration point is turned from gauge space into view space, and it shows
                // only when the spindle is touching.
                if (SgTouch) Celebrate(_view.InverseTransformPoint(_sgGauge.TransformPoint(new Vector3(0f, 6f, -6f))));
            }
            else
            {
                // L is checked before C, so the L hint shows whenever L is wrong.
                string why = _sgL != l ? "L মেলেনি: থিম্বলের কিনারার বাঁয়ের শেষ mm দাগটাই L।"
                                        : "C মেলেনি: লম্বা রেখার সাথে মেলা থিম্বলের দাগটাই C।";
                Note(_sgMsg, "<b>আবার দেখুন।</b> " + why, 2);
            }
            SgUI();
        }
        #endregion
    }
}
