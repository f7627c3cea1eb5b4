/*
 * Runs two mini-labs inside the partial PowerLab class. In the fuel cell, H₂ and O₂ particles fill
 * cathode pools that are spent in fixed ratios to make water while a motor current rises and
 * falls. In the glucose meter, falling glucose molecules release electrons that are counted before
 * a reading is shown. UpdateAp passes each frame's dt only to the lab chosen by SetApMode, so the
 * hidden lab is frozen. The Build methods create the sliders, meters, reading rows and quiz flows
 * that the update, result and ResetAp code later write to.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        // ২. ফুয়েল সেল: H₂ আর O₂ জ্বলার বদলে বিদ্যুৎ আর পানি
        void UpdateFc(float dt)
        {
            QTick(_fcQ, dt);
            // The target current equals the H₂ slider only while O₂ flows; with O₂ off it is zero,
            // so the motor winds down.
            float drive = _fcO2 ? _fcH2 : 0f;
            if (!_fcO2 && _fcHPool >= 8) drive = 0f;   // O₂ বন্ধ হলে জ্বালানিও স্তিমিত হয়
            // The current eases toward the target at 0.6 per second when rising and 0.9 when
            // falling; e.g. from 0.7 with O₂ cut it drops below 0.04 in about 0.73 s, the level
            // the O₂ quiz check waits for.
            _fcI = Mathf.MoveTowards(_fcI, drive, dt * (drive > _fcI ? .6f : .9f));
            // The propeller turns at 900 degrees per second at full current.
            _fcAng += dt * 900f * _fcI;
            if (_fcProp) _fcProp.localRotation = Quaternion.Euler(0f, 0f, -_fcAng);
            if (_fcFan) _fcFan.localRotation = Quaternion.Euler(_clock * (_fcO2 ? 400f : 0f), 0f, 0f);
            for (int i = 0; i < _fcDots.Count; i++) {
                // Dots advance at 1.8 units per second times the current and wrap at the wire
                // length, so they circulate; they hide at or below 0.03, the same threshold the
                // motor label uses.
                _fcDotS[i] = Mathf.Repeat(_fcDotS[i] + dt * 1.8f * _fcI, _fcWireLen);
                _fcDots[i].transform.localPosition = Along(_fcWire, _fcDotS[i], out _);
                _fcDots[i].gameObject.SetActive(_fcI > .03f);
            }
            // নতুন H₂ অণু ঢোকে
            _fcSpawnH += dt * _fcH2 * 2.2f;
            // The accumulator resets to zero instead of subtracting 1, so any overshoot is
            // dropped; at H₂ 0.7 a molecule is due about every 0.65 s.
            if (_fcSpawnH >= 1f) { _fcSpawnH = 0f;
                // New H₂ is skipped while the two FcCount results for kind 0 together reach 9.
                if (FcCount(0, false) + FcCount(0, true) < 9)
                    FcSpawn(0, new Vector3(-1.5f, 2.05f, Rnd(-.4f, .4f)), new Vector3(-.8f, Rnd(.6f, 2.6f), Rnd(-.55f, .55f)), Rnd(.8f, 1.1f));
            }
            if (_fcO2) {
                // The O₂ rate uses at least 0.5, so air keeps arriving even with H₂ near zero; the
                // cap of 6 counts O₂ in flight plus O₂ already pooled.
                _fcSpawnO += dt * Mathf.Max(.5f, _fcH2) * 1.3f;
                if (_fcSpawnO >= 1f) { _fcSpawnO = 0f;
                    if (FcCount(2, false) + _fcOPool < 6)
                        FcSpawn(2, new Vector3(2.4f, 1.6f + Rnd(-.2f, .2f), Rnd(-.2f, .2f)), new Vector3(.82f, Rnd(.6f, 2.6f), Rnd(-.55f, .55f)), Rnd(.9f, 1.2f));
                }
            }
            // Iterates backwards so RemoveAt inside the loop does not skip the next entry.
            for (int i = _fcList.Count - 1; i >= 0; i--) {
                FcP p = _fcList[i];
                // Entries whose object was destroyed are dropped from the list.
                if (!p.t) { _fcList.RemoveAt(i); continue; }
                p.life += dt;
                if (p.wait) {
                    // Waiting molecules only bob; the index offsets the phase so they don't move
                    // in step.
                    p.t.localPosition += new Vector3(0f, Mathf.Sin(_clock * 3f + i) * .002f, 0f);
                    if (p.kind == 0 && _fcO2 && _fcHPool < 8) p.wait = false;   // O₂ এল → এবার চেপে ছিঁড়বে
                    else continue;
                }
                Vector3 np = Vector3.MoveTowards(p.t.localPosition, p.to, dt * p.sp);
                p.t.localPosition = np;
                // Kinds 1 and 3 travel without spinning.
                if (p.kind != 1 && p.kind != 3) p.t.Rotate(Vector3.up, dt * 90f, Space.Self);
                // Arrival means within 0.02 units of the target, since 0.02 squared is 0.0004.
                if ((np - p.to).sqrMagnitude <= .0004f) {
                    switch (p.kind) {
                        case 0:   // ক্যাটালিস্টে পৌঁছাল: O₂ কি এসেছে?
                            // This continue belongs to the for loop and leaves the molecule in the
                            // list to wait; it is released from the wait branch above once O₂ is
                            // on and fewer than 8 H⁺ are pooled.
                            if (!_fcO2 || _fcHPool >= 8) { p.wait = true; continue; }
                            // One H₂ is removed and replaced by two kind 1 ions spawned 0.09 above
                            // and below its position, matching two H⁺ per H₂.
                            Zap(p.t.gameObject); _fcList.RemoveAt(i);
                            Burst(VP(_fcRoot, np), Hex("ffd43b"), 6, .8f, .05f, .35f);
                            for (int j = 0; j < 2; j++)   // H⁺ ক্যাথোডের দিকে যায়
                                FcSpawn(1, np + new Vector3(.1f, j * .18f - .09f, 0f), new Vector3(.5f, np.y + Rnd(-.15f, .15f), np.z), Rnd(.55f, .75f));
                            break;
                        case 1: Zap(p.t.gameObject); _fcList.RemoveAt(i); _fcHPool++; break;   // ক্যাথোডে H⁺ জমল
                        case 2: Zap(p.t.gameObject); _fcList.RemoveAt(i); _fcOPool++; break;   // ক্যাথোডে O₂ জমল
                        case 3:   // H₂O কাপে
                            // Each kind 3 arrival adds one water molecule and FcCup refreshes the
                            // cup.
                            Zap(p.t.gameObject); _fcList.RemoveAt(i); _fcWater++; FcCup(); break;
                    }
                }
            }
            // Mirrors O₂ + 4H⁺ → 2H₂O: each pass spends one pooled O₂ and four H⁺ and spawns two
            // water molecules; e.g. pools of 2 and 9 give two passes, leaving 0 and 1, with four
            // water molecules spawned.
            while (_fcOPool >= 1 && _fcHPool >= 4) {
                _fcOPool--; _fcHPool -= 4;
                for (int j = 0; j < 2; j++)
                    FcSpawn(3, new Vector3(.92f, Rnd(.8f, 2f), Rnd(-.3f, .3f)), new Vector3(1.1f, .42f, 0f), 1.1f);
                Burst(VP(_fcRoot, new Vector3(.87f, 1.4f, 0f)), Hex("74c0fc"), 8, 1f, .06f, .4f);
            }
            foreach (FcP p in _fcList)   // নলের মুখে আটকে থাকা অণুটা নিচে নামে
                if (p.kind == 3 && p.t && (p.t.localPosition - new Vector3(1.1f, .42f, 0f)).sqrMagnitude < .01f) p.to = new Vector3(2.15f, .25f, -.95f);
            // Code below runs at most every 0.2 s, so labels, meters and the tip refresh five
            // times a second while motion stays per frame.
            _fcAcc += dt; if (_fcAcc < .2f) return; _fcAcc = 0f;
            SetLabel(_fcRpm, _fcI > .03f ? "মোটর ঘুরছে · " + BnPct(_fcI) : "মোটর থেমে আছে", _fcI > .03f ? Hex("ffe066") : Hex("ff8787"));
            SetMeter(_fcMI, _fcI, BnPct(_fcI));
            SetMeter(_fcMH, _fcH2, BnPct(_fcH2));
            // The water meter is full at 20 molecules; e.g. 10 shows half, and past 20 it stays
            // full while the count keeps rising.
            SetMeter(_fcMW, Mathf.Min(1f, _fcWater / 20f), PowerContent.Bn(_fcWater) + " অণু");
            ShowTip("<b>ফুয়েল সেল</b> · H<sub>2</sub> " + BnPct(_fcH2) + " · O<sub>2</sub> " + (_fcO2 ? "চালু" : "বন্ধ") + " · মোটর " + BnPct(_fcI));
        }

        // ২. গ্লুকোজ মিটার
        void GlNewStrip()   // নতুন চাকতি (গ্লুকোজ ব্যবহার করা যাবে)
        {
            // Destroys every glucose and electron object and empties both lists, so nothing left
            // over is counted in the next reading.
            foreach (GlHex h in _glHex) if (h.t) Zap(h.t.gameObject);
            _glHex.Clear();
            foreach (GlE e in _glEs) if (e.t) Zap(e.t.gameObject);
            _glEs.Clear();
            // State 0 is the only state in which GlDropBlood accepts a drop; the electron count
            // and timer start fresh.
            _glState = 0; _glECnt = 0; _glT = 0f;
            if (_glDropT) _glDropT.gameObject.SetActive(true);
            if (_glFinger) _glFinger.localPosition = _glFingerHome;
            SetLabel(_glScreen, "- - -", Hex("1b2a14"));
            SetLabel(_glECount, "", Hex("ffd43b"));
            GlUI();
        }
        void GlDropBlood()
        {
            // Any other state means this strip was already used, so the drop is refused until
            // GlNewStrip runs.
            if (_glState != 0) { Note(_glMsg, "এই স্ট্রিপ ব্যবহার হয়ে গেছে। আগে \"নতুন স্ট্রিপ\" চাপুন।", 0); return; }
            _glState = 1; _glT = 0f;
            // e.g. 120 mg/dL gives 3 molecules, 200 gives 5, and 320 is capped at 8.
            _glHexLeft = Mathf.Clamp(Mathf.RoundToInt(_glGlu / 40f), 1, 8);   // বেশি গ্লুকোজ = বেশি চাকতি
            _glSpawnT = 0f;
            GlUI();
        }
        void UpdateGl(float dt)
        {
            QTick(_glQ, dt);
            _glT += dt;
            switch (_glState) {
                case 1:   // আঙুল নামিয়ে কাঁটা দিয়ে রক্তের ফোঁটা তোলা
                    // The finger travels for 1.2 s with Smooth easing before the reaction state
                    // begins.
                    float fp = Mathf.Min(1f, _glT / 1.2f);
                    if (_glFinger) _glFinger.localPosition = Vector3.Lerp(_glFingerHome, _glFingerTouch, Smooth(fp));
                    if (fp >= 1f) {
                        _glState = 2; _glT = 0f;
                        if (_glDropT) _glDropT.gameObject.SetActive(false);   // ফোঁটাটা ফুরাল
                        Burst(VP(_glRoot, _glFingerTouch + new Vector3(0f, -.2f, 0f)), Hex("c92a2a"), 10, .8f, .05f, .4f);
                    }
                    break;
                case 2:   // প্রতিক্রিয়া চলছে
                    // After 0.4 s the finger drifts back home.
                    if (_glFinger && _glT > .4f) _glFinger.localPosition = Vector3.Lerp(_glFinger.localPosition, _glFingerHome, dt * 3f);
                    // Shows 5, 4, 3, 2, 1, then blanks once five seconds have passed.
                    int cd = 5 - Mathf.FloorToInt(_glT);
                    SetLabel(_glScreen, cd > 0 ? PowerContent.Bn(cd) : "", Hex("1b2a14"));
                    _glSpawnT -= dt;
                    if (_glHexLeft > 0 && _glSpawnT <= 0f) {   // গ্লুকোজ ফোঁটার ভেতর থেকে ঝরে পড়ে
                        // The interval is 3.6 s divided by the same molecule count, so all are
                        // released within about 3.6 s; e.g. 3 molecules fall at 0, 1.2 and 2.4 s,
                        // the first at once because GlDropBlood zeroed the timer.
                        _glHexLeft--; _glSpawnT = 3.6f / Mathf.Clamp(Mathf.RoundToInt(_glGlu / 40f), 1, 8);
                        Transform ht = GlMakeHex();
                        ht.localPosition = new Vector3(Rnd(-.75f, .75f), .75f, -.05f);
                        _glHex.Add(new GlHex { t = ht, vy = Rnd(.45f, .65f) });
                    }
                    // The result waits for both the 5 s countdown and every molecule landing.
                    // It also waits until every electron has been counted, so the count shown is
                    // the final count.
                    if (_glT >= 5f && _glHexLeft == 0 && _glHex.TrueForAll(x => x.done) && _glEs.Count == 0) GlResult();   // গোনা শেষ
                    break;
            }
            for (int i = _glHex.Count - 1; i >= 0; i--) {   // গ্লুকোজ স্ট্রিপে পড়ে ইলেকট্রন দেয়
                GlHex g = _glHex[i];
                // A destroyed molecule is skipped but stays in the list.
                if (!g.t) continue;
                if (!g.done) {
                    Vector3 p = g.t.localPosition;
                    p.y -= dt * g.vy;
                    p.x += Mathf.Sin(_clock * 2f + i) * dt * .1f;
                    g.t.localPosition = p;
                    g.t.Rotate(0f, 0f, dt * 40f);
                    // Crossing y −0.68 sets done, so each molecule releases exactly two electrons
                    // once.
                    if (p.y <= -.68f) {
                        g.done = true; g.flash = 1f;
                        for (int j = 0; j < 2; j++) {   // এক গ্লুকোজ → ২ ইলেকট্রন
                            MeshRenderer en = Glowing(_glRoot, "Electron", .05f, Hex("ffd43b"), 1.6f);
                            Vector3 q = _glLensIn.localPosition + new Vector3(p.x, -.85f, -.08f);
                            en.transform.localPosition = q;
                            // The start position s is negative: the second electron trails by
                            // 0.25, and distance from the path start adds further delay before it
                            // joins the path.
                            _glEs.Add(new GlE { t = en.transform, s = -j * .25f - Mathf.Abs(q.x - _glEPath[0].x) });
                        }
                        Burst(VP(_glLensIn, p), Hex("ffd43b"), 8, .9f, .05f, .4f);
                    }
                } else {   // গ্লুকোজ জারিত হয়ে গ্লুকোনিক অ্যাসিড
                    // The flash fades over one second, shrinking the molecule from scale 1 to 0.6.
                    g.flash = Mathf.Max(0f, g.flash - dt);
                    g.t.localScale = Vector3.one * (.6f + .4f * g.flash);
                    Transform lb = g.t.Find("Label");
                    if (lb) lb.GetComponent<TextMeshPro>()?.SetText("গ্লুকোনিক অ্যাসিড");
                }
            }
            for (int i = _glEs.Count - 1; i >= 0; i--) {   // ইলেকট্রন ওভারলে তারে ছুটে গিয়ে গোনা হয়
                GlE e = _glEs[i];
                if (!e.t) { _glEs.RemoveAt(i); continue; }
                e.s += dt * 1.6f;
                // While s is negative the electron stays where it was spawned.
                if (e.s < 0f) continue;
                e.t.localPosition = Along(_glEPath, e.s, out _);
                // An electron is counted only at the end of the path, and the label updates with
                // each one.
                if (e.s >= _glEPathLen) {
                    Zap(e.t.gameObject); _glEs.RemoveAt(i);
                    _glECnt++;
                    SetLabel(_glECount, "গোনা ইলেকট্রন: " + PowerContent.Bn(_glECnt), Hex("ffd43b"));
                }
            }
            // The tip shows the last stored value, which is the exact slider value rather than the
            // noisy screen value.
            if (_glState == 3) ShowTip("<b>গ্লুকোজ মিটার</b> · রিডিং " + PowerContent.Bn(_glReads.Count > 0 ? _glReads[_glReads.Count - 1] : 0) + " mg/dL");
            else ShowTip("<b>গ্লুকোজ মিটার</b> · " + (_glState == 0 ? "রক্তের ফোঁটা দিন" : "মাপা চলছে…"));
        }
        void GlResult()
        {
            _glState = 3;
            // The screen adds integer noise of −3 to +3, since Random.Range with ints excludes its
            // upper bound, and never shows below 20; _glReads keeps the exact value for GlSpread.
            int show = Mathf.Max(20, _glGlu + Random.Range(-3, 4));
            _glReads.Add(_glGlu);
            SetLabel(_glScreen, PowerContent.Bn(show), Hex("1b2a14"));
            string verdict; int kind;
            // Above 180 or below 70 gives a warning note; anything between counts as normal.
            if (_glGlu > 180) { verdict = "<b>বেশি!</b> রক্তে গ্লুকোজ স্বাভাবিকের চেয়ে বেশি: ডাক্তারের পরামর্শ দরকার।"; kind = 2; }
            else if (_glGlu < 70) { verdict = "<b>কম!</b> রক্তে গ্লুকোজ কম: দ্রুত কিছু মিষ্টি খাওয়া দরকার।"; kind = 2; }
            else { verdict = "<b>স্বাভাবিক সীমায়।</b>"; kind = 1; }
            if (_glRows.Count > 0) {
                // The five rows built in BuildApInfo are reused in turn, so a sixth result
                // overwrites the first row.
                List<TextMeshProUGUI> row = _glRows[_glRow % _glRows.Count];
                _glRow++;
                SetText(row[0], PowerContent.Bn(_glGlu));
                SetText(row[1], PowerContent.Bn(_glECnt));
                SetText(row[2], PowerContent.Bn(show));
            }
            // The glucose count is electrons divided by two, matching two electrons per molecule.
            Note(_glMsg, "পর্দায় <b>" + PowerContent.Bn(show) + " mg/dL</b>। স্ট্রিপে " + PowerContent.Bn(_glECnt / 2) + "টি গ্লুকোজ অণু জারিত হয়ে " + PowerContent.Bn(_glECnt) + "টি ইলেকট্রন দিল। " + verdict, kind);
            GlUI();
        }

        // ৩. তুলনা
        bool GlSpread() {
            // The comparison needs at least two readings.
            if (_glReads.Count < 2) return false;
            int lo = int.MaxValue, hi = int.MinValue;
            // e.g. readings 100, 140 and 180 give 180 − 100 = 80, enough to pass.
            foreach (int r in _glReads) { lo = Mathf.Min(lo, r); hi = Mathf.Max(hi, r); }
            return hi - lo >= 80;   // ন্যূনতম ৮০ mg/dL পার্থক্য দেখাতে হবে
        }

        // ২১. দুই মিনি-ল্যাব
        void SetApMode(int m)
        {
            // Mode 0 is the fuel cell and 1 the glucose meter; each root, control panel and info
            // block is shown only in its mode.
            _apMode = m;
            MarkModes(_apModes, m);
            if (_fcRoot) _fcRoot.gameObject.SetActive(m == 0);
            if (_glRoot) _glRoot.gameObject.SetActive(m == 1);
            if (_fcCtrl) _fcCtrl.gameObject.SetActive(m == 0);
            if (_glCtrl) _glCtrl.gameObject.SetActive(m == 1);
            if (_fcInfo) _fcInfo.gameObject.SetActive(m == 0);
            if (_glInfo) _glInfo.gameObject.SetActive(m == 1);
            SetExtents(4.7f, 3.1f);
            SetTitle(m == 0 ? "ফুয়েল সেল: হাইড্রোজেনে বিদ্যুৎ" : "গ্লুকোজ মিটার: রক্তে বিদ্যুৎ কোষ", Color.white);
            HideResult();
            ApUI();
        }
        void ResetAp()
        {
            _fcH2 = .7f; _fcO2 = true;
            // SetValueWithoutNotify skips the slider callback, so the label is written by hand on
            // the next line.
            if (_fcSlider) _fcSlider.SetValueWithoutNotify(_fcH2);
            SetText(_fcSlVal, BnPct(_fcH2));
            FcReset();
            _glGlu = 100;
            if (_glSlider) _glSlider.SetValueWithoutNotify(_glGlu);
            SetText(_glSlVal, PowerContent.Bn(_glGlu) + " mg/dL");
            // Clearing the readings and the row cursor makes the table fill again from the first
            // row.
            _glReads.Clear(); _glRow = 0;
            foreach (List<TextMeshProUGUI> row in _glRows) foreach (TextMeshProUGUI c in row) SetText(c, "–");
            GlNewStrip();
            QRestart(_fcQ); QRestart(_glQ);
            Note(_fcMsg, "", 0);
            Note(_glMsg, "", 0);
            // A reset always ends in fuel cell mode.
            SetApMode(0);
        }
        void ApUI()
        {
            if (_apMode == 0) {
                SetPillText(_fcO2Btn, _fcO2 ? "বাতাস (O₂) বন্ধ করুন" : "বাতাস (O₂) চালু করুন");
                // The pill is highlighted while O₂ is off.
                SetPillOn(_fcO2Btn, !_fcO2);
                ShowActions(_fcO2Btn, _fcResetBtn);
                // Quiz guidance shows while the flow is unfinished; after that a free-play hint is
                // shown instead.
                if (_fcQ != null && !_fcQ.Over) QGuide(_fcQ);
                else { Guide(new[] { "H₂ স্লাইডার নাড়িয়ে মোটরের গতি দেখুন" }, 1); PointPanel(_fcCtrl); }
            } else {
                // The drop button is disabled once the strip has been used.
                SetPillDisabled(_glDrop, _glState != 0);
                ShowActions(_glDrop, _glStrip);
                if (_glQ != null && !_glQ.Over) QGuide(_glQ);
                else { Guide(new[] { "গ্লুকোজের মান বদলে আবার মাপুন" }, 1); Point(_glState == 0 ? _glDrop : _glStrip); }
            }
            UpdateBadge();
        }
        string ApBadge() {
            return _apMode == 0 ? "ফুয়েল সেল · মোটর " + BnPct(_fcI) : "গ্লুকোজ মিটার · " + PowerContent.Bn(_glGlu) + " mg/dL";
        }
        void UpdateAp(float dt)
        {
            if (!_apRoot) return;
            // Only the active lab advances; the other lab's timers and particles stay frozen.
            if (_apMode == 0) UpdateFc(dt); else UpdateGl(dt);
        }
        void BuildApControls(Transform content)
        {
            RectTransform cv = VBox(content, 10f, "Applications Panel");
            _apModes = Modes(cv, new[] { "ফুয়েল সেল", "গ্লুকোজ মিটার" }, SetApMode);
            _fcCtrl = VBox(cv, 10f, "Fuel Cell Controls");
            _fcSlVal = SliderRow(_fcCtrl, "হাইড্রোজেন (H₂) সরবরাহ", out _fcSlider, 0f, 1f, Hex("4dabf7"),
                v => { _fcH2 = v; SetText(_fcSlVal, BnPct(v)); });
            _fcAsk = MakeAsk(_fcCtrl, "Fuel Ask", 3, k => QPick(_fcQ, k));
            NoteCard(_fcCtrl, out _fcMsg);
            _glCtrl = VBox(cv, 10f, "Glucose Controls");
            _glSlVal = SliderRow(_glCtrl, "রক্তে গ্লুকোজ (আসল মান)", out _glSlider, 60f, 320f, Hex("e03131"),
                v => { _glGlu = Mathf.RoundToInt(v / 10f) * 10; SetText(_glSlVal, PowerContent.Bn(_glGlu) + " mg/dL"); });
            if (_glSlider) _glSlider.wholeNumbers = true;
            _glAsk = MakeAsk(_glCtrl, "Glucose Ask", 3, k => QPick(_glQ, k));
            NoteCard(_glCtrl, out _glMsg);
            Pause(cv);
            // The O₂ button flips the flag and refreshes its text; UpdateFc reacts on the next
            // frame.
            _fcO2Btn = ActionButton("বাতাস (O₂) বন্ধ করুন", () => { _fcO2 = !_fcO2; ApUI(); });
            _fcResetBtn = ActionButton("আবার শুরু", () => { FcReset(); ApUI(); });
            _glDrop = ActionButton("রক্তের ফোঁটা দিন", GlDropBlood);
            _glStrip = ActionButton("নতুন স্ট্রিপ", GlNewStrip);
            _ctrlRoots[2] = cv.gameObject;
        }
        void GlUI() { ApUI(); }

        void BuildApInfo(Transform content)
        {
            RectTransform cv = VBox(content, 12f, "Applications Info");
            InfoHeader(cv, "৮.৪ · Applications", PowerContent.PartTags[2], "হাইড্রোজেনে গাড়ি চলে, রক্তে গ্লুকোজ মাপা যায়");
            _fcInfo = VBox(cv, 12f, "Fuel Info");
            RectTransform b1 = Block(_fcInfo, "Fuel Cell", "হাইড্রোজেন ফুয়েল সেল");
            InfoText(b1, "অ্যানোডে <b>হাইড্রোজেন জারিত</b> হয়, ক্যাথোডে <b>অক্সিজেন বিজারিত</b> হয়, তৈরি হয় শুধু <b>পানি</b>। মাঝখান দিয়ে H<sup>+</sup> যায়, আর ইলেকট্রন বাইরের তার দিয়ে গিয়ে মোটর ঘোরায়।\n" +
                "<color=#FF8787><b>অ্যানোড:</b></color> 2H<sub>2</sub> → 4H<sup>+</sup> + 4e<sup>−</sup>\n" +
                "<color=#74C0FC><b>ক্যাথোড:</b></color> O<sub>2</sub> + 4H<sup>+</sup> + 4e<sup>−</sup> → 2H<sub>2</sub>O\n" +
                "<color=#FFD43B>মোট: 2H<sub>2</sub> + O<sub>2</sub> → 2H<sub>2</sub>O + বিদ্যুৎ</color>", 16f, CInk, "Body");
            RectTransform b2 = Block(_fcInfo, "Fuel Meters", "এখন কী হচ্ছে");
            _fcMI = MakeMeter(b2, "বিদ্যুৎ প্রবাহ (মোটর)", Hex("ffd43b"));
            _fcMH = MakeMeter(b2, "H<sub>2</sub> সরবরাহ", Hex("4dabf7"));
            _fcMW = MakeMeter(b2, "তৈরি পানি", Hex("74c0fc"));
            InfoText(b2, "জ্বালানি যতক্ষণ আসে, ফুয়েল সেল ততক্ষণ চলে; ড্রাই সেলের মতো ফুরিয়ে যায় না। ধোঁয়া নেই, শুধু পানি: তাই পরিবেশবান্ধব।", 14f, CMuted, "Note");

            _glInfo = VBox(cv, 12f, "Glucose Info");
            RectTransform b3 = Block(_glInfo, "Glucose Meter", "গ্লুকোজ মিটার");
            InfoText(b3, "স্ট্রিপের সরু নালিতে রক্ত পড়লে একটা ছোট তড়িৎ কোষ তৈরি হয়। রক্তের <b>গ্লুকোজ অ্যানোডে জারিত</b> হয়ে ইলেকট্রন দেয়। মিটার সেই ইলেকট্রন গুনে পর্দায় গ্লুকোজের পরিমাণ দেখায়, এক মিনিটেরও কম সময়ে।", 16f, CInk, "Body");
            InfoText(b3, "<color=#FF8787><b>অ্যানোডে:</b></color> গ্লুকোজ → গ্লুকোনিক অ্যাসিড + 2H<sup>+</sup> + 2e<sup>−</sup>", 15f, CInk, "Rx");
            RectTransform b4 = Block(_glInfo, "Readings", "মাপের খাতা");
            List<TextMeshProUGUI> head; GridRow(b4, new[] { "রক্তে গ্লুকোজ", "গোনা e<sup>−</sup>", "পর্দায়" }, true, out head);
            // Five blank reading rows are kept in _glRows for GlResult to fill.
            for (int i = 0; i < 5; i++) { List<TextMeshProUGUI> r; GridRow(b4, new[] { "–", "–", "–" }, false, out r); _glRows.Add(r); }
            InfoText(_glInfo, "আসল মিটারে স্ট্রিপে একটা এনজাইম থাকে, যা শুধু গ্লুকোজকে জারিত করে। খালি পেটে স্বাভাবিক মান মোটামুটি ৭০–১০০ mg/dL।", 13f, CMuted, "Note");
            Memo(cv);
            // The first question passes once 4 water molecules are made; the second passes with O₂
            // off and the current below 0.04, then turns O₂ back on.
            _fcQ = NewFlow(_fcAsk, _fcMsg, "সব অনুমান যাচাই শেষ! H<sub>2</sub> সরবরাহ কমবেশি করে মোটরের গতি দেখুন।", ApUI,
                new Qs { q = "ফুয়েল সেল চললে বাইরে কী বের হয়?", o = new[] { "শুধু পানি", "কার্বন ডাই-অক্সাইড আর পানি", "কালো ধোঁয়া" }, c = 0, how = "কোষ চলতে দিন, ডানের কাপে কী জমে দেখুন।", chk = () => _fcWater >= 4, panel = () => new[] { _fcCtrl }, ex = "H<sub>2</sub> আর O<sub>2</sub> মিলে শুধু H<sub>2</sub>O তৈরি হয়। জ্বালানিতে কার্বন নেই, তাই CO<sub>2</sub> বা ধোঁয়াও নেই। এজন্য হাইড্রোজেন গাড়ি পরিবেশবান্ধব।" },
                new Qs { q = "বাতাস (O<sub>2</sub>) বন্ধ করে দিলে মোটরের কী হবে?", o = new[] { "কিছুক্ষণ পর থেমে যাবে", "আগের মতোই ঘুরবে", "আরও জোরে ঘুরবে" }, c = 0, how = "নিচের \"বাতাস (O₂) বন্ধ করুন\" চাপুন।", chk = () => !_fcO2 && _fcI < .04f, dock = () => new[] { _fcO2Btn }, ex = "ক্যাথোডে ইলেকট্রন নেওয়ার জন্য O<sub>2</sub> লাগে। O<sub>2</sub> না এলে ইলেকট্রন আর ক্যাথোডে খরচ হয় না, তাই অ্যানোডেও H<sub>2</sub> জারণ থেমে যায়, মোটর থামে। দুই বিক্রিয়ক একসাথে লাগে।", after = () => { _fcO2 = true; ApUI(); } });
            // The glucose question passes through GlSpread, and its docked button follows the
            // strip state.
            _glQ = NewFlow(_glAsk, _glMsg, "যাচাই শেষ! বিভিন্ন মান দিয়ে আরও মেপে খাতা ভরুন।", ApUI,
                new Qs { q = "রক্তে গ্লুকোজ বেশি থাকলে স্ট্রিপে কী হবে?", o = new[] { "বেশি গ্লুকোজ জারিত হয়ে বেশি ইলেকট্রন দেবে", "ইলেকট্রন কম হবে", "কোনো পার্থক্য হবে না" }, c = 0, how = "একবার কম মানে মাপুন, তারপর স্লাইডার অনেক বাড়িয়ে (অন্তত ৮০ বেশি) আবার মাপুন।", chk = GlSpread, dock = () => new[] { _glState == 0 ? _glDrop : _glStrip }, panel = () => new[] { _glCtrl }, ex = "প্রতিটি গ্লুকোজ অণু অ্যানোডে জারিত হয়ে ২টি ইলেকট্রন দেয়। গ্লুকোজ যত বেশি, ইলেকট্রন তত বেশি, তড়িৎ প্রবাহও তত বেশি। মিটার সেই প্রবাহ মেপেই সংখ্যা দেখায়।" });
            _panes[2] = cv.gameObject;
        }
    }
}
