/*
 * Runs the slide-calipers experiment: the jaw opening lives in `_caJ10` as whole tenths of a
 * millimetre, and `_caShown` is the animated copy that the 3D slider, roller, hint marks,
 * magnifier and caption follow each frame. `ResetCa` restores every flag, control and view setting
 * and then calls `CaUI`, which recomputes button states and the step guide from `_caJ10`,
 * `CaTouch` and `_caCheckedOk`. `BuildCaControls` creates the input panel and the action buttons.
 * `BuildCaInfo` creates the notebook table and the prediction flow `_caQ`. That flow reads
 * `_caAsk` from `BuildCaControls`, so the controls must be built first.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaTra._SSC.Physics.Ch1.Measure
{
    // পরীক্ষণ ১.১ — স্লাইড ক্যালিপার্স দিয়ে বস্তুর দৈর্ঘ্য মাপা
    public partial class MeasureLab
    {
        void ResetCa()
        {
            // Wipes the recorded rows and every mode flag, so a reset starts with no zero error,
            // no teacher reading and the hint marks on.
            _caLog.Clear(); _caZero = _caTeacher = false; _caHint = true; _caZeroRecorded = false;
            _caM = _caV = 0; _caTipState = -1;
            // Selects the first object and its first dimension, and marks the pill buttons to
            // match, so the UI and the state agree.
            CaNewSizes(true); _caObjI = 0; _caDim = 0; MarkChoice(_caObjPills, 0);
            MarkChoice(_caDimPills, 0);
            if (_caDimBox) _caDimBox.gameObject.SetActive(true);   // new object → pick dimension again
            CaOpenUp();
            // Snaps the displayed opening straight to the target, so the jaw jumps to its new
            // place instead of easing across from where the last session left it.
            _caShown = _caJ10 / 10f;
            CaPlace(); CaFillTable();
            // The spinner labels are reset to zero to match `_caM` and `_caV`, which were cleared
            // above.
            if (_caSpM != null) SetText(_caSpM.value, MeasureContent.Bn(0));
            if (_caSpV != null) SetText(_caSpV.value, MeasureContent.Bn(0));
            CaFormula();
            SetSwitch(_caHintSw, _caHint); SetSwitch(_caZeroSw, false); SetSwitch(_caTeachSw, false);
            SetSwitch(_caMagSw, _magOn);
            Note(_caMsg, "স্লাইডার (চলমান চোয়াল) আঙুল দিয়ে বাঁয়ে টানুন, অথবা মডেলের নিচের বোতাম চাপুন, যতক্ষণ না চোয়াল ম্যাচবাক্সে লাগে।");
            SetExtents(4.9f, 2.15f);        // camera frames the whole ~150 mm bench
            SetTitle(MeasureContent.PartLabels[0], Color.white);
            // Dragging may start on the grip, the roller or the slider, and all three report to
            // the same move and end handlers.
            SetDrag(CaDragMove, CaDragEnd, _caGrip, _caRoller, _caSlider);
            _dragStrict = strictCaliperGrab;
            // Restarts the prediction questions from the first one; `QRestart` receives `_caQ`,
            // which is null when predictions are off.
            QRestart(_caQ);
            CaUI();
        }

        void UpdateCa(float dt)
        {
            // Nothing is drawn until the calipers model exists.
            if (!_caRoot) return;
            QTick(_caQ, dt);
            // Jaw opening is kept in tenths of a millimetre; dividing by 10 converts it to
            // local slider units.
            float target = _caJ10 / 10f;
            // The previous value is kept so the caption further down is rebuilt only when the jaw
            // actually moved.
            float prevShown = _caShown;
            // Uses frame-rate independent easing: each frame covers 1 − e^(−16·dt) of the
            // remaining gap, about 23% at 60 fps. Within 0.005 units it snaps exactly, so the
            // easing cannot creep toward the target forever.
            _caShown = Mathf.Abs(target - _caShown) < 0.005f ? target
                : Mathf.Lerp(_caShown, target, 1f - Mathf.Exp(-dt * 16f));

            if (_caSlider)
            {
                var lp = _caSlider.localPosition;
                _caSlider.localPosition = new Vector3(_caShown, lp.y, lp.z);
            }
            // The roller turns dist/3.2 radians, converted to degrees, so its rotation stays in
            // step with how far the slider has travelled.
            if (_caRoller)
                _caRoller.localRotation = Quaternion.Euler(0, 90, 0)
                                          * Quaternion.AngleAxis(-(_caShown / 3.2f) * Mathf.Rad2Deg, Vector3.right);
            // The scale marks are offset by `CaE10` with the same tenths-to-units conversion as
            // the jaw.
            if (_caMarks) { var lm = _caMarks.localPosition; _caMarks.localPosition = new Vector3(CaE10 / 10f, lm.y, lm.z); }

            // both-scales hint marks
            int cr10 = CaR10, Mc = FloorDiv(cr10, 10), vernc = cr10 - Mc * 10;
            // The green hint marks show only once the animation has settled within 0.01, so they
            // never point at a stale reading while the jaw moves.
            bool hintOk = Mathf.Abs(_caShown - target) < 0.01f;
            if (_caHintV) _caHintV.gameObject.SetActive(_caHint && hintOk);
            if (_caHintM) _caHintM.gameObject.SetActive(_caHint && hintOk);
            // Each vernier division is 0.9 mm, so vernier line `vernc` sits at `vernc`×0.9 along
            // the vernier.
            if (_caHintV) { var lp = _caHintV.localPosition; _caHintV.localPosition = new Vector3(vernc * 0.9f, lp.y, lp.z); }
            // That vernier line meets main-scale line M + V, because M + 0.1V + 0.9V = M + V. For
            // example, a reading of 23.4 mm gives cr10 = 234, Mc = 23 and vernc = 4, and the
            // main-scale hint lands on mark 27.
            if (_caHintM) { var lp = _caHintM.localPosition; _caHintM.localPosition = new Vector3(Mc + vernc, lp.y, lp.z); }

            // magnifier aimed at where V and M line up
            if (_caCal)
            {
                // The focus point is given in calipers-local space (jaw opening plus the `CaE10`
                // offset, raised and pulled forward) and converted to world space for the
                // magnifier.
                var focus = _caCal.TransformPoint(new Vector3(_caShown + CaE10 / 10f + 4.5f, 7f, -2.6f));
                AimMagnifier(focus, -_caCal.forward, _caCal.up, _caCal.lossyScale.y * 19f,
                             "আতশ কাচ · প্রধান স্কেল ও ভার্নিয়ার");
            }

            int tipS = CaTouch ? 1 : 0;
            // The tip is reissued only when the touch state flips, and never mid-drag, so messages
            // don't flicker. `ResetCa` sets `_caTipState` to −1, which forces the first tip.
            if (tipS != _caTipState && !_dragging)
            {
                _caTipState = tipS;
                ShowTip(CaTouch ? "চোয়াল বস্তুকে ছুঁয়েছে। আতশ কাচে M ও V পড়ে বাঁয়ে বসান, তারপর "
                    + "\"পাঠ যাচাই\"।" : "স্লাইডার টেনে বা নিচের বোতাম চেপে চোয়াল বস্তুতে লাগান।");
            }
            // The caption is rebuilt when the jaw moved, and otherwise every 20th frame, so
            // toggles like zero error still show up without rebuilding text every frame.
            if (_caCap && (Mathf.Abs(prevShown - _caShown) > 1e-4f || Time.frameCount % 20 == 0))
                SetText(_caCap, "মাপা হচ্ছে: <b>" + CaWhat + "</b> · চোয়ালের ফাঁক "
                        + (CaTouch ? "= বস্তুর মাপ" : "বস্তুর চেয়ে বড়")
                        + (_caZero ? " · শূন্য ত্রুটি চালু" : ""));
        }

        void CaUI()
        {
            // `S` is the smallest allowed opening; the decrease buttons pass `_caJ10 <= S` and the
            // increase buttons pass `_caJ10 >= CaMax10` to `ButtonState`.
            int S = CaD10();
            ButtonState(_caMinus1, false, _caJ10 <= S);
            ButtonState(_caMinus01, false, _caJ10 <= S);
            ButtonState(_caPlus01, false, _caJ10 >= CaMax10);
            ButtonState(_caPlus1, false, _caJ10 >= CaMax10);
            ButtonState(_caCheckBtn, false);
            // Recording is allowed only after a passed reading check while the jaw touches the
            // object.
            ButtonState(_caRecordBtn, _caCheckedOk && CaTouch);
            ShowActions(_caMinus1, _caMinus01, _caPlus01, _caPlus1, _caCheckBtn, _caRecordBtn);

            // While the prediction flow is unfinished it drives the guide. Otherwise the
            // three-step guide highlights step 0, 1 or 2 from touch and check status, and points
            // at the matching button.
            if (_caQ != null && !_caQ.Over) QGuide(_caQ);
            else
            {
                Guide(new[] { "১. চোয়াল বস্তুতে লাগান", "২. M ও V পড়ে বসান", "৩. পাঠ যাচাই করে ছকে বসান" },
                      !CaTouch ? 0 : (!_caCheckedOk ? 1 : 2));
                PointAll(new[] { !CaTouch ? _caMinus1 : (!_caCheckedOk ? _caCheckBtn : _caRecordBtn) });
            }
            UpdateBadge();
        }

        string CaBadge()
        {
            string s = CaWhat;
            // The correct reading is appended only in teacher mode.
            if (_caTeacher) s += " · সঠিক পাঠ: " + Mm(CaR10) + " mm";
            return s;
        }

        void BuildCaControls(Transform content)
        {
            var panel = VBox(content, ActionGap, "Calipers Panel");
            _caObjPills = Choices(panel, "১. কী মাপবেন", CaObjName, 16f, CaChoose, out var objRow);
            _caDimPills = Choices(panel, "ম্যাচবাক্সের কোন মাপ", new[] { "দৈর্ঘ্য L", "প্রস্থ W", "উচ্চতা H" },
                                  16f, CaChooseDim, out _caDimBox);
            // M may run from −5 to 150 in steps of 1 or 10; V runs from 0 to 9, one for each
            // vernier line.
            _caSpM = MakeSpin(panel, "২. প্রধান স্কেল M (mm)", new[] { -10, -1, 1, 10 },
                              k => CaSpin(ref _caM, k, -5, 150, _caSpM));
            _caSpV = MakeSpin(panel, "৩. ভার্নিয়ারের মিলে যাওয়া দাগ V", new[] { -1, 1 },
                              k => CaSpin(ref _caV, k, 0, 9, _caSpV));
            var info = Card(panel, "Formula", CPanelCard, 12f, new RectOffset(12, 12, 10, 10), 4f);
            _caFormula = InfoText(info, "", 17f, CInk, "Formula");
            var row = HBox(panel, 8f, TextAnchor.MiddleCenter, "Buttons");
            PanelButton(row, "নতুন বস্তু", () =>
            {
                // Replaces the object, reopens the jaw and places it again, so the learner must
                // measure afresh.
                CaNewSizes(false); CaOpenUp(); CaPlace();
                Note(_caMsg, "নতুন " + CaObjName[_caObjI] + " রাখা হলো (মাপ একটু আলাদা)। আবার মেপে দেখুন।");
                CaUI();
            });
            _caHintSw = Switch(panel, "সহায়ক সবুজ দাগ", () =>
            {
                _caHint = !_caHint; SetSwitch(_caHintSw, _caHint);
            });
            _caZeroSw = Switch(panel, "শূন্য ত্রুটি (উন্নত)", CaZeroToggle);
            // Both switches are built either way; `showExtraSwitches` only hides their rows.
            ShowRow(_caHintSw, showExtraSwitches);
            ShowRow(_caZeroSw, showExtraSwitches);
            if (showPredictions)
                _caAsk = MakeAsk(panel, "Calipers Ask", 3, k => QPick(_caQ, k));
            NoteCard(panel, out _caMsg);

            // Steps are in tenths, so ±10 changes the jaw by 1 mm and ±1 by 0.1 mm.
            _caMinus1 = ActionButton("−১ mm", () => CaSetJ(_caJ10 - 10));
            _caMinus01 = ActionButton("−০.১ mm", () => CaSetJ(_caJ10 - 1));
            _caPlus01 = ActionButton("+০.১ mm", () => CaSetJ(_caJ10 + 1));
            _caPlus1 = ActionButton("+১ mm", () => CaSetJ(_caJ10 + 10));
            _caCheckBtn = ActionButton("পাঠ যাচাই", CaCheck);
            _caRecordBtn = ActionButton("ছকে বসান", CaRecord);
            // Slot 0 is this experiment's index, shared with `_panes[0]` and `PartLabels[0]`.
            _ctrlRoots[0] = panel.gameObject;
        }

        void BuildCaInfo(Transform content)
        {
            var panel = VBox(content, 12f, "Calipers Info");
            InfoHeader(panel, "পরীক্ষণ ১.১ · টেবিল ১.০৬", MeasureContent.PartTags[0],
                       "স্লাইড ক্যালিপার্স দিয়ে দৈর্ঘ্য মাপা");
            var caption = InfoBlock(panel, "Caption");
            _caCap = InfoText(caption, "", 15f, CMuted, "Caption");
            if (!showInfoExtras) caption.gameObject.SetActive(false);

            if (showToolFacts)
                InfoText(Block(panel, "Facts", "ক্যালিপার্সের তথ্য"),
                    "<b>প্রধান স্কেলের ১ ঘর</b> = ১ mm\n" +
                    "<b>ভার্নিয়ার</b>: ১০ ঘর = ৯ mm\n" +
                    "<b>ভার্নিয়ার ধ্রুবক VC</b> = ১ − ০.৯ = <color=#5fd394><b>০.১ mm</b></color>\n" +
                    "<b>পাল্লা</b> = ০ থেকে ১৫০ mm\n\n" +
                    "<color=#ffd43b><b>M</b></color>: ভার্নিয়ারের ০ দাগের বাঁয়ে প্রধান স্কেলের শেষ দাগ\n" +
                    "<color=#ffd43b><b>V</b></color>: ভার্নিয়ারের যে দাগ প্রধান স্কেলের কোনো দাগের "
                    + "সাথে ঠিক মেলে", 16f, CInk, "Facts");

            var nb = Block(panel, "Notebook", "পর্যবেক্ষণ ছক");
            // Six columns and eight rows are created for recorded readings.
            _caRows = TableRows(nb, new[] { "নং", "বস্তু", "M", "V", "পাঠ", "প্রকৃত" }, 8);
            _caVol = InfoText(nb, "", 15f, CGood, "Volume");

            // The second and third questions wait on live state (a passed touching check, then a
            // zero-error recording), and their `dock` callbacks choose which button to point at.
            _caQ = NewFlow(_caAsk, _caMsg,
                "চমৎকার! সব অনুমান যাচাই শেষ। এবার নিজের মতো করে আরও মেপে দেখুন।", CaUI,
                new Qs { q = "ভার্নিয়ারের ১০ ঘর প্রধান স্কেলের কত ঘরের সমান?",
                    o = new[] { "৯ ঘর (৯ mm)", "১০ ঘর (১০ mm)", "১১ ঘর (১১ mm)" }, c = 0,
                    how = "আতশ কাচে ভার্নিয়ারের ০ থেকে ১০ দাগ প্রধান স্কেলের সাথে মিলিয়ে দেখুন।", wait = 4f,
                    ex = "১০ ভাগ = ৯ mm, তাই ১ ভাগ = ০.৯ mm। ভার্নিয়ার ধ্রুবক VC = ১ − ০.৯ = <b>০.১ mm</b>।" },
                new Qs { q = "চোয়াল বস্তুতে লাগানোর পর ভার্নিয়ারের কয়টি দাগ প্রধান স্কেলের কোনো দাগের "
                             + "সাথে ঠিক মিলবে?",
                    o = new[] { "ঠিক একটি", "সবগুলো", "একটিও না" }, c = 0,
                    how = "চোয়াল লাগিয়ে M ও V বসিয়ে \"পাঠ যাচাই\" চাপুন (সঠিক হতে হবে)।",
                    chk = () => _caCheckedOk && CaTouch,
                    dock = () => new[] { !CaTouch ? _caMinus1 : _caCheckBtn },
                    ex = "প্রতিটি দাগ পরেরটির চেয়ে ০.১ mm করে এগিয়ে থাকে, তাই কেবল <b>একটি</b> দাগই "
                         + "একদম এক রেখায় আসে — সেটাই V।" },
                new Qs { q = "ধনাত্মক শূন্য ত্রুটি থাকলে প্রকৃত মান পেতে কী করবেন?",
                    o = new[] { "পাঠ থেকে ত্রুটি বাদ দেব", "পাঠের সাথে ত্রুটি যোগ করব", "কিছুই করতে হবে না" }, c = 0,
                    how = "\"শূন্য ত্রুটি\" চালু করে একটি সঠিক পাঠ ছকে বসান।",
                    chk = () => _caZeroRecorded,
                    dock = () => new[] { _caCheckedOk ? _caRecordBtn : _caCheckBtn },
                    panel = () => _caZeroSw != null && _caZeroSw.track
                        ? new RectTransform[] { (RectTransform)_caZeroSw.track.transform.parent } : null,
                    ex = "প্রকৃত মান = পাঠ − (শূন্য ত্রুটি)। ত্রুটি +০.৩ হলে বাদ দিই, −০.২ হলে "
                         + "আসলে ০.২ যোগ হয়।" });
            // When predictions are off the flow is discarded, so `CaUI` falls back to the fixed
            // three-step guide.
            if (!showPredictions) _caQ = null;
            _panes[0] = panel.gameObject;
        }
    }
}
