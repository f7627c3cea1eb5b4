/*
 * Drives the screw-gauge part of the measuring lab: building its control and info panels,
 * animating the spindle and thimble each frame, and taking, checking and logging readings. Gap,
 * reading and zero error are all held as whole hundredths of a millimetre and only turned into
 * millimetres for display. Control flows from the button lambdas and spinners into small state
 * changes followed by SgUI, while UpdateSg eases the drawn position toward the target gap each
 * frame. A reading must be touched to the object and pass SgCheck, which sets _sgCheckedOk, before
 * SgRecord will log it. Any edit to L, C or the zero error clears that flag again.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    public partial class MeasureLab : MonoBehaviour
    {
        #region Build ২(খ) স্ক্রু-গজ — পালা, দিক ও গড় বের করা

        /// <summary>
        /// Logs the current reading as one table row once the spindle touches the object and the
        /// entered L and C have been checked. It then clears the check so the same reading needs a
        /// fresh check before it can be logged again.
        /// </summary>
        private void SgRecord()
        {
            if (!SgTouch)
            {
                ShowResult("আগে স্পিন্ডল বস্তুতে লাগান (র‍্যাচেট দিয়ে), তারপর পাঠ নিন।", 2);
                return;
            }

            if (!_sgCheckedOk)
            {
                ShowResult("আগে L ও C বসিয়ে \"পাঠ যাচাই\" চাপুন — সঠিক হলে তবেই ছকে বসবে।", 2);
                return;
            }

            int R = SgR100;
            // Splits the reading in hundredths into main-scale millimetres and circular divisions,
            // for example R = 237 gives m = 2 and cc = 37.
            int m = FloorDiv(R, 100), cc = R - m * 100;
            // The six cells match the six column headers built in BuildSgInfo: serial, object, L,
            // C, reading, and reading with the zero error removed.
            _sgLog.Add(new[]
            {
                MeasureContent.Bn(_sgLog.Count + 1), SgObjName[_sgObjI],
                MeasureContent.Bn(m), MeasureContent.Bn(cc),
                Mm2(R), Mm2(R - SgE100)
            });
            // Only object index 0 feeds the wire average, and it is stored already corrected for
            // zero error.
            if (_sgObjI == 0) _sgWireReads.Add(R - SgE100);
            _sgCheckedOk = false;
            SgFillTable();
            Note(_sgMsg, SgObjWhat[_sgObjI] + " <b>" + Mm2(R - SgE100) + " mm</b> ছকে বসানো হলো।"
                         + (_sgObjI == 0 && _sgWireReads.Count < 3 ? " তারের অন্য জায়গায় আরও মেপে গড় নিন (মোট ৩ বার)।" : ""), 1);
            SgUI();
        }

        private void SgFillTable()
        {
            if (_sgRows == null) return;
            // Shows the newest entries when the log outgrows the rows. With 8 rows and 10 entries,
            // first = 2, so entries 2 to 9 appear. Rows past the end of the log are passed null.
            int first = Mathf.Max(0, _sgLog.Count - _sgRows.Count);
            for (int r = 0; r < _sgRows.Count; r++)
            {
                int li = first + r;
                FillRow(_sgRows[r], li < _sgLog.Count ? _sgLog[li] : null);
            }

            if (_sgAvg == null) return;
            if (_sgWireReads.Count == 0) { SetText(_sgAvg, "তারের ব্যাস: একই তার ৩ জায়গায় মেপে গড় নিন।"); return; }
            int sum = 0;
            foreach (int v in _sgWireReads) sum += v;
            // Sums hundredths as ints and divides once, for example 152, 154 and 153 give 459 / 3
            // / 100 = 1.53 mm.
            float avg = sum / (float)_sgWireReads.Count / 100f;
            SetText(_sgAvg, "তারের গড় ব্যাস (" + MeasureContent.Bn(_sgWireReads.Count) + " বার) = <b>" + MeasureContent.Bn(avg, "0.000") + " mm</b>");
        }

        /// <summary>
        /// Shared by both spinners: it clamps the new value, shows it, drops any earlier check and
        /// refreshes the formula and buttons. The limits are -1 to 25 for L and 0 to 99 for C.
        /// </summary>
        private void SgSpin(ref int field, int add, int lo, int hi, Spin s)
        {
            field = Mathf.Clamp(field + add, lo, hi);
            if (s != null) SetText(s.value, MeasureContent.Bn(field));
            _sgCheckedOk = false;
            SgFormula();
            SgUI();
        }

        /// <summary>
        /// Builds the reading as L*100 + C hundredths, so L = 3 and C = 42 passes 342 to Mm2.
        /// </summary>
        private void SgFormula()
        {
            if (_sgFormula != null)
                SetText(_sgFormula, "পাঠ = L + C × LC = " + MeasureContent.Bn(_sgL) + " + "
                                    + MeasureContent.Bn(_sgC) + " × ০.০১ = <b>" + Mm2(_sgL * 100 + _sgC) + " mm</b>");
        }

        /// <summary>
        /// Switching on draws a random zero error from screwZeroErrors, or from a single 0.04 mm if
        /// that array is empty, and rounds it to hundredths.
        /// </summary>
        private void SgZeroToggle()
        {
            _sgZero = !_sgZero;
            if (_sgZero)
            {
                float[] z = screwZeroErrors != null && screwZeroErrors.Length > 0 ? screwZeroErrors : new[] { 0.04f };
                _sgE100 = Mathf.RoundToInt(z[Random.Range(0, z.Length)] * 100f);
                // Keeps an enabled zero error from being zero: a value such as 0.004 rounds to 0
                // and is replaced with 3 hundredths.
                if (_sgE100 == 0) _sgE100 = 3;
            }
            SetSwitch(_sgZeroSw, _sgZero);
            _sgCheckedOk = false;
            Note(_sgMsg, _sgZero
                ? "এখন স্ক্রু-গজে <b>শূন্য ত্রুটি</b> আছে: অ্যানভিল আর স্পিন্ডল লাগালেও থিম্বলের শূন্য দাগ ডেটাম রেখায় আসে না। পাঠ থেকে ত্রুটি বাদ দিন।"
                : "শূন্য ত্রুটি বন্ধ।", 0);
            SgUI();
        }

        #endregion

        #region Reset / sim

        /// <summary>
        /// Restores the screw gauge to its first state: it clears the log and the wire readings,
        /// resizes all four objects, selects object 0 and opens the gauge.
        /// </summary>
        private void ResetSg()
        {
            _sgLog.Clear();
            _sgWireReads.Clear();
            _sgZero = _sgTeacher = false;
            _sgHint = true;
            _sgRevSeen = _sgRatchetUsed = false;
            _sgL = _sgC = 0;
            _sgTipState = -1;
            // Gives each of the four objects a new size before the gauge is placed.
            for (int i = 0; i < 4; i++) SgNewSize(i);
            _sgObjI = 0;
            MarkChoice(_sgObjPills, 0);
            SgOpenUp();
            // Snaps the drawn position to the new gap so the spindle does not visibly ease back
            // from its old place.
            _sgShown = _sgG100 / 100f;
            SgPlace();
            SgFillTable();
            if (_sgSpL != null) SetText(_sgSpL.value, MeasureContent.Bn(0));
            if (_sgSpC != null) SetText(_sgSpC.value, MeasureContent.Bn(0));
            SgFormula();
            SetSwitch(_sgHintSw, true);
            SetSwitch(_sgZeroSw, false);
            SetSwitch(_sgTeachSw, false);
            SetSwitch(_sgMagSw, _magOn);
            Note(_sgMsg, "থিম্বল টেনে ঘোরান, অথবা \"র\u200d্যাচেট দিয়ে লাগান\" চাপুন।", 0);
            SetExtents(3.7f, 2.05f);
            SetTitle(MeasureContent.PartLabels[1], Color.white);
            SetDrag(SgDragMove, SgDragEnd, _sgHandle, _sgThimble);
            QRestart(_sgQ);
            SgUI();
        }

        /// <summary>
        /// Per-frame animation. It runs the optional ratchet, eases the drawn gap toward the true
        /// one, then moves the parts, hints and magnifier to match.
        /// </summary>
        private void UpdateSg(float dt)
        {
            if (_sgRoot == null) return;
            QTick(_sgQ, dt);

            // র‍্যাচেট : বস্তু যতক্ষণ দূরে, ততক্ষণ ঘোরে; বস্তুতে লাগলে কট্ কট্ করে পিছলে থামে
            if (_sgAuto)
            {
                // Converts the ratchet speed into hundredths per frame with a floor of 1, so a
                // tiny dt still makes progress. For example speed 2 and dt 0.016 give 3.2, which
                // rounds to 3.
                int step = Mathf.Max(1, Mathf.RoundToInt(ratchetSpeed * 100f * dt));
                if (_sgG100 > SgD100) SgSetG(_sgG100 - step, true);
                else
                {
                    _sgClickT -= dt;
                    // The timer starts at 0, so the first click sounds as soon as the gap reaches
                    // the object, then every 0.13 s. The third click ends the auto turn.
                    if (_sgClickT <= 0f)
                    {
                        Click(1f, 1.35f);
                        _sgClickT = 0.13f;
                        if (++_sgClicks >= 3)
                        {
                            _sgAuto = false;
                            _sgRatchetUsed = true;
                            Note(_sgMsg, "র‍্যাচেট <b>কট্ কট্</b> শব্দে পিছলে গেছে: স্পিন্ডল ঠিক চাপে বস্তুতে লেগেছে। এবার আতশ কাচে L ও C পড়ুন।", 0);
                            SgUI();
                        }
                    }
                }
            }

            float T = _sgG100 / 100f;
            // Exponential easing at rate 14 per second, about 21% of the remaining distance per
            // frame at 60 fps. It snaps once within 0.0005 so it settles exactly.
            _sgShown = Mathf.Abs(T - _sgShown) < 0.0005f ? T : Mathf.Lerp(_sgShown, T, 1f - Mathf.Exp(-dt * 14f));
            float e = SgE100 / 100f;

            // স্পিন্ডল সরে; থিম্বল তার সঙ্গে সরে এসে ঘোরে
            if (_sgSpindle != null)
            {
                Vector3 p = _sgSpindle.localPosition;
                _sgSpindle.localPosition = new Vector3(_sgShown, p.y, p.z);
            }
            if (_sgThimble != null)
            {
                Vector3 p = _sgThimble.localPosition;
                _sgThimble.localPosition = new Vector3(_sgShown + e, p.y, p.z);
                // One full turn per millimetre of travel, matching the 1 mm pitch. The zero error
                // shifts both the thimble's position and its angle.
                _sgThimble.localRotation = Quaternion.Euler(-(_sgShown + e) * 360f, 0f, 0f);
            }
            if (_sgHandle != null) _sgHandle.localPosition = new Vector3(SgZ0 + _sgShown + e + 16f, 0f, -7f);

            // সহায়ক চিহ্ন : L হলো রৈখিক স্কেলের শেষ চিহ্ন,
            // C হলো ডেটাম রেখার সাথে মিলে যাওয়া বৃত্তাকার স্কেলের চিহ্ন
            int m = FloorDiv(SgR100, 100);
            // Hints appear only once the animation has nearly settled, so they never point at a
            // moving scale.
            bool settled = Mathf.Abs(_sgShown - T) < 0.002f;
            if (_sgHintL != null)
            {
                _sgHintL.gameObject.SetActive(_sgHint && settled);
                Vector3 p = _sgHintL.localPosition;
                _sgHintL.localPosition = new Vector3(SgZ0 + m, p.y, p.z);
            }
            if (_sgHintC != null)
            {
                _sgHintC.gameObject.SetActive(_sgHint && settled);
                Vector3 p = _sgHintC.localPosition;
                _sgHintC.localPosition = new Vector3(SgZ0 + _sgShown + e + SgSleeveR, p.y, p.z);
            }

            if (_sgGauge != null)
            {
                Vector3 c = _sgGauge.TransformPoint(new Vector3(SgZ0 + _sgShown + e, 0.6f, -4.4f));
                AimMagnifier(c, -_sgGauge.forward, _sgGauge.up, _sgGauge.lossyScale.y * 13f,
                    "আতশ কাচ · রৈখিক ও বৃত্তাকার স্কেল");
            }

            int st = SgTouch ? 1 : 0;
            // Shows a tip only when touch state changes and no drag is in progress. Resetting
            // _sgTipState to -1 forces one on the first frame.
            if (st != _sgTipState && !_dragging)
            {
                _sgTipState = st;
                ShowTip(SgTouch ? "স্পিন্ডল বস্তুতে লেগেছে। আতশ কাচে L ও C পড়ে বাঁয়ে বসান।"
                                : "থিম্বল ওপরে টানুন বা \"র‍্যাচেট\" চাপুন।");
            }

            // Refreshes the caption every 15th frame rather than every frame.
            if (_sgCap != null && Time.frameCount % 15 == 0)
                SetText(_sgCap, "মাপা হচ্ছে: <b>" + SgObjWhat[_sgObjI] + "</b> · "
                                + (SgTouch ? "স্পিন্ডল বস্তুতে লেগেছে" : "ফাঁক বস্তুর চেয়ে বড়")
                                + (_sgZero ? " · শূন্য ত্রুটি চালু" : ""));
        }
        #endregion

        #region UI ২(খ) স্ক্রু-গজ

        /// <summary>
        /// Sets each button's state from touch, auto, check and travel limits. The minus button is
        /// flagged when already touching, and both plus buttons at SgMax100.
        /// </summary>
        private void SgUI()
        {
            ButtonState(_sgRatchetBtn, _sgAuto, SgTouch && !_sgAuto && _sgRatchetUsed);
            ButtonState(_sgMinus1, false, SgTouch);
            ButtonState(_sgPlus1, false, _sgG100 >= SgMax100);
            ButtonState(_sgPlusRev, false, _sgG100 >= SgMax100);
            ButtonState(_sgCheckBtn, false, false);
            ButtonState(_sgRecordBtn, _sgCheckedOk && SgTouch, false);
            ShowActions(_sgRatchetBtn, _sgMinus1, _sgPlus1, _sgPlusRev, _sgCheckBtn, _sgRecordBtn);
            if (_sgQ != null && !_sgQ.Over)
            {
                QGuide(_sgQ);
            }
            else
            {
                // Falls back to the three-step guide when there is no question flow or it is over.
                // The step is 0 before touch, 1 before a passed check and 2 after.
                Guide(new[]
                {
                    "১. থিম্বল/র‍্যাচেট ঘুরিয়ে বস্তুতে লাগান",
                    "২. L ও C পড়ে বসান",
                    "৩. পাঠ যাচাই করে ছকে বসান"
                }, !SgTouch ? 0 : !_sgCheckedOk ? 1 : 2);
                PointAll(new Pill[] { !SgTouch ? _sgRatchetBtn : !_sgCheckedOk ? _sgCheckBtn : _sgRecordBtn }, null);
            }
            UpdateBadge();
        }

        /// <summary>
        /// Teacher mode appends the true reading so a reading can be compared against it.
        /// </summary>
        private string SgBadge()
        {
            string s = SgObjWhat[_sgObjI];
            if (_sgTeacher) s += " · সঠিক পাঠ: " + Mm2(SgR100) + " mm";
            return s;
        }

        #endregion

        #region Panel 2(খ) — স্ক্রু-গজের নিয়ন্ত্রণ : কী মাপবেন, L, C, পাঠ যাচাই, ছকে বসান

        private void BuildSgControls(Transform content)
        {
            var card = VBox(content, ActionGap, "Screw Gauge Panel");
            _sgObjPills = Choices(card, "১. কী মাপবেন", SgObjName, 16f, SgChoose, out _);
            // The lambdas read _sgSpL and _sgSpC when clicked, by which time the assignments have
            // completed.
            _sgSpL = MakeSpin(card, "২. রৈখিক স্কেল L (mm)", new[] { -5, -1, 1, 5 }, k => SgSpin(ref _sgL, k, -1, 25, _sgSpL));
            _sgSpC = MakeSpin(card, "৩. বৃত্তাকার স্কেল C (ঘর)", new[] { -10, -1, 1, 10 }, k => SgSpin(ref _sgC, k, 0, 99, _sgSpC));

            var fa = Card(card, "Formula", CPanelCard, 12f, new RectOffset(12, 12, 10, 10), 4f);
            _sgFormula = InfoText(fa, "", 17f, CInk, "Formula");
            var row = HBox(card, 8f, TextAnchor.MiddleCenter, "Buttons");
            // Resizes only the currently chosen object, reopens the gauge and places it, leaving
            // earlier rows in the table.
            PanelButton(row, "নতুন বস্তু", () =>
            {
                SgNewSize(_sgObjI);
                SgOpenUp();
                SgPlace();
                Note(_sgMsg, "নতুন " + SgObjName[_sgObjI] + " রাখা হলো। আবার মেপে দেখুন।", 0);
                SgFillTable();
                SgUI();
            }, false);
            _sgHintSw = Switch(card, "সহায়ক সবুজ দাগ", () => { _sgHint = !_sgHint; SetSwitch(_sgHintSw, _sgHint); });
            _sgZeroSw = Switch(card, "শূন্য ত্রুটি (উন্নত)", SgZeroToggle);
            ShowRow(_sgHintSw, showExtraSwitches);
            ShowRow(_sgZeroSw, showExtraSwitches);
            if (showPredictions)
                _sgAsk = MakeAsk(card, "Screw Gauge Ask", 3, k => QPick(_sgQ, k));
            NoteCard(card, out _sgMsg);

            _sgRatchetBtn = ActionButton("র‍্যাচেট দিয়ে লাগান", () =>
            {
                // Once touching, the ratchet only clicks and marks itself used. Otherwise it
                // starts the auto turn in UpdateSg with the click counters reset.
                if (SgTouch)
                {
                    Click(1f, 1.35f);
                    _sgRatchetUsed = true;
                    ShowResult("স্পিন্ডল আগেই বস্তুতে লেগে আছে — র‍্যাচেট শুধু পিছলে যাচ্ছে (কট্)।", 0);
                    SgUI();
                    return;
                }
                _sgAuto = true;
                _sgClicks = 0;
                _sgClickT = 0f;
                SgUI();
            });
            // Each manual step cancels any auto turn so the two do not fight over the gap.
            _sgMinus1 = ActionButton("১ ঘর বন্ধ", () => { _sgAuto = false; SgSetG(_sgG100 - 1, false); });
            _sgPlus1 = ActionButton("১ ঘর খোলা", () => { _sgAuto = false; SgSetG(_sgG100 + 1, false); });
            _sgPlusRev = ActionButton("১ পাক খোলা", () => { _sgAuto = false; SgSetG(_sgG100 + 100, false); _sgRevSeen = true; });
            _sgCheckBtn = ActionButton("পাঠ যাচাই", SgCheck);
            _sgRecordBtn = ActionButton("ছকে বসান", SgRecord);
            _ctrlRoots[1] = card.gameObject;
        }

        #endregion

        #region Panel 3(খ) — স্ক্রু-গজের তথ্য ও পর্যবেক্ষণ ছক

        private void BuildSgInfo(Transform content)
        {
            var card = VBox(content, 12f, "Screw Gauge Info");
            InfoHeader(card, "পরীক্ষণ ১.২", MeasureContent.PartTags[1], "স্ক্রু-গজ দিয়ে সূক্ষ্ম পরিমাপ");
            var caption = InfoBlock(card, "Caption");
            _sgCap = InfoText(caption, "", 15f, CMuted, "Caption");
            if (!showInfoExtras) caption.gameObject.SetActive(false);

            if (showToolFacts)
            {
                InfoText(Block(card, "Facts", "স্ক্রু-গজের তথ্য"),
                    "<b>পিচ</b> = ১ mm (এক পাকে স্পিন্ডল যতটা সরে)\n"
                    + "<b>বৃত্তাকার স্কেল</b> = ১০০ ঘর\n"
                    + "<b>লঘিষ্ঠ গণন LC</b> = পিচ ÷ ঘর = <color=#5fd394><b>০.০১ mm</b></color>\n"
                    + "<b>পাল্লা</b> = ০ থেকে ২৫ mm\n\n"
                    + "<color=#ffd43b><b>L</b></color>: থিম্বলের কিনারার বাঁয়ে রৈখিক স্কেলের শেষ দেখা দাগ\n"
                    + "<color=#ffd43b><b>C</b></color>: ডেটাম রেখার সাথে থিম্বলের যে দাগ মিলেছে",
                    16f, CInk, "Facts");
            }

            // ---------------- পর্যবেক্ষণ ছক ----------------
            var tbl = Block(card, "Notebook", "পর্যবেক্ষণ ছক");
            // Eight visible rows with six columns, matching the cells that SgRecord writes.
            _sgRows = TableRows(tbl, new[] { "নং", "বস্তু", "L", "C", "পাঠ", "প্রকৃত" }, 8);
            _sgAvg = InfoText(tbl, "", 15f, CGood, "Average");
            // Three prediction questions. Each is answered by a state flag set elsewhere: the
            // one-turn button, ratchet use, or a passed check with object index 1 chosen.
            _sgQ = NewFlow(_sgAsk, _sgMsg, "চমৎকার! সব অনুমান যাচাই শেষ। এবার নিজের মতো করে আরও মেপে দেখুন।",
                SgUI,
                new Qs
                {
                    q = "থিম্বল এক পাক ঘোরালে স্পিন্ডল কতটা সরে?",
                    o = new[] { "১ mm (এটাই পিচ)", "০.০১ mm", "১০ mm" },
                    c = 0,
                    how = "নিচের \"১ পাক খোলা\" চেপে রৈখিক স্কেলে থিম্বলের কিনারা কতটা সরল দেখুন।",
                    chk = () => _sgRevSeen,
                    dock = () => new[] { _sgPlusRev },
                    ex = "এক পাকে স্পিন্ডল সরে এক পিচ = <b>১ mm</b>। বৃত্তাকার স্কেলে ১০০ ঘর, তাই LC = ১ mm ÷ ১০০ = <b>০.০১ mm</b>।"
                },
                new Qs
                {
                    q = "শেষের দিকে র‍্যাচেট দিয়ে ঘোরানো হয় কেন?",
                    o = new[] { "যাতে বস্তু চেপে না যায়, সবসময় একই চাপে থামে", "দ্রুত ঘোরানোর জন্য", "শব্দ শোনার জন্য" },
                    c = 0,
                    how = "\"র‍্যাচেট দিয়ে লাগান\" চাপুন এবং কট্ কট্ শব্দ শুনুন।",
                    chk = () => _sgRatchetUsed,
                    dock = () => new[] { _sgRatchetBtn },
                    ex = "র‍্যাচেট একটা নির্দিষ্ট চাপের বেশি হলেই পিছলে যায়, তাই নরম তার বা কাগজ চেপে যায় না আর পাঠ প্রতিবার একই থাকে।"
                },
                new Qs
                {
                    q = "কাগজের মতো খুব পাতলা জিনিসের পুরুত্ব মাপতে কোনটি ভালো?",
                    o = new[] { "স্ক্রু-গজ (০.০১ mm)", "স্লাইড ক্যালিপার্স (০.১ mm)", "মিটার স্কেল (১ mm)" },
                    c = 0,
                    how = "\"কাগজ\" বেছে মেপে সঠিক পাঠ যাচাই করুন।",
                    chk = () => _sgObjI == 1 && _sgCheckedOk,
                    panel = () => new[] { ChoiceAt(_sgObjPills, 1) },
                    dock = () => new[] { !SgTouch ? _sgRatchetBtn : _sgCheckBtn },
                    ex = "কাগজ মাত্র ০.১ mm-এর মতো পুরু; ক্যালিপার্সে এটা প্রায় ধরা পড়ে না, কিন্তু স্ক্রু-গজে ১০ ঘরের মতো পাঠ আসে।"
                });
            // With predictions hidden the flow is dropped, and SgUI then shows the plain guide
            // instead.
            if (!showPredictions) _sgQ = null;
            _panes[1] = card.gameObject;
        }

        #endregion

        /// <summary>
        /// Shorthand for building an Nd from a string and child nodes.
        /// </summary>
        private static Nd N(string e, params Nd[] ch) => new Nd(e, ch);
    }
}
