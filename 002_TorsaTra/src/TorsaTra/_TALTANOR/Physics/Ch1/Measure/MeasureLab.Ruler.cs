/*
 * Builds and runs a ruler-reading lab in which a rod lies on a 300-unit scale and the learner
 * reads its length in cm or mm, adds an uncertainty, and checks the answer. It also builds a bench
 * cabinet, sets ambient lighting, and generates tileable noise textures. BuildRuStage creates the
 * scene objects once, and ResetRu and RuNewRod pick a random rod. UpdateRu then eases the rod
 * toward `_ruStart` each tick and places the eye, the sight line and the magnifier. Dragging, the
 * eye buttons and RuCheck change `_ruStart`, `_ruEyeI` and `_ruLog`, and each of these paths ends
 * in RuUI to refresh the buttons and the guide. Scene lighting is pushed to RenderSettings, and a
 * reflection-probe render is then deferred by a countdown.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        /// <summary>ক্যাবিনেট: দেহ + প্লিন্থ + দরজার ফাঁক + হাতল + ছায়া।</summary>
        private void BenchCabinet(Transform R, float w, float d, Vector3 at)
        {
            var h = 2.7399998f;
            var cw = w - 0.3f;
            var cd = d - 0.35f;
            // The body is 0.2 shorter than `h` and is centred 1.63 below `at`, so its bottom sits
            // just above the plinth.
            Box(R, "Cabinet", CabinetMat, at + new Vector3(0, -1.63f, 0.05f), new Vector3(cw, h - 0.2f, cd));
            Box(R, "Plinth", Plinth, at + new Vector3(0, -3.0f, 0.15f), new Vector3(cw - 0.1f, 0.2f, cd - 0.2f));
            // The door count follows the cabinet width but is never below two. For example, w = 10
            // gives cw = 9.7, and 9.7 / 3.4 ≈ 2.85 rounds to 3 doors, each about 3.23 wide.
            var doors = Mathf.Max(2, Mathf.RoundToInt(cw / 3.4f));
            var dw = cw / doors;
            // This is the front face, since the body is centred at `at.z + 0.05` with depth `cd`.
            // Gaps and handles are placed slightly in front of it so they do not z-fight with the
            // body.
            var fz = at.z - cd * 0.5f + 0.05f;
            for (var k = 0; k < doors; k++)
            {
                var cx = at.x - cw * 0.5f + dw * (k + 0.5f);
                // A gap is drawn only at the left edge of each door after the first, so for n
                // doors there are n − 1 seams and none on the outer sides.
                if (k > 0) Box(R, "Door Gap", Plinth, new Vector3(cx - dw * 0.5f, at.y + -1.73f + 0.1f, fz - 0.006f), new Vector3(0.025f, h - 0.32f, 0.01f));
                // Handles alternate sides: even doors put the handle 0.36 of a door width right of
                // centre, odd doors put it left. Neighbouring pairs therefore meet near their
                // shared seam.
                var hx = cx + (k % 2 == 0 ? dw * 0.36f : -dw * 0.36f);
                Box(R, "Handle", Handle, new Vector3(hx, at.y + -0.36f - 0.42f, fz - 0.06f), new Vector3(0.05f, 0.5f, 0.05f));
                Box(R, "Handle Foot", Handle, new Vector3(hx, at.y + -0.36f - 0.22f, fz - 0.03f), new Vector3(0.04f, 0.04f, 0.06f));
                Box(R, "Handle Foot", Handle, new Vector3(hx, at.y + -0.36f - 0.62f, fz - 0.03f), new Vector3(0.04f, 0.04f, 0.06f));
            }
            // The shadow is placed just under the plinth bottom (−3.0 − 0.1) and is made slightly
            // larger than the footprint.
            ShadowBlob(R, at + new Vector3(0f, -3.096f, 0.10f), w * 1.08f, d * 1.20f);
        }

        private void ApplySceneLight()
        {
            // Nothing changes unless tuning is enabled and this component is live, so a disabled
            // lab leaves the scene's lighting alone.
            if (!tuneSceneLight || !isActiveAndEnabled) return;
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = ambientSky;
            RenderSettings.ambientEquatorColor = ambientEquator;
            RenderSettings.ambientGroundColor = ambientGround;
            RenderSettings.reflectionIntensity = reflectionStrength;
            RenderSettings.fog = sceneFog;
            RenderSettings.fogColor = backgroundBottom;
            // Arms the probe countdown for at least three StepProbe calls, so the reflection probe
            // re-renders after the new ambient settings are in place. A longer pending countdown
            // is kept as it is.
            _probeIn = Mathf.Max(_probeIn, 3);
        }

        /// <summary>
        /// This is a countdown: with `_probeIn` = 3, the first two calls decrement it to 2 and then
        /// 1, and the third reaches 0 and renders. At zero or without a probe, nothing happens.
        /// </summary>
        private void StepProbe()
        {
            if (!_probe || _probeIn <= 0) return;
            if (--_probeIn > 0) return;
            if (_probe.isActiveAndEnabled) _probe.RenderProbe();
        }

        private void ReferenceLook()
        {
            // Only the fields are set here. ApplySceneLight copies the ambient colours, fog colour
            // and reflection strength into RenderSettings.
            backgroundTop = new Color(0.043f, 0.063f, 0.125f, 1f);   // night-dusk vertical stack: #0B1020
            backgroundBottom = new Color(0.027f, 0.043f, 0.086f, 1f); // #07,0B,16
            showStars = true;
            showBackdrop = true;
            starBrightness = 0.75f;
            ambientSky = new Color(0.60f, 0.66f, 0.80f, 1f);   // #99A8CC
            ambientEquator = new Color(0.32f, 0.33f, 0.40f, 1f);   // #4D5566
            ambientGround = new Color(0.10f, 0.063f, 0.125f, 1f);   // #1A1020
        }

        private void NaturalLook()
        {
            ambientSky = new Color(0.56f, 0.58f, 0.62f, 1f);
            ambientEquator = new Color(0.36f, 0.36f, 0.37f, 1f);
            ambientGround = new Color(0.18f, 0.15f, 0.13f, 1f);
            reflectionStrength = 0.75f;
            lightIntensity = 0.95f;
            showStars = false;
        }

        /// <summary>
        /// Dropping the probe and zeroing the countdown makes StepProbe return immediately.
        /// </summary>
        private void ClearRoomRefs()
        {
            _probe = null; _probeIn = 0;
        }

        // ---- procedural noise textures ----
        static float Hash(int x, int y, int seed)
        {
            // Integer hash of a lattice point. The products wrap in int arithmetic, and `>>` on an
            // int is an arithmetic shift.
            var h = x * 374761393 + y * 668265263 + seed * 982451653;
            h = (h ^ (h >> 13)) * 1274126177;
            // Keeps the low 16 bits, so the result lies in [0, 1].
            return ((h ^ (h >> 16)) & 0xffff) / 65535f;
        }

        static float CellNoise(float x, float y, int px, int py, int seed)
        {
            // This is a positive modulo, so negative lattice indices wrap into range. For example,
            // W(−1, 4) = ((−1 % 4) + 4) % 4 = 3, which makes the noise repeat every `px` by `py`
            // cells.
            int W(int v, int p) => ((v % p) + p) % p;
            var ix = Mathf.FloorToInt(x); var iy = Mathf.FloorToInt(y);
            var fx = x - ix; var fy = y - iy;
            // A smoothstep fade (3f² − 2f³) removes the creases at cell edges that a plain
            // bilinear blend would leave.
            fx = fx * fx * (3 - 2 * fx); fy = fy * fy * (3 - 2 * fy);
            float h(int a, int b) => Hash(W(ix + a, px), W(iy + b, py), seed);
            return Mathf.Lerp(Mathf.Lerp(h(0, 0), h(1, 0), fx), Mathf.Lerp(h(0, 1), h(1, 1), fx), fy);
        }

        static float Fbm(float u, float v, int fx, int fy, int seed)
        {
            float sum = 0, amp = 0.5f, norm = 0;
            int m = 1;
            // There are five octaves. Each doubles the frequency and the wrap period and halves
            // the amplitude, and each uses a seed offset by 31 so the octaves differ. Because u
            // and v run over [0, 1) and the period scales with the frequency, every octave still
            // tiles.
            for (var o = 0; o < 5; o++)
            {
                sum += amp * CellNoise(u * fx * m, v * fy * m, fx * m, fy * m, seed + o * 31);
                norm += amp; amp *= 0.5f; m *= 2;
            }
            // Dividing by the summed amplitudes (0.5 + 0.25 + … = 0.96875) keeps the result in [0,
            // 1].
            return sum / norm;
        }

        static Texture2D NoiseTexture(string nm, int size, int seed, int fx, int fy, float amount,
            Color light, Color dark, bool grain)
        {
            var t = new Texture2D(size, size, TextureFormat.RGBA32, true, false) { name = nm };
            // Repeat wrapping fits the tileable noise, and trilinear filtering uses the mip chain
            // built by `Apply(true, …)` below.
            t.wrapMode = TextureWrapMode.Repeat; t.filterMode = FilterMode.Trilinear; t.anisoLevel = 4;
            var px = new Color32[size * size];
            for (var j = 0; j < size; j++) for (var i = 0; i < size; i++)
            {
                var u = i / (float)size; var v = j / (float)size;
                var n = Fbm(u, v, fx, fy, seed);
                float t2;
                if (grain)
                {
                    // anisotropic pressed-bronze grain: strong along u, faint across
                    var g = Fbm(u, v, 3, 3, seed + 7);
                    // A sine band runs across v at 1.5 × `fy` cycles, and its phase is warped by
                    // low-frequency noise `g` so the lines wander. Squaring it sharpens the bright
                    // streaks.
                    var along = 0.5f + 0.5f * Mathf.Sin((v * fy * 1.5f + g * 5f) * Mathf.PI * 2f);
                    t2 = Mathf.Clamp01(0.55f * n + 0.45f * along * along);
                }
                else
                {
                    var sp = Hash(i, j, seed + 99);
                    // The non-grain path stretches the noise contrast 2.2× around 0.5 and adds
                    // per-pixel hash speckle scaled by `amount`. The result is clamped before it
                    // blends dark→light.
                    t2 = Mathf.Clamp01(0.5f + (n - 0.5f) * 2.2f + (sp - 0.5f) * amount);
                }
                px[j * size + i] = Color.Lerp(dark, light, t2);
            }
            // Uploads the pixels, generates mipmaps and keeps the texture readable.
            t.SetPixels32(px); t.Apply(true, false);
            return t;
        }

        private void ClearRuRefs()
        {
            // Drops every UI reference for the ruler panel so that later null checks in RuUI,
            // UpdateRu and ResetRu skip the widgets that are gone.
            _ruRows = null; _ruLeft = _ruRight = _ruEyeBtn = _ruCheckBtn = _ruNewBtn = null;
            _ruModePills = _ruUncPills = _ruEyePills = null;
            _ruSpin = null;
            _ruTeachSw = _ruMagSw = null; _ruAsk = null; _ruQ = null;
        }
        private Material RulerWood => LitTex("ruler_wood", Hex("e9c48a"), 0.32f, WoodTex, new Vector2(4, 0.4f));
        private Material BoardWood => LitTex("reading_board", Hex("8a5a33"), 0.30f, WoodTex, new Vector2(3, 1));
        private Material RodPaint => Lit("rod_red_paint", Hex("d9480f"), 0.55f, 0f);
        private Mesh RuMmMesh => Persist("mesh_ru_mm_marks", () =>
        {
            var rs = new List<Rect>();
            // There are 301 marks, from 0 to 300 inclusive, one unit apart: 7 high at every tenth,
            // 5 at every fifth, and 3.2 otherwise. Each is 0.22 wide and centred on its unit.
            for (var mm = 0; mm <= 300; mm++)
            {
                var h = mm % 10 == 0 ? 7f : (mm % 5 == 0 ? 5f : 3.2f);
                rs.Add(new Rect(mm - 0.11f, 0, 0.22f, h));   // 1 mm = 1 unit in local
            }
            return Strokes("Scale mm Marks", rs, -1.54f);
        });
        private Mesh RuCmMesh => Persist("mesh_ru_cm_marks", () =>
        {
            var rs = new List<Rect>();
            // There are 31 full-height marks at multiples of ActionGap, and they match the digit
            // labels printed in BuildRuStage.
            for (var cm = 0; cm <= 30; cm++) rs.Add(new Rect(cm * ActionGap - 0.15f, 0, 0.30f, 7f));
            return Strokes("Scale cm Marks", rs, -1.54f);
        });

        /* ============================================================ রুলার */
        private void BuildRuStage()
        {
            _ruRoot = Node("Scale Model", _view).transform;
            _ruRoot.localPosition = new Vector3(0, -0.95f, 0);
            var R = _ruRoot;
            WoodTable(R, 10f, 4.2f);

            // --- the scale, fixed on the table ---
            _ruRuler = Node("Ruler", R).transform;
            // Transform values are written only when `_fresh` is set, so otherwise the ruler keeps
            // the transform it already has. The scale of 0.028 maps the 300-unit local ruler onto
            // the table.
            if (_fresh) { _ruRuler.localPosition = new Vector3(-4.2f, 0.32f, -0.9f); _ruRuler.localRotation = Quaternion.Euler(rulerTilt, 0, 0); _ruRuler.localScale = Vector3.one * 0.028f; }
            var sc = _ruRuler;
            Part3(sc, "Board", CaMesh("ru_board", RectPoly(-22, -9, 322, 44), 1.5f, 7f), BoardWood);
            Part3(sc, "Board Lip", CaMesh("ru_lip", RectPoly(-22, -9, 322, -6.3f), -7f, 1.5f), BoardWood);
            for (var k = 0; k < 2; k++) Box(R, "Board Prop", BoardWood,
                new Vector3(k == 0 ? -3.5f : 3.6f, 0.43f, 0.32f), new Vector3(0.35f, 0.86f, 0.28f));
            Part3(sc, "Scale Body", CaMesh("ru_scale", new[] { new Vector2(-9, 0.2f), new Vector2(309, 0.2f), new Vector2(309, 30f), new Vector2(-9, 30f) }, -1.5f, 1.5f), RulerWood);
            Part3(sc, "Scale Edge", CaMesh("ru_edge", RectPoly(-9, -0.6f, 309, 0.2f), -1.2f, 1.5f), Lit("ruler_edge", Hex("c99a5b"), 0.3f, 0)); // straight datum edge
            _ruMmMarks = Part3(sc, "mm Marks", RuMmMesh, Engrave).transform;
            _ruCmMarks = Part3(sc, "cm Marks", RuCmMesh, Engrave).transform;
            for (var cm = 0; cm <= 30; cm++) Print(sc, cm.ToString(), engraveColor, 42, new Vector3(cm * ActionGap, 11.6f, -1.55f), TextAlignmentOptions.Center, "Digit");
            _ruUnit = Print(sc, "cm", engraveColor, 36, new Vector3(150, 22f, -1.55f), TextAlignmentOptions.Center, "Unit");
            Print(sc, "30 cm SCALE", Hex("7a5a33"), 26, new Vector3(250, 22f, -1.55f), TextAlignmentOptions.Center, "Print");

            // --- the rod lying along the scale; it can be dragged left or right ---
            _ruRod = Node("Rod", sc).transform;
            _ruRodBody = Part3(_ruRod, "Dowel", Persist("mesh_ru_rod", () => XCyl("Rod", 1f, 0f, 1f, 32, true)), RodPaint,
                new Vector3(0, -3.4f, -1.6f)).transform;
            // This is only the initial length, because RuPlace resizes the dowel to the rod's
            // current length each time a rod is chosen.
            if (_fresh) _ruRodBody.localScale = new Vector3(60f, 3, 3);
            _ruGrip = Node("Drag Handle", _ruRod).transform;

            // --- the viewer's eye and the line of sight from it to the rod's end ---
            _ruEye = Node("Eye", R).transform;
            Ball(_ruEye, "Eyeball", 0.16f, () => Lit("eye_white", Hex("f8f9fa"), 0.7f, 0), false);
            Ball(_ruEye, "Iris", 0.075f, () => Lit("eye_iris", Hex("1971c2"), 0.8f, 0, Hex("1971c2") * 0.2f), false).transform.localPosition = new Vector3(0, -0.07f, -0.11f);
            // The line of sight starts as a unit box at the origin, and UpdateRu repositions,
            // rotates and stretches it each tick.
            _ruSight = Box(R, "Line Of Sight", Unlit("sight_line", Hex("ffd43b", 0.85f), false), new Vector3(0, 0, 0), Vector3.one).transform; // sized every tick

            Realize(R);
        }

        // ----- logic (cm or mm scale, never both) -----
        private int RuDiv10 => _ruMode == 0 ? 100 : 10;                       // smallest division, in 0.1 mm: 1 cm / 1 mm
        private string RuUnitName => _ruMode == 0 ? "cm" : "mm";
        private float RuDivMm => _ruMode == 0 ? ActionGap : 1f;
        /// <summary>
        /// This is the rod's right end in tenths of a unit: `_ruStart` is in ruler units (×10) and
        /// `_ruLen10` is already in tenths.
        /// </summary>
        private int RuEnd10 => (_ruStart * 10) + _ruLen10;

        private void RuNewRod()
        {
            _ruLen10 = _ruMode == 0 ? Random.Range(250, 951) : Random.Range(50, 401);
            // Lengths that land within a tenth of a division of the half-division point are nudged
            // by a fifth of a division. For example, in cm mode 450 % 100 = 50 is at the midpoint,
            // so it becomes 470, and the nearest mark is then unambiguous.
            if (Mathf.Abs(_ruLen10 % RuDiv10 - RuDiv10 / 2) < RuDiv10 / 10) _ruLen10 += RuDiv10 / 5;   // never ends midway between two marks
            _ruStart = _ruMode == 0 ? Random.Range(1, 6) * 10 : Random.Range(5, 40);   // start division, whole
            // Keeps the rod's far end within the 300-unit scale.
            _ruStart = Mathf.Clamp(_ruStart, 0, 300 - Mathf.CeilToInt(_ruLen10 / ActionGap));
            _ruValue = 0; if (_ruSpin != null) SetText(_ruSpin.value, MeasureContent.Bn(0));
            RuPlace();
        }
        private void RuPlace()
        {
            // The dowel's x-scale is its length in ruler units, so the rod grows rightward from
            // its node at `_ruStart`.
            if (_ruRodBody) _ruRodBody.localScale = new Vector3(_ruLen10 / ActionGap, 3, 3);
            if (_ruGrip) _ruGrip.localPosition = new Vector3(_ruLen10 / 20f, -3.4f, -4.8f);   // at the middle of the rod
            if (_ruMmMarks) _ruMmMarks.gameObject.SetActive(_ruMode == 1);
            if (_ruCmMarks) _ruCmMarks.gameObject.SetActive(_ruMode == 0);
            if (_ruUnit) _ruUnit.text = P(_ruMode == 0 ? "cm" : "cm  (1 ঘর = 1 mm)");
        }
        private void RuSetStart(int s)
        {
            // Uses the same upper bound as RuNewRod. The early return means repeated drag events
            // on one unit neither click nor redraw.
            s = Mathf.Clamp(s, 0, 300 - Mathf.CeilToInt(_ruLen10 / ActionGap));
            if (s == _ruStart) return;
            _ruStart = s; Click(0.30f, 1.6f); RuUI();
        }
        private void RuDragMove(Vector2 from, Vector2 to)
        {
            if (!_ruRuler) return;
            // On the first move of a drag, the start position is recorded and the accumulator is
            // cleared. The position is then always the drag-start value plus the rounded total
            // movement, so rounding error never builds up between events.
            if (!_ruDragOn) { _ruDragOn = true; _ruDragS0 = _ruStart; _ruDragAcc = 0; }
            _ruDragAcc += AlongAxis(_ruRuler, new Vector3(_ruShown, 0, 0), Vector3.right, from, to);
            RuSetStart(_ruDragS0 + Mathf.RoundToInt(_ruDragAcc));
        }
        /// <summary>
        /// Snaps the released rod to the nearest multiple of the current division. For example,
        /// with a division of 10, a start of 37 gives round(3.7) × 10 = 40, while in mm mode
        /// (division 1) the position stays put.
        /// </summary>
        private void RuDragEnd() { _ruDragOn = false; var d = Mathf.RoundToInt(RuDivMm); RuSetStart(Mathf.RoundToInt(_ruStart / (float)d) * d); }
        private void RuSetEye(int k)
        {
            // The values are 0 for the left view, 1 for straight above (no parallax) and 2 for the
            // right view. `_ruSawParallax` is latched once any side view has been used and is
            // cleared only by ResetRu.
            _ruEyeI = Mathf.Clamp(k, 0, 2);
            MarkChoice(_ruEyePills, _ruEyeI);
            if (_ruEyeI != 1) _ruSawParallax = true;
            var side = _ruEyeI == 1 ? "" : (_ruEyeI == 0
                ? "বাঁ দিক থেকে তাকালে দণ্ডের প্রান্ত স্কেলের <b>ডানের</b> দাগে পড়েছে মনে হয়, পাঠ বেশি আসে।"
                : "ডান দিক থেকে তাকালে দণ্ডের প্রান্ত <b>বাঁয়ের</b> দাগে পড়েছে মনে হয়, পাঠ কম আসে।");
            Note(_ruMsg, _ruEyeI == 1
                ? "চোখ এখন দাগের <b>ঠিক ওপরে</b>, তাই লম্বন ত্রুটি নেই।"
                : "<b>লম্বন ত্রুটি!</b> " + side + " আতশ কাচে দেখুন।", 0); RuUI();
        }
        private void RuCheck()
        {
            var div = RuDiv10;
            // The answer passes if the entered value, in divisions, is within half a division of
            // the true length. For example, in cm mode with `_ruLen10` = 470, an answer of 5 gives
            // |500 − 470| × 2 = 60 ≤ 100 (pass), and 4 gives 140 (fail).
            var okVal = Mathf.Abs(_ruValue * div - (RuEnd10 - _ruStart * 10)) * 2 <= div;
            var okUnc = _ruUnc == _ruMode;   // mode index == matching uncertainty option: cm→0, mm→1
            // Both checks have been computed, but nothing is graded until an uncertainty option is
            // picked.
            if (_ruUnc < 0) { ShowResult("অনিশ্চয়তা বেছে নিন: এই স্কেলের ক্ষুদ্রতম ঘরের অর্ধেক।", 2); return; }
            var unitName = _ruMode == 0 ? "০.৫ cm" : "০.৫ mm";
            if (okVal && okUnc)
            {
                // `Max(1, …)` avoids dividing by zero. For example, a value of 5 gives 0.5 / 5 ×
                // 100 = 10%.
                var relPct = 0.5f / Mathf.Max(1, _ruValue) * 100f;
                _ruLog.Add(new[] { MeasureContent.Bn(_ruLog.Count + 1), _ruMode == 0 ? "cm দাগ" : "mm দাগ", MeasureContent.Bn(_ruValue) + " " + RuUnitName, "± " + unitName, MeasureContent.Bn(relPct, "0.0") + "%" });
                if (_ruMode == 0) _ruOkCm = true; else _ruOkMm = true;
                RuFillTable();
                var msg = "<b>সঠিক!</b> দৈর্ঘ্য = (" + MeasureContent.Bn(_ruValue) + " ± ০.৫) " + RuUnitName +
                    "\nআপেক্ষিক ত্রুটি = ০.৫ ÷ " + MeasureContent.Bn(_ruValue) + " × ১০০ ≈ <b>" + MeasureContent.Bn(relPct, "0.0") + "%</b>";
                if (_ruEyeI != 1) msg += "\n<color=#FFD43B>তবে পাঠ নেওয়ার সময় চোখ সোজা ওপরে রাখুন — লম্বন ত্রুটি এড়াতে।</color>";
                Note(_ruMsg, msg, 1);
                Celebrate(new Vector3(0, 1.2f, 0));
            }
            else if (!okVal) Note(_ruMsg, "<b>দৈর্ঘ্য মেলেনি।</b> দণ্ডের বাঁ প্রান্ত " + MeasureContent.Bn(_ruMode == 0 ? _ruStart / 10 : _ruStart) + " " + RuUnitName + " দাগে আছে — ডান প্রান্তের সবচেয়ে কাছের দাগ থেকে সেটা বাদ দিন।" + (_ruEyeI != 1 ? " আর চোখ সোজা ওপরে রাখুন।" : ""), 2);
            else Note(_ruMsg, "<b>দৈর্ঘ্য ঠিক, কিন্তু অনিশ্চয়তা মেলেনি।</b> এই স্কেলের ক্ষুদ্রতম ঘর ১ " + RuUnitName + ", তাই অনিশ্চয়তা তার অর্ধেক: ± " + unitName + "।", 2);
            RuUI();
        }
        private void RuFillTable()
        {
            if (_ruRows == null) return;
            // Only the newest entries that fit are shown. With 7 logged results and 5 rows,
            // `first` = 2 and rows show entries 2–6. Rows past the end of the log are filled with
            // null.
            var first = Mathf.Max(0, _ruLog.Count - _ruRows.Count);
            for (var k = 0; k < _ruRows.Count; k++)
            {
                var idx = first + k; FillRow(_ruRows[k], idx < _ruLog.Count ? _ruLog[idx] : null);
            }
        }
        private void RuChooseMode(int k)
        {
            _ruMode = k; MarkChoice(_ruModePills, k);
            // Changing the mode always draws a new rod, because the length range and start rules
            // differ between cm and mm.
            RuNewRod(); if (_ruSpin != null && _ruSpin.label) SetText(_ruSpin.label, "দৈর্ঘ্য (" + RuUnitName + ", কাছের দাগ পর্যন্ত)");
            Note(_ruMsg, k == 0 ? "এই স্কেলে শুধু <b>cm দাগ</b> আছে: ক্ষুদ্রতম ঘর ১ cm।" : "এই স্কেলে <b>mm দাগ</b> আছে: ক্ষুদ্রতম ঘর ১ mm — আরও সূক্ষ্ম।", 0);
            RuUI();
        }
        private void ResetRu()
        {
            _ruLog.Clear(); _ruTeacher = false; _ruSawParallax = _ruOkCm = _ruOkMm = false; _ruUnc = -1; _ruTipState = -1;
            MarkChoice(_ruUncPills, -1); _ruMode = 0;
            MarkChoice(_ruModePills, 0);
            // `_ruShown` is set straight to the new start so the rod appears in place instead of
            // easing in from its old position.
            RuNewRod(); _ruShown = _ruStart;
            if (_ruSpin != null && _ruSpin.label) SetText(_ruSpin.label, "দৈর্ঘ্য (cm, কাছের দাগ পর্যন্ত)");
            // The note from RuSetEye is replaced by the introductory note a few lines later.
            RuSetEye(1); RuFillTable();
            SetSwitch(_ruTeachSw, false); SetSwitch(_ruMagSw, _magOn);
            Note(_ruMsg, "দণ্ডটি স্কেলের ধার ঘেঁষে রাখা। দুই প্রান্ত কোন দাগে আছে দেখে দৈর্ঘ্য বের করুন। দণ্ড আঙুলে টেনেও সরানো যায়।", 0);
            SetExtents(4.9f, 1.4f);
            SetTitle(MeasureContent.PartLabels[2], Color.white);
            SetDrag(RuDragMove, RuDragEnd, _ruGrip, _ruRod);   // the whole rod grabs and slides, not just its handle
            QRestart(_ruQ);
            RuUI();
        }
        private void UpdateRu(float dt)
        {
            if (!_ruRoot) return;
            QTick(_ruQ, dt);
            var tgt = (float)_ruStart;
            // This is frame-rate-independent easing toward the start at rate 16 per second,
            // snapping once within 0.01. At 60 fps, each frame closes about 1 − e^(−0.267) ≈ 23%
            // of the gap.
            _ruShown = Mathf.Abs(tgt - _ruShown) < 0.01f ? tgt : Mathf.Lerp(_ruShown, tgt, 1f - Mathf.Exp(-dt * 16f));
            if (_ruRod) { var p = _ruRod.localPosition; _ruRod.localPosition = new Vector3(_ruShown, p.y, p.z); }
            if (!_ruRuler) return;
            // ruler local: +X along the length (1 mm = 1 unit), -Z toward the viewer.
            var endX = _ruShown + _ruLen10 / ActionGap;
            var endPt = _ruRuler.TransformPoint(new Vector3(endX, -0.5f, -4.6f));   // on the edge, on the side the eye looks from
            // The eye offset angle is −parallaxAngle, 0 or +parallaxAngle for eye indices 0, 1 and
            // 2.
            var ang = (_ruEyeI - 1) * parallaxAngle * Mathf.Deg2Rad;
            var localOff = new Vector3(Mathf.Sin(ang), 0, -Mathf.Cos(ang));          // unit, local: ±sin(θ), -cos(θ)
            var worldDir = _ruRuler.TransformDirection(localOff).normalized;
            // The eye distance is scaled by the ruler's world scale, so it stays 60 ruler units
            // from the rod end however the ruler is scaled.
            var eyePt = endPt + worldDir * (_ruRuler.lossyScale.x * 60f);            // 60 ruler units away from the end
            if (_ruEye) _ruEye.position = eyePt;
            if (_ruSight)
            {
                var tgtZ = -1.5f;
                // The sight line continues past the rod end down to the scale face at z = −1.5.
                // Going along −localOff raises z by cos θ per unit, so it needs 3.1 / cos θ units.
                // For θ = 0 this is 3.1, and x stays at `endX`, so the reading is correct.
                var along = (tgtZ + 4.6f) / -localOff.z;           // how far along localOff the plane z=tgtZ sits
                // With a side view, x moves by −sin θ × `along`, which lands on a neighbouring
                // mark and shows the parallax reading.
                var endOnDown = _ruRuler.TransformPoint(new Vector3(endX - localOff.x * along, 1.2f, tgtZ));
                var a = eyePt; var b = endOnDown; var d = b - a;
                _ruSight.position = (a + b) * 0.5f;
                _ruSight.rotation = Quaternion.FromToRotation(Vector3.up, d.normalized);
                var giz = _ruRuler.lossyScale.x * 0.35f;
                // The box is stretched between eye and target. Dividing by the root's world scale
                // converts the world lengths into the local scale of a child of `_ruRoot`, and
                // `Max` guards against a zero scale.
                _ruSight.localScale = new Vector3(giz / Mathf.Max(1e-4f, _ruRoot.lossyScale.x), d.magnitude / Mathf.Max(1e-4f, _ruRoot.lossyScale.x), giz / Mathf.Max(1e-4f, _ruRoot.lossyScale.x));
            }
            AimMagnifier(_ruRuler.TransformPoint(new Vector3(endX, 2f, -2f)), worldDir, _ruRuler.up,
                _ruRuler.lossyScale.y * 18f, "আতশ কাচ · চোখ " + RuEyeName[_ruEyeI]);
            // one tip per change of eye position, never per frame
            var st = _ruEyeI;
            // `_ruTipState` is −1 after ResetRu, so the tip shows once after a reset and again on
            // each eye change. It is deferred while a drag is in progress.
            if (st != _ruTipState && !_dragging) { _ruTipState = st; ShowTip(_ruEyeI == 1 ? "দুই প্রান্তের দাগ পড়ে দৈর্ঘ্য = ডান প্রান্ত − বাঁ প্রান্ত।" : "চোখ পাশে সরে আছে: আতশ কাচে দেখুন দাগ কীভাবে সরে যায়।"); }
            // The caption text is rebuilt only every 15th frame.
            if (_ruCap && Time.frameCount % 15 == 0) SetText(_ruCap, "স্কেল: <b>" + (_ruMode == 0 ? "শুধু cm দাগ" : "mm দাগ") + "</b> · চোখ " + RuEyeName[_ruEyeI]);
        }
        private void RuUI()
        {
            // The step buttons dim at the scale's limits: the start at 0, and the end at 3000
            // tenths, which is the 300-unit end.
            ButtonState(_ruLeft, dim: _ruStart <= 0); ButtonState(_ruRight, dim: RuEnd10 >= 3000);
            ButtonState(_ruEyeBtn, hot: _ruEyeI != 1);
            ButtonState(_ruCheckBtn); ButtonState(_ruNewBtn);
            // The eye button is labelled with the position it will switch to next, cycling
            // 0→1→2→0.
            SetPillText(_ruEyeBtn, "চোখ: " + RuEyeName[(_ruEyeI + 1) % 3]);
            ShowActions(_ruLeft, _ruRight, _ruEyeBtn, _ruCheckBtn, _ruNewBtn);
            if (_ruQ != null && !_ruQ.Over) QGuide(_ruQ);
            else { Guide(new[] { "১. দুই প্রান্তের দাগ পড়ুন", "২. দৈর্ঘ্য ও অনিশ্চয়তা বসান", "৩. যাচাই করুন" }, _ruValue == 0 ? 0 : (_ruUnc < 0 ? 1 : 2)); PointAll(new[] { _ruCheckBtn }); }
            UpdateBadge();
        }
        private string RuBadge()
        {
            var s = "স্কেল: " + (_ruMode == 0 ? "cm দাগ" : "mm দাগ") + " · চোখ " + RuEyeName[_ruEyeI];
            // Teacher mode adds the true rod length to the badge.
            if (_ruTeacher) s += " · প্রকৃত দৈর্ঘ্য " + MeasureContent.Bn(_ruLen10 / ActionGap, "0.0") + " mm";
            return s;
        }
    }
}
