/*
 * Builds and runs two interactive water experiments: a heating-curve scene where ice warms from
 * −20°C, melts, boils and turns to steam, and a glass box of particles whose motion switches
 * between solid, liquid and gas as the temperature changes. Each experiment has a 3D stage
 * builder, a controls panel and an info pane registered under _ctrlRoots[Part] and _panes[Part],
 * plus a reset, a UI refresh, a per-frame update taking dt and raw, a badge string and a guide
 * hint. In the heating scene, the accumulated heat _lhQ drives everything: HeatState turns it into
 * temperature, ice/water/steam fractions and a phase index, and the text, graph and props all read
 * that result. In the particle box, _ptTemp and the state StateOf derives from it choose each
 * particle's motion rule. The Clear…Refs methods drop stored scene and UI references and empty the
 * lists before a rebuild.
 */
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    public partial class MatterLab : MonoBehaviour
    {
        /// <summary>
        /// Everything is placed relative to the beaker point a, which UpdateLatent also uses (as
        /// the hard-coded x of −2.3) to place bubbles and steam. The graph axes, grid, curve and
        /// dot go in the same root.
        /// </summary>
        private void BuildLatentStage()
        {
            _lhRoot = Node("Latent Model", _view, true).transform;
            var a = new Vector3(-2.3f, -0.6f, 0);
            Cyl(_lhRoot, "Gauze", a + new Vector3(0, -0.08f, 0), 1.05f, 0.05f, Hex("868e96"), default);

            for (int i = 0; i < 3; i++)
            {
                // 2.0944 rad is 120°, so the three legs sit at 0°, 120° and 240° around an ellipse
                // with radii 0.8 in x and 0.5 in z.
                float ang = i * 2.0944f;
                var leg = Cyl(_lhRoot, "Tripod Leg " + (i + 1),
                    a + new Vector3(Mathf.Cos(ang) * 0.8f, -0.95f, Mathf.Sin(ang) * 0.5f), 0.04f, 1.75f, Hex("495057"), default);
                // Tilts each leg by up to 8° about x and z, based on its angle. For i = 0 (sin 0,
                // cos 1), this gives a −8° roll and no pitch.
                leg.transform.localRotation = Quaternion.Euler(Mathf.Sin(ang) * 8, 0, -Mathf.Cos(ang) * 8);
            }

            _lhBurner = Burner(_lhRoot, "Burner", a + new Vector3(0, -1.85f, 0));
            _lhBeaker = Beaker(_lhRoot, "Beaker", a, 0.85f, GraphY1, 0.5f);
            _lhThermo = Thermometer(_lhRoot, "Thermometer", a + new Vector3(0.38f, 0.15f, -0.1f), 2.4f, -20, 110);
            _lhThermo.root.localRotation = Quaternion.Euler(0, 0, -8);

            for (int i = 0; i < 7; i++)
            {
                // The cubes fill a rough 3-wide grid: x steps by i%3, height by i/3, and depth
                // alternates with i%2. For example, i = 4 lands at (−0.02, 0.57, −0.15) from a.
                // The seven cubes form rows of 3, 3 and 1.
                var cube = Part3D(_lhRoot, "Ice " + (i + 1), BoxMesh, GlassMat,
                    a + new Vector3(-0.4f + (i % 3) * 0.38f, 0.25f + (i / 3) * 0.32f, -0.15f + (i % 2) * 0.3f), Vector3.one * 0.34f,
                    Hex("e7f5ff", 0.75f));
                // The rotation is random on each build, so the pile looks different every time the
                // stage is rebuilt.
                cube.transform.localRotation = Quaternion.Euler(Random.Range(0f, 30), Random.Range(0f, 90), Random.Range(0f, 30));
                _lhIce.Add(cube.transform);
            }

            for (int i = 0; i < 12; i++)
            {
                // Twelve bubbles and twelve steam puffs are created hidden at a. UpdateLatent
                // turns them on and moves them only while their phase condition holds.
                var b = Part3D(_lhRoot, "Bubble " + (i + 1), SphereMesh, GlassMat, a, Vector3.one * 0.1f, Hex("e7f5ff", 0.6f));
                b.gameObject.SetActive(false);
                _lhBubbles.Add(b.transform);

                var s = Orb(_lhRoot, "Steam " + (i + 1), a, 0.12f, Hex("f8f9fa", 0.5f), Hex("ffffff", 1) * 0.15f);
                s.gameObject.SetActive(false);
                _lhSteam.Add(s.transform);
            }

            var axes = Line(_lhRoot, "Axes", Hex("dbe4ff", 0.8f), 0.03f);
            axes.positionCount = 3;
            // These three points draw an L-shaped axis: down the vertical axis to the origin, then
            // right along the heat axis.
            axes.SetPositions(new[] { new Vector3(GraphX0, 2.1f, 0), new Vector3(GraphX0, GraphY0, 0), new Vector3(4.2999997f, GraphY0, 0) });

            foreach (float v in new[] { 0f, 100 })
            {
                // The grid line height comes from GraphPoint, so the 0°C and 100°C marks line up
                // with the plateaus the curve will draw.
                float y = GraphPoint(0, v).y;
                var g = Line(_lhRoot, "Grid " + v, Hex("7fa6ff", 0.35f), 0.012f);
                g.positionCount = 2;
                g.SetPositions(new[] { new Vector3(GraphX0, y, 0), new Vector3(GraphX1, y, 0) });
                Label(_lhRoot, MatterContent.Bn(Mathf.RoundToInt(v)) + "°C", Hex("a5d8ff"), 1.6f, "Mark " + v)
                    .transform.localPosition = new Vector3(-0.01999998f, y, 0);
            }

            Label(_lhRoot, "দেওয়া তাপ →", CMuted, 1.6f, "X Axis").transform.localPosition = new Vector3(2.25f, -2.02f, 0);
            Label(_lhRoot, "তাপমাত্রা", CMuted, 1.6f, "Y Axis").transform.localPosition = new Vector3(GraphX0, 2.35f, 0);

            // The curve starts empty here. LatentRestart seeds its first point, and UpdateLatent
            // appends to it.
            _lhCurve = Line(_lhRoot, "Heating Curve", Hex("ff922b"), 0.05f);
            _lhDot = Orb(_lhRoot, "Now", Vector3.zero, 0.09f, Hex("ffd43b"), Hex("ffd43b") * 0.9f).transform;
            _lhTitle = Label(_lhRoot, "", CLabel, 3.4f, "Name Label");
            _lhTitle.transform.localPosition = new Vector3(0, 2.7f, 0);

            // Both stage builders assign _result3D, so it belongs to whichever stage was built
            // last.
            _result3D = ResultLabel(_lhRoot, 2.25f, 9);
        }

        /* ==================================================================================
         *  ধাপ ৩: সুপ্ততাপ - কন্ট্রোল
         * ================================================================================== */
        private void BuildLatentControls(Transform content)
        {
            var p = VBox(content, 10, "Latent Panel");

            Section(p, "১০ গ্রাম বরফ, শুরু −২০°C");

            // Each press marks the "l_fire" guide step done and toggles the burner. After the heat
            // has reached Q5, a press calls LatentRestart, which also sets _lhOn and the switch
            // back to off, so heating resumes only on the next press.
            _lhFire = Switch(p, "বার্নার জ্বালান", () =>
            {
                Done("l_fire");
                _lhOn = !_lhOn;
                SetSwitch(_lhFire, _lhOn);
                if (_lhOn && _lhQ >= Q5) LatentRestart();
            });

            // The slider runs from 0.5 to 3. It sets the heating multiplier used in UpdateLatent
            // and refreshes the readout immediately.
            _lhPowText = SliderRow(p, "আগুনের জোর", out _lhSlider, 0.5f, 3, Hex("ff922b"), v => { _lhPower = v; LatentUI(); });

            MakePill(p, "আবার বরফ দিন", 1, LatentRestart);

            var card = Card(p, "Phase Card", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 6);
            _lhHeat = InfoText(card, "", 16, CInk, "Heat");
            _lhIceM = MakeMeter(card, "বরফ", Hex("a5d8ff"));
            _lhWaterM = MakeMeter(card, "পানি", Hex("4dabf7"));
            _lhSteamM = MakeMeter(card, "বাষ্প", Hex("e9ecef"));

            NoteCard(p, out _lhMsg);
            _lhAsk = MakeAsk(p, "Latent Ask", MatterContent.LQuiz);

            Pause(p);
            _ctrlRoots[Part] = p.gameObject;
        }

        private void BuildLatentInfo(Transform content)
        {
            var root = VBox(content, 12, "Latent Info");
            InfoHeader(root, "অবস্থার পরিবর্তন ও তাপ", MatterContent.PartTags[3], "তাপ যাচ্ছে, তাপমাত্রা থেমে আছে");

            var c1 = InfoBlock(root, "Intro");
            InfoText(c1, "বরফ গলার সময় বা পানি ফোটার সময় তাপ দিতে থাকলেও তাপমাত্রা বাড়ে না। এই তাপ কণাগুলোর আকর্ষণ ভাঙতে ব্যয় হয়, থার্মোমিটারে ধরা পড়ে না। একে বলে <b>সুপ্ততাপ</b>।", 18, CInk, "Body");

            Table(root, "Latent Table", "পানির সুপ্ততাপ", MatterContent.LHead, MatterContent.LRows, 1.2f);

            var c3 = Block(root, "Budget", "১০ গ্রাম বরফকে বাষ্প করতে মোট তাপ");
            // This local helper rounds a joule amount and formats one bold line. The rows below
            // use the differences between the cumulative heat marks Q1 to Q4, so each line shows
            // the heat for that stage alone.
            string row(string what, float q) =>
                what + ": <b>" + MatterContent.Bn(Mathf.RoundToInt(q)) + " J</b>";
            InfoText(c3,
                row("−২০ থেকে ০°C বরফ গরম", Q1) + "<br>" +
                row("০°C-এ গলন (সুপ্ততাপ)", Q2 - Q1) + "<br>" +
                row("০ থেকে ১০০°C পানি গরম", Q3 - Q2) + "<br>" +
                row("১০০°C-এ বাষ্পীভবন (সুপ্ততাপ)", Q4 - Q3), 15, CStageInk, "Text");

            ExampleCards(root, MatterContent.LExamples);
            _panes[Part] = root.gameObject;
        }

        private void ResetLatent()
        {
            _lhPower = 1;
            // SetValueWithoutNotify moves the slider to 1× without firing its callback.
            // LatentRestart then does the single UI refresh.
            if (_lhSlider) _lhSlider.SetValueWithoutNotify(_lhPower);
            AskReset(_lhAsk);
            LatentRestart();
        }

        private void LatentRestart()
        {
            _lhQ = 0;
            _lhOn = false;
            // A phase of −1 never matches a real phase, so the first heating frame always
            // registers a phase change.
            _lhPhase = -1;
            SetSwitch(_lhFire, false);
            _lhPts.Clear();
            // The curve always begins at zero heat and −20°C, the starting ice temperature, which
            // matches the thermometer's lower limit.
            _lhPts.Add(GraphPoint(0, -20));
            // The Unity bool check skips the line renderer when the stage has not been built or
            // has been destroyed.
            if (_lhCurve) { _lhCurve.positionCount = 1; _lhCurve.SetPosition(0, _lhPts[0]); }
            Note(_lhMsg, "", 0);
            LatentUI();
        }

        private void LatentUI()
        {
            // HeatState is the single source for temperature, phase fractions and phase. Phase
            // indexes the five-entry names array, so it must fall in 0–4.
            HeatState(_lhQ, out float temp, out float ice, out float water, out float steam, out int phase);
            SetText(_lhPowText, MatterContent.Bn(_lhPower, 1) + "×");
            SetText(_lhHeat, "দেওয়া তাপ: <b>" + MatterContent.Bn(Mathf.RoundToInt(_lhQ)) + " J</b> · তাপমাত্রা: <b>" + MatterContent.Bn(temp, 1) + "°C</b>");
            SetMeter(_lhIceM, ice, BnPct(ice));
            SetMeter(_lhWaterM, water, BnPct(water));
            SetMeter(_lhSteamM, steam, BnPct(steam));

            string[] names = { "বরফ গরম হচ্ছে", "বরফ গলছে · ০°C-এ স্থির", "পানি গরম হচ্ছে", "পানি ফুটছে · ১০০°C-এ স্থির", "বাষ্প গরম হচ্ছে" };
            // Phases 1 and 3 are the melting and boiling plateaus. The title switches to CLeaf
            // there to highlight that the temperature is holding still.
            SetLabel(_lhTitle, MatterContent.Bn(temp, 1) + "°C · " + names[phase], phase == 1 || phase == 3 ? CLeaf : CLabel);
            if (_lhThermo != null)
            {
                _lhThermo.Set(temp);
                SetLabel(_lhThermo.label, MatterContent.Bn(temp, 1) + "°C", Hex("ffd6e2"));
            }

            // The tip appears only on the two plateaus. Every other phase clears it with an empty
            // string.
            ShowTip(phase == 1 || phase == 3
                ? "তাপ দেওয়া হচ্ছে, কিন্তু থার্মোমিটার <b>নড়ছে না</b>! এই তাপ " + (phase == 1 ? "বরফ গলাতে" : "পানিকে বাষ্প করতে") + " ব্যয় হচ্ছে: এটাই <b>সুপ্ততাপ</b>।"
                : "");
            UpdateBadge();
        }

        private void UpdateLatent(float dt, float raw)
        {
            // Animation uses Time.time rather than dt, so bubble and steam cycles follow the clock
            // even on frames where no heat is added.
            float time = Time.time;

            // Heat is added only while the burner is on, time is advancing and the total is still
            // below Q5.
            if (_lhOn && dt > 0 && _lhQ < Q5)
            {
                // At 1× power, heating from zero to Q5 takes 38 seconds of dt. At 3× it takes
                // about 12.7 s, and at 0.5× about 76 s. Mathf.Min stops the total exactly at Q5.
                _lhQ = Mathf.Min(Q5, _lhQ + dt * _lhPower * Q5 / 38f);

                HeatState(_lhQ, out float tNow, out _, out _, out _, out int phaseNow);
                var p = GraphPoint(_lhQ, tNow);
                // A new curve point is added only after the dot has moved more than 0.03 units
                // (0.0009 is 0.03 squared). This keeps the line renderer's point count down during
                // slow heating.
                if (_lhPts.Count == 0 || (p - _lhPts[_lhPts.Count - 1]).sqrMagnitude > 0.0009f)
                {
                    _lhPts.Add(p);
                    if (_lhCurve) { _lhCurve.positionCount = _lhPts.Count; _lhCurve.SetPositions(_lhPts.ToArray()); }
                }

                // Storing _lhPhase makes each note, the flash and the celebration fire once per
                // phase entry rather than every frame.
                if (phaseNow != _lhPhase)
                {
                    if (phaseNow == 1) Note(_lhMsg, "<b>০°C-এ থেমে গেল!</b> বরফ গলার সময় প্রতি গ্রামে ৩৩৬ J তাপ লাগে (গলনের সুপ্ততাপ), কিন্তু তাপমাত্রা বাড়ে না।", 1);
                    if (phaseNow == 3) Note(_lhMsg, "<b>১০০°C-এ আবার থেমে গেল!</b> এবার প্রতি গ্রামে ২২৬০ J (বাষ্পীভবনের সুপ্ততাপ)। লক্ষ করুন, এই সমতল অংশ অনেক লম্বা।", 1);
                    if (phaseNow == 4)
                    {
                        ShowFlash("সব পানি বাষ্প হয়েছে", "গ্রাফে দুটি সমতল অংশই সুপ্ততাপ", 3);
                        Celebrate(new Vector3(2.2f, 0, 0));
                    }
                    _lhPhase = phaseNow;
                }

                // The panel text refreshes only on every fourth frame while heating. The
                // completion branch below forces a final refresh so the last values are exact.
                if (Time.frameCount % 4 == 0) LatentUI();

                if (_lhQ >= Q5)
                {
                    _lhOn = false;
                    SetSwitch(_lhFire, false);
                    LatentUI();
                }
            }

            // The state is recomputed after any heating so the burner, dot and props below track
            // _lhQ even when the burner is off.
            HeatState(_lhQ, out float temp, out float ice, out float water, out _, out int phase);
            // The flame maps power 0.5–3 to an intensity of 0.2–1.0. For example, 1× gives 0.2·0.8
            // + 0.2 = 0.36. When the burner is off, the intensity is 0.
            SetBurner(_lhBurner, _lhOn ? Mathf.InverseLerp(0.5f, 3, _lhPower) * 0.8f + 0.2f : 0);
            if (_lhDot) _lhDot.localPosition = GraphPoint(_lhQ, temp) + new Vector3(0, 0, -0.02f);

            for (int i = 0; i < _lhIce.Count; i++)
            {
                var cube = _lhIce[i];
                // The ice fraction is shared out across the cubes in order. With seven cubes at
                // ice = 0.5, 0.5·7 − i gives 3.5 − i: cubes 0–2 stay full, cube 3 is half-sized
                // and cubes 4–6 hide once left drops to 0.02 or below.
                float left = Mathf.Clamp01(ice * _lhIce.Count - i);
                cube.gameObject.SetActive(left > 0.02f);
                // A cube shrinks only to 30% of its 0.34 size before it disappears. At left = 0.5
                // its scale is 0.34·0.65.
                cube.localScale = Vector3.one * (0.34f * Mathf.Lerp(0.3f, 1, left));
            }

            // The beaker fill level is 0.18 when everything is ice, 0.5 when it is all water, and
            // drops to 0.08 once everything has turned to steam.
            _lhBeaker?.Level(0.08f + water * 0.42f + ice * 0.1f);

            // Bubbles start before the plateau: they appear during water heating once the
            // temperature passes 90°C, then continue through boiling.
            bool boiling = phase == 3 || (phase == 2 && temp > 90);
            for (int i = 0; i < _lhBubbles.Count; i++)
            {
                var b = _lhBubbles[i];
                b.gameObject.SetActive(boiling && _lhOn);
                if (boiling && _lhOn)
                {
                    // k is a 0–1 cycle at 0.9 per second, offset by i/12 so the bubbles rise
                    // staggered. The rise height is 0.15 plus 0.85 times the water fraction, so
                    // bubbles travel less as the water boils away.
                    float k = (time * 0.9f + (float)i / _lhBubbles.Count) % 1f;
                    // An angle step of 2.4 rad per bubble scatters them around an ellipse under
                    // the beaker at x −2.3.
                    b.localPosition = new Vector3(-2.3f + Mathf.Cos(i * 2.4f) * 0.45f, -0.55f + k * (0.15f + 0.85f * water), Mathf.Sin(i * 2.4f) * 0.35f);
                    b.localScale = Vector3.one * (0.05f + 0.1f * k);
                }
            }

            for (int i = 0; i < _lhSteam.Count; i++)
            {
                var s = _lhSteam[i];
                // Steam appears from 70°C in the water-heating phase and during boiling. In phase
                // 4 it stays visible even after the burner has switched itself off at Q5.
                bool visible = (phase >= 3 || (phase == 2 && temp > 70)) && (_lhOn || phase == 4);
                s.gameObject.SetActive(visible);
                if (visible)
                {
                    float k = (time * 0.35f + (float)i / _lhSteam.Count) % 1f;
                    // Each puff rises from y 1.4 to 2.8 over a 0.35-per-second cycle. Its sideways
                    // sway is scaled by k, so puffs drift more as they rise.
                    s.localPosition = new Vector3(-2.3f + Wave(time, 1.2f, 0.25f, i) * k, 1.4f + k * 1.4f, Wave(time, 1f, 0.2f, i * 2));
                    // Each puff grows from 0.15 to 0.6 as it rises.
                    s.localScale = Vector3.one * (0.15f + 0.45f * k);
                }
            }
        }

        private string LatentBadge()
        {
            HeatState(_lhQ, out float temp, out _, out _, out _, out _);
            return "সুপ্ততাপ · " + MatterContent.Bn(temp, 1) + "°C";
        }

        private void LatentGuide()
        {
            // Until the burner switch has been used, the hint points at the parent of the switch
            // track when that exists. After that, the quiz guide takes over, and "none" is shown
            // once AskGuide returns false.
            if (!_gDone.Contains("l_fire")) Hint("l_fire", null, _lhFire != null && _lhFire.track ? (RectTransform)_lhFire.track.transform.parent : null);
            else if (!AskGuide(_lhAsk)) Hint("none");
        }

        private void ClearParticlesRefs()
        {
            // These lines null out the particle-stage fields and empty _ptList, so the null checks
            // used in ParticlesUI skip objects that are gone. They also ensure a rebuild starts
            // with no particles.
            _ptRoot = null; _ptList.Clear(); _ptThermo = null; _ptBurner = null; _ptTitle = null;
            _ptSlider = null; _ptTempText = null; _ptJump = null; _ptKe = _ptPull = _ptGap = null;
            _ptAsk = null;
        }

        // তিন অবস্থা চিত্রণ
        private static int StateOf(float t) => t < 0 ? 0 : (t < 100 ? 1 : 2);

        // ==================================================================================
        //  ধাপ ১: কণার গতিতত্ত্ব
        // ==================================================================================
        private void BuildParticlesStage()
        {
            // The glass box spans ±PtBox, 0.06 larger on each side. UpdateParticles keeps the
            // particles inside ±PtBox, inset by 0.15.
            _ptRoot = Node("Particle Model", _view, true).transform;

            Part3D(_ptRoot, "Glass Box", BoxMesh, GlassMat, Vector3.zero, PtBox * 2 + Vector3.one * 0.12f, Hex("cfe6ff", 0.12f));
            Box(_ptRoot, "Base", new Vector3(0, -PtBox.y - 0.14f, 0), new Vector3(PtBox.x * 2 + GraphX0, 0.16f, PtBox.z * 2 + GraphX0), Hex("2b3a67"));
            _ptBurner = Burner(_ptRoot, "Burner", new Vector3(0, -PtBox.y - 1.25f, 0));
            _ptThermo = Thermometer(_ptRoot, "Thermometer", new Vector3(PtBox.x + 0.55f, -PtBox.y, 0), 2.9f, -20, 120);

            const int cols = 6, rows = 2;
            for (int i = 0; i < PtCount; i++)
            {
                var ball = Orb(_ptRoot, "Particle " + (i + 1), Vector3.zero, 0.15f, Hex("4dabf7"), Hex("1c7ed6") * 0.5f);
                // Particle slots form a grid 6 across and 2 deep. Each further group of 12
                // particles starts a new layer 0.34 higher.
                int cx = i % cols, cz = (i / cols) % rows, cy = i / (cols * rows);
                // Slots span x from −0.9 to 0.9 and z at ±0.18, starting 0.2 above the box floor.
                // For example, particle 13 gets cx 1, cz 0, cy 1, which places it at x −0.54, one
                // layer up.
                var slot = new Vector3(-0.9f + cx * 0.36f, -PtBox.y + 0.2f + cy * 0.34f, -0.18f + cz * 0.36f);
                // Each particle starts at its slot with a distinct vibration phase (i·1.37) and a
                // random unit velocity, which the liquid and gas rules later build on.
                _ptList.Add(new Particle { t = ball.transform, r = ball, slot = slot, p = slot, ph = i * 1.37f, v = UnityEngine.Random.onUnitSphere });
            }

            _ptTitle = Label(_ptRoot, "", CLabel, 3.4f, "Name Label");
            _ptTitle.transform.localPosition = new Vector3(0, PtBox.y + 0.9f, 0);

            _result3D = ResultLabel(_ptRoot, PtBox.y + 0.45f, 9);
        }

        /* ==================================================================================
         *  ধাপ ১: কণার গতিতত্ত্ব - কন্ট্রোল
         * ================================================================================== */
        private void BuildParticlesControls(Transform content)
        {
            var p = VBox(content, 10, "Particles Panel");

            Section(p, "তাপমাত্রা বদলান");

            // Dragging the slider passes false so ParticlesTemp does not write back to the slider
            // being dragged. Either way, the slider marks the "p_temp" guide step done.
            _ptTempText = SliderRow(p, "পানির তাপমাত্রা", out _ptSlider, -20, 120, Hex("ff922b"),
                v => { Done("p_temp"); ParticlesTemp(v, false); });
            _ptJump = PillFlow(p, "State Buttons", 3, 1, 16, i =>
            {
                Done("p_temp");
                // The three buttons jump to −10, 25 and 110°C, one value inside each band of
                // StateOf.
                ParticlesTemp(i == 0 ? -10 : (i == 1 ? 25 : 110), true);
            });
            for (int i = 0; i < 3; i++) SetPillText(_ptJump[i], MatterContent.StateName[i]);

            var meters = Card(p, "Particle Meters", CPanelCard, 12, new RectOffset(12, 12, 10, 12), 8);
            _ptKe = MakeMeter(meters, "কণার গতিশক্তি", Hex("ff922b"));
            _ptPull = MakeMeter(meters, "আন্তঃআণবিক আকর্ষণ", Hex("f06aa8"));
            _ptGap = MakeMeter(meters, "কণার মধ্যে দূরত্ব", Hex("4dabf7"));

            _ptAsk = MakeAsk(p, "Particles Ask", MatterContent.PQuiz);

            Pause(p);
            _ctrlRoots[Part] = p.gameObject;
        }

        private void BuildParticlesInfo(Transform content)
        {
            var root = VBox(content, 12, "Particles Info");
            InfoHeader(root, "পদার্থের কণা গতিতত্ত্ব", MatterContent.PartTags[0], "কণাগুলো সবসময় নড়ছে");

            var c1 = InfoBlock(root, "Intro");
            InfoText(c1, "যার ভর আছে এবং জায়গা দখল করে তাই <b>পদার্থ</b>। পদার্থ অতি ক্ষুদ্র কণা দিয়ে তৈরি, কণাগুলো সবসময় গতিশীল। কণাগুলোর মধ্যে আকর্ষণ (<b>আন্তঃআণবিক শক্তি</b>) আর গতিশক্তির টানাটানিতেই ঠিক হয় পদার্থটি <b>কঠিন, তরল</b> নাকি <b>গ্যাস</b>। তাপ দিলে গতিশক্তি বাড়ে, অবস্থা বদলায়।", 18, CInk, "Body");

            Table(root, "States Table", "কঠিন, তরল ও গ্যাসের তুলনা", MatterContent.PHead, MatterContent.PRows, 1);
            PointCards(root, MatterContent.PPoints);
            ExampleCards(root, MatterContent.PExamples);
            _panes[Part] = root.gameObject;
        }

        private void ResetParticles()
        {
            AskReset(_ptAsk);
            // Setting the state to 0 before moving to −10°C means StateOf finds no change, so
            // reset never shows a phase flash or rerandomises velocities.
            _ptState = 0;
            ParticlesTemp(-10, true);
            foreach (var pt in _ptList)
            {
                // Particles snap straight to their solid-state slots instead of easing back from
                // wherever the last state left them.
                pt.p = pt.slot;
            }
        }

        private void ParticlesTemp(float t, bool moveSlider)
        {
            _ptTemp = Mathf.Clamp(t, -20, 120);
            if (moveSlider && _ptSlider) _ptSlider.SetValueWithoutNotify(_ptTemp);

            int now = StateOf(_ptTemp);
            // A flash and new velocities happen only on an actual state change, and only in play
            // mode.
            if (now != _ptState && Application.isPlaying)
            {
                string[] up = { "গলন", "স্ফুটন" };
                string[] down = { "কঠিনীভবন", "ঘনীভবন" };
                // up[now − 1] maps state 1 to melting and state 2 to boiling, and down[now] maps 0
                // to freezing and 1 to condensation. A direct jump from solid to gas reports
                // boiling.
                if (now > _ptState) ShowFlash(up[now - 1] + "!", now == 1 ? "০°C-এ বরফ গলে পানি" : "১০০°C-এ পানি ফুটে বাষ্প", 2.4f);
                else ShowFlash(down[now] + "!", now == 0 ? "০°C-এ পানি জমে বরফ" : "বাষ্প ঠান্ডা হয়ে পানি", 2.4f);

                // Gas particles get a speed of 3.0 while the others get 0.6. This gives the gas
                // rule an immediate spread and keeps the liquid rule starting slowly.
                foreach (var pt in _ptList) pt.v = UnityEngine.Random.onUnitSphere * (now == 2 ? 3.0f : 0.6f);
            }
            _ptState = now;
            ParticlesUI();
        }

        private void ParticlesUI()
        {
            int s = _ptState;
            SetText(_ptTempText, MatterContent.Bn(Mathf.RoundToInt(_ptTemp)) + "°C");
            if (_ptJump != null) for (int i = 0; i < 3; i++) SetPillOn(_ptJump[i], i == s);

            float k = Mathf.InverseLerp(-20, 120, _ptTemp);
            SetMeter(_ptKe, k, s == 0 ? "কম" : (s == 1 ? "মাঝারি" : "বেশি"));
            // The attraction meter drops by state and slightly with temperature. It reads 1.0 for
            // solid at −20°C, about 0.53 for liquid at 25°C (k ≈ 0.32) and 0.05 for gas at 120°C.
            SetMeter(_ptPull, 1f - 0.45f * s - 0.05f * k, s == 0 ? "বেশি" : (s == 1 ? "মাঝারি" : "খুব কম"));
            SetMeter(_ptGap, 0.12f + GraphX0 * s, s == 0 ? "খুব কম" : (s == 1 ? "কম" : "অনেক বেশি"));

            SetLabel(_ptTitle, "পানি " + MatterContent.Bn(Mathf.RoundToInt(_ptTemp)) + "°C · " + MatterContent.StateName[s], CLabel);
            if (_ptThermo != null)
            {
                _ptThermo.Set(_ptTemp);
                SetLabel(_ptThermo.label, MatterContent.Bn(Mathf.RoundToInt(_ptTemp)) + "°C", Hex("ffd6e2"));
            }

            string[] tips =
            {
                "<b>বরফ (কঠিন):</b> কণাগুলো নির্দিষ্ট জায়গায় থেকে কাঁপছে, তাই নির্দিষ্ট আকার ও আয়তন আছে।",
                "<b>পানি (তরল):</b> কণাগুলো কাছাকাছি থেকেও গড়িয়ে চলছে, তাই পাত্রের আকার নেয়।",
                "<b>বাষ্প (গ্যাস):</b> কণাগুলো দ্রুত ছুটে পুরো বাক্স ভরে ফেলছে।"
            };
            ShowTip(tips[s]);
            UpdateBadge();
        }

        private void UpdateParticles(float dt, float raw)
        {
            float time = Time.time;
            float k = Mathf.InverseLerp(-20, 120, _ptTemp);
            // The flame scales linearly from 0 at −20°C to 1 at 120°C.
            SetBurner(_ptBurner, Mathf.Clamp01((_ptTemp + 20) / 140));

            var min = -PtBox + Vector3.one * 0.15f;
            var max = PtBox - Vector3.one * 0.15f;

            foreach (var pt in _ptList)
            {
                int s = _ptState;
                switch (s)
                {
                    case 0:
                        {
                            // The vibration amplitude grows from 0.02 at −20°C to 0.08 at 0°C.
                            float amp = 0.02f + 0.06f * Mathf.InverseLerp(-20, 0, _ptTemp);
                            var vib = new Vector3(Mathf.Sin(time * 23 + pt.ph), Mathf.Sin(time * 19 + pt.ph * 2), Mathf.Sin(time * 29 + pt.ph * 3)) * amp;
                            // Each particle eases back toward its slot at a rate of raw·6. The
                            // vibration offset is added only when dt is positive, so with zero dt
                            // the particles just settle back into their slots.
                            pt.p = Vector3.Lerp(pt.p, pt.slot, raw * 6f) + vib * (dt > 0 ? 1 : 0) * 0.35f;
                        }
                        break;
                    case 1:
                        {
                            // The liquid is capped at 1.25 above the box floor. Particles crossing
                            // that cap are pushed back down, so the water stays in the lower part
                            // of the box.
                            float floor = -PtBox.y + 1.25f;
                            pt.v += UnityEngine.Random.insideUnitSphere * (dt * 6f);
                            // Random jitter is added, then the speed is capped at 0.5 to 1.7
                            // depending on k, and a steady downward pull is applied.
                            pt.v = Vector3.ClampMagnitude(pt.v, 0.5f + 1.2f * k);
                            pt.v.y -= dt * 2f;

                            pt.p += pt.v * dt;
                            if (pt.p.y > floor) { pt.p.y = floor; pt.v.y = -Mathf.Abs(pt.v.y); }
                        }
                        break;
                    default:
                        {
                            float spd = 2.2f + 2.5f * k;
                            // A nearly stopped particle gets a fresh random direction, since
                            // normalizing a near-zero vector gives no usable direction.
                            if (pt.v.sqrMagnitude < 0.01f) pt.v = UnityEngine.Random.onUnitSphere;
                            // The direction is kept while the speed eases toward 2.2 to 4.7
                            // (rising with temperature) at a rate of raw·2.
                            pt.v = pt.v.normalized * Mathf.Lerp(pt.v.magnitude, spd, raw * 2f);
                            pt.p += pt.v * dt;
                        }
                        break;
                }

                // On each axis, a particle past a wall is clamped back onto it, and that velocity
                // component is pointed back inward. The other components are left unchanged.
                for (int i = 0; i < 3; i++)
                {
                    if (pt.p[i] < min[i])
                    {
                        pt.p[i] = min[i];
                        var vv = pt.v;
                        vv[i] = Mathf.Abs(vv[i]);
                        pt.v = vv;
                    }
                    else if (pt.p[i] > max[i])
                    {
                        pt.p[i] = max[i];
                        var vv = pt.v;
                        vv[i] = -Mathf.Abs(vv[i]);
                        pt.v = vv;
                    }
                }
                pt.t.localPosition = pt.p;

                var c = _ptState == 0 ? Hex("a5d8ff") : (_ptState == 1 ? Hex("4dabf7") : Hex("e7f5ff"));
                // The colour follows the state, and the emission brightens as k rises with
                // temperature.
                Tint(pt.r, c, c * (0.3f + GraphX0 * k));
            }
        }

        private string ParticlesBadge() => "পানি · " + MatterContent.StateName[_ptState] + " · " + MatterContent.Bn(Mathf.RoundToInt(_ptTemp)) + "°C";

        private void ParticlesGuide()
        {
            // Until the temperature has been changed, the hint targets the slider. After that, the
            // quiz guide takes over.
            if (!_gDone.Contains("p_temp")) Hint("p_temp", null, _ptSlider ? (RectTransform)_ptSlider.transform : null);
            else if (!AskGuide(_ptAsk)) Hint("none");
        }

        private void ClearSpreadRefs()
        {
            // These lines drop the spread-stage references and empty its lists, so a rebuild
            // recreates them from scratch.
            _dfRoot = _dfBoxRoot = _dfWall = _dfBalloonRoot = null;
            _dfMotes.Clear(); _dfPuffs.Clear(); _dfBal[0] = _dfBal[1] = null;
            _dfTitle = null; _dfModes = _dfGases = null; _dfSlider = null; _dfTempText = _dfMsg = null;
            _dfGo = _dfAgain = null; _dfMix = _dfMeterA = _dfMeterB = null;
            _dfDiffBox = _dfEffBox = null; _dfAsk = null;
        }
    }
}
