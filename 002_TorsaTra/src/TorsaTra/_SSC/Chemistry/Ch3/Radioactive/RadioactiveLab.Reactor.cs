/*
 * Draws a procedural gamma-camera picture into a CPU pixel buffer, builds the medical panel and
 * its info pane, and runs the power section: a single-nucleus fission demo and a reactor that the
 * user steers with a rod slider. The gamma-camera helpers all go through GcBlend, which writes
 * into _gcPx and flips y so that drawing coordinates start at the top. GcClear and GcDot do
 * nothing until BuildMedInfo has allocated _gcPx. SetReactor switches between the fission and
 * reactor views, and RxStep advances the reactor by a time step d and then refreshes the meters
 * through RxUI.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    public partial class RadioactiveLab : MonoBehaviour
    {
        /// <summary>
        /// Paints the whole buffer opaque dark blue, then traces a faint skull-and-limbs outline on
        /// top, and flags the buffer as changed.
        /// </summary>
        private void GcClear()
        {
            if (_gcPx == null) return;
            var bg = new Color32(4, 6, 12, 255);
            for (int i = 0; i < _gcPx.Length; i++) _gcPx[i] = bg;
            var wire = new Color(0.47f, 0.63f, 1f, 0.3f);
            GcEllipse(56, 19, 10, 13, wire);             // skull
            GcLine(50, 32, 32, 42, wire); GcLine(32, 42, 29, 88, wire); GcLine(62, 32, 80, 42, wire); GcLine(80, 42, 83, 88, wire);  // arms
            GcLine(38, 42, 40, 90, wire); GcLine(40, 90, 45, 140, wire); GcLine(74, 42, 72, 90, wire); GcLine(72, 90, 67, 140, wire);// legs / feet
            _gcDirty = true;
        }
        /// <summary>
        /// Adds one random glowing dot along the body's central column at x 56 ± 2.5. About one
        /// call in five also drops a fainter dot somewhere in the box x 44..68, y 80..94.
        /// </summary>
        private void GcDot()
        {
            if (_gcPx == null) return;
            float y = 32f + UnityEngine.Random.value * 64f, x = 56f + UnityEngine.Random.Range(-2.5f, 2.5f);   // band 32..96
            GcDisc(x, y, UnityEngine.Random.Range(0.8f, 1.6f), new Color(0.55f, 0.91f, 0.6f, UnityEngine.Random.Range(0.3f, 0.9f)));
            if (UnityEngine.Random.value < 0.2f) GcDisc(UnityEngine.Random.Range(44f, 68f), UnityEngine.Random.Range(80f, 94f), 1f, new Color(0.55f, 0.91f, 0.6f, 0.25f));
            _gcDirty = true;
        }
        /// <summary>
        /// Drops any pixel outside GcW×GcH. It then mixes the colour into the existing pixel with
        /// c.a as the weight, forcing the target alpha to 1 so the buffer stays opaque. Rows are
        /// flipped: y = 0 maps to row GcH − 1, the last row of the array.
        /// </summary>
        private void GcBlend(int x, int y, Color c)
        {
            if (x < 0 || y < 0 || x >= GcW || y >= GcH) return;
            int i = (GcH - 1 - y) * GcW + x;
            var dst = (Color)_gcPx[i];
            _gcPx[i] = (Color32)Color.Lerp(dst, new Color(c.r, c.g, c.b, 1f), c.a);
        }
        /// <summary>
        /// Scans the box r + 1 around the centre and gives each pixel coverage r + 0.5 − distance,
        /// clamped to 0..1, which yields a one-pixel soft edge. For r = 1, a pixel at distance 1
        /// gets half alpha and one at 1.5 gets none.
        /// </summary>
        private void GcDisc(float cx, float cy, float r, Color c)
        {
            for (int y = Mathf.FloorToInt(cy - r - 1); y <= cy + r + 1; y++)
                for (int x = Mathf.FloorToInt(cx - r - 1); x <= cx + r + 1; x++)
                {
                    float d = Mathf.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
                    float cov = Mathf.Clamp01(r + 0.5f - d);
                    if (cov > 0) GcBlend(x, y, new Color(c.r, c.g, c.b, c.a * cov));
                }
        }
        private void GcLine(float x0, float y0, float x1, float y1, Color c)
        {
            // Takes two samples per pixel of the longer axis span. For (50,32)→(32,42) the spans
            // are 18 and 10, so n = 36 and 37 samples are drawn. Max(1, n) prevents division by
            // zero when both ends coincide.
            int n = Mathf.CeilToInt(Mathf.Max(Mathf.Abs(x1 - x0), Mathf.Abs(y1 - y0)) * 2);
            for (int i = 0; i <= n; i++)
            {
                float t = (float)i / Mathf.Max(1, n);
                // Each sample uses half the alpha. Neighbouring samples that round to the same
                // pixel blend twice there, so the line ends up denser than that half.
                GcBlend(Mathf.RoundToInt(Mathf.Lerp(x0, x1, t)), Mathf.RoundToInt(Mathf.Lerp(y0, y1, t)), new Color(c.r, c.g, c.b, c.a * 0.5f));
            }
        }
        /// <summary>
        /// Places 90 points around the ellipse, one every 4 degrees, each at 70% of the colour's
        /// alpha.
        /// </summary>
        private void GcEllipse(float cx, float cy, float rx, float ry, Color c)
        {
            for (int i = 0; i < 90; i++)
            {
                float a = i / 90f * Mathf.PI * 2;
                GcBlend(Mathf.RoundToInt(cx + Mathf.Cos(a) * rx), Mathf.RoundToInt(cy + Mathf.Sin(a) * ry), new Color(c.r, c.g, c.b, c.a * 0.7f));
            }
        }
        /// <summary>
        /// Reads the entry for the current index _mi, so _mi must be a valid index into Meds.
        /// </summary>
        private string MedBadge() { var m = RadioactiveContent.Meds[_mi]; return "চিকিৎসা · " + m.iso + " · " + m.name; }
        private void BuildMedControls(Transform content)
        {
            var c = VBox(content, 10, "Medical Panel");
            Section(c, "একটি কাজ বাছুন");
            _medCards.Clear();
            // k is a per-iteration copy; a lambda capturing i would see its final value,
            // Meds.Length, on every click.
            for (int i = 0; i < RadioactiveContent.Meds.Length; i++) { int k = i; var m = RadioactiveContent.Meds[i]; _medCards.Add(MakeTabCard(c, m.name, m.iso, m.desc, () => LoadMed(k))); }   // one card per mode
            _mAsk = Card(c, "Ask Card", CAccentSoft, 12, new RectOffset(12, 12, 10, 12), 8);
            _mQ = InfoText(_mAsk, "", 16, CInk, "Question");
            InfoText(_mAsk, "3D শরীরের জ্বলজ্বলে বিন্দুগুলোর একটিতে চাপুন, অথবা নিচের বোতাম।", 14, CMuted, "Hint");
            // Creates exactly five zone pills wired to GuessZone. The next line labels them from
            // Zones[0..4], so Zones needs at least five entries.
            _zonePills = PillFlow(_mAsk, "Zone Buttons", 5, 1, 16, GuessZone);
            for (int i = 0; i < 5; i++) SetPillText(_zonePills[i], RadioactiveContent.Zones[i]);
            var ab = HBox(c, 8, TextAnchor.MiddleLeft, "Actions");
            _actPill = MakePill(ab, "ইনজেকশন দিন", 0, MedAct, 17);
            MakePill(ab, "আবার শুরু", 1, () => LoadMed(_mi), 17);
            NoteCard(c, out _mMsg);
            Pause(c);
            _ctrlRoots[1] = c.gameObject;
        }
        private void BuildMedInfo(Transform content)
        {
            var c = VBox(content, 12, "Medical Info");
            InfoHeader(c, "চিকিৎসাক্ষেত্রে", "চিকিৎসা", "শরীরের ভেতরে আইসোটোপের যাত্রা");
            var d = Block(c, "Gamma Camera Block", "গামা ক্যামেরার ছবি");
            _diagBlock = d.gameObject;    // zone 5 swaps this block for the cure block
            var r = HBox(d, 12, TextAnchor.UpperLeft, "Camera Row");
            var gi = UiRect("Gamma Image", r, true);
            var g = Get<RawImage>(gi.gameObject);
            // Layout sizing and raycast settings for the image are applied only when _fresh is
            // set. The texture and buffer below are created in both cases.
            if (_fresh)
            {
                var le = Get<LayoutElement>(gi.gameObject);
                le.minWidth = le.preferredWidth = GcW;
                le.minHeight = le.preferredHeight = GcH;
                le.flexibleWidth = 0;
                g.raycastTarget = false;
            }
            // The texture and _gcPx share the same GcW×GcH size, so each index computed in GcBlend
            // addresses exactly one texel.
            _gcTex = Own(new Texture2D(GcW, GcH, TextureFormat.RGBA32, false) { name = "GammaCamera", filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp });
            _gcPx = new Color32[GcW * GcH]; g.texture = _gcTex;
            var body = InfoText(r, "শরীরের ভেতরে জমা হওয়া টেকনিশিয়াম গামা রশ্মি ছাড়ে। শরীরের পেছনের ক্যামেরা সেই রশ্মি ধরে ছবি বানায়, তাই কাটাছেঁড়া ছাড়াই ভেতরটা দেখা যায়।", 15, CInk, "Body");
            if (_fresh) Flex(body.gameObject, 1f);
            // The slider runs from 0 to 36 and forwards every change to SetHalfLife.
            _hlVal = SliderRow(d, "সময় পার হলো", out _hlSlider, 0, 36, CBeta, (v) => SetHalfLife(v));
            _hlMeter = MakeMeter(d, "শরীরে বাকি", CBeta);
            InfoText(d, "প্রতি ৬ ঘণ্টায় অর্ধেক কমে যায়। তাই এক দিনেই প্রায় সবটা শেষ, এজন্য এটি অনেক নিরাপদ।", 15, CMuted, "Note");
            var cb = Block(c, "Cure Block", "");
            _cureBlock = cb.gameObject;
            _cTitle = Txt(cb, "", 19, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Title");
            _cureMeter = MakeMeter(cb, "ক্যান্সার কোষ", CBad);
            _cText = InfoText(cb, "", 16, CInk, "Body");
            ExampleCards(c, RadioactiveContent.MedExamples);
            _panes[1] = c.gameObject;
        }
        /// <summary>
        /// Empties the lists and nulls the arrays that the power section fills, so a later build
        /// starts from empty collections instead of appending to old ones.
        /// </summary>
        private void ClearPowerRefs()
        {
            _uParts.Clear(); _uBase.Clear(); _uSide.Clear(); _neut.Clear(); _fuel.Clear(); _rods.Clear();
            _pModeCards.Clear(); _orderMap.Clear();
            _stageImgs.Clear(); _spinIcons.Clear();
            _tiles = _apps = null; _badPill = null;
        }

        // ---- 3D ---------------------------------------------------------

        private void BuildPowerStage()
        {
            NucleonMats();
            var root = Node("Power Model", _view, true).transform;

            // ---- fission ----
            _fisRoot = Node("Fission", root, true).transform;
            _uNuc = Node("Uranium 235", _fisRoot, true).transform;
            // _uBase and _uSide are kept parallel to _uParts by index. BuildFission later relies
            // on this when it rewrites _uBase[i].
            _uParts.AddRange(MakeNucleus(_uNuc, 26, 64, FisR));
            // The fixed seed gives the same side split on every build.
            var rng = new System.Random(3);
            // Each nucleon goes to side +1 or −1 by its home x plus a jitter in −0.2..0.2. For
            // example, home.x 0.1 with jitter −0.15 sums to −0.05, which puts that nucleon on side
            // −1.
            foreach (Nucleon p in _uParts) { _uBase.Add(p.home); _uSide.Add(p.home.x + ((float)rng.NextDouble() - 0.5f) * 0.4f > 0 ? 1 : -1); }
            _uLabel = Label(_fisRoot, "ইউরেনিয়াম-২৩৫", Hex("ffd6e2"), 3.4f, "Uranium Label", true);
            if (_fresh) _uLabel.transform.localPosition = new Vector3(0, 1.95f, 0);   // above the cluster
            // heat glow that appears on fission
            _heat = Glow(_fisRoot, Hex("ff922b", 0.9f), 0.1f, "Heat Glow", true);
            _heatR = _heat.GetComponent<MeshRenderer>();
            // 4 free neutrons, reused
            var nrRoot = Node("Neutrons", _fisRoot, false).transform;
            // One shared material for all 4 free neutrons.
            var nMat = Lit("free_neutron", Hex("dee2e6"), 0.7f, 0.1f, Hex("8899aa") * 0.8f);
            // A fixed pool of four hidden neutrons. LaunchNeutron reuses whichever one is inactive
            // rather than creating new ones.
            for (int i = 0; i < 4; i++)
            {
                var t = Node("Neutron", nrRoot, false).transform;
                Ball(t, "Body", 0.2f, () => nMat, false); Glow(t, Hex("b2f2bb", 0.7f), 0.8f, "Glow", false);
                t.gameObject.SetActive(false);
                _neut.Add(new Neutron { t = t });
            }

            // ---- reactor ----
            _rx = Node("Reactor", root, true).transform;
            Solid(_rx, "Pool", CylMesh, Glass("reactor_pool", Hex("339af0", 0.16f), 0.95f, Hex("0b2340") * 0.4f), new Vector3(0, -0.1f, 0), new Vector3(4.6f, 3.4f, 4.6f), Quaternion.identity, true);
            Solid(_rx, "Floor", CylMesh, Lit("reactor_floor", Hex("1f2a3d"), 0.3f, 0.2f, Color.black), new Vector3(0, -1.82f, 0), new Vector3(4.6f, 0.04f, 4.6f), Quaternion.identity, true);
            var fuelMat = Lit("fuel_rod", Hex("6c757d"), 0.7f, 0.6f, Color.black);
            // Walks a 5×5 grid spaced 0.68 apart.
            for (int a = -2; a <= 2; a++)
                for (int b = -2; b <= 2; b++)
                {
                    // Skips the four corners (±2, ±2), where |a| + |b| = 4, leaving 21 fuel rods
                    // in a rough circle.
                    if (Mathf.Abs(a) + Mathf.Abs(b) > 3) continue;
                    _fuel.Add(Solid(_rx, "Fuel Rod", CylMesh, fuelMat, new Vector3(a * 0.68f, -0.6f, b * 0.68f), new Vector3(0.26f, 2.2f, 0.26f), Quaternion.identity, true));
                }
            var cMat = Lit("control_rod", Hex("212529"), 0.7f, 0.7f, Color.black);
            // The eight control rods sit at half-spacing offsets (±0.34, ±1.02), between the fuel
            // rods rather than on top of them.
            var poss = new[] { new Vector2(0.34f, 0.34f), new Vector2(-0.34f, 0.34f), new Vector2(0.34f, -0.34f), new Vector2(-0.34f, -0.34f), new Vector2(1.02f, 0.34f), new Vector2(-1.02f, -0.34f), new Vector2(0.34f, -1.02f), new Vector2(-0.34f, 1.02f) };
            foreach (var pp in poss)
                _rods.Add(Solid(_rx, "Control Rod", CylMesh, cMat, new Vector3(pp.x, 1.0f, pp.y), new Vector3(0.18f, 2.4f, 0.18f), Quaternion.identity, true).transform);
            _cher = Glow(_rx, Hex("4dabf7", 0.9f), 4.5f, "Cherenkov Glow", true);
            if (_fresh) _cher.localPosition = new Vector3(0, -0.5f, 0);
            _cherR = _cher.GetComponent<MeshRenderer>();
            var rxLb = Label(_rx, "নিয়ন্ত্রণ দণ্ড (কালো) · জ্বালানি দণ্ড (ধূসর)", Hex("dbe4ff"), 2.4f, "Reactor Label", true);
            if (_fresh) rxLb.transform.localPosition = new Vector3(0, 2.35f, 0);
            // The reactor stays hidden until SetReactor(true) shows it and hides the fission
            // group.
            _rx.gameObject.SetActive(false);
        }

        /// <summary>
        /// SetReactor(false) comes first so that _rxOn is false when BuildFission runs; that lets
        /// BuildFission restore the fire tip and re-enable the pill.
        /// </summary>
        private void ResetPower()
        {
            SetReactor(false);
            BuildFission();
            OrderInit();
            _plantRun = false;
            if (_apps != null) foreach (var a in _apps) SetPillOn(a, false);
            Note(_appMsg, "", 0);
        }
        private void BuildFission()
        {
            ResetNucleus(_uParts, FisR);   // shared cluster reset
            // Refreshes _uBase from the reset home positions so it matches the rebuilt cluster.
            for (int i = 0; i < _uParts.Count; i++) _uBase[i] = _uParts[i].home;
            foreach (var n in _neut) { n.on = false; if (n.t) n.t.gameObject.SetActive(false); }
            _fState = 0; _fT = 0;
            if (_uLabel) _uLabel.gameObject.SetActive(true);
            if (_heatR) TintColor(_heatR, new Color(1, 0.57f, 0.17f, 0));
            // In reactor view the fission state is still reset, but the tip and fire pill are left
            // alone because they belong to the hidden view.
            if (_rxOn) return;
            ShowTip("একটি বড় নিউক্লিয়াস (ইউরেনিয়াম-২৩৫)। \"নিউট্রন ছুড়ুন\" চাপুন।");
            SetPillText(_firePill, "নিউট্রন ছুড়ুন");
            SetPillDisabled(_firePill, false);
        }
        /// <summary>
        /// Returns the first inactive neutron, or null when all four are in flight; LaunchNeutron
        /// then simply skips the launch.
        /// </summary>
        private Neutron FreeNeutron()
        {
            foreach (var n in _neut) if (!n.on) return n;
            return null;
        }
        private void LaunchNeutron(Vector3 pos, Vector3 vel)
        {
            var n = FreeNeutron(); if (n == null) return;
            n.on = true; n.v = vel; n.t.localPosition = pos; n.t.gameObject.SetActive(true);
        }
        /// <summary>
        /// Ignored in reactor view. A finished or running shot (_fState ≠ 0) is rebuilt first, then
        /// _fState = 1 marks a neutron in flight.
        /// </summary>
        private void Fire()
        {
            if (_rxOn) return;
            if (_fState != 0) BuildFission();
            _fState = 1;
            // Starts 7 units left of the nucleus with velocity (4, 0, 0), pointing straight at the
            // origin.
            LaunchNeutron(new Vector3(-7f, 0, 0), new Vector3(4f, 0, 0));
            // The pill stays disabled until BuildFission or SetReactor re-enables it, which blocks
            // a second shot.
            SetPillDisabled(_firePill, true);
            ShowTip("একটি <b>নিউট্রন</b> ছুটে যাচ্ছে নিউক্লিয়াসের দিকে...");
        }
        private void ToggleSlow()
        {
            _slow = !_slow;
            SetSwitch(_slowSw, _slow);
        }

        /// <summary>
        /// Always clears _rxRun, so switching views in either direction stops a running reactor.
        /// </summary>
        private void SetReactor(bool on)
        {
            _rxOn = on; _rxRun = false;
            if (_fisRoot) _fisRoot.gameObject.SetActive(!on);
            if (_rx) _rx.gameObject.SetActive(on);
            // Mode card 0 is the fission view and card 1 the reactor view.
            for (int i = 0; i < _pModeCards.Count; i++) SetPillOn(_pModeCards[i], i == (on ? 1 : 0));
            if (_fisCtrl) _fisCtrl.SetActive(!on);
            if (_rxCtrl) _rxCtrl.SetActive(on);
            ShowTip(on ? "চুল্লির ভেতর: পানির নিচে জ্বালানি দণ্ড আর কালো নিয়ন্ত্রণ দণ্ড। বিক্রিয়া বাড়লে পানিতে নীল আভা দেখা যায়।" : "একটি বড় নিউক্লিয়াস (ইউরেনিয়াম-২৩৫)। \"নিউট্রন ছুড়ুন\" চাপুন।");
            if (on)
            {
                // Entering the reactor zeroes neutrons, temperature and green time, and sets the
                // rods to 60% without triggering the slider callback.
                _rxN = 0; _rxT = 0; _rxG = 0;
                SetPillText(_rxStartPill, "চুল্লি চালু করুন");
                Note(_rxMsg, "", 0);
                if (_rodSlider) _rodSlider.SetValueWithoutNotify(60f);
            }
            else if (_fState == 0) SetPillDisabled(_firePill, false);
            RxUI();
            RefitSoon();
            UpdateBadge();
        }
        private void ReactorStart()
        {
            if (!_rxOn) return;
            // Seeds a small neutron level of 0.08 so growth has something to multiply, and
            // schedules the first disturbance 6 seconds out.
            _rxRun = true; _rxN = 0.08f; _rxT = 0.05f; _rxG = 0; _rxWon = false;
            _rxKick = 0; _rxKickT = 6; _rxLow = 0;
            SetPillText(_rxStartPill, "আবার শুরু করুন");
            Note(_rxMsg, "চুল্লি চালু! দণ্ড ওঠানামা করে তাপের কাঁটা সবুজ ঘরে আনুন।", 0);
        }

        /// <summary>
        /// Falls back to 60% when the slider is missing, which matches the value SetReactor sets.
        /// </summary>
        private void RxUI()
        {
            float rod = _rodSlider ? _rodSlider.value : 60f;
            SetText(_rodVal, RadioactiveContent.Bn(Mathf.RoundToInt(rod)) + "%");
            if (_needle) { _needle.anchorMin = _needle.anchorMax = new Vector2(Mathf.Clamp01(_rxT), 0.5f); }
            // Power reaches the full 1200 kW at temperature 0.65 and stays there above it. Below
            // 0.3 it is also scaled by _rxT/0.3. For example, _rxT 0.15 gives 0.2308 × 0.5 × 1200
            // ≈ 138 kW, and _rxT 0.3 gives about 554 kW.
            float pct = Mathf.Min(_rxT, 0.65f) / 0.65f;                     // 0 .. 1 across the flat stable span
            const float nominalKw = 1200f;
            int kw = Mathf.RoundToInt(pct * nominalKw * (_rxT >= 0.3f ? 1f : _rxT / 0.3f));
            SetMeter(_mwMeter, kw / nominalKw, RadioactiveContent.Bn(kw));
            SetMeter(_gtMeter, _rxG / 20f, RadioactiveContent.Bn(Mathf.FloorToInt(_rxG)) + "/২০");
        }
        /// <summary>
        /// d is the elapsed step in seconds. The rods move every call, but the chain reaction only
        /// changes while _rxRun is set.
        /// </summary>
        private void RxStep(float d)
        {
            float rod = (_rodSlider ? _rodSlider.value : 60f) / 100f;   // control rods
            // rods
            foreach (var r in _rods)
            {
                if (!r) continue;
                var p = r.localPosition;
                float target = -0.6f + (1f - rod) * 2.1f;               // inserted (rod~1) = deep, withdrawn (rod~0) = raised
                // Eases each rod toward its target, closing min(1, 4d) of the gap per step. At rod
                // 0.6 the target is −0.6 + 0.4 × 2.1 = 0.24.
                p.y += (target - p.y) * Mathf.Min(1f, d * 4f);
                r.localPosition = p;
            }
            if (_rxRun)
            {
                _rxKickT -= d;
                if (_rxKickT <= 0)                                      // a random disturbance
                {
                    // The kick has a random sign and a size of 0.03..0.06, and the next kick comes
                    // 6..10 seconds later.
                    _rxKick = (UnityEngine.Random.value < 0.5f ? -1f : 1f) * UnityEngine.Random.Range(0.03f, 0.06f);
                    _rxKickT = UnityEngine.Random.Range(6f, 10f);
                    Note(_rxMsg, _rxKick > 0 ? "হঠাৎ বিক্রিয়া বেড়ে যাচ্ছে! দণ্ড একটু নামান।" : "হঠাৎ বিক্রিয়া কমে যাচ্ছে! দণ্ড একটু ওঠান।", 0);
                }
                // The kick fades to 85% of its size per second.
                _rxKick *= Mathf.Pow(0.85f, d);
                // Rate 1 is the balance point, reached at rod 0.45 (1.18 − 0.18). Deeper rods push
                // the rate below 1 and the reaction dies down, so at rod 0.6 the rate is 0.94 and
                // _rxN shrinks. Shallower rods make it grow.
                float rate = 1.18f - 0.4f * rod + _rxKick;    // a chain reaction
                // Growth is proportional to the current level. The 0.004·d source keeps _rxN from
                // sticking at zero, and the clamp caps it at 1.6.
                _rxN = Mathf.Clamp(_rxN + _rxN * (rate - 1f) * 1.8f * d + 0.004f * d, 0f, 1.6f);
                // Temperature lags behind the neutron level, taken at most as 1.05, closing 0.9·d
                // of the gap per step, so it can only cross 1 once _rxN is at least 1.
                _rxT += (Mathf.Min(1.05f, _rxN) - _rxT) * Mathf.Min(1f, d * 0.9f);
                // Seconds spent inside the 0.3..0.65 band add to _rxG. RxUI shows that as power
                // and as progress toward 20.
                if (_rxT >= 0.3f && _rxT <= 0.65f) _rxG += d;
                if (_rxT > 0.85f && _rxT < 1f) Note(_rxMsg, "সাবধান! অতিরিক্ত গরম হচ্ছে, দণ্ড নামান!", 2);
                // At temperature 1 the run stops, the rods drop to 100% silently and the neutron
                // level falls to 0.02. The branch below then cools the core.
                if (_rxT >= 1f) { _rxRun = false; if (_rodSlider) _rodSlider.SetValueWithoutNotify(100f); _rxN = 0.02f; Note(_rxMsg, "<b>অতিরিক্ত গরম!</b> নিরাপত্তার জন্য সব নিয়ন্ত্রণ দণ্ড নিজে থেকে নেমে চুল্লি বন্ধ হয়ে গেল। আসল বিদ্যুৎকেন্দ্রেও এমন নিরাপত্তা ব্যবস্থা থাকে। আবার চেষ্টা করুন।", 2); ShowFlash("চুল্লি বন্ধ!", "অতিরিক্ত গরম, সব দণ্ড নেমে গেছে", 2.6f); }
                // The low counter restarts whenever temperature is at or above 0.1. Its warning
                // appears only after 6 continuous seconds below that.
                if (_rxT < 0.1f) { _rxLow += d; if (_rxLow > 6f) Note(_rxMsg, "চুল্লি প্রায় নিভে যাচ্ছে। দণ্ড একটু ওঠান।", 0); } else _rxLow = 0;
                // _rxWon makes the success message and effects fire once per start; ReactorStart
                // clears it.
                if (_rxG >= 20f && !_rxWon) { _rxWon = true; Note(_rxMsg, "<b>দারুণ!</b> ২০ সেকেন্ড ধরে চুল্লি নিয়ন্ত্রণে রেখে বিদ্যুৎ বানিয়েছেন। নিউক্লিয়ার বিদ্যুৎকেন্দ্রে ঠিক এভাবেই ফিশন <b>নিয়ন্ত্রিত</b>ভাবে চালানো হয়।", 1); ShowFlash("সফল!", "চুল্লি নিয়ন্ত্রণে, বিদ্যুৎ উৎপাদন চলছে", 2.8f); Burst(new Vector3(0, 0.5f, 0), Hex("51cf66"), 40, 2.5f, 0.25f, 1f); Celebrate(new Vector3(0, 1f, 0)); }
            }
            else
            {
                // When stopped, neutrons decay to 60% per second and temperature eases toward 0 at
                // 0.5·d per step.
                _rxN *= Mathf.Pow(0.6f, d);
                _rxT += (0f - _rxT) * Mathf.Min(1f, d * 0.5f);
            }
            // The glow toward orange rises with temperature, with the orange scaled by _rxT × 1.6.
            foreach (var r in _fuel) Tint(r, Hex("6c757d"), Hex("ff6a00") * (_rxT * 1.6f));
            // Blue glow alpha is 0.8 × _rxN capped at 0.9, times glowStrength; its scale grows
            // from 4 by 1.5 per unit of _rxN.
            if (_cherR) { TintColor(_cherR, new Color(0.3f, 0.67f, 0.97f, Mathf.Min(0.9f, _rxN * 0.8f) * glowStrength)); _cher.localScale = Vector3.one * (4f + _rxN * 1.5f); }
            // neutron streaks moving around
            if (d > 0 && UnityEngine.Random.value < d * _rxN * 40f && _fuel.Count > 0) { var f = _fuel[UnityEngine.Random.Range(0, _fuel.Count)]; Spawn(f.transform.localPosition + new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-0.2f, 0.2f)), UnityEngine.Random.insideUnitSphere * 1.5f, Hex("bfe3ff"), 0.12f, 0.35f, 0.96f); }
            // Cherenkov flecks rising
            if (d > 0 && UnityEngine.Random.value < d * (2 + _rxT * 40f) && _fuel.Count > 0) { var f = _fuel[UnityEngine.Random.Range(0, _fuel.Count)]; Spawn(f.transform.localPosition + new Vector3(UnityEngine.Random.Range(-0.15f, 0.15f), UnityEngine.Random.Range(-1f, 0.6f), UnityEngine.Random.Range(-0.15f, 0.15f)), new Vector3(UnityEngine.Random.Range(-0.05f, 0.05f), 0.8f + _rxT * 1.2f, 0), Hex("e7f5ff", 1f), 0.08f, 1.6f, 0.995f); }
            // Refreshes the slider text, needle and meters after the step has changed the state.
            RxUI();
        }
    }
}
