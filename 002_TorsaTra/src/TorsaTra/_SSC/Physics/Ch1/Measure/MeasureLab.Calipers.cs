/*
 * Builds a 3D vernier caliper on a bench and runs a measuring exercise with it. The learner picks
 * a matchbox (and one of its three sides), a coin, a marble or a pencil, then closes the jaw on it
 * by dragging or stepping. They enter the main-scale (M) and vernier (V) readings, check them, and
 * record the result into a table that also works out the matchbox volume. All sizes, jaw openings
 * and zero errors are integers in tenths of a millimetre. Any change to the jaw, inputs or zero
 * error clears the check flags, so recording needs a fresh correct check. BuildCaStage must run
 * first; CaPlace returns early until the caliper exists.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        // ---------------- CALIPERS: PRECISION ----------------
        void BuildCaStage()
        {
            _caRoot = Node("Calipers Model", _view).transform;
            _caRoot.localPosition = new Vector3(0, -2.1f, 0);
            var root = _caRoot;

            // Stage: wooden bench + light retort stand, so the tool sits in real space.
            WoodTable(root, 10.2f, 3.8f);
            var stand = RetortStand(root, new Vector3(-4.4f, 0, 0.55f), 3.5f);
            Box(stand, "Boss Head", IronStand, new Vector3(-0.5f, 3.0f, 0.25f), new Vector3(0.2f, 0.2f, 0.2f));
            Cyl(stand, "Clamp Arm", Chrome, new Vector3(0, 3.0f, 0.25f),
                new Vector3(0.06f, 1.0f, 0.06f), Quaternion.Euler(0, 0, 90));
            Cyl(stand, "Clamp Neck", Chrome, new Vector3(0.505f, 3.0f, -0.1f),
                new Vector3(0.06f, 0.7f, 0.06f), Quaternion.Euler(90, 0, 0));
            Box(stand, "Clamp Pad Front", BlackRubber, new Vector3(0.505f, 3.12f, -0.67f), new Vector3(0.12f, 0.62f, 0.05f));
            Box(stand, "Clamp Pad Back", BlackRubber, new Vector3(0.505f, 3.12f, -0.43f), new Vector3(0.12f, 0.62f, 0.05f));
            Box(stand, "Clamp Bridge", IronStand, new Vector3(0.505f, 3.45f, -0.55f), new Vector3(0.12f, 0.05f, 0.3f));

            _caCal = Node("Caliper", root).transform;
            // The caliper's placement and scale are set only when _fresh is true; otherwise the
            // transform keeps the position and scale it already has.
            if (_fresh) { _caCal.localPosition = new Vector3(-3.4f, 2.6f, 0); _caCal.localScale = Vector3.one * 0.045f; }
            var cal = _caCal;
            // Caliper meshes are drawn in millimetre units along x: the main scale puts a digit
            // every 10 units for 0–15 cm. The fixed jaw's inner edge sits at x = 0, the zero of
            // the scale.
            Part3(cal, "Beam", CaMesh("beam", new[] { new Vector2(-12, 0), new Vector2(166, 0), new Vector2(168, 2),
                new Vector2(168, 16), new Vector2(166, 18), new Vector2(-12, 18) }, -2f, 2f), SteelMat);
            Part3(cal, "Fixed Jaw", CaMesh("fixed_jaw", new[] { new Vector2(-12, 0.5f), new Vector2(0, 0.5f), new Vector2(0, -50),
                new Vector2(-1.6f, -53), new Vector2(-6, -44), new Vector2(-12, -18) }, -2f, 2f), SteelMat);
            Part3(cal, "Fixed Upper Jaw", CaMesh("fixed_upper", new[] { new Vector2(-9, 17.5f), new Vector2(0, 17.5f),
                new Vector2(0, 31), new Vector2(-0.8f, 32), new Vector2(-6, 23) }, -1.2f, 1.2f), SteelMat);
            Part3(cal, "Main Scale", CaMainScaleMesh, Engrave);
            // The precision feature of a caliper: digits every cm, but ticks every 1 mm.
            for (int i = 0; i <= 15; i++)
                Print(cal, i.ToString(), engraveColor, 26, new Vector3(i * 10f, 14.2f, -2.05f), TextAlignmentOptions.Center, "Digit");
            Print(cal, "mm", engraveColor, 20, new Vector3(15 * 10f + 8.5f, 14.2f, -2.05f), TextAlignmentOptions.Center, "Print");
            Print(cal, "0-150 x 0.1 mm", Hex("3d434b"), 15, new Vector3(120, 2.8f, -2.05f), TextAlignmentOptions.Center, "Print");
            Print(cal, "STAINLESS HARDENED", Hex("3d434b"), 13, new Vector3(64, 2.8f, -2.05f), TextAlignmentOptions.Center, "Print");
            // Main-scale hint bar placed at x = 10, the 1 cm mark.
            _caHintM = Box(cal, "Hint Main", HintMat, new Vector3(10f, 8.9f, -2.12f), new Vector3(0.34f, 5.6f, 0.05f)).transform;

            // Everything under the slider moves with the jaw. The moving jaw's inner edge is the
            // slider's x = 0, so the slider's x offset equals the jaw opening.
            _caSlider = Node("Slider", cal).transform;
            var sl = _caSlider;
            Part3(sl, "Slider Body", CaMesh("slider_body", RectPoly(0, -10, 32, 0), -2f, 2.6f), SatinMat);
            Part3(sl, "Slider Back", CaMesh("slider_back", RectPoly(0, 0, 32, 21), 2f, 2.6f), SatinMat);
            Part3(sl, "Slider Rail", CaMesh("slider_rail", new[] { new Vector2(0, 18), new Vector2(32, 18), new Vector2(32, 20.4f),
                new Vector2(31.4f, 21), new Vector2(0.6f, 21), new Vector2(0, 20.4f) }, -2.6f, 2f), SatinMat);
            Part3(sl, "Slider Wall", CaMesh("slider_wall", new[] { new Vector2(18.6f, -10), new Vector2(32, -10), new Vector2(32, 18), new Vector2(18.6f, 18) },
                -2.6f, -2f), SatinMat);
            Part3(sl, "Vernier Plate", CaMesh("vernier_plate", new[] { new Vector2(-1.5f, -10), new Vector2(18.5f, -10), new Vector2(18.5f, 5.3f),
                new Vector2(17.8f, 6), new Vector2(-0.8f, 6), new Vector2(-1.5f, 5.3f) }, -2.6f, -2f), SteelMat);
            Part3(sl, "Moving Jaw", CaMesh("moving_jaw", new[] { new Vector2(0, -7), new Vector2(0, -50), new Vector2(1.6f, -53),
                new Vector2(6, -44), new Vector2(13, -18), new Vector2(15, -7) }, -2f, 2f), SteelMat);
            Part3(sl, "Moving Upper Jaw", CaMesh("moving_upper", new[] { new Vector2(0, 20), new Vector2(9, 20), new Vector2(5, 25),
                new Vector2(0.8f, 32), new Vector2(0, 31) }, -1.2f, 1.2f), SteelMat);
            Part3(sl, "Roller Bracket", CaMesh("roller_bracket", RectPoly(21.5f, -15, 28.5f, -9.8f),
                -1.4f, 1.4f), SatinMat);
            _caRoller = Part3(sl, "Thumb Roller", this.Persist("mesh_ca_roller", () => Knurl("Calipers Roller", 3.2f, -2.4f, 2.4f, 26)),
                DarkSteel, new Vector3(25.0f, -12.4f, 0), Quaternion.Euler(0, 90, 0)).transform;
            Part3(sl, "Lock Screw Stem", this.Persist("mesh_ca_screw_stem", () => XCyl("Calipers Screw Stem", 0.9f, 0f, 1.6f, 20, true)),
                DarkSteel, new Vector3(14f, 21f, 0), Quaternion.Euler(0, 0, 90));
            Part3(sl, "Lock Screw", this.Persist("mesh_ca_screw", () => Knurl("Calipers Screw", 2.4f, 0f, 3f, 18)),
                DarkSteel, new Vector3(14f, 22.6f, 0), Quaternion.Euler(0, 0, 90));
            Print(sl, "0.1mm", engraveColor, 15, new Vector3(13.6f, -7.2f, -2.64f), TextAlignmentOptions.Center, "Print");

            _caMarks = Node("Vernier Marks", sl).transform;
            Part3(_caMarks, "Vernier Scale", CaVernierMesh, Engrave);
            // The vernier digits 0, 5 and 10 sit at x = 0, 4.5 and 9. That fits ten divisions
            // spanning 9 mm, so each falls 0.1 mm short of a main-scale millimetre, which is the
            // 0.1 mm vernier constant.
            Print(_caMarks, "0", engraveColor, 17, new Vector3(0, 0.3f, -2.64f), TextAlignmentOptions.Center, "Vernier Digit");
            Print(_caMarks, "5", engraveColor, 17, new Vector3(4.5f, 0.3f, -2.64f), TextAlignmentOptions.Center, "Vernier Digit");
            Print(_caMarks, "10", engraveColor, 17, new Vector3(9f, 0.3f, -2.64f), TextAlignmentOptions.Center, "Vernier Digit");
            _caHintV = Box(_caMarks, "Hint Vernier", HintMat, new Vector3(0, 3.6f, -2.7f), new Vector3(0.3f, 4.8f, 0.05f)).transform;

            _caGrip = Node("Drag Handle", sl).transform;
            if (_fresh) _caGrip.localPosition = new Vector3(9, -4, -3);

            var specs = Node("Specimens", cal).transform;
            // The rest block is a placeholder cube here. CaPlace resizes it each time so it
            // reaches from the bench up to the specimen's underside.
            _caPed = Box(specs, "Rest Block", Wood, new Vector3(20, -50, 0), new Vector3(10f, 10f, 10f)).transform;

            // The four everyday objects an exam asks you to dimension.
            var mb = Node("Matchbox", specs).transform; _caObjs[0] = mb;
            // Sleeve and label are unit cubes; CaPlace scales them to the random matchbox
            // dimensions.
            _caBoxBody = Box(mb, "Sleeve", Lit("matchbox_sleeve", Hex("c92a2a"), 0.18f), Vector3.zero, Vector3.one).transform;
            _caBoxFace = Box(mb, "Label", Lit("matchbox_label", Hex("ffd43b"), 0.2f), Vector3.zero, Vector3.one).transform;
            _caBrand = Print(mb, "দিয়াশলাই", Hex("c92a2a"), 52f, Vector3.zero, TextAlignmentOptions.Center, "Brand");
            _caBrandSub = Print(mb, "৫০টি কাঠি", Hex("343a40"), 26, Vector3.zero, TextAlignmentOptions.Center, "Brand Note");

            var coin = Node("Coin", specs).transform; _caObjs[1] = coin;
            _caCoinBody = Node("Disc", coin).transform;
            var brass = Lit("coin_brass", Hex("c8a45a"), 0.72f, 0.9f);
            Solid(_caCoinBody, "Rim", CylMesh, brass, Vector3.zero, Vector3.one, Quaternion.Euler(90, 0, 0), false);
            Solid(_caCoinBody, "Face", CylMesh, Lit("coin_face", Hex("b8954a"), 0.6f, 0.9f), Vector3.zero,
                new Vector3(0.82f, 1.12f, 0.82f), Quaternion.Euler(90, 0, 0), false);

            var marble = Node("Marble", specs).transform; _caObjs[2] = marble;
            _caBallBody = Node("Sphere", marble).transform;
            this.Ball(_caBallBody, "Glass", 0.5f, () => Glass("marble_glass", Hex("a5d8ff", 0.55f), 0.95f));
            this.Ball(_caBallBody, "Swirl", 0.26f, () => Lit("marble_swirl", Hex("1c7ed6"), 0.6f, 0f, Hex("1c7ed6") * 0.15f));

            // Pencil: a hex-profile body run along its own axis (size.z is length here).
            var pen = Node("Pencil", specs).transform; _caObjs[3] = pen;
            _caPencilBody = Node("Body", pen).transform;
            var hex = new Vector2[6];
            // Hexagon corners at 30°, 90°, … with radius 0.5 give a flat-to-flat width of 2 × 0.5
            // × cos30° ≈ 0.866. CaPlace divides by that figure so the flats exactly fill the jaw
            // gap.
            for (int i = 0; i < 6; i++) { float a = (30 + i * 60) * Mathf.Deg2Rad; hex[i] = new Vector2(Mathf.Cos(a) * 0.5f, Mathf.Sin(a) * 0.5f); }
            Part3(_caPencilBody, "Paint", this.Persist("mesh_ca_pencil", () => Prism("Pencil", hex, -0.5f, 0.5f)),
                Lit("pencil_paint", Hex("fab005"), 0.5f));
            Part3(_caPencilBody, "Wood End", this.Persist("mesh_ca_pencil_end", () => Prism("Pencil End", hex, -0.506f, -0.499f)),
                Lit("pencil_wood", Hex("e3b97a"), 0.2f));
            // The lead and the thin wood slab sit at z = −0.5, the prism's back end, so they show
            // at one end of the pencil once it is stretched along z.
            Solid(_caPencilBody, "Lead", CylMesh, Graphite, new Vector3(0, 0, -0.5f), new Vector3(0.3f, 0.016f, 0.3f), Quaternion.Euler(90, 0, 0), false);

            Realize(root);
        }

        /// <summary>
        /// Returns the gap the jaws must close to for the current specimen. For the matchbox,
        /// _caDim selects length (0), width (1) or height (2).
        /// </summary>
        int CaD10() { switch (_caObjI) { case 0: return _caDim == 0 ? _caL : (_caDim == 1 ? _caW : _caH); case 1: return _caCoin; case 2: return _caBall; default: return _caPencil; } }
        /// <summary>
        /// The zero error counts only while the zero-error switch is on. _caE10 keeps its last
        /// value when the switch is turned off.
        /// </summary>
        int CaE10 => _caZero ? _caE10 : 0;
        /// <summary>
        /// The reading the scales show: the true jaw opening shifted by the zero error, e.g. a 253
        /// opening with +3 error reads 256.
        /// </summary>
        int CaR10 => _caJ10 + CaE10;
        /// <summary>
        /// Floor division for negative numerators, which C# division would truncate toward zero.
        /// Example: −3 / 10 gives −((3 + 9) / 10) = −1.
        /// </summary>
        static int FloorDiv(int a, int b) => a >= 0 ? a / b : -((-a + b - 1) / b);
        int CaMax10 => Mathf.RoundToInt(caliperMaxOpen * 10f);
        /// <summary>
        /// CaSetJ never lets the opening drop below the specimen size, so this is true exactly when
        /// the jaw rests on the specimen.
        /// </summary>
        bool CaTouch => _caJ10 <= CaD10();
        string CaWhat => _caObjI != 0 ? CaObjWhat[_caObjI] : "ম্যাচবাক্সের " + CaDimName[_caDim];
        /// <summary>
        /// Converts tenths to a one-decimal millimetre string, e.g. 256 → 25.6.
        /// </summary>
        static string Mm(int tenths) => MeasureContent.Bn(tenths / 10f, "0.0");

        void CaPlace()
        {
            if (!_caCal) return;
            // Only the chosen specimen stays active; the others are hidden, not destroyed.
            for (int i = 0; i < _caObjs.Length; i++)
                if (_caObjs[i]) _caObjs[i].gameObject.SetActive(i == _caObjI);
            // w is the measured size in mm. Each specimen is centred at x = w/2 so it spans
            // exactly from the fixed jaw (x = 0) to a jaw closed at w.
            float w = CaD10() / 10f, bottom, depth, z;
            switch (_caObjI)
            {
                case 0:
                {
                    float tall, deep;
                    // The measured side runs across the jaws (x) and the other two become height
                    // and depth. For example, measuring height (dim 2) stands the box so width is
                    // vertical and length runs front to back.
                    if (_caDim == 0) { tall = _caH / 10f; deep = _caW / 10f; }
                    else if (_caDim == 1) { tall = _caH / 10f; deep = _caL / 10f; }
                    else { tall = _caW / 10f; deep = _caL / 10f; }
                    // Pushes the box back so its front face always sits at z = −5, whatever its
                    // depth.
                    z = deep * 0.5f - 5f;
                    _caObjs[0].localPosition = new Vector3(w * 0.5f, CaObjY, z);
                    _caBoxBody.localScale = new Vector3(w, tall, deep);
                    _caBoxFace.localPosition = new Vector3(0, 0, -deep * 0.5f - 0.12f);
                    _caBoxFace.localScale = new Vector3(w * 0.86f, tall * 0.74f, 0.3f);
                    // The brand text is sized from the smaller of width and 2.2 × height, clamped
                    // to 14–60, so it stays inside the label on thin orientations.
                    float fit = Mathf.Min(w, tall * 2.2f);
                    _caBrand.fontSize = Mathf.Clamp(fit * 1.05f, 14f, 60f);
                    _caBrand.transform.localPosition = new Vector3(0, tall * 0.08f, -deep * 0.5f - 0.32f);
                    _caBrandSub.fontSize = _caBrand.fontSize * 0.45f;
                    _caBrandSub.transform.localPosition = new Vector3(0, -tall * 0.24f, -deep * 0.5f - 0.32f);
                    // The second label line appears only when the box is more than 20 mm tall,
                    // i.e. only in orientations where the height side is vertical.
                    _caBrandSub.gameObject.SetActive(tall > 20f);
                    bottom = CaObjY - tall * 0.5f; depth = deep;
                    break;
                }
                case 1:
                    z = 0f;
                    // Coin diameter equals w on both face axes, with a fixed 1.8 thickness.
                    _caObjs[1].localPosition = new Vector3(w * 0.5f, CaObjY, 0); _caCoinBody.localScale = new Vector3(w, w, 1.8f);
                    bottom = CaObjY - w * 0.5f; depth = 8f; break;
                case 2:
                    z = 0f;
                    _caObjs[2].localPosition = new Vector3(w * 0.5f, CaObjY, 0); _caBallBody.localScale = Vector3.one * w;
                    bottom = CaObjY - w * 0.5f; depth = w * 0.7f; break;
                default:
                {
                    // Scales the hexagon so its flat-to-flat width equals w. For example, w = 7.5
                    // gives an across-corners width of about 8.66, which also sets how low the
                    // pencil's bottom reaches.
                    float across = w / 0.866f;
                    z = 30f;
                    _caObjs[3].localPosition = new Vector3(w * 0.5f, CaObjY, z);
                    _caPencilBody.localScale = new Vector3(across, across, 70f);
                    bottom = CaObjY - across * 0.5f; depth = 60f; break;
                }
            }
            // Converts the bench origin into caliper-local units to find the floor height under
            // the specimen.
            float floorY = _caCal.InverseTransformPoint(_caRoot.position).y;
            // The rest block is at least 1 unit tall, even when the specimen's bottom is at or
            // below the floor.
            float rest = Mathf.Max(1f, bottom - floorY);
            _caPed.localPosition = new Vector3(w * 0.5f, floorY + rest * 0.5f, z);
            _caPed.localScale = new Vector3(Mathf.Max(3f, w * 0.45f), rest, Mathf.Max(6f, depth * 0.8f));
        }

        void CaNewSizes(bool all)
        {
            // Draws a size in mm and converts it to tenths, e.g. 48–56 mm becomes 480–560.
            int R(float a, float b) => Mathf.RoundToInt(Random.Range(a, b) * 10f);
            // New matchbox sizes make earlier side readings meaningless, so all three recorded
            // sides reset to −1 (not yet measured).
            if (all || _caObjI == 0) { _caL = R(48, 56); _caW = R(34, 38); _caH = R(13, 17); _caBox[0] = _caBox[1] = _caBox[2] = -1; }
            if (all || _caObjI == 1) _caCoin = R(22f, 27f);
            if (all || _caObjI == 2) _caBall = R(13, 19f);
            if (all || _caObjI == 3) _caPencil = R(7f, 8f);
        }

        void CaChoose(int k)
        {
            _caObjI = k; MarkChoice(_caObjPills, k);
            // The length/width/height picker is shown only for the matchbox.
            if (_caDimBox) _caDimBox.gameObject.SetActive(k == 0);
            CaOpenUp(); CaPlace();
            Note(_caMsg, "<b>" + CaObjName[k] + "</b> চোয়ালের মাঝে রাখা হলো। স্লাইডার বাঁয়ে টেনে (বা নিচের বোতাম চেপে) চোয়াল বস্তুতে লাগান।", 0);
            CaUI();
        }
        void CaChooseDim(int k)
        {
            _caDim = k; MarkChoice(_caDimPills, k);
            CaOpenUp(); CaPlace();
            Note(_caMsg, "ম্যাচবাক্স ঘুরিয়ে এবার <b>" + CaDimName[k] + " (" + CaDimSym[k] + ")</b> মাপার জন্য রাখা হলো।", 0);
            CaUI();
        }
        void CaOpenUp()
        {
            // Opens the jaw 12.0 to 17.9 mm beyond the specimen (the integer Random.Range excludes
            // 60), capped at the caliper's maximum opening. For example, a 250 coin opens to
            // between 370 and 429.
            _caJ10 = Mathf.Min(CaMax10, CaD10() + 120 + Random.Range(0, 60));
            _caChecked = _caCheckedOk = false;
        }
        void CaSetJ(int j10)
        {
            int touch = CaD10();
            // The lower clamp is the specimen size, so the jaw cannot close through the specimen.
            j10 = Mathf.Clamp(j10, touch, CaMax10);
            // An unchanged value means the request was clamped. If the jaw is already touching and
            // no drag is in progress, the learner is told the jaw will not close any further.
            if (j10 == _caJ10)
            {
                if (j10 == touch && !_caDragOn) ShowResult("চোয়াল বস্তুকে ছুঁয়ে আছে, আর বন্ধ হবে না। এবার পাঠ নিন।", 0);
                return;
            }
            // closing is true only on the step that first brings the jaw onto the specimen, so
            // that step gets a different click from ordinary sliding.
            bool closing = j10 == touch && _caJ10 > touch;
            _caJ10 = j10;
            _caChecked = _caCheckedOk = false;
            if (closing) Click(1.5f, 0.75f); else Click(0.35f, 1.5f);
            CaUI();
        }
        void CaDragMove(Vector2 from, Vector2 to)
        {
            if (!_caCal) return;
            // At drag start, remembers the opening and zeroes the accumulator. Each later move is
            // applied as one rounded offset from that start, so motions smaller than 0.1 mm are
            // not lost to per-frame rounding.
            if (!_caDragOn) { _caDragOn = true; _caDragJ0 = _caJ10; _caDragAcc = 0f; }
            // Projects pointer motion onto the caliper's x axis, measured at the slider's current
            // shown position.
            _caDragAcc += AlongAxis(_caCal, new Vector3(_caShown, 0, 0), Vector3.right, from, to);
            CaSetJ(_caDragJ0 + Mathf.RoundToInt(_caDragAcc * 10f));
        }
        void CaDragEnd() { _caDragOn = false; }

        void CaCheck()
        {
            // Splits the shown reading into M = whole millimetres and V = tenths (0–9). For
            // example, 256 gives M = 25, V = 6. A negative reading of −3 gives M = −1, V = 7,
            // because FloorDiv keeps V non-negative.
            int f10 = CaR10; int m = FloorDiv(f10, 10), v = f10 - m * 10;
            _caChecked = true;
            _caCheckedOk = _caM == m && _caV == v;
            if (_caCheckedOk)
            {
                string s = "<b>সঠিক!</b> পাঠ = M + V × VC = " + MeasureContent.Bn(m) + " + " + MeasureContent.Bn(v) + " × ০.১ = <b>" + Mm(f10) + " mm</b>";
                // With a zero error, the true value is the reading minus the error, e.g. 25.6 −
                // (+0.3) = 25.3 mm.
                if (CaE10 != 0) s += "\nশূন্য ত্রুটি " + (CaE10 > 0 ? "+" : "−") + Mm(Mathf.Abs(CaE10)) + " mm, তাই প্রকৃত মান = " + Mm(f10) + " − (" + (CaE10 > 0 ? "+" : "−") + Mm(Mathf.Abs(CaE10)) + ") = <b>" + Mm(f10 - CaE10) + " mm</b>";
                if (!CaTouch) s += "\n<color=#FFD43B>তবে চোয়াল এখনো বস্তুকে ছোঁয়নি — এটা বস্তুর মাপ নয়।</color>";
                Note(_caMsg, s, 1);
                // The celebration appears only for a real measurement, midway between the jaws. A
                // correct reading of an open jaw gets only a warning line.
                if (CaTouch) Celebrate(_view.InverseTransformPoint(_caCal.TransformPoint(new Vector3(_caShown * 0.5f, CaObjY, -10f))));
            }
            else
            {
                // If M is wrong, the M hint is shown; only when M matches does the message point
                // at V.
                string why = _caM != m ? "M মেলেনি: ভার্নিয়ারের শূন্যের ঠিক বাঁয়ের দাগটাই M।" : "V মেলেনি: যে দাগ প্রধান স্কেলের দাগের সাথে এক রেখায়, সেটাই V।";
                Note(_caMsg, "<b>আবার দেখুন।</b> " + why, 2);
            }
            CaUI();
        }

        void CaRecord()
        {
            // Recording needs both a jaw on the specimen and a passed check of the current
            // reading.
            if (!CaTouch) { ShowResult("আগে চোয়াল বস্তুতে লাগান, তারপর পাঠ নিন।", 2); return; }
            if (!_caCheckedOk) { ShowResult("আগে M ও V বসিয়ে \"পাঠ যাচাই\" চাপুন — সঠিক হলে তবেই ছকে বসবে।", 2); return; }
            int f10 = CaR10; int m = FloorDiv(f10, 10), v = f10 - m * 10;
            string what = _caObjI == 0 ? "ম্যাচবাক্স (" + CaDimSym[_caDim] + ")" : CaObjName[_caObjI];
            // Each log row holds the row number, the specimen, M, V, the raw reading and the
            // zero-corrected value.
            _caLog.Add(new[] { MeasureContent.Bn(_caLog.Count + 1), what, MeasureContent.Bn(m), MeasureContent.Bn(v), Mm(f10), Mm(f10 - CaE10) });
            if (CaE10 != 0) _caZeroRecorded = true;
            // Only the corrected matchbox value is kept per side, and a repeat reading of a side
            // overwrites the previous one.
            if (_caObjI == 0) _caBox[_caDim] = f10 - CaE10;
            CaFillTable();
            _caChecked = _caCheckedOk = false;
            string msg = what + "-এর মাপ <b>" + Mm(f10 - CaE10) + " mm</b> ছকে বসানো হলো।";
            // Volume needs all three sides recorded. For example, 52.0 × 36.0 × 15.0 = 28080 mm³,
            // shown as 28.1 cm³.
            if (_caObjI == 0 && _caBox[0] > 0 && _caBox[1] > 0 && _caBox[2] > 0)
            {
                float vol = _caBox[0] / 10f * (_caBox[1] / 10f) * (_caBox[2] / 10f);
                msg += "\n<b>আয়তন = L × W × H = " + MeasureContent.Bn(vol / 1000f, "0.0") + " cm³</b>";
                Celebrate(new Vector3(0, 1.2f, 0));
            }
            else if (_caObjI == 0)
            {
                var left = new List<string>();
                for (int i = 0; i < 3; i++)
                    if (_caBox[i] < 0) left.Add(CaDimName[i]);
                msg += " আয়তনের জন্য বাকি: " + string.Join(", ", left) + "।";
            }
            Note(_caMsg, msg, 1);
            CaUI();
        }

        void CaFillTable()
        {
            // Sides still at −1 (or zero) show as "?".
            string Dim(int i) => _caBox[i] <= 0 ? "?" : Mm(_caBox[i]);
            if (_caRows == null) return;
            // Shows the newest entries when the log outgrows the table. For example, with 7
            // entries and 5 rows, rows show entries 2–6, and unused rows are filled with null.
            int first = Mathf.Max(0, _caLog.Count - _caRows.Count);
            for (int r = 0; r < _caRows.Count; r++)
            {
                int n = first + r;
                FillRow(_caRows[r], n < _caLog.Count ? _caLog[n] : null);
            }
            if (_caVol)
            {
                bool full = _caBox[0] > 0 && _caBox[1] > 0 && _caBox[2] > 0;
                string s = "V = L × W × H = " + Dim(0) + " × " + Dim(1) + " × " + Dim(2) + " mm³";
                if (full)
                {
                    float vol = _caBox[0] / 10f * (_caBox[1] / 10f) * (_caBox[2] / 10f);
                    s += "\n= " + MeasureContent.Bn(vol, "0") + " mm³ = <b>" + MeasureContent.Bn(vol / 1000f, "0.0") + " cm³</b>";
                }
                SetText(_caVol, s);
            }
        }

        /// <summary>
        /// Nudges an M or V input by add within lo..hi and shows the clamped value. Any edit
        /// invalidates a previous check.
        /// </summary>
        void CaSpin(ref int field, int add, int lo, int hi, Spin s)
        {
            field = Mathf.Clamp(field + add, lo, hi);
            if (s != null) SetText(s.value, MeasureContent.Bn(field));
            _caChecked = _caCheckedOk = false;
            CaFormula();
            CaUI();
        }

        void CaFormula()
        {
            if (!_caFormula) return;
            // Previews the reading from the learner's own M and V, not from the caliper, e.g. M =
            // 25, V = 6 gives 256 → 25.6 mm.
            SetText(_caFormula, "পাঠ = M + V × VC = " + MeasureContent.Bn(_caM) + " + " + MeasureContent.Bn(_caV) + " × ০.১ = <b>" + Mm(_caM * 10 + _caV) + " mm</b>");
        }

        void CaZeroToggle()
        {
            _caZero = !_caZero;
            if (_caZero)
            {
                // Falls back to a 0.3 mm error when no error list is configured.
                float[] pool = caliperZeroErrors != null && caliperZeroErrors.Length != 0 ? caliperZeroErrors : new[] { 0.3f };
                _caE10 = Mathf.RoundToInt(pool[Random.Range(0, pool.Length)] * 10f);
                // An entry that rounds to zero is replaced by 0.2 mm, so switching the error on
                // always changes the reading.
                if (_caE10 == 0) _caE10 = 2;
            }
            SetSwitch(_caZeroSw, _caZero);
            _caChecked = _caCheckedOk = false;
            Note(_caMsg, _caZero
                ? "এই ক্যালিপার্সে এখন <b>শূন্য ত্রুটি</b> আছে: চোয়াল লাগালেও ভার্নিয়ারের শূন্য দাগ প্রধান স্কেলের শূন্যের সাথে মেলে না। পাঠ নিয়ে ত্রুটি বাদ দিন।"
                : "শূন্য ত্রুটি বন্ধ: ভার্নিয়ারের শূন্য আর প্রধান স্কেলের শূন্য এখন এক রেখায়।", 0);
            CaUI();
        }
    }
}
