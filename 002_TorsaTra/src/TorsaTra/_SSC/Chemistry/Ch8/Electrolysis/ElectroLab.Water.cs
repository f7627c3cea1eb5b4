/*
 * Builds and runs the two modes of one electrolysis scene. The first is a water cell whose two
 * electrodes fill two upside-down gas tubes, with two hydrogen bubbles for each oxygen bubble and
 * a splint test for each gas. The second is an ion-series board where two ions of the same type
 * race to an electrode plate and the one lower in the list wins. BuildWaStage creates both models
 * under _view, and SetWaMode shows one, hides the other and swaps their panels. Each frame,
 * UpdateWa hands off to UpdateWater or UpdateSeries according to _waMode, and WaUI refreshes
 * buttons, guide steps and the badge after state changes. Series results come either from preset
 * rounds answered through SePickOpt or from free picks made in WaClick. Both paths end in
 * SeStartRace with a callback that reports the outcome.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    /// <summary>
    /// তড়িৎ বিশ্লেষণ — two stages share one simple 3‑D scene:
    /// (water)   দুই প্লাটিনাম দণ্ড, দুই নলে — H₂ ও O₂ (2:1), পপ ও জ্বলে ওঠার পরীক্ষা;
    ///           এসিডের ফোঁটা বাড়ালে বিদ্যুৎ বাড়ে।
    /// (series)  তড়িৎ রাসায়নিক সারি — কে আগে চার্জমুক্ত হবে, দৌড় করে দেখানো হয়।
    /// </summary>
    public partial class ElectroLab : MonoBehaviour
    {
        #region water

        void BuildWaStage()
        {
            // The water model hangs under _view at WaOff. SetWaMode switches stages by toggling
            // this root, and WaTestH adds WaOff to tube-local points to place its effects, so
            // those offsets have to stay in step.
            _waRoot = Node("Water Model", _view).transform;
            _waRoot.localPosition = WaOff;
            var r = _waRoot;

            // Battery stand
            Box(r, "Bench", Bench, new Vector3(0f, -1.56f, 0f), new Vector3(6.4f, 0.22f, 3.2f));
            ShadowBlob(r, new Vector3(0f, -1.44f, 0f), 4.6f, 3.0f);
            Box(r, "Stand Top", Wood, new Vector3(0f, -0.08f, 0f), new Vector3(3.8f, 0.14f, 2.4f));
            // sx and sz each take −1 and +1, which gives four legs at the corners x = ±1.7, z =
            // ±1.
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                    Cyl(r, "Stand Leg", Wood, new Vector3(sx * 1.7f, -0.8f, sz * 1f), new Vector3(0.12f, 1.4f, 0.12f), Quaternion.identity);

            // The electrolytic cell with two Q-tube gas tubes.
            _waC = MakeCell(r, "Water Cell", crucible: false, low: true,
                R: 1.6f, liqH: 2.2f, ex: 0.75f,
                liq: Hex("d0ebff", 0.22f), elMat: Platinum);
            _waC.pull = 1.4f;
            // Within 0.34 of either tube centre (±0.75) this returns 3.2; elsewhere it returns
            // 2.2, matching liqH. For example, x = 0.5 gives |0.5 − 0.75| = 0.25 < 0.34, so 3.2,
            // while x = 0 gives 0.75, so 2.2.
            _waC.yTop = x => Mathf.Abs(Mathf.Abs(x) - 0.75f) < 0.34f ? 3.2f : 2.2f;
            // Side 0 reads the oxygen volume _waOv and side 1 the hydrogen volume _waHv. WaIface
            // turns each volume into a height, so each side's bubble ceiling follows the gas
            // already collected in that tube.
            _waC.bubTop = side => WaIface(side == 0 ? _waOv : _waHv);
            // A gas-evolution spot: H⁺ → ½H₂, OH⁻ → ¼O₂ + H₂O.
            _waC.dis = (side, m) =>
            {
                // Only "H" at side 1 or "OH" at side 0 gives a kind. Every other pairing,
                // including "SO4" at either side, returns false without posting an event or
                // calling Recycle.
                string kind = side == 1 && m.k == "H" ? "H" : (side == 0 && m.k == "OH" ? "OH" : "");
                if (kind == "") return false;
                // On a match, the half-equation for that side is posted at the ion's position, and
                // the ion is then passed to Recycle.
                CellEvent(_waC, side, m.t.localPosition,
                    side == 1 ? "H<sup>+</sup> + e<sup>−</sup> → H" : "4OH<sup>−</sup> → O<sub>2</sub> + 2H<sub>2</sub>O + 4e<sup>−</sup>");
                Recycle(_waC, m);
                return true;
            };

            // The two Q-tube gas tubes over the electrodes: each a glass cylinder with water inside which a
            // gas bubble pushes down as it collects.
            for (int side = 0; side < 2; side++)
            {
                // Side 0 at x = −0.75 is the oxygen tube and side 1 at +0.75 the hydrogen tube.
                // dis, bubTop, the Bubble calls and UpdateWater all use this same index
                // convention.
                float x = side == 0 ? -0.75f : 0.75f;
                Solid(_waC.g, "Gas Tube", TubeGlassMesh, RealGlass, new Vector3(x, WaTT, 0f),
                    new Vector3(0.85f, 0.85294116f, 0.85f), Quaternion.Euler(180f, 0f, 0f));
                // _waWater and _waGas are indexed by side. UpdateWater resizes and moves both
                // every frame, so the position and scale given here last only until the first
                // update.
                _waWater[side] = Solid(_waC.g, "Tube Water", CylMesh, RealWater, new Vector3(x, 2f, 0f),
                    new Vector3(0.62f, 1f, 0.62f), Quaternion.identity);
                TintColor(_waWater[side], Hex("a5d8ff", 0.35f));
                _waGas[side] = Solid(_waC.g, "Tube Gas", CylMesh,
                    Glass(side == 0 ? "gas_oxygen" : "gas_hydrogen",
                        side == 0 ? Hex("ffc9c9", 0.16f) : Hex("e7f5ff", 0.16f), 0.95f, Color.black),
                    new Vector3(x, 3f, 0f), new Vector3(0.62f, 0.1f, 0.62f), Quaternion.identity);
            }
            // Each tag sits 1.2 outward from its tube centre, to the left for oxygen and to the
            // right for hydrogen.
            Tag3D(_waC.g, "অক্সিজেন গ্যাস", Hex("ffa8a8"), 3.6f, new Vector3(-0.75f - 1.2f, 2.9f, 0f));
            Tag3D(_waC.g, "হাইড্রোজেন গ্যাস", Hex("a5d8ff"), 3.6f, new Vector3(0.75f + 1.2f, 2.9f, 0f));
            // Test objects — brought near the electrodes, then their effect appears.
            _waSpl = Cyl(_waC.g, "Splint", Wood, Vector3.zero, new Vector3(0.06f, 1.1f, 0.06f),
                Quaternion.Euler(0f, 0f, 50f)).transform;
            // The splint and its glow are created at the cell origin. UpdateWater hides both
            // whenever _waSplT is not positive and moves them beside the tested tube while it is
            // positive.
            _waSplGlow = Glow(_waC.g, Hex("ffa94d"), 0.9f, "Splint Glow");
            // a tiny orange glow while the relight is seen
            AddFxLight(_waC.g, new Vector3(0f, 3.8000002f, -0.4f), 4f,
                () => _waSplT > 0f ? 2.4f * Mathf.Clamp01(_waSplT) : 0f,
                () => Hex("ffb347"));

            // Series stage model.
            _seRoot = Node("Series Model", _view).transform;
            // The series model is a separate root at SeOff; SetWaMode shows it only in mode 1.
            _seRoot.localPosition = SeOff;
            var q = _seRoot;
            // The left rail spans y −1.34 to 4.1 and the right rail 1.6 to 4.1. Both tops end just
            // above the first node at y 3.9.
            Cyl(q, "Rail", Steel, new Vector3(-2.7f, 1.3800001f, -0.2f), new Vector3(0.06f, 5.44f, 0.06f), Quaternion.identity);
            Cyl(q, "Rail", Steel, new Vector3(2.7f, 2.8500001f, -0.2f), new Vector3(0.06f, 2.5f, 0.06f), Quaternion.identity);
            // Clearing the list stops a rebuild from adding duplicate nodes, which SeFind,
            // SeHighlight and WaClick would all iterate over.
            _seNodes.Clear();
            // Each entry sits 0.42 below the one before it, starting at y 3.9, so index 5 lands at
            // y 1.8. The index i becomes the node's rank, and SeWinner treats a larger i as lower
            // in the series.
            for (int i = 0; i < SeCat.Length; i++)
                SeAddNode(q, true, i, SeCat[i], new Vector3(-2.7f, 3.9f - i * 0.42f, 0f));
            for (int i = 0; i < SeAn.Length; i++)
                SeAddNode(q, false, i, SeAn[i], new Vector3(2.7f, 3.9f - i * 0.42f, 0f));
            Tag3D(q, "ক্যাটায়ন", Hex("74c0fc"), 4.4f, new Vector3(-2.7f, 4.5f, 0f));
            Tag3D(q, "অ্যানায়ন", Hex("ff8787"), 4.4f, new Vector3(2.7f, 4.5f, 0f));
            Tag3D(q, "↓ নিচে গেলে আগে চার্জমুক্ত", Hex("ffe066"), 4.0f, new Vector3(-2.1f, -1.7f, 0f));
            Tag3D(q, "↑ ওপরে: বেশি সক্রিয় ধাতু", Hex("ced4da"), 3.6f, new Vector3(-2.1f, -2.15f, 0f));

            // The plate's centre height of 1.4 matches the racer targets in SeStartRace, which lie
            // at y 1.4 ± 0.8 and x ±0.32.
            Box(q, "Electrode Plate", Platinum, new Vector3(0f, 1.4f, 0f), new Vector3(0.22f, 3.2f, 1.1f));
            ShadowBlob(q, new Vector3(0f, -0.22f, 0f), 1.6f, 1.6f);
            // SePlate switches this label between cathode and anode text to match the ion type in
            // the current race.
            _sePlateLab = Tag3D(q, "ক্যাথোড (−)", Hex("74c0fc"), 4.2f, new Vector3(0f, 3.4f, 0f));
            // Racers are created under this node, so SeClearRace can remove them all by clearing
            // its children.
            _seRaceRoot = Node("Race", q).transform;
        }

        /// <summary>
        /// The array d is read as: [0] the key matched by SeFind and SeWinner, [1] the display
        /// name, [2] a hex colour, and [3] the product text, which WaClick compares with "—". Every
        /// entry needs at least four items. Cation labels sit to the left of the node and anion
        /// labels to the right.
        /// </summary>
        void SeAddNode(Transform S, bool cat, int i, string[] d, Vector3 pos)
        {
            var col = Hex(d[2]);
            var glow = Glowing(S, "Series Ion", cat ? 0.15f : 0.17f, col, 0.4f);
            glow.transform.localPosition = pos;
            Tag3D(S, d[1], col, 3.2f, pos + new Vector3(cat ? -0.62f : 0.72f, 0f, 0f));
            _seNodes.Add(new SeNode { t = glow.transform, r = glow, cat = cat, i = i, k = d[0], n = d[1], p = d[3], col = col });
        }
        /// <summary>
        /// This is a linear search on type and key that returns null when nothing matches. Callers
        /// use the result directly, so every round key must exist among nodes of the matching type.
        /// </summary>
        SeNode SeFind(bool cat, string k)
        {
            for (int i = 0; i < _seNodes.Count; i++)
                if (_seNodes[i].cat == cat && _seNodes[i].k == k) return _seNodes[i];
            return null;
        }
        #endregion

        #region water logic

        /// <summary>
        /// The ion counts are h = 2 + drops, then drops/2 SO4 using integer division, then two OH.
        /// With 5 drops this gives 7 H, 2 SO4 and 2 OH; with 0 drops it gives 2 H, no SO4 and 2 OH.
        /// </summary>
        void WaFill()
        {
            ClearCell(_waC);
            int h = 2 + _waDrops, so4 = _waDrops / 2;
            for (int i = 0; i < h; i++) AddIon(_waC, "H");      // excess H⁺ with SO₄²⁻ from the H₂SO₄ drops
            for (int i = 0; i < so4; i++) AddIon(_waC, "SO4");
            for (int i = 0; i < 2; i++) AddIon(_waC, "OH");     // pure water's own tiny amounts
        }
        void WaSetDrops(float v)
        {
            // The slider value is rounded and clamped to 0–10. SetValueWithoutNotify moves the
            // slider without firing its change event. The refill waits until the cell exists.
            _waDrops = Mathf.Clamp(Mathf.RoundToInt(v), 0, 10);
            if (_waSlider) _waSlider.SetValueWithoutNotify(_waDrops);
            SetText(_waDropText, ElectroContent.Bn(_waDrops) + " ফোঁটা");
            if (_waC != null) WaFill();
        }
        /// <summary>
        /// Resets both modes, clearing the water cell state and starting fresh series rounds, then
        /// ends in water mode. SetWaMode runs last so the UI it draws reflects the cleared state.
        /// </summary>
        void ResetWa()
        {
            _waC.on = false;
            _waHv = _waOv = 0f;
            _waHTested = false;
            _waSplT = 0f;
            _waC.spd = 1f;
            MarkChoice(_waSpeed, 1);
            WaSetDrops(0f);
            QRestart(_waQ);
            _seRounds = NewRounds();
            // _seRi = −1 means free-pick mode with no preset round active; the next SetWaMode(1)
            // will start round 0.
            _seRi = -1;
            _seSel.Clear();
            _seConc = false;
            SeClearRace();
            SetWaMode(0);
        }
        void SetWaMode(int m)
        {
            _waMode = m;
            MarkModes(_waModes, m);
            if (_waRoot) _waRoot.gameObject.SetActive(m == 0);
            if (_seRoot) _seRoot.gameObject.SetActive(m == 1);
            foreach (var p in new[] { _waInBox, _waInfo }) if (p) p.gameObject.SetActive(m == 0);
            foreach (var p in new[] { _seInBox, _seInfo }) if (p) p.gameObject.SetActive(m == 1);
            // Any result panel and 3-D result text from the previous mode is cleared before the
            // new mode sets its title and note.
            HideResult();
            ResultTo3D("", 0);
            if (m == 0)
            {
                SetExtents(3.5f, 3.05f);
                SetTitle("পানির তড়িৎ বিশ্লেষণ", Color.white);
                QShow(_waQ);
                Note(_waMsg, "দুটি নল পানিতে ভরা। নিচ থেকে দুই প্লাটিনাম দণ্ড নলের ভেতরে ঢোকানো।");
            }
            else
            {
                SetExtents(4.1f, 3.6f);
                SetTitle("কে আগে চার্জমুক্ত হবে?", Color.white);
                // Entering the series mode with no active round starts round 0; otherwise the
                // current round's question is shown again.
                if (_seRi < 0) SeRoundStart(0);
                else SeAskUI();
            }
            WaUI();
        }
        void WaToggle()
        {
            _waC.on = !_waC.on;
            // _waTOn is the on-time counter that UpdateWater advances, scaled by the cell speed,
            // while the battery is on; each toggle restarts it.
            _waTOn = 0f;
            WaUI();
        }
        void WaRefill()
        {
            // Emptying both volumes makes UpdateWater raise the water columns back to full on the
            // next frame. Bubbles still in flight can add gas afterwards.
            _waHv = _waOv = 0f;
            Note(_waMsg, "দুই নল আবার পানিতে ভরা হলো।");
        }
        void WaTestH()
        {
            // Volume is shown as v × 20 mL, so this test needs at least 3 mL of hydrogen. The
            // oxygen test below needs 0.08, about 2 mL on the meter.
            if (_waHv < 0.15f)
            {
                Note(_waMsg, "আগে হাইড্রোজেনের নলে যথেষ্ট গ্যাস জমান।");
                return;
            }
            // _waSplK chooses the tube and glow colour. _waSplT is the display time in seconds,
            // which UpdateWater counts down.
            _waSplK = 'h';
            _waSplT = 2.0f;
            _waHTested = true;
            // Effects are placed in scene space by adding WaOff to the hydrogen tube's top
            // position.
            Burst(WaOff + new Vector3(0.75f, 3.6000001f, 0f), Hex("ffd43b"), 30, 2f, 0.2f, 0.6f);
            for (int i = 0; i < 6; i++) PuffAt(WaOff + new Vector3(0.75f, 3.7f, 0f),
                    new Vector3(Rnd(-0.4f, 0.4f), Rnd(0.4f, 1f), Rnd(-0.3f, 0.3f)), Hex("ffe8cc", 0.4f));
            // The test uses up the gas: the volume drops to zero and the tube refills with water.
            _waHv = 0f;
            Note(_waMsg, "<b>পপ!</b> হাইড্রোজেন বাতাসের অক্সিজেনের সাথে জ্বলে উঠল: 2H<sub>2</sub> + O<sub>2</sub> → 2H<sub>2</sub>O। এটাই হাইড্রোজেনের পরীক্ষা।", 1);
        }
        void WaTestO()
        {
            if (_waOv < 0.08f)
            {
                Note(_waMsg, "আগে অক্সিজেনের নলে যথেষ্ট গ্যাস জমান।");
                return;
            }
            _waSplK = 'o';
            // The oxygen splint stays 2.5 s, compared with 2.0 s for hydrogen, and the tube is
            // emptied the same way.
            _waSplT = 2.5f;
            _waOv = 0f;
            Note(_waMsg, "নিভু-নিভু কাঠি অক্সিজেনে ধরতেই <b>দপ করে আবার জ্বলে উঠল</b>। অক্সিজেন দহনে সাহায্য করে, এটাই অক্সিজেনের পরীক্ষা।", 1);
        }
        void WaUI()
        {
            if (_waMode == 0)
            {
                SetPillText(_waSw, _waC.on ? "ব্যাটারি বন্ধ করুন" : "ব্যাটারি চালু করুন");
                SetPillOn(_waSw, _waC.on);
                ShowActions(_waSw, _waTh, _waTo, _waRefill);
                QGuide(_waQ);
            }
            else
            {
                SetPillText(_seConcBtn, _seConc ? "Cl<sup>−</sup> খুব ঘন: চালু" : "Cl<sup>−</sup> খুব ঘন: বন্ধ");
                SetPillOn(_seConcBtn, _seConc);
                ShowActions(_seConcBtn, _seClearBtn);
                var steps = new[] { "বাঁয়ে একটি উদাহরণ বাছুন", "কে আগে চার্জমুক্ত হবে, অনুমান করুন", "দৌড় দেখুন, ফলাফল পড়ুন" };
                // There are four guide states: free-pick mode, a round not yet guessed, a guess
                // with its race still running, and a finished round.
                if (_seRi < 0)
                {
                    Guide(new[] { "সারির যেকোনো দুটি একই ধরনের আয়নে চাপ দিন" });
                    PointAll();
                }
                else if (_seRounds[_seRi].pick < 0)
                {
                    Guide(steps, 1);
                    PointPanel(AskTargets(_waAsk, 2));
                }
                else if (!_seRounds[_seRi].done)
                {
                    Guide(steps, 2);
                    PointAll();
                }
                else
                {
                    Guide(steps, 3);
                    PointAll(null, new[] { _seInBox });
                }
            }
            UpdateBadge();
        }
        string WaBadge()
        {
            // In the series mode the badge adds a concentrated-solution suffix while _seConc is
            // set.
            if (_waMode != 0) return "তড়িৎ রাসায়নিক সারি" + (_seConc ? " · গাঢ় দ্রবণ" : "");
            return "পানি · H<sub>2</sub>SO<sub>4</sub> " + ElectroContent.Bn(_waDrops) + " ফোঁটা · " + (_waC != null && _waC.on ? "ব্যাটারি চালু" : "ব্যাটারি বন্ধ");
        }
        void WaPickOpt(int k)
        {
            // Answer buttons belong to the water quiz in mode 0 and to the series guess otherwise.
            if (_waMode == 0) { QPick(_waQ, k); return; }
            SePickOpt(k);
        }
        void UpdateWa(float dt)
        {
            if (_waMode == 0) UpdateWater(dt);
            else UpdateSeries(dt);
        }
        void UpdateWater(float dt)
        {
            var C = _waC;
            // When the battery is on, the current is 0.03 with no drops; otherwise it is 0.25 +
            // 0.15 per drop, capped at 1. Two drops give 0.55, and five or more give 1. When the
            // battery is off, the current is 0.
            if (C == null) return;
            // Physically grounded: current is carried by ions, so it needs both dissolved drops AND power.
            C.I = C.on ? (_waDrops == 0 ? 0.03f : Mathf.Min(1f, 0.25f + _waDrops * 0.15f)) : 0f;
            if (C.on) _waTOn += dt * C.spd;
            StepCell(C, dt);
            QTick(_waQ, dt);
            // Gas collects as bubbles: two H₂ bubbles for every O₂ bubble.
            if (C.on && _waDrops > 0)
            {
                // Charge builds up at 5 × I × speed per second, and each 4 units releases two
                // hydrogen bubbles and one oxygen bubble. At I = 1 and speed 1, that is 1.25 sets
                // per second. The while loop catches up after a long frame. No bubbles form with
                // zero drops, even though a small current is shown.
                _waEAcc += dt * C.spd * C.I * 5f;
                while (_waEAcc >= 4f)
                {
                    _waEAcc -= 4f;
                    // Each bubble adds 0.03 on arrival, capped at 1. Hydrogen therefore fills
                    // twice as fast, and each tube stops receiving bubbles once it is full.
                    if (_waHv < 1f)
                    {
                        Bubble(C, 1, Hex("f8f9fa"), 0.07f, v => _waHv = Mathf.Min(1f, _waHv + 0.03f));
                        Bubble(C, 1, Hex("f8f9fa"), 0.07f, v => _waHv = Mathf.Min(1f, _waHv + 0.03f));
                    }
                    if (_waOv < 1f)
                        Bubble(C, 0, Hex("ffe3e3"), 0.07f, v => _waOv = Mathf.Min(1f, _waOv + 0.03f));
                }
            }
            // Water level & gas in each Q tube.
            for (int s = 0; s < 2; s++)
            {
                // WaIface turns volume into the height of the gas–water boundary. Water fills from
                // 0.5 up to that boundary and gas from the boundary up to 3.32. Each block is
                // centred on its span, and its height is kept at no less than 0.01 so the scale
                // never reaches zero.
                float v = s == 0 ? _waOv : _waHv, iv = WaIface(v);
                float x = s == 0 ? -0.75f : 0.75f;
                if (_waWater[s])
                {
                    float h = Mathf.Max(0.01f, iv - 0.5f);
                    _waWater[s].transform.localPosition = new Vector3(x, 0.5f + h * 0.5f, 0f);
                    _waWater[s].transform.localScale = new Vector3(0.62f, h, 0.62f);
                }
                if (_waGas[s])
                {
                    float h = Mathf.Max(0.01f, 3.3200002f - iv);
                    _waGas[s].transform.localPosition = new Vector3(x, iv + h * 0.5f, 0f);
                    _waGas[s].transform.localScale = new Vector3(0.62f, h, 0.62f);
                }
            }
            // Glowing splint.
            if (_waSplT > 0f)
            {
                _waSplT -= dt;
                float bx = _waSplK == 'h' ? 0.75f : -0.75f;
                _waSpl.gameObject.SetActive(true);
                _waSpl.localPosition = new Vector3(bx + 0.45f, 3.95f, 0.3f);
                _waSplGlow.gameObject.SetActive(true);
                _waSplGlow.localPosition = new Vector3(bx + 0.05f, 3.6200001f, 0.3f);
                // Oxygen glows at 0.9 until its last second, then fades out. Hydrogen flashes only
                // while T > 1.5: T = 2 gives 0.8, falling to 0 at T = 1.5. Both values are
                // multiplied by glowStrength.
                float glow = _waSplK == 'o' ? 0.9f * Mathf.Min(1f, _waSplT) : Mathf.Max(0f, _waSplT - 1.5f) * 1.6f;
                TintColor(_waSplGlow.GetComponent<MeshRenderer>(),
                    _waSplK == 'o' ? Hex("ffa94d", glow * glowStrength) : Hex("ffd43b", glow * glowStrength));
            }
            else
            {
                if (_waSpl) _waSpl.gameObject.SetActive(false);
                if (_waSplGlow) _waSplGlow.gameObject.SetActive(false);
            }
            // The meters and tip refresh every 0.2 s, not every frame. The meters update only when
            // at least three exist: oxygen, hydrogen and current, in that order.
            _waAcc += dt;
            if (_waAcc >= 0.2f)
            {
                _waAcc = 0f;
                if (_waMeters.Count >= 3)
                {
                    SetMeter(_waMeters[0], _waOv, ElectroContent.Bn(Mathf.RoundToInt(_waOv * 20f)) + " mL");
                    SetMeter(_waMeters[1], _waHv, ElectroContent.Bn(Mathf.RoundToInt(_waHv * 20f)) + " mL");
                    SetMeter(_waMeters[2], C.I, C.on ? (_waDrops == 0 ? "প্রায় ০" : BnPct(C.I)) : "০");
                }
                ShowTip("H<sub>2</sub>SO<sub>4</sub> " + ElectroContent.Bn(_waDrops) + " ফোঁটা · " + (C.on ? (_waDrops == 0 ? "বিদ্যুৎ প্রায় চলছে না" : "বিদ্যুৎ চলছে") : "ব্যাটারি বন্ধ") +
                    " · O<sub>2</sub> " + ElectroContent.Bn(Mathf.RoundToInt(_waOv * 20f)) + " mL · H<sub>2</sub> " + ElectroContent.Bn(Mathf.RoundToInt(_waHv * 20f)) + " mL");
            }
        }
        #endregion

        #region series

        /// <summary>
        /// Selected nodes grow by ×1.35 from their base size (0.30 for cations, 0.34 for anions)
        /// and get a stronger second tint, 0.55 of the colour instead of 0.3.
        /// </summary>
        void SeHighlight()
        {
            for (int i = 0; i < _seNodes.Count; i++)
            {
                var n = _seNodes[i];
                bool s = _seSel.Contains(n);
                n.t.localScale = Vector3.one * ((n.cat ? 0.30f : 0.34f) * (s ? 1.35f : 1f));
                Tint(n.r, n.col, n.col * (s ? 0.55f : 0.3f));
            }
        }
        void SePlate(bool cat)
        {
            SetLabel(_sePlateLab, cat ? "ক্যাথোড (−)" : "অ্যানোড (+)", cat ? Hex("74c0fc") : Hex("ff8787"));
        }
        void SeClearRace()
        {
            if (_seRaceRoot) ClearChildren(_seRaceRoot);
            _seRace = null;
        }
        void SeSetConc(bool v)
        {
            _seConc = v;
            WaUI();
        }
        /// <summary>
        /// The node with the larger index wins. The one exception is a concentrated Cl/OH anion
        /// pair, where Cl wins. clPair checks only a.cat, so it relies on both ions being the same
        /// type. On equal indices, b is returned.
        /// </summary>
        SeNode SeWinner(SeNode a, SeNode b)
        {
            bool clPair = !a.cat && (a.k == "Cl" || b.k == "Cl") && (a.k == "OH" || b.k == "OH");
            if (_seConc && clPair) return a.k == "Cl" ? a : b;
            return a.i > b.i ? a : b;          // lower in the series is discharged first
        }
        Transform SeRacer(SeNode n)
        {
            var r = Node("Racer", _seRaceRoot).transform;
            Glowing(r, "Core", 0.20f, n.col, 0.45f).transform.localPosition = Vector3.zero;
            Tag3D(r, n.n, n.col, 3.6f, new Vector3(0f, 0.42f, 0f));
            r.localPosition = n.t.localPosition;
            return r;
        }
        /// <summary>
        /// The plate label flips to match the ion type and old racers are removed. Racer a aims 0.8
        /// above the plate centre and b 0.8 below it, with x −0.32 for cations and +0.32 for
        /// anions. The record stored in _seRace holds the start points, targets, winner and
        /// callback cb; WaClick reads its fin flag.
        /// </summary>
        void SeStartRace(SeNode a, SeNode b, SeNode w, Action cb)
        {
            SePlate(a.cat);
            SeClearRace();
            Vector3 Tgt(SeNode n) { return new Vector3(n.cat ? -0.32f : 0.32f, 1.4f + (n == a ? 0.8f : -0.8f), 0f); }
            var ga = SeRacer(a);
            var gb = SeRacer(b);
            _seRace = new SeRace
            {
                a = a,
                b = b,
                w = w,
                ga = ga,
                gb = gb,
                from = new[] { a.t.localPosition, b.t.localPosition },
                to = new[] { Tgt(a), Tgt(b) },
                cb = cb
            };
            WaUI();
        }
        /// <summary>
        /// Finished rounds are shown in green with a tick, the active round in bold white, and the
        /// rest in grey.
        /// </summary>
        void SeList()
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < _seRounds.Length; i++)
            {
                var r = _seRounds[i];
                string txt = ElectroContent.Bn(i + 1) + ". " + SeFind(r.cat, r.a).n + " বনাম " + SeFind(r.cat, r.b).n + (r.conc ? " (গাঢ় দ্রবণ)" : "");
                if (r.done) txt = "<color=#8CE99A>" + txt + "  ✓</color>";
                else if (i == _seRi) txt = "<b><color=#FFFFFF>" + txt + "</color></b>";
                else txt = "<color=#AEB4D4>" + txt + "</color>";
                sb.Append(txt);
                if (i < _seRounds.Length - 1) sb.Append('\n');
            }
            SetText(_seList, sb.ToString());
        }
        /// <summary>
        /// cor is 0 when the winner is the first ion. The correct answer and the pick are revealed
        /// only once the round is done. While a guess waits for its race, both buttons are locked
        /// and the chosen one is highlighted.
        /// </summary>
        void SeAskUI()
        {
            if (_seRi < 0)
            {
                ShowAsk(_waAsk, "নিজে বেছে দেখুন",
                    "সারির যেকোনো দুটি ক্যাটায়ন বা দুটি অ্যানায়নে চাপ দিন, দৌড় দেখুন।");
                MarkChoice(_seChips, -1);
                SeList();
                return;
            }
            var r = _seRounds[_seRi];
            var a = SeFind(r.cat, r.a);
            var b = SeFind(r.cat, r.b);
            string q = (r.cat ? "ক্যাথোডে" : "অ্যানোডে") + " <b>" + a.n + "</b> আর <b>" + b.n + "</b>" +
                (r.conc ? " (Cl<sup>−</sup> খুব বেশি ঘন)" : "") + ": কে আগে চার্জমুক্ত হবে?";
            int cor = r.w == r.a ? 0 : 1;
            ShowAsk(_waAsk, "আগে অনুমান করুন · উদাহরণ " + ElectroContent.Bn(_seRi + 1), q,
                new[] { a.n, b.n }, r.done ? cor : -1, r.done ? r.pick : -1);
            if (!r.done && r.pick >= 0)
                for (int i = 0; i < 2; i++)
                {
                    SetPillOn(_waAsk.opts[i], i == r.pick);
                    if (_waAsk.opts[i].button) _waAsk.opts[i].button.interactable = false;
                }
            MarkChoice(_seChips, _seRi);
            SeList();
        }
        /// <summary>
        /// The round's pair is preselected and its concentration setting applied. Picks on
        /// unfinished rounds are reset, so no round is left half-answered. A finished round shows
        /// its saved explanation r.x again.
        /// </summary>
        void SeRoundStart(int i)
        {
            _seRi = i;
            var r = _seRounds[i];
            _seSel.Clear();
            _seSel.Add(SeFind(r.cat, r.a));
            _seSel.Add(SeFind(r.cat, r.b));
            _seConc = r.conc;
            SeHighlight();
            SePlate(r.cat);
            foreach (var p in _seRounds) if (!p.done) p.pick = -1;
            SeClearRace();
            SeAskUI();
            Note(_waMsg, r.done ? r.x : "ওপরের দুই বোতামের একটি বেছে অনুমান করুন, তারপর দৌড় শুরু হবে।");
            WaUI();
        }
        /// <summary>
        /// Only one guess is allowed per round. ri is captured so the callback refreshes the
        /// question only if the same round is still active, while r is still marked done either
        /// way.
        /// </summary>
        void SePickOpt(int k)
        {
            if (_seRi < 0) return;
            var r = _seRounds[_seRi];
            if (r.pick >= 0) return;
            r.pick = k;
            SeAskUI();
            var a = SeFind(r.cat, r.a);
            var b = SeFind(r.cat, r.b);
            int ri = _seRi;
            SeStartRace(a, b, SeFind(r.cat, r.w), () =>
            {
                r.done = true;
                // The guess is correct when the key of the chosen option equals the round's winner
                // key.
                bool ok = (k == 0 ? r.a : r.b) == r.w;
                if (_seRi == ri) SeAskUI();
                SeList();
                Note(_waMsg, (ok ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> ") + r.x +
                    (ri < _seRounds.Length - 1 ? " পরের উদাহরণ বেছে নিন।" : " এবার সারির যেকোনো দুটি আয়ন নিজে বেছে দেখুন।"), ok ? 1 : 2);
                if (ok) Celebrate(new Vector3(0f, 1.2f, 0f));
                WaUI();
            });
        }
        /// <summary>
        /// Clicks count only in the series mode. The first valid click leaves round mode, a third
        /// click starts a new pair, and a click on the other ion type restarts the selection from
        /// that ion. Clicking the same ion twice is ignored. Once two ions are chosen, the race
        /// starts.
        /// </summary>
        void WaClick(Vector2 pos)
        {
            if (_waMode != 1 || !_seRoot) return;
            var ts = new List<Transform>();
            for (int i = 0; i < _seNodes.Count; i++) ts.Add(_seNodes[i].t);
            int h = Pick(pos, ts);
            if (h < 0) return;
            var n = _seNodes[h];
            // A click during an unfinished race is dropped after the hit test, so the selection
            // stays as it was.
            if (_seRace != null && !_seRace.fin) return;   // wait for the race to finish
            if (_seRi >= 0) { _seRi = -1; SeAskUI(); }
            if (_seSel.Count >= 2) _seSel.Clear();
            if (_seSel.Count == 1 && _seSel[0].cat != n.cat)
            {
                Note(_waMsg, "একই ধরনের দুটি আয়ন বেছে নিন: দুটি ক্যাটায়ন অথবা দুটি অ্যানায়ন।");
                _seSel.Clear();
                _seSel.Add(n);
                SeHighlight();
                return;
            }
            if (_seSel.Count == 1 && _seSel[0] == n) return;
            _seSel.Add(n);
            SeHighlight();
            Burst(SeOff + n.t.localPosition, n.col, 10, 1f, 0.1f, 0.4f);
            if (_seSel.Count < 2)
            {
                Note(_waMsg, "<b>" + n.n + "</b> বাছা হলো। আরেকটি " + (n.cat ? "ক্যাটায়ন" : "অ্যানায়ন") + " বেছে নিন।");
                WaUI();
                return;
            }
            var a = _seSel[0];
            var b = _seSel[1];
            var w = SeWinner(a, b);
            var l = w == a ? b : a;
            SeStartRace(a, b, w, () =>
            {
                // The concentration wording applies only to a concentrated Cl/OH anion pair. Any
                // other pair names the winner and loser, adds the product unless p is "—", and
                // otherwise adds the note on ions that are not discharged.
                bool clPair = !a.cat && (a.k == "Cl" || b.k == "Cl") && (a.k == "OH" || b.k == "OH");
                string txt = (_seConc && clPair)
                    ? "Cl<sup>−</sup> খুব বেশি ঘন, তাই সারিতে ওপরে থাকলেও Cl<sup>−</sup> আগে চার্জমুক্ত হলো (ঘনমাত্রার প্রভাব)।"
                    : "<b>" + w.n + "</b> সারিতে <b>" + l.n + "</b>-এর নিচে, তাই আগে " +
                        (w.cat ? "ইলেকট্রন নিয়ে" : "ইলেকট্রন ছেড়ে") + " চার্জমুক্ত হলো" +
                        (w.p != "—" ? ", তৈরি হলো " + w.p : "") + "।" +
                        (w.p == "—" ? " তবে NO<sub>3</sub><sup>−</sup> বা SO<sub>4</sub><sup>2−</sup> জলীয় দ্রবণে কার্যত চার্জমুক্ত হয় না; তখন পানির OH<sup>−</sup> চার্জমুক্ত হয়।" : "");
                Note(_waMsg, txt, 1);
            });
        }
        #endregion
    }
}
