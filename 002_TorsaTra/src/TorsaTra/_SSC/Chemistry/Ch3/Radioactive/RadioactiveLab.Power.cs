/*
 * Runs the power topic of the lab and builds the screen it lives on. Each frame, UpdatePower
 * either hands off to RxStep in reactor mode or advances a fission animation. That animation is
 * driven by _fState and by _fT, the scaled time since the last state change. A separate ordering
 * game shuffles the power-plant steps onto tiles and lights a five-stage strip as the player
 * clicks the steps in order. A calculator shows how many of a chosen appliance 2400 MW could run.
 * The builders create the canvas, the side panels and these controls, and they configure
 * components only when _fresh is true.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorsaTra._SSC.Chemistry.Ch3;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    public partial class RadioactiveLab : MonoBehaviour
    {
        /* ============================================================ Simulation, one step. */

        void UpdatePower(float dt, float raw)
        {
            // Called before the reactor check so the wrong-tile flash and the spinning icons keep
            // animating in both modes, and it is passed the unscaled raw step so slow mode does
            // not affect them.
            StepOrderFx(raw);
            if (_rxOn)
            {
                // Reactor mode replaces the fission animation entirely; the early return keeps
                // _fT, the neutrons and _fState frozen while it runs.
                RxStep(dt);
                return;
            }

            // In slow mode the fission clock runs at 0.3 of real time; every position and fade
            // below uses this scaled step, so slow mode slows all of them evenly.
            float day = dt * (_slow ? 0.3f : 1f);
            // The wobble and shake phases read Time.time directly, so their frequency does not
            // follow the slow-mode factor.
            float t = Time.time;
            // _fT is set back to 0 at every state change below, so each state measures its own
            // elapsed scaled time.
            _fT += day;

            // In states 0 and 1 each particle jitters up to 0.02 around its home, with its own
            // phase ph; from state 2 onward the stretch and split code sets positions instead.
            if (_fState <= 1)
                foreach (var n in _uParts)
                    n.r.transform.localPosition = n.home + new Vector3(Mathf.Sin(t * 8f + n.ph), Mathf.Cos(t * 9f + n.ph), 0f) * 0.02f;

            // Each active neutron moves by velocity times the scaled step. It is switched off once
            // it is more than 12 units from the local origin, so spent neutrons stop costing
            // updates.
            foreach (var x in _neut)
            {
                if (!x.on) continue;
                x.t.localPosition += x.v * day;
                // The trail particle is spawned only when the scaled step is positive, so a zero
                // step adds no trail.
                if (day > 0f) Spawn(x.t.localPosition, Vector3.zero, Hex("b2f2bb", 1f), 0.18f, 0.4f, 0.96f);
                if (x.t.localPosition.magnitude > 12f) { x.on = false; x.t.gameObject.SetActive(false); }
            }

            // In state 1 the first active neutron with x beyond -1.4 counts as the hit: it is
            // hidden and the state moves to 2. The break means only one neutron is consumed.
            if (_fState == 1)
                foreach (var x in _neut)
                    if (x.on && x.t.localPosition.x > -1.4f)
                    {
                        x.on = false;
                        x.t.gameObject.SetActive(false);
                        _fState = 2;
                        _fT = 0f;
                        ShowTip("নিউট্রন ঢুকে পড়ল, নিউক্লিয়াস <b>কাঁপছে আর লম্বা হচ্ছে</b>...");
                        break;
                    }

            if (_fState == 2)
            {
                // a ramps from 0 to 1 over one unit of scaled time. At _fT = 0.5, a = 0.5, so x is
                // scaled by 1.275, y by 0.875 and z by 0.9, with a shake amplitude of 0.02.
                float a = Mathf.Min(1f, _fT / 1.0f);
                for (int i = 0; i < _uParts.Count; i++)
                {
                    Vector3 h = _uParts[i].home;
                    _uParts[i].r.transform.localPosition =
                        new Vector3(h.x * (1f + 0.55f * a) + Mathf.Sin(t * 30f + _uParts[i].ph) * 0.04f * a,
                                    h.y * (1f - 0.25f * a),
                                    h.z * (1f - 0.2f * a));
                }
                // When the stretch completes, state 3 starts with _fT reset. The label is hidden,
                // two bursts fire from the origin, and three neutrons launch at speed 5 in random
                // directions whose vertical part is at most ±0.6 before normalising.
                if (a >= 1f)
                {
                    _fState = 3;
                    _fT = 0f;
                    if (_uLabel) _uLabel.gameObject.SetActive(false);
                    ShowFlash("ফিশন!", "নিউক্লিয়াস দুই টুকরো, সাথে প্রচুর তাপ", 2.6f);
                    Burst(Vector3.zero, Hex("ffe066", 1f), 70, 5f, 0.5f, 1.2f);
                    Burst(Vector3.zero, Hex("ff922b", 1f), 50, 3f, 0.4f, 1.6f);
                    for (int i = 0; i < 3; i++)
                    {
                        float ang = Random.Range(0f, Mathf.PI * 2f);
                        LaunchNeutron(Vector3.zero,
                            new Vector3(Mathf.Cos(ang), Random.Range(-0.6f, 0.6f), Mathf.Sin(ang)).normalized * 5f);
                    }
                    ShowTip("<b>ফিশন!</b> বড় নিউক্লিয়াস ভেঙে <b>দুটি ছোট নিউক্লিয়াস</b> হলো, বেরিয়ে এল <b>২-৩টি নতুন নিউট্রন</b> আর <b>প্রচুর তাপশক্তি</b>। নতুন নিউট্রন আরও নিউক্লিয়াস ভাঙতে পারে, তাই বিদ্যুৎকেন্দ্রে এটি নিয়ন্ত্রিতভাবে চালানো হয়।");
                }
            }

            if (_fState == 3)
            {
                for (int i = 0; i < _uParts.Count; i++)
                {
                    // _uBase is kept apart from the drawn position so each half drifts sideways by
                    // _uSide at 1.6 per unit of time, while the drawn x is scaled by 1.55 to
                    // continue from the fully stretched shape.
                    Vector3 b = _uBase[i];
                    // The side offset accumulates in _uBase rather than being read back from the
                    // transform. For example, with _uSide = 1 and a step of 0.02, b.x grows by
                    // 0.032 and the drawn x by 0.0496.
                    b.x += _uSide[i] * day * 1.6f;
                    _uBase[i] = b;
                    Vector3 h = _uParts[i].home;
                    _uParts[i].r.transform.localPosition = new Vector3(b.x * 1.55f, h.y * .75f, h.z * .8f);
                    // The orange tint factor g falls from 1.8 at _fT = 0 to 0 at _fT = 4. At _fT =
                    // 2, g is 0.9.
                    float g = Mathf.Max(0f, 1.8f - _fT * .45f);
                    Tint(_uParts[i].r, _uParts[i].p ? CProton : CNeutron, Hex("ff922b", 1f) * g);
                }
                if (_heatR)
                {
                    // The heat glow's alpha fades as 1 − 0.35·_fT, reaching zero near _fT ≈ 2.86,
                    // while its scale grows as 2 + 3·_fT, reaching 14 at _fT = 4.
                    TintColor(_heatR, new Color(1f, .57f, .17f, Mathf.Max(0f, 1f - _fT * .35f) * glowStrength));
                    _heat.localScale = Vector3.one * (2f + _fT * 3f);
                }
                // After 4 units the animation enters state 4, which no branch here handles, so the
                // split pose stays where it is. The fire pill is enabled and given a new label.
                if (_fT > 4f)
                {
                    _fState = 4;
                    SetPillDisabled(_firePill, false);
                    SetPillText(_firePill, "আবার নিউট্রন ছুড়ুন");
                }
            }
        }

        /* ============================================================ Plant sequence game. */

        void OrderInit()
        {
            // _orderI is the index of the next expected step, and _orderMap[i] is the original
            // step index shown on tile i.
            _orderI = 0;
            _plantRun = false;
            _orderMap.Clear();
            for (int i = 0; i < RadioactiveContent.PlantSteps.Length; i++) _orderMap.Add(i);
            // In play mode this is a Fisher–Yates shuffle. In the editor the order is reversed
            // instead, so the layout is repeatable; with five steps the map becomes 4,3,2,1,0.
            if (Application.isPlaying) for (int i = _orderMap.Count - 1; i > 0; i--) { int j = Random.Range(0, i + 1); int tz = _orderMap[j]; _orderMap[j] = _orderMap[i]; _orderMap[i] = tz; }
            else _orderMap.Reverse();
            // Before BuildPowerInfo has created the tiles, only the map and progress are reset.
            // The tiles are created with PlantSteps.Length entries, so _orderMap[i] is in range.
            if (_tiles != null)
                for (int i = 0; i < _tiles.Count; i++)
                {
                    SetPillText(_tiles[i], RadioactiveContent.PlantSteps[_orderMap[i]]);
                    SetPillOn(_tiles[i], false);
                    SetPillDisabled(_tiles[i], false);
                }
            Note(_oMsg, "সবার আগে কী ঘটে? সেটি চাপুন।");
            // With _orderI = 0 and _plantRun false, this dims every stage and resets the spinning
            // icons.
            PlantStrip();
        }

        void OrderClick(int k)
        {
            // Clicks are ignored before the tiles exist and after every step has been placed.
            if (_tiles == null || _orderI >= RadioactiveContent.PlantSteps.Length) return;
            int orig = _orderMap[k];
            var p = _tiles[k];
            // Tiles that were already placed correctly are made non-interactable and are ignored
            // here.
            if (!p.button.interactable) return;
            // A click is correct when the tile's original step index equals the next expected
            // step. The tile is renumbered 1-based, locked in green, and progress advances.
            if (orig == _orderI)
            {
                SetPillText(p, RadioactiveContent.Bn(_orderI + 1) + ". " + RadioactiveContent.PlantSteps[orig]);
                p.fill.color = Hex("17301f", 1f);
                p.stroke.color = CGood;
                p.label.color = CGood;
                p.button.interactable = false;
                _orderI++;
                // Placing the last step sets _plantRun, which StepOrderFx reads to start the icon
                // spin and the pulse.
                if (_orderI == RadioactiveContent.PlantSteps.Length)
                {
                    _plantRun = true;
                    Note(_oMsg, "<b>বিদ্যুৎকেন্দ্র চালু!</b> তাপ → বাষ্প → টারবাইন → জেনারেটর → বিদ্যুৎ।", 1);
                    ShowFlash("বিদ্যুৎকেন্দ্র চালু!", "তাপ → বাষ্প → টারবাইন → জেনারেটর → বিদ্যুৎ", 2.6f);
                }
                else Note(_oMsg, "ঠিক! এবার " + RadioactiveContent.Bn(_orderI + 1) + " নম্বর ধাপ?");
                PlantStrip();
                return;
            }
            // A wrong tile is marked red and remembered with a 0.5-second timer, which StepOrderFx
            // counts down. The hint names the step before the expected one, or a fixed first-step
            // hint when _orderI is 0.
            _badPill = p;
            _badT = .5f;
            p.fill.color = Hex("3a1c1c", 1f);
            p.stroke.color = CBad;
            Note(_oMsg, (_orderI == 0
                ? "প্রথমে কোথা থেকে শক্তি আসে? ফিশন থেকে তাপ।"
                : "এটি এখন নয়। \"" + RadioactiveContent.PlantSteps[_orderI - 1] + "\"-এর পর কী হয়?"), 2);
        }

        void StepOrderFx(float raw)
        {
            // The countdown uses the raw step. When it ends, the pill's on state is cleared only
            // if the tile is still interactable, so a tile clicked correctly in the meantime keeps
            // its green look.
            if (_badPill != null && _badT > 0f)
            {
                _badT -= raw;
                if (_badT <= 0f)
                {
                    if (_badPill.button.interactable) SetPillOn(_badPill, false);
                    _badPill = null;
                }
            }
            // Icons spin only while the plant runs, at −360 degrees of z rotation per second of
            // raw time, which is one full turn per second.
            if (!_plantRun) return;
            foreach (var r in _spinIcons)
                if (r) r.Rotate(0f, 0f, -raw * 360f);
            // pulse swings between 0.5 and 1. The fifth stage's green channel therefore moves
            // between 0.925 and 1, and its blue channel between 0.55 and 0.7.
            float pulse = 0.75f + 0.25f * Mathf.Sin(Time.time * 6f);
            // This guard covers a strip with fewer than five images or a destroyed image.
            if (_stageImgs.Count > 4 && _stageImgs[4])
                _stageImgs[4].color = new Color(1f, 0.85f + 0.15f * pulse, 0.4f + 0.3f * pulse, 1f);
        }

        void PlantStrip()
        {
            // Stages whose index is below _orderI are fully lit and the rest are drawn at 30%
            // alpha. After two correct clicks, for example, stages 0 and 1 are white.
            for (int i = 0; i < _stageImgs.Count; i++)
                if (_stageImgs[i])
                    _stageImgs[i].color = (_plantRun || i < _orderI) ? UnityEngine.Color.white : new Color(1f, 1f, 1f, 0.3f);
            // While the plant is not running, the spin icons are set upright so a reset does not
            // leave them part-way through a turn.
            if (_plantRun) return;
            foreach (var r in _spinIcons)
                if (r) r.localRotation = Quaternion.identity;
        }

        void PickApp(int i)
        {
            // Only the clicked appliance pill is switched on; every other pill is switched off.
            for (int j = 0; j < _apps.Count; j++) SetPillOn(_apps[j], j == i);
            const double plantW = 2400e6;
            // For example, a 100 W appliance gives 2400e6 / 100 = 24,000,000, which Crore renders
            // as 2 crore 40 lakh in Bengali digits.
            double count = plantW / RadioactiveContent.AppWatts[i];
            Note(_appMsg,
                "২৪০০ মেগাওয়াট = ২৪০,০০,০০,০০০ ওয়াট। একসাথে প্রায় <b>" + Crore(count) +
                "টি</b> " + RadioactiveContent.Apps[i] + " চালানো যাবে (২৪০০ মেগাওয়াট ÷ " + RadioactiveContent.Bn(RadioactiveContent.AppWatts[i]) + " ওয়াট)।", 1);
        }

        static string Crore(double n)
        {
            // The value is split using Indian grouping: whole crores (1e7), then the remainder
            // rounded to lakhs (1e5). For 24,000,000, cr = 2 and la = round(4,000,000 / 100,000) =
            // 40.
            long cr = (long)System.Math.Floor(n / 1e7);
            long la = (long)System.Math.Round((n % 1e7) / 100000);
            string s = (cr > 0 ? RadioactiveContent.Bn(cr.ToString()) + " কোটি" : "")
                     + (la > 0 ? (cr > 0 ? " " : "") + RadioactiveContent.Bn(la.ToString()) + " লাখ" : "");
            // When both parts are zero the result is the truncated number itself. For 40,000, la =
            // round(0.4) = 0, so the output is Bn("40000").
            return s.Length > 0 ? s : RadioactiveContent.Bn(((long)n).ToString());
        }

        /* ============================================================ Chrome. */

        string PowerBadge()
        {
            // In fission mode the badge text is fixed; in reactor mode it shows the heat value
            // _rxT formatted as a percentage.
            if (!_rxOn) return "ফিশন · ইউরেনিয়াম-২৩৫";
            return "চুল্লি · তাপ " + BnPct(_rxT);
        }

        void BuildPowerControls(Transform content)
        {
            var root = VBox(content, 10f, "Power Panel");
            Section(root, "দেখার ধরন");
            var m = ModeRow(root);
            // The list is cleared before the two cards are added, so rebuilding the panel does not
            // leave stale cards.
            _pModeCards.Clear();
            _pModeCards.Add(ModeCard(m, "ফিশন দেখুন", 22, () => SetReactor(false)));
            _pModeCards.Add(ModeCard(m, "চুল্লি চালান (খেলা)", 30, () => SetReactor(true)));

            var fis = VBox(root, 10f, "Fission Controls");
            _fisCtrl = fis.gameObject;
            _firePill = MakePill(fis, "নিউট্রন ছুড়ুন", 0, () => Fire(), 18f);
            SetPillOn(_firePill, true);
            _slowSw = Switch(fis, "ধীরগতিতে দেখুন", () => ToggleSlow());
            SetSwitch(_slowSw, _slow);
            MakePill(fis, "আবার শুরু", 1, () => BuildFission(), 17f);

            var rx = InfoCard(root, "চুল্লি চালান: তাপ সবুজ ঘরে রাখুন");
            _rxCtrl = rx.gameObject;

            InfoText(rx, "কালো <b>নিয়ন্ত্রণ দণ্ড</b> নিউট্রন শুষে নেয়। দণ্ড বেশি নামালে বিক্রিয়া কমে, ওঠালে বাড়ে। তাপ সবুজ ঘরে রেখে <b>২০ সেকেন্ড</b> বিদ্যুৎ বানান। মাঝে মাঝে হঠাৎ বদল আসবে, সামলাতে হবে!", 15f, CInk);
            // The slider ranges from 0 to 100, and every change calls RxUI.
            _rodVal = SliderRow(rx, "দণ্ড কতটা নামানো", out _rodSlider, 0f, 100f, Hex("868e96", 1f), _ => RxUI());

            var gTrack = UiRect("Gauge", rx, true);
            // Layout and look are written only when _fresh is true. Otherwise only the component
            // references are fetched, and any existing settings are left as they are.
            if (_fresh) { var le = Get<LayoutElement>(gTrack.gameObject); le.minHeight = le.preferredHeight = 22f; }
            var zc = new[] { Hex("4dabf7", 1f), Hex("51cf66", 1f), Hex("ff6b6b", 1f) };
            // The gauge zones cover 0 to 0.3 in blue, 0.3 to 0.65 in green and 0.65 to 1 in
            // red, as fractions of the track width.
            float[] zs = { 0f, 0.3f, .65f, 1f };
            for (int i = 0; i < 3; i++)
            {
                var z = UiRect("Zone " + i, gTrack, true);
                var img = Get<Image>(z.gameObject);
                // Each zone spans its fraction of the track width and is inset to 15%–85% of the
                // track height.
                if (_fresh) { z.anchorMin = new Vector2(zs[i], .15f); z.anchorMax = new Vector2(zs[i + 1], 0.85f); z.offsetMin = z.offsetMax = Vector2.zero; img.color = zc[i]; img.raycastTarget = false; }
            }
            _needle = UiRect("Needle", gTrack, true);
            var nimg = Get<Image>(_needle.gameObject);
            // The needle is 6 by 30, so it stands taller than the 22-high gauge track.
            if (_fresh) { _needle.sizeDelta = new Vector2(6f, 30f); nimg.sprite = Round; nimg.type = Image.Type.Sliced; nimg.pixelsPerUnitMultiplier = 10.666667f; nimg.color = UnityEngine.Color.white; nimg.raycastTarget = false; }
            var labs = HBox(rx, 4f, TextAnchor.MiddleLeft, "Gauge Labels");
            if (_fresh) labs.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = true;
            Txt(labs, "ঠান্ডা", 13f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Left");
            Txt(labs, "ঠিক আছে", 13f, CGood, FontStyles.Normal, TextAlignmentOptions.Midline, "Mid");
            Txt(labs, "অতিরিক্ত গরম", 13f, CBad, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Right");

            _mwMeter = MakeMeter(rx, "বিদ্যুৎ (মেগাওয়াট)", CGood);
            _gtMeter = MakeMeter(rx, "সবুজে থাকা", CBeta);

            _rxStartPill = MakePill(rx, "চুল্লি চালু করুন", 0, () => ReactorStart(), 17f);
            SetPillOn(_rxStartPill, true);
            NoteCard(rx, out _rxMsg);

            Pause(root);
            // Slot 3 of _ctrlRoots and of _panes holds the power topic, so both arrays need at
            // least four entries.
            _ctrlRoots[3] = root.gameObject;
        }

        void BuildPowerInfo(Transform content)
        {
            var root = VBox(content, 12f, "Power Info");
            InfoHeader(root, "বিদ্যুৎ উৎপাদনে", "বিদ্যুৎ", "বড় পরমাণু ভেঙে তাপ, তাপ থেকে বিদ্যুৎ");

            var intro = InfoBlock(root, "Intro");
            InfoText(intro, "কিছু বড় পরমাণুকে ভেঙে ছোট ছোট পরমাণুতে পরিণত করলে, অর্থাৎ <b>ফিশন বিক্রিয়া</b> ঘটালে, প্রচুর তাপশক্তি বের হয়। এই তাপ দিয়ে জেনারেটর চালিয়ে বিদ্যুৎ তৈরি হয়। একে বলে নিউক্লিয়ার বিদ্যুৎকেন্দ্র।", 17f, CInk);
            InfoText(intro, "বিস্তারিত আপনার পদার্থবিজ্ঞান বইয়ের চতুর্থ অধ্যায়ে।", 14f, CMuted, objName: "More");

            var ord = Block(root, "Order Game", "বিদ্যুৎকেন্দ্র চালু করুন: ধাপগুলো ঠিক ক্রমে চাপুন");
            // One tile is created per plant step, and OrderClick receives the tile's index rather
            // than the step's index.
            _tiles = PillFlow(ord, "Tiles", RadioactiveContent.PlantSteps.Length, 1, 16f, OrderClick);
            var strip = HBox(ord, 2f, TextAnchor.MiddleCenter, "Plant Strip");
            if (_fresh) strip.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = true;
            int[] sicon = { 30, 31, 32, 33, 34 };
            // The five stage cells feed _stageImgs in order, and the icons of cells 2 and 3 go
            // into _spinIcons. PlantStrip and StepOrderFx index these lists, and StepOrderFx
            // pulses the fifth image.
            for (int i = 0; i < 5; i++)
            {
                var cell = VBox(strip, 2f, "Stage " + i);
                if (_fresh) cell.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.UpperCenter;
                var icon = UiRect("Icon", cell, true);
                var iimg = Get<Image>(icon.gameObject);
                if (_fresh) { var ile = Get<LayoutElement>(icon.gameObject); ile.minHeight = ile.preferredHeight = 40f; ile.minWidth = ile.preferredWidth = 40f; iimg.sprite = IconSprite(sicon[i]); iimg.preserveAspect = true; iimg.raycastTarget = false; }
                _stageImgs.Add(iimg);
                if (i == 2 || i == 3) _spinIcons.Add(icon);
                var lbl = Txt(cell, RadioactiveContent.PlantStages[i], 12f, CMuted, FontStyles.Normal, TextAlignmentOptions.Top, "Label");
                if (_fresh) lbl.textWrappingMode = TextWrappingModes.NoWrap;
            }
            NoteCard(ord, out _oMsg);

            var roop = Block(root, "Rooppur", "পাবনার রূপপুর নিউক্লিয়ার বিদ্যুৎকেন্দ্র");
            InfoText(roop, "বাংলাদেশ সরকার পাবনা জেলার রূপপুরে পারমাণবিক বিদ্যুৎকেন্দ্র স্থাপন করছে। স্থাপিত হলে <b>২৪০০ মেগাওয়াট</b> বিদ্যুৎ উৎপাদন হবে বলে আশা করা হচ্ছে। এটি কতটুকু?", 16f, CInk);
            // Each pill index is passed to PickApp, which uses it to index both Apps and AppWatts,
            // so those two arrays must line up.
            _apps = PillFlow(roop, "Appliances", RadioactiveContent.Apps.Length, 1, 16f, PickApp);
            for (int i = 0; i < RadioactiveContent.Apps.Length; i++) SetPillText(_apps[i], RadioactiveContent.Apps[i]);
            NoteCard(roop, out _appMsg);

            _panes[3] = root.gameObject;
        }

        /* ============================================================ UI construction. */

        Sprite Round { get { return PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f); } }
        /// <summary>
        /// These sprites are built once per key by PersistSprite and reused after that.
        /// </summary>
        Sprite Bevel { get { return PersistSprite("sprite_bevel", () => BevelTexture(), 34f); } }
        Sprite CardGlow { get { return PersistSprite("sprite_card_glow", () => CardGlowTexture(), 0f); } }
        Sprite StrokeSprite(float mult)
        {
            // The key is the multiplier times 100, rounded, so multipliers that round to the same
            // key share a sprite. For example, 1.5 gives key 150 and a stroke width of 2.25, and
            // the width is capped at 12.
            int key = Mathf.RoundToInt(mult * 100f);
            return PersistSprite("sprite_stroke_" + key, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }
        Sprite IconSprite(int id)
        {
            // Each icon id is painted once in CInk at size 96 and cached under its own key.
            return PersistSprite("sprite_icon_" + id, () => RadioactiveIcons.Paint(id, CInk, 96), 0f);
        }

        void BuildUI()
        {
            // The canvas is a screen-space overlay scaled from a 1920×1080 reference, weighting
            // width and height equally.
            var ui = UiRect(UiName, transform, true);
            _uiRoot = ui;
            var cv = Get<Canvas>(ui.gameObject);
            var cs = Get<CanvasScaler>(ui.gameObject);
            Get<GraphicRaycaster>(ui.gameObject);
            if (_fresh)
            {
                cv.renderMode = RenderMode.ScreenSpaceOverlay;
                cv.sortingOrder = canvasSortingOrder;
                cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                cs.referenceResolution = new Vector2(1920f, 1080f);
                cs.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                cs.matchWidthOrHeight = 0.5f;
            }

            var safe = UiRect("Safe Area", ui, true);
            // The safe area is inset by the panel margins, and the model area sits between the
            // left and right panels plus the gaps beside them.
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe, true);
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);
            // The input panel is built before the side panel, so the side panel is the later
            // sibling under the safe area.
            BuildInput(safe);
            BuildOverlay();
            BuildSide(safe);
        }

        void BuildInput(RectTransform safe)
        {
            var panel = UiRect("Input Panel", safe, true);
            var bg = Get<Image>(panel.gameObject);
            if (_fresh)
            {
                // The panel is anchored to the left edge at full height, with a fixed width of
                // leftPanelWidth.
                panel.anchorMin = new Vector2(0f, 0f);
                panel.anchorMax = new Vector2(0f, 1f);
                panel.pivot = new Vector2(0f, 0.5f);
                panel.sizeDelta = new Vector2(leftPanelWidth, 0f);
                panel.anchoredPosition = Vector2.zero;
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2f;
                bg.color = CStage;
                Depth(bg, 0);
            }
            Ch3Layout.PlacePanel(panel, 60f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);

            // The scroll content holds the badge, then a divider rule, then the topic controls, in
            // that order.
            var body = MakeScroll(panel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);

            var badge = UiRect("Badge", body, true);
            var bimg = Get<Image>(badge.gameObject);
            if (_fresh)
            {
                bimg.sprite = Round;
                bimg.type = Image.Type.Sliced;
                bimg.pixelsPerUnitMultiplier = 3.2f;
                bimg.color = new Color(1f, 1f, 1f, .06f);
                bimg.raycastTarget = false;
                var bh = Get<HorizontalLayoutGroup>(badge.gameObject);
                bh.padding = new RectOffset(12, 12, 6, 6);
                bh.childAlignment = TextAnchor.MiddleLeft;
                bh.childControlWidth = bh.childControlHeight = true;
                bh.childForceExpandWidth = true;
                bh.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40f;
            }
            // The badge text starts empty.
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            Rule(body, new Color(1f, 1f, 1f, 0.1f), 1f);
            BuildControls(body);
        }

        void BuildSide(RectTransform safe)
        {
            var panel = UiRect("Information Panel", safe, true);
            var bg = Get<Image>(panel.gameObject);
            if (_fresh)
            {
                // This mirrors the input panel: it is anchored to the right edge at full height,
                // with width rightPanelWidth.
                panel.anchorMin = new Vector2(1f, 0f);
                panel.anchorMax = new Vector2(1f, 1f);
                panel.pivot = new Vector2(1f, 0.5f);
                panel.sizeDelta = new Vector2(rightPanelWidth, 0f);
                panel.anchoredPosition = Vector2.zero;
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 2f;
                bg.color = CStage;
                Depth(bg, 0);
            }
            Ch3Layout.PlacePanel(panel, -50f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);
            var body = MakeScroll(panel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            BuildInfo(body);
        }
    }
}
